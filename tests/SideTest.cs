/*
 * Base class for every test here. Start puts a fixed set of values into the shared static
 * Common.Settings and sets up a core connection for the chosen side in a temp folder. It then
 * passes that connection, with a list-backed logger, to DataSynchronizer.Setup. Because the
 * settings are static and shared, the assembly attribute turns off parallel test runs. The lab
 * server is started at most once per process, on the first Start that asks for it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CORE.Interfaces;
using CORE.Support;
using CORE.Synchronizing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Norneno.SyncSide.Tests
{
    /// <summary>
    /// Sets up one side as the host does, through DataSynchronizer.Setup. The MOVEit values are the
    /// ones the README's test command starts stubs/moveit-sftp.sh with.
    /// </summary>
    public abstract class SideTest
    {
        public const string MoveItPassword = "Sync-Side-1";
        public const string LabUser = "labuser";
        public const string LabPassword = "lab-pass";

        /// <summary>
        /// Lazy runs StartLab only on the first use of Value and keeps the URL for all later tests.
        /// </summary>
        private static readonly Lazy<string> LabUrl = new Lazy<string>(StartLab);

        /// <summary>
        /// Each test instance gets its own list, which ListLogger appends to with an Error or Event
        /// prefix.
        /// </summary>
        protected readonly List<string> Log = new List<string>();

        protected static string CoreFolder => Path.Combine(Path.GetTempPath(), "norneno-syncside-tests-core");

        protected static AppSettings Settings => Common.Settings;

        protected DataSynchronizer Start(bool isExternal, bool withLab = false)
        {
            Settings.IsExternal = isExternal;
            Settings.MoveItAddress = "127.0.0.1:2222";
            Settings.MoveItUser = "syncside";
            Settings.MoveItPassword = MoveItPassword;
            Settings.Node = "Norneno";
            Settings.MoveItPollTimerInMinutes = 60;
            // Without withLab, the connection string is null and the lab server is not started for
            // that test.
            Settings.ConnectionString = withLab ? LabUrl.Value : null;
            Settings.User = LabUser;
            // The password is stored base64-encoded after a fixed prefix.
            Settings.Pass = "TK5:" + Convert.ToBase64String(Encoding.UTF8.GetBytes(LabPassword));

            // The outside side uses a CoreConnectionV8 and the inside side a NornenoCoreConnector,
            // both rooted at CoreFolder.
            var core = isExternal ? new CoreConnectionV8() : new NornenoCoreConnector();
            core.Setup(CoreFolder, "", "");
            var synchronizer = new DataSynchronizer();
            // A fresh AppId on each call gives each test a distinct id starting with tests-, which
            // HostTests checks through Common.ClientId.
            synchronizer.Setup(new ClientSynchronizerSetup
            {
                AppId = "tests-" + Guid.NewGuid().ToString("N"),
                Settings = new SynchronizerSettings(),
                CoreConnection = core,
                Logger = new ListLogger(Log)
            });
            return synchronizer;
        }

        /// <summary>
        /// The StarLIMS stand-in of stubs/Servers, run in this process on a free loopback port.
        /// </summary>
        private static string StartLab()
        {
            // Binding to port 0 lets the OS pick a free loopback port, which is released again
            // before the server takes it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // The server runs on a background thread, so it does not keep the test process alive.
            new Thread(() => StarLimsServer.Program.Main(new[] { port.ToString(), LabUser, LabPassword }))
                { IsBackground = true }.Start();
            // Makes up to 51 connection attempts, 100 ms apart. After the 50th retry fails, the
            // filter no longer matches and the SocketException escapes.
            for (var tries = 0; ; tries++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    return $"http://127.0.0.1:{port}/GenericServices.asmx";
                }
                catch (SocketException) when (tries < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }

        private class ListLogger : ILogger
        {
            private readonly List<string> _log;

            public ListLogger(List<string> log) => _log = log;

            public void LogError(string message) => _log.Add("Error: " + message);

            public void LogError(Exception ex) => _log.Add("Error: " + ex.Message);

            public void LogEvent(string message) => _log.Add("Event: " + message);
        }
    }
}
