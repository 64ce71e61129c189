/*
 * Exposes login-gated create, read, update and delete operations on stored Speechcraft rows
 * through a lazily created singleton, plus a helper that copies a bundled default spreadsheet into
 * a new file. Each write path first calls CheckIsLimit, which reports a limit whenever
 * MainWindow.isLogin is false, and then works on the shared SessionDB connection imported
 * statically from Session. createSpeechcraft and updateSpeechcraft hand back UIResponse objects,
 * while the delete and spreadsheet methods return a string: either a response serialized through
 * ToJsonResponse or UIResponse.SuccessStr.
 */
using ValdeTec.Sqllite.Entities;
using ValdeTec.Tools;
using ValdeTec.Views.Windows;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using static ValdeTec.Sqllite.Session;

namespace ValdeTec.UIHandle
{
    public class UISpeechcraft
    {
        /// <summary>
        /// Lazy&lt;T&gt; builds the single instance the first time Instance is read; in its default
        /// mode the factory runs once even if threads race.
        /// </summary>
        private static readonly Lazy<UISpeechcraft> lazy = new Lazy<UISpeechcraft>(() => new UISpeechcraft());
        public static UISpeechcraft Instance => lazy.Value;
        private UISpeechcraft() { }

        /// <summary>
        /// Returns true when the user is not logged in, meaning the caller must refuse the
        /// operation.
        /// </summary>
        private bool CheckIsLimit()
        {
            if (!MainWindow.isLogin)
            {
                return true;
            }
            return false;
        }

        public async Task<List<Speechcraft>> getSpeechcraft()
        {
            // Reads every row with no login check and no ordering; callers receive the entity list
            // directly rather than a UIResponse.
            var rest = await SessionDB.Table<Speechcraft>().ToListAsync();
            return rest;
        }

        public async Task<UIResponse> createSpeechcraft(string text, string keyword = "", string color = "", int groupid = 0, int sort = 0,string hotkey="")
        {
            if (CheckIsLimit())
            {
                return new UIResponse() { Code = UIResponseCode.Failed };
            }

            // Success below requires the insert to report exactly one affected row, and Data
            // carries the entity object that was inserted.
            var ret = new Speechcraft { text = text, color = color, keyword = keyword, SpeechcraftGroupId = groupid,sort=sort, hotkey=hotkey };
            var res = await SessionDB.InsertAsync(ret);


            return new UIResponse() { Code = res == 1 ? UIResponseCode.Success : UIResponseCode.Failed, Data = ret };
        }

        public async Task<UIResponse> updateSpeechcraft(int id, string text, string keyword = "", string color = "", int groupid = 0, int sort = 0,string hotkey="",bool hotkeyset=false)
        {
            try
            {
                if (CheckIsLimit())
                {
                    return new UIResponse() { Code = UIResponseCode.Failed };
                }
                // A missing id gives Failed rather than an exception.
                var item = await SessionDB.FindAsync<Speechcraft>(x => x.id == id);
                if (item != null)

                {
                    // text and sort are always overwritten, while keyword and color keep their
                    // stored values when an empty string is passed, so this method cannot clear
                    // them.
                    item.text = text;
                    if (!string.IsNullOrEmpty(keyword))
                    {
                        item.keyword = keyword;
                    }
                    if (!string.IsNullOrEmpty(color))
                    {
                        item.color = color;
                    }
                    // hotkeyset decides whether an empty hotkey clears the field: with hotkeyset
                    // false, hotkey "" leaves the stored value untouched; with true, "" is written
                    // and removes it.
                    if (!hotkeyset)
                    {
                        if (!string.IsNullOrEmpty(hotkey))
                        {
                            item.hotkey = hotkey;
                        }
                    } else
                    {
                        item.hotkey = hotkey;
                    }
                  
                    // A groupid of 0 means keep the current group.
                    if (groupid != 0)
                    {
                        item.SpeechcraftGroupId = groupid;
                    }
                    item.sort = sort;
                    var ret = await SessionDB.UpdateAsync(item);
                    // Success is reported whatever count UpdateAsync returns, and Data holds that
                    // return value rather than the entity.
                    return new UIResponse() { Code = UIResponseCode.Success, Data = ret };
                }
                return new UIResponse() { Code = UIResponseCode.Failed };
            }
            catch (Exception ex)
            {
                // The error is only logged; control falls through to the Failed response after the
                // catch.
                FlashLogger.Error($"updateSpeechcraft fail：" + ex.ToString());
            }
            return new UIResponse() { Code = UIResponseCode.Failed };
        }


        public async Task<string> deleteSpeechcraft(int id)
        {
            try
            {
                if (CheckIsLimit())
                {
                    return new UIResponse() { Code = UIResponseCode.Failed }.ToJsonResponse();
                }

                var item = await SessionDB.FindAsync<Speechcraft>(x => x.id == id);
                // An id with no matching row still ends in the success string.
                if (item != null)
                {
                    await SessionDB.DeleteAsync(item);
                }
            }
            catch (Exception ex)
            {
                FlashLogger.Error(ex.Message, ex);
                return new UIResponse() { Code = UIResponseCode.Failed, Data = ex.Message }.ToJsonResponse();
            }
            return UIResponse.SuccessStr;
        }

        public async Task<string> deleteSpeechcraftAll()
        {
            try
            {
                if (CheckIsLimit())
                {
                    return new UIResponse() { Code = UIResponseCode.Failed }.ToJsonResponse();
                }
                // Rows are loaded and then deleted one call at a time; if one delete throws, rows
                // already removed stay removed and Failed is returned with the exception message.
                var list = await SessionDB.Table<Speechcraft>().ToListAsync();
                if (list != null)
                {
                    foreach (var item in list)
                    {
                        await SessionDB.DeleteAsync(item);
                    }
                }
            }
            catch (Exception ex)
            {
                FlashLogger.Error(ex.Message, ex);
                return new UIResponse() { Code = UIResponseCode.Failed, Data = ex.Message }.ToJsonResponse();
            }
            return UIResponse.SuccessStr;
        }

        public string openDefaultExcel()
        {
            try
            {
                // A relative path, so File.Copy resolves it against the process's current
                // directory.
                string filePath = "oem\\default.xlsx";
                // Output goes under logs when that folder already exists in the app path,
                // otherwise under DefaultExcel; either way a Speechcraft subfolder is created if
                // needed.
                string directoryPath = Path.Combine(PublicVar.AppPath, "logs");
                if (!Directory.Exists(directoryPath))
                {
                    directoryPath = Path.Combine(PublicVar.AppPath, "DefaultExcel");
                }
                string pathsPeechcraft = Path.Combine(directoryPath, "Speechcraft");
                if (!Directory.Exists(pathsPeechcraft))
                {
                    Directory.CreateDirectory(pathsPeechcraft);
                }



                string newfilepath = Path.Combine(pathsPeechcraft, "defaultSpeechcraft.xlsx");
                // Picks the first unused name: if defaultSpeechcraft.xlsx exists it tries
                // defaultSpeechcraft1.xlsx, then defaultSpeechcraft2.xlsx, and so on.
                int i = 1;
                while (FileHelper.Instance.ExistsFile(newfilepath))
                {
                    newfilepath = Path.Combine(pathsPeechcraft, $"defaultSpeechcraft{i}.xlsx");
                    i += 1;
                }

                File.Copy(filePath, newfilepath, true);

                // Returns the folder, not the copied file's path, escaped with
                // JavaScriptStringEncode so backslashes and quotes survive inside a JavaScript
                // string literal.
                return new UIResponse() { Code = UIResponseCode.Success, Data = System.Web.HttpUtility.JavaScriptStringEncode(pathsPeechcraft) }.ToJsonResponse();
            }
            catch (Exception ex)
            {
                FlashLogger.Error(ex.Message, ex);
                return new UIResponse() { Code = UIResponseCode.Failed, Data = ex.Message }.ToJsonResponse();
            }
        }
    }
}
