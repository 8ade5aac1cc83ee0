/*
 * Assembles the top-level "MobileDownloadGroup" tree. It nests the subgroups in a fixed order and
 * reads the publisher and subscriber schema versions from the session to decide whether ProgrGroup
 * and the Stats unit are included.
 */
using LorleTec.Sync.Common;

namespace LorleTec.Sync.One.Groups
{
    public class MobileDownloadGroup : TableFilesGroup
    {
        public MobileDownloadGroup(SyncSessionBase session) : base(session, "MobileDownloadGroup", "Mobile")
        {
            AddTableFilesGroup(new SystemGroup(session, this));
            AddTableFilesGroup(new TbGroup(session, this));
			AddTableFilesGroup(new AnagGroup(session,this));
			AddTableFilesGroup(new CrmGroup(session,this));
			AddTableFilesGroup(new SuppTecGroup(session,this));
			AddTableFilesGroup(new ArticoliGroup(session,this));

            // Logs both schema versions before the version checks, so the diagnostic output shows
            // which branch was taken.
            session.DiagnosticMessage(this, $"** DEBUG mobiledownload group: p{session.PublisherSchemaVer} - s{session.SubscriberSchemaVer}");

            // ProgrGroup is added when either side is below 5, and it then sits between
            // ArticoliGroup and CondVendGroup.
            if (session.PublisherSchemaVer < 5 || session.SubscriberSchemaVer < 5)
            {
                AddTableFilesGroup(new ProgrGroup(session, this));
            }

            AddTableFilesGroup(new CondVendGroup(session,this));
            AddTableFilesGroup(new DocGroup(session,this));

            // Only the publisher version decides this. Publisher 4 with subscriber 7 adds Stats,
            // while publisher 5 with subscriber 4 adds ProgrGroup but not Stats.
            if (session.PublisherSchemaVer < 5)
            {
                AddTableFile(new LorleTec.Sync.One.Units.Stats(session, this));
            }
        }
    }
}
