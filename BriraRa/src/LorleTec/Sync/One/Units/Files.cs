/*
 * Defines a sync unit for two tables: a header FilesTes keyed by Az and Cod, and a detail FilesRig
 * keyed by Az, Cod and Id. Each table gets drop and create SQL and a published column list.
 * InitDataHolder registers one select per table. The header is filtered on Cod alone. Detail rows
 * must also match Tipo, carry a non-empty CodArt and pass the Articoli initial filter, and they
 * are read either from the SysSyncData change log or freshly through joins to FilesTes and
 * Articoli. InPartitionData repeats those filters in code for single rows, and the command
 * overrides route the Anagrafiche phases to FilesUnitsCommand.
 */
using LorleTec.Sync.Common;
using LorleTec.Core;
using LorleTec.Internal.Core.Extensions;
using LorleTec.Sync.One.Commands;
using LorleTec.Sync.One.Tables;
using LorleTec.Internal.Core.Data;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using LorleTec.Internal.Core.Data.Virtual;
using System;
using System.Linq;

namespace LorleTec.Sync.One.Units
{
    /// <summary>
    /// Overrides the schema, data-holder and partition hooks of TableFileOne; the two constants
    /// below fix the header code and detail type that every select and row check compares against.
    /// </summary>
    public class Files : TableFileOne
    {
        #region const

        /// <summary>
        /// Used both as a SQL literal through Conversions.ToSql in the select filters and in the
        /// case-insensitive comparison in InPartitionData, so SQL and in-code filtering stay in
        /// step only while both read this constant.
        /// </summary>
        protected const string COD_FILES = "";

        /// <summary>
        /// Compared in SQL against coalesce(FilesRig.Tipo, 0), so a null Tipo counts as 0 there; in
        /// code it is compared against Tipo read as a byte.
        /// </summary>
        protected const short TIPO_FILES = 0;

        #endregion

        #region overrides

        /// <summary>
        /// Each DataSchema is added before its Sql properties are set, because dataSchemas is then
        /// looked up by the same tableName key.
        /// </summary>
        protected override void InitDataSchemas(SyncSessionBase session)
        {
            var tableName = "FilesTes";
            AddDataSchema(new DataSchema(tableName));
            dataSchemas[tableName].TableDrop.Sql = "DROP TABLE IF EXISTS FilesTes";
            dataSchemas[tableName].Table.Sql =
 @"
CREATE TABLE [FilesTes](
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
CONSTRAINT PK_FilesTes PRIMARY KEY(
	[Az],
	[Cod]
)
)
";

            // Reuses tableName, so the second AddDataSchema registers FilesRig under its own key.
            tableName = "FilesRig";
            AddDataSchema(new DataSchema(tableName));
            dataSchemas[tableName].TableDrop.Sql = "DROP TABLE IF EXISTS FilesRig";
            dataSchemas[tableName].Table.Sql =
@"CREATE TABLE [FilesRig](
	[Az] smallint NOT NULL,
	[Cod] varchar(5) NOT NULL COLLATE NOCASE,
	[Id] int NOT NULL,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
    [Des] varchar(50) NULL COLLATE NOCASE,
	[Tipo] tinyint NULL,
	[Url] varchar(500) NULL COLLATE NOCASE,
	[DocTipo] varchar(4) NULL COLLATE NOCASE,
	[DocAnno] smallint NULL,
	[DocSerie] varchar(2) NULL COLLATE NOCASE,
	[DocNr] int NULL,
	[DocRiga] int NULL,
	[DocVer] int NULL,
	[CodArt] varchar(20) NULL COLLATE NOCASE,
CONSTRAINT PK_FilesRig PRIMARY KEY(
	[Az],
	[Cod],
	[Id]
)
)
";
        }

        protected DataColumns GetPublishedColumns(string dataSelect)
        {
            // The comparison ignores case and every other name falls to the detail list, so
            // "filestes" yields header columns while any unknown name yields FilesRig columns.
            return (string.Compare(dataSelect, "FilesTes", true) == 0) ? GetPublishedColumnsTes(dataSelect) : GetPublishedColumnsRig(dataSelect);
        }
        protected DataColumns GetPublishedColumnsTes(string dataSelect)
        {
            return new DataColumns(dataSelect)
                .AddColumn("Az", StorageType.U16)
                .AddColumn("Cod", StorageType.Nzt, false)
                .AddColumn("Guid", StorageType.Guid)
                .AddColumn("StaRec", StorageType.Bln)
                .AddColumn("VerRec", StorageType.I64)
                .AddColumn("DataIns", StorageType.Dat)
                .AddColumn("DataMod", StorageType.Dat)
                .AddColumn("UidIns", StorageType.Nzt)
                .AddColumn("UidMod", StorageType.Nzt)
                .AddColumn("Des", StorageType.Nzt)
                ;
        }

        /// <summary>
        /// Starts with the same key columns as the FilesRig primary key (Az, Cod, Id), followed by
        /// the document and article fields.
        /// </summary>
        protected DataColumns GetPublishedColumnsRig(string dataSelect)
        {
            return new DataColumns(dataSelect)
                .AddColumn("Az", StorageType.U16)
                .AddColumn("Cod", StorageType.Nzt, false)
                .AddColumn("Id", StorageType.I32, false)
                .AddColumn("Guid", StorageType.Guid)
                .AddColumn("StaRec", StorageType.Bln)
                .AddColumn("VerRec", StorageType.I64)
                .AddColumn("DataIns", StorageType.Dat)
                .AddColumn("DataMod", StorageType.Dat)
                .AddColumn("UidIns", StorageType.Nzt)
                .AddColumn("UidMod", StorageType.Nzt)
                .AddColumn("Des", StorageType.Nzt)
                .AddColumn("Tipo", StorageType.Bln)
                .AddColumn("Url", StorageType.Nzt, false)
                .AddColumn("DocTipo", StorageType.Nzt)
                .AddColumn("DocAnno", StorageType.U16)
                .AddColumn("DocSerie", StorageType.Nzt)
                .AddColumn("DocNr", StorageType.I32)
                .AddColumn("DocRiga", StorageType.I32)
                .AddColumn("DocVer", StorageType.I32)
                .AddColumn("CodArt", StorageType.Nzt)
                ;
        }
        /// <summary>
        /// Returns null, so this unit supplies no tracking-trigger statements of its own.
        /// </summary>
        protected override string[] SqlTriggersSysTrack { get { return null; } }


        #endregion

        #region ctor

        /// <summary>
        /// Chains to the two-argument constructor with a null parent group.
        /// </summary>
        public Files(SyncSessionBase session)
            : this(session, null)
        {
        }

        /// <summary>
        /// Passes the unit name and an array naming Articoli, the table that the FilesRig selects
        /// join and filter against.
        /// </summary>
        public Files(SyncSessionBase session, TableFilesGroup parentGroup)
            : base(session, parentGroup, "Files", new string[] { "Articoli" })
        {
        }

        protected override void InitDataHolder(SyncSessionBase session)
        {
            // The header select filters on Cod only, and FilterColumns lists just that column.
            var filterWhere = $"FilesTes.Cod = {Conversions.ToSql(COD_FILES)}";
            var columnsPublished = GetPublishedColumns("FilesTes");
            dataHolder.AddDataSelect(new DataSelectOne("FilesTes", filterWhere){PublishedColumns = columnsPublished, FilterColumns = columnsPublished.GetColumns("Cod")});

            // The coalesce calls turn a null Tipo into 0 and a null CodArt into an empty string,
            // so rows with no article code are excluded.
            filterWhere = $"FilesRig.Cod = {Conversions.ToSql(COD_FILES)} and coalesce(FilesRig.Tipo, 0) = {Conversions.ToSql(TIPO_FILES)} and coalesce(FilesRig.CodArt, '') <> ''";
            // The Articoli initial filter is wrapped in parentheses so any OR inside it cannot
            // loosen the AND chain before it.
            filterWhere = $"{filterWhere} and ({Tables.Articoli.GetSqlWhereInit(session)})";

            // Incremental query: change-log entries for this publisher and table with Id after the
            // previous sync id and up to the max id, ordered by log Id. The left joins keep log
            // entries even when the detail, header or article row is missing.
            var sqlScope = "from SysSyncData " +
                "left join <TABLENAME> on SysSyncData.PubId = <TABLENAME>.Az and SysSyncData.GuidRec = <TABLENAME>.Guid " +
                "left join FilesTes on FilesTes.Az = <TABLENAME>.Az AND FilesTes.Cod = <TABLENAME>.Cod " +
                "left join Articoli on Articoli.Az = <TABLENAME>.Az and Articoli.Cod = <TABLENAME>.CodArt " +
                "where SysSyncData.PubId = <FILTER_PUBID> and SysSyncData.Tabella = '<TABLENAME>' and SysSyncData.Id > <FILTER_PRECSYNCDATAID> and SysSyncData.Id <= <FILTER_MAXSYNCDATAID> " +
                "order by SysSyncData.id";

            // Full-load query: the inner joins drop detail rows that have no matching header or
            // article.
            var sqlFresh = "from <TABLENAME> " +
                "inner join FilesTes on FilesTes.Az = <TABLENAME>.Az AND FilesTes.Cod = <TABLENAME>.Cod " +
                "inner join Articoli on Articoli.Az = <TABLENAME>.Az and Articoli.Cod = <TABLENAME>.CodArt " +
                "where <TABLENAME>.Az = <FILTER_PUBID>";

            columnsPublished = GetPublishedColumns("FilesRig");
            // FilterColumns names the three columns the detail filter tests, matching the in-code
            // check in InPartitionData.
            dataHolder.AddDataSelect(new DataSelectOne("FilesRig", sqlScope, sqlFresh, filterWhere) { PublishedColumns = columnsPublished, FilterColumns = columnsPublished.GetColumns("Cod", "Tipo", "CodArt") });
        }

        protected override bool InPartitionData(string dataSelectName, IKeyValuePair dataRow, SyncSessionBase session)
        {
            // Mirrors the SQL filters for one row. Headers need only the base check and a matching
            // Cod. Detail rows also need Tipo equal to TIPO_FILES and a non-empty CodArt.
            return (string.Compare(dataSelectName, "filestes", true) == 0) ? 
                   (base.InPartitionData(dataSelectName, dataRow, session) && string.Compare(dataRow.Field<string>("Cod"), COD_FILES, true) == 0) :
                   (base.InPartitionData(dataSelectName, dataRow, session) && string.Compare(dataRow.Field<string>("Cod"), COD_FILES, true) == 0 && dataRow.Field<byte>("Tipo") == TIPO_FILES && dataRow.Field<string>("CodArt") != "");
        }

        protected override bool InDependenciesPartitionData(string dataSelectName, IKeyValuePair dataRow, SyncSessionBase session)
        {
            // Header rows always count as within the dependency partition, and detail rows defer
            // to the base rule.
            return (string.Compare(dataSelectName, "filestes", true) == 0) ? true : base.InDependenciesPartitionData(dataSelectName, dataRow, session);
        }

        public override DataColumns FiltersColumns(string dataSelectName)
        {
            // Reports no filter columns for FilesTes, even though its select registered Cod as a
            // filter column.
            return (string.Compare(dataSelectName, "filestes", true) == 0) ? new DataColumns(dataSelectName) : base.FiltersColumns(dataSelectName);
        }

        public override SyncCommandBase SendCommand(SyncSessionBase session, string transactionId, SendPhase phase)
        {
            SyncCommandBase comando = null;
            if (comando == null)
            {
                if (phase == SendPhase.SendToAnagraficheOne)
                {
                    // Only this phase builds a FilesUnitsCommand over this unit; every other phase
                    // goes to the base.
                    return new FilesUnitsCommand(session, transactionId, this);
                }
                else
                {
                    return base.SendCommand(session, transactionId, phase);
                }
            }
            return comando;
        }

        public override SyncCommandBase ReceiveCommand(SyncSessionBase session, string transactionId, ReceivePhase phase)
        {
            SyncCommandBase comando = null;
            if (comando == null)
            {
                if (phase == ReceivePhase.ReceiveFromAnagraficheOne)
                {
                    // Mirrors SendCommand: only the receive Anagrafiche phase gets a
                    // FilesUnitsCommand.
                    return new FilesUnitsCommand(session, transactionId, this);
                }
                else
                {
                    return base.ReceiveCommand(session, transactionId, phase);
                }
            }
            return comando;
        }


        #endregion

    }
}
