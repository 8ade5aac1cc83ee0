/*
 * Registers Chiamate and Commesse under a parent group. MobileUploadGroup adds the same two files
 * only for schema versions above 10.
 */
using LorleTec.Sync.Common;
using LorleTec.Sync.One.Tables;

namespace LorleTec.Sync.One.Groups
{
	internal class SuppTecGroup : TableFilesGroup
	{
		public SuppTecGroup(SyncSessionBase session, TableFilesGroup parentGroup) : base(session, parentGroup, "SuppTecGroup")
		{
			AddTableFile(new Chiamate(session, this));
			AddTableFile(new Commesse(session, this));
		}
	}
}
