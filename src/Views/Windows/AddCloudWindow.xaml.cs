/*
 * Shows a small dialog for adding a cloud subscription or editing an existing one. The mode and
 * the record id are fixed when the window is constructed. The constructor picks a localized title,
 * registers the window with PublicVar and, in edit mode, fills both text boxes with the old
 * values. Saving checks that both boxes are filled, then calls create or update on UICloud. After
 * a successful call it replaces the cloud window's list with a freshly fetched one and closes.
 */
using ValdeTec.Models;
using ValdeTec.UIHandle;
using ValdeTec.ViewModels;
using System.Windows;
using System.Windows.Input;

namespace ValdeTec.Views.Windows
{
    /// <summary>
    /// AddCloudWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AddCloudWindow : Wpf.Ui.Controls.UiWindow
    {
        /// <summary>
        /// Set once in the constructor; decides whether saving calls update or create and which
        /// title key is used.
        /// </summary>
        private bool isEdit;
        /// <summary>
        /// Record id passed to the update call; create ignores it, and it defaults to 0 when not
        /// given.
        /// </summary>
        private int id;

        /// <summary>
        /// Kept equal to Title so bindings against this window, which is its own DataContext, can
        /// read the title.
        /// </summary>
        public string WindowTitle { get; set; }

        public AddCloudWindow(bool _isEdit, string oldAddress = "", string oldRemark = "", int _id = 0)
        {
            this.isEdit = _isEdit;
            this.id = _id;
            string TitleInfo = "";
            if (isEdit)
            {
                TitleInfo = MultiLanguageForXAML.LanService.Get("cloud.subscribed.edit");
            }
            else
            {
                TitleInfo = MultiLanguageForXAML.LanService.Get("cloud.subscribed.add");
            }
            // A null or empty localized text falls back to a fixed title so the window caption is
            // never blank.
            if (string.IsNullOrEmpty(TitleInfo))
            {
                TitleInfo = "AddCloud";
            }
            // Must run before tbaddress and tbremark are used below, because InitializeComponent
            // is what assigns those named elements.
            InitializeComponent();
            DataContext = this;
            this.Title = TitleInfo;
            WindowTitle = TitleInfo;


            // Closing gives focus back to the owner window, if one was set, so the user returns to
            // the window that opened this dialog.
            this.Closing += (sender, e) =>
            {
                Owner?.Activate();
            };
            PublicVar.SetAddCloudWindow(this);

            tbaddress.PlaceholderText = MultiLanguageForXAML.LanService.Get("cloud.subscribed.inputaddress");
            tbremark.PlaceholderText = MultiLanguageForXAML.LanService.Get("cloud.subscribed.inputremark");
            // Old values are applied only in edit mode; in add mode the boxes start empty and show
            // the placeholders set just above.
            if (isEdit)
            {
                tbaddress.Text = oldAddress;
                tbremark.Text = oldRemark;
            }
        }


        /// <summary>
        /// Opens one of two fixed search links in the browser, chosen by whether PublicVar reports
        /// the current culture as local.
        /// </summary>
        private void Tutorial_Click(object sender, MouseButtonEventArgs e)
        {
            if (PublicVar.IsLocalByCurrentCulture())
            {
                UIWindow.Instance.openBrowserUrl("https://cn.bing.com/search?q=adb+shell+%E6%95%99%E7%A8%8B&qs=n&form=QBRE&sp=-1&lq=0&pq=adb+shell+jiao&sc=10-14&sk=&cvid=C8C515C04E8549AB8E0B79E1C3D5E667&ghsh=0&ghacc=0&ghpl=");
            }
            else
            {
                UIWindow.Instance.openBrowserUrl("https://cn.bing.com/search?q=adb+commands+list&FORM=QSRE5");
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Validation stops at the first empty field, so only one error line is shown per click.
        /// Both lines are hidden again only after a successful request path, and the window stays
        /// open when the service returned an error code, after showing its message.
        /// </summary>
        private async void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(tbaddress.Text))
            {
                errNameFail.Visibility = Visibility.Visible;
                errNameFail.Text = MultiLanguageForXAML.LanService.Get("cloud.subscribed.inputaddress");
            }
            else if (string.IsNullOrEmpty(tbremark.Text))
            {
                errNameValue.Visibility = Visibility.Visible;
                errNameValue.Text = MultiLanguageForXAML.LanService.Get("cloud.subscribed.inputremark");
            }
            else
            {
                if (isEdit)
                {
                    var res = await UICloud.Instance.updateCloudSubscribe(this.id, this.tbaddress.Text, this.tbremark.Text, 0, "");
                    if (res.Code != UIResponseCode.Success)
                    {
                        PublicVar.ShowMeg(res.Message);
                        return;
                    }
                    else
                    {
                        // The whole list is fetched again and wrapped in a new
                        // ObservableCollection, so the property is replaced rather than edited in
                        // place.
                        PublicVar.CloudWindow.ViewModel.CloudInfoList = new System.Collections.ObjectModel.ObservableCollection<CloudItem>(await UICloud.Instance.getUiCloudItem());
                    }
                }
                else
                {
                    var res = await UICloud.Instance.createCloudSubscribe(this.tbaddress.Text, this.tbremark.Text, 0, "");
                    if (res.Code != UIResponseCode.Success)
                    {
                        PublicVar.ShowMeg(res.Message);
                        return;
                    }
                    else
                    {
                        PublicVar.CloudWindow.ViewModel.CloudInfoList = new System.Collections.ObjectModel.ObservableCollection<CloudItem>(await UICloud.Instance.getUiCloudItem());
                    }
                }
                errNameFail.Visibility = Visibility.Hidden;
                errNameValue.Visibility = Visibility.Hidden;
                PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("adbDialog.save.success"));
                this.Close();
            }
        }
    }
}
