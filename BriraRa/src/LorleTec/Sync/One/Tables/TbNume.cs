/*
 * Describes the TbNume table for synchronization and limits it to recent years and to codes used
 * by TbDocTipo. InitDataHolder builds an initial filter from the current year and TbDocTipo's own
 * filter. It also builds two SQL bodies that join TbDocTipo on CodNume. InPartitionData repeats
 * only the year limit on single rows. Both read DateTime.Now separately, so the cutoff year moves
 * forward with the local clock.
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
    public class TbNume : TableFileOne
    {
        protected override string SqlSchema
        {
            get
            {
                return @"
CREATE TABLE [TbNume](
	[Az] smallint NOT NULL,
	[Cod] varchar(3) NOT NULL COLLATE NOCASE,
	[Anno] smallint NOT NULL,
	[Serie] varchar(2) NOT NULL COLLATE NOCASE,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[Nr] int NULL,
	[Data] datetime NULL,
CONSTRAINT PK_TbNume PRIMARY KEY(
	[Az],
	[Cod],
	[Anno],
	[Serie]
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
                .AddColumn("Anno", StorageType.Int16, false)
                .AddColumn("Serie", StorageType.String, false)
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

        public TbNume(SyncSessionBase session, TableFilesGroup parentGroup) :
            base(session, parentGroup, "TbNume", "TbDocTipo")
        {
        }

        protected override void InitDataHolder(SyncSessionBase session)
        {
            string filter = "TbNume.Anno >= {0}";

            string whereInitSql;
            var dNow = DateTime.Now;
            // Keeps the current year and the two before it. When the local clock reads year N, the
            // filter becomes TbNume.Anno >= N-2, with the number formatted by ToSql.
            whereInitSql = string.Format(filter, (dNow.Year - 2).ToSql());
            // ANDs TbDocTipo's initial filter, wrapped in parentheses so that an OR inside it
            // cannot widen the year condition.
            whereInitSql += " and (" + TbDocTipo.SqlWhereInit() + ")";

            // Journal form: the left joins keep SysSyncData entries in the Id range even when no
            // TbNume or TbDocTipo row matches.
            string dataSelectSql = "from SysSyncData left join <TABLENAME> on SysSyncData.PubId = <TABLENAME>.Az and SysSyncData.GuidRec = <TABLENAME>.Guid left join TbDocTipo on TbDocTipo.Az = <TABLENAME>.Az and TbDocTipo.CodNume = <TABLENAME>.Cod where SysSyncData.PubId = <FILTER_PUBID> and SysSyncData.Tabella = '<TABLENAME>' and SysSyncData.Id > <FILTER_PRECSYNCDATAID> and SysSyncData.Id <= <FILTER_MAXSYNCDATAID> order by SysSyncData.id";
            // The direct form uses an inner join, so numbering rows whose Cod is not used as
            // CodNume by any TbDocTipo row are not read at all.
            string dataSelectSqlNoJournaling = "from <TABLENAME> inner join TbDocTipo on TbDocTipo.Az = <TABLENAME>.Az and TbDocTipo.CodNume = <TABLENAME>.Cod where <TABLENAME>.Az = <FILTER_PUBID>";
            DataColumns publishedColumns = GetPublishedColumns("TbNume");

            dataHolder.AddDataSelect(new DataSelectOne(name, dataSelectSql, dataSelectSqlNoJournaling, whereInitSql)
            {
                PublishedColumns = publishedColumns,
                FilterColumns = publishedColumns.GetColumns("Anno")
            });
        }

        protected override bool InPartitionData(string dataSelectName, Internal.Core.Data.Virtual.IKeyValuePair dataRow, SyncSessionBase session)
        {
            // Only the year test is repeated here; the TbDocTipo part of the SQL filter is not
            // checked per row.
            return base.InPartitionData(dataSelectName, dataRow, session)
                   && dataRow.Field<short>("Anno") >= (DateTime.Now.Year - 2);
        }
    }
}
