/*
 * Singleton that serves the UI's account and device actions: login, registration, password and
 * phone changes, activation, and naming of connected phones. Most methods build a device map
 * field, add their parameters, send it to the API client under a named method, and return either
 * the UIResponse or its JSON form. Phone names and numbers go both to the in-memory PhoneControl
 * and to the Android rows in SessionDB. getCurrentLoginInfo is the hub: on success it sets
 * MainWindow.isLogin, stores the token, copies server switches into static flags, starts UDP
 * networking once, and restores the last share sessions in the background. getCurrentBindInfo
 * returns null until such a call has set isLogin, and logout clears that state again.
 */
using ValdeTec.Api.Model;
using ValdeTec.Controls;
using ValdeTec.Model;
using ValdeTec.Models;
using ValdeTec.Network;
using ValdeTec.Sqllite.Model;
using static ValdeTec.Sqllite.Session;
using ValdeTec.Tools;
using ValdeTec.Views.Windows;
using Google.Protobuf;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace ValdeTec.UIHandle
{
    public class UILogin
    {
        /// <summary>
        /// Lazy creation builds the single instance on first access to Instance, and the private
        /// constructor stops any other instance from being made.
        /// </summary>
        private static readonly Lazy<UILogin> lazy =
           new Lazy<UILogin>(() => new UILogin());

        public static UILogin Instance { get { return lazy.Value; } }
        /// <summary>
        /// Set from the "email" key after a successful device registration, set again by a
        /// successful activeDevice, and cleared by logout; getMyEmail returns it.
        /// </summary>
        private string currenUserEmail = null;

        public string currenPhone = null;
        public string currenUserName = null;

        private static string LoginInfo;

        UILogin()
        {
        }

        /// <summary>
        /// Double-checked guard so the UPnP, STUN and UDP start-up runs at most once per process;
        /// logout does not reset it.
        /// </summary>
        private static bool isStartUdp = false;

        /// <summary>
        /// Guard for the share-restore task; unlike isStartUdp it is reset by logout, so the next
        /// successful login restores shares again.
        /// </summary>
        private static bool isStartShare = false;
        /// <summary>
        /// This class only reads this flag: the share-restore task polls it every 500 ms and does
        /// nothing more until it becomes true.
        /// </summary>
        public static bool isStartUdpSuccess = false;

        /// <summary>
        /// One lock object guards both start-up guards, so the UDP and share start-up blocks never
        /// run their checks at the same time.
        /// </summary>
        private static Object lockudp = new();
        /// <summary>
        /// isTrun, isDisShare and IsKCP are only ever set to true by getCurrentLoginInfo when the
        /// server sends "1"; a later response without the key leaves them true.
        /// </summary>
        public static bool isCompleUI = false;
        public static bool isTrun = false;
        public static bool isDisShare = false;
        public static bool IsKCP = false;

        /// <summary>
        /// Makes the "cpu" field go only into the first device registration request of the process.
        /// </summary>
        static bool isFirst = true;

        /// <summary>
        /// Delegates the whole email login to the API client and only converts its result to JSON
        /// for the UI.
        /// </summary>
        public async Task<string> loginEmail(string email, string password, bool isRemember)
        {
            UIResponse response = await MApiHttpClient.Instance.LoginEmail(email, password, isRemember);

            return UICommonResponse.ToJsonResponse(response);
        }




        /// <summary>
        /// Returns the raw UIResponse rather than JSON, so callers can read its Code and Data
        /// directly.
        /// </summary>
        public async Task<UIResponse> sendEailMessage(string email, string cdkey)
        {
            var mapfield = MApiHttpClient.CreateDeviceMapField();
            mapfield.Add("email", email);
            mapfield.Add("cdkey", cdkey);
            var response = await MApiHttpClient.Instance.CommonRequest("device.send_code", mapfield);
            return response;
        }

        public async Task<string> register(string email, string password, string verifyCode)
        {
            var mapfield = MApiHttpClient.CreateDeviceMapField();
            mapfield.Add("email", email);
            mapfield.Add("password", password);
            mapfield.Add("verifyCode", verifyCode);
            // "source" is "1" only when MainWindow.IsOperateMark is true and an empty string
            // otherwise, so the key is always present.
            mapfield.Add("source", MainWindow.IsOperateMark == true ? "1" : "");

            UIResponse response = await MApiHttpClient.Instance.CommonRequest("base.register", mapfield);

            return UICommonResponse.ToJsonResponse(response);
        }
        public async Task<string> resetPassword(string email, string password, string verifyCode)
        {
            var mapfield = MApiHttpClient.CreateDeviceMapField();
            mapfield.Add("email", email);
            mapfield.Add("password", password);
            mapfield.Add("verifyCode", verifyCode);
            UIResponse response = await MApiHttpClient.Instance.CommonRequest("base.reset_password", mapfield);

            return UICommonResponse.ToJsonResponse(response);
        }


        /// <summary>
        /// Phone login goes through the client's own Login method rather than CommonRequest, and
        /// the result is returned as JSON.
        /// </summary>
        public async Task<string> login(string phone, string verifyCode, string regionCode)
        {

            UIResponse response = await MApiHttpClient.Instance.Login(phone, verifyCode, regionCode);

            return UICommonResponse.ToJsonResponse(response);
        }



        public async Task<String> changePhone(string phone, string verifyCode, string regionCodes)
        {
            var mapfield = MApiHttpClient.CreateDeviceMapField();
            mapfield.Add("phone", phone);
            mapfield.Add("verifyCode", verifyCode);
            mapfield.Add("regionCode", regionCodes);

            UIResponse response = await MApiHttpClient.Instance.CommonRequest("user.modify_phone", mapfield);
            return UICommonResponse.ToJsonResponse(response);
        }



        public async Task<string> sendMessage(string phone)
        {
            var mapfield = MApiHttpClient.CreateDeviceMapField();
            mapfield.Add("phone", phone);
            UIResponse response = await MApiHttpClient.Instance.CommonRequest("base.send_message", mapfield);

            return UICommonResponse.ToJsonResponse(response);
        }


        /// <summary>
        /// Resolves the UI's device id to the phone's real serial and returns the matching Android
        /// row as JSON.
        /// </summary>
        public async Task<String> getPhoneInfo(String deviceId)
        {
            String moDeviceId = deviceId;
            PhoneControl value;
            // A device that is not connected has no PhoneControl, so its id is used as given and
            // is expected to be the stored onlyMark already.
            if (UIMasterControl.devicePhoneDic.TryGetValue(deviceId, out value))
            {
                moDeviceId = value.GetRealSerial();
            }
            try
            {
                Android android = await SessionDB.FindAsync<Android>(x => x.onlyMark == moDeviceId);
                // A lookup that finds no row still reports Success, with null Data; only an
                // exception gives Failed.
                return UICommonResponse.ToJsonResponse(new UIResponse { Code = UIResponseCode.Success, Data = android });
            }
            catch (Exception ex)
            {
                FlashLogger.Error(ex.Message, ex);
                return UICommonResponse.ToJsonResponse(new UIResponse { Code = UIResponseCode.Failed, Message = ex.Message });
            }


        }
        /// <summary>
        /// The in-memory PhoneControl is changed before the database is touched, so if no row is
        /// found or the update throws, the UI keeps the new name and number while the stored record
        /// does not.
        /// </summary>
        public async Task<UIResponse> editPhoneInfo(string deviceId, string markName, int markNo)
        {
            String moDeviceId = deviceId;
            PhoneControl value;
            if (UIMasterControl.devicePhoneDic.TryGetValue(deviceId, out value))
            {
                value.markNo = markNo;
                value.markName = markName;
                moDeviceId = value.GetRealSerial();
            }
            try
            {

                Sqllite.Model.Android android = await SessionDB.FindAsync<Android>(x => x.onlyMark == moDeviceId);
                if (android != null)
                {
                    android.markName = markName;
                    android.markNo = markNo;

                    await SessionDB.UpdateAsync(android);
                    // Keeps the last-connected phone entry in step with the database row, with an
                    // empty string passed as the last argument.
                    PublicVar.SetLastConnectPhoneInfo(moDeviceId, markName, markNo, "");
                    return new UIResponse { Code = UIResponseCode.Success, Data = android };

                }

            }
            catch (Exception ex)
            {


                FlashLogger.Error("++++++++++++++++++++" + deviceId + ex.Message, ex);
                return new UIResponse { Code = UIResponseCode.Failed, Message = ex.Message }; ;
            }

            // Reached only when no Android row matches, and the Failed response carries no message
            // in that case.
            return new UIResponse { Code = UIResponseCode.Failed };
        }


        /// <summary>
        /// Renames many phones in one call; each device is handled on its own, so a database error
        /// is logged and the loop goes on with the next id.
        /// </summary>
        public async Task<UIResponse> editBathPhoneName(List<String> deviceIds, string markName)
        {

            foreach (String deviceId in deviceIds)
            {
                String moDeviceId = deviceId;
                PhoneControl value;
                if (UIMasterControl.devicePhoneDic.TryGetValue(deviceId, out value))
                {
                    value.markName = markName;
                    moDeviceId = value.GetRealSerial();
                }
                try
                {

                    Android android = await SessionDB.FindAsync<Android>(x => x.onlyMark == moDeviceId);
                    if (android != null)
                    {
                        android.markName = markName;


                        await SessionDB.UpdateAsync(android);

                        // Passes the stored markNo so that renaming keeps each phone's existing
                        // number in the last-connected info.
                        PublicVar.SetLastConnectPhoneInfo(moDeviceId, markName, android.markNo, "");

                    }

                }
                catch (Exception ex)
                {
                    FlashLogger.Error(ex.Message, ex);
                }
            }
            // The result is always Success, even when some or all devices had no row or failed to
            // update.
            return UIResponse.SuccessModel;
        }

        /// <summary>
        /// Registers this device with the server and applies everything the reply carries,
        /// returning the raw response to the caller.
        /// </summary>
        public async Task<UIResponse> getCurrentLoginInfo()
        {
            var mapfield = MApiHttpClient.CreateDeviceMapField();
            if (isFirst == true)
            {
                // The flag is cleared before the file is read, so a failure while reading type.txt
                // is not retried on later calls.
                isFirst = false;
                try
                {
                    if (MainWindow.isOemQian == true)
                    {
                        mapfield["cpu"] = "qian";
                    }
                    else if (File.Exists("type.txt") == true)
                    {
                        string type = File.ReadAllText("type.txt");
                        // Only a non-empty value shorter than 50 characters is sent: a
                        // 10-character file is used, and an empty or 60-character file adds no
                        // "cpu" key.
                        if (!string.IsNullOrEmpty(type) && type.Length < 50)
                        {
                            mapfield["cpu"] = type;
                        }
                    }
                }
                catch
                {

                }
            }

            UIResponse response = await MApiHttpClient.Instance.CommonRequest("device.register", mapfield);
            if (response.Code == UIResponseCode.Success)
            {
                MainWindow.isLogin = true;
                int time = 0;
                // In test mode expireDate is a count of seconds: "3600" gives time = 3600 and sets
                // LoginTimeOut one hour from now.
                if (PublicVar.IsTest)
                {
                    if (int.TryParse(response.Data["expireDate"], out int times))
                    {
                        time = times;
                        LoginTimeOut = DateTime.Now.AddSeconds(times);
                    }

                }
                else
                {
                    // Outside test mode expireDate is a date, turned into whole seconds since
                    // 1970-01-01 with no time-zone shift: "1970-01-02" gives 86400. LoginTimeOut
                    // is not changed on this path.
                    if (DateTime.TryParse(response.Data["expireDate"], out DateTime time1))
                    {
                        time = (int)(time1 - new DateTime(1970, 1, 1)).TotalSeconds;
                    }
                }
                // Each optional key is read in its own try block, so a failure on one key leaves
                // the others and the token step below unaffected.
                try
                {
                    if (response.Data["isUpdateForBack"] == "1")
                    {
                        MainWindow.isUpdateForBack = true;
                    }

                }
                catch
                {

                }
                try
                {
                    currenUserEmail = response.Data["email"];

                }
                catch
                {

                }
                try
                {
                    var lastIp = response.Data["lastIp"];
                    // An empty value or "::1", the IPv6 loopback address, is not used as the
                    // public IP.
                    if (!string.IsNullOrEmpty(lastIp) && !"::1".Equals(lastIp))
                    {
                        Computer.setPublicIp(lastIp);

                    }
                }
                catch (Exception ex)
                {
                }
                try
                {
                    var istrun = response.Data["isTrun"];
                    if (!string.IsNullOrEmpty(istrun) && istrun == "1")
                    {
                        isTrun = true;
                    }
                }
                catch (Exception ex)
                {

                }
                try
                {
                    var str = response.Data["isKCP"];
                    if (!string.IsNullOrEmpty(str) && str == "1")
                    {
                        IsKCP = true;
                    }
                }
                catch (Exception ex)
                {

                }
                try
                {
                    var str = response.Data["isCheckIsHome"];
                    if (!string.IsNullOrEmpty(str) && str == "1")
                    {
                        UIShare.isCheckIsHome = true;
                    }
                }
                catch (Exception ex)
                {

                }
                try
                {
                    var str = response.Data["isDisShare"];
                    if (!string.IsNullOrEmpty(str) && str == "1")
                    {
                        isDisShare = true;
                    }
                }
                catch (Exception ex)
                {

                }
                try
                {
                    var str = response.Data["autoJsDownUrl"];
                    if (!string.IsNullOrEmpty(str))
                    {
                        autoJsDownUrl = str;
                    }
                }
                catch (Exception ex)
                {

                }


                // The access token is read outside any try block, so a failure reading it leaves
                // this method with an exception after isLogin was already set to true.
                MApiHttpClient.Instance.SetToken(time, response.Data["accessToken"]);

                MApiHttpClient.Instance.SetCookie();
                UICloud.Instance.ShowClouds();
                // Checked once without the lock to skip locking on later logins, then again inside
                // it so that two calls arriving together start UDP only once.
                if (isStartUdp == false)
                {
                    lock (lockudp)
                    {
                        if (isStartUdp == false)
                        {
                            try
                            {
                                // turnV4 is "host:port"; for "host:3478" the host becomes both the
                                // TURN and the P2P server and 3478 both ports. A value without a
                                // parsable port leaves these settings as they were.
                                string[] turns = ((string)response.Data["turnV4"]).Split(":");
                                if (int.TryParse(turns[1], out int tport))
                                {
                                    BackWebSocket.turnServer = turns[0];
                                    BackWebSocket.turnServerPort = tport;
                                    BackWebSocket.p2pServer = turns[0];
                                    BackWebSocket.p2pServerPort = tport;
                                }
                            }

                            catch (Exception ex)
                            {

                            }

                            try
                            {
                                string udp = response.Data["udp"];
                                string[] udps = udp.Split(":");
                                // The udp value must split into exactly two parts with a numeric
                                // port, or the guard stays false and a later successful call tries
                                // again.
                                if (udps != null && udps.Length == 2)
                                {

                                    if (int.TryParse(udps[1], out int uport))
                                    {
                                        // The guard is set only after the port parses, just before
                                        // starting, so a bad udp value does not block a later
                                        // attempt.
                                        isStartUdp = true;
                                        // UPnP and STUN are started before the UDP connection, in
                                        // that order, on a long-running task so the lock and this
                                        // method return at once.
                                        Task.Factory.StartNew(() =>
                                        {
                                            UPnPClient.Start();
                                            StunClient.Start();
                                            string ip = udps[0];
                                            int port = uport;

                                            BackUDP.StartUDPConnect(ip, port);
                                        }, TaskCreationOptions.LongRunning);
                                    }

                                }

                            }
                            catch (Exception ex)
                            {

                            }
                        }
                    }
                }
                if (isStartShare == false)
                {
                    lock (lockudp)
                    {
                        if (isStartShare == false)
                        {
                            try
                            {
                                string udp = response.Data["udp"];
                                string[] udps = udp.Split(":");
                                if (udps != null && udps.Length == 2)
                                {

                                    if (int.TryParse(udps[1], out int uport))
                                    {
                                        isStartShare = true;
                                        // StartNew is given an async lambda, so the task it
                                        // returns ends at the first await; the restore goes on in
                                        // the background and is not awaited here.
                                        Task.Factory.StartNew(async () =>
                                        {
                                            while (!isStartUdpSuccess)
                                            {
                                                await Task.Delay(500);
                                            }
                                            BackLastSessionInfos lastSession = await ShareService.RefeashLassSession();
                                            // Share lists belong to the window, so they are built
                                            // and assigned on the UI thread; a list and its card
                                            // are replaced only when that side has entries.
                                            PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() =>
                                            {
                                                if (lastSession != null)
                                                {
                                                    if (lastSession.send.Count > 0 || lastSession.recv.Count > 0)
                                                    {
                                                        if (lastSession.send.Count > 0)
                                                        {
                                                            List<UIShareInfo> uIShareInfos = new();
                                                            foreach (var item in lastSession.send)
                                                            {
                                                                // shareCount is the number of comma-separated device
                                                                // ids: "a,b,c" gives 3. The label reads
                                                                // "receiver:host(3)-time", with expTime taken as
                                                                // Unix seconds in local time.
                                                                UIShareInfo uIShareInfo = new() { sessionId = item.sessionId, shareCount = item.deviceIds.Split(",").Length };
                                                                uIShareInfo.name = $"{item.recver}:{item.recverHost}({uIShareInfo.shareCount})-{DateTimeOffset.FromUnixTimeSeconds(item.expTime).LocalDateTime}";
                                                                uIShareInfos.Add(uIShareInfo);
                                                            }
                                                            PublicVar.ThisWin.ViewModel.ShareList = new ObservableCollection<UIShareInfo>(uIShareInfos);
                                                            PublicVar.ThisWin.ShareCard.Visibility = Visibility.Visible;
                                                        }
                                                        if (lastSession.recv.Count > 0)
                                                        {
                                                            List<UIShareInfo> uIShareInfos = new();
                                                            foreach (var item in lastSession.recv)
                                                            {
                                                                UIShareInfo uIShareInfo = new() { sessionId = item.sessionId, shareCount = item.deviceIds.Split(",").Length };
                                                                uIShareInfo.name = $"{item.sender}:{item.senderHost}({uIShareInfo.shareCount})-{DateTimeOffset.FromUnixTimeSeconds(item.expTime).LocalDateTime}";
                                                                uIShareInfos.Add(uIShareInfo);
                                                            }
                                                            PublicVar.ThisWin.ViewModel.SharedList = new ObservableCollection<UIShareInfo>(uIShareInfos);
                                                            PublicVar.ThisWin.SharedCard.Visibility = Visibility.Visible;
                                                        }
                                                    }
                                                }
                                            });
                                            if (lastSession != null)
                                            {
                                                FlashLogger.Error($"lastSession send:{lastSession.send.Count} recv:{lastSession.recv.Count}");
                                                // Sessions are grouped by receiver plus host, so
                                                // each distinct receiver is shared again once
                                                // however many sessions it has.
                                                var keyValuePairs = lastSession.send.GroupBy(x => x.recver + "," + x.recverHost).Select(x => x.Key).ToList();
                                                if (keyValuePairs.Count > 0)
                                                {
                                                    // Targets are handled in parallel, at most five at a
                                                    // time: two targets give a degree of 2, eight give
                                                    // 5.
                                                    ParallelOptions parallelOptions = new() { MaxDegreeOfParallelism = keyValuePairs.Count < 5 ? keyValuePairs.Count : 5 };
                                                    await Parallel.ForEachAsync(keyValuePairs, parallelOptions, async (sendStr, _) =>
                                                    {
                                                        string[] sendArr = sendStr.Split(",");
                                                        // This local flag is per target and separate from
                                                        // the static isFirst; it makes only the first online
                                                        // check able to give up on the target.
                                                        bool isFirst = true;
                                                        while (true)
                                                        {
                                                            if (isFirst == true)
                                                            {
                                                                isFirst = false;
                                                                // A receiver that is offline at the first check is
                                                                // skipped for good; after that an offline receiver
                                                                // only delays the retry by three seconds, and
                                                                // sharing is still tried.
                                                                if ((await BackUDP.FindTarIsOnline(sendArr[0], sendArr[1])).IsOnLine == false)
                                                                {
                                                                    break;
                                                                }
                                                            }
                                                            else if ((await BackUDP.FindTarIsOnline(sendArr[0], sendArr[1])).IsOnLine == false)
                                                            {
                                                                await Task.Delay(3000);
                                                            }

                                                            // The loop ends only when AutoShareDevice succeeds
                                                            // or when a fresh session list has no send entries
                                                            // left, which ends this target's work.
                                                            if (await ShareService.AutoShareDevice(lastSession, sendArr[0], sendArr[1]) == true)
                                                            {
                                                                break;
                                                            }
                                                            else
                                                            {
                                                                // The check still uses the lastSession taken at
                                                                // start-up; the fresh list is only used to decide
                                                                // whether to stop.
                                                                BackLastSessionInfos newLastSession = await ShareService.RefeashLassSession();
                                                                if (newLastSession is null || newLastSession.send is null || newLastSession.send.Count == 0)
                                                                {
                                                                    return;
                                                                }
                                                                FlashLogger.Error("auto share fail");
                                                                // Thread.Sleep blocks the worker thread for ten
                                                                // seconds between attempts instead of yielding as
                                                                // Task.Delay would.
                                                                Thread.Sleep(10000);
                                                            }

                                                        }
                                                    });
                                                }
                                                if (lastSession.recv.Count > 0)
                                                {
                                                    // For received sessions, each distinct sender is
                                                    // looked up and connected in turn, one after
                                                    // another, rather than in parallel.
                                                    var keyValuePairs1 = lastSession.recv.GroupBy(x => x.sender + "," + x.senderHost).Select(x => x.Key).ToList();
                                                    foreach (var item in keyValuePairs1)
                                                    {
                                                        string[] senderArr = item.Split(",");
                                                        await BackUDP.FindTarIsOnlineAndConnect(senderArr[0], senderArr[1]);
                                                    }
                                                }
                                            }

                                        }, TaskCreationOptions.LongRunning);
                                    }

                                }

                            }
                            catch (Exception ex)
                            {

                            }
                        }
                    }
                }




            }

            else
            {
                // Any non-success reply marks the app as logged out, but the static flags and the
                // started UDP networking stay as they were.
                MainWindow.isLogin = false;
            }

            return response;
        }

        /// <summary>
        /// Returns null both before login and when the request fails or the "order" value cannot be
        /// parsed, so callers cannot tell these cases apart.
        /// </summary>
        public async Task<ActivationInfo> getCurrentBindInfo()
        {
            if (MainWindow.isLogin == false)
            {
                return null;
            }

            ActivationInfo activationInfo = null;
            var mapfield = MApiHttpClient.CreateDeviceMapField();
            UIResponse response = await MApiHttpClient.Instance.CommonRequest("device.bindInfo", mapfield);
            if (response.Code == UIResponseCode.Success)
            {
                try
                {
                    activationInfo = JsonHelper.ToObject<ActivationInfo>(response.Data["order"]);
                }
                catch (Exception)
                {
                }
            }
            return activationInfo;
        }

        /// <summary>
        /// Builds the home-network status shown to the user from the public IP, the home check and
        /// an address lookup.
        /// </summary>
        public async Task<string> getHomeInfo()
        {
            string ip = await Computer.GetPublishIp();
            bool ishome = UIPay.GetIsHomeBack(true);

            Computer.AddressModel address = null;
            try
            {
                // A failed address lookup is logged and leaves city, country and region null in
                // the reply, which is still reported as Success.
                address = await Computer.GetAddress(ip, ishome);
            }
            catch (Exception ex)
            {
                FlashLogger.Error(ex.Message ?? "", ex);
            }
            var ret = new BackUDP.FindTarIsOnlineModel()
            {
                IsHome = ishome,
                ip = ip,
                city = address?.city,
                country = address?.country,
                region = address?.region,
                isCheckIsHome = true
            };
            return UICommonResponse.ToJsonResponse(new UIResponse() { Code = UIResponseCode.Success, Data = ret });
        }

        public string getMyEmail()
        {
            return currenUserEmail;
        }

        public async Task<string> getDeviceList()
        {
            var mapfield = MApiHttpClient.CreateDeviceMapField();
            UIResponse response = await MApiHttpClient.Instance.CommonRequest("user.device_list", mapfield);

            return UICommonResponse.ToJsonResponse(response);
        }

        /// <summary>
        /// Email and vcode default to empty strings, and all three keys are always sent.
        /// </summary>
        public async Task<UIResponse> activeDevice(string cdkey, string email = "", string vcode = "")
        {
            var mapfield = MApiHttpClient.CreateDeviceMapField();
            mapfield.Add("cdkey", cdkey);
            mapfield.Add("email", email);
            mapfield.Add("vcode", vcode);
            UIResponse response = await MApiHttpClient.Instance.CommonRequest("device.activate", mapfield);
            if (response.Code == UIResponseCode.Success)
            {
                // On success the given email becomes the current user's email, even when it is the
                // empty default.
                currenUserEmail = email;
            }
            // CheckAbility is called whatever the result, so permissions are refreshed after
            // failed activations too.
            MApiHttpClient.Instance.CheckAbility();
            return response;
        }
        public async Task<UIResponse> checkDevice(string cdkey)
        {
            var mapfield = MApiHttpClient.CreateDeviceMapField();
            mapfield.Add("cdkey", cdkey);
            var response = await MApiHttpClient.Instance.CommonRequest("device.query_cdkey", mapfield);
            return response;
        }




        public async Task<string> inactiveDevice(string deviceId)
        {
            var mapfield = MApiHttpClient.CreateDeviceMapField();
            mapfield.Add("deviceId", deviceId);
            UIResponse response = await MApiHttpClient.Instance.CommonRequest("order.inactive_device", mapfield);
            // As with activation, permissions are refreshed even when the unbind request fails.
            MApiHttpClient.Instance.CheckAbility();
            return UICommonResponse.ToJsonResponse(response);
        }

        /// <summary>
        /// Each limit getter calls CheckAbility and then returns whatever value PublicVar holds at
        /// that moment, wrapped as a Success response.
        /// </summary>
        public string getLimitScriptTT()
        {
            MApiHttpClient.Instance.CheckAbility();
            return UICommonResponse.ToJsonResponse(new UIResponse { Code = UIResponseCode.Success, Data = PublicVar.limit_script_tt });
        }
        public string getLimitScriptRCS()
        {
            MApiHttpClient.Instance.CheckAbility();
            return UICommonResponse.ToJsonResponse(new UIResponse { Code = UIResponseCode.Success, Data = PublicVar.limit_script_rcs });
        }
        public string getLimitFilesBackup()
        {
            MApiHttpClient.Instance.CheckAbility();
            return UICommonResponse.ToJsonResponse(new UIResponse { Code = UIResponseCode.Success, Data = PublicVar.limit_files_backup });
        }

        public string getLimitScriptWhatsapp()
        {
            MApiHttpClient.Instance.CheckAbility();
            return UICommonResponse.ToJsonResponse(new UIResponse { Code = UIResponseCode.Success, Data = PublicVar.limit_script_whatsapp });
        }



        public async Task<string> ediProfile(string userName)
        {
            var mapfield = MApiHttpClient.CreateDeviceMapField();

            mapfield.Add("username", userName);
            UIResponse response = await MApiHttpClient.Instance.CommonRequest("user.edit_profile", mapfield);
            return UICommonResponse.ToJsonResponse(response);
        }

        public async Task<UIResponse> getUpdateInfo()
        {
            var mapfield = MApiHttpClient.CreateDeviceMapField();
            var response = await MApiHttpClient.Instance.CommonRequest(("base.update"), mapfield);
            return response;
        }

        public string getCurrentLastPhones()
        {
            // Copies the values into a list so the response holds a snapshot of the last-connected
            // phones.
            var list = PublicVar.LastConnectPhoneInfos.Values?.ToList();

            return UICommonResponse.ToJsonResponse(new UIResponse { Code = UIResponseCode.Success, Data = list });

        }


        /// <summary>
        /// Clears the user fields and both API tokens, marks the app logged out, and turns off
        /// limits, abilities and the list.
        /// </summary>
        public string logout()
        {
            currenUserEmail = "";
            currenPhone = "";
            currenUserName = "";
            MApiHttpClient.Instance.SetTokenNull();
            CloudHttpClient.Instance.SetTokenNull();
            MainWindow.isLogin = false;

            PublicVar.SetIsGobleLimit(true);
            PublicVar.SetEnableAbility(false);
            PublicVar.SetListEnable(false);
            // Stopping the share and the web socket runs in the background and is not awaited, so
            // logout returns before they have stopped.
            _ = Task.Run(async () =>
            {
                MainWindow.StopShare();
                await SwitchWebSocket.Stop();
            });
            // Resetting only this guard lets the next successful login restore share sessions,
            // while the UDP connection started earlier is kept.
            isStartShare = false;
            return UIResponse.SuccessStr;
        }

        /// <summary>
        /// Set only in test mode from the seconds count in expireDate; otherwise it stays
        /// DateTime.MinValue.
        /// </summary>
        public static DateTime LoginTimeOut = DateTime.MinValue;


        /// <summary>
        /// Empty until a registration reply carries a non-empty autoJsDownUrl, and never cleared by
        /// logout.
        /// </summary>
        public static string autoJsDownUrl = "";
        /// <summary>
        /// A semaphore with one slot, so at most one holder can be inside at a time.
        /// </summary>
        static SemaphoreSlim lockesrautoshare = new SemaphoreSlim(1, 1);
    }
}
