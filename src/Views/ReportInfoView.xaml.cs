/*
 * Code-behind that binds the control to a new view model and opens windows from two buttons: a
 * modal designer for a picked .repx template, and a modeless report edit window.
 */
using Microsoft.Win32;
using NovelReport.ViewModels;
using System.Windows.Controls;

namespace NovelReport.Views
{
    /// <summary>
    /// ReportInfoView.xaml 的交互逻辑
    /// </summary>
    public partial class ReportInfoView : UserControl
    {
        public ReportInfoView()
        {
            InitializeComponent();

            // Each control instance gets its own view model, so bindings are not shared between
            // instances.
            this.DataContext = new ReportInfoViewModel();
        }

        /// <summary>
        /// 设计器
        /// </summary>
        private void BtnTemplateDesigner_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "模板文件|*.repx";

            // ShowDialog returns a nullable bool, and cancelling gives false, so no designer
            // opens.
            if (openFileDialog.ShowDialog() == true)
            {
                var filePath = openFileDialog.FileName;

                ReportDesignerWindow designerWindow = new ReportDesignerWindow();
                designerWindow.LoadReportTemplate(filePath);
                designerWindow.ShowDialog();
            }
        }

        /// <summary>
        /// 生成报告
        /// </summary>
        private void btnCreateReport_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ReportEidtWindow window = new ReportEidtWindow();
            // The same fixed identifier is loaded on every click.
            window.LoadData("0faff399-bad1-4025-b6c6-d90d05cb6666");
            window.Show();
        }
    }
}
