/*
 * Defines the fixed column set of the SysSyncData table: seven columns, each given a name, a
 * Sync-prefixed second name and a storage type.
 */
using System;

using LorleTec.Internal.Core.Data.DatabaseSchema;

namespace LorleTec.Sync.Common {
    public class SystemColumns : DataColumns {
		protected static SystemColumns systemColumns;

		protected SystemColumns(string tableName) : base(tableName) {
			AddColumn("Id", "SyncId", StorageType.Int64);

			AddColumn("GuidRec", "SyncGuidRec", StorageType.Guid);

			AddColumn("VerRec", "SyncVerRec", StorageType.Int64);

			AddColumn("PrecVerRec", "SyncPrecVerRec", StorageType.Int64);

			AddColumn("Oper", "SyncOper", StorageType.Int8);

			AddColumn("Transact", "SyncTransact", StorageType.Int64);

			AddColumn("Data", "SyncData", StorageType.AnsiString);
		}

		/// <summary>
		/// Built on first call, then the same instance is returned every time.
		/// </summary>
		public static SystemColumns GetInstance() {
			if(systemColumns == null) {
				systemColumns = new SystemColumns("SysSyncData");
			}

			return systemColumns;
		}
	}
}
