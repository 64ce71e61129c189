/*
 * Manages device groups stored in the local SQLite session database and keeps them in step with
 * the in-memory group membership held in PublicVar. Callers reach it through the Instance
 * singleton. Group membership lives in two places: a comma-joined androidIds column on each
 * DeviceGroup row, and PublicVar's per-serial list of group ids. The add, remove, create and
 * delete methods update both, while GetGroupIdsByDeviceIds reads only the in-memory side. Every
 * method that changes data first calls CheckIsLimit and returns a failure without touching
 * anything when no user is logged in; the two read-all methods skip that check.
 */
using ValdeTec;
using ValdeTec.Models;
using ValdeTec.Sqllite.Entities;
using ValdeTec.Sqllite.Model;
using static ValdeTec.Sqllite.Session;
using ValdeTec.Tools;
using ValdeTec.ViewModels;
using ValdeTec.Views.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ValdeTec.UIHandle
{
    public class UIGrouping
    {
        /// <summary>
        /// Lazy&lt;T&gt; with only a factory uses its thread-safe default mode, so concurrent first
        /// calls to Instance still build a single UIGrouping; the private constructor keeps other
        /// code from creating more.
        /// </summary>
        private static readonly Lazy<UIGrouping> lazy = new Lazy<UIGrouping>(() => new UIGrouping());

        public static UIGrouping Instance => lazy.Value;

        private UIGrouping()
        {
        }

        /// <summary>
        /// 获取全部设备分组
        /// </summary>
        /// <returns>The device group.</returns>
        public async Task<List<DeviceGroup>> getDeviceGroup()
        {
            var list = await SessionDB.Table<DeviceGroup>().ToListAsync();
            return list;
        }
        /// <summary>
        /// 更新分组顺序
        /// </summary>
        public async Task updateIndex(List<GroupItem> groupItems,List<GroupItem> groupItems2)
        {
            // All groups are loaded once and looked up in memory, so each item costs no extra
            // query; only rows whose index really changed are written back.
            var devices = await SessionDB.Table<DeviceGroup>().ToListAsync();
            foreach (var item in groupItems)
            {
                // Items with an Id of zero or less, or an Id that matches no stored group, are
                // skipped silently.
                if (item.Id > 0)
                {
                    var model = devices.FirstOrDefault(x => x.id == item.Id);
                    if (model != null)
                    {
                        if (model.index != item.Index)
                        {
                            model.index = item.Index;
                         await   SessionDB.UpdateAsync(model);
                        }
                    }
                    
                }
            }
            // The second list is applied after the first against the same loaded objects, so if
            // one Id appears in both, the second list's Index is the one that ends up stored.
            foreach (var item in groupItems2)
            {
                if (item.Id > 0)
                {
                    var model = devices.FirstOrDefault(x => x.id == item.Id);
                    if (model != null)
                    {
                        
                        if (model.index != item.Index)
                        {
                            model.index = item.Index;
                            await SessionDB.UpdateAsync(model);
                        }
                    }
                   
                }
            }
            
        }

        /// <summary>
        /// Returns true, meaning "blocked", whenever MainWindow.isLogin is false; every write
        /// operation in this class checks it first.
        /// </summary>
        private  bool CheckIsLimit()
        {
            if (!MainWindow.isLogin)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 新建设备分组
        /// </summary>
        /// <returns>The device group.</returns>
        /// <param name="groupName">Group name.</param>
        /// <param name="androidIds">Android identifiers.</param>
        public async Task<UIResponse> createDeviceGroup(string groupName, string androidIds,string isCloud)
        {
            if (CheckIsLimit())
            {
                return new UIResponse()
                {
                    Code = UIResponseCode.Failed
                };
            }

            // The new group goes after all existing ones: with stored indexes 0, 1 and 4 it gets
            // 5. With no groups, or if reading them throws, it gets 0.
            int maxIndex = 0;
            try
            {
                var list = await UIGrouping.Instance.getDeviceGroup();
                if (list is not null && list.Count > 0)
                {
                    maxIndex = list.Max(x => x.index) + 1;
                }
            }
            catch
            {

            }
            // The isCloud argument is kept in the generic extend column.
            DeviceGroup newG = new DeviceGroup()
            {
                androidIds = androidIds,
                groupName = groupName,
                extend = isCloud,
                index = maxIndex
            };
            // ret is the insert's row count, and only a value of 1 is reported as success; newG.id
            // is read after the insert for both the membership update and the response.
            var ret = await SessionDB.InsertAsync(newG);

            try
            {
                // Empty entries are dropped, so "a,,b" registers only a and b. Any exception here,
                // including one from a null androidIds, is swallowed, and the response still
                // reflects only the insert.
                var ids = androidIds.Split(',', StringSplitOptions.RemoveEmptyEntries);
                foreach (var i in ids)
                {
                    PublicVar.SetPhoneGroupInfos(i, newG.id);
                }
            }
            catch (Exception ex)
            {

            }

            return new UIResponse()
            {
                Code = ret == 1 ? UIResponseCode.Success : UIResponseCode.Failed,
                Data = newG.id
            };
        }
        /// <summary>
        /// 分组重命名
        /// </summary>
        /// <returns>The group name.</returns>
        /// <param name="groupId">Group identifier.</param>
        /// <param name="groupName">Group name.</param>
        public async Task<bool> UpdateGroupName(int groupId, string groupName)
        {
            if (CheckIsLimit())
            {
                return false;
            }

            var model = await SessionDB.FindAsync<DeviceGroup>(x => x.id == groupId);
            if (model != null)
            {
                model.groupName = groupName;
                await SessionDB.UpdateAsync(model);
                return true;
            }
            return false;
        }

        public async Task<List<int>> GetGroupIdsByDeviceIds(List<string> androidIdArr)
        {
            List<int> groupids = new List<int>();


            // When no user is logged in, an empty list is returned rather than a failure.
            if (CheckIsLimit())
            {
                return groupids;
            }

            foreach (var id in androidIdArr)
            {
                string realSerilaNumber;
                // A device that is currently connected is looked up by its real serial, because
                // the in-memory group map is keyed by that; any other id is used as given.
                if (UIMasterControl.devicePhoneDic.TryGetValue(id, out var phone))
                {
                    realSerilaNumber = phone.GetRealSerial();
                }
                else
                {
                    realSerilaNumber = id;
                }

                if (PublicVar.PhoneGroupInfos.TryGetValue(realSerilaNumber, out List<int> ids))
                {
                    groupids.AddRange(ids);
                }
            }
            // Devices often share groups, so duplicates are removed: A in groups [1,2] and B in
            // [2,3] give [1,2,3].
            return groupids.Distinct().ToList();
        }
        /// <summary>
        /// 添加设备到某个分组
        /// </summary>
        /// <returns>The devices.</returns>
        /// <param name="groupId">Group identifier.</param>
        /// <param name="androidIdArr">Android identifiers.</param>
        public async Task<UIResponse> updateDeviceGroup(int groupId, List<string> androidIdArr)
        {
            try
            {
                if (CheckIsLimit())
                {
                    return UIResponse.FailModel;
                }

                List<string> realIdS = new List<string>();
                foreach (var id in androidIdArr)
                {
                    string realid;

                    if (UIMasterControl.devicePhoneDic.TryGetValue(id, out var phone))
                    {
                        realid = phone.GetRealSerial();
                    }
                    else
                    {
                        realid = id;
                    }
                    // A device not yet known in LastConnectPhoneInfos is registered first through
                    // editPhoneInfo, which is passed the id as received rather than the resolved
                    // serial.
                    if (!PublicVar.LastConnectPhoneInfos.ContainsKey(realid))
                    {
                        await UILogin.Instance.editPhoneInfo(id, "", -1);
                    }
                    // The in-memory membership is updated before the database, so it stays changed
                    // even if the group row later turns out to be missing or the update fails.
                    PublicVar.SetPhoneGroupInfos(realid, groupId);
                    realIdS.Add(realid);

                    try
                    {
                        // The first time a serial passes through here it is marked false in
                        // UploadNoRelaceDeviceGroups and given a NoRelaceDeviceGroup row. The
                        // ContainsKey check stops a second insert while the dictionary holds it,
                        // and any failure here is ignored so the remaining devices are still
                        // processed.
                        if (!PublicVar.UploadNoRelaceDeviceGroups.ContainsKey(realid))
                        {
                            PublicVar.UploadNoRelaceDeviceGroups.TryAdd(realid, false);
                            await SessionDB.InsertAsync(new NoRelaceDeviceGroup()
                            {
                                onlyMark = realid
                            });
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                }

                try
                {
                    // 将该设备添加到分组数据库
                    var model = await SessionDB.FindAsync<DeviceGroup>(x => x.id == groupId);
                    // If no group has this id, nothing is written and the method still returns
                    // success.
                    if (model != null)
                    {
                        // New serials come first, then the stored ones, and Distinct keeps first
                        // occurrences. For stored "s1,s2" and added [s2,s3], the list is
                        // [s2,s3,s1,s2], which is saved as "s2,s3,s1".
                        if (!string.IsNullOrEmpty(model.androidIds))
                        {
                            var ids = model.androidIds.Split(',');
                            if (ids is not null)
                            {
                                foreach (var id in ids)
                                {
                                    realIdS.Add(id);
                                }
                            }
                        }

                        model.androidIds = String.Join(",", realIdS.Distinct());
                        await SessionDB.UpdateAsync(model);
                    }
                }
                catch (Exception ex)
                {
                    FlashLogger.Error(ex.Message, ex);
                    return new UIResponse()
                    {
                        Code = UIResponseCode.Failed,
                        Message = ex.Message
                    };
                }

                return UIResponse.SuccessModel;
            }
            catch (Exception ex1)
            {
                FlashLogger.Error("updateDeviceGroup err：" + ex1.ToString());
                return new UIResponse()
                {
                    Code = UIResponseCode.Failed,
                    Message = ex1.Message
                };
            }
        }

        public async Task<UIResponse> removeDeviceGroup(int groupId, List<string> androidIdArr)
        {
            if (CheckIsLimit())
            {
                return UIResponse.FailModel;
            }

            List<string> realIdS = new List<string>();
            // With an empty device list nothing is resolved, so realIdS stays empty and the stored
            // androidIds column is rewritten unchanged.
            if (androidIdArr.Count() > 0)
            {
                foreach (var id in androidIdArr)
                {
                    string realid;

                    if (UIMasterControl.devicePhoneDic.TryGetValue(id, out var phone))
                    {
                        realid = phone.GetRealSerial();
                    }
                    else
                    {
                        realid = id;
                    }
                    if (!PublicVar.LastConnectPhoneInfos.ContainsKey(realid))
                    {
                        await UILogin.Instance.editPhoneInfo(id, "", -1);
                    }
                    realIdS.Add(realid);
                    // Only this group is removed from the device's in-memory list; its other
                    // memberships stay.
                    PublicVar.DeletePhoneGroupInfosById(realid, groupId);

                    try
                    {
                        if (!PublicVar.UploadNoRelaceDeviceGroups.ContainsKey(realid))
                        {
                            PublicVar.UploadNoRelaceDeviceGroups.TryAdd(realid, false);
                            await SessionDB.InsertAsync(new NoRelaceDeviceGroup()
                            {
                                onlyMark = realid
                            });
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                }
            }

            try
            {
                // 从分组数据库中移除该设备
                var model = await SessionDB.FindAsync<DeviceGroup>(x => x.id == groupId);
                // A missing group or an empty member list leaves the database untouched, and the
                // result is still success.
                if (model != null && !string.IsNullOrEmpty(model.androidIds))
                {
                    var ids = model.androidIds.Split(',').ToList();
                    if (ids is not null)
                    {
                        // List.Remove drops only the first match for each serial: "s1,s2,s3" minus
                        // [s2] is saved as "s1,s3".
                        foreach (var id in realIdS)
                        {
                            ids.Remove(id);
                        }
                        model.androidIds = String.Join(",", ids);
                        await SessionDB.UpdateAsync(model);
                    }
                }
            }
            catch (Exception ex)
            {
                FlashLogger.Error(ex.Message, ex);
                return new UIResponse()
                {
                    Code = UIResponseCode.Failed,
                    Message = ex.Message
                };
            }

            return UIResponse.SuccessModel;
        }

        /// <summary>
        /// 删除设备分组
        /// </summary>
        /// <returns>The device group.</returns>
        /// <param name="groupId">Group identifier.</param>
        public async Task<bool> deleteDeviceGroup(int groupId)
        {
            try
            {
                if (CheckIsLimit())
                {
                    return false;
                }

                // Deleting a group id that does not exist still returns true; false means either
                // no login or an exception, which is logged.
                var model = await SessionDB.FindAsync<DeviceGroup>(x => x.id == groupId);
                if (model != null)
                {
                    await SessionDB.DeleteAsync(model);
                    // The row is deleted before the group id is removed from every device's
                    // in-memory list, so a failed delete throws first and leaves memory as it was.
                    PublicVar.DeletePhoneGroupInfos(groupId);
                }

            }
            catch (Exception ex)
            {
                FlashLogger.Error(ex.Message, ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unlike the DeviceGroup methods, this returns the serialized response string, and it does
        /// not check login.
        /// </summary>
        public async Task<string> getSharpDeviceGroup()
        {
            var list = await SessionDB.Table<SharpDeviceGroup>().ToListAsync();
            return (new UIResponse
            {
                Code = UIResponseCode.Success,
                Data = list
            }).ToJsonResponse();
        }

        public async Task<string> updateSharpDeviceGroup(int backId, string name)
        {
            if (CheckIsLimit())
            {
                return (new UIResponse()
                {
                    Code = UIResponseCode.Failed
                }).ToJsonResponse();
            }

            // This works as an upsert keyed by backId, not by the row id: an existing entry is
            // renamed, and otherwise a new one is inserted with that backId, so repeated calls
            // with the same backId change one row.
            var one = await SessionDB.FindAsync<SharpDeviceGroup>(x => x.backId == backId);
            if (one is not null)
            {
                one.name = name;
                await SessionDB.UpdateAsync(one);
            }
            else
            {
                await SessionDB.InsertAsync(new SharpDeviceGroup()
                {
                    name = name,
                    backId = backId
                });
            }

            return (new UIResponse()
            {
                Code = UIResponseCode.Success
            }).ToJsonResponse();
        }
    }
}
