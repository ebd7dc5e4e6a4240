using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Norneno.SyncSide.Tests
{
    /// <summary>
    /// The poll against the MOVEit stand-in that the README's test command starts.
    /// </summary>
    public class MoveItTests : SideTest
    {
        [Fact]
        public void OutsidePollUploadsTheOutboxAndInsidePollMovesItIntoTheInbox()
        {
            Start(isExternal: true);
            var order = new Dictionary<string, object> { { "key", "TO-7" } };
            var outside = new Poller();
            outside.SubmitNewOrder(order, order);
            var sent = Directory.GetFiles(Common.OutboxLocation).Select(Path.GetFileName).ToList();

            outside.Poll();

            Assert.Empty(Directory.GetFiles(Common.OutboxLocation));
            // Start is called again with the inside role, so the next ClientAccess is built on
            // inside settings. Every sent file name must then be in the inbox.
            Start(isExternal: false);
            new ClientAccess();
            Assert.Subset(new HashSet<string>(Directory.GetFiles(Common.InboxLocation).Select(Path.GetFileName)),
                new HashSet<string>(sent));
            // A second inside Start and ClientAccess must leave the inbox empty.
            Start(isExternal: false);
            new ClientAccess();
            Assert.Empty(Directory.GetFiles(Common.InboxLocation));
            Assert.DoesNotContain(Log, line => line.StartsWith("Error"));
        }

        [Fact]
        public void UploadStopsAtAMissingNodeFolderAndKeepsTheFiles()
        {
            Start(isExternal: true);
            // With a node folder that does not exist, the upload must keep both outbox files and
            // log exactly one StopError.
            Settings.Node = "NoSuchNode";
            var access = new Poller();
            foreach (var key in new[] { "P-8", "P-9" })
            {
                var patient = new Dictionary<string, object> { { "key", key } };
                access.ModifyRecords("Patient", patient, patient);
            }

            access.Poll();

            Assert.Equal(2, Directory.GetFiles(Common.OutboxLocation).Length);
            Assert.Single(Log, line => line.StartsWith("Error: StopError"));
        }

        [Fact]
        public void OfflineMoveItIsLoggedOnceThenBackOnline()
        {
            Start(isExternal: false);
            Settings.MoveItPassword = "wrong";
            var access = new Poller();
            access.Poll();
            // A wrong password must produce exactly one offline error for the poll.
            Assert.Single(Log, line => line.StartsWith("Error: MoveIT filesystem is offline!"));

            Settings.MoveItPassword = MoveItPassword;
            access.Poll();

            // Restoring the right password must log the back-online event exactly once.
            Assert.Single(Log, line => line.StartsWith("Event: MoveIT filesystem is now back ONLINE!"));
        }

        /// <summary>
        /// Runs the poll as the timer does.
        /// </summary>
        private class Poller : ClientAccess
        {
            /// <summary>
            /// Passing null as the timer state runs one poll directly from the test.
            /// </summary>
            public void Poll() => TimerFunctions(null);
        }
    }
}
