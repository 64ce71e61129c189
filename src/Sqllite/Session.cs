/*
 * Keeps one shared SQLite connection to the main database and opens it lazily on first read of
 * SessionDB. Before opening, pending files are promoted: a temp file replaces the main one, and an
 * upload file replaces it after the current main file is kept under a timestamped name. The same
 * set of tables is created on both the main and temp connections. BackUp copies every row into the
 * temp database and repoints SessionDB at it, so the temp file becomes the main file at the next
 * startup. Stop closes whatever connection _sessionDB holds at that moment.
 */
using ValdeTec.Sqllite.Entities;
using ValdeTec.Sqllite.Model;
using ValdeTec.Tools;
using SQLite;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ValdeTec.Sqllite
{
    public class Session
    {
        /// <summary>
        /// Path of the main database file; "Data" is a file name, so its parent directory is
        /// PublicVar.AppPath. The private setter is changed only by the fallback inside SessionDB.
        /// </summary>
        public static string databasePath { get; private set; } = Path.Combine(PublicVar.AppPath, "Data");
        /// <summary>
        /// File written by BackUp through SessionDBTemp; on the next first access of SessionDB it
        /// replaces the main file.
        /// </summary>
        private static string databasePathTemp = Path.Combine(PublicVar.AppPath, "DataTemp");

        /// <summary>
        /// A file placed here is swapped in as the main database on first access, after the current
        /// main file is renamed to a timestamped backup.
        /// </summary>
        public static string databasePathUpload { get; private set; } = Path.Combine(PublicVar.AppPath, "DataUpload");
        /// <summary>
        /// Fallback values that SessionDB copies into the three path fields when it cannot create
        /// the database directory.
        /// </summary>
        private static string olddatabasePath = Path.Combine(PublicVar.AppPath, "Data");
        private static string olddatabasePathTemp = Path.Combine(PublicVar.AppPath, "DataTemp");
        private static string olddatabasePathUpload = Path.Combine(PublicVar.AppPath, "DataUpload");

        private static SQLiteAsyncConnection _sessionDB;

        private static SQLiteAsyncConnection _sessionDBTemp;

        /// <summary>
        /// Separate locks, so the first opening of the main connection and of the temp connection
        /// do not block each other.
        /// </summary>
        static object lockfactory = new object();
        static object lockfactoryTemp = new object();
        public static SQLiteAsyncConnection SessionDB
        {
            get
            {

                // The unlocked check lets later calls skip the lock; the second check inside the
                // lock stops two threads that both saw null from each opening a connection.
                if (_sessionDB == null)
                {

                    lock (lockfactory)
                    {
                        if (_sessionDB == null)
                        {
                            
                            try
                            {
                                try
                                {
                                    if (!Directory.Exists(Path.GetDirectoryName(databasePath)))
                                    {
                                        try
                                        {
                                            Directory.CreateDirectory(Path.GetDirectoryName(databasePath));
                                        }
                                        catch (Exception)
                                        {
                                            databasePath = olddatabasePath;
                                            databasePathTemp = olddatabasePathTemp;
                                            databasePathUpload = olddatabasePathUpload;

                                        }
                                        
                                        
                                    }
                                    // Moves a file from the old path to the current path only when
                                    // the current one is missing.
                                    if (!FileHelper.Instance.ExistsFile(databasePath) && FileHelper.Instance.ExistsFile(olddatabasePath))
                                    {
                                        File.Move(olddatabasePath, databasePath);
                                    }
                                    // A temp file here means BackUp completed in an earlier run.
                                    // The main file is deleted first because File.Move fails when
                                    // the destination exists; moving the temp file also clears the
                                    // temp path for the next SessionDBTemp.
                                    if (FileHelper.Instance.ExistsFile(databasePathTemp))
                                    {
                                        FileHelper.Instance.DeleteFile(databasePath);

                                        File.Move(databasePathTemp, databasePath);

                                    }
                                    // Runs after the temp step, so when both files exist the
                                    // promoted temp file is the one backed up, and the upload file
                                    // ends up as the main database.
                                    if (FileHelper.Instance.ExistsFile(databasePathUpload))
                                    {
                                        try
                                        {
                                            // Backup name follows yyyyMMdd_HHmm_ss.data in the
                                            // same directory, so two swaps within the same second
                                            // collide, and the first Move then throws into the
                                            // catch below.
                                            var bakpath = Path.Combine(Path.GetDirectoryName(databasePath), $"{DateTime.Now.ToString("yyyyMMdd_HHmm_ss")}.data");
                                            File.Move(databasePath, bakpath);
                                            File.Move(databasePathUpload, databasePath);
                                        }
                                        catch (Exception ex)
                                        {
                                            FlashLogger.Error($"backup fail {databasePath} {ex.Message}", ex);
                                        }

                                    }
                                }
                                catch (Exception)
                                {
                                }

                                // Any failure in the file steps above is swallowed, so the
                                // connection opens on whatever file is at databasePath; the
                                // default open flags create an empty file if none exists.
                                _sessionDB = new SQLiteAsyncConnection(databasePath, storeDateTimeAsTicks: true);

                                // Each call creates the table if it is missing, or adds any new
                                // property columns to an existing one. Wait blocks the getter, so
                                // the first caller pays for all the schema setup.
                                _sessionDB.CreateTableAsync<Android>(CreateFlags.None).Wait();
                                _sessionDB.CreateTableAsync<DeviceGroup>(CreateFlags.None).Wait();
                                _sessionDB.CreateTableAsync<SharpDeviceGroup>(CreateFlags.None).Wait();
                                _sessionDB.CreateTableAsync<SettingModel>(CreateFlags.None).Wait();

                                _sessionDB.CreateTableAsync<Speechcraft>(CreateFlags.None).Wait();
                                _sessionDB.CreateTableAsync<SpeechcraftGroup>(CreateFlags.None).Wait();

                                 _sessionDB.CreateTableAsync<CloudBackIdAndroid>(CreateFlags.None).Wait();
                                 _sessionDB.CreateTableAsync<NoRelaceDeviceGroup>(CreateFlags.None).Wait();
                                 _sessionDB.CreateTableAsync<JsTask>(CreateFlags.None).Wait();

                                // The same table list is kept in SessionDBTemp and read in BackUp;
                                // a type added here but not there is lost when BackUp swaps
                                // connections.
                                _sessionDB.CreateTableAsync<Api.Sqllite.Entities.CloudSubscribe>(CreateFlags.None).Wait();
                            }
                            catch (Exception ex)
                            {
                                // A throw from the constructor leaves _sessionDB null, so the next
                                // access retries; a throw from a CreateTableAsync leaves the
                                // connection set, and later calls return it without retrying.
                                FlashLogger.Error(ex.Message, ex);
                            }
                        }

                    }

                }

                // Null if the connection could not be constructed, which callers only discover
                // when they use it.
                return _sessionDB;
            }
            // BackUp assigns through this setter; assigning null makes the next get run the
            // promote-and-open steps again.
            set { _sessionDB = value; }
        }

        /// <summary>
        /// Opens the temp file with the same tables but with none of the file moves done for the
        /// main database.
        /// </summary>
        public static SQLiteAsyncConnection SessionDBTemp
        {
            get
            {
                if (_sessionDBTemp == null)
                {
                    lock (lockfactoryTemp)
                    {
                        if (_sessionDBTemp == null)
                        {
                            try
                            {
                                _sessionDBTemp = new SQLiteAsyncConnection(databasePathTemp, storeDateTimeAsTicks: true);

                                _sessionDBTemp.CreateTableAsync<Android>(CreateFlags.None).Wait();
                                _sessionDBTemp.CreateTableAsync<DeviceGroup>(CreateFlags.None).Wait();
                                _sessionDBTemp.CreateTableAsync<SharpDeviceGroup>(CreateFlags.None).Wait();
                                _sessionDBTemp.CreateTableAsync<SettingModel>(CreateFlags.None).Wait();
                                _sessionDBTemp.CreateTableAsync<Speechcraft>(CreateFlags.None).Wait();
                                _sessionDBTemp.CreateTableAsync<SpeechcraftGroup>(CreateFlags.None).Wait();


                                _sessionDBTemp.CreateTableAsync<CloudBackIdAndroid>(CreateFlags.None).Wait();

                                _sessionDBTemp.CreateTableAsync<NoRelaceDeviceGroup>(CreateFlags.None).Wait();
                                _sessionDBTemp.CreateTableAsync<JsTask>(CreateFlags.None).Wait();
                                _sessionDBTemp.CreateTableAsync<Api.Sqllite.Entities.CloudSubscribe>(CreateFlags.None).Wait();
                            }
                            catch (Exception ex)
                            {
                                FlashLogger.Error(ex.Message, ex);
                            }
                        }
                    }

                }

                return _sessionDBTemp;
            }
        }

        /// <summary>
        /// Copies every table into the temp database and then points SessionDB at it; the temp file
        /// replaces the main file on disk only at the next first access of SessionDB.
        /// </summary>
        public static async Task BackUp()
        {
            // All rows of every table are loaded into memory before any insert, so memory use
            // grows with the whole database.
            var Androids = await SessionDB.Table<Android>().ToListAsync();

            var DeviceGroups = await SessionDB.Table<DeviceGroup>().ToListAsync();

            var SharpDeviceGroups = await SessionDB.Table<SharpDeviceGroup>().ToListAsync();

            var SettingModels = await SessionDB.Table<SettingModel>().ToListAsync();

            var SpeechcraftGroups = await SessionDB.Table<SpeechcraftGroup>().ToListAsync();

            var Speechcrafts = await SessionDB.Table<Speechcraft>().ToListAsync();

            var CloudBackIdAndroids = await SessionDB.Table<CloudBackIdAndroid>().ToListAsync();

            var NoRelaceDeviceGroups= await SessionDB.Table<NoRelaceDeviceGroup>().ToListAsync();

            var JsTasks = await SessionDB.Table<JsTask>().ToListAsync();

            var CloudSubscribe = await SessionDB.Table<Api.Sqllite.Entities.CloudSubscribe>().ToListAsync();

            // The second argument runs each table's insert in its own transaction, so a failure
            // rolls back that table only, and tables already inserted stay. Rows are added to
            // whatever the temp file already holds.
            await SessionDBTemp.InsertAllAsync(Androids, true);
            await SessionDBTemp.InsertAllAsync(DeviceGroups, true);
            await SessionDBTemp.InsertAllAsync(SharpDeviceGroups, true);
            await SessionDBTemp.InsertAllAsync(SettingModels, true);
            await SessionDBTemp.InsertAllAsync(Speechcrafts, true);
            await SessionDBTemp.InsertAllAsync(SpeechcraftGroups, true);
            await SessionDBTemp.InsertAllAsync(CloudBackIdAndroids, true);
            await SessionDBTemp.InsertAllAsync(NoRelaceDeviceGroups, true);
            await SessionDBTemp.InsertAllAsync(JsTasks, true);
            await SessionDBTemp.InsertAllAsync(CloudSubscribe, true);
            // From here both properties return the same connection; the previous main connection
            // is no longer referenced by this class, and Stop will close the temp one.
            SessionDB = SessionDBTemp;
        }

        public static async Task Stop()
        {
            try
            {
                // Uses the field rather than the property, so if SessionDB was never read the null
                // reference throws and is swallowed like any other close error.
                await _sessionDB.CloseAsync();
            }
            catch (Exception)
            {

            }
           
        }
    }
}
