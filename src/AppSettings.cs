/*
 * Holds the settings that Common loads from and saves to the JSON settings file: StarLims
 * credentials, the IsExternal role switch, the MoveIt connection and poll interval, and the node
 * name.
 */
namespace Norneno.SyncSide
{
    public class AppSettings
    {
        public bool IsExternal { get; set; }

        public string ConnectionString { get; set; }

        public string User { get; set; }

        public string Pass { get; set; }

        public string SupportEmailAddress { get; set; }

        public bool JournalizeUpdates { get; set; } = false;
        public int MoveItPollTimerInMinutes { get; set; }

        public string MoveItAddress { get; set; }

        public string MoveItUser { get; set; }

        public string MoveItPassword { get; set; }

        public string Node { get; set; }
    }
}
