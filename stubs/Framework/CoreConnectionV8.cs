// Stand-in for the maker's client of the Core server (CORE.Support.CoreConnectionV8), which no
// registry serves and whose server can't be had: Core is a local folder, named by Setup, holding
// keys.json (the encryption keys) and Journals/ (one JournalRecord JSON file a journal).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using CORE.Encryption;
using CORE.Synchronizing;
using LWP.Business;

namespace CORE.Support
{
    public class CoreConnectionV8
    {
        private string _coreFolder;

        private string JournalFolder => Directory.CreateDirectory(Path.Combine(_coreFolder, "Journals")).FullName;

        public virtual void Setup(string coreApiLocation, string userName, string password, bool useOldLogin = false,
            bool useHandlerJson = false)
        {
            _coreFolder = Directory.CreateDirectory(coreApiLocation).FullName;
        }

        /// <summary>
        /// The client's IV and key, each Base64 and then TK5 text; made once, at random, when
        /// keys.json is missing.
        /// </summary>
        public Dictionary<string, string> GetEncryptionKeys()
        {
            var keysFile = Path.Combine(_coreFolder, "keys.json");
            if (!File.Exists(keysFile))
            {
                using (var aes = Aes.Create())
                {
                    JSON.DumpToFile(keysFile, new Dictionary<string, string>
                    {
                        { "iv", TK5Cryptography.EncodeString(Convert.ToBase64String(aes.IV)) },
                        { "encKey", TK5Cryptography.EncodeString(Convert.ToBase64String(aes.Key)) }
                    });
                }
            }

            return JSON.LoadFromFile<Dictionary<string, string>>(keysFile);
        }

        public virtual List<JournalRecord> GetServiceJournals(int maxNumberToGet = 250)
        {
            var journals = new List<JournalRecord>();
            foreach (var file in Directory.GetFiles(JournalFolder, "*.json").OrderBy(f => f).Take(maxNumberToGet))
            {
                var journal = JSON.LoadFromFile<JournalRecord>(file);
                journal.JournalRecordKey = file;
                journal.JournalFilePath = file;
                journals.Add(journal);
            }

            return journals;
        }

        public virtual bool ArchiveJournal(string serviceJournalKey)
        {
            File.Delete(serviceJournalKey);
            return true;
        }

        public virtual void TellCoreToCleanUp()
        {
        }
    }
}
