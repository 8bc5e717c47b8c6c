/*
 * Checks that MapperHelper.Convert copies the edited view model's fields onto a ReportRequest that
 * is already loaded, while the request keeps the ID, Status and AuditOpinion it came with.
 */
using Novel.CommonUtil.Helpers;
using NovelDBDefine.DTO.Patient;
using NovelReport.ViewModels;
using Xunit;

namespace NovelReport.Tests
{
    public class SubmitMappingTests
    {
        [Fact]
        public void SubmitCopiesTheEditedViewModelOntoTheLoadedRequest()
        {
            var request = new ReportRequest { ID = 7, Status = 20, StudyDescription = "旧所见", AuditOpinion = "同意" };
            var viewModel = new ReportEidtViewModel { StudyDescription = "肺纹理清晰", DiagnosticResult = "未见异常", PatientAge = "45岁", ReportDoctor = "张医生" };

            MapperHelper.Convert<ReportRequest, ReportEidtViewModel>(viewModel, request);

            Assert.Equal("肺纹理清晰", request.StudyDescription);
            Assert.Equal("未见异常", request.DiagnosticResult);
            Assert.Equal("45岁", request.PatientAge);
            Assert.Equal("张医生", request.ReportDoctor);
            // The view model never sets these three fields, so the test expects the mapping to
            // keep the loaded values and not overwrite them with the view model's defaults.
            Assert.Equal(7, request.ID);
            Assert.Equal(20, request.Status);
            Assert.Equal("同意", request.AuditOpinion);
        }
    }
}
