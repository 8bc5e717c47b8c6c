/*
 * Runs a WPF window that acts as the workstation host for the report module. Main calls Start
 * after Show and before Run. Start sets a current patient workflow, creates the module, registers
 * it on the bus node, sends an encrypted login and then a create-report request. The toolbar
 * buttons send add-image and remove-image events or open the report list. Every message goes
 * through Send, which packs one string into a protobuf msgDataServerRsp and posts its bytes under
 * a message ID. The module calls back through AddView, which gives its view a tab only once, and
 * OnModuleViewActivited, which selects that tab.
 */
using Google.Protobuf;
using Microsoft.Win32;
using Novel.CommonUtil.Helpers;
using NovelBusNodeCS;
using NovelCommunicateService.Entity;
using NovelDBAccess;
using NovelDBDefine.DTO.Patient;
using NovelModuleBaseNS;
using NovelPatientWorkflowMgrNS;
using NovelReport;
using NovelReport.Views;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ReportHost
{
    /// <summary>
    /// 示例宿主：扮演工作站，加载报告模块并通过总线驱动它
    /// </summary>
    public class HostWindow : Window, INovelWorkspace
    {
        private const string StudyUID = "1.2.840.113619.2.55.3.2831208452.1001";
        private readonly TabControl views = new TabControl();
        private readonly NovelBusNode busNode = new NovelBusNode();
        /// <summary>
        /// Path of the last image picked in AddImage, which the remove button sends. Before any
        /// image is picked it is null, and Send turns that into an empty string.
        /// </summary>
        private string lastImage;

        [STAThread]
        public static void Main()
        {
            var app = new Application();
            var window = new HostWindow();
            window.Show();
            window.Start();
            app.Run(window);
        }

        public HostWindow()
        {
            Width = 1200;
            Height = 800;
            var toolbar = new ToolBar();
            toolbar.Items.Add(Button("添加图像", AddImage));
            toolbar.Items.Add(Button("移除图像", () => Send("Report_RemoveReportImage_Event", lastImage)));
            // Each click opens a new, separate report list window.
            toolbar.Items.Add(Button("报告列表", () => new Window { Title = "报告列表", Width = 1000, Height = 600, Content = new ReportInfoView() }.Show()));
            var panel = new DockPanel();
            DockPanel.SetDock(toolbar, Dock.Top);
            panel.Children.Add(toolbar);
            panel.Children.Add(views);
            Content = panel;
        }

        private static Button Button(string text, Action action)
        {
            var button = new Button { Content = text, Margin = new Thickness(2) };
            button.Click += (sender, e) => action();
            return button;
        }

        /// <summary>
        /// 设置当前检查、加载模块、登录并请求生成报告
        /// </summary>
        private void Start()
        {
            NovelPatientWorkflowMgr.Instance.CurrentWorkFlow = new PatientWorkflow
            {
                PatientWorkflowUID = Guid.NewGuid().ToString(),
                PatientStudyInfo = new PatientStudyInfo { StudyUID = StudyUID }
            };
            var module = new NovelReportModule { workspace = this };
            Title = module.ModelName + " - " + module.ModelDisplayText;
            busNode.Regist(module);
            string keyStr = "";
            // GetKey takes the key text by reference. The key it returns encrypts the
            // semicolon-separated login string, which is sent as the login event before the report
            // is requested.
            var key = NovelCrypto.NovelCrypto.GetKey(ref keyStr);
            Send("SendMgrServer_LoginUserInfo_Event", NovelCrypto.NovelCrypto.Encryption("1;doctor;session;3;4;5", key));
            if (module.StartOnLoad)
            {
                AddView(module);
            }
            // The create-report request names the same StudyUID as the workflow set above.
            Send("Report_CreateReport_Event", JsonHelper.Serialize(new OrderResponse { StudyUId = StudyUID }));
        }

        private void Send(string messageId, string json)
        {
            var rsp = new msgDataServerRsp();
            // Google.Protobuf repeated fields reject null items, so a null string is sent as an
            // empty one.
            rsp.JsonRsp.Add(json ?? "");
            busNode.SendMessage(new BusMessage { sMessageID = messageId, pData = rsp.ToByteArray() });
        }

        private void AddImage()
        {
            var dialog = new OpenFileDialog { Filter = "图片文件|*.png;*.jpg" };
            if (dialog.ShowDialog() == true)
            {
                lastImage = dialog.FileName;
                Send("Report_AddReportImage_Event", lastImage);
            }
        }

        public void AddView(NovelModuleBase module)
        {
            // Tabs are matched by reference against the module stored in Tag, so calling AddView
            // again for the same module adds no second tab.
            if (!views.Items.OfType<TabItem>().Any(item => item.Tag == module))
            {
                views.Items.Add(new TabItem { Header = module.ModelDisplayText, Tag = module, Content = module.CreateView() });
            }
        }

        public void OnModuleViewActivited(NovelModuleBase module)
        {
            // If no tab holds the module, FirstOrDefault gives null and the selection is cleared.
            // The window is still brought to the front.
            views.SelectedItem = views.Items.OfType<TabItem>().FirstOrDefault(item => item.Tag == module);
            Activate();
        }
    }
}
