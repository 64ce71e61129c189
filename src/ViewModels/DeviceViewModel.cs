/*
 * Holds the device page's list of connected devices and keeps three things in step as devices
 * connect, disconnect, get selected or get filtered out: the list itself, the set of selected
 * device ids, and the Count and SelectCount counters on the main window's two group lists.
 * Connections arrive through OnOpenWebSocketDeviceConnect, which either replaces a known entry in
 * place or inserts a new one at its MarkNo position. Disconnections go through OnUdpBreak, which
 * removes each entry or keeps it as a disconnected placeholder. InitGroup and SetIsHide recompute
 * visibility and counts from currentSelectGroupId and currentConnectTypeIndex. Every selection
 * change calls checkDeviceChange so open tool windows refresh, and mirrors the selected count into
 * SyncCount when batch sync is on.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Disruptor;
using ValdeTec.Api;
using ValdeTec.Api.Common;
using ValdeTec.Controls;
using ValdeTec.Models;
using ValdeTec.Tools;
using ValdeTec.UIHandle;
using ValdeTec.Views.Pages;
using ValdeTec.Views.Windows;
using Google.Protobuf;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Security.Policy;
using System.Windows;
using System.Xml.Linq;
using Point = System.Windows.Point;

namespace ValdeTec.ViewModels;

public partial class DeviceViewModel : ObservableObject
{
    /// <summary>
    /// New entries are inserted at the position found by FindInsertIndexByMarkNo, and entries that
    /// reconnect replace their old slot, so an entry keeps its place across reconnects.
    /// </summary>
    [ObservableProperty] private ObservableCollection<DeviceItem> _deviceList = new ObservableCollection<DeviceItem>();
    [ObservableProperty] private bool _isShowContextMenu;
    [ObservableProperty] private bool _isFocusable;
    [ObservableProperty] private bool _isShowRemoveGroupContextMenu;
    [ObservableProperty] private int _uniformGriColumns;
    [ObservableProperty] private bool _isShowName;
    [ObservableProperty] private bool _isShowNo;
    [ObservableProperty] private bool _isShowBookMark;
    [ObservableProperty] private bool _isShowSmallButton;
    [ObservableProperty] private int _headerHeight;
    [ObservableProperty] private string _countGlpbal;
    [ObservableProperty] private bool _isSmallFPS;
    /// <summary>
    /// Read only in RemoveSelectedDeviceIds. While false, a checked deselect is refused for a
    /// device that has no host page and no list entry showing its number.
    /// </summary>
    public static bool isPasIsVisible = false;
    /// <summary>
    /// Static, so the first connection seen by any instance collapses the not-connected page and
    /// navigates to the device page, and this happens only once.
    /// </summary>
    public static bool isFirst = true;
    /// <summary>
    /// One-shot flag consumed by InitGroup: when it is set, the next InitGroup clears it and sorts
    /// DeviceList once.
    /// </summary>
    public static bool isSort = false;
    /// <summary>
    /// 0 selects the all-devices group, -1 the ungrouped group, and a positive value a custom group
    /// id. InitGroup sets it, and OnOpenWebSocketDeviceConnect reads it to decide whether an
    /// arriving device is visible.
    /// </summary>
    public int currentSelectGroupId = 0;
    /// <summary>
    /// Connect-type filter 0 to 4, mapped to IsHide by identical switches in
    /// OnOpenWebSocketDeviceConnect and SetIsHide; both switches must change together.
    /// </summary>
    public int currentConnectTypeIndex = 0;

    /// <summary>
    /// Group SelectCount counters are adjusted only by the add and remove methods below, so editing
    /// this list directly leaves those counters out of step.
    /// </summary>
    public List<string> SelectedDeviceIds = new();

    public DeviceViewModel()
    {
        IsFocusable = true;
    }
    /// <summary>
    /// Cleared only when the tip is actually shown, so later connections keep checking until one
    /// matches.
    /// </summary>
    private bool isFirstShowInfoBarTip = true;
    /// <summary>
    /// Selects a device only when its id is non-empty, not already selected, and present in
    /// DeviceList. On success it increments SelectCount on the all group (id 0), and on either the
    /// ungrouped group (id -1) or every custom group the device belongs to.
    /// </summary>
    public void AddSelectedDeviceIds(DeviceItem dataModel)
    {
        try
        {
            if(string.IsNullOrEmpty(dataModel.DeviceId))
                return;
            // An id that is already selected falls to the else branch, where only a disconnected
            // device is deselected. A connected duplicate does nothing, so counters are never
            // incremented twice for one id.
            if (!SelectedDeviceIds.Contains(dataModel.DeviceId) && DeviceList.Any(x => x.DeviceId == dataModel.DeviceId))
            {
                // A disconnected or hidden device is refused, and its IsSelected flag is cleared
                // so the UI does not show it ticked without it being in the selection.
                if (dataModel.IsDisConnect)
                {
                    if (dataModel.IsSelected)
                    {
                        dataModel.IsSelected = false;
                    }
                    return;
                }
                if(dataModel.IsHide)
                {
                    if (dataModel.IsSelected)
                    {
                        dataModel.IsSelected = false;
                    }
                    return;
                }
                // The id is added before checkDeviceChange so the refreshed windows see the new
                // selection.
                SelectedDeviceIds.Add(dataModel.DeviceId);

              
                checkDeviceChange();


                var currentGroup = PublicVar.ThisWin.ViewModel.GroupList.FirstOrDefault(x => x.Id == 0);//全部组
                if (currentGroup != null) currentGroup.SelectCount += 1;//+1
                // For the ungrouped case GroupList is searched first and GroupList2 only as a
                // fallback, so the -1 group is bumped once. For grouped devices both lists are
                // updated, so a group id present in both lists gets +1 in each.
                if (dataModel.Groupids.Count == 0)
                {/////在未分组中
                    GroupItem group1 = PublicVar.ThisWin.ViewModel.GroupList.FirstOrDefault(x => x.Id == -1);
                    if (group1 != null)
                        group1.SelectCount += 1;
                    else
                    {
                        group1 = PublicVar.ThisWin.ViewModel.GroupList2.FirstOrDefault(x => x.Id == -1);
                        if (group1 != null)
                            group1.SelectCount += 1;
                    }

                }
                else
                {
                    var groupList = PublicVar.ThisWin.ViewModel.GroupList.Where(x => dataModel.Groupids.Contains(x.Id));
                    if (groupList != null)
                    {
                        foreach (var item in groupList)
                        {
                            item.SelectCount += 1;
                        }
                    }

                    groupList = PublicVar.ThisWin.ViewModel.GroupList2.Where(x => dataModel.Groupids.Contains(x.Id));
                    if (groupList != null)
                    {
                        foreach (var item in groupList)
                        {
                            item.SelectCount += 1;
                        }
                    }
                }
            }
            else
            {
                if(dataModel.IsDisConnect)
                {
                    SelectedDeviceIds.Remove(dataModel.DeviceId);
                    if (dataModel.IsSelected)
                    {
                        dataModel.IsSelected = false;
                    }
                }
            }
        }
        finally
        {
            // Placed in finally so SyncCount is refreshed even on the early returns above. The
            // count is read through PublicVar.DevicePage.ViewModel, not through this instance.
            if (PublicVar.ThisWin.ViewModel.IsBathSync)
                PublicVar.ThisWin.ViewModel.SyncCount = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count.ToString();
        }


    }

    /// <summary>
    /// Deselects a device and decrements the same counters that AddSelectedDeviceIds increments.
    /// With isCheck true, disconnected devices are left alone, and, while isPasIsVisible is false,
    /// a device with no host page and no entry showing its number is re-ticked and kept selected.
    /// SetIsHide passes isCheck false to skip those checks.
    /// </summary>
    public void RemoveSelectedDeviceIds(DeviceItem dataModel, bool isCheck = true)
    {
        try
        {
            if (isCheck)
            {
                if (dataModel.IsDisConnect)
                    return;
                if (!isPasIsVisible && !PublicVar.HostDevicePageDic.ContainsKey(dataModel.DeviceId) && !DeviceList.Any(x => x.DeviceId == dataModel.DeviceId && x.IsNumberVisible) && !dataModel.IsDisConnect)
                {
                    dataModel.IsSelected = true;
                    return;
                }
            }
            // This check runs even when isCheck is false. Unless host_display_mode is "2", a
            // device with an open host page is re-ticked and re-added. The re-add is a no-op when
            // the id is already in the selection.
            if (PublicVar.Setting.host_display_mode != "2" && PublicVar.HostDevicePageDic.ContainsKey(dataModel.DeviceId))
            {
                dataModel.IsSelected = true;
                AddSelectedDeviceIds(dataModel);
                return;
            }
            // Counters drop only when the id was really selected, so repeated removes cannot push
            // SelectCount below the number of selected devices.
            if (SelectedDeviceIds.Contains(dataModel.DeviceId))
            {
                SelectedDeviceIds.Remove(dataModel.DeviceId);
                checkDeviceChange();
                var currentGroup = PublicVar.ThisWin.ViewModel.GroupList.FirstOrDefault(x => x.Id == 0);//全部组
                if (currentGroup != null) currentGroup.SelectCount -= 1;//-1
                if (dataModel.Groupids.Count == 0)
                {/////在未分组中
                    GroupItem group1 = PublicVar.ThisWin.ViewModel.GroupList.FirstOrDefault(x => x.Id == -1);
                    if (group1 != null)
                        group1.SelectCount -= 1;
                    else
                    {
                        group1 = PublicVar.ThisWin.ViewModel.GroupList2.FirstOrDefault(x => x.Id == -1);
                        if (group1 != null)
                            group1.SelectCount -= 1;
                    }
                }
                else
                {
                    var groupList = PublicVar.ThisWin.ViewModel.GroupList.Where(x => dataModel.Groupids.Contains(x.Id));
                    if (groupList != null)
                    {
                        foreach (var item in groupList)
                        {
                            item.SelectCount -= 1;
                        }
                    }
                    groupList = PublicVar.ThisWin.ViewModel.GroupList2.Where(x => dataModel.Groupids.Contains(x.Id));
                    if (groupList != null)
                    {
                        foreach (var item in groupList)
                        {
                            item.SelectCount -= 1;
                        }
                    }
                }
            }
        }
        finally
        {
            if (PublicVar.ThisWin.ViewModel.IsBathSync)
                PublicVar.ThisWin.ViewModel.SyncCount = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count.ToString();
        }



    }
    /// <summary>
    /// Called after each change to SelectedDeviceIds. For each tool window that exists and is
    /// visible, it queues a refresh on the UI thread so the window reflects the current selection.
    /// InputFormDevice is refreshed whenever it is non-null, with no visibility check.
    /// </summary>
    public void checkDeviceChange()
    {
        if(InputForm.InputFormDevice != null)
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() => InputForm.InputFormDevice.CheckTitle());
        if (PublicVar.ModifySizeWindow != null && PublicVar.ModifySizeWindow.IsVisible)
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() => PublicVar.ModifySizeWindow.CheckTitle());
        if (PublicVar.AddContactWindow != null && PublicVar.AddContactWindow.IsVisible)
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() => PublicVar.AddContactWindow.CheckTitle());
        if (PublicVar.ModifyNoWindow != null && PublicVar.ModifyNoWindow.IsVisible)
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() => PublicVar.ModifyNoWindow.CheckTitle());
        if (PublicVar.ModifyBatteryWindow != null && PublicVar.ModifyBatteryWindow.IsVisible)
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() => PublicVar.ModifyBatteryWindow.CheckTitle());
        if (PublicVar.ADBWindow != null && PublicVar.ADBWindow.IsVisible)
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() => PublicVar.ADBWindow.CheckTitle());
        if (PublicVar.AppManageWindow != null && PublicVar.AppManageWindow.IsVisible)
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() => PublicVar.AppManageWindow.CheckTitle());
        if (PublicVar.SwitchInputWindow != null && PublicVar.SwitchInputWindow.IsVisible)
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() => PublicVar.SwitchInputWindow.CheckTitle());
        // These two windows re-run their view model Init instead of only refreshing a title.
        if (PublicVar.SetRecordWindow != null && PublicVar.SetRecordWindow.IsVisible)
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() => PublicVar.SetRecordWindow.ViewModel.Init());
        if (PublicVar.ScriptsWindow != null && PublicVar.ScriptsWindow.IsVisible)
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() => PublicVar.ScriptsWindow.InitTitle());
        if (PublicVar.DeviceShareWindow != null && PublicVar.DeviceShareWindow.IsVisible)
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() => PublicVar.DeviceShareWindow.ViewModel.Init());
    }


    /// <summary>
    /// 找出目标Mark 插入位置
    /// </summary>
    private static int FindInsertIndexByMarkNo(ObservableCollection<DeviceItem> collection, int targetMarkNo, bool isAscending)
    {
        // Lower-bound binary search that returns the first index whose MarkNo is at or after the
        // target in the chosen order, or Count to append. An equal MarkNo is therefore placed
        // before existing equals. Example, ascending [1,3,3,7] with target 3: mid 1 gives cmp 0,
        // so result is 1 and right is 0; mid 0 gives 1<3, so left is 1; it returns 1. Target 9
        // returns 4. The collection must already be ordered the same way.
        int left = 0;
        int right = collection.Count - 1;
        int result = collection.Count;
        while (left <= right)
        {
            // Written as left+(right-left)/2 so that large indices cannot overflow, as left+right
            // could.
            int mid = left + (right - left) / 2;
            var midValue = collection[mid].MarkNo;
            int cmp = isAscending
                ? midValue.CompareTo(targetMarkNo)
                : targetMarkNo.CompareTo(midValue);

            // A match is recorded and the search continues to the left, so the earliest qualifying
            // index is the one kept.
            if (cmp >= 0)
            {
                result = mid;
                right = mid - 1;
            }
            else
            {
                left = mid + 1;
            }
        }
        return result;
    }
    /// <summary>
    /// Handles a device that is connecting. It sets the loading icon, derives IsVisible and IsHide
    /// from the current group and the connect-type filter, and then takes one of two paths. An
    /// existing entry (same Orideviceid, or a disconnected entry with the same DeviceId whose
    /// Orideviceid matches loosely) is replaced in place without touching counters. Otherwise the
    /// device is inserted by MarkNo and counted into its groups.
    /// </summary>
    public void OnOpenWebSocketDeviceConnect(DeviceItem deviceConnectModelInput)
    {
        if (isFirst)
        {
            isFirst = false;
            PublicVar.ThisWin.unConnectPage.Visibility = Visibility.Collapsed;
            PublicVar.ThisWin.RootFrame.Navigate(PublicVar.DevicePage);
        }
        deviceConnectModelInput.Icon = ValdeTec.Api.Common.ImageSourceHelper.GetDeviceLoading(deviceConnectModelInput.ConnectType == ValdeTec.Model.ConnectType.USB);
        // Visibility is only ever raised to true in this block. A device outside the current group
        // keeps the IsVisible it arrived with, unless the filter hides it further down.
        if (currentSelectGroupId > 0)
        {//选中自定义组
            if (deviceConnectModelInput.Groupids.Contains(currentSelectGroupId))
                deviceConnectModelInput.IsVisible = true;
        }
        else
        {
            if (currentSelectGroupId == 0)
                deviceConnectModelInput.IsVisible = true;
            // The ungrouped view (-1) shows only devices with an empty Groupids.
            if (deviceConnectModelInput.Groupids.Count == 0 && currentSelectGroupId == -1)//在未分组中
                deviceConnectModelInput.IsVisible = true;
        }

        // 0 shows every device; 1 shows ConnectType value 0; 2 shows OTG with isOtg false; 3 shows
        // OTG with isOtg true; 4 shows Cloud; any other index shows every device.
        switch (currentConnectTypeIndex)
        {
            case 0:
                deviceConnectModelInput.IsHide = false;
                break;
            case 1:
                if (deviceConnectModelInput.ConnectType == 0)
                {
                    deviceConnectModelInput.IsHide = false;
                }
                else
                {
                    deviceConnectModelInput.IsHide = true;
                }
                break;
            case 2:
                if (deviceConnectModelInput.ConnectType == ValdeTec.Model.ConnectType.OTG && deviceConnectModelInput.isOtg == false)
                {
                    deviceConnectModelInput.IsHide = false;
                }
                else
                {
                    deviceConnectModelInput.IsHide = true;
                }
                break;
            case 3:
                if (deviceConnectModelInput.ConnectType == ValdeTec.Model.ConnectType.OTG && deviceConnectModelInput.isOtg)
                {
                    deviceConnectModelInput.IsHide = false;
                }
                else
                {
                    deviceConnectModelInput.IsHide = true;
                }
                break;
            case 4:
                if (deviceConnectModelInput.ConnectType == ValdeTec.Model.ConnectType.Cloud)
                {
                    deviceConnectModelInput.IsHide = false;
                }
                else
                {
                    deviceConnectModelInput.IsHide = true;
                }
                break;
            default:
                deviceConnectModelInput.IsHide = false;
                break;
        }
        // The filter overrides the group choice, so a hidden device is never visible.
        if (deviceConnectModelInput.IsHide)
            deviceConnectModelInput.IsVisible = false;
        // An exact Orideviceid match means the device is already listed and counted. The new
        // object takes its slot, and the group counts stay as they were.
        var deviceItem = DeviceList.FirstOrDefault(x => x.Orideviceid == deviceConnectModelInput.Orideviceid);
        if (deviceItem != null)
        {//已存在
            var storeindex = DeviceList.IndexOf(deviceItem);
            DeviceList[storeindex] = deviceConnectModelInput;
            DeviceList[storeindex].MarkName = deviceConnectModelInput.MarkName;
            DeviceList[storeindex].IsShare = deviceConnectModelInput.IsShare;
            DeviceList[storeindex].IsBeShare = deviceConnectModelInput.IsBeShare;
            PublicVar.DevicePage.SetRefreshCanvas();
            return;
        }
        else
        {
            // Fallback for a device that reconnects under a changed Orideviceid. A disconnected
            // entry with the same DeviceId is reused when either id contains the other, for
            // example "ab" and "abX".
            var model2 = DeviceList.FirstOrDefault(x => x.IsDisConnect && x.DeviceId == deviceConnectModelInput.DeviceId);
            if (model2 != null)//查找断开的设备
            {
                if (model2.Orideviceid.Contains(deviceConnectModelInput.Orideviceid) || deviceConnectModelInput.Orideviceid.Contains(model2.Orideviceid))
                {
                    var storeindex = DeviceList.IndexOf(model2);
                    DeviceList[storeindex] = deviceConnectModelInput;
                    DeviceList[storeindex].MarkName = deviceConnectModelInput.MarkName;
                    DeviceList[storeindex].IsShare = deviceConnectModelInput.IsShare;
                    DeviceList[storeindex].IsBeShare = deviceConnectModelInput.IsBeShare;
                    PublicVar.DevicePage.SetRefreshCanvas();
                    return;
                }
                else
                {
                    try
                    {
                        string input = deviceConnectModelInput.Orideviceid;
                        // Second try: an incoming id made of two identical halves is halved first,
                        // for example "abcabc" becomes "abc", and the containment test is
                        // repeated. Any exception here is swallowed, and the device is then
                        // inserted as a new entry.
                        string result = GetHalfIfSymmetric(input);
                        if (model2.Orideviceid.Contains(result) || result.Contains(model2.Orideviceid))
                        {
                            var storeindex = DeviceList.IndexOf(model2);
                            DeviceList[storeindex] = deviceConnectModelInput;
                            DeviceList[storeindex].MarkName = deviceConnectModelInput.MarkName;
                            DeviceList[storeindex].IsShare = deviceConnectModelInput.IsShare;
                            DeviceList[storeindex].IsBeShare = deviceConnectModelInput.IsBeShare;
                            PublicVar.DevicePage.SetRefreshCanvas();
                            return;
                        }
                    }
                    catch(Exception)
                    {
                    }
                    
                }

            }
            // New entries take the class-wide CurrentIsShowDeviceId setting, so they match the
            // entries already shown.
            deviceConnectModelInput.IsShowDeviceId = DeviceItem.CurrentIsShowDeviceId;
            // The binary search keeps ascending MarkNo order only if DeviceList is already in that
            // order.
            int InsertIndex = FindInsertIndexByMarkNo(DeviceList, deviceConnectModelInput.MarkNo, true);
            DeviceList.Insert(InsertIndex, deviceConnectModelInput);
            // Only a visible arrival schedules a regroup. The regroup goes through
            // HighPerformanceDebouncer with a value of 500 and the static InitGroupStatic entry
            // point.
            if (deviceConnectModelInput.IsVisible)
                HighPerformanceDebouncer.Debounce(PublicVar.ThisWin, () => InitGroupStatic(currentSelectGroupId), 500);
            var currentGroup = PublicVar.ThisWin.ViewModel.GroupList.FirstOrDefault(x => x.Id == 0);//全部组
            // Hidden devices are not counted, which matches SetIsHide, where counts include only
            // entries with IsHide false.
            if (currentGroup != null && !deviceConnectModelInput.IsHide)
            {
                currentGroup.Count++;
            }
            if (deviceConnectModelInput.Groupids.Count == 0)
            {/////未分组中
                GroupItem group1 = PublicVar.ThisWin.ViewModel.GroupList.FirstOrDefault(x => x.Id == -1);
                if (group1 != null)
                {
                    if (!deviceConnectModelInput.IsHide)
                    {
                        group1.Count++;
                    }
                }
                else
                {
                    group1 = PublicVar.ThisWin.ViewModel.GroupList2.FirstOrDefault(x => x.Id == -1);
                    if (group1 != null)
                    {
                        if (!deviceConnectModelInput.IsHide)
                        {
                            group1.Count++;
                        }
                    }

                }
            }
            else
            {
                var groupList = PublicVar.ThisWin.ViewModel.GroupList.Where(x => deviceConnectModelInput.Groupids.Contains(x.Id));
                if (groupList != null)
                {
                    foreach (var item in groupList)
                    {
                        if (!deviceConnectModelInput.IsHide)
                        {
                            item.Count++;
                        }
                    }
                }
                groupList = PublicVar.ThisWin.ViewModel.GroupList2.Where(x => deviceConnectModelInput.Groupids.Contains(x.Id));
                if (groupList != null)
                {
                    foreach (var item in groupList)
                    {
                        if (!deviceConnectModelInput.IsHide)
                        {
                            item.Count++;
                        }
                    }
                }
            }

            // The tip is considered only when the showInfoBarTip setting is empty and the device
            // name contains either of two listed strings, compared case-insensitively. Exceptions,
            // such as a null DeviceName, are ignored.
            if (isFirstShowInfoBarTip)
            {
                try
                {
                    if (string.IsNullOrEmpty(PublicVar.Setting.showInfoBarTip))
                    {
                        if (deviceConnectModelInput.DeviceName.Contains("xiaomi", StringComparison.OrdinalIgnoreCase) || deviceConnectModelInput.DeviceName.Contains("vivo", StringComparison.OrdinalIgnoreCase))
                        {
                            isFirstShowInfoBarTip = false;
                            PublicVar.DevicePage.ShowInfoBarTip();
                        }
                    }
                }
                catch (Exception)
                {
                }
               
            }
        }
    }

    /// <summary>
    /// Returns the first half when the string has even length and its two halves are equal;
    /// otherwise it returns the input unchanged. For example "xyxy" gives "xy" and "1234" stays
    /// "1234"; null or empty input is returned as is.
    /// </summary>
    private string GetHalfIfSymmetric(string input)
    {
        if (string.IsNullOrEmpty(input) || input.Length % 2 != 0)
            return input;

        int half = input.Length / 2;
        string firstHalf = input.Substring(0, half);
        string secondHalf = input.Substring(half);

        return firstHalf == secondHalf ? firstHalf : input;
    }


    /// <summary>
    /// 删除断开连接的设备
    /// </summary>
    /// <param name="type">0为主动断开连接  1为用户断开连接 2为断开WS</param>
    /// <param name="deviceId"></param>
    public void OnUdpBreak(int type, string deviceId, bool isRemoveDis = false)
    {
        try
        {
            // Processes every entry with this DeviceId. Only the first entry can be kept as a
            // disconnected placeholder, and only when ShowDisconnectedDevice is "1" and
            // isRemoveDis is false; later duplicates are always removed. For each entry it closes
            // the host page, removes the entry unless it is kept, and decrements Count (removed
            // and not hidden) and SelectCount (selected) in the same group pattern used by
            // selection. It then drops the id from the selection.
            var deviceItemList = DeviceList.Where(x => x.DeviceId == deviceId).ToList();
            if (deviceItemList == null)
                return;
            bool isToMore = deviceItemList.Count > 1;
            // This local shadows the static isFirst and marks only the first entry of this loop.
            bool isFirst = true;
            foreach (var deviceItem in deviceItemList)
            {
                if (deviceItem == null)
                    continue;
                bool isKeepDisConnect = PublicVar.Setting.ShowDisconnectedDevice != null && PublicVar.Setting.ShowDisconnectedDevice == "1";
                if (isRemoveDis)
                {
                    isKeepDisConnect = false;
                }
                if (isToMore && !isFirst)
                {
                    isKeepDisConnect = false;
                }
                isFirst = false;
                // The host page is looked up by deviceId, so every duplicate finds the same page.
                // Close is called only if the page is not already closed.
                if (PublicVar.HostDevicePageDic.TryGetValue(deviceId, out var hostDevicePage))
                {
                    if(!hostDevicePage.isClose)
                            hostDevicePage.Close(true);
                }
                // A kept entry stays in the list and still counts toward group totals, which is
                // why Count is decremented only when the entry is removed.
                if (!isKeepDisConnect)
                {
                    DeviceList.Remove(deviceItem);
                }
                var currentGroup = PublicVar.ThisWin.ViewModel.GroupList.FirstOrDefault(x => x.Id == 0);//全部组
                if (currentGroup != null)
                {
                    if (!isKeepDisConnect && !deviceItem.IsHide)
                        currentGroup.Count--;//-1
                    // IsSelected is read here, before a kept entry is deselected below, so this
                    // block must stay ahead of that step or the SelectCount counters would never
                    // drop for it.
                    if (deviceItem.IsSelected)
                        currentGroup.SelectCount--;//-1

                }
                if (deviceItem.Groupids.Count == 0)
                {/////在未分组中
                    GroupItem group1 = PublicVar.ThisWin.ViewModel.GroupList.FirstOrDefault(x => x.Id == -1);
                    if (group1 != null)
                    {
                        if (!isKeepDisConnect && !deviceItem.IsHide)
                            group1.Count--;//-1
                        if (deviceItem.IsSelected)
                            group1.SelectCount--;//-1
                    }
                    else
                    {
                        group1 = PublicVar.ThisWin.ViewModel.GroupList2.FirstOrDefault(x => x.Id == -1);
                        if (group1 != null)
                        {
                            if (!isKeepDisConnect && !deviceItem.IsHide)
                                group1.Count--;//-1
                            if (deviceItem.IsSelected)
                                group1.SelectCount--;//-1
                        }
                    }
                }
                else
                {
                    var groupList = PublicVar.ThisWin.ViewModel.GroupList.Where(x => deviceItem.Groupids.Contains(x.Id));
                    if (groupList != null)
                    {
                        foreach (var item in groupList)
                        {
                            if (!isKeepDisConnect && !deviceItem.IsHide)
                                item.Count--;//-1
                            if (deviceItem.IsSelected)
                                item.SelectCount--;
                        }
                    }
                    groupList = PublicVar.ThisWin.ViewModel.GroupList2.Where(x => deviceItem.Groupids.Contains(x.Id));
                    if (groupList != null)
                    {
                        foreach (var item in groupList)
                        {
                            if (!isKeepDisConnect && !deviceItem.IsHide)
                                item.Count--;//-1
                            if (deviceItem.IsSelected)
                                item.SelectCount--;
                        }
                    }
                    
                }
                if (isKeepDisConnect)
                {
                    deviceItem.IsDisConnect = true;
                    deviceItem.IsHost = false;
                    deviceItem.IsSelected = false;
                    deviceItem.Icon = ValdeTec.Api.Common.ImageSourceHelper.GetDisconnect(deviceItem.ConnectType);
                }

                // Plain list removal with no counter changes, because the counters were already
                // adjusted above.
                SelectedDeviceIds.Remove(deviceItem.DeviceId);
                checkDeviceChange();


                // Only type 0 shows a message; {number} in the localized text is replaced with the
                // device id. The message is shown even when the lookup comes back empty.
                if (type == 0)
                {
                    var showContent = MultiLanguageForXAML.LanService.Get("deviceView.disconnected");
                    if (!string.IsNullOrEmpty(showContent))
                    {
                        showContent = showContent.Replace("{number}", deviceItem.DeviceId);
                    }
                    PublicVar.ShowMeg(showContent);
                }
                // A kept entry leaves UIMasterControl.EnableDevice, and EnableDeviceHashSet is
                // replaced with a new set built from the remaining keys rather than edited in
                // place. The render canvas is refreshed directly. Removed entries go through
                // SetRefreshCanvas instead.
                if (isKeepDisConnect)
                {//保持断开连接
                    UIMasterControl.EnableDevice.TryRemove(deviceItem.DeviceId, out var temp);
                    UIMasterControl.EnableDeviceHashSet = new HashSet<string>(UIMasterControl.EnableDevice.Keys);

                    ValdeTec.Api.FFmpeg.Render.RefreshCanvas();
                }
                else
                {
                    PublicVar.DevicePage.SetRefreshCanvas();
                }
            }
        }
        finally
        {
            if (PublicVar.ThisWin.ViewModel.IsBathSync)
                PublicVar.ThisWin.ViewModel.SyncCount = PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count.ToString();
        }
    }
    /// <summary>
    /// The ids are collected into a list first because OnUdpBreak edits DeviceList, and enumerating
    /// it while it changes would throw. Type 4 makes OnUdpBreak show no message.
    /// </summary>
    public void RemoveAllDisConnectDevice()
    {
        var deviceList = DeviceList.Where(x => x.IsDisConnect).Select(x => x.DeviceId).ToList();
        if (deviceList != null)
        {
            foreach (var item in deviceList)
            {
                OnUdpBreak(4, item, false);
            }
        }
    }

    /// <summary>
    /// Sorts in place by reaching the collection's backing List&lt;T&gt; through the non-public
    /// Items property. It then raises a single Reset change through the non-public
    /// OnCollectionChanged, so bound views redraw once rather than once per moved item. Order comes
    /// from T's CompareTo; a collection of zero or one items is left untouched.
    /// </summary>
    public static void SortObservableCollection<T>(ObservableCollection<T> collection) where T : IComparable<T>
    {
        if (collection == null || collection.Count <= 1) return;

        // 通过反射获取底层数据结构
        var itemsField = typeof(ObservableCollection<T>).GetProperty("Items", BindingFlags.Instance | BindingFlags.NonPublic);
        var items = (List<T>)itemsField.GetValue(collection);

        // 执行排序
        items.Sort();
        if (items == null)
        {
            // 如果属性未找到，尝试字段
            foreach (var field in typeof(ObservableCollection<T>).GetFields(
                         BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField))
            {
                if (field.FieldType == typeof(List<T>))
                {
                    items = (List<T>)field.GetValue(collection);
                    break;
                }
            }
        }

        if (items == null)
            throw new InvalidOperationException("无法获取底层List<T>");

        // 执行排序
        items.Sort();

        // 通知集合变化
        typeof(ObservableCollection<T>)
            .GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
            .FirstOrDefault(m => m.Name == "OnCollectionChanged" &&
                                 m.GetParameters().Length == 1 &&
                                 m.GetParameters()[0].ParameterType == typeof(NotifyCollectionChangedEventArgs))
            .Invoke(collection, new object[] { new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset) });
    }
    /// <summary>
    /// Uses the same reflection approach, but the property and method lookups run once per element
    /// type in the static constructor and are cached as delegates, so each Sort call does only the
    /// list sort and the Reset. InitGroup uses it for DeviceItem, so DeviceItem's CompareTo decides
    /// the order, while FindInsertIndexByMarkNo assumes MarkNo order.
    /// </summary>
    public static class ObservableCollectionSorter<T> where T : IComparable<T>
    {
        private static readonly Func<ObservableCollection<T>, List<T>> _getList;
        private static readonly Action<ObservableCollection<T>, NotifyCollectionChangedEventArgs> _notifyReset;

        static ObservableCollectionSorter()
        {
            var itemsProp = typeof(ObservableCollection<T>)
                .GetProperty("Items", BindingFlags.Instance | BindingFlags.NonPublic);
            // The delegate captures the PropertyInfo and casts its value to List<T>, the backing
            // store of ObservableCollection<T>.
            _getList = col => (List<T>)itemsProp.GetValue(col);

            var method = typeof(ObservableCollection<T>).GetMethod("OnCollectionChanged",
                BindingFlags.Instance | BindingFlags.NonPublic, null,
                new[] { typeof(NotifyCollectionChangedEventArgs) }, null);

            // The Reset argument tells listeners to rebuild their whole view, because the
            // individual moves made by the sort are not reported.
            _notifyReset = (col, args) => method.Invoke(col, new object[] { args });
        }

        public static void Sort(ObservableCollection<T> collection)
        {
            if (collection == null || collection.Count <= 1) return;

            var list = _getList(collection);
            list.Sort();
            _notifyReset(collection, new(NotifyCollectionChangedAction.Reset));
        }
    }
    /// <summary>
    /// Makes groupId the current group, then sets IsVisible on every entry: visible only when it
    /// belongs to the group and is not hidden. Group 0 covers every entry, -1 covers entries with
    /// no group ids, and a positive id covers entries whose Groupids contain it. Every branch
    /// consumes the isSort flag, and the canvas is refreshed at the end.
    /// </summary>
    public void InitGroup(int groupId)
    {

        currentSelectGroupId = groupId;
        if (groupId == 0)
        {//全部
            foreach (var item in DeviceList)
            {
                if (item.IsHide)
                {
                    item.IsVisible = false;
                }
                else
                {
                    item.IsVisible = true;
                }
            }
            // The flag is cleared before sorting, so a sort request is served once no matter which
            // group branch runs.
            if (isSort)
            {
                isSort = false;
                DeviceViewModel.ObservableCollectionSorter<ValdeTec.Models.DeviceItem>.Sort(DeviceList);
            }
        }
        else if (groupId == -1)
        {//未分组 主机
            foreach (var item in DeviceList)
            {
                if (item.Groupids.Count == 0)
                {
                    if (item.IsHide)
                    {
                        item.IsVisible = false;
                    }
                    else
                    {
                        item.IsVisible = true;
                    }
                }
                else
                {
                    item.IsVisible = false;
                }
            }
            if (isSort)
            {
                isSort = false;
                DeviceViewModel.ObservableCollectionSorter<ValdeTec.Models.DeviceItem>.Sort(DeviceList);
            }
        }
        else
        {//组
            foreach (var item in DeviceList)
            {
                if (item.Groupids.Contains(groupId))
                {
                    if (item.IsHide)
                    {
                        item.IsVisible = false;
                    }
                    else
                    {
                        item.IsVisible = true;
                    }
                }
                else
                {
                    item.IsVisible = false;
                }
            }
            if (isSort)
            {
                isSort = false;
                DeviceViewModel.ObservableCollectionSorter<ValdeTec.Models.DeviceItem>.Sort(DeviceList);
            }
        }
        // The remove-from-group menu applies only to custom groups, so it is hidden for the all
        // and ungrouped views.
        if (groupId > 0)
            IsShowRemoveGroupContextMenu = true;
        else
            IsShowRemoveGroupContextMenu = false;
        PublicVar.DevicePage.SetRefreshCanvas();
    }
    /// <summary>
    /// Re-applies the connect-type filter to every entry. A newly hidden host entry has its host
    /// page closed. A newly hidden selected entry is deselected through RemoveSelectedDeviceIds
    /// with isCheck false, which skips the disconnected and number checks. IsVisible is not changed
    /// here; InitGroup is what turns visibility off.
    /// </summary>
    public void SetIsHide()
    {
        foreach (var item in DeviceList)
        {
            switch (currentConnectTypeIndex)
            {
                case 0:
                    item.IsHide = false;
                    break;
                case 1:
                    if (item.ConnectType == 0)
                    {
                        item.IsHide = false;
                    }
                    else
                    {
                        item.IsHide = true;
                    }
                    break;
                case 2:
                    if (item.ConnectType == ValdeTec.Model.ConnectType.OTG && item.isOtg == false)
                    {
                        item.IsHide = false;
                    }
                    else
                    {
                        item.IsHide = true;
                    }
                    break;
                case 3:
                    if (item.ConnectType == ValdeTec.Model.ConnectType.OTG && item.isOtg)
                    {
                        item.IsHide = false;
                    }
                    else
                    {
                        item.IsHide = true;
                    }
                    break;
                case 4:
                    if (item.ConnectType == ValdeTec.Model.ConnectType.Cloud)
                    {
                        item.IsHide = false;
                    }
                    else
                    {
                        item.IsHide = true;
                    }
                    break;
                default:
                    item.IsHide = false;
                    break;
            }
            if (item.IsHide)
            {
                if (item.IsHost)
                {
                    if (PublicVar.HostDevicePageDic.TryGetValue(item.DeviceId, out var hostDevicePage))
                    {
                        if(!hostDevicePage.isClose)
                              hostDevicePage.Close(true);
                    }
                }
                if (item.IsSelected)
                {
                    // IsSelected is cleared before the removal call, so the UI flag and the
                    // selection list both end up cleared.
                    item.IsSelected = false;
                    RemoveSelectedDeviceIds(item, isCheck: false);
                }
            }
        }
        // Counts are recomputed from scratch rather than adjusted, which repairs any drift in the
        // incremental updates. Id 0 counts unhidden entries, -1 counts unhidden entries with no
        // groups, and other ids count unhidden members. Both group lists get the same treatment.
        foreach (var item in PublicVar.ThisWin.ViewModel.GroupList)
        {
            if (item.Id == 0)
            {
                var count = PublicVar.DevicePage.ViewModel.DeviceList.Where(x => !x.IsHide).Count();
                item.Count = count;
            }
            else if (item.Id == -1)
            {
                var count = PublicVar.DevicePage.ViewModel.DeviceList.Where(x => x.Groupids.Count == 0 && !x.IsHide).Count();
                item.Count = count;
            }
            else
            {
                var count = PublicVar.DevicePage.ViewModel.DeviceList.Where(x => x.Groupids.Contains(item.Id) && !x.IsHide).Count();
                item.Count = count;
            }
        }
        foreach (var item in PublicVar.ThisWin.ViewModel.GroupList2)
        {
            if (item.Id == 0)
            {
                var count = PublicVar.DevicePage.ViewModel.DeviceList.Where(x => !x.IsHide).Count();
                item.Count = count;
            }
            else if (item.Id == -1)
            {
                var count = PublicVar.DevicePage.ViewModel.DeviceList.Where(x => x.Groupids.Count == 0 && !x.IsHide).Count();
                item.Count = count;
            }
            else
            {
                var count = PublicVar.DevicePage.ViewModel.DeviceList.Where(x => x.Groupids.Contains(item.Id) && !x.IsHide).Count();
                item.Count = count;
            }
        }
    }
    /// <summary>
    /// Static wrapper that forwards to the view model held by PublicVar.DevicePage, so the
    /// debounced callback in OnOpenWebSocketDeviceConnect needs no instance.
    /// </summary>
    public static void InitGroupStatic(int groupId)
    {
        PublicVar.DevicePage.ViewModel.InitGroup(groupId);
    }
    /// <summary>
    /// Reads the small video size from UIMasterControl, tells it to set the small decode size, and
    /// writes that width and height onto every entry. Finally it asks the page to re-lay out its
    /// grid; when DevicePage is null, that last step does nothing.
    /// </summary>
    public void SetSmallWH()
    {
        var smallWidth = UIMasterControl.Instance.getSmallWidth();
        var smallHeight = UIMasterControl.Instance.getSmallHeight();
        UIMasterControl.Instance.setDecodeSmallScreenSize();
        foreach (var item in DeviceList)
        {
            item.VideoWidth = smallWidth;
            item.VideoHeight = smallHeight;
        }
        PublicVar.DevicePage?.UniformGriChange();
    }
}
