/*
 * Describes the TbNum table for synchronization. It gives a CREATE TABLE text with a five-part key
 * (Az, Tipo, Cod1, Cod2, Cod3) and a published list of the same fourteen columns. InitDataHolder
 * wraps that list in a single unfiltered data select.
 */
using System;
using System.Data.Common;
using LorleTec.Internal.Core;
using LorleTec.Internal.Core.Data;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using LorleTec.Sync.Common;
using LorleTec.Core;

namespace LorleTec.Sync.One.Tables
{
    /// <summary>
    /// The class does not override SqlTriggersSysTrack or InPartitionData, so the base class
    /// behaviour applies to both.
    /// </summary>
    public class TbNum : TableFileOne
    {
        protected override string SqlSchema
        {
            get
            {
                // The primary key constraint is named PK_TbNumMisc rather than after the table.
                // NOCASE makes key comparisons on Tipo, Cod1 and Cod2 ignore case.
                return @"
CREATE TABLE [TbNum](
	[Az] smallint NOT NULL,
	[Tipo] varchar(2) NOT NULL COLLATE NOCASE,
	[Cod1] varchar(20) NOT NULL COLLATE NOCASE,
	[Cod2] varchar(2) NOT NULL COLLATE NOCASE,
	[Cod3] int NOT NULL,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[Nr] int NULL,
	[Data] datetime NULL,
CONSTRAINT PK_TbNumMisc PRIMARY KEY(
	[Az],
	[Tipo],
	[Cod1],
	[Cod2],
	[Cod3]
)
)
";
            }
        }

        protected DataColumns GetPublishedColumns(string dataSelect)
        {
            // The non-nullable entries are exactly the five key columns and Guid, matching the NOT
            // NULL columns of the schema.
            return new DataColumns(dataSelect)
                .AddColumn("Az", StorageType.Int16, false)
                .AddColumn("Tipo", StorageType.String, false)
                .AddColumn("Cod1", StorageType.String, false)
                .AddColumn("Cod2", StorageType.String, false)
                .AddColumn("Cod3", StorageType.Int32, false)
                .AddColumn("Guid", StorageType.Guid, false)
                .AddColumn("StaRec", StorageType.Byte, true)
                .AddColumn("VerRec", StorageType.Int64, true)
                .AddColumn("DataIns", StorageType.DateTime, true)
                .AddColumn("DataMod", StorageType.DateTime, true)
                .AddColumn("UidIns", StorageType.String, true)
                .AddColumn("UidMod", StorageType.String, true)
                .AddColumn("Nr", StorageType.Int32, true)
                .AddColumn("Data", StorageType.DateTime, true);
        }

        public TbNum(SyncSessionBase session, TableFilesGroup parentGroup) :
            base(session, parentGroup, "TbNum")
        {
        }

        protected override void InitDataHolder(SyncSessionBase session)
        {
            // Built from the table name alone, so no SQL filter or filter columns are attached.
            dataHolder.AddDataSelect(new DataSelectOne(name)
            {
                PublishedColumns = GetPublishedColumns("TbNum")
            });
        }
    }
}
