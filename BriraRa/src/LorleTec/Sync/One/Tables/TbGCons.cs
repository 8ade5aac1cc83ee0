/*
 * Registers the TbGCons table with the sync framework: the CREATE TABLE text for the subscriber
 * copy, ten published columns that match it, and a single data select that publishes every row. No
 * filter column is set and InPartitionData is not overridden, so membership rests entirely on the
 * base class.
 */
using System;

using LorleTec.Sync.Common;
using LorleTec.Internal.Core.Data;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using LorleTec.Internal.Core.Extensions;

namespace LorleTec.Sync.One.Tables
{
    public class TbGCons: TableFileOne
    {
        protected override string SqlSchema
        {
            get
            {
                return @"
CREATE TABLE [TbGCons](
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
CONSTRAINT PK_TbGCons PRIMARY KEY(
	[Az],
	[Cod]
)
)
";
            }

        }

        /// <summary>
        /// Az, Cod and Guid are published as non-nullable to match their NOT NULL declarations. The
        /// other seven columns allow null.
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
            .AddColumn("Des", StorageType.String, true);
        }

        /// <summary>
        /// Returns null instead of a list of trigger statements.
        /// </summary>
        protected override string[] SqlTriggersSysTrack
        {
            get
            {
 
                return null;
            }
        }

        public TbGCons(SyncSessionBase session, TableFilesGroup parentGroup) : 
                base (session, parentGroup, "TbGCons")
        {
        }

        protected override void InitDataHolder(SyncSessionBase session)
        {
            // Built with only the select name, so no WHERE condition restricts the rows.
            dataHolder.AddDataSelect(new DataSelectOne(name)
            {
                PublishedColumns = GetPublishedColumns("TbGCons")
            });
        }

    }
}
