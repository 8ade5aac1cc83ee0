/*
 * Publishes the ArticoliRiass table, whose eight-column key combines Anag codes (AnaCodGrp,
 * AnaCod, AnaCodCes), a CodDest, an article, and the CodGMerc and CodSGMerc codes. InitDataHolder
 * registers one DataSelectOne. Its queries link each row to an Articoli record and to one Anag
 * record of type 'C', chosen through AnaCodGrp or AnaCod. Its where clause joins the filters of
 * both of those tables, so a row is sent only when both linked records pass.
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
    public class ArticoliRiass : TableFileOne
    {
        #region Creazione Database Destinazione
        /// <summary>
        /// Every key column is NOT NULL, so the grouping and goods codes must hold a value, even if
        /// only an empty one, for a row to be stored.
        /// </summary>
        protected override string SqlSchema
        {
            get
            {
                return @"
CREATE TABLE [ArticoliRiass](
	[Az] smallint NOT NULL,
	[AnaCodGrp] int NOT NULL,
	[AnaCod] int NOT NULL,
	[CodDest] varchar(10) NOT NULL COLLATE NOCASE,
	[AnaCodCes] int NOT NULL,
	[CodArt] varchar(20) NOT NULL COLLATE NOCASE,
	[CodGMerc] varchar(5) NOT NULL COLLATE NOCASE,
	[CodSGMerc] varchar(5) NOT NULL COLLATE NOCASE,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[Tipo] tinyint NULL,
	[Escl] bit NULL,
CONSTRAINT PK_ArticoliRiass PRIMARY KEY(
	[Az],
	[AnaCodGrp],
	[AnaCod],
	[CodDest],
	[AnaCodCes],
	[CodArt],
	[CodGMerc],
	[CodSGMerc]
)
)
";
            }
        }

        /// <summary>
        /// The key columns and Guid are added with false, matching their NOT NULL declarations.
        /// Tipo and Escl, the non-key columns, keep the default.
        /// </summary>
        protected DataColumns GetPublishedColumns(String dataSelect)
        {
            var dataColumns = new DataColumns(dataSelect);

            dataColumns
                .AddColumn("Az", StorageType.SmallInt, false)
                .AddColumn("AnaCodGrp", StorageType.Int, false)
                .AddColumn("AnaCod", StorageType.Int, false)
                .AddColumn("CodDest", StorageType.Char, false)
                .AddColumn("AnaCodCes", StorageType.Int, false)
                .AddColumn("CodArt", StorageType.Char, false)
                .AddColumn("CodGMerc", StorageType.Char, false)
                .AddColumn("CodSGMerc", StorageType.Char, false)
                .AddColumn("Guid", StorageType.Guid, false)
                .AddColumn("StaRec", StorageType.TinyInt)
                .AddColumn("VerRec", StorageType.BigInt)
                .AddColumn("DataIns", StorageType.DateTime)
                .AddColumn("DataMod", StorageType.DateTime)
                .AddColumn("UidIns", StorageType.Char)
                .AddColumn("UidMod", StorageType.Char)
                .AddColumn("Tipo", StorageType.TinyInt)
                .AddColumn("Escl", StorageType.Bit);

            return dataColumns;
        }

        protected override string[] SqlTriggersSysTrack
        {
            get { return null; }
        }
        #endregion


        /// <summary>
        /// The array lists Articoli and Anag, the tables that both queries join.
        /// </summary>
        public ArticoliRiass(SyncSessionBase session, TableFilesGroup parentGroup)
            : base(session, parentGroup, "ArticoliRiass", new[] { "Articoli", "Anag" })
        {
        }

        /// <summary>
        /// Inizializza il dataholder
        /// </summary>
        protected override void InitDataHolder(SyncSessionBase session)
        {
            /*
             * Esegue il filtro su Anag perchè se un cliente non appartiene alla definizione del gruppo non si vogliono i record ArticoliRiass.
             * Esegue il filtro anche su Articoli perchè se un articolo non appartiene alla definizione del gruppo non si vogliono passare i record collegati.
            */
            string sqlWhereFull = "( " + Articoli.GetSqlWhereInit(session) + ") and (" + Anag.GetSqlWhereInit(session) + ")";

            // The Anag join takes AnaCodGrp when it is non-zero, and otherwise AnaCod. Example:
            // AnaCodGrp 50 with AnaCod 120 joins Anag code 50, while AnaCodGrp 0 with AnaCod 120
            // joins code 120. The join is limited to Tipo 'C' and AnaCodCes plays no part in it.
            // The left joins keep the SysSyncData entries even when nothing matches.
            string sqlSelectFilteredData = @"from SysSyncData left join <TABLENAME> on SysSyncData.PubId = <TABLENAME>.Az and SysSyncData.GuidRec = <TABLENAME>.Guid left join Articoli on Articoli.Az = <TABLENAME>.Az and Articoli.Cod = <TABLENAME>.CodArt left join Anag on Anag.Az = <TABLENAME>.Az and Anag.Tipo = 'C' and (Anag.Cod = <TABLENAME>.AnaCodGrp or (Anag.Cod = <TABLENAME>.AnaCod and <TABLENAME>.AnaCodGrp = 0)) where SysSyncData.PubId = <FILTER_PUBID> and SysSyncData.Tabella = '<TABLENAME>' and SysSyncData.Id > <FILTER_PRECSYNCDATAID> and SysSyncData.Id <= <FILTER_MAXSYNCDATAID> order by SysSyncData.id";

            // This uses the same Anag choice as the filtered query, but with inner joins. A row
            // whose chosen Anag code has no 'C' record, or whose article is missing, is left out
            // of a full load.
            string sqlSelectFullData = @"from <TABLENAME> inner join Articoli on Articoli.Az = <TABLENAME>.Az and Articoli.Cod = <TABLENAME>.CodArt inner join Anag on Anag.Az = <TABLENAME>.Az and Anag.Tipo = 'C' and (Anag.Cod = <TABLENAME>.AnaCodGrp or (Anag.Cod = <TABLENAME>.AnaCod and <TABLENAME>.AnaCodGrp = 0)) where <TABLENAME>.Az = <FILTER_PUBID>";

            dataHolder.AddDataSelect(new DataSelectOne(name, sqlSelectFilteredData, sqlSelectFullData, sqlWhereFull) { PublishedColumns = GetPublishedColumns("ArticoliRiass") });
        }
    }
}
