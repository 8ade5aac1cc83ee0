/*
 * Sets up sync of kit lines, where each line links a parent item to a child item with a quantity
 * and unit. SqlSchema builds the device table and GetPublishedColumns lists the same columns in
 * the same order. InitDataHolder registers one data select built from those columns. Changes are
 * read from the SysSyncData log, a full load reads the table itself, and both ways are filtered
 * through the parent item's Articoli group filter. No tracking triggers are defined for this
 * table.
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
    /// <summary>
    /// Kit components: each parent item has numbered lines pointing to a child item with quantity
    /// and unit.
    /// </summary>
    public class ArticoliKit : TableFileOne
    {
        #region Creazione Database Destinazione

        /// <summary>
        /// The key is company, parent code and line number, so each parent's lines are told apart
        /// by Riga alone. CodFiglio is nullable and outside the key, so the same child item may
        /// appear on several lines of one parent.
        /// </summary>
        protected override string SqlSchema
        {
            get
            {
                return @"
CREATE TABLE [ArticoliKit](
	[Az] smallint NOT NULL,
	[CodPadre] varchar(20) NOT NULL COLLATE NOCASE,
	[Riga] int NOT NULL,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[CodFiglio] varchar(20) NULL COLLATE NOCASE,
	[Des] varchar(50) NULL COLLATE NOCASE,
	[CodUm] varchar(3) NULL COLLATE NOCASE,
	[Qta] decimal(18, 6) NULL,
	[CodExt] varchar(10) NULL COLLATE NOCASE,
CONSTRAINT PK_ArticoliKit PRIMARY KEY(
	[Az],
	[CodPadre],
	[Riga]
)
)
";
            }
        }

        /// <summary>
        /// The four columns marked not nullable are the three key columns plus Guid, the same ones
        /// declared NOT NULL in SqlSchema. Adding a column here without adding it to SqlSchema, or
        /// the reverse, would publish columns the device table does not have.
        /// </summary>
        protected DataColumns GetPublishedColumns(String dataSelect)
        {
            var dataColumns = new DataColumns(dataSelect);

            dataColumns
                .AddColumn("Az", StorageType.SmallInt, false)
                .AddColumn("CodPadre", StorageType.Char, false)
                .AddColumn("Riga", StorageType.Int, false)
                .AddColumn("Guid", StorageType.Guid, false)
                .AddColumn("StaRec", StorageType.TinyInt)
                .AddColumn("VerRec", StorageType.BigInt)
                .AddColumn("DataIns", StorageType.DateTime)
                .AddColumn("DataMod", StorageType.DateTime)
                .AddColumn("UidIns", StorageType.Char)
                .AddColumn("UidMod", StorageType.Char)
                .AddColumn("CodFiglio", StorageType.Char)
                .AddColumn("Des", StorageType.Char)
                .AddColumn("CodUm", StorageType.Char)
                .AddColumn("Qta", StorageType.Currency)
                .AddColumn("CodExt", StorageType.Char);

            return dataColumns;
        }

        /// <summary>
        /// Null means no system tracking triggers are set up for this table.
        /// </summary>
        protected override string[] SqlTriggersSysTrack
        {
            get { return null; }
        }
        #endregion


        /// <summary>
        /// Articoli is the only related table named here, and it is the only one the queries in
        /// InitDataHolder join and filter on.
        /// </summary>
        public ArticoliKit(SyncSessionBase session, TableFilesGroup parentGroup)
            : base(session, parentGroup, "ArticoliKit", new[] { "Articoli" })
        {
        }

        /// <summary>
        /// Inizializza il dataholder
        /// </summary>
        protected override void InitDataHolder(SyncSessionBase session)
        {
            // Only the parent item is joined and filtered, so a kit line is sent whenever its
            // parent passes, whatever its child item is.
            string sqlSelectFilteredData = @"from SysSyncData left join <TABLENAME> on SysSyncData.PubId = <TABLENAME>.Az and SysSyncData.GuidRec = <TABLENAME>.Guid left join Articoli on Articoli.Az = <TABLENAME>.Az and Articoli.Cod = <TABLENAME>.CodPadre where SysSyncData.PubId = <FILTER_PUBID> and SysSyncData.Tabella = '<TABLENAME>' and SysSyncData.Id > <FILTER_PRECSYNCDATAID> and SysSyncData.Id <= <FILTER_MAXSYNCDATAID> order by SysSyncData.id";

            // Inner join drops kit lines whose parent item is missing from Articoli.
            string sqlSelectFullData = @"from <TABLENAME> inner join Articoli on Articoli.Az = <TABLENAME>.Az and Articoli.Cod = <TABLENAME>.CodPadre where <TABLENAME>.Az = <FILTER_PUBID>";

            // No own filter: the where clause is just the Articoli group filter.
            dataHolder.AddDataSelect(new DataSelectOne(name, sqlSelectFilteredData, sqlSelectFullData, Articoli.GetSqlWhereInit(session)) { PublishedColumns = GetPublishedColumns("ArticoliKit") });
        }
    }
}
