// Does the sync-side host's part, and no more: creates the Core connection and the plug-in's
// DataSynchronizer, and hands each Core journal to the plug-in's ClientAccess.
// Usage: mono Example.exe APP-ID CORE-FOLDER   (Norneno.Settings.Json beside Example.exe picks the side)
using System;
using System.Collections.Generic;
using System.Threading;
using CORE.Interfaces;
using CORE.Support;
using CORE.Synchronizing;
using LWP.Business;
using Norneno.SyncSide;

public static class Program
{
    public static void Main(string[] args)
    {
        var logger = new ConsoleLogger();
        // Common.Settings.IsExternal decides which Core connection class is made; below, the same
        // flag only changes the wording of the start message.
        var core = Common.Settings.IsExternal ? new CoreConnectionV8() : new NornenoCoreConnector();
        // args[1] is the Core location and args[0] the app id, so fewer than two arguments end the
        // program here with an index error. User name and password go in empty.
        core.Setup(args[1], "", "");
        var synchronizer = new DataSynchronizer();
        synchronizer.Setup(new ClientSynchronizerSetup
        {
            AppId = args[0], Settings = new SynchronizerSettings(), CoreConnection = core, Logger = logger
        });
        var access = synchronizer.DataAccess;
        logger.LogEvent((Common.Settings.IsExternal ? "Outside" : "Inside") + " side running; Enter stops it.");

        var stopped = false;
        // The flag is checked only between passes, so after Enter the loop ends once the current
        // pass and its three-second sleep finish. The background thread does not keep the process
        // alive.
        new Thread(() => { Console.ReadLine(); stopped = true; }) { IsBackground = true }.Start();
        while (!stopped)
        {
            foreach (var journal in core.GetServiceJournals())
            {
                try
                {
                    // The journal is read again from its file, and this copy supplies the repo,
                    // key and item used below.
                    var record = JSON.LoadFromFile<JournalRecord>(journal.JournalFilePath);
                    var model = record.RepoItem.ToObject<Dictionary<string, object>>();
                    // A TestOrder that the lab does not yet return for its key is submitted as
                    // new. Any other record, and a TestOrder the lab already has, goes through
                    // ModifyRecords. The one dictionary serves as both the slim and the full
                    // model.
                    var response = record.RepoName == "TestOrder" && access.GetTestOrder(record.ItemKey) == null
                        ? access.SubmitNewOrder(model, model)
                        : access.ModifyRecords(record.RepoName, model, model);
                    if (response.IsGood)
                    {
                        // Only a good response archives the journal. On failure it stays
                        // unarchived and the lab is told instead.
                        core.ArchiveJournal(journal.JournalRecordKey);
                        logger.LogEvent($"{record.RepoName} {record.ItemKey} done.");
                    }
                    else
                    {
                        logger.LogError(response.Message);
                        access.InformLabPersonal(new SynchronizeProcessInfo { Message = response.Message, CurrentJournal = record });
                    }
                }
                catch (Exception ex)
                {
                    // An unreadable file or a call that throws is only logged. The journal stays
                    // unarchived and the loop moves on to the next one.
                    logger.LogError(ex);
                }
            }

            core.TellCoreToCleanUp();
            Thread.Sleep(3000);
        }
    }

    private class ConsoleLogger : ILogger
    {
        public void LogError(string message) => Console.WriteLine($"{DateTime.Now:T} ERROR {message}");

        public void LogError(Exception ex) => LogError(ex.ToString());

        public void LogEvent(string message) => Console.WriteLine($"{DateTime.Now:T} {message}");
    }
}
