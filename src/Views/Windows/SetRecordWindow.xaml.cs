/*
 * Collects recording settings from its view model and starts a record operation on the chosen
 * devices. The constructor sets a localized title, binds the window to itself and registers itself
 * in PublicVar, and that registration is cleared to null when the window closes. Saving builds a
 * runtime string and calls UIMasterControl. On success it appends the returned item to the main
 * window's recording list, shows that card and closes; on failure it shows the returned message.
 */
using ValdeTec.UIHandle;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace ValdeTec.Views.Windows
{
    /// <summary>
    /// SetRecordWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SetRecordWindow : Wpf.Ui.Controls.UiWindow, IComponentConnector
    {
        public ValdeTec.ViewModels.SetRecordWindowViewModel ViewModel { get; }
        private ValdeTec.Model.FileInfo fileInfo;

        /// <summary>
        /// ViewModel must be assigned before InitTitle, which writes WindowTitle into it.
        /// </summary>
        public SetRecordWindow(ViewModels.SetRecordWindowViewModel _ViewModel)
        {
            ViewModel = _ViewModel;
            InitTitle();
            InitializeComponent();
            this.DataContext = this;

            this.Closing += (sender, e) => {
                this.Owner?.Activate();
                PublicVar.SetSetRecordWindow(null);
            };
            PublicVar.SetSetRecordWindow(this);
        }
        
        public void InitTitle()
        {
            ViewModel.WindowTitle = MultiLanguageForXAML.LanService.Get("record.ImminentAction");
            // A null or empty localized string falls back to the fixed "Record" title.
            if (string.IsNullOrEmpty(ViewModel.WindowTitle))
            {
                ViewModel.WindowTitle = "Record";
            }
            Title = ViewModel.WindowTitle;
        }
        
        /// <summary>
        /// A click anywhere on the combo box toggles the dropdown, and marking the event handled
        /// stops it from routing further.
        /// </summary>
        private void ComboBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is System.Windows.Controls.ComboBox comboBox)
            {
                // 用户点击，切换下拉菜单的展开状态
                comboBox.IsDropDownOpen = !comboBox.IsDropDownOpen;

                // 如果你需要阻止默认和冒泡行为，可以取消对事件的继续处理
                e.Handled = true;
            }
        }
        
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();// 取消并关闭
        }
        
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Each file item gives one device id, so an empty list means nothing is selected and
            // only a prompt is shown.
            var deviceIds = ViewModel.FileItem.Select(x => x.DeviceId).ToList();
            if (deviceIds == null || deviceIds.Count == 0)
            {
                PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("record.SelectAction"));
                return;
            }

            string runtime;
            // Random mode orders the bounds so reversed input still gives low-high; for example
            // min 30 and max 10 yields "10-30".
            if (ViewModel.IsRandomTime)
            {
                runtime = $"{Math.Min(ViewModel.RanMinTime, ViewModel.RanMaxTime)}-{Math.Max(ViewModel.RanMinTime, ViewModel.RanMaxTime)}";
            }
            else
            {
                runtime = ViewModel.RanMinTime.ToString();
            }

            // The record file name is the entered text plus MainWindow.RecordSuffix.
            var res = UIMasterControl.Instance.executeRecordOperateAll(ViewModel.FileNameText + MainWindow.RecordSuffix, deviceIds, runtime, ViewModel.ExectCount);
            if (res.Code == UIResponseCode.Success)
            {

                var recordIngItems = ((dynamic)res.Data);
                // This cast throws if Data is not a RecordIngItem.
                var recordIngItem = (Models.RecordIngItem)recordIngItems;
                if (PublicVar.ThisWin.ViewModel.RecordIngList == null)
                {
                    PublicVar.ThisWin.ViewModel.RecordIngList = new System.Collections.ObjectModel.ObservableCollection<Models.RecordIngItem>();
                }
                PublicVar.ThisWin.ViewModel.RecordIngList.Add(recordIngItem);
                // The list is swapped for a new collection holding the same items, so the property
                // receives a new instance.
                PublicVar.ThisWin.ViewModel.RecordIngList = new System.Collections.ObjectModel.ObservableCollection<Models.RecordIngItem>(PublicVar.ThisWin.ViewModel.RecordIngList);
                PublicVar.ThisWin.RecordIngCard.Visibility = Visibility.Visible;
                Close();
            }
            else
            {
                PublicVar.ShowMeg(res.Message);
            }
        }

        private void DelayNumberBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is Wpf.Ui.Controls.NumberBox delayNumberBox)
            {
                // A zero value is replaced with the text "1" when the box loses focus.
                if (delayNumberBox.Value == 0)
                {
                    delayNumberBox.Text = "1";
                }
            }
        }
    }
}
