/*
 * Publishes the ArticoliFreq table, whose key includes a CodDest as well as the article and the
 * Anag type and code. Which columns are published depends on the root group and on the
 * subscriber's schema version. InitDataHolder registers one DataSelectOne whose column list comes
 * from GetPublishedColumns, with a where clause that joins the Articoli and Anag filters.
 * InPartitionData then checks each row on its own, keeping it only when its Az matches the session
 * and its StaRec is one of a few accepted values.
 */
using System;
using System.Collections.Generic;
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
    public class ArticoliFreq : TableFileOne
    {
        #region Creazione Database Destinazione

        /// <summary>
        /// Every UltDoc field, TotQtaVen and Qta are nullable. Only the five key columns and Guid
        /// are NOT NULL.
        /// </summary>
        protected override string SqlSchema
        {
            get
            {
                return @"
CREATE TABLE [ArticoliFreq](
	[Az] smallint NOT NULL,
	[AnaTipo] varchar(1) NOT NULL COLLATE NOCASE,
	[AnaCod] int NOT NULL,
	[CodDest] varchar(10) NOT NULL COLLATE NOCASE,
	[CodArt] varchar(20) NOT NULL COLLATE NOCASE,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[Qta] decimal(18, 6) NULL,
    [UltDocTipo] varchar(4) NULL COLLATE NOCASE,
    [UltDocAnno] smallint NULL,
    [UltDocSerie] varchar(3) NULL COLLATE NOCASE,
    [UltDocNr] int NULL,
    [UltDocRiga] int NULL,
    [UltDocData] datetime NULL,
    [UltDocQtaMag] decimal(18, 6) NULL,
    [UltDocPrz] decimal(18, 6) NULL,
    [UltDocSco1] decimal(8, 4) NULL,
    [UltDocSco2] decimal(8, 4) NULL,
    [UltDocSco3] decimal(8, 4) NULL,
    [UltDocSco4] decimal(8, 4) NULL,
    [UltDocSco5] decimal(8, 4) NULL,
    [UltDocSco6] decimal(8, 4) NULL,
    [TotQtaVen] decimal(18, 6) NULL,
    [UltDocPrzNetto] decimal(18, 6) NULL,
CONSTRAINT PK_ArticoliFreq PRIMARY KEY(
    [Az],
	[AnaTipo],
	[AnaCod],
	[CodDest],
	[CodArt]
)
)
";
            }
        }

        /// <summary>
        /// The base column set, up to Qta, is published to every subscriber. The two blocks below
        /// only add to it, apart from the single removal at the end.
        /// </summary>
        protected DataColumns GetPublishedColumns(String dataSelect)
        {
            DataColumns result = new DataColumns(dataSelect)
                                .AddColumn("Az", StorageType.SmallInt, false)
                                .AddColumn("AnaTipo", StorageType.Char, false)
                                .AddColumn("AnaCod", StorageType.Int, false)
                                .AddColumn("CodDest", StorageType.Char, false)
                                .AddColumn("CodArt", StorageType.Char, false)
                                .AddColumn("Guid", StorageType.Guid, false)
                                .AddColumn("StaRec", StorageType.TinyInt)
                                .AddColumn("VerRec", StorageType.BigInt)
                                .AddColumn("DataIns", StorageType.DateTime)
                                .AddColumn("DataMod", StorageType.DateTime)
                                .AddColumn("UidIns", StorageType.Char)
                                .AddColumn("UidMod", StorageType.Char)
                                .AddColumn("Qta", StorageType.Currency);

            // Outside a MobileUploadGroup both blocks always run. Inside one, the subscriber
            // version decides. At 15 or below the subscriber gets only the base columns. At 16 it
            // gets this block's columns, including UltDocPrzNetto, but not UltDocPrz or the Sco
            // columns. At 17 or above both blocks run.
            if (!(RootGroup is MobileUploadGroup) || this.session.SubscriberSchemaVer > 15)
            {
                result
                .AddColumn("UltDocTipo", StorageType.Char)
                .AddColumn("UltDocAnno", StorageType.SmallInt)
                .AddColumn("UltDocSerie", StorageType.Char)
                .AddColumn("UltDocNr", StorageType.Int)
                .AddColumn("UltDocRiga", StorageType.Int)
                .AddColumn("UltDocData", StorageType.DateTime)
                .AddColumn("UltDocQtaMag", StorageType.Currency)
                .AddColumn("TotQtaVen", StorageType.Currency)
                .AddColumn("UltDocPrzNetto", StorageType.Currency);
            }

            // Whenever this block runs, the one above has run too, because a version above 16 is
            // also above 15. So UltDocPrzNetto is always present before the removal below tries to
            // take it out.
            if (!(RootGroup is MobileUploadGroup) || this.session.SubscriberSchemaVer > 16)
            {
                result
                .AddColumn("UltDocPrz", StorageType.Currency)
                .AddColumn("UltDocSco1", StorageType.Currency)
                .AddColumn("UltDocSco2", StorageType.Currency)
                .AddColumn("UltDocSco3", StorageType.Currency)
                .AddColumn("UltDocSco4", StorageType.Currency)
                .AddColumn("UltDocSco5", StorageType.Currency)
                .AddColumn("UltDocSco6", StorageType.Currency);
                // The removal key is the data-select name given to the DataColumns constructor,
                // plus a dot and the column name. If the "ArticoliFreq" argument or the column
                // name changes, this key must change with it. The net effect is that from version
                // 17 UltDocPrzNetto is published no longer, while UltDocPrz and the six Sco
                // columns are.
                result.Columns.Remove("ArticoliFreq.UltDocPrzNetto");
            }

            return result;
        }
        #endregion


        /// <summary>
        /// Articoli and Anag are the tables joined by both queries and filtered in sqlWhereFull.
        /// </summary>
        public ArticoliFreq(SyncSessionBase session, TableFilesGroup parentGroup)
            : base(session, parentGroup, "ArticoliFreq", new[] { "Articoli", "Anag" })
        {
        }

        /// <summary>
        /// Inizializza il dataholder
        /// </summary>
        protected override void InitDataHolder(SyncSessionBase session)
        {
            /*
             * Esegue il filtro su Anag perchè se un cliente non appartiene alla definizione del gruppo non si vogliono passare i campi prezzi.
             * Esegue il filtro anche su Articoli perchè se un articolo non appartiene alla definizione del gruppo non si vogliono passare i record collegati.
            */
            string sqlWhereFull = "( " + Articoli.GetSqlWhereInit(session) + ") and (" + Anag.GetSqlWhereInit(session) + ")";

            // This has the same shape as the other table selects: left joins over the SysSyncData
            // Id window, read in Id order.
            string sqlSelectFilteredData = @"from SysSyncData left join <TABLENAME> on SysSyncData.PubId = <TABLENAME>.Az and SysSyncData.GuidRec = <TABLENAME>.Guid left join Articoli on Articoli.Az = <TABLENAME>.Az and Articoli.Cod = <TABLENAME>.CodArt left join Anag on Anag.Az = <TABLENAME>.Az and Anag.Tipo = <TABLENAME>.AnaTipo and Anag.Cod = <TABLENAME>.AnaCod where SysSyncData.PubId = <FILTER_PUBID> and SysSyncData.Tabella = '<TABLENAME>' and SysSyncData.Id > <FILTER_PRECSYNCDATAID> and SysSyncData.Id <= <FILTER_MAXSYNCDATAID> order by SysSyncData.id";

            string sqlSelectFullData = @"from <TABLENAME> inner join Articoli on Articoli.Az = <TABLENAME>.Az and Articoli.Cod = <TABLENAME>.CodArt inner join Anag on Anag.Az = <TABLENAME>.Az and Anag.Tipo = <TABLENAME>.AnaTipo and Anag.Cod = <TABLENAME>.AnaCod where <TABLENAME>.Az = <FILTER_PUBID>";

            dataHolder.AddDataSelect(new DataSelectOne(name, sqlSelectFilteredData, sqlSelectFullData, sqlWhereFull) { PublishedColumns = GetPublishedColumns("ArticoliFreq") });
        }

        /// <summary>
        /// Tries the column names in a fixed order: az first, then azienda, then a
        /// DataRowDependency wrapper. Only the first that applies is used. The base implementation
        /// is not called. A row that matches none of the three cases returns true unchanged.
        /// </summary>
        protected override bool InPartitionData(string dataSelectName, LorleTec.Internal.Core.Data.Virtual.IKeyValuePair row, SyncSessionBase session)
        {
            bool canBeAdded = true;
            if (row.HasColumn("az"))
            {
                // Example: with session.Az 2, a row with az 2 and starec 3 is rejected, while az 2
                // with starec 5 is kept. A row without a starec column is judged on az alone.
                canBeAdded = row.Field<short>("az") == session.Az;
                if (canBeAdded && row.HasColumn("starec"))
                {
                    canBeAdded = row.Field<byte>("starec") == 0 || row.Field<byte>("starec") == 5 || row.Field<byte>("starec") == 1;
                }
            }
            else if (row.HasColumn("azienda"))
            {
                // For an azienda column, the value 0 is accepted alongside the session's Az. The
                // starec check is the same as in the az case.
                canBeAdded = row.Field<short>("azienda") == 0 || row.Field<short>("azienda") == session.Az;
                if (canBeAdded && row.HasColumn("starec"))
                {
                    canBeAdded = row.Field<byte>("starec") == 0 || row.Field<byte>("starec") == 5 || row.Field<byte>("starec") == 1;
                }
            }
            else if (row is DataRowDependency)
            {
                // A DataRowDependency is judged by the az and starec of its inner Row. This branch
                // reads az without first checking that the column exists.
                canBeAdded = ((LorleTec.Sync.Common.DataRowDependency)row).Row.Field<short>("az") == session.Az;
                if (canBeAdded && ((LorleTec.Sync.Common.DataRowDependency)row).Row.HasColumn("starec"))
                {
                    canBeAdded = ((LorleTec.Sync.Common.DataRowDependency)row).Row.Field<byte>("starec") == 0 || ((LorleTec.Sync.Common.DataRowDependency)row).Row.Field<byte>("starec") == 5 || ((LorleTec.Sync.Common.DataRowDependency)row).Row.Field<byte>("starec") == 1;
                }
            }
            // This is true unless one of the branches above set it to false.
            return canBeAdded;
        }
    }
}
