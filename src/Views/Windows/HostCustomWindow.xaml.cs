/*
 * Lets the user reorder and switch on or off the host taskbar buttons. Pressing the left button on
 * the selected list item and then moving starts a drag, shown as a half-transparent copy on
 * DragCanvas that follows the pointer. Releasing over another item swaps the two items' Sort
 * values, rebuilds HostTaskbarList in that order and copies the new values into
 * CurrentHostTaskbarListDefault. A swap, a checkbox toggle or a restore writes the list as JSON to
 * the "hostTaskbarList" setting and asks the device page to rebuild its host buttons. The window
 * registers itself in PublicVar while open and clears that entry on closing.
 */
using ValdeTec.Models;
using ValdeTec.Tools;
using ValdeTec.UIHandle;
using ValdeTec.ViewModels;
using ValdeTec.Views.Pages;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Wpf.Ui.Appearance;
using Wpf.Ui.Controls;

namespace ValdeTec.Views.Windows;

/// <summary>
///     自定义
/// </summary>
public partial class HostCustomWindow : UiWindow
{
    /// <summary>
    /// Set by the mouse-move handler when a press lands on the selected item, and cleared when the
    /// left button is released.
    /// </summary>
    private bool isDragging = false;
    /// <summary>
    /// Container found under the press; its content, size, style and templates are copied into the
    /// drag ghost.
    /// </summary>
    private ListBoxItem listBoxItem = null;
    /// <summary>
    /// Ghost created lazily on the first move of a drag and removed and nulled on release.
    /// </summary>
    private ListBoxItem dragItem;
    /// <summary>
    /// Data item being dragged, compared with the drop target to detect a drop on itself.
    /// </summary>
    private HostCustomItem sourcePerson;

    public HostCustomWindow()
    {
        // Binding to the window itself lets the XAML reach the ViewModel property.
        this.DataContext = this;
        InitializeComponent();
        InitTitle();
        PublicVar.SetHostCustomWindow(this);
        this.Closing += OnWindowClosing;
    }

    public void InitTitle()
    {
        ViewModel.WindowTitle = MultiLanguageForXAML.LanService.Get("system.custom.title");
        Title = ViewModel.WindowTitle;
    }
    public HostCustomWindowViewModel ViewModel { get; } = new HostCustomWindowViewModel();

    private void LBoxSort_OnPreviewMouseMove(object sender, MouseEventArgs e)
    {
        // 是否开始拖动了
        if (isDragging)
        {
            if (dragItem == null)
            {
                // The ghost is not hit-test visible, so it never takes the pointer input meant for
                // the list underneath.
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
            var canvasPosition = e.GetPosition(DragCanvas);
            // Centers the ghost on the pointer: with the pointer at (200,100) and a 160x40 ghost
            // it sits at left 120, top 80; on the first move the size is still 0 before layout, so
            // it starts at the pointer.
            Canvas.SetLeft(dragItem, canvasPosition.X - dragItem.ActualWidth / 2);
            Canvas.SetTop(dragItem, canvasPosition.Y - dragItem.ActualHeight / 2);
        }
        else
        {
            // 当鼠标被按下并在 ListBoxItem 上开始拖动时
            if (e.LeftButton == MouseButtonState.Pressed && !isDragging)
            {
                // 检查鼠标是否在自定义的主机ListBox上
                var position = e.GetPosition(GroupListBox);
                var hitTestResult = VisualTreeHelper.HitTest(GroupListBox, position);
                listBoxItem = HostCustomWindow.FindVisualParent<ListBoxItem>(hitTestResult?.VisualHit);
                // 没找到，或者拖动的不是当前选择的项目
                if (listBoxItem == null || listBoxItem.Content != GroupListBox.SelectedItem)
                {
                    return;
                }

                // 转换为对应的数据类型
                sourcePerson = listBoxItem.Content as HostCustomItem;
                // 开始拖拽状态
                isDragging = true;
                return;
            }
        }
    }
    private async void ListBoxStart_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
       // Event handlers cannot return a Task, so this wrapper awaits the work and ignores its
       // result.
       await DraggingUp(sender, e);
       return;
    }
    private async Task<bool> DraggingUp(object sender, MouseButtonEventArgs e)
    {
        // The ghost is removed first, so it disappears even when the drop turns out to be invalid.
        if (dragItem != null)
        {
            DragCanvas.Children.Remove(dragItem);
            dragItem = null;
        }
        // 如果处于拖动状态
        if (isDragging)
        {
            // 释放拖动状态
            isDragging = false;
            // 获取当前鼠标位置在自定义主机ListBox的哪个Item上
            var position = e.GetPosition(GroupListBox);
            var hitTestResult = VisualTreeHelper.HitTest(GroupListBox, position);
            // 没找到？
            if (sourcePerson == null)
            {
                return false;
            }
            // 鼠标当前所在的 新的待定 ListBoxItem
            var targetItem = HostCustomWindow.FindVisualParent<ListBoxItem>(hitTestResult?.VisualHit);
            if (targetItem == null)
            {
                return false;
            }

            // 转换成对应的数据类型
            var targetPerson = (targetItem.Content as HostCustomItem);
            // 鼠标所在项目就是起始项目，说明没有移动过
            if (targetPerson == sourcePerson)
            {
                return false;
            }
            // 强制给每一项写入其在当前队列的位置索引
            var index = 0;
            HostCustomItem first = null;
            foreach (HostCustomItem item in ViewModel.HostTaskbarList)
            {
                if (first == null)
                {
                    first = item;
                }
                item.Sort = index;
                index++;
            }
            var curSource = ViewModel.HostTaskbarList;
            // 交换位置，并写入新的数组
            var sort = sourcePerson.Sort;
            sourcePerson.Sort = targetPerson.Sort;
            targetPerson.Sort = sort;
            ViewModel.HostTaskbarList.Remove(sourcePerson);
            ViewModel.HostTaskbarList.Remove(targetPerson);
            ViewModel.HostTaskbarList.Add(targetPerson);
            ViewModel.HostTaskbarList.Add(sourcePerson);
            ViewModel.HostTaskbarList = new System.Collections.ObjectModel.ObservableCollection<HostCustomItem>(ViewModel.HostTaskbarList.OrderBy(x => x.Sort));

            // Items are matched by name to the stored list; one with no match there keeps its old
            // stored sort.
            var s1 = ViewModel.CurrentHostTaskbarListDefault.FirstOrDefault(x => x.name == sourcePerson.Name);
            if (s1 != null)
            {
                s1.sort = sourcePerson.Sort;
            }
            var s2 = ViewModel.CurrentHostTaskbarListDefault.FirstOrDefault(x => x.name == targetPerson.Name);
            if (s2 != null)
            {
                s2.sort = targetPerson.Sort;
            }
            UIWindow.Instance.setSetting("hostTaskbarList", JsonHelper.ToJson(ViewModel.CurrentHostTaskbarListDefault));
            PublicVar.DevicePage.ReInitHostButtonItems();
            sourcePerson = null;
            targetItem = null;
            return true;
        }
        // Reached on a release with no drag active.
        isDragging = false;
        return false;
    }

    /// <summary>
    /// Climbs the visual tree from the hit element; returns null for a null start or when no
    /// ancestor is a T.
    /// </summary>
    public static T FindVisualParent<T>(DependencyObject obj)
    where T : class
    {
        while (obj != null)
        {
            if (obj is T)
                return obj as T;
            obj = VisualTreeHelper.GetParent(obj);
        }
        return default(T);
    }

    private void CheckBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        var chk = sender as System.Windows.Controls.CheckBox;
        if (chk != null) 
        {
            // The Tag holds the item name used as the key into the stored list.
            string name = chk.Tag.ToString();
            var m1 = ViewModel.CurrentHostTaskbarListDefault.FirstOrDefault(x => x.name == name);
            if(m1 != null)
            {
                // The state is flipped here and pushed to the checkbox, and e.Handled below stops
                // the checkbox's own toggle, so it changes only once.
                m1.isActive = !m1.isActive;
                chk.IsChecked = m1.isActive;
                UIWindow.Instance.setSetting("hostTaskbarList", JsonHelper.ToJson(ViewModel.CurrentHostTaskbarListDefault));
                PublicVar.DevicePage.ReInitHostButtonItems();
            }
        }
        e.Handled = true;
    }

    private void RestoreCustom_Click(object sender, RoutedEventArgs e)
    {
        // Writes the built-in defaults over the saved list, then reloads the view model from them.
        UIWindow.Instance.setSetting("hostTaskbarList", JsonHelper.ToJson(DevicePage.defaultHots.ToList()));
        PublicVar.DevicePage.ReInitHostButtonItems();
        ViewModel.Init();
    }
    private void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        PublicVar.SetHostCustomWindow(null);
    }
}
