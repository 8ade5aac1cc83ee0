/*
 * Registers the TbGMerc table with the sync framework: the CREATE TABLE text for the subscriber
 * copy, the published column list, and one data select limited to rows with VisMob equal to 1. The
 * select checks that condition in SQL. InPartitionData checks it per row and also defers to the
 * base class check.
 */
using System;

using LorleTec.Sync.Common;
using LorleTec.Internal.Core.Data;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using LorleTec.Internal.Core.Extensions;

namespace LorleTec.Sync.One.Tables
{
    public class TbGMerc: TableFileOne
    {
        protected override string SqlSchema
        {
            get
            {
                return @"
CREATE TABLE [TbGMerc](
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
    [VisMob] bit NULL,
CONSTRAINT PK_TbGMerc PRIMARY KEY(
	[Az],
	[Cod]
)
)
";
            }

        }

        /// <summary>
        /// VisMob is declared bit in the schema and published as Bool, the type the per-row check
        /// reads it as.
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

        public TbGMerc(SyncSessionBase session, TableFilesGroup parentGroup) : 
                base (session, parentGroup, "TbGMerc")
        {
        }

        protected override void InitDataHolder(SyncSessionBase session)
        {
            DataColumns s = GetPublishedColumns("TbGMerc");
            // A null VisMob is coalesced to 0 and excluded; only an explicit 1 passes.
            dataHolder.AddDataSelect(new DataSelectOne(name, "coalesce(VisMob, 0) = 1")
            {
                PublishedColumns = s, 
                FilterColumns = s.GetColumns("VisMob")
            });
        }

        /// <summary>
        /// Both conditions must hold: the base partition check and a true VisMob.
        /// </summary>
        protected override bool InPartitionData(string dataSelectName, LorleTec.Internal.Core.Data.Virtual.IKeyValuePair row, SyncSessionBase session)
        {
            return (base.InPartitionData(dataSelectName, row, session) && row.Field<bool>("VisMob"));
        }

    }
}
