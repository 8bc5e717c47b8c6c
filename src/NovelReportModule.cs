/*
 * Hosts the report editor inside the module framework and drives it from bus messages. CreateView
 * keeps one ReportEidtInfoView per patient workflow UID in dictControl and loads the current study
 * into it, and DestroyView drops that cache entry. Once registration succeeds, OnRegistResult
 * subscribes to four message IDs. OnReceiveMessage parses each payload, takes its first JSON
 * string and, by message ID, opens or loads a report, adds or removes an image, or sets the user's
 * rights. Those handlers act on modelUserControl, the editor last chosen by CreateView.
 */
using Novel.CommonUtil;
using Novel.CommonUtil.Helpers;
using NovelBusInterface;
using NovelModuleBaseNS;
using NovelReport;
using NovelReport.Helpers;
using NovelReport.Models;
using NovelReport.Views;
using NovelPatientWorkflowMgrNS;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using NovelCommunicateService.DTO;
using NovelCommunicateService.Entity;
using NovelBusNodeCS;
using Google.Protobuf.Collections;
using System.Linq;
using NovelCrypto;

namespace NovelReport
{
    public class NovelReportModule : NovelModuleBase
    {
        #region Module重写实现

        /// <summary>
        /// Null before the first CreateView and after DestroyView releases it, which is why the
        /// message handlers call it with ?. or create a view first.
        /// </summary>
        private ReportEidtInfoView modelUserControl;

        /// <summary>
        /// The empty string is the key when no workflow is current, in both CreateView and
        /// DestroyView.
        /// </summary>
        private Dictionary<string, UserControl> dictControl = new Dictionary<string, UserControl>();
        public NovelReportModule()
            : base()
        {
            ModuleControlPanel = new Control();
            registerModule = this;
        }
        #region 常用fiel
        /// <summary>
        /// Set by the constructor, so Instance returns the most recently constructed module, or
        /// null before any is built.
        /// </summary>
        static NovelReportModule registerModule;

        static public NovelReportModule Instance
        {
            get { return registerModule; }
        }
        #endregion

        public override string ModelName { get { return "NovelReportModule"; } }
        public override string ModelDisplayText { get { return "系统报告模块"; } }
        public override string ModuleIconFile { get { return null; } }
        public override bool StartOnLoad { get { return true; } }

        public override UserControl CreateView()
        {
            var workflow = NovelPatientWorkflowMgr.Instance.CurrentWorkFlow;
            string workflowUid = "";
            if (workflow != null)
            {
                workflowUid = workflow.PatientWorkflowUID;
            }
            // Switching back to a workflow returns its cached editor with its state, and a
            // workflow seen for the first time gets a new editor that is cached.
            if (dictControl.ContainsKey(workflowUid))
            {
                var control = dictControl[workflowUid];
                modelUserControl = control as ReportEidtInfoView;
            }
            else
            {
                modelUserControl = new ReportEidtInfoView();
                dictControl[workflowUid] = modelUserControl;
            }
            if (workflow?.PatientStudyInfo != null)
            {
                string studyId = workflow.PatientStudyInfo.StudyUID;
                // An empty StudyUID only warns, and loading still goes ahead with it.
                if (string.IsNullOrEmpty(studyId))
                {
                    MessageBox.Show("当前检查StudyUID为空");
                }
                int orderId = workflow.PatientStudyInfo.OrderID;
                // OrderID 0 means no order and is passed as null; for example 1234 is passed as
                // "1234".
                modelUserControl.LoadData(orderId == 0 ? null : orderId.ToString(), studyId);
            }
            return modelUserControl;
        }

        /// <summary>
        /// Forgets the workflow's cached editor, and the active one if it is that editor, so the
        /// destroyed view is released.
        /// </summary>
        public override bool DestroyView(string workflowUID)
        {
            // A missing workflow uses the empty-string key, as in CreateView.
            workflowUID = workflowUID ?? "";
            if (dictControl.TryGetValue(workflowUID, out UserControl view) && view == modelUserControl)
            {
                modelUserControl = null;
            }
            dictControl.Remove(workflowUID);
            return true;
        }

        #endregion
        public override void OnOtherBusNodeRegistNotify(INovelBusNode busNode, string sOtherBusNodeName)
        {
            return;

        }
        public override void OnOtherBusNodeUnregistNotify(INovelBusNode busNode, string sOtherBusNodeName)
        {
            return;
        }

        public override void OnRegistResult(INovelBusNode busNode, bool bSuccess, string strErrorInfo)
        {
            //订阅消息
            if (bSuccess)
            {

                // These IDs match the case labels in OnReceiveMessage, and a message ID left out
                // here is never delivered to it.
                List<string> lsSubscribeMesID = new List<string>();
                lsSubscribeMesID.Add("Report_CreateReport_Event");
                lsSubscribeMesID.Add("Report_AddReportImage_Event");
                lsSubscribeMesID.Add("Report_RemoveReportImage_Event");
                lsSubscribeMesID.Add("SendMgrServer_LoginUserInfo_Event");
                //1、调用Subscribe（）订阅消息；
                int  ret = ((NovelBusNode)BusNode).SubscribeMessage(lsSubscribeMesID);
                // A failed subscription is only logged and not retried.
                if(ret!=(int)MessageRetCode.Succeed)
                {
                    LogHelper.WriteLog("订阅消息失败");
                }
            }
            else
            {
                LogHelper.WriteLog("消息失败");
            }
        }
        // 显示编辑窗口
        ReportEidtWindow reportWindow = null;
        /// <summary>
        /// 获取当前编辑中的报告窗口
        /// </summary>
        private void GetCurrentEditWindow()
        {
            reportWindow = null;
            // Takes the first open window of that type, and reportWindow stays null when none is
            // open.
            Window editWindow = Application.Current.Windows.OfType<Window>().FirstOrDefault(item => item is ReportEidtWindow);
            if (editWindow != null)
            {
                reportWindow = editWindow as ReportEidtWindow;
            }

        }

        public override void OnReceiveMessage(INovelBusNode busNode, BusMessage busMessage)
        {
            // Every subscribed message is parsed as msgDataServerRsp, and only its first JsonRsp
            // entry is used; an empty list leaves jsonRsp null for each case to handle.
            NovelDBAccess.msgDataServerRsp rsp = NovelDBAccess.msgDataServerRsp.Parser.ParseFrom(busMessage.pData);
            string jsonRsp = null;
            if (rsp.JsonRsp.Count > 0)
            {
                jsonRsp = rsp.JsonRsp[0];
            }
            else
            {
                LogHelper.WriteLog("传入数据异常");
            }
            switch (busMessage.sMessageID)
            {
                case "Report_CreateReport_Event":
                    // An empty list leaves jsonRsp null, which reaches the null check below.
                    var order = jsonRsp == null ? null : Novel.CommonUtil.Helpers.JsonHelper.Deserialize<NovelDBDefine.DTO.Patient.OrderResponse>(jsonRsp);
                    if (order == null)
                    {
                        MessageBox.Show("请传入studyId");
                        return;
                    }
                    // Invoke runs the view work synchronously on the UI dispatcher; a view is
                    // created and added to the workspace only when none exists, and is then
                    // activated.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (modelUserControl == null)
                        {
                            CreateView();//创建报告界面
                            workspace.AddView(this);
                        }
                        workspace.OnModuleViewActivited(this);
                        string orderId = order.OrderID.ToString();
                        // Same rule as CreateView: an order ID of 0 becomes null.
                        if (orderId == "0")
                        {
                            orderId = null;
                        }
                        string studyId = order.StudyUId;
                        var workflow = NovelPatientWorkflowMgr.Instance.CurrentWorkFlow;
                        // A response without StudyUId falls back to the current workflow's study,
                        // which may itself be null.
                        if (string.IsNullOrEmpty(studyId))
                        {
                            studyId = workflow?.PatientStudyInfo?.StudyUID;
                        }
                        modelUserControl?.LoadData(orderId, studyId);
                    });

                    break;
                case "Report_AddReportImage_Event":
                    if (string.IsNullOrEmpty(jsonRsp))
                    {
                        MessageBox.Show("请传入图片路径");
                        return;
                    }
                    // The JSON string is passed unchanged as the image path, and with no editor
                    // the message is ignored.
                    modelUserControl?.AddImage(jsonRsp);
                    break;
                case "Report_RemoveReportImage_Event":
                    if (string.IsNullOrEmpty(jsonRsp))
                    {
                        MessageBox.Show("请传入图片路径");
                        return;
                    }
                    modelUserControl?.RemoveImage(jsonRsp);
                    break;
                case "SendMgrServer_LoginUserInfo_Event":  //添加权限
                    // Rights are cleared before any check, so an empty or undecryptable payload
                    // leaves the user with no permissions.
                    ReportPermissionManager.CurrentPermission.Clear();
                    string keyStr = "";
                    var key = NovelCrypto.NovelCrypto.GetKey(ref keyStr);
                    if(string.IsNullOrEmpty(jsonRsp))
                    {
                        MessageBox.Show("登录后无法获取Token");
                        return;
                    }
                    // The payload is decrypted with the key from GetKey, and an empty result
                    // leaves UserId and Rights unchanged.
                    string decoded = NovelCrypto.NovelCrypto.Decryption(jsonRsp, key);
                    if (!string.IsNullOrEmpty(decoded))
                    {
                        var arrstring = decoded.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        CommonData.UserId = arrstring[0];
                        // Fields split on ';' with empty entries dropped: the first is the user
                        // ID, the second and third are skipped, and the rest are rights. For
                        // example "u1;a;b;r1;r2" gives user u1 and rights r1 and r2. The Where
                        // query is deferred over arrstring.
                        CommonData.Rights = arrstring.Where((item, index) => { return index > 2; });
                    }
                    break;
            }
        }
    }

}
