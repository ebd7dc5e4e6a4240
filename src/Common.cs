/*
 * Static shared state for the sync side: lazily loaded settings, a lazily created
 * StarLimsDataAccess and ClientAccess, encryption keys fetched once from Core, and the Inbox and
 * Outbox folders under AppPath/MoveIT/ClientId. DataSynchronizer.Setup assigns Core, Logger,
 * SyncSettings and ClientId. These must be set before EncryptionKeys or the folder paths are read.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CORE.Interfaces;
using CORE.Support;
using CORE.Synchronizing;
using LWP.Business;

namespace Norneno.SyncSide
{
    public class Common
    {
        private static AppSettings _settings;
        private const string SettingsFileName = "Norneno.Settings.Json";
        private static StarLimsDataAccess _dataAccess;
        private static PnP.SyncSide.IClientAccess _clientAccess;
        private static Dictionary<string, string> _encKeys;

        /// <summary>
        /// This instance is separate from the StarLimsDataAccess that ClientAccess builds for its
        /// own use.
        /// </summary>
        internal static StarLimsDataAccess DataAccess
        {
            get
            {
                if (_dataAccess == null)
                    _dataAccess = new StarLimsDataAccess(Settings.ConnectionString, Settings.User, Settings.Pass);
                return _dataAccess;
            }
        }

        public static PnP.SyncSide.IClientAccess ClientAccess
        {
            get
            {
                if (_clientAccess == null)
                    _clientAccess = new ClientAccess();
                return _clientAccess;
            }
        }

        public static CORE.Support.CoreConnectionV8 Core { get; set; }
        
        public static CORE.Interfaces.ILogger Logger { get; set; }
        public static SynchronizerSettings SyncSettings { get; set; }
        public static string ClientId { get; set; }

        public static AppSettings Settings
        {
            get
            {
                //setup default settings in event json file is not found.
                
                if (_settings == null)
                    _settings = LoadSettings();

                return _settings;
            }
        }
        
        public static string AppPath
        {
            get
            {
                var urlPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase);
                if (urlPath.StartsWith(@"file:\"))
                    urlPath = urlPath.Substring(6);
                return urlPath;
            }
        }

        public static Dictionary<string, string> EncryptionKeys
        {
            get
            {
                // Fetched from Core once and kept for the rest of the process, so Core must
                // already be set on first use.
                if (_encKeys == null)
                    _encKeys = Core.GetEncryptionKeys();

                return _encKeys;
            }
        }

        public static string InboxLocation
        {
            get
            {
                // The folder is created on each read if it is missing. Path.Combine throws while
                // ClientId is still null.
                var location = System.IO.Path.Combine(AppPath, "MoveIT", ClientId, "Inbox");
                if (!System.IO.Directory.Exists(location))
                    System.IO.Directory.CreateDirectory(location);
                return location;
            }
        }

        public static string OutboxLocation
        {
            get
            {
                var location = System.IO.Path.Combine(AppPath, "MoveIT", ClientId, "Outbox");
                if (!System.IO.Directory.Exists(location))
                    System.IO.Directory.CreateDirectory(location);
                return location;
            }
        }

        /// <summary>
        /// The settings file beside the executable, which LoadSettings reads and SaveSettings writes.
        /// </summary>
        private static string SettingsFilePath =>
            System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, SettingsFileName);

        /// <summary>
        /// If the file is missing, default settings are written to disk so there is a file to edit.
        /// </summary>
        private static AppSettings LoadSettings()
        {
            // The settings file is read from the app domain base directory, which can differ from
            // AppPath, the base of the journal folders.
            var filePath = SettingsFilePath;

            var settings = new AppSettings();
            if (System.IO.File.Exists(filePath))
            {
                settings = JSON.LoadFromFile<AppSettings>(filePath);
            }
            else
            {
                JSON.DumpToFile(filePath, settings);
            }

            return settings;
        }

        /// <summary>
        /// Writes the current settings back. If none are loaded yet, reading Settings first loads
        /// the file or creates a default one.
        /// </summary>
        public static void SaveSettings()
        {
            JSON.DumpToFile(SettingsFilePath, Settings);
        }
    }
}
