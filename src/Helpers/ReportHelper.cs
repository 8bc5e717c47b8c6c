/*
 * Extension helpers for XtraReports. One exports a report to PDF with fixed options. The others
 * hook the report's BeforePrint event, so each time the document is built every label gets a
 * uniform font and data-bound labels are switched to read-only or editable. In edit mode, text
 * typed into a field is written by reflection into the object behind the label's object data
 * source, and a ReportEidtViewModel found there is marked changed. InitReadOnlyReport or
 * InitEditReport must be called before the document is created for the hook to run.
 */
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using NovelReport.ViewModels;
using System.Drawing.Printing;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace NovelReport.Helpers
{
    public static class ReportHelper
    {
        /// <summary>
        /// Sets compressed output, low JPEG image quality, two fonts left out of the file and fixed
        /// document metadata on the report's own PDF options, then writes the PDF to reportPath;
        /// the options stay set on the report afterwards.
        /// </summary>
        public static void ExportPdf(this XtraReport report, string reportPath)
        {
            // Specify PDF-specific export options via the PdfExportOptions class properties.
            PdfExportOptions pdfOptions = report.ExportOptions.Pdf;
            // Specify general options.
            pdfOptions.Compressed = true;
            pdfOptions.ImageQuality = PdfJpegImageQuality.Low;
            pdfOptions.NeverEmbeddedFonts = "Tahoma;Courier New";
            // Document Options allow you to specify document properties.
            pdfOptions.DocumentOptions.Application = "Test Application";
            pdfOptions.DocumentOptions.Author = "DX Documentation Team";
            pdfOptions.DocumentOptions.Keywords = "XtraReports, XtraPrinting";
            pdfOptions.DocumentOptions.Subject = "Test Subject";
            pdfOptions.DocumentOptions.Title = "Test Title";
            report.ExportToPdf(reportPath);
        }

        /// <summary>
        /// 初始化只读报告
        /// </summary>
        public static void InitReadOnlyReport(this XtraReport report)
        {
            // Each call adds one more BeforePrint handler; if both init methods are called, both
            // handlers run in subscription order and the one subscribed last decides the edit
            // flag.
            report.BeforePrint += delegate (object sender, PrintEventArgs args)
            {
                OnBeforePrint(report, false);
            };
        }

        /// <summary>
        /// 初始化可编辑报告
        /// </summary>
        public static void InitEditReport(this XtraReport report)
        {
            report.BeforePrint += delegate (object sender, PrintEventArgs args)
            {
                OnBeforePrint(report, true);
            };
        }

        private static void OnBeforePrint(XtraReport report, bool edit)
        {
            // Detaching first keeps at most one subscription of the static handler on the printing
            // system, since BeforePrint fires on every rebuild; removing a handler that is not
            // attached does nothing.
            report.PrintingSystem.EditingFieldChanged -= PrintingSystem_EditingFieldChanged;
            if (edit)
            {
                report.PrintingSystem.EditingFieldChanged += PrintingSystem_EditingFieldChanged;
            }
            AutoEdit(report, edit);
        }

        /// <summary>
        /// 自动设置报告字段编辑
        /// </summary>
        public static void AutoEdit(XtraReport report, bool edit)
        {
            // Every label, bound or not, has its font family replaced while its size and style are
            // kept.
            var list = report.AllControls<XRLabel>();
            list.ForEach(item => item.Font = new System.Drawing.Font("宋体", item.Font.Size, item.Font.Style));

            var dataBindingList = list.Where(item => item.DataBindings != null && item.DataBindings.Count > 0);
            foreach (var item in dataBindingList)
            {
                item.EditOptions.Enabled = edit;
                // The field ID is the first binding's data member, the same member the edit
                // handler later uses to find the property to write.
                item.EditOptions.ID = item.DataBindings.FirstOrDefault()?.DataMember;
            }
        }

        private static void PrintingSystem_EditingFieldChanged(object sender, EditingFieldEventArgs e)
        {
            // Only the label's first binding counts, and only when its source is an object data
            // source; e.g. a binding with DataMember PatientName sets PatientName on the wrapped
            // object to the brick's text, and a member with no matching public property is skipped
            // by the null check.
            var brick = e.EditingField.Brick;
            var label = brick.BrickOwner as XRLabel;
            if (label.DataBindings.Count > 0)
            {
                var binding = label.DataBindings[0];
                if (binding.DataSource is DevExpress.DataAccess.ObjectBinding.ObjectDataSource)
                {
                    var obj = (binding.DataSource as DevExpress.DataAccess.ObjectBinding.ObjectDataSource).DataSource;
                    var property = obj.GetType().GetProperty(binding.DataMember);
                    property?.SetValue(obj, brick.Text);
                    if (obj is ReportEidtViewModel)
                    {
                        (obj as ReportEidtViewModel).DataChange = true;
                    }
                }
            }
        }
    }
}
