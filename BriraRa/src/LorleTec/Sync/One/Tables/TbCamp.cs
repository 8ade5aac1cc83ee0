/*
 * Defines the local TbCamp table, keyed by Az and Cod, and publishes only the rows whose VisMob
 * flag is set. InitDataHolder passes a SQL condition on that flag. InPartitionData checks the same
 * flag on a single row after the base check, so both decide membership the same way. VisWeb is
 * stored and published but plays no part in the selection.
 */
using LorleTec.Sync.Common;

using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Internal.Core;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using LorleTec.Internal.Core.Extensions;
using System;

namespace LorleTec.Sync.One.Tables
{
    public class TbCamp : TableFileOne
    {
        protected override string SqlSchema
        {
            get
            {
                return @"
CREATE TABLE [TbCamp](
	[Az] smallint NOT NULL,
	[Cod] int NOT NULL,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[Des] varchar(50) NULL COLLATE NOCASE,
	[Ord] int NULL,
	[VisMob] bit NULL,
	[VisWeb] bit NULL,
CONSTRAINT PK_TbCamp PRIMARY KEY(
	[Az],
	[Cod]
)
)
";
            }
        }

        protected DataColumns GetPublishedColumns(string dataSelect)
        {
            // Matches SqlSchema column for column. Bit columns map to StorageType.YesNo and int
            // columns to StorageType.Integer.
            return new DataColumns(dataSelect)
                .AddColumn("Az", StorageType.Short, false)
                .AddColumn("Cod", StorageType.Integer, false)
                .AddColumn("Guid", StorageType.Guid, false)
                .AddColumn("StaRec", StorageType.Byte, true)
                .AddColumn("VerRec", StorageType.Long, true)
                .AddColumn("DataIns", StorageType.Date, true)
                .AddColumn("DataMod", StorageType.Date, true)
                .AddColumn("UidIns", StorageType.Text, true)
                .AddColumn("UidMod", StorageType.Text, true)
                .AddColumn("Des", StorageType.Text, true)
                .AddColumn("Ord", StorageType.Integer, true)
                .AddColumn("VisMob", StorageType.YesNo, true)
                .AddColumn("VisWeb", StorageType.YesNo, true);
        }

        protected override string[] SqlTriggersSysTrack { get { return null; } }

        public TbCamp(SyncSessionBase session, TableFilesGroup parentGroup)
            : base(session, parentGroup, @"TbCamp")
        {
        }

        protected override void InitDataHolder(SyncSessionBase session)
        {
            DataColumns columns = GetPublishedColumns("TbCamp");

            // coalesce turns a NULL VisMob into 0, so only rows with VisMob exactly 1 qualify and
            // rows with NULL or 0 are left out. FilterColumns lists VisMob as the only column the
            // condition reads.
            this.dataHolder.AddDataSelect(new DataSelectOne(name, "coalesce(VisMob, 0) = 1")
            {
                PublishedColumns = columns,
                FilterColumns = columns.GetColumns("VisMob")
            });
        }

        protected override bool InPartitionData(string dataSelectName, IKeyValuePair row, SyncSessionBase session)
        {
            // Reads the flag as bool, the in-memory counterpart of the SQL "= 1" test. It is
            // evaluated only when the base check returns true.
            return
                base.InPartitionData(dataSelectName, row, session) &&
                row.Field<bool>("VisMob");
        }

    }
}
