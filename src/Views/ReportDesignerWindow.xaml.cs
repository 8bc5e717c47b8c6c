/*
 * Window hosting the DevExpress report designer control, which callers fill either with an
 * XtraReport already built in memory or with a report template opened from a file path.
 */
using DevExpress.Xpf.Printing;
using DevExpress.Xpf.Reports.UserDesigner;
using DevExpress.XtraReports.UI;
using System.Windows;
using System.Windows.Controls;

namespace NovelReport.Views
{
    /// <summary>
    /// ReportDesignerWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ReportDesignerWindow : Window
    {
        public ReportDesignerWindow()
        {
            InitializeComponent();
        }
        public void LoadXtraReport(XtraReport report)
        {
            designerControl.OpenDocument(report);
        }
        public void LoadReportTemplate(string templatePath)
        {
            designerControl.OpenDocument(templatePath);
        }
    }
}
