/*
 * Registers the TbCauTra table with the sync framework: its subscriber CREATE TABLE text, a fixed
 * list of eleven published columns, and one data select limited to rows whose VisMob is 1. The
 * same visibility rule is applied twice: in SQL when the select runs, and in InPartitionData when
 * a single row is checked. The two must therefore be changed together.
 */
#region Using directives

using System;

using LorleTec.Sync.Common;
using LorleTec.Internal.Core.Data;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using LorleTec.Internal.Core.Extensions;
#endregion

namespace LorleTec.Sync.One.Tables
{
    public class TbCauTra: TableFileOne
    {
        protected override string SqlSchema
        {
            get
            {
                return @"
CREATE TABLE [TbCauTra](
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
    [VisMob] varchar(50) NULL COLLATE NOCASE,
CONSTRAINT PK_TbCauTra PRIMARY KEY(
	[Az],
	[Cod]
)
)
";
            }

        }

        /// <summary>
        /// No column here depends on the subscriber schema version. The three NOT NULL columns are
        /// the only ones passed false.
        /// </summary>
        protected DataColumns GetPublishedColumns (string dataSelect)
        {
            return new DataColumns(dataSelect)
        	.AddColumn("Az", StorageType.Short, false)
            .AddColumn("Cod", StorageType.String, false)
            .AddColumn("Guid", StorageType.Guid, false)
            .AddColumn("StaRec", StorageType.Byte, true)
            .AddColumn("VerRec", StorageType.Long, true)
            .AddColumn("DataIns", StorageType.DateTime, true)
            .AddColumn("DataMod", StorageType.DateTime, true)
            .AddColumn("UidIns", StorageType.String, true)
            .AddColumn("UidMod", StorageType.String, true)
            .AddColumn("Des", StorageType.String, true)
            .AddColumn("VisMob", StorageType.Bool, true);
        }
        
        protected override string[] SqlTriggersSysTrack
        {
            get
            {
 
                return null;
            }
        }
        
        public TbCauTra(SyncSessionBase session, TableFilesGroup parentGroup) : 
                base (session, parentGroup, "TbCauTra")
        {
        }

        protected override void InitDataHolder(SyncSessionBase session)
        {
            DataColumns s = GetPublishedColumns("TbCauTra");
            // coalesce maps a null VisMob to 0, so such rows stay out of the select.
            dataHolder.AddDataSelect(new DataSelectOne(name, "coalesce(VisMob, 0) = 1")
            {
                PublishedColumns = s, 
                FilterColumns = s.GetColumns("VisMob")
            });
        }

        /// <summary>
        /// A row qualifies only if the base check passes and its VisMob field reads true.
        /// </summary>
        protected override bool InPartitionData(string dataSelectName, LorleTec.Internal.Core.Data.Virtual.IKeyValuePair row, SyncSessionBase session)
        {
            return (base.InPartitionData(dataSelectName, row, session) && row.Field<bool>("VisMob"));
        }

    }
}
