/*
 * Declares the ArticoliUm table for the sync layer: its CREATE TABLE text, the columns it
 * publishes and the queries of its single data select. The constructor registers the table with
 * Articoli as its extra table name. InitDataHolder then builds one DataSelectOne whose queries
 * join each row to Articoli by company and article code, using the row filter from
 * Articoli.GetSqlWhereInit.
 */
using LorleTec.Internal.Core.Data;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Sync.Common;
using System;
using System.Linq;

namespace LorleTec.Sync.One.Tables
{
    public class ArticoliUm : TableFileOne
    {
        /// <summary>
        /// The primary key is Az, CodArt and CodUm, and Guid is unique on its own. COLLATE NOCASE
        /// makes text comparisons on those columns ignore case.
        /// </summary>
        protected override string SqlSchema
        {
            get
            {
                return @"
CREATE TABLE [ArticoliUm](
	[Az] smallint NOT NULL,
	[CodArt] varchar(20) NOT NULL COLLATE NOCASE,
	[CodUm] varchar(3) NOT NULL COLLATE NOCASE,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[Conv] varchar(80) NULL COLLATE NOCASE,
	[Tipo] tinyint NULL,
	[Ven] bit NULL,
CONSTRAINT PK_ArticoliUm PRIMARY KEY(
	[Az],
	[CodArt],
	[CodUm]
)
)
";
            }
        }

        /// <summary>
        /// Each AddColumn gives a name, a storage type and a flag. The flag is false for the three
        /// key columns and Guid and true for the rest, matching the NOT NULL columns of the schema.
        /// </summary>
        protected DataColumns GetPublishedColumns(string dataSelect)
        {
            return new DataColumns(dataSelect)
                    .AddColumn("Az", StorageType.integer2, false)
                    .AddColumn("CodArt", StorageType.unicodeFixedLengthString, false)
                    .AddColumn("CodUm", StorageType.unicodeFixedLengthString, false)
                    .AddColumn("Guid", StorageType.uniqueIdentifier, false)
                    .AddColumn("StaRec", StorageType.integer1, true)
                    .AddColumn("VerRec", StorageType.integer8, true)
                    .AddColumn("DataIns", StorageType.date, true)
                    .AddColumn("DataMod", StorageType.date, true)
                    .AddColumn("UidIns", StorageType.unicodeFixedLengthString, true)
                    .AddColumn("UidMod", StorageType.unicodeFixedLengthString, true)
                    .AddColumn("Conv", StorageType.unicodeFixedLengthString, true)
                    .AddColumn("Tipo", StorageType.integer1, true)
                    .AddColumn("Ven", StorageType.logical, true)

              ;
        }

        protected override string[] SqlTriggersSysTrack
        {
            get { return null; }
        }

        public ArticoliUm(SyncSessionBase session, TableFilesGroup parentGroup)
                : base(session, parentGroup, "ArticoliUm", new string[] { "Articoli" })
        {
        }

        protected override void InitDataHolder(SyncSessionBase session)
        {
            // Reads this table's SysSyncData entries for the company whose Id is after the
            // previous sync id and up to the maximum, in Id order. The left joins keep an entry
            // even when its Guid matches no row, leaving the table and Articoli columns null.
            string intCountSql1 = "from SysSyncData left join <TABLENAME> " +
                             "on SysSyncData.PubId = <TABLENAME>.Az and SysSyncData.GuidRec = <TABLENAME>.Guid " +
                             "left join Articoli on Articoli.Az = <TABLENAME>.Az and Articoli.Cod = <TABLENAME>.CodArt " +
                             "where SysSyncData.PubId = <FILTER_PUBID> and SysSyncData.Tabella = '<TABLENAME>' " +
                             "and SysSyncData.Id > <FILTER_PRECSYNCDATAID> and SysSyncData.Id <= <FILTER_MAXSYNCDATAID> " +
                             "order by SysSyncData.id";

            // The inner join leaves out any row of the company whose CodArt has no Articoli row.
            string initCountSql2 = "from <TABLENAME> inner join Articoli on Articoli.Az = <TABLENAME>.Az and Articoli.Cod = <TABLENAME>.CodArt " +
                                "where <TABLENAME>.Az = <FILTER_PUBID>";

            string sqlWhereInit = Articoli.GetSqlWhereInit(session);

            this.dataHolder.AddDataSelect(new DataSelectOne(name, intCountSql1, initCountSql2, sqlWhereInit)
            {
                PublishedColumns = GetPublishedColumns("ArticoliUm"),
            });
        }
    }
}
