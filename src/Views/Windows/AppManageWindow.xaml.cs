/*
 * Hosts the app list for one device through an AppManageWindowViewModel keyed by DeviceId. The
 * constructor builds and initializes that model, sets the title, and registers the window through
 * PublicVar.SetAppManageWindow. The title shows how many devices an action targets: with batch
 * sync this is the selected devices plus this window's device, otherwise 1. ChangeDevcie points
 * the window at another device by running Init again. Closing cancels the shared token source,
 * invokes CloseAction, reactivates the owner and clears the registration.
 */
using ValdeTec.Models;
using ValdeTec.ViewModels;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Wpf.Ui.Controls;
using static ValdeTec.PublicVar;
using UserControl = System.Windows.Controls.UserControl;

namespace ValdeTec.Views.Windows
{
    /// <summary>
    /// AppManageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AppManageWindow : Wpf.Ui.Controls.UiWindow
    {
        /// <summary>
        /// This stays null until SetDialog runs.
        /// </summary>
        public Wpf.Ui.Controls.Interfaces.IDialogControl _dialogControl = null;
        public AppManageWindowViewModel ViewModel { get; }
        public System.Action CloseAction;

        /// <summary>
        /// A single source serves the window's whole life. It is cancelled in OnWindowClosing and
        /// never recreated, so its token stays cancelled after that.
        /// </summary>
        public System.Threading.CancellationTokenSource _cancellationTokenSource = new System.Threading.CancellationTokenSource();
        //构造函数
        public AppManageWindow(string _deviceId)
        {
            // Init runs before InitializeComponent, so the view model is set up before XAML
            // bindings attach.
            ViewModel = new AppManageWindowViewModel()
            {
                DeviceId = _deviceId
            };
            ViewModel.Init();
            DataContext = this;
            InitializeComponent();
            InitTitle();

            PublicVar.SetAppManageWindow(this);
            //窗体关闭事件
            this.Closing += OnWindowClosing;
        }

        public void InitTitle()
        {
            // This initial count is overwritten in both branches below.
            int sendNum = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count;
            if (PublicVar.ThisWin.ViewModel.IsBathSync)
            {
                List<string> ids = new List<string>();
                // Example: selected {A,B} and DeviceId C in mode "2" gives ids A,B,C, so the count
                // is 3. With DeviceId A the first test fails and the second test yields
                // Distinct(A,B,A) = A,B, so the count is 2. An empty DeviceId leaves ids empty, so
                // the count is 0.
                if (PublicVar.Setting.host_display_mode == "2"
                    && !PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Contains(ViewModel.DeviceId)
                    && (!string.IsNullOrEmpty(ViewModel.DeviceId))
                    )
                {
                   ids = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Concat(new List<string> { ViewModel.DeviceId }).ToList();
                }

                // This check applies in any display mode, and Distinct removes a DeviceId that is
                // already selected.
                if (!string.IsNullOrEmpty(ViewModel.DeviceId) && !ids.Contains(ViewModel.DeviceId))
                {
                    ids = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Concat(new List<string> { ViewModel.DeviceId }).Distinct().ToList();
                }
                sendNum = ids.Count;
            }
            else
            {
                sendNum = 1;
            }
            // The count replaces the {count} placeholder in the localized header.
            ViewModel.WindowTitle = MultiLanguageForXAML.LanService.Get("appManage.header")
                 .Replace("{count}", $"{sendNum}");
            this.Title = ViewModel.WindowTitle;
            this.searchText.PlaceholderText = MultiLanguageForXAML.LanService.Get("appManage.SearchPle");
        }

        /// <summary>
        /// This repeats InitTitle's count logic but does not reset the search placeholder text.
        /// </summary>
        public void CheckTitle()
        {
             
            var sendNum = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count;
            if (PublicVar.ThisWin.ViewModel.IsBathSync)
            {
                List<string> ids = new List<string>();
                if (PublicVar.Setting.host_display_mode == "2"
                    && !PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Contains(ViewModel.DeviceId)
                    && (!string.IsNullOrEmpty(ViewModel.DeviceId))
                    )
                {
                    ids = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Concat(new List<string> { ViewModel.DeviceId }).ToList();
                }

                if (!string.IsNullOrEmpty(ViewModel.DeviceId) && !ids.Contains(ViewModel.DeviceId))
                {
                    ids = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Concat(new List<string> { ViewModel.DeviceId }).Distinct().ToList();
                }
                sendNum = ids.Count;
            }
            else
            {
                sendNum = 1;
            }
            ViewModel.WindowTitle = MultiLanguageForXAML.LanService.Get("appManage.header")
                 .Replace("{count}", $"{sendNum}");
            this.Title = ViewModel.WindowTitle;
        }

        private void searchBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            foreach (var item in ViewModel.AppManagInfos)
            {
                // Contains here is case-sensitive, and empty search text matches every item, so
                // clearing the box unhides all items.
                if (item.name.Contains(this.searchText.Text) ||item.pagename.Contains(this.searchText.Text))
                {
                    item.IsHide = false;
                }
                else {
                    item.IsHide = true;
                }
            }
        }



        public void ChangeDevcie(string _deviceId)
        {
            // The title is not recomputed here.
            ViewModel.DeviceId = _deviceId;
            ViewModel.Init();
        }

        public void SetDialog()
        {
            // The shared dialog service is pointed at this window's RootDialog, so dialogs it
            // shows afterwards appear here until another window sets its own control.
            PublicVar.ThisWin._dialogService.SetDialogControl(this.RootDialog);
            this._dialogControl = PublicVar.ThisWin._dialogService.GetDialogControl();
            this._dialogControl.ButtonLeftName = PublicVar.ThisWin.ViewModel.Confirm;
            this._dialogControl.ButtonRightName = PublicVar.ThisWin.ViewModel.Cancel;
        }

        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            // The token is cancelled before CloseAction runs, so work observing it is signalled
            // before the close callbacks.
            _cancellationTokenSource.Cancel();
            this.CloseAction?.Invoke();
            //主窗体处于激活状态
            this.Owner?.Activate();
            PublicVar.SetAppManageWindow(null);
        }
    }
}
