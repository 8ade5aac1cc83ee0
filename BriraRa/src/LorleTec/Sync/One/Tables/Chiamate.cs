/*
 * Declares the Chiamate table for the sync layer. The constructor registers it with Anag as its
 * extra table name. InitDataHolder builds one DataSelectOne whose queries join each row to Anag on
 * company, AnaTipo and AnaCod, and filter with Anag.GetSqlWhereInit. It overrides neither
 * InPartitionData nor SqlTriggersSysTrack, so both come from TableFileOne.
 */
using LorleTec.Internal.Core.Data;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Sync.Common;
using System;
using System.Linq;

namespace LorleTec.Sync.One.Tables
{
    public class Chiamate : TableFileOne
    {
        protected override string SqlSchema
        {
            get
            {
                // The primary key is Az, PartId and Nr, and Guid is unique on its own. Firma is a
                // BLOB and OreNonPag and OreTotali are decimal(4, 2). NOCASE applies only to the
                // columns that declare it.
                return @"
CREATE TABLE [Chiamate](
	[Az] smallint NOT NULL,
	[PartId] varchar(32) NOT NULL COLLATE NOCASE,
	[Nr] int NOT NULL,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[AnaTipo] varchar(1) NOT NULL COLLATE NOCASE,
	[AnaCod] int NOT NULL,
	[CodComm] varchar(10) NULL COLLATE NOCASE,
	[Motivo] text NULL,
	[LavEff] text NULL,
	[DaData] datetime NULL,
	[AData] datetime NULL,
	[DirInt] bit NULL,
	[Firma] BLOB NULL,
	[CodOper] smallint NULL,
	[CodAge] varchar(5) NULL,
	[DocColTipo] varchar(4) NULL,
	[DocColAnno] smallint NULL,
	[DocColSerie] varchar(3) NULL,
	[DocColNr] int NULL,
	[Stato] tinyint NULL,
	[MotivoOreNonPag] text NULL,
	[OreNonPag] decimal(4, 2) NULL,
	[OreTotali] decimal(4, 2) NULL,
	[Data] datetime NULL,
CONSTRAINT PK_Chiamate PRIMARY KEY (
	[Az],
	[PartId],
	[Nr]
)
)
";
            }
        }

        protected DataColumns GetPublishedColumns(string dataSelect)
        {
            // PartId is published as an ANSI variable-length string, while Motivo, LavEff and
            // MotivoOreNonPag are variable-length Unicode and Firma is binary. The flag after the
            // type is false only for Az, PartId, Nr and Guid.
            return new DataColumns(dataSelect)
                    .AddColumn("Az", StorageType.integer2, false)
                    .AddColumn("PartId", StorageType.ansiVarLengthString, false)
                    .AddColumn("Nr", StorageType.integer4, false)
                    .AddColumn("Guid", StorageType.uniqueIdentifier, false)
                    .AddColumn("StaRec", StorageType.integer1, true)
                    .AddColumn("VerRec", StorageType.integer8, true)
                    .AddColumn("DataIns", StorageType.date, true)
                    .AddColumn("DataMod", StorageType.date, true)
                    .AddColumn("UidIns", StorageType.unicodeFixedLengthString, true)
                    .AddColumn("UidMod", StorageType.unicodeFixedLengthString, true)
                    .AddColumn("AnaTipo", StorageType.unicodeFixedLengthString, true)
                    .AddColumn("AnaCod", StorageType.integer4, true)
                    .AddColumn("CodComm", StorageType.unicodeFixedLengthString, true)
                    .AddColumn("Motivo", StorageType.unicodeVarLengthString, true)
                    .AddColumn("LavEff", StorageType.unicodeVarLengthString, true)
                    .AddColumn("DirInt", StorageType.logical, true)
                    .AddColumn("Firma", StorageType.binary, true)
                    .AddColumn("CodOper", StorageType.integer2, true)
                    .AddColumn("CodAge", StorageType.unicodeFixedLengthString, true)
                    .AddColumn("DocColTipo", StorageType.unicodeFixedLengthString, true)
                    .AddColumn("DocColAnno", StorageType.integer2, true)
                    .AddColumn("DocColSerie", StorageType.unicodeFixedLengthString, true)
                    .AddColumn("DocColNr", StorageType.integer4, true)
                    .AddColumn("Stato", StorageType.integer1, true)
                    .AddColumn("MotivoOreNonPag", StorageType.unicodeVarLengthString, true)
                    .AddColumn("OreNonPag", StorageType.numeric, true)
                    .AddColumn("OreTotali", StorageType.numeric, true)
                    .AddColumn("Data", StorageType.date, true)

              ;
        }

        /// <summary>
        /// Anag, passed as the single extra table name, is the table both queries join through
        /// AnaTipo and AnaCod.
        /// </summary>
        public Chiamate(SyncSessionBase session, TableFilesGroup parentGroup)
                : base(session, parentGroup, "Chiamate", new string[] { "Anag" })
        {
        }

        protected override void InitDataHolder(SyncSessionBase session)
        {
            // Reads this table's SysSyncData entries for the company whose Id is after the
            // previous sync id and up to the maximum, in Id order. Because both joins are left
            // joins, an entry whose Guid matches no Chiamate row is still returned with null
            // columns. The same holds for a row whose AnaTipo and AnaCod match no Anag row.
            string intCountSql1 = "from SysSyncData left join <TABLENAME> " +
                             "on SysSyncData.PubId = <TABLENAME>.Az and SysSyncData.GuidRec = <TABLENAME>.Guid " +
                             "left join Anag on Anag.Az = <TABLENAME>.Az and Anag.Tipo = <TABLENAME>.AnaTipo and Anag.Cod = <TABLENAME>.AnaCod " +
                             "where SysSyncData.PubId = <FILTER_PUBID> and SysSyncData.Tabella = '<TABLENAME>' " +
                             "and SysSyncData.Id > <FILTER_PRECSYNCDATAID> and SysSyncData.Id <= <FILTER_MAXSYNCDATAID> " +
                             "order by SysSyncData.id";

            // Reads every row of the company. The left join keeps rows without an Anag match,
            // leaving the Anag columns null when the where fragment is applied.
            string initCountSql2 = "from <TABLENAME> left join Anag on Anag.Az = <TABLENAME>.Az and Anag.Tipo = <TABLENAME>.AnaTipo and Anag.Cod = <TABLENAME>.AnaCod " +
                                "where <TABLENAME>.Az = <FILTER_PUBID>";

            // Unlike Attiv, which reaches Anag through Contatti, this table joins Anag directly,
            // so the fragment sees the row's own AnaTipo and AnaCod.
            string sqlWhereInit = Anag.GetSqlWhereInit(session);

            this.dataHolder.AddDataSelect(new DataSelectOne(name, intCountSql1, initCountSql2, sqlWhereInit)
            {
                PublishedColumns = GetPublishedColumns("Chiamate"),
            });
        }

    }
}
