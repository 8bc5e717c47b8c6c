/*
 * Shows one study's report in a DevExpress preview and moves it through the write, audit and
 * publish steps. Edits go through a view model that is bound to the report's object data sources.
 * LoadData(string) fetches the report row, or creates it along with a cache row holding the
 * study's template path, then hands off to LoadData(ReportResponse), which picks the visible
 * buttons from the report status and the audit level. Editable reports load their template, the
 * cached view model and a knowledge-base tree; status 50 reports open a saved document file
 * instead. The view model, request object and cache entry are shared fields, so LoadData must run
 * before any button handler.
 */
using DataBase.Manager;
using DevExpress.DataAccess.ObjectBinding;
using Novel.CommonUtil;
using Novel.CommonUtil.Helpers;
using Novel.Common.Wpf;
using Novel.Common.Wpf.Converters;
using NovelDataBase.Helpers;
using NovelDB;
using NovelDB.SystemDB;
using NovelDBDefine;
using NovelDBDefine.DTO.Patient;
using NovelDBDefine.Entity.PatientDB;
using NovelReport.Helpers;
using NovelReport.Models;
using NovelReport.Template;
using NovelReport.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace NovelReport.Views
{
    /// <summary>
    /// ReportEidtWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ReportEidtWindow : Window
    {
        #region CONST
        /// <summary>
        /// All file paths sit under a Data folder beside the executable; the constructor creates
        /// the Templates and Report subfolders when they are absent.
        /// </summary>
        private static string basePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
        private static string reportPath = Path.Combine(basePath, "Report");
        private static string templatePath = Path.Combine(basePath, "Templates");
        #endregion


        #region FIELD
        /// <summary>
        /// Starts as a MedicalImaging instance; LoadTemplate replaces it when the cache names a
        /// template file, and every refresh, export and template save works on whichever instance
        /// is current.
        /// </summary>
        DevExpress.XtraReports.UI.XtraReport report = new MedicalImaging();
        /// <summary>
        /// True once the loaded report has status 50; it makes Save and the close prompt do
        /// nothing.
        /// </summary>
        bool readOnlyReport = false;
        /// <summary>
        /// Set when a published report is opened, or generated with a timestamp on the first
        /// publish, so later publishes in this window overwrite the same file.
        /// </summary>
        string reportFilePath = "";
        ReportEidtViewModel viewModel;
        /// <summary>
        /// Request sent by submit, audit and publish. It is built from the loaded report, may get
        /// reviewer IDs stamped in LoadData, and is filled from the view model just before sending.
        /// </summary>
        private ReportRequest reportRequestData = null;
        /// <summary>
        /// Created by LoadData(string) for a new report, otherwise queried in LoadTemplateData, or
        /// created on the first save when neither found one.
        /// </summary>
        private ReportCacheResponse cacheEntity = null;
        private IReportTemplateDao reportTemplateDao;
        private IReportDao reportDao;
        private IReportCacheDao cacheDao;
        private IKnowledgeBaseDao knowledgeBaseDao;
        /// <summary>
        /// Flat list of every knowledge-base node, which the search uses to rebuild a filtered
        /// tree.
        /// </summary>
        private List<TreeNodeModel> allNode = new List<TreeNodeModel>();
        /// <summary>
        /// File name used under the Templates folder by the template save and designer buttons.
        /// </summary>
        private string templateName = "MedicalImaging.repx";
        #endregion

     
        public ReportEidtWindow()
        {
            InitializeComponent();
           if(!Directory.Exists(templatePath))
            {
                Directory.CreateDirectory(templatePath);
            }
            if(!Directory.Exists(reportPath))
            {
                Directory.CreateDirectory(reportPath);
            }

            // All four DAOs come from the patient factory; permissions are read through the system
            // factory in LoadData.
            DALFactory instance = DALFactoryManager.PatientDALFactory;
            this.reportTemplateDao = instance.CreateDAOInstance<IReportTemplateDao>();
            this.reportDao = instance.CreateDAOInstance<IReportDao>();
            this.cacheDao = instance.CreateDAOInstance<IReportCacheDao>();
            this.knowledgeBaseDao = instance.CreateDAOInstance<IKnowledgeBaseDao>();
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        /// <param name="studyUId"></param>
        public void LoadData(string studyUId)
        {

            // Runs only when the shared permission list exists and is empty; a null list makes the
            // comparison false, so nothing is loaded then.
            if (ReportPermissionManager.CurrentPermission?.Count == 0)
            {
                IPermissionDao authDao = DALFactoryManager.SystemDALFactory.CreateDAOInstance<IPermissionDao>();
                // Blocks on the async query. A null or empty result leaves the list empty, so the
                // next LoadData call queries again.
                var permissions = authDao.GetUserPermission(CommonData.UserId).Result;
                if (permissions != null && permissions.Count() > 0)
                {
                    ReportPermissionManager.CurrentPermission = ReportPermissionManager.Permission(permissions);
                }
                ISystemParameterDao sysDao = DALFactoryManager.PatientDALFactory.CreateDAOInstance<ISystemParameterDao>();
                // `.Result` blocks the UI thread until the query finishes. With no stored audit
                // level the previous level is kept.
                ReportPermissionManager.AuditLevel = sysDao.GetReportAuditLevel().Result ?? ReportPermissionManager.AuditLevel;
            }

            var request = new ReportRequest()
            {
                StudyUId = studyUId
            };
            var data = reportDao.QueryReportData(request);
            // A missing row, or one without a creation time, counts as a new report: a row is
            // created and a cache entry is stored with the study's template path, so
            // LoadTemplateData later finds that entry and loads the template.
            if (string.IsNullOrEmpty(data?.CreateDateTime))
            {
                //查询报告模板
                var template = reportTemplateDao.QueryReportTemplate(new ReportTemplateRequest()
                {
                    StudyUId = studyUId
                });
                data = reportDao.CreateReportData(request);
                // The cache starts with the new report row serialized as its content, which
                // LoadTemplateData deserializes into the view model.
                cacheEntity = new ReportCacheResponse()
                {
                    ReportID = data.ID,
                    CreateDateTime = DateTime.Now.ToString(),
                    CreateUserID="",
                    ReportContent = JsonHelper.Serialize(data),
                    ReportTemplatePath = template?.Path
                };
                if (template != null)
                {
                    cacheEntity.ReportTemplateID = template.ID;
                }
                var cacheEntityModel = JsonHelper.Convert<ReportCacheEntity>(cacheEntity);
                cacheDao.AddModel(cacheEntityModel);
            }
           
            LoadData(data);
        }

       public void AddImage(string imagePath)
        {
            // Paths not on disk are ignored without a message. viewModel must already have been
            // set by LoadTemplateData.
            if(File.Exists(imagePath) )
            {
                viewModel.ImageList.Add(new ReportImageInfo() { Path = imagePath });
                RefreshReport();
            }
        }

        public void  RemoveImage(string imagePath)
        {
            // Matches on the exact path and removes only the first match, so a path added twice
            // needs two calls.
            var reportImage = viewModel.ImageList.FirstOrDefault(item => item.Path == imagePath);
            if(reportImage!=null)
            {
                viewModel.ImageList?.Remove(reportImage);
                RefreshReport();
            }
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        /// <param name="data"></param>
        public void LoadData(ReportResponse data)
        {
            //已发布 只读模式
            readOnlyReport = data?.Status == 50;
          
            //编辑 审核相关的编辑信息
            reportRequestData = JsonHelper.Convert<ReportRequest>(data);
            // A non-numeric user ID leaves userID at 0, and that 0 is what gets stamped as
            // reporter or reviewer.
            int.TryParse(CommonData.UserId, out int userID);
            // The knowledge-base panel is hidden by default and shown only for statuses 0 and 10.
            leftControl.Visibility = Visibility.Collapsed;
            int auditLevel = ReportPermissionManager.AuditLevel;
            // Statuses 0 and 10: writers see Save. With audit level 0 they publish directly and
            // Submit is hidden; at any other level they submit and Publish is hidden.
            if (data.Status == 0 || data.Status == 10)
            {
                var visibility = ReportPermissionManager.HasPermissionVisibility(ReportPermission.Writer);
                btnSave.Visibility = visibility;
                btnSubmit.Visibility = visibility;
                if (auditLevel == 0)
                {
                    btnPublish.Visibility = visibility;
                    btnSubmit.Visibility = Visibility.Collapsed;
                }
                else
                {
                    btnPublish.Visibility = Visibility.Collapsed;
                }
                btnAudit.Visibility = Visibility.Collapsed;
                leftControl.Visibility = Visibility.Visible;
            }
            else if (data.Status == 20)
            {
                // Status 20: only first-level auditors see Audit. Level 0 shows Publish to
                // everyone, level 1 shows it to an auditor and records them as ReporterID, and
                // higher levels hide it.
                btnSave.Visibility = Visibility.Collapsed;
                btnSubmit.Visibility = Visibility.Collapsed;
               
                btnAudit.Visibility = ReportPermissionManager.HasPermissionVisibility(ReportPermission.Audit1);

                if (auditLevel == 0)
                {
                    btnPublish.Visibility = Visibility.Visible;
                }
                else if(auditLevel==1 && btnAudit.Visibility==Visibility.Visible)
                {
                    btnPublish.Visibility = Visibility.Visible;
                    reportRequestData.ReporterID = userID;
                }
                else
                {
                    btnPublish.Visibility = Visibility.Collapsed;
                }
            }
            else if (data.Status == 30)
            {
                // Status 30: second-level auditors see Audit. Level 1 shows Publish to everyone
                // and records the user as ReporterID; level 2 shows it only to a second-level
                // auditor, recorded as Reviewer2ID.
                btnSave.Visibility = Visibility.Collapsed;
                btnSubmit.Visibility = Visibility.Collapsed;
                btnAudit.Visibility = ReportPermissionManager.HasPermissionVisibility(ReportPermission.Audit2);
               
                if (auditLevel == 1)
                {
                    btnPublish.Visibility = Visibility.Visible;
                    reportRequestData.ReporterID = userID;
                } else if ( auditLevel == 2 && btnAudit.Visibility == Visibility.Visible)
                {
                    reportRequestData.Reviewer2ID = userID;
                    btnPublish.Visibility = Visibility.Visible;
                }
                else
                {
                    btnPublish.Visibility = Visibility.Collapsed;
                }
            } else if (data.Status == 40)
            {
                // Status 40 shows only Publish, with no permission check.
                btnSave.Visibility = Visibility.Collapsed;
                btnSubmit.Visibility = Visibility.Collapsed;
                btnAudit.Visibility = Visibility.Collapsed;
                btnPublish.Visibility = Visibility.Visible;
            }
            else
            {
                // Any other status, 50 included, hides the whole operation bar.
                reportOperation.Visibility = Visibility.Collapsed;
            }
            // Published reports open the saved document instead of rendering the template; an
            // empty path shows a message and leaves the preview empty.
            if(readOnlyReport)
            {
                var reportPath = data?.ReportPath;
                if (string.IsNullOrEmpty(reportPath))
                {
                    MessageHelper.Show("报表文件不存在");
                    return;
                }
                    LoadReport(reportPath);
            }
            else
            {
                // The knowledge base is queried with a null filter and rebuilt into the tree on
                // each load, before the template is rendered.
                var knowledgeBase = knowledgeBaseDao.QueryModel(null);
                BuildTree(knowledgeBase);
                LoadTemplateData(data);
            }
            
            
        }

        private void LoadReport(string reportPath)
        {
            // The path is kept even when the file is missing, so a later publish saves to it.
            this.reportFilePath = reportPath;
            if (File.Exists(reportFilePath))
            {
                this.previewControl.OpenDocument(reportPath);
            }
        }

        private void RemoveBar()
        {
            
            // Finds the first DevExpress bar inside the preview and hides its button links; links
            // of other types stay as they are.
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
        /// Walks the visual tree depth-first and yields each match before its own descendants,
        /// still descending below a match. The walk is lazy, so the tree is read only as the caller
        /// enumerates.
        /// </summary>
        private IEnumerable<T> FindChildren<T>(DependencyObject parent)
            where T : class
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                    T t = child as T;
                    if (t != null)
                    {
                        yield return t;
                    }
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
                return;
            // A false result also covers the case where nothing changed, so the message appears
            // only when changed data was actually stored.
            var result = SaveCacheData();
            if(result)
            {
                System.Windows.MessageBox.Show("保存成功");
            }

        }
        private async void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            // Caches unsaved edits first but ignores the result, so submission goes ahead even if
            // the cache write fails. The status is set to 0 before the request is sent.
            SaveCacheData();
            reportRequestData.Status = 0;
            var result = await SubmitData();
            if (result)
            {
                System.Windows.MessageBox.Show("提交成功");
                this.Close();
            }
        }
        private async void btnAudit_Click(object sender, RoutedEventArgs e)
        {
            var auditWindow = new Views.AuditWindow();
            auditWindow.Owner = this;
            auditWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            auditWindow.ShowDialog();
            // An AuditType of -1 ends the handler with nothing sent; 1 sets AuditAgreen to true
            // and any other value sets it to false.
            if (auditWindow.AuditType == -1) return;
            reportRequestData.AuditAgreen = auditWindow.AuditType==1;
            reportRequestData.AuditOpinion = auditWindow.Opinion;
            // Audit reuses the submit path; the verdict and opinion travel in the same request.
            var result = await AuditData();
            if (result)
            {
                System.Windows.MessageBox.Show("审核成功");
                this.Close();
            }
        }

        private async void btnPublish_Click(object sender, RoutedEventArgs e)
        {
            // The document file is written first, so ReportPath points at the file just saved.
            // Status 50 then makes later loads open the report read-only.
            SaveReportFile();
            this.reportRequestData.Status = 50;
            this.reportRequestData.ReportPath = reportFilePath;
            var result = await SubmitData();
            if (result)
            {
                System.Windows.MessageBox.Show("发布成功");
            }
        }
      


        /// <summary>
        /// 缓存数据
        /// </summary>
        /// <returns></returns>
        private bool SaveCacheData()
        {
            // Nothing is written when the view model reports no changes, and false is returned in
            // that case as well.
            if(viewModel.DataChange==false)
            {
                return false;
            }

            // The whole view model is stored as JSON, the same shape LoadTemplateData deserializes
            // when the report is reopened.
            string data = JsonHelper.Serialize(viewModel);
            // A report loaded without a cache row gets its first cache entry here.
            cacheEntity = cacheEntity ?? new ReportCacheResponse { ReportID = reportRequestData.ID, CreateUserID = "" };
            cacheEntity.CreateDateTime = DateTime.Now.ToString();
            cacheEntity.ReportContent = data;
            var cacheEntityModel = JsonHelper.Convert<ReportCacheEntity>(cacheEntity);
            // DataChange is cleared only after a successful write, so a failed save still triggers
            // the prompt on close.
            bool result = cacheDao.AddModel(cacheEntityModel);
            if (result)
            {
                viewModel.DataChange = false;
            }
            return result;
        }

        private async Task<bool> SubmitData()
        {
            // View-model values are copied into the shared request just before sending; the
            // result's Success flag is the only outcome reported.
            MapperHelper.Convert(viewModel, reportRequestData);
            var result = await reportDao.SubmitReport(reportRequestData);
            return result.Success;
        }
        private async Task<bool> AuditData()
        {
            return await SubmitData();
        }

        private void SaveReportFile()
        {
            
            // The report gets its read-only setup and is re-rendered, so the saved document
            // reflects the current view model.
            ReportHelper.InitReadOnlyReport(this.report);
            RefreshReport();
            if (string.IsNullOrEmpty(reportFilePath))
            { 
                // The name is the current time down to milliseconds (yyyyMMddHHmmssfff), which
                // gives a 17-digit name with the .prnx extension.
                string fileName = DateTime.Now.ToString("yyyyMMddHHmmssfff");
                 reportFilePath = Path.Combine(reportPath, fileName + ".prnx");
            }
            // Saves the preview's current rendered document, not the report layout.
            previewControl.Document.Save(reportFilePath);
        }
        #region 知识库

        private void SetChildrenNode(TreeNodeModel root, IEnumerable<KnowledgeBaseEntity> data)
        {
            // Attaches every entity whose ParentID equals this node's ID, converted to tree nodes,
            // then recurses into each child. Each level rescans the whole list.
            var children = data.Where(k => k.ParentID == root.ID);
            root.Children = JsonHelper.Convert<List<TreeNodeModel>>(children);
            foreach (TreeNodeModel item in root.Children)
            {
                SetChildrenNode(item, data);
            }
        }
        private void BuildTree(IEnumerable<KnowledgeBaseEntity> data)
        {
            // allNode keeps the flat list for searching, while the displayed tree is built
            // separately starting from the entities whose ParentID is -1.
            allNode = JsonHelper.Convert<List<TreeNodeModel>>(data);
            List<KnowledgeBaseEntity> tree = new List<KnowledgeBaseEntity>();

            // Roots are nodes with ParentID -1; a node whose parent chain never reaches -1 does
            // not appear in the tree.
            var rootNode = data.Where(item => item.ParentID == -1);
            foreach (var item in rootNode)
            {
                var rootNodeModel = JsonHelper.Convert<TreeNodeModel>(item);
                tree.Add(rootNodeModel);
                SetChildrenNode(rootNodeModel, data);
              
            }

            knowledgeTree.ItemsSource = tree;


        }

        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            var keyWord = txtKeyWord.Text;
            // A case-sensitive substring match on Name, so an empty keyword matches every node.
            var selData = allNode.Where(item => item.Name.Contains(keyWord));
            //往上查询树级结构
            List<TreeNodeModel> findAllData = new List<TreeNodeModel>();
            foreach (var item in selData)
            {
                findAllData.Add(item);
                // Each match is followed up to its root so that the filtered tree keeps the path
                // to it. The walk stops at a parent ID missing from `allNode`, and such a match,
                // like in the full tree, has no root to show under.
                var currentID = item.ParentID;
                while (currentID != -1)
                {
                    var itemCurrent= allNode.FirstOrDefault(k => k.ID == currentID);
                    if (itemCurrent == null) break;
                    currentID = itemCurrent.ParentID;
                    findAllData.Add(itemCurrent);
                }

            }
            // Removes repeats. For example, a root shared by two matched leaves is added twice
            // above but kept once here.
            var childData = findAllData.Distinct().ToList();
            findAllData.Clear();

            // Rebuilt from the collected set only, so non-matching siblings drop out while
            // ancestors of matches remain.
            foreach (var item in childData.Where(item => item.ParentID == -1))
            {
                findAllData.Add(item);
                SetChildrenNode(item, childData);
            }
            knowledgeTree.ItemsSource = findAllData;
            // Expansion waits 100 ms so the TreeView can generate containers for the new items
            // first; ExpandAll skips any item that has no container yet.
            DoWork(() =>
            {
                this.knowledgeTree.ExpandAll();
            }, 100);

        }

        /// <summary>
        /// The wait happens on a background thread through the delegate's BeginInvoke, and the
        /// action is then queued on the window's dispatcher, so the UI thread is not blocked during
        /// the sleep.
        /// </summary>
        public void DoWork(Action action, int millisecond = 500)
        {
            new Action(() =>
            {
                Thread.Sleep(millisecond);
                this.Dispatcher.BeginInvoke(action);
            }).BeginInvoke(null, null);

        }
        private void OnItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

            var item = sender as TreeViewItem;
            if (item == null)
            {
                return;
            }
            // Requiring selection means a double-click that bubbles up through parent items is
            // handled only by the item that is actually selected.
            if (!item.IsSelected)
            {
                return;
            }
            var node = item.DataContext as TreeNodeModel;
            if (node == null)
            {
                return;
            }
            // Type 0 nodes do nothing. Any other type overwrites the diagnosis and description
            // fields with the node's text and re-renders the report.
            if (node.Type == 0)
            {    
                return;
            }
            if (viewModel == null)
            {
                return;
            }
            viewModel.DiagnosticResult = node.Result;
            viewModel.StudyDescription = node.Description;
            RefreshReport();
        }
        #endregion

        private void RefreshReport()
        {
            // The document is regenerated before the source is reassigned, so that changes in the
            // view model appear in the preview.
            this.report.CreateDocument();
            this.previewControl.DocumentSource = report;
        }

        private void LoadTemplate(string templatePath)
        {
            // A missing template shows its path and closes the window. LoadTemplateData still
            // continues after this returns, using the current report object.
            if (!File.Exists(templatePath))
            {
                System.Windows.MessageBox.Show("该报告对应的报告模板文件不存在" + templatePath);
                Close();
                return;
            }
            // A new report object replaces the current one and then gets its edit setup from
            // ReportHelper.
            this.report = new DevExpress.XtraReports.UI.XtraReport();
            report.LoadLayout(templatePath);
            ReportHelper.InitEditReport(report);
        }

        /// <summary>
        /// 加载模板
        /// </summary>
        /// <param name="data"></param>
        private void LoadTemplateData(ReportEntity data)
        {
            if (data == null) return;
            // The cache entry created by LoadData(string) is reused; otherwise the stored entry is
            // queried by report ID.
            if (cacheEntity == null)
            {
                cacheEntity = cacheDao.QueryReportCache(new ReportCacheEntity() { ReportID = data.ID });
            }

            if (cacheEntity != null)
            {
                string templatePath = cacheEntity.ReportTemplatePath;
                if (!string.IsNullOrEmpty(templatePath))
                {
                    this.LoadTemplate(templatePath);

                }
                // When a cache entry exists, its JSON content takes precedence over the row's
                // fields. With no entry, the view model comes straight from the report row and the
                // current report layout is kept.
                viewModel = JsonHelper.Deserialize<ReportEidtViewModel>(cacheEntity.ReportContent);
            }
            else
            {
                viewModel = JsonHelper.Convert<ReportEidtViewModel>(data);
            }
            // Sex and age are converted for display after loading, whichever source was used.
            viewModel.Sex = SexConverter.Convert(viewModel.Sex);
            viewModel.PatientAge = AgeConverter.Convert(viewModel.PatientAge);
            // Every ObjectDataSource in the report is pointed at the view model; this is how
            // view-model values reach the rendered report.
            var collection = report.ComponentStorage;
            if (collection != null && collection.Count > 0)
            {
                foreach (var item in collection)
                {
                    if (item is ObjectDataSource)
                    {
                        (item as ObjectDataSource).DataSource = viewModel;
                    }
                }
            }
            // Fits the document to one page width.
            report.PrintingSystem.Document.AutoFitToPagesWidth = 1;
            report.CreateDocument();
            this.previewControl.DocumentSource = report;
        }
        protected override void OnClosing(CancelEventArgs e)
        {
            // Read-only reports close without a prompt.
            if (readOnlyReport)
                return;
            if (viewModel != null && viewModel.DataChange)
            {
                // Cancel keeps the window open, Yes caches the data before closing, and No closes
                // and drops the edits.
                var result = System.Windows.MessageBox.Show("数据已修改，您还未保存，是否进行保存？", "", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (result == MessageBoxResult.Cancel)
                {
                    e.Cancel = true;
                }
                else if (result == MessageBoxResult.Yes)
                {
                    SaveCacheData();
                }
            }
            
        }

        private void btnTemplateSave_Click(object sender, RoutedEventArgs e)
        {
            // Writes the current report layout to the fixed template name, overwriting any file
            // already there.
            string templatePath = Path.Combine(ReportEidtWindow.templatePath , this.templateName);
            report.SaveLayoutToXml(templatePath);
        }

        private void btnSavePdf_Click(object sender, RoutedEventArgs e)
        {
            // Each export gets a new timestamped PDF name in the Report folder.
            var fileName = DateTime.Now.ToString("yyyyMMddHHmmssfff");
            var outputFilePath = Path.Combine(reportPath,fileName + ".pdf");
            ReportHelper.ExportPdf(report, outputFilePath);
        }

        private void BtnTemplateDesigner_Click(object sender, RoutedEventArgs e)
        {
            // The designer opens the fixed template file, not the template the current report was
            // loaded from.
            string templatePath = Path.Combine(ReportEidtWindow.templatePath, this.templateName);
            var designerWindow = new ReportDesignerWindow();
            designerWindow.LoadReportTemplate(templatePath);
            designerWindow.ShowDialog();
        }
    }

    /// <summary>
    /// ExpandAll expands each top-level item that already has a container and children, then lets
    /// ExpandSubtree open everything below it.
    /// </summary>
    public static class ExtensionMethods
    {
        public static void ExpandAll(this TreeView treeView)
        {
            ExpandAllItems(treeView);
        }
        static void ExpandAllItems(ItemsControl control)
        {
            if (control == null) return;

            foreach (var item in control.Items)
            {
                TreeViewItem treeViewItem = control.ItemContainerGenerator.

                                               ContainerFromItem(item) as TreeViewItem;
                if (treeViewItem == null || !treeViewItem.HasItems) continue;
                treeViewItem.IsExpanded = true;
                treeViewItem.ExpandSubtree();
            }
        }
    }
  }
