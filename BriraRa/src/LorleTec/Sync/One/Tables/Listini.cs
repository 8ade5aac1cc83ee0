/*
 * Defines a synchronised price list table and selects the price rows a partition receives.
 * InitDataHolder builds one data selection with two join clauses. One reads changes from the
 * SysSyncData log between the previous and maximum sync ids, and the other reads the whole table
 * for a resync. Both left-join TbListini so the list header's VisMob flag can be tested. The row
 * filter keeps customer or generic rows whose validity window is current or upcoming, and
 * InPartitionData re-checks the AnaTipo and date parts on a single row.
 */
using System;
using System.Data.Common;
using LorleTec.Core;
using LorleTec.Internal.Core;
using LorleTec.Internal.Core.Data;
using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Sync.Common;
using LorleTec.Internal.Core.Extensions;
using StorageType = LorleTec.Internal.Core.Data.DatabaseSchema.StorageType;

namespace LorleTec.Sync.One.Tables
{
    public class Listini: TableFileOne
    {
        protected override string SqlSchema
        {
            get 
            {
                return @"
CREATE TABLE [Listini](
	[Az] smallint NOT NULL,
	[CodArt] varchar(20) NOT NULL COLLATE NOCASE,
	[AnaTipo] varchar(1) NOT NULL COLLATE NOCASE,
	[AnaCod] int NOT NULL,
	[Cod] varchar(3) NOT NULL COLLATE NOCASE,
	[CodUm] varchar(3) NOT NULL COLLATE NOCASE,
	[CodClsAna] varchar(5) NOT NULL COLLATE NOCASE,
	[CodClsArt] varchar(5) NOT NULL COLLATE NOCASE,
	[DaData] datetime NOT NULL,
	[AData] datetime NOT NULL,
	[AQta] decimal(18, 6) NOT NULL,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[Prz] decimal(18, 6) NULL,
	[CodPromo] varchar(5) NULL COLLATE NOCASE,
	[Netto] bit NULL,
CONSTRAINT PK_Listini PRIMARY KEY(
    [Az],
	[CodArt],
	[AnaTipo],
	[AnaCod],
	[Cod],
	[CodUm],
	[CodClsAna],
	[CodClsArt],
	[DaData],
	[AData],
	[AQta]
)
)
";  
            }
        }
        /// <summary>
        /// Every column up to Guid belongs to the primary key or is unique and is marked
        /// non-nullable; the rest follow the NULL columns of the schema.
        /// </summary>
        protected DataColumns GetPublishedColumns(string dataSelect)
        {
            DataColumns res = new DataColumns(dataSelect)
                .AddColumn(@"Az", StorageType.Int16, false)
				.AddColumn(@"CodArt", StorageType.AnsiString, false)
				.AddColumn(@"AnaTipo", StorageType.AnsiString, false)
				.AddColumn(@"AnaCod", StorageType.Int32, false)
				.AddColumn(@"Cod", StorageType.AnsiString, false)
				.AddColumn(@"CodUm", StorageType.AnsiString, false)
				.AddColumn(@"CodClsAna", StorageType.AnsiString, false)
				.AddColumn(@"CodClsArt", StorageType.AnsiString, false)
				.AddColumn(@"DaData", StorageType.DateTime, false)
				.AddColumn(@"AData", StorageType.DateTime, false)
				.AddColumn(@"AQta", StorageType.Decimal, false)
				.AddColumn(@"Guid", StorageType.Guid, false)
				.AddColumn(@"StaRec", StorageType.Byte, true)
				.AddColumn(@"VerRec", StorageType.Int64, true)
				.AddColumn(@"DataIns", StorageType.DateTime, true)
				.AddColumn(@"DataMod", StorageType.DateTime, true)
				.AddColumn(@"UidIns", StorageType.AnsiString, true)
				.AddColumn(@"UidMod", StorageType.AnsiString, true)
				.AddColumn(@"Prz", StorageType.Decimal, true)
				.AddColumn(@"CodPromo", StorageType.AnsiString, true)
				.AddColumn(@"Netto", StorageType.Boolean, true)
            ;
            return res;
        }
        protected override string[] SqlTriggersSysTrack
        {
            get { return null; }
        }
        /// <summary>
        /// Besides the table name the base receives TbListini, the header table that both join
        /// clauses below use.
        /// </summary>
        public Listini(SyncSessionBase session, TableFilesGroup parentGroup)
            : base(session, parentGroup, "Listini", "TbListini")
        {
        }
        protected override void InitDataHolder(SyncSessionBase session)
        {
            // The date of this call is written into the SQL text as a literal, while
            // InPartitionData reads the clock again on each call.
            DateTime today = DateTime.Now.Date;
            string dateNow = today.ToSql();
            // Incremental reading joins each SysSyncData entry for this table in the publication,
            // with an id in the range (previous, max], back to its row by Guid, in log order. The
            // left join yields a result row for an entry even when no table row has its Guid.
            string filter_datainid_join = "from SysSyncData left join <TABLENAME> on SysSyncData.PubId = <TABLENAME>.Az and SysSyncData.GuidRec = <TABLENAME>.Guid"
                + " left join TbListini on <TABLENAME>.Az = TbListini.Az and TbListini.Cod = <TABLENAME>.Cod"
                + " where SysSyncData.PubId = <FILTER_PUBID> and SysSyncData.Tabella = '<TABLENAME>' and SysSyncData.Id > <FILTER_PRECSYNCDATAID>"
                    + " and SysSyncData.Id <= <FILTER_MAXSYNCDATAID> order by SysSyncData.id";
            // Resync reading takes every row of the publication, with the same TbListini join.
            string filter_dataresync_join = "from <TABLENAME> left join TbListini on <TABLENAME>.Az = TbListini.Az and TbListini.Cod = <TABLENAME>.Cod"
                + " where <TABLENAME>.Az = <FILTER_PUBID>";
            DataColumns allColumns = GetPublishedColumns(name);//data_select_table
            // A price row passes when it has no matching list header (the left join leaves Cod
            // null), its list code is empty or '0', or the header's VisMob is 1, with null
            // counting as 0.
            string analysis_list_filter = "TbListini.Cod IS NULL OR TbListini.Cod = '' OR TbListini.Cod = '0' OR coalesce(TbListini.VisMob, 0) = 1";
            // Taking today as day 0: a row running from day -10 to day 5 passes the first branch
            // because it ends on or after today and starts within 30 days. A row starting on day
            // 40 fails that branch but passes the second because it starts on or after today. A
            // row that ended on day -1 fails both.
            dataHolder.AddDataSelect
            (
            new DataSelectOne(name, filter_datainid_join, filter_dataresync_join,
                   "(<TABLENAME>.AnaTipo = 'C' OR <TABLENAME>.AnaTipo = '') AND ((<TABLENAME>.AData >= " + dateNow + " AND <TABLENAME>.DaData <= " + today.AddDays(30).ToSql() + ") OR (<TABLENAME>.DaData >= " + dateNow 
                   + ")) AND (" + analysis_list_filter + ")"
                )
                {
                    PublishedColumns = allColumns,
					FilterColumns = allColumns.GetColumns(@"DaData", @"AData", @"AnaTipo"),
                }
            );
        }
        protected override bool/*IN PARTITION TABLE*/InPartitionData(string dataSelectName, IKeyValuePair/*data_row*/ dataRow, SyncSessionBase session)
        {
            DateTime today = DateTime.Now.Date; 
            // AnaTipo 'C' in any case or an empty string passes, while null fails both tests. The
            // dates need only AData or DaData on or after today; the 30-day bound and the
            // TbListini test of the SQL filter are not repeated here.
            return base.InPartitionData(dataSelectName, dataRow, session) &&
                ((string.Compare(dataRow.Field<string>(@"AnaTipo"), "C", true) == 0 || dataRow.Field<string>(@"AnaTipo") == "")
                    && (dataRow.Field<DateTime>(@"AData") >= today || dataRow.Field<DateTime>(@"DaData") >= today)); 
        }
    }
}
