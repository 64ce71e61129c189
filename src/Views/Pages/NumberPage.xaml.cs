/*
 * Code-behind for a page listing devices, reacting to mouse and selection events on its list
 * items. A double-click passes the device to the shared device page's StartHost. A right-click
 * rebuilds the item's context menu every time: it resets the group submenu, regenerates the ADB
 * quick-command submenu from defaults plus saved settings, and shows or hides the
 * remove-from-group entry. Selection changes are forwarded to the view model's selected-device
 * list unless the device page's isMoife flag is set. Much of the state is reached through static
 * PublicVar members rather than this page.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ValdeTec.Models;
using ValdeTec.Views.Windows;
using Wpf.Ui.Common.Interfaces;

namespace ValdeTec.Views.Pages
{
    public partial class NumberPage : INavigableView<ViewModels.DeviceViewModel>
    {
        


        public ViewModels.DeviceViewModel ViewModel
        {
            get;
        }

        public List<string> selectedDeviceIds = new List<string>();

        /// <summary>
        /// DataContext is assigned before InitializeComponent, so bindings declared in XAML resolve
        /// against the view model as soon as they are created.
        /// </summary>
        public NumberPage(ViewModels.DeviceViewModel viewModel)
        {
            ViewModel = viewModel;
            DataContext = viewModel;
            InitializeComponent();
        }

        /// <summary>
        /// 从设备列表跳转到镜像页面查看
        /// 
        /// </summary>
        private void ListBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
           


            // Only list items whose data is a DeviceItem are acted on; any other click leaves the
            // event unhandled.
            if (sender is ListBoxItem item)
            {
                if (item.DataContext is Models.DeviceItem model)
                {
                   
                    PublicVar.DevicePage.StartHost(model);

                    // Marking it handled tells later handlers on the event route that the
                    // double-click was consumed.
                    e.Handled=true;


                }
            }
        }

        //device右击菜单
        private void ListBoxItem_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // When MainWindow.isLimit is set and the cloud check fails, the purchase window opens
            // and no menu preparation happens. Each click handler below repeats this check, so it
            // is applied again when an entry is chosen.
            if (MainWindow.isLimit)
            {
                if (!Network.MApiHttpClient.CheckIsExisttCloud())
                {
                    PublicVar.ThisWin.ShowBuyWindow();
                    return;
                }
            }

            if (sender is ListBoxItem listItem)
            {
                // Selecting the item makes the right-clicked device part of the list selection
                // before any menu entry acts on it.
                if (!listItem.IsSelected){
                    listItem.IsSelected = true;
                }
                ContextMenu contextMenu = listItem.ContextMenu;
                if (contextMenu != null)
                {
                    DevicePage.IsOpenGroupMenuTime = true;
                    // Assigning null first ensures the bindings refresh even when the same data
                    // object is assigned again.
                    contextMenu.DataContext = null;
                    contextMenu.DataContext = listItem.DataContext;

                }

                // 找到名为 "deviceGroup" 的子菜单
                foreach (MenuItem item in contextMenu.Items.OfType<MenuItem>())
                {

                    // Entries are recognised by their Tag string, and untagged entries are left as
                    // they are.
                    if (item.Tag != null)
                    {
                        if (item.Tag.ToString() == "deviceGroup")
                        {
                            // ItemsSource is detached and reattached so the submenu regenerates
                            // after the check marks are reset.
                            item.ItemsSource = null;

                            foreach (Models.GroupItem itemRs in PublicVar.ThisWin.ViewModel.MenuGroupList)
                            {
                                // Every group is unchecked on each opening, so no group appears
                                // preselected.
                                itemRs.IsMenuChecked = false;

                            }



                            item.ItemsSource = PublicVar.ThisWin.ViewModel.MenuGroupList;


                        }


                        if (item.Tag.ToString() == "adbCommand")
                        {
                            // The entry inherits its DataContext from the context menu set above,
                            // so this is the right-clicked device, which each click handler
                            // captures.
                            Models.DeviceItem model = item.DataContext as Models.DeviceItem;
                            // Old entries are cleared so repeated openings do not duplicate them.
                            item.Items.Clear();
                            //1获取adb快捷命令
                            List<AdbInfoItem> tempDefaultInfoItems = new List<AdbInfoItem>();
                            // Same merge order as ADBWindowViewModel: static defaults first, then
                            // saved entries.
                            if (ViewModels.ADBWindowViewModel.DefaultInfoItems != null)
                            {
                                tempDefaultInfoItems.AddRange(ViewModels.ADBWindowViewModel.DefaultInfoItems);
                            }
                            var CurrentadbInfo = Tools.JsonHelper.ToObject<List<AdbInfoItem>>(PublicVar.Setting.adbInfo);
                            if (CurrentadbInfo != null && CurrentadbInfo.Count > 0)
                            {
                                tempDefaultInfoItems.AddRange(CurrentadbInfo);
                            }

                            if (tempDefaultInfoItems != null)
                            {


                                List<AdbInfoItem> adbInfoItems = tempDefaultInfoItems;


                                // Each entry's name becomes the menu header, and its value is the
                                // command or marker run on click.
                                foreach (var adbInfoItem in adbInfoItems)
                                {
                                    Wpf.Ui.Controls.MenuItem menuItem = new Wpf.Ui.Controls.MenuItem()
                                    {
                                        Header = adbInfoItem.name,
                                        Style = Application.Current.Resources["HoverMenuItemStyle"] as Style,
                                        Cursor = Cursors.Hand
                                    };

                                    menuItem.Click += async (s, e) =>
                                    {
                                        if (MainWindow.isLimit)
                                        {
                                            if (!Network.MApiHttpClient.CheckIsExisttCloud())
                                            {
                                                PublicVar.ThisWin.ShowBuyWindow();
                                                return;
                                            }
                                        }
                                        List<string> list = new List<string>();
                                        // With isMouseSyn "1", targets are the selected devices
                                        // plus the right-clicked one if it is not already
                                        // selected; otherwise only the right-clicked device is
                                        // targeted. Example: selected A and B with C right-clicked
                                        // gives A, B, C, while right-clicking A gives A, B. An
                                        // empty DeviceId adds nothing.
                                        if (PublicVar.Setting.isMouseSyn == "1")
                                        {
                                            list = Helpers.ArrayHelper.ToLMyist(PublicVar.DevicePage.ViewModel.SelectedDeviceIds); ;
                                            if (!string.IsNullOrEmpty(model.DeviceId))
                                            {
                                                if (!PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Contains(model.DeviceId))
                                                {
                                                    List<string> newList = new List<string>() { model.DeviceId };
                                                    list = list.Concat(newList).ToList();
                                                }
                                            }

                                        }
                                        else
                                        {
                                            if (!string.IsNullOrEmpty(model.DeviceId))
                                            {
                                                list = new List<string>() { model.DeviceId };
                                            }
                                        }
                                        // Two values are markers, not shell commands. The start
                                        // marker records to /sdcard under a name carrying a random
                                        // number from 1000 to 9998 (Next excludes 9999), e.g.
                                        // myscreenrecord4821.mp4. The stop marker calls
                                        // executeStopRecord.
                                        if (adbInfoItem.value == "valdetec.startmyscreenrecord")
                                        {
                                             string name="myscreenrecord"+ new System.Random().Next(1000,9999)+".mp4";

                                            await UIHandle.UIMasterControl.Instance.executeCommand(list, "adb shell screenrecord /sdcard/" + name, null);
                                        }
                                        else if(adbInfoItem.value == "valdetec.stopmyscreenrecord")
                                        {

                                            await UIHandle.UIMasterControl.Instance.executeStopRecord(list);
                                        }
                                        else
                                        {
                                            // Any other value is sent as the command text
                                            // unchanged.
                                            await UIHandle.UIMasterControl.Instance.executeCommand(list, adbInfoItem.value, null);
                                        }
                                        
                                        // The message appears after the awaited call returns, with
                                        // {name} replaced by the entry's name.
                                        PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("system.adb.success").Replace("{name}", adbInfoItem.name));

                                    };
                                    item.Items.Add(menuItem);


                                }
                            }
                            // This last, fixed entry opens the ADB management window. The
                            // hyperlink ignores hit testing, so clicks reach the surrounding menu
                            // item.
                            Wpf.Ui.Controls.Hyperlink hyperlink = new Wpf.Ui.Controls.Hyperlink
                            {
                                Icon = Wpf.Ui.Common.SymbolRegular.Add20,
                                Content = MultiLanguageForXAML.LanService.Get("system.adb.manage"),
                                FontSize = 12,
                                IsHitTestVisible = false,
                                BorderThickness = new Thickness(0)
                            };
                            Wpf.Ui.Controls.MenuItem menuItem1 = new Wpf.Ui.Controls.MenuItem()
                            {
                                Header = hyperlink,
                                Cursor = Cursors.Hand
                            };
                            menuItem1.Click += (s, e) =>
                            {
                                if (MainWindow.isLimit)
                                {
                                    if (!Network.MApiHttpClient.CheckIsExisttCloud())
                                    {
                                        PublicVar.ThisWin.ShowBuyWindow();
                                        return;
                                    }
                                }
                                // At least one selected device is required, even though the window
                                // is opened for the right-clicked device.
                                if (PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count == 0)
                                {
                                    PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("adb.execute.warning.noDevice"));
                                    return;
                                }

                                string deviceId = model.DeviceId;

                                // A new window is created only when none is tracked or the tracked
                                // one is hidden. Otherwise the existing one is restored if
                                // minimised, brought to the front, and switched to this device
                                // when devicePhoneDic has an entry for it.
                                if (PublicVar.ADBWindow == null || !PublicVar.ADBWindow.IsVisible)
                                {
                                    // 打开一个 ADB 窗口
                                    Window ADBWindo = new Views.Windows.ADBWindow(deviceId,model.MarkNo)
                                    {
                                        Owner = PublicVar.ThisWin
                                    };
                                    ADBWindo.Show();
                                }
                                else
                                {
                                    if (PublicVar.ADBWindow.WindowState == WindowState.Minimized)
                                    {
                                        PublicVar.ADBWindow.WindowState = WindowState.Normal;
                                    }
                                    PublicVar.ADBWindow.Activate();
                                    if (UIHandle.UIMasterControl.devicePhoneDic.TryGetValue(deviceId, out PhoneControl pc))
                                    {
                                        PublicVar.ADBWindow.ChangeDevcie(deviceId,pc.markNo);
                                    }
                                }
                               
                            };
                            item.Items.Add(menuItem1);


                         

                        }

                        // Remove-from-group shows only for a connected device while a group with
                        // id above 0 is selected; disconnected devices always hide it, and a null
                        // model leaves it unchanged.
                        if (item.Tag.ToString() == "removeGroup")
                        {

                            Models.DeviceItem model = item.DataContext as Models.DeviceItem;
                            if (model != null)
                            {
                                if (model.IsDisConnect)
                                {
                                    item.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    if (ViewModel.currentSelectGroupId > 0)
                                    {
                                        item.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        item.Visibility = Visibility.Collapsed;
                                    }
                                }
                               
                                

                            }
                        }

                    }
                }
            }
            // Handling the preview event also marks the paired bubbling MouseRightButtonDown as
            // handled, because both share one event-args object.
            e.Handled = true;
        }




        //列表有被选中
        private void myListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // While isMoife is set, selection changes are not forwarded, so the view model's
            // selected list stays as it was.
            if (PublicVar.DevicePage.isMoife)
            {
                return;
            }

            // Added items are forwarded before removed ones, and only DeviceItem entries are
            // passed on.
            foreach (var item in e.AddedItems)
            {
                if (item is Models.DeviceItem addedItem)
                {
                    // 执行新选中项的逻辑
                    ViewModel.AddSelectedDeviceIds(addedItem);
                }
            }

            foreach (var item in e.RemovedItems)
            {
                if (item is Models.DeviceItem removedItem)
                {
                    // 执行已取消选中项的逻辑
                    ViewModel.RemoveSelectedDeviceIds(removedItem, true);
                }
            }
        }
    }
}
