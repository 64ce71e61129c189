/*
 * Collects a host and a numeric port, passes them to UICloud.Instance.connect and shows the
 * returned message. The button stays disabled while a request runs, and the failure label appears
 * for an unparsable port or a non-success response code.
 */
using ValdeTec.Models;
using ValdeTec.UIHandle;
using log4net;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace ValdeTec.Views.Windows
{
    /// <summary>
    /// ConnectCloudWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ConnectCloudWindow : Wpf.Ui.Controls.UiWindow
    {
        public string WindowTitle { get; set; }
        public ConnectCloudWindow()
        {
            InitializeComponent();
            this.DataContext = this;


            string connectTitle = MultiLanguageForXAML.LanService.Get("connectCloudPhoneDialog.title");
            if (string.IsNullOrEmpty(connectTitle))
            {
                connectTitle = "ConnectCloud";
            }
            this.Title = connectTitle;
            WindowTitle = this.Title;
            this.Closing += (sender, e) =>
            {
                this.Owner?.Activate();
            };
        }
        private void NumericOnlyTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the input handled blocks typed text that contains any non-digit.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        private async void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            errText.Text = "";
            errTextFail.Visibility = Visibility.Collapsed;
            connectButton.IsEnabled = false;
            // Digits alone can still fail to parse, for example an empty box or "99999999999",
            // which overflows int. In that case the failure label shows and the button is
            // re-enabled.
            if (!int.TryParse(tbport.Text, out int port))
            {
                errTextFail.Visibility = Visibility.Visible;
                connectButton.IsEnabled = true;
                return;
            }
            //登录信息
            var response = await UICloud.Instance.connect(textBox.Text, port);
            if (response.Code != UIResponseCode.Success)
            {
                errTextFail.Visibility = Visibility.Visible;
            }
            // The response message is shown whether the connection succeeded or failed.
            errText.Visibility = Visibility.Visible;
            errText.Text = response.Message;
            connectButton.IsEnabled = true;
        }
    }
}
