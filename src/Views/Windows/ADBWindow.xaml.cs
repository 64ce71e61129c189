/*
 * Runs ADB commands against the devices picked on the device page and logs each call and its
 * output as timestamped paragraphs in a rich text box. The constructor, InitTitle, CheckTitle and
 * ExecuteCommand all derive the target set the same way. In batch-sync mode it is the selected
 * IDs, plus this window's own device when host display mode is "2" and that device is not
 * selected. Outside batch sync the title counts one device, and execution narrows to a single
 * device when this window's device is known. ExecuteCommand awaits the shared command runner, then
 * records typed commands in a persisted history of ten entries. The window registers itself in
 * PublicVar while open and unregisters on closing.
 */
using ValdeTec.ViewModels;
using ValdeTec.Helpers;
using ValdeTec.Models;
using ValdeTec.Tools;
using ValdeTec.UIHandle;
using ValdeTec.Views.Pages;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using MultiLanguageForXAML;
using Wpf.Ui.Appearance;

namespace ValdeTec.Views.Windows
{
    /// <summary>
    /// ADBWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ADBWindow: Wpf.Ui.Controls.UiWindow
    {
        private FlowDocument flowDoc;
        private FontFamily defaultFontFamily;
        private int fileTotalCount;
        String adbresultbe;
        String adbresult;
        /// <summary>
        /// Counts down the SizeChanged events that are ignored during startup. Together with
        /// firstTime, this keeps early layout passes from resizing the rich text box.
        /// </summary>
        private int firstCount = 3;
        bool isFirst = true;
        /// <summary>
        /// Lets ComboBox_Click clear the placeholder only on the first click that finds it showing.
        /// </summary>
        bool isset = true;
        /// <summary>
        /// Colour of the timestamp run at the start of every logged paragraph.
        /// </summary>
        SolidColorBrush ForegroundBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#308cf7"));
        /// <summary>
        /// Static, so a stop-recording call can report the file name chosen by the start call, even
        /// from a different instance of this window.
        /// </summary>
        private static string currentmyscreenrecordNmae;
        public ADBWindowViewModel ViewModel
        {
            get;
        }
        /// <summary>
        /// The view model is built before DataContext and InitializeComponent, so the XAML bindings
        /// find it when they are first evaluated.
        /// </summary>
        public ADBWindow(string _deviceId, int _deviceNumber)
        {
            deviceId = _deviceId;
            deviceNumber = _deviceNumber;

            // Example in batch mode with host display mode "2": with two devices selected and this
            // window's device not among them, the title shows 3. If the device is already
            // selected, listdevices stays empty and the count falls back to 2. Outside batch mode,
            // any selection shows 1 and no selection shows 0.
            var devicecount = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count;
            if (PublicVar.ThisWin.ViewModel.IsBathSync)
            {
                List<string> listdevices = new List<string>();
                if (PublicVar.Setting.host_display_mode == "2" && !string.IsNullOrEmpty(deviceId) && !PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Contains(deviceId))
                {
                    listdevices = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Concat(new List<string>() { deviceId }).ToList();
                }
                devicecount = listdevices.Count;
                if (devicecount == 0)
                {
                    devicecount = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count;
                }
            }
            else
            {
                if (devicecount != 0)
                {
                    devicecount = 1;
                }
            }
            // The localized header carries a {count} slot. An empty lookup result falls back to
            // "ADB".
            var title = MultiLanguageForXAML.LanService.Get("adbDialog.header").Replace("{count}", $"{devicecount}");
            if (string.IsNullOrEmpty(title))
            {
                title = "ADB";
            }
            ViewModel = new ADBWindowViewModel { WindowTitle = title };
            DataContext = this;
            InitializeComponent();
            this.Title = ViewModel.WindowTitle;
            // Publishes this window so other code, such as AddADBWindow, can reach its view model.
            PublicVar.SetADBWindow(this);
            defaultFontFamily = new FontFamily("Segoe Ui");
            // Creates the empty FlowDocument that ExecuteCommand appends to; it must exist before
            // any command runs.
            AddDefaultText();
            currentplaceholder = MultiLanguageForXAML.LanService.Get("adbDialog.edit.command.placeholder");
            comboxSelect.Text = currentplaceholder;
            adbresultbe = MultiLanguageForXAML.LanService.Get("adb.execute.log");
            adbresult = MultiLanguageForXAML.LanService.Get("adb.execute.result");
            firstCount = 3;
            isFirst = true;
            // Marks the start of the two-second startup grace period used by
            // ADBWindow_SizeChanged.
            firstTime = DateTime.Now;
            this.Closing += OnWindowClosing; // 注册关闭事件
            // SizeChanged is hooked only after Loaded, so sizing during construction never reaches
            // the handler.
            this.Loaded += ADBWindow_Loaded;
        }
        int deviceNumber;
        private void ADBWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.SizeChanged += ADBWindow_SizeChanged;
        }
        bool isSendIng = false;
        private DateTime firstTime;
        private string currentplaceholder;

        /// <summary>
        /// While isFirst is set, each event only decrements firstCount. The flag clears on the
        /// first event that finds at least three events counted and more than two seconds elapsed
        /// since construction, and that event is itself skipped. Later events give the rich text
        /// box the leftover height.
        /// </summary>
        private void ADBWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (isFirst)
            {
                firstCount--;
                if (firstCount <= 0 && DateTime.Now > firstTime.AddSeconds(2))
                {
                    isFirst = false;
                }
                return;
            }
            double newHeight = CalculateFixedElementsHeight();
            richTextBox.Height = newHeight;
            Console.WriteLine($"size change {richTextBox.Height}");
            e.Handled = true;
        }
        /// <summary>
        /// Example: a 700-pixel window with bars of 32, 40, 50 and 48 plus the 64 margin gives 700
        /// − 234 = 466. Any result of zero or less becomes 100, so the box never collapses.
        /// </summary>
        private double CalculateFixedElementsHeight()
        {
            // 固定区域总高度 = 标题栏 + 按钮区 + 输入区 + 底部按钮区 + 间距和边距
            double fixedHeight = 0;
            fixedHeight += titleBar.ActualHeight; 
            fixedHeight += TopButtonGrid.ActualHeight;
            fixedHeight += InputGrid.ActualHeight;
            fixedHeight += BottomButtonGrid.ActualHeight;
            fixedHeight += 64;
            // 自动填充剩余共 RichTextBox 高度
            double availableHeight = ActualHeight - fixedHeight;
            if(availableHeight <= 0)
            {
                availableHeight = 100;
            }
            return availableHeight;
        }
        string deviceId;
        /// <summary>
        /// Re-reads the title and localized strings so that the current language and selection are
        /// reflected.
        /// </summary>
        public void InitTitle()
        {
            var devicecount = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count;
            if (PublicVar.ThisWin.ViewModel.IsBathSync)
            {
                List<string> listdevices = new List<string>();
                if (PublicVar.Setting.host_display_mode == "2" && !string.IsNullOrEmpty(deviceId) && !PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Contains(deviceId))
                {
                    listdevices = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Concat(new List<string>() { deviceId }).ToList();
                }
                devicecount = listdevices.Count;
                if (devicecount == 0)
                {
                    devicecount = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count;
                }
            }
            else
            {
                if (devicecount != 0)
                {
                    devicecount = 1;
                }
            }
            var title = MultiLanguageForXAML.LanService.Get("adbDialog.header").Replace("{count}", $"{devicecount}");

            if (string.IsNullOrEmpty(title))
            {
                title = "ADB";
            }
            ViewModel.WindowTitle = title;
            this.Title = title;

            // Compares against the old placeholder before it is replaced below, so a command the
            // user typed is not overwritten.
            if (comboxSelect.Text == currentplaceholder)
            {
                comboxSelect.Text = MultiLanguageForXAML.LanService.Get("adbDialog.edit.command.placeholder");
            }
            currentplaceholder = MultiLanguageForXAML.LanService.Get("adbDialog.edit.command.placeholder");
            adbresultbe = MultiLanguageForXAML.LanService.Get("adb.execute.log");
            adbresult = MultiLanguageForXAML.LanService.Get("adb.execute.result");
        }
        /// <summary>
        /// Once the placeholder has been cleared, isset stays false, so later clicks never clear
        /// the text.
        /// </summary>
        private void ComboBox_Click(object sender, MouseButtonEventArgs e)
        {
            if (isset)
            {
                if (comboxSelect.Text == currentplaceholder)
                {
                    isset = false;
                    comboxSelect.Text = "";
                }
            }
        }
        /// <summary>
        /// Replaces the whole document, which is also how Clear_Click wipes the log.
        /// </summary>
        private void AddDefaultText()
        {
            flowDoc = new FlowDocument();
            richTextBox.Document = flowDoc;
        }


        // 窗口关闭时的回调逻辑
        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            CloseAction?.Invoke();
            Owner?.Activate();


            PublicVar.SetADBWindow(null);
        }
        public Action CloseAction;

        /// <summary>
        /// Only rebinds the device fields. The title is refreshed separately through InitTitle or
        /// CheckTitle.
        /// </summary>
        public void ChangeDevcie(string _deviceId, int _deviceNumber)
        {
            deviceId = _deviceId;
            deviceNumber = _deviceNumber;
        }

        /// <summary>
        /// Uses the same count as InitTitle, but sets only the view model's title, with no "ADB"
        /// fallback. The window's Title property is left unchanged.
        /// </summary>
        public void CheckTitle()
        {
            var devicecount = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count;
            if (PublicVar.ThisWin.ViewModel.IsBathSync)
            {
                List<string> listdevices = new List<string>();
                if (PublicVar.Setting.host_display_mode == "2" && !string.IsNullOrEmpty(deviceId) && !PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Contains(deviceId))
                {
                    listdevices = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Concat(new List<string>() { deviceId }).ToList();
                }
                devicecount = listdevices.Count;
                if (devicecount == 0)
                {
                    devicecount = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count;
                }
            }
            else
            {
                if (devicecount != 0)
                {
                    devicecount = 1;
                }
            }
            ViewModel.WindowTitle = MultiLanguageForXAML.LanService.Get("adbDialog.header").Replace("{count}", $"{devicecount}");
        }

        /// <summary>
        /// Opens a modal add dialog when none is visible. Otherwise it restores the existing one if
        /// minimized and brings it to the front.
        /// </summary>
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            if (PublicVar.AddADBWindow == null || !PublicVar.AddADBWindow.IsVisible)
            {
                Window addADbWindow = new AddADBWindow(false);
                addADbWindow.Owner = PublicVar.ThisWin;
                addADbWindow.ShowDialog();
            }
            else
            {
                // 恢复活动窗口
                if (PublicVar.AddADBWindow.WindowState == WindowState.Minimized)
                {
                    PublicVar.AddADBWindow.WindowState = WindowState.Normal;
                }
                PublicVar.AddADBWindow.Activate();
            }
        }
        private void Tutorial_Click(object sender, RoutedEventArgs e)
        {
            // An OEM "url" entry, when present, takes priority over the fixed search pages, which
            // are chosen by the current culture.
            if (MainWindow.oemDicInfo.TryGetValue("url", out string tutorialurl))
            {
                UIWindow.Instance.openBrowserUrl(Path.Combine(tutorialurl, "help.html#commands"));
            }
            else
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
        }
        /// <summary>
        /// Passes the raw combo box text on; the check for an empty command or the placeholder
        /// happens in ExecuteCommand.
        /// </summary>
        private async void Excute_Click(object sender, RoutedEventArgs e)
        {
           var comandstr= comboxSelect.Text;
            await ExecuteCommand(comandstr);
        }
        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            AddDefaultText();
        }
        /// <summary>
        /// A non-empty name marks a saved command. It is logged under that name and kept out of the
        /// history.
        /// </summary>
        public async Task ExecuteCommand(string command,string name="")
        {
            var b = PublicVar.DevicePage.ViewModel.SelectedDeviceIds;
            if (PublicVar.ThisWin.ViewModel.IsBathSync)
            {
               if (PublicVar.Setting.host_display_mode == "2" && !PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Contains(deviceId) && !string.IsNullOrEmpty(deviceId))
                {
                    b = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Concat(new List<string>() { deviceId }).ToList();
                }
            }
            else
            {
                // Outside batch mode: a host device targets only itself, a non-host device targets
                // the first selected ID, and an unknown device leaves the full selection in place.
                if (!string.IsNullOrEmpty(deviceId))
                {
                    if( UIMasterControl.devicePhoneDic.TryGetValue(deviceId, out var phone))
                    {
                        if (phone.isHost)
                        {
                            b = new List<string>() { deviceId };
                        }
                        else
                        {
                            if (b.Count > 0)
                            {
                                b = new List<string>() { b.FirstOrDefault() };
                            }
                            
                        }
                    }
                   
                }
            }
            // With no targets, a warning is shown and nothing is logged.
            if (b.Count == 0)
            {
                PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("adb.execute.warning.noDevice"));
                return;
            }
            // If this window's device is not a target, the window rebinds to the first target and
            // takes that phone's markNo as the number shown in the result line.
            if (!b.Contains(deviceId))
            {
               deviceId=b.FirstOrDefault();
                if (UIMasterControl.devicePhoneDic.TryGetValue(deviceId, out var phone))
                {
                    this.deviceNumber = phone.markNo;
                }
            }
            if (string.IsNullOrEmpty(command) || command == currentplaceholder)
            {
                PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("adb.execute.warning.noCommand"));
                return;
            }

            bool isHistory = true;
            string showname = command;
            if (!string.IsNullOrEmpty(name))
            {
                showname = name;
                isHistory = false;
            }
            // First paragraph: a timestamp plus the log template, with {count} filled by the
            // number of targets and {adbName} by the shown name.
            var paragraph = new Paragraph
            {
                TextAlignment = TextAlignment.Left
            };
            var run = new Run(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ")) { 
                Foreground = ForegroundBrush,
                FontFamily= defaultFontFamily
            };
            paragraph.Inlines.Add(run);
            var runname = new Run(adbresultbe.Replace("{count}", $"{b.Count}").Replace("{adbName}", showname)) { 
                FontFamily = defaultFontFamily
            };
            paragraph.Inlines.Add(runname);
            flowDoc.Blocks.Add(paragraph);
            ConcurrentDictionary<string, List<string>> resultpd;
            // "valdetec.startmyscreenrecord" and "valdetec.stopmyscreenrecord" are keywords handled
            // here, not sent as typed. The output of the start call is replaced with a fixed
            // status line.
            if (command == "valdetec.startmyscreenrecord")
            {
                // Random.Next excludes its upper bound, so names run from myscreenrecord1000.mp4
                // to myscreenrecord9998.mp4.
                currentmyscreenrecordNmae =$"myscreenrecord{new Random().Next(1000,9999)}.mp4";
                // The runner's output is discarded and replaced with a fixed, culture-dependent
                // status line.
                resultpd= await UIMasterControl.Instance.executeCommand(b.ToLMyist(),$"adb shell screenrecord /sdcard/{currentmyscreenrecordNmae}", null);
                if(PublicVar.IsLocalByCurrentCulture())
                {
                    resultpd = new ConcurrentDictionary<string, List<string>>();
                    resultpd.TryAdd("1", new List<string>() { "录屏中……结束请执行停止录屏" });
                }else
                {
                    resultpd = new ConcurrentDictionary<string, List<string>>();
                    resultpd.TryAdd("1", new List<string>() { "Screen recording in progress... Please stop the screen recording when finished" });
                }
            }else if (command == "valdetec.stopmyscreenrecord")
            {
                await UIMasterControl.Instance.executeStopRecord(b.ToLMyist());
                resultpd = new ConcurrentDictionary<string, List<string>>();
                if (PublicVar.IsLocalByCurrentCulture())
                {
                    resultpd = new ConcurrentDictionary<string, List<string>>();
                    resultpd.TryAdd("1", new List<string>() { "录屏结束……文件在目录:/sdcard/"+ currentmyscreenrecordNmae });
                }
                else
                {
                    resultpd = new ConcurrentDictionary<string, List<string>>();
                    resultpd.TryAdd("1", new List<string>() { "Screen recording ended... The file is located in the directory: /sdcard/" + currentmyscreenrecordNmae });
                }
            }
            else
            {
                // Ordinary commands go to all targets, with this window's device passed alongside.
                resultpd = await UIMasterControl.Instance.executeCommand(b.ToLMyist(), command,deviceId);
            }
            var paragraph2 = new Paragraph
            {
                TextAlignment = TextAlignment.Left
            };
            var run2 = new Run(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ")) { 
                Foreground = ForegroundBrush,
                FontFamily = defaultFontFamily
            };
            paragraph2.Inlines.Add(run2);
            // The result template fills {adbValue} and {number}. Output lines are appended from
            // only the first dictionary entry and joined with CRLF, so ["a","b"] yields
            // template+"a\r\nb".
            var showname2 = adbresult.Replace("{adbValue}", showname).Replace("{number}",deviceNumber.ToString());
            if (resultpd.Count > 0)
            {
                var list = resultpd.FirstOrDefault().Value;
                if (list != null && list.Count > 0)
                {
                    bool isfirst = true;
                    foreach (var r in list)
                    {
                        if (isfirst)
                        {
                            isfirst = false;
                            showname2 += r;
                        }
                        else
                        {
                            showname2 = showname2 + "\r\n" + r;
                        }
                    }
                }
            }
            var runname2 = new Run(showname2)
            {
                FontFamily = defaultFontFamily
            };
            paragraph2.Inlines.Add(runname2);

            flowDoc.Blocks.Add(paragraph2);
            // Only new typed commands are recorded, matched exactly. When ten entries exist, the
            // last is dropped before inserting at the front, so both lists hold at most ten. The
            // time-stamped items are then saved as JSON under "adbhistory".
            if (isHistory)
            {
                if (!ViewModel.AdbHistoryItems.Any(x => x.Equals(command)))
                {
                    if (ViewModel.AdbHistoryItems.Count > 9)
                    {
                        ViewModel.AdbHistoryItems.RemoveAt(ViewModel.AdbHistoryItems.Count - 1);
                    }
                    ViewModel.AdbHistoryItems.Insert(0, command);
                    if (ViewModel.CurrentAdbHistoryItem == null)
                    {
                        ViewModel.CurrentAdbHistoryItem = new List<AdbHistoryItem>();
                    }
                    if (ViewModel.CurrentAdbHistoryItem.Count > 9)
                    {
                        ViewModel.CurrentAdbHistoryItem.RemoveAt(ViewModel.CurrentAdbHistoryItem.Count - 1);
                    }
                    ViewModel.CurrentAdbHistoryItem.Insert(0, new AdbHistoryItem() { value = command, id = TimeHelp.ConvertDateTimeToInt(DateTime.Now) });
                    UIWindow.Instance.setSetting("adbhistory", ViewModel.CurrentAdbHistoryItem.ToJson());
                }
            }
        }
    }

}
