/*
 * Holds one app's display data for an app-management list and exposes bindable commands that act
 * on that app. Each command gets a device id as its parameter. Start, stop, uninstall and clear
 * turn that id into a target list through GetInputDeviceIds, then pass the list, the package name
 * and the activity to UIMasterControl.executeAppManagInfo. Uninstall and clear first show a
 * confirmation dialog on the shared app-management window. Pulling an APK asks for a save path,
 * runs the pull on a background task, reports on the UI thread, and polls a flag until the pull is
 * done.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValdeTec.Controls;
using ValdeTec.Model;
using ValdeTec.UIHandle;
using System.Windows.Media;

namespace ValdeTec.Models;

public class AppManagInfo : ObservableObject
{
    /// <summary>
    /// Backing field for IsHide; SetProperty raises a change notification only when the new value
    /// differs.
    /// </summary>
    private bool _isHide;
    public string name { get; set; }
    public string pagename { get; set; }
    public string activity { get; set; }
    public ImageSource icon { get; set; }
    public string? path { get; set; }
    public bool IsHide
    {
        get { return _isHide; }
        set { SetProperty(ref _isHide, value); }
    }

    public IAsyncRelayCommand PullApkCommand { get; }
    public IRelayCommand CopyPageNameCommand { get; }
    public IAsyncRelayCommand StartCommand { get; }
    public IAsyncRelayCommand StopCommand { get; }
    public IAsyncRelayCommand UnstallCommand { get; }
    public IAsyncRelayCommand DeleteCommand { get; }


    public AppManagInfo()
    {
        // The generic commands pass the binding's CommandParameter through as the deviceId
        // argument.
        PullApkCommand = new AsyncRelayCommand<string>(OnPullApkCommand);
        CopyPageNameCommand = new RelayCommand(OnCopyPageName);

        StartCommand = new AsyncRelayCommand<string>(OnStartCommand);
        StopCommand = new AsyncRelayCommand<string>(OnStopCommand);
        UnstallCommand = new AsyncRelayCommand<string>(OnUnstallCommand);
        DeleteCommand = new AsyncRelayCommand<string>(OnDeleteCommand);
    }

    private async Task OnPullApkCommand(string deviceId)
    {

        // Starts true so that if the file picker returns an empty path, the wait loop below is
        // skipped.
        bool isComple = true;
        string path = UIWindow.Instance.openFile("", "");
        if (!string.IsNullOrEmpty(path))
        {
            isComple = false;
            // The task is not awaited; it signals completion through isComple, which the loop
            // below checks every 10 ms.
            Task.Run(async () =>
            {
                var a = await UIMasterControl.Instance.pullApkSave(deviceId, name, pagename, path);
                var ret = a;
                // This runs on a thread-pool thread, so the message is marshalled to the UI
                // thread.
                PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() =>
                {
                    if (ret.Code == UIResponseCode.Success)
                    {
                        // The localized text has {name} and {filePath} placeholders, filled with
                        // the app name and the chosen path.
                        PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("appManage.PullAPKSuccess").Replace("{name}", name).Replace("{filePath}", path));
                    }
                    else
                    {
                        PublicVar.ShowMeg(ret.Message);
                    }
                });
                isComple = true;
            });
        }

        while (!isComple)
        {
            await Task.Delay(10);
        }



    }


    private async Task OnStartCommand(string deviceId)
    {
        var deviceIds = GetInputDeviceIds(deviceId);
        await UIMasterControl.Instance.executeAppManagInfo(deviceIds, pagename, activity, AppManagInfoType.start);
    }

    private async Task OnStopCommand(string deviceId)
    {
        var deviceIds = GetInputDeviceIds(deviceId);
        await UIMasterControl.Instance.executeAppManagInfo(deviceIds, pagename, activity, AppManagInfoType.stop);
    }

    private async Task OnUnstallCommand(string deviceId)
    {
        try
        {
            PublicVar.AppManageWindow.SetDialog();
            // A fresh token source is stored on the window so the window can cancel this wait; a
            // cancelled wait throws, lands in the empty catch, and no action runs.
            PublicVar.AppManageWindow._cancellationTokenSource = new CancellationTokenSource();
            var result = await PublicVar.AppManageWindow._dialogControl.ShowAndWaitAsync(
               MultiLanguageForXAML.LanService.Get("appManage.Unstall"),
               MultiLanguageForXAML.LanService.Get("appManage.UnstallTip").Replace("{name}", name)).WaitAsync(PublicVar.AppManageWindow._cancellationTokenSource.Token);
            PublicVar.AppManageWindow._dialogControl.Hide();
            // Only the left button counts as confirmation; any other result leaves the app
            // untouched.
            if (result == Wpf.Ui.Controls.Interfaces.IDialogControl.ButtonPressed.Left)
            {
                var deviceIds = GetInputDeviceIds(deviceId);
                await UIMasterControl.Instance.executeAppManagInfo(deviceIds, pagename, activity, AppManagInfoType.unstall);
            }
        }
        catch (Exception)
        {
        }

    }

    private async Task OnDeleteCommand(string deviceId)
    {
        try
        {
            PublicVar.AppManageWindow.SetDialog();
            PublicVar.AppManageWindow._cancellationTokenSource = new CancellationTokenSource();
            // Same confirm-then-act flow as uninstall, but with the clear texts and the delete
            // action.
            var result = await PublicVar.AppManageWindow._dialogControl.ShowAndWaitAsync(
            MultiLanguageForXAML.LanService.Get("appManage.Clear"),
            MultiLanguageForXAML.LanService.Get("appManage.ClearTip").Replace("{name}", name)).WaitAsync(PublicVar.AppManageWindow._cancellationTokenSource.Token);
            PublicVar.AppManageWindow._dialogControl.Hide();
            if (result == Wpf.Ui.Controls.Interfaces.IDialogControl.ButtonPressed.Left)
            {
                var deviceIds = GetInputDeviceIds(deviceId);
                await UIMasterControl.Instance.executeAppManagInfo(deviceIds, pagename, activity, AppManagInfoType.delete);
            }
        }
        catch (Exception)
        {
        }
    }


    //复制包
    private void OnCopyPageName()
    {

        try
        {
            // Clipboard errors are ignored, and the copied notice below is shown either way.
            System.Windows.Clipboard.SetDataObject(pagename);
        }
        catch (Exception)
        {
        }

        PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("adbCheck.btn.copiedMsg").Replace("{strText}", pagename));
    }

    /// <summary>
    /// 获取激活窗口的DeviceIds
    /// </summary>
    /// <param name="deviceId"></param>
    /// <returns></returns>
    private static List<string> GetInputDeviceIds(string deviceId)
    {
        // Example: with selected ids [A, B] and deviceId C, batch sync on gives [A, B, C] and
        // batch sync off gives [C]; deviceId is always in the result.
        var deviceIds = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.ToList();
        if (PublicVar.ThisWin.ViewModel.IsBathSync)
        {
            if (PublicVar.Setting.host_display_mode == "2" && !PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Contains(deviceId))
            {
                deviceIds = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Concat(new List<string> { deviceId }).ToList();
            }
        }
        else
        {
            deviceIds = new List<string> { deviceId };
        }
        // This Add grows only the local copy, never the shared SelectedDeviceIds list.
        if (!deviceIds.Contains(deviceId))
        {
            deviceIds.Add(deviceId);
        }
        return deviceIds;

    }




}
