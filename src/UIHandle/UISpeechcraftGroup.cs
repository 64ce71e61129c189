/*
 * Manages SpeechcraftGroup rows the same way the Speechcraft handler manages its rows: a lazily
 * created singleton whose mutating methods refuse to run unless MainWindow.isLogin is true, and
 * which reads and writes through the shared SessionDB connection. Unlike the Speechcraft handler,
 * every method here, including the unrestricted read, returns a string, either a UIResponse
 * serialized by ToJsonResponse or UIResponse.SuccessStr.
 */
using ValdeTec.Sqllite.Entities;
using ValdeTec.Tools;
using ValdeTec.Views.Windows;
using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using static ValdeTec.Sqllite.Session;

namespace ValdeTec.UIHandle
{
    public class UISpeechcraftGroup
    {
        private static readonly Lazy<UISpeechcraftGroup> lazy = new Lazy<UISpeechcraftGroup>(() => new UISpeechcraftGroup());
        public static UISpeechcraftGroup Instance => lazy.Value;
        private UISpeechcraftGroup() { }

        /// <summary>
        /// True means the user is logged out and the operation must be refused.
        /// </summary>
        private bool CheckIsLimit()
        {
            if (!MainWindow.isLogin)
            {
                return true;
            }
            return false;
        }

        public async Task<string> getSpeechcraftGroup()
        {

            // No login check; an empty table still gives Success with the empty list as Data.
            var rest = await SessionDB.Table<SpeechcraftGroup>().ToListAsync();
            return new UIResponse() { Code = UIResponseCode.Success, Data = rest }.ToJsonResponse();
        }

        public async Task<string> createSpeechcraftGroup(string name, int sort)
        {
            if (CheckIsLimit())
            {
                return new UIResponse() { Code = UIResponseCode.Failed }.ToJsonResponse();
            }

            var ret = new SpeechcraftGroup { name = name, sort = sort };
            // Success only when exactly one row is inserted; Data is the new group object.
            var res = await SessionDB.InsertAsync(ret);

            return new UIResponse() { Code = res == 1 ? UIResponseCode.Success : UIResponseCode.Failed, Data = ret }.ToJsonResponse();
        }

        public async Task<string> updateSpeechcraftGroup(int id, string name, int sort)
        {
            try
            {
                if (CheckIsLimit())
                {
                    return new UIResponse() { Code = UIResponseCode.Failed }.ToJsonResponse();
                }
                var item = await SessionDB.FindAsync<SpeechcraftGroup>(x => x.id == id);
                if (item != null)
                {
                    // Unlike the Speechcraft update, name and sort are both overwritten
                    // unconditionally, so an empty name is stored as given.
                    item.name = name;
                    item.sort = sort;
                    var ret = await SessionDB.UpdateAsync(item);
                    // Reported as Success regardless of the count UpdateAsync returns, which
                    // becomes Data.
                    return new UIResponse() { Code = UIResponseCode.Success, Data = ret }.ToJsonResponse();
                }
                return new UIResponse() { Code = UIResponseCode.Failed }.ToJsonResponse();
            }
            catch (Exception ex)
            {
                // Logged only; control falls through to the Failed response after the catch.
                FlashLogger.Error($"updateSpeechcraftGroup fail：" + ex.ToString());
            }
            return new UIResponse() { Code = UIResponseCode.Failed }.ToJsonResponse();
        }

        public async Task<string> deleteSpeechcraftGroup(int id)
        {
            try
            {
                if (CheckIsLimit())
                {
                    return new UIResponse() { Code = UIResponseCode.Failed }.ToJsonResponse();
                }
                var item = await SessionDB.FindAsync<SpeechcraftGroup>(x => x.id == id);
                if (item != null)
                {

                    // Only the group row is removed; Speechcraft rows that hold this id as
                    // SpeechcraftGroupId are not touched here.
                    await SessionDB.DeleteAsync(item);
                }
            }
            catch (Exception ex)
            {
                FlashLogger.Error(ex.Message, ex);
                return new UIResponse() { Code = UIResponseCode.Failed, Data = ex.Message }.ToJsonResponse();
            }
            // A missing id still returns the success string.
            return UIResponse.SuccessStr;
        }

        public async Task<string> deleteSpeechcraftGroupAll()
        {
            try
            {
                if (CheckIsLimit())
                {
                    return new UIResponse() { Code = UIResponseCode.Failed }.ToJsonResponse();
                }
                // Deletes row by row, so an exception partway through leaves earlier deletions in
                // place while returning Failed with the message.
                var list = await SessionDB.Table<SpeechcraftGroup>().ToListAsync();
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

    }

}
