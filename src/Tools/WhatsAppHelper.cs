/*
 * Keeps a set of text files for each task that track a list of phone numbers as they are sent: all
 * numbers, the ones that succeeded, the ones that failed, and the ones still pending. Each task id
 * gets one instance, registered in a shared static dictionary, with its own folder under
 * logs/whatsapp named after the id. SaveAllPone must run before SaveSuccessPone or SaveFailPone,
 * because it sets the pending list those methods remove from. Each save rewrites its whole file
 * and then the pending file while holding a lock on the instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.IO;
namespace ValdeTec.Tools
{
    public class WhatsAppHelper
    {
        /// <summary>
        /// Registry of helpers keyed by task id. TryAdd keeps the first instance, so a second
        /// helper built with the same id still works but is not stored here.
        /// </summary>
        public static ConcurrentDictionary<int, WhatsAppHelper> WhatsAppHelperDic = new();
        public string savePath;
        /// <summary>
        /// This static value is computed once, when the type is first used, from whatever
        /// PublicVar.AppPath holds at that moment.
        /// </summary>
        public static string deinfoPath = Path.Combine(PublicVar.AppPath, "logs", "whatsapp");
        /// <summary>
        /// Stays null until SaveAllPone runs. An earlier success or failure save still writes its
        /// own file, then throws on Remove inside its try, and the error is only logged.
        /// </summary>
        List<string> unSendPhoneList;
        List<string> SendSucessPhoneList;
        List<string> SendFailSendPhoneList;
        public WhatsAppHelper(int taskId) {
            SendSucessPhoneList = new List<string>();
            SendFailSendPhoneList = new List<string>();
            savePath = Path.Combine(deinfoPath, taskId.ToString());
            WhatsAppHelperDic.TryAdd(taskId, this);
            // If logs/whatsapp/<id> cannot be created, the folder falls back to whatsapp/<id>
            // directly under AppPath. An error there leaves the constructor, but by then the
            // instance is already in the dictionary.
            if (!Directory.Exists(savePath)) {
                try
                {
                    Directory.CreateDirectory(savePath);
                }
                catch (Exception ex) {
                    savePath = Path.Combine(PublicVar.AppPath, "whatsapp", taskId.ToString());
                    if (!Directory.Exists(savePath))
                    {
                        Directory.CreateDirectory(savePath);
                    }
                }
            }
        }

        public void SaveAllPone(string[] phoneList) {
            try
            {
                lock (this) {
                    var filename = Path.Combine(savePath, "所有手机号.txt");
                    if (!File.Exists(filename))
                    {
                        File.Create(filename).Close();
                    }
                    // FileMode.Create truncates any existing file, so the file holds exactly this
                    // call's list, one number per line.
                    var fs = new FileStream(filename, FileMode.Create, FileAccess.Write);
                    var sr = new StreamWriter(fs);
                    foreach (var item in phoneList) {
                        sr.WriteLine(item);
                    }
                    //清空缓冲区
                    sr.Close();
                    //关闭流
                    fs.Close();

                    // The pending list starts as a copy of all the numbers, so later removals do
                    // not change the caller's array.
                    unSendPhoneList = phoneList.ToList();
                    UnSendPone();
                }
            }
            catch (Exception ex) {
                FlashLogger.Error(ex.Message, ex);
            }
        }
        public void SaveSuccessPone(string phone) {
            try
            {
                lock (this)
                {
                    var filename = Path.Combine(savePath, "已经成功发送的手机号.txt");
                    if (!File.Exists(filename))
                    {
                        File.Create(filename).Close();
                    }
                    // The list keeps growing across calls and the whole list is rewritten each
                    // time, so the file matches it in call order, duplicates included. After three
                    // calls, the file has three lines.
                    SendSucessPhoneList.Add(phone);
                    var fs = new FileStream(filename, FileMode.Create, FileAccess.Write);
                    var sr = new StreamWriter(fs);
                    foreach (var item in SendSucessPhoneList)
                    {
                        sr.WriteLine(item);
                    }
                    //清空缓冲区
                    sr.Close();
                    //关闭流
                    fs.Close();

                    // Remove drops only the first match, so a number listed twice in the original
                    // array stays pending once.
                    unSendPhoneList.Remove(phone);
                    UnSendPone();
                }
            }
            catch (Exception ex) {
                FlashLogger.Error(ex.Message, ex);
            }
        }

        public void SaveFailPone(string phone)
        {
            try
            {
                lock (this)
                {
                    var filename = Path.Combine(savePath, "发送失败的手机号.txt");
                    if (!File.Exists(filename))
                    {
                        File.Create(filename).Close();
                    }
                    SendFailSendPhoneList.Add(phone);
                    var fs = new FileStream(filename, FileMode.Create, FileAccess.Write);
                    var sr = new StreamWriter(fs);
                    foreach (var item in SendFailSendPhoneList)
                    {
                        sr.WriteLine(item);
                    }
                    //清空缓冲区
                    sr.Close();
                    //关闭流
                    fs.Close();

                    unSendPhoneList.Remove(phone);
                    UnSendPone();
                }
            }
            catch (Exception ex) {
                FlashLogger.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Does no locking of its own; it is called only from the save methods while they hold the
        /// instance lock.
        /// </summary>
        private void UnSendPone() {
            var ufs = new FileStream(Path.Combine(savePath, "剩余未发送的手机号.txt"), FileMode.Create, FileAccess.Write);
            var usr = new StreamWriter(ufs);
            foreach (var item in unSendPhoneList)
            {
                usr.WriteLine(item);
            }
            usr.Close();
            ufs.Close();
        }
    }
}
