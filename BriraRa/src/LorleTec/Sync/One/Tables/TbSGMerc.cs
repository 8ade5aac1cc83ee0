/*
 * Describes the TbSGMerc table for synchronization: its CREATE TABLE text, the published column
 * list with storage types, and one data select restricted to rows with VisMob set. InPartitionData
 * repeats the VisMob test per row, so that override and the SQL condition must change together.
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
    public class TbSGMerc : TableFileOne
    {
        protected override string SqlSchema
        {
            get
            {
                // The primary key is Az, CodGru and Cod, so the same Cod may appear under
                // different CodGru values. Both text key columns use COLLATE NOCASE and compare
                // without case.
                return @"
CREATE TABLE [TbSGMerc](
	[Az] smallint NOT NULL,
	[CodGru] varchar(5) NOT NULL COLLATE NOCASE,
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
CONSTRAINT PK_TbSGMerc PRIMARY KEY(
	[Az],
	[CodGru],
	[Cod]
)
)
";
            }
        }

        /// <summary>
        /// Returns a new column list on each call. The boolean after each storage type mirrors the
        /// column's NULL or NOT NULL in SqlSchema: false for Az, CodGru, Cod and Guid, and true for
        /// the rest.
        /// </summary>
        protected DataColumns GetPublishedColumns(string dataSelect)
        {
            return new DataColumns(dataSelect)
                .AddColumn("Az", StorageType.NbInt16, false)
                .AddColumn("CodGru", StorageType.CharFixed, false)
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

        public TbSGMerc(SyncSessionBase session, TableFilesGroup parentGroup):base(session, parentGroup, "TbSGMerc")
		{
		}
		protected override void InitDataHolder(SyncSessionBase session)
		{
            var publishedColumns = GetPublishedColumns("TbSGMerc");
			// coalesce maps a NULL VisMob to 0, so rows with VisMob NULL or 0 are excluded.
			// FilterColumns names VisMob as the column the condition reads.
			dataHolder.AddDataSelect(new DataSelectOne(name, "coalesce(VisMob, 0) = 1") { PublishedColumns = publishedColumns, FilterColumns = publishedColumns.GetColumns("VisMob") });
        }

        /// <summary>
        /// Returns true only when the base check accepts the row and VisMob is true, matching the
        /// SQL filter for a single row.
        /// </summary>
        protected override bool InPartitionData(string dataSelectName, IKeyValuePair row, SyncSessionBase session)
        {
            return base.InPartitionData(dataSelectName, row, session)
                && row.Field<bool>("VisMob");
        }
    }
}
