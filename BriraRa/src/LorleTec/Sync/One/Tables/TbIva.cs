/*
 * Describes the TbIva table for synchronization. SqlSchema gives the CREATE TABLE text for the
 * local store, and GetPublishedColumns lists the same eleven columns with their storage types and
 * nullability. InitDataHolder registers one data select built from that list, with no row filter
 * and no custom partition check.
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
    public class TbIva : TableFileOne
    {
        protected override string SqlSchema
        {
            get
            {
                // The composite key (Az, Cod) identifies a row, while Guid is separately UNIQUE
                // and NOT NULL; text columns compare case-insensitively through COLLATE NOCASE.
                return @"
CREATE TABLE [TbIva](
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
	[Aliq] decimal(8, 4) NULL,
CONSTRAINT PK_TbIva PRIMARY KEY(
	[Az],
	[Cod]
)
)
";
            }
        }

        /// <summary>
        /// The third AddColumn argument mirrors the schema's nullability: false for the NOT NULL
        /// key and Guid columns, true for the rest. The decimal Aliq is carried as Currency.
        /// </summary>
        protected DataColumns GetPublishedColumns(string dataSelect)
        {
            return new DataColumns(dataSelect)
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
                .AddColumn("Aliq", StorageType.Currency, true);
        }

        protected override string[] SqlTriggersSysTrack
        {
            get
            {
                // Returns null, so this table supplies no trigger statements.
                return null;
            }
        }

        public TbIva(SyncSessionBase session, TableFilesGroup parentGroup) :
            base(session, parentGroup, "TbIva")
        {
        }

        protected override void InitDataHolder(SyncSessionBase session)
        {
            // Only the table name is given to DataSelectOne, so no extra SQL filter or filter
            // columns are attached.
            dataHolder.AddDataSelect(new DataSelectOne(name)
            {
                PublishedColumns = GetPublishedColumns("TbIva"),
            });
        }
    }
}
