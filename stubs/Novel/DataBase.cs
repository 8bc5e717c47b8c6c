// Stand-in for the workstation's database layer (DAO interfaces, their factories and
// implementations): the DAOs work on one in-memory store, read from the JSON file that the host's
// appSettings "NovelDataFile" names and written back after each change.
using DataBase.Manager;
using Newtonsoft.Json;
using Novel.CommonUtil.Helpers;
using NovelDB;
using NovelDB.KnowledgeBaseDB;
using NovelDB.PatientDB;
using NovelDB.SystemDB;
using NovelDBDefine;
using NovelDBDefine.DTO.Patient;
using NovelDBDefine.Entity.PatientDB;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace NovelDB
{
    public class DaoResult
    {
        public bool Success { get; set; }
        public string Value { get; set; }
        public string Message { get; set; }
    }

    public interface IReportDao
    {
        Task<IEnumerable<ReportResponse>> QueryReport(ReportRequest request);
        ReportResponse QueryReportData(ReportRequest request);
        ReportResponse CreateReportData(ReportRequest request);
        Task<DaoResult> SubmitReport(ReportRequest request);
    }

    public interface IReportTemplateDao
    {
        ReportTemplateEntity QueryReportTemplate(ReportTemplateRequest request);
    }

    public interface IReportCacheDao
    {
        bool AddModel(ReportCacheEntity entity);
        ReportCacheResponse QueryReportCache(ReportCacheEntity entity);
    }

    public interface IKnowledgeBaseDao
    {
        IEnumerable<KnowledgeBaseEntity> QueryModel(KnowledgeBaseEntity query);
    }

    public interface IOtherDao
    {
        DaoResult AddOrders(OrderRequest request);
    }

    /// <summary>
    /// 数据库：各表的内存副本，每次修改后写回 JSON 文件
    /// </summary>
    internal class NovelDataStore
    {
        public List<StudyEntity> Studies { get; set; } = new List<StudyEntity>();
        public List<OrderResponse> Orders { get; set; } = new List<OrderResponse>();
        public List<ReportRequest> Reports { get; set; } = new List<ReportRequest>();
        public List<ReportCacheEntity> ReportCaches { get; set; } = new List<ReportCacheEntity>();
        public List<ReportTemplateEntity> ReportTemplates { get; set; } = new List<ReportTemplateEntity>();
        public List<KnowledgeBaseEntity> KnowledgeBase { get; set; } = new List<KnowledgeBaseEntity>();
        public Dictionary<string, List<string>> UserPermissions { get; set; } = new Dictionary<string, List<string>>();
        public int? ReportAuditLevel { get; set; }

        private static NovelDataStore current;

        public static string FilePath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["NovelDataFile"] ?? "NovelData.json"); }
        }

        public static NovelDataStore Current
        {
            get
            {
                lock (typeof(NovelDataStore))
                {
                    if (current == null)
                    {
                        current = File.Exists(FilePath) ? JsonHelper.Deserialize<NovelDataStore>(File.ReadAllText(FilePath)) : new NovelDataStore();
                    }
                    return current;
                }
            }
        }

        public void Save()
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        public StudyEntity FindStudy(string studyUId)
        {
            return Studies.FirstOrDefault(s => s.StudyUID == studyUId);
        }
    }
}

namespace NovelDB.PatientDB
{
    public class ReportDao : IReportDao
    {
        private readonly NovelDataStore store = NovelDataStore.Current;

        public Task<IEnumerable<ReportResponse>> QueryReport(ReportRequest query)
        {
            lock (store)
            {
                var rows = store.Reports.Where(r =>
                {
                    var study = store.FindStudy(r.StudyUId);
                    return Like(r.PatientID, query.PatientID) && Like(r.PatientName, query.PatientName)
                        && Like(study?.StudyID, query.StudyID) && Like(r.AccessionNumber, query.AccessionNumber)
                        && Like(r.Modality, query.Modality) && Like(r.Sex, query.Sex)
                        && InDateRange(study?.StudyDate, query.StudyDateStart, query.StudyDateEnd)
                        && (query.PermissionStatus == null || query.PermissionStatus.Contains(r.Status));
                });
                IEnumerable<ReportResponse> result = JsonHelper.Convert<List<ReportResponse>>(rows);
                return Task.FromResult(result);
            }
        }

        /// <summary>
        /// 条件为空时不过滤；% 匹配任意字符
        /// </summary>
        private static bool Like(string value, string pattern)
        {
            if (string.IsNullOrEmpty(pattern))
            {
                return true;
            }
            return value != null && Regex.IsMatch(value, "^" + Regex.Escape(pattern).Replace("%", ".*") + "$");
        }

        private static bool InDateRange(string date, string start, string end)
        {
            if (string.IsNullOrEmpty(start) && string.IsNullOrEmpty(end))
            {
                return true;
            }
            if (!DateTime.TryParse(date, out DateTime value))
            {
                return false;
            }
            return (string.IsNullOrEmpty(start) || value >= DateTime.Parse(start))
                && (string.IsNullOrEmpty(end) || value <= DateTime.Parse(end));
        }

        /// <summary>
        /// 按医嘱查报告，没有则按检查查
        /// </summary>
        public ReportResponse QueryReportData(ReportRequest request)
        {
            lock (store)
            {
                var row = (string.IsNullOrEmpty(request.OrderId) ? null : store.Reports.LastOrDefault(r => r.OrderId == request.OrderId))
                    ?? store.Reports.LastOrDefault(r => r.StudyUId == request.StudyUId);
                return row == null ? null : JsonHelper.Convert<ReportResponse>(row);
            }
        }

        /// <summary>
        /// 新建报告，患者与检查字段取自检查；未知检查返回 null
        /// </summary>
        public ReportResponse CreateReportData(ReportRequest request)
        {
            lock (store)
            {
                var study = store.FindStudy(request.StudyUId);
                if (study == null)
                {
                    return null;
                }
                var row = JsonHelper.Convert<ReportRequest>(study);
                row.ID = store.Reports.Select(r => r.ID).DefaultIfEmpty(0).Max() + 1;
                row.Status = 0;
                row.CreateDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                row.OrderId = request.OrderId;
                store.Reports.Add(row);
                store.Save();
                return JsonHelper.Convert<ReportResponse>(row);
            }
        }

        /// <summary>
        /// 保存报告字段并流转状态：0/10 提交到 20；20 审核通过到 30（二级审核）或 40；30 通过到 40；退回到 10；50 发布
        /// </summary>
        public Task<DaoResult> SubmitReport(ReportRequest request)
        {
            lock (store)
            {
                var row = store.Reports.FirstOrDefault(r => r.ID == request.ID);
                if (row == null)
                {
                    return Task.FromResult(new DaoResult { Message = "报告不存在" });
                }
                switch (request.Status)
                {
                    case 0:
                    case 10:
                        row.Status = 20;
                        break;
                    case 20:
                        row.Status = !request.AuditAgreen ? 10 : store.ReportAuditLevel == 2 ? 30 : 40;
                        break;
                    case 30:
                        row.Status = request.AuditAgreen ? 40 : 10;
                        break;
                    case 50:
                        row.Status = 50;
                        row.ReportPath = request.ReportPath;
                        break;
                    default:
                        return Task.FromResult(new DaoResult { Message = "报告状态不能提交:" + request.Status });
                }
                row.Title = request.Title;
                row.StudyDescription = request.StudyDescription;
                row.DiagnosticResult = request.DiagnosticResult;
                row.ReportDoctor = request.ReportDoctor;
                row.ReviewDoctor = request.ReviewDoctor;
                row.ReportDate = request.ReportDate;
                row.ReporterID = request.ReporterID;
                row.Reviewer2ID = request.Reviewer2ID;
                row.AuditAgreen = request.AuditAgreen;
                row.AuditOpinion = request.AuditOpinion;
                store.Save();
                return Task.FromResult(new DaoResult { Success = true, Value = row.Status.ToString() });
            }
        }
    }

    public class ReportTemplateDao : IReportTemplateDao
    {
        private readonly NovelDataStore store = NovelDataStore.Current;

        /// <summary>
        /// 按检查的设备类型取模板
        /// </summary>
        public ReportTemplateEntity QueryReportTemplate(ReportTemplateRequest request)
        {
            lock (store)
            {
                var study = store.FindStudy(request.StudyUId);
                return study == null ? null : store.ReportTemplates.FirstOrDefault(t => t.Modality == study.Modality);
            }
        }
    }

    public class ReportCacheDao : IReportCacheDao
    {
        private readonly NovelDataStore store = NovelDataStore.Current;

        public bool AddModel(ReportCacheEntity entity)
        {
            lock (store)
            {
                store.ReportCaches.Add(JsonHelper.Convert<ReportCacheEntity>(entity));
                store.Save();
                return true;
            }
        }

        /// <summary>
        /// 报告最新的缓存
        /// </summary>
        public ReportCacheResponse QueryReportCache(ReportCacheEntity entity)
        {
            lock (store)
            {
                var row = store.ReportCaches.LastOrDefault(c => c.ReportID == entity.ReportID);
                return row == null ? null : JsonHelper.Convert<ReportCacheResponse>(row);
            }
        }
    }

    public class OtherDao : IOtherDao
    {
        private readonly NovelDataStore store = NovelDataStore.Current;

        public DaoResult AddOrders(OrderRequest request)
        {
            lock (store)
            {
                if (store.FindStudy(request.StudyUID) == null)
                {
                    return new DaoResult { Message = "检查不存在:" + request.StudyUID };
                }
                var order = new OrderResponse { OrderID = store.Orders.Select(o => o.OrderID).DefaultIfEmpty(0).Max() + 1, StudyUId = request.StudyUID };
                store.Orders.Add(order);
                store.Save();
                return new DaoResult { Success = true, Value = order.OrderID.ToString() };
            }
        }
    }
}

namespace NovelDB.KnowledgeBaseDB
{
    public class KnowledgeBaseDao : IKnowledgeBaseDao
    {
        private readonly NovelDataStore store = NovelDataStore.Current;

        /// <summary>
        /// 查询知识库的全部条目
        /// </summary>
        public IEnumerable<KnowledgeBaseEntity> QueryModel(KnowledgeBaseEntity query)
        {
            lock (store)
            {
                return store.KnowledgeBase.ToList();
            }
        }
    }
}

namespace NovelDB.SystemDB
{
    public interface IPermissionDao
    {
        Task<IEnumerable<string>> GetUserPermission(string userId);
    }

    public interface ISystemParameterDao
    {
        Task<int?> GetReportAuditLevel();
    }

    public class PermissionDao : IPermissionDao
    {
        private readonly NovelDataStore store = NovelDataStore.Current;

        public Task<IEnumerable<string>> GetUserPermission(string userId)
        {
            lock (store)
            {
                IEnumerable<string> result = userId != null && store.UserPermissions.TryGetValue(userId, out List<string> ids) ? ids.ToList() : new List<string>();
                return Task.FromResult(result);
            }
        }
    }

    public class SystemParameterDao : ISystemParameterDao
    {
        private readonly NovelDataStore store = NovelDataStore.Current;

        public Task<int?> GetReportAuditLevel()
        {
            return Task.FromResult(store.ReportAuditLevel);
        }
    }
}

namespace DataBase.Manager
{
    /// <summary>
    /// DAO 工厂：按接口创建实现
    /// </summary>
    public class DALFactory
    {
        private static readonly Dictionary<Type, Func<object>> daos = new Dictionary<Type, Func<object>>
        {
            { typeof(IReportDao), () => new ReportDao() },
            { typeof(IReportTemplateDao), () => new ReportTemplateDao() },
            { typeof(IReportCacheDao), () => new ReportCacheDao() },
            { typeof(IOtherDao), () => new OtherDao() },
            { typeof(IKnowledgeBaseDao), () => new KnowledgeBaseDao() },
            { typeof(IPermissionDao), () => new PermissionDao() },
            { typeof(ISystemParameterDao), () => new SystemParameterDao() },
        };

        public T CreateDAOInstance<T>()
        {
            return (T)daos[typeof(T)]();
        }
    }
}

namespace NovelDataBase.Helpers
{
    public static class DALFactoryManager
    {
        public static DALFactory PatientDALFactory { get; } = new DALFactory();
        public static DALFactory SystemDALFactory { get; } = new DALFactory();
    }
}
