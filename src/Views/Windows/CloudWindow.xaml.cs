/*
 * Shows the cloud subscription list held by the view model and lets the user refresh, add, edit
 * and delete entries, and open a separate connect dialog. Each refresh or deletion replaces the
 * whole item collection with a fresh result from UICloud.Instance.getUiCloudItem. The bulk-delete
 * button's enabled state is then recomputed from the checked items. A CancellationTokenSource is
 * recreated before each delete confirmation and cancelled when the window closes, so a
 * confirmation still open at close ends without deleting anything. The checkbox handlers keep a
 * private select-all flag in step with the view model's IsSelectAll.
 */
using ValdeTec.Models;
using ValdeTec.UIHandle;
using ValdeTec.ViewModels;
using log4net;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Wpf.Ui.Controls.Interfaces;

namespace ValdeTec.Views.Windows
{
    /// <summary>
    /// CloudWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CloudWindow : Wpf.Ui.Controls.UiWindow
    {
        /// <summary>
        /// Bindings reach the view model through this property, because the window itself is the
        /// DataContext.
        /// </summary>
        public CloudViewModel ViewModel
        {
            get;
        }
        /// <summary>
        /// 返回Dialog控件，用于弹窗处理
        /// </summary>
        public readonly IDialogControl _dialogControl;
        /// <summary>
        /// Replaced before each delete confirmation, and closing cancels whichever instance is
        /// current. The awaited dialog then throws OperationCanceledException and the handler
        /// returns.
        /// </summary>
        public CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// 窗体关闭后执行的操作
        /// </summary>
        public Action CloseAction;
        /// <summary>
        /// Falls back to "Cloud" when the language service returns null or empty, and writes the
        /// title to both the view model and the window.
        /// </summary>
        public CloudWindow(CloudViewModel _ViewModel)
        {
            string cloudTitle = MultiLanguageForXAML.LanService.Get("cloud.title");
            if (string.IsNullOrEmpty(cloudTitle))
            {
                cloudTitle = "Cloud";
            }
            _ViewModel.WindowTitle = cloudTitle;
            ViewModel = _ViewModel;
            // Set before InitializeComponent so XAML bindings resolve against this window from the
            // start.
            this.DataContext = this;
            InitializeComponent();
            this.Title = cloudTitle;
            // Hands this window's RootDialog to the main window's dialog service and keeps the
            // returned control for the delete confirmations below.
            PublicVar.ThisWin._dialogService.SetDialogControl(RootDialog);
            _dialogControl = PublicVar.ThisWin._dialogService.GetDialogControl();

            this.Closing += OnWindowClosing; // 注册 Closing 事件处理程序
        }
        /// <summary>
        /// Repeats the constructor's title lookup and fallback, updating both the view model title
        /// and the window title.
        /// </summary>
        public void InitTitle()
        {
            string cloudTitle = MultiLanguageForXAML.LanService.Get("cloud.title");
            if (string.IsNullOrEmpty(cloudTitle))
            {
                cloudTitle = "Cloud";
            }
            ViewModel.WindowTitle = cloudTitle;
            this.Title = cloudTitle;
        }
        // Closing 事件处理程序
        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            // 可以在这里执行关闭前的逻辑
            _cancellationTokenSource.Cancel();

            // 窗体关闭后执行
            CloseAction?.Invoke();
            // Returns focus to the owning window once closing has run the cancel and the callback.
            this.Owner?.Activate();
        }
        private async void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // Replaces the collection rather than editing it, so any previous check marks are not
            // carried over by this code.
            ViewModel.CloudInfoList = new ObservableCollection<CloudItem>(await UICloud.Instance.getUiCloudItem());
            UICloud.Instance.ShowClouds();
        }
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            // Only one add/edit window is kept. A missing or hidden one is replaced by a new modal
            // window owned by the main window, while a visible one is restored from minimized and
            // brought forward.
            if (PublicVar.AddCloudWindow == null || !PublicVar.AddCloudWindow.IsVisible)
            {
                Window addpassword = new AddCloudWindow(false, "", "", 0)
                {
                    Owner = PublicVar.ThisWin
                };
                addpassword.ShowDialog();
            }
            else
            {
                if (PublicVar.AddCloudWindow.WindowState == WindowState.Minimized)
                {
                    PublicVar.AddCloudWindow.WindowState = WindowState.Normal;
                }
                PublicVar.AddCloudWindow.Activate();
            }
        }
        private async void AllDelete_Click(object sender, RoutedEventArgs e)
        {
            // Collects the checked items whose ids make up both the dialog text and the deletions.
            var deleteData = ViewModel.CloudInfoList.Where(x => x.IsCheck == true).ToList();
            if (deleteData != null && deleteData.Count > 0)
            {
                string deleteTitle = MultiLanguageForXAML.LanService.Get("global.delete");
                var deleteId = deleteData.Select(x => x.id).ToList();
                if (!string.IsNullOrEmpty(deleteTitle))
                {
                    // With checked ids 3 and 7 the message becomes the translated word followed by
                    // " 3,7". If the lookup is empty, the message stays empty.
                    deleteTitle = $"{deleteTitle} " + string.Join(",", deleteId);
                }
                _cancellationTokenSource = new CancellationTokenSource();
                IDialogControl.ButtonPressed result;
                try
                {
                    // WaitAsync throws when the window closes first, and returning there skips the
                    // deletion.
                    result = await _dialogControl.ShowAndWaitAsync(MultiLanguageForXAML.LanService.Get("global.delete"), deleteTitle).WaitAsync(_cancellationTokenSource.Token);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                _dialogControl.Hide();
                // The left dialog button is the confirmation; any other result leaves the data
                // unchanged.
                if (result == IDialogControl.ButtonPressed.Left)
                {
                    // Deletes run one after another, and the list is reloaded once after all of
                    // them.
                    foreach (int i in deleteId)
                    {
                        await UICloud.Instance.deleteCloudSubscribe(i);
                    }
                    ViewModel.CloudInfoList = new ObservableCollection<CloudItem>(await UICloud.Instance.getUiCloudItem());
                    SetDeleteBtn(ViewModel.CloudInfoList.Any(x => x.IsCheck == true));
                }
            }
        }
        private void Help_Click(object sender, RoutedEventArgs e)
        {
            string helpUrl;
            // Prefers the "cloudurl" entry and falls back to "url". When neither key exists,
            // nothing opens.
            if (MainWindow.oemDicInfo.TryGetValue("cloudurl", out helpUrl))
            {
                UIWindow.Instance.openBrowserUrl(helpUrl);
                return;
            }
            if (MainWindow.oemDicInfo.TryGetValue("url", out helpUrl))
            {
                UIWindow.Instance.openBrowserUrl(helpUrl);
            }
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        // event handler for when a delete textblock is clicked.
        private async void DeleteButton_Click(object sender, MouseButtonEventArgs e)
        {
            // get the corresponding cloud item.
            if (sender is TextBlock)
            {
                // The item is the CloudItem bound to the clicked TextBlock. Any other data context
                // yields null and nothing happens.
                var wifiInfo = (sender as TextBlock).DataContext as CloudItem;
                if (wifiInfo != null)
                {
                    string deleteTitle = MultiLanguageForXAML.LanService.Get("global.delete");
                    if (!string.IsNullOrEmpty(deleteTitle))
                    {
                        // The single-item prompt names the address, whereas the bulk prompt lists
                        // ids.
                        deleteTitle = $"{deleteTitle} " + wifiInfo.address;
                    }
                    _cancellationTokenSource = new CancellationTokenSource();
                    IDialogControl.ButtonPressed result;
                    try
                    {
                        result = await _dialogControl.ShowAndWaitAsync(MultiLanguageForXAML.LanService.Get("global.delete"), deleteTitle).WaitAsync(_cancellationTokenSource.Token);
                    }
                    catch (OperationCanceledException)
                    {
                        return;
                    }
                    _dialogControl.Hide();
                    if (result == IDialogControl.ButtonPressed.Left)
                    {
                        await UICloud.Instance.deleteCloudSubscribe(wifiInfo.id);
                        ViewModel.CloudInfoList = new ObservableCollection<CloudItem>(await UICloud.Instance.getUiCloudItem());
                        SetDeleteBtn(ViewModel.CloudInfoList.Any(x => x.IsCheck == true));
                    }
                }
            }
        }
        // edit method.
        private void EditButton_Click(object sender, MouseButtonEventArgs e)
        {
            // get the corresponding cloud item.
            if (sender is TextBlock)
            {
                var wifiInfo = (sender as TextBlock).DataContext as CloudItem;
                if (wifiInfo != null)
                {
                    if (PublicVar.AddCloudWindow == null || !PublicVar.AddCloudWindow.IsVisible)
                    {
                        // Edit mode passes true with the item's address, remark and id. If an
                        // add/edit window is already visible, it is only brought forward and this
                        // item is not loaded into it.
                        Window addpassword = new AddCloudWindow(true, wifiInfo.address, wifiInfo.remark, wifiInfo.id)
                        {
                            Owner = PublicVar.ThisWin
                        };
                        addpassword.ShowDialog();
                    }
                    else
                    {
                        if (PublicVar.AddCloudWindow.WindowState == WindowState.Minimized)
                        {
                            PublicVar.AddCloudWindow.WindowState = WindowState.Normal;
                        }
                        PublicVar.AddCloudWindow.Activate();
                    }
                }
            }
        }
        /// <summary>
        /// Mirrors the select-all checkbox so the per-item handlers change ViewModel.IsSelectAll
        /// only when the overall state actually flips.
        /// </summary>
        private bool currentSelectAll = false;
        private void SelectAllCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox)
            {
                // IsChecked is nullable, and an indeterminate state counts as unchecked.
                bool current = (sender as CheckBox).IsChecked == true ? true : false;
                currentSelectAll = current;
                foreach (var item in ViewModel.CloudInfoList)
                {
                    item.IsCheck = current;
                }
            }
            // On an empty list Any is false, so the bulk-delete button is disabled.
            SetDeleteBtn(ViewModel.CloudInfoList.Any(x => x.IsCheck == true));
        }
        /// <summary>
        /// 选中和未选中处理，通知右侧全选情况
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Checked_Notice(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox)
            {
                // update new value
                bool current = (sender as CheckBox).IsChecked == true ? true : false;
                // The direct cast expects a CloudItem data context; any other type throws.
                CloudItem cloudInfo = (CloudItem)(sender as CheckBox).DataContext;
                if (current != cloudInfo.IsCheck)
                {
                    cloudInfo.IsCheck = current;
                }
            }
            SetDeleteBtn(ViewModel.CloudInfoList.Any(x => x.IsCheck == true));
            // not all 
            if (!currentSelectAll)
            {
                // Example: with items A and B checked, checking C leaves no unchecked item, so
                // select-all turns on.
                bool notAll = ViewModel.CloudInfoList.Any(x => x.IsCheck == false);
                if (!notAll)
                {
                    ViewModel.IsSelectAll = true;
                    currentSelectAll = true;
                }
            }
        }
        private void unChecked_Notice(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox)
            {
                // update new value
                bool current = (sender as CheckBox).IsChecked == true ? true : false;
                CloudItem cloudInfo = (CloudItem)(sender as CheckBox).DataContext;
                if (current != cloudInfo.IsCheck)
                {
                    cloudInfo.IsCheck = current;
                }
            }
            SetDeleteBtn(ViewModel.CloudInfoList.Any(x => x.IsCheck == true));
            // This is the reverse of Checked_Notice: while select-all is on, any unchecked item
            // turns it off.
            if (currentSelectAll)
            {
                bool notAll = ViewModel.CloudInfoList.Any(x => x.IsCheck == false);
                if (notAll)
                {
                    ViewModel.IsSelectAll = false;
                    currentSelectAll = false;
                }
            }
        }
        /// <summary>
        /// A disabled button is dimmed to half opacity; an enabled one is fully opaque.
        /// </summary>
        private void SetDeleteBtn(bool isEnable)
        {
            alldelleteBt.IsEnabled = isEnable;
            if (isEnable)
            {
                alldelleteBt.Opacity = 1;
            }
            else
            {
                alldelleteBt.Opacity = 0.5;
            }
        }

        private void conCloud_click(object sender, RoutedEventArgs e)
        {
            // Unlike the add window, the connect dialog is owned by this window, so closing it
            // reactivates this window.
            Window addpassword = new ConnectCloudWindow()
            {
                Owner = this
            };
            addpassword.ShowDialog();
        }
    }
}
