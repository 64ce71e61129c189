/*
 * Lets the user share selected devices for a limited time, either with one of their own online
 * machines or with another e-mail account. The target account must be verified online before it
 * can be used. Save starts the share through UIShare.beginShare and stores the returned share id,
 * then sets IsIng. While IsIng is true, both the Cancel button and closing the window ask for
 * confirmation and stop the share with that id. Other code reaches the window through PublicVar
 * and calls its public methods, which update the button text or show result dialogs. Every dialog
 * goes through one shared dialog control and a token source that is replaced before each dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ValdeTec.Models;
using ValdeTec.Tools;
using ValdeTec.ViewModels;
using MultiLanguageForXAML;
using Wpf.Ui.Controls.Interfaces;
using Brushes = System.Windows.Media.Brushes;
using MessageBox = System.Windows.MessageBox;

namespace ValdeTec.Views.Windows;

public partial class DeviceShareWindow : Wpf.Ui.Controls.UiWindow
{
    ValdeTec.Model.FileInfo fileInfo;

    public DeviceShareWindowViewModel ViewModel { get; }

    /// <summary>
    /// Taken from the main window's dialog service only after that service has been pointed at this
    /// window's RootDialog, so all prompts appear inside this window.
    /// </summary>
    public readonly IDialogControl _dialogControl;

    /// <summary>
    /// Time of the last accepted refresh. It starts at construction, so a refresh clicked within
    /// five seconds of opening is ignored.
    /// </summary>
    DateTime dateTime = DateTime.Now;
    /// <summary>
    /// Cancelling this makes a pending WaitAsync throw OperationCanceledException, which each
    /// dialog method catches, so the open prompt is abandoned.
    /// </summary>
    public CancellationTokenSource _cancellationTokenSource = new();

    /// <summary>
    /// Share id returned by beginShare and later passed to stopShare.
    /// </summary>
    public string CurrentShareId = "";
    /// <summary>
    /// Target e-mail captured on Save and substituted for {tarEmail} in the stop-share prompt.
    /// </summary>
    string tarEmail = "";
    public DeviceShareWindow(DeviceShareWindowViewModel _ViewModel)
    {
        ViewModel = _ViewModel;
        // Bindings resolve against the window itself, so XAML reaches view-model values through
        // the ViewModel property.
        this.DataContext = this;
        InitializeComponent();
        ViewModel.WindowTitle = LanService.Get("system.share.title");
        // Falls back to a fixed title when the localized lookup returns null or empty.
        if (string.IsNullOrEmpty(ViewModel.WindowTitle))
        {
            ViewModel.WindowTitle = "DeviceShare";
        }
        Title = ViewModel.WindowTitle;
        tbemail.PlaceholderText = LanService.Get("system.share.taremailtitleple");

        // Default duration; with zero days and hours it becomes 600 seconds on Save.
        ViewModel.Minute = 10;
        this.Closing += OnWindowClosing;
        PublicVar.SetDeviceShareWindow(this);
        if (string.IsNullOrWhiteSpace(ViewModel.MyEmail))
        {
            noEmaliTxt.Visibility = Visibility.Visible;
        }
        // The dialog service must be redirected before GetDialogControl, or the control would
        // belong to another window.
        PublicVar.ThisWin._dialogService.SetDialogControl(this.RootDialog);
        _dialogControl = PublicVar.ThisWin._dialogService.GetDialogControl();
    }

    /// <summary>
    /// Reapplies the localized title and placeholder so they can be refreshed after construction.
    /// </summary>
    public void InitTitle()
    {
        ViewModel.WindowTitle = LanService.Get("system.share.title");
        if (string.IsNullOrEmpty(ViewModel.WindowTitle))
        {
            ViewModel.WindowTitle = "DeviceShare";
        }
        Title = ViewModel.WindowTitle;
        tbemail.PlaceholderText = LanService.Get("system.share.taremailtitleple");
    }
    private async void Refult_Click(object sender, RoutedEventArgs e)
    {
        // Throttle: a click is accepted only when more than 5000 ms have passed since the last
        // accepted one. A click 3 s later does nothing, and the button is not disabled.
        if ((DateTime.Now - dateTime).TotalMilliseconds > 5000)
        {
            dateTime = DateTime.Now;
            ViewModel.IsCanAction = false;
            refultBtn.IsEnabled = false;
            try
            {
                var resp = await UIHandle.UIShare.Instance.findTarIsOnlineList();
                if (resp.Code == UIResponseCode.Success)
                {
                    // A null deserialization result is treated as an empty list, which marks the
                    // own account offline.
                    List<MineData> list = JsonHelper.ToObject<List<MineData>>(resp.Data);
                    if (list == null)
                    {
                        list = new List<MineData>();
                    }
                    if (list.Count > 0)
                    {
                        ViewModel.IsMyAccountOnLine = true;
                    }
                    else
                    {
                        ViewModel.IsMyAccountOnLine = false;
                    }
                    // A new collection replaces the old one rather than being filled in place.
                    ViewModel.MineDatas = new System.Collections.ObjectModel.ObservableCollection<MineData>(list);
                }
                else
                {
                    PublicVar.ShowMeg(resp.Message);
                }


            }
            catch (Exception)
            {

            }
            // Reached after success, error message or a swallowed exception; IsCanAction is left
            // false here.
            refultBtn.IsEnabled = true;

        }



    }

    private async void verify_Click(object sender, RoutedEventArgs e)
    {
        // Both flags stay false unless the target is confirmed online below.
        ViewModel.IsVerify = false;
        ViewModel.IsCanAction = false;
        // The user's own address is rejected before any network call.
        if (tbemail.Text == ViewModel.MyEmail)
        {
            errText.Visibility = Visibility.Visible;
            errText.Text = LanService.Get("system.share.orderErr");
            return;
        }

        var resp = await UIHandle.UIShare.Instance.findTarIsOnline(tbemail.Text, "");
        if (resp.Code == UIResponseCode.Success)
        {

            // Data is cast to FindTarIsOnlineModel; its location fields are copied to the view
            // model for display.
            var data = resp.Data as ValdeTec.Network.BackUDP.FindTarIsOnlineModel;
            if (data.IsOnLine)
            {
                errText.Visibility = Visibility.Collapsed;
                ViewModel.IsCanAction = true;
                ViewModel.IsVerify = true;

                ViewModel.Ip = data.ip;
                ViewModel.City = data.city;
                ViewModel.Country = data.country;
                ViewModel.Region = data.region;


            }
            else
            {
                errText.Visibility = Visibility.Visible;
                errText.Text = tbemail.Text + " " + LanService.Get("system.share.onlineErr");
            }

        }
        else
        {
            errText.Visibility = Visibility.Visible;
            errText.Text = resp.Message;
        }

    }
    private void Tbemail_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Any edit invalidates an earlier verification, so the address must be verified again.
        ViewModel.IsVerify = false;
        ViewModel.IsCanAction = false;

        string email = tbemail.Text;
        bool isValidEmail = IsValidEmail(email);
        btemailver.IsEnabled = isValidEmail;
    }

    bool IsValidEmail(string email)
    {
        Regex regex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        return regex.IsMatch(email);
    }

    public void ConfirmSuccess()
    {
        // Only changes the button text while a share is in progress.
        if (ViewModel.IsIng)
        {
            shareIngBtn.Content = LanService.Get("system.share.ing");
        }
    }
    public async Task BeginShareFild(string msg)
    {
        // Each result method first clears IsIng, then shows a confirm/cancel dialog whose pressed
        // button is ignored.
        ViewModel.IsIng = false;
        _cancellationTokenSource = new();
        _dialogControl.ButtonLeftName = LanService.Get("global.confirm");
        _dialogControl.ButtonRightName = LanService.Get("global.cancel");

        try
        {
            var res = await _dialogControl.ShowAndWaitAsync(LanService.Get("system.share.fail"), msg).WaitAsync(_cancellationTokenSource.Token);
            _dialogControl.Hide();
        }
        catch (OperationCanceledException)
        {
        }
    }


    public async Task holefaillimit(string msg)
    {
        ViewModel.IsIng = false;
        _cancellationTokenSource = new();
        _dialogControl.ButtonLeftName = LanService.Get("global.confirm");
        _dialogControl.ButtonRightName = LanService.Get("global.cancel");

        try
        {
            var res = await _dialogControl.ShowAndWaitAsync(LanService.Get("system.share.fail"), msg).WaitAsync(_cancellationTokenSource.Token);
            _dialogControl.Hide();
        }
        catch (OperationCanceledException)
        {
        }
    }

    public async Task Refuse(string msg)
    {
        ViewModel.IsIng = false;
        _cancellationTokenSource = new();
        _dialogControl.ButtonLeftName = LanService.Get("global.confirm");
        _dialogControl.ButtonRightName = LanService.Get("global.cancel");

        try
        {
            var res = await _dialogControl.ShowAndWaitAsync(LanService.Get("system.share.refusetip"), msg).WaitAsync(_cancellationTokenSource.Token);
            _dialogControl.Hide();
        }
        catch (OperationCanceledException)
        {
        }
    }

    public async Task holefail(string msg)
    {
        ViewModel.IsIng = false;
        _cancellationTokenSource = new();
        _dialogControl.ButtonLeftName = LanService.Get("global.confirm");
        _dialogControl.ButtonRightName = LanService.Get("global.cancel");
        _dialogControl.DialogHeight = 289;
        try
        {
            var res = await _dialogControl.ShowAndWaitAsync(LanService.Get("system.share.fail"), msg).WaitAsync(_cancellationTokenSource.Token);
            _dialogControl.Hide();
        }
        catch (OperationCanceledException)
        {
        }
    }
    public async Task ShareSuccess(string msg)
    {
        // Resets the view model before showing the success message.
        ViewModel.ReInit();
        ViewModel.IsIng = false;
        _cancellationTokenSource = new();
        _dialogControl.ButtonLeftName = LanService.Get("global.confirm");
        _dialogControl.ButtonRightName = LanService.Get("global.cancel");
        _dialogControl.DialogHeight = 289;

        try
        {
            var res = await _dialogControl.ShowAndWaitAsync(LanService.Get("system.share.successtitle"), msg).WaitAsync(_cancellationTokenSource.Token);
            _dialogControl.Hide();
        }
        catch (OperationCanceledException)
        {
        }
    }

    private async void Cancel_Click(object sender, RoutedEventArgs e)
    {
        // While sharing, Cancel asks to stop the share; otherwise it closes the window.
        if (ViewModel.IsIng)
        {
            string str = LanService.Get("system.share.stopsharetip").Replace("{tarEmail}", tarEmail);
            _cancellationTokenSource = new();
            _dialogControl.ButtonLeftName = LanService.Get("global.confirm");
            _dialogControl.ButtonRightName = LanService.Get("global.cancel");

            try
            {
                var res = await _dialogControl.ShowAndWaitAsync(LanService.Get("system.share.stopsharetitle"), str).WaitAsync(_cancellationTokenSource.Token);
                _dialogControl.Hide();

                // Left is the button labelled with global.confirm.
                if (res == IDialogControl.ButtonPressed.Left)
                {
                    await UIHandle.UIShare.Instance.stopShare(CurrentShareId);
                    ViewModel.IsIng = false;
                }
            }
            catch (OperationCanceledException)
            {
            }

        }
        else
        {
            this.Close();
            _cancellationTokenSource.Cancel();

        }

    }


    /// <summary>
    /// This handler is async void, so e.Cancel must be set before the first await; WPF reads it
    /// when the handler returns there.
    /// </summary>
    private async void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        // Abandons any prompt this window is currently showing before deciding whether to close.
        _cancellationTokenSource.Cancel();
        if (ViewModel.IsIng)
        {
            try
            {
                e.Cancel = true;
                string str = LanService.Get("system.share.stopsharetip").Replace("{tarEmail}", tarEmail);
                _cancellationTokenSource = new();
                _dialogControl.ButtonLeftName = LanService.Get("global.confirm");
                _dialogControl.ButtonRightName = LanService.Get("global.cancel");

                var res = await _dialogControl.ShowAndWaitAsync(LanService.Get("system.share.stopsharetitle"), str).WaitAsync(_cancellationTokenSource.Token);
                _dialogControl.Hide();

                if (res == IDialogControl.ButtonPressed.Left)
                {
                    // After stopShare, IsIng is false, so the Close call below passes through this
                    // handler without prompting.
                    await UIHandle.UIShare.Instance.stopShare(CurrentShareId);
                    ViewModel.IsIng = false;
                    e.Cancel = false;
                    this.Close();
                }

            }
            catch (Exception)
            {

            }

        }
        // Reached on every pass; the registration is cleared only when the close goes ahead.
        if (!e.Cancel)
        {
            Owner?.Activate();
            PublicVar.SetDeviceShareWindow(null);
        }
    }

    private void SaveButton_Click(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrEmpty(ViewModel.MyEmail))
        {
            PublicVar.ShowMeg(LanService.Get("system.share.noemail"));
            return;
        }
        string veri = "";
        // In own-account mode, the hostname of the checked machine is sent as veri and the user's
        // own e-mail is the target.
        if (ViewModel.IsMyAccount)
        {
            if (ViewModel.MineDatas == null || ViewModel.MineDatas.Count == 0)
            {
                PublicVar.ShowMeg(LanService.Get("system.share.selectAccountwarr"));
                return;
            }
            var model = ViewModel.MineDatas.FirstOrDefault(x => x.IsCheckMy);
            if (model != null)
            {
                veri = model.hostname;
                tarEmail = ViewModel.MyEmail;
            }
            else
            {
                PublicVar.ShowMeg(LanService.Get("system.share.selectAccountwarr"));
                return;
            }


        }
        else
        {
            tarEmail = tbemail.Text;
        }
        // Catches an empty target e-mail; the case with no own machine checked is rejected above.
        if (string.IsNullOrWhiteSpace(tarEmail))
        {
            PublicVar.ShowMeg(LanService.Get("system.share.selectAccountwarr"));
            return;
        }
        // Duration in seconds. For example, 0 days, 1 hour and 10 minutes gives 3600 + 600 = 4200.
        long time = ViewModel.Days * 24 * 3600 + ViewModel.Hours * 3600 + ViewModel.Minute * 60;//转换为秒
        if (time <= 0)
        {
            PublicVar.ShowMeg(LanService.Get("system.share.sharetimeerr"));
            return;
        }
        // Device ids come from every entry in FileItem.
        List<string> deviceIds = ViewModel.FileItem.Select(x => x.DeviceId).ToList();
        if (deviceIds == null || deviceIds.Count == 0)
        {
            PublicVar.ShowMeg(LanService.Get("system.share.selectwarr"));
            return;
        }
        // Called synchronously; on success Data holds the share id, and on failure Data holds the
        // message shown to the user.
        var res = UIHandle.UIShare.Instance.beginShare(deviceIds, tarEmail, veri, time, "1");
        if (res.Code == UIResponseCode.Success)
        {
            CurrentShareId = res.Data as string;
            // Button shows a pending text until ConfirmSuccess replaces it.
            shareIngBtn.Content = LanService.Get("system.share.plearing");
            ViewModel.IsIng = true;
        }
        else
        {

            PublicVar.ShowMeg(res.Data as string);
        }



    }


}
