/*
 * Window tied to one device id that shows how many devices an action will target and, on install,
 * asks UIMasterControl to reinstall on those devices. The target set depends on batch sync: when
 * it is off, only this device is targeted; when it is on, the targets are the device page's
 * selection plus this device. The window registers with PublicVar when built and unregisters when
 * closing.
 */
using ValdeTec.ViewModels;
using System.ComponentModel;
using System.Windows;
using Wpf.Ui.Controls;
using ValdeTec.Network;
using System.Linq;
using System.Collections.Generic;
using ValdeTec.Helpers;
using System;
using ValdeTec.UIHandle;

namespace ValdeTec.Views.Windows;

/// <summary>
/// SwitchInputWindow.xaml 的交互逻辑
/// </summary>
public partial class SwitchInputWindow : UiWindow
{
    public SwitchInputWindow(string _deviceId)
    {
        ViewModel = new SwitchInputWindowViewModel
        {
            DeviceId = _deviceId
        };
        ViewModel.Init();
        DataContext = this;
        InitializeComponent();
        InitTitle();

        PublicVar.SetSwitchInputWindow(this);
        Closing += OnWindowClosing;
    }

    /// <summary>
    /// Points the view model at another device and re-initializes it. The title stays as it is
    /// until InitTitle or CheckTitle runs.
    /// </summary>
    public void ChangeDevcie(string _deviceId)
    {
        ViewModel.DeviceId = _deviceId;
        ViewModel.Init();
    }

    public SwitchInputWindowViewModel ViewModel { get; }


    /// <summary>
    /// Title count is 1 when batch sync is off; otherwise it is the selection plus DeviceId without
    /// duplicates. For example, selection [A, B] with device C gives 3, selection [A, C] with
    /// device C gives 2, and an empty DeviceId gives 0.
    /// </summary>
    public void InitTitle()
    {
        int selectCount = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count;
        if (PublicVar.ThisWin.ViewModel.IsBathSync)
        {
            var selectedDeviceIds = new List<string>();
            // In host display mode "2", the device is appended when it is outside the selection;
            // the next check then finds it present and skips.
            if (PublicVar.Setting.host_display_mode == "2" && !PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Contains(ViewModel.DeviceId) && !string.IsNullOrEmpty(ViewModel.DeviceId))
            {
                selectedDeviceIds = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Concat(new List<string> { ViewModel.DeviceId }).ToList();
            }

             if (!string.IsNullOrEmpty(ViewModel.DeviceId) && !selectedDeviceIds.Contains(ViewModel.DeviceId) )
             {
                 selectedDeviceIds = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Concat(new List<string>() {ViewModel.DeviceId}).Distinct().ToList();
             }

            selectCount = selectedDeviceIds.Count;
        }
        else
        {
            selectCount = 1;
        }

        ViewModel.WindowTitle = MultiLanguageForXAML.LanService.Get("system.changeInput.windowtitle").Replace("{count}", $"{selectCount}");
        this.Title = ViewModel.WindowTitle;
    }
    /// <summary>
    /// Recomputes the title using the same rules as InitTitle.
    /// </summary>
    public void CheckTitle()
    {
        int selectCount = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count;
        if (PublicVar.ThisWin.ViewModel.IsBathSync)
        {
            var selectedDeviceIds = new List<string>();
            if (PublicVar.Setting.host_display_mode == "2" && !PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Contains(ViewModel.DeviceId) && !string.IsNullOrEmpty(ViewModel.DeviceId))
            {
                selectedDeviceIds = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Concat(new List<string> { ViewModel.DeviceId }).ToList();
            }

            if (!string.IsNullOrEmpty(ViewModel.DeviceId) && !selectedDeviceIds.Contains(ViewModel.DeviceId))
            {
                selectedDeviceIds = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Concat(new List<string>() { ViewModel.DeviceId }).Distinct().ToList();
            }

            selectCount = selectedDeviceIds.Count;
        }
        else
        {
            selectCount = 1;
        }

        ViewModel.WindowTitle = MultiLanguageForXAML.LanService.Get("system.changeInput.windowtitle").Replace("{count}", $"{selectCount}");
        this.Title = ViewModel.WindowTitle;
    }
    /// <summary>
    /// Disables the button first. When the limit applies and no cloud is found, it shows the buy
    /// window instead of installing.
    /// </summary>
    private async void install_Click(object sender, RoutedEventArgs e)
    {
        installBtn.IsEnabled = false;
        if (MainWindow.isLimit && !MApiHttpClient.CheckIsExisttCloud())
        {
            PublicVar.ThisWin.ShowBuyWindow();
            return;
        }

        // Starts from a copy of the selection list, so the Add below never changes the shared
        // selection itself.
        List<string> selectedDevicesIds = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.ToList();
        if (PublicVar.ThisWin.ViewModel.IsBathSync)
        {
            if (PublicVar.Setting.host_display_mode == "2" && !PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Contains(ViewModel.DeviceId))
            {
                selectedDevicesIds = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Concat(new List<string> { ViewModel.DeviceId }).ToList();
            }
        }
        else
        {
            selectedDevicesIds = new List<string>() { ViewModel.DeviceId };
        }

        // Ensures the window's own device is always among the targets, whatever the mode.
        if (!selectedDevicesIds.Contains(ViewModel.DeviceId))
        {
            selectedDevicesIds.Add(ViewModel.DeviceId);
        }

        if (selectedDevicesIds.Count == 0)
        {
            PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("reinstallApp.warning"));
            return;
        }

        // The success message is shown before the reinstall call is awaited.
        PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("reinstallApp.success"));

        await UIMasterControl.Instance.reInstallValdeTec(selectedDevicesIds.ToLMyist());
    }


    private void OnWindowClosing(object sender, CancelEventArgs e)
    {
        PublicVar.SetSwitchInputWindow(null);
    }
}
