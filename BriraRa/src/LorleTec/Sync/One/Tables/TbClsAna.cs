/*
 * Registers the TbClsAna table with the sync framework: the CREATE TABLE text for the subscriber
 * copy, the published column list, and one data select that publishes every row with no filter
 * condition. The key has three parts, Az, Tipo and Cod, so two rows may share a Cod when their
 * Tipo differs. With no filter, InPartitionData is not overridden and the base class alone decides
 * row membership.
 */
using System;

using LorleTec.Sync.Common;
using LorleTec.Internal.Core.Data;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using LorleTec.Internal.Core.Extensions;

namespace LorleTec.Sync.One.Tables
{
    public class TbClsAna: TableFileOne
    {
        protected override string SqlSchema
        {
            get
            {
                return @"
CREATE TABLE [TbClsAna](
	[Az] smallint NOT NULL,
    [Tipo] varchar(1) NOT NULL COLLATE NOCASE,
	[Cod] varchar(5) NOT NULL COLLATE NOCASE,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[Des] varchar(50) NULL COLLATE NOCASE,
CONSTRAINT PK_TbCauTra PRIMARY KEY(
	[Az],
    [Tipo],
	[Cod]
)
)
";
            }

        }

        /// <summary>
        /// Tipo sits between Az and Cod, in the same order as the primary key. Az, Tipo, Cod and
        /// Guid are the only columns published as non-nullable.
        /// </summary>
        protected DataColumns GetPublishedColumns (string dataSelect)
        {
            return new DataColumns(dataSelect)
        	.AddColumn("Az", StorageType.Short, false)
            .AddColumn("Tipo", StorageType.String, false)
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

        protected override string[] SqlTriggersSysTrack
        {
            get
            {
 
                return null;
            }
        }
        
        
        public TbClsAna(SyncSessionBase session, TableFilesGroup parentGroup) : 
                base (session, parentGroup, "TbClsAna")
        {
        }

        protected override void InitDataHolder(SyncSessionBase session)
        {
            // DataSelectOne is built with only the name, so no WHERE condition or filter columns
            // are set.
            dataHolder.AddDataSelect(new DataSelectOne(name)
            {
                PublishedColumns = GetPublishedColumns("TbClsAna")
            });
        }

    }
}
