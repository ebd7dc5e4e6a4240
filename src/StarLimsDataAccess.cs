using Norneno.SyncSide.StarLims;
using CORE.Encryption;
using CORE.Exceptions;
using CORE.Synchronizing;
using Norneno.SyncSide.Properties;
using CORE.RequestAndResponses;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using LWP.Business;
using Polly;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Norneno.SyncSide
{
    public class StarLimsDataAccess : IDataAccess
    {

        /// <summary>
        /// This holds the connection string to point to the
        /// instance of StarLims to communicate with.
        /// </summary>
        private string ConnectionString { get; }

        /// <summary>
        /// The username to use with the requests.
        /// </summary>
        private string UserName { get; }

        /// <summary>
        /// The password to use with the requests.
        /// </summary>
        private string UserPass { get; }

        /// <summary>
        /// Remember that these are SOAP
        /// requests and we want to retain the cookie2
        /// </summary>
        private static CookieContainer CookieJar;

        /// <summary>
        /// This is the name that appears in the ScriptTester.
        /// </summary>
        private const string LibraryName = "iConnect";

        /// <summary>
        /// Sets all global variables to values.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="user"></param>
        /// <param name="pass"></param>
        public StarLimsDataAccess(string connection, string user, string pass)
        {
            ConnectionString = connection;
            UserName = user;
            // pass arrives encoded. RunScript sends the value stored here with each call.
            UserPass = TK5Cryptography.DecodeString(pass);
        }

        /// <summary>
        /// This wil return the next ID that should
        /// be used to insert rows into StarLims
        /// </summary>
        /// <returns></returns>
        public object GetNextHotStamp()
        {
            var result = RunScript("GetNextHotStamp", null);
            //Deserialize the result of the run script.
            var dataSet = ConvertXMLToDataSet(result.ToString());
            var table = dataSet.Tables[0];
            // Returns the first cell of the first table. This throws if the reply holds no table
            // or no row.
            return table.Rows[0][0];
        }

        /// <summary>
        /// Creates the web service client and logs in
        /// the first time the cookie container is created.
        /// </summary>
        /// <returns></returns>
        private GenericServices GetSession()
        {
            var isNewJar = false;
            // CookieJar is static, so every instance in the process shares one jar. Only the
            // instance that creates the jar logs in; later instances reuse its cookies.
            if (CookieJar == null)
            {
                CookieJar = new CookieContainer();
                isNewJar = true;
            }

            var session = new GenericServices { Url = ConnectionString, CookieContainer = CookieJar };

            if (isNewJar)
            {
                var password = TK5Cryptography.DecodeString(UserPass);
                session.UserLogin(UserName, password);
            }

            return session;
        }

        /// <summary>
        /// Checks to see if the current instance of StarLims
        /// is online and ready to accept data.
        /// </summary>
        /// <returns></returns>
        public MessageResponse IsOnline()
        {

            // This method never throws. A false reply and a failed call both come back as a failed
            // response holding the full exception text.
            try //Send the data
            {
                // Check to see if the scripts are available and that sync is allowed.
                var result = RunScript("IsOnline", null, true); //Send the data
                //If the system sent the data back as a false then throw an error.
                if (!Convert.ToBoolean(result)) throw new Exception($"Client [{Common.ClientId}] reported that it is not ready to sync.");
                return MessageResponse.IsSuccessful();
            }
            catch (Exception ex)
            {
                return MessageResponse.HasFailed(ex.ToString());
            }

        }

        /// <summary>
        /// Sends a record to StarLims to be modified.
        /// The repository name is taken from the record type when it is known.
        /// </summary>
        /// <param name="repoName"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public MessageResponse ModifyRecords(string repoName, Dictionary<string, object> info)
        {
            // info must contain "recordType", or a KeyNotFoundException is thrown. Known record
            // types override repoName; anything else keeps it.
            var recordType = info["recordType"].ToString();
            var targetRepo = repoName;
            switch (recordType)
            {
                case "PnP.PatientInfo":
                    targetRepo = "Patient";
                    break;
                case "PnP.TestOrderInfo":
                    targetRepo = "TestOrder";
                    break;
                case "PnP.Contact":
                    targetRepo = "Contact";
                    break;
                default:
                    targetRepo = repoName;
                    break;
            }

            var json = JObject.FromObject(info).ToString();
            var values = new List<object> { targetRepo, json };

            var result = RunScript("ModifyRecords", values.ToArray());
            var response = new MessageResponse();
            // The script must return an object array holding a success flag at [0] and a message
            // at [1]. Any other shape throws.
            response.IsGood = Convert.ToBoolean(((object[])result)[0]);
            response.Message = ((object[])result)[1].ToString();
            return response;
        }

        /// <summary>
        /// The folder this assembly was loaded from.
        /// </summary>
        private string AppPath
        {
            get
            {
                // CodeBase is a URI, so GetDirectoryName yields text like "file:\C:\app". Removing
                // the first 6 characters leaves "C:\app".
                var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase);
                if (path.StartsWith("file:\\"))
                    path = path.Substring(6);
                return path;
            }
        }

        /// <summary>
        /// Passes the information about a synchronize process
        /// over to StarLims so the lab personal can be informed.
        /// </summary>
        /// <param name="info"></param>
        public void InformLabPersonal(SynchronizeProcessInfo info)
        {
            // The serializer uses the default contract resolver, and the request, response and
            // journal objects are removed before the info is sent.
            var values = JObject.FromObject(info, new JsonSerializer { ContractResolver = new DefaultContractResolver() })
                .ToObject<Dictionary<string, object>>();
            values.Remove("RequestObject");
            values.Remove("ResponseObject");
            values.Remove("CurrentJournal");

            // The payload is written to disk before it is sent, so the file exists even when the
            // send fails. Each call overwrites the previous file.
            JSON.DumpToFile(Path.Combine(AppPath, "InformLabPersonal.json"), values);

            RunScript("InformLabPersonal", new object[] { JObject.FromObject(values).ToString() });
        }

        /// <summary>
        /// Reads the pending sync records from StarLims and
        /// turns them into journals. Records that cannot be
        /// mapped to a repository are archived.
        /// </summary>
        /// <returns></returns>
        public List<JournalIndex> GetNextJournals()
        {
            var journals = new List<JournalIndex>();
            var table = GetDataTableScript("GetSyncRecords", new List<object> { true });
            var toArchive = new List<string>();

            foreach (DataRow row in table.Rows)
            {
                var journal = new JournalIndex();
                journal.CrudAction = "Upsert";
                journal.ItemKey = Convert.ToString(row["RECORD_ID"]);
                journal.ItemLocation = Convert.ToString(row["TABLE_NAME"]);
                journal.JournalRecordKey = Convert.ToString(row["ORIGREC"]);
                journal.RepoName = ConvertTableToRepoName(journal.ItemLocation);

                // This must run after ConvertTableToRepoName because it overwrites RepoName. For
                // FOLDERS rows the final repo is decided here. FOLDERSCONTACTSEXT has no entry in
                // the table map and is resolved only here.
                ConvertJournalToCore(journal);

                // An empty RepoName means the row could not be mapped. Its journal key is archived
                // after the loop instead of being returned.
                if (string.IsNullOrEmpty(journal.RepoName))
                {
                    toArchive.Add(journal.JournalRecordKey);
                }
                else
                {
                    // TestOrder journals get 900, Report journals 905, and all other repos 800.
                    if (journal.RepoName == "TestOrder")
                        journal.Priority = 900;
                    else if (journal.RepoName == "Report")
                        journal.Priority = 905;
                    else
                        journal.Priority = 800;

                    journals.Add(journal);
                }
            }

            // Archiving happens only after every row has been read, so the table is not changed
            // while it is being enumerated.
            foreach (var journalKey in toArchive)
            {
                SetArchiveJournalRecord(journalKey);
            }

            return journals;
        }

        /// <summary>
        /// Folders are translated to the test order they belong to.
        /// </summary>
        /// <param name="journal"></param>
        private void ConvertJournalToCore(JournalIndex journal)
        {
            if (journal.ItemLocation == "FOLDERS")
            {
                // A blank reply means the folder has no test order. The empty RepoName then sends
                // the row to the archive list.
                var uniqueId = Convert.ToString(RunScript("GetTestOrderUniqueIdForFolder", new object[] { journal.ItemKey }));
                if (string.IsNullOrEmpty(uniqueId))
                {
                    journal.RepoName = "";
                }
                else
                {
                    journal.RepoName = "TestOrder";
                    journal.ItemKey = uniqueId;
                    journal.ItemLocation = "CENTRALRECEIVING";
                }
            }
            else if (journal.ItemLocation == "FOLDERSCONTACTSEXT")
            {
                var uniqueId = Convert.ToString(RunScript("GetTestOrderUniqueIdForContactFolder", new object[] { journal.ItemKey }));
                if (string.IsNullOrEmpty(uniqueId))
                {
                    journal.RepoName = "";
                }
                else
                {
                    journal.RepoName = "TestOrder";
                    journal.ItemKey = uniqueId;
                    journal.ItemLocation = "CENTRALRECEIVING";
                }
            }
        }

        public void SetProcessingJournalRecord(string journalKey)
        {
            RunScript("ProcessingSyncRecord", new object[] { journalKey });
        }

        public void SetArchiveJournalRecord(string journalKey)
        {
            RunScript("ArchiveSyncRecord", new object[] { journalKey });
        }

        public void CleanUpSyncTable()
        {
            RunScript("CleanSyncTable", new object[] { });
        }

        /// <summary>
        /// Submits a new sample to StarLims.
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public MessageResponse SubmitNewOrder(Dictionary<string, object> info)
        {
            var values = new List<object> { JObject.FromObject(info).ToString() };

            var result = RunScript("SubmitSample", values.ToArray());
            var response = new MessageResponse();
            response.IsGood = Convert.ToBoolean(((object[])result)[0]);
            response.Message = ((object[])result)[1].ToString();
            return response;
        }

        /// <summary>
        /// Returns the report for the document id or an empty string
        /// when it cannot be retrieved.
        /// </summary>
        /// <param name="starDocId"></param>
        /// <returns></returns>
        public string GetReport(string starDocId)
        {
            try
            {
                var result = RunScript("GetReport", new object[] { starDocId });
                return result.ToString();
            }
            catch
            {
                return string.Empty;
            }
        }

        public DataTable GetUserInfo(string userName)
        {
            var result = RunScript("GetUserInfo", new object[] { userName });
            //Deserialize the result of the run script.
            var dataSet = ConvertXMLToDataSet(result.ToString());
            return dataSet.Tables[0];
        }

        /// <summary>
        /// Runs the action and retries it three times
        /// when the connection fails.
        /// </summary>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="action"></param>
        /// <returns></returns>
        protected virtual TResult Retry<TResult>(Func<TResult> action)
        {
            // Retries only when the innermost exception, or the direct inner exception, is exactly
            // one of the listed types; subclasses do not match. Matching calls are tried up to
            // four times with 3 seconds between tries, so a failing call waits 9 seconds in all on
            // top of the time each attempt takes. Any other exception is thrown at once.
            return Policy
                .Handle<Exception>(ex =>
                    ex.GetBaseException().GetType() == typeof(InvalidOperationException)
                    || ex.GetBaseException().GetType() == typeof(HttpRequestException)
                    || ex.InnerException?.GetType() == typeof(InvalidOperationException)
                    || ex.InnerException?.GetType() == typeof(System.Net.Sockets.SocketException)
                    || ex.InnerException?.GetType() == typeof(HttpRequestException))
                .WaitAndRetry(new[]
                {
                    TimeSpan.FromSeconds(3),
                    TimeSpan.FromSeconds(3),
                    TimeSpan.FromSeconds(3)
                })
                .Execute(action);
        }

        /// <summary>
        /// Returns the innermost exception of the chain.
        /// </summary>
        internal Exception HandleException(Exception ex)
        {
            var baseException = ex.GetBaseException();
            while (baseException.InnerException != null)
            {
                baseException = baseException.GetBaseException();
            }
            return baseException;
        }

        #region RunScript
        /// <summary>
        /// Handels the communications for all
        /// requests that involve the .NET Transmigration
        /// v2.0 and greater. - http://www.starlims.com/webservices/
        /// Returns the response of the script.
        /// </summary>
        /// <param name="scriptName"></param>
        /// <param name="parametrs"></param>
        /// <param name="onlineCheck"></param>
        /// <returns></returns>
        public virtual object RunScript(string scriptName, object[] parametrs, bool onlineCheck = false)
        {
            StarLimsLastAction last = new StarLimsLastAction();
            try
            {
                // Each attempt opens a new client but shares the static cookie jar, so the login
                // made for the first call in the process carries over to later calls and retries.
                var result = Retry(() =>
                {
                    using (var session = GetSession())
                    {
                        // The timeout is in milliseconds: 5 * 60 * 1000 = 300000, or five minutes
                        // per attempt. With retries, one failing script can take about 20 minutes
                        // before the error surfaces.
                        session.Timeout = 5 * 60 * 1000;//300 seconds
                        if (parametrs == null) parametrs = new object[] { };
                        //if the login was successful then we should be able to use the web services that Star provided.

                        last.ActionName = $"{LibraryName}.{scriptName}";
                        last.ParametersPassedIn = parametrs;
                        last.UserName = UserName;
                        last.UserPass = UserPass;

                        var rtn = session.RunActionDirect($"{LibraryName}.{scriptName}", parametrs, UserName, UserPass);

                        last.Response = rtn;
                        // The log file is written only after a successful reply. A failed attempt
                        // is logged once, in the catch block, after all retries are used up.
                        last.Save();
                        return rtn;
                    }

                });
                return result;
            }
            catch (Exception ex)
            {
                last.IsError = true;
                last.Response = ex.ToString();
                last.Save();

                // IsOnline itself calls RunScript with onlineCheck set, so this check cannot
                // recurse. When the online check also fails, the original error is wrapped in
                // ClientOfflineException; otherwise the original exception is rethrown unchanged.
                if (!onlineCheck)
                    if (!IsOnline().IsGood) throw new ClientOfflineException($"Client [{Common.ClientId}] is reported OFFLINE! Error: {ex.Message}", ex);

                throw;
            }
        }

        public DataTable GetDataTableScript(string scriptThatReturnsDataTable, List<object> @params = null)
        {

            //These are the parameters that we will pass.
            if (@params == null)
                @params = new List<object>();

            var result = RunScript(scriptThatReturnsDataTable, @params.ToArray());
            // An empty reply gives an empty table. So does a reply whose text starts with
            // "System.Object", which is how an object array prints through ToString().
            if (string.IsNullOrEmpty(result.ToString()))
                return new DataTable();
            else if (result.ToString().StartsWith("System.Object"))
            {
                return new DataTable();
            }
            //Deserialize the result of the run script.
            var dataSet = ConvertXMLToDataSet(result.ToString());
            return dataSet.Tables[0];
        }

        /// <summary>
        /// StarLims wants all parameters separated by two arrays.
        /// One with names and one with the values in order.
        /// This does that process.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private object[] ConvertToSLParameters(Dictionary<string, object> item)
        {
            var fields = new List<string>();
            var values = new List<object>();

            foreach (KeyValuePair<string, object> pair in item)
            {

                // Null values are still sent, as "". Values that print as empty are dropped,
                // except for keys that begin with "Garnonor" in exactly that case.
                if (pair.Value != null)
                {
                    if (!string.IsNullOrEmpty(pair.Value.ToStringFromObject()))
                    {
                        // Only the first letter of the key is upper-cased. For example,
                        // "patientId" becomes "PatientId". An empty key throws on First().
                        var field = pair.Key.First().ToString().ToUpper() + pair.Key.Substring(1);
                        fields.Add(field);
                        values.Add(pair.Value);
                    }
                    else
                    {
                        //This would only happen with something "weird" like the 
                        //garnonorOrderType or garnonor(anything) which cannot hold an empty value
                        //so we need to send these anyways.
                        if (pair.Key.StartsWith("Garnonor"))
                        {
                            var field = pair.Key.First().ToString().ToUpper() + pair.Key.Substring(1);
                            fields.Add(field);
                            values.Add(pair.Value);
                        }
                    }
                }
                else
                {
                    var field = pair.Key.First().ToString().ToUpper() + pair.Key.Substring(1);
                    fields.Add(field);
                    values.Add("");
                }
            }

            // The result is a two-element array: the field names, then the values, with both lists
            // in the same order.
            return new[] { fields.ToArray(), values.ToArray() };
        }

        #endregion

        /// <summary>
        /// Returns the SQL text as it is.
        /// </summary>
        /// <param name="sqlText"></param>
        /// <returns></returns>
        private string FormatSQLText(string sqlText)
        {

            return sqlText;
        }

        /// <summary>
        /// Retrieves a text item from an embedded resource on this object.
        /// </summary>
        /// <param name="textID"></param>
        /// <returns></returns>
        public string GetResourceText(string textID)
        {
            try
            {


                // The resource comes from the assembly that called this method, not necessarily
                // this one. The first resource name containing ".textID" wins. If none matches,
                // "AssemblyName.textID" is tried; for example, "Foo" and "Query.sql" give
                // "Foo.Query.sql".
                Assembly CA = Assembly.GetCallingAssembly();
                string CAN = CA.FullName.Split(',')[0];
                string[] RN = CA.GetManifestResourceNames();
                string assm = $"{CAN}.{textID}";
                foreach (var item in RN)
                {
                    if (!item.Contains($".{textID}"))
                    {
                        continue;
                    }
                    assm = item;
                    break;
                }

                Stream st = CA.GetManifestResourceStream(assm);

                StreamReader SR = new StreamReader(st);
                string contents = SR.ReadToEnd();
                SR.Close();
                SR = null;
                return contents;
            }
            catch (Exception ex)
            {
                // A resource that is not found ends up here, wrapped with the textID it was
                // looking for.
                throw new Exception(
                    "Error Occured in <Garnonor.SyncSide.GetResourceText> " +
                    $" - trying to locate the resource ({textID})  :::{ex.ToString()}");
            }
        }

        private Dictionary<string, string> GetAlias(ref string sql)
        {
            // Each bracketed token that contains "___" is replaced in sql by field0, field1, and
            // so on, in order of appearance. The map goes from the new name to the token without
            // brackets. For example, "[a___b]" becomes "field0", and the map holds "field0" ->
            // "a___b".
            string pattern = @"(\[\S*\])";
            Regex rNEW = new Regex(pattern);
            MatchCollection matches = rNEW.Matches(sql);
            Dictionary<string, string> aliases = new Dictionary<string, string>();
            int index = 0;
            foreach (Match match in matches)
            {
                if (match.Success)
                {
                    if (match.Value.Contains("___"))
                    {
                        var alias = match.Value.Replace("[", "").Replace("]", "");
                        var newText = $"field{index++}";

                        if (!aliases.ContainsValue(alias.ToLower()))
                        {
                            aliases.Add(newText.ToLower(), alias);
                        }
                        sql = sql.Replace(match.Value, newText);
                    }
                }
            }
            return aliases;
        }

        public DataSet ConvertXMLToDataSet(string xmlData)
        {
            StringReader theReader = null;
            XmlTextReader reader = null;
            DataSet result = new DataSet();

            // The DataSet schema is inferred from the XML. An empty string fails to parse and
            // throws.
            using (theReader = new StringReader(xmlData))
            {
                reader = new XmlTextReader(theReader);
                result.ReadXml(reader);
            }
            return result;
        }

        /// <summary>
        /// This is a temporary function that returns
        /// an object model based on the parameter passed.
        /// In the future it should be changed as this is not
        /// scalable.
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private string ConvertTableToRepoName(string tableName)
        {
            switch (tableName.ToUpper())
            {
                case "CENTRALRECEIVING": return "TestOrder";
                case "PATIENTS": return "Patient";
                case "CONDITIONTESTTRIGGERS": return "Test";
                case "RASCLIENTCONTACTSEXT": return "Contact";
                case "RASCLIENTS": return "Facility";
                case "RR_REPORT_DELIVERY_QUEUE": return "Report";
                case "TESTGROUPNAMES": return "Test";
                case "FOLDERS": return " TestOrder";
                default: return "";
            }

        }


        /// <summary>
        /// This is one log record per script call. It is written as JSON to the "Last" folder under
        /// Common.AppPath.
        /// </summary>
        public class StarLimsLastAction
        {
            public string ActionName { get; set; }
            public string UserName { get; set; }

            /// <summary>
            /// Kept out of the JSON, so the password is not written to the log files.
            /// </summary>
            [JsonIgnore]
            public string UserPass { get; set; }

            public string FileName
            {
                get
                {

                    var debug = Path.Combine(Common.AppPath, @"Last");
                    if (!Directory.Exists(debug))
                        Directory.CreateDirectory(debug);

                    // Error files get a new GUID in their names and so accumulate. Success files
                    // are named only after the action, so each call overwrites the last result of
                    // the same script.
                    if (IsError)
                        return Path.Combine(debug, Guid.NewGuid().ToString() + $@"-ToStarLims.RunScript-{ActionName}.Error");
                    else
                        return Path.Combine(debug, $@"ToStarLims.RunScript-{ActionName}.Last");
                }
            }
            /// <summary>
            /// Set when the record is created, just before the call is made, not when it is saved.
            /// </summary>
            public DateTime Stamp { get; set; } = DateTime.Now;
            public object ParametersPassedIn { get; set; }
            public bool IsError { get; set; } = false;
            public object Response { get; set; }

            public void Save()
            {
                JSON.DumpToFile(FileName, this);
            }
        }

        private void Test()
        {
            string original = "AADLJF";
            byte[] toEncodeAsBytes = ASCIIEncoding.UTF8.GetBytes(original);
            byte[] plainTextBytes = Convert.FromBase64String(original);
        }
    }
}
