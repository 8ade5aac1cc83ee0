/*
 * Publishes the ArticoliLotti table, keyed by Az, CodArt and Cod, and ties each row to its
 * Articoli record. InitDataHolder registers one DataSelectOne. Its where clause keeps only rows
 * with a StaRec of 0 and a SyncDis of 0, and its article must pass the Articoli filter. StaRec and
 * SyncDis are also declared as filter columns. InPartitionData applies the same two conditions
 * again, on top of the base checks.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Runtime;
using LorleTec.Internal.Core.Data;
using LorleTec.Sync.Common;
using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Sync.One.Groups;
using System.Web;
using LorleTec.Internal.Core.Extensions;
using System.Xml.Serialization;
using LorleTec.Internal.Core.Data.DatabaseSchema;

namespace LorleTec.Sync.One.Tables
{
    public class ArticoliLotti : TableFileOne
    {
        #region Creazione Database Destinazione

        /// <summary>
        /// SyncDis is a nullable bit. Both the where clause and the row check below depend on its
        /// value together with StaRec.
        /// </summary>
        protected override string SqlSchema
        {
            get
            {
                return @"
CREATE TABLE [ArticoliLotti](
	[Az] smallint NOT NULL,
	[CodArt] varchar(20) NOT NULL COLLATE NOCASE,
	[Cod] varchar(20) NOT NULL COLLATE NOCASE,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[Des] varchar(50) NULL COLLATE NOCASE,
	[DataPrep] datetime NULL,
	[DataScad] datetime NULL,
	[CodAlt] varchar(20) NULL COLLATE NOCASE,
    [SyncDis] bit NULL,
CONSTRAINT PK_ArticoliLotti PRIMARY KEY(
	[Az],
	[CodArt],
	[Cod]
)
)
";
            }
        }

        /// <summary>
        /// CodAlt is added last, after SyncDis, even though the schema declares it before SyncDis.
        /// </summary>
        protected DataColumns GetPublishedColumns(String dataSelect)
        {
            var dataColumns = new DataColumns(dataSelect);

            dataColumns
                .AddColumn("Az", StorageType.SmallInt, false)
                .AddColumn("CodArt", StorageType.Char, false)
                .AddColumn("Cod", StorageType.Char, false)
                .AddColumn("Guid", StorageType.Guid, false)
                .AddColumn("StaRec", StorageType.TinyInt)
                .AddColumn("VerRec", StorageType.BigInt)
                .AddColumn("DataIns", StorageType.DateTime)
                .AddColumn("DataMod", StorageType.DateTime)
                .AddColumn("UidIns", StorageType.Char)
                .AddColumn("UidMod", StorageType.Char)
                .AddColumn("Des", StorageType.Char)
                .AddColumn("DataPrep", StorageType.DateTime)
                .AddColumn("DataScad", StorageType.DateTime)
                .AddColumn("SyncDis", StorageType.Bit)
                .AddColumn("CodAlt", StorageType.Char);

            return dataColumns;
        }

        protected override string[] SqlTriggersSysTrack
        {
            get { return null; }
        }
        #endregion


        /// <summary>
        /// Only Articoli is listed, which matches the single table the queries join.
        /// </summary>
        public ArticoliLotti(SyncSessionBase session, TableFilesGroup parentGroup)
            : base(session, parentGroup, "ArticoliLotti", new[] { "Articoli" })
        {
        }

        /// <summary>
        /// Inizializza il dataholder
        /// </summary>
        protected override void InitDataHolder(SyncSessionBase session)
        {
            // coalesce turns a NULL StaRec or SyncDis into 0, so rows that have never been set
            // pass the filter. A StaRec of 1 or a SyncDis of 1 excludes the row.
            string sqlWhereFull = "coalesce(ArticoliLotti.Starec, 0) = 0 and coalesce(<TABLENAME>.SyncDis, 0) = 0 and (" + Articoli.GetSqlWhereInit(session) + ")";

            string sqlSelectFilteredData = @"from SysSyncData left join <TABLENAME> on SysSyncData.PubId = <TABLENAME>.Az and SysSyncData.GuidRec = <TABLENAME>.Guid left join Articoli on Articoli.Az = <TABLENAME>.Az and Articoli.Cod = <TABLENAME>.CodArt where SysSyncData.PubId = <FILTER_PUBID> and SysSyncData.Tabella = '<TABLENAME>' and SysSyncData.Id > <FILTER_PRECSYNCDATAID> and SysSyncData.Id <= <FILTER_MAXSYNCDATAID> order by SysSyncData.id";

            string sqlSelectFullData = @"from <TABLENAME> inner join Articoli on Articoli.Az = <TABLENAME>.Az and Articoli.Cod = <TABLENAME>.CodArt where <TABLENAME>.Az = <FILTER_PUBID>";

            var publishedColumns = GetPublishedColumns("ArticoliLotti");

            // The same DataColumns instance feeds both properties. FilterColumns is the StaRec and
            // SyncDis subset of the published columns, which is what the where clause above tests.
            dataHolder.AddDataSelect(new DataSelectOne(name, sqlSelectFilteredData, sqlSelectFullData, sqlWhereFull) { PublishedColumns = publishedColumns, FilterColumns = publishedColumns.GetColumns("StaRec", "SyncDis") });
        }

        /// <summary>
        /// Short-circuit evaluation means the StaRec and SyncDis fields are read only when the base
        /// check passes. Example: a row that passes the base check with StaRec 0 and SyncDis true
        /// returns false.
        /// </summary>
        protected override bool InPartitionData(string dataSelectName, IKeyValuePair dataRow, SyncSessionBase session)
        {
            return base.InPartitionData(dataSelectName, dataRow, session)
                && dataRow.Field<byte>("StaRec") == 0 && dataRow.Field<bool>("SyncDis") == false;
        }
    }
}
