// Stand-in for the workstation's patient workflow manager: the workstation sets the current
// workflow (the patient study being read), the module reads it and writes back the order ID.
namespace NovelPatientWorkflowMgrNS
{
    public class PatientStudyInfo
    {
        public string StudyUID { get; set; }
        public int OrderID { get; set; }
    }

    public class PatientWorkflow
    {
        public string PatientWorkflowUID { get; set; }
        public PatientStudyInfo PatientStudyInfo { get; set; }
    }

    public class NovelPatientWorkflowMgr
    {
        public static NovelPatientWorkflowMgr Instance { get; } = new NovelPatientWorkflowMgr();

        public PatientWorkflow CurrentWorkFlow { get; set; }
    }
}
