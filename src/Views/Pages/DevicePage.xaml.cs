/*
 * Drives the device grid page: device thumbnails are laid out in a uniform grid, and the page
 * tracks where each visible thumbnail image sits inside gridALL. RefreshCanvas, armed by
 * SetRefreshCanvas and run on the next layout pass, sends those rectangles to
 * UIMasterControl.setPar and refreshes the render canvas, whose image source is the
 * D3DImageSourceSmall created on load. The rectangles it stores in disPlaySizeInfo are then
 * reused. The small-control mouse handlers hit-test against them and turn presses into normalized,
 * rotation-corrected pointer events for one or many devices, and SwitchHost uses them to find
 * neighbouring tiles. StartHost opens a large control view for a device, either in its own
 * HostDeviceWindow or inside hostFrame, with toolbar buttons built from a task list kept in
 * settings.
 */
using ValdeTec.Api;
using ValdeTec.Api.Common;
using ValdeTec.Api.FFmpeg;
using ValdeTec.Api.Model;
using ValdeTec.FFmpeg;
using ValdeTec.Helpers;
using ValdeTec.Models;
using ValdeTec.Tools;
using ValdeTec.UIHandle;
using ValdeTec.ViewModels;
using ValdeTec.Views.Windows;
using log4net;
using MultiLanguageForXAML;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Wpf.Ui.Common;
using Wpf.Ui.Common.Interfaces;
using Wpf.Ui.Controls;
using Application = System.Windows.Application;
using Button = Wpf.Ui.Controls.Button;
using Color = System.Windows.Media.Color;
using ContextMenu = System.Windows.Controls.ContextMenu;
using ContextMenuEventArgs = System.Windows.Controls.ContextMenuEventArgs;
using Cursors = System.Windows.Input.Cursors;
using FlashLogger = ValdeTec.Tools.FlashLogger;
using Image = System.Windows.Controls.Image;
using Storyboard = System.Windows.Media.Animation.Storyboard;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;
using ListView = System.Windows.Controls.ListView;
using MenuItem = Wpf.Ui.Controls.MenuItem;
using ListViewItem = System.Windows.Controls.ListViewItem;
using TextBlock = System.Windows.Controls.TextBlock;
using GroupItem = ValdeTec.Models.GroupItem;
using System.Windows.Interop;

namespace ValdeTec.Views.Pages
{
    /// <summary>
    /// Interaction logic for DevicePage.xaml
    /// </summary>
    public partial class DevicePage : UiPage, INavigableView<DeviceViewModel>
    {
        /// <summary>
        /// 缩略图信息字典
        /// </summary>
        private static ConcurrentDictionary<string, SmallSizeInfo> disAllPlaySizeInfo = new ConcurrentDictionary<string, SmallSizeInfo>();

        /// <summary>
        /// 显示的缩略图信息字典
        /// </summary>
        private static ConcurrentDictionary<string, SmallSizeInfo> disPlaySizeInfo = new ConcurrentDictionary<string, SmallSizeInfo>();

        /// <summary>
        /// 初始弹窗位置
        /// </summary>
        private double firstDeviceX;

        /// <summary>
        /// 首次显示弹窗
        /// </summary>
        private bool isFirstShowPopup = true;

        /// <summary>
        /// 是否已经打开设备分组菜单，用于避免重复操作
        /// </summary>
        public static bool IsOpenGroupMenuTime = false;

        /// <summary>
        /// 设备备注列表弹窗
        /// </summary>
        System.Windows.Controls.Primitives.Popup? curentPopup;
        /// <summary>
        /// 设备备注列表弹窗关联设备id值
        /// </summary>
        private string lastcurentPopupDevicceId;

        /// <summary>
        /// 备注保存按钮当前绑定的点击事件
        /// </summary>
        private System.Windows.RoutedEventHandler? compleBtnClickHandler;

        /// <summary>
        /// 是否要刷新画布
        /// </summary>
        private bool isRefreshCanvas = false;

        /// <summary>
        /// 精度
        /// </summary>
        private const double tolerance = 0.5;

        /// <summary>
        /// Default host toolbar layout, used when the hostTaskbarList setting is empty or fails to
        /// parse. InitHostButtons orders entries by sort and drops those with isActive false, so
        /// wallpaper, upload, apk, appManage and the two device-switch entries start hidden. The
        /// jump from 20 to 31 only affects ordering. InitHostButtonItems copies this array with
        /// ToList before appending, so the array never grows, but the list and the array hold the
        /// same HostTaskbarList objects.
        /// </summary>
        public static HostTaskbarList[] defaultHots = new HostTaskbarList[]
        {
                    new HostTaskbarList() {name="home",isActive=true, sort=0},//主屏
                    new HostTaskbarList() {name="appOverview",isActive=true, sort=1},//最近任务
                    new HostTaskbarList() {name="back",isActive=true, sort=2},//返回
                    new HostTaskbarList() {name="swipeUp",isActive=true, sort=3},//向上滑动
                    new HostTaskbarList() {name="swipeDown",isActive=true, sort=4},//向下滑动
                    new HostTaskbarList() {name="swipeLeft",isActive=true, sort=5},//向左滑动
                    new HostTaskbarList() {name="swipeRight",isActive=true, sort=6},//向右滑动
                    new HostTaskbarList() {name="volumeUp",isActive=true, sort=7},//音量+
                    new HostTaskbarList() {name="volumeDown",isActive=true, sort=8},//音量-
                    new HostTaskbarList() {name="rotate",isActive=true, sort=9},//旋转屏幕
                    new HostTaskbarList() {name="screenDims",isActive=true, sort=10},//熄灭屏幕或开启屏幕
                    new HostTaskbarList() {name="lockScreen",isActive=true, sort=11},//锁定屏幕
                    new HostTaskbarList() {name="restart",isActive=true, sort=12},//重启
                    new HostTaskbarList() {name="inputBox",isActive=true, sort=13},//键盘输入框
                    new HostTaskbarList() {name="adb",isActive=true, sort=14},//命令行
                    new HostTaskbarList() {name="screenshot",isActive=true, sort=15},//截图
                    new HostTaskbarList() {name="wallpaper",isActive=false, sort=16},//壁纸
                    new HostTaskbarList() {name="getText",isActive=true, sort=17},//获取粘贴
                    new HostTaskbarList() {name="setText",isActive=true, sort=18},//设置粘贴
                    new HostTaskbarList() {name="upload",isActive=false, sort=19},//文件上传
                    new HostTaskbarList() {name="apk",isActive=false, sort=20},//apk安装

                    new HostTaskbarList() {name="appManage",isActive=false, sort=31},//应用管理
                    new HostTaskbarList() {name="changeInput",isActive=true, sort=32},//切换输入法
                    new HostTaskbarList() {name="speechcraft",isActive=true, sort=33},//话术

                    new HostTaskbarList() {name="uohostdevice",isActive=false, sort=34},//控制上一个设备
                    new HostTaskbarList() {name="nexthostdevice",isActive=false, sort=35},//控制下一个设备
        };
        /// <summary>
        /// Raised only while SelectedDeviceIdsNoticeByGroupId changes IsSelected in bulk.
        /// myListBox_SelectionChanged returns at once while it is true, so each change made there
        /// is not also pushed through AddSelectedDeviceIds or RemoveSelectedDeviceIds a second time
        /// with the handler's arguments.
        /// </summary>
        public bool isMoife = false;

        /// <summary>
        /// 全/小屏 底部工具栏 列表
        /// </summary>
        public List<HostButtonItem> hostButtonItemsDefault;
        /// <summary>
        /// Same task list as hostButtonItemsDefault plus mapkeyboard (sort 996) and maximized (sort
        /// 997). StartHost uses it for a host view in a separate HostDeviceWindow when the GPU is
        /// enabled, and ReInitHostButtonItems uses it when the display mode is not "0".
        /// </summary>
        public List<HostButtonItem> hostButtonItemsMax;
        /// <summary>
        /// Same task list plus mapkeyboard and normal (sort 998). ReInitHostButtonItems gives it to
        /// open host pages whose ViewModel.CurrentIsFull is true, so a full-screen page shows the
        /// button that returns it to normal size.
        /// </summary>
        public List<HostButtonItem> hostButtonItemsMin;

        /// <summary>
        /// Set once in the constructor and also used as the DataContext, so XAML bindings and the
        /// code here read the same instance.
        /// </summary>
        public DeviceViewModel ViewModel { get; }

        /// <summary>
        /// ViewModel and DataContext are assigned before InitializeComponent, so bindings created
        /// while the XAML loads resolve against the view model straight away.
        /// </summary>
        public DevicePage(DeviceViewModel viewModel)
        {
            ViewModel = viewModel;
            DataContext = viewModel;

            InitializeComponent();

            // Applies the stored panel side before the first layout; SetIsPanelRight(false) is not
            // called because the XAML column setup already gives the left-side arrangement.
            if (MainWindow.CurrentIsPanelRight)
            {
                SetIsPanelRight(true);
            }

            // LayoutUpdated fires on every layout pass anywhere in the tree, but RefreshCanvas
            // does real work only when isRefreshCanvas has been armed, so the handler is cheap
            // when nothing has moved.
            listbox.LayoutUpdated += ListBox_LayoutUpdated;

            Loaded += Window_Loaded;

            // Only the list's own size matters for the column count, so the handler hangs on
            // listbox rather than on the page.
            listbox.SizeChanged += Window_SizeChanged;

            // Before the first layout pass ActualWidth is 0, so this call yields 1 column until
            // SizeChanged recomputes it from the real width.
            UniformGriChange();

            viewModel.IsSmallFPS = PublicVar.Setting.isSmallFps == "1";
        }
        #region 开启关闭设备备注列表
        /// <summary>
        /// One-time hint popup. The showPopup setting is written as "1" before the popup opens, so
        /// it is shown at most once across runs. RefreshCanvas calls this when it first finds a
        /// visible thumbnail and has stored its X in firstDeviceX.
        /// </summary>
        public void ShowPopup()
        {
            if (string.IsNullOrEmpty(PublicVar.Setting.showPopup))
            {
                UIWindow.Instance.setSetting("showPopup", "1");
                if (!popup.IsOpen)
                {
                    popup.IsOpen = true;
                    double r = 5;
                    // Puts the popup near the right edge of the first thumbnail. With
                    // getSmallWidth 180, firstDeviceX 10 and popup_grid width 200, the offset is
                    // 180 - 100 + 10 - 5 = 85.
                    popup.HorizontalOffset = UIMasterControl.Instance.getSmallWidth() - popup_grid.ActualWidth / 2 + firstDeviceX - 5;
                    // The vertical offset is never less than 120. With grid height 80, r 5 and
                    // small height 300: (80 + 10 - 300) / -2 = 105, and Math.Max(105, 120) gives
                    // 120.
                    popup.VerticalOffset = Math.Max((popup_grid.ActualHeight + 2 * r - UIMasterControl.Instance.getSmallHeight()) / -2, 120);
                    // The outline geometry is built from the grid's measured size with the same r,
                    // so the border and its pointer tail match the content.
                    path.Data = GetPathGeometry(popup_grid.ActualWidth, popup_grid.ActualHeight, r);
                }
            }
        }

        /// <summary>
        /// 红米提醒
        /// </summary>
        public void ShowInfoBarTip()
        {
            // Same once-only pattern as ShowPopup: the showInfoBarTip flag is saved before the
            // localized info bar is filled and made visible, so later calls do nothing.
            if (string.IsNullOrEmpty(PublicVar.Setting.showInfoBarTip))
            {
                UIWindow.Instance.setSetting("showInfoBarTip", "1");
                infoBarTip.Title = MultiLanguageForXAML.LanService.Get("system.xiaomiremind");
                infoBarTip.Message = MultiLanguageForXAML.LanService.Get("system.xiaomitip");
                infoBarTip.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 安装应用提醒
        /// </summary>
        public void ShowInstallAppTip()
        {
            // Once-only tip driven by the showInstallAppTip setting; it reuses the title key of
            // the other reminder with a different message key.
            if (string.IsNullOrEmpty(PublicVar.Setting.showInstallAppTip))
            {
                UIWindow.Instance.setSetting("showInstallAppTip", "1");
                infoInstallBarTip.Title = MultiLanguageForXAML.LanService.Get("system.xiaomiremind");
                infoInstallBarTip.Message = MultiLanguageForXAML.LanService.Get("system.installTip");
                infoInstallBarTip.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Toggles a per-device note popup. Clicking the icon of the device whose popup is open
        /// closes it. Clicking another device closes the old popup before opening a new one. The
        /// icon's Tag holds the device id. The popup comes from the NotePopup resource; its badge,
        /// number, name and remark box are filled from the matching DeviceItem, and its save button
        /// is rewired to save for that device.
        /// </summary>
        private void ShowPopup_Click(object sender, MouseButtonEventArgs e)
        {
            Wpf.Ui.Controls.SymbolIcon? icon = sender as Wpf.Ui.Controls.SymbolIcon;
            string deviceId = icon.Tag.ToString();

            // If the same device is clicked but its popup is already closed or null, control falls
            // through and the popup is rebuilt and reopened.
            if ((lastcurentPopupDevicceId == deviceId))
            {
                if (curentPopup != null && curentPopup.IsOpen && lastcurentPopupDevicceId == deviceId)
                {
                    curentPopup.IsOpen = false; // 关闭弹出面板
                    curentPopup = null;
                    e.Handled = true;
                    return;
                }
            }
            else
            {
                if (curentPopup != null)
                {
                    curentPopup.IsOpen = false;
                    curentPopup = null;
                }
            }

            // Remembered so the next click can tell a repeat click on the same device from a
            // switch to another device.
            lastcurentPopupDevicceId = deviceId;

            // 获取附加到按钮上的资源中的弹出面板
            FrameworkElement? button = sender as FrameworkElement;

            if (button != null)
            {
                curentPopup = button.FindResource("NotePopup") as Popup; // "NotePopup" 是你在资源字典中为弹出面板指定的键

                if (curentPopup != null)
                {
                    // If the id is not in DeviceList, the method returns before opening;
                    // curentPopup and lastcurentPopupDevicceId keep the values just set.
                    DeviceItem? deviceItem = PublicVar.DevicePage.ViewModel.DeviceList.FirstOrDefault(x => x.DeviceId == deviceId);
                    if (deviceItem == null)
                    {
                        return;
                    }

                    Border markBorder = FindControlByName<System.Windows.Controls.Border>(curentPopup.Child, "markBorder");
                    if (markBorder != null)
                    {
                        // The badge uses one color for the device currently hosted and another for
                        // all others, mirroring deviceItem.IsHost at the moment of the click.
                        if (deviceItem.IsHost)
                        {
                            markBorder.Background = new System.Windows.Media.SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#5aab05"));
                        }
                        else
                        {
                            markBorder.Background = new System.Windows.Media.SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#308cf7"));
                        }
                    }
                    TextBlock markNoTextBlock = FindControlByName<System.Windows.Controls.TextBlock>(curentPopup.Child, "markNoTextBlock");
                    if (markNoTextBlock != null)
                    {
                        // D2 pads MarkNo to at least two digits: 3 becomes "03", 12 stays "12",
                        // 123 stays "123".
                        markNoTextBlock.Text = deviceItem.MarkNo.ToString("D2");
                    }
                    TextBlock markNameTextBlock = FindControlByName<System.Windows.Controls.TextBlock>(curentPopup.Child, "markNameTextBlock");
                    if (markNameTextBlock != null)
                    {
                        markNameTextBlock.Text = deviceItem.ShowNameBar;
                    }

                    System.Windows.Controls.TextBox? noteBox = FindControlByName<System.Windows.Controls.TextBox>(curentPopup.Child, "noteTextBox");

                    if (noteBox != null)
                    {
                        // Remarks are read and written by Orideviceid, not by DeviceId, so the
                        // save handler below must use the same key.
                        noteBox.Text = UIMasterControl.Instance.getDeviceRemark(deviceItem.Orideviceid);
                        noteBox.Background = System.Windows.Media.Brushes.White;
                        if (!string.IsNullOrEmpty(noteBox.Text))
                        {
                            // An empty-length selection at the text end puts the caret after the
                            // existing remark, so typing appends instead of replacing.
                            noteBox.Select(noteBox.Text.Length, 0);
                        }
                        noteBox.Focus();
                    }
                    Button compleBtn = FindControlByName<Wpf.Ui.Controls.Button>(curentPopup.Child, "compleBtn");
                    if (compleBtn != null)
                    {
                        // The previous handler is removed before a new one is added. Without this,
                        // each reopening of the same popup would stack another handler, and one
                        // click would save the remark several times, some with an older device
                        // captured.
                        if (compleBtnClickHandler != null)
                        {
                            compleBtn.Click -= compleBtnClickHandler;
                        }
                        // The lambda captures this open's deviceItem and noteBox. It closes the
                        // popup before awaiting the save, so the popup disappears at once even if
                        // setDeviceRemark takes time.
                        compleBtnClickHandler = async (s, a) =>
                        {

                            if (curentPopup != null && curentPopup.IsOpen)
                            {
                                curentPopup.IsOpen = false; // 关闭弹出面板
                                curentPopup = null;
                            }
                            a.Handled = true;
                            await UIMasterControl.Instance.setDeviceRemark(deviceItem.Orideviceid, noteBox.Text);
                        };
                        compleBtn.Click += compleBtnClickHandler;
                    }
                }

            }
            // Marking the click handled stops the routed mouse event at the icon, so the list item
            // under it does not also react to the click.
            curentPopup.IsOpen = true;
            e.Handled = true;
        }

        /// <summary>
        /// 查找控件
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parent"></param>
        /// <param name="controlName"></param>
        /// <returns></returns>
        private T FindControlByName<T>(DependencyObject parent, string controlName) where T : FrameworkElement
        {
            if (parent == null || string.IsNullOrEmpty(controlName))
            {
                return null;
            }

            if (parent is T && ((T)parent).Name == controlName)
            {
                return (T)parent;
            }

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var resultChild = FindControlByName<T>(child, controlName);
                if (resultChild != null)
                {
                    return resultChild;
                }
            }

            return null;
        }

        /// <summary>
        /// 关闭备注菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClosPopup_Click(object sender, RoutedEventArgs e)
        {
            // Closes only the one-time hint popup; per-device note popups are closed through
            // curentPopup in ShowPopup_Click.
            popup.IsOpen = false;
        }

        /// <summary>
        /// Builds a closed outline with rounded corners and a small downward pointer centred on the
        /// bottom edge. With width 100, height 40 and r 5, the sizes grow to 110 and 50. The path
        /// starts at (5,0), arcs to (0,5), runs down to (0,55), arcs to (5,60), goes along to
        /// (55,60), dips to the tip (60,65), returns to (65,60), runs to (115,60), arcs to
        /// (120,55), rises to (120,5) and arcs to (115,0). The pointer tip sits at x 60, the centre
        /// of the 120-wide shape.
        /// </summary>
        private PathGeometry GetPathGeometry(double width, double height, double r)
        {
            width += 2 * r;
            height += 2 * r;

            PathGeometry geometry = new PathGeometry();

            var figure = new PathFigure();
            figure.IsClosed = true;
            figure.StartPoint = new System.Windows.Point(r, 0d);
            //ArcSegment(终点,半径,旋转角度,是否大弧,弧方向,是否描边)
            figure.Segments.Add(new ArcSegment(new System.Windows.Point(0, r), new System.Windows.Size(r, r), 0, false, SweepDirection.Counterclockwise, true));
            figure.Segments.Add(new LineSegment(new System.Windows.Point(0, height + r), true));
            figure.Segments.Add(new ArcSegment(new System.Windows.Point(r, height + 2 * r), new System.Windows.Size(r, r), 0, false, SweepDirection.Counterclockwise, true));
            // 添加底部尖角
            figure.Segments.Add(new LineSegment(new System.Windows.Point(width / 2, height + 2 * r), true));
            figure.Segments.Add(new LineSegment(new System.Windows.Point(width / 2 + r, height + 3 * r), true));
            figure.Segments.Add(new LineSegment(new System.Windows.Point(width / 2 + 2 * r, height + 2 * r), true));

            figure.Segments.Add(new LineSegment(new System.Windows.Point(width + r, height + 2 * r), true));
            figure.Segments.Add(new ArcSegment(new System.Windows.Point(width + 2 * r, height + r), new System.Windows.Size(r, r), 0, false, SweepDirection.Counterclockwise, true));
            figure.Segments.Add(new LineSegment(new System.Windows.Point(width + 2 * r, r), true));
            figure.Segments.Add(new ArcSegment(new System.Windows.Point(width + r, 0), new System.Windows.Size(r, r), 0, false, SweepDirection.Counterclockwise, true));
            geometry.Figures.Add(figure);

            return geometry;
        }

        #endregion

        #region 设备面板位置及右键菜单处理

        /// <summary>
        /// 设置设备面板位于左侧或右侧
        /// </summary>
        /// <param name="isRirht">当前是否右侧</param>
        public void SetIsPanelRight(bool isRirht)
        {
            // Right side: thumbnails (gridALL) take star-sized column 0, and the host area
            // (gridHost) takes auto-sized column 1. The FPS text is moved to the left with a left
            // margin, so it stays on the side away from the host panel.
            if (isRirht)
            {
                fpstextbox.HorizontalAlignment = HorizontalAlignment.Left;
                fpstextbox.Margin = new System.Windows.Thickness(8, 0, 0, 0);

                col1.Width = new GridLength(1, GridUnitType.Star);
                col2.Width = GridLength.Auto;
                gridHost.SetValue(Grid.ColumnProperty, 1);
                gridALL.SetValue(Grid.ColumnProperty, 0);
            }
            else
            {
                // Left side: the mirror of the branch above. The host area is in auto column 0,
                // thumbnails fill star column 1, and the FPS text aligns right.
                fpstextbox.HorizontalAlignment = HorizontalAlignment.Right;
                fpstextbox.Margin = new System.Windows.Thickness(0, 0, 8, 0);

                col1.Width = GridLength.Auto;
                col2.Width = new GridLength(1, GridUnitType.Star);
                gridHost.SetValue(Grid.ColumnProperty, 0);
                gridALL.SetValue(Grid.ColumnProperty, 1);
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UniformGriChange();
        }

        public void UniformGriChange()
        {
            // Columns are the list width divided by tile width plus 4 of spacing, using integer
            // division. With width 950 and small width 180: 950 / 184 = 5 columns.
            int columns = (int)listbox.ActualWidth / (UIMasterControl.Instance.getSmallWidth() + 4);
            // A list narrower than one tile (or not yet measured) gives 0; it is clamped to 1 so
            // the grid never has zero columns.
            if (columns == 0)
            {
                columns = 1;
            }
            ViewModel.UniformGriColumns = columns;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The small render surface is sized to the root frame plus the drawer panel width.
            // RefreshCanvas later compares the frame size with this surface and calls RestartSmall
            // when the frame has grown beyond it.
            double width = PublicVar.ThisWin.RootFrame.ActualWidth;
            double height = PublicVar.ThisWin.RootFrame.ActualHeight;

            PublicVar.SetD3DImageSourceSmall(new ValdeTec.Api.FFmpeg.D3DImageSourceSmall(Convert.ToInt32(width + MainWindow.DrawerPanelLeftWidth), Convert.ToInt32(height), true));

            // FfmpegDecoding.isD3d9 picks which of the two images of the source is shown.
            // RefreshCanvas makes the same choice when reading the surface size, so both must stay
            // in step.
            ImageSourceSmall.Source = FfmpegDecoding.isD3d9 ? PublicVar.D3DImageSourceSmall._d3dImage : PublicVar.D3DImageSourceSmall._d3dImageWrite;

            // In small-control mode, AddSmallControl attaches the mouse handlers to gridALL and
            // turns the context menu flag off. Otherwise only the context menu flag is turned on
            // and the mouse handlers stay detached.
            if (PublicVar.Setting.startSmallControl == "1")
            {
                AddSmallControl();
            }
            else
            {
                ViewModel.IsShowContextMenu = true;
            }
            if (PublicVar.Setting.isShowNo == "1")
            {
                ViewModel.IsShowNo = true;
            }
            else
            {
                ViewModel.IsShowNo = false;
            }
            if (PublicVar.Setting.isShowName == "1")
            {
                ViewModel.IsShowName = true;
            }
            else
            {
                ViewModel.IsShowName = false;
            }
            if (PublicVar.Setting.isShowBookMark == "1")
            {
                ViewModel.IsShowBookMark = true;
            }
            else
            {
                ViewModel.IsShowBookMark = false;
            }
            if (PublicVar.Setting.isShowSmallButton == "1")
            {
                ViewModel.IsShowSmallButton = true;
            }
            else
            {
                ViewModel.IsShowSmallButton = false;
            }
            // Called last because the header height depends on every flag set above.
            SetHeaderHeight();
        }

        /// <summary>
        /// Header is 20 when number, name or bookmark is shown. Otherwise it is 20 only in
        /// small-control mode (IsShowContextMenu false) with the small buttons shown, and 0 in
        /// every other case. For example, with all labels off and small buttons on, the header is
        /// 20 in small-control mode but 0 in context menu mode.
        /// </summary>
        public void SetHeaderHeight()
        {
            if (ViewModel.IsShowNo || ViewModel.IsShowName || ViewModel.IsShowBookMark)
            {
                ViewModel.HeaderHeight = 20;
            }
            else if (!ViewModel.IsShowContextMenu)
            {
                if (ViewModel.IsShowSmallButton)
                {
                    ViewModel.HeaderHeight = 20;
                }
                else
                {
                    ViewModel.HeaderHeight = 0;
                }
            }
            else
            {
                ViewModel.HeaderHeight = 0;
            }
        }

        /// <summary>
        /// Each of these setters changes one flag and then recomputes HeaderHeight; setting the
        /// ViewModel flag directly would leave the header height stale.
        /// </summary>
        public void SetIsShowName(bool value)
        {
            ViewModel.IsShowName = value;
            SetHeaderHeight();
        }

        public void SetIsShowNo(bool value)
        {
            ViewModel.IsShowNo = value;
            SetHeaderHeight();
        }

        public void SetIsShowBookMark(bool value)
        {
            ViewModel.IsShowBookMark = value;
            SetHeaderHeight();
        }

        public void SetIsShowSmallButton(bool value)
        {
            ViewModel.IsShowSmallButton = value;
            SetHeaderHeight();
        }

        /// <summary>
        /// ContextMenuOpening handler. When the limit applies and no cloud device exists, it shows
        /// the purchase window and returns without setting e.Handled. In small-control mode it
        /// cancels the menu unless passRight is set; passRight is written by the preview
        /// right-button handler earlier in the same click when the click missed every thumbnail.
        /// </summary>
        public void MyContextMenuEventHandler(object sender, ContextMenuEventArgs e)
        {
            if (MainWindow.isLimit && !Network.MApiHttpClient.CheckIsExisttCloud())
            {
                PublicVar.ThisWin.ShowBuyWindow();
                return;
            }
            if (!passRight && PublicVar.Setting.startSmallControl == "1")
            {
                e.Handled = true;
                return;
            }
        }

        #endregion

        #region 小窗口 缩略图 显示处理
        /// <summary>
        /// Runs on every layout pass; RefreshCanvas returns immediately unless SetRefreshCanvas has
        /// armed it.
        /// </summary>
        public void ListBox_LayoutUpdated(object sender, EventArgs e)
        {
            RefreshCanvas();
        }

        /// <summary>
        /// 标记需要刷新画布
        /// </summary>
        public void SetRefreshCanvas()
        {
            isRefreshCanvas = true;
        }

        /// <summary>
        /// 滚动事件，触发刷新画布
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            SetRefreshCanvas();
        }

        /// <summary>
        /// 刷新画布超出位置及画布位置，以及推送坐标 到 流处理
        /// </summary>
        private void RefreshCanvas()
        {
            if (isRefreshCanvas)
            {
                if (PublicVar.D3DImageSourceSmall == null) { return; }
                // The surface must cover the frame, with 1 pixel of slack. With a surface 1280
                // wide, a frame 1280.6 wide passes, while 1282 triggers RestartSmall. The early
                // return skips the reset of isRefreshCanvas, so the scan runs again on the next
                // layout pass.
                if (PublicVar.ThisWin.RootFrame.ActualWidth > ((FfmpegDecoding.isD3d9 ? PublicVar.D3DImageSourceSmall._d3dImage.Width : PublicVar.D3DImageSourceSmall._d3dImageWrite.Width) + 1) ||
                    PublicVar.ThisWin.RootFrame.ActualHeight > ((FfmpegDecoding.isD3d9 ? PublicVar.D3DImageSourceSmall._d3dImage.Height : PublicVar.D3DImageSourceSmall._d3dImageWrite.Height) + 1))
                {
                    FlashLogger.Error("-------RestartSmall");
                    PublicVar.ThisWin.RestartSmall();
                    return;
                }

                // Tiles that start below this height lie outside the render surface and are
                // skipped.
                double showYBounds = FfmpegDecoding.isD3d9 ? PublicVar.D3DImageSourceSmall._d3dImage.Height : PublicVar.D3DImageSourceSmall._d3dImageWrite.Height;

                HashSet<string> displayCounts = new HashSet<string>();

                // A fresh dictionary replaces the old one instead of being cleared. After a pass
                // it holds only the tiles found in that pass, which is the set the mouse handlers
                // and SwitchHost search.
                disPlaySizeInfo = new ConcurrentDictionary<string, SmallSizeInfo>();

                bool isRenderChanged = false;

                foreach (var item in listbox.Items)
                {
                    // ContainerFromItem returns null for items that have no generated container
                    // yet, so those items are skipped and never reach setPar.
                    var listBoxItem = (ListBoxItem)listbox.ItemContainerGenerator.ContainerFromItem(item);
                    if (listBoxItem != null)
                    {
                        var dataModel = (DeviceItem)listBoxItem.DataContext;

                        if (dataModel.IsVisible)
                        {
                            // The image registered for the device id is preferred. Otherwise the
                            // last Image in the container's visual tree is used, found by a
                            // pre-order walk where later matches replace earlier ones.
                            Image image = ImageBindingHelper.GetImage(dataModel.DeviceId);
                            if (image == null)
                            {
                                image = FindLastVisualChild<Image>(listBoxItem);
                            }
                            if (image != null)
                            {
                                var transform = image.TransformToAncestor(gridALL);
                                System.Windows.Point point = transform.Transform(new System.Windows.Point(0, 0));

                                // Vertical culling uses image.Height. With showYBounds 900 and
                                // Height 200, a tile at Y -250 is skipped (its bottom is at -50),
                                // one at Y -100 is kept, and one at Y 950 is skipped.
                                if (point.Y + image.Height < 0 || point.Y > showYBounds)
                                {
                                    continue;
                                }

                                // The first visible tile of this page instance anchors the
                                // one-time hint popup; ShowPopup itself still checks the saved
                                // setting, so the popup may not actually open.
                                if (isFirstShowPopup)
                                {
                                    isFirstShowPopup = false;
                                    firstDeviceX = point.X;
                                    ShowPopup();
                                }

                                displayCounts.Add(dataModel.DeviceId);

                                // Every visible tile is reported on every pass, even when
                                // unchanged; only the canvas refresh below is conditional.
                                UIMasterControl.Instance.setPar(dataModel.DeviceId, point.X, point.Y, image.ActualWidth, image.ActualHeight);

                                disPlaySizeInfo.TryAdd(dataModel.DeviceId, new SmallSizeInfo
                                {
                                    deviceId = dataModel.DeviceId,
                                    x = point.X,
                                    y = point.Y,
                                    width = image.ActualWidth,
                                    height = image.ActualHeight
                                });

                                // disAllPlaySizeInfo keeps the last known rectangle per device
                                // across passes, including devices that have scrolled out. A
                                // change counts only above 0.5: X moving from 10.0 to 10.4 is
                                // ignored, while 10.6 counts. The cached entry is updated in place
                                // either way.
                                if (disAllPlaySizeInfo.TryGetValue(dataModel.DeviceId, out SmallSizeInfo? sizeInfo))
                                {
                                    if (Math.Abs(point.X - sizeInfo.x) > tolerance ||
                                        Math.Abs(point.Y - sizeInfo.y) > tolerance ||
                                        Math.Abs(image.ActualWidth - sizeInfo.width) > tolerance ||
                                        Math.Abs(image.ActualHeight - sizeInfo.height) > tolerance)
                                    {
                                        isRenderChanged = true;
                                    }
                                    sizeInfo.x = point.X;
                                    sizeInfo.y = point.Y;
                                    sizeInfo.width = image.ActualWidth;
                                    sizeInfo.height = image.ActualHeight;
                                }
                                else
                                {
                                    // A device seen for the first time is cached without setting
                                    // isRenderChanged; its appearance is caught by the set
                                    // comparison below instead.
                                    disAllPlaySizeInfo.TryAdd(dataModel.DeviceId, new SmallSizeInfo
                                    {
                                        deviceId = dataModel.DeviceId,
                                        x = point.X,
                                        y = point.Y,
                                        width = image.ActualWidth,
                                        height = image.ActualHeight
                                    });
                                }
                            }
                        }
                    }

                }

                // Two triggers: any visible tile moved or resized, or the displayed set changed.
                // The Count check avoids SetEquals when sizes differ. For example, {A,B} against
                // {A,C} has equal counts but SetEquals is false, so the canvas is refreshed.
                if (isRenderChanged)
                {
                    UIMasterControl.Instance.displayStatusChange(displayCounts);
                    ValdeTec.Api.FFmpeg.Render.RefreshCanvas();//刷新画布
                }
                else
                {
                    bool isequals = false;
                    if (UIMasterControl.EnableDeviceHashSet.Count == displayCounts.Count)
                    {
                        isequals = UIMasterControl.EnableDeviceHashSet.SetEquals(displayCounts);
                    }
                    if (!isequals)
                    {
                        UIMasterControl.Instance.displayStatusChange(displayCounts);
                        ValdeTec.Api.FFmpeg.Render.RefreshCanvas();//刷新画布
                    }
                }
                // Cleared only after a complete pass; the RestartSmall and missing-surface returns
                // leave it set so the scan is retried.
                isRefreshCanvas = false;
            }
        }

        /// <summary>
        /// Depth-first search that returns the first T found, checking each child before that
        /// child's own descendants; it returns null when no descendant is a T.
        /// </summary>
        private T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                if (child is T result)
                {
                    return result;
                }
                var resultChild = FindVisualChild<T>(child);
                if (resultChild != null)
                {
                    return resultChild;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the last T met in a pre-order walk, because later matches, including deeper
        /// ones, overwrite earlier ones. For a container holding Image A and then a Border that
        /// contains Image B, it returns B.
        /// </summary>
        private T FindLastVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            T lastImage = null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                var resultChild = child as T;

                if (resultChild != null)
                {
                    lastImage = resultChild;
                }

                var resultLastChild = FindLastVisualChild<T>(child);

                if (resultLastChild != null)
                {
                    lastImage = resultLastChild;
                }
            }

            return lastImage;
        }
        #endregion

        #region 分组设置设备显示窗口，单击大图窗口自动选中该分组对应设备
        /// <summary>
        /// Selects or deselects every device in a group and keeps the view model's selected id list
        /// in step. groupid 0 means all devices, -1 means devices with an empty Groupids, and any
        /// other value means devices whose Groupids contains it. isMoife is raised around the loop
        /// so the list's SelectionChanged handler ignores these changes.
        /// </summary>
        public void SelectedDeviceIdsNoticeByGroupId(int groupid, bool isCheck)
        {
            isMoife = true;
            foreach (var item in ViewModel.DeviceList)
            {
                bool isadd = false;
                //全部
                if (groupid == 0)
                {
                    isadd = true;
                }
                //未分组
                else if (groupid == -1)
                {
                    if (item.Groupids.Count == 0)
                    {
                        isadd = true;
                    }
                }
                else
                {
                    if (item.Groupids.Contains(groupid))
                    {
                        isadd = true;
                    }
                }

                if (isadd)
                {
                    item.IsSelected = isCheck;
                    if (isCheck)
                    {
                        ViewModel.AddSelectedDeviceIds(item);
                    }
                    else
                    {
                        ViewModel.RemoveSelectedDeviceIds(item, false);
                    }
                }
            }
            isMoife = false;
        }

        #endregion

        #region 主机功能

        /// <summary>
        /// Mirrors list selection into the view model's selected id list. It does nothing during
        /// bulk updates from SelectedDeviceIdsNoticeByGroupId. While the main window's
        /// IsUIShowNoSelected or IsUIShowSelected flag is on, it marks the event handled and leaves
        /// the id list untouched.
        /// </summary>
        private void myListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isMoife) { return; }
            if (PublicVar.ThisWin.ViewModel.IsUIShowNoSelected || PublicVar.ThisWin.ViewModel.IsUIShowSelected)
            {
                e.Handled = true;
                return;
            }
            else
            {
                foreach (var item in e.AddedItems)
                {
                    if (item is DeviceItem deviceItem)
                    {
                        ViewModel.AddSelectedDeviceIds(deviceItem);
                    }
                }
                foreach (var item in e.RemovedItems)
                {
                    if (item is DeviceItem deviceItem)
                    {
                        ViewModel.RemoveSelectedDeviceIds(deviceItem, true);
                    }
                }
            }
        }

        /// <summary>
        /// The icon's Tag carries the device id; an id not found in DeviceList does nothing, and
        /// the click is marked handled in every case.
        /// </summary>
        private void OpenHost_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Wpf.Ui.Controls.SymbolIcon)
            {
                Wpf.Ui.Controls.SymbolIcon? icon = sender as Wpf.Ui.Controls.SymbolIcon;
                string deviceId = icon.Tag.ToString();

                DeviceItem dataModel = ViewModel.DeviceList.FirstOrDefault(x => x.DeviceId == deviceId);
                if (dataModel != null)
                {
                    StartHost(dataModel);
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Picks the target devices the same way the other action handlers do. With batch sync on,
        /// it uses all selected ids plus the clicked device when that device is not already
        /// selected; otherwise it uses only the clicked device. With [A,B] selected, clicking C
        /// gives [A,B,C], clicking A gives [A,B], and with sync off clicking C gives [C].
        /// </summary>
        private void Home_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Wpf.Ui.Controls.SymbolIcon)
            {
                Wpf.Ui.Controls.SymbolIcon? icon = sender as Wpf.Ui.Controls.SymbolIcon;
                string deviceId = icon.Tag.ToString();

                // When the clicked device is already selected, cIds is the view model's own list
                // itself; Concat and ToList make a new list only when the device has to be added.
                List<string> cIds = PublicVar.DevicePage.ViewModel.SelectedDeviceIds;
                if (PublicVar.ThisWin.ViewModel.IsBathSync)
                {
                    if (!PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Contains(deviceId))
                    {
                        cIds = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Concat(new List<string> { deviceId }).ToList();
                    }
                }
                else
                {
                    cIds = new List<string> { deviceId };
                }
                UIMasterControl.Instance.bathBasisOperate(cIds, Model.BasisOperateType.Home);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Same targeting rule as Home_MouseLeftButtonDown, sending the recent-tasks operation
        /// instead.
        /// </summary>
        private void Task_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Wpf.Ui.Controls.SymbolIcon)
            {
                Wpf.Ui.Controls.SymbolIcon? icon = sender as Wpf.Ui.Controls.SymbolIcon;
                string deviceId = icon.Tag.ToString();

                List<string> cIds = PublicVar.DevicePage.ViewModel.SelectedDeviceIds;
                if (PublicVar.ThisWin.ViewModel.IsBathSync)
                {
                    if (!PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Contains(deviceId))
                    {
                        cIds = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Concat(new List<string> { deviceId }).ToList();
                    }
                }
                else
                {
                    cIds = new List<string> { deviceId };
                }
                UIMasterControl.Instance.bathBasisOperate(cIds, Model.BasisOperateType.RecentTasks);
            }
            e.Handled = true;
        }

        #endregion

        #region 小窗右键菜单
        /// <summary>
        /// Prepares a device tile's context menu before it opens. The item is selected first unless
        /// a selection display mode is on, its DataContext is pushed to the menu, and the tagged
        /// submenus are rebuilt: group list, ADB commands and the remove-from-group entry. The
        /// limit check returns early without marking the event handled.
        /// </summary>
        private void ListBoxItem_PreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (MainWindow.isLimit && !Network.MApiHttpClient.CheckIsExisttCloud())
            {
                PublicVar.ThisWin.ShowBuyWindow();
                return;
            }
            ListBoxItem? listBoxItem = sender as ListBoxItem;
            if (!listBoxItem.IsSelected)
            {
                if (!PublicVar.ThisWin.ViewModel.IsUIShowNoSelected && !PublicVar.ThisWin.ViewModel.IsUIShowSelected)
                {
                    listBoxItem.IsSelected = true;
                }
            }

            ContextMenu? contextMenu = listBoxItem.ContextMenu;

            if (contextMenu != null)
            {
                // Raised whenever a context menu is about to be prepared.
                IsOpenGroupMenuTime = true;

                // Clearing DataContext first forces a real change even when the same DeviceItem is
                // assigned again, so bindings inside the menu are refreshed.
                contextMenu.DataContext = null;
                contextMenu.DataContext = listBoxItem.DataContext;
            }

            foreach (var item in ((ContextMenu)contextMenu).Items)
            {
                if (item is System.Windows.Controls.MenuItem menuItem && menuItem.Tag != null)
                {
                    //给右键菜单分组菜单赋值
                    if (menuItem.Tag.ToString() == "deviceGroup")
                    {
                        menuItem.ItemsSource = null;
                        foreach (GroupItem groupItem in PublicVar.ThisWin.ViewModel.MenuGroupList)
                        {
                            groupItem.IsMenuChecked = false;
                        }
                        menuItem.ItemsSource = PublicVar.ThisWin.ViewModel.MenuGroupList;

                    }

                    // The ADB submenu is rebuilt on every open. Built-in commands come first, then
                    // user commands parsed from the adbInfo setting, and a final entry opens the
                    // ADB window. deviceItem comes from the DataContext the menu inherited a few
                    // lines above.
                    if (menuItem.Tag.ToString() == "adbCommand")
                    {
                        DeviceItem deviceItem = menuItem.DataContext as DeviceItem;

                        menuItem.Items.Clear();

                        List<AdbInfoItem> adbInfoItemsAll = new List<AdbInfoItem>();

                        if (ADBWindowViewModel.DefaultInfoItems != null)
                        {
                            adbInfoItemsAll.AddRange(ADBWindowViewModel.DefaultInfoItems);
                        }

                        List<AdbInfoItem>? adbInfoItems = JsonHelper.ToObject<List<AdbInfoItem>>(PublicVar.Setting.adbInfo);
                        if (adbInfoItems != null && adbInfoItems.Count > 0)
                        {
                            adbInfoItemsAll.AddRange(adbInfoItems);
                        }
                        foreach (AdbInfoItem adbInfo in adbInfoItemsAll)
                        {
                            //下面开始创建菜单项
                            MenuItem? new_item = new MenuItem
                            {
                                Header = adbInfo.name,
                                Style = System.Windows.Application.Current.Resources["HoverMenuItemStyle"] as System.Windows.Style,
                                Cursor = Cursors.Hand
                            };

                            new_item.Click += async (s, m) =>
                            {
                                if (MainWindow.isLimit && !Network.MApiHttpClient.CheckIsExisttCloud())
                                {
                                    PublicVar.ThisWin.ShowBuyWindow();
                                    return;
                                }
                                List<string> deviceIds = new List<string>();
                                // With isMouseSyn "1", the command goes to all selected devices
                                // plus this device when it is not selected. Otherwise it goes to
                                // this device only. When DeviceId is empty in that second case,
                                // deviceIds stays an empty list.
                                if (PublicVar.Setting.isMouseSyn == "1")
                                {
                                    deviceIds = ArrayHelper.ToLMyist(PublicVar.DevicePage.ViewModel.SelectedDeviceIds);

                                    if (!string.IsNullOrEmpty(deviceItem.DeviceId) && !PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Contains(deviceItem.DeviceId))
                                    {
                                        deviceIds = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Concat(new List<string> { deviceItem.DeviceId }).ToList();
                                    }
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(deviceItem.DeviceId))
                                    {
                                        deviceIds = new List<string> { deviceItem.DeviceId };
                                    }
                                }
                                // Two command values are handled in code instead of being sent as
                                // text. The start value records to /sdcard under the name
                                // myscreenrecordNNNN.mp4, with NNNN from 1000 to 9998 because the
                                // upper bound of Random.Next is exclusive. The stop value calls
                                // executeStopRecord. Every other value is passed to executeCommand
                                // unchanged.
                                if (adbInfo.value == "valdetec.startmyscreenrecord")
                                {
                                    string random = $"myscreenrecord{new Random().Next(1000, 9999)}.mp4";
                                    await UIMasterControl.Instance.executeCommand(deviceIds, "adb shell screenrecord /sdcard/" + random);
                                }
                                else if (adbInfo.value == "valdetec.stopmyscreenrecord")
                                {
                                    await UIMasterControl.Instance.executeStopRecord(deviceIds);
                                }
                                else
                                {
                                    await UIMasterControl.Instance.executeCommand(deviceIds, adbInfo.value);
                                }
                                // The success title is shown after the await returns, with {name}
                                // in the localized text replaced by the command's name.
                                PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("system.adb.success").Replace("{name}", adbInfo.name));
                            };
                            menuItem.Items.Add(new_item);
                        }

                        // The header is a hyperlink used only for its look; hit testing is off so
                        // the click lands on the MenuItem and its handler runs.
                        var text = new Wpf.Ui.Controls.Hyperlink()
                        {
                            Icon = Wpf.Ui.Common.SymbolRegular.AppsAddIn20,
                            Content = MultiLanguageForXAML.LanService.Get("system.adb.manage"),
                            FontSize = 14,
                            IsHitTestVisible = false, // 禁用子项的命中测试
                            BorderThickness = new Thickness(0, 0, 0, 0)
                        };

                        MenuItem? first_item = new MenuItem
                        {
                            Header = text,
                            Cursor = Cursors.Hand
                        };

                        // Requires at least one selected device. If no ADB window is visible, it
                        // opens a new one for this device, owned by the main window. Otherwise it
                        // restores and activates the existing window and switches it to this
                        // device when the device has an entry in devicePhoneDic.
                        first_item.Click += (s, w) =>
                        {
                            if (MainWindow.isLimit && !Network.MApiHttpClient.CheckIsExisttCloud())
                            {
                                PublicVar.ThisWin.ShowBuyWindow();
                                return;
                            }
                            if (PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count == 0)
                            {
                                PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("adb.execute.warning.noDevice"));
                                return;
                            }

                            string deviceId = deviceItem.DeviceId;

                            if (PublicVar.ADBWindow == null || !PublicVar.ADBWindow.IsVisible)
                            {
                                ValdeTec.Views.Windows.ADBWindow newWindow = new ValdeTec.Views.Windows.ADBWindow(deviceId, deviceItem.MarkNo);
                                newWindow.Owner = PublicVar.ThisWin; // 有 父窗口 显示在父窗口的边缘  ，没有父窗口显示屏幕中间
                                newWindow.Show();
                            }
                            else
                            {
                                if (PublicVar.ADBWindow.WindowState == WindowState.Minimized)
                                {
                                    PublicVar.ADBWindow.WindowState = WindowState.Normal;
                                }
                                PublicVar.ADBWindow.Activate();
                                if (UIMasterControl.devicePhoneDic.TryGetValue(deviceId, out PhoneControl? _phoneControl))
                                {
                                    PublicVar.ADBWindow.ChangeDevcie(deviceId, _phoneControl.markNo);
                                }
                            }
                        };
                        menuItem.Items.Add(first_item);
                    }

                    // Remove from group is shown only for a connected device while a real group is
                    // selected (id greater than 0, not all devices at 0 or ungrouped at -1).
                    if (menuItem.Tag.ToString() == "removeGroup")
                    {
                        DeviceItem deviceItem = menuItem.DataContext as DeviceItem;
                        if (deviceItem != null)
                        {
                            if (deviceItem.IsDisConnect)
                            {
                                menuItem.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                if (ViewModel.currentSelectGroupId > 0)//大于0证明是某个分组，则显示移除分组菜单
                                {
                                    menuItem.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    menuItem.Visibility = Visibility.Collapsed;
                                }
                            }
                        }
                    }
                }
            }
            e.Handled = true;
        }

        #endregion

        #region 小窗双击事件，开启大图
        /// <summary>
        /// Works only in context menu mode; in small-control mode, clicks on gridALL go through the
        /// preview mouse handlers and are sent to the device instead.
        /// </summary>
        private void ListBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!ViewModel.IsShowContextMenu) { return; }

            ListBoxItem? listBoxItem = sender as ListBoxItem;
            if (listBoxItem != null)
            {
                DeviceItem? dataModel = listBoxItem.DataContext as DeviceItem;

                if (dataModel != null)
                {
                    StartHost(dataModel);
                    e.Handled = true;
                }

            }
        }

        /// <summary>
        /// Opens the large control view for a device. Display mode "0" hosts the page inside
        /// hostFrame. Any other mode uses a separate HostDeviceWindow, and only mode "2" keeps
        /// other host pages open. An existing open page for the device is brought forward instead
        /// of being rebuilt. The device is then marked as controlled, the toolbar is chosen,
        /// rotation and labels are prepared, and close, reset and rotate callbacks are wired to the
        /// chosen container.
        /// </summary>
        public void StartHost(DeviceItem dataModel)
        {
            // Non-cloud devices are blocked while the limit applies; cloud devices pass this check
            // without the CheckIsExisttCloud test used elsewhere.
            if (dataModel.ConnectType != Model.ConnectType.Cloud && MainWindow.isLimit)
            {
                PublicVar.ThisWin.ShowBuyWindow();
                return;
            }
            try
            {
                if (dataModel.IsDisConnect) { return; }
                bool isMaximized = PublicVar.Setting.host_display_mode == "2";
                bool isNewWindow = PublicVar.Setting.host_display_mode == "0";
                if (isMaximized)
                {
                    isNewWindow = false;
                }
                else
                {
                    // Outside mode "2", every other device's host page is removed and closed, so
                    // at most this device's page remains. ConcurrentDictionary.Keys returns a
                    // snapshot, so removing entries inside the loop does not disturb it.
                    foreach (var item in PublicVar.HostDevicePageDic.Keys)
                    {
                        if (item != dataModel.DeviceId)
                        {
                            if (PublicVar.HostDevicePageDic.TryRemove(item, out HostDevicePage? hostDevicePage))
                            {
                                hostDevicePage.Close(true);
                            }
                        }
                    }
                }

                if (PublicVar.HostDevicePageDic.TryGetValue(dataModel.DeviceId, out HostDevicePage? _hostPage))
                {
                    // An open page for the same device is reused: its window is restored if
                    // minimized and activated, and nothing is rebuilt. A closed or mismatched page
                    // is closed and replaced below.
                    if (!_hostPage.isClose && _hostPage.ViewModel.DeviceId == dataModel.DeviceId)
                    {
                        if (PublicVar.HostDeviceWindowDic.TryGetValue(dataModel.DeviceId, out HostDeviceWindow? hostDeviceWindow))
                        {
                            if (hostDeviceWindow.WindowState == System.Windows.WindowState.Minimized)
                            {
                                hostDeviceWindow.WindowState = System.Windows.WindowState.Normal;
                            }
                            hostDeviceWindow.Activate();
                        }
                        return;
                    }
                    _hostPage.Close(true);
                }
                UIMasterControl.Instance.controlChange(dataModel.DeviceId, true);
                dataModel.IsSelected = true;
                dataModel.IsHost = true;
                Render.RefreshCanvas();//刷新画布
                InitHostButtonItems();
                string connectType = "";
                // The connection label follows the code's mapping: USB gives "usb", OTG gives
                // "wifi", Cloud gives "cloud", and the isOtg flag then overrides any of these with
                // "otg". Any other type leaves an empty string.
                if (dataModel.ConnectType == Model.ConnectType.USB)
                {
                    connectType = "usb";
                }
                else if (dataModel.ConnectType == Model.ConnectType.OTG)
                {
                    connectType = "wifi";
                }
                else if (dataModel.ConnectType == Model.ConnectType.Cloud)
                {
                    connectType = "cloud";
                }

                if (dataModel.isOtg)
                {
                    connectType = "otg";
                }

                string resolvingPower = "";
                // Resolution labels for settings "0" to "3"; a missing or unknown value gets the
                // same label as "3".
                switch (PublicVar.Setting.hostresolving_power)
                {
                    case "0":
                        resolvingPower = MultiLanguageForXAML.LanService.Get("mainDevice.header.resolvingPower.smooth");
                        break;
                    case "1":
                        resolvingPower = MultiLanguageForXAML.LanService.Get("mainDevice.header.resolvingPower.hd");
                        break;
                    case "2":
                        resolvingPower = MultiLanguageForXAML.LanService.Get("mainDevice.header.resolvingPower.fhd");
                        break;
                    case "3":
                        resolvingPower = MultiLanguageForXAML.LanService.Get("mainDevice.header.resolvingPower.original");
                        break;
                    default:
                        resolvingPower = MultiLanguageForXAML.LanService.Get("mainDevice.header.resolvingPower.original");
                        break;
                }

                dataModel.Icon = ImageSourceHelper.GetDeviceMain();

                // Host rotation is reset only when no host page is open. It is then copied from
                // the small-view rotation when syncRotation is "1", or otherwise set by
                // setHostRotate when the device reports a horizontal orientation.
                if (PublicVar.HostDevicePageDic.Count == 0)
                {
                    UIWindow.CurrentHostRotate = 0;

                    if (!string.IsNullOrEmpty(PublicVar.Setting.syncRotation) && PublicVar.Setting.syncRotation == "1")
                    {
                        UIWindow.CurrentHostRotate = UIWindow.CurrentSmallRotate;
                    }
                    else if (UIMasterControl.Instance.getDeviceIsHor(dataModel.DeviceId))
                    {
                        UIWindow.Instance.setHostRotate();
                    }
                }

                // The separate-window layout uses hostButtonItemsMax, and the hostFrame layout
                // uses the default list. Without GPU support the default list is always used.
                List<HostButtonItem> hostButtonItems = isNewWindow ? hostButtonItemsDefault : hostButtonItemsMax;

                if (!App.IsGPUEnable)
                {
                    hostButtonItems = hostButtonItemsDefault;
                }

                // The ObservableCollection built below copies the list but not the HostButtonItem
                // objects. Every page built from the same list shares these objects, so this icon
                // and label change shows on all of them.
                HostButtonItem? hostButton = hostButtonItems.FirstOrDefault(x => x.HostBasisOperate == HostBasisOperateType.ScreenDims);
                if (hostButton != null)
                {
                    // A device present in StopScreenDic has its screen off, so the button offers
                    // to turn it on; otherwise it offers to turn it off.
                    if (UIMasterControl.StopScreenDic.ContainsKey(dataModel.DeviceId))
                    {
                        hostButton.Icon = "BrightnessHigh24";
                        hostButton.Lable = MultiLanguageForXAML.LanService.Get("settingDialog.screenOn");
                    }
                    else
                    {
                        hostButton.Icon = "WeatherMoon24";
                        hostButton.Lable = MultiLanguageForXAML.LanService.Get("settingDialog.screenOff");
                    }
                }

                // The title name is the part of ShowNameBar before the first "(" when that part is
                // non-empty. "Tablet(USB)" gives "Tablet", while "(x)" has the bracket at index 0
                // and keeps MarkName. The catch also covers a null ShowNameBar.
                string deviceName = dataModel.MarkName;
                try
                {
                    int index = dataModel.ShowNameBar.IndexOf("(");
                    if (index > 0)
                    {
                        string? _deviceName = dataModel.ShowNameBar.Substring(0, index);
                        if (!string.IsNullOrEmpty(_deviceName))
                        {
                            deviceName = _deviceName;
                        }
                    }
                }
                catch (Exception) { }

                // Separate windows show the name bar and hostFrame pages show the name title,
                // which is why IsShowNameBar and IsShowNameTitle are opposites.
                var hostPageHolder = new HostDeviceViewModel
                {
                    DeviceId = dataModel.DeviceId,
                    Name = deviceName,
                    Number = dataModel.MarkNo,
                    oriWidth = dataModel.WMWith,
                    ortHeight = dataModel.WMHeight,
                    VideoWidth = UIMasterControl.Instance.getDeviceHostWidth(dataModel.Width, dataModel.Height),
                    VideoHeight = UIMasterControl.Instance.getDeviceHostHeight(dataModel.Width, dataModel.Height),
                    ConnectType = connectType,
                    ResolvingPower = resolvingPower,
                    HostButtonList = new ObservableCollection<HostButtonItem>(hostButtonItems),
                    IsShowNameBar = !isNewWindow,
                    IsShowNameTitle = isNewWindow,
                    ShowNameBar = deviceName,
                    IsShowButtonTask = PublicVar.Setting.isShowButtonTask == "1",
                };

                HostDevicePage hostPage = new HostDevicePage(hostPageHolder);

                if (!isNewWindow)
                {
                    // With isFollowMain "1", the window has no owner and offers a minimize button.
                    // Otherwise the main window owns it, so it stays above the main window, and
                    // the main window is activated again after Show.
                    bool isFollowMain = false;
                    if (!string.IsNullOrEmpty(PublicVar.Setting.isFollowMain) && PublicVar.Setting.isFollowMain == "1")
                    {
                        isFollowMain = true;
                    }
                    HostDeviceWindow newWindow = new HostDeviceWindow($"{hostPageHolder.Number}-{hostPageHolder.Name}", hostPage);
                    if (!isFollowMain)
                    {
                        newWindow.Owner = PublicVar.ThisWin;
                    } else
                    {
                        hostPage.titleBar.ShowMinimize = true;
                    }

                    // On close: the host rotation is reset when no host pages remain, the loading
                    // icon and IsHost are restored, and the window is closed unless it has already
                    // closed itself. The device stays selected only when singleControl is "1".
                    hostPage.CloseAction += () =>
                    {
                        if (PublicVar.HostDevicePageDic.Count == 0)
                        {
                            UIWindow.CurrentHostRotate = 0;
                        }

                        dataModel.Icon = ImageSourceHelper.GetDeviceLoading(dataModel.ConnectType == Model.ConnectType.USB);
                        dataModel.IsHost = false;

                        if (!newWindow.isClose)
                        {
                            newWindow.Close();
                        }

                        bool isSingle = false;
                        if (!string.IsNullOrEmpty(PublicVar.Setting.singleControl) && PublicVar.Setting.singleControl == "1")
                        {
                            isSingle = true;
                        }
                        if (!isSingle)
                        {
                            dataModel.IsSelected = false;
                        }
                    };

                    // Reset and rotate requests are forwarded to the window only while it is still
                    // open, so calls arriving after close are ignored.
                    hostPage.ResetAction += () =>
                    {
                        if (!newWindow.isClose)
                        {
                            newWindow.ResetSize();
                        }
                    };

                    hostPage.RotateAction += () =>
                    {
                        if (!newWindow.isClose)
                        {
                            newWindow.RotateAction();
                        }
                    };

                    newWindow.Show();
                    if (!isFollowMain)
                    {
                        PublicVar.ThisWin.Activate();
                    }
                }
                else
                {
                    // Embedded mode: hostFrame is shown, and on close it is hidden and navigated
                    // to null, dropping the page instead of keeping it in the frame.
                    hostFrame.Visibility = Visibility.Visible;
                    hostPage.CloseAction += () =>
                    {
                        if (PublicVar.HostDevicePageDic.Count == 0)
                        {
                            UIWindow.CurrentHostRotate = 0;
                        }

                        dataModel.Icon = ImageSourceHelper.GetDeviceLoading(dataModel.ConnectType == Model.ConnectType.USB);
                        dataModel.IsHost = false;

                        hostFrame.Visibility = Visibility.Collapsed;
                        hostFrame.Navigate(null);

                        bool isSingle = false;
                        if (!string.IsNullOrEmpty(PublicVar.Setting.singleControl) && PublicVar.Setting.singleControl == "1")
                        {
                            isSingle = true;
                        }
                        if (!isSingle)
                        {
                            dataModel.IsSelected = false;
                        }
                    };
                    hostFrame.Navigate(hostPage);
                }
            }
            catch (Exception ex)
            {
                // Any failure while opening the host view is shown to the user and logged instead
                // of being thrown to the click handler.
                PublicVar.ShowMeg(ex.Message);
                FlashLogger.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Builds the three toolbar lists lazily; only lists that are still null are rebuilt, so
        /// ReInitHostButtonItems nulls all three first. The task list comes from the
        /// hostTaskbarList setting, with defaultHots used when the setting is empty or the parse
        /// throws. A custom button at sort 999 always comes last.
        /// </summary>
        public void InitHostButtonItems()
        {

            if (hostButtonItemsDefault == null || hostButtonItemsMax == null || hostButtonItemsMin == null)
            {
                List<HostTaskbarList>? hostTasks;
                if (!string.IsNullOrEmpty(PublicVar.Setting.hostTaskbarList))
                {
                    try
                    {
                        hostTasks = JsonHelper.ToObject<List<HostTaskbarList>>(PublicVar.Setting.hostTaskbarList);
                    }
                    catch (Exception)
                    {
                        hostTasks = defaultHots.ToList();
                    }
                }
                else
                {
                    hostTasks = defaultHots.ToList();
                }
                hostTasks.Add(new HostTaskbarList() { isActive = true, name = "custom", sort = 999 });
                if (hostButtonItemsDefault == null)
                {
                    hostButtonItemsDefault = InitHostButtons(hostTasks);
                }

                if (hostButtonItemsMax == null)
                {
                    // ToList gives max and min their own lists, so the extra entries appended to
                    // one never show up in the other or in the default list.
                    List<HostTaskbarList> max_list = hostTasks.ToList();
                    max_list.Add(new HostTaskbarList() { name = "mapkeyboard", isActive = true, sort = 996 });
                    max_list.Add(new HostTaskbarList() { name = "maximized", isActive = true, sort = 997 });
                    hostButtonItemsMax = InitHostButtons(max_list);
                }

                if (hostButtonItemsMin == null)
                {
                    List<HostTaskbarList> min_list = hostTasks.ToList();

                    min_list.Add(new HostTaskbarList() { name = "mapkeyboard", isActive = true, sort = 996 });
                    min_list.Add(new HostTaskbarList() { name = "normal", isActive = true, sort = 998 });
                    hostButtonItemsMin = InitHostButtons(min_list);
                }
            }
        }

        /// <summary>
        /// Rebuilds all toolbar lists from the current settings and pushes new collections to every
        /// open host page. Full-screen pages get the min list, and the rest get the default or max
        /// list depending on the display mode, matching the choice in StartHost. The screen on/off
        /// button is then set again per device from StopScreenDic.
        /// </summary>
        public void ReInitHostButtonItems()
        {
            hostButtonItemsDefault = null;
            hostButtonItemsMax = null;
            hostButtonItemsMin = null;
            InitHostButtonItems();
            // Display mode "0" is the hostFrame mode, which StartHost pairs with
            // hostButtonItemsDefault; the variable name does not change that.
            bool isMaximized = PublicVar.Setting.host_display_mode == "0";
            foreach (var item in PublicVar.HostDevicePageDic)
            {
                if (item.Value.ViewModel.CurrentIsFull)
                {
                    item.Value.ViewModel.HostButtonList = new ObservableCollection<HostButtonItem>(hostButtonItemsMin);
                }
                else
                {
                    item.Value.ViewModel.HostButtonList = new ObservableCollection<HostButtonItem>(isMaximized ? hostButtonItemsDefault : hostButtonItemsMax);
                }
                try
                {
                    HostButtonItem? hostButton = item.Value.ViewModel.HostButtonList.FirstOrDefault(x => x.HostBasisOperate == HostBasisOperateType.ScreenDims);
                    if (hostButton != null)
                    {
                        if (UIMasterControl.StopScreenDic.ContainsKey(item.Key))
                        {
                            hostButton.Icon = "BrightnessHigh24";
                            hostButton.Lable = MultiLanguageForXAML.LanService.Get("settingDialog.screenOn");
                        }
                        else
                        {
                            hostButton.Icon = "WeatherMoon24";
                            hostButton.Lable = MultiLanguageForXAML.LanService.Get("settingDialog.screenOff");
                        }
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Turns task entries into toolbar buttons in ascending sort order; OrderBy is stable, so
        /// entries with equal sort keep their list order. Entries with an empty name or isActive
        /// false are dropped. A name SwitchLabel does not know still becomes a button, with
        /// operation Empty and null label and icon.
        /// </summary>
        private List<HostButtonItem> InitHostButtons(List<HostTaskbarList> hostTasks)
        {

            List<HostButtonItem> hostButtons = new List<HostButtonItem>();

            foreach (var hostTask in hostTasks.OrderBy(x => x.sort))
            {
                if (!string.IsNullOrEmpty(hostTask.name) && hostTask.isActive)
                {
                    string? path = null;
                    bool isImg = false;
                    string? img = null;
                    string? lable = null;
                    HostBasisOperateType hostBasisOperate = HostBasisOperateType.Empty;

                    SwitchLabel(hostTask.name, ref path, ref hostBasisOperate, ref lable);

                    hostButtons.Add(new HostButtonItem
                    {
                        IsEnable = true,
                        Name = hostTask.name,
                        IsActive = hostTask.isActive,
                        HostBasisOperate = hostBasisOperate,
                        Lable = lable,
                        Icon = path,
                        IsImg = isImg,
                        Img = img
                    });
                }
            }

            return hostButtons;
        }

        /// <summary>
        /// Maps a task name to its operation, localized label and icon symbol name. An unknown name
        /// matches no case and leaves all three ref values as the caller passed them.
        /// </summary>
        public void SwitchLabel(string name, ref string iconPath, ref HostBasisOperateType hostBasisOperate, ref string label)
        {
            switch (name)
            {
                case "home":
                    hostBasisOperate = HostBasisOperateType.Home;
                    label = MultiLanguageForXAML.LanService.Get("mainDevice.taskbar.home");
                    iconPath = "Home16";
                    break;

                case "back":
                    hostBasisOperate = HostBasisOperateType.Back;
                    label = MultiLanguageForXAML.LanService.Get("mainDevice.taskbar.back");
                    iconPath = "ArrowHookUpLeft16";
                    break;

                case "volumeUp":
                    hostBasisOperate = HostBasisOperateType.VolumeAdd;
                    label = MultiLanguageForXAML.LanService.Get("mainDevice.taskbar.volumeUp");
                    iconPath = "Speaker248";
                    break;

                case "volumeDown":
                    hostBasisOperate = HostBasisOperateType.VolumeReduce;
                    label = MultiLanguageForXAML.LanService.Get("mainDevice.taskbar.volumeDown");
                    iconPath = "Speaker116";
                    break;

                case "appOverview":
                    hostBasisOperate = HostBasisOperateType.RecentTasks;
                    label = MultiLanguageForXAML.LanService.Get("mainDevice.taskbar.task");
                    iconPath = "Navigation16";
                    break;

                case "swipeUp":
                    hostBasisOperate = HostBasisOperateType.UpSlide;
                    label = MultiLanguageForXAML.LanService.Get("mainDevice.taskbar.swipeUp");
                    iconPath = "ArrowUp16";
                    break;

                case "swipeDown":
                    hostBasisOperate = HostBasisOperateType.DownSlide;
                    label = MultiLanguageForXAML.LanService.Get("mainDevice.taskbar.swipeDown");
                    iconPath = "ArrowDown16";
                    break;

                case "swipeLeft":
                    hostBasisOperate = HostBasisOperateType.LeftSlide;
                    label = MultiLanguageForXAML.LanService.Get("mainDevice.taskbar.swipeLeft");
                    iconPath = "ArrowLeft16";
                    break;

                case "swipeRight":
                    hostBasisOperate = HostBasisOperateType.RightSlide;
                    label = MultiLanguageForXAML.LanService.Get("mainDevice.taskbar.swipeRight");
                    iconPath = "ArrowRight16";
                    break;

                case "restart":
                    hostBasisOperate = HostBasisOperateType.Restart;
                    label = MultiLanguageForXAML.LanService.Get("global.reboot");
                    iconPath = "ArrowCounterclockwise16";
                    break;

                case "screenDims":
                    hostBasisOperate = HostBasisOperateType.ScreenDims;
                    label = MultiLanguageForXAML.LanService.Get("settingDialog.screenOff");
                    iconPath = "WeatherMoon24";
                    break;

                // shutdown has a mapping here even though defaultHots has no such entry; it only
                // appears if the saved task list contains it.
                case "shutdown":
                    hostBasisOperate = HostBasisOperateType.ShutDown;
                    label = MultiLanguageForXAML.LanService.Get("global.shutDown");
                    iconPath = "PhoneDismiss20";
                    break;

                case "wallpaper":
                    hostBasisOperate = HostBasisOperateType.Wallpaper;
                    label = MultiLanguageForXAML.LanService.Get("mainDevice.taskbar.wallpaper");
                    iconPath = "Wallpaper20";
                    break;

                case "getText":
                    hostBasisOperate = HostBasisOperateType.GetClipboard;
                    label = MultiLanguageForXAML.LanService.Get("mainDevice.taskbar.acquire.tip");
                    iconPath = "ClipboardArrowRight20";
                    break;

                case "setText":
                    hostBasisOperate = HostBasisOperateType.SetClipboard;
                    label = MultiLanguageForXAML.LanService.Get("mainDevice.taskbar.acquire.settip");
                    iconPath = "DesktopArrowRight20";
                    break;

                case "inputBox":
                    hostBasisOperate = HostBasisOperateType.Keyboard;
                    label = MultiLanguageForXAML.LanService.Get("mainDevice.taskbar.keyboard");
                    iconPath = "Keyboard20";
                    break;

                case "rotate":
                    hostBasisOperate = HostBasisOperateType.Rotate;
                    label = MultiLanguageForXAML.LanService.Get("mainDevice.taskbar.rotation");
                    iconPath = "ArrowRotateClockwise20";
                    break;

                case "upload":
                    hostBasisOperate = HostBasisOperateType.Upload;
                    label = MultiLanguageForXAML.LanService.Get("mainDevice.taskbar.file");
                    iconPath = "DocumentArrowUp16";
                    break;

                case "apk":
                    hostBasisOperate = HostBasisOperateType.UploadApk;
                    label = MultiLanguageForXAML.LanService.Get("mainDevice.taskbar.apk");
                    iconPath = "AppsAddIn20";
                    break;

                case "screenshot":
                    hostBasisOperate = HostBasisOperateType.Screenshot;
                    label = MultiLanguageForXAML.LanService.Get("screenshot.label");
                    iconPath = "Cut20";
                    break;

                case "lockScreen":
                    hostBasisOperate = HostBasisOperateType.LockScreen;
                    label = MultiLanguageForXAML.LanService.Get("sidebarToolbox.tool.lockScreen");
                    iconPath = "PhoneLock20";
                    break;

                case "adb":
                    hostBasisOperate = HostBasisOperateType.ADB;
                    label = MultiLanguageForXAML.LanService.Get("mainDevice.taskbar.adb");
                    iconPath = "KeyCommand20";
                    break;

                case "appManage":
                    hostBasisOperate = HostBasisOperateType.AppManage;
                    label = MultiLanguageForXAML.LanService.Get("appManage.Title");
                    iconPath = "AppFolder20";
                    break;

                case "changeInput":
                    hostBasisOperate = HostBasisOperateType.ChangeInput;
                    label = MultiLanguageForXAML.LanService.Get("system.changeInput.title");
                    iconPath = "StreamInputOutput20";
                    break;

                case "speechcraft":
                    hostBasisOperate = HostBasisOperateType.Speechcraft;
                    label = MultiLanguageForXAML.LanService.Get("system.speechcraft.title");
                    iconPath = "Chat24";
                    break;

                case "mapkeyboard":
                    hostBasisOperate = HostBasisOperateType.MapKeyboard;
                    label = MultiLanguageForXAML.LanService.Get("system.mapkeyboard");
                    iconPath = "DesktopKeyboard24";
                    break;

                case "maximized":
                    hostBasisOperate = HostBasisOperateType.Maximized;
                    label = MultiLanguageForXAML.LanService.Get("system.maximized");
                    iconPath = "FullScreenMaximize24";
                    break;

                case "normal":
                    hostBasisOperate = HostBasisOperateType.Normal;
                    label = MultiLanguageForXAML.LanService.Get("system.normal");
                    iconPath = "FullScreenMinimize24";
                    break;

                case "custom":
                    hostBasisOperate = HostBasisOperateType.Custom;
                    label = MultiLanguageForXAML.LanService.Get("system.custom");
                    iconPath = "MoreCircle32";
                    break;

                case "uohostdevice":
                    hostBasisOperate = HostBasisOperateType.UoHostDevice;
                    label = MultiLanguageForXAML.LanService.Get("system.uoHostDevice");
                    iconPath = "ArrowExportRtl24";
                    break;

                case "nexthostdevice":
                    hostBasisOperate = HostBasisOperateType.NextHostDevice;
                    label = MultiLanguageForXAML.LanService.Get("system.nextHostDevice");
                    iconPath = "ArrowExportLtr24";
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// 显示镜像小窗 切换控制主机 大窗口
        /// </summary>
        /// <param name="startDeviceId"></param>
        /// <param name="isClose"></param>
        public void ChangeHost(string? startDeviceId, bool isClose = true)
        {
            if (!string.IsNullOrEmpty(startDeviceId))
            {
                if (isClose)
                {
                    foreach (HostDevicePage hostDevicePage in PublicVar.HostDevicePageDic.Values)
                    {
                        hostDevicePage.Close(true);
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(lastStartDeviceId) && PublicVar.HostDevicePageDic.Count > 1)
                    {
                        foreach (var item in PublicVar.HostDevicePageDic)
                        {
                            if (item.Key == lastStartDeviceId)
                            {
                                item.Value.Close(true);
                            }
                        }
                    }
                }

                // If the id is not in DeviceList, nothing is started and lastStartDeviceId keeps
                // its old value, even though pages may already have been closed above.
                DeviceItem? dataModel = ViewModel.DeviceList
                       .FirstOrDefault(x => x.DeviceId == startDeviceId);

                if (dataModel != null)
                {
                    StartHost(dataModel);
                    lastStartDeviceId = startDeviceId;
                }
            }
        }

        /// <summary>
        /// Static, so it is shared by every DevicePage instance; it records the id most recently
        /// started through ChangeHost.
        /// </summary>
        private static string lastStartDeviceId;

        /// <summary>
        /// 按方向切换主控设备，或选中/取消选中相邻设备
        /// </summary>
        /// <param name="switchtype">0左 1上 2右 3下</param>
        public void SwitchHost(int switchtype, bool isSelectDevice = false, bool isCancenSelectDeivce = false)
        {
            try
            {
                if (PublicVar.DevicePage != null)
                {
                    string? hostid = null;
                    bool isOne = false;
                    // Selection mode starts from DeviceItem.LastSelectDeviceid when that tile is
                    // on screen. Otherwise it takes the first on-screen device in list order, and
                    // in that case it only selects or deselects that device and stops.
                    if (isSelectDevice | isCancenSelectDeivce)
                    {
                        if (!string.IsNullOrEmpty(DeviceItem.LastSelectDeviceid) && disPlaySizeInfo.ContainsKey(DeviceItem.LastSelectDeviceid))
                        {
                            hostid = DeviceItem.LastSelectDeviceid;
                            // When the last selected device is the only tile on screen there is no
                            // neighbour, so the method only changes that device's selection and
                            // returns.
                            if (disPlaySizeInfo.Count == 1)
                            {
                                isOne = true;
                            }
                        }
                        else if (disPlaySizeInfo.Count != 0)
                        {
                            foreach (DeviceItem deviceItem in PublicVar.DevicePage.ViewModel.DeviceList)
                            {
                                if (disPlaySizeInfo.ContainsKey(deviceItem.DeviceId))
                                {
                                    hostid = deviceItem.DeviceId;
                                    isOne = true;
                                    break;
                                }
                            }
                        }
                    }
                    else if (PublicVar.HostDevicePageDic.Count > 0)
                    {
                        // Host mode starts from the last entry HostDevicePageDic enumerates; the
                        // enumeration order of a ConcurrentDictionary is not specified.
                        hostid = PublicVar.HostDevicePageDic.LastOrDefault().Key;
                    }

                    if (!string.IsNullOrEmpty(hostid))
                    {
                        if (isOne)
                        {
                            if (isSelectDevice)
                            {
                                DeviceItem? selectitem = PublicVar.DevicePage.ViewModel.DeviceList.FirstOrDefault(x => x.DeviceId == hostid);
                                if (selectitem != null)
                                {
                                    selectitem.IsSelected = true;
                                }
                            }
                            else if (isCancenSelectDeivce)
                            {
                                DeviceItem? selectitem = PublicVar.DevicePage.ViewModel.DeviceList.FirstOrDefault(x => x.DeviceId == hostid);
                                if (selectitem != null)
                                {
                                    selectitem.IsSelected = false;
                                }
                            }
                            return;
                        }
                        if (disPlaySizeInfo.Count > 1)
                        {
                            if (disPlaySizeInfo.TryGetValue(hostid, out SmallSizeInfo? hostxy))
                            {
                                string endDeviceId = null;

                                double width = 0;
                                double height = 0;
                                var disPlaySizeInfoArray = disPlaySizeInfo.Values.ToList();

                                // Pitch estimate: with tiles at x 0, 184 and 368 in one row and a
                                // second row at y 224, the smallest non-zero X gap is 184 and the
                                // smallest Y gap is 224.
                                for (int i = 1; i < disPlaySizeInfoArray.Count; i++)
                                {
                                    double width_ = Math.Abs(disPlaySizeInfoArray[i].x - disPlaySizeInfoArray[i - 1].x);

                                    if (width_ > 0)
                                    {
                                        if (width == 0)
                                        {
                                            width = width_;
                                        }
                                        else
                                        {
                                            width = Math.Min(width_, width);
                                        }
                                    }

                                    var height_ = Math.Abs(disPlaySizeInfoArray[i].y - disPlaySizeInfoArray[i - 1].y);

                                    if (height_ > 0)
                                    {
                                        if (height == 0)
                                        {
                                            height = height_;
                                        }
                                        else
                                        {
                                            height = Math.Min(height_, height);
                                        }
                                    }
                                }

                                // A zero width means no two tiles differ in X (a single column),
                                // so left and right have no target; a zero height does the same
                                // for up and down.
                                if (width == 0)
                                {
                                    if (switchtype == 0 || switchtype == 2)
                                    {
                                        return;
                                    }
                                }
                                if (height == 0)
                                {
                                    if (switchtype == 1 || switchtype == 3)
                                    {
                                        return;
                                    }
                                }

                                switch (switchtype)
                                {
                                    //左
                                    case 0:
                                        // With pitch 184 and the start tile at (184,0), left looks
                                        // for a tile whose floored X is within 2 of 0 and whose
                                        // floored Y is within 2 of 0.
                                        endDeviceId = disPlaySizeInfo.FirstOrDefault(x => Math.Abs(Math.Floor(x.Value.x) - Math.Floor(hostxy.x - width)) <= 2 && Math.Abs(Math.Floor(x.Value.y) - Math.Floor(hostxy.y)) <= 2).Key;

                                        break;
                                    //上
                                    case 1:
                                        endDeviceId = disPlaySizeInfo.FirstOrDefault(x => Math.Abs(Math.Floor(x.Value.x) - Math.Floor(hostxy.x)) <= 2 && Math.Abs(Math.Floor(x.Value.y) - Math.Floor(hostxy.y - height)) <= 2).Key;
                                        break;
                                    //右
                                    case 2:
                                        endDeviceId = disPlaySizeInfo.FirstOrDefault(x => Math.Abs(Math.Floor(x.Value.x) - Math.Floor(hostxy.x + width)) <= 2 && Math.Abs(Math.Floor(x.Value.y) - hostxy.y) <= 2).Key;
                                        break;
                                    //下
                                    case 3:
                                        endDeviceId = disPlaySizeInfo.FirstOrDefault(x => Math.Abs(Math.Floor(x.Value.x) - Math.Floor(hostxy.x)) <= 2 && Math.Abs(x.Value.y - Math.Floor(hostxy.y + height)) <= 2).Key;
                                        break;
                                    default:
                                        break;
                                }

                                if (!string.IsNullOrEmpty(endDeviceId))
                                {
                                    if (isSelectDevice)
                                    {
                                        DeviceItem? selectitem = PublicVar.DevicePage.ViewModel.DeviceList.FirstOrDefault(x => x.DeviceId == endDeviceId);
                                        if (selectitem != null)
                                        {
                                            selectitem.IsSelected = true;
                                        }
                                    }
                                    else if (isCancenSelectDeivce)
                                    {
                                        DeviceItem? selectitem = PublicVar.DevicePage.ViewModel.DeviceList.FirstOrDefault(x => x.DeviceId == endDeviceId);
                                        if (selectitem != null)
                                        {
                                            selectitem.IsSelected = false;
                                        }
                                    }
                                    else
                                    {
                                        // Mode "2" closes only the page of the last started
                                        // device, so other open pages stay; other modes close all
                                        // pages first.
                                        bool isClose = true;
                                        if (PublicVar.Setting.host_display_mode == "2")
                                        {
                                            isClose = false;
                                        }

                                        ChangeHost(endDeviceId, isClose);
                                    }
                                    // Keyboard focus goes back to the main window once a target
                                    // has been handled.
                                    PublicVar.ThisWin.Focus();
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Public static flag set to true at the start of SwitchHost(bool).
        /// </summary>
        public static bool isSwitchHost = false;

        /// <summary>
        /// 切换到上一个或下一个设备
        /// </summary>
        /// <param name="isNext"></param>
        public void SwitchHost(bool isNext)
        {
            try
            {
                isSwitchHost = true;
                if (PublicVar.HostDevicePageDic.Count > 0 && PublicVar.DevicePage != null)
                {
                    var item = PublicVar.HostDevicePageDic.LastOrDefault();

                    string hostid = item.Key;
                    string preDeviceId = null;
                    string endDeviceId = null;
                    bool foundHost = false;
                    foreach (DeviceItem deviceItem in PublicVar.DevicePage.ViewModel.DeviceList)
                    {
                        if (isNext && foundHost && deviceItem.IsVisible && !deviceItem.IsHide && !deviceItem.IsDisConnect)
                        {
                            endDeviceId = deviceItem.DeviceId;
                            break;
                        }
                        if (deviceItem.DeviceId == hostid)
                        {
                            foundHost = true;
                            if (isNext)
                            {
                                continue;
                            }
                            else
                            {
                                endDeviceId = preDeviceId;
                                break;
                            }
                        }
                        // preDeviceId is updated only after the host check, so when the host is
                        // found it holds the nearest eligible device before it.
                        if (deviceItem.IsVisible && !deviceItem.IsHide && !deviceItem.IsDisConnect)
                        {
                            preDeviceId = deviceItem.DeviceId;
                        }
                    }

                    if (!string.IsNullOrEmpty(endDeviceId))
                    {
                        bool isClose = true;
                        if (PublicVar.Setting.host_display_mode == "2")
                        {
                            isClose = false;
                        }

                        ChangeHost(endDeviceId, isClose);
                        PublicVar.ThisWin.Focus();
                    }
                }
                else if (PublicVar.DevicePage != null && PublicVar.DevicePage.ViewModel.DeviceList.Count > 0)
                {
                    foreach (DeviceItem deviceItem in PublicVar.DevicePage.ViewModel.DeviceList)
                    {
                        if (deviceItem.IsVisible && !deviceItem.IsHide && !deviceItem.IsDisConnect)
                        {
                            bool isClose = true;
                            if (PublicVar.Setting.host_display_mode == "2")
                            {
                                isClose = false;
                            }

                            ChangeHost(deviceItem.DeviceId, isClose);
                            PublicVar.ThisWin.Focus();
                            break;
                        }
                    }
                }
            }
            catch (Exception) { }
        }
        #endregion

        #region 闪光提醒
        /// <summary>
        /// 闪光指定设备
        /// </summary>
        /// <param name="deviceid"></param>
        public async void StartFlashing(string deviceid)
        {
            foreach (var item in listbox.Items)
            {
                var listBoxItem = (ListBoxItem)listbox.ItemContainerGenerator.ContainerFromItem(item);
                if (listBoxItem != null)
                {
                    DeviceItem dataModel = (DeviceItem)listBoxItem.DataContext;
                    if (dataModel.DeviceId == deviceid)
                    {
                        listbox.ScrollIntoView(item);
                        for (int i = 0; i < 6; i++)
                        {
                            dataModel.IsAnimation = true;
                            await Task.Delay(500);
                            dataModel.IsAnimation = false;
                        }
                        break;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// 增加鼠标事件
        /// </summary>
        public void AddSmallControl()
        {
            ViewModel.IsShowContextMenu = false;
            gridALL.PreviewMouseLeftButtonDown += Image_MouseLeftButtonDown;
            gridALL.PreviewMouseLeftButtonUp += Image_MouseLeftButtonUp;
            gridALL.PreviewMouseMove += Image_MouseMove;
            gridALL.PreviewMouseWheel += Image_MouseWheel;
            gridALL.MouseLeave += Image_MouseLeave;
            gridALL.PreviewMouseRightButtonDown += Image_MouseRightButtonDown;
        }

        /// <summary>
        /// 移除鼠标事件
        /// </summary>
        public void RemoveSmallControl()
        {
            ViewModel.IsShowContextMenu = true;
            gridALL.PreviewMouseLeftButtonDown -= Image_MouseLeftButtonDown;
            gridALL.PreviewMouseLeftButtonUp -= Image_MouseLeftButtonUp;
            gridALL.PreviewMouseMove -= Image_MouseMove;
            gridALL.PreviewMouseWheel -= Image_MouseWheel;
            gridALL.MouseLeave -= Image_MouseLeave;
            gridALL.PreviewMouseRightButtonDown -= Image_MouseRightButtonDown;
        }

        /// <summary>
        /// True from a left press on a tile until release or mouse leave; Image_MouseMove sends
        /// moves only while it is set.
        /// </summary>
        private bool isMouseDown;

        /// <summary>
        /// 被点击的缩略图的位置属性
        /// </summary>
        private SmallSizeInfo currentSizeInfo;

        private DateTime lastClickTime;

        const int DoubleClickTime = 500;
        const double radius = 20.0;
        private System.Windows.Point lastClickPosition;
        /// <summary>
        /// Last normalized, already-rotated coordinates sent by a move; Up reuses them when
        /// released past the tile's right or bottom edge, and Leave always uses them.
        /// </summary>
        private float lastMoveX;

        private float lastMoveY;

        /// <summary>
        /// Sends a pointer-down to the devices under the click. It finds the tile under the point,
        /// ignores devices with an open host page, tells the main window which device is active,
        /// normalizes the point to 0..1 inside the tile, and corrects it for rotation. A tile at
        /// (200,50) sized 180x320 clicked at (290,210) gives x 0.5 and y 0.5.
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Point currentPoint = e.GetPosition(sender as Grid);

            // 在这里处理缩略图上的左键按下事件
            currentSizeInfo = disPlaySizeInfo.Values.FirstOrDefault(info => currentPoint.X >= info.x && currentPoint.X <= (info.x + info.width) && currentPoint.Y >= info.y && currentPoint.Y <= (info.y + info.height));
            if (currentSizeInfo == null)
            {
                return;
            }

            DateTime currentTime = DateTime.Now;//获取当前时间
            if (PublicVar.HostDevicePageDic.ContainsKey(currentSizeInfo.deviceId))
            {
                // For a device with an open host page, currentSizeInfo is cleared, so the
                // following Up, Move and Leave handlers do nothing for this click.
                lastClickTime = currentTime;
                currentSizeInfo = null;
                return;
            }

            lastClickPosition = currentPoint;
            lastClickTime = currentTime;
            isMouseDown = true;

            PublicVar.ThisWin.ActiveContro(currentSizeInfo.deviceId, currentPoint);

            double x = (currentPoint.X - currentSizeInfo.x) / currentSizeInfo.width;
            double y = (currentPoint.Y - currentSizeInfo.y) / currentSizeInfo.height;

            int rotate;
            int o = UIWindow.CurrentSmallRotate;
            if (UIMasterControl.Instance.getDeviceIsHor(currentSizeInfo.deviceId))
            {
                // For a horizontal device, the small rotation o is remapped: o 0 gives 1, 1 gives
                // 4, 2 gives 3, and 3 gives 2. Rotation 4 matches no case below, so the
                // coordinates pass through unchanged.
                rotate = (4 - o) > 3 ? 1 : (5 - o);
            }
            else
            {
                rotate = o;
            }

            #region 强制旋转

            // Rotation mapping: case 1 sends (x,y) to (y,1-x), case 2 to (1-x,1-y), and case 3 to
            // (1-y,x). For (0.2,0.7) these give (0.7,0.8), (0.8,0.3) and (0.3,0.2).
            switch (rotate)
            {
                case 1:

                    double _a = 1 - x;
                    x = y;
                    y = _a;
                    break;

                case 2:

                    x = 1 - x;
                    y = 1 - y;
                    break;

                case 3:

                    double _c = x;
                    x = 1 - y;
                    y = _c;
                    break;
            }

            #endregion 强制旋转

            List<string> cIds = PublicVar.DevicePage.ViewModel.SelectedDeviceIds;
            if (PublicVar.ThisWin.ViewModel.IsBathSync)
            {
                if (!PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Contains(currentSizeInfo.deviceId))
                {
                    cIds = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Concat(new List<string> { currentSizeInfo.deviceId }).ToList();
                }
            }
            else
            {
                cIds = new List<string> { currentSizeInfo.deviceId };
            }

            // Uses the same targeting rule as the button handlers: in batch sync mode, the
            // selected devices plus this device.
            UIMasterControl.Instance.bathPointerEvent2(cIds, Model.PointerEventType.DOWN, (float)x, (float)y, 0, 0, false);
            e.Handled = true;
        }

        /// <summary>
        /// Sends a pointer-up for the pressed tile. A release past the right or bottom edge (x or y
        /// above 1, for example 1.2) is replaced by the last move position. Because that position
        /// was already rotated, rotation is forced to 0 so it is not rotated twice.
        /// </summary>
        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (currentSizeInfo == null)
            {
                return;
            }
            isMouseDown = false;

            System.Windows.Point point = e.GetPosition(sender as Grid);
            double x = (point.X - currentSizeInfo.x) / currentSizeInfo.width;
            double y = (point.Y - currentSizeInfo.y) / currentSizeInfo.height;

            bool useLastMove = false;
            if (x > 1 || y > 1)
            {
                x = lastMoveX;
                y = lastMoveY;
                useLastMove = true;
            }

            int rotate;
            int ro = UIWindow.CurrentSmallRotate;
            if (UIMasterControl.Instance.getDeviceIsHor(currentSizeInfo.deviceId))
            {
                rotate = (4 - ro) > 3 ? 1 : (5 - ro);
            }
            else
            {
                rotate = ro;
            }
            if (useLastMove)
            {
                rotate = 0;
            }

            switch (rotate)
            {
                case 1:

                    double _a = 1 - x;
                    x = y;
                    y = _a;
                    break;

                case 2:

                    x = 1 - x;
                    y = 1 - y;
                    break;

                case 3:

                    double _c = x;
                    x = 1 - y;
                    y = _c;
                    break;
            }

            List<string> cIds = PublicVar.DevicePage.ViewModel.SelectedDeviceIds;
            if (PublicVar.ThisWin.ViewModel.IsBathSync)
            {
                if (!PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Contains(currentSizeInfo.deviceId))
                {
                    cIds = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Concat(new List<string> { currentSizeInfo.deviceId }).ToList();
                }
            }
            else
            {
                cIds = new List<string> { currentSizeInfo.deviceId };
            }

            UIMasterControl.Instance.bathPointerEvent2(cIds, Model.PointerEventType.Up, (float)x, (float)y, 0, 0, false);
        }

        /// <summary>
        /// 鼠标移动事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Image_MouseMove(object sender, MouseEventArgs e)
        {
            if (isMouseDown)
            {
                if (currentSizeInfo == null)
                {
                    return;
                }

                System.Windows.Point point = e.GetPosition(sender as Grid);
                double x = (point.X - currentSizeInfo.x) / currentSizeInfo.width;
                double y = (point.Y - currentSizeInfo.y) / currentSizeInfo.height;

                if (x > 1 || y > 1)
                {
                    return;
                }

                int rotate;
                int o = UIWindow.CurrentSmallRotate;
                if (UIMasterControl.Instance.getDeviceIsHor(currentSizeInfo.deviceId))
                {
                    rotate = (4 - o) > 3 ? 1 : (5 - o);
                }
                else
                {
                    rotate = o;
                }

                switch (rotate)
                {
                    case 1:

                        double _a = 1 - x;
                        x = y;
                        y = _a;
                        break;

                    case 2:

                        x = 1 - x;
                        y = 1 - y;
                        break;

                    case 3:

                        double _c = x;
                        x = 1 - y;
                        y = _c;
                        break;
                }

                lastMoveX = (float)x;
                lastMoveY = (float)y;

                List<string> cIds = PublicVar.DevicePage.ViewModel.SelectedDeviceIds;
                if (PublicVar.ThisWin.ViewModel.IsBathSync)
                {
                    if (!PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Contains(currentSizeInfo.deviceId))
                    {
                        cIds = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Concat(new List<string> { currentSizeInfo.deviceId }).ToList();
                    }
                }
                else
                {
                    cIds = new List<string> { currentSizeInfo.deviceId };
                }

                UIMasterControl.Instance.bathPointerEvent2(cIds, Model.PointerEventType.Move, lastMoveX, lastMoveY, 0, 0, false);
            }
        }

        /// <summary>
        /// Sends a pointer-up at the last move position when the mouse leaves the grid, ending a
        /// press that was dragged off. The check is on currentSizeInfo, not isMouseDown, and
        /// currentSizeInfo stays set after a release.
        /// </summary>
        private void Image_MouseLeave(object sender, MouseEventArgs e)
        {
            if (currentSizeInfo == null)
            {
                return;
            }
            isMouseDown = false;

            List<string> cIds = PublicVar.DevicePage.ViewModel.SelectedDeviceIds;
            if (PublicVar.ThisWin.ViewModel.IsBathSync)
            {
                if (!PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Contains(currentSizeInfo.deviceId))
                {
                    cIds = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Concat(new List<string> { currentSizeInfo.deviceId }).ToList();
                }
            }
            else
            {
                cIds = new List<string> { currentSizeInfo.deviceId };
            }

            UIMasterControl.Instance.bathPointerEvent2(cIds, Model.PointerEventType.Up, lastMoveX, lastMoveY, 0, 0, false);
        }

        /// <summary>
        /// With Ctrl held, the wheel is sent to the device under the pointer as WheelUp for a
        /// positive Delta and WheelDown otherwise, including a Delta of 0. Without Ctrl nothing is
        /// sent. e.Handled is never set here.
        /// </summary>
        private void Image_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            int flag = e.Delta;

            System.Windows.Point point = e.GetPosition(sender as Grid);

            var info = disPlaySizeInfo.Values.FirstOrDefault(info => point.X >= info.x && point.X <= (info.x + info.width) && point.Y >= info.y && point.Y <= (info.y + info.height));
            if (info == null)
            {
                return;
            }

            double x = (point.X - info.x) / info.width;
            double y = (point.Y - info.y) / info.height;

            int rotate;
            int o = UIWindow.CurrentSmallRotate;
            if (UIMasterControl.Instance.getDeviceIsHor(info.deviceId))
            {
                rotate = (4 - o) > 3 ? 1 : (5 - o);
            }
            else
            {
                rotate = o;
            }

            #region 强制旋转

            switch (rotate)
            {
                case 1:

                    double _a = 1 - x;
                    x = y;
                    y = _a;
                    break;

                case 2:

                    x = 1 - x;
                    y = 1 - y;
                    break;

                case 3:

                    double _c = x;
                    x = 1 - y;
                    y = _c;
                    break;
            }

            #endregion 强制旋转

            List<string> cIds = PublicVar.DevicePage.ViewModel.SelectedDeviceIds;
            if (PublicVar.ThisWin.ViewModel.IsBathSync)
            {
                if (!PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Contains(info.deviceId))
                {
                    cIds = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Concat(new List<string> { info.deviceId }).ToList();
                }
            }
            else
            {
                cIds = new List<string> { info.deviceId };
            }

            bool isShow = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            if (flag > 0)
            {
                if (isShow)
                {
                    UIMasterControl.Instance.bathPointerEvent2(cIds, Model.PointerEventType.WheelUp, (float)x, (float)y, 0, 0, false);
                }
            }
            else
            {
                if (isShow)
                {
                    UIMasterControl.Instance.bathPointerEvent2(cIds, Model.PointerEventType.WheelDown, (float)x, (float)y, 0, 0, false);
                }
            }
        }

        /// <summary>
        /// 右键未落在缩略图上时放行右键菜单
        /// </summary>
        private bool passRight = false;

        private void Image_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Reset on every right press, so MyContextMenuEventHandler lets the menu open only
            // when this click missed every tile.
            passRight = false;
            System.Windows.Point point = e.GetPosition(sender as Grid);

            var info = disPlaySizeInfo.Values.FirstOrDefault(info => point.X >= info.x && point.X <= (info.x + info.width) && point.Y >= info.y && point.Y <= (info.y + info.height));

            if (info == null)
            {
                passRight = true;
                return;
            }
            // A tile whose device has an open host page gets no Back and the event is not handled,
            // so the right click goes on to its normal handling.
            if (PublicVar.HostDevicePageDic.ContainsKey(info.deviceId))
            {
                return;
            }

            List<string> cIds = PublicVar.DevicePage.ViewModel.SelectedDeviceIds;
            if (PublicVar.ThisWin.ViewModel.IsBathSync)
            {
                if (!PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Contains(info.deviceId))
                {
                    cIds = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Concat(new List<string> { info.deviceId }).ToList();
                }
            }
            else
            {
                cIds = new List<string> { info.deviceId };
            }

            // A right click on a tile sends Back to the targeted devices, using the same batch
            // sync rule as left clicks, and is marked handled.
            UIMasterControl.Instance.bathBasisOperate(cIds, Model.BasisOperateType.Back);

            e.Handled = true;
        }
    }
}
