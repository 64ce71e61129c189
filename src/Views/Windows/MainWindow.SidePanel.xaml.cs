/*
 * Side panel and toolbar handlers for the main window: starting and stopping screen recording
 * through UIWindow.Instance, toggling the device page between showing selected and unselected
 * devices, collapsing or pinning the group drawer, switching the theme and choosing a language
 * from a popup menu. Two fields drive the drawer: isHideLeft is the persisted pinned-or-collapsed
 * mode, and _isDrawerOpen is whether the panel is visible right now. In collapsed mode,
 * MainGrid_MouseMove reveals and hides the panel from pointer position without changing the mode.
 * The device filter handlers keep the two ViewModel show flags mutually exclusive and push the
 * result into PublicVar.DevicePage.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ValdeTec.Controls;
using ValdeTec.Models;
using ValdeTec.UIHandle;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using MultiLanguageForXAML;
using Wpf.Ui.Common;
using Wpf.Ui.Mvvm.Contracts;
using Image = System.Windows.Controls.Image;
using ScrollViewer = System.Windows.Controls.ScrollViewer;
using TextBlock = System.Windows.Controls.TextBlock;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;
using ValdeTec.Views.Pages;
using Size = System.Windows.Size;
using System.Windows.Input;
using System;
using System.Text.Json;
using Wpf.Ui.Appearance;
using Wpf.Ui.Controls;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using ProgressBar = System.Windows.Controls.ProgressBar;
using ListView = System.Windows.Controls.ListView;
using Grid = System.Windows.Controls.Grid;
using MenuItem = System.Windows.Controls.MenuItem;
using ContextMenu = System.Windows.Controls.ContextMenu;
using Control = System.Windows.Controls.Control;
using ListBoxItem = System.Windows.Controls.ListBoxItem;

namespace ValdeTec.Views.Windows;

public partial class MainWindow : INavigationWindow
{
    // 开始录屏
    private async void ScreenRecorder_Click(object sender, RoutedEventArgs e)
    {
        // Only a failed start gives feedback; any code other than Success shows the localized
        // failure message, and success is silent.
        if (UIWindow.Instance.startRecord().Code != UIResponseCode.Success)
        {
            // screenRecordingFail
            PublicVar.ShowMeg(LanService.Get("screenRecording.fail"));
        }
    }

    // 停止录屏
    private async void ScreenRecorderIng_Click(object sender, RoutedEventArgs e)
    {
        // Recording is stopped before the dialog, so the prompt appears after the file is
        // finalized rather than gating the stop.
        UIWindow.Instance.stopRecord();
        try
        {
            // 显示弹框
            // 录制成功，点击确认按钮打开存储目录，或关闭弹窗。
            var str = LanService.Get("stopScreenRecording.success");
            // The left button is relabelled "open directory" for this prompt only; after the
            // dialog returns, both button labels are set back to the shared confirm/cancel names
            // so later users of _dialogControl get the defaults.
            _dialogControl.ButtonLeftName = LanService.Get("global.openDirectory");
            var result = await _dialogControl.ShowAndWaitAsync(
                LanService.Get("sidebarBox.tab.setting.screenRecording"), str);
            _dialogControl.ButtonLeftName = LanService.Get("global.confirm");
            _dialogControl.ButtonRightName = LanService.Get("global.cancel");

            // The dialog is hidden explicitly after the labels are restored, whichever button
            // closed it.
            _dialogControl.Hide();

            // Only the left button opens the folder, and only when a save path is configured; an
            // empty or null path does nothing.
            if (result == Wpf.Ui.Controls.Interfaces.IDialogControl.ButtonPressed.Left)
            {
                if (!string.IsNullOrEmpty(PublicVar.Setting.screencap_save_path))
                {
                    UIWindow.Instance.openFilePath(PublicVar.Setting.screencap_save_path);
                }
            }
        }
        catch (Exception)
        {
            // ignored
        }
    }

    /// <summary>
    /// Clearing IsUIShowNoSelected before toggling keeps the two filters exclusive. Example: both
    /// false, click gives selected=true and unselected=false; a second click gives both false,
    /// which takes the else branch below.
    /// </summary>
    private void TbSelected_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        ViewModel.IsUIShowNoSelected = false;
        ViewModel.IsUIShowSelected = !ViewModel.IsUIShowSelected;
        // Labels are refreshed from the new flag values before the device list is rebuilt.
        UpdateTextStates();
        if (PublicVar.DevicePage != null)
        {
            // The device groups are rebuilt for the current group so the list reflects the new
            // filter.
            PublicVar.DevicePage.ViewModel.InitGroup(PublicVar.DevicePage.ViewModel.currentSelectGroupId);
        }

        // While either filter is active, the device page is made non-focusable and the drag-select
        // viewer in the list box template gets isOriDrop=true; with no filter both are reversed.
        if (ViewModel.IsUIShowNoSelected || ViewModel.IsUIShowSelected)
        {
            PublicVar.DevicePage.ViewModel.IsFocusable = false;
            var controlTemplate = PublicVar.DevicePage.listbox.Template;
            if (controlTemplate != null)
            {
                // The viewer is looked up by name inside the applied ListBox template, so it is
                // null until the template has been applied; that case is skipped.
                var dragSelectViewer =
                    controlTemplate.FindName("listBoxDragSelectViewer", PublicVar.DevicePage.listbox) as
                        ListBoxDragSelectViewer;
                if (dragSelectViewer != null)
                {
                    dragSelectViewer.isOriDrop = true;
                }
            }
        }
        else
        {
            PublicVar.DevicePage.ViewModel.IsFocusable = true;
            var controlTemplate = PublicVar.DevicePage.listbox.Template;
            if (controlTemplate != null)
            {
                var dragSelectViewer =
                    controlTemplate.FindName("listBoxDragSelectViewer", PublicVar.DevicePage.listbox) as
                        ListBoxDragSelectViewer;
                if (dragSelectViewer != null)
                {
                    dragSelectViewer.isOriDrop = false;
                }
            }
        }
    }

    /// <summary>
    /// Mirror of TbSelected_MouseLeftButtonDown with the roles swapped: IsUIShowSelected is cleared
    /// and IsUIShowNoSelected toggled, then the same rebuild and focus/drag updates follow.
    /// </summary>
    private void TbUnSelected_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        ViewModel.IsUIShowSelected = false;
        ViewModel.IsUIShowNoSelected = !ViewModel.IsUIShowNoSelected;
        UpdateTextStates();
        if (PublicVar.DevicePage != null)
        {
            PublicVar.DevicePage.ViewModel.InitGroup(PublicVar.DevicePage.ViewModel.currentSelectGroupId);
        }

        if (ViewModel.IsUIShowNoSelected || ViewModel.IsUIShowSelected)
        {
            PublicVar.DevicePage.ViewModel.IsFocusable = false;
            var controlTemplate = PublicVar.DevicePage.listbox.Template;
            if (controlTemplate != null)
            {
                var dragSelectViewer =
                    controlTemplate.FindName("listBoxDragSelectViewer", PublicVar.DevicePage.listbox) as
                        ListBoxDragSelectViewer;
                if (dragSelectViewer != null)
                {
                    dragSelectViewer.isOriDrop = true;
                }
            }
        }
        else
        {
            PublicVar.DevicePage.ViewModel.IsFocusable = true;
            var controlTemplate = PublicVar.DevicePage.listbox.Template;
            if (controlTemplate != null)
            {
                var dragSelectViewer =
                    controlTemplate.FindName("listBoxDragSelectViewer", PublicVar.DevicePage.listbox) as
                        ListBoxDragSelectViewer;
                if (dragSelectViewer != null)
                {
                    dragSelectViewer.isOriDrop = false;
                }
            }
        }
    }

    /// <summary>
    /// Each label reads its own flag, so the pair stays consistent with the ViewModel after either
    /// handler runs.
    /// </summary>
    public void UpdateTextStates()
    {
        if (ViewModel.IsUIShowSelected)
        {
            TbSelected.Text = LanService.Get("system.isUIShowSelected.select");
        }
        else
        {
            TbSelected.Text = LanService.Get("system.isUIShowSelected.unselect");
        }

        if (ViewModel.IsUIShowNoSelected)
        {
            TbUnSelected.Text = LanService.Get("system.isUIShowUnSelected.select");
        }
        else
        {
            TbUnSelected.Text = LanService.Get("system.isUIShowUnSelected.unselect");
        }
    }

    private void DeviceListWindow_Click(object sender, RoutedEventArgs e)
    {
        // Flips between Dark and Light through the theme service only; unlike
        // NavigationButtonTheme_OnClick, it writes no isDeepColor setting.
        _themeService.SetTheme(_themeService.GetTheme() == ThemeType.Dark ? ThemeType.Light : ThemeType.Dark);
    }

    private void ShowDrawerPanel_Click(object sender, RoutedEventArgs e)
    {
        // Toggles the pinned mode from the persisted flag, not from the visible state, so a panel
        // revealed by hovering still counts as collapsed here.
        if (isHideLeft)
        {
            OpenLeft();
        }
        else
        {
            HiddeLeft();
        }
    }

    private void HiddeLeftBtn_Click(object sender, RoutedEventArgs e)
    {
        HiddeLeft();
    }

    private void OpenLeftBtn_Click(object sender, RoutedEventArgs e)
    {
        OpenLeft();
    }

    /// <summary>
    /// Pins the drawer: shows it, persists isHideLeft="0" and sets the field, which disables hover
    /// auto-hide in MainGrid_MouseMove.
    /// </summary>
    private void OpenLeft()
    {
        ViewModel.ShowDrawerImg = SymbolRegular.ChevronRight24;
        AnimateDrawer(true);
        _isDrawerOpen = true;
        UIWindow.Instance.setSetting("isHideLeft", "0");
        isHideLeft = false;
        NaShowDrawerPanel.ToolTip = LanService.Get("setting.CollapseGrouping");
        // ChangeCardClor runs after the mode change so it sees the updated drawer state.
        ChangeCardClor();
        syiconOpen.Symbol = SymbolRegular.ChevronLeft24;
    }

    /// <summary>
    /// Collapses the drawer and persists isHideLeft="1", which hands visibility over to the hover
    /// logic in MainGrid_MouseMove.
    /// </summary>
    private void HiddeLeft()
    {
        ViewModel.ShowDrawerImg = SymbolRegular.PanelLeft24;
        AnimateDrawer(false);
        _isDrawerOpen = false;
        UIWindow.Instance.setSetting("isHideLeft", "1");
        isHideLeft = true;
        NaShowDrawerPanel.ToolTip = LanService.Get("setting.ExpandGrouping");
        ChangeCardClor();
        syiconOpen.Symbol = SymbolRegular.PanelLeft24;
    }

    /// <summary>
    /// 监听滑块的容器
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void MainGrid_MouseMove(object sender, MouseEventArgs e)
    {
        // Only acts in collapsed mode; it opens or closes the panel without touching isHideLeft or
        // the stored setting.
        if (isHideLeft)
        {
            // 鼠标位置
            var mousePosition = e.GetPosition(this);
            // 没打开时
            if (_isDrawerOpen == false)
            {
                // 判断菜单是放在左侧还是右侧
                if (CurrentIsPanelRight)
                {
                    // X是鼠标向左移动的个数
                    if (ActualWidth - mousePosition.X <= 10)
                    {
                        syiconOpen.Symbol = SymbolRegular.PanelLeft24;
                        // 侧边栏在右侧时，鼠标距窗口右边缘10以内的话打开
                        ViewModel.ShowDrawerImg = SymbolRegular.ChevronRight24;
                        AnimateDrawer(true);
                        _isDrawerOpen = true;
                    }
                }
                else
                {
                    // X是鼠标向右移动的个数
                    if (mousePosition.X <= 10)
                    {
                        syiconOpen.Symbol = SymbolRegular.PanelLeft24;
                        // 侧边栏在左侧时
                        ViewModel.ShowDrawerImg = SymbolRegular.ChevronRight24;
                        AnimateDrawer(true);
                        _isDrawerOpen = true;
                    }
                }
            }
            else
            {
                // 判断菜单是放在左侧还是右侧
                if (CurrentIsPanelRight)
                {
                    // 打开时判断鼠标是否移出到：窗口宽-侧滑栏宽度
                    if (ActualWidth - mousePosition.X > 700)
                    {
                        ViewModel.ShowDrawerImg = SymbolRegular.PanelLeft24;
                        AnimateDrawer(false);
                        _isDrawerOpen = false;
                    }
                }
                else
                {
                    // 打开时判断鼠标是否移出到：侧滑栏宽度
                    if (mousePosition.X > 700)
                    {
                        ViewModel.ShowDrawerImg = SymbolRegular.PanelLeft24;
                        AnimateDrawer(false);
                        _isDrawerOpen = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Hovering the image while collapsed calls OpenLeft, so the drawer becomes pinned and
    /// persisted, not just revealed.
    /// </summary>
    private void leftImg_MouseEnter(object sender, MouseEventArgs e)
    {
        if (isHideLeft)
        {
            OpenLeft();
        }
    }

    /// <summary>
    /// Only switches Visibility between Visible and Collapsed; there is no timed transition.
    /// </summary>
    private void AnimateDrawer(bool open)
    {
        if (open)
        {
            DrawerPanel.Visibility = Visibility.Visible;
        }
        else
        {
            DrawerPanel.Visibility = Visibility.Collapsed;
        }
    }

    private void NavigationButtonTheme_OnClick(object sender, RoutedEventArgs e)
    {
        // The stored isDeepColor value decides the direction: "1" switches to Light and stores
        // "0", anything else switches to Dark and stores "1".
        if (PublicVar.Setting.isDeepColor == "1")
        {
            UIWindow.Instance.setSetting("isDeepColor", "0");
            if (PublicVar.ThisWin != null)
            {
                PublicVar.ThisWin._themeService.SetTheme(ThemeType.Light);
                darkSyIcon.Symbol = SymbolRegular.WeatherSunny12;
            }
        }
        else
        {
            UIWindow.Instance.setSetting("isDeepColor", "1");
            if (PublicVar.ThisWin != null)
            {
                PublicVar.ThisWin._themeService.SetTheme(ThemeType.Dark);
                darkSyIcon.Symbol = SymbolRegular.WeatherMoon12;
            }
        }

        // Card colors are refreshed after the theme change in either branch.
        PublicVar.ThisWin?.ChangeCardClor();
    }

    private void Lang_Click(object sender, RoutedEventArgs e)
    {
        var cl = sender as UIElement;

        if (cl == null)
        {
            return;
        }

        // The sender's rendered size is used below to place the menu near its bottom-right corner.
        var width = cl.RenderSize.Width;

        var height = cl.RenderSize.Height;

        var cm = new ContextMenu();

        foreach (var v in ViewModel.LangList)
        {
            // Icon is declared inside the loop, so each menu item's click handler captures its own
            // image.
            BitmapFrame Icon = null;
            try
            {
                // An icon path that fails to parse or load leaves Icon null; the item still
                // appears, with an empty image.
                var imageUri = new Uri(v.Icon);
                Icon = BitmapFrame.Create(imageUri);
            }
            catch (Exception)
            {
            }

            MenuItem item = new MenuItem()
            {
                Header = v.Name,
                Icon = new Image()
                {
                    Source = Icon
                },
                Cursor = Cursors.Hand
            };
            MenuItem menu = item;
            menu.Click += async (s, i) =>
            {
                //切换语言
                if (ViewModel.isChangeBack)
                {
                    if (Icon != null)
                    {
                        ViewModel.SelectedLangImg = Icon;
                    }

                    // The header is the language's Name, and that same string is passed to
                    // UpdateCulture and stored as currentCulture.
                    var value = menu.Header.ToString();
                    UpdateCulture(value);
                    UIWindow.Instance.setSetting("currentCulture", value);
                    // Banner content is requested again after the culture changes.
                    await this.ViewModel.RequestBanner();
                }
            };
            cm.Items.Add(menu);
        }

        cm.PlacementTarget = cl;
        cm.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
        // Offsets are relative to the clicked element. Example: a 40x32 element gives offsets 32
        // and 20, placing the menu's corner 8 left of and 12 above its bottom-right corner.
        cm.HorizontalOffset = width - 8;
        cm.VerticalOffset = height - 12;
        cm.IsOpen = true;
    }
}
