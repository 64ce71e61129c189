/*
 * Shows a dialog that binds an email address to an activation key, either as a first bind or as a
 * rebind that also shows the key's current activation details. Text-changed handlers enable the
 * send and verify buttons only when the email and code inputs look valid. Both buttons call the
 * same activeDevice service with the key and email, differing only in the code they pass. On
 * success the window closes; on failure the service code is mapped to a localized message. A
 * dispatcher-timer countdown restores the email controls, and closing stops the timer and returns
 * focus to the owner.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using log4net;

namespace ValdeTec.Views.Windows
{
    /// <summary>
    /// BuyBindEmailWindow.xaml 的交互逻辑
    /// </summary>
    public partial class BuyBindEmailWindow : Wpf.Ui.Controls.UiWindow
    {
        public string WindowTitle { get; set; }

        public bool IsReBind { get; set; }
     
        private string cdkey;
        private Api.Model.ActivationInfo activationInfo;
        /// <summary>
        /// tick 
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _timer;
        /// <summary>
        /// The key and activation details are kept so both buttons can send the key and the rebind
        /// card can display the details.
        /// </summary>
        public BuyBindEmailWindow(string _cdkey,Api.Model.ActivationInfo _activationInfo,bool isReBind = false)
        {
            IsReBind = isReBind;
            this.cdkey = _cdkey;
            activationInfo = _activationInfo;
            // Rebind and first bind use different localized titles, with "BindEmail" as the
            // fallback when the lookup returns null or empty.
            var title = isReBind ?  MultiLanguageForXAML.LanService.Get("reauthorizeDialog.title") : MultiLanguageForXAML.LanService.Get("bindEmailDialog.title");
            if (string.IsNullOrEmpty(title))
            {
                title = "BindEmail";
            }
            // The tb*, bt* and reBindCard controls are created here, so every control access below
            // must come after this call.
            InitializeComponent();
            this.DataContext = this;
            this.Title = title;
            this.WindowTitle = title;
            PublicVar.SetBuyBindEmailWindow(this);

            tbemail.PlaceholderText = MultiLanguageForXAML.LanService.Get("userDialog.account.placeholder");
            tbcode.PlaceholderText = MultiLanguageForXAML.LanService.Get("verificationCode.placeholder");

            if (isReBind)
            {  
                this.reBindCard.Visibility = Visibility.Visible;
                this.tbcdkey.Text = cdkey;
                this.tbactiveTime.Text = activationInfo.activeTime;
                this.tbamountUnit.Text = activationInfo.amountUnit;
                this.tbbindEmail.Text = activationInfo.bindEmail;
                 
                try
                {
                    // A value such as "30,day" becomes "30" plus the localized days text. Any
                    // other unit keeps the raw text.
                    string[] strG = activationInfo.amountUnit.Split(",");
                    if (string.Compare(strG[1], "day", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        this.tbamountUnit.Text = strG[0] + MultiLanguageForXAML.LanService.Get("global.days") ;
                    }
                }
                catch (Exception)
                {
                     
                }
               

                this.tbbindDevice.Text = activationInfo.bindDevice;
            }
            else
            {
                this.reBindCard.Visibility = Visibility.Collapsed;
            }
            // Subscribed last so the handler sees a fully built window.
            this.Closing += Window_Closing;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_timer != null)
            {
                _timer.Stop();
            }
            // Hands focus back to the owning window so it comes to the front once this dialog goes
            // away.
            if (this.Owner != null)
            {
                this.Owner.Activate();
            }
        }

 
        private void Tbemail_TextChanged(object sender, TextChangedEventArgs e)
        {

            string email = tbemail.Text;
            bool isValidEmail = IsValidEmail(email);

            btemail.IsEnabled = isValidEmail;
        }

        private bool IsValidEmail(string email)
        {
            // 使用正则表达式验证电子邮箱格式
            Regex regex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
            return regex.IsMatch(email);
        }

        private void Tbcode_TextChanged(object sender, TextChangedEventArgs e)
        {
            string code = tbcode.Text;
            // Any text of four or more characters counts, digits or not. "123" keeps the button
            // disabled and "1234" enables it.
            bool isValidCode = (code.Length >= 4);

            btcode.IsEnabled = isValidCode;
        }


        /// <summary>
        /// Countdown seconds shown on the email button; Timer_Tick decrements it and re-enables
        /// input once it drops below zero.
        /// </summary>
        private int currentSendSecond = 30;
        private async void SendCode_Click(object sender, RoutedEventArgs e)
        {
            // Same call as Verify_Click but with an empty code.
            var result = await UIHandle.UILogin.Instance.activeDevice(cdkey, tbemail.Text, "");
            if (result.Code == UIResponseCode.Success)
            { 
                //更新信息
                var _activationInfo = await UIHandle.UILogin.Instance.getCurrentBindInfo();
                // The user info window is refreshed only when new bind info came back and that
                // window is open and visible.
                if (_activationInfo!= null && PublicVar.UserInfoWindow !=null && PublicVar.UserInfoWindow.IsVisible)
                {
                    PublicVar.UserInfoWindow.ReInit(_activationInfo);
                }
                PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("bindEmailDialog.success"));
                this.Close();
            }
            else if (result.ServiceCode == 20002)
            {
                PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("bindEmailDialog.verification.error"));
            }
            else if (result.ServiceCode == 20013)
            {
                // 人机验证失败,请重试
                PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("reactivateDialog.verifyFail"));
            }
            else if (result.ServiceCode == 20011)
            {
                PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("purchaseDialog.activationCodeError"));
            }
            else if (result.ServiceCode == 20012)
            {
                PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("reactivateDialog.verifyInvalid"));
            }
            else if (result.ServiceCode == 10001)// 邮箱绑定失败  换个邮箱试试呢 
            {
                PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("reactivateDialog.bindFail"));
            }
            else if (result.ServiceCode == 10002)// 第二次绑定失败  换个邮箱试试呢 
            {
                PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("reactivateDialog.bindFailOne"));
            }
            else
            {
                // Any service code not matched above shows the service's own message text.
                PublicVar.ShowMeg(result.Message);
            }
        }

         

        /// <summary>
        /// 定时器触发任务
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Timer_Tick(object sender, EventArgs e)
        {
            // Decrementing before display means a count starting at 30 shows 29 on the first tick.
            // The reset happens on the tick that reaches -1.
            currentSendSecond--;
            btemail.Content = MultiLanguageForXAML.LanService.Get("verificationCode.resend.countdown").Replace("{second}", currentSendSecond.ToString());
            // At -1 the countdown label is immediately replaced by the send label, so -1 is never
            // left on screen.
            if (currentSendSecond < 0)
            {
                btemail.IsEnabled = tbemail.IsEnabled = true;
                tbemail.IsReadOnly = false;
                btemail.Content = MultiLanguageForXAML.LanService.Get("verificationCode.send");
                _timer.Stop();
            }
        }

        /// <summary>
        /// 验证
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Verify_Click(object sender, RoutedEventArgs e)
        {
            // Sends the typed code. Unlike SendCode_Click there is no 10002 branch, so that code
            // falls through to the service message. Success also skips the user info refresh.
            var result = await UIHandle.UILogin.Instance.activeDevice(cdkey, tbemail.Text, tbcode.Text);
            if (result.Code== UIResponseCode.Success)
            {
                PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("bindEmailDialog.success"));
                this.Close();
            }
            else if (result.ServiceCode == 20002)
            {
                PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("bindEmailDialog.verification.error"));
            }
            else if (result.ServiceCode == 20013)
            {
                // 人机验证失败,请重试
                PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("reactivateDialog.verifyFail"));
            }
            else if (result.ServiceCode == 20011)
            {
                PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("purchaseDialog.activationCodeError"));
            }
            else if (result.ServiceCode == 20012)
            {
                PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("reactivateDialog.verifyInvalid"));
            }
            else if (result.ServiceCode == 10001)// 邮箱绑定失败  换个邮箱试试呢 
            {
                PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("reactivateDialog.bindFail"));
            } 
            else
            {
                PublicVar.ShowMeg(result.Message);
            }
        }
    }
}
