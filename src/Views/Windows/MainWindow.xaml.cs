/*
 * Part of the main window: it turns the stored settings into view-model state, forwards nested
 * wheel scrolling, starts scans of the checked Wi-Fi ADB entries, and handles the window-wide
 * keyboard and wheel shortcuts. It also recolors the batch-control cards and starts drags of
 * groups between the two group lists. DefaultSetting writes a default into each empty string in
 * PublicVar.Setting, then derives slider values, indexes, sync flags and the language from those
 * strings. The shortcut handlers act on PublicVar.DevicePage and its selected devices. The drag
 * fields isDragging, dragItem, listBoxItem and sourcePerson are set during mouse moves and then
 * used by DraggingUp when the button is released.
 */
using AdvancedSharpAdbClient;
using ValdeTec.Helpers;
using ValdeTec.Models;
using ValdeTec.UIHandle;
using ValdeTec.ViewModels;
using ValdeTec.Views.Pages;
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Wpf.Ui.Controls;
using Wpf.Ui.Mvvm.Contracts;
using ContextMenu = System.Windows.Controls.ContextMenu;
using Timer = System.Threading.Timer;

namespace ValdeTec.Views.Windows
{
    public partial class MainWindow : UiWindow, INavigationWindow
    {
        /// <summary>
        /// 根据设置文件初始化UI样式
        /// </summary>
        /// <returns></returns>
        private bool DefaultSetting()
        {
            // Set to true whenever an empty setting receives a default. It is returned so the
            // caller knows at least one value was newly written. Normalising a decimal comma does
            // not set it.
            bool isSetNew = false;
            // Settings are stored as strings, and the flags mostly use "1" for on and "0" for off.
            // Null or empty values get a default, while values that are present are kept even if
            // they are not "0" or "1".
            if (string.IsNullOrEmpty(PublicVar.Setting.host_display_mode))
            {
                PublicVar.Setting.host_display_mode = "1";
                isSetNew = true;
            }
            if (string.IsNullOrEmpty(PublicVar.Setting.isSmallSpeed))
            {
                PublicVar.Setting.isSmallSpeed = "1";
                isSetNew = true;
            }
            if (string.IsNullOrEmpty(PublicVar.Setting.isSmallFps))
            {
                PublicVar.Setting.isSmallFps = "1";
                isSetNew = true;
            }

            if (string.IsNullOrEmpty(PublicVar.Setting.isShowName))
            {
                PublicVar.Setting.isShowName = "1";
                isSetNew = true;
            }

            if (string.IsNullOrEmpty(PublicVar.Setting.unSelectGroupTurnOn))
            {
                PublicVar.Setting.unSelectGroupTurnOn = "1";
                isSetNew = true;
            }

            if (string.IsNullOrEmpty(PublicVar.Setting.isShowNo))
            {
                PublicVar.Setting.isShowNo = "1";
                isSetNew = true;
            }

            if (string.IsNullOrEmpty(PublicVar.Setting.isShowButtonTask))
            {
                PublicVar.Setting.isShowButtonTask = "1";
                isSetNew = true;
            }
            if (string.IsNullOrEmpty(PublicVar.Setting.IsAutoPasteFile))
            {
                PublicVar.Setting.IsAutoPasteFile = "1";
                isSetNew = true;
            }

            if (string.IsNullOrEmpty(PublicVar.Setting.StartAdbServerPort))
            {
                // The default ADB server port is taken from the library's AdbClient.AdbServerPort
                // and stored as its decimal string.
                PublicVar.Setting.StartAdbServerPort = AdbClient.AdbServerPort.ToString();
                isSetNew = true;
            }

            if (string.IsNullOrEmpty(PublicVar.Setting.isShowSmallButton))
            {
                PublicVar.Setting.isShowSmallButton = "1";
                isSetNew = true;
            }

            if (string.IsNullOrEmpty(PublicVar.Setting.hostrefresh_rate))
            {
                PublicVar.Setting.hostrefresh_rate = "2";
                isSetNew = true;
            }
            if (string.IsNullOrEmpty(PublicVar.Setting.hostresolving_power))
            {
                PublicVar.Setting.hostresolving_power = "2";
                isSetNew = true;
            }
            // The empty case gets "1.8". Otherwise a decimal comma, as written under some
            // cultures, is turned into a dot, so "1,8" becomes "1.8" and later parses under the
            // invariant culture.
            if (string.IsNullOrEmpty(PublicVar.Setting.hostsize))
            {
                PublicVar.Setting.hostsize = "1.8";
                isSetNew = true;
            }
            else if (PublicVar.Setting.hostsize.Contains(","))
            {
                PublicVar.Setting.hostsize = PublicVar.Setting.hostsize.Replace(",", ".");
            }
            if (string.IsNullOrEmpty(PublicVar.Setting.hostquality))
            {
                PublicVar.Setting.hostquality = "90";
                isSetNew = true;
            }
            if (string.IsNullOrEmpty(PublicVar.Setting.refresh_rate))
            {
                PublicVar.Setting.refresh_rate = "1";
                isSetNew = true;
            }
            if (string.IsNullOrEmpty(PublicVar.Setting.resolving_power))
            {
                PublicVar.Setting.resolving_power = "1";
                isSetNew = true;
            }
            if (string.IsNullOrEmpty(PublicVar.Setting.isMouseSyn))
            {
                PublicVar.Setting.isMouseSyn = "1";
                isSetNew = true;
            }
            if (string.IsNullOrEmpty(PublicVar.Setting.isKeyboardSyn))
            {
                PublicVar.Setting.isKeyboardSyn = "1";
                isSetNew = true;
            }
            // The small-view size gets the same treatment: the default is "3", and a comma such as
            // "2,5" becomes "2.5".
            if (string.IsNullOrEmpty(PublicVar.Setting.size))
            {
                PublicVar.Setting.size = "3";
                isSetNew = true;
            }
            else if (PublicVar.Setting.size.Contains(","))
            {
                PublicVar.Setting.size = PublicVar.Setting.size.Replace(",", ".");
            }
            if (string.IsNullOrEmpty(PublicVar.Setting.isUseIme))
            {
                PublicVar.Setting.isUseIme = "1";
                isSetNew = true;
            }
            if (string.IsNullOrEmpty(PublicVar.Setting.ShowDisconnectedDevice))
            {
                PublicVar.Setting.ShowDisconnectedDevice = "1";
                isSetNew = true;
            }

            if (string.IsNullOrEmpty(PublicVar.Setting.delayMilliSecond))
            {
                PublicVar.Setting.delayMilliSecond = "3000";
                isSetNew = true;
            }

            if (string.IsNullOrEmpty(PublicVar.Setting.isAudio))
            {
                PublicVar.Setting.isAudio = "2";
                isSetNew = true;
            }

            if (string.IsNullOrEmpty(PublicVar.Setting.isRightButton))
            {
                PublicVar.Setting.isRightButton = "1";
                isSetNew = true;
            }

            if (string.IsNullOrEmpty(PublicVar.Setting.stayAwake))
            {
                PublicVar.Setting.stayAwake = "1";
                isSetNew = true;
            }

            if (string.IsNullOrEmpty(PublicVar.Setting.setCloudIsSync))
            {
                PublicVar.Setting.setCloudIsSync = "0";
                isSetNew = true;
            }

            if (string.IsNullOrWhiteSpace(PublicVar.Setting.videoCodec))
            {
                PublicVar.Setting.videoCodec = "0";
                isSetNew = true;
            }

            // Maps the host size onto a one-based slider step of 0.1 each: (1.8 - 1) * 10 = 8,
            // plus 1 gives 9. Text that does not parse leaves Hostsize unchanged.
            double num;
            if (double.TryParse(PublicVar.Setting.hostsize.Replace(",", "."), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out num))
            {

                ViewModel.Hostsize = (Convert.ToInt32((num - 1) * 10)) + 1;
            }


            // The stored codes "0" to "3" map to indexes 1 to 4. Any other value leaves
            // Smallresolving_powerIndex as it was.
            switch (PublicVar.Setting.resolving_power)
            {
                case "0":
                    ViewModel.Smallresolving_powerIndex = 1;
                    break;
                case "1":
                    ViewModel.Smallresolving_powerIndex = 2;
                    break;
                case "2":
                    ViewModel.Smallresolving_powerIndex = 3;
                    break;
                case "3":
                    ViewModel.Smallresolving_powerIndex = 4;
                    break;
            }
            // The codes "0" to "5" become 5, 10, 15, 20, 25 and 30, so for example "1" gives 10.
            // Codes outside that range leave the value untouched.
            switch (PublicVar.Setting.refresh_rate)
            {
                case "0":
                    ViewModel.Smallrefresh_rateIndex = 5;
                    break;
                case "1":
                    ViewModel.Smallrefresh_rateIndex = 10;
                    break;
                case "2":
                    ViewModel.Smallrefresh_rateIndex = 15;
                    break;
                case "3":
                    ViewModel.Smallrefresh_rateIndex = 20;
                    break;
                case "4":
                    ViewModel.Smallrefresh_rateIndex = 25;
                    break;
                case "5":
                    ViewModel.Smallrefresh_rateIndex = 30;
                    break;
            }
            double num1;
            // The small size uses half-unit steps: the default "3" gives (3 - 1) * 5 + 1 = 11.
            // Convert.ToInt32 rounds to the nearest integer, so a value such as "2.5" gives 7.5 +
            // 1 = 8.5, which becomes 9.
            if (double.TryParse(PublicVar.Setting.size.Replace(",", "."), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out num1))
            {
                ViewModel.Smallsize = (Convert.ToInt32((num1 - 1) * 5)) + 1;
            }

            // Only the exact string "1" enables mouse sync, and the same holds for keyboard sync
            // below.
            if (string.IsNullOrEmpty(PublicVar.Setting.isMouseSyn))
            {
                ViewModel.IsMouseSyn = true;
            }
            else
            {
                ViewModel.IsMouseSyn = PublicVar.Setting.isMouseSyn == "1";
            }

            if (string.IsNullOrEmpty(PublicVar.Setting.isKeyboardSyn))
            {
                ViewModel.IsKeyboardSyn = true;
            }
            else
            {
                ViewModel.IsKeyboardSyn = PublicVar.Setting.isKeyboardSyn == "1";
            }
            //强制
            ViewModel.IsBathSync = ViewModel.IsKeyboardSyn && ViewModel.IsMouseSyn;
            // Batch sync counts as on only when both mouse and keyboard sync are on. If only one
            // of them is on, it is switched off and saved as "0". For example, mouse "1" with
            // keyboard "0" ends with both off and SyncCount showing "-".
            if (!ViewModel.IsBathSync)
            {
                ViewModel.SyncCount = "-";
                if (ViewModel.IsKeyboardSyn)
                {
                    ViewModel.IsKeyboardSyn = false;
                    UIWindow.Instance.setSetting("isKeyboardSyn", "0");
                }
                if (ViewModel.IsMouseSyn)
                {
                    ViewModel.IsMouseSyn = false;
                    UIWindow.Instance.setSetting("isMouseSyn", "0");
                }
            }
            else
            {
                ViewModel.SyncCount = "0";
            }

            // Dark colors are used only when isDeepColor is exactly "1". This setting has no
            // default above, so an empty value means light.
            if (string.IsNullOrEmpty(PublicVar.Setting.isDeepColor))
            {
                ViewModel.IsDeepColor = false;
            }
            else
            {
                ViewModel.IsDeepColor = PublicVar.Setting.isDeepColor == "1";
            }

            // Only "1" turns small control on here. Any other value leaves IsStartSmallControl at
            // whatever the view model already holds.
            if (PublicVar.Setting.startSmallControl == "1")
            {
                ViewModel.IsStartSmallControl = true;
            }

            // The language list is loaded before the culture is resolved, so the icon lookup below
            // can match against it.
            ViewModel.LangList = new ObservableCollection<LangItem>(UIWindow.Instance.getLangInfo());
            // With no stored culture, the choice is "China" when the system culture name contains
            // "zh" and "English" otherwise. A stored "zh" is rewritten to "China" so it matches a
            // language file name.
            if (string.IsNullOrWhiteSpace(PublicVar.Setting.currentCulture))
            {
                if (CultureInfo.CurrentCulture.Name.Contains("zh"))
                {
                    PublicVar.Setting.currentCulture = "China";
                }
                else
                {
                    PublicVar.Setting.currentCulture = "English";
                }
            }
            else if (PublicVar.Setting.currentCulture == "zh")
            {
                PublicVar.Setting.currentCulture = "China";
            }



            //判断文件是否存在，不存在则恢复默认，正常情况下很少触发，除非语言文件被误操作
            var isExis = System.IO.File.Exists(Path.Combine(Path.Combine(PublicVar.AppPath, OEMPath, "lang"), PublicVar.Setting.currentCulture + ".json"));
            // The same system-culture fallback applies when the language JSON under the OEM lang
            // folder is missing. The fallback file itself is not checked again.
            if (!isExis)
            {
                if (CultureInfo.CurrentCulture.Name.Contains("zh"))
                {
                    PublicVar.Setting.currentCulture = "China";
                }
                else
                {
                    PublicVar.Setting.currentCulture = "English";
                }
            }

            // The flag image comes from the list entry whose Name equals the culture. If no entry
            // matches, or the icon URI fails to load, SelectedLangImg keeps its previous image.
            var langItem = ViewModel.LangList.FirstOrDefault(x => x.Name == PublicVar.Setting.currentCulture);
            if (langItem != null)
            {
                try
                {
                    var antialiased = BitmapFrame.Create(new Uri(langItem.Icon));
                    ViewModel.SelectedLangImg = antialiased;
                }
                catch (Exception)
                {
                }
            }
            // This only reports whether defaults were added; the values just computed are already
            // held in Setting and ViewModel.
            return isSetNew;
        }

        /// <summary>
        /// 该方法用于为鼠标滚动事件附加嵌套支持（用于解决WPF嵌套滚动控件的问题）
        ///  WPF的ScrollViewer会导致鼠标滚动事件无法冒泡给外部的ScrollViewer，需要附加到事件路由的特殊方法来让滚动能够流式传递进来；
        /// </summary>
        /// <param name="fElement"></param>
        public void UseTheScrollViewerScrolling(FrameworkElement fElement)
        {

            // 添加MouseWheelEventArgs路由事件【隧道事件】
            fElement.PreviewMouseWheel += (sender, e) =>
            {
                // preview事件中的落笔者是元素本身，会导致自己收到事件后进行处理从而停止了嵌套代码包裹的滚动视图的滚动
                // 为此转发一个新的MouseWheelEventArgs调用本源元素，从而保证滚动视图正常处理而内外的滚动同时起作用
                var bubblingMouseWheelEvent = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                // Raising the bubbling MouseWheel event lets the ancestor ScrollViewers receive
                // the wheel delta. The original preview event is not marked handled, so it still
                // continues down its own route.
                bubblingMouseWheelEvent.RoutedEvent = UIElement.MouseWheelEvent; // 路由事件名，同名后覆盖前者的事件
                bubblingMouseWheelEvent.Source = sender;

                fElement.RaiseEvent(bubblingMouseWheelEvent);
            };
        }



        /// <summary>
        /// For each Wi-Fi ADB entry with IsCheck set, starts a scan with its address, port and ADB
        /// service port. The state argument is not used. Any exception ends that pass silently, so
        /// entries after a failing one are not scanned until the next call.
        /// </summary>
        private static void WifiScanTimerCallback(object state)
        {
            try
            {
                var setPublicVarHandler = new Action<WIFIADBViewModel>(PublicVar.SetWIFIADBViewModel);
                if (setPublicVarHandler != null)
                {
                    foreach (var item in PublicVar.WIFIADBViewModel.WifiInfoList)
                    {
                        if (item.IsCheck)
                        {
                            UIMasterControl.Instance.beginScanner(item.address, true, item.port, item.adbServicePort);
                        }
                    }
                }
            }
            catch (Exception E)
            {
            }
        }

        /// <summary>
        /// Checks run in a fixed order: recording keys first, then arrow navigation, then Ctrl
        /// shortcuts, then text-snippet hotkeys. Each branch that handles the key returns early or
        /// sets Handled.
        /// </summary>
        private async void MainWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // During recording, Esc cancels and F2 saves, acting only on the first host page whose
            // view model reports IsRecording. If no page is recording, the key falls through to
            // the checks below.
            if (HostDevicePage.isRecordIng)
            {
                if (e.Key == System.Windows.Input.Key.Escape)
                {
                    foreach (var hostpage in PublicVar.HostDevicePageDic.Values)
                    {
                        if (hostpage.ViewModel.IsRecording)
                        {
                            hostpage.CancRelecord();
                            return;
                        }
                    }
                }
                else if (e.Key == System.Windows.Input.Key.F2)
                {
                    foreach (var hostpage in PublicVar.HostDevicePageDic.Values)
                    {
                        if (hostpage.ViewModel.IsRecording)
                        {
                            hostpage.SaveRecordButton();
                            return;
                        }
                    }
                }
            }

            // Arrow navigation is skipped while textBox1 has focus, so the arrow keys keep moving
            // the caret there.
            if (textBox1.IsFocused == false)
            {
                if (PublicVar.DevicePage != null)
                {
                    bool isv = false;
                    bool iss = false;
                    // The direction codes passed to SwitchHost are 0 for left, 1 for up, 2 for
                    // right and 3 for down. Ctrl sets the second argument and Shift the third, and
                    // Ctrl takes precedence when both are held.
                    switch (e.Key)
                    {
                        case Key.Right:

                            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl))
                            {
                                isv = true;//控制左边
                            }
                            else if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
                            {
                                iss = true;
                            }
                            PublicVar.DevicePage.SwitchHost(2, isv, iss);
                            e.Handled = true;
                            break;
                        case Key.Left:
                            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl))
                            {
                                isv = true;
                            }
                            else if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
                            {
                                iss = true;
                            }
                            PublicVar.DevicePage.SwitchHost(0, isv, iss);
                            e.Handled = true;
                            break;
                        case Key.Up:
                            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl))
                            {
                                isv = true;
                            }
                            else if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
                            {
                                iss = true;
                            }
                            PublicVar.DevicePage.SwitchHost(1, isv, iss);
                            e.Handled = true;
                            break;

                        case Key.Down:
                            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl))
                            {
                                isv = true;
                            }
                            else if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
                            {
                                iss = true;
                            }
                            PublicVar.DevicePage.SwitchHost(3, isv, iss);
                            e.Handled = true;
                            break;
                    }
                }
            }


            // Ctrl+F opens a single SearchDeviceWindow owned by this window and registers it in
            // PublicVar. If that window is still visible, it is brought to the front instead of
            // being opened again.
            if ((System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl)))
            {
                if (e.Key == Key.F)
                {
                    if (PublicVar.SearchDeviceWindow == null || PublicVar.SearchDeviceWindow.IsVisible == false)
                    {
                        var window = new SearchDeviceWindow();
                        window.Owner = this;
                        window.Show();
                        PublicVar.SetSearchDeviceWindow(window);
                    }
                    else
                    {
                        PublicVar.SearchDeviceWindow.Activate();
                    }

                    e.Handled = true;
                    return;
                }


                // These shortcuts apply only when textBox1 is not focused and at least one device
                // is selected. Ctrl+1, on the top-row number key, sends Home to every selected
                // device.
                if (textBox1.IsFocused == false)
                {
                    if (PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count > 0)
                    {
                        if (e.Key == Key.D1)
                        {
                            UIMasterControl.Instance.bathBasisOperate(PublicVar.DevicePage.ViewModel.SelectedDeviceIds.ToLMyist(), Model.BasisOperateType.Home);
                            e.Handled = true;
                            return;
                        }

                        // Ctrl+2 runs the shell command that sends key event 26 to each selected
                        // device.
                        if (e.Key == Key.D2)
                        {
                            await UIMasterControl.Instance.executeCommand(PublicVar.DevicePage.ViewModel.SelectedDeviceIds.ToLMyist(), "adb shell input keyevent 26");
                            e.Handled = true;
                            return;
                        }

                    }
                }
            }





            #region 话术
            // Any held modifier builds a lookup key of the form "Modifiers + Key", with "Control"
            // shortened to "Ctrl", so Ctrl+Q becomes "Ctrl + Q". A match sends the stored text to
            // the current input device. Modified arrow keys also reach this lookup, because the
            // arrow branch does not return.
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) ||
                System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl) ||
                System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftAlt) ||
                System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightAlt) ||
                System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) ||
                System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
            {
                var modifiers = System.Windows.Input.Keyboard.Modifiers;
                Console.WriteLine($"wwwwwwwww                      {modifiers}");
                var codestr = $"{modifiers} + {e.Key}".Replace("Control", "Ctrl");

                if (SpeechcraftWindow.SpeechcraftDic.TryGetValue(codestr, out string contentstr))
                {
                    UIMasterControl.SendText(contentstr, PublicVar.ThisWin.GetInputDeviceId());
                    e.Handled = true;
                }
            }
            #endregion
        }

        /// <summary>
        /// Ctrl+Shift with the wheel changes the small-view size: a positive Delta (wheel forward)
        /// passes true. The event is then marked handled so nothing underneath scrolls.
        /// </summary>
        private void MainWindow_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            bool isv = System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl);
            bool iss = System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift);
            if (isv && iss)
            {
                SettingViewModel.AddSmallSize(e.Delta > 0);
                e.Handled = true;
            }

        }

        #region 关于群控的UI
        /// <summary>
        /// First resets both image pairs to the plain variant, then applies the dark or light base
        /// colors. The purple #9933ff highlight and the "Li" image are then added for small control
        /// and for batch sync. In light mode the sync count text also turns white so it stays
        /// readable on the purple background.
        /// </summary>
        public void ChangeCardClor()
        {
            leftBathSyncImg.Visibility = Visibility.Visible;
            leftBathSyncImgLi.Visibility = Visibility.Collapsed;
            smallBathSyncImg.Visibility = Visibility.Visible;
            smallBathSyncImgLi.Visibility = Visibility.Collapsed;

            if (PublicVar.Setting.isDeepColor == "1")
            {
                tbSyncCount.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ffffff"));
                leftBathSyncGrid.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#202020"));
                leftBathSmallGrid.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#202020"));
                if (ViewModel.IsStartSmallControl)
                {
                    smallBathSyncImg.Visibility = Visibility.Collapsed;
                    smallBathSyncImgLi.Visibility = Visibility.Visible;
                    leftBathSmallGrid.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#9933ff "));
                }
                if (ViewModel.IsBathSync)
                {
                    leftBathSyncGrid.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#9933ff "));
                    leftBathSyncImg.Visibility = Visibility.Collapsed;
                    leftBathSyncImgLi.Visibility = Visibility.Visible;
                }
            }
            else
            {
                tbSyncCount.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#393939"));
                leftBathSyncGrid.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ffffff"));
                leftBathSmallGrid.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ffffff"));
                if (ViewModel.IsStartSmallControl)
                {
                    smallBathSyncImg.Visibility = Visibility.Collapsed;
                    smallBathSyncImgLi.Visibility = Visibility.Visible;
                    leftBathSmallGrid.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#9933ff"));
                }
                if (ViewModel.IsBathSync)
                {
                    tbSyncCount.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ffffff"));
                    leftBathSyncImg.Visibility = Visibility.Collapsed;
                    leftBathSyncImgLi.Visibility = Visibility.Visible;
                    leftBathSyncGrid.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#9933ff"));
                }
            }
        }
        #endregion

        /// <summary>
        /// The null checks skip the change until the device page and its view model exist. The
        /// group is reloaded only when the index actually changes, which avoids a reload when the
        /// same type is selected again.
        /// </summary>
        private void OnConnectTypeListBoxSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (ConnectTypeListBox != null)
            {
                if (PublicVar.DevicePage != null)
                {
                    if (PublicVar.DevicePage.ViewModel != null)
                    {
                        var index = ConnectTypeListBox.SelectedIndex;
                        if (index != PublicVar.DevicePage.ViewModel.currentConnectTypeIndex)
                        {
                            // The new index is stored before SetIsHide and InitGroup run, so both
                            // of them use the new connection type for the current group.
                            PublicVar.DevicePage.ViewModel.currentConnectTypeIndex = index;
                            PublicVar.DevicePage.ViewModel.SetIsHide();
                            PublicVar.DevicePage.ViewModel.InitGroup(PublicVar.DevicePage.ViewModel.currentSelectGroupId);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Handled keeps the click from also reaching elements beneath this one.
        /// </summary>
        private void HideNumber_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ViewModel.IsHideNumberFrame = false;
            e.Handled = true;
        }


        private void ShowNumber_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ViewModel.IsHideNumberFrame = true;
            e.Handled = true;
        }

        /// <summary>
        /// Works in two phases. Before dragging, a move with the left button down hit-tests
        /// GroupListBox, then GroupListBox2, and arms the drag only on that list's selected item.
        /// The item must hold a GroupItem whose Id is not 0 or -1. During dragging, the first move
        /// creates a ghost copy and every move centres it on the cursor; DraggingUp finishes the
        /// drop.
        /// </summary>
        private void LBoxSort_OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (isDragging)
            {
                // A listboxitem is being dragged.
                if (dragItem == null)
                {
                    // The ghost is a half-transparent gray copy with the same template and style
                    // as the original. IsHitTestVisible is false so it never blocks hit tests on
                    // the items underneath it.
                    dragItem = new ListBoxItem
                    {
                        Content = listBoxItem.Content,
                        Width = listBoxItem.ActualWidth,
                        Height = listBoxItem.ActualHeight,
                        Background = Brushes.Gray,
                        ContentTemplate = listBoxItem.ContentTemplate,
                        ContentTemplateSelector = listBoxItem.ContentTemplateSelector,
                        Style = listBoxItem.Style,
                        Padding = listBoxItem.Padding,
                        Opacity = 0.5,
                        IsHitTestVisible = false

                    };
                    DragCanvas.Children.Add(dragItem);
                }

                // The position is taken relative to DragCanvas, and half the ghost's size is
                // subtracted so the cursor sits at its centre.
                var position = e.GetPosition(DragCanvas);
                Canvas.SetLeft(dragItem, position.X - dragItem.ActualWidth / 2);
                Canvas.SetTop(dragItem, position.Y - dragItem.ActualHeight / 2);
            }
            else
            {
                if (e.LeftButton == MouseButtonState.Pressed && !isDragging)
                {
                    bool isleft = true;
                    System.Windows.Point hitTestPoinboxt = e.GetPosition(GroupListBox);
                    HitTestResult hitTestResultbox = VisualTreeHelper.HitTest(GroupListBox, hitTestPoinboxt);
                    // A null hit test result means the pointer is not over that list, so the
                    // second list is tried before giving up.
                    if (hitTestResultbox == null)//为空时说明不是在LeftMenu中，改为检测右边的列表
                    {
                        hitTestPoinboxt = e.GetPosition(GroupListBox2);
                        hitTestResultbox = VisualTreeHelper.HitTest(GroupListBox2, hitTestPoinboxt);
                        if (hitTestResultbox == null)//如果还为空，则说明点击既不是左边也不是右边，退出。
                        {
                            return;
                        }
                        isleft = false;//如果不为空，则将isleft置为false,以便取得listbox中所选中的项
                    }
                    //Get the element at the mouse's position
                    listBoxItem = FindVisualParent<ListBoxItem>(hitTestResultbox.VisualHit);

                    // Only the item that is already selected can start a drag, which means a press
                    // on an unselected item just selects it.
                    if ((listBoxItem == null) || (listBoxItem.Content != (isleft ? this.GroupListBox.SelectedItem : this.GroupListBox2.SelectedItem)))
                    {
                        //没有中，但是不是选中的,退出
                        return;
                    }

                    sourcePerson = listBoxItem.Content as ValdeTec.Models.GroupItem;

                    // Ids 0 and -1 are not draggable. sourcePerson is still set, but isDragging
                    // stays false.
                    if (sourcePerson.Id == 0 || sourcePerson.Id == -1)
                    {
                        //没有中，但是不是选中的,退出
                        return;
                    }
                    //选好后可以开始拖动
                    isDragging = true;
                }
            }
        }

        /// <summary>
        /// On release, hands off to DraggingUp, which completes the drag begun in
        /// LBoxSort_OnPreviewMouseMove.
        /// </summary>
        private async void ListBoxStart_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            await DraggingUp(sender, e);
        }
    }
}
