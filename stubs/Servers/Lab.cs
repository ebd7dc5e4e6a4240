// Part of the StarLIMS stand-in (see Program.cs): the lab's records, its sync table, and the
// iConnect scripts answered from them.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StarLimsServer
{
    public class Lab
    {
        private const int PageSize = 100;

        /// <summary>The lab table that holds each repo's records, as the sync table names it.</summary>
        private static readonly Dictionary<string, string> Tables = new Dictionary<string, string>
        {
            { "Patient", "PATIENTS" }, { "TestOrder", "CENTRALRECEIVING" }, { "Contact", "RASCLIENTCONTACTSEXT" },
            { "Facility", "RASCLIENTS" }, { "Test", "TESTGROUPNAMES" }, { "Report", "RR_REPORT_DELIVERY_QUEUE" }
        };

        /// <summary>
        /// Lookup scripts: the repo they read, and how. Key: the record whose key is the first
        /// parameter. For: the records with a field equal to the first parameter. All: every record.
        /// Updates: the records changed at or after a hot stamp. An int parameter is a page number (from 1).
        /// </summary>
        private static readonly Dictionary<string, (string Repo, string How)> Lookups =
            new Dictionary<string, (string Repo, string How)>
            {
                { "GetFacility", ("Facility", "Key") }, { "GetActiveFacilities", ("Facility", "All") },
                { "GetTestsForOrder", ("Test", "For") }, { "GetTestInfo", ("Test", "Key") },
                { "GetAllTests", ("Test", "All") }, { "GetUpdatesForTest", ("Test", "Updates") },
                { "GetContactInfo", ("Contact", "Key") }, { "GetContactsForFacility", ("Contact", "For") },
                { "GetContactsForTestOrder", ("Contact", "For") }, { "GetPatientsForFacility", ("Patient", "For") },
                { "GetPatientInsurance", ("PatientInsurance", "For") }, { "GetPatientInfo", ("Patient", "Key") },
                { "GetTestsForTestOrder", ("Test", "For") }, { "GetTestOrdersForFacility", ("TestOrder", "For") },
                { "GetTestOrderInfo", ("TestOrder", "Key") }, { "GetReportInfo", ("Report", "Key") },
                { "GetReportsForTestOrder", ("Report", "For") }, { "GetStaticDataFor", ("StaticData", "For") },
                { "GetStaticDataInfo", ("StaticData", "Key") }, { "GetUpdateFor", (null, "Updates") }
            };

        private class Record
        {
            public string Repo;
            public JObject Data;
            public long Stamp;
        }

        private readonly string _user;
        private readonly Dictionary<string, Record> _records = new Dictionary<string, Record>(StringComparer.OrdinalIgnoreCase);
        private readonly DataTable _syncTable = new DataTable("SyncRecords");
        private long _stamp;

        public Lab(string user)
        {
            _user = user;
            _syncTable.Columns.Add("ORIGREC", typeof(long));
            _syncTable.Columns.Add("RECORD_ID");
            _syncTable.Columns.Add("TABLE_NAME");
            _syncTable.Columns.Add("STATUS");
        }

        public object Run(string script, object[] parameters)
        {
            var first = parameters.Length > 0 ? Convert.ToString(parameters[0]) : null;
            switch (script)
            {
                case "IsOnline": return true;
                case "GetNextHotStamp": return Xml(new[] { new JObject { ["HotStamp"] = _stamp + 1 } }, "NextHotStamp");
                case "ModifyRecords": return Save(first, Read(Convert.ToString(parameters[1])), false);
                case "SubmitSample": return Save("TestOrder", Read(first), true);
                case "InformLabPersonal":
                    Console.WriteLine("Lab personal informed: " + first);
                    return true;
                case "GetSyncRecords":
                    var pending = _syncTable.Clone();
                    foreach (var row in _syncTable.Select("STATUS <> 'Archived'", "ORIGREC"))
                        pending.ImportRow(row);
                    return pending.Rows.Count == 0 ? "" : Xml(pending);
                case "ProcessingSyncRecord": return SetStatus(first, "Processing");
                case "ArchiveSyncRecord": return SetStatus(first, "Archived");
                case "CleanSyncTable":
                    foreach (var row in _syncTable.Select("STATUS = 'Archived'"))
                        _syncTable.Rows.Remove(row);
                    return true;
                case "GetTestOrderUniqueIdForFolder":
                case "GetTestOrderUniqueIdForContactFolder":
                    return Find("TestOrder").FirstOrDefault(r => (string)r.Data["folderNo"] == first)?.Data["key"]
                        .ToString() ?? "";
                case "GetReport":
                    return Find("Report").FirstOrDefault(r => (string)r.Data["key"] == first)?.Data.ToString() ?? "";
                case "GetUserInfo":
                    return first == _user ? Xml(new[] { new JObject { ["UserName"] = _user } }, "Users") : "";
            }

            if (!Lookups.TryGetValue(script, out var lookup))
                throw new InvalidOperationException($"The script iConnect.{script} does not exist.");

            var repo = lookup.Repo;
            var records = Find(repo);
            if (lookup.How == "Updates")
            {
                var model = Read(first);
                repo = repo ?? Tables.FirstOrDefault(t => t.Value == (string)model["tableName"]).Key ?? (string)model["tableName"];
                var hotStamp = (long?)model["hotStamp"] ?? 0;
                records = Find(repo).Where(r => r.Stamp >= hotStamp);
                parameters = new object[] { (int?)model["page"] ?? 1 };
            }
            else if (lookup.How == "Key")
                records = records.Where(r => (string)r.Data["key"] == first);
            else if (lookup.How == "For")
                records = records.Where(r => r.Data.Properties().Any(p => p.Value.Type != JTokenType.Object &&
                                                                             p.Value.ToString() == first));

            var page = parameters.OfType<int>().Select(p => Math.Max(p, 1)).FirstOrDefault();
            if (page > 0)
                records = records.Skip((page - 1) * PageSize).Take(PageSize);

            return Xml(records.Select(r => r.Data).ToList(), repo);
        }

        private IEnumerable<Record> Find(string repo)
        {
            return _records.Values.Where(r => r.Repo == repo).OrderBy(r => r.Stamp);
        }

        private static JObject Read(string json)
        {
            return JObject.Load(new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None });
        }

        /// <summary>
        /// Keeps the record under its repo and key with a new change stamp, and adds a sync-table
        /// row for it. A new sample gets a folder, and its row names the folder.
        /// </summary>
        private object[] Save(string repo, JObject data, bool isSample)
        {
            var key = (string)data["key"];
            if (string.IsNullOrEmpty(key))
                return new object[] { false, $"The {repo} record has no key." };

            if (isSample && data["folderNo"] == null)
                data["folderNo"] = "F" + (_stamp + 1).ToString("D6");
            _records[repo + "|" + key] = new Record { Repo = repo, Data = data, Stamp = ++_stamp };
            Tables.TryGetValue(repo, out var table);
            _syncTable.Rows.Add(_stamp, isSample ? (string)data["folderNo"] : key, isSample ? "FOLDERS" : table ?? repo, "New");
            Console.WriteLine($"{repo} {key} saved.");
            return new object[] { true, $"{repo} {key} saved." };
        }

        private bool SetStatus(string origrec, string status)
        {
            var rows = _syncTable.Select("ORIGREC = " + long.Parse(origrec));
            foreach (var row in rows)
                row["STATUS"] = status;
            return rows.Length > 0;
        }

        private static string Xml(IList<JObject> records, string tableName)
        {
            if (records.Count == 0)
                return "";

            var table = new DataTable(tableName);
            foreach (var name in records.SelectMany(r => r.Properties()).Select(p => p.Name).Distinct())
                table.Columns.Add(name);
            foreach (var record in records)
            {
                var row = table.NewRow();
                foreach (var property in record.Properties().Where(p => p.Value.Type != JTokenType.Null))
                    row[property.Name] = property.Value.Type == JTokenType.String
                        ? (string)property.Value
                        : property.Value.ToString(Formatting.None);
                table.Rows.Add(row);
            }

            return Xml(table);
        }

        private static string Xml(DataTable table)
        {
            var dataSet = new DataSet();
            dataSet.Tables.Add(table);
            var writer = new StringWriter();
            dataSet.WriteXml(writer);
            return writer.ToString();
        }
    }
}
