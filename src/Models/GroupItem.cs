/*
 * Represents one device group as a bindable item with a "Name(Count)" label, a check state driven
 * by how many member devices are selected, and commands that rename the group, delete it, or add
 * or remove the currently selected devices. Each command first calls a UIGrouping server operation
 * and, only on success, mirrors the change into shared state on PublicVar: MenuGroupList,
 * GroupList and GroupList2 on the main window view model, and DeviceList on the device page. Id -1
 * collects devices whose Groupids list is empty, and ids of 0 or below cannot be move targets.
 * After a membership change, counts are recomputed for the target group and -1, then the device
 * page is rebuilt through InitGroup.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ValdeTec.Network;
using ValdeTec.UIHandle;
using ValdeTec.Views.Pages;
using ValdeTec.Views.Windows;
using MultiLanguageForXAML;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ValdeTec.Models
{
    public class GroupItem : ObservableObject
    {
        /// <summary>
        /// Binds each command to its handler; the delete and both move handlers return Task and are
        /// wrapped in AsyncRelayCommand.
        /// </summary>
        public GroupItem()
        {
            EditGroupCommand = new RelayCommand(OnEditGroup);
            DeleteGroupCommand = new AsyncRelayCommand(OnDeleteGroup);
            MoveToGroupCommand = new AsyncRelayCommand(MoveToGroup);
            CheckedMoveToGroupCommand = new AsyncRelayCommand(CheckedMoveToGroup);

        }

        /// <summary>
        /// Server group id. Id -1 is treated as the group of devices with no group ids, id 0 is
        /// skipped by every recount, and MoveToGroupHandle refuses any id of 0 or below.
        /// </summary>
        public int Id { get; set; }

        public int Index { get; set; } 

        private string _name;
        /// <summary>
        /// Setting the name also pushes a new ShowName so the label binding updates; Name "Lab"
        /// with Count 3 shows "Lab(3)".
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                SetProperty(ref _name, value);
                ShowName = $"{_name}({_count})";
            }
        }
        private int _count;

        /// <summary>
        /// Like Name, setting Count refreshes ShowName, but it does not re-evaluate IsChecked; that
        /// happens only when SelectCount changes, so callers assign Count first and SelectCount
        /// after.
        /// </summary>
        public int Count
        {
            get { return _count; }
            set
            {
                SetProperty(ref _count, value);
                ShowName = $"{_name}({_count})";
            }
        }

        private int _selectCount;

        /// <summary>
        /// Drives the group check box. When a change makes SelectCount equal to a non-zero Count,
        /// IsChecked becomes true; any other changed value clears it. With Count 4, going from 3 to
        /// 4 checks the group and going back to 3 unchecks it. Assigning the same value again does
        /// nothing, because SetProperty then returns false.
        /// </summary>
        public int SelectCount
        {
            get { return _selectCount; }
            set
            {
                if (SetProperty(ref _selectCount, value))
                {
                    if (_selectCount == _count && _count != 0)
                    {
                        if (!IsChecked)
                        {
                            if (_count == 0)
                                IsChecked = false;
                            else
                                IsChecked = true;
                        }
                    }
                    else
                    {
                        if (IsChecked)
                        {
                            IsChecked = false;
                        }
                    }
                }
            }
        }

        private string _showName;
        /// <summary>
        /// The getter rebuilds the text from Name and Count on every read, so a value assigned
        /// through the setter lasts only until the next read; the setter's effect is raising
        /// PropertyChanged.
        /// </summary>
        public string ShowName
        {
            get
            {
                return FormatShowName();
               
            }
            set
            {
                SetProperty(ref _showName, value);
            }
        }

        private string FormatShowName()
        {
            _showName = $"{Name}({Count})";
            return _showName;
        }

        private bool _isChecked;
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                SetProperty(ref _isChecked, value);
            }
        }

        private bool _isMenuChecked;
        /// <summary>
        /// Marks this group's entry in the group menu. MoveToGroup sets it, and CheckedMoveToGroup
        /// reads it to decide between adding and removing the selected devices.
        /// </summary>
        public bool IsMenuChecked
        {
            get { return _isMenuChecked; }
            set
            {
                SetProperty(ref _isMenuChecked, value);
            }
        }

        private bool _isVisible;

        /// <summary>
        /// The getter ignores the stored field and depends only on Id, returning false for 0 and
        /// -1; the setter still stores the value and notifies.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                if (Id == 0 || Id == -1)
                {
                    return false;
                } 
                else
                {
                    return true;
                }
            }
            set
            {
                 
                SetProperty(ref _isVisible, value);
            }
        }


        public IRelayCommand EditGroupCommand { get; }
        /// <summary>
        /// Renames the group through a modal input dialog. When MainWindow.isLimit is set and
        /// CheckIsExisttCloud returns false, the buy window is shown instead; the delete and move
        /// commands use the same check.
        /// </summary>
        private void OnEditGroup()
        {
            if (MainWindow.isLimit && !MApiHttpClient.CheckIsExisttCloud())
            {
                PublicVar.ThisWin.ShowBuyWindow();
                return;
            }

            var newWindow = new InputWindow(LanService.Get("device.mouseMenu.shareDevice.editGroupName"), this.Name, LanService.Get("quickScripGroupDialog.edit.title"), 10, 420, 187,"");
            newWindow.Owner = PublicVar.ThisWin;
            // A non-empty name is sent to the server, and only a successful result renames this
            // item and the MenuGroupList entry with the same Id, which is a separate object. The
            // dialog closes after confirm whatever the outcome, including when the name is empty.
            newWindow.ConfirmClicked += async (name) =>
            {
                if (!string.IsNullOrEmpty(name))
                {
                   var res =  await UIGrouping.Instance.UpdateGroupName(this.Id, name);
                    if (res)
                    {
                        this.Name = name;
                        var item = PublicVar.ThisWin.ViewModel.MenuGroupList.FirstOrDefault(X=>X.Id== this.Id);
                        if(item != null)
                        {
                            item.Name = name;
                        }
                    }
                     
                }
                newWindow.Close();
            };
            newWindow.CancelClicked += () =>
            {
            };
            newWindow.ShowDialog();

        

        }

        public IAsyncRelayCommand DeleteGroupCommand { get; }
        /// <summary>
        /// Deletes the group on the server, then removes it from the menu list, both group lists
        /// and every device's Groupids, adding devices left with no group to the -1 group's totals.
        /// </summary>
        private async Task OnDeleteGroup()
        {
            if (MainWindow.isLimit && !MApiHttpClient.CheckIsExisttCloud())
            {
                PublicVar.ThisWin.ShowBuyWindow();
                return;
            }


            if (await UIGrouping.Instance.deleteDeviceGroup(this.Id))
            {
                var removeItem = PublicVar.ThisWin.ViewModel.MenuGroupList.FirstOrDefault(x => x.Id == this.Id);
                if (removeItem != null)
                {
                    PublicVar.ThisWin.ViewModel.MenuGroupList.Remove(removeItem);
                }

                // Devices whose only group was this one end with empty Groupids, which is what the
                // -1 group counts, so they are collected to raise its totals.
                var newDefaultDevices =  PublicVar.DevicePage.ViewModel.DeviceList.Where(x=>x.Groupids.Contains(this.Id)).ToList();
                List<DeviceItem> moveToDefaultDevices = new List<DeviceItem>();

                foreach (var item in newDefaultDevices)
                {
                    item.Groupids.Remove(this.Id);
                    if (item.Groupids.Count == 0)
                    {
                        moveToDefaultDevices.Add(item);
                    }
                }

                // The -1 group may sit in either list. GroupList is searched first, and only the
                // one item found gets the increments.
                var defaultItem = PublicVar.ThisWin.ViewModel.GroupList.FirstOrDefault(X => X.Id == -1);
                if(defaultItem is null)
                {
                    defaultItem = PublicVar.ThisWin.ViewModel.GroupList2.FirstOrDefault(X => X.Id == -1);
                }

                if (defaultItem != null)
                {
                    // Count rises only for non-hidden devices, matching the recount in
                    // MoveToGroupHandle, while SelectCount rises for any selected device. Count is
                    // raised before SelectCount so the check-state test in SelectCount sees the
                    // new total.
                    foreach (var item in moveToDefaultDevices)
                    {
                        if (!item.IsHide)
                        {
                            defaultItem.Count++;
                        }

                        if (item.IsSelected)
                        {
                            defaultItem.SelectCount++;
                        }
                    }
                }


                // The last GroupList entry is captured before removal, so that when the deleted
                // group was last, the list box selection moves back to index 0.
                var currentY = PublicVar.ThisWin.ViewModel.GroupList.LastOrDefault();
                var removeItemFromList1 = PublicVar.ThisWin.ViewModel.GroupList.FirstOrDefault(x => x.Id == this.Id);
                if (removeItemFromList1 != null)
                {
                    PublicVar.ThisWin.ViewModel.GroupList.Remove(removeItemFromList1);
                }

                removeItemFromList1 = PublicVar.ThisWin.ViewModel.GroupList2.FirstOrDefault(x => x.Id == this.Id);
                if (removeItemFromList1 != null)
                {
                    PublicVar.ThisWin.ViewModel.GroupList2.Remove(removeItemFromList1);
                }

                if(currentY.Id == this.Id)
                {
                    PublicVar.ThisWin.GroupListBox.SelectedIndex = 0;
                }


            }

        }


        public IAsyncRelayCommand MoveToGroupCommand { get; }

        public IAsyncRelayCommand CheckedMoveToGroupCommand { get; }


        /// <summary>
        /// 移除菜单的选择状态，把状态给到主菜单，以用来显示到底是左键还是右键操作的
        /// </summary>
        /// <returns></returns>
        public async Task MoveToGroup()
        {
            // Marks the menu entry as checked, then adds every selected device to this group.
            if (MainWindow.isLimit && !MApiHttpClient.CheckIsExisttCloud())
            {
                PublicVar.ThisWin.ShowBuyWindow();
                return;
            }

            this.IsMenuChecked = true;
            await MoveToGroupHandle(true);
        }

        /// <summary>
        /// 移除菜单的选择状态，把状态给到主菜单，以用来显示到底是左键还是右键操作的
        /// </summary>
        /// <returns></returns>
        public async Task CheckedMoveToGroup()
        {
            if (MainWindow.isLimit && !MApiHttpClient.CheckIsExisttCloud())
            {
                PublicVar.ThisWin.ShowBuyWindow();
                return;
            }

            // This runs only when the group menu was opened with the flag set, this entry is
            // checked and the isGroupMoveDelete setting is "1". The selected devices are first
            // removed from each other group the server reports for them that also exists in
            // MenuGroupList, so the move leaves them in this group alone. For example, devices in
            // groups 2 and 3 moved to 5 are removed from 2 and 3, then added to 5.
            if (DevicePage.IsOpenGroupMenuTime && this.IsMenuChecked && !string.IsNullOrEmpty(PublicVar.Setting.isGroupMoveDelete) && PublicVar.Setting.isGroupMoveDelete == "1")
            {
                var selectDevices = PublicVar.DevicePage.ViewModel.DeviceList.Where(X => X.IsSelected).ToList().Select(x => x.DeviceId).ToList();
                var oldGroups = await UIGrouping.Instance.GetGroupIdsByDeviceIds(selectDevices);
               foreach (var group in oldGroups)
                {
                    if(group != this.Id)
                    {
                        var deleteItem = PublicVar.ThisWin.ViewModel.MenuGroupList.FirstOrDefault(x => x.Id == group);
                        if(deleteItem != null)
                        {
                            await deleteItem.MoveToGroupHandle(false);
                        }
                    }
                }
                // Clearing the flag means later toggles, until it is set again, only add or remove
                // and leave other groups untouched.
                DevicePage.IsOpenGroupMenuTime = false;
            }
  


            // A checked entry adds the selected devices to this group; an unchecked one removes
            // them.
            await MoveToGroupHandle(this.IsMenuChecked);

        }

        /// <summary>
        /// Applies a membership change to every device with IsSelected set. The server is updated
        /// first, and only on success do local Groupids, visibility and group counts follow. Ids of
        /// 0 or below return at once with no change.
        /// </summary>
        public async Task MoveToGroupHandle(bool isChecked)
        {
         
            int groupId = this.Id;
            if (groupId <= 0)
            {
                return;
            }

            var moveDevice = new Dictionary<int, List<string>>();
            // Adding or removing devices can change only the totals of this group and of -1, which
            // counts devices with no group, so only these two are recounted below.
            var modifyGroupId = new List<int>() { groupId, -1 };

          var selectDevices =  PublicVar.DevicePage.ViewModel.DeviceList.Where(X => X.IsSelected).ToList();


            if (isChecked)
            {
                UIResponse updGroupResponse = await UIGrouping.Instance.updateDeviceGroup(groupId, selectDevices.Select(x => x.DeviceId).ToList());

                // On failure the server message is shown and no local state is changed.
                if (updGroupResponse.Code != UIResponseCode.Success)
                {
                    PublicVar.ShowMeg(updGroupResponse.Message);
                    return;
                }
            }
            else
            {
                UIResponse response = await UIGrouping.Instance.removeDeviceGroup(groupId, selectDevices.Select(x => x.DeviceId).ToList());
                if (response.Code != UIResponseCode.Success)
                {
                    PublicVar.ShowMeg(response.Message);
                    return;
                }
            }

            foreach (var item in selectDevices)
            {
                if (isChecked)
                {
                    // The Contains checks keep Groupids free of duplicates and leave it unchanged
                    // when the same change is applied twice.
                    if (!item.Groupids.Contains(groupId))
                    {
                        item.Groupids.Add(groupId);
                    }
                }
                else
                {
                    if (item.Groupids.Contains(groupId))
                    {
                        item.Groupids.Remove(groupId);
                    }
                }


                // A shown device that no longer holds groupId, which can happen only after a
                // removal, is hidden. A hidden device that belongs to the currently selected group
                // is shown.
                if (item.IsVisible)
                {
                    if (!item.Groupids.Contains(groupId))
                    {
                        item.IsVisible = false;
                    }
                }
                else
                {
                    if (item.Groupids.Contains(PublicVar.DevicePage.ViewModel.currentSelectGroupId))
                    {
                        item.IsVisible = true;
                    }

                }
            }



            // Both lists can hold an item with the same Id, so each is recounted separately.
            // Counts exclude devices with IsHide set, and Count is assigned before SelectCount so
            // the check state compares against the new total: 4 non-hidden members, all selected,
            // give Count 4, SelectCount 4 and IsChecked true.
            foreach (var item in PublicVar.ThisWin.ViewModel.GroupList)
            {
                if (item.Id == 0 || !modifyGroupId.Contains(item.Id))
                {
                    continue;
                }
                List<DeviceItem> modifyDevicesGroup;
                if (item.Id == -1)
                {
                    modifyDevicesGroup = PublicVar.DevicePage.ViewModel.DeviceList.Where(x => x.Groupids.Count == 0 && !x.IsHide).ToList();
                }
                else
                {
                    modifyDevicesGroup = PublicVar.DevicePage.ViewModel.DeviceList.Where(x => x.Groupids.Contains(item.Id) && !x.IsHide).ToList();
                }

                item.Count = modifyDevicesGroup.Count();
                item.SelectCount = modifyDevicesGroup.Where(x => x.IsSelected).Count();

            }

            foreach (var item in PublicVar.ThisWin.ViewModel.GroupList2)
            {
                if (item.Id == 0 || !modifyGroupId.Contains(item.Id))
                {
                    continue;
                }
                List<DeviceItem> modifyDevicesGroup;
                if (item.Id == -1)
                {
                    modifyDevicesGroup = PublicVar.DevicePage.ViewModel.DeviceList.Where(x => x.Groupids.Count == 0 && !x.IsHide).ToList();
                }
                else
                {
                    modifyDevicesGroup = PublicVar.DevicePage.ViewModel.DeviceList.Where(x => x.Groupids.Contains(item.Id) && !x.IsHide).ToList();
                }

                item.Count = modifyDevicesGroup.Count();
                item.SelectCount = modifyDevicesGroup.Where(x => x.IsSelected).Count();

            }

            // Rebuilds the device page for the currently selected group so the membership changes
            // show in its list.
            PublicVar.DevicePage.ViewModel.InitGroup(PublicVar.DevicePage.ViewModel.currentSelectGroupId);

        }

        /// <summary>
        /// A static variant that adds the given device ids to groupId without reading IsSelected.
        /// It returns null when groupId is 0 or below or when the server call fails; otherwise it
        /// returns the ids not found in DeviceList, which were neither sent nor changed. For
        /// example, ids A, B and C with only A and C loaded sends A and C and returns [B].
        /// </summary>
        public static async Task<List<string>> MoveToGroupHandleBack(int groupId, List<string> deviceIds)
        {
            var isChecked = true;
            if (groupId <= 0)
            {
                return null;
            }

            var moveDevice = new Dictionary<int, List<string>>();
            var modifyGroupId = new List<int>() { groupId, -1 };

            var selectDevices = PublicVar.DevicePage.ViewModel.DeviceList.Where(x => deviceIds.Contains(x.DeviceId)).ToList();
            // Except also drops duplicates, so an id that is passed twice and not found appears
            // once in the result.
            var noDelelteDeviceIds = deviceIds.Except(selectDevices.Select(x => x.DeviceId)).ToList();

            if (isChecked)
            {
                UIResponse updGroupResponse = await UIGrouping.Instance.updateDeviceGroup(groupId, selectDevices.Select(x => x.DeviceId).ToList());

                if (updGroupResponse.Code != UIResponseCode.Success)
                {
                    PublicVar.ShowMeg(updGroupResponse.Message);
                    return null;
                }
            }
            else
            {
                UIResponse response = await UIGrouping.Instance.removeDeviceGroup(groupId, selectDevices.Select(x => x.DeviceId).ToList());
                if (response.Code != UIResponseCode.Success)
                {
                    PublicVar.ShowMeg(response.Message);
                    return null;
                }
            }

            foreach (var item in selectDevices)
            {
                if (isChecked)
                {
                    if (!item.Groupids.Contains(groupId))
                    {
                        item.Groupids.Add(groupId);
                    }
                }
                else
                {
                    if (item.Groupids.Contains(groupId))
                    {
                        item.Groupids.Remove(groupId);
                    }
                }


                if (item.IsVisible)
                {
                    if (!item.Groupids.Contains(groupId))
                    {
                        item.IsVisible = false;
                    }
                }
                else
                {
                    if (item.Groupids.Contains(PublicVar.DevicePage.ViewModel.currentSelectGroupId))
                    {
                        item.IsVisible = true;
                    }

                }
            }



            // Same recount as MoveToGroupHandle, limited to groupId and -1 in both lists.
            foreach (var item in PublicVar.ThisWin.ViewModel.GroupList)
            {
                if (item.Id == 0 || !modifyGroupId.Contains(item.Id))
                {
                    continue;
                }
                List<DeviceItem> modifyDevicesGroup;
                if (item.Id == -1)
                {
                    modifyDevicesGroup = PublicVar.DevicePage.ViewModel.DeviceList.Where(x => x.Groupids.Count == 0 && !x.IsHide).ToList();
                }
                else
                {
                    modifyDevicesGroup = PublicVar.DevicePage.ViewModel.DeviceList.Where(x => x.Groupids.Contains(item.Id) && !x.IsHide).ToList();
                }

                item.Count = modifyDevicesGroup.Count();
                item.SelectCount = modifyDevicesGroup.Where(x => x.IsSelected).Count();

            }

            foreach (var item in PublicVar.ThisWin.ViewModel.GroupList2)
            {
                if (item.Id == 0 || !modifyGroupId.Contains(item.Id))
                {
                    continue;
                }
                List<DeviceItem> modifyDevicesGroup;
                if (item.Id == -1)
                {
                    modifyDevicesGroup = PublicVar.DevicePage.ViewModel.DeviceList.Where(x => x.Groupids.Count == 0 && !x.IsHide).ToList();
                }
                else
                {
                    modifyDevicesGroup = PublicVar.DevicePage.ViewModel.DeviceList.Where(x => x.Groupids.Contains(item.Id) && !x.IsHide).ToList();
                }

                item.Count = modifyDevicesGroup.Count();
                item.SelectCount = modifyDevicesGroup.Where(x => x.IsSelected).Count();

            }

            PublicVar.DevicePage.ViewModel.InitGroup(PublicVar.DevicePage.ViewModel.currentSelectGroupId);
            return noDelelteDeviceIds;

        }


    }
}
