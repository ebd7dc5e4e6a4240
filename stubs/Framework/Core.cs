// Stand-in for the maker's Core libraries (CORE.*), which no registry serves: only the types and
// members that Norneno.SyncSide calls, written from those calls.
using System;
using Newtonsoft.Json.Linq;

namespace CORE.RequestAndResponses
{
    public class MessageResponse
    {
        public bool IsGood { get; set; }

        public string Message { get; set; }

        public static MessageResponse IsSuccessful()
        {
            return new MessageResponse { IsGood = true, Message = "" };
        }

        public static MessageResponse HasFailed(string message)
        {
            return new MessageResponse { IsGood = false, Message = message };
        }
    }
}

namespace CORE.Interfaces
{
    public interface ILogger
    {
        void LogError(string message);

        void LogError(Exception ex);

        void LogEvent(string message);
    }
}

namespace CORE.Exceptions
{
    public class ClientOfflineException : Exception
    {
        public ClientOfflineException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}

namespace CORE.DataObjects
{
    public class TestOrderInfo
    {
        public string LimsAccessionId { get; set; }
    }
}

namespace CORE.Synchronizing
{
    public class JournalIndex
    {
        public string CrudAction { get; set; }

        public string ItemKey { get; set; }

        public string ItemLocation { get; set; }

        public string JournalRecordKey { get; set; }

        public string RepoName { get; set; }

        public int Priority { get; set; }
    }

    public class JournalRecord : JournalIndex
    {
        public string CoreKey { get; set; }

        public string From { get; set; }

        public JObject RepoItem { get; set; }

        public string JournalFilePath { get; set; }
    }

    /// <summary>
    /// What the host tells the lab about one synchronizing step; the journal is left out of what is
    /// sent.
    /// </summary>
    public class SynchronizeProcessInfo
    {
        public string Message { get; set; }

        public JournalRecord CurrentJournal { get; set; }
    }

    public class SynchronizerSettings
    {
    }

    public class ClientSynchronizerSetup
    {
        public string AppId { get; set; }

        public SynchronizerSettings Settings { get; set; }

        public Support.CoreConnectionV8 CoreConnection { get; set; }

        public Interfaces.ILogger Logger { get; set; }
    }
}
