/*
 * Describes the TbVett table for synchronization: its CREATE TABLE text, the published column list
 * with storage types, and one data select that keeps only rows with VisMob set. InPartitionData
 * applies the same VisMob rule to individual rows, so the SQL condition and that override must be
 * kept in agreement.
 */
using System;
using LorleTec.Internal.Core;
using LorleTec.Internal.Core.Data;
using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Internal.Core.Extensions;
using LorleTec.Sync.Common;
using StorageType = LorleTec.Internal.Core.Data.DatabaseSchema.StorageType;

namespace LorleTec.Sync.One.Tables
{
    public class TbVett : TableFileOne
    {
        protected override string SqlSchema
        {
            get
            {
                // The key is Az plus Cod. COLLATE NOCASE makes Cod compare without case, so codes
                // differing only in letter case clash on the key.
                return @"
CREATE TABLE [TbVett](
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
    [VisMob] bit NULL,
CONSTRAINT PK_TbVett PRIMARY KEY(
	[Az],
	[Cod]
)
)
";
            }
        }

        /// <summary>
        /// Returns a new column list on each call. The boolean after each storage type follows NULL
        /// or NOT NULL in SqlSchema, so it is false for Az, Cod and Guid.
        /// </summary>
        protected DataColumns GetPublishedColumns(string dataSelect)
        {
            return new DataColumns(dataSelect)
                .AddColumn("Az", StorageType.NbInt16, false)
                .AddColumn("Cod", StorageType.CharFixed, false)
                .AddColumn("Guid", StorageType.Guid, false)
                .AddColumn("StaRec", StorageType.NbUInt8, true)
                .AddColumn("VerRec", StorageType.NbInt64, true)
                .AddColumn("DataIns", StorageType.Date, true)
                .AddColumn("DataMod", StorageType.Date, true)
                .AddColumn("UidIns", StorageType.CharFixed, true)
                .AddColumn("UidMod", StorageType.CharFixed, true)
                .AddColumn("Des", StorageType.CharFixed, true)
                .AddColumn("VisMob", StorageType.NbBoolBit, true)
                ;
        }

        /// <summary>
        /// Returns null, so this table supplies no tracking trigger statements.
        /// </summary>
        protected override string[] SqlTriggersSysTrack { get { return null; } }

        public TbVett(SyncSessionBase session, TableFilesGroup parentGroup):base(session, parentGroup, "TbVett")
		{
		}
		protected override void InitDataHolder(SyncSessionBase session)
		{
            var publishedColumns = GetPublishedColumns("TbVett");
			// coalesce maps a NULL VisMob to 0, so rows with VisMob NULL or 0 are left out.
			// FilterColumns names VisMob as the column the condition reads.
			dataHolder.AddDataSelect(new DataSelectOne(name, "coalesce(VisMob, 0) = 1") { PublishedColumns = publishedColumns, FilterColumns = publishedColumns.GetColumns("VisMob") });
        }

        /// <summary>
        /// A row belongs only if the base check accepts it and VisMob reads true. VisMob 0 gives
        /// false whatever the base decides.
        /// </summary>
        protected override bool InPartitionData(string dataSelectName, IKeyValuePair row, SyncSessionBase session)
        {
            return base.InPartitionData(dataSelectName, row, session)
                && row.Field<bool>("VisMob");
        }
    }
}
