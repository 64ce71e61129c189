/*
 * Code-behind for the settings window. It prefills four IPv4 octet boxes from the saved ADB
 * address or from the machine's local IP, and keeps a side ListBox and a scrolling content panel
 * pointing at the same section. It turns key presses in five hotkey boxes into view-model strings.
 * It also applies or reverts a custom ADB address and server port by saving settings and
 * restarting ADB. The ListBox and the ScrollViewer each drive the other, so two flags mute the
 * echo event while one side is changed from code. All hotkey boxes share _currentModifiers and
 * _currentKey: key down records them, key up reads them to build a "Modifiers + Key" string, and
 * then clears them.
 */
using ValdeTec.Tools;
using ValdeTec.UIHandle;
using ValdeTec.ViewModels;
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Key = System.Windows.Input.Key;
using ListBox = System.Windows.Controls.ListBox;
using Point = System.Windows.Point;

namespace ValdeTec.Views.Windows
{
    /// <summary>
    /// SettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SettingWindow
    {
        /// <summary>
        /// Invoked from OnWindowClosing after ViewModel.isChangeBack is cleared and before the
        /// owner window is activated.
        /// </summary>
        public  Action CloseAction;
        /// <summary>
        /// True only while OnScrollViewerScrollChanged sets MyListBox.SelectedItem, so
        /// OnListBoxSelectionChanged does not scroll the view back to that section's top.
        /// </summary>
        private bool _ignoreSelectionChanged;
        /// <summary>
        /// True only around the ScrollToVerticalOffset call in OnListBoxSelectionChanged, so a
        /// scroll caused by picking a list item is not turned back into another selection.
        /// </summary>
        private bool _ignoreSelectionScroll;
        /// <summary>
        /// Modifier state sampled at the last key down, or at the last modifier release; shared by
        /// all five hotkey boxes and reset to None after each handled key up.
        /// </summary>
        private ModifierKeys _currentModifiers;
        /// <summary>
        /// Last key seen on key down or on modifier release; IsCombinationKey needs it to equal the
        /// released key before a hotkey is recorded.
        /// </summary>
        private Key _currentKey;
        public SettingViewModel ViewModel { get; }

        public SettingWindow(SettingViewModel _ViewModel)
        {
            // A null or empty localized title falls back to the literal "Setting"; InitTitle
            // repeats the same lookup and fallback.
            string title = MultiLanguageForXAML.LanService.Get("settingDialog.title");
            if (string.IsNullOrEmpty(title))
            {
                title = "Setting";
            }
            _ViewModel.WindowTitle = title;
            ViewModel = _ViewModel;
            // The window is its own DataContext, so XAML bindings reach the view model through the
            // ViewModel property.
            DataContext = this;
            // The octet boxes tb to tb3 exist only after InitializeComponent, so the prefill below
            // must come after this call.
            InitializeComponent();
            this.Title =title;
            Loaded += Frame_Loaded;
            Closing += OnWindowClosing;
            try
            {
                if (string.IsNullOrWhiteSpace(PublicVar.Setting. startAdbAddress))
                {
					string endIP = Computer.GetLocalIp();
					string[] ips = endIP.Split('.');
					if (ips.Length == 4)
					{
						this.tb.PlaceholderText = ips[0];
						this.tb1.PlaceholderText = ips[1];
						this.tb2.PlaceholderText = ips[2];
						this.tb3.PlaceholderText = ips[3];
						this.tb.Text = ips[0];
						this.tb1.Text = ips[1];
						this.tb2.Text = ips[2];
                        // Focus is deferred to tb3's Loaded event because the box cannot take
                        // keyboard focus before it is in a loaded visual tree.
                        tb3.Loaded += (s, e) => tb3.Focus();
					}
				}
				else
                {
					// A saved address fills all four boxes. A string that does not split into
					// exactly four parts leaves every box as the XAML set it.
					string[] ips = PublicVar.Setting.startAdbAddress.Split('.');
					if (ips.Length == 4)
					{
						this.tb.PlaceholderText = ips[0];
						this.tb1.PlaceholderText = ips[1];
						this.tb2.PlaceholderText = ips[2];
						this.tb3.PlaceholderText = ips[3];
						this.tb.Text = ips[0];
						this.tb1.Text = ips[1];
						this.tb2.Text = ips[2];
						this.tb3.Text = ips[3];
					}
				}
			}
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Refreshes the window and view-model titles with the same lookup and fallback the
        /// constructor uses.
        /// </summary>
        public void InitTitle()
        {
			string title = MultiLanguageForXAML.LanService.Get("settingDialog.title");
			if (string.IsNullOrEmpty(title))
			{
				title = "Setting";
			}
			ViewModel.WindowTitle = title;
			this.Title = title;
		}


		private void Frame_Loaded(object sender, RoutedEventArgs e)
        {
            // Marks the window as shown. TextBox_TextChanged2 ignores port text until this is
            // true, so values bound during load do not enable the port button.
            ViewModel.isChangeBack = true;
        }
        
        private void NumericOnlyTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Blocks any input text that contains a non-digit. For example "7" passes, while "7a"
            // or "-" is marked handled and never reaches the box.
            var regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        private void OnListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selection was set by the scroll handler, so the view is already at the right
            // place.
            if (_ignoreSelectionChanged)
            {
                return;
            }

            // SelectedIndex is -1 when nothing is selected, and that case does nothing.
            if (MyListBox.SelectedIndex>=0)
            {
                int selectedIndex = MyListBox.SelectedIndex;
                // 获取对应的 Grid
                if (ContentPanel != null)
                {
                    UIElement targetGrid = null;
                    // 根据 SelectedIndex 获取对应的 Grid
                    switch (selectedIndex)
                    {
                        case 0:
                            targetGrid = mainSetting;
                            mainSettingCard.IsExpanded = true;
                            break;
                        case 1:
                            targetGrid = customarySetting;
                            customarySettingCard.IsExpanded = true;
                            break;
                        case 2:
                            targetGrid = shortcutKeySetting;
                            shortcutKeySettingCard.IsExpanded = true;
                            break;
                        case 3:
                            targetGrid = saveSetting;
                            saveSettingCard.IsExpanded = true;
                            break;
                    }

                    if (targetGrid != null)
                    {
                        // 指定滚动位置 scroll to desired position using offset
                        double targetOffset = targetGrid.TransformToAncestor(ContentPanel).Transform(new Point(0, 0)).Y;
                        _ignoreSelectionScroll = true; // 禁用滚动事件
                        MyScrollViewer.ScrollToVerticalOffset(targetOffset);
                        _ignoreSelectionScroll = false; // 启用滚动事件
                    }
                }
            }
        }

        // ComboBox点击切换下拉
        private void ComboBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var comboBox = sender as ComboBox;
            if (comboBox != null)
            {
                // Each left-button release toggles the drop-down, and marking it handled stops the
                // ComboBox's own mouse handling from acting on the same click.
                comboBox.IsDropDownOpen = !comboBox.IsDropDownOpen;
                e.Handled = true;
            }
        }
        private void OnScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The scroll came from OnListBoxSelectionChanged, and the list already shows the
            // chosen item.
            if (_ignoreSelectionScroll)
            {
                return;
            }

            // Logic to update ListBox selection based on scroll offset using offset
            if (ContentPanel != null)
            {
                // Selects the first item whose section top lies within the visible range
                // [VerticalOffset, VerticalOffset + ViewportHeight]. Example: offset 400, viewport
                // 300, section tops 0, 350, 600, 900 → 600 is the first inside [400, 700], so item
                // 2 is selected. If no section top is visible, for instance when one long section
                // fills the viewport, the selection stays as it was.
                foreach (var item in MyListBox.Items)
                {
                    UIElement grid = GetGridForItem(item);
                    if (grid != null)
                    {
                        double gridOffsetY = grid.TransformToAncestor(ContentPanel).Transform(new Point(0, 0)).Y;

                        if (gridOffsetY >= MyScrollViewer.VerticalOffset && gridOffsetY <= MyScrollViewer.VerticalOffset + MyScrollViewer.ViewportHeight)
                        {
                            _ignoreSelectionChanged = true; // 禁用列表选择更改事件
                            MyListBox.SelectedItem = item;
                            _ignoreSelectionChanged = false; // 启用列表选择更改事件
                            break;
                        }
                    }
                }
            }
        }

        // Helper method to get the corresponding Grid for a ListBox item
        private UIElement GetGridForItem(object item)
        {
            // Looks the item up by position. An item at index 4 or later, or one not in the list,
            // returns null and is skipped by the scroll handler.
            int index = MyListBox.Items.IndexOf(item);
            switch (index)
            {
                case 0:
                    return mainSetting;
                case 1:
                    return customarySetting;
                case 2:
                    return shortcutKeySetting;
                case 3:
                    return saveSetting;
            }
            return null;
        }
        
        private void ScreencapSave_Click(object sender, RoutedEventArgs e)
        {
            // A null or empty result leaves the path unchanged. Otherwise the path is written to
            // both the view model and PublicVar.Setting.
            string path = UIWindow.Instance.openFile(ViewModel.ScreencapSaveText, "");

            if (!string.IsNullOrEmpty(path))
            {
                ViewModel.ScreencapSaveText = path;
                PublicVar.Setting.screencap_save_path = ViewModel.ScreencapSaveText;
            }
        }
        private void ScreencapSaveT_Click(object sender, RoutedEventArgs e)
        {
            UIWindow.Instance.openFilePath( ViewModel.ScreencapSaveText);
        }
        private void ImageSave_Click(object sender, RoutedEventArgs e)
        {
            // Same flow as ScreencapSave_Click, but for the image save path.
            string path = UIWindow.Instance.openFile(ViewModel.ImageSaveText, "");

            if (!string.IsNullOrEmpty(path))
            {
                ViewModel.ImageSaveText = path;
                PublicVar.Setting.image_save_path = ViewModel.ImageSaveText;
            }
        }
        private void ImageSaveT_Click(object sender, RoutedEventArgs e)
        {
            UIWindow.Instance.openFilePath( ViewModel.ImageSaveText);
        }
        private void HotkeyTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {

            // Keyboard.Modifiers is read at key down, so pressing Ctrl and then S records Control
            // with key S.
            _currentModifiers = Keyboard.Modifiers;
            _currentKey = e.Key;

            // Prevent the TextBox from processing any keys
            if (e.Key != Key.LeftShift && e.Key != Key.RightShift && e.Key != Key.LeftCtrl && e.Key != Key.RightCtrl && e.Key != Key.LeftAlt && e.Key != Key.RightAlt && e.Key != Key.Capital && e.Key != Key.NumLock)
            {
                e.Handled = true;
            }
        }
        private void HotkeyTextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // If only modifier keys are pressed, do not register the hotkey
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift || e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl || e.Key == Key.LeftAlt || e.Key == Key.RightAlt)
            {
                _currentModifiers = Keyboard.Modifiers;
                _currentKey = e.Key;
                return;
            }
            else if (e.Key == Key.Delete || e.Key == Key.Back)
            {
                ViewModel.SelectAllDevices = string.Empty;
                _currentModifiers = ModifierKeys.None;
                _currentKey = Key.None;
                return;
            }
            else if (_currentKey == Key.LeftAlt|| _currentKey == Key.RightAlt)
            {
                if (e.Key!=Key.None)
                {
                    string currentHotkey = $"{_currentKey} + {e.Key}";
                    Console.WriteLine("Register222222ed Hotkey: " + currentHotkey);
                    ViewModel.SelectAllDevices = currentHotkey.Replace("Control", "Ctrl");

                    _currentModifiers = ModifierKeys.None;
                    _currentKey = Key.None;
                    return;
                }
            }
            // Check if the key combination is valid for registration
            if (IsCombinationKey(_currentModifiers, _currentKey, e.Key))
            {
                string hotkey = $"{_currentModifiers} + {e.Key}";
                Console.WriteLine("Registered Hotkey: " + hotkey);
                // ModifierKeys.ToString lists flags with commas, so Ctrl+Shift+S gives "Control,
                // Shift + S", which the replace turns into "Ctrl, Shift + S".
                ViewModel.SelectAllDevices = hotkey.Replace("Control", "Ctrl");

                _currentModifiers = ModifierKeys.None;
                _currentKey = Key.None;
                return;
            }

            // Any other release clears the state, so a stale key down cannot pair with a later
            // release.
            _currentModifiers = ModifierKeys.None;
            _currentKey = Key.None;
        }

        /// <summary>
        /// Same capture as HotkeyTextBox_PreviewKeyDown, for the box whose key-up handler writes
        /// DeselectAll.
        /// </summary>
        private void HotkeyTextBox_PreviewKeyDown2(object sender, KeyEventArgs e)
        {

            _currentModifiers = Keyboard.Modifiers;
            _currentKey = e.Key;

            // Prevent the TextBox from processing any keys
            if (e.Key != Key.LeftShift && e.Key != Key.RightShift && e.Key != Key.LeftCtrl && e.Key != Key.RightCtrl && e.Key != Key.LeftAlt && e.Key != Key.RightAlt && e.Key != Key.Capital && e.Key != Key.NumLock)
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// Same rules as HotkeyTextBox_PreviewKeyUp; the result or the cleared value goes to
        /// ViewModel.DeselectAll.
        /// </summary>
        private void HotkeyTextBox_PreviewKeyUp2(object sender, KeyEventArgs e)
        {
            // If only modifier keys are pressed, do not register the hotkey
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift || e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl || e.Key == Key.LeftAlt || e.Key == Key.RightAlt)
            {
                _currentModifiers = Keyboard.Modifiers;
                _currentKey = e.Key;
                return;
            }
            else if (e.Key == Key.Delete || e.Key == Key.Back)
            {
                ViewModel.DeselectAll = string.Empty;
                _currentModifiers = ModifierKeys.None;
                _currentKey = Key.None;
                return;
            }
            else if (_currentKey == Key.LeftAlt || _currentKey == Key.RightAlt)
            {
                if (e.Key != Key.None)
                {
                    string currentHotkey = $"{_currentKey} + {e.Key}";
                    Console.WriteLine("Register222222ed Hotkey: " + currentHotkey);
                    ViewModel.DeselectAll = currentHotkey.Replace("Control", "Ctrl");

                    _currentModifiers = ModifierKeys.None;
                    _currentKey = Key.None;
                    return;
                }
            }
            if (IsCombinationKey(_currentModifiers, _currentKey, e.Key))
            {
                string hotkey = $"{_currentModifiers} + {e.Key}";
                Console.WriteLine("Registered Hotkey: " + hotkey);
                ViewModel.DeselectAll = hotkey.Replace("Control", "Ctrl");

                _currentModifiers = ModifierKeys.None;
                _currentKey = Key.None;
                return;
            }

            _currentModifiers = ModifierKeys.None;
            _currentKey = Key.None;
        }

        /// <summary>
        /// Same capture as HotkeyTextBox_PreviewKeyDown, paired with HotkeyTextBox_PreviewKeyUp3.
        /// </summary>
        private void HotkeyTextBox_PreviewKeyDown3(object sender, KeyEventArgs e)
        {
            _currentModifiers = Keyboard.Modifiers;
            _currentKey = e.Key;

            // Prevent the TextBox from processing any keys
            if (e.Key != Key.LeftShift && e.Key != Key.RightShift && e.Key != Key.LeftCtrl && e.Key != Key.RightCtrl && e.Key != Key.LeftAlt && e.Key != Key.RightAlt && e.Key != Key.Capital && e.Key != Key.NumLock)
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// Same rules as HotkeyTextBox_PreviewKeyUp; the result or the cleared value goes to
        /// ViewModel.SyncOperation.
        /// </summary>
        private void HotkeyTextBox_PreviewKeyUp3(object sender, KeyEventArgs e)
        {
            // If only modifier keys are pressed, do not register the hotkey
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift || e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl || e.Key == Key.LeftAlt || e.Key == Key.RightAlt)
            {
                _currentModifiers = Keyboard.Modifiers;
                _currentKey = e.Key;
                return;
            }
            else if (e.Key == Key.Delete || e.Key == Key.Back)
            {
                ViewModel.SyncOperation = string.Empty;
                _currentModifiers = ModifierKeys.None;
                _currentKey = Key.None;
                return;
            }
            else if (_currentKey == Key.LeftAlt || _currentKey == Key.RightAlt)
            {
                if (e.Key != Key.None)
                {
                    string currentHotkey = $"{_currentKey} + {e.Key}";
                    Console.WriteLine("Register222222ed Hotkey: " + currentHotkey);
                    ViewModel.SyncOperation = currentHotkey.Replace("Control", "Ctrl");

                    _currentModifiers = ModifierKeys.None;
                    _currentKey = Key.None;
                    return;
                }
            }
            if (IsCombinationKey(_currentModifiers, _currentKey, e.Key))
            {
                string hotkey = $"{_currentModifiers} + {e.Key}";
                Console.WriteLine("Registered Hotkey: " + hotkey);
                ViewModel.SyncOperation = hotkey.Replace("Control", "Ctrl");

                _currentModifiers = ModifierKeys.None;
                _currentKey = Key.None;
                return;
            }

            _currentModifiers = ModifierKeys.None;
            _currentKey = Key.None;
        }

        /// <summary>
        /// Same capture as HotkeyTextBox_PreviewKeyDown, paired with HotkeyTextBox_PreviewKeyUp4.
        /// </summary>
        private void HotkeyTextBox_PreviewKeyDown4(object sender, KeyEventArgs e)
        {
            _currentModifiers = Keyboard.Modifiers;
            _currentKey = e.Key;

            // Prevent the TextBox from processing any keys
            if (e.Key != Key.LeftShift && e.Key != Key.RightShift && e.Key != Key.LeftCtrl && e.Key != Key.RightCtrl && e.Key != Key.LeftAlt && e.Key != Key.RightAlt && e.Key != Key.Capital && e.Key != Key.NumLock)
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// Same rules as HotkeyTextBox_PreviewKeyUp; the result or the cleared value goes to
        /// ViewModel.UpHostDevice.
        /// </summary>
        private void HotkeyTextBox_PreviewKeyUp4(object sender, KeyEventArgs e)
        {
            // If only modifier keys are pressed, do not register the hotkey
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift || e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl || e.Key == Key.LeftAlt || e.Key == Key.RightAlt)
            {
                _currentModifiers = Keyboard.Modifiers;
                _currentKey = e.Key;
                return;
            }
            else if (e.Key == Key.Delete || e.Key == Key.Back)
            {
                ViewModel.UpHostDevice = string.Empty;
                _currentModifiers = ModifierKeys.None;
                _currentKey = Key.None;
                return;
            }
            else if (_currentKey == Key.LeftAlt || _currentKey == Key.RightAlt)
            {
                if (e.Key != Key.None)
                {
                    string currentHotkey = $"{_currentKey} + {e.Key}";
                    Console.WriteLine("Register222222ed Hotkey: " + currentHotkey);
                    ViewModel.UpHostDevice = currentHotkey.Replace("Control", "Ctrl");

                    _currentModifiers = ModifierKeys.None;
                    _currentKey = Key.None;
                    return;
                }
            }
            if (IsCombinationKey(_currentModifiers, _currentKey, e.Key))
            {
                string hotkey = $"{_currentModifiers} + {e.Key}";
                Console.WriteLine("Registered Hotkey: " + hotkey);
                ViewModel.UpHostDevice = hotkey.Replace("Control", "Ctrl");

                _currentModifiers = ModifierKeys.None;
                _currentKey = Key.None;
                return;
            }

            _currentModifiers = ModifierKeys.None;
            _currentKey = Key.None;
        }
        /// <summary>
        /// Same capture as HotkeyTextBox_PreviewKeyDown, paired with HotkeyTextBox_PreviewKeyUp5.
        /// </summary>
        private void HotkeyTextBox_PreviewKeyDown5(object sender, KeyEventArgs e)
        {
            _currentModifiers = Keyboard.Modifiers;
            _currentKey = e.Key;

            // Prevent the TextBox from processing any keys
            if (e.Key != Key.LeftShift && e.Key != Key.RightShift && e.Key != Key.LeftCtrl && e.Key != Key.RightCtrl && e.Key != Key.LeftAlt && e.Key != Key.RightAlt && e.Key != Key.Capital && e.Key != Key.NumLock)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same rules as HotkeyTextBox_PreviewKeyUp; the result or the cleared value goes to
        /// ViewModel.NextHostDevice.
        /// </summary>
        private void HotkeyTextBox_PreviewKeyUp5(object sender, KeyEventArgs e)
        {
            // If only modifier keys are pressed, do not register the hotkey
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift || e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl || e.Key == Key.LeftAlt || e.Key == Key.RightAlt)
            {
                _currentModifiers = Keyboard.Modifiers;
                _currentKey = e.Key;
                return;
            }
            else if (e.Key == Key.Delete || e.Key == Key.Back)
            {
                ViewModel.NextHostDevice = string.Empty;
                _currentModifiers = ModifierKeys.None;
                _currentKey = Key.None;
                return;
            }
            else if (_currentKey == Key.LeftAlt || _currentKey == Key.RightAlt)
            {
                if (e.Key != Key.None)
                {
                    string currentHotkey = $"{_currentKey} + {e.Key}";
                    Console.WriteLine("Register222222ed Hotkey: " + currentHotkey);
                    ViewModel.NextHostDevice = currentHotkey.Replace("Control", "Ctrl");

                    _currentModifiers = ModifierKeys.None;
                    _currentKey = Key.None;
                    return;
                }
            }
            if (IsCombinationKey(_currentModifiers, _currentKey, e.Key))
            {
                string hotkey = $"{_currentModifiers} + {e.Key}";
                Console.WriteLine("Registered Hotkey: " + hotkey);
                ViewModel.NextHostDevice = hotkey.Replace("Control", "Ctrl");

                _currentModifiers = ModifierKeys.None;
                _currentKey = Key.None;
                return;
            }

            _currentModifiers = ModifierKeys.None;
            _currentKey = Key.None;
        }


        /// <summary>
        /// A combination counts when it has at least one modifier, a recorded key equal to the
        /// released key, and that key is not Key.System. Exactly Alt+Ctrl+Shift is rejected. The
        /// last test reads the field _currentKey, which every caller passes as key.
        /// </summary>
        private bool IsCombinationKey(ModifierKeys modifiers, Key key, Key releasedKey)
        {
            // Ignore the Alt + Ctrl + Shift combination
            if (modifiers == (ModifierKeys.Alt | ModifierKeys.Control | ModifierKeys.Shift))
            {
                return false;
            }

            return modifiers != ModifierKeys.None && key != Key.None && key == releasedKey && _currentKey != Key.System;
        }


        /// <summary>The address boxes are open while the address is off: the button turns it on, else off.</summary>
        private void AdbAddress_Click(object sender, RoutedEventArgs e) => StartAdbAddress(ViewModel.IsStartAdbAddressStrEnable);

        /// <summary>The port box is open while the port is off: the button turns it on, else off.</summary>
        private void AdbPort_Click(object sender, RoutedEventArgs e) => StartAdbAddressPort(ViewModel.IsStartAdbServerPortStrEnable);

        /// <summary>
        /// When isStart is true, the four boxes are joined with dots and accepted only as an IPv4
        /// address. Then the flag and address are saved, the ADB client's address is set, and ADB
        /// restarts. When isStart is false, the flag is saved as "0", the client's address is set
        /// to null, and ADB restarts without any validation.
        /// </summary>
        public void StartAdbAddress(bool isStart)
        {
            if (isStart)
            {
                string endIP = $"{tb.Text}.{tb1.Text}.{tb2.Text}.{tb3.Text}";
                if (IPAddress.TryParse(endIP, out IPAddress ipa))
                {
                    // A parsed address of any family other than InterNetwork gets the same error
                    // as an unparsable one, and nothing is saved.
                    if (!(ipa.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork))
                    {
                        PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("system.adbnetwork.addressfail"));
                        return;
                    }
                    // Both settings are saved before the client is updated and restarted, so the
                    // stored address matches the one in use.
                    UIWindow.Instance.setSetting("isStartAdbAddress", "1");
                    UIWindow.Instance.setSetting("startAdbAddress", endIP);


                    AdvancedSharpAdbClient.AdbClient.CurrentIPAddress = ipa;
                    // Every path here that calls DeviceListWindow.RestartADB sets
                    // APIAdapter.isADBConflictpAass to true first.
                    ValdeTec.Api.Common.APIAdapter.isADBConflictpAass = true;
                    DeviceListWindow.RestartADB();

					// False after a successful apply, so the next AdbAddress_Click passes false
					// and turns the address off.
					ViewModel.IsStartAdbAddressStrEnable = false;
                    PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("system.adbnetwork.startsuccess"));
                }
                else
                {
					PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("system.adbnetwork.addressfail"));
				}
            }
			else
			{
                UIWindow.Instance.setSetting("isStartAdbAddress", "0");
                AdvancedSharpAdbClient.AdbClient.CurrentIPAddress =null;
                ValdeTec.Api.Common.APIAdapter.isADBConflictpAass = true;
				DeviceListWindow.RestartADB();

				// True again after turning the address off, so the next click validates and
				// applies the boxes.
				ViewModel.IsStartAdbAddressStrEnable = true;
				PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("system.adbnetwork.closesuccess"));
			}
		}

		/// <summary>
		/// Applies a new server port only when the text parses as an int and differs from the
		/// current AdbServerPort. Text equal to the current port gets the same "portfail" message
		/// as non-numeric text. A port that PortHelper reports in use is rejected before any state
		/// changes.
		/// </summary>
		public void StartAdbAddressPort(bool isStart)
		{
			if (isStart)
			{
				if (int.TryParse(ViewModel.StartAdbServerPort,out int result) && result != AdvancedSharpAdbClient.AdbClient.AdbServerPort)
				{
					if (PortHelper.CheckPortInUse(result)){
                        PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("system.adbserver.portuse"));
						return;
					}


					// The client port is changed before the settings are saved and ADB restarts.
					AdvancedSharpAdbClient.AdbClient.AdbServerPort=result;
					UIWindow.Instance.setSetting("StartAdbServerPort", ViewModel.StartAdbServerPort);
					UIWindow.Instance.setSetting("IsStartAdbServerPort", "1");
					ValdeTec.Api.Common.APIAdapter.isADBConflictpAass = true;
					DeviceListWindow.RestartADB();

                    ViewModel.IsStartAdbServerPortStrEnable= false;
					PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("system.adbserver.restartsuccess"));
				}
				else
				{
					PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("system.adbserver.portfail"));
				}
			}
			else
			{
				// Turning the port off restores AdbServerPortDefult and saves only the flag, so
				// the stored StartAdbServerPort text stays for later.
				AdvancedSharpAdbClient.AdbClient.AdbServerPort = AdvancedSharpAdbClient.AdbClient.AdbServerPortDefult;
				UIWindow.Instance.setSetting("IsStartAdbServerPort", "0");
				ValdeTec.Api.Common.APIAdapter.isADBConflictpAass = true;
				DeviceListWindow.RestartADB();

				ViewModel.IsStartAdbServerPortStrEnable = true;
				PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("system.adbserver.restartsuccess"));
			}
		}


		// 恢复快捷键按钮点击事件
		private void RestoreShortcutKey_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.RestoreMyHotKey();
        }

        /// <summary>
        /// 窗口关闭时触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            // isChangeBack is cleared first, so TextChanged2 ignores port text changes from here
            // on. Then the CloseAction callback runs, and the owner window is activated.
            ViewModel.isChangeBack = false;
            this.CloseAction?.Invoke();
            Owner?.Activate();
        }

        /// <summary>
        /// adb的延迟时间为0时重置为3
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DelayNumberBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Only a value of exactly 0 is reset. The reset writes Text rather than Value, and any
            // other value, including negatives, is kept.
            var numberBox = sender as Wpf.Ui.Controls.NumberBox;
            if (numberBox != null && numberBox.Value == 0)
            {
                numberBox.Text = "3"; // Reset the value to 3
            }
        }


        /// <summary>
        /// 文本输出自动移动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox currentTextBox = sender as TextBox;

            // Typing a third character moves focus to the next octet box and selects its text, so
            // the next digits replace it. tb3 has no next box, so it keeps focus.
            if (currentTextBox.Text.Length == 3)
            {
                TextBox nextTextBox = GetNextTextBox(currentTextBox);
                if (nextTextBox != null)
                {
                    nextTextBox.Focus();
                    nextTextBox.SelectAll();
                }
            }

            // The apply button is enabled only when all four boxes are non-empty. Their content is
            // checked later, in StartAdbAddress.
            if (!string.IsNullOrEmpty(tb.Text) && !string.IsNullOrEmpty(tb1.Text) && !string.IsNullOrEmpty(tb2.Text) && !string.IsNullOrEmpty(tb3.Text))
            {
                ViewModel.IsStartAdbAddressEnable = true;
            }
            else
            {
				ViewModel.IsStartAdbAddressEnable = false;
			}
        }
        private void TextBox_TextChanged2(object sender, TextChangedEventArgs e)
        {
            // Runs only after Loaded. Text that differs from the current port enables the button,
            // and text equal to it disables it. Empty or non-numeric text leaves the button as it
            // was.
            if (int.TryParse(adbportTb.Text,out int result) && ViewModel.isChangeBack)
            {
                if (result != AdvancedSharpAdbClient.AdbClient.AdbServerPort)
                {
                    ViewModel.IsStartAdbServerPortEnable = true;
                }
				else
				{
					ViewModel.IsStartAdbServerPortEnable = false;
				}
			}
        }

        private TextBox GetNextTextBox(TextBox currentTextBox)
        {
            // Matches on the XAML element names, so renaming a box in XAML breaks the
            // auto-advance.
            switch (currentTextBox.Name)
            {
                case "tb":
                    return tb1;
                case "tb1":
                    return tb2;
                case "tb2":
                    return tb3;
            }

            return null;
        }


        private void IsStartNetworkServerHelp_Click(object sender, RoutedEventArgs e)
        {

            string openUrl = @"https://cn.bing.com/search?q=adb+shell+%E6%95%99%E7%A8%8B&qs=n&form=QBRE&sp=-1&lq=0&pq=adb+shell+jiao&sc=10-14&sk=&cvid=C8C515C04E8549AB8E0B79E1C3D5E667&ghsh=0&ghacc=0&ghpl=";
            // A "url" entry in MainWindow.oemDicInfo takes precedence, with the help page path
            // joined to it through Path.Combine.
            if (MainWindow.oemDicInfo.TryGetValue("url", out string value))
            {
                UIWindow.Instance.openBrowserUrl(System.IO.Path.Combine(value,"help.html#network"));
                return;
            }
			
			// Without that entry, PublicVar.IsLocalByCurrentCulture chooses between the preset
			// openUrl and a second fixed search link.
			if (PublicVar.IsLocalByCurrentCulture())
            {
                UIWindow.Instance.openBrowserUrl(openUrl);
            }
            else
            {
                UIWindow.Instance.openBrowserUrl("https://cn.bing.com/search?q=adb+commands+list&FORM=QSRE5");
            }
        }
    }
}
