/*
 * Builds the "CondVendGroup" table-file group under a parent group and registers six table files
 * in it, in the listed order, all sharing the session.
 */
using LorleTec.Sync.Common;
using LorleTec.Sync.One.Tables;

namespace LorleTec.Sync.One.Groups
{
    class CondVendGroup : TableFilesGroup
    {
        public CondVendGroup(SyncSessionBase session, TableFilesGroup parentGroup) : base(session, parentGroup, "CondVendGroup")
        {
            AddTableFile(new Listini(session, this));
            AddTableFile(new ListiniGrp(session, this));
            AddTableFile(new Sconti(session, this));
            AddTableFile(new ScontiGrp(session, this));
            AddTableFile(new Provv(session, this));
            // Promos comes from the Units namespace, unlike the five Tables entries above it.
            AddTableFile(new LorleTec.Sync.One.Units.Promos(session, this));
        }
    }
}
