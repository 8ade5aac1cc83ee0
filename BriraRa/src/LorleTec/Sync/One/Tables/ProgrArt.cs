/*
 * Describes an article-level table of stock quantities and costs to the sync layer, keyed by Az
 * and CodArt and tied to Articoli. It follows the same pattern as the other tables: a create
 * script, a published column list that mirrors it, and one DataSelectOne with a change-log query,
 * a direct query and the Articoli init filter.
 */
using System;
using LorleTec.Sync.Common;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using LorleTec.Internal.Core.Data;
using LorleTec.Internal.Core.Data.Virtual;

namespace LorleTec.Sync.One.Tables
{
    public class ProgrArt : TableFileOne
    {
		/// <summary>
		/// Guid is unique on its own and is the value matched against SysSyncData.GuidRec. The
		/// primary key allows one row per article code within an Az.
		/// </summary>
		protected override string SqlSchema => @"
CREATE TABLE [ProgrArt](
	[Az] smallint NOT NULL,
	[CodArt] varchar(20) NOT NULL COLLATE NOCASE,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[OAPDataCons] datetime NULL,
	[OAPQtaMag] decimal(18, 6) NULL,
	[CostUlt] decimal(18, 6) NULL,
	[CostMed] decimal(18, 6) NULL,
CONSTRAINT PK_ProgrArt PRIMARY KEY(
	[Az],
	[CodArt]
)
)
";
        /// <summary>
        /// Mirrors SqlSchema column for column. Only Az, CodArt and Guid are non-nullable, and the
        /// decimal(18, 6) columns map to Numeric.
        /// </summary>
        protected DataColumns GetPublishedColumns(string dataSelect)
        {
            DataColumns result = new DataColumns(dataSelect); 
            result.AddColumn("Az", StorageType.Int16, false);
            result.AddColumn("CodArt", StorageType.String, false);
            result.AddColumn("Guid", StorageType.Guid, false);
            result.AddColumn("StaRec", StorageType.SByte, true);
            result.AddColumn("VerRec", StorageType.Int64, true);
            result.AddColumn("DataIns", StorageType.DateTime, true);
            result.AddColumn("DataMod", StorageType.DateTime, true);
            result.AddColumn("UidIns", StorageType.String, true);
            result.AddColumn("UidMod", StorageType.String, true);
            result.AddColumn("OAPDataCons", StorageType.DateTime, true);
            result.AddColumn("OAPQtaMag", StorageType.Numeric, true);
            result.AddColumn("CostUlt", StorageType.Numeric, true);
            result.AddColumn("CostMed", StorageType.Numeric, true);
            return result;
        }
        protected override string[] SqlTriggersSysTrack => null;

        /// <summary>
        /// Chains with a null parent group.
        /// </summary>
        public ProgrArt(SyncSessionBase session) : this(session, null)
        {
        }

        /// <summary>
        /// "Articoli" names the table both queries join on Az and Cod.
        /// </summary>
        public ProgrArt(SyncSessionBase session, TableFilesGroup parentGroup)
            : base(session, parentGroup, "ProgrArt", "Articoli")
        {
        }

        protected override void InitDataHolder(SyncSessionBase session)
        {
            #region usato da GetDataRowsToAccountingForMobileFromSessionData
            // The left joins keep every change-log entry in the window, including entries whose
            // ProgrArt row or article row is missing; those come back with null columns. The id
            // range is exclusive below and inclusive above, and results are ordered by log id.
            string sSqlWhere = "from SysSyncData left join <TABLENAME> on SysSyncData.PubId = <TABLENAME>.Az and SysSyncData.GuidRec = <TABLENAME>.Guid" +
                " left join Articoli on Articoli.Az = <TABLENAME>.Az and Articoli.Cod = <TABLENAME>.CodArt" +
                " where SysSyncData.PubId = <FILTER_PUBID> and SysSyncData.Tabella = '<TABLENAME>'" +
                " and SysSyncData.Id > <FILTER_PRECSYNCDATAID> and SysSyncData.Id <= <FILTER_MAXSYNCDATAID> order by SysSyncData.id";
            #endregion

            #region usato da GetDataRowsFromQuery e GetUpdateS
            // The inner join drops any ProgrArt row whose CodArt has no Articoli record in the
            // same Az.
            string sSqlSelect = "from <TABLENAME> inner join Articoli on Articoli.Az = <TABLENAME>.Az and Articoli.Cod = <TABLENAME>.CodArt" +
                " where <TABLENAME>.Az = <FILTER_PUBID>";
            #endregion

            // The Articoli init filter is reused as the extra filter, which works because both
            // queries expose Articoli columns.
            dataHolder.AddDataSelect(new DataSelectOne(name, sSqlWhere, sSqlSelect, Articoli.GetSqlWhereInit(session))
            {
                PublishedColumns = GetPublishedColumns(nameof(ProgrArt)),
            });
        }
    }
}
