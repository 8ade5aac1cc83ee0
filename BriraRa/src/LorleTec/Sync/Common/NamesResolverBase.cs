/*
 * Abstract lookup that resolves a name, within a session, to a TableFile or TableFilesGroup,
 * optionally under a parent group.
 */
namespace LorleTec.Sync.Common {
	public abstract class NamesResolverBase {
        public abstract TableFile ResolveTableFile(SyncSessionBase session, string name);

		public abstract TableFile ResolveTableFile(SyncSessionBase session, string name, TableFilesGroup parentGroup);

        public abstract TableFilesGroup ResolveTableFilesGroup(SyncSessionBase session, string name);
    }
}
