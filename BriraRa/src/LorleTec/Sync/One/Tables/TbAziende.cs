/*
 * Defines the local TbAziende table, with one row per Cod, and sets up how those rows are
 * downloaded. Unlike the other tables here, it registers two SQL FROM clauses instead of a filter
 * condition and does not override InPartitionData. The first clause reads SysSyncData entries for
 * this table within a range of log ids. The second reads the matching TbAziende row directly.
 */
using LorleTec.Sync.Common;

using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Internal.Core;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using LorleTec.Internal.Core.Extensions;
using System;

namespace LorleTec.Sync.One.Tables
{
    public class TbAziende : TableFileOne
    {
        protected override string SqlSchema
        {
            get { return @"CREATE TABLE [TbAziende](
	[Cod] smallint NOT NULL,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[Des] varchar(50) NULL COLLATE NOCASE,
	[PercMar] decimal(8, 4) NULL,
CONSTRAINT PK_TbAziende PRIMARY KEY(
	[Cod]
)
)
"; }
        }

        protected override string[] SqlTriggersSysTrack { get { return null; } }

        /// <summary>
        /// The column list matches SqlSchema in order. Only Cod and Guid are non-nullable.
        /// </summary>
        protected DataColumns GetPublishedColumns(string dataSelect)
        {
            return new DataColumns(dataSelect)
            .AddColumn("Cod", StorageType.Short, false)
            .AddColumn("Guid", StorageType.Guid, false)
            .AddColumn("StaRec", StorageType.Byte, true)
            .AddColumn("VerRec", StorageType.Long, true)
            .AddColumn("DataIns", StorageType.Date, true)
            .AddColumn("DataMod", StorageType.Date, true)
            .AddColumn("UidIns", StorageType.Text, true)
            .AddColumn("UidMod", StorageType.Text, true)
            .AddColumn("Des", StorageType.Text, true)
            .AddColumn("PercMar", StorageType.Decimal, true);
        }

        public TbAziende(SyncSessionBase session, TableFilesGroup parentGroup)
            : base(session, parentGroup, @"TbAziende")
        {
        }

        protected override void InitDataHolder(SyncSessionBase session)
        {
            // The left join keeps every matching SysSyncData entry even when no TbAziende row
            // joins it; those results carry nulls in the table columns. Only entries with Id above
            // <FILTER_PRECSYNCDATAID> and up to <FILTER_MAXSYNCDATAID> are read, so bounds of 100
            // and 150 return ids 101 through 150, in id order. PubId is joined to Cod, so the
            // row's code serves as the publication id.
            string downloadSqlFrom = "from SysSyncData left join <TABLENAME> on SysSyncData.PubId = <TABLENAME>.Cod and SysSyncData.GuidRec = <TABLENAME>.Guid where SysSyncData.PubId = <FILTER_PUBID> and SysSyncData.Tabella = '<TABLENAME>' and SysSyncData.Id > <FILTER_PRECSYNCDATAID> and SysSyncData.Id <= <FILTER_MAXSYNCDATAID> order by SysSyncData.id";
            string directSqlFrom = @"from <TABLENAME> where Cod = <FILTER_PUBID>"; // solo per download, il filtro su Az non serve

            this.dataHolder.AddDataSelect(new DataSelectOne(name, downloadSqlFrom, directSqlFrom)
            {
                PublishedColumns = GetPublishedColumns("TbAziende")
            });
        }

    }
}
