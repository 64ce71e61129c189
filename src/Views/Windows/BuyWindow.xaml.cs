/*
 * A WPF purchase dialog that lets the user enter an activation code and routes it either to direct
 * device activation or to a bind-email step. The constructor sets a localized title, falling back
 * to "Buy" when none is found. It picks an oem QR image depending on whether the current culture
 * counts as local, registers the window with PublicVar, and binds the XAML to itself. Once loaded,
 * the window closes at once if the heartbeat flag reports failure. Saving compares the typed code
 * with TempCode to choose between the two server calls, then maps server service codes to
 * localized messages.
 */
using ValdeTec.Api.Model;
using ValdeTec.Network;
using ValdeTec.Tools;
using ValdeTec.UIHandle;
using MultiLanguageForXAML;
using System;
using System.Data.Common;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ValdeTec.Views.Windows;

public partial class BuyWindow
{
    public string WindowTitle { get; set; }

    public BitmapFrame BuyCode { get; set; }

    public string CodeTip { get; set; }

    public string TempCode { get; set; }

    /// <summary>
    /// Copied once from MApiHttpClient.isbeenTrialKey during construction, so later changes to that
    /// flag are not picked up here.
    /// </summary>
    public bool IsUse { get; set; }

    public BuyWindow()
    {
        string buyByTitle;
        buyByTitle = buyByTitle = LanService.Get("scriptPurchaseDialog.purchase");
        if (string.IsNullOrEmpty(buyByTitle))
        {
            buyByTitle = "Buy";
        }

        // Must run before tbbuycdkey is touched further down, because the XAML-named controls only
        // exist after InitializeComponent.
        InitializeComponent();
        // Binding to the window itself makes WindowTitle, BuyCode, CodeTip and the other
        // properties the binding source for the XAML.
        DataContext = this;
        Title = buyByTitle;
        WindowTitle = buyByTitle;
        TempCode = "1234";
        IsUse = MApiHttpClient.isbeenTrialKey;
        // Local cultures use qrcode.png and all others use qrcode1.png; a missing file or a failed
        // decode leaves BuyCode unset.
        if (PublicVar.IsLocalByCurrentCulture())
        {
            if (FileHelper.Instance.ExistsFile("oem\\qrcode.png"))
            {
                try
                {
                    Uri imageUri = new("oem\\qrcode.png", UriKind.RelativeOrAbsolute);
                    BuyCode = BitmapFrame.Create(imageUri);
                }
                catch
                {
                }
            }
        }
        else if (FileHelper.Instance.ExistsFile("oem\\qrcode1.png"))
        {
            try
            {
                Uri imageUri = new("oem\\qrcode1.png", UriKind.RelativeOrAbsolute);
                BuyCode = BitmapFrame.Create(imageUri);
            }
            catch
            {
            }
        }

        // Publishes this instance through PublicVar so other code can reach the open purchase
        // window.
        PublicVar.SetBuyWindow(this);
        tbbuycdkey.PlaceholderText = LanService.Get("purchaseDialog.enterActivationCode");
        CodeTip = LanService.Get("purchaseDialog.temporaryActivationCodeInfo");
        Loaded += Window_Loaded;
        // Reactivates the owner when this window closes so focus returns to it; the
        // null-conditional covers a window shown with no owner.
        Closing += delegate
        {
            Owner?.Activate();
        };
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // Runs after the window is shown, so a failed heartbeat shows a message and then closes
        // the dialog right away.
        if (!MApiHttpClient.isBackHeartSuccess)
        {
            // The culture string is matched by substring, so any culture name containing "zh"
            // takes this branch, and the others are tested in order.
            if (PublicVar.CurrentCulture.Contains("zh"))
            {
                // Each message has its dashes stripped before display.
                PublicVar.ShowMeg("检-查-到--网络--异-常，-请-重-新-连-接-网-络".Replace("-", ""));
            }
            else if (PublicVar.CurrentCulture.Contains("ko"))
            {
                PublicVar.ShowMeg("네-트-워-크- -예-외-가- 발-견되-었습-니다-. -네트-워크-를 -다시- 연-결하--십시-오.".Replace("-", ""));
            }
            else if (PublicVar.CurrentCulture.Contains("ru"))
            {
                PublicVar.ShowMeg("П-р-о-в-е-р-ь-т-е- -с-е-т-е-в-ы-е- -а-н-о-м-а-л-и-и-, пож-а-л-у-й-с-т-а-,- -п-о-в-т-о-р-н-о- -п-о-д-к-л-ю-ч-и--т-е- сеть\u00A0".Replace("-", ""));
            }
            else
            {
                PublicVar.ShowMeg("Net--w--or--k e-xc--ep-ti-on- d-et--ec--te-d,- p--le--as-e r--ec--on--n-e-c--t- to- t-he -ne--tw--ork".Replace("-", ""));
            }

            Close();
        }
    }

    private void Copy_Click(object sender, RoutedEventArgs e)
    {
        // Puts Computer.Instance.uniCode on the clipboard, then shows a localized confirmation in
        // the title area.
        UIWindow.Instance.copyText(Computer.Instance.uniCode);
        PublicVar.ShouTitle(LanService.Get("userCenter.activation.cancel.copy"));
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private async void SaveButton_Click(object sender, RoutedEventArgs e)
    {
        // Empty or whitespace-only input is rejected before any network call is made.
        if (string.IsNullOrWhiteSpace(tbbuycdkey.Text))
        {
            PublicVar.ShowMeg(LanService.Get("purchaseDialog.enterActivationCode"));
            return;
        }

        // An exact, case-sensitive match with TempCode activates directly; any other text goes to
        // checkDevice.
        if (tbbuycdkey.Text == TempCode)
        {
            UIResponse response = await UILogin.Instance.activeDevice(TempCode, "", "");
            if (response.Code == UIResponseCode.Success)
            {
                ActivationInfo actInfo = await UILogin.Instance.getCurrentBindInfo();
                // The user info window is refreshed only when it exists and is visible, and only
                // if bind info came back.
                if (actInfo != null && PublicVar.UserInfoWindow != null && PublicVar.UserInfoWindow.IsVisible)
                {
                    PublicVar.UserInfoWindow.ReInit(actInfo);
                }

                PublicVar.ShouTitle(LanService.Get("bindEmailDialog.success"));
                Close();
            }
            else if (response.ServiceCode == 20002)
            {
                PublicVar.ShowMeg(LanService.Get("bindEmailDialog.verification.error"));
            }
            else if (response.ServiceCode == 20013)
            {
                PublicVar.ShowMeg(LanService.Get("reactivateDialog.verifyFail"));
            }
            else if (response.ServiceCode == 20011)
            {
                PublicVar.ShowMeg(LanService.Get("purchaseDialog.activationCodeError"));
            }
            else if (response.ServiceCode == 20012)
            {
                PublicVar.ShowMeg(LanService.Get("reactivateDialog.verifyUsed"));
            }
            else
            {
                PublicVar.ShowMeg(response.Message);
            }
        }
        else
        {
            UIResponse response = await UILogin.Instance.checkDevice(tbbuycdkey.Text);
            if (response.Code == UIResponseCode.Success)
            {
                // Defaults to true, so a status other than "first" or "second", or a lookup that
                // throws, is treated as first. For example, "second" sets false, and the
                // bind-email window then receives true.
                bool isFirst = true;
                try
                {
                    if (response.Data["status"] == "first")
                    {
                        isFirst = true;
                    }
                    else if (response.Data["status"] == "second")
                    {
                        isFirst = false;
                    }
                }
                catch (Exception)
                {
                    FlashLogger.Error($"Activationc isFirst {response.Code} {response.Message}", null);
                }

                // Starts as an empty instance, so if deserializing "order" throws, the bind-email
                // window still gets an object.
                ActivationInfo order = new();
                try
                {
                    order = ValdeTec.Tools.JsonHelper.ToObject<ActivationInfo>(response.Data["order"]);
                }
                catch (Exception)
                {
                }

                // At most one bind-email window is kept; an existing visible one is restored from
                // minimized and activated instead of opening another.
                if (PublicVar.BuyBindEmailWindow == null || PublicVar.BuyBindEmailWindow.IsVisible == false)
                {
                    Window buyBindEmailWindow = new BuyBindEmailWindow(tbbuycdkey.Text, order, !isFirst)
                    {
                        Owner = this,
                        Topmost = true
                    };
                    // ShowDialog blocks until the child closes, so the Close below runs only after
                    // the bind-email step finishes.
                    buyBindEmailWindow.ShowDialog();
                }
                else
                {
                    if (PublicVar.BuyBindEmailWindow.WindowState == WindowState.Minimized)
                    {
                        PublicVar.BuyBindEmailWindow.WindowState = WindowState.Normal;
                    }

                    PublicVar.BuyBindEmailWindow.Activate();
                }

                Close();
            }
            else
            {
                // Logs the failed check before choosing a message from the service code, falling
                // back to the server's message.
                FlashLogger.Error($"ActivationcODE {response.Code} {response.Message}", null);
                if (response.ServiceCode == 20011)
                {
                    PublicVar.ShowMeg(LanService.Get("purchaseDialog.activationCodeError"));
                }
                else if (response.ServiceCode == 10001)
                {
                    PublicVar.ShowMeg(LanService.Get("reactivateDialog.bindFail"));
                }
                else if (response.ServiceCode == 10002)
                {
                    PublicVar.ShowMeg(LanService.Get("reactivateDialog.bindFailOne"));
                }
                else
                {
                    PublicVar.ShowMeg(response.Message);
                }
            }
        }
    }
}
