/*
 * Defines a root group "FilesGroup" that takes no parent group, passes "Files" to the base, and
 * holds the single Files unit.
 */
using LorleTec.Sync.Common;

namespace LorleTec.Sync.One.Groups
{
    public class FilesGroup: TableFilesGroup
	{
		public FilesGroup(SyncSessionBase session):base(session, "FilesGroup", "Files")
        {
			AddTableFile(new LorleTec.Sync.One.Units.Files(session,this));
		}
	}
}
