/*
 * Publishes commission entries for the agents reachable from the session, limited to entries whose
 * validity period overlaps the next 30 days. InitDataHolder builds the SQL filter from the current
 * date and an agent-list placeholder, and registers it through the single-filter DataSelectOne
 * constructor. InPartitionData applies the same agent and date tests to a fetched row. It expands
 * the agent placeholder through the data select registered under that name. Both methods read
 * DateTime.Now separately.
 */
using System;
using LorleTec.Sync.Common;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using LorleTec.Internal.Core.Data;
using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Core;
using LorleTec.Internal.Core.Extensions;

namespace LorleTec.Sync.One.Tables
{
    public class Provv : TableFileOne
	{
		/// <summary>
		/// The ten-column primary key includes the DaData and AData bounds. The same agent,
		/// article, customer, classes and promo can therefore hold several rows that differ only by
		/// date range.
		/// </summary>
		protected override string SqlSchema => @"
CREATE TABLE [Provv](
	[Az] smallint NOT NULL,
	[CodAge] varchar(5) NOT NULL COLLATE NOCASE,
	[CodArt] varchar(20) NOT NULL COLLATE NOCASE,
	[AnaTipo] varchar(1) NOT NULL COLLATE NOCASE,
	[AnaCod] int NOT NULL,
	[CodClsAna] varchar(5) NOT NULL COLLATE NOCASE,
	[CodClsArt] varchar(5) NOT NULL COLLATE NOCASE,
	[CodPromo] varchar(5) NOT NULL COLLATE NOCASE,
	[DaData] datetime NOT NULL,
	[AData] datetime NOT NULL,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[Perc] decimal(8, 4) NULL,
	[Valore] decimal(18, 6) NULL,
CONSTRAINT PK_Provv PRIMARY KEY(
	[Az],
	[CodAge],
	[CodArt],
	[AnaTipo],
	[AnaCod],
	[CodClsAna],
	[CodClsArt],
	[CodPromo],
	[DaData],
	[AData]
)
)
";
		/// <summary>
		/// Mirrors SqlSchema, with every key column, including both dates, non-nullable.
		/// </summary>
		protected DataColumns GetPublishedColumns(string dataSelect)
        {
            DataColumns result = new DataColumns(dataSelect); 
            result.AddColumn("Az", StorageType.Int16, false);
            result.AddColumn("CodAge", StorageType.String, false);
            result.AddColumn("CodArt", StorageType.String, false);
            result.AddColumn("AnaTipo", StorageType.String, false);
            result.AddColumn("AnaCod", StorageType.Int32, false);
            result.AddColumn("CodClsAna", StorageType.String, false);
            result.AddColumn("CodClsArt", StorageType.String, false);
            result.AddColumn("CodPromo", StorageType.String, false);
            result.AddColumn("DaData", StorageType.DateTime, false);
            result.AddColumn("AData", StorageType.DateTime, false);
            result.AddColumn("Guid", StorageType.Guid, false);
            result.AddColumn("StaRec", StorageType.SByte, true);
            result.AddColumn("VerRec", StorageType.Int64, true);
            result.AddColumn("DataIns", StorageType.DateTime, true);
            result.AddColumn("DataMod", StorageType.DateTime, true);
            result.AddColumn("UidIns", StorageType.String, true);
            result.AddColumn("UidMod", StorageType.String, true);
            result.AddColumn("Perc", StorageType.Numeric, true);
            result.AddColumn("Valore", StorageType.Numeric, true);
            return result;
        }
        protected override string[] SqlTriggersSysTrack => null;

        /// <summary>
        /// Only the table name is passed to the base constructor. No other table is joined, and the
        /// filter reads only Provv columns and the placeholder.
        /// </summary>
        public Provv(SyncSessionBase session, TableFilesGroup parentGroup)
            : base(session, parentGroup, "Provv")
        {
        }

        protected override void InitDataHolder(SyncSessionBase session)
        {
			// Date only, so the bounds run from the start of today.
			var today = DateTime.Now.Date;

			// Selects rows whose range overlaps today through today plus 30. A row that ended
			// yesterday fails on AData. A row starting 30 days ahead passes, while one starting 31
			// days ahead fails on DaData. The agent list stays a placeholder here.
			string whereClause = $"<TABLENAME>.CodAge in <TBAGENTIREL_CODFIGLIO_LIST> and " +
				$"<TABLENAME>.AData >= {Conversions.ToSql(today)} and <TABLENAME>.DaData <= {Conversions.ToSql(today.AddDays(30))}";

			var publishedColumns = GetPublishedColumns(nameof(Provv));
			// No change-log or direct-select query is given; only the filter and the columns it
			// reads are registered.
			dataHolder.AddDataSelect(new DataSelectOne(name, whereClause)
            {
                PublishedColumns = publishedColumns,
				FilterColumns = publishedColumns.GetColumns("CodAge", "DaData", "AData"),
            });
        }

		protected override bool InPartitionData(string dataSelectName, IKeyValuePair dataRow, SyncSessionBase session)
		{
			// Recomputed here, so the window matches the SQL only when both run on the same day.
			var today = DateTime.Now.Date;
			// Uppercasing both the row's code and the expanded list makes the match
			// case-insensitive, in line with the COLLATE NOCASE columns.
			string dataCodAge = dataRow.Field<string>("CodAge").ToUpper();
			// Expands the same placeholder the SQL uses, through the data select registered under
			// dataSelectName.
			string codAges = this.DataHolder.DataSelects[dataSelectName].RetrieveCustomTagsSqlValue("<TBAGENTIREL_CODFIGLIO_LIST>", session).ToUpper();

			// The code is searched for with surrounding single quotes, so the expanded list must
			// quote each code. The quotes stop a code like A1 from matching inside 'A10'. The date
			// tests repeat the SQL window.
			return base.InPartitionData(dataSelectName, dataRow, session) && (
				codAges.Contains($@"'{dataCodAge}'") && dataRow.Field<DateTime>("AData") >= today && dataRow.Field<DateTime>("DaData") <= today.AddDays(30));
		}
	}
}
