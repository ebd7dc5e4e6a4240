/*
 * Replaces the core connection's journal source with the local inbox. The encrypted .ETOR files
 * that ClientAccess downloads are decrypted into temporary .json files and read as journal
 * records. Archiving a journal deletes its encrypted file, and cleanup deletes the decrypted
 * copies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CORE.Encryption;
using CORE.Support;
using CORE.Synchronizing;
using LWP.Business;
using Newtonsoft.Json.Linq;

namespace Norneno.SyncSide
{
    public class NornenoCoreConnector : CoreConnectionV8
    {
        private AppSettings Settings { get; set; }

        public NornenoCoreConnector()
        {
        }

        public override void Setup(string coreApiLocation, string userName, string password, bool useOldLogin = false,
            bool useHandlerJson = false)
        {
            base.Setup(coreApiLocation, userName, password, useOldLogin, useHandlerJson);
            Settings = Common.Settings;
        }

        /// <summary>
        /// Every .ETOR file in the inbox is read on each call. Each record keeps the encrypted path
        /// as its key for ArchiveJournal and the decrypted path as JournalFilePath, and its
        /// RepoItem is cleared. One unreadable file throws and ends the whole call.
        /// </summary>
        public override List<JournalRecord> GetServiceJournals(int maxNumberToGet = 250)
        {
            var results = new List<JournalRecord>();
            var files = Directory.EnumerateFiles(Common.InboxLocation, "*.ETOR");
            foreach (var fileLocation in files)
            {
                var bytes = File.ReadAllBytes(fileLocation);
                var decryptedFilePath = DecryptFile(bytes);
                var journal = JSON.LoadFromFile<JournalRecord>(decryptedFilePath);
                journal.JournalFilePath = decryptedFilePath;
                journal.JournalRecordKey = fileLocation;
                journal.RepoItem = null;
                results.Add(journal);
            }

            return results;
        }

        /// <summary>
        /// Returns false instead of throwing when the delete fails, which leaves the file to be
        /// read again on the next call.
        /// </summary>
        public override bool ArchiveJournal(string serviceJournalKey)
        {
            try
            {
                File.Delete(serviceJournalKey);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override void TellCoreToCleanUp()
        {
            base.TellCoreToCleanUp();

            int x;
            var files = Directory.GetFiles(Common.InboxLocation, "*.json");
            // Each failed delete, such as a file that is still open, is ignored, so the remaining
            // files are still tried.
            for (x = 0; x < files.Length; x++)
            {
                try
                {
                    File.Delete(files[x]);
                }
                catch
                {
                }
            }
        }

        private String DecryptFile(byte[] bytes)
        {
            // Each call writes a new GUID-named .json file in the inbox, so decrypted copies build
            // up until TellCoreToCleanUp removes them.
            var workFile = Path.Combine(Common.InboxLocation, Guid.NewGuid().ToString() + ".json");
            var keys = Common.EncryptionKeys;
            var clientIV = TK5Cryptography.DecodeString(keys["iv"]);
            var clientEncKey = TK5Cryptography.DecodeString(keys["encKey"]);
            var iv = Convert.FromBase64String(clientIV);
            var key = Convert.FromBase64String(clientEncKey);

            AESHMAC512.SaveDecryptedFile(workFile, bytes, iv, key);
            return workFile;
        }
    }
}
