/*
 * Modal dialog that collects an audit opinion and records which button closed it: audit sets
 * AuditType 1 and DialogResult true, back sets 0 and false, and cancel closes with AuditType still
 * -1 and Opinion unset.
 */
using System.Windows;
using System.Windows.Controls;

namespace NovelReport.Views
{
    /// <summary>
    /// AuditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AuditWindow : Window
    {
        public AuditWindow()
        {
            InitializeComponent();
        }

        public string Opinion
        {
            get;
            private set;
        }

        public int AuditType { get; private set; } = -1;

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void back_Click(object sender, RoutedEventArgs e) {

            AuditType = 0;
            this.Opinion = txtOpinion.Text;
            DialogResult = false;


        }

        private void audit_Click(object sender, RoutedEventArgs e)
        {
            AuditType = 1;
            this.Opinion = txtOpinion.Text;
            DialogResult = true;
        }
    }
}
