/*
 * Click handlers for the main window's tool buttons open the tool windows, manage the
 * saved-recording menu, and stop running recordings, scripts and shares. Most handlers share one
 * pattern. They first pass the isLimit/CheckIsExisttCloud gate. Then they look up the window's
 * reference in the static PublicVar and either create a new window owned by the main window, or
 * restore and activate the one that is still visible. Device-bound tools pick a target device from
 * PublicVar.DevicePage's list. The stop and completion paths update the main view model's running
 * lists and collapse their cards once a list empties.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using ValdeTec.Model;
using ValdeTec.Models;
using ValdeTec.Network;
using ValdeTec.UIHandle;
using ValdeTec.ViewModels;
using ValdeTec.Views.Pages;
using MultiLanguageForXAML;
using Wpf.Ui.Common;
using Wpf.Ui.Controls;
using Wpf.Ui.Controls.Interfaces;
using Wpf.Ui.Mvvm.Contracts;
using static ValdeTec.UIHandle.UIShare;
using ContextMenu = System.Windows.Controls.ContextMenu;
using FlowDirection = System.Windows.FlowDirection;
using Image = System.Windows.Controls.Image;
using Label = System.Windows.Controls.Label;
using MenuItem = Wpf.Ui.Controls.MenuItem;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Point = System.Windows.Point;

namespace ValdeTec.Views.Windows
{
    /// <summary>
    /// Interaction logic for MainWindow
    /// </summary>
    public partial class MainWindow : UiWindow, INavigationWindow
    {
        //文件传输
        private void FileWindow_Click(object sender, RoutedEventArgs e)
        {
            // When isLimit is set and CheckIsExisttCloud returns false, the purchase window is
            // shown and the handler returns before any selection check or window work; most tool
            // handlers below start with this same gate.
            if (isLimit && !(MApiHttpClient.CheckIsExisttCloud()))
            {
                ShowBuyWindow();
                return;
            }
            // Transfer needs at least one selected device id; with none, only a localized warning
            // is shown and no file picker opens.
            if (PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count == 0)
            {
                PublicVar.ShowMeg(LanService.Get("upload.transfer.warning.noDevice"));
                return;
            }

            // An existing window is reused only if the reference is non-null and still visible, so
            // a closed or hidden instance counts as absent and a fresh window is built.
            if (PublicVar.FileWindow == null || !PublicVar.FileWindow.IsVisible)
            {
                // The returned list drives the window; an empty result opens nothing and shows no
                // message.
                var fileDatas = UIWindow.Instance.selectFileSend("", LanService.Get("upload.transfer"));
                if (fileDatas.Count > 0)
                {
                    // Ownership keeps the transfer window tied to the main window, so it stays
                    // above it and minimizes with it.
                    Window window = new FileWindow(new FileWindowViewModel(fileDatas))
                    {
                        Owner = PublicVar.ThisWin
                    };
                    window.Show();
                }
            }
            else
            {

                // A minimized window is restored before Activate so activation actually brings it
                // into view.
                if (PublicVar.FileWindow.WindowState == WindowState.Minimized)
                {
                    PublicVar.FileWindow.WindowState = WindowState.Normal;
                }

                PublicVar.FileWindow.Activate();
            }
        }

        //apk文件
        private void APKFileWindow_Click(object sender, RoutedEventArgs e)
        {
            if (isLimit && !(MApiHttpClient.CheckIsExisttCloud()))
            {
                ShowBuyWindow();
                return;
            }

            if (PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count == 0)
            {
                PublicVar.ShowMeg(LanService.Get("upload.install.warning.noDevice"));
                return;
            }

            // This checks the same FileWindow reference as the plain transfer handler, so while a
            // transfer window is visible, this button only activates that window and opens no
            // picker.
            if (PublicVar.FileWindow == null || !PublicVar.FileWindow.IsVisible)
            {

                // The picker filter limits the choice to the four package extensions listed, and
                // the extra true passed to FileWindowViewModel is the only difference from the
                // transfer path.
                var fileDatas = UIWindow.Instance.selectFileSend("(*.apk;*.aab;*.xapk;*.apk.1)|*.apk;*.aab;*.xapk;*.apk.1", LanService.Get("upload.install"));
                if (fileDatas.Count > 0)
                {
                    Window window = new FileWindow(new FileWindowViewModel(fileDatas, true))
                    {
                        Owner = PublicVar.ThisWin
                    };
                    window.Show();
                }
            }
            else
            {

                if (PublicVar.FileWindow.WindowState == WindowState.Minimized)
                {
                    PublicVar.FileWindow.WindowState = WindowState.Normal;
                }

                PublicVar.FileWindow.Activate();
            }
        }

        private void NaAPKFileWindow_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        private void NaAPKFileWindow_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        //adb调试
        private void ADBWindow_Click(object sender, RoutedEventArgs e)
        {
            if (isLimit && !(MApiHttpClient.CheckIsExisttCloud()))
            {
                ShowBuyWindow();
                return;
            }
            string deviceId = null;



            // Target choice has two passes: the first selected host device, else the first
            // selected device of any kind; e.g. a selection of [A (not host), B (host)] yields B,
            // while [A] alone yields A.
            foreach (var viewModel in PublicVar.DevicePage.ViewModel.DeviceList)
            {
                if (viewModel.IsHost && viewModel.IsSelected)
                {
                    deviceId = viewModel.DeviceId;
                    break;
                }
            }

            if (string.IsNullOrEmpty(deviceId))
            {
                foreach (var viewModel in PublicVar.DevicePage.ViewModel.DeviceList)
                {
                    if (viewModel.IsSelected)
                    {
                        deviceId = viewModel.DeviceId;
                        break;
                    }
                }
            }

            // For a new window, markNo comes from the device's PhoneControl; if deviceId is empty
            // or absent from devicePhoneDic, the window still opens, with -1 and a possibly null
            // id.
            if (PublicVar.ADBWindow == null || !PublicVar.ADBWindow.IsVisible)
            {
                if (!string.IsNullOrEmpty(deviceId) && UIMasterControl.devicePhoneDic.TryGetValue(deviceId, out PhoneControl phoneControl))
                {
                    Window window = new ADBWindow(deviceId, phoneControl.markNo)
                    {
                        Owner = PublicVar.ThisWin
                    };
                    window.Show();
                }
                else
                {
                    Window window = new ADBWindow(deviceId, -1)
                    {
                        Owner = PublicVar.ThisWin
                    };
                    window.Show();
                }

                }
            else
            {
                if (PublicVar.ADBWindow.WindowState == WindowState.Minimized)
                {
                    PublicVar.ADBWindow.WindowState = WindowState.Normal;
                }

                PublicVar.ADBWindow.Activate();

                // An already open window is re-targeted only when the chosen device is found in
                // devicePhoneDic; otherwise it keeps the device it already had.
                if (!string.IsNullOrEmpty(deviceId) && UIMasterControl.devicePhoneDic.TryGetValue(deviceId, out PhoneControl phoneControl))
                {
                    PublicVar.ADBWindow.ChangeDevcie(deviceId, phoneControl.markNo);
                }
            }
        }

        //设备共享
        private void DeviceShare_Click(object sender, RoutedEventArgs e)
        {
            if (isLimit && !(MApiHttpClient.CheckIsExisttCloud()))
            {
                ShowBuyWindow();
                return;
            }
            // Sharing is refused with a message when UILogin.isDisShare is set, even if the gate
            // above passed.
            if (UILogin.isDisShare)
            {
                PublicVar.ShowMeg(LanService.Get("system.share.dis"));
                return;
            }

            //设备共享
            if (PublicVar.DeviceShareWindow == null || !PublicVar.DeviceShareWindow.IsVisible)
            {
                // This window is owned by this main window instance, where the transfer, install
                // and debug windows use PublicVar.ThisWin.
                Window window = new DeviceShareWindow(new DeviceShareWindowViewModel())
                {
                    Owner = this
                };
                window.Show();
            }
            else
            {

                if (PublicVar.DeviceShareWindow.WindowState == WindowState.Minimized)
                {
                    PublicVar.DeviceShareWindow.WindowState = WindowState.Normal;
                }

                PublicVar.DeviceShareWindow.Activate();
            }
        }

        //群输入
        private void BathInput_Click(object sender, RoutedEventArgs e)
        {
            if (isLimit && !(MApiHttpClient.CheckIsExisttCloud()))
            {
                ShowBuyWindow();
                return;
            }
            if (PublicVar.BathInputWindow == null || !PublicVar.BathInputWindow.IsVisible)
            {
                Window window = new BathInputWindow(new BathInputWindowViewModel())
                {
                    Owner = this
                };
                window.Show();
            }
            else
            {

                if (PublicVar.BathInputWindow.WindowState == WindowState.Minimized)
                {
                    PublicVar.BathInputWindow.WindowState = WindowState.Normal;
                }

                PublicVar.BathInputWindow.Activate();
            }
        }

        //文件下发
        private void BathFileDistribute_Click(object sender, RoutedEventArgs e)
        {
            if (isLimit && !(MApiHttpClient.CheckIsExisttCloud()))
            {
                ShowBuyWindow();
                return;
            }
            if (PublicVar.FileDistributeWindow == null || !PublicVar.FileDistributeWindow.IsVisible)
            {
                // The new window is kept in a local variable so CloseAction can be subscribed
                // after Show.
                var fileDistributeWindow = new FileDistributeWindow(new FileDistributeWindowViewModel())
                {
                    Owner = this
                };
                fileDistributeWindow.Show();
                fileDistributeWindow.CloseAction += (() => { });
            }
            else
            {

                if (PublicVar.FileDistributeWindow.WindowState == WindowState.Minimized)
                {
                    PublicVar.FileDistributeWindow.WindowState = WindowState.Normal;
                }

                PublicVar.FileDistributeWindow.Activate();
            }
        }

        //脚本群控
        private void Scripts_Click(object sender, RoutedEventArgs e)
        {
            if (isLimit && !(MApiHttpClient.CheckIsExisttCloud()))
            {
                ShowBuyWindow();
                return;
            }
            if (PublicVar.ScriptsWindow == null || !PublicVar.ScriptsWindow.IsVisible)
            {
                Window window = new ScriptsWindow(new ScriptsWindowViewModel())
                {
                    Owner = this
                };
                window.Show();
            }
            else
            {

                if (PublicVar.ScriptsWindow.WindowState == WindowState.Minimized)
                {
                    PublicVar.ScriptsWindow.WindowState = WindowState.Normal;
                }

                PublicVar.ScriptsWindow.Activate();
            }
        }

        //设置
        private void SettingWindow_Click(object sender, RoutedEventArgs e)
        {
            if (isLimit && !(MApiHttpClient.CheckIsExisttCloud()))
            {
                ShowBuyWindow();
                return;
            }
            if (PublicVar.SettingWindow == null || !PublicVar.SettingWindow.IsVisible)
            {
                // The variable is typed as SettingWindow because PublicVar.SetSettingWindow needs
                // that type.
                SettingWindow window = new SettingWindow(new SettingViewModel())
                {
                    Owner = this
                };
                window.Show();
                // Registering after Show lets the next click find this instance and activate it
                // instead of building another.
                PublicVar.SetSettingWindow(window);
            }
            else
            {

                if (PublicVar.SettingWindow.WindowState == WindowState.Minimized)
                {
                    PublicVar.SettingWindow.WindowState = WindowState.Normal;
                }

                PublicVar.SettingWindow.Activate();
            }
        }

        /// <summary>
        /// No purchase gate here; the window is built only after the awaited cloud item list
        /// returns, so it appears once the data is loaded.
        /// </summary>
        private async void CloudWindow_Click(object sender, RoutedEventArgs e)
        {
            if (PublicVar.CloudWindow == null || !PublicVar.CloudWindow.IsVisible)
            {
                CloudViewModel cloudViewModel = new CloudViewModel();
                // The fetched items are wrapped in a new ObservableCollection so the view model
                // owns its own list.
                cloudViewModel.CloudInfoList = new ObservableCollection<CloudItem>(await UICloud.Instance.getUiCloudItem());
                Window window = new CloudWindow(cloudViewModel)
                {
                    Owner = this
                };
                window.Show();
                ((CloudWindow)window).CloseAction += (() => { });
                // Registering the window in PublicVar is what lets later clicks take the
                // restore-and-activate branch.
                PublicVar.SetCloudWindow((CloudWindow)window);
            }
            else
            {

                if (PublicVar.CloudWindow.WindowState == WindowState.Minimized)
                {
                    PublicVar.CloudWindow.WindowState = WindowState.Normal;
                }

                PublicVar.CloudWindow.Activate();
            }
        }

        /// <summary>
        /// Stopping before Begin makes the blink replay from its start even when it is already
        /// running.
        /// </summary>
        public void RecordOperateFalsh()
        {
            try
            {
                // If the key is missing, the indexer yields null, the call on it throws, and the
                // empty catch makes the whole method a no-op.
                Storyboard storyboard = (Storyboard)BlinkButton.Resources["BlinkAnimation"];
                storyboard.Stop(BlinkButton);
                storyboard.Begin(BlinkButton);
            }
            catch (Exception)
            {
            }


        }
        /// <summary>
        /// A new context menu is built on every click. It holds one entry per saved recording, each
        /// with a name and a delete button, and a final add entry. It opens at an offset from the
        /// clicked element.
        /// </summary>
        private void RecordOperate_Click(object sender, RoutedEventArgs e)
        {
            UIElement uIElement = sender as UIElement;
            if (uIElement == null)
            {
                return;
            }
            //获取按钮的宽和高
            double buttonWidth = uIElement.RenderSize.Width;
            // The clicked element's rendered size is read up front because the menu offsets below
            // are computed from it.
            double buttonHeigth = uIElement.RenderSize.Height;

            ContextMenu menu = new ContextMenu();

            // A null or empty list yields a single disabled, non-hit-testable placeholder entry;
            // the add entry is appended in both cases.
            var tempInfos = UIWindow.Instance.getRecordOperateInfo();
            if (tempInfos == null || tempInfos.Count == 0)
            {
                MenuItem menuItem1 = new MenuItem();
                menuItem1.Header = MultiLanguageForXAML.LanService.Get("record.NoAction");
                menuItem1.IsHitTestVisible = false;
                menuItem1.IsEnabled = false;
                menu.Items.Add(menuItem1);
            }
            else
            {
                foreach (var item in tempInfos)
                {
                    Grid grid = new Grid();
                    // The Auto column sizes to the name and the Star column takes the rest, so the
                    // right-aligned delete button sits at the entry's right edge.
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    // The shown name drops RecordSuffix wherever it occurs in the file name, e.g.
                    // "login" + RecordSuffix displays as "login"; the full FileName is still used
                    // for deletion and opening.
                    TextBlock textBlock = new TextBlock
                    {
                        Text = item.FileName.Replace(RecordSuffix, ""),
                        VerticalAlignment = System.Windows.VerticalAlignment.Center
                    };

                    Grid.SetColumn(textBlock, 0);
                    Wpf.Ui.Controls.Button button = new Wpf.Ui.Controls.Button()
                    {
                        FontSize = 12,
                        Icon = SymbolRegular.Delete24,
                        Cursor = System.Windows.Input.Cursors.Hand,
                        Appearance = Wpf.Ui.Common.ControlAppearance.Danger,
                        IconForeground = Brushes.White,
                        Background = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#CD5C5C")),
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                        Padding = new System.Windows.Thickness(4),
                        Margin = new System.Windows.Thickness(8, 0, 0, 0)
                    };
                    // Deletion asks for confirmation first; only the left (confirm) button leads
                    // to removeCurrentOperateFile with the full file name, and the open menu is
                    // not rebuilt afterwards.
                    button.Click += async (s, e) =>
                    {

                        string ccContent = MultiLanguageForXAML.LanService.Get("global.delete") + ":" + textBlock.Text;
                        // The dialog is shared by every confirm prompt in this window, so its
                        // button captions are set before each show.
                        _dialogControl.ButtonLeftName = MultiLanguageForXAML.LanService.Get("global.confirm");
                        _dialogControl.ButtonRightName = MultiLanguageForXAML.LanService.Get("global.cancel");


                        IDialogControl.ButtonPressed result = await _dialogControl.ShowAndWaitAsync(MultiLanguageForXAML.LanService.Get("global.delete"), ccContent);

                        // The dialog is hidden explicitly after the result arrives, whichever
                        // button was pressed.
                        _dialogControl.Hide();
                        if (result == IDialogControl.ButtonPressed.Left)
                        {



                            UIMasterControl.Instance.removeCurrentOperateFile(item.FileName);

                        }





                    };
                    // The button goes to the second column; the name text was placed in the first
                    // column above.
                    Grid.SetColumn(button, 1);
                    grid.Children.Add(textBlock);
                    grid.Children.Add(button);



                    var menuitem = new MenuItem()
                    {
                        Header = grid,
                        Cursor = System.Windows.Input.Cursors.Hand,
                        Style = (Style)this.FindResource("CustomMenuItemStyle"),//设置我们自定义的样式
                    };

                    // Clicking an entry opens the recording window for that file; if one is
                    // already visible, it is only restored and activated and keeps the file it was
                    // opened with.
                    menuitem.Click += (s, e) =>
                    {
                        if (PublicVar.SetRecordWindow == null || !PublicVar.SetRecordWindow.IsVisible)
                        {

                            Window window = new SetRecordWindow(new SetRecordWindowViewModel(item.FileName))
                            {
                                Owner = PublicVar.ThisWin

                            };
                            window.Show();

                        }
                        else
                        {

                            if (PublicVar.SetRecordWindow.WindowState == WindowState.Minimized)
                            {
                                PublicVar.SetRecordWindow.WindowState = WindowState.Normal;
                            }

                            PublicVar.SetRecordWindow.Activate();

                        }
                    };

                    menu.Items.Add(menuitem);
                }
            }


            // The hyperlink is not hit-testable, so clicks on it reach the surrounding menu item's
            // Click handler.
            Hyperlink hyperlink = new Hyperlink
            {
                Icon = SymbolRegular.Add32,
                Content = MultiLanguageForXAML.LanService.Get("record.AddAction"),
                FontSize = 12,
                IsHitTestVisible = false,
                BorderThickness = new System.Windows.Thickness(0)
            };

            MenuItem menuItem = new MenuItem()
            {
                Header = hyperlink,
                Cursor = System.Windows.Input.Cursors.Hand,

            };

            // Adding a recording needs at least one host device page and no recording in progress;
            // each failing check shows its own message.
            menuItem.Click += (s, e) =>
            {
                if (PublicVar.HostDevicePageDic.Count == 0)
                {
                    PublicVar.ShowMeg(LanService.Get("record.SelectHost"));
                    return;
                }

                if (ViewModel.RecordIngList != null && ViewModel.RecordIngList.Count > 0)
                {
                    PublicVar.ShowMeg(LanService.Get("record.ActionIng"));
                    return;
                }
                // Only the first entry of HostDevicePageDic is switched into record mode; the loop
                // breaks after one.
                foreach (var item in PublicVar.HostDevicePageDic)
                {
                    item.Value.SetRecordMode();
                    break;
                }
            };
            menu.Items.Add(menuItem);
            menu.PlacementTarget = uIElement;
            menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            // Relative placement measures from the element's top-left corner, so a 40x32 button
            // puts the menu at (32, 20), near its lower-right corner.
            menu.HorizontalOffset = buttonWidth - 8;
            menu.VerticalOffset = buttonHeigth - 12;
            menu.IsOpen = true;

        }

        private void MoreFunction_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the record menu, this menu is one persistent instance that is re-anchored to
            // MoreFunctionBtn and opened on each click.
            FunctionMenu.PlacementTarget = MoreFunctionBtn;
            FunctionMenu.IsOpen = true;
        }

        //应用管理
        private void AppManage_Click(object sender, RoutedEventArgs e)
        {
            if (isLimit && !(MApiHttpClient.CheckIsExisttCloud()))
            {
                ShowBuyWindow();
                return;
            }
            // Target choice here has three passes: a selected host, then any selected device, then
            // any host even if unselected. If all three find nothing, a tip is shown and no window
            // opens.
            string deviceId = null;

            foreach (var viewModel in PublicVar.DevicePage.ViewModel.DeviceList)
            {
                if (viewModel.IsHost && viewModel.IsSelected)
                {
                    deviceId = viewModel.DeviceId;
                    break;
                }
            }

            if (string.IsNullOrEmpty(deviceId))
            {
                foreach (var viewModel in PublicVar.DevicePage.ViewModel.DeviceList)
                {
                    if (viewModel.IsSelected)
                    {
                        deviceId = viewModel.DeviceId;
                        break;
                    }
                }
            }

            if (string.IsNullOrEmpty(deviceId))
            {
                foreach (var viewModel in PublicVar.DevicePage.ViewModel.DeviceList)
                {
                    if (viewModel.IsHost)
                    {
                        deviceId = viewModel.DeviceId;
                        break;
                    }
                }

            }
            if (string.IsNullOrEmpty(deviceId))
            {
                PublicVar.ShowMeg(LanService.Get("appManage.ShowTip"));

                return;
            }


            if (PublicVar.AppManageWindow == null || !PublicVar.AppManageWindow.IsVisible)
            {
                // When the chosen id is not in devicePhoneDic, nothing opens and no message is
                // shown.
                if (UIMasterControl.devicePhoneDic.TryGetValue(deviceId, out PhoneControl phoneControl))
                {
                    Window window = new AppManageWindow(deviceId)
                    {
                        Owner = PublicVar.ThisWin
                    };
                    window.Show();
                }
            }
            else
            {

                if (PublicVar.AppManageWindow.WindowState == WindowState.Minimized)
                {
                    PublicVar.AppManageWindow.WindowState = WindowState.Normal;
                }
                PublicVar.AppManageWindow.Activate();
                // The open window is switched to the chosen device only when that device is
                // present in devicePhoneDic.
                if (UIMasterControl.devicePhoneDic.TryGetValue(deviceId, out PhoneControl phoneControl))
                {
                    PublicVar.AppManageWindow.ChangeDevcie(deviceId);
                }
            }
        }

        /// <summary>
        /// The clicked icon's Tag carries the running RecordIngItem; a different sender or tag type
        /// makes the handler do nothing.
        /// </summary>
        private async void DeleteRecordIng_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            SymbolIcon symbolIcon = sender as SymbolIcon;
            if (symbolIcon != null)
            {
                var tag = symbolIcon.Tag;
                var item = tag as RecordIngItem;
                if (item != null)
                {
                    string ccContent = MultiLanguageForXAML.LanService.Get("fileDistribute.stop") + ":" + item.fileName;
                    _dialogControl.ButtonLeftName = MultiLanguageForXAML.LanService.Get("global.confirm");
                    _dialogControl.ButtonRightName = MultiLanguageForXAML.LanService.Get("global.cancel");


                    // The prompt names the item's fileName and waits for the user's choice.
                    IDialogControl.ButtonPressed result = await _dialogControl.ShowAndWaitAsync(MultiLanguageForXAML.LanService.Get("fileDistribute.stop"), ccContent);

                    _dialogControl.Hide();
                    if (result == IDialogControl.ButtonPressed.Left)
                    {

                        // The recording is stopped before it leaves the list, and the list is then
                        // replaced by a fresh copy, so bindings to the property itself receive a
                        // new instance.
                        UIMasterControl.Instance.stopRecordOperate(item);
                        PublicVar.ThisWin.ViewModel.RecordIngList?.Remove(item);
                        PublicVar.ThisWin.ViewModel.RecordIngList = new ObservableCollection<RecordIngItem>(PublicVar.ThisWin.ViewModel.RecordIngList);

                        // The running-recordings card is collapsed once the last item is gone.
                        if (PublicVar.ThisWin.ViewModel.RecordIngList.Count == 0)
                        {
                            RecordIngCard.Visibility = Visibility.Collapsed;
                        }

                    }


                }
            }
        }

        /// <summary>
        /// Mirrors the recording stop handler, but acts on AutojsIngList, calls stopAutojsOperate
        /// and collapses AutojsIngCard.
        /// </summary>
        private async void DeleteAutojsIng_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            SymbolIcon symbolIcon = sender as SymbolIcon;
            if (symbolIcon != null)
            {
                var tag = symbolIcon.Tag;
                var item = tag as RecordIngItem;
                if (item != null)
                {
                    string ccContent = MultiLanguageForXAML.LanService.Get("fileDistribute.stop") + ":" + item.fileName;
                    _dialogControl.ButtonLeftName = MultiLanguageForXAML.LanService.Get("global.confirm");
                    _dialogControl.ButtonRightName = MultiLanguageForXAML.LanService.Get("global.cancel");


                    IDialogControl.ButtonPressed result = await _dialogControl.ShowAndWaitAsync(MultiLanguageForXAML.LanService.Get("fileDistribute.stop"), ccContent);

                    _dialogControl.Hide();
                    if (result == IDialogControl.ButtonPressed.Left)
                    {

                        // The script run is stopped before its item is removed and the list
                        // copied.
                        UIMasterControl.Instance.stopAutojsOperate(item);
                        PublicVar.ThisWin.ViewModel.AutojsIngList?.Remove(item);
                        PublicVar.ThisWin.ViewModel.AutojsIngList = new ObservableCollection<RecordIngItem>(PublicVar.ThisWin.ViewModel.AutojsIngList);

                        if (PublicVar.ThisWin.ViewModel.AutojsIngList.Count == 0)
                        {
                            AutojsIngCard.Visibility = Visibility.Collapsed;
                        }

                    }


                }
            }
        }

        /// <summary>
        /// The icon's Tag must be a UIShareInfo; its sessionId identifies the share to end.
        /// </summary>
        private async void DeleteShareIng_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            SymbolIcon symbolIcon = sender as SymbolIcon;
            if (symbolIcon != null)
            {
                var tag = symbolIcon.Tag;
                var item = tag as UIShareInfo;
                if (item != null)
                {


                    // The {tarEmail} placeholder in the localized prompt is filled with the
                    // share's name field.
                    string ccContent = MultiLanguageForXAML.LanService.Get("system.share.stopsharetip").Replace("{tarEmail}", item.name) ?? "";
                    _dialogControl.ButtonLeftName = MultiLanguageForXAML.LanService.Get("global.confirm");
                    _dialogControl.ButtonRightName = MultiLanguageForXAML.LanService.Get("global.cancel");


                    IDialogControl.ButtonPressed result = await _dialogControl.ShowAndWaitAsync(MultiLanguageForXAML.LanService.Get("system.share.stopsharetitle"), ccContent);

                    _dialogControl.Hide();
                    if (result == IDialogControl.ButtonPressed.Left)
                    {
                        // 取消共享

                        List<string> stopmarkIds = await UIShare.Instance.stopBackSessisonid(item.sessionId);
                        // stopBackSessisonid returns device ids; only devices in DeviceList whose
                        // id is in that list get IsShare cleared, e.g. ["d1"] clears d1 and leaves
                        // d2.
                        if (stopmarkIds!=null && stopmarkIds.Count > 0)
                        {
                            foreach (var viewModel in PublicVar.DevicePage.ViewModel.DeviceList)
                            {
                                if (stopmarkIds.Contains(viewModel.DeviceId)) {
                                    viewModel.IsShare = false;
                                }
                              
                            }
                        }


                        // The success message is shown whenever the user confirmed, including when
                        // no device ids came back.
                        PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("system.share.stopdeviceShareSuccess"));


                    }


                }
            }
        }


        /// <summary>
        /// Runs when a recording finishes on its own. It shows a completion title with {name} set
        /// to the file name. It then removes the item, replaces the list with a copy and collapses
        /// the card when empty, the same steps as a manual stop.
        /// </summary>
        public void ExecuteRecordOperateComple(RecordIngItem recordIngItem)
        {
            PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("record.Comple").Replace("{name}", recordIngItem.fileName) ?? "");
            PublicVar.ThisWin.ViewModel.RecordIngList?.Remove(recordIngItem);
            PublicVar.ThisWin.ViewModel.RecordIngList = new ObservableCollection<RecordIngItem>(PublicVar.ThisWin.ViewModel.RecordIngList);

            if (PublicVar.ThisWin.ViewModel.RecordIngList.Count == 0)
            {
                RecordIngCard.Visibility = Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Same completion steps as the recording version, but for script runs: a different message
        /// key, AutojsIngList and AutojsIngCard.
        /// </summary>
        public void ExecuteAutojsOperateComple(RecordIngItem recordIngItem)
        {
            PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("system.scripts.actionComple").Replace("{name}", recordIngItem.fileName) ?? "");
            PublicVar.ThisWin.ViewModel.AutojsIngList?.Remove(recordIngItem);
            PublicVar.ThisWin.ViewModel.AutojsIngList = new ObservableCollection<RecordIngItem>(PublicVar.ThisWin.ViewModel.AutojsIngList);

            if (PublicVar.ThisWin.ViewModel.AutojsIngList.Count == 0)
            {
                AutojsIngCard.Visibility = Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Each item is inserted at a random index from 0 to the current count; e.g. [a,b,c]: a
        /// gives [a], b goes to 0 or 1, c to 0, 1 or 2. These 1·2·3 choices map one-to-one onto the
        /// 6 orders, so every order is equally likely, and the input list is left unchanged.
        /// </summary>
        public List<T> RandomSortList<T>(List<T> ListT)
        {
            //Random类用来生成随机数
            Random random = new Random();
            // Building a separate list keeps the caller's list intact; each Insert shifts later
            // elements, so cost grows with the square of the count.
            List<T> newList = new List<T>();
            foreach (T item in ListT)
            {
                //将item插入到一个随机位置
                newList.Insert(random.Next(newList.Count + 1), item);
            }
            return newList;
        }

        /// <summary>
        /// Opens or re-activates the device list window behind the same purchase gate; unlike
        /// settings and cloud, it registers nothing in PublicVar here.
        /// </summary>
        private void DeviceList_Click(object sender, RoutedEventArgs e)
        {
            if (isLimit && !(MApiHttpClient.CheckIsExisttCloud()))
            {
                ShowBuyWindow();
                return;
            }
            if (PublicVar.DeviceListWindow == null || !PublicVar.DeviceListWindow.IsVisible)
            {
                Window window = new DeviceListWindow()
                {
                    Owner = this
                };
                window.Show();
                ((DeviceListWindow)window).CloseAction += (() => { });
            }
            else
            {

                if (PublicVar.DeviceListWindow.WindowState == WindowState.Minimized)
                {
                    PublicVar.DeviceListWindow.WindowState = WindowState.Normal;
                }

                PublicVar.DeviceListWindow.Activate();
            }
        }
    }
}
