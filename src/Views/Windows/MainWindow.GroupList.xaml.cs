/*
 * Runs the main window's two-part group sidebar, where GroupList and GroupList2 together form one
 * ordered sequence of groups split just after the selected group. GroupListBox shows the groups up
 * to and including the selection, and GroupListBox2 shows the rest. Dropping a drag swaps the
 * Index values of two groups, rebuilds both collections, reloads the device page for the selected
 * group and saves the order through UIGrouping. The drag and selection handlers share isDragging,
 * dragItem, sourcePerson, listboxCurrentSelectIndex and lockchange. The same partial class also
 * refreshes localized text in every open window, opens ad banner links, forwards script-folder
 * changes and polls key-lock and activation state.
 */
using ValdeTec.Api;
using ValdeTec.Models;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using Wpf.Ui.Controls;
using ValdeTec.Network;
using System.Collections.ObjectModel;
using ValdeTec.ViewModels;
using System.Collections.Generic;
using ValdeTec.Tools;
using System.Linq;
using Wpf.Ui.Animations;
using System.Windows.Controls.Primitives;
using ValdeTec.Api.Model;
using System.Threading.Tasks;
using Image = System.Windows.Controls.Image;
using GroupItem = ValdeTec.Models.GroupItem;
using ValdeTec.Api.Common;
using ValdeTec.Views.Pages;
using ValdeTec.UIHandle;
using System.IO;
using ValdeTec.Controls;
using System.Windows.Documents;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using System.Windows.Threading;

namespace ValdeTec.Views.Windows
{
    public partial class MainWindow : Wpf.Ui.Controls.UiWindow, Wpf.Ui.Mvvm.Contracts.INavigationWindow
    {
        #region 分组拖动

        /// <summary>
        /// Finishes a drag on mouse release and returns true only when two groups were actually
        /// swapped and saved. Callers treat false as an ordinary click and run the selection logic
        /// instead. The floating drag visual is removed first, whether or not a drag was in
        /// progress.
        /// </summary>
        private async Task<bool> DraggingUp(object sender, MouseButtonEventArgs e)
        {
            if (dragItem != null)
            {
                this.DragCanvas.Children.Remove(dragItem);
                dragItem = null;
            }

            if (isDragging)
            {
                isDragging = false;

                // The release point is hit-tested against the first list and then the second. If
                // neither list is hit, the mouse was released outside both lists and nothing
                // changes.
                System.Windows.Point p = e.GetPosition(GroupListBox);
                HitTestResult t = VisualTreeHelper.HitTest(GroupListBox, p);
                if (t == null)
                {
                    p = e.GetPosition(GroupListBox2);
                    t = VisualTreeHelper.HitTest(GroupListBox2, p);

                    if (t == null)
                    {
                        return false;
                    }
                }

                if (sourcePerson == null)
                    return false;

                // Ids 0 and -1 are the two pinned entries, which always take positions 0 and 1, so
                // they can never be drag sources.
                if (sourcePerson.Id == 0 || sourcePerson.Id == -1)
                    return false;

                // The hit is usually a text or border inside the row, so the code walks up the
                // visual tree to the ListBoxItem whose Content is the group.
                ListBoxItem ahitRawBtn = FindVisualParent<ListBoxItem>(t.VisualHit);
                if (ahitRawBtn == null)
                    return false;

                GroupItem targetPerson = ahitRawBtn.Content as GroupItem;
                if (targetPerson == sourcePerson)
                    return false;

                // 重新分配所有项目的索引	
                int index = 2;
                GroupItem firstNormalItem = null;

                foreach (GroupItem item in ViewModel.GroupList)
                {
                    if (item.Id == 0)
                        item.Index = 0;
                    else if (item.Id == -1)
                        item.Index = 1;
                    else
                    {
                        if (firstNormalItem == null)
                            firstNormalItem = item;

                        item.Index = index;
                        index++;
                    }
                }
                foreach (GroupItem item in ViewModel.GroupList2)
                {
                    if (item.Id == 0)
                        item.Index = 0;
                    else if (item.Id == -1)
                        item.Index = 1;
                    else
                    {
                        if (firstNormalItem == null)
                            firstNormalItem = item;

                        item.Index = index;
                        index++;
                    }
                }

                // A drop on a pinned entry is retargeted to the first normal group, so the dragged
                // group swaps into the top normal slot. If that group is the source itself, there
                // is nothing to do.
                if (targetPerson.Id == 0 || targetPerson.Id == -1)
                {
                    targetPerson = firstNormalItem;
                    if (targetPerson == sourcePerson)
                        return false;
                }

                // Swaps the two positions. With the numbers above, dragging A onto C gives A=4 and
                // C=2.
                int tempIndex = sourcePerson.Index;
                sourcePerson.Index = targetPerson.Index;
                targetPerson.Index = tempIndex;

                // Membership is read before the removals below, because afterwards neither item is
                // in any list.
                bool sourceIsInList = ViewModel.GroupList.Any(x => x.Id == sourcePerson.Id);
                bool targetIsInList = ViewModel.GroupList.Any(x => x.Id == targetPerson.Id);

                ViewModel.GroupList.Remove(sourcePerson);
                ViewModel.GroupList2.Remove(sourcePerson);

                ViewModel.GroupList.Remove(targetPerson);
                ViewModel.GroupList2.Remove(targetPerson);

                // Each item is added to the list the other one came from, so both lists keep their
                // sizes. The order is fixed by the Index sort that follows.
                if (sourceIsInList)
                {
                    ViewModel.GroupList.Add(targetPerson);
                }
                else
                {
                    ViewModel.GroupList2.Add(targetPerson);
                }

                if (targetIsInList)
                {
                    ViewModel.GroupList.Add(sourcePerson);
                }
                else
                {
                    ViewModel.GroupList2.Add(sourcePerson);
                }

                // Both lists are rebuilt as new collections sorted by the swapped Index values.
                ViewModel.GroupList = new ObservableCollection<GroupItem>(ViewModel.GroupList.OrderBy(x => x.Index));
                ViewModel.GroupList2 = new ObservableCollection<GroupItem>(ViewModel.GroupList2.OrderBy(x => x.Index));

                // After the swap, the target holding listboxCurrentSelectIndex means the source
                // was the selected group before the drag. The split is then moved to the source's
                // new Index so the selection follows the dragged group. For example, if A was
                // selected at 2 and dropped on C at 4, C now has 2, and the split falls after
                // position 4, making A the last item of the first list.
                if (targetPerson.Index == listboxCurrentSelectIndex)
                {
                    int index2 = sourcePerson.Index;

                    GroupItem[] array = ViewModel.GroupList.Concat(ViewModel.GroupList2).ToArray();

                    // Adding one makes the item at index2 the last element of the first part, the
                    // same way ListBox_SelectionChangedHandle splits.
                    int newLength = index2 + 1;
                    GroupItem[] firstPart = new GroupItem[newLength];
                    GroupItem[] secondPart = new GroupItem[array.Length - newLength];

                    for (int i = 0; i < newLength; i++)
                    {
                        firstPart[i] = array[i];
                    }

                    for (int i = newLength; i < array.Length; i++)
                    {
                        secondPart[i - newLength] = array[i];
                    }

                    ViewModel.GroupList = new ObservableCollection<GroupItem>(firstPart);
                    ViewModel.GroupList2 = new ObservableCollection<GroupItem>(secondPart);

                    // listboxCurrentSelectIndex is set before SelectedIndex. When the
                    // selection-changed handler fires for this programmatic change, it sees equal
                    // values and returns without splitting again.
                    listboxCurrentSelectIndex = firstPart.Length - 1;
                    GroupListBox.SelectedIndex = firstPart.Length - 1;
                    GroupListBox2.SelectedIndex = -1;

                    GroupItem last2 = ViewModel.GroupList.LastOrDefault();
                    if (last2 != null)
                    {
                        PublicVar.DevicePage.ViewModel.InitGroup(last2.Id);
                    }
                }
                else
                {
                    // When the selected group was not involved, the last item of the first list is
                    // re-selected and the device page is reloaded for it.
                    GroupItem last1 = ViewModel.GroupList.LastOrDefault();
                    if (last1 != null)
                    {
                        GroupListBox.SelectedIndex = ViewModel.GroupList.Count - 1;
                        PublicVar.DevicePage.ViewModel.InitGroup(last1.Id);
                    }
                }

                // The menu's group list is re-sorted by the Index values assigned above, so its
                // order matches the sidebar.
                PublicVar.ThisWin.ViewModel.MenuGroupList = PublicVar.ThisWin.ViewModel.MenuGroupList.OrderBy(x => x.Index).ToList();

                // Saves the new order of both lists.
                await UIHandle.UIGrouping.Instance.updateIndex(ViewModel.GroupList.ToList(), ViewModel.GroupList2.ToList());

                sourcePerson = null;
                ahitRawBtn = null;

                return true;
            }

            // Reached when no drag was active; false makes the caller handle the release as a
            // selection.
            isDragging = false;

            return false;
        }

        // 辅助方法，从可视化树中寻找父元素  
        public static T FindVisualParent<T>(DependencyObject obj) where T : class
        {
            // Returns obj itself when it already has type T; otherwise it climbs through parents.
            // It returns null once the root is passed without a match.
            while (obj != null)
            {
                if (obj is T)
                {
                    return obj as T;
                }
                obj = VisualTreeHelper.GetParent(obj);
            }

            return null;
        }
        #endregion

        /// <summary>
        /// Selection changes during a drag are ignored, because DraggingUp sets the selection
        /// itself after the drop.
        /// </summary>
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isDragging)
                return;

            ListBox_SelectionChangedHandle();
        }

        /// <summary>
        /// Re-splits the combined sequence so the selected row becomes the last item of the first
        /// list. For example, with GroupList [0, -1, A, B] and GroupList2 [C], selecting A (index
        /// 2) gives index 3, firstPart [0, -1, A] and secondPart [B, C]. It runs under lockchange,
        /// the same lock as the second-list handler.
        /// </summary>
        private void ListBox_SelectionChangedHandle()
        {
            lock (lockchange)
            {
                // This early return is what makes the assignment to SelectedIndex below re-enter
                // harmlessly.
                if (listboxCurrentSelectIndex == GroupListBox.SelectedIndex)
                    return;

                // SelectedIndex is -1 when nothing is selected, and then the lists stay as they
                // are.
                if (GroupListBox.SelectedIndex >= 0)
                {
                    GroupItem[] array = ViewModel.GroupList.Concat(ViewModel.GroupList2).ToArray();

                    int index = GroupListBox.SelectedIndex + 1;
                    GroupItem[] firstPart = new GroupItem[index];
                    GroupItem[] secondPart = new GroupItem[array.Length - index];

                    for (int i = 0; i < index; i++)
                    {
                        firstPart[i] = array[i];
                    }

                    for (int i = index; i < array.Length; i++)
                    {
                        secondPart[i - index] = array[i];
                    }

                    ViewModel.GroupList = new ObservableCollection<GroupItem>(firstPart);
                    ViewModel.GroupList2 = new ObservableCollection<GroupItem>(secondPart);

                    listboxCurrentSelectIndex = firstPart.Length - 1;
                    GroupListBox.SelectedIndex = firstPart.Length - 1;
                    GroupListBox2.SelectedIndex = -1;

                    GroupItem last1 = ViewModel.GroupList.LastOrDefault();
                    if (last1 != null)
                    {
                        PublicVar.DevicePage.ViewModel.InitGroup(last1.Id);
                    }
                }
            }
        }

        /// <summary>
        /// A release over the second list first tries to complete a drop. If no swap happened, the
        /// click is treated as selecting a group from the second list.
        /// </summary>
        private async void ListBoxItem_PreviewMouseLeftButtonUp2(object sender, MouseButtonEventArgs e)
        {
            if (isDragging)
            {
                if (!await DraggingUp(sender, e))
                    ListBox_SelectionChangedHandle2();
            }
            else
                ListBox_SelectionChangedHandle2();
        }

        /// <summary>
        /// Moves the clicked second-list group and everything before it into the first list,
        /// leaving only the groups after it in the second list.
        /// </summary>
        private void ListBox_SelectionChangedHandle2()
        {
            lock (lockchange)
            {
                if (GroupListBox2.SelectedIndex >= 0)
                {
                    GroupItem[] array = ViewModel.GroupList.Concat(ViewModel.GroupList2).ToArray();

                    // Converts the second-list row to a split point in the combined sequence. For
                    // example, with 3 items in GroupList, clicking row 1 of GroupList2 gives 1 + 3
                    // + 1 = 5, so the first part holds 5 items ending with the clicked group.
                    int index = GroupListBox2.SelectedIndex + ViewModel.GroupList.Count() + 1;
                    GroupItem[] firstPart = new GroupItem[index];
                    GroupItem[] secondPart = new GroupItem[array.Length - index];

                    for (int i = 0; i < index; i++)
                    {
                        firstPart[i] = array[i];
                    }

                    for (int i = index; i < array.Length; i++)
                    {
                        secondPart[i - index] = array[i];
                    }

                    // The second list's selection is cleared before its collection is replaced,
                    // because the clicked group is moving into the first list.
                    GroupListBox2.SelectedIndex = -1;
                    ViewModel.GroupList = new ObservableCollection<GroupItem>(firstPart);
                    ViewModel.GroupList2 = new ObservableCollection<GroupItem>(secondPart);
                    GroupListBox.SelectedIndex = firstPart.Length - 1;

                    GroupItem last1 = ViewModel.GroupList.LastOrDefault();
                    if (last1 != null)
                    {
                        PublicVar.DevicePage.ViewModel.InitGroup(last1.Id);
                    }
                }
            }
        }

        /// <summary>
        /// The CheckBox Tag holds the group id. If every device in the group is already selected
        /// (SelectCount equals Count), bNotice is false; otherwise it is true. The result is passed
        /// to the device page, so a click toggles selection of all the group's devices. Marking the
        /// event handled keeps the CheckBox from toggling itself, so its state comes only from the
        /// counts.
        /// </summary>
        private void CheckBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is CheckBox checkBox)
            {
                if(int.TryParse(checkBox.Tag.ToString(),out int groupId))
                {
                    GroupItem groupItem = ViewModel.GroupList.FirstOrDefault(x => x.Id == groupId);
                    if(groupItem != null)
                    {
                        bool bNotice = !(groupItem.SelectCount == groupItem.Count);
                        PublicVar.DevicePage.SelectedDeviceIdsNoticeByGroupId(groupItem.Id, bNotice);
                    }
                }
            }
            e.Handled = true;
        }
        /// <summary>
        /// Same as the first-list checkbox handler, but looks the group up in GroupList2.
        /// </summary>
        private void CheckBox_PreviewMouseLeftButtonDown2(object sender, MouseButtonEventArgs e)
        {
            if (sender is CheckBox checkBox)
            {
                if (int.TryParse(checkBox.Tag.ToString(), out int groupId))
                {
                    GroupItem groupItem = ViewModel.GroupList2.FirstOrDefault(x => x.Id == groupId);
                    if (groupItem != null)
                    {
                        bool bNotice = !(groupItem.SelectCount == groupItem.Count);
                        PublicVar.DevicePage.SelectedDeviceIdsNoticeByGroupId(groupItem.Id, bNotice);
                    }
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// A new group is appended to the second list and the menu list as one shared GroupItem
        /// instance. Its Index is left at its default until the next renumbering.
        /// </summary>
        public void AddGroupUI(int id,string name)
        {
            GroupItem groupItem = new GroupItem()
            {
                Id = id,
                Name = name
            };
            ViewModel.GroupList2.Add(groupItem);
            ViewModel.MenuGroupList.Add(groupItem);
        }

        /// <summary>
        /// When isLimit is set and CheckIsExisttCloud returns false, the buy window is shown
        /// instead of the input dialog.
        /// </summary>
        private void AddGroupClick(object sender, RoutedEventArgs e)
        {
            if (isLimit)
            {
                if (!MApiHttpClient.CheckIsExisttCloud())
                {
                    ShowBuyWindow();
                    return;
                }
            }

            var newWindow = new InputWindow(MultiLanguageForXAML.LanService.Get("sidebarGroup.addGroup"),
                MultiLanguageForXAML.LanService.Get("group.EnterNewGroupName"),
                MultiLanguageForXAML.LanService.Get("quickScripGroupDialog.create.title"),
                10, 420, 187, "");
            newWindow.Owner = this;
            // An empty name skips creation. Otherwise the group is created through UIGrouping, and
            // the UI is updated only on success, using the id returned in Data.
            newWindow.ConfirmClicked += async name =>
            {
                if (!string.IsNullOrEmpty(name))
                {
                    UIResponse newIdRes = await UIGrouping.Instance.createDeviceGroup(name, "", "");
                    if (newIdRes.Code == UIResponseCode.Success)
                    {
                        int newId = newIdRes.Data;

                        AddGroupUI(newId, name);
                    }
                    else
                        PublicVar.ShowMeg(newIdRes.Message);
                }

                // The dialog closes after every confirm, including after a failure message or an
                // empty name.
                newWindow.Close();

            };
            newWindow.CancelClicked += () =>
            {
            };

            newWindow.ShowDialog();
        }

        /// <summary>
        /// Switches the language service to the given culture, then pushes the new strings into
        /// this window, its pinned group names, the ADB defaults and every open secondary window.
        /// </summary>
        private void UpdateCulture(string culture)
        {
            MultiLanguageForXAML.LanService.UpdateCulture(culture);
            UpdateTextStates();

            // Id 0 is looked up only in GroupList, while Id -1 is searched in both lists, because
            // either list may contain it.
            var DefaultItem = ViewModel.GroupList.FirstOrDefault(x => x.Id == 0);
            if (DefaultItem != null)
            {
                DefaultItem.Name = MultiLanguageForXAML.LanService.Get("group.name.allDevices");
            }
            var UngroupedItem = ViewModel.GroupList.FirstOrDefault(x => x.Id == -1);
            if (UngroupedItem == null)
            {
                UngroupedItem = ViewModel.GroupList2.FirstOrDefault(x => x.Id == -1);
            }
            if (UngroupedItem != null)
            {
                UngroupedItem.Name = MultiLanguageForXAML.LanService.Get("group.name.ungroupedDevices");
            }

            if (isHideLeft)
            {
                NaShowDrawerPanel.ToolTip = MultiLanguageForXAML.LanService.Get("setting.ExpandGrouping");
            }
            else
            {
                NaShowDrawerPanel.ToolTip = MultiLanguageForXAML.LanService.Get("setting.CollapseGrouping");
            }
            darkBtn.ToolTip = MultiLanguageForXAML.LanService.Get("settingDialog.modeSelection.dark");
            NaLang.ToolTip = MultiLanguageForXAML.LanService.Get("setQuickScriptDialog.basicSetting.programmingLanguage");
            vipInfoImg.ToolTip = MultiLanguageForXAML.LanService.Get("reauthorizeDialog.titop");

            ViewModel.Confirm = MultiLanguageForXAML.LanService.Get("global.confirm");
            ViewModel.Cancel = MultiLanguageForXAML.LanService.Get("global.cancel");

            SuccessLang = MultiLanguageForXAML.LanService.Get("upload.success");
            FailLang = MultiLanguageForXAML.LanService.Get("shareDevice.abnormality.title");

            NoticeDeviceExpire();

            // Both collections are replaced by copies holding the same items, so anything bound to
            // them receives new collections after the renaming above.
            ViewModel.GroupList = new ObservableCollection<GroupItem>(ViewModel.GroupList);
            ViewModel.GroupList2 = new ObservableCollection<GroupItem>(ViewModel.GroupList2);

            PublicVar.DevicePage.ReInitHostButtonItems();

            string jsonStr = "";
            // The culture name is checked case-insensitively for "china" to choose between the two
            // lists of recommended ADB commands. Both lists carry the same content values and
            // differ only in display names. DefaultInfoItems is replaced, not appended to.
            if (culture.Contains("china", StringComparison.OrdinalIgnoreCase))
            {
                jsonStr = "[{\"name\":\"开始录屏\",\"content\":\"valdetec.startmyscreenrecord\"},{\"name\":\"结束录屏\",\"content\":\"valdetec.stopmyscreenrecord\"}]";
            }
            else
            {
                jsonStr = "[{\"name\":\"Start recording screen\",\"content\":\"valdetec.startmyscreenrecord\"},{\"name\":\"End screen recording\",\"content\":\"valdetec.stopmyscreenrecord\"}]";
            }
            List<RecommendAdbItem> recommendAdbItems = JsonHelper.ToObject<List<RecommendAdbItem>>(jsonStr);
            ADBWindowViewModel.DefaultInfoItems = new List<AdbInfoItem>();
            foreach (var item in recommendAdbItems)
            {
                ADBWindowViewModel.DefaultInfoItems.Add(new AdbInfoItem()
                {
                    name = item.name,
                    value = item.content
                });
            }

            // Every secondary window reachable through PublicVar is refreshed only if it is
            // currently open (non-null). Some windows also reload their view-model texts before
            // their titles.
            if (PublicVar.SettingWindow != null)
            {
                PublicVar.SettingWindow.ViewModel.InitLang();
                PublicVar.SettingWindow.InitTitle();
            }
            if (PublicVar.AdbMergeWindow != null)
            {
                PublicVar.AdbMergeWindow.InitTitle();
            }
            if (PublicVar.ADBWindow != null)
            {
                PublicVar.ADBWindow.InitTitle();
            }
            if (PublicVar.UserInfoWindow != null)
            {
                PublicVar.UserInfoWindow.InitTitle();
            }
            if (PublicVar.BrowsePhoneFileWindow != null)
            {
                PublicVar.BrowsePhoneFileWindow.InitTitle();
            }
            if (PublicVar.AppManageWindow != null)
            {
                PublicVar.AppManageWindow.InitTitle();
            }
            if (PublicVar.SwitchInputWindow != null)
            {
                PublicVar.SwitchInputWindow.InitTitle();
            }
            if (PublicVar.HostCustomWindow != null)
            {
                PublicVar.HostCustomWindow.InitTitle();
                PublicVar.HostCustomWindow.ViewModel.Init();
            }
            if (PublicVar.CloudWindow != null)
            {
                PublicVar.CloudWindow.InitTitle();
            }
            if (PublicVar.SpeechcraftWindow != null)
            {
                PublicVar.SpeechcraftWindow.InitTitle();
            }
            if (PublicVar.UpdateWindow != null)
            {
                PublicVar.UpdateWindow.InitTitle();
            }
            if (PublicVar.DeviceListWindow != null)
            {
                PublicVar.DeviceListWindow.InitTitle();
            }
            if (PublicVar.AddContactWindow != null)
            {
                PublicVar.AddContactWindow.InitTitle();
            }

            if (PublicVar.FileWindow != null)
            {
                PublicVar.FileWindow.ViewModel.InitLang();
                PublicVar.FileWindow.InitTitle();
            }
            if (PublicVar.MapKeyboardWindow != null)
            {
                PublicVar.MapKeyboardWindow.InitTitle();
            }
            if (PublicVar.FileDistributeWindow != null)
            {
                PublicVar.FileDistributeWindow.ViewModel.InitLang();
                PublicVar.FileDistributeWindow.InitTitle();
            }
            if (PublicVar.BathInputWindow != null)
            {
                PublicVar.BathInputWindow.ViewModel.InitLang();
                PublicVar.BathInputWindow.InitTitle();
            }
            if (PublicVar.SetRecordWindow != null)
            {
                PublicVar.SetRecordWindow.ViewModel.Init();
                PublicVar.SetRecordWindow.InitTitle();
            }
            if (PublicVar.ScriptsWindow != null)
            {
                PublicVar.ScriptsWindow.InitTitle2();
            }
            if (PublicVar.DeviceShareWindow != null)
            {
                PublicVar.DeviceShareWindow.ViewModel.Init();
                PublicVar.DeviceShareWindow.InitTitle();
            }
            if (InputForm.InputFormDevice != null)
            {
                InputForm.InputFormDevice.InitTitle();
            }
            if (PublicVar.ModifyNoWindow != null)
            {
                PublicVar.ModifyNoWindow.InitTitle();
            }
            if (PublicVar.ModifyBatteryWindow != null)
            {
                PublicVar.ModifyBatteryWindow.InitTitle();
            }
            if (PublicVar.ModifySizeWindow != null)
            {
                PublicVar.ModifySizeWindow.InitTitle();
            }
            if (PublicVar.SearchDeviceWindow != null)
            {
                PublicVar.SearchDeviceWindow.InitTitle();
            }
            if (PublicVar.WIFIADBWindow != null)
            {
                PublicVar.WIFIADBWindow.InitTitle();
            }
        }

        /// <summary>
        /// The clicked banner's DataContext is its image string, which is matched against the img
        /// field of the current ads. The matching ad's url is opened in the browser; nothing
        /// happens if there are no ads or no match.
        /// </summary>
        private void Banner_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if(sender is Image image)
            {
                if(image.DataContext is string uriSource)
                {
                    if (ViewModel.currentAds != null)
                    {
                        var AdsItem = ViewModel.currentAds.ads.FirstOrDefault(x => x.img == uriSource.ToString());
                        if (AdsItem != null)
                        {
                            UIWindow.Instance.openBrowserUrl(AdsItem.url);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A depth-first search that returns the first CheckBox found in child order, searching
        /// each child's subtree before its later siblings. It returns null for a null parent or
        /// when no CheckBox exists.
        /// </summary>
        private CheckBox FindCheckBox(DependencyObject parent)
        {
            if (parent == null) return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                if (child is CheckBox checkBox)
                {
                    return checkBox;
                }

                // 递归调用
                CheckBox foundCheckBox = FindCheckBox(child);
                if (foundCheckBox != null)
                {
                    return foundCheckBox;
                }
            }

            return null;
        }

        /// <summary>
        /// After the base close logic, Quit runs and then the whole application is shut down, so
        /// closing this window ends the process.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Quit();
            System.Windows.Application.Current.Shutdown();
        }

        public Frame GetFrame()
            => RootFrame;

        public void ShowWindow()
        {
            this.Show();
        }

        public void CloseWindow()
        {
            this.Close();
        }

        /// <summary>
        /// Script-folder events are forwarded only once UILogin.isCompleUI is set. Changed,
        /// created, deleted and renamed map to codes 0, 1, 2 and 3.
        /// </summary>
        private void fileSystemWatcher1_Changed(object sender, FileSystemEventArgs e)
        {
            if (UILogin.isCompleUI)
                APIAdapter.ScriptsChange(0);
        }

        private void fileSystemWatcher1_Created(object sender, FileSystemEventArgs e)
        {
            if (UILogin.isCompleUI)
                APIAdapter.ScriptsChange(1);
        }

        private void fileSystemWatcher1_Deleted(object sender, FileSystemEventArgs e)
        {
            if (UILogin.isCompleUI)
                APIAdapter.ScriptsChange(2);
        }

        private void fileSystemWatcher1_Renamed(object sender, RenamedEventArgs e)
        {
            if (UILogin.isCompleUI)
                APIAdapter.ScriptsChange(3);
        }

        /// <summary>
        /// On each idle pass, the NumLock and CapsLock states are copied into fields. AddKeyDIC or
        /// RemoveKeyDIC is called only when CheckIsActivated differs from the stored
        /// CurrentIsActivated. Any exception during the pass is caught and ignored.
        /// </summary>
        private void Application_Idle(object sender, EventArgs e)
        {
            try
            {
                if (System.Windows.Forms.Control.IsKeyLocked(System.Windows.Forms.Keys.NumLock))
                {
                    isNumLockStart = true;
                }
                else
                {
                    isNumLockStart = false;
                }

                if (System.Windows.Forms.Control.IsKeyLocked(System.Windows.Forms.Keys.CapsLock))
                {
                    isCapsLockStart = true;
                }
                else
                {
                    isCapsLockStart = false;
                }

                bool isActivated = CheckIsActivated();
                if (isActivated != CurrentIsActivated)
                {
                    CurrentIsActivated = isActivated;

                    if (isActivated)
                    {
                        AddKeyDIC();
                    }else
                    {
                        RemoveKeyDIC();
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }
    }
}
