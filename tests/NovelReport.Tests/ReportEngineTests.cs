/*
 * Renders the MedicalImaging report template with DevExpress against one shared
 * ReportEidtViewModel and checks the document that comes out. Every test builds its report through
 * Render, which binds the template's object data sources to the view model, and finds fields
 * through BrickOf. The tests check four things: that bound fields show the view model's values and
 * write edits back to it, that the report holds one image per ImageList entry, that read-only and
 * reloaded layouts behave as expected, and that PDF export writes the expected header, compression
 * and metadata.
 */
using DevExpress.DataAccess.ObjectBinding;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using NovelReport.Helpers;
using NovelReport.Template;
using NovelReport.ViewModels;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace NovelReport.Tests
{
    public class ReportEngineTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so edits and ImageList additions in
        /// one test never reach another; the three values set here are the ones the assertions look
        /// for.
        /// </summary>
        private readonly ReportEidtViewModel viewModel = new ReportEidtViewModel
        {
            PatientName = "李四",
            StudyDescription = "双肺纹理清晰",
            DiagnosticResult = "未见异常"
        };

        /// <summary>
        /// 与编辑器相同：模板中的对象数据源绑定到视图模型后生成文档
        /// </summary>
        private XtraReport Render(XtraReport report)
        {
            // Each ObjectDataSource in the template is pointed at the view model before
            // CreateDocument builds the bricks; a template without one would render unbound
            // fields.
            foreach (var source in report.ComponentStorage.OfType<ObjectDataSource>())
            {
                source.DataSource = viewModel;
            }
            report.CreateDocument();
            return report;
        }

        private static Brick BrickOf(XtraReport report, string dataMember)
        {
            // Matches the brick whose owning XRControl has a first data binding with this
            // DataMember; Single makes the test fail when a field is missing or bound twice, and
            // bricks without an XRControl owner or without bindings give null and never match.
            return report.PrintingSystem.Document.Bricks.Single(b => (b.BrickOwner as XRControl)?.DataBindings.FirstOrDefault()?.DataMember == dataMember);
        }

        [Fact]
        public void DocumentShowsTheViewModelAndEditingAFieldUpdatesIt()
        {
            var report = Render(new MedicalImaging());

            var diagnosis = BrickOf(report, "DiagnosticResult");
            Assert.Equal("未见异常", diagnosis.Text);
            Assert.Equal("李四", BrickOf(report, "PatientName").Text);
            Assert.True(diagnosis.Editable);

            // Simulates a user typing into the preview; the test expects the text to travel back
            // through the binding and mark the view model as changed.
            report.PrintingSystem.ChangeEditingField(diagnosis, "肺结节");

            Assert.Equal("肺结节", viewModel.DiagnosticResult);
            Assert.True(viewModel.DataChange);
        }

        [Fact]
        public void DocumentShowsOneImagePerReportImage()
        {
            viewModel.ImageList.Add(new ReportImageInfo { Path = "a.png" });
            viewModel.ImageList.Add(new ReportImageInfo { Path = "b.png" });

            var report = Render(new MedicalImaging());

            // Only bricks that carry an ImagePath are compared, and they must follow the ImageList
            // order.
            Assert.Equal(new[] { "a.png", "b.png" }, report.PrintingSystem.Document.Bricks.Where(b => b.ImagePath != null).Select(b => b.ImagePath));
        }

        [Fact]
        public void ReadOnlyReportHasNoEditableFieldAndIgnoresEdits()
        {
            var report = new MedicalImaging();
            // Read-only mode is applied before Render, so the document is built already locked.
            report.InitReadOnlyReport();
            Render(report);

            Assert.DoesNotContain(report.PrintingSystem.Document.Bricks, b => b.Editable);
            // The edit is still attempted, to prove it is ignored and not merely shown as
            // non-editable.
            report.PrintingSystem.ChangeEditingField(BrickOf(report, "DiagnosticResult"), "肺结节");

            Assert.Equal("未见异常", viewModel.DiagnosticResult);
            Assert.False(viewModel.DataChange);
        }

        [Fact]
        public void SavedTemplateLoadsBackAsAnEditableBoundReport()
        {
            // GetTempFileName creates an empty file that SaveLayoutToXml overwrites; loading it
            // into a plain XtraReport checks that the saved template alone keeps its bindings and
            // editability.
            var path = Path.GetTempFileName();
            new MedicalImaging().SaveLayoutToXml(path);
            var report = new XtraReport();
            report.LoadLayout(path);
            report.InitEditReport();
            Render(report);

            var findings = BrickOf(report, "StudyDescription");
            Assert.Equal("双肺纹理清晰", findings.Text);
            report.PrintingSystem.ChangeEditingField(findings, "右肺结节");
            Assert.Equal("右肺结节", viewModel.StudyDescription);
        }

        [Fact]
        public void ExportPdfWritesTheDocumentWithItsPdfOptions()
        {
            var path = Path.GetTempFileName();
            var report = Render(new MedicalImaging());

            report.ExportPdf(path);

            var pdf = Encoding.ASCII.GetString(File.ReadAllBytes(path));
            // Checks the PDF 1.4 header, Flate compression, the title and author as UTF-16 hex
            // strings with a FEFF byte-order mark, low JPEG quality, and the %%EOF trailer
            // followed by a newline.
            Assert.StartsWith("%PDF-1.4", pdf);
            Assert.Contains("/FlateDecode", pdf);
            Assert.Contains("/Title <FEFF" + Hex("Test Title") + ">", pdf);
            Assert.Contains("/Author <FEFF" + Hex("DX Documentation Team") + ">", pdf);
            Assert.Equal(PdfJpegImageQuality.Low, report.ExportOptions.Pdf.ImageQuality);
            Assert.EndsWith("%%EOF\n", pdf);
        }

        private static string Hex(string text)
        {
            // Encodes text as big-endian UTF-16 uppercase hex, so "A" becomes bytes 00 41 and
            // gives "0041".
            return string.Concat(Encoding.BigEndianUnicode.GetBytes(text).Select(b => b.ToString("X2")));
        }
    }
}
