// Stand-in for the workstation's database definitions (NovelDBDefine): the rows and the request
// and response objects that the report module exchanges with the database layer.
using NovelDBDefine.Entity.PatientDB;
using System.Collections.Generic;

namespace NovelDBDefine
{
    /// <summary>
    /// 报告；报告字段与 ReportEidtViewModel 同名，JSON 与 AutoMapper 按名复制
    /// </summary>
    public class ReportEntity
    {
        public int ID { get; set; }
        /// <summary>
        /// 0、10 书写 20 一审 30 二审 40 最终报告 50 已发布
        /// </summary>
        public int Status { get; set; }
        public string PatientID { get; set; }
        public string PatientName { get; set; }
        public string Sex { get; set; }
        public string PatientAge { get; set; }
        public string Modality { get; set; }
        public string AccessionNumber { get; set; }
        public string Title { get; set; }
        public string StudyDescription { get; set; }
        public string DiagnosticResult { get; set; }
        public string ReportDoctor { get; set; }
        public string ReviewDoctor { get; set; }
        public string ReportDate { get; set; }
        public string ReportPath { get; set; }
        public int ReporterID { get; set; }
        public int Reviewer2ID { get; set; }
        public bool AuditAgreen { get; set; }
        public string AuditOpinion { get; set; }
        public string CreateDateTime { get; set; }
    }

    /// <summary>
    /// 知识库条目：ParentID -1 为根，Type 0 为分组
    /// </summary>
    public class KnowledgeBaseEntity
    {
        public int ID { get; set; }
        public int ParentID { get; set; }
        public string Name { get; set; }
        public int Type { get; set; }
        public string Result { get; set; }
        public string Description { get; set; }
    }
}

namespace NovelDBDefine.Entity.PatientDB
{
    public class StudyEntity
    {
        public string StudyUID { get; set; }
        public string StudyID { get; set; }
        public string StudyDate { get; set; }
        public string PatientID { get; set; }
        public string PatientName { get; set; }
        public string Sex { get; set; }
        public string PatientAge { get; set; }
        public string Modality { get; set; }
        public string AccessionNumber { get; set; }
    }

    public class ReportCacheEntity
    {
        public int ReportID { get; set; }
        public string CreateDateTime { get; set; }
        public string CreateUserID { get; set; }
        public string ReportContent { get; set; }
        public string ReportTemplatePath { get; set; }
        public int ReportTemplateID { get; set; }
    }

    public class ReportTemplateEntity
    {
        public int ID { get; set; }
        public string Modality { get; set; }
        public string Path { get; set; }
    }
}

namespace NovelDBDefine.DTO.Patient
{
    public class ReportRequest : ReportEntity
    {
        public string StudyUId { get; set; }
        public string OrderId { get; set; }
        public List<int> PermissionStatus { get; set; }
        public string StudyID { get; set; }
        public string StudyDateStart { get; set; }
        public string StudyDateEnd { get; set; }
    }

    public class ReportResponse : ReportEntity
    {
    }

    public class ReportCacheResponse : ReportCacheEntity
    {
    }

    public class ReportTemplateRequest
    {
        public string StudyUId { get; set; }
    }

    public class OrderRequest
    {
        public string StudyUID { get; set; }
        public string SeriesUID { get; set; }
        public int ProtocolID { get; set; }
    }

    public class OrderResponse
    {
        public int OrderID { get; set; }
        public string StudyUId { get; set; }
    }
}
