/*
 * Backs up and restores the local ADB key pair and the local database file through a remote file
 * service, and lists the backups already stored there. getUpload, backup and load each require
 * MainWindow.isLogin, and backup and load are also blocked while PublicVar.limit_files_backup is
 * set. backup sends the files currently in use, whereas load downloads a chosen backup through
 * DownUi, which retries each download, to separate Upload paths rather than the paths backup
 * reads. Each public method returns a string.
 */
using ValdeTec.Network;
using ValdeTec.Tools;
using ValdeTec.Views.Windows;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace ValdeTec.UIHandle
{
    public class UIUpload
    {
        private static readonly Lazy<UIUpload> lazy = new Lazy<UIUpload>(() => new UIUpload());
        public static UIUpload Instance => lazy.Value;
        private UIUpload() { }
        /// <summary>
        /// The .android folder in the user profile, from which backup reads adbkey and adbkey.pub;
        /// restored keys are written to adbkeyUpload and adbkeyUpload.pub in the same folder.
        /// </summary>
        public static string adbkeyDic = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".android");
        public static string adbkeyUpload = Path.Combine(adbkeyDic, "adbkeyUpload");
        public static string adbkeyPubUpload = Path.Combine(adbkeyDic, "adbkeyUpload.pub");

        private bool CheckIsLimit()
        {
            if (!MainWindow.isLogin)
            {
                return true;
            }
            return false;
        }

        public async Task<string> getUpload()
        {
            if (!MainWindow.isLogin)
            {
                return new UIResponse() { Code = UIResponseCode.Failed }.ToJsonResponse();
            }
            // Device fields from CreateDeviceMapField go with the files_list request, and the
            // response is relayed unchanged as JSON.
            Dictionary<string, string> parame = MApiHttpClient.CreateDeviceMapField();
            return (await MApiHttpClient.Instance.CommonRequest("user.files_list", parame)).ToJsonResponse();
        }

        public async Task<string> backup(string remark)
        {
            if (!MainWindow.isLogin)
            {
                return new UIResponse() { Code = UIResponseCode.Failed }.ToJsonResponse();
            }
            if (PublicVar.limit_files_backup)
            {
                return new UIResponse() { Code = UIResponseCode.Failed, Data = "limit files backup" }.ToJsonResponse();
            }

            // Only the folder's existence is checked before the request; the three file paths are
            // passed to CommonRequestFile under the names keyFile, pubFile and dbFile.
            string dic = adbkeyDic;
            if (Directory.Exists(dic))
            {
                string keyFileName = Path.Combine(dic, "adbkey");
                string pubFileName = Path.Combine(dic, "adbkey.pub");
                Dictionary<string, string> parame = MApiHttpClient.CreateDeviceMapField();
                parame.Add("remark", remark);

                Dictionary<string, string> fileparmas = new Dictionary<string, string>();
                fileparmas.Add("keyFile", keyFileName);
                fileparmas.Add("pubFile", pubFileName);
                fileparmas.Add("dbFile", ValdeTec.Sqllite.Session.databasePath);
                return (await MApiHttpClient.Instance.CommonRequestFile("user.files_backup", parame, fileparmas)).ToJsonResponse();
            }
            // A missing .android folder fails with the folder path in Message.
            return new UIResponse() { Code = UIResponseCode.Failed, Message = dic + " no exist" }.ToJsonResponse();
        }

        public async Task<string> load(int id)
        {
            if (!MainWindow.isLogin)
            {
                return new UIResponse() { Code = UIResponseCode.Failed }.ToJsonResponse();
            }
            if (PublicVar.limit_files_backup)
            {
                return new UIResponse() { Code = UIResponseCode.Failed, Data = "limit files backup" }.ToJsonResponse();
            }
            Dictionary<string, string> parame = MApiHttpClient.CreateDeviceMapField();
            // The backup id is sent as a string under fileId.
            parame.Add("fileId", id.ToString());
            var data = await MApiHttpClient.Instance.CommonRequest("user.files_restore", parame);
            if (data.Code == UIResponseCode.Success)
            {
                // The result entry is itself a JSON string holding the three download URLs, parsed
                // into backUpModel.
                string res = data.Data["result"];
                backUpModel res2 = ValdeTec.Tools.JsonHelper.ToObject<backUpModel>(res);
                string dbFileName = ValdeTec.Sqllite.Session.databasePathUpload;
       
                // All three downloads run in turn even if an earlier one fails, and the restore
                // succeeds only when each returns true; otherwise Message reports every flag.
                bool dbFileNameRet=await DownUi(res2.dbPath, dbFileName);
                bool adbkeyUploadRet=await DownUi(res2.keyPath, adbkeyUpload);
                bool adbkeyPubUploadRet= await DownUi(res2.pubPath, adbkeyPubUpload);
                bool ret = dbFileNameRet && adbkeyUploadRet && adbkeyPubUploadRet;
                if (ret)
                {
                    return UIResponse.SuccessStr;
                }
                else
                {
                    return new UIResponse() { Code = UIResponseCode.Failed, Message = $"down fail dbFileNameRet:{dbFileNameRet} adbkeyUploadRet:{adbkeyUploadRet} adbkeyPubUploadRet:{adbkeyPubUploadRet}" }.ToJsonResponse();
                }

            }
            else
            {
                // Server-side failures are passed back as received.
                return data.ToJsonResponse();
            }

        }

        /// <summary>
        /// Downloads url to fileName, removing any existing file first; an error from that delete
        /// is ignored and the download is tried anyway.
        /// </summary>
        private async Task<bool> DownUi(string url, string fileName)
        {
            if (FileHelper.Instance.ExistsFile(fileName))
            {
                try
                {
                    FileHelper.Instance.DeleteFile(fileName);
                }
                catch
                {
                }
            }
            // Up to three attempts: the counter drops before each try, so an exception also uses
            // one up. Example: false, then an exception, then true gives true on the third try;
            // three failures give false. Only an exception waits 500 ms before the next try.
            int errcount = 3;
            bool isSuccess=false;
            while (errcount>0) {
                try
                {
                    var atAcquireTokenCancellationSource = new CancellationTokenSource();
                    errcount--;
                    isSuccess = await ValdeTec.Api.Tools.DownloadHelper.DownloadFileAsync(url, fileName, null, atAcquireTokenCancellationSource.Token);
                    if (isSuccess)
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {
                    FlashLogger.Error(ex.Message, ex);
                    await Task.Delay(500);
                }
            }
            return isSuccess;

        }
        /// <summary>
        /// Shape of the restore result: the download URLs for the private key, the public key and
        /// the database file.
        /// </summary>
        public class backUpModel
        {
            public string keyPath { get; set; }
            public string pubPath
            { get; set; }
            public string dbPath { get; set; }
        }

    }

}
