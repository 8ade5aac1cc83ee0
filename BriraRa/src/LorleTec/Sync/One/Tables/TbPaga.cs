/*
 * Describes the TbPaga table for synchronization, with a published column list that depends on the
 * receiver. GetPublishedColumns adds Rating only when the root group is not a MobileUploadGroup or
 * the subscriber's schema version is at least 13. InitDataHolder's single data select therefore
 * carries thirteen or fourteen columns. Rows are limited to those with VisMob set, both in SQL and
 * again per row.
 */
using System;
using System.Data;
using System.Data.Common;
using LorleTec.Internal.Core;
using LorleTec.Internal.Core.Data;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using LorleTec.Internal.Core.Extensions;
using LorleTec.Sync.Common;
using LorleTec.Sync.One.Groups;
using LorleTec.Core;

namespace LorleTec.Sync.One.Tables
{
    public class TbPaga : TableFileOne
    {
        protected override string SqlSchema
        {
            get
            {
                return @"
CREATE TABLE [TbPaga](
	[Az] smallint NOT NULL,
	[Cod] varchar(5) NOT NULL COLLATE NOCASE,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[Des] varchar(50) NULL COLLATE NOCASE,
    [Tipo] tinyint NULL,
	[Sco] decimal(8, 4) NULL,
    [VisMob] bit NULL,
    [Rating] float NULL,
CONSTRAINT PK_TbPaga PRIMARY KEY(
	[Az],
	[Cod]
)
)
";
            }
        }

        protected DataColumns GetPublishedColumns(string dataSelect)
        {
            // The result is held in a variable rather than returned directly, so a column can be
            // appended conditionally.
            var dataColumns = new DataColumns(dataSelect)
                .AddColumn("Az", StorageType.Int16, false)
                .AddColumn("Cod", StorageType.String, false)
                .AddColumn("Guid", StorageType.Guid, false)
                .AddColumn("StaRec", StorageType.Byte, true)
                .AddColumn("VerRec", StorageType.Int64, true)
                .AddColumn("DataIns", StorageType.DateTime, true)
                .AddColumn("DataMod", StorageType.DateTime, true)
                .AddColumn("UidIns", StorageType.String, true)
                .AddColumn("UidMod", StorageType.String, true)
                .AddColumn("Des", StorageType.String, true)
                .AddColumn("Tipo", StorageType.Byte, true)
                .AddColumn("Sco", StorageType.Currency, true)
                .AddColumn("VisMob", StorageType.Boolean, true);

            // Under a MobileUploadGroup, the session member's SubscriberSchemaVer decides: 12
            // skips Rating and 13 includes it. Any other root group always gets the column.
            if (!(this.RootGroup is MobileUploadGroup) || session.SubscriberSchemaVer >= 13)
            {
                dataColumns.AddColumn("Rating", StorageType.Double, true);
            }

            return dataColumns;
        }

        protected override string[] SqlTriggersSysTrack
        {
            get
            {
                return null;
            }
        }

        public TbPaga(SyncSessionBase session, TableFilesGroup parentGroup) :
            base(session, parentGroup, "TbPaga")
        {
        }

        protected override void InitDataHolder(SyncSessionBase session)
        {
            var publishedColumns = GetPublishedColumns("TbPaga");

            // coalesce maps a NULL VisMob to 0, so unflagged rows are excluded. VisMob is the only
            // filter column, matching the field InPartitionData reads.
            dataHolder.AddDataSelect(new DataSelectOne(name, "coalesce(VisMob, 0) = 1")
            {
                PublishedColumns = publishedColumns,
                FilterColumns = publishedColumns.GetColumns("VisMob"),
            });
        }

        protected override bool InPartitionData(string dataSelectName, Internal.Core.Data.Virtual.IKeyValuePair row, SyncSessionBase session)
        {
            // After the base check passes, a row is kept only when VisMob reads true.
            return base.InPartitionData(dataSelectName, row, session)
                    && row.Field<bool>("VisMob") == true;
        }
    }
}
