/*
 * Manages cloud phone subscriptions and turns them into devices the app can show and drive over
 * adb. Subscriptions are stored either in the local SQLite table or as one JSON list kept on the
 * server, and `isSync` chooses which. `getSubscribeDeviceList` resolves each subscription address
 * through `cloud.parse_url` into device entries and records which subscription owns each device.
 * `ShowClouds` adds missing devices and groups to the UI, then hands the whole list to
 * `ConnectCloudAll`. That method opens each device through its auth URL or directly, then queues
 * adb connect jobs in `AdbTasks`. `CloudAdbTask` must run on its own thread, because it drains
 * that queue in an endless loop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Collections.ObjectModel;
using ValdeTec.Api.Network;
using ValdeTec.Model;
using ValdeTec.Models;
using ValdeTec.Network;
using ValdeTec.Network.UDPSDK;
using ValdeTec.Sqllite.Model;
using static ValdeTec.Sqllite.Session;
using ValdeTec.ProtoBuf;
using ValdeTec.Api.Sqllite.Entities;
using ValdeTec.Tools;
using ValdeTec.Views.Windows;
using ValdeTec.Controls;
using System.Windows;
using ValdeTec.Api.Common;
using ShareService = ValdeTec.Network.ShareService;

namespace ValdeTec.UIHandle;

/// <summary>
/// Single shared instance, reached through `Instance`, with all cloud state held in static fields
/// below, so every caller sees the same subscriptions, queues and maps.
/// </summary>
public class UICloud
{
    /// <summary>
    /// `Lazy&lt;T&gt;` with its default thread-safety mode builds the instance once, on first
    /// access to `Instance`, even when several threads ask at the same time.
    /// </summary>
    private static readonly Lazy<UICloud> lazy =
        new Lazy<UICloud>(() => new UICloud());
    
    public static UICloud Instance
    {
        get { return lazy.Value; }
    }
    
    
    
    
    /// <summary>
    /// Private, so the lazy field above is the only place an instance is created.
    /// </summary>
    private UICloud()
    {
        
    }

    /// <summary>
    /// Runs on the thread pool and returns at once; the task is not handed back, so callers cannot
    /// await it or see its errors. It reads page 1 with up to 10000 devices of all groups (group id
    /// 0), adds UI items for devices not yet listed, then opens every device returned.
    /// </summary>
    public void ShowClouds() =>  Task.Run(async () =>
    {
        List<order_devices> cloudDevices = await Instance.getSubscribeDeviceList(1, 10000, 0);
        if (cloudDevices != null)
        {
            // The setting is a string; only the exact value "1" enables showing disconnected
            // devices, and null or any other value disables it.
            bool isShowDisconnectDevice=PublicVar.Setting.ShowDisconnectedDevice != null && PublicVar.Setting.ShowDisconnectedDevice == "1";
            foreach (var cloudDevice in cloudDevices)
            {
                // Devices already present in the device list (matched by `Orideviceid`) are
                // skipped, so calling this again after a subscription change adds no duplicates.
                if (!PublicVar.DevicePage.ViewModel.DeviceList.Any(x => x.Orideviceid == cloudDevice.deviceId))
                {
                    PublicVar.LastConnectPhoneInfos.TryGetValue(cloudDevice.deviceId, out var phoneinfo);
                    PublicVar.PhoneGroupInfos.TryGetValue(cloudDevice.deviceId,out var groupids);
                    // A group is created only when the device belongs to no group yet. It holds
                    // every device of the same subscription and gets the subscription id as its
                    // extend value, which `deleteCloudSubscribe` later matches to find and delete
                    // it.
                    if (groupids == null||groupids.Count==0)
                    {
                              
                        //创建 组
                        string groupName = $"cloud-{cloudDevice.cloudSubscribeId}"; 
                        // The group name follows the UI culture: the provider's `name` when the
                        // culture contains "China", otherwise `nameEn`. It falls back to
                        // "cloud-{id}" when the provider or that name is missing or blank. For
                        // example, subscription 3 with no provider gives "cloud-3".
                        if (PublicVar.Setting.currentCulture.Contains("China"))
                        {
                            if (cloudDevice.provider!=null && !string.IsNullOrWhiteSpace(cloudDevice.provider.name) )
                            {
                                groupName = cloudDevice.provider!.name;
                            }
                        }
                        else
                        {
                            if (cloudDevice.provider!=null && !string.IsNullOrWhiteSpace(cloudDevice.provider.nameEn) )
                            {
                                groupName = cloudDevice.provider!.nameEn;
                            }
                        }

                        
                        // Comma-joined device ids of all devices that share this subscription. For
                        // example, three devices a, b and c give "a,b,c".
                        string devices = string.Join(",",cloudDevices.Where(x => x.cloudSubscribeId == cloudDevice.cloudSubscribeId)
                            .Select(x => x.deviceId).ToList());


                        
                        
                        var result = await UIGrouping.Instance.createDeviceGroup(groupName, devices,
                           cloudDevice.cloudSubscribeId.ToString());
                        if (result.Code == UIResponseCode.Success)
                        {
                            // On success the response data is expected to be the new group's
                            // integer id; the cast throws if it is anything else.
                            int groupId = (int)result.Data;
                            // add new group
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                PublicVar.ThisWin.AddGroupUI(groupId,groupName);
                            });
                            groupids = new List<int>() {groupId};

                        }
                    }





                    
                    string markName;
                    int markNo;
                    // A device with no saved phone info gets the next mark number after the
                    // largest one known. Saved numbers 1 and 4 give 5; an empty store gives 1.
                    if (phoneinfo == null)
                    {
                        // phone info
                        int nextMarkNo = 1;
                        if (PublicVar.LastConnectPhoneInfos.Count > 0)
                        {
                            nextMarkNo = PublicVar.LastConnectPhoneInfos.Values.Max(x => x.markNo) + 1;
                        }

                        string extend = "1";
                        var  phoneinfoNew=new  ValdeTec.Sqllite.Model.Android()
                        {
                            markNo = nextMarkNo,
                            onlyMark = cloudDevice.deviceId,
                            markName = cloudDevice.mark,
                            extend = extend
                        };
                        markName = phoneinfoNew.markName;
                        markNo = phoneinfoNew.markNo;
                        // The new record is posted for saving and also passed to
                        // `SetLastConnectPhoneInfo`, so the mark name and number used for the item
                        // below match what is stored.
                        PublicVar.UpdatePhoneChangeAction.Post(phoneinfoNew);
                        PublicVar.SetLastConnectPhoneInfo(phoneinfoNew.onlyMark, phoneinfoNew.markName,
                            phoneinfoNew.markNo, phoneinfoNew.extend);
                    }
                    else
                    {
                        markName = phoneinfo.markName;
                        markNo = phoneinfo.markNo;
                    }

                    // Builds the UI item for the cloud device: size from the subscription data,
                    // preview size from the master control, and stop-screen state from whether the
                    // device id is in `StopScreenDic`.
                    var deviceItem = new ValdeTec.Models.DeviceItem()
                    {
                        DeviceId = cloudDevice.deviceId,
                        DeviceName =  cloudDevice.mark,
                        Width = cloudDevice.connectWidth,
                        Height = cloudDevice.connectHeight,
                        CurrentVersion = "",
                        MarkName = markName,
                        MarkNo = markNo,
                        ConnectType = ConnectType.Cloud,
                        Groupids = groupids ?? new List<int>(),
                        Orideviceid = cloudDevice.deviceId,
                        IsShare = false,
                        IsBeShare = false,
                        shareType = "",
                        BackSessionId = 0,
                        isOtg = false,
                        VideoWidth = UIMasterControl.Instance.getSmallWidth(),
                        VideoHeight = UIMasterControl.Instance.getSmallHeight(),
                        CurrentIsStopScreen =
                            UIMasterControl.StopScreenDic.ContainsKey(cloudDevice.deviceId) ? true : false
                    };

                    // Only when disconnected devices are shown is the item pushed to the UI. The
                    // pool thread is blocked, polling every 100 ms, until the login UI reports it
                    // is complete.
                    if (isShowDisconnectDevice)
                    {
                        while (!UILogin.isCompleUI)
                        {
                            Thread.Sleep(100);
                        }

                        // Opens the websocket device connection for the new item, then reports it
                        // through `onUdpBreak` with false.
                        APIAdapter.OpenWebSocketDeviceConnect(deviceItem);
                        APIAdapter.onUdpBreak(4, deviceItem.DeviceId, false);
                    }
                }
            }
            // Receives the full device list, including devices already shown; `ConnectCloudAll`
            // itself skips servers that already have a connected phone control.
            await Instance.ConnectCloudAll(cloudDevices);
        }
    });

    /// <summary>
    /// Returns null when not logged in, when there are no subscriptions, or when the requested page
    /// is empty. With `deviceGroupId` 0 it returns devices of every subscription; otherwise it
    /// returns only those whose list item id maps to an Android device in that group.
    /// </summary>
    public async Task<List<order_devices>> getSubscribeDeviceList(int page, int size, int deviceGroupId)
    {
        if(!MainWindow.isLogin)return  null;
        List<CloudSubscribe> queryCloudSubscribes = new List<CloudSubscribe>();
        // `getCloudSubscribe` sets `isPullCloudSubscribe` only on the server path. In local mode
        // the table is therefore read again on every call.
        if (!isPullCloudSubscribe)
        {
            await getCloudSubscribe();
        }
        // Copies the subscriptions into a local list, because `getCloudSubscribe` replaces
        // `CurrentCloudSubscribe` with a new list rather than filling the old one.
        foreach (var c in CurrentCloudSubscribe)
        {
            queryCloudSubscribes.Add(c);
        }
     
        if (queryCloudSubscribes.Count == 0)
        {
            return null;
        }
        List<order_devices> allData = new List<order_devices>();
        bool isBreak = false;
        
        List<int> backids = new List<int>();
        // Group filter in two steps: first the Android ids whose group set contains the group,
        // then the back ids (keys of `LastCloudBackIdAndroids`) whose Android is one of them. List
        // item ids are matched against these back ids.
        if (deviceGroupId!=0)
        {
            var androids = PublicVar.PhoneGroupInfos.Where(x=>x.Value.Contains(deviceGroupId)).Select(x=>x.Key).ToList();
            if (androids != null && androids.Count>0)
            {
                backids = PublicVar.LastCloudBackIdAndroids.Where(x =>androids.Contains(x.Value.android)).Select(x=>x.Key).ToList();
            }
            
            
        }
        foreach (var queryCloudSubscribe in queryCloudSubscribes)
        {
            if(isBreak)break;
            // Subscriptions with an empty address are skipped and add no devices.
            if (!string.IsNullOrEmpty(queryCloudSubscribe.address))
            {
                var devices = MApiHttpClient.CreateDeviceMapField();
                devices.Add("url", queryCloudSubscribe.address);
                // The server parses the subscription URL. Its "result" is deserialized into
                // subscription info, provider and the list of devices.
                var response = await MApiHttpClient.Instance.CommonRequest("cloud.parse_url", devices);
                if (response.Code == UIResponseCode.Success)
                {
                    var result = response.Data["result"];
                    SubscribeInfo subscribeInfo = JsonHelper.ToObject<SubscribeInfo>(result);
                    // Name, expiry and the three provider fields are compared with the stored
                    // subscription; it is saved only when at least one differs.
                    bool isDbChange = false;
                    if (queryCloudSubscribe.name != subscribeInfo.info.name)
                    {
                        queryCloudSubscribe.name = subscribeInfo.info.name;
                        isDbChange = true;
                    }

                    if (queryCloudSubscribe.expTime != subscribeInfo.info.expTime)
                    {
                        queryCloudSubscribe.expTime = subscribeInfo.info.expTime;
                        isDbChange = true;
                    }

                    if (subscribeInfo.provider != null)
                    {
                        if (queryCloudSubscribe.ProviderName != subscribeInfo.provider.name)
                        {
                            queryCloudSubscribe.ProviderName = subscribeInfo.provider.name;
                            isDbChange = true;
                        }

                        if (queryCloudSubscribe.ProviderNameEn != subscribeInfo.provider.nameEn)
                        {
                            queryCloudSubscribe.ProviderNameEn = subscribeInfo.provider.nameEn;
                            isDbChange = true;
                        }

                        if (queryCloudSubscribe.ProviderContact != subscribeInfo.provider.contact)
                        {
                            queryCloudSubscribe.ProviderContact = subscribeInfo.provider.contact;
                            isDbChange = true;
                        }
                    }

                    if (isDbChange)
                    {
                        try
                        {
                            // In sync mode `queryCloudSubscribe` is the same object as the entry
                            // in `CurrentCloudSubscribe`, so the whole list, already holding the
                            // new values, is uploaded with `subs.sync`. Local mode updates the
                            // single row.
                            if (isSync)
                            {
                                var localData =
                                    CurrentCloudSubscribe.FirstOrDefault(x => x.id == queryCloudSubscribe.id);
                                var deviceEx = MApiHttpClient.CreateDeviceMapField();
                                deviceEx.Add("json",
                                    ValdeTec.Tools.JsonHelper.ToJson(CurrentCloudSubscribe));
                                var responseEx =
                                    await MApiHttpClient.Instance.CommonRequest("subs.sync", deviceEx);
                            }
                            else
                            {
                                await SessionDB.UpdateAsync(queryCloudSubscribe);
                            }

                            // If the cloud window is open, its list is rebuilt on the UI thread
                            // from a fresh `getUiCloudItem` call.
                            if (PublicVar.CloudWindow != null)
                            {
                                PublicVar.ThisWin.InvokeOnUiThreadIfRequired(async () =>
                                {
                                    PublicVar.CloudWindow.ViewModel.CloudInfoList =
                                        new ObservableCollection<ValdeTec.Models.CloudItem>((await Instance.getUiCloudItem()));
                                });
                            }
                        }
                        catch (Exception e)
                        {
                        }
                    }

                    foreach (var listItem in subscribeInfo.list)
                    {
                        // The device id comes from the auth URL's device query value, or from the
                        // list item id when there is none.
                        var deviceId = getAuthDeviceId(listItem);
                        // Remove followed by add makes the entry point to the subscription
                        // processed last. A device listed in two subscriptions ends up mapped to
                        // the later one.
                        DeviceIdCloudSubscribeId.TryRemove(deviceId, out _);
                        DeviceIdCloudSubscribeId.TryAdd(deviceId, queryCloudSubscribe.id);
                        // Group id 0 means no group filter: every listed device is returned,
                        // tagged with its subscription id.
                        if (deviceGroupId == 0)
                        {
                            allData.Add(new order_devices()
                            {
                                id = listItem.id,
                                deviceId = deviceId,
                                mark = listItem.remark,
                                cloudSubscribeId = queryCloudSubscribe.id,
                                ListItem = listItem,
                                provider = subscribeInfo.provider
                            });
                        }
                        else
                        {
                            if(backids.Contains(listItem.id))
                                allData.Add(new order_devices()
                                {
                                    id = listItem.id,
                                    deviceId = deviceId,
                                    mark = listItem.remark,
                                    ListItem = listItem,
                                    provider = subscribeInfo.provider
                                });
                        }
                    }
                }
            }
        }
        // One-based paging. Page 2 with size 10 skips 10 and takes 10. A page of 0 or less gives a
        // negative skip, which LINQ treats as zero, so the first items are returned.
        int startIndex = (page - 1) * size;
        int endIndex = size;
        int count = allData.Count;
        
        List<order_devices> ret = allData.Skip(startIndex).Take(endIndex).ToList();
        if (ret.Count==0)
        {
            return null;
        }
        // Only the devices of the returned page are recorded as cloud back ids.
        PublicVar.SetCloudBackIdAndroid(ret);
        return ret;
    }


    /// <summary>
    /// Opens every device whose "host:port" server has no phone control yet. Devices with a numeric
    /// port are first registered through `OpenCloudBackIdAndroid`; then all pending devices are
    /// opened in parallel once a cloud client and token exist.
    /// </summary>
    public async Task ConnectCloudAll(List<order_devices> devicesData)
    {
        
        List<order_devices> requestWhileIds = new List<order_devices>();
        List<openWhiteModel> successData = new List<openWhiteModel>();
        foreach (var item in devicesData)
        {
            if (!UIMasterControl.devicePhoneDic.ContainsKey(item.ListItem.server))
            {
                requestWhileIds.Add(item);
                // The server field is read as host and port split on ':'. A device whose port is
                // not numeric is still opened below, but is not registered here.
                var ip_Ports = item.ListItem.server.Split(":");
                if (int.TryParse(ip_Ports[1], out int port))
                {
                    var deviceId=getAuthDeviceId(item.ListItem);
                    successData.Add(new openWhiteModel()
                    {
                        device = deviceId,
                        id = item.ListItem.id,
                        ip = ip_Ports[0],
                        port =port
                    });
                }
            }
        }
        if (successData.Count>0)
        {
            await PublicVar.OpenCloudBackIdAndroid(successData);
            
        }
        
        if (requestWhileIds.Count > 0)
        {
            try
            {
                // Without a cloud client and token no device is opened. The user sees a message,
                // and the method returns without opening any device.
                if (await CloudHttpClientNew.GetClientAndToken() == null)
                {
                    PublicVar.ShowMeg("open cloud fail");
                    return;
                }
            }
            catch (Exception e)
            {
                PublicVar.ShowMeg("open cloud fail " + e.Message);
                return;
            }

            // `Take(i + 1).Skip(i)` yields only element i, so each batch holds exactly one device.
            // For example, devices a, b and c become [a], [b], [c], and each is opened as its own
            // parallel work item.
            List<List<order_devices>> backids = new List<List<order_devices>>();
            int takeCount = 1;
            for (int i = 0; i < requestWhileIds.Count; i++)
            {
                var item= requestWhileIds.Take(takeCount).Skip(i).ToList();
                takeCount++;
                backids.Add(item);
            }
            // Parallelism is the batch count, capped at 10. The count is at least 1 here because
            // `requestWhileIds` is not empty, so the option is never zero.
            ParallelOptions parallelOptions = new ParallelOptions()
            {
                MaxDegreeOfParallelism = backids.Count<10?backids.Count:10
            };
            await Parallel.ForEachAsync(backids, parallelOptions,async (item, _) =>
            {
                foreach (var orderDevice in item)
                {
                    await openWhiteClientNew(orderDevice);
                }
            });
        }
    }
    
    
    /// <summary>
    /// Reads the "device" query value from the auth URL. A query containing device=abc gives "abc".
    /// An empty auth URL, a URL with no or empty device value, or one that cannot be parsed gives
    /// the list item id as text instead.
    /// </summary>
    private static string getAuthDeviceId(ListItem listItem)
    {
        
        if (string.IsNullOrEmpty(listItem.authUrl))
        {
            return listItem.id.ToString();
        }
        try
        {
            Uri uri = new Uri(listItem.authUrl);
            string query = uri.Query;
            string deviceId = HttpUtility.ParseQueryString(query)["device"];
            if (string.IsNullOrEmpty(deviceId))
            {
                return listItem.id.ToString();
            }
            return deviceId;
        }
        catch (Exception e)
        {
            return listItem.id.ToString();
        }
    }
    
    
    /// <summary>
    /// Opens one cloud device and queues its adb connection. It first records the device in
    /// `DeviceIdAuthUrlClients`, replacing any earlier entry. An empty auth URL means a direct
    /// connection; otherwise the auth URL is opened through the cloud client first. Failures are
    /// reported to `APIAdapter` along with the provider's name, English name and contact.
    /// </summary>
    public async Task openWhiteClientNew(order_devices order_Devices)
    {
        string deviceId=getAuthDeviceId(order_Devices.ListItem);
        try
        {
            DeviceIdAuthUrlClients.TryRemove(deviceId,out _);
            DeviceIdAuthUrlClients.TryAdd(deviceId,order_Devices);
            
            if (string.IsNullOrEmpty(order_Devices.ListItem.authUrl))
            {
                //直连 
                var ip_Ports = order_Devices.ListItem.server.Split(":");
                if (!int.TryParse(ip_Ports[1], out int port))
                {
                    APIAdapter.OpenWhiteClientFail(deviceId, 10001, HttpUtility.JavaScriptStringEncode(order_Devices.ListItem.authUrl),
                        "port is null",order_Devices.provider?.name,order_Devices.provider?.nameEn,order_Devices.provider?.contact);
                    return;
                }

                string ip = ip_Ports[0];
                if (string.IsNullOrWhiteSpace(ip))
                {
                    APIAdapter.OpenWhiteClientFail(deviceId, 10002, HttpUtility.JavaScriptStringEncode(order_Devices.ListItem.authUrl),
                        "ip is null",order_Devices.provider?.name,order_Devices.provider?.nameEn,order_Devices.provider?.contact);
                }
                // Marks the server address as a cloud phone, so an adb device that appears at this
                // address is treated as cloud.
                OpenedServers[order_Devices.ListItem.server] = true;
                if (!UIMasterControl.devicePhoneDic.ContainsKey(order_Devices.ListItem.server))
                {
                    // The first adb connect attempt is due 1.5 s from now; `CloudAdbTask` picks it
                    // up from the queue.
                    AdbTasks.Enqueue(new AdbTaskModel()
                    {
                        DnsEndPoint = new DnsEndPoint(ip, port),
                        Time = DateTime.Now.AddMilliseconds(1500)
                    });
                }
            }
            else
            {
                // The open call is timed, and calls taking over 5000 ms are logged with the auth
                // URL.
                DateTime startTime = DateTime.Now;
                var result = await CloudHttpClientNew.Instance.OpenClound(order_Devices.ListItem.authUrl);
                double cst = (DateTime.Now - startTime).TotalMilliseconds;
                if (cst > 5000)
                {
                    FlashLogger.Error($"{order_Devices.ListItem.authUrl} opencloud time  {cst}");
                }


                // Status 0 means the cloud side accepted the open request; the server address is
                // then handled as in the direct path.
                if (result.status == 0)
                {
                    string[] ip_Port = order_Devices.ListItem.server.Split(":");
                    if (!int.TryParse(ip_Port[1], out int port))
                    {
                        APIAdapter.OpenWhiteClientFail(deviceId, 10001,
                            HttpUtility.JavaScriptStringEncode(order_Devices.ListItem.authUrl),
                            "port is null", order_Devices.provider?.name, order_Devices.provider?.nameEn,
                            order_Devices.provider?.contact);
                        return;
                    }

                    string ip = ip_Port[0];
                    if (string.IsNullOrWhiteSpace(ip))
                    {
                        APIAdapter.OpenWhiteClientFail(deviceId, 10002,
                            HttpUtility.JavaScriptStringEncode(order_Devices.ListItem.authUrl),
                            "ip is null", order_Devices.provider?.name, order_Devices.provider?.nameEn,
                            order_Devices.provider?.contact);
                    }

                    OpenedServers[order_Devices.ListItem.server] = true;
                    if (!UIMasterControl.devicePhoneDic.ContainsKey(order_Devices.ListItem.server))
                    {
                        AdbTasks.Enqueue(new AdbTaskModel()
                        {
                            DnsEndPoint = new DnsEndPoint(ip, port),
                            Time = DateTime.Now.AddMilliseconds(1500)
                        });
                    }
                }
                else
                {
                    // The failure is reported with the status and message returned by the cloud
                    // client.
                    APIAdapter.OpenWhiteClientFail(deviceId, result.status,
                        HttpUtility.JavaScriptStringEncode(order_Devices.ListItem.authUrl),
                        result.msg, order_Devices.provider?.name, order_Devices.provider?.nameEn,
                        order_Devices.provider?.contact);
                    FlashLogger.Error($"OpenClound fail: {result.msg} Error code: {result.status}");
                    // Failures are counted only while the API network is marked successful, so
                    // being offline does not raise the count. On every tenth failure (10, 20, 30,
                    // and so on) `openWhileFail` is called with the running total.
                    if (MApiHttpClient.NetworkSuccess == true)
                    {
                        errOopenCount++;

                        if (errOopenCount % 10 == 0)
                        {
                            APIAdapter.openWhileFail(errOopenCount);
                        }
                    }
                }
            }
           
          
        }
        catch (Exception e)
        {
            // Any exception while opening is reported with code 10003 and the exception message,
            // and counted the same way as a returned failure.
            APIAdapter.OpenWhiteClientFail(deviceId, 10003, HttpUtility.JavaScriptStringEncode(order_Devices.ListItem.authUrl),
                e.Message,order_Devices.provider?.name,order_Devices.provider?.nameEn,order_Devices.provider?.contact);
            if (MApiHttpClient.NetworkSuccess == true)
            {
                errOopenCount++;

                if (errOopenCount % 10 == 0)
                {
                    APIAdapter.openWhileFail(errOopenCount);
                }
            }

            ValdeTec.Tools.FlashLogger.Error(e.Message, e);
        }
    }
    /// <summary>
    /// Builds one result per device and queues an adb connect for each new endpoint. Port 0 entries
    /// are reported as failed, with the ip as the error text. Servers that already have a phone
    /// control are reported as "exist". Entries with a blank ip are logged and get no result.
    /// </summary>
    private async Task<List<openWhiteRet>> ConnectAdbCould(List<openWhiteModel> devicesData)
    {
        List<openWhiteRet> retModel=new     List<openWhiteRet>();
        foreach (var i in  devicesData.Where(x=>x.port==0).ToList())
        {
            retModel.Add(new openWhiteRet()
            {
                err = i.ip,
                success = false,
                id = i.id,
            });
            FlashLogger.Error($"seton_white fail id :{i.id}");
        }
        var successData = devicesData.Where(x=>x.port!=0).ToList();
        
        
        if (successData!=null && successData.Count > 0)
        {
            // Registers the port-bearing entries before their endpoints are queued.
            await PublicVar.OpenCloudBackIdAndroid(successData);
            List<DnsEndPoint> dnsEndPoints = new List<DnsEndPoint>();
            
            foreach (var item in   successData)
            {
                string server=$"{item.ip}:{item.port}";
                if (!UIMasterControl.devicePhoneDic.ContainsKey(server))
                {
                    
                    
                    if (UIMasterControl.devicePhoneDic.ContainsKey(server))
                    {
                        retModel.Add(new openWhiteRet()
                        {
                            err = "exist adb",
                            success = false,
                            id = item.id,
                        });
                        continue;
                    }
                    if (string.IsNullOrWhiteSpace(item.ip) ||item.port==0)
                    {
                        
                        FlashLogger.Error($"seton_white ip port error {item.ip} {item.port} {item.device}");
                        continue;
                    }

                    dnsEndPoints.Add(new DnsEndPoint(item.ip, item.port));
                    retModel.Add(new openWhiteRet()
                    {
                        err = "",
                        success = true,
                        id = item.id,
                    });
                }
                else
                {
                    retModel.Add(new openWhiteRet()
                    {
                        err = "exist",
                        success = false,
                        id = item.id,
                    });
                }
            }
            // Each new endpoint's first connect attempt is due 1.5 s from now, as in
            // `openWhiteClientNew`.
            if (dnsEndPoints.Count > 0)
            {
                foreach (var item in dnsEndPoints)
                {
                    AdbTasks.Enqueue(new AdbTaskModel()
                    {
                        DnsEndPoint = item,
                        Time = DateTime.Now.AddMilliseconds(1500)
                    });
                }
                
            }
        }

        return retModel;
        
    }
    /// <summary>
    /// Runs `adb connect` for host and port and reports the text adb printed. Success requires
    /// "connected to" without "already connected to", so a device that was already connected
    /// returns Failed. A host that `Uri.CheckHostName` cannot classify is rejected before adb runs.
    /// </summary>
    public async Task<UIResponse> connect(string ip, int port)
    {
        try
        {
            if (Uri.CheckHostName(ip) == UriHostNameType.Unknown)
            {
                return new UIResponse()
                {
                    Code = UIResponseCode.Failed,
                    Message = "invalid ip"
                };
            }
            var data = await execCMD($"adb connect {ip}:{port}");
            if (data.Contains("connected to") && !data.Contains("already connected to"))
            {
                return new UIResponse()
                {
                    Code = UIResponseCode.Success,
                    Data = HttpUtility.JavaScriptStringEncode(data)
                };
            }
            else
            {
                return new UIResponse()
                {
                    Code = UIResponseCode.Failed,
                    Data = HttpUtility.JavaScriptStringEncode(data)
                };
            }
         
        }
        catch (Exception e)
        {
            return new UIResponse()
            {
                Code = UIResponseCode.Failed,
                Message = e.Message
            };
        } 


    }

    // 执行cmd命令带返回值
    public static async Task<string> execCMD(string command)
    {
        // Starts a hidden cmd.exe with redirected streams, so the command can be typed in and its
        // output read back.
        Process pro = new Process();
        pro.StartInfo.FileName = "cmd.exe";
        pro.StartInfo.UseShellExecute       = false;
        pro.StartInfo.RedirectStandardError = true;
        pro.StartInfo.RedirectStandardInput = true;
        pro.StartInfo.RedirectStandardOutput = true;
        pro.StartInfo.CreateNoWindow = true;
        // The working directory is the adb folder, so "adb" in the command resolves there.
        pro.StartInfo.WorkingDirectory = UIMasterControl.adbPath;
        pro.StartInfo.StandardOutputEncoding = Encoding.UTF8;
        pro.Start();

        // "exit" is sent after the command so the shell ends. Without it, `ReadToEndAsync` would
        // not complete.
        pro.StandardInput.WriteLine(command);
        pro.StandardInput.WriteLine("exit");
        pro.StandardInput.AutoFlush = true;
        //获取cmd窗口的输出信息
        string output = await pro.StandardOutput.ReadToEndAsync();//读取返回信息字符串
        await pro.WaitForExitAsync();
    
        pro.Close();
        // Output lines up to and including the one that echoes the command are dropped. After
        // that, lines containing `PublicVar.AppPath` are dropped too, and the remaining lines are
        // returned with line breaks.
        string[] ret=output.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        StringBuilder stringBuilder = new StringBuilder();
        bool isStart = false;
        foreach (var item in ret)
        {
            if (isStart)
            {
                if (!string.IsNullOrEmpty(item) && !item.Contains(PublicVar.AppPath))
                {
                    stringBuilder.AppendLine(item);
                }
            }
            else
            {
                if (item.Contains(command))
                {
                    isStart = true;
                }
            }
        }
        return stringBuilder.ToString();
    }



    /// <summary>
    /// Endless consumer loop for `AdbTasks`; it never returns, so it needs a dedicated thread. Each
    /// pass waits while adb is not running, drains the queue, tries the jobs that are due, puts the
    /// rest back, then sleeps 2 s.
    /// </summary>
    public static void CloudAdbTask()
    {
        
        while (true)
        {
            try
            {
                while (!MainWindow.isAdbRuning)
                {
                    Thread.Sleep(100);
                }
                var AdbClient=ADBFactory.GetAdbClient();
                
                List<AdbTaskModel> dequeueAgain = new List<AdbTaskModel>();
                while (AdbTasks.TryDequeue(out var item))
                {
                    while (!MainWindow.isAdbRuning)
                    {
                        Thread.Sleep(100);
                    }
                    // A job whose "host:port" already has a phone control is dropped, because that
                    // device is connected.
                    if (!UIMasterControl.devicePhoneDic.ContainsKey(
                            $"{item.DnsEndPoint.Host}:{item.DnsEndPoint.Port}"))
                    {
                        // `ErrCount` is checked before it is incremented, so a job gets attempts
                        // at counts 0 through 5: six tries in all. After that it is dropped on its
                        // next dequeue.
                        if (item.ErrCount <= 5)
                        {
                            if (item.Time < DateTime.Now)
                       
                            {
                                try
                                {
                                    // The attempt is counted before connecting, so a throwing
                                    // connect still uses up a try. The next try is due 5 s later
                                    // either way.
                                    item.ErrCount++;
                                    AdbClient.Connect(item.DnsEndPoint);
                                
                                }
                                catch (Exception e)
                                {
                               
                                    FlashLogger.Error(e.Message, e);
                                }

                                item.Time = DateTime.Now.AddMilliseconds(5000);
                                dequeueAgain.Add(item);
                            }
                            else
                            {
                                // Jobs that are not yet due are kept unchanged for a later pass.
                                dequeueAgain.Add(item);
                            }

                        }
                    }


                }
                // Jobs are put back only after the queue is drained. Enqueuing inside the loop
                // would let `TryDequeue` return the same jobs again and never finish.
                foreach (var item in dequeueAgain)
                {
                    AdbTasks.Enqueue(item);
                }

            }
            catch (Exception e)
            {
                FlashLogger.Error(e.Message, e);
            }

            Thread.Sleep(2000);
        }
    }

    /// <summary>
    /// Asks the API to send a verification message to the phone number for the given region, and
    /// returns the response as JSON.
    /// </summary>
    public async Task<string> sendMessage(string phone,string regionCodes)
    {
        var devices = MApiHttpClient.CreateDeviceMapField();
        devices.Add("phone", phone);
        devices.Add("regionCode", regionCodes);
        var response=await MApiHttpClient.Instance.CommonRequest("base.send_message", devices);
        return  UICommonResponse.ToJsonResponse( response);
        
    }

    /// <summary>
    /// Changes the account phone with the verification code. On success it stores the phone for the
    /// current login and sends a bind notice, holding the email, host name and phone, to every
    /// share service.
    /// </summary>
    public async Task<string> bindPhone(string phone, string regionCodes, string verifyCode)
    {
        var devices = MApiHttpClient.CreateDeviceMapField();
        devices.Add("phone", phone);
        devices.Add("verifyCode", verifyCode);
        devices.Add("regionCode", regionCodes);
        var response=await MApiHttpClient.Instance.CommonRequest("user.modify_phone", devices);
        if (response.Code == UIResponseCode.Success)
        {
            UILogin.Instance.currenPhone = phone;
            foreach (var shareService in ShareService.ShareServiceDic.Values)
            {
                shareService.Write(CMD.bindPhoneNotice, new bindPhoneNotice()
                {
                    TarEmail = UILogin.Instance.getMyEmail(),
                    TarhoseName = Computer.Instance.HostName,
                    TarPhone = phone
                });
            }
            
           
        }
        return  UICommonResponse.ToJsonResponse( response);
    }
    
    
    /// <summary>
    /// 关闭当前打开的，所有打开的
    /// </summary>
    public void closeAllWhite(int cloudSubscribeId = 0)
    {

        // With subscription id 0, the targets are all phone controls connected as cloud. Otherwise
        // the device ids mapped to that subscription are translated through `RealDeviceId`; ids
        // with no entry there are skipped.
        List<string> removeIds;
        if (cloudSubscribeId == 0)
        {
            removeIds = UIMasterControl.devicePhoneDic
                .Where(x => x.Value.connectType == ConnectType.Cloud).Select(x => x.Key).ToList();
        }
        else
        {
            var ids = DeviceIdCloudSubscribeId.Where(x => x.Value == cloudSubscribeId).Select(x => x.Key).ToList();
            List<string> removeIds2 = new List<string>();
            foreach (var id in ids)
            {
                if (UIMasterControl.RealDeviceId.TryGetValue(id, out var id2 ))
                {
                    removeIds2.Add(id2);
                }
            }

            removeIds = removeIds2;
        }

        if (removeIds == null || removeIds.Count == 0)
        {
            return;
        }
        foreach (var item in removeIds)
        {
            // The address stops counting as a cloud phone, and its phone control is flagged as
            // removed and broken before adb disconnects it.
            OpenedServers.TryRemove(item, out _);
            if (UIMasterControl.devicePhoneDic.TryGetValue(item, out var phoneControl))
            {
                phoneControl.isRemoveDis = true;
                phoneControl.isBreak = true;
            }
        }
        List<Task> tasksClose = new List<Task>();
        tasksClose.Add(Task.Run(() =>
        {
            if (removeIds.Count > 0)
            {
                List<string> commbmds = new List<string>();
                foreach (var item in removeIds.Distinct())
                {
                    // Only serials of the form host:port, with a numeric port and a host that
                    // `Uri.CheckHostName` accepts, reach the shell command; anything else is
                    // logged and skipped.
                    if (!IsNetworkSerial(item))
                    {
                        FlashLogger.Error($"adb disconnect skipped, invalid serial {item}");
                        continue;
                    }
                    commbmds.Add("adb disconnect " + item);
                }

                // Splits the commands into batches of ten with `Take(10 + i).Skip(i)`. For
                // example, 25 commands give batches of 10, 10 and 5.
                List<List<string>> lists = new List<List<string>>();
                int takeCount = 10;
                for (int i = 0; i < commbmds.Count; i += 10)
                {
                    var item = commbmds.Take(takeCount).Skip(i).ToList();
                    takeCount += 10;
                    lists.Add(item);
                }

                ParallelOptions parallelOptions = new ParallelOptions()
                {
                    MaxDegreeOfParallelism = 20
                };
                Parallel.ForEach(lists, parallelOptions, (item, _) =>
                {
                    Command command = new Tools.Command(UIMasterControl.adbPath);
                    // Commands in a batch are joined with '&', so one cmd session runs them one
                    // after another.
                    string itme = String.Join('&', item);
                    command.RunCMD(itme);
                    // Waits until the command runner reports it is free, then gives it 50 ms
                    // before stopping it.
                    while (!command.isFree)
                    {
                        Thread.Sleep(10);
                    }

                    Thread.Sleep(50);
                    command.Stop();
                });
            }
        }));
        // Closing all cloud devices waits at most 5 s for the disconnects. Closing one
        // subscription waits until they finish.
        if (cloudSubscribeId == 0)
            Task.WaitAll(tasksClose.ToArray(), TimeSpan.FromSeconds(5));
        else
        {
            Task.WaitAll(tasksClose.ToArray());
        }
    }

    /// <summary>
    /// True for "host:5555" style serials. False for null or empty text, no colon, a colon first or
    /// last (":5555", "host:"), a port containing non-digits ("host:55x"), or a host that
    /// `Uri.CheckHostName` rates as unknown.
    /// </summary>
    private static bool IsNetworkSerial(string serial)
    {
        if (string.IsNullOrEmpty(serial)) return false;
        int idx = serial.LastIndexOf(':');
        if (idx <= 0 || idx == serial.Length - 1) return false;
        string port = serial.Substring(idx + 1);
        if (!port.All(c => c >= '0' && c <= '9')) return false;
        return Uri.CheckHostName(serial.Substring(0, idx)) != UriHostNameType.Unknown;
    }

    /// <summary>
    /// Device id to subscription id. Filled by `getSubscribeDeviceList` and read by `closeAllWhite`
    /// and `deleteCloudSubscribe` to find a subscription's devices.
    /// </summary>
    public static ConcurrentDictionary<string, int> DeviceIdCloudSubscribeId = new ConcurrentDictionary<string, int>();
    /// <summary>
    /// Running count of failed opens, shared by all `openWhiteClientNew` calls; it drives the
    /// every-tenth-failure notice.
    /// </summary>
    static int errOopenCount = 0;

    /// <summary>
    /// Device id to the most recent device entry passed to `openWhiteClientNew`.
    /// </summary>
    public static ConcurrentDictionary<string, order_devices> DeviceIdAuthUrlClients =
        new ConcurrentDictionary<string, order_devices>();

    /// <summary>
    /// One pending adb connect: the endpoint, the earliest time of its next attempt, and the number
    /// of attempts already made.
    /// </summary>
    public class AdbTaskModel
    {
        public DnsEndPoint DnsEndPoint { get; set; }
        public DateTime Time { get; set; }
        public int ErrCount { get; set; } = 0;
    }

    /// <summary>
    /// Filled by `openWhiteClientNew` and `ConnectAdbCould`, and emptied only by `CloudAdbTask`.
    /// </summary>
    private static ConcurrentQueue<AdbTaskModel> AdbTasks = new ConcurrentQueue<AdbTaskModel>();

    /// <summary>Cloud phone addresses that were opened: adb devices at these addresses are cloud phones.</summary>
    public static ConcurrentDictionary<string, bool> OpenedServers = new ConcurrentDictionary<string, bool>();


    /// <summary>
    /// Set true after a server pull and reset by `setIsSync`; when false, `getSubscribeDeviceList`
    /// loads subscriptions before reading them.
    /// </summary>
    public static bool isPullCloudSubscribe=false;
    /// <summary>
    /// In sync mode this is the full list uploaded by every create, update and delete. In local
    /// mode it mirrors the database table and is reloaded by `getCloudSubscribe`.
    /// </summary>
    private static List<CloudSubscribe> CurrentCloudSubscribe = new List<CloudSubscribe>();
    /// <summary>
    /// False until `setIsSync` is called. Chooses the server list (true) or the local table (false)
    /// in every method that reads or writes subscriptions.
    /// </summary>
    private static bool isSync = false;

    /// <summary>
    /// Saves the choice as "1" or "0", switches the storage mode, and forces a fresh pull. It then
    /// disconnects all cloud devices, because the subscription set may now differ.
    /// </summary>
    public async Task<string> setIsSync(bool _isSync)
    {
        if (_isSync)
        {
            PublicVar.Setting.setCloudIsSync = "1";
            await PublicVar.SaveSettingNow();
        }
        else
        {
            PublicVar.Setting.setCloudIsSync = "0";
            await PublicVar.SaveSettingNow();
        }

        isSync = _isSync;
        isPullCloudSubscribe=false;
        closeAllWhite();


        return UIResponse.SuccessStr;
    }

    //加载server上数据到界面
    public async Task<List<ValdeTec.Models.CloudItem>> getUiCloudItem()
    {
        // Always reloads the subscriptions. If the server pull fails, the null result leaves only
        // placeholders.
        var data = await Instance.getCloudSubscribe();
        List<ValdeTec.Models.CloudItem> cloudItems = new List<ValdeTec.Models.CloudItem>();
        if(data!=null)
        foreach (var item in data)
        {
            string CloudBrandsideName;
            // The provider name shown follows the culture check also used when naming groups:
            // `ProviderName` for cultures containing "China", otherwise `ProviderNameEn`.
            if (PublicVar.Setting.currentCulture.Contains("China"))
            {
                CloudBrandsideName = item.ProviderName;
            }
            else
            {
                CloudBrandsideName = item.ProviderNameEn;
            }
            cloudItems.Add(new ValdeTec.Models.CloudItem
            {
                address = item.address,
                id = item.id,
                remark = item.remark,
                CloudBrandsideName = CloudBrandsideName,
                ExpData = item.expTime.ToString("yyyy-MM-dd HH.mm.ss")
            });
        }
        // The list is padded to at least ten rows with empty placeholder items. For example, 3
        // subscriptions get 7 placeholders, and 12 get none.
        while (cloudItems.Count < 10)
        {
            cloudItems.Add(new ValdeTec.Models.CloudItem
            {
                isNull = true
            });
        }

        return cloudItems;
    }

    //获取server上数据
    public async Task<List<CloudSubscribe>> getCloudSubscribe()
    {
        // Sync mode pulls the list with `subs.pull` and marks it pulled even when the request
        // fails. A failed pull returns null and leaves `CurrentCloudSubscribe` as it was; a null
        // result from a successful pull becomes an empty list.
        if (isSync)
        {
            var devices = MApiHttpClient.CreateDeviceMapField();
            var response = await MApiHttpClient.Instance.CommonRequest("subs.pull", devices);
            isPullCloudSubscribe = true;
            if (response.Code == UIResponseCode.Success)
            {
                var data = response.Data["result"];
                CurrentCloudSubscribe = JsonHelper.ToObject<List<CloudSubscribe>>(data);
                if (CurrentCloudSubscribe == null)
                {
                    CurrentCloudSubscribe = new List<CloudSubscribe>();
                }


                return CurrentCloudSubscribe;
            }

            return null;
        }
        else
        {
          
             // Local mode reads the whole subscription table.
             CurrentCloudSubscribe = await SessionDB.Table<CloudSubscribe>().ToListAsync();
          
            
            if (CurrentCloudSubscribe==null)
            {
                CurrentCloudSubscribe = new List<CloudSubscribe>();
            }

            return CurrentCloudSubscribe;
        }
    }

    //创建订阅
    public async Task<UIResponse> createCloudSubscribe(string address, string remark, int CloudFactoryId,
        string extend)
    {
        CloudSubscribe cloudSubscribe = new CloudSubscribe()
        {
            address = address,
            extend = extend,
            remark = remark,
        };
        if (isSync)
        {
            // Sync mode assigns ids itself: one more than the largest id in the list, or 1 for an
            // empty list. For example, ids 2 and 5 give 6.
            int id = 1;
            if (CurrentCloudSubscribe != null && CurrentCloudSubscribe.Count > 0)
            {
                id = CurrentCloudSubscribe.Max(x => x.id) + 1;
            }

            cloudSubscribe.id = id;
            // The new entry is added before uploading, because the upload sends the whole list. It
            // is removed again if the server rejects it, so the list keeps matching the server.
            CurrentCloudSubscribe.Add(cloudSubscribe);
            var devices = MApiHttpClient.CreateDeviceMapField();
            devices.Add("json", ValdeTec.Tools.JsonHelper.ToJson(CurrentCloudSubscribe));
            var response = await MApiHttpClient.Instance.CommonRequest("subs.sync", devices);

            if (response.Code == UIResponseCode.Success)
            {
                // Rescans devices in the background so the new subscription's devices appear.
                CheckCloudSubscribe();
                return new UIResponse()
                {
                    Code = UIResponseCode.Success, Data = cloudSubscribe
                };
            }
            else
            {
                CurrentCloudSubscribe.Remove(cloudSubscribe);
                return new UIResponse()
                {
                    Code = UIResponseCode.Failed, Message = response.Message
                };
                
            }
          
        }
        else
        {
            // `InsertAsync` returns the number of rows inserted; 1 means success. The subscription
            // object is returned in both cases.
            var arg = await SessionDB.InsertAsync(cloudSubscribe);
            CheckCloudSubscribe();
            return new UIResponse()
            {
                Code = arg==1?UIResponseCode.Success:UIResponseCode.Failed, Data = cloudSubscribe
            };
        }
       
        
    }

    /// <summary>
    /// Runs `ShowClouds` again; it returns immediately and the rescan continues in the background.
    /// </summary>
    public void CheckCloudSubscribe()
    {
        Instance.ShowClouds();
    }

    /// <summary>
    /// Null or empty arguments keep the stored values, so callers pass only the fields that change.
    /// Sync mode edits the entry in the list and uploads the whole list. Local mode updates the row
    /// and returns `UpdateAsync`'s result as data. An unknown id, or any exception (which is
    /// logged), gives Failed.
    /// </summary>
    public async Task<UIResponse>updateCloudSubscribe(int id, string address, string remark, int CloudFactoryId = 0, string extend = "")
    {
        try
        {
            CloudSubscribe spee;
            if (isSync)
            {
                spee = CurrentCloudSubscribe.FirstOrDefault(x => x.id == id);
            }
            else
            {
                spee = await SessionDB
                    .FindAsync<CloudSubscribe>(x => x.id == id);
            }
            
            if (spee != null)
            {
                if (!string.IsNullOrEmpty(remark))
                {
                    spee.remark = remark;
                }

                if (!string.IsNullOrEmpty(address))
                {
                    spee.address= address;
                }

                if (!string.IsNullOrEmpty(extend))
                {
                    spee.extend = extend;
                }
                if (isSync)
                {
                    var devices = MApiHttpClient.CreateDeviceMapField();
                    devices.Add("json", ValdeTec.Tools.JsonHelper.ToJson(CurrentCloudSubscribe));
                    var response = await MApiHttpClient.Instance.CommonRequest("subs.sync", devices);
                    if (response.Code == UIResponseCode.Success)
                    {
                       CheckCloudSubscribe() ;
                       return new UIResponse()
                       {
                           Code = UIResponseCode.Success, Data = spee.id
                       };
                    }
                    else
                    {
                        return new UIResponse()
                        {
                            Code = UIResponseCode.Failed, Message = response.Message
                        };
                    }
                }
                else
                {
                    var arg=await SessionDB.UpdateAsync(spee);
                    CheckCloudSubscribe() ;
                    return new UIResponse()
                    {
                        Code = UIResponseCode.Success, Data = arg
                    };
                }
               
            }

            return new UIResponse()
            {
                Code = UIResponseCode.Failed
            };
        }
        catch (Exception e)
        {
            FlashLogger.Error("updateCloudSubscribe fail：" + e.ToString());
            return new UIResponse()
            {
                Code = UIResponseCode.Failed
            };
        }
    }
    
    
    /// <summary>
    /// Deleting an id that does not exist returns Success. After a successful delete, the
    /// subscription's cloud devices are disconnected, their ids are reported through `onUdpBreak`,
    /// and the device group whose extend value equals the id (set when `ShowClouds` created it) is
    /// deleted on the UI thread.
    /// </summary>
    public async Task<string> deleteCloudSubscribe(int id)
    {

        try
        {
            UIResponse response;
            CloudSubscribe group;
            if (isSync)
            {
                group = CurrentCloudSubscribe.FirstOrDefault(x => x.id == id);
            }
            else
            {
                group = await SessionDB.FindAsync<CloudSubscribe>(x => x.id == id);
            }

            if (group!=null)
            {
                if (isSync == true)
                {
                    // The entry is removed first, because the whole remaining list is what gets
                    // uploaded.
                    CurrentCloudSubscribe.Remove(group);
                    
                    var devices = MApiHttpClient.CreateDeviceMapField();
                    devices.Add("json", ValdeTec.Tools.JsonHelper.ToJson(CurrentCloudSubscribe));
                    response = await MApiHttpClient.Instance.CommonRequest("subs.sync", devices);

                    if (response.Code == UIResponseCode.Success)
                    {
                        // In sync mode the disconnects run on the calling thread and are waited
                        // for without a time limit; the rest of the cleanup runs in the
                        // background.
                        closeAllWhite(id);
                        Task.Run(() =>
                        {
                            APIAdapter.onUdpBreak(4,
                                DeviceIdCloudSubscribeId.Where(x => x.Value == id).Select(x => x.Key)
                                    .ToList(),
                                true);

                            UIGrouping.Instance.getDeviceGroup().ContinueWith(t =>
                            {
                                List<DeviceGroup> groups = t.Result;
                                if (groups != null &&
                                    groups.FirstOrDefault(x => x.extend == id.ToString()) is
                                        { } cloudGroup)
                                {
                                    Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        var groupItem =
                                            PublicVar.ThisWin.ViewModel.GroupList.FirstOrDefault(x =>
                                                x.Id == cloudGroup.id);
                                        if (groupItem != null)
                                        {
                                            groupItem.DeleteGroupCommand.ExecuteAsync(null);
                                        }
                                    });
                                }
                            });
                        });
                        return UICommonResponse.ToJsonResponse(new UIResponse()
                        {
                            Code = UIResponseCode.Success
                        });
                    }
                    else
                    {
                        return UICommonResponse.ToJsonResponse(new UIResponse()
                        {
                            Code = UIResponseCode.Failed, Data = response.Message
                        });
                        
                    }
                  
                }
                else
                {
                    // In local mode the row is deleted first; only when a row was removed does the
                    // whole cleanup run in the background, including the disconnects.
                    int cid = await SessionDB.DeleteAsync(group);
                    if (cid > 0)
                    {
                        Task.Run(() =>
                        {
                            closeAllWhite(id);
                            APIAdapter.onUdpBreak(4, DeviceIdCloudSubscribeId.Where(x => x.Value == id).Select(x => x.Key).ToList(),
                                true);
                            UIGrouping.Instance.getDeviceGroup().ContinueWith(t =>
                            {
                                List<DeviceGroup> groups = t.Result;
                                if (groups != null &&
                                    groups.FirstOrDefault(x => x.extend == id.ToString()) is { } cloudGroup)
                                {
                                    Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        var groupItem =
                                            PublicVar.ThisWin.ViewModel.GroupList.FirstOrDefault(x => x.Id == cloudGroup.id);
                                        if (groupItem != null)
                                        {
                                            groupItem.DeleteGroupCommand.ExecuteAsync(null);
                                        }
                                    });
                                }
                            });
                        });
                        return UICommonResponse.ToJsonResponse(new UIResponse()
                        {
                            Code = UIResponseCode.Success
                        });
                    }
                    return UICommonResponse.ToJsonResponse(new UIResponse()
                    {
                        Code = UIResponseCode.Failed
                    });
                }
            }
            
            return UICommonResponse.ToJsonResponse(new UIResponse()
            {
                Code = UIResponseCode.Success
            });
        }
        catch (Exception e)
        {
            // Any exception is logged and returned as Failed, with the exception message as the
            // data.
            ValdeTec.Tools.FlashLogger.Error(e.Message, e);
            return UICommonResponse.ToJsonResponse(new UIResponse()
            {
                Code = UIResponseCode.Failed, Data = e.Message
            });
        }
      
    }
}
