/*
 * Runs the inside side against the lab server that SideTest starts in process, so each test passes
 * withLab to Start. Writes go through ClientAccess and are checked through the matching lookups.
 * The sync table tests use a second StarLimsDataAccess built from the same settings. Keys carry a
 * new Guid so that records left in the shared server by earlier tests do not collide.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CORE.Exceptions;
using CORE.Synchronizing;
using Xunit;

namespace Norneno.SyncSide.Tests
{
    /// <summary>
    /// The inside side against the StarLIMS stand-in of stubs/Servers.
    /// </summary>
    public class StarLimsTests : SideTest
    {
        /// <summary>
        /// Builds a dictionary with recordType set, then adds the arguments as key and value pairs,
        /// so Record("X", "key", "K") gives recordType X and key K. The argument count must be
        /// even, and a later pair overrides an earlier key, recordType included.
        /// </summary>
        private static Dictionary<string, object> Record(string recordType, params string[] keysAndValues)
        {
            var record = new Dictionary<string, object> { { "recordType", recordType } };
            for (var i = 0; i < keysAndValues.Length; i += 2)
                record[keysAndValues[i]] = keysAndValues[i + 1];
            return record;
        }

        [Fact]
        public void ModifiedRecordsAreReadBackByTheLookups()
        {
            Start(isExternal: false, withLab: true);
            var access = new ClientAccess();
            // The facility id is a fresh Guid, so the single-contact assertion sees only this
            // test's contact.
            var facility = Guid.NewGuid().ToString();
            var patient = Record("PnP.PatientInfo", "key", "P-" + facility, "lastName", "Doe", "sex", "F");
            var contact = Record("PnP.Contact", "key", "C-" + facility, "rasClientId", facility);

            Assert.True(access.ModifyRecords("Patient", patient, patient).IsGood);
            Assert.True(access.ModifyRecords("Contacts", contact, contact).IsGood);

            Assert.Equal("Doe", access.GetPatientInfo("P-" + facility)["lastName"]);
            Assert.Equal("C-" + facility, access.GetContactsForFacility(facility, 1).Rows.Cast<System.Data.DataRow>().Single()["key"]);
            // An unknown patient gives null, while an unknown facility gives an empty table rather
            // than null.
            Assert.Null(access.GetPatientInfo("no such patient"));
            Assert.Empty(access.GetContactsForFacility("no such facility", 1).Rows);
        }

        [Fact]
        public void NewOrderIsFoundByGetTestOrder()
        {
            Start(isExternal: false, withLab: true);
            var access = new ClientAccess();
            var key = "TO-" + Guid.NewGuid();
            // The order must not exist before submission, so the final lookup proves
            // SubmitNewOrder created it.
            Assert.Null(access.GetTestOrder(key));

            var order = Record("PnP.TestOrderInfo", "key", key);
            Assert.True(access.SubmitNewOrder(order, order).IsGood);

            Assert.Equal(key, access.GetTestOrder(key)["key"]);
        }

        [Fact]
        public void LabIsOnlineAndHotStampsGrow()
        {
            Start(isExternal: false, withLab: true);
            var access = new ClientAccess();
            Assert.True(access.IsOnline().IsGood);
            // The hot stamp is numeric here. One patient write must raise it by exactly one, so 41
            // before gives 42 after.
            var before = Convert.ToInt64(access.GetNextHotStamp());

            var patient = Record("Patient", "key", "P-" + Guid.NewGuid());
            access.ModifyRecords("Patient", patient, patient);

            Assert.Equal(before + 1, Convert.ToInt64(access.GetNextHotStamp()));
            // GetUpdatesFor with the earlier stamp must return the new patient among its rows.
            Assert.Contains(access.GetUpdatesFor("PATIENTS", "key", before, 1).Rows.Cast<System.Data.DataRow>(),
                row => (string)row["key"] == (string)patient["key"]);
        }

        [Fact]
        public void SyncTableBecomesJournalsUntilArchived()
        {
            Start(isExternal: false, withLab: true);
            var access = new ClientAccess();
            var lab = new StarLimsDataAccess(Settings.ConnectionString, Settings.User, Settings.Pass);
            // Archives whatever earlier tests left in the shared sync table, so only this test's
            // two records come back.
            foreach (var journal in lab.GetNextJournals())
                lab.SetArchiveJournalRecord(journal.JournalRecordKey);
            var patient = Record("Patient", "key", "P-" + Guid.NewGuid());
            var order = Record("TestOrder", "key", "TO-" + Guid.NewGuid());
            access.ModifyRecords("Patient", patient, patient);
            access.SubmitNewOrder(order, order);

            var journals = lab.GetNextJournals();

            // The patient comes back at priority 800 and the order at 900, in that order.
            Assert.Equal(new[] { $"Patient {patient["key"]} 800", $"TestOrder {order["key"]} 900" },
                journals.Select(j => $"{j.RepoName} {j.ItemKey} {j.Priority}"));
            // Marking the first journal as processing and then archiving all of them must leave no
            // journals after CleanUpSyncTable.
            lab.SetProcessingJournalRecord(journals[0].JournalRecordKey);
            journals.ForEach(j => lab.SetArchiveJournalRecord(j.JournalRecordKey));
            lab.CleanUpSyncTable();
            Assert.Empty(lab.GetNextJournals());
        }

        [Fact]
        public void ReportsUsersAndLabPersonalAreReached()
        {
            Start(isExternal: false, withLab: true);
            var access = new ClientAccess();
            var report = Record("Report", "key", "DOC-" + Guid.NewGuid(), "text", "All clear");
            access.ModifyRecords("Report", report, report);
            var lab = new StarLimsDataAccess(Settings.ConnectionString, Settings.User, Settings.Pass);

            Assert.Contains("All clear", access.GetReport((string)report["key"]));
            Assert.Equal(LabUser, lab.GetUserInfo(LabUser).Rows[0]["UserName"]);

            // The test reads InformLabPersonal.json from AppPath. The message must be there, while
            // the CurrentJournal property must not.
            access.InformLabPersonal(new SynchronizeProcessInfo { Message = "Order failed", CurrentJournal = new JournalRecord() });
            var sent = File.ReadAllText(Path.Combine(Common.AppPath, "InformLabPersonal.json"));
            Assert.Contains("Order failed", sent);
            Assert.DoesNotContain("CurrentJournal", sent);
        }

        [Fact]
        public void RefusedPasswordEndsInClientOffline()
        {
            Start(isExternal: false, withLab: true);
            var lab = new StarLimsDataAccess(Settings.ConnectionString, Settings.User, "wrong");

            // With a wrong password, IsOnline is not good and a script call throws
            // ClientOfflineException.
            Assert.False(lab.IsOnline().IsGood);
            Assert.Throws<ClientOfflineException>(() => lab.GetDataTableScript("GetPatientInfo", new List<object> { "P-1" }));
        }
    }
}
