/*
 * Describes the TbListini table for synchronization, pairing a CREATE TABLE text with a matching
 * published column list. InitDataHolder builds one data select that SQL restricts to rows whose
 * VisMob is 1. InPartitionData then applies a visibility test to single rows in code, on top of
 * the base check. The column list is fetched once, so the filter columns come from the same
 * published set.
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
    public class TbListini : TableFileOne
    {
        protected override string SqlSchema
        {
            get
            {
                return @"
CREATE TABLE [TbListini](
	[Az] smallint NOT NULL,
	[Cod] varchar(3) NOT NULL COLLATE NOCASE,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[Des] varchar(50) NULL COLLATE NOCASE,
	[Tipo] varchar(1) NULL COLLATE NOCASE,
	[Ivato] bit NULL,
	[Def] bit NULL,
    [VisMob] bit NULL,
CONSTRAINT PK_TbListini PRIMARY KEY(
	[Az],
	[Cod]
)
)
";
            }
        }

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
                .AddColumn("Tipo", StorageType.String, true)
                .AddColumn("Ivato", StorageType.Boolean, true)
                .AddColumn("Def", StorageType.Boolean, true)
                .AddColumn("VisMob", StorageType.Boolean, true);
        }

        protected override string[] SqlTriggersSysTrack
        {
            get
            {
                return null;
            }
        }

        public TbListini(SyncSessionBase session, TableFilesGroup parentGroup) :
            base(session, parentGroup, "TbListini")
        {
        }

        protected override void InitDataHolder(SyncSessionBase session)
        {
            DataColumns publishedColumns = GetPublishedColumns("TbListini");

            // coalesce turns a NULL VisMob into 0, so rows without a flag are left out along with
            // those set to 0. Cod and VisMob are named as filter columns, the two fields the row
            // check reads.
            dataHolder.AddDataSelect(new DataSelectOne(name, "coalesce(VisMob, 0) = 1")
            {
                PublishedColumns = publishedColumns,
                FilterColumns = publishedColumns.GetColumns("Cod", "VisMob"),
            });
        }

        protected override bool InPartitionData(string dataSelectName, Internal.Core.Data.Virtual.IKeyValuePair row, SyncSessionBase session)
        {
            // Starts empty so that a row lacking a Cod column, or holding a null Cod, counts as
            // having no code.
            var codicePublish = string.Empty;
            if (row.HasColumn("Cod"))
            {
                codicePublish = row.Field<string>("Cod") ?? string.Empty;
            }

            // A row passes only if the base check passes and then either the code is empty, the
            // code is the string "0", or VisMob is true. For example, Cod "0" with VisMob false
            // passes, but Cod "A1" with VisMob false does not.
            return base.InPartitionData(dataSelectName, row, session)
                   && (codicePublish == string.Empty || codicePublish == "0" || row.Field<bool>("VisMob") == true);
        }
    }
}
