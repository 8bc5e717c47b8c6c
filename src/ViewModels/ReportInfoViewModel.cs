/*
 * Backs the report list screen. At construction it loads the user's roles and the audit level,
 * then after a one-second delay queries reports on a worker thread, using the bound criteria plus
 * the status codes those roles allow. Commands rerun the query, open an edit window for a chosen
 * report, or add a picked image to an open edit window. Permissions and audit level live in
 * ReportPermissionManager's static state, so this view model overwrites them for the whole
 * process.
 */
using DataBase.Manager;
using Microsoft.Win32;
using Novel.Common.Wpf.Commands;
using Novel.Common.Wpf.ViewModels;
using Novel.CommonUtil.Helpers;
using NovelDB;
using NovelDB.SystemDB;
using NovelDBDefine;
using NovelDBDefine.DTO.Patient;
using NovelReport.Helpers;
using NovelReport.Models;
using NovelReport.Views;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Window = System.Windows.Window;

namespace NovelReport.ViewModels
{
    class ReportInfoViewModel : BaseViewModel
    {
        private IPermissionDao permissionDao;
        private IReportDao reportDao;
        private ReportEntity selectReportItem;
        /// <summary>
        /// The logged-in user's ID, used for permission lookups until set otherwise; 0 when no
        /// user is logged in.
        /// </summary>
        private int currentUserId = int.TryParse(Novel.CommonUtil.CommonData.UserId, out int loggedInUserId) ? loggedInUserId : 0;
        private ISystemParameterDao systemParameterDao;
        public ReportInfoViewModel()
        {
            QueryCommand = new RelayCommandEx(QueryReport);
            AddImageCommand = new RelayCommandEx(AddImage);
            LookCommand = new RelayCommandEx(LookReport);
            QueryCondition = new ReportQuery();
            reportDao = NovelDataBase.Helpers.DALFactoryManager.PatientDALFactory.CreateDAOInstance<IReportDao>();
            systemParameterDao = NovelDataBase.Helpers.DALFactoryManager.SystemDALFactory.CreateDAOInstance<ISystemParameterDao>();
            permissionDao = NovelDataBase.Helpers.DALFactoryManager.SystemDALFactory.CreateDAOInstance<IPermissionDao>();

            // Blocks until the DAO returns; an empty or null result leaves the earlier permission
            // list in place.
            var currentPermission = permissionDao.GetUserPermission(CurrentUserId.ToString())?.Result;
            if (currentPermission != null && currentPermission.Count() > 0)
            {
                ReportPermissionManager.CurrentPermission = ReportPermissionManager.Permission(currentPermission);
            }
            // Blocks on the result; with no audit level stored the previous level is kept.
            ReportPermissionManager.AuditLevel = systemParameterDao.GetReportAuditLevel().Result ?? ReportPermissionManager.AuditLevel;
            // Runs outside the constructor so construction does not wait for the query; the
            // one-second delay comes before the first load.
            Task.Run(async () =>
            {
                await Task.Delay(1000);
                await LoadData();
            });
        }
        #region function

        private void SetFuzzyQuery(ReportEntity query, bool fuzzyQuery)
        {
            // Appends % to a non-empty patient ID and name, e.g. 123 becomes 123%.
            if (fuzzyQuery)
            {
                if (!string.IsNullOrEmpty(query.PatientID))
                    query.PatientID += "%";
                if (!string.IsNullOrEmpty(query.PatientName))
                    query.PatientName += "%";
            }
        }
        public void AddImageData()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "图片文件|*.png;*.jpg";
            if (openFileDialog.ShowDialog() == true)
            {
                // The image goes to the first open edit window; if none is open, the chosen file
                // is dropped.
                var win = Application.Current.Windows.OfType<Window>().FirstOrDefault(item => item is ReportEidtWindow);
                if (win != null)
                {
                    var path = openFileDialog.FileName;
                    (win as ReportEidtWindow).AddImage(path);
                }
            }
        }
        #endregion
        #region property
        public ReportEntity SelectReportItem
        {
            get
            {
                return selectReportItem;
            }

            set
            {
                selectReportItem = value;
                OnPropertyChanged(nameof(SelectReportItem));
            }
        }
        #endregion
        #region Command property,bind to UI
        public ICommand QueryCommand { get; set; }
        public ICommand LookCommand { get; set; }
        public ICommand AddImageCommand { get; set; }
        public ObservableCollection<ReportResponse> ReportList { get; set; }
        public ReportQuery QueryCondition { get; set; }
        public async Task LoadData()
        {
            await Task.Run(async () =>
            {
                // 同步时间
                QueryCondition.SyncTime();
                ReportRequest query = JsonHelper.Convert<ReportRequest>(QueryCondition);
                SetFuzzyQuery(query, true);

                // Permissions are fetched again on each load; with none, the request keeps
                // whatever status list the conversion produced and the static permission list is
                // not changed.
                var permissions = permissionDao.GetUserPermission(CurrentUserId.ToString()).Result;
                if (permissions != null && permissions.Count() > 0)
                {
                    ReportPermissionManager.CurrentPermission = ReportPermissionManager.Permission(permissions);
                    var permissionStatus = ReportPermissionManager.PermissionStatus(ReportPermissionManager.CurrentPermission);
                    query.PermissionStatus = permissionStatus;
                }
                var data = await reportDao.QueryReport(query);
                // The list is replaced rather than updated, and the change notice is raised from a
                // worker thread.
                ReportList = new ObservableCollection<ReportResponse>((List<ReportResponse>)data);
                OnPropertyChanged(nameof(ReportList));
            });
        }

        public async Task LookData(object obj)
        {
            await Task.Run(() =>
            {
                ReportResponse entity = obj as ReportResponse;
                // The window is created and shown through the application dispatcher because WPF
                // windows must live on the UI thread; the Task.Run wrapper only moves the
                // marshalling call off the caller.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ReportEidtWindow editWindow = new ReportEidtWindow();
                    editWindow.LoadData(entity);
                    editWindow.Show();
                });
            });
        }

        /// <summary>
        /// Used for permission lookups; changing it does not reload permissions until the next
        /// LoadData.
        /// </summary>
        public int CurrentUserId
        {
            get => currentUserId;
            set
            {
                currentUserId = value;
                OnPropertyChanged(nameof(CurrentUserId));
            }
        }
        private async Task QueryReport()
        {
            await LoadData();
        }
        /// <summary>
        /// Bound to AddImageCommand: opens the image picker.
        /// </summary>
        private void AddImage()
        {
            AddImageData();
        }

        /// <summary>
        /// async void fits the command's void delegate, so the caller cannot await it.
        /// </summary>
        private async void LookReport(object obj)
        {
            await LookData(obj);
        }
        #endregion
    }
}
