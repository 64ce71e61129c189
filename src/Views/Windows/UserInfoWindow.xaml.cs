/*
 * Shows the user's activation and membership details and lets them open the purchase window or
 * copy the bound email. ReInit fills the text fields from an ActivationInfo and then picks one of
 * two layouts. The newer layout (isNew) highlights the member, trial or free tier with a
 * tier-specific tip; the older layout only toggles the not-activated notice depending on whether
 * an email is bound. InitTitle repeats the title and tier text, for example after a language
 * change, using the activationInfo that ReInit stored. Hovering the info icon fills a popup with
 * prices from MainWindow, from the activation data or from built-in defaults, and closing the
 * window unregisters it from PublicVar.
 */
using ValdeTec.Api;
using ValdeTec.Api.Model;
using ValdeTec.Network;
using ValdeTec.Tools;
using ValdeTec.UIHandle;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Wpf.Ui.Appearance;
using Wpf.Ui.Controls;
using static ValdeTec.Views.Windows.UserInfoWindow;

namespace ValdeTec.Views.Windows
{
    /// <summary>
    /// Interaction logic for UserInfoWindow.xaml
    /// </summary>
    public partial class UserInfoWindow : UiWindow
    {
        public enum MemberStatus
        {
            //试用
            TrialKey = 0,
            //可试用-申请试用中
            TrialKeyIng = 1,
            //不可试用 已试用
            TrialKeyed = 2,
            //会员
            Member = 3,
            //会员过期
            MemberOut = 4
        }
        public string WindowTitle { get; set; }

        /// <summary>
        /// Chooses the layout. It starts true; ReInit sets it to true when no activation data is
        /// given and otherwise copies isNewShowType. InitTitle reads it to decide whether to
        /// refresh the tier text.
        /// </summary>
        private bool isNew = true;

        /// <summary>
        /// ReInit runs after InitializeComponent because it writes to named controls. In the
        /// isOemQian case, the trial and free panels are hidden and the member panel moves to
        /// column 1. The expiry tip is also hidden when there is no activation data or the user is
        /// neither member nor trial.
        /// </summary>
        public UserInfoWindow(ActivationInfo _activationInfo)
        {
             var transTitle = MultiLanguageForXAML.LanService.Get("reauthorizeDialog.titop");
            if (String.IsNullOrEmpty(transTitle))
            {
                transTitle = "UserInfo";
            }
            InitializeComponent();

            this.DataContext = this;
            this.Title = transTitle;
            this.WindowTitle = transTitle;
            PublicVar.SetUserInfoWindow(this);
            this.ReInit(_activationInfo);
            this.Closing += Window_Closing;
            if (MainWindow.isOemQian)
            {
                this.Trialbor.Visibility = Visibility.Hidden;
                this.Freebor.Visibility = Visibility.Hidden;
                Grid.SetColumn(Memberbor, 1);
                if (this.activationInfo == null || (!this.activationInfo.isMember && !this.activationInfo.isTrial))
                {
                    this.expDataTipStl.Visibility = Visibility.Hidden;
                }
            }
        }
        ActivationInfo activationInfo;
        /// <summary>
        /// All three tier backgrounds are reset to transparent first, since a repeated call may
        /// pick a different tier and would otherwise leave the old highlight. The text fields are
        /// written only when data is present, so with null input their previous values stay.
        /// </summary>
        public void ReInit(ActivationInfo _activationInfo)
        {
            Memberbor.Background = Brushes.Transparent;
            Trialbor.Background = Brushes.Transparent;
            Freebor.Background = Brushes.Transparent;

            this.activationInfo = _activationInfo;
            if (activationInfo != null)
            {
                tbactiveTime.Text = activationInfo.activeTime;
                tbendtime.Text = activationInfo.endTime;
                tbamountUnit.Text = activationInfo.amountUnit;
                tbbindEmail.Text = activationInfo.bindEmail;
                try
                {
                    if (!String.IsNullOrEmpty(activationInfo.amountUnit))
                    {
                        // amountUnit is read as "count,unit"; for example, "30,day" becomes "30"
                        // followed by the translated days word. Any other unit keeps the raw text.
                        // A value without a comma throws at dts[1], the empty catch absorbs it,
                        // and the raw text assigned above remains.
                        var dts = activationInfo.amountUnit.Split(",");
                        if (String.Compare(dts[1], "day", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            tbamountUnit.Text = dts[0] + MultiLanguageForXAML.LanService.Get("global.days");
                        }
                    }
                }
                catch (Exception e)
                {

                }


                tbbindDevice.Text = activationInfo.bindDevice;
                // isUsing is compared as the string "1"; any other value, including null, shows
                // the used label instead.
                if (activationInfo.isUsing == "1")
                {
                    tbuseing.Visibility = Visibility.Visible;
                    tbused.Visibility = Visibility.Hidden;
                }
                else
                {
                    tbuseing.Visibility = Visibility.Hidden;
                    tbused.Visibility = Visibility.Visible;
                }
            }


            if (activationInfo == null)
            {
                isNew = true;
            }
            else
            {
                isNew = activationInfo.isNewShowType;
            }

            // The newer layout returns early, so the bound-email notice logic below runs only when
            // isNew is false.
            if (isNew)
            {
                tbNewNoActivation.Visibility = Visibility.Visible;

                // Rebinding is offered only when an email is already shown as bound, which with
                // null data means whatever text the field held before.
                if (String.IsNullOrEmpty(tbbindEmail.Text))
                {
                    reBindCard.Visibility = Visibility.Hidden;
                }
                else
                {
                    reBindCard.Visibility = Visibility.Visible;
                }
                if (activationInfo != null)
                {
                    // The {count} placeholder in the translated text is replaced with the free
                    // device limit; for example, a limit of 3 turns "{count} devices" into "3
                    // devices".
                    freecounttb.Text = MultiLanguageForXAML.LanService.Get("system.reactivateDialog.freeCount").Replace("{count}", activationInfo.maxcountFree.ToString());
                    // Tiers are checked in the order member, then trial, then free, so a record
                    // flagged as both member and trial is shown as member.
                    if (activationInfo.isMember)
                    {
                        currentversiontb.Text = MultiLanguageForXAML.LanService.Get("system.reactivateDialog.memberVersion");
                        Memberbor.Background = new SolidColorBrush((Color)(ColorConverter.ConvertFromString("#404CAF50")));
                        tiemTiptb.Text = activationInfo.endTime;
                    }
                    else
                    {
                        if (activationInfo.isTrial)
                        {
                            currentversiontb.Text = MultiLanguageForXAML.LanService.Get("system.reactivateDialog.trialVersion");
                            Trialbor.Background = new SolidColorBrush((Color)(ColorConverter.ConvertFromString("#404CAF50")));
                            tiemTiptb.Text = MultiLanguageForXAML.LanService.Get("system.reactivateDialog.trialTip").Replace("{time}", activationInfo.endTime.ToString());
                        }
                        else
                        {
                            currentversiontb.Text = MultiLanguageForXAML.LanService.Get("system.reactivateDialog.freeVersion");
                            Freebor.Background = new SolidColorBrush((Color)(ColorConverter.ConvertFromString("#404CAF50")));
                            // The free tip switches to the over-limit text in red once the device
                            // count reaches the limit; for example, 3 devices with a limit of 3
                            // counts as over, while 2 of 3 shows the normal free tip.
                            if (activationInfo.currentDeviceCount >= activationInfo.maxcountFree)
                            {
                                tiemTiptb.Text = MultiLanguageForXAML.LanService.Get("system.reactivateDialog.freeOutTip").Replace("{count}", activationInfo.maxcountFree.ToString());
                                tiemTiptb.Foreground = Brushes.Red;
                            }
                            else
                            {
                                tiemTiptb.Text = MultiLanguageForXAML.LanService.Get("system.reactivateDialog.freeTip");
                            }


                        }
                    }
                }
                return;
            }

            // Older layout: with no bound email, the not-activated notice is shown, with
            // MApiHttpClient.deviceExpireInt substituted for {hours}; for example, 48 gives "48"
            // in place of the placeholder.
            if (String.IsNullOrEmpty(tbbindEmail.Text))
            {
                tbNoActivation.Visibility = Visibility.Visible;
                reBindCard.Visibility = Visibility.Hidden;
                tbNoActivationDialogHours.Text = MultiLanguageForXAML.LanService.Get("reactivateDialog.hours").Replace("{hours}", MApiHttpClient.deviceExpireInt.ToString());
            }
            else
            {
                tbNoActivation.Visibility = Visibility.Hidden;
                reBindCard.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Re-reads the translated strings for the title, the hours notice and, in the newer
        /// layout, the tier text, using the stored activationInfo. Unlike ReInit, it does not touch
        /// the bound fields or clear the tier backgrounds first; it only reassigns the highlight
        /// for the current tier.
        /// </summary>
        public void InitTitle()
        {
             var transTitle = MultiLanguageForXAML.LanService.Get("reauthorizeDialog.titop");
            if (String.IsNullOrEmpty(transTitle))
            {
                transTitle = "UserInfo";
            }
            this.DataContext = this;
            this.Title = transTitle;
            this.WindowTitle = transTitle;
            tbNoActivationDialogHours.Text = MultiLanguageForXAML.LanService.Get("reactivateDialog.hours").Replace("{hours}", MApiHttpClient.deviceExpireInt.ToString());


            if (isNew)
            {
                tbNewNoActivation.Visibility = Visibility.Visible;

                if (String.IsNullOrEmpty(tbbindEmail.Text))
                {
                    reBindCard.Visibility = Visibility.Hidden;
                }
                else
                {
                    reBindCard.Visibility = Visibility.Visible;
                }
                if (activationInfo != null)
                {
                    freecounttb.Text = MultiLanguageForXAML.LanService.Get("system.reactivateDialog.freeCount").Replace("{count}", activationInfo.maxcountFree.ToString());
                    if (activationInfo.isMember)
                    {
                        currentversiontb.Text = MultiLanguageForXAML.LanService.Get("system.reactivateDialog.memberVersion");
                        Memberbor.Background = new SolidColorBrush((Color)(ColorConverter.ConvertFromString("#404CAF50")));
                        tiemTiptb.Text = activationInfo.endTime;
                    }
                    else
                    {
                        if (activationInfo.isTrial)
                        {
                            currentversiontb.Text = MultiLanguageForXAML.LanService.Get("system.reactivateDialog.trialVersion");
                            Trialbor.Background = new SolidColorBrush((Color)(ColorConverter.ConvertFromString("#404CAF50")));
                            tiemTiptb.Text = MultiLanguageForXAML.LanService.Get("system.reactivateDialog.trialTip").Replace("{time}", activationInfo.endTime.ToString());
                        }
                        else
                        {
                            currentversiontb.Text = MultiLanguageForXAML.LanService.Get("system.reactivateDialog.freeVersion");
                            Freebor.Background = new SolidColorBrush((Color)(ColorConverter.ConvertFromString("#404CAF50")));
                            if (activationInfo.currentDeviceCount >= activationInfo.maxcountFree)
                            {
                                tiemTiptb.Text = MultiLanguageForXAML.LanService.Get("system.reactivateDialog.freeOutTip").Replace("{count}", activationInfo.maxcountFree.ToString());
                                tiemTiptb.Foreground = Brushes.Red;
                            }
                            else
                            {
                                tiemTiptb.Text = MultiLanguageForXAML.LanService.Get("system.reactivateDialog.freeTip");
                            }
                        }
                    }
                }
                return;
            }
        }
        /// <summary>
        /// Price precedence: the MainWindow prices are used only when all three are nonzero.
        /// Otherwise, if activation data exists, each nonzero activation price replaces its default
        /// on its own. For example, activation prices 0, 60 and 0 give 28, 60 and 168.
        /// </summary>
        private void InfoIcon_MouseEnter(object sender, MouseEventArgs e)
        {
            Console.WriteLine("---------------");
                int  monthPrice = 28, seasonPrice = 58, yearPrice = 168;
            if(MainWindow.MonthPrice!=0 && MainWindow.SeasonPrice != 0 && MainWindow.YearPrice != 0)
            {
                monthPrice = MainWindow.MonthPrice;
                seasonPrice = MainWindow.SeasonPrice;
                yearPrice = MainWindow.YearPrice;
            } else if (this.activationInfo != null) {
            if (this.activationInfo.monthPrice != 0)
                    monthPrice = this.activationInfo.monthPrice;
                if (this.activationInfo.seasonPrice != 0)
                    seasonPrice = this.activationInfo.seasonPrice;
                if (this.activationInfo.yearPrice != 0)
                    yearPrice = this.activationInfo.yearPrice;
            }
            // 获取SymbolIcon对象
            SymbolIcon icon = sender as SymbolIcon;
            if (icon != null)
            {
                // The popup is taken from resources by key, searching upward from the icon. Its
                // price text blocks are then found by name inside the popup's content, and any
                // that are not found keep their existing text.
                Popup popup = icon.FindResource("NotePopup") as Popup;
                if (popup != null)
                {
                    // 在Popup中查找TextBlock并设置文本
                    TextBlock monthPricetb = FindControlByName<TextBlock>(popup.Child, "monthPricetb");
                    if (monthPricetb != null)
                    {
                        monthPricetb.Text = $"¥{monthPrice}";
                    }
                    TextBlock seasonPricetb = FindControlByName<TextBlock>(popup.Child, "seasonPricetb");
                    if (seasonPricetb != null)
                    {
                        seasonPricetb.Text = $"¥{seasonPrice}";
                    }
                    TextBlock yearPricetb = FindControlByName<TextBlock>(popup.Child, "yearPricetb");
                    if (yearPricetb != null)
                    {
                        yearPricetb.Text = $"¥{yearPrice}";
                    }
                }
                popup.IsOpen = true;
            }
            e.Handled = true;
        }
        /// <summary>
        /// Recursive depth-first search of the visual tree. The node itself is checked first, then
        /// each child in index order, and the first element matching both type and Name is
        /// returned. It returns null when nothing matches, the parent is null or the name is empty.
        /// </summary>
        private T FindControlByName<T>(DependencyObject parent, string controlName) where T : FrameworkElement
        {
            if (parent == null || String.IsNullOrEmpty(controlName))
            {
                return null;
            }
            if (parent is T && (parent as T).Name == controlName)
            {
                return (T)parent;
            }
            int childCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T result = FindControlByName<T>(child, controlName);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }
        /// <summary>
        /// The purchase window is opened through the main window instance held in
        /// PublicVar.ThisWin.
        /// </summary>
        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            PublicVar.ThisWin.ShowBuyWindow();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Clearing the PublicVar reference tells other code that this window is gone; focus then
        /// returns to the owner window.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            PublicVar.SetUserInfoWindow(null);
            if (this.Owner != null)
                this.Owner?.Activate();
        }

        /// <summary>
        /// Copies the bound email from the stored activationInfo through UIWindow, then shows a
        /// translated confirmation title through PublicVar.
        /// </summary>
        private void Copy_Click(object sender, MouseButtonEventArgs e)
        {
            UIWindow.Instance.copyText(this.activationInfo.bindEmail);
            PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("userCenter.activation.cancel.copy"));
        }
    }
}
