/*
 * Describes the TbMag table for synchronization: a CREATE TABLE text keyed on Az and an integer
 * Cod, and a published list of its twenty columns. InitDataHolder registers one data select
 * limited in SQL to visible rows. InPartitionData applies the same VisMob rule to single rows. The
 * SQL filter judges rows in bulk and the override judges one row at a time.
 */
using System;
using System.Data;
using System.Data.Common;
using LorleTec.Internal.Core;
using LorleTec.Internal.Core.Data;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using LorleTec.Internal.Core.Extensions;
using LorleTec.Sync.Common;
using LorleTec.Core;

namespace LorleTec.Sync.One.Tables
{
    public class TbMag : TableFileOne
    {
        protected override string SqlSchema
        {
            get
            {
                // Here Cod is an int, not a string, and it is published as Int32 to match.
                return @"
CREATE TABLE [TbMag](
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
	[Targa] varchar(10) NULL COLLATE NOCASE,
    [TVUltChius] datetime NULL,
	[PropSerie] varchar(3) NULL COLLATE NOCASE,
	[Tipo] tinyint NULL,
    [CicloXE] int NULL,
    [Disp] bit NULL,
    [VisMob] bit NULL,
    [AnaTipo] varchar(1) NULL COLLATE NOCASE,
	[AnaCod] int NULL,
    [CodDest] varchar(10) NULL COLLATE NOCASE,
CONSTRAINT PK_TbMag PRIMARY KEY(
	[Az],
	[Cod]
)
)
";
            }
        }

        protected DataColumns GetPublishedColumns(string dataSelect)
        {
            // PropSerie is listed before TVUltChius, the reverse of the schema order. Each name
            // and type still matches its schema column, and only the key and Guid columns are
            // non-nullable.
            return new DataColumns(dataSelect)
                .AddColumn("Az", StorageType.Int16, false)
                .AddColumn("Cod", StorageType.Int32, false)
                .AddColumn("Guid", StorageType.Guid, false)
                .AddColumn("StaRec", StorageType.Byte, true)
                .AddColumn("VerRec", StorageType.Int64, true)
                .AddColumn("DataIns", StorageType.DateTime, true)
                .AddColumn("DataMod", StorageType.DateTime, true)
                .AddColumn("UidIns", StorageType.String, true)
                .AddColumn("UidMod", StorageType.String, true)
                .AddColumn("Des", StorageType.String, true)
                .AddColumn("Targa", StorageType.String, true)
                .AddColumn("PropSerie", StorageType.String, true)
                .AddColumn("TVUltChius", StorageType.DateTime, true)
                .AddColumn("Tipo", StorageType.Byte, true)
                .AddColumn("CicloXE", StorageType.Int32, true)
                .AddColumn("Disp", StorageType.Boolean, true)
                .AddColumn("VisMob", StorageType.Boolean, true)
                .AddColumn("AnaTipo", StorageType.String, true)
                .AddColumn("AnaCod", StorageType.Int32, true)
                .AddColumn("CodDest", StorageType.String, true);
        }

        protected override string[] SqlTriggersSysTrack
        {
            get
            {
                return null;
            }
        }

        public TbMag(SyncSessionBase session, TableFilesGroup parentGroup) :
            base(session, parentGroup, "TbMag")
        {
        }

        protected override void InitDataHolder(SyncSessionBase session)
        {
            var publishedColumns = GetPublishedColumns("TbMag");

            // coalesce treats a NULL VisMob as 0, so such rows are excluded. VisMob is the only
            // filter column, and it is the one field InPartitionData reads.
            dataHolder.AddDataSelect(new DataSelectOne(name, "coalesce(VisMob, 0) = 1")
            {
                PublishedColumns = publishedColumns,
                FilterColumns = publishedColumns.GetColumns("VisMob"),
            });
        }

        protected override bool InPartitionData(string dataSelectName, Internal.Core.Data.Virtual.IKeyValuePair row, SyncSessionBase session)
        {
            // A row passes only when the base check passes and VisMob reads true.
            return base.InPartitionData(dataSelectName, row, session)
                    && row.Field<bool>("VisMob") == true;
        }
    }
}
