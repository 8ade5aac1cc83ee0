/*
 * Registers the Opzioni, EventLog, MobRep and Azioni table files, in that order, under a parent
 * group. Opzioni is also the first file of MobileUploadGroup.
 */
using LorleTec.Sync.Common;
using LorleTec.Sync.One.Tables;

namespace LorleTec.Sync.One.Groups
{
	internal class SystemGroup : TableFilesGroup
	{
		public SystemGroup(SyncSessionBase session, TableFilesGroup parentGroup) : base(session, parentGroup, "SystemGroup")
		{
			AddTableFile(new Opzioni(session, this));
			AddTableFile(new EventLog(session, this));
			AddTableFile(new MobRep(session, this));
			AddTableFile(new Azioni(session, this));
		}
	}
}
