/*
 * Builds a table-file group named "AnagGroup" under a given parent group, and registers eight
 * table files in it in the order listed, each built with the shared session and this group as
 * parent.
 */
using LorleTec.Sync.Common;
using LorleTec.Sync.One.Tables;

namespace LorleTec.Sync.One.Groups
{
    class AnagGroup: TableFilesGroup
	{
		public AnagGroup(SyncSessionBase session, TableFilesGroup parentGroup):base(session,parentGroup,"AnagGroup")
        {
			AddTableFile(new Anag(session,this));
			AddTableFile(new AnagAbb(session,this));
			AddTableFile(new AnagDest(session,this));
			AddTableFile(new AnagGCons(session,this));
            AddTableFile(new Calend(session, this));
			AddTableFile(new Scaden(session,this));
			AddTableFile(new ScadenAge(session,this));
			AddTableFile(new ScadenPag(session,this));
        }
	}
}
