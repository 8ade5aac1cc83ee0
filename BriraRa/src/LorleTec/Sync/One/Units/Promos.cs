/*
 * Defines a sync unit for promotion headers (PromoTes) and their lines (PromoRig), with drop and
 * create SQL and a published column list for each. A header is published only when it is marked
 * visible on mobile and its DaData to AData range overlaps the window from today through 30 days
 * ahead. Lines reuse that same header filter through a join on Az and Cod, and are read either
 * from the SysSyncData change log or freshly. InPartitionData repeats the header window in code
 * for single rows, recomputing today at each call.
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
    public class Promos : TableFileOne
    {
        #region overrides

        /// <summary>
        /// Same add-then-set pattern as the other units: each schema is registered first, then its
        /// drop and create SQL are set through the dataSchemas key.
        /// </summary>
        protected override void InitDataSchemas(SyncSessionBase session)
        {
            var tableName = "PromoTes";
            AddDataSchema(new DataSchema(tableName));
            dataSchemas[tableName].TableDrop.Sql = "DROP TABLE IF EXISTS PromoTes";
            dataSchemas[tableName].Table.Sql =
 @"
CREATE TABLE [PromoTes](
	[Az] smallint NOT NULL,
	[Cod] varchar(50) NOT NULL COLLATE NOCASE,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[Des] varchar(150) NULL COLLATE NOCASE,
    [Tipo] tinyint NULL,
	[DaData] datetime NULL,
	[AData] datetime NULL,
	[VisMob] bit NULL,
    [Note] text NULL COLLATE NOCASE,
CONSTRAINT PK_PromoTes PRIMARY KEY(
	[Az],
	[Cod]
)
)
";

            // PromoRig extends the header key with Riga and requires CodArt as NOT NULL.
            tableName = "PromoRig";
            AddDataSchema(new DataSchema(tableName));
            dataSchemas[tableName].TableDrop.Sql = "DROP TABLE IF EXISTS PromoRig";
            dataSchemas[tableName].Table.Sql =
 @"
CREATE TABLE [PromoRig](
	[Az] smallint NOT NULL,
	[Cod] varchar(50) NOT NULL COLLATE NOCASE,
	[Riga] int NOT NULL,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[CodArt] varchar(50) NOT NULL COLLATE NOCASE,
    [QtaMag] decimal(18, 6) NULL,
    [Prz] decimal(18, 6) NULL,
    [Sco1] decimal(8, 4) NULL,
	[Sco2] decimal(8, 4) NULL,
	[Sco3] decimal(8, 4) NULL,
	[Sco4] decimal(8, 4) NULL,
	[Sco5] decimal(8, 4) NULL,
	[Sco6] decimal(8, 4) NULL,
    [TipoOmag] tinyint NULL,
    [CodIva] varchar(5) NULL COLLATE NOCASE,
	[DaData] datetime NULL,
	[AData] datetime NULL,
    [Ord] int NULL,
CONSTRAINT PK_PromoRig PRIMARY KEY(
    [Az],
	[Cod],
	[Riga]
)
)
";
        }

        /// <summary>
        /// The comparison ignores case, and any name other than PromoTes, including unknown ones,
        /// gets the line columns.
        /// </summary>
        protected DataColumns GetPublishedColumns(string dataSelect)
        {
            return (string.Compare(dataSelect, "PromoTes", true) == 0) ? GetPublishedColumnsTes(dataSelect) : GetPublishedColumnsRig(dataSelect);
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
                .AddColumn("Tipo", StorageType.Bln)                
                .AddColumn("DaData", StorageType.Dat)
                .AddColumn("AData", StorageType.Dat)
                .AddColumn("VisMob", StorageType.Log)
                .AddColumn("Note", StorageType.Memo)                
                ;
        }
        /// <summary>
        /// CodIva is published last here, while the CREATE TABLE places it before DaData.
        /// </summary>
        protected DataColumns GetPublishedColumnsRig(string dataSelect)
        {
            return new DataColumns(dataSelect)
                .AddColumn("Az", StorageType.U16)
                .AddColumn("Cod", StorageType.Nzt, false)
                .AddColumn("Riga", StorageType.I32, false)
                .AddColumn("Guid", StorageType.Guid)
                .AddColumn("StaRec", StorageType.Bln)
                .AddColumn("VerRec", StorageType.I64)
                .AddColumn("DataIns", StorageType.Dat)
                .AddColumn("DataMod", StorageType.Dat)
                .AddColumn("UidIns", StorageType.Nzt)
                .AddColumn("UidMod", StorageType.Nzt)
                .AddColumn("CodArt", StorageType.Nzt)
                .AddColumn("QtaMag", StorageType.Num)
                .AddColumn("Prz", StorageType.Num)
                .AddColumn("Sco1", StorageType.Num)
                .AddColumn("Sco2", StorageType.Num)
                .AddColumn("Sco3", StorageType.Num)
                .AddColumn("Sco4", StorageType.Num)
                .AddColumn("Sco5", StorageType.Num)
                .AddColumn("Sco6", StorageType.Num)
                .AddColumn("TipoOmag", StorageType.Bln)
                .AddColumn("DaData", StorageType.Dat)
                .AddColumn("AData", StorageType.Dat)
                .AddColumn("Ord", StorageType.I32)
                .AddColumn("CodIva", StorageType.Nzt)
                ;
        }
        protected override string[] SqlTriggersSysTrack { get { return null; } }


        #endregion

        #region ctor

        /// <summary>
        /// Requires a parent group and passes only the unit name to the base.
        /// </summary>
        public Promos(SyncSessionBase session, TableFilesGroup parentGroup)
            : base(session, parentGroup, "Promos")
        {
        }

        protected override void InitDataHolder(SyncSessionBase session)
        {
            // The overlap test keeps a promo whose AData is today or later and whose DaData is at
            // most 30 days ahead. A promo that ended yesterday fails the first test, one starting
            // 31 days ahead fails the second, and one running from last week to next week passes
            // both.
            var datIniLimite = DateTime.Now.Date;
            // coalesce makes a null VisMob count as not visible.
            var filterWhere = $"(PromoTes.AData >= {Conversions.ToSql(datIniLimite)} and PromoTes.DaData <= {Conversions.ToSql(datIniLimite.AddDays(30))}) and coalesce(PromoTes.VisMob, 0) = 1";


            var columnsPublished = GetPublishedColumns("PromoTes");
            // FilterColumns lists exactly the three header columns the filter tests.
            dataHolder.AddDataSelect(new DataSelectOne("PromoTes", filterWhere) { PublishedColumns = columnsPublished, FilterColumns = columnsPublished.GetColumns("DaData", "AData", "VisMob") });

            // Incremental query over the change log, bounded by the previous and max sync ids. The
            // left joins keep entries whose line or header row no longer exists.
            var sqlScope = "from SysSyncData " +
                "left join <TABLENAME> on SysSyncData.PubId = <TABLENAME>.Az and SysSyncData.GuidRec = <TABLENAME>.Guid " +
                "left join PromoTes on PromoTes.Az = <TABLENAME>.Az AND PromoTes.Cod = <TABLENAME>.Cod " +
                "where SysSyncData.PubId = <FILTER_PUBID> and SysSyncData.Tabella = '<TABLENAME>' and SysSyncData.Id > <FILTER_PRECSYNCDATAID> and SysSyncData.Id <= <FILTER_MAXSYNCDATAID> " +
                "order by SysSyncData.id";

            // Full load also requires the header StaRec to be null or 0, a condition that sqlScope
            // does not add.
            var sqlFresh = "from <TABLENAME> " +
                "inner join PromoTes on PromoTes.Az = <TABLENAME>.Az AND PromoTes.Cod = <TABLENAME>.Cod " +
                "where <TABLENAME>.Az = <FILTER_PUBID> and coalesce(PromoTes.StaRec, 0) = 0";

            // The line select receives the header filterWhere, which applies through the PromoTes
            // join, and no FilterColumns are set for it.
            dataHolder.AddDataSelect(new DataSelectOne("PromoRig", sqlScope, sqlFresh, filterWhere) { PublishedColumns = GetPublishedColumns("PromoRig") });
        }

        protected override bool InPartitionData(string dataSelectName, IKeyValuePair row, SyncSessionBase session)
        {
            // Only header rows get the date and visibility check; PromoRig and any other select
            // use the base rule alone.
            if (string.Compare(dataSelectName, "PromoTes", true) == 0)
            {
                // Computed at each call, so after midnight it can differ from the date fixed when
                // InitDataHolder built the SQL filter.
                var datIniLimite = DateTime.Now.Date;
                return base.InPartitionData(dataSelectName, row, session) && 
                        (row.Field<DateTime>("AData") >= datIniLimite && row.Field<DateTime>("DaData") <= datIniLimite.AddDays(30) && row.Field<bool>("VisMob"));
            }
            else return base.InPartitionData(dataSelectName, row, session);
        }
        #endregion
    }
}
