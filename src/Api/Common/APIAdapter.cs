/*
 * Receives callbacks as static methods and forwards them to the WPF shell. Most methods wrap their
 * work in PublicVar.ThisWin.InvokeOnUiThreadIfRequired, then update view models, device lists or
 * open windows reached through PublicVar, or show a message built from LanService strings. Share
 * callbacks send their message to DeviceShareWindow only when its CurrentShareId matches the
 * share, and otherwise to a general message. ShareSuccess and BeShareSuccess also record sessions
 * in ShareList or SharedList and create a device group tagged "share" plus the back session id,
 * which RemoveUiShare later finds by that tag and deletes. Static fields hold the last expiry
 * notice, the network anomaly type shown in dialogs, and a one-shot flag that skips the next ADB
 * conflict dialog.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ValdeTec.Controls;
using ValdeTec.Model;
using ValdeTec.Models;
using ValdeTec.Network;
using ValdeTec.Sqllite.Model;
using ValdeTec.Tools;
using ValdeTec.UIHandle;
using ValdeTec.ViewModels;
using ValdeTec.Views.Pages;
using ValdeTec.Views.Windows;
using CommunityToolkit.Mvvm.Messaging;
using MultiLanguageForXAML;
using System.Runtime.InteropServices;
using static ValdeTec.Api.Model.NotificationMessage;
using ValdeTec.Api.Model;
namespace ValdeTec.Api.Common
{
    public class APIAdapter
    {

        /// <summary>
        /// Last expiry state and hour count passed to NoticeDeviceExpire, kept so that a repeated
        /// identical notice does not redraw the main window.
        /// </summary>
        public static bool currentIsExpire;
        public static int currentHours;
        public static void NoticeDeviceExpire(bool isExpire, int hours)
        {
            // The main window is notified only when either value differs from the stored pair. For
            // example, calling with (true, 5) twice notifies once, and a later call with (true, 4)
            // notifies again.
            if(currentIsExpire!=isExpire || currentHours!=hours)
            {
                // The fields are written before the UI work is handed off, so a second call
                // arriving before that work runs already compares against the new values.
                currentIsExpire = isExpire;
                currentHours = hours;
                PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() => {
                    PublicVar.ThisWin.NoticeDeviceExpire();
                }); 
            }
        }
          
        /// <summary>
        /// Set by ErrCoreNotice and read as its integer value into the exitValdeTec dialog title
        /// and the NetworkAnomaly message. Before any call it holds default(NetworkAnomalyType).
        /// </summary>
        private static NetworkAnomalyType CurrentNetworkAnomalyType;
        /// <summary>
        /// Only stores the type. Nothing is shown until exitValdeTec or NetworkAnomaly runs.
        /// </summary>
        public static void ErrCoreNotice(NetworkAnomalyType networkAnomalyType)
        {
            CurrentNetworkAnomalyType = networkAnomalyType;
        }
        public static void RecordOperate(string guid, RecordOperateType recordOperateType)
        {
            return;
        }
        public static void StartPeerjs()
        {
            return;
        }
        public static void ConnectPeerjs(bool isConnect, string myPeerId,  string tarPeerInfo)
        {
            return;
        }
        public static void StopPeerjs(string myPeerId)
        {
            return;
        }

        public static void onServerBreak()
        {
            return;
        }

        public static void RefreshDeviceGroup()
        {
            return;
        }


        public static void PhoneSizeChange(string deviceId,int width,int height)
        {
            return;
        }
        /// <summary>
        /// 打开websocket设备阅览
        /// </summary>
        /// <param name="deviceConnectModelInput"></param>
        public static void OpenWebSocketDeviceConnect(DeviceItem deviceConnectModelInput)
        {
            // The device page's view model does the opening; this method only passes the item
            // through InvokeOnUiThreadIfRequired.
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() =>
            {
                PublicVar.DevicePage.ViewModel.OnOpenWebSocketDeviceConnect(deviceConnectModelInput);
            }); 
        }

        /// <summary>
        /// 丢包率
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="count"></param>
        public static void PtsCallBack(string deviceId, int count)
        {
            // Runs on the calling thread without the UI wrapper. A device id with no entry in
            // HostDevicePageDic is ignored, and otherwise the count is stored on that page's view
            // model as CountGlpbal.
            if(PublicVar.HostDevicePageDic.TryGetValue(deviceId,out HostDevicePage page))
            {
                page.ViewModel.CountGlpbal = count;
            }
        }
        public static void openWhileFail(int errOopenCount)
        {
            return;
        }
        /// <summary>
        /// Reports a failed cloud client connection. When ShowDisconnectedDevice is "1", the
        /// details are written onto the matching device in DeviceList. Any other value, including
        /// null, shows one combined message instead. If the setting is "1" but no device has that
        /// id, nothing is shown at all.
        /// </summary>
        public static void OpenWhiteClientFail(string deviceId, int errCode, string authUrl, string errmsg, string providerName, string providernameEn, string providercontact)
        {
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() =>
            { 
                var ismust = PublicVar.Setting.ShowDisconnectedDevice!=null  && PublicVar.Setting.ShowDisconnectedDevice == "1";
                // The provider name is picked by culture: a currentCulture string containing
                // "China" uses providerName, and any other culture uses providernameEn.
                string brandside;
                if (PublicVar.Setting.currentCulture.Contains("China"))
                {
                    brandside = providerName;
                }
                else
                {
                    brandside = providernameEn;
                }
                if (ismust )
                {
                    // Only the first device with that DeviceId is updated. errCode is stored as
                    // text, so 403 becomes "403".
                    var devicee = PublicVar.DevicePage.ViewModel.DeviceList.FirstOrDefault(x => x.DeviceId == deviceId);
                    if (devicee != null)
                    {
                        devicee.CloudBrandside = brandside;
                        devicee.CloudErrcode = errCode.ToString();
                        devicee.CloudContack = providercontact;
                        devicee.CloudAutourl = authUrl;
                    }
                }
                else
                {
                    // The message has the form "<fail text> <errcode label>:<code> <brandside
                    // label>:<name> <autourl label>:<url>", with labels taken from LanService.
                    PublicVar.ShowMeg($"{LanService.Get("cloud.connect.fail")} {LanService.Get("cloud.connect.errcode")}:{errCode} {LanService.Get("cloud.connect.Brandside")}:{brandside} {LanService.Get("cloud.connect.autourl")}:{authUrl}");
                }
            }); 
        }

        /// <summary>
        /// 批量传文件成功
        /// </summary>
        public static void sendFileTextSuccess()
        {
            // The update is forwarded only while a BathInputWindow exists. The null check runs
            // inside the UI callback, so it sees the window state at the time the callback runs.
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() =>
            {
                if (PublicVar.BathInputWindow != null)
                {
                    PublicVar.BathInputWindow.sendFileTextSuccess();
                }
            }); 
        }

        /// <summary>
        /// 批量传文件成功
        /// </summary>
        public static void sendFileHtmlSuccess()
        {
            // Same pattern as sendFileTextSuccess, but for the HTML result.
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() =>
            {
                if (PublicVar.BathInputWindow != null)
                {
                    PublicVar.BathInputWindow.sendFileHtmlSuccess();
                }
            }); 
        }
        /// <summary>
        /// WiFi连接扫描正常结束回调
        /// </summary>
        /// <param name="successCount"></param>
        /// <param name="range"></param>
        public static void OnScanComple(int successCount, string range)
        {
            // Dropped without notice if WIFIADBWindow is null when the UI callback runs.
            // successCount and range are forwarded unchanged.
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() =>
            {
                if (PublicVar.WIFIADBWindow != null)
                {
                    PublicVar.WIFIADBWindow.OnScanComple(successCount, range);
                }
            }); 
        }

        public static void setNoShowDevice(string[] deviceIds)
        {
            return;
        }

        public static void ClipboardSuccess(string filentame, string filepdic)
        {
            return;
        }

        public static void ClipboardFail()
        {
            return;
        }

        public static void setRotate(int rotate)
        {
            return;
        }
        public static void CloseInputForm()
        {
            return;
        }
        public static void InputFormTranslate()
        {
            return;
        }

        public static void showQuickScriptDialog()
        {
            return;
        }

        /// <summary>
        /// The int is cast to HotkeyEnum, and any value with no matching case falls to default and
        /// does nothing. Unlike most callbacks here, it changes DeviceList and the main view model
        /// directly, without InvokeOnUiThreadIfRequired. UpHostDevice calls SwitchHost(false) and
        /// NextHostDevice calls SwitchHost(true).
        /// </summary>
        public static void MyHotKeyNotice(int key)
        { 
            switch ((HotkeyEnum)key)
            {
                case HotkeyEnum.SelectAllDevices:
                    foreach(var item in PublicVar.DevicePage.ViewModel.DeviceList)
                    {
                        // Select-all only touches devices that have a visible number, are not
                        // hidden and are not disconnected. Devices that were already selected but
                        // fail the test stay as they were.
                        if(item.IsNumberVisible&&!item.IsHide && !item.IsDisConnect)
                        {
                            item.IsSelected = true;
                        }
                    }
                    break;
                case HotkeyEnum.DeselectAll:
                    // isPasIsVisible is true only while this loop clears IsSelected, so anything
                    // that reads it during those property changes sees the bulk deselect. Unlike
                    // select-all, every device is cleared, including hidden or disconnected ones.
                    DeviceViewModel.isPasIsVisible = true;
                    foreach (var item in PublicVar.DevicePage.ViewModel.DeviceList)
                    { 
                        item.IsSelected = false; 
                    }
                    DeviceViewModel.isPasIsVisible = false;
                    break;
                case HotkeyEnum.SyncOperation:
                    // Each press flips batch sync between on and off.
                    PublicVar.ThisWin.ViewModel.IsBathSync = !PublicVar.ThisWin.ViewModel.IsBathSync;
                    break;
                case HotkeyEnum.UpHostDevice:
                    PublicVar.DevicePage.SwitchHost(false);
                    break;
                case HotkeyEnum.NextHostDevice:
                    PublicVar.DevicePage.SwitchHost(true);
                    break;
                default:
                    break;
            }
        }
        //退出系统
        public static void exitValdeTec()
        {
            // Shows a blocking dialog with a single button, then ends the application once the
            // user confirms. No path returns to normal use.
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(async () =>
            {
                // _dialogControl is shared with NetworkAnomaly and ADBConflict, so size, button
                // text and left-button visibility are set here before showing.
                PublicVar.ThisWin._dialogControl.DialogWidth = 420;
                PublicVar.ThisWin._dialogControl.DialogHeight = 280;
                PublicVar.ThisWin._dialogControl.ButtonRightName = LanService.Get("global.IUnderstand");
                PublicVar.ThisWin._dialogControl.ButtonLeftVisibility = System.Windows.Visibility.Collapsed;
                // The title is the localized text, a colon, then the stored anomaly type as a
                // number. With type value 3 it reads "<title>:3".
                string title = $"{LanService.Get("integrityCheckFailed.title")}:{(int)CurrentNetworkAnomalyType}";
                // The {recommend} and {errCode} placeholders are blanked out, and the
                // recommendation text is appended after the content instead.
                string content = LanService.Get("integrityCheckFailed.content").Replace("{recommend}", "").Replace("{errCode}", "");
                string recommend = LanService.Get("integrityCheckFailed.content.recommend");
                var msg = "\n" + content + recommend;
                await PublicVar.ThisWin._dialogControl.ShowAndWaitAsync(title, msg);
                // The dialog is hidden and restored to 420x200 with the left button visible, the
                // same as the other dialog callers, before shutdown begins.
                PublicVar.ThisWin._dialogControl.Hide();
                PublicVar.ThisWin._dialogControl.DialogWidth = 420;
                PublicVar.ThisWin._dialogControl.DialogHeight = 200;
                PublicVar.ThisWin._dialogControl.ButtonLeftVisibility = System.Windows.Visibility.Visible;
                // Environment.Exit(0) follows Shutdown and ends the process with exit code 0,
                // whatever Shutdown leaves running.
                System.Windows.Application.Current.Shutdown();
                Environment.Exit(0);
            }); 
        }

        public static void onCtrlV()
        {
            return;
        }

        public static void EnableAbility(bool src)
        {
            return;
        }

        public static void ListEnable(bool src)
        {
            return;
        }


        public static void handleCollectEvent(string evenid, PublicVar.BuryingModel buryingModel)
        {
            return;
        }
        public static void ConfirmSuccess(string ShareId, string beshareEmail, string beshareHostName)
        {
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() =>
            { 
                // Only a share window whose CurrentShareId equals ShareId is told. If no window is
                // open, or it shows another share, the confirmation is dropped without any
                // message, and the email and host name are not used.
                if(PublicVar.DeviceShareWindow != null && PublicVar.DeviceShareWindow.CurrentShareId == ShareId)
                {
                    PublicVar.DeviceShareWindow.ConfirmSuccess();
                }
            }); 
        }
        public static void BeginShareFild(string ShareId, string beshareEmail, string beshareHostName)
        {
            // Builds the failure text from the peer's email and host, then routes it the same way
            // as holefaillimit, holefail and noticeRefuse. The share window gets it when open on
            // this ShareId, and PublicVar.ShowMeg gets it otherwise, so the text is always shown
            // somewhere.
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(async () =>
            { 
                var msg = $"{beshareEmail} {beshareHostName} {LanService.Get("system.share.noticefail")}";
                if (PublicVar.DeviceShareWindow == null)
                {
                    PublicVar.ShowMeg(msg);
                }
                else
                {
                    if (PublicVar.DeviceShareWindow.CurrentShareId != ShareId)
                    {
                        PublicVar.ShowMeg(msg);
                    }
                    else
                    {
                        await PublicVar.DeviceShareWindow.BeginShareFild(msg);
                    }
                }
            }); 
        }
        public static void noticeTitle(string ShareId,string shareEmail, string shareHostName, string deviceIdStr)
        {
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() =>
            { 
                // Asks the user to accept or reject an incoming share. Each button awaits
                // UIShare.Instance.noticeConfim with true or false for this ShareId before closing
                // the box, so the box stays open until that call finishes.
                Wpf.Ui.Controls.MessageBox messageBox = new Wpf.Ui.Controls.MessageBox
                {
                    ButtonLeftName = LanService.Get("system.share.accept"),
                    ButtonRightName = LanService.Get("system.share.rejection")
                };
                messageBox.ButtonLeftClick += async (s, e) =>
                {
                    await UIShare.Instance.noticeConfim(true, ShareId);
                    (s as Wpf.Ui.Controls.MessageBox)?.Close();
                };
                messageBox.ButtonRightClick += async (s, e) =>
                {
                    await UIShare.Instance.noticeConfim(false, ShareId);
                    (s as Wpf.Ui.Controls.MessageBox)?.Close();
                };
                // The device count is the number of comma-separated parts, so "a,b,c" gives 3, and
                // an empty string still gives 1.
                var count = deviceIdStr.Split(",").Length;
                var msg =$"{shareEmail} {shareHostName} {LanService.Get("system.share.sharetitetip").Replace("{count}",count.ToString())}";
                messageBox.Show(LanService.Get("system.share.sharetite"), msg);
            }); 
        }

        public static void holefaillimit(string ShareId,bool myishome, bool tarIsHome)
        {
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(async() =>
            { 
                // The message starts with the two booleans in their text form, for example "True
                // False", followed by the localized limit text.
                var msg = $"{myishome} {tarIsHome} {LanService.Get("system.share.limit")}";
                if (PublicVar.DeviceShareWindow == null)
                {
                    PublicVar.ShowMeg(msg);
                }
                else
                {
                    if (PublicVar.DeviceShareWindow.CurrentShareId != ShareId)
                    {
                        PublicVar.ShowMeg(msg);
                    }
                    else
                    {
                        await PublicVar.DeviceShareWindow.holefaillimit(msg);
                    }
                }
            }); 
        }

        public static void holefail(string ShareId, string beshareEmail, string beshareHostName, bool isMyUPNPSuccess, bool isMyStunIPV4Success, bool isMyStunIPV6Success)
        {
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(async () =>
            { 
                // {T}, {v4p} and {v6p} in the localized text become Yes or No from the three
                // results. For example, a UPNP success with both STUN checks failed gives Yes, No,
                // No.
                var msg = $"{beshareEmail} {beshareHostName} {LanService.Get("system.share.holefail").Replace("{T}", isMyUPNPSuccess?"Yes":"No").Replace("{v4p}", isMyStunIPV4Success? "Yes" : "No").Replace("{v6p}", isMyStunIPV6Success ? "Yes" : "No")}";
                if (PublicVar.DeviceShareWindow == null)
                {
                    PublicVar.ShowMeg(msg);
                }
                else
                {
                    if (PublicVar.DeviceShareWindow.CurrentShareId != ShareId)
                    {
                        PublicVar.ShowMeg(msg);
                    }
                    else
                    {
                        await PublicVar.DeviceShareWindow.holefail(msg);
                    }
                }
            }); 
        }

        public static void noticeRefuse(string ShareId, string beshareEmail, string beshareHostName)
        {
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(async () =>
            { 
                // Same routing as BeginShareFild. A share window showing this ShareId gets the
                // text through Refuse.
                var msg = $"{beshareEmail} {beshareHostName} {LanService.Get("system.share.refusetip")}";
                if (PublicVar.DeviceShareWindow == null)
                {
                    PublicVar.ShowMeg(msg);
                }
                else
                {
                    if (PublicVar.DeviceShareWindow.CurrentShareId != ShareId)
                    {
                        PublicVar.ShowMeg(msg);
                    }
                    else
                    {
                        await PublicVar.DeviceShareWindow.Refuse(msg);
                    }
                }
            }); 
        }

        public static void sendStop(string ShareId, string shareEmail, string shareHostName)
        {
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() =>
            { 
                // Always shows a general message. No share window, list entry or device state is
                // touched.
                PublicVar.ShowMeg($"{shareEmail} {shareHostName} {LanService.Get("system.share.stopshare")}"); 
            }); 
        }

        /// <summary>
        /// Handles a successful outgoing share in three stages. First it marks the shared devices
        /// in DeviceList. Then, inside the UI callback, it updates ShareList and the user message.
        /// Finally it makes sure a group tagged share{backSessionId} exists and moves the devices
        /// into it. Exceptions raised directly in this method body are logged through FlashLogger
        /// instead of being thrown to the caller.
        /// </summary>
        public static async Task ShareSuccess(bool isTrun, bool isAutoShare, long backSessionId, string shareType ,string ShareId, string myEmail, string myHostName, string tarEmail, string tarHostName, string tarPhone, bool tarIsHome, string tarUserName, List<string> succeccDeviceIds, long keepTimeSecond, string noticeShareId = "")
        {  
            try
            {  
                // This marking runs on the caller's thread before the UI callback. Only devices
                // whose id is in succeccDeviceIds get shareType and IsShare set.
                foreach (var deivce in PublicVar.DevicePage.ViewModel.DeviceList)
                {
                    if (succeccDeviceIds.Contains(deivce.DeviceId))
                    {
                        deivce.shareType = shareType;
                        deivce.IsShare = true;
                    }
                }
                PublicVar.ThisWin.InvokeOnUiThreadIfRequired(async () =>
                { 
                    if (PublicVar.ThisWin.ViewModel.ShareList != null)
                    {
                        // An existing entry for this session, such as one that ShareBroken set to
                        // failed, is only marked successful again. Otherwise a new entry is added
                        // and the share card is shown.
                        var info = PublicVar.ThisWin.ViewModel.ShareList.FirstOrDefault(x => x.sessionId == backSessionId);
                        if (info != null)
                        {
                             info.IsSuccess = true;
                        }
                        else
                        { 
                            var model = new UIShareInfo() { sessionId = backSessionId,shareCount=succeccDeviceIds.Count, IsSuccess = true };
                            // The name ends with the local time at which the share expires, now
                            // plus keepTimeSecond. For example, 3 devices and 3600 seconds give
                            // "<email>:<host>(3)-<now plus one hour>".
                            model.name = $"{tarEmail}:{tarHostName}({model.shareCount})-{DateTime.Now.AddSeconds(keepTimeSecond)}";
                            PublicVar.ThisWin.ViewModel.ShareList.Add(model); 
                            PublicVar.ThisWin.ShareCard.Visibility = Visibility.Visible; 
                        }
                    }
                    else
                    { 
                        var model = new UIShareInfo() { sessionId = backSessionId,shareCount= succeccDeviceIds.Count, IsSuccess = true };
                        model.name = $"{tarEmail}:{tarHostName}({model.shareCount})-{DateTime.Now.AddSeconds(keepTimeSecond)}";
                        // A null list is replaced by a new collection holding this one entry, so
                        // later calls take the add path.
                        PublicVar.ThisWin.ViewModel.ShareList = new ObservableCollection<UIShareInfo>(new List<UIShareInfo>() { model });
                        PublicVar.ThisWin.ShareCard.Visibility = Visibility.Visible; 
                    }
                    // The localized success text gets {count}, {tarEmail} and {tarHostName} filled
                    // in. For 2 devices, {count} becomes "2".
                    var msg = LanService.Get("system.share.sharesuccess").Replace("{count}", succeccDeviceIds.Count.ToString()).Replace("{tarEmail}",tarEmail).Replace("{tarHostName}",tarHostName)??"";
                    // When isTrun is set, a blank line and the system.share.sharesuccessturn text
                    // are appended.
                    if (isTrun)
                    {
                        try
                        {
                            msg += "\n \n" + LanService.Get("system.share.sharesuccessturn");
                        }
                        catch (Exception ex) 
                        {
                        }
                    }
                    if(PublicVar.DeviceShareWindow == null)
                    {
                        PublicVar.ShouTitle(msg);
                    }
                    else
                    {
                        // The share window gets the message when its CurrentShareId equals either
                        // ShareId or noticeShareId. In every other case PublicVar.ShouTitle shows
                        // it.
                        if (PublicVar.DeviceShareWindow.CurrentShareId != ShareId && PublicVar.DeviceShareWindow.CurrentShareId!= noticeShareId)
                        {
                            PublicVar.ShouTitle(msg);
                        }
                        else
                        {
                            await PublicVar.DeviceShareWindow.ShareSuccess(msg);
                        }
                    }
                });
                List<DeviceGroup> lists = await UIGrouping.Instance.getDeviceGroup();
                // The extend tag share{backSessionId} identifies this session's group, for example
                // "share42" for session 42. RemoveUiShare looks up the same tag.
                var extend = $"share{backSessionId}";
                bool isexsist = false;
                foreach (DeviceGroup deviceGroup in lists)
                {
                    if (deviceGroup.extend == extend)
                    {
                        isexsist = true;
                        break;
                    }
                }
                // Group creation is skipped when a group with the tag already exists, so a later
                // success callback for the same session does not add a second group.
                if (!isexsist)
                {
                    string tarEmail2 = tarEmail;
                    try
                    {
                        // Only the part before the first "@" names the group, so "abc@def" gives
                        // "abc". A string without "@" is used whole.
                        tarEmail2 = tarEmail.Split("@")[0];
                    }
                    catch (Exception ex) { }
                    string groupName = LanService.Get("system.sharegroup.share") + "-" + tarEmail2;
                    var response = await UIGrouping.Instance.createDeviceGroup(groupName,"", extend);
                    // Only on success is response.Data cast to an int group id, added to the UI,
                    // and the shared devices moved into it. A failed create leaves the devices
                    // ungrouped without any message.
                    if (response.Code == UIResponseCode.Success)
                    {
                        var groupId = (int)response.Data;
                        PublicVar.ThisWin.InvokeOnUiThreadIfRequired(async () =>
                        { 
                            PublicVar.ThisWin.AddGroupUI(groupId, groupName);
                            await GroupItem.MoveToGroupHandleBack(groupId, succeccDeviceIds);
                        }); 
                    }
                } 
            }
            catch (Exception v) {
                FlashLogger.Error(v.Message, v);
            }
            return;
        }

        public static void RemoveUiShare(long backSessionId)
        {
            // Removes the session from both ShareList and SharedList, hides each card once its
            // list is null or empty, and then deletes the group tagged share{backSessionId}.
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(async () =>
            { 
                if (PublicVar.ThisWin.ViewModel.ShareList != null)
                {
                    var info = PublicVar.ThisWin.ViewModel.ShareList.FirstOrDefault(x=>x.sessionId == backSessionId);
                    if(info!=null)
                    {
                        PublicVar.ThisWin.ViewModel.ShareList.Remove(info);
                    }
                }
                if (PublicVar.ThisWin.ViewModel.SharedList != null)
                {
                    var info = PublicVar.ThisWin.ViewModel.SharedList.FirstOrDefault(x => x.sessionId == backSessionId);
                    if (info != null)
                    {
                        PublicVar.ThisWin.ViewModel.SharedList.Remove(info);
                    }
                }
                // The card checks run after removal, so removing the last entry hides its card. A
                // null list also counts as empty.
                if (PublicVar.ThisWin.ViewModel.ShareList==null || PublicVar.ThisWin.ViewModel.ShareList.Count == 0)
                {
                    PublicVar.ThisWin.ShareCard.Visibility = Visibility.Collapsed;
                }
                if (PublicVar.ThisWin.ViewModel.SharedList == null || PublicVar.ThisWin.ViewModel.SharedList.Count == 0)
                {
                    PublicVar.ThisWin.SharedCard.Visibility = Visibility.Collapsed;
                }
                var lists = await UIGrouping.Instance.getDeviceGroup();//删除投屏分组
                if (lists != null)
                {
                    var cloudGroup = lists.FirstOrDefault(x=>x.extend == $"share{backSessionId}");
                    if (cloudGroup != null)
                    {
                        // The group item is searched in GroupList first and then in GroupList2. If
                        // it is in neither, the group is left in place.
                        var groupItem = PublicVar.ThisWin.ViewModel.GroupList.FirstOrDefault(x=>x.Id == cloudGroup.id);
                        if(groupItem == null)
                        {
                            groupItem = PublicVar.ThisWin.ViewModel.GroupList2.FirstOrDefault(x => x.Id == cloudGroup.id);
                        }
                        if(groupItem!=null)
                        {
                            // Dispatcher.Invoke runs the async lambda on the dispatcher thread and
                            // returns its Task, which is discarded. The delete goes through the
                            // group's own DeleteGroupCommand, so its normal delete handling runs.
                            _ = PublicVar.ThisWin.Dispatcher.Invoke<Task>(async () =>
                            {
                                await groupItem.DeleteGroupCommand.ExecuteAsync(null);
                            });
                        }
                    }
                } 
            }); 
        }

        public static void ShareBroken(string ShareId, string tarEmail, string tarHostName, List<long> backSessionIds)
        {
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() =>
            { 
                // The message is shown once per call, however many session ids are given.
                PublicVar.ShowMeg($"{tarEmail} {tarHostName} {LanService.Get("system.share.broken")}"); 
                // Matching sessions in both lists are marked failed but are kept, along with their
                // groups. RemoveUiShare is what removes them.
                if (PublicVar.ThisWin.ViewModel.ShareList != null)
                {
                    foreach (var item in PublicVar.ThisWin.ViewModel.ShareList)
                    {
                        if (backSessionIds.Contains(item.sessionId))
                        {
                            item.IsSuccess = false;
                        }
                    }
                }
                if (PublicVar.ThisWin.ViewModel.SharedList != null)
                {
                    foreach (var item in PublicVar.ThisWin.ViewModel.SharedList)
                    {
                        if (backSessionIds.Contains(item.sessionId))
                        {
                            item.IsSuccess = false;
                        }
                    }
                }
            }); 
        }

        public static void endShare(string deviceId)
        {
            // The message is built before the UI callback, with {device} replaced by the raw
            // device id.
            var msg = LanService.Get("system.share.removedeviceShare").Replace("{device}", deviceId);
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() =>
            {
                // IsShare is cleared on the first device with that id. The message is shown even
                // when no device matches.
                var devicee = PublicVar.DevicePage.ViewModel.DeviceList.FirstOrDefault(X => X.DeviceId == deviceId);
                if (devicee != null)
                {
                    devicee.IsShare = false;
                } 
                PublicVar.ShowMeg(msg); 
            }); 
        }

        public static void RemoveDevicePhoneTitle(string deviceIdStr)
        {
            // Uses the same localized text as endShare, but inserts the whole deviceIdStr (for
            // example "d1,d2") and changes no device state.
            var msg = LanService.Get("system.share.removedeviceShare").Replace("{device}", deviceIdStr);
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() =>
            {
                PublicVar.ShowMeg(msg);
            }); 
        }

        public static void BeShareSuccess(bool IsAutoShare, long BackSessionId, string share, string ShareId, string myEmail, string myHostName, string tarEmail, string tarHostName, string tarPhone, bool tarIsHome, string tarUserName, string deviceIdStr, long keepTimeSecond)
        {
            // Handles the receiving side of a share. AddOrUpdate creates a one-item list for a new
            // ShareId or appends to the stored list, so one ShareId can collect several back
            // session ids, such as [7, 9] after two callbacks.
            ValdeTec.Network.ShareService.BeShareIdBackSessionIdDic.AddOrUpdate(ShareId, value => new List<long> { BackSessionId}, (key, oldValue) =>
            {
                oldValue.Add(BackSessionId);
                return oldValue;
            });
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(async () =>
            { 
                // deviceIdStr is comma-separated. The count shown and stored is the number of
                // parts, so "a,b" gives 2.
                var succeccDeviceIds = deviceIdStr.Split(",");
                var msg = LanService.Get("system.share.shareedsuccess").Replace("{count}", succeccDeviceIds.Length.ToString()).Replace("{tarEmail}",tarEmail).Replace("{tarHostName}",tarHostName) ?? "";
                PublicVar.ShouTitle(msg); 
                if (PublicVar.ThisWin.ViewModel.SharedList != null)
                {
                    // Same update rule as ShareSuccess, but applied to SharedList and SharedCard.
                    // An existing session entry is marked successful, and a new one is added with
                    // an expiry-time name.
                    var model = PublicVar.ThisWin.ViewModel.SharedList.FirstOrDefault(x => x.sessionId == BackSessionId);
                    if(model!=null)
                    {
                        model.IsSuccess = true;
                    }
                    else
                    {
                        var model2 = new UIShareInfo() { sessionId = BackSessionId,shareCount = succeccDeviceIds.Length, IsSuccess = true };
                        model2.name = $"{tarEmail}:{tarHostName}({model2.shareCount})-{DateTime.Now.AddSeconds(keepTimeSecond)}";
                        PublicVar.ThisWin.ViewModel.SharedList.Add(model2);
                        PublicVar.ThisWin.SharedCard.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    var model = new UIShareInfo() { sessionId = BackSessionId,shareCount=succeccDeviceIds.Length, IsSuccess = true };
                    model.name = $"{tarEmail}:{tarHostName}({model.shareCount})-{DateTime.Now.AddSeconds(keepTimeSecond)}";
                    PublicVar.ThisWin.ViewModel.SharedList = new ObservableCollection<UIShareInfo>(new List<UIShareInfo>() { model });
                    PublicVar.ThisWin.SharedCard.Visibility = Visibility.Visible;
                }
                // The tag share{BackSessionId} follows the same format as in ShareSuccess, so
                // RemoveUiShare finds the group on either side.
                List<DeviceGroup> lists = await UIGrouping.Instance.getDeviceGroup();
                var extend = $"share{BackSessionId}";
                bool isexsist = false;
                foreach (DeviceGroup deviceGroup in lists)
                {
                    if (deviceGroup.extend == extend)
                    {
                        isexsist = true;
                        break;
                    }
                }
                if (!isexsist)
                {
                    string tarEmail2 = tarEmail;

                    try
                    {
                        tarEmail2 = tarEmail.Split("@")[0];
                    }
                    catch (Exception ex) { }

                    // The group name uses system.sharegroup.shared, while ShareSuccess uses
                    // system.sharegroup.share, so received and sent groups get different prefixes.
                    string groupName = LanService.Get("system.sharegroup.shared") + "-" +  tarEmail2;
                    var response = await UIGrouping.Instance.createDeviceGroup(groupName, "", extend);
                    if (response.Code == UIResponseCode.Success)
                    {
                        var groupId = (int)response.Data;
                        _ = PublicVar.ThisWin.Dispatcher.Invoke<Task>(async () =>
                        {
                            PublicVar.ThisWin.AddGroupUI(groupId, groupName);
                            // MoveToGroupHandleBack returns a list that this code treats as the
                            // ids still to move. When that list is not empty, a background task
                            // retries with only that remainder.
                            var ret = await GroupItem.MoveToGroupHandleBack(groupId, deviceIdStr.Split(",").ToList());
                            if (ret != null && ret.Count > 0)
                            {
                                _ = Task.Run(async () =>
                                {
                                    // retry starts at 5 and is decremented after each attempt
                                    // while it stays at or above 0. That allows up to six more
                                    // attempts, 2 seconds apart (retry 5, 4, 3, 2, 1, 0, then -1
                                    // stops). The loop ends early once ret is null or empty.
                                    int retry = 5;
                                    do
                                    {
                                        await Task.Delay(2000);
                                        _ = PublicVar.ThisWin.Dispatcher.Invoke<Task>(async () =>
                                        {
                                            ret = await GroupItem.MoveToGroupHandleBack(groupId, ret);
                                        });
                                        if (ret == null || ret.Count == 0)
                                        {
                                            break;
                                        }
                                        retry--;
                                    } while (retry >= 0);
                                });
                            }
                        });
                        
                    }
                } 
            }); 
        }
        public static void BindPhoneNotice(string tarEmail, string tarHostName, string tarPhone)
        {
            return;
        }
 
        public static void NetworkAnomaly(string HttpUrl)
        {
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(async () =>
            {

                PublicVar.ThisWin._dialogControl.DialogWidth = 420;
                PublicVar.ThisWin._dialogControl.DialogHeight = 280;
                PublicVar.ThisWin._dialogControl.ButtonRightName = LanService.Get("global.IUnderstand");
                PublicVar.ThisWin._dialogControl.ButtonLeftVisibility = System.Windows.Visibility.Collapsed;
                var title = LanService.Get("networkErrorDialog.title");
                // {url} is replaced by HttpUrl, and the stored anomaly type's number is appended
                // straight after the content, for example "...3". A blank line and the solutions
                // text follow.
                var msg = LanService.Get("networkErrorDialog.content").Replace("{url}", HttpUrl) + $"{(int)CurrentNetworkAnomalyType}" + "\n \n" + LanService.Get("networkErrorDialog.solutions");
                // The dialog size and left button are restored after the dialog closes, in the
                // same way as in exitValdeTec.
                await PublicVar.ThisWin._dialogControl.ShowAndWaitAsync(title, msg);
                PublicVar.ThisWin._dialogControl.Hide();
                PublicVar.ThisWin._dialogControl.DialogWidth = 420;
                PublicVar.ThisWin._dialogControl.DialogHeight = 200;
                PublicVar.ThisWin._dialogControl.ButtonLeftVisibility = System.Windows.Visibility.Visible;
            }); 
        }

        public static void SetIsVip(bool isVip)
        {
            // The value is handed to the UI only when it differs from the view model's IsVip, so
            // repeated identical calls do nothing.
            if(PublicVar.ThisWin.ViewModel?.IsVip!=isVip)
            {
                PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() =>
                {
                    PublicVar.ThisWin.ViewModel.IsVip= isVip;
                }); 
            } 
        }

        public static void updateLoad(bool isMust, string Latest)
        {
            // isMust and Latest go unchanged to ShowUpdate, which is awaited inside the UI
            // callback.
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(async () =>
            { 
                await PublicVar.ThisWin.ShowUpdate(isMust, Latest);
            }); 
        }



        public static void LimitChange(bool scr)
        {
            // Sets the static MainWindow.isLimit directly on the calling thread, without the UI
            // wrapper.
            MainWindow.isLimit = scr;
        }

        public static void realLatest(string realLatest, string version)
        {
            return;
        }

        public static void UpdateDeviceInfo(string deviceId, string deviceName, int markNo)
        {
            return;
        }

        public static void UIShowTip(List<string> deviceIds, string text, int timeoutsecond)
        {
            return;
        }
        //语音通知
        public static void VocieShow(string deviceId)
        {
            // Hands the device id to DevicePage.StartFlashing through the UI wrapper.
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() =>
            {
                PublicVar.DevicePage.StartFlashing(deviceId);
            }); 
        }

        public static void ChangeUiColor(List<string> deviceIds, int color, int timeoutsecond)
        {
            return;
        }

        public static void BatEnd(string deviceid, string filepath, string taskId)
        {
            // Looks up the task's device list in UIMasterControl.excuteDevicesTask and clears
            // isIng on the first entry for this device. An empty taskId, an unknown task, or a
            // device not in the task does nothing, and filepath is not read.
            if (!string.IsNullOrEmpty(taskId))
            {
                if (UIMasterControl.excuteDevicesTask.TryGetValue(taskId, out List<AutojsOperateItem> autojs))
                {
                    var temp = autojs.FirstOrDefault(x => x.deviceId == deviceid);
                    if (temp != null)
                    {
                        temp.isIng = false;
                    }
                }
            }
        }
        /// <summary>
        /// AutoJS运行完成的回调
        /// </summary>
        /// <param name="deviceid">设备id</param>
        /// <param name="filepath">虚拟执行文件地址</param>
        /// <param name="isSuccess">是否成功</param>
        /// <param name="err">失败原因</param>
        public static void AutoJsEnd(string deviceid, string filepath, bool isSuccess, string err, string taskId)
        {
            // Same bookkeeping as BatEnd. isSuccess and err are not read, so success and failure
            // both just clear isIng.
            if (!string.IsNullOrEmpty(taskId))
            {
                if (UIMasterControl.excuteDevicesTask.TryGetValue(taskId, out List<AutojsOperateItem> autojs))
                {
                    var temp = autojs.FirstOrDefault(x => x.deviceId == deviceid);
                    if (temp != null)
                    {
                        temp.isIng = false;
                    }
                }
            }
        }


        public static void setRemoveDevice(string deviceId)
        {
            return;
        }
    
        /// <summary>
        /// 设备断开连接
        /// </summary>
        /// <param name="ret"></param>
        /// <param name="deviceId"></param>
        public static void onUdpBreak(int ret, string deviceId, bool isRemoveDis = false)
        {
            // Each break is passed to the device page's view model together with isRemoveDis,
            // which defaults to false.
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() =>
            { 
                PublicVar.DevicePage.ViewModel.OnUdpBreak(ret, deviceId,isRemoveDis); 
            }); 
        }

        public static void onUdpBreak(int ret, List<string> deviceIds, bool isRemoveDis = false)
        {
            // The list overload calls the single-device overload for each id, so each device gets
            // its own UI dispatch. An empty list does nothing.
            foreach (var deviceId in deviceIds)
            {
                onUdpBreak(ret, deviceId, isRemoveDis);
            }
        }

        /// <summary>
        /// 横竖屏回调函数
        /// </summary>
        /// <param name="IsOrientation">是否横竖屏</param>
        /// <param name="deviceId">设备ID</param>
        /// <param name="SurfaceOrientation">方向 1横屏</param>
        public static void OnScreenOrientation(bool IsOrientation, string deviceId, int SurfaceOrientation)
        {
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() => 
            { 
                // Devices without an open host page in HostDevicePageDic are ignored. AutoRotate
                // gets true only when SurfaceOrientation is 1, and every other value, including 0,
                // gives false. IsOrientation is not read.
                if (PublicVar.HostDevicePageDic.TryGetValue(deviceId,out HostDevicePage hostDevicePage))
                {
                    hostDevicePage.AutoRotate(SurfaceOrientation==1);
                }
            }); 
        }

        public static void ProxyStartRespon(string deviceId, string content)
        {
            return;

        }

        public static void ProxyEndRespon(string deviceId, string content)
        {
            return;

        }

        public static void TiktokNotice(string deviceId, string content)
        {
            return;

        }

        public static void CommonJSNotice(string deviceId, string content)
        {
            return;
        }

        public static void TextInputHtmlCallSuccess(string deviceId)
        {
            return;
        }


        public static void WhatsAppNotice(string deviceId, string content)
        {
            return;

        }


        public static void PhoneMessageNotice(string deviceId, string content)
        {
            return;

        }

        //传文件提示
        public static void OnSendFileNotifyBegin(long count, string deviceid,bool isDistribute)
        {
            // isDistribute picks FileDistributeWindow or FileWindow. The ?. drops the notice if
            // that window is null. The success and fail callbacks below use the same routing.
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() =>
            { 
                if (isDistribute)
                {
                    PublicVar.FileDistributeWindow?.OnSendFileNotifyBegin(count,deviceid);
                }
                else
                {
                    PublicVar.FileWindow?.OnSendFileNotifyBegin(count, deviceid);
                }
            }); 
        }

        public static void OnSendFileNotifySuccess(string deviceid, long count, string fileName, int fallcount, int totalcount,bool isDistribute)
        {
            // deviceid comes before count here, the reverse of the begin callback. totalcount is
            // forwarded only on success.
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() =>
            { 
                if (isDistribute)
                {
                    PublicVar.FileDistributeWindow?.OnSendFileNotifySuccess(deviceid, count, fileName, fallcount, totalcount);
                }
                else
                {
                    PublicVar.FileWindow?.OnSendFileNotifySuccess(deviceid, count, fileName, fallcount, totalcount);
                }
            }); 
        }

        public static void OnSendFileNotifyFail(string deviceid, int count, string fileName, long fallcount, bool isDistribute)
        {
            // count is an int and fallcount a long here, the reverse of the success callback's
            // types. Both values are forwarded unchanged.
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() =>
            { 
                if (isDistribute)
                {
                    PublicVar.FileDistributeWindow?.OnSendFileNotifyFail(deviceid, count, fileName, fallcount);
                }
                else
                {
                    PublicVar.FileWindow?.OnSendFileNotifyFail(deviceid, count, fileName, fallcount);
                }
            }); 
        }

        public static void downloadProgress(double value)
        {
            // The progress value is forwarded unchanged to UpdateWindow, and dropped if that
            // window is null.
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() =>
            { 
                PublicVar.UpdateWindow?.ProgressBarCallBack(value);
            }); 
        }

        public static void RestartSuccess(string boxip)
        {
            return;
        }
        public static void BoxConnecctSuccess(string ConnectIp)
        {
            return;
        }
        public static void BoxConnecctFail(string ConnectIp)
        {
            return;

        }
        public static void BoxConnecctClose(string ConnectIp)
        {
            return;

        }
        public static void BoxConnecctExx(string ConnectIp, string err)
        {
            return;
        }
        public static void ExecuteRecordOperateComple(RecordIngItem recordIngItem)
        {
            // Both completion callbacks forward the RecordIngItem to the main window method with
            // the matching name.
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() =>
            { 
                PublicVar.ThisWin.ExecuteRecordOperateComple(recordIngItem);
            }); 
        }

        public static void ExecuteAutojsOperateComple(RecordIngItem recordIngItem)
        {
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() =>
            { 
                PublicVar.ThisWin.ExecuteAutojsOperateComple(recordIngItem);
            }); 
        }

        public static void pullApkSaveNotice(bool isSuccess, string filename, string pagename)
        {
            return;
        }

        public static void ScreenshotComple(string deviceId)
        {
            // The main window's ScreenshotComple is awaited inside the UI callback.
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(async () =>
            {
                await PublicVar.ThisWin.ScreenshotComple(deviceId); 
            }); 
        }

        public static void ApkDecoderInfoParsed(string fileName, string APKName, string APKIcon)
        {
            return;
        }

        public static void ScriptsChange(int ret)
        {
            return;
        }

        public static void NoPowerSupplyTitle(List<string> deviceIds)
        {
            return;
        }

        public static void UnauthorizedDevice(string[] deviceIds)
        {
            return;
        }
         
         
        /// <summary>
        /// One-shot skip flag. When it is true, the next ADBConflict call resets it to false and
        /// shows nothing, and the call after that shows the dialog again.
        /// </summary>
        public static bool isADBConflictpAass = false;
        public static void ADBConflict(List<string> ProcessNames, List<string> ProcessNamePath, List<string> Pids, int AdbServerPort)
        {
            if(isADBConflictpAass)
            {
                isADBConflictpAass = false;
                return;
            }
            // Uses the same shared-dialog setup and 420x200 restore as exitValdeTec, but the
            // application keeps running after the user confirms.
            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(async () =>
            {
                PublicVar.ThisWin._dialogControl.DialogWidth = 420;
                PublicVar.ThisWin._dialogControl.DialogHeight = 280;
                PublicVar.ThisWin._dialogControl.ButtonRightName = LanService.Get("global.IUnderstand");
                PublicVar.ThisWin._dialogControl.ButtonLeftVisibility = System.Windows.Visibility.Collapsed;
                string title = LanService.Get("adbConflictDialog.title");
                string message = "";
                string log = "";
                if (ProcessNames.Count > 0)
                {
                    // With known processes, the port is written through JsonHelper.ToJson and the
                    // process names are joined with commas. For port 1234 and names A and B, the
                    // text gets "1234" and "A,B".
                    message = LanService.Get("adbConflictDialog.message").Replace("{adbPort}", JsonHelper.ToJson(AdbServerPort)).Replace("{adbName}", string.Join(",", ProcessNames) ?? "");
                    var temp = new List<string>();
                    temp.Add(LanService.Get("adbConflictDialog.processes"));
                    // Paths and PIDs are paired by index. A path whose index has no PID throws
                    // inside the try and is left out, so 3 paths with 2 PIDs give 2 lines after
                    // the heading.
                    for (int i = 0; i < ProcessNamePath.Count; i++)
                    {
                        try
                        {
                            temp.Add(ProcessNamePath[i] + " [PID:" + Pids[i] + "]");
                        }
                        catch (Exception ex) { }
                    }
                    log = string.Join("\r\n", temp);
                }
                else
                {
                    // The isUnknownSoftware texts are used when ProcessNames is empty. Only the
                    // port is filled in, and the localized exit and uninstall words replace {exit}
                    // and {uninstall}.
                    message = LanService.Get("adbConflictDialog.isUnknownSoftware.title").Replace("{adbPort}", JsonHelper.ToJson(AdbServerPort));
                    log = LanService.Get("adbConflictDialog.isUnknownSoftware.subTitle").Replace("{exit}", LanService.Get("global.exit")).Replace("{uninstall}", LanService.Get("global.uninstall"));
                }  
                // The message and the log are separated by a blank line, and the log lines use
                // CRLF.
                var msg = message + "\n \n" + log;
                await PublicVar.ThisWin._dialogControl.ShowAndWaitAsync(title, msg);
                PublicVar.ThisWin._dialogControl.Hide();
                PublicVar.ThisWin._dialogControl.DialogWidth = 420;
                PublicVar.ThisWin._dialogControl.DialogHeight = 200;
                PublicVar.ThisWin._dialogControl.ButtonLeftVisibility = System.Windows.Visibility.Visible;
            });
        }
    }
}
