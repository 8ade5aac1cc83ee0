/*
 * Builds the ArticoliCliFor table, both its local schema and the queries that pick which rows
 * reach a subscriber. The class holds no state of its own. InitDataHolder registers one
 * DataSelectOne that combines three things: a change query driven by SysSyncData, a full-load
 * query, and a where clause built from the Articoli and Anag filters. GetPublishedColumns supplies
 * the column list that goes with it. A row is published only if its linked Articoli and Anag rows
 * also pass their own filters.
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
    public class ArticoliCliFor : TableFileOne
    {

        #region Creazione Database Destinazione

        /// <summary>
        /// The CREATE TABLE text uses SQLite's COLLATE NOCASE, so the key text columns compare
        /// without regard to case. Guid is UNIQUE apart from the four-column primary key, so the
        /// Guid join in the filtered query finds at most one row per SysSyncData entry.
        /// </summary>
        protected override string SqlSchema
        {
            get
            {
                return @"
CREATE TABLE [ArticoliCliFor](
	[Az] smallint NOT NULL,
	[AnaTipo] varchar(1) NOT NULL COLLATE NOCASE,
	[AnaCod] int NOT NULL,
	[CodArt] varchar(20) NOT NULL COLLATE NOCASE,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[CodArtCF] varchar(20) NULL COLLATE NOCASE,
CONSTRAINT PK_ArticoliCliFor PRIMARY KEY(
	[Az],
	[AnaTipo],
	[AnaCod],
	[CodArt]
)
)
";
            }
        }

        /// <summary>
        /// The columns follow the schema. The third argument false appears on exactly the columns
        /// the schema declares NOT NULL (Az, AnaTipo, AnaCod, CodArt, Guid). Adding or renaming a
        /// schema column means editing both lists.
        /// </summary>
        protected DataColumns GetPublishedColumns(String dataSelect)
        {
            var dataColumns = new DataColumns(dataSelect);

            dataColumns
                .AddColumn("Az", StorageType.SmallInt, false)
                .AddColumn("AnaTipo", StorageType.Char, false)
                .AddColumn("AnaCod", StorageType.Int, false)
                .AddColumn("CodArt", StorageType.Char, false)
                .AddColumn("Guid", StorageType.Guid, false)
                .AddColumn("StaRec", StorageType.TinyInt)
                .AddColumn("VerRec", StorageType.BigInt)
                .AddColumn("DataIns", StorageType.DateTime)
                .AddColumn("DataMod", StorageType.DateTime)
                .AddColumn("UidIns", StorageType.Char)
                .AddColumn("UidMod", StorageType.Char)
                .AddColumn("CodArtCF", StorageType.Char);

            return dataColumns;
        }

        /// <summary>
        /// Returns null rather than any trigger SQL for this table.
        /// </summary>
        protected override string[] SqlTriggersSysTrack
        {
            get { return null; }
        }
        #endregion


        /// <summary>
        /// The array names the two tables that the queries below join to and whose filters
        /// sqlWhereFull reuses.
        /// </summary>
        public ArticoliCliFor(SyncSessionBase session, TableFilesGroup parentGroup)
            : base(session, parentGroup, "ArticoliCliFor", new[] { "Articoli", "Anag" })
        {
        }

        /// <summary>
        /// Inizializza il dataholder
        /// </summary>
        protected override void InitDataHolder(SyncSessionBase session)
        {
            /*
             * Esegue il filtro su Anag perchè se un cliente non appartiene alla definizione del gruppo non si vogliono passare i record collegati.
             * Esegue il filtro anche su Articoli perchè se un articolo non appartiene alla definizione del gruppo non si vogliono passare i record collegati.
            */
            string sqlWhereFull = "( " + Anag.GetSqlWhereInit(session) + ") and (" + Articoli.GetSqlWhereInit(session) + ")";

            // The left joins keep every SysSyncData entry in the window, even when no table row
            // matches its Guid. The Id range is open below and closed above. For example, with
            // PRECSYNCDATAID 100 and MAXSYNCDATAID 250 it reads ids 101 to 250, so a next window
            // that starts at 250 does not repeat entry 250.
            string sqlSelectFilteredData = @"from SysSyncData left join <TABLENAME> on SysSyncData.PubId = <TABLENAME>.Az and SysSyncData.GuidRec = <TABLENAME>.Guid left join Articoli on Articoli.Az = <TABLENAME>.Az and Articoli.Cod = <TABLENAME>.CodArt left join Anag on Anag.Az = <TABLENAME>.Az and Anag.Tipo = <TABLENAME>.AnaTipo and Anag.Cod = <TABLENAME>.AnaCod where SysSyncData.PubId = <FILTER_PUBID> and SysSyncData.Tabella = '<TABLENAME>' and SysSyncData.Id > <FILTER_PRECSYNCDATAID> and SysSyncData.Id <= <FILTER_MAXSYNCDATAID> order by SysSyncData.id";

            // The inner joins drop any ArticoliCliFor row whose article or Anag record is missing.
            // Only rows with both partners are offered on a full load.
            string sqlSelectFullData = @"from <TABLENAME> inner join Articoli on Articoli.Az = <TABLENAME>.Az and Articoli.Cod = <TABLENAME>.CodArt inner join Anag on Anag.Az = <TABLENAME>.Az and Anag.Tipo = <TABLENAME>.AnaTipo and Anag.Cod = <TABLENAME>.AnaCod where <TABLENAME>.Az = <FILTER_PUBID>";

            dataHolder.AddDataSelect(new DataSelectOne(name, sqlSelectFilteredData, sqlSelectFullData, sqlWhereFull) { PublishedColumns = GetPublishedColumns("ArticoliCliFor") });
        }
    }
}
