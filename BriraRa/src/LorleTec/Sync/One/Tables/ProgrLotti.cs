/*
 * Publishes per-lot stock by warehouse and article, and only lots with positive stock are
 * selected. The same rule is applied twice: as SQL in the where clause built by InitDataHolder,
 * and in memory by InPartitionData on rows already fetched. Both queries join Articoli and TbMag,
 * matching the two extra names passed to the base constructor. SqlSchema and GetPublishedColumns
 * list the same columns in the same order.
 */
using System;
using LorleTec.Sync.Common;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using LorleTec.Internal.Core.Data;
using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Internal.Core.Extensions;

namespace LorleTec.Sync.One.Tables
{
    public class ProgrLotti : TableFileOne
    {
		/// <summary>
		/// Rows are keyed by Az, CodMag, CodArt and CodLotto. Esis is the only value column and the
		/// only one the filters test.
		/// </summary>
		protected override string SqlSchema => @"
CREATE TABLE [ProgrLotti](
	[Az] smallint NOT NULL,
	[CodMag] int NOT NULL,
	[CodArt] varchar(20) NOT NULL COLLATE NOCASE,
	[CodLotto] varchar(20) NOT NULL COLLATE NOCASE,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[Esis] decimal(18, 6) NULL,
CONSTRAINT PK_ProgrLotti PRIMARY KEY(
	[Az],
	[CodMag],
	[CodArt],
	[CodLotto]
)
)
";
        /// <summary>
        /// Mirrors SqlSchema. Esis is nullable here, as it is in the schema.
        /// </summary>
        protected DataColumns GetPublishedColumns(string dataSelect)
        {
            DataColumns result = new DataColumns(dataSelect); 
            result.AddColumn("Az", StorageType.Int16, false);
            result.AddColumn("CodMag", StorageType.Int32, false);
            result.AddColumn("CodArt", StorageType.String, false);
            result.AddColumn("CodLotto", StorageType.String, false);
            result.AddColumn("Guid", StorageType.Guid, false);
            result.AddColumn("StaRec", StorageType.SByte, true);
            result.AddColumn("VerRec", StorageType.Int64, true);
            result.AddColumn("DataIns", StorageType.DateTime, true);
            result.AddColumn("DataMod", StorageType.DateTime, true);
            result.AddColumn("UidIns", StorageType.String, true);
            result.AddColumn("UidMod", StorageType.String, true);
            result.AddColumn("Esis", StorageType.Numeric, true);
            return result;
        }
        protected override string[] SqlTriggersSysTrack => null;

        public ProgrLotti(SyncSessionBase session) : this(session, null)
        {
        }

        /// <summary>
        /// The names "Articoli" and "TbMag" match the two tables joined in InitDataHolder.
        /// </summary>
        public ProgrLotti(SyncSessionBase session, TableFilesGroup parentGroup)
            : base(session, parentGroup, "ProgrLotti", "Articoli", "TbMag")
        {
        }

        protected override void InitDataHolder(SyncSessionBase session)
        {
			// Combines the positive-stock rule with the Articoli init filter. The filter is
			// wrapped in parentheses so an "or" inside it cannot escape the "and". A lot with Esis
			// 0 or a negative value is excluded, and so is one with a null Esis, since a null
			// comparison is not true.
			string whereClause = $"<TABLENAME>.Esis > 0 and ({Articoli.GetSqlWhereInit(session)})";

            #region usato da GetDataRowsToAccountingForMobileFromSessionData
            // Three left joins keep every log entry in the id window even when the lot, article or
            // warehouse row is missing. The warehouse is matched by Az and CodMag against
            // TbMag.Cod.
            string sSqlWhere = "from SysSyncData left join <TABLENAME> on SysSyncData.PubId = <TABLENAME>.Az and SysSyncData.GuidRec = <TABLENAME>.Guid" +
                " left join Articoli on Articoli.Az = <TABLENAME>.Az and Articoli.Cod = <TABLENAME>.CodArt" +
				" left join TbMag on TbMag.Az = <TABLENAME>.Az and TbMag.Cod = <TABLENAME>.CodMag" +
                " where SysSyncData.PubId = <FILTER_PUBID> and SysSyncData.Tabella = '<TABLENAME>'" +
                " and SysSyncData.Id > <FILTER_PRECSYNCDATAID> and SysSyncData.Id <= <FILTER_MAXSYNCDATAID> order by SysSyncData.id";
            #endregion

            #region usato da GetDataRowsFromQuery e GetUpdateS
            // The inner joins drop lots whose article or warehouse does not exist in the same Az.
            string sSqlSelect = "from <TABLENAME> inner join Articoli on Articoli.Az = <TABLENAME>.Az and Articoli.Cod = <TABLENAME>.CodArt" +
                " inner join TbMag on TbMag.Az = <TABLENAME>.Az and TbMag.Cod = <TABLENAME>.CodMag" +
                " where <TABLENAME>.Az = <FILTER_PUBID>";
            #endregion

            // The column list is built once so that FilterColumns can pick Esis out of the same
            // set.
            var publishedColumns = GetPublishedColumns(nameof(ProgrLotti));
			dataHolder.AddDataSelect(new DataSelectOne(name, sSqlWhere, sSqlSelect, whereClause)
            {
                PublishedColumns = publishedColumns,
				FilterColumns = publishedColumns.GetColumns("Esis"),
            });
        }

		/// <summary>
		/// Repeats the SQL stock test on a fetched row. A lot whose Esis has fallen to 0 fails here
		/// even when the base check passes, because both conditions must hold.
		/// </summary>
		protected override bool InPartitionData(string dataSelectName, IKeyValuePair dataRow, SyncSessionBase session)
		{
			return base.InPartitionData(dataSelectName, dataRow, session) 
				&& dataRow.Field<decimal>("Esis") > 0;
		}
	}
}
