/*
 * Publishes per-warehouse article figures: stock, open sales and purchase order totals, and
 * available stock. A row is selected only when at least one of those four figures is non-zero, its
 * warehouse has VisMob set to 1, and the Articoli init filter matches. InPartitionData repeats the
 * non-zero test in memory, but only while the session is in its init phase. The create script and
 * the published column list must stay aligned.
 */
using System;
using LorleTec.Sync.Common;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using LorleTec.Internal.Core.Data;
using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Internal.Core.Extensions;

namespace LorleTec.Sync.One.Tables
{
    public class ProgrSta : TableFileOne
    {
		/// <summary>
		/// Keyed by Az, CodMag and CodArt. The four decimal figures are the ones both filters test.
		/// </summary>
		protected override string SqlSchema => @"
CREATE TABLE [ProgrSta](
	[Az] smallint NOT NULL,
	[CodMag] int NOT NULL,
	[CodArt] varchar(20) NOT NULL COLLATE NOCASE,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[Esis] decimal(18, 6) NULL,
	[TotOrdVen] decimal(18, 6) NULL,
	[TotOrdAcq] decimal(18, 6) NULL,
	[ArtEsisDisp] decimal(18, 6) NULL,
CONSTRAINT PK_ProgrSta PRIMARY KEY(
	[Az],
	[CodMag],
	[CodArt]
)
)
";
        /// <summary>
        /// Same order and nullability as SqlSchema. The four figure columns are nullable.
        /// </summary>
        protected DataColumns GetPublishedColumns(string dataSelect)
        {
            DataColumns result = new DataColumns(dataSelect); 
            result.AddColumn("Az", StorageType.Int16, false);
            result.AddColumn("CodMag", StorageType.Int32, false);
            result.AddColumn("CodArt", StorageType.String, false);
            result.AddColumn("Guid", StorageType.Guid, false);
            result.AddColumn("StaRec", StorageType.SByte, true);
            result.AddColumn("VerRec", StorageType.Int64, true);
            result.AddColumn("DataIns", StorageType.DateTime, true);
            result.AddColumn("DataMod", StorageType.DateTime, true);
            result.AddColumn("UidIns", StorageType.String, true);
            result.AddColumn("UidMod", StorageType.String, true);
            result.AddColumn("Esis", StorageType.Numeric, true);
            result.AddColumn("TotOrdVen", StorageType.Numeric, true);
            result.AddColumn("TotOrdAcq", StorageType.Numeric, true);
            result.AddColumn("ArtEsisDisp", StorageType.Numeric, true);
            return result;
        }
        protected override string[] SqlTriggersSysTrack => null;

        public ProgrSta(SyncSessionBase session) : this(session, null)
        {
        }

        /// <summary>
        /// The names "Articoli" and "TbMag" match the tables joined in both queries. The where
        /// clause also reads TbMag.VisMob.
        /// </summary>
        public ProgrSta(SyncSessionBase session, TableFilesGroup parentGroup)
            : base(session, parentGroup, "ProgrSta", "Articoli", "TbMag")
        {
        }

        protected override void InitDataHolder(SyncSessionBase session)
        {
			// A row passes if any one of the four figures is non-zero, for example Esis 0 with
			// TotOrdVen 5. coalesce treats a null VisMob as 0, so a warehouse without the flag set
			// is excluded. The Articoli filter is parenthesised so its own "or" terms stay
			// grouped.
			string whereClause = "(<TABLENAME>.Esis <> 0 or <TABLENAME>.TotOrdVen <> 0 or <TABLENAME>.TotOrdAcq <> 0 or <TABLENAME>.ArtEsisDisp <> 0) and coalesce(TbMag.VisMob, 0) = 1 " +
				"and (" + Articoli.GetSqlWhereInit(session) + ")";

            #region usato da GetDataRowsToAccountingForMobileFromSessionData
            // The left joins keep every log entry in the id window, with nulls where the row,
            // article or warehouse is missing. Entries are ordered by log id.
            string sSqlWhere = "from SysSyncData left join <TABLENAME> on SysSyncData.PubId = <TABLENAME>.Az and SysSyncData.GuidRec = <TABLENAME>.Guid" +
                " left join Articoli on Articoli.Az = <TABLENAME>.Az and Articoli.Cod = <TABLENAME>.CodArt" +
				" left join TbMag on TbMag.Az = <TABLENAME>.Az and TbMag.Cod = <TABLENAME>.CodMag" +
                " where SysSyncData.PubId = <FILTER_PUBID> and SysSyncData.Tabella = '<TABLENAME>'" +
                " and SysSyncData.Id > <FILTER_PRECSYNCDATAID> and SysSyncData.Id <= <FILTER_MAXSYNCDATAID> order by SysSyncData.id";
            #endregion

            #region usato da GetDataRowsFromQuery e GetUpdateS
            // The inner joins drop rows whose article or warehouse is absent for that Az.
            string sSqlSelect = "from <TABLENAME> inner join Articoli on Articoli.Az = <TABLENAME>.Az and Articoli.Cod = <TABLENAME>.CodArt" +
                " inner join TbMag on TbMag.Az = <TABLENAME>.Az and TbMag.Cod = <TABLENAME>.CodMag" +
                " where <TABLENAME>.Az = <FILTER_PUBID>";
            #endregion

            // FilterColumns names the four figures the where clause and InPartitionData test.
            var publishedColumns = GetPublishedColumns(nameof(ProgrSta));
			dataHolder.AddDataSelect(new DataSelectOne(name, sSqlWhere, sSqlSelect, whereClause)
            {
                PublishedColumns = publishedColumns,
				FilterColumns = publishedColumns.GetColumns("Esis", "TotOrdVen", "TotOrdAcq", "ArtEsisDisp"),
            });
        }

		/// <summary>
		/// When the session is not in its init phase, inPartitionForInit is true and the result
		/// equals the base check. In the init phase, a row with all four figures at 0 fails. Unlike
		/// the SQL, this check does not look at TbMag.VisMob. The non-short-circuit &amp; evaluates
		/// the base check in every case, but gives the same truth value as &amp;&amp;.
		/// </summary>
		protected override bool InPartitionData(string dataSelectName, IKeyValuePair dataRow, SyncSessionBase session)
		{
			bool inPartitionForInit = !session.IsInit || (session.IsInit &&
				(dataRow.Field<decimal>("Esis") != 0 || dataRow.Field<decimal>("TotOrdVen") != 0 ||
					dataRow.Field<decimal>("TotOrdAcq") != 0 || dataRow.Field<decimal>("ArtEsisDisp") != 0));
			return base.InPartitionData(dataSelectName, dataRow, session) & inPartitionForInit;
		}
	}
}
