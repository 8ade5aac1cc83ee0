/*
 * Describes the TbTipiAtt table for synchronization: its CREATE TABLE text, the published column
 * list with storage types, and one data select limited to rows with VisMob set. InPartitionData
 * repeats that VisMob test for single rows, so the two checks must change together.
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
    public class TbTipiAtt : TableFileOne
    {
        protected override string SqlSchema
        {
            get
            {
                // The key is Az plus an integer Cod. The table has both VisMob and VisWeb, but
                // only VisMob takes part in row selection below.
                return @"
CREATE TABLE [TbTipiAtt](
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
CONSTRAINT PK_TbTipiAtt PRIMARY KEY(
	[Az],
	[Cod]
)
)
";
            }
        }

        /// <summary>
        /// Returns a new column list on each call. The boolean after each storage type mirrors the
        /// column's NULL or NOT NULL in SqlSchema, so it is false for Az, Cod and Guid. VisWeb is
        /// published even though it does not filter rows.
        /// </summary>
        protected DataColumns GetPublishedColumns(string dataSelect)
        {
            return new DataColumns(dataSelect)
                .AddColumn("Az", StorageType.NbInt16, false)
                .AddColumn("Cod", StorageType.NbInt32, false)
                .AddColumn("Guid", StorageType.Guid, false)
                .AddColumn("StaRec", StorageType.NbUInt8, true)
                .AddColumn("VerRec", StorageType.NbInt64, true)
                .AddColumn("DataIns", StorageType.Date, true)
                .AddColumn("DataMod", StorageType.Date, true)
                .AddColumn("UidIns", StorageType.CharFixed, true)
                .AddColumn("UidMod", StorageType.CharFixed, true)
                .AddColumn("Des", StorageType.CharFixed, true)
                .AddColumn("Ord", StorageType.NbInt32, true)
                .AddColumn("VisMob", StorageType.NbBoolBit, true)
                .AddColumn("VisWeb", StorageType.NbBoolBit, true)
                ;
        }

        /// <summary>
        /// Returns null, so this table contributes no tracking trigger statements.
        /// </summary>
        protected override string[] SqlTriggersSysTrack { get { return null; } }

        public TbTipiAtt(SyncSessionBase session, TableFilesGroup parentGroup):base(session, parentGroup, "TbTipiAtt")
		{
		}
		protected override void InitDataHolder(SyncSessionBase session)
		{
            var publishedColumns = GetPublishedColumns("TbTipiAtt");
			// coalesce turns a NULL VisMob into 0, so only VisMob equal to 1 passes. A row with
			// VisWeb 1 but VisMob 0 is still excluded.
			dataHolder.AddDataSelect(new DataSelectOne(name, "coalesce(VisMob, 0) = 1") { PublishedColumns = publishedColumns, FilterColumns = publishedColumns.GetColumns("VisMob") });
        }

        /// <summary>
        /// Accepts a row only when the base check passes and VisMob is true, so VisWeb has no
        /// effect here either.
        /// </summary>
        protected override bool InPartitionData(string dataSelectName, IKeyValuePair row, SyncSessionBase session)
        {
            return base.InPartitionData(dataSelectName, row, session)
                && row.Field<bool>("VisMob");
        }
    }
}
