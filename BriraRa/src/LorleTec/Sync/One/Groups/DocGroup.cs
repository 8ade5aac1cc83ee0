/*
 * Builds the "DocGroup" table-file group under a parent group, always holding the Docs unit and
 * adding DocStor only for older schema versions.
 */
using LorleTec.Sync.Common;
using LorleTec.Sync.One.Tables;

namespace LorleTec.Sync.One.Groups
{
    class DocGroup : TableFilesGroup
    {
        public DocGroup(SyncSessionBase session, TableFilesGroup parentGroup) : base(session, parentGroup, "DocGroup")
        {
            AddTableFile(new LorleTec.Sync.One.Units.Docs(session, this));
            // DocStor is added when either side is below version 5. For example, publisher 6 and
            // subscriber 4 adds it, while 5 and 5 leaves Docs alone.
            if (session.PublisherSchemaVer < 5 || session.SubscriberSchemaVer < 5)
            {
                AddTableFile(new DocStor(session, this));
            }
        }
    }
}
