/*
 * Follows journal records across the two sides and through the lab's sync table. The first test
 * writes changes on the outside side into encrypted .ETOR outbox files and moves them by hand into
 * the inbox. It then reads them back as journals on the inside side, archives them and cleans up.
 * The second test feeds a scripted sync table to GetNextJournals through a StarLimsDataAccess
 * subclass and checks which rows become journals and which are archived.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CORE.Synchronizing;
using LWP.Business;
using Xunit;

namespace Norneno.SyncSide.Tests
{
    public class JournalTests : SideTest
    {
        [Fact]
        public void OutsideChangesAreEncryptedIntoTheOutboxAndReadBackOnTheInsideSide()
        {
            Start(isExternal: true);
            var access = new ClientAccess();
            var patient = new Dictionary<string, object> { { "key", "P-1" }, { "lastName", "Doe" } };
            var order = new Dictionary<string, object> { { "key", "TO-1" }, { "recordType", "" } };
            Assert.True(access.ModifyRecords("Patient", patient, patient).IsGood);
            Assert.True(access.SubmitNewOrder(order, order).IsGood);

            var outbox = Directory.GetFiles(Common.OutboxLocation, "*.ETOR");
            Assert.Equal(2, outbox.Length);
            // The patient's last name must not appear in the text of any outbox file, which shows
            // the files do not hold the record as readable JSON.
            Assert.DoesNotContain("Doe", string.Concat(outbox.Select(File.ReadAllText)));

            // What MOVEit does between the two sides.
            foreach (var file in outbox)
                File.Move(file, Path.Combine(Common.InboxLocation, Path.GetFileName(file)));
            // The inside connector is built only after IsExternal is false, so it sets up as the
            // inside side over the same CoreFolder that Start used.
            Settings.IsExternal = false;
            var core = new NornenoCoreConnector();
            core.Setup(CoreFolder, "", "");

            var journals = core.GetServiceJournals();
            var records = journals.Select(j => JSON.LoadFromFile<JournalRecord>(j.JournalFilePath)).ToList();
            var patientRecord = records.Single(r => r.RepoName == "Patient");
            Assert.Equal("P-1", patientRecord.CoreKey);
            Assert.Equal("Doe", (string)patientRecord.RepoItem["lastName"]);
            // The order was sent with an empty recordType and the patient with none. On the
            // inside, each comes back with its repository name, Patient or TestOrder.
            Assert.Equal("Patient", (string)patientRecord.RepoItem["recordType"]);
            Assert.Equal("TestOrder", (string)records.Single(r => r.CoreKey == "TO-1").RepoItem["recordType"]);

            // Archiving each journal must remove every .ETOR file from the inbox. Only
            // TellCoreToCleanUp then removes all remaining files there.
            Assert.All(journals, j => Assert.True(core.ArchiveJournal(j.JournalRecordKey)));
            Assert.Empty(Directory.GetFiles(Common.InboxLocation, "*.ETOR"));
            core.TellCoreToCleanUp();
            Assert.Empty(Directory.GetFiles(Common.InboxLocation));
        }

        [Fact]
        public void LabChangesBecomeJournalsAndUnmappedRowsAreArchived()
        {
            Start(isExternal: false);
            var lab = new ScriptedLab();

            var journals = lab.GetNextJournals()
                .Select(j => $"{j.JournalRecordKey} {j.RepoName} {j.ItemKey} {j.ItemLocation} {j.Priority}");

            // Traced from the script: row 1 (PATIENTS) becomes Patient at 800, row 2 (folder F-1)
            // resolves to TO-1 at 900, and row 4 (a contacts folder) resolves to TO-2. Row 5 (the
            // report queue) becomes Report at 905. Row 3 (folder F-2) gets an empty id, and row 6
            // (AUDITTRAIL) has no mapping, so both are archived.
            Assert.Equal(new[]
            {
                "1 Patient P-1 PATIENTS 800", "2 TestOrder TO-1 CENTRALRECEIVING 900",
                "4 TestOrder TO-2 CENTRALRECEIVING 900", "5 Report R-1 RR_REPORT_DELIVERY_QUEUE 905"
            }, journals);
            // Archived holds ORIGREC values as strings, in the order ArchiveSyncRecord was called.
            Assert.Equal(new[] { "3", "6" }, lab.Archived);
        }

        /// <summary>
        /// Answers the scripts that GetNextJournals runs from a fixed sync table.
        /// </summary>
        private class ScriptedLab : StarLimsDataAccess
        {
            /// <summary>
            /// Collects the first parameter of every ArchiveSyncRecord call.
            /// </summary>
            public readonly List<string> Archived = new List<string>();

            public ScriptedLab() : base("http://localhost/unused", "user", "pass")
            {
            }

            /// <summary>
            /// Any script name not handled here throws, so the test fails if GetNextJournals runs a
            /// script this table does not answer.
            /// </summary>
            public override object RunScript(string scriptName, object[] parametrs, bool onlineCheck = false)
            {
                switch (scriptName)
                {
                    case "GetSyncRecords":
                        return "<NewDataSet>" + Row(1, "P-1", "PATIENTS") + Row(2, "F-1", "FOLDERS") +
                               Row(3, "F-2", "FOLDERS") + Row(4, "C-1", "FOLDERSCONTACTSEXT") +
                               Row(5, "R-1", "RR_REPORT_DELIVERY_QUEUE") + Row(6, "X-1", "AUDITTRAIL") + "</NewDataSet>";
                    case "GetTestOrderUniqueIdForFolder":
                        // Only folder F-1 has an order; any other folder gets an empty string.
                        return Equals(parametrs[0], "F-1") ? "TO-1" : "";
                    case "GetTestOrderUniqueIdForContactFolder":
                        return "TO-2";
                    case "ArchiveSyncRecord":
                        Archived.Add((string)parametrs[0]);
                        return true;
                }

                throw new InvalidOperationException(scriptName);
            }

            /// <summary>
            /// Builds one Sync element of the dataset XML that GetSyncRecords returns.
            /// </summary>
            private static string Row(int origrec, string recordId, string tableName)
            {
                return $"<Sync><ORIGREC>{origrec}</ORIGREC><RECORD_ID>{recordId}</RECORD_ID><TABLE_NAME>{tableName}</TABLE_NAME></Sync>";
            }
        }
    }
}
