/*
 * Builds the "CrmGroup" table-file group under a parent group and registers five table files in
 * it, each built with the shared session and this group as parent.
 */
using LorleTec.Sync.Common;
using LorleTec.Sync.One.Tables;

namespace LorleTec.Sync.One.Groups
{
    class CrmGroup: TableFilesGroup
	{
		public CrmGroup(SyncSessionBase session, TableFilesGroup parentGroup):base(session,parentGroup,"CrmGroup")
        {
            AddTableFile(new Contatti(session,this));
			AddTableFile(new TbTipiAtt(session,this));
			AddTableFile(new TbCamp(session,this));
			AddTableFile(new Opport(session,this));
			AddTableFile(new Attiv(session,this));
		}
	}
}
