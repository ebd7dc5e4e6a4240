/*
 * Plugs this sync side into the shared PnP synchronizer: the settings supply the support address,
 * Common supplies the client access, and the external side reports no journals, so it never
 * processes inbound ones.
 */
using System.Collections.Generic;
using CORE.Interfaces;
using CORE.Synchronizing;
using PnP.SyncSide;

namespace Norneno.SyncSide
{
    public class DataSynchronizer : PnP.SyncSide.DataSynchronizer
    {
        public override string SupportEmailAddress => Common.Settings.SupportEmailAddress;

        public override IClientAccess DataAccess => Common.ClientAccess;

        public override List<JournalIndex> GetNextJournals()
        {
            if (Common.Settings.IsExternal)
                return new List<JournalIndex>();
            else
                return base.GetNextJournals();
        }

        public override void Setup(ClientSynchronizerSetup setupInfo)
        {
            // Fills Common before base.Setup, so any code that runs during base setup can already
            // use these values.
            Common.ClientId = setupInfo.AppId;
            Common.SyncSettings = setupInfo.Settings;
            Common.Core = setupInfo.CoreConnection;
            Common.Logger = setupInfo.Logger;
            base.Setup(setupInfo);
        }
    }
}
