/*
 * Describes a table of per-record totals and credit figures to the sync layer: its create script,
 * the matching published column list, and the queries that read it. InitDataHolder registers one
 * DataSelectOne that carries two query bodies and the Anag init filter. One body is driven by the
 * SysSyncData change log and the other reads the table directly. Each column appears in both
 * SqlSchema and GetPublishedColumns, so adding or changing a column means editing both.
 */
using System;
using LorleTec.Sync.Common;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using LorleTec.Internal.Core.Data;
using LorleTec.Internal.Core.Data.Virtual;

namespace LorleTec.Sync.One.Tables
{
    public class ProgrAnag : TableFileOne
	{
		/// <summary>
		/// Rows are keyed by the Az, AnaTipo, AnaCod and CodDest combination. Guid is separately
		/// unique and is the value SysSyncData.GuidRec is matched against in the change-log query.
		/// </summary>
		protected override string SqlSchema => @"CREATE TABLE [ProgrAnag](
	[Az] smallint NOT NULL,
	[AnaTipo] varchar(1) NOT NULL COLLATE NOCASE,
	[AnaCod] int NOT NULL,
	[CodDest] varchar(10) NOT NULL COLLATE NOCASE,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[TotBVDaFat] decimal(18, 2) NULL,
	[TotBVImpPag] decimal(18, 2) NULL,
	[FidoCon] decimal(18, 2) NULL,
	[FidoRes] decimal(18, 2) NULL,
	[ResMeseRif] int NULL,
	[ResTotFatPrec] decimal(18, 2) NULL,
	[ResTotBVDaFatPrec] decimal(18, 2) NULL,
	[ResTotFat] decimal(18, 2) NULL,
	[ResTotBVDaFat] decimal(18, 2) NULL,
	[ResUti] decimal(18, 2) NULL,
CONSTRAINT PK_ProgrAnag PRIMARY KEY(
	[Az],
	[AnaTipo],
	[AnaCod],
	[CodDest]
)
)
";
        /// <summary>
        /// Builds the column list under the given data-select name, in the same order and
        /// nullability as SqlSchema. The key columns and Guid are non-nullable and every other
        /// column is nullable. Each decimal column maps to Numeric.
        /// </summary>
        protected DataColumns GetPublishedColumns(string dataSelect)
        {
            DataColumns result = new DataColumns(dataSelect);
            result.AddColumn("Az", StorageType.Int16, false);
            result.AddColumn("AnaTipo", StorageType.String, false);
            result.AddColumn("AnaCod", StorageType.Int32, false);
            result.AddColumn("CodDest", StorageType.String, false);
            result.AddColumn("Guid", StorageType.Guid, false);
            result.AddColumn("StaRec", StorageType.SByte, true);
            result.AddColumn("VerRec", StorageType.Int64, true);
            result.AddColumn("DataIns", StorageType.DateTime, true);
            result.AddColumn("DataMod", StorageType.DateTime, true);
            result.AddColumn("UidIns", StorageType.String, true);
            result.AddColumn("UidMod", StorageType.String, true);
            result.AddColumn("TotBVDaFat", StorageType.Numeric, true);
            result.AddColumn("TotBVImpPag", StorageType.Numeric, true);
            result.AddColumn("FidoCon", StorageType.Numeric, true);
            result.AddColumn("FidoRes", StorageType.Numeric, true);
            result.AddColumn("ResMeseRif", StorageType.Int32, true);
            result.AddColumn("ResTotFatPrec", StorageType.Numeric, true);
            result.AddColumn("ResTotBVDaFatPrec", StorageType.Numeric, true);
            result.AddColumn("ResTotFat", StorageType.Numeric, true);
            result.AddColumn("ResTotBVDaFat", StorageType.Numeric, true);
            result.AddColumn("ResUti", StorageType.Numeric, true);
            return result;
        }
        /// <summary>
        /// Returns null, so no tracking triggers are supplied for this table.
        /// </summary>
        protected override string[] SqlTriggersSysTrack => null;

        /// <summary>
        /// Chains to the two-argument constructor with a null parent group.
        /// </summary>
        public ProgrAnag(SyncSessionBase session) : this(session, null)
        {
        }

        /// <summary>
        /// The extra name "Anag" matches the table joined in both queries of InitDataHolder.
        /// </summary>
        public ProgrAnag(SyncSessionBase session, TableFilesGroup parentGroup)
            : base(session, parentGroup, "ProgrAnag", "Anag")
        {
        }

        protected override void InitDataHolder(SyncSessionBase session)
        {
            #region usato da GetDataRowsToAccountingForMobileFromSessionData
            // Starts from SysSyncData and uses left joins, so every log entry for this table in
            // the id window is returned even when the ProgrAnag row or its Anag row no longer
            // exists. In that case the missing side's columns come back as nulls. The window
            // excludes the lower id and includes the upper: with 100 and 150, entries 101 to 150
            // are returned in id order.
            string sSqlWhere = "from SysSyncData left join <TABLENAME> on SysSyncData.PubId = <TABLENAME>.Az and SysSyncData.GuidRec = <TABLENAME>.Guid" +
                " left join Anag on Anag.Az = <TABLENAME>.Az and Anag.Tipo = <TABLENAME>.AnaTipo and Anag.Cod = <TABLENAME>.AnaCod" +
                " where SysSyncData.PubId = <FILTER_PUBID> and SysSyncData.Tabella = '<TABLENAME>'" +
                " and SysSyncData.Id > <FILTER_PRECSYNCDATAID> and SysSyncData.Id <= <FILTER_MAXSYNCDATAID> order by SysSyncData.id";
            #endregion

            #region usato da GetDataRowsFromQuery e GetUpdateS
            // Uses inner joins, so a ProgrAnag row with no matching Anag record is never returned.
            // Only rows whose Az equals the publication id are read.
            string sSqlSelect = "from <TABLENAME> inner join Anag on Anag.Az = <TABLENAME>.Az and Anag.Tipo = <TABLENAME>.AnaTipo and Anag.Cod = <TABLENAME>.AnaCod" +
                " where <TABLENAME>.Az = <FILTER_PUBID>";
            #endregion

            // The Anag init filter for this session is passed as the extra filter; it can use Anag
            // columns because both queries join Anag. nameof keeps the column list's name equal to
            // the class name.
            dataHolder.AddDataSelect(new DataSelectOne(name, sSqlWhere, sSqlSelect, Anag.GetSqlWhereInit(session))
            {
                PublishedColumns = GetPublishedColumns(nameof(ProgrAnag)),
            });
        }
    }
}
