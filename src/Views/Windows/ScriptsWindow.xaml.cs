/*
 * Runs a JavaScript or batch file from the app's script folder on a set of devices. InitTitle
 * collects the devices on the device page that are selected or are the host. That list sets the
 * count in the title and supplies the device IDs passed to executeAutojsOperateAll. OpenPath_Click
 * copies a chosen file into the script folder under a free name, reloads the view model, and
 * selects the copy. SaveButton_Click turns the delay settings into one number or a range and
 * starts the run. On success it adds the returned item to the main window's running list and
 * closes. The window registers itself with PublicVar and clears that on closing.
 */
using ValdeTec.Model;
using ValdeTec.Models;
using ValdeTec.UIHandle;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace ValdeTec.Views.Windows
{
    public partial class ScriptsWindow : Wpf.Ui.Controls.UiWindow
    {
        private Model.FileInfo fileInfo;

        public ViewModels.ScriptsWindowViewModel ViewModel { get; }
        public ScriptsWindow(ViewModels.ScriptsWindowViewModel _ViewModel)
        {
            ViewModel = _ViewModel;
            // InitTitle can run before InitializeComponent because it touches only ViewModel and
            // Title, not named controls. InitTitle2 also writes mapkeyboardTip2Tb, so it needs the
            // controls to exist first.
            InitTitle();
            InitializeComponent();
            DataContext = this;
            // The tip shows the full script folder path, formed by joining AppPath and AutoJsPath.
            mapkeyboardTip2Tb.Text = MultiLanguageForXAML.LanService.Get("system.scripts.tip2").Replace("{path}", Path.Combine(PublicVar.AppPath, MainWindow.AutoJsPath));
            this.Closing += (sender, e) =>
            {
                Owner?.Activate();
                PublicVar.SetScriptsWindow(null);
            };
            PublicVar.SetScriptsWindow(this);
        }
        /// <summary>
        /// 刷新标题
        /// </summary>
        public void InitTitle()
        {
            List<NumberItem> list = new List<NumberItem>();
            foreach (var item in PublicVar.DevicePage.ViewModel.DeviceList)
            {
                // The host is included even when it is not selected, and each device is added at
                // most once. With 2 selected devices plus an unselected host, the list has 3
                // entries and the title count is 3.
                if (item.IsSelected || item.IsHost)
                {
                    list.Add(new NumberItem()
                    {
                        DeviceId = item.DeviceId,
                        Number = item.MarkNo,
                    });
                }
            }
            // A new collection replaces the old one rather than being edited in place.
            ViewModel.FileItem = new System.Collections.ObjectModel.ObservableCollection<NumberItem>(list);
            string str = MultiLanguageForXAML.LanService.Get("system.scripts.title").Replace("{count}", $"{list.Count}");
            if (string.IsNullOrEmpty(str))
            {
                str = "Scripts";
            }
            ViewModel.WindowTitle = str;
            Title = str;
        }
        /// <summary>
        /// Refreshes the title, the device list and the folder tip together.
        /// </summary>
        public void InitTitle2()
        {
            InitTitle();
            mapkeyboardTip2Tb.Text = MultiLanguageForXAML.LanService.Get("system.scripts.tip2").Replace("{path}", Path.Combine(PublicVar.AppPath, MainWindow.AutoJsPath));
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ComboBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking the combo box toggles its drop-down, and the event is marked handled so
            // default handling does not toggle it again.
            ComboBox comboBox = sender as ComboBox;
            if (comboBox != null)
            {
                // 切换下拉菜单的打开状态
                comboBox.IsDropDownOpen = !comboBox.IsDropDownOpen;

                // 阻止事件继续传播，以防止重复打开下拉菜单
                e.Handled = true;
            }
        }

        private void ComboxSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            if (comboBox != null && comboBox.SelectedItem != null && !string.IsNullOrEmpty(comboBox.SelectedItem.ToString()))
            {
                // The run button is enabled once a non-empty item is chosen. Nothing here disables
                // it again.
                actionButton.IsEnabled = true;
            }
        }

        private void OpenPath_Click(object sender, RoutedEventArgs e)
        {
            // The filter offers three choices: both types, .js only, or .bat only.
            string vs = "JavaScript & Batch Files (*.js;*.bat)|*.js;*.bat|JavaScript Files (*.js)|*.js|Batch Files (*.bat)|*.bat";
            var selFlie = UIWindow.Instance.selectFileSend(vs, MultiLanguageForXAML.LanService.Get("system.scripts.select"), false, 1);
            if (selFlie != null && selFlie.Count > 0)
            {
                // Only the first selected file is used.
                string filePath = selFlie.FirstOrDefault().FileName;
                string targetFolderPath = Path.Combine(PublicVar.AppPath, MainWindow.AutoJsPath);

                // 获取原始文件名和后缀名
                string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filePath);
                string fileExtension = Path.GetExtension(filePath);

                // 构建目标文件路径
                string targetFilePath = Path.Combine(targetFolderPath, fileNameWithoutExtension + fileExtension);

                try
                {
                    int count = 1;

                    // 检查文件是否已存在，如果存在则修改文件名直到不存在为止
                    while (System.IO.File.Exists(targetFilePath))
                    {
                        targetFilePath = Path.Combine(targetFolderPath, fileNameWithoutExtension + "(" + count.ToString() + ")" + fileExtension);
                        count++;
                    }

                    // 复制文件到目标路径
                    System.IO.File.Copy(filePath, targetFilePath, false);
                }
                catch (Exception)
                {
                }
                // Any exception from the copy is caught and ignored. The list is still reloaded
                // and the computed name is selected.
                ViewModel.Init();
                // Only the bare file name is selected. SaveButton_Click later joins it back onto
                // the script folder path.
                comboxSelect.SelectedItem = System.IO.Path.GetFileName(targetFilePath);
            }

            // This check runs even when the file dialog returns nothing, so existing text in the
            // combo box also enables the button.
            if (!string.IsNullOrEmpty(comboxSelect.Text))
            {
                actionButton.IsEnabled = true;
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // The device IDs come from the list built by InitTitle. The list is empty only when no
            // device is selected and none is the host.
            List<string> list = ViewModel.FileItem.Select(x => x.DeviceId).ToList();
            if (list == null || list.Count == 0)
            {
                PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("system.scripts.selectAction"));
                return;
            }
            string filePath = this.comboxSelect.SelectedItem?.ToString();
            if (string.IsNullOrEmpty(filePath))
            {
                PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("system.scripts.selectActionFile"));
                return;
            }
            string value;
            if (ViewModel.IsRandomTime)
            {
                // The range is put in order, so a minimum of 10 and a maximum of 5 give "5-10".
                // Without random timing, only RanMinTime is sent.
                value = $"{Math.Min(ViewModel.RanMinTime, ViewModel.RanMaxTime)}-{Math.Max(ViewModel.RanMinTime, ViewModel.RanMaxTime)}";
            }
            else
            {
                value = ViewModel.RanMinTime.ToString();
            }

            var response = UIMasterControl.Instance.executeAutojsOperateAll(System.IO.Path.Combine(PublicVar.AppPath, MainWindow.AutoJsPath, filePath), list, value, ViewModel.ExectCount);

            if (response.Code == UIResponseCode.Success)
            {
                // On success, Data is cast to RecordIngItem and added to the main window's running
                // list.
                RecordIngItem hostW = (RecordIngItem)response.Data;
                if (PublicVar.ThisWin.ViewModel.AutojsIngList == null)
                {
                    PublicVar.ThisWin.ViewModel.AutojsIngList = new System.Collections.ObjectModel.ObservableCollection<RecordIngItem>();
                }
                PublicVar.ThisWin.ViewModel.AutojsIngList.Add(hostW);
                // After the add, the property is set to a fresh copy, so anything bound to it
                // receives a new collection instance.
                PublicVar.ThisWin.ViewModel.AutojsIngList=new System.Collections.ObjectModel.ObservableCollection<RecordIngItem>(PublicVar.ThisWin.ViewModel.AutojsIngList);
                PublicVar.ThisWin.AutojsIngCard.Visibility = Visibility.Visible;
                this.Close();
                return;
            }
            else
            {
                PublicVar.ShowMeg(response.Message);
            }

        }

        private void Tutorial_Click(object sender, RoutedEventArgs e)
        {
            // The help page opens only when the "url" entry exists in oemDicInfo.
            if (MainWindow.oemDicInfo.TryGetValue("url", out string sUrl))
            {
                UIWindow.Instance.openBrowserUrl(System.IO.Path.Combine(sUrl, "help.html#autojs"));
            }
        }

        private void DelayNumberBox_LostFocus(object sender, RoutedEventArgs e)
        {
            Wpf.Ui.Controls.NumberBox textBox = sender as Wpf.Ui.Controls.NumberBox;
            // A value of exactly 0 becomes 1 when the box loses focus. Other values stay as
            // entered.
            if (textBox != null && textBox.Value == 0)
            {
                textBox.Text = "1"; // 如果为0，将Text属性修改为1
            }
        }


    }
}
