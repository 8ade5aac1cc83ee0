/*
 * Describes the TbRaggr table for synchronization: its CREATE TABLE text, the published column
 * list with storage types, and one data select limited to rows with VisMob set. InPartitionData
 * applies the same VisMob rule to individual rows, so the SQL condition in InitDataHolder and the
 * row check must be kept in agreement.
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
    public class TbRaggr : TableFileOne
    {
        protected override string SqlSchema
        {
            get
            {
                // The primary key has three parts, Az, Tipo and Cod. Two rows may share a Cod if
                // their Tipo differs, and COLLATE NOCASE makes Cod matching case-insensitive.
                return @"
CREATE TABLE [TbRaggr](
	[Az] smallint NOT NULL,
	[Tipo] tinyint NOT NULL,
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
    [CodCol] varchar(5) NULL COLLATE NOCASE,
    [Ord] int NULL,
CONSTRAINT PK_TbRaggr PRIMARY KEY(
	[Az],
	[Tipo],
	[Cod]
)
)
";
            }
        }

        /// <summary>
        /// Returns a new column list on each call. The boolean after each storage type mirrors the
        /// column's NULL or NOT NULL in SqlSchema, so it is false for the three key columns and
        /// Guid.
        /// </summary>
        protected DataColumns GetPublishedColumns(string dataSelect)
        {
            return new DataColumns(dataSelect)
                .AddColumn("Az", StorageType.NbInt16, false)
                .AddColumn("Tipo", StorageType.NbUInt8, false)
                .AddColumn("Cod", StorageType.CharFixed, false)
                .AddColumn("Guid", StorageType.Guid, false)
                .AddColumn("StaRec", StorageType.NbUInt8, true)
                .AddColumn("VerRec", StorageType.NbInt64, true)
                .AddColumn("DataIns", StorageType.Date, true)
                .AddColumn("DataMod", StorageType.Date, true)
                .AddColumn("UidIns", StorageType.CharFixed, true)
                .AddColumn("UidMod", StorageType.CharFixed, true)
                .AddColumn("Des", StorageType.CharFixed, true)
                .AddColumn("CodCol", StorageType.CharFixed, true)
                .AddColumn("VisMob", StorageType.NbBoolBit, true)
                .AddColumn("Ord", StorageType.NbInt32, true)
                ;
        }

        /// <summary>
        /// Returns null, so this table contributes no tracking trigger statements.
        /// </summary>
        protected override string[] SqlTriggersSysTrack { get { return null; } }

		public TbRaggr(SyncSessionBase session, TableFilesGroup parentGroup):base(session, parentGroup, "TbRaggr")
		{
		}
		protected override void InitDataHolder(SyncSessionBase session)
		{
            var publishedColumns = GetPublishedColumns("TbRaggr");
			// coalesce turns a NULL VisMob into 0, so only rows with VisMob equal to 1 are
			// selected. FilterColumns points at VisMob as the column the condition depends on.
			dataHolder.AddDataSelect(new DataSelectOne(name, "coalesce(VisMob, 0) = 1") { PublishedColumns = publishedColumns, FilterColumns = publishedColumns.GetColumns("VisMob") });
        }

        /// <summary>
        /// Accepts a row only when the base check passes and VisMob is true. A row with VisMob 0 is
        /// rejected even if the base accepts it.
        /// </summary>
        protected override bool InPartitionData(string dataSelectName, IKeyValuePair row, SyncSessionBase session)
        {
            return base.InPartitionData(dataSelectName, row, session)
                && row.Field<bool>("VisMob");
        }
    }
}
