/*
 * Implements the client access for a sync side that runs in one of two roles, chosen by
 * Settings.IsExternal. On the internal side, lookups run StarLims scripts through
 * StarLimsDataAccess, changes and new orders go to StarLims, and a polling timer downloads journal
 * files from a MoveIt node into the inbox. On the external side, lookups return null, empty or
 * placeholder data. There, each change or order is written as an encrypted journal file to the
 * outbox, and the timer uploads that folder to the node. The timer runs once during construction
 * and then every MoveItPollTimerInMinutes, and it tracks MoveIt outages in OfflineStart and
 * LastNotified.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Norneno.SyncSide;
using CORE.DataObjects;
using CORE.Encryption;
using CORE.RequestAndResponses;
using CORE.Synchronizing;
using LWP.Business;
using Newtonsoft.Json.Linq;
using PnP.SyncSide;
using Timer = System.Threading.Timer;

namespace Norneno.SyncSide
{
    public class ClientAccess : IClientAccess
    {
        public TimeZoneInfo TimeZone => TimeZoneInfo.FindSystemTimeZoneById("Pacific Standard Time");
        public string ModelKey => "8aa51b32-224c-4c49-a1be-90f21de1a1d8";
        public bool MustHaveContact => true;
        public bool SyncAllPatients => false;
        public bool SendFullTestOrder => true;
        public bool TestOrderContainsPatient => false;

        /// <summary>
        /// Set while a poll tick runs, so an overlapping timer callback returns at once instead of
        /// working on MoveIt in parallel.
        /// </summary>
        private bool _isRunning;
        /// <summary>
        /// Creating an instance connects to StarLims with the credentials from the settings and
        /// then calls SetupTimer. SetupTimer runs one full MoveIt poll before the constructor
        /// returns. Common.ClientAccess creates the instance lazily.
        /// </summary>
        public ClientAccess()
        {
            StarLims = new StarLimsDataAccess(Settings.ConnectionString, Settings.User, Settings.Pass);
            SetupTimer();
        }

        public bool CanProcessRecord(DataRow row, object item)
        {
            return true;
        }

        public object GetNextHotStamp()
        {
            // The external side has no StarLims, so the current local time serves as the hot
            // stamp.
            if (IsExternal)
                return DateTime.Now;

            return StarLims.GetNextHotStamp();
        }

        public void InformLabPersonal(SynchronizeProcessInfo info)
        {
            if (IsExternal)
                return;

            StarLims.InformLabPersonal(info);
        }

        public void InformLabPersonal(string message)
        {
            // Returns without using the message. TimerFunctions passes its outage and recovery
            // texts here, so those texts are recorded only through Common.Logger.
            return;
        }

        public MessageResponse IsOnline()
        {
            if (IsExternal)
                return MessageResponse.IsSuccessful();

            return StarLims.IsOnline();
        }

        private string TempFolder => Path.Combine(Common.AppPath, "Journals", "Norneno", "TempStorage");

        /// <summary>
        /// Packs the four arguments into one JSON object string, which is the single argument of
        /// the StarLims script "GetUpdateFor". A null result becomes an empty table, so callers can
        /// loop over Rows without a check. Example: table "Contact", key "Id" and page 2 give an
        /// object with tableName "Contact", uniqueKeyField "Id", the hot stamp and page 2.
        /// </summary>
        public DataTable GetUpdatesFor(string tableName, string uniqueKeyField, object hotStamp, int pageNumber)
        {
            if (IsExternal)
                return new DataTable();

            var model = new Dictionary<string, object>();
            model.Add("tableName", tableName);
            model.Add("uniqueKeyField", uniqueKeyField);
            model.Add("hotStamp", hotStamp);
            model.Add("page", pageNumber);

            var table = StarLims.GetDataTableScript("GetUpdateFor", new List<object>{JObject.FromObject(model).ToString()});

            if (table == null)
                return new DataTable();

            return table;
        }

        public void CleanUpIfNeeded()
        {
            return;
        }



        public void SetArchiveJournalRecord(string journalKey)
        {
            return;
        }

        public void SetProcessingJournalRecord(string journalKey)
        {
            return;
        }

        /// <summary>
        /// This and the other single-record lookups below return the first row of the script
        /// result. They return null when the script gives nothing or no rows, and any extra rows
        /// are ignored.
        /// </summary>
        public DataRow GetFacilityInfo(string uniqueKey)
        {
            if (IsExternal)
                return null;

            var table = StarLims.GetDataTableScript("GetFacility", new List<object> { uniqueKey });
            if (table == null)
                return null;

            if (table.Rows.Count == 0)
                return null;

            return table.Rows[0];
        }
        /// <summary>
        /// Returns null both on the external side and when the script gives nothing, so callers
        /// must check for null.
        /// </summary>
        public DataTable GetActiveFacilities(int pageNumber)
        {
            if (IsExternal)
                return null;

            var table = StarLims.GetDataTableScript("GetActiveFacilities", new List<object> {pageNumber});
            if (table == null)
                return null;

            return table;
        }
        

        public DataTable GetTestsForOrder(string folderNo)
        {
            if (IsExternal)
                return null;

            var table = StarLims.GetDataTableScript("GetTestsForOrder", new List<object> { folderNo });
            if (table == null)
                return null;

            return table;
        }

        public DataRow GetTestInfo(string clientUniqueKey)
        {
            if (IsExternal)
                return null;

            var table = StarLims.GetDataTableScript("GetTestInfo", new List<object> { clientUniqueKey });
            if (table == null)
                return null;

            if (table.Rows.Count == 0)
                return null;

            return table.Rows[0];
        }

        public DataTable GetAllTests(int pageNumber)
        {
            if (IsExternal)
                return null;

            var table = StarLims.GetDataTableScript("GetAllTests", new List<object> { pageNumber });
            if (table == null)
                return null;

            return table;
        }

        /// <summary>
        /// Unlike GetUpdatesFor, a null script result is handed back as null.
        /// </summary>
        public DataTable GetUpdatesForTest(object hotStamp, int pageNumber)
        {
            if (IsExternal)
                return null;

            var model = new Dictionary<string, object>();
            model.Add("hotStamp", hotStamp);
            model.Add("page", pageNumber);

            var table = StarLims.GetDataTableScript("GetUpdatesForTest",
                new List<object> { JObject.FromObject(model).ToString() });
            return table;
        }

        public DataRow GetContactInfo(string clientUniqueKey)
        {
            if (IsExternal)
                return null;

            var table = StarLims.GetDataTableScript("GetContactInfo", new List<object> { clientUniqueKey });
            if (table == null)
                return null;

            if (table.Rows.Count == 0)
                return null;

            return table.Rows[0];
        }

        /// <summary>
        /// On the internal side, this and the list lookups below that end in new DataTable() turn a
        /// missing result into an empty table. The external side still returns null.
        /// </summary>
        public DataTable GetContactsForFacility(string rasClientID, int page)
        {
            if (IsExternal)
                return null;

            var table = StarLims.GetDataTableScript("GetContactsForFacility", new List<object> { rasClientID, page});
            if (table == null)
                return new DataTable();

            return table;
        }

        public DataTable GetContactsForTestOrder(string folderNo)
        {
            if (IsExternal)
                return null;

            var table = StarLims.GetDataTableScript("GetContactsForTestOrder", new List<object> { folderNo });
            if (table == null)
                return new DataTable();

            return table;
        }

        public DataTable GetPatientsForFacility(string rasClientId, int pageNumber)
        {
            if (IsExternal)
                return null;

            var table = StarLims.GetDataTableScript("GetPatientsForFacility", new List<object> { rasClientId, pageNumber});
            if (table == null)
                return new DataTable();

            return table;
        }

        public DataTable GetPatientInsurance(string patientId)
        {
            if (IsExternal)
                return null;

            var table = StarLims.GetDataTableScript("GetPatientInsurance", new List<object> { patientId });
            if (table == null)
                return new DataTable();

            return table;
        }

        public DataRow GetPatientInfo(string patientId)
        {
            if (IsExternal)
                return null;

            var table = StarLims.GetDataTableScript("GetPatientInfo", new List<object> { patientId });
            if (table == null)
                return null;

            if (table.Rows.Count == 0)
                return null;

            return table.Rows[0];
        }
        public MessageResponse BeforeUpdateToTestOrder(string clientKey)
        {
            return MessageResponse.IsSuccessful();
        }
        public DataTable GetTestsForTestOrder(string folderNo)
        {
            if (IsExternal)
                return null;

            var table = StarLims.GetDataTableScript("GetTestsForTestOrder", new List<object> { folderNo });
            if (table == null)
                return new DataTable();

            return table;
        }

        public DataTable GetTestOrdersForFacility(string rasClientId, int pageNumber)
        {
            if (IsExternal)
                return null;

            var table = StarLims.GetDataTableScript("GetTestOrdersForFacility", new List<object> { rasClientId, pageNumber });
            if (table == null)
                return new DataTable();

            return table;
        }

        public DataRow GetTestOrder(string clientUniqueKey)
        {
            if (IsExternal)
                return null;

            var table = StarLims.GetDataTableScript("GetTestOrderInfo", new List<object> { clientUniqueKey });
            if (table == null)
                return null;

            if (table.Rows.Count == 0)
                return null;

            return table.Rows[0];
        }

        public DataRow GetReportInfo(string clientUniqueKey)
        {
            if (IsExternal)
                return null;

            var table = StarLims.GetDataTableScript("GetReportInfo", new List<object> { clientUniqueKey });
            if (table == null)
                return null;

            if (table.Rows.Count == 0)
                return null;

            return table.Rows[0];
        }

        /// <summary>
        /// Looks reports up by the order's LimsAccessionId, so the order must not be null on the
        /// internal side. A null script result is returned as is.
        /// </summary>
        public DataTable GetReportsForTestOrder(TestOrderInfo to)
        {
            if (IsExternal)
                return null;

            var limsAccessionId = to.LimsAccessionId;

            var table = StarLims.GetDataTableScript("GetReportsForTestOrder",
                new List<object> { limsAccessionId });
            return table;
        }
        public string GetReport(string starDoc)
        {
            if (IsExternal)
                return null;

            return StarLims.GetReport(starDoc);
        }


        public DataTable GetStaticDataFor(string category)
        {
            // The external side answers with a one-row placeholder table with columns Display,
            // Category, Sorter, Code and Key. Every text value is "Unknown" and Sorter is 0. Each
            // call creates a new GUID for Key, so the key differs between calls.
            if (IsExternal)
            {
                var unknownTable = new DataTable();
                unknownTable.Columns.Add("Display");
                unknownTable.Columns.Add("Category");
                unknownTable.Columns.Add("Sorter");
                unknownTable.Columns.Add("Code");
                unknownTable.Columns.Add("Key");
                unknownTable.AcceptChanges();

                var unknownRow = unknownTable.NewRow();
                unknownRow["Display"] = "Unknown";
                unknownRow["Category"] = "Unknown";
                unknownRow["Sorter"] = 0;
                unknownRow["Code"] = "Unknown";
                unknownRow["Key"] = Guid.NewGuid().ToString();

                unknownTable.Rows.Add(unknownRow);

                return unknownTable;
            }

            var table = StarLims.GetDataTableScript("GetStaticDataFor", new List<object> { category });
            if (table == null)
                return new DataTable();

            return table;
        }
        public DataRow GetStaticDataInfo(string clientUniqueKey)
        {
            if (IsExternal)
                return null;

            var table = StarLims.GetDataTableScript("GetStaticDataInfo", new List<object>{clientUniqueKey});
            if (table == null)
                return null;

            if (table.Rows.Count == 0)
                return null;

            return table.Rows[0];
        }

        /// <summary>
        /// On the internal side only slimModel reaches StarLims. On the external side, fullModel is
        /// changed in place and serialized into the journal. Any exception, including a missing
        /// "key" entry, is caught and turned into a failed response that carries the key, the error
        /// message and the stack trace.
        /// </summary>
        public MessageResponse ModifyRecords(string repoName, Dictionary<string, object> slimModel,
            Dictionary<string, object> fullModel)
        {
            try
            {
                if (IsExternal)
                {
                    // recordType always ends up non-empty: it is added when absent and overwritten
                    // when null or empty. An existing non-empty value is kept, even if it differs
                    // from repoName.
                    if (!fullModel.ContainsKey("recordType"))
                        fullModel.Add("recordType", repoName);

                    if (string.IsNullOrEmpty(fullModel["recordType"]?.ToString()))
                        fullModel["recordType"] = repoName;

                    var journal = new JournalRecord();
                    journal.CoreKey = fullModel["key"].ToString();
                    journal.From = "Core";
                    journal.RepoName = repoName;
                    journal.RepoItem = JObject.FromObject(fullModel);
                    journal.Priority = 900;
                    journal.ItemKey = fullModel["key"].ToString();
                    journal.ItemLocation = repoName;
                    // The "HH" part is a 24-hour clock, so the names sort in time order; the GUID
                    // keeps each name unique. Example: 1:05 PM UTC on the 2nd of March gives
                    // "202403021305-...".
                    var journalFileName = DateTime.UtcNow.ToString("yyyyMMddHHmm") + "-" + Guid.NewGuid().ToString() +
                                          "." + repoName +
                                          "." + journal.CoreKey + ".ETOR";
                    // Reading OutboxLocation creates the folder if it is missing.
                    var filePath = Path.Combine(Common.OutboxLocation, journalFileName);
                    var jsonText = JSON.Serialize(journal);
                    var fileBytes = Encoding.UTF8.GetBytes(jsonText);
                    var fileKeys = GetKeys();
                    // GetKeys returns the IV at index 0 and the key at index 1.
                    // NornenoCoreConnector.DecryptFile derives the same pair in the same way when
                    // it decrypts files from the inbox.
                    AESHMAC512.SaveEncryptedFile(filePath, fileBytes, fileKeys[0], fileKeys[1]);

                    return MessageResponse.IsSuccessful();
                }

                return StarLims.ModifyRecords(repoName, slimModel);
            }
            catch (Exception ex)
            {
                string message = "Failed to create a journal for this order: " +
                                 (fullModel.ContainsKey("key") ? fullModel["key"] : "") + "\n" +
                                 "Error: " + ex.Message +
                                 "\nStack: ClientAccess.ModifyRecords" +
                                 "\nBigStack: " + ex.StackTrace;
                return MessageResponse.HasFailed(message);
            }
        }

        /// <summary>
        /// Follows the same journal path as ModifyRecords, with the fixed repo name "TestOrder".
        /// There is no try/catch here, so a missing "key" or a failed write throws to the caller
        /// instead of becoming a failed response.
        /// </summary>
        public MessageResponse SubmitNewOrder(Dictionary<string, object> SlimOrder, Dictionary<string, object> fullOrder)
        {
            if (!IsExternal)
                return StarLims.SubmitNewOrder(SlimOrder);

            if (!fullOrder.ContainsKey("recordType"))
                fullOrder.Add("recordType", "TestOrder");

            if (string.IsNullOrEmpty(fullOrder["recordType"]?.ToString()))
                fullOrder["recordType"] = "TestOrder";

            var journal = new JournalRecord();
            journal.CoreKey = fullOrder["key"].ToString();
            journal.From = "Core";
            journal.RepoName = "TestOrder";
            journal.RepoItem = JObject.FromObject(fullOrder);
            journal.Priority = 900;
            journal.ItemKey = fullOrder["key"].ToString();
            journal.ItemLocation = "TestOrder";
            var journalFileName = DateTime.UtcNow.ToString("yyyyMMddHHmm") + "-" + Guid.NewGuid().ToString() + ".TestOrder." +
                                  journal.CoreKey + ".ETOR";
            var filePath = Path.Combine(Common.OutboxLocation, journalFileName);
            var jsonText = JSON.Serialize(journal);
            var fileBytes = Encoding.UTF8.GetBytes(jsonText);
            var fileKeys = GetKeys();
            AESHMAC512.SaveEncryptedFile(filePath, fileBytes, fileKeys[0], fileKeys[1]);

            return MessageResponse.IsSuccessful();
        }

        /// <summary>
        /// Each stored value is first decoded with TK5Cryptography.DecodeString, and the resulting
        /// text is then Base64-decoded into bytes. The key dictionary must contain "iv" and
        /// "encKey". Common caches the dictionary, so every call yields the same pair.
        /// </summary>
        public List<byte[]> GetKeys()
        {
            var keys = Common.EncryptionKeys;
            var clientIV = TK5Cryptography.DecodeString(keys["iv"]);
            var clientEncKey = TK5Cryptography.DecodeString(keys["encKey"]);
            var iv = Convert.FromBase64String(clientIV);
            var key = Convert.FromBase64String(clientEncKey);
            var bytesList = new List<byte[]>();
            bytesList.Add(iv);
            bytesList.Add(key);
            return bytesList;
        }



        /// <summary>
        /// Settings come from Common and are loaded from disk on first use. IsExternal is read from
        /// them again on every call, so it reflects the current settings.
        /// </summary>
        private AppSettings Settings => Common.Settings;

        private StarLimsDataAccess StarLims { get; }

        private bool IsExternal => Settings.IsExternal;

        /// <summary>
        /// One poll tick: it checks MoveIt, handles outage alerts, then moves journals. The
        /// external side uploads the outbox and the internal side downloads into the inbox. A new
        /// MoveItDataAccess is made for each tick and logged out in finally, which also runs after
        /// the early return when MoveIt is offline.
        /// </summary>
        protected virtual void TimerFunctions(Object state)
        {
            if (_isRunning)
                return;

            _isRunning = true;

            var moveIT = new MoveItDataAccess(Settings.MoveItAddress, 
                Settings.MoveItUser, 
                Settings.MoveItPassword);
            try
            {
                var response = moveIT.IsOnline(false);
                if (!response.IsGood)
                {
                    // On the first failed check, LastNotified is set 40 minutes back so the
                    // alert just below fires at once.
                    if (OfflineStart == DateTime.MinValue)
                    {
                        OfflineStart = DateTime.Now;
                        LastNotified = DateTime.Now.AddMinutes(-40);
                    }
                    
                    // After an alert, LastNotified is set 30 minutes ahead, so the next alert
                    // needs 60 minutes. Example: an alert at 10:00 sets LastNotified to 10:30, and
                    // the first failing tick after 11:00 alerts again.
                    if (LastNotified.AddMinutes(30) < DateTime.Now)
                    {
                        var message = "MoveIT filesystem is offline!  LimsConnect could not get a connection.\n" +
                                      "Offline Start: " + OfflineStart.ToString();
                        Common.Logger.LogError(message);
                        InformLabPersonal(message);
                        LastNotified = DateTime.Now.AddMinutes(30);
                    }

                    // Returning here skips the journal transfer until MoveIt can be reached again.
                    return;
                }

                // On the first successful check after an outage, the offline minutes are rounded
                // to a whole number, so 95.6 becomes 96. Both markers are then reset, so a later
                // outage starts over with an immediate alert.
                if (OfflineStart != DateTime.MinValue)
                {
                    var offlineMinutes = Convert.ToInt32(DateTime.Now.Subtract(OfflineStart).TotalMinutes);
                    var message = string.Format(
                        "MoveIT filesystem is now back ONLINE!  LimsConnect is active! Was offline for {0} minutes.",
                        offlineMinutes);
                    Common.Logger.LogEvent(message);
                    OfflineStart = DateTime.MinValue;
                    LastNotified = DateTime.MinValue;
                    InformLabPersonal(message);
                }

                if (IsExternal)
                    UploadJournals(moveIT);
                else
                    DownloadJournals(moveIT);
            }
            catch (Exception ex)
            {
                // Exceptions are only logged, including a failed download thrown by
                // DownloadJournals, and the next tick tries again.
                Common.Logger.LogError(ex);
            }
            finally
            {
                moveIT.Logout();
                _isRunning = false;
            }

            return;
        }

        /// <summary>
        /// DateTime.MinValue in OfflineStart means no outage is in progress.
        /// </summary>
        private DateTime OfflineStart;
        private DateTime LastNotified;
        /// <summary>
        /// Keeps the timer referenced by this instance so it is not garbage collected while polling
        /// continues.
        /// </summary>
        private Timer _pollTimer;

        private void SetupTimer()
        {

            // The first poll runs on the constructor's thread, so constructing ClientAccess waits
            // for a MoveIt round trip.
            TimerFunctions(null);

            var timer = new Timer(TimerFunctions);
            _pollTimer = timer;

            // Calculate due time.
            var dueTime = new TimeSpan(0, Settings.MoveItPollTimerInMinutes, 0);
            TimeSpan interval = new System.TimeSpan(0, Settings.MoveItPollTimerInMinutes, 0);
            // Due time and period both equal MoveItPollTimerInMinutes. For 0, which is the value
            // when the settings file leaves it out, the timer fires once right away and does not
            // repeat.
            timer.Change(dueTime, interval);

        }

        public void ScheduleAction(Action action, DateTime executionTime)
        {
            // The delay is the number of milliseconds until executionTime, clamped at zero so that
            // past times run at once. The action runs as a continuation, and nothing waits on that
            // task, so the caller learns neither of completion nor of failure.
            var delay =  Task.Delay(Math.Max(0, (int)executionTime.Subtract(DateTime.Now).TotalMilliseconds));
            delay.ContinueWith(_ => action());
        }

        /// <summary>
        /// Uploads every file in the outbox, not only .ETOR files, to the node named in the
        /// settings. A file is deleted only after a good upload, so failed files stay for the next
        /// tick. A failure message that starts with "stoperror", in any case, ends the loop; other
        /// failures move on to the next file.
        /// </summary>
        public void UploadJournals(MoveItDataAccess moveIT)
        {
            var folder = Common.OutboxLocation;
            var files = Directory.EnumerateFiles(folder);
            foreach (var filePath in files)
            {
                var response = moveIT.UploadFile(filePath, Settings.Node);
                if (response.IsGood)
                {
                    File.Delete(filePath);
                } 
                else
                {
                    Common.Logger.LogError(response.Message);
                    if (response.Message.ToLower().StartsWith("stoperror"))
                        break;
                }
            }
        }

        /// <summary>
        /// Files are removed from the node as part of the download. A bad response throws, so
        /// TimerFunctions logs it.
        /// </summary>
        public void DownloadJournals(MoveItDataAccess moveIT)
        {
            var folder = Common.InboxLocation;
            var response = moveIT.DownloadAndRemoveFiles(Settings.Node, folder);
            if (!response.IsGood)
                throw new Exception(response.Message);
        }
    }
}
