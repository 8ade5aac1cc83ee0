/*
 * Declares the CanComm table for the sync layer and limits what is synced to rows flagged VisMob.
 * It passes no extra table names. Its single DataSelectOne is built from the name and one SQL
 * condition, and InPartitionData repeats the same VisMob test in code.
 */
using LorleTec.Internal.Core.Data;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Sync.Common;
using System;
using LorleTec.Internal.Core.Extensions;

namespace LorleTec.Sync.One.Tables
{
    public class CanComm : TableFileOne
    {
        protected override string SqlSchema
        {
            get
            {
                // The key is Az and Cod, and Guid is unique on its own.
                return @"
CREATE TABLE [CanComm](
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
	[Ord] int NULL,
    [VisMob] bit NULL,
CONSTRAINT PK_CanComm PRIMARY KEY(
	[Az],
	[Cod]
)
)
";
            }
        }

        protected DataColumns GetPublishedColumns(string dataSelect)
        {
            // The flag after each type is false for Az, Cod and Guid and true for the nullable
            // columns.
            return new DataColumns(dataSelect)
                    .AddColumn("Az", StorageType.integer2, false)
                    .AddColumn("Cod", StorageType.unicodeFixedLengthString, false)
                    .AddColumn("Guid", StorageType.uniqueIdentifier, false)
                    .AddColumn("StaRec", StorageType.integer1, true)
                    .AddColumn("VerRec", StorageType.integer8, true)
                    .AddColumn("DataIns", StorageType.date, true)
                    .AddColumn("DataMod", StorageType.date, true)
                    .AddColumn("UidIns", StorageType.unicodeFixedLengthString, true)
                    .AddColumn("UidMod", StorageType.unicodeFixedLengthString, true)
                    .AddColumn("Des", StorageType.unicodeFixedLengthString, true)
                    .AddColumn("Ord", StorageType.integer4, true)
                    .AddColumn("VisMob", StorageType.logical, true)

              ;
        }

        protected override string[] SqlTriggersSysTrack
        {
            get { return null; }
        }

        public CanComm(SyncSessionBase session, TableFilesGroup parentGroup)
                : base(session, parentGroup, "CanComm")
        {
        }

        protected override void InitDataHolder(SyncSessionBase session)
        {
            DataColumns publishedColumns = GetPublishedColumns("CanComm");
            // coalesce maps a null VisMob to 0, so rows whose flag is null or false are left out.
            // VisMob is also given as the filter column.
            this.dataHolder.AddDataSelect(new DataSelectOne(name, "coalesce(VisMob, 0) = 1")
            {
                PublishedColumns = publishedColumns,
                FilterColumns = publishedColumns.GetColumns("VisMob"),
            });
        }

        protected override bool InPartitionData(string dataSelectName, IKeyValuePair row, SyncSessionBase session)
        {
            // A row passes only when the base check passes and VisMob is true, matching the SQL
            // condition.
            return base.InPartitionData(dataSelectName, row, session) && row.Field<bool>("VisMob");
        }
    }
}
