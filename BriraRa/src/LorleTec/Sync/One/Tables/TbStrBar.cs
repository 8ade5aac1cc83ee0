/*
 * Describes the TbStrBar table for synchronization: its CREATE TABLE text, the published column
 * list with storage types, and one data select. Unlike the VisMob-filtered tables, the select has
 * no condition and the class does not override InPartitionData, so which rows are included is left
 * entirely to the base class.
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
    public class TbStrBar : TableFileOne
    {
        protected override string SqlSchema
        {
            get
            {
                // The key is Az plus an integer Cod, so Cod has no text collation. Only the text
                // columns carry COLLATE NOCASE.
                return @"
CREATE TABLE [TbStrBar](
	[Az] smallint NOT NULL,
	[Cod] int NOT NULL,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[Tipo] tinyint NULL,
	[Sep] varchar(1) NULL COLLATE NOCASE,
	[Defin] varchar(50) NULL COLLATE NOCASE,
	[AnaTipo] varchar(1) NULL COLLATE NOCASE,
	[AnaCod] int NULL,
	[CodDocTipo] varchar(4) NULL COLLATE NOCASE,
	[CodUm] varchar(3) NULL COLLATE NOCASE,
CONSTRAINT PK_TbStrBar PRIMARY KEY(
	[Az],
	[Cod]
)
)
";
            }
        }

        /// <summary>
        /// Returns a new column list on each call. The boolean after each storage type follows NULL
        /// or NOT NULL in SqlSchema, so it is false only for Az, Cod and Guid.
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
                .AddColumn("Tipo", StorageType.NbUInt8, true)
                .AddColumn("Sep", StorageType.CharFixed, true)
                .AddColumn("Defin", StorageType.CharFixed, true)
                .AddColumn("AnaTipo", StorageType.CharFixed, true)
                .AddColumn("AnaCod", StorageType.NbInt32, true)
                .AddColumn("CodDocTipo", StorageType.CharFixed, true)
                .AddColumn("CodUm", StorageType.CharFixed, true)
                ;
        }

        /// <summary>
        /// Returns null, so this table provides no tracking trigger statements.
        /// </summary>
        protected override string[] SqlTriggersSysTrack { get { return null; } }

		public TbStrBar(SyncSessionBase session, TableFilesGroup parentGroup):base(session, parentGroup, "TbStrBar")
		{
		}
		protected override void InitDataHolder(SyncSessionBase session)
		{
			// The data select gets no filter condition and no FilterColumns. If a visibility
			// filter is added here, a matching InPartitionData override is needed as well.
			dataHolder.AddDataSelect(new DataSelectOne(name) { PublishedColumns = GetPublishedColumns("TbStrBar")});
        }
    }
}
