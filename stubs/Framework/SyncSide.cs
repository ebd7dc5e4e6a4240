// Stand-in for the sync-side host's contract (PnP.SyncSide), which the host program hands to its
// plug-ins and no registry serves: what the host calls on a plug-in, no more.
using System;
using System.Collections.Generic;
using System.Data;
using CORE.DataObjects;
using CORE.RequestAndResponses;
using CORE.Synchronizing;

namespace PnP.SyncSide
{
    /// <summary>
    /// What a plug-in offers the host for reading and changing the lab's records.
    /// </summary>
    public interface IClientAccess
    {
        TimeZoneInfo TimeZone { get; }
        string ModelKey { get; }
        bool MustHaveContact { get; }
        bool SyncAllPatients { get; }
        bool SendFullTestOrder { get; }
        bool TestOrderContainsPatient { get; }
        bool CanProcessRecord(DataRow row, object item);
        object GetNextHotStamp();
        void InformLabPersonal(SynchronizeProcessInfo info);
        void InformLabPersonal(string message);
        MessageResponse IsOnline();
        DataTable GetUpdatesFor(string tableName, string uniqueKeyField, object hotStamp, int pageNumber);
        void CleanUpIfNeeded();
        void SetArchiveJournalRecord(string journalKey);
        void SetProcessingJournalRecord(string journalKey);
        DataRow GetFacilityInfo(string uniqueKey);
        DataTable GetActiveFacilities(int pageNumber);
        DataTable GetTestsForOrder(string folderNo);
        DataRow GetTestInfo(string clientUniqueKey);
        DataTable GetAllTests(int pageNumber);
        DataTable GetUpdatesForTest(object hotStamp, int pageNumber);
        DataRow GetContactInfo(string clientUniqueKey);
        DataTable GetContactsForFacility(string rasClientID, int page);
        DataTable GetContactsForTestOrder(string folderNo);
        DataTable GetPatientsForFacility(string rasClientId, int pageNumber);
        DataTable GetPatientInsurance(string patientId);
        DataRow GetPatientInfo(string patientId);
        MessageResponse BeforeUpdateToTestOrder(string clientKey);
        DataTable GetTestsForTestOrder(string folderNo);
        DataTable GetTestOrdersForFacility(string rasClientId, int pageNumber);
        DataRow GetTestOrder(string clientUniqueKey);
        DataRow GetReportInfo(string clientUniqueKey);
        DataTable GetReportsForTestOrder(TestOrderInfo to);
        string GetReport(string starDoc);
        DataTable GetStaticDataFor(string category);
        DataRow GetStaticDataInfo(string clientUniqueKey);
        MessageResponse ModifyRecords(string repoName, Dictionary<string, object> slimModel,
            Dictionary<string, object> fullModel);
        MessageResponse SubmitNewOrder(Dictionary<string, object> SlimOrder, Dictionary<string, object> fullOrder);
    }

    /// <summary>
    /// The class the host creates from a plug-in. The host's own reading of lab changes is not
    /// rebuilt, so GetNextJournals has none.
    /// </summary>
    public abstract class DataSynchronizer
    {
        public abstract string SupportEmailAddress { get; }

        public abstract IClientAccess DataAccess { get; }

        protected ClientSynchronizerSetup SetupInfo { get; private set; }

        public virtual void Setup(ClientSynchronizerSetup setupInfo)
        {
            SetupInfo = setupInfo;
        }

        public virtual List<JournalIndex> GetNextJournals()
        {
            return new List<JournalIndex>();
        }
    }
}
