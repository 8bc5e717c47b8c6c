/*
 * Shows and edits a medical imaging report in a WPF control built on DevExpress reporting.
 * LoadData with an order id and a study id first makes sure an order and a report row exist. When
 * either is missing it creates them, along with a first cache row, then passes the report to the
 * second LoadData. That overload picks the visible buttons from the report status, the user's
 * permissions and the audit level. An editable report gets the knowledge base tree and a
 * template-based report whose object data sources are bound to a view model, while a status 50
 * report opens its saved document file. Save writes the view model to the cache; Submit, Audit and
 * Publish send reportRequestData through SubmitData, so LoadData must run before any button or
 * image method.
 */
using DataBase.Manager;
using DevExpress.XtraReports.UI;
using Novel.Common.Wpf;
using Novel.Common.Wpf.Converters;
using Novel.CommonUtil.Helpers;
using NovelDBDefine.DTO.Patient;
using NovelDBDefine.Entity.PatientDB;
using NovelReport.Helpers;
using NovelReport.Models;
using NovelReport.Template;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using static NovelDataBase.Helpers.DALFactoryManager;

namespace NovelReport.Views
{
    /// <summary>
    /// ReportEidtInfoView.xaml 的交互逻辑
    /// </summary>
    public partial class ReportEidtInfoView : UserControl
    {
        /// <summary>
        /// Static folders under the application base directory; the constructor creates Templates
        /// and Report on each instantiation if they are absent.
        /// </summary>
        static string basePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
        static string reportPath = Path.Combine(basePath, "Report");
        static string templatePath = Path.Combine(basePath, "Templates");

        NovelReport.ViewModels.ReportEidtViewModel viewModel;
        ReportRequest reportRequestData;
        /// <summary>
        /// Starts as the built-in MedicalImaging report. LoadData replaces it with a fresh one, and
        /// LoadTemplate replaces it with a layout loaded from a file.
        /// </summary>
        XtraReport report = new MedicalImaging();
        /// <summary>
        /// Set by LoadData when it creates a new report, otherwise queried lazily in
        /// LoadTemplateData. SaveCacheData reuses it so later saves keep the same ReportID.
        /// </summary>
        NovelDBDefine.DTO.Patient.ReportCacheResponse cacheEntity;
        NovelDB.IReportTemplateDao reportTemplateDao;
        NovelDB.IReportDao reportDao;
        NovelDB.IReportCacheDao cacheDao;
        NovelDB.IKnowledgeBaseDao knowledgeBaseDao;
        /// <summary>
        /// True only for status 50. It makes BtnSave_Click and OnClosing skip all saving.
        /// </summary>
        private bool readOnlyReport = false;
        private string orderId;
        /// <summary>
        /// Empty until a document file is opened or published. SaveReportFile reuses a non-empty
        /// value as the save target.
        /// </summary>
        string reportFilePath = "";
        /// <summary>
        /// Flat copy of every knowledge base node, which btnFind_Click searches and walks upward by
        /// ParentID.
        /// </summary>
        private List<TreeNodeModel> allNode = new List<TreeNodeModel>();
        string templateName = "MedicalImaging.repx";

        //关闭
        void Close()
        {
        }

        /// <summary>
        /// Choosing Cancel sets e.Cancel so the close is stopped. Yes saves to the cache before
        /// closing, and No closes and discards the changes.
        /// </summary>
        protected void OnClosing(CancelEventArgs e)
        {
            //只读报告，跳过保存操作
            if (readOnlyReport)
            {
            }
            else
            {
                // DataChange is cleared only by a successful SaveCacheData, so the prompt appears
                // again if that save failed.
                if (viewModel != null && viewModel.DataChange)
                {
                    MessageBoxResult result = MessageBox.Show("数据已修改，您还未保存，是否进行保存？", "", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                    if (result == MessageBoxResult.Cancel)
                    {
                        e.Cancel = true;
                        return;
                    }else if(result== MessageBoxResult.Yes)
                    {
                        SaveCacheData();
                    }
                }
            }
        }

        public ReportEidtInfoView()
        {
            InitializeComponent();

            //初始化本地文件夹
            if (!Directory.Exists(templatePath))
            {
                Directory.CreateDirectory(templatePath);
            }
            if (!Directory.Exists(reportPath))
            {
                Directory.CreateDirectory(reportPath);
            }
            // All four DAOs come from the patient DAL factory and are created once per control.
            var dalFactory = PatientDALFactory;
            reportTemplateDao = dalFactory.CreateDAOInstance<NovelDB.IReportTemplateDao>();
            reportDao = dalFactory.CreateDAOInstance<NovelDB.IReportDao>();
            cacheDao = dalFactory.CreateDAOInstance<NovelDB.IReportCacheDao>();
            knowledgeBaseDao = dalFactory.CreateDAOInstance<NovelDB.IKnowledgeBaseDao>();
        }

        public void LoadData(string orderId,string studyUId=null)
        {
            // Loading the same non-null order twice is a no-op, so the view model and any unsaved
            // edits stay as they are.
            if (this.orderId == orderId && this.orderId != null)
            {
                return;
            }
            this.orderId = orderId;
            cacheEntity = null;
            reportOperation.Visibility = Visibility.Visible;
            // With a null CurrentPermission the ?. yields null, which is not equal to 0, so the
            // permission load is skipped. It runs only when the list exists but is empty.
            if (ReportPermissionManager.CurrentPermission?.Count == 0)
            {
                var service = SystemDALFactory.CreateDAOInstance<NovelDB.SystemDB.IPermissionDao>();
                // .Result blocks the UI thread until the permission query finishes.
                var result =  service.GetUserPermission(Novel.CommonUtil.CommonData.UserId).Result;
                if (result != null && result.Count() > 0)
                {
                    ReportPermissionManager.CurrentPermission = ReportPermissionManager.Permission(result);
                }
                var paramService = SystemDALFactory.CreateDAOInstance<NovelDB.SystemDB.ISystemParameterDao>();
                // Keeps the current AuditLevel when the parameter query returns null.
                ReportPermissionManager.AuditLevel = paramService.GetReportAuditLevel().Result ?? ReportPermissionManager.AuditLevel;
            }
            if (string.IsNullOrEmpty(studyUId))
            {
                MessageBox.Show("StudyUId为空将取消操作");
                // Clearing the stored order id lets a later call with the same order id get past
                // the early return.
                this.orderId = null;
                return;
            }
            if (string.IsNullOrEmpty(orderId))
            {
                var orderDao= PatientDALFactory.CreateDAOInstance<NovelDB.IOtherDao>();
                // With no order id, a new order is created for the study, and its returned id
                // becomes the local orderId used for the report query.
                var orderResult=orderDao.AddOrders(new NovelDBDefine.DTO.Patient.OrderRequest { StudyUID = studyUId, SeriesUID = "",ProtocolID= 1 });
                if (orderResult.Success)
                {
                    orderId = orderResult.Value;
                    
                    //更新StudyInfo的orderID
                    var workflow = NovelPatientWorkflowMgrNS.NovelPatientWorkflowMgr.Instance.CurrentWorkFlow;
                    if(workflow!=null && workflow.PatientStudyInfo!=null)
                    {
                        // int.Parse throws if the returned order id is not an integer.
                        workflow.PatientStudyInfo.OrderID = int.Parse(orderId) ;
                    }
                    else
                    {
                        MessageBox.Show("监测到workflow为空");
                    }
                }
                else
                {
                    MessageBox.Show(orderResult.Message);
                    return;
                }

            }   
            var reportRequest = new ReportRequest { OrderId = orderId, StudyUId= studyUId };
            var data = reportDao.QueryReportData(reportRequest);
            // An empty CreateDateTime, or no data at all, is treated as "no report yet", so the
            // report row is created first.
            if (string.IsNullOrEmpty(data?.CreateDateTime))
            {
                data = reportDao.CreateReportData(reportRequest);
                if (data != null)
                    data.StudyDescription = "";
                if (data == null)
                {
                    MessageBox.Show("当前患者库检查表未能获取到信息，报告讲不允许操作。StudyUId:"+studyUId);
                    data = new NovelDBDefine.DTO.Patient.ReportResponse();
                    
                }
                var template = reportTemplateDao.QueryReportTemplate(new ReportTemplateRequest { StudyUId = studyUId });

                // The first cache row holds the serialized report response and the template chosen
                // for the study. Keeping it in cacheEntity means LoadTemplateData uses it without
                // querying the cache.
                cacheEntity = new NovelDBDefine.DTO.Patient.ReportCacheResponse();
                cacheEntity.CreateDateTime = DateTime.Now.ToString();
                cacheEntity.CreateUserID = "";
                if (data != null)
                {
                    cacheEntity.ReportID = data.ID;
                    cacheEntity.ReportContent = JsonHelper.Serialize(data);
                }
                cacheEntity.ReportTemplatePath = template?.Path;
                if (template != null)
                    cacheEntity.ReportTemplateID = template.ID;
                // The DTO is converted to the entity type through JSON before AddModel.
                var cacheEntityModel = Novel.CommonUtil.Helpers.JsonHelper.Convert<ReportCacheEntity>(cacheEntity);
                cacheDao.AddModel(cacheEntityModel);
            }
            LoadData(data);
        }

        /// <summary>
        /// 添加图像
        /// </summary>
        /// <param name="imagePath"></param>
        public void AddImage(string imagePath)
        {
            if (File.Exists(imagePath))
            {
                // Adding the image regenerates the preview at once. viewModel must already be set
                // by LoadData.
                viewModel.ImageList.Add(new ViewModels.ReportImageInfo { Path = imagePath });
                RefreshReport();
            }
        }
        /// <summary>
        /// 移除图像
        /// </summary>
        /// <param name="imagePath"></param>
        public void RemoveImage(string imagePath)
        {
            // Only the first entry with a matching path is removed.
            var model= viewModel.ImageList.FirstOrDefault(item => item.Path == imagePath);
            if (model != null)
            {
                viewModel.ImageList?.Remove(model);
                RefreshReport();
            }
        }
        /// <summary>
        /// 加载报告数据
        /// </summary>
        /// <param name="data"></param>
        public void LoadData(NovelDBDefine.DTO.Patient.ReportResponse data)
        {
            // A null data gives false here and falls to the default switch branch, which hides the
            // whole operation panel.
            readOnlyReport = data?.Status == 50;
            // The previous report's layout and document file are not carried over.
            report = new MedicalImaging();
            reportFilePath = "";
            // reportRequestData starts as a JSON copy of the loaded report. The switch below may
            // stamp the current user into it, and the button handlers send it.
            this.reportRequestData = Novel.CommonUtil.Helpers.JsonHelper.Convert<NovelDBDefine.DTO.Patient.ReportRequest>(data);
            //Status:
            //0、10 报告医生写入
            //20 审核一级审核
            //30 审核二级审核
            //40 最终报告
            //50 已发布
            int.TryParse(Novel.CommonUtil.CommonData.UserId, out int currentUserId);
            leftControl.Visibility = Visibility.Hidden;
            var auditLevel = ReportPermissionManager.AuditLevel;
            switch (data?.Status)
            {
                case 0:
                case 10:
                    //报告医生写入
                    //权限：检查医生权限
                    //操作：可保存、提交
                    var visibility = ReportPermissionManager.HasPermissionVisibility(ReportPermission.Writer);
                    btnSave.Visibility = visibility;
                    btnSubmit.Visibility = visibility;
                    // With audit level 0 the writer publishes directly, so Publish takes Submit's
                    // place.
                    if (auditLevel == 0)
                    {
                        btnPublish.Visibility = visibility;
                        btnSubmit.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        btnPublish.Visibility = Visibility.Hidden;
                    }
                    btnAudit.Visibility = Visibility.Hidden;
                    leftControl.Visibility = Visibility.Visible;
                    break;
                case 20:
                    //审核一级审核
                    //权限：医学中心疾病领域负责人
                    //操作 审核、发布
                    btnSave.Visibility = Visibility.Hidden;
                    btnSubmit.Visibility = Visibility.Hidden;
                    btnAudit.Visibility = ReportPermissionManager.HasPermissionVisibility(ReportPermission.Audit1);
                    if (auditLevel == 0)
                    {
                        btnPublish.Visibility = Visibility.Visible;
                    }
                    else if (auditLevel == 1 && btnAudit.Visibility == Visibility.Visible)
                    {
                        btnPublish.Visibility = Visibility.Visible;
                        reportRequestData.ReporterID = currentUserId;
                    }
                    else
                    {
                        btnPublish.Visibility = Visibility.Hidden;
                    }
                    break;
                case 30:
                    //审核二级审核
                    //权限：医学中心疾病领域负责人
                    //操作 审核、发布
                    btnSave.Visibility = Visibility.Hidden;
                    btnSubmit.Visibility = Visibility.Hidden;
                    btnAudit.Visibility = ReportPermissionManager.HasPermissionVisibility(ReportPermission.Audit2);
                    // At audit level 1 Publish is shown here whether or not the user holds Audit2.
                    if (auditLevel == 1)
                    {
                        btnPublish.Visibility = Visibility.Visible;
                        reportRequestData.ReporterID = currentUserId;
                    }
                    else if (auditLevel == 2 && btnAudit.Visibility == Visibility.Visible)
                    {
                        reportRequestData.Reviewer2ID = currentUserId;
                        btnPublish.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        btnPublish.Visibility = Visibility.Hidden;
                    }
                    break;
                // Status 40 shows only Publish, with no permission check.
                case 40:
                    btnSave.Visibility = Visibility.Hidden;
                    btnSubmit.Visibility = Visibility.Hidden;
                    btnAudit.Visibility = Visibility.Hidden;
                    btnPublish.Visibility = Visibility.Visible;
                    break;
                // Covers status 50, any other value and null data, hiding every operation button.
                default:
                    reportOperation.Visibility = Visibility.Hidden;
                    break;
            }
            // Only status 50 takes this branch, because readOnlyReport is set from it.
            if (readOnlyReport)
            {
                var path = data?.ReportPath;
                if (string.IsNullOrEmpty(path))
                {
                    MessageHelper.Show("报表文件不存在");
                }
                else
                    LoadReport(path);
            }
            else
            {
                // QueryModel(null) loads the whole knowledge base for the tree.
                var query = knowledgeBaseDao.QueryModel(null);
                BuildTree(query);
                LoadTemplateData(data);
            }
        }

        void LoadReport(string reportPath)
        {
            // The path is remembered even when the file is missing, in which case nothing is
            // opened.
            reportFilePath = reportPath;
            if (File.Exists(reportFilePath))
            {
                previewControl.OpenDocument(reportPath);
            }        
        }

        void RemoveBar()
        {
            var bar = this.FindChildren<DevExpress.Xpf.Bars.BarControl>(previewControl)?.FirstOrDefault();
            bar.AllowDrop = false;
            foreach (var item in bar.ItemLinks)
            {
                if (item is DevExpress.Xpf.Bars.BarButtonItemLink)
                {
                    var link = item as DevExpress.Xpf.Bars.BarButtonItemLink;
                    link.IsVisible = false;
                }
            }
        }
        /// <summary>
        /// Walks the visual tree depth-first and lazily, yielding each match before the matches
        /// inside it.
        /// </summary>
        IEnumerable<T> FindChildren<T>(DependencyObject parent) where T : class
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                    if (child is T dependencyObject)
                        yield return dependencyObject;
                    IEnumerable<T> children = FindChildren<T>(child);
                    foreach (T item in children)
                    {
                        yield return item;
                    }
                }
            }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            if (readOnlyReport)
            {
                return;
            }
            // SaveCacheData returns false when nothing changed, so an unchanged report saves
            // silently with no message.
            var result = SaveCacheData();
            if (result)
            {
                MessageBox.Show("保存成功");
            }
        }

        private async void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            SaveCacheData();
            // Status is reset to 0 before submitting; only the submit result is checked, not the
            // cache save.
            reportRequestData.Status = 0;
            var result = await SubmitData();
            if (result)
            {
                MessageBox.Show("提交成功");
                Close();
            }
        }

        private async void btnAudit_Click(object sender, RoutedEventArgs e)
        {
            AuditWindow auditWindow = new AuditWindow();
            auditWindow.Owner = Window.GetWindow(this);
            auditWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            auditWindow.ShowDialog();
            // AuditType -1 ends the audit without sending anything. A value of 1 records approval,
            // and any other value records rejection.
            if (auditWindow.AuditType == -1) return;
            reportRequestData.AuditAgreen = auditWindow.AuditType == 1;
            reportRequestData.AuditOpinion = auditWindow.Opinion;            
            var result = await AuditData();
            if (result)
            {
                MessageBox.Show("审核成功");
                Close();
            }
        }

        private async void btnPublish_Click(object sender, RoutedEventArgs e)
        {
            // The document file is written first, so reportFilePath is set by the time it goes
            // into the request.
            SaveReportFile();
            // Status 50 makes the report read-only the next time it is loaded.
            reportRequestData.Status = 50;
            reportRequestData.ReportPath = reportFilePath;
            var result = await SubmitData();
            if (result)
            {
                MessageBox.Show("发布成功");
            }
        }

        /// <summary>
        /// Requires viewModel to be set, so LoadData must have run first. It returns false both
        /// when nothing changed and when AddModel fails.
        /// </summary>
        bool SaveCacheData()
        {
            if (!viewModel.DataChange)
            {
                return false;
            }
            // The cache stores the whole view model as JSON, which LoadTemplateData deserializes
            // back into the view model.
            var json = JsonHelper.Serialize(viewModel);
            // A report loaded without a cache row gets its first cache entry here.
            cacheEntity = cacheEntity ?? new ReportCacheResponse { ReportID = reportRequestData.ID, CreateUserID = "" };
            cacheEntity.CreateDateTime = DateTime.Now.ToString();
            cacheEntity.ReportContent = json;
            var cacheEntityModel = Novel.CommonUtil.Helpers.JsonHelper.Convert<ReportCacheEntity>(cacheEntity);
            bool result = cacheDao.AddModel(cacheEntityModel);
            if (result)
            {
                viewModel.DataChange = false;
            }
            return result;
        }

        async Task<bool> SubmitData()
        {
            // Maps between the view model and reportRequestData through MapperHelper before
            // submitting. Status, ReportPath and the audit fields set by the callers travel in the
            // same object.
            Novel.CommonUtil.Helpers.MapperHelper.Convert<ReportRequest, NovelReport.ViewModels.ReportEidtViewModel>(viewModel, reportRequestData);
            var result=await reportDao.SubmitReport(this.reportRequestData);
            return result.Success;
        }

        /// <summary>
        /// Audit uses the same submit call. The approval flag and opinion have already been set on
        /// reportRequestData by btnAudit_Click.
        /// </summary>
        async Task<bool> AuditData()
        {
            //审核数据操作
            return await SubmitData();
        }


        void SaveReportFile()
        {
            // The report is switched to its read-only setup and regenerated, so the saved document
            // reflects the current view model.
            ReportHelper.InitReadOnlyReport(report);
            RefreshReport();
            // A report without a file gets a timestamped name down to milliseconds, for example
            // 20240101123045123.prnx. Later publishes of the same report reuse the same path and
            // overwrite it.
            if (string.IsNullOrEmpty(reportFilePath))
            {
                var filename = DateTime.Now.ToString("yyyyMMddHHmmssfff");
                reportFilePath = Path.Combine(reportPath, filename + ".prnx");
            }
            previewControl.Document.Save(reportFilePath);
        }

        /// <summary>
        /// Recursively gives each node the entries whose ParentID equals its ID. The children are
        /// JSON copies, so ParentID links must contain no cycle or the recursion never ends.
        /// </summary>
        private void SetChildrenNode(TreeNodeModel root,IEnumerable<NovelDBDefine.KnowledgeBaseEntity> data)
        {
            var children = data.Where(k => k.ParentID == root.ID);
            root.Children = Novel.CommonUtil.Helpers.JsonHelper.Convert<List<TreeNodeModel>>(children);
            foreach (var item in root.Children)
            {
                SetChildrenNode(item, data);
            }
        }

        private void BuildTree(IEnumerable<NovelDBDefine.KnowledgeBaseEntity> data)
        {
            // allNode keeps the flat list for searching, separate from the node copies shown in
            // the tree.
            allNode = Novel.CommonUtil.Helpers.JsonHelper.Convert<List<TreeNodeModel>>(data);
            var view = new List<NovelDBDefine.KnowledgeBaseEntity>();
            // Nodes with ParentID -1 are the roots, and entries that cannot be reached from a root
            // do not appear.
            var rootNode = data.Where(item => item.ParentID == -1);
            foreach (var item in rootNode)
            {
                var root = Novel.CommonUtil.Helpers.JsonHelper.Convert<TreeNodeModel>(item);
                // view is typed as a list of KnowledgeBaseEntity, so TreeNodeModel has to be
                // assignable to that type.
                view.Add(root);
                SetChildrenNode(root, data);
            }

            knowledgeTree.ItemsSource = view;
        }

        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            var keyWord = txtKeyWord.Text;
            // Matches by substring and then adds each match's ancestors up to the root, so the
            // filtered tree stays connected. The walk stops at a parent id not found in allNode;
            // such a match has no root, so it is not shown, as in the full tree.
            var selData = allNode.Where(item => item.Name.Contains(keyWord));
            List<TreeNodeModel> findData = new List<TreeNodeModel>();
            foreach (var item in selData)
            {
                findData.Add(item);
                var parentid = item.ParentID;
                while (parentid != -1)
                {
                    var rootItem = allNode.FirstOrDefault(k => k.ID == parentid);
                    if (rootItem == null) break;
                    parentid = rootItem.ParentID;
                    findData.Add(rootItem);
                }
            }
            // Distinct works on references, and every entry comes from allNode. For example, two
            // matches C and D under the same parent B and root A give C, B, A, D, B, A, which
            // reduces to C, B, A, D.
            var distinct = findData.Distinct().ToList();
            findData.Clear();

            
            foreach (var item in distinct.Where(item => item.ParentID == -1))
            {
                findData.Add(item);
                // SetChildrenNode rebuilds the children from the matched set only, so unmatched
                // siblings stay hidden.
                SetChildrenNode(item, distinct);
            }
            knowledgeTree.ItemsSource = findData;
            // ExpandAll is posted to run 100 ms later on the UI thread, not right after
            // ItemsSource is set.
            DoWork(() =>
            { 
                knowledgeTree.ExpandAll();
            }, 100);
        }

        public void DoWork(Action action, int millisecond = 500)
        {
            // The delay runs on a thread-pool thread, so the UI is not blocked, and the action is
            // then queued on the control's dispatcher.
            new Action(() =>
            {
                System.Threading.Thread.Sleep(millisecond);
                this.Dispatcher.BeginInvoke(action);
            }).BeginInvoke(null, null);
        }

        private void OnItemMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            TreeViewItem item = (TreeViewItem)sender;
            if (item == null) return;
            // Only the selected item acts on a double-click.
            if (!item.IsSelected)
            {
                return;
            }
            var model = item.DataContext as TreeNodeModel;
            if (model == null)
            {
                return;
            }
            // Nodes of Type 0 are ignored, so only nodes of other types change the report.
            if (model.Type == 0){
                return;
            }
            
            if (viewModel == null)
            {
                return;
            }
            // The chosen node's result and description replace the current text rather than being
            // appended to it.
            viewModel.DiagnosticResult = model.Result;
            viewModel.StudyDescription= model.Description;
            RefreshReport();
        }

        private void RefreshReport()
        {
            // CreateDocument regenerates the pages from the view model bound in LoadTemplateData.
            // Reassigning DocumentSource shows the new pages.
            report.CreateDocument();
            previewControl.DocumentSource = report;
        }

        private void LoadTemplate(string templatePath)
        {

            // On a missing file, report stays as it was (the MedicalImaging instance created in
            // LoadData) and is still used.
            if (!File.Exists(templatePath))
            {
                MessageBox.Show("该报告对应的报告模板文件不存在" + templatePath);
                Close();
                return;
            }
            report = new XtraReport();
            report.LoadLayout(templatePath);
            ReportHelper.InitEditReport(report);
        }
        void LoadTemplateData(NovelDBDefine.ReportEntity data)
        {
            // The cache is looked up by report ID only when LoadData did not just create one.
            if (cacheEntity == null&&data!=null)
            {
                cacheEntity=cacheDao.QueryReportCache(new ReportCacheEntity { ReportID = data.ID });
            }
            // Cached content takes priority over the report row, so saved edits are restored. With
            // neither cache nor data, an empty view model is used.
            if (cacheEntity != null)
            {
                string templatePath = cacheEntity.ReportTemplatePath;
                if (!string.IsNullOrEmpty(templatePath))
                {
                    LoadTemplate(templatePath);
                }
                viewModel = Novel.CommonUtil.Helpers.JsonHelper.Deserialize<ViewModels.ReportEidtViewModel>(cacheEntity.ReportContent);
            }
            else
            {
                if (data != null)
                {
                    viewModel = Novel.CommonUtil.Helpers.JsonHelper.Convert<ViewModels.ReportEidtViewModel>(data);
                }
                else
                {
                    viewModel = new NovelReport.ViewModels.ReportEidtViewModel();
                }
            }
            // Sex and age are converted for display before binding.
            viewModel.Sex = SexConverter.Convert(viewModel.Sex);
            viewModel.PatientAge = AgeConverter.Convert(viewModel.PatientAge);
            // Every ObjectDataSource in the report's component storage is pointed at the view
            // model, which is how edits to the view model reach the report.
            var collection = report.ComponentStorage;
            if (collection != null && collection.Count > 0)
            {
                foreach (var item in collection)
                {
                    if (item is DevExpress.DataAccess.ObjectBinding.ObjectDataSource)
                    {
                        (item as DevExpress.DataAccess.ObjectBinding.ObjectDataSource).DataSource = viewModel;
                    }
                }
            }
            // Scales the generated document to fit one page width.
            report.PrintingSystem.Document.AutoFitToPagesWidth = 1;
            report.CreateDocument();
            previewControl.DocumentSource = report;
        }

        private void btnTemplateSave_Click(object sender, RoutedEventArgs e)
        {
            // Always overwrites MedicalImaging.repx in the Templates folder with the current
            // layout.
            var path = Path.Combine(templatePath, templateName);
            report.SaveLayoutToXml(path);
        }

        private void btnSavePdf_Click(object sender, RoutedEventArgs e)
        {
            // Each export gets a new file named by time to the millisecond in the Report folder.
            var filename = DateTime.Now.ToString("yyyyMMddHHmmssfff");
            var savePath = Path.Combine(reportPath, filename + ".pdf");
            ReportHelper.ExportPdf(report, savePath);
        }

        private void BtnTemplateDesigner_Click(object sender, RoutedEventArgs e)
        {
            // The designer opens the same fixed template file that btnTemplateSave_Click writes.
            var path = Path.Combine(templatePath, templateName);
            var dialog = new ReportDesignerWindow();
            dialog.LoadReportTemplate(path);
            dialog.ShowDialog();
        }
    }
}
