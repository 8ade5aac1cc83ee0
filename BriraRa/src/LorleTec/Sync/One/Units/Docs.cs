/*
 * Defines how document headers, their rows and row details are stored, published and sent to each
 * sync subscriber. InitDataSchemas gives the DROP and CREATE SQL for the three tables.
 * InitDataHolder registers one select per table, with published columns and a shared WHERE cut
 * that filters on the header. For mobile-upload subscribers, the published columns are trimmed by
 * schema version. When a header row lands in a partition, InPartitionData applies the same filter
 * again in code, and AddReleatedPartitionData loads that header's rows and details so the whole
 * document travels together. The distribuisciSoloPropri flag, read from a session option in
 * Initialize, chooses which ReplUid values pass.
 */
using System;
using System.Data;
using LorleTec.Core;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using LorleTec.Internal.Core.Extensions;
using LorleTec.Sync.Common;
using LorleTec.Sync.One.Groups;

namespace LorleTec.Sync.One.Units
{
    public class Docs : TableFileOne
    {
        /// <summary>
        /// Registers the three table schemas in parent-to-child order: header, row, row detail. The
        /// COLLATE NOCASE clauses make text comparisons on those columns case-insensitive. Each
        /// table's key extends the one before it. The header is keyed on Az, Tipo, Anno, Serie and
        /// Nr. The row table adds Riga, and the detail table adds SubRiga. Guid is separately
        /// UNIQUE in every table, and AddRelatedRecords copies it into SyncGuidRec. The column
        /// lists here are the full set; GetPublishedColumns may send a subset to older mobile
        /// subscribers.
        /// </summary>
        protected override void InitDataSchemas(SyncSessionBase session)
        {
            string sDataSchemaName = "DocTes";
            AddDataSchema(new DataSchema(sDataSchemaName));
            // The drop statement is kept alongside the create statement, so the table can be
            // rebuilt from scratch without failing when it is absent.
            dataSchemas[sDataSchemaName].TableDrop.Sql = @"DROP TABLE IF EXISTS DocTes";
            dataSchemas[sDataSchemaName].Table.Sql = @"
CREATE TABLE [DocTes](
	[Az] smallint NOT NULL,
	[Tipo] varchar(4) NOT NULL COLLATE NOCASE,
	[Anno] smallint NOT NULL,
	[Serie] varchar(2) NOT NULL COLLATE NOCASE,
	[Nr] int NOT NULL,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[DocTipo] char(2) NULL COLLATE NOCASE,
	[AnaTipo] varchar(1) NULL COLLATE NOCASE,
	[AnaCod] int NULL,
	[Data] datetime NULL,
	[Sco1] decimal(8, 4) NULL,
	[Sco2] decimal(8, 4) NULL,
	[ScoComm] decimal(8, 4) NULL,
	[ScoPag] decimal(8, 4) NULL,
	[CodBudget] varchar(5) NULL COLLATE NOCASE,
	[ImpPag] decimal(18, 2) NULL,
	[DataPag] datetime NULL,
	[ImpAbb] decimal(18, 2) NULL,
	[ImpOmag] decimal(18, 2) NULL,
	[TotOmag] decimal(18, 2) NULL,
	[TotImp] decimal(18, 2) NULL,
	[TotIva] decimal(18, 2) NULL,
	[Totale] decimal(18, 2) NULL,
	[TotMarOp] decimal(18, 2) NULL,
	[Abi] int NULL,
	[Cab] int NULL,
	[AbiDes] varchar(35) NULL COLLATE NOCASE,
	[CabDes] varchar(35) NULL COLLATE NOCASE,
	[CodPag] varchar(5) NULL COLLATE NOCASE,
	[CodPorto] varchar(5) NULL COLLATE NOCASE,
	[CodVett] varchar(5) NULL COLLATE NOCASE,
	[CodDest] varchar(10) NULL COLLATE NOCASE,
	[CodAge] varchar(5) NULL COLLATE NOCASE,
	[CodList] varchar(3) NULL COLLATE NOCASE,
	[CodSped] tinyint NULL,
	[CodCauTra] varchar(5) NULL COLLATE NOCASE,
	[Targa] varchar(10) NULL COLLATE NOCASE,
	[Note] text NULL COLLATE NOCASE,
    [TipoNote] tinyint NULL,
	[FlgInvio] tinyint NULL,
	[InvEmAge] bit NULL,
	[NoFat] bit NULL,
	[Fat] varchar(1) NULL COLLATE NOCASE,
	[Evas] varchar(1) NULL COLLATE NOCASE,
	[StaDoc] tinyint NULL,
	[DataCons] datetime NULL,
	[ReplUid] varchar(32) NULL COLLATE NOCASE,
	[SyncUid] text NULL COLLATE NOCASE,
	[SyncSta] tinyint NULL,
	[SyncDis] bit NULL,
	[TotReso] decimal(18, 2) NULL,
	[TotColli] int NULL,
	[CodDocPro] varchar(5) NULL COLLATE NOCASE,
    [RifDocEst] varchar(50) NULL COLLATE NOCASE,
	[IdTurno] [int] NULL,
	[CicloXE] [int] NULL,
    [Bozza] bit NULL,
    [Firma] BLOB,
    [ImpSpeImb] [decimal](18, 2) NULL,
	[ImpSpeInc] [decimal](18, 2) NULL,
    [TotImpSpese] [decimal](18, 2) NULL,
    [TotImpMerce] [decimal](18, 2) NULL,
CONSTRAINT PK_DocTes PRIMARY KEY(
	[Az],
	[Tipo],
	[Anno],
	[Serie],
	[Nr]
)
)
";

            // The same local variable is reused for each schema name, so the dataSchemas lookups
            // below refer to the schema just added.
            sDataSchemaName = "DocRig";
            AddDataSchema(new DataSchema(sDataSchemaName));
            dataSchemas[sDataSchemaName].TableDrop.Sql = @"DROP TABLE IF EXISTS DocRig";
            // Row table: the header's five key columns plus Riga, which links each row back to its
            // DocTes header.
            dataSchemas[sDataSchemaName].Table.Sql = @"
CREATE TABLE [DocRig](
	[Az] smallint NOT NULL,
	[Tipo] varchar(4) NOT NULL COLLATE NOCASE,
	[Anno] smallint NOT NULL,
	[Serie] varchar(2) NOT NULL COLLATE NOCASE,
	[Nr] int NOT NULL,
	[Riga] int NOT NULL,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[DocTipo] char(2) NULL COLLATE NOCASE,
	[CodArt] varchar(50) NULL COLLATE NOCASE,
	[DesArt] varchar(255) NULL COLLATE NOCASE,
	[DesAna] varchar(150) NULL COLLATE NOCASE,
	[CodUm] varchar(3) NULL COLLATE NOCASE,
	[Qta] decimal(18, 6) NULL,
	[CodUmMag] varchar(3) NULL COLLATE NOCASE,
	[QtaMag] decimal(18, 6) NULL,
	[QtaEvas] decimal(18, 6) NULL,
	[Evas] varchar(1) NULL COLLATE NOCASE,
	[QtaPren] decimal(18, 6) NULL,
	[TipoOmag] tinyint NULL,
    [CodUmPrz] varchar(3) NULL COLLATE NOCASE,
	[Prz] decimal(18, 6) NULL,
    [FlgPrzNetto] bit NULL,
	[Sco1] decimal(8, 4) NULL,
	[Sco2] decimal(8, 4) NULL,
	[Sco3] decimal(8, 4) NULL,
	[Sco4] decimal(8, 4) NULL,
	[Sco5] decimal(8, 4) NULL,
	[Sco6] decimal(8, 4) NULL,
	[PrzNetto] decimal(18, 6) NULL,
	[PrzNettoStd] decimal(18, 6) NULL,
	[PrzList] decimal(18, 6) NULL,
	[CodAge1] varchar(5) NULL COLLATE NOCASE,
    [CodAge2] varchar(5) NULL COLLATE NOCASE,
    [CodAge3] varchar(5) NULL COLLATE NOCASE,
    [CodAge4] varchar(5) NULL COLLATE NOCASE,
    [CodAge5] varchar(5) NULL COLLATE NOCASE,
	[Prov1] decimal(8, 4) NULL,
    [Prov2] decimal(8, 4) NULL,
    [Prov3] decimal(8, 4) NULL,
    [Prov4] decimal(8, 4) NULL,
    [Prov5] decimal(8, 4) NULL,
	[ProvVal1] decimal(18, 6) NULL,
    [ProvVal2] decimal(18, 6) NULL,
    [ProvVal3] decimal(18, 6) NULL,
    [ProvVal4] decimal(18, 6) NULL,
    [ProvVal5] decimal(18, 6) NULL,
	[Imp] decimal(18, 2) NULL,
	[ImpAcq] decimal(18, 2) NULL,
	[TotProv1] decimal(18, 2) NULL,
	[TotProv2] decimal(18, 2) NULL,
	[TotProv3] decimal(18, 2) NULL,
	[TotProv4] decimal(18, 2) NULL,
	[TotProv5] decimal(18, 2) NULL,
	[CodIva] varchar(5) NULL COLLATE NOCASE,
	[CodGCons] varchar(5) NULL COLLATE NOCASE,
	[DataCons] datetime NULL,
	[Note] text NULL COLLATE NOCASE,
    [TipoNote] tinyint NULL,
	[SyncUid] text NULL COLLATE NOCASE,
	[CodMag] int NULL,
	[CodCau] varchar(5) NULL COLLATE NOCASE,
	[CodMagContr] int NULL,
	[CodCauContr] varchar(5) NULL COLLATE NOCASE,
	[CodUmAnag] varchar(3) NULL COLLATE NOCASE,
	[QtaAnag] decimal(18, 6) NULL,
	[AnaCodGrp] int NULL,
	[AnaCodCes] int NULL,
	[TipoVend] tinyint NULL,
	[GesMatr] tinyint NULL,
	[CodList] varchar(3) NULL COLLATE NOCASE,
    [RigaCol] int NULL,
    [Ord] int NULL,
	[DepAli] varchar(1) NULL COLLATE NOCASE,
	[QtaOmag] decimal(18, 6) NULL,
	[PercQtaOmag] decimal(8, 4) NULL,
    [PromoCod] varchar(5) NULL COLLATE NOCASE,
    [PromoRiga] [int] NULL,
CONSTRAINT PK_DocRig PRIMARY KEY(
	[Az],
	[Tipo],
	[Anno],
	[Serie],
	[Nr],
	[Riga]
)
)
";

            sDataSchemaName = "DocRigDet";
            AddDataSchema(new DataSchema(sDataSchemaName));
            dataSchemas[sDataSchemaName].TableDrop.Sql = @"DROP TABLE IF EXISTS DocRigDet";
            // Detail table: the row key plus SubRiga, so each detail belongs to exactly one DocRig
            // row.
            dataSchemas[sDataSchemaName].Table.Sql = @"
CREATE TABLE [DocRigDet](
	[Az] smallint NOT NULL,
	[Tipo] varchar(4) NOT NULL COLLATE NOCASE,
	[Anno] smallint NOT NULL,
	[Serie] varchar(2) NOT NULL COLLATE NOCASE,
	[Nr] int NOT NULL,
	[Riga] int NOT NULL,
	[SubRiga] int NOT NULL,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[CodUm] varchar(3) NULL COLLATE NOCASE,
	[Qta] decimal(18, 6) NULL,
	[CodUmMag] varchar(3) NULL COLLATE NOCASE,
	[QtaMag] decimal(18, 6) NULL,
	[CodUmAnag] varchar(3) NULL COLLATE NOCASE,
	[QtaAnag] decimal(18, 6) NULL,
	[CodAlt] varchar(20) NULL COLLATE NOCASE,
	[CodLotto] varchar(20) NULL COLLATE NOCASE,
    [CodMatr] varchar(30) NULL COLLATE NOCASE,
CONSTRAINT PK_DocRigDet PRIMARY KEY(
    [Az],
	[Tipo],
	[Anno],
	[Serie],
	[Nr],
	[Riga],
	[SubRiga]
)
)
";
        }

        /// <summary>
        /// Chooses the column set by a case-insensitive name match. "DocTes" and "DocRig" get their
        /// own lists, and any other name, not only "DocRigDet", falls through to the detail list.
        /// </summary>
        protected DataColumns GetPublishedColumns(string dataSelect)
        {
            if (string.Compare(dataSelect, "DocTes", true) == 0)
            {
                return GetPublishedColumnsTes(dataSelect);
            }
            else if (string.Compare(dataSelect, "DocRig", true) == 0)
            {
                return GetPublishedColumnsRig(dataSelect);
            }
            else
            {
                return GetPublishedColumnsRigDet(dataSelect);
            }
        }

        /// <summary>
        /// Builds the header column list in two parts. The key and Guid come first as non-nullable
        /// (false), and every other column is added as nullable. The trailing blocks add newer
        /// columns only when the root group is not a MobileUploadGroup, or when the subscriber
        /// schema version is high enough. For example, a mobile subscriber at version 5 gets
        /// IdTurno, CicloXE, RifDocEst and TipoNote, but not Bozza/Firma (needs &gt;6) or the spese
        /// totals (needs &gt;17). A non-mobile group always gets every column.
        /// </summary>
        protected DataColumns GetPublishedColumnsTes(string dataSelect)
        {
            DataColumns dataColumns = new DataColumns(dataSelect)
                .AddColumn("Az", StorageType.Int16, false)
                .AddColumn("Tipo", StorageType.String, false)
                .AddColumn("Anno", StorageType.Int16, false)
                .AddColumn("Serie", StorageType.String, false)
                .AddColumn("Nr", StorageType.Int32, false)
                .AddColumn("Guid", StorageType.Guid, false)

                .AddColumn("StaRec", StorageType.Byte, true)
                .AddColumn("VerRec", StorageType.Int64, true)
                .AddColumn("DataIns", StorageType.DateTime, true)
                .AddColumn("DataMod", StorageType.DateTime, true)
                .AddColumn("UidIns", StorageType.String, true)
                .AddColumn("UidMod", StorageType.String, true)
                .AddColumn("DocTipo", StorageType.String, true)
                .AddColumn("AnaTipo", StorageType.String, true)
                .AddColumn("AnaCod", StorageType.Int32, true)
                .AddColumn("Data", StorageType.DateTime, true)
                .AddColumn("Sco1", StorageType.Decimal, true)
                .AddColumn("Sco2", StorageType.Decimal, true)
                .AddColumn("ScoComm", StorageType.Decimal, true)
                .AddColumn("ScoPag", StorageType.Decimal, true)
                .AddColumn("CodBudget", StorageType.String, true)
                .AddColumn("ImpPag", StorageType.Decimal, true)
                .AddColumn("DataPag", StorageType.DateTime, true)
                .AddColumn("ImpAbb", StorageType.Decimal, true)
                .AddColumn("ImpOmag", StorageType.Decimal, true)
                .AddColumn("TotOmag", StorageType.Decimal, true)
                .AddColumn("TotImp", StorageType.Decimal, true)
                .AddColumn("TotIva", StorageType.Decimal, true)
                .AddColumn("Totale", StorageType.Decimal, true)
                .AddColumn("TotMarOp", StorageType.Decimal, true)
                .AddColumn("Abi", StorageType.Int32, true)
                .AddColumn("Cab", StorageType.Int32, true)
                .AddColumn("AbiDes", StorageType.String, true)
                .AddColumn("CabDes", StorageType.String, true)
                .AddColumn("CodPag", StorageType.String, true)
                .AddColumn("CodPorto", StorageType.String, true)
                .AddColumn("CodVett", StorageType.String, true)
                .AddColumn("CodDest", StorageType.String, true)
                .AddColumn("CodAge", StorageType.String, true)
                .AddColumn("CodList", StorageType.String, true)
                .AddColumn("CodSped", StorageType.Byte, true)
                .AddColumn("CodCauTra", StorageType.String, true)
                .AddColumn("Targa", StorageType.String, true)
                .AddColumn("Note", StorageType.Text, true)
                .AddColumn("FlgInvio", StorageType.Byte, true)
                .AddColumn("InvEmAge", StorageType.Boolean, true)
                .AddColumn("NoFat", StorageType.Boolean, true)
                .AddColumn("Fat", StorageType.String, true)
                .AddColumn("Evas", StorageType.String, true)
                .AddColumn("StaDoc", StorageType.Byte, true)
                .AddColumn("DataCons", StorageType.DateTime, true)
                .AddColumn("ReplUid", StorageType.String, true)
                .AddColumn("SyncUid", StorageType.Text, true)
                .AddColumn("SyncSta", StorageType.Byte, true)
                .AddColumn("SyncDis", StorageType.Boolean, true)
                .AddColumn("TotReso", StorageType.Decimal, true)
                .AddColumn("TotColli", StorageType.Int32, true)
                .AddColumn("CodDocPro", StorageType.String, true);
                // A version of 0 excludes this block, so IdTurno, CicloXE and RifDocEst go to
                // mobile subscribers with any non-zero schema version.
                if(!(RootGroup is Groups.MobileUploadGroup) || session.SubscriberSchemaVer != 0)
                {
                    dataColumns.AddColumn("IdTurno", StorageType.Int32, true)
                    .AddColumn("CicloXE", StorageType.Int32, true)
                    .AddColumn("RifDocEst", StorageType.String, true);
                }
                if(!(RootGroup is Groups.MobileUploadGroup) || session.SubscriberSchemaVer > 3)
                {
                    dataColumns.AddColumn("TipoNote", StorageType.Byte, true);
                }
                // Bozza and Firma are gated together, so a mobile subscriber at version 7 or more
                // receives both columns or, below that, neither.
                if(!(RootGroup is Groups.MobileUploadGroup) || session.SubscriberSchemaVer > 6)
                {
                    dataColumns.AddColumn("Bozza", StorageType.Boolean, true)
                    .AddColumn("Firma", StorageType.Blob, true);
                }
                // The four spese/merce totals need a mobile schema version of 18 or more.
                if(!(RootGroup is Groups.MobileUploadGroup) || session.SubscriberSchemaVer > 17)
                {
                    dataColumns.AddColumn("ImpSpeImb", StorageType.Decimal, true)
                    .AddColumn("ImpSpeInc", StorageType.Decimal, true)
                    .AddColumn("TotImpSpese", StorageType.Decimal, true)
                    .AddColumn("TotImpMerce", StorageType.Decimal, true);
                }
            return dataColumns;
        }

        /// <summary>
        /// Row column list. Agent and commission slot 1 (Prov1, ProvVal1, TotProv1) are always
        /// published. Slots 2 to 5 and the other later columns are gated on the subscriber schema
        /// version in the same way as the header.
        /// </summary>
        protected DataColumns GetPublishedColumnsRig(string dataSelect)
        {
            DataColumns dataColumns = new DataColumns(dataSelect)
                .AddColumn("Az", StorageType.Int16, false)
                .AddColumn("Tipo", StorageType.String, false)
                .AddColumn("Anno", StorageType.Int16, false)
                .AddColumn("Serie", StorageType.String, false)
                .AddColumn("Nr", StorageType.Int32, false)
                .AddColumn("Riga", StorageType.Int32, false)
                .AddColumn("Guid", StorageType.Guid, false)

                .AddColumn("StaRec", StorageType.Byte, true)
                .AddColumn("VerRec", StorageType.Int64, true)
                .AddColumn("DataIns", StorageType.DateTime, true)
                .AddColumn("DataMod", StorageType.DateTime, true)
                .AddColumn("UidIns", StorageType.String, true)
                .AddColumn("UidMod", StorageType.String, true)
                .AddColumn("DocTipo", StorageType.String, true)
                .AddColumn("CodArt", StorageType.String, true)
                .AddColumn("DesArt", StorageType.String, true)
                .AddColumn("DesAna", StorageType.String, true)
                .AddColumn("CodUm", StorageType.String, true)
                .AddColumn("Qta", StorageType.Decimal, true)
                .AddColumn("CodUmMag", StorageType.String, true)
                .AddColumn("QtaMag", StorageType.Decimal, true)
                .AddColumn("QtaEvas", StorageType.Decimal, true)
                .AddColumn("Evas", StorageType.String, true)
                .AddColumn("QtaPren", StorageType.Decimal, true)
                .AddColumn("TipoOmag", StorageType.Byte, true)
                .AddColumn("Prz", StorageType.Decimal, true)
                .AddColumn("Sco1", StorageType.Decimal, true)
                .AddColumn("Sco2", StorageType.Decimal, true)
                .AddColumn("Sco3", StorageType.Decimal, true)
                .AddColumn("Sco4", StorageType.Decimal, true)
                .AddColumn("Sco5", StorageType.Decimal, true)
                .AddColumn("Sco6", StorageType.Decimal, true)
                .AddColumn("PrzNetto", StorageType.Decimal, true)
                .AddColumn("PrzNettoStd", StorageType.Decimal, true)
                .AddColumn("PrzList", StorageType.Decimal, true)
                .AddColumn("Prov1", StorageType.Decimal, true)
                .AddColumn("ProvVal1", StorageType.Decimal, true)
                .AddColumn("Imp", StorageType.Decimal, true)
                .AddColumn("ImpAcq", StorageType.Decimal, true)
                .AddColumn("TotProv1", StorageType.Decimal, true)
                .AddColumn("CodIva", StorageType.String, true)
                .AddColumn("CodGCons", StorageType.String, true)
                .AddColumn("DataCons", StorageType.DateTime, true)
                .AddColumn("Note", StorageType.Text, true)
                .AddColumn("SyncUid", StorageType.Text, true)
                .AddColumn("CodMag", StorageType.Int32, true)
                .AddColumn("CodCau", StorageType.String, true)
                .AddColumn("CodMagContr", StorageType.Int32, true)
                .AddColumn("CodCauContr", StorageType.String, true)
                .AddColumn("CodUmAnag", StorageType.String, true)
                .AddColumn("QtaAnag", StorageType.Decimal, true)
                .AddColumn("AnaCodGrp", StorageType.Int32, true)
                .AddColumn("AnaCodCes", StorageType.Int32, true)
                .AddColumn("TipoVend", StorageType.Byte, true)
                .AddColumn("GesMatr", StorageType.Byte, true)
                .AddColumn("CodList", StorageType.String, true)
                .AddColumn("DepAli", StorageType.String, true)
                .AddColumn("QtaOmag", StorageType.Decimal, true)
                .AddColumn("PercQtaOmag", StorageType.Decimal, true);
                // Any non-zero mobile schema version receives the extra agent slots 2–5,
                // FlgPrzNetto, RigaCol, Ord and the promo columns. Version 0 receives only slot 1.
                if(!(RootGroup is Groups.MobileUploadGroup) || session.SubscriberSchemaVer != 0)
                {
                    dataColumns.AddColumn("FlgPrzNetto", StorageType.Boolean, true)
                    .AddColumn("CodAge1", StorageType.String, true)
                    .AddColumn("CodAge2", StorageType.String, true)
                    .AddColumn("CodAge3", StorageType.String, true)
                    .AddColumn("CodAge4", StorageType.String, true)
                    .AddColumn("CodAge5", StorageType.String, true)
                    .AddColumn("Prov2", StorageType.Decimal, true)
                    .AddColumn("Prov3", StorageType.Decimal, true)
                    .AddColumn("Prov4", StorageType.Decimal, true)
                    .AddColumn("Prov5", StorageType.Decimal, true)
                    .AddColumn("ProvVal2", StorageType.Decimal, true)
                    .AddColumn("ProvVal3", StorageType.Decimal, true)
                    .AddColumn("ProvVal4", StorageType.Decimal, true)
                    .AddColumn("ProvVal5", StorageType.Decimal, true)
                    .AddColumn("TotProv2", StorageType.Decimal, true)
                    .AddColumn("TotProv3", StorageType.Decimal, true)
                    .AddColumn("TotProv4", StorageType.Decimal, true)
                    .AddColumn("TotProv5", StorageType.Decimal, true)
                    .AddColumn("RigaCol", StorageType.Int32, true)
                    .AddColumn("Ord", StorageType.Int32, true)
                    .AddColumn("PromoCod", StorageType.String, true)
                    .AddColumn("PromoRiga", StorageType.Int32, true);
                }
                if(!(RootGroup is Groups.MobileUploadGroup) || session.SubscriberSchemaVer > 3)
                {
                    dataColumns.AddColumn("TipoNote", StorageType.Byte, true);
                }
                // CodUmPrz needs a mobile schema version of 8 or more; TipoNote above needs 4 or
                // more.
                if(!(RootGroup is Groups.MobileUploadGroup) || session.SubscriberSchemaVer > 7)
                {
                    dataColumns.AddColumn("CodUmPrz", StorageType.String, true);
                }
            return dataColumns;
        }

        /// <summary>
        /// Detail column list; only CodMatr is version-gated here.
        /// </summary>
        protected DataColumns GetPublishedColumnsRigDet(string dataSelect)
        {
            DataColumns dataColumns = new DataColumns(dataSelect)
                .AddColumn("Az", StorageType.Int16, false)
                .AddColumn("Tipo", StorageType.String, false)
                .AddColumn("Anno", StorageType.Int16, false)
                .AddColumn("Serie", StorageType.String, false)
                .AddColumn("Nr", StorageType.Int32, false)
                .AddColumn("Riga", StorageType.Int32, false)
                .AddColumn("SubRiga", StorageType.Int32, false)
                .AddColumn("Guid", StorageType.Guid, false)

                .AddColumn("StaRec", StorageType.Byte, true)
                .AddColumn("VerRec", StorageType.Int64, true)
                .AddColumn("DataIns", StorageType.DateTime, true)
                .AddColumn("DataMod", StorageType.DateTime, true)
                .AddColumn("UidIns", StorageType.String, true)
                .AddColumn("UidMod", StorageType.String, true)
                .AddColumn("CodUm", StorageType.String, true)
                .AddColumn("Qta", StorageType.Decimal, true)
                .AddColumn("CodUmMag", StorageType.String, true)
                .AddColumn("QtaMag", StorageType.Decimal, true)
                .AddColumn("CodUmAnag", StorageType.String, true)
                .AddColumn("QtaAnag", StorageType.Decimal, true)
                .AddColumn("CodAlt", StorageType.String, true)
                .AddColumn("CodLotto", StorageType.String, true);
                // CodMatr is sent to mobile subscribers only from schema version 15, so a
                // version-14 subscriber gets details without it.
                if(!(RootGroup is Groups.MobileUploadGroup) || session.SubscriberSchemaVer > 14)
                {
                    dataColumns.AddColumn("CodMatr", StorageType.String, true);
                }
            return dataColumns;
        }



        /// <summary>
        /// Starts as true, which matches the "1" default read in Initialize. InitDataHolder and
        /// InPartitionData both branch on it.
        /// </summary>
        bool distribuisciSoloPropri = true;
        /// <summary>
        /// Passes "Docs" and a one-item list holding "TbDocTipo" to the base. TbDocTipo is the
        /// table every select below joins to test VisMob.
        /// </summary>
        public Docs(SyncSessionBase session, TableFilesGroup parentGroup)
            : base(session, parentGroup, "Docs", new string[] { "TbDocTipo" })
        {
        }

        /// <summary>
        /// Reads the option before base.Initialize runs, so the flag is set before anything that
        /// uses it. Only the exact string "1" enables own-only distribution. Any other value, such
        /// as "0" or "yes", switches to also including related agents.
        /// </summary>
        protected override void Initialize(SyncSessionBase session)
        {
            string sDistribuzone = session.GetOptionValue(this, "docs.distribuzione.solopropri", "1");
            distribuisciSoloPropri = sDistribuzone == "1";

            base.Initialize(session);
        }

        /// <summary>
        /// Builds three selects that share one WHERE cut written against DocTes and TbDocTipo. The
        /// row and detail selects therefore join DocTes, so they are filtered by their header's
        /// fields. Each select has two FROM clauses. The incremental one walks the SysSyncData
        /// change log between the previous and maximum sync ids, in id order. The full-refresh one
        /// reads the table directly for the publisher's Az.
        /// </summary>
        protected override void InitDataHolder(SyncSessionBase session)
        {
            string sWhereCut;
            // In own-only mode, a header passes only if its ReplUid equals the partition id.
            // Otherwise, it also passes if ReplUid is in the substituted list tagged
            // TBAGENTIREL_CODFIGLIO_LIST.
            if (distribuisciSoloPropri == true)
            {
                sWhereCut = "(DocTes.ReplUid = <FILTER_PARTID>)";
            }
            else
            {
                sWhereCut = "(DocTes.ReplUid = <FILTER_PARTID> or DocTes.ReplUid IN <TBAGENTIREL_CODFIGLIO_LIST>)";
            }
            // Adds the remaining conditions. The document's age in days must be within the agent's
            // GiorniDoc, and a GiorniDoc of 0 means no age limit. With GiorniDoc 30, a document
            // dated 31 days ago is cut and one dated 10 days ago passes. The coalesce calls treat
            // a NULL SyncSta or SyncDis as 0. A NULL SyncSta therefore passes the "<> 5" test, and
            // a NULL VisMob fails the "= 1" test.
            sWhereCut += " and (<DIFF_DAY_FROM_NOW>DocTes.Data</DIFF_DAY_FROM_NOW> <= <TBAGENTI_PARTID>.GiorniDoc or <TBAGENTI_PARTID>.GiorniDoc = 0) and coalesce(DocTes.SyncSta, 0) <> 5 and coalesce(DocTes.SyncDis, 0) = 0 and coalesce(TbDocTipo.VisMob, 0) = 1";



            // The incremental query starts from the change log with left joins. A log entry whose
            // record no longer exists still yields a row, with NULL table columns. The
            // full-refresh query uses inner joins, so a header whose Tipo has no TbDocTipo match
            // is left out.
            string sFrom = "from SysSyncData left join <TABLENAME> on SysSyncData.PubId = <TABLENAME>.Az and SysSyncData.GuidRec = <TABLENAME>.Guid left join TbDocTipo on <TABLENAME>.Az = TbDocTipo.Az AND <TABLENAME>.Tipo = TbDocTipo.Cod where SysSyncData.PubId = <FILTER_PUBID> and SysSyncData.Tabella = '<TABLENAME>' and SysSyncData.Id > <FILTER_PRECSYNCDATAID> and SysSyncData.Id <= <FILTER_MAXSYNCDATAID> order by SysSyncData.id";
            string sFullRefresh = "from <TABLENAME> inner join TbDocTipo on <TABLENAME>.Az = TbDocTipo.Az AND <TABLENAME>.Tipo = TbDocTipo.Cod where <TABLENAME>.Az = <FILTER_PUBID>";

            DataColumns dataColumns = GetPublishedColumns("DocTes");
            // FilterColumns names the header columns that the filter needs, namely the date,
            // ReplUid, SyncSta and SyncDis. The same dataColumns object is used both for
            // publishing and for picking these filter columns.
            dataHolder.AddDataSelect(new DataSelectOne("DocTes", sFrom, sFullRefresh, sWhereCut) { PublishedColumns = dataColumns, FilterColumns = dataColumns.GetColumns("Data", "ReplUid", "SyncSta", "SyncDis") });

            // For rows, the header is reached through the full five-column key, so the header
            // filter in sWhereCut can apply to each row.
            sFrom = "from SysSyncData left join <TABLENAME> on SysSyncData.PubId = <TABLENAME>.Az and SysSyncData.GuidRec = <TABLENAME>.Guid left join DocTes on DocTes.Az = <TABLENAME>.Az and DocTes.Tipo = <TABLENAME>.Tipo and DocTes.Anno = <TABLENAME>.Anno and DocTes.Serie = <TABLENAME>.Serie and DocTes.Nr = <TABLENAME>.Nr left join TbDocTipo on DocTes.Az = TbDocTipo.Az AND DocTes.Tipo = TbDocTipo.Cod where SysSyncData.PubId = <FILTER_PUBID> and SysSyncData.Tabella = '<TABLENAME>' and SysSyncData.Id > <FILTER_PRECSYNCDATAID> and SysSyncData.Id <= <FILTER_MAXSYNCDATAID> order by SysSyncData.id";
            sFullRefresh = "from <TABLENAME> inner join DocTes on DocTes.Az = <TABLENAME>.Az and DocTes.Tipo = <TABLENAME>.Tipo and DocTes.Anno = <TABLENAME>.Anno and DocTes.Serie = <TABLENAME>.Serie and DocTes.Nr = <TABLENAME>.Nr inner join TbDocTipo on DocTes.Az = TbDocTipo.Az AND DocTes.Tipo = TbDocTipo.Cod where <TABLENAME>.Az = <FILTER_PUBID>";
            dataHolder.AddDataSelect(new DataSelectOne("DocRig", sFrom, sFullRefresh, sWhereCut) { PublishedColumns = GetPublishedColumns("DocRig") });

            // The detail select uses the same header join as the row select. It joins on the five
            // header columns, not on Riga, so every detail of a document passes or fails with its
            // header.
            sFrom = "from SysSyncData left join <TABLENAME> on SysSyncData.PubId = <TABLENAME>.Az and SysSyncData.GuidRec = <TABLENAME>.Guid left join DocTes on DocTes.Az = <TABLENAME>.Az and DocTes.Tipo = <TABLENAME>.Tipo and DocTes.Anno = <TABLENAME>.Anno and DocTes.Serie = <TABLENAME>.Serie and DocTes.Nr = <TABLENAME>.Nr left join TbDocTipo on DocTes.Az = TbDocTipo.Az AND DocTes.Tipo = TbDocTipo.Cod where SysSyncData.PubId = <FILTER_PUBID> and SysSyncData.Tabella = '<TABLENAME>' and SysSyncData.Id > <FILTER_PRECSYNCDATAID> and SysSyncData.Id <= <FILTER_MAXSYNCDATAID> order by SysSyncData.id";
            sFullRefresh = "from <TABLENAME> inner join DocTes on DocTes.Az = <TABLENAME>.Az and DocTes.Tipo = <TABLENAME>.Tipo and DocTes.Anno = <TABLENAME>.Anno and DocTes.Serie = <TABLENAME>.Serie and DocTes.Nr = <TABLENAME>.Nr inner join TbDocTipo on DocTes.Az = TbDocTipo.Az AND DocTes.Tipo = TbDocTipo.Cod where <TABLENAME>.Az = <FILTER_PUBID>";
            dataHolder.AddDataSelect(new DataSelectOne("DocRigDet", sFrom, sFullRefresh, sWhereCut) { PublishedColumns = GetPublishedColumns("DocRigDet") });

        }



        #region Distribution

        /// <summary>
        /// For headers, this repeats the WHERE-cut rules in code on a row that has already passed
        /// the base check. The row passes only if ReplUid is non-empty and either equals the
        /// partition id case-insensitively or appears in the related-agent list. SyncSta must also
        /// not be 5, and SyncDis must be false. Other selects defer entirely to the base.
        /// </summary>
        protected override bool InPartitionData(string dataSelectName, LorleTec.Internal.Core.Data.Virtual.IKeyValuePair dataRow, SyncSessionBase session)
        {
            if (string.Compare(dataSelectName, "DocTes", true) == 0)
            {
                DataSelect dataSelect = DataHolder.DataSelects[dataSelectName];
                string sReplUid = dataRow.Field<string>("ReplUid");
                string sCodFliList;
                if (distribuisciSoloPropri == true)
                {
                    // An empty list makes the Contains test below always false, so only the
                    // partition id can match in own-only mode.
                    sCodFliList = "";
                }
                else
                {
                    // The tag's SQL value is uppercased here, and ReplUid is uppercased below, so
                    // the list match ignores case.
                    sCodFliList = dataSelect.RetrieveCustomTagsSqlValue("<TBAGENTIREL_CODFIGLIO_LIST>", session).ToUpper();
                }

                if (base.InPartitionData(dataSelectName, dataRow, session) == true)
                {
                    // The ReplUid is wrapped in single quotes before the search, so it matches
                    // only a whole quoted entry. For example, ReplUid "ab" matches a list
                    // containing 'AB', but not one containing 'ABC'. The non-empty check comes
                    // first, so a null ReplUid never reaches ToUpper.
                    if (string.IsNullOrEmpty(sReplUid) == false &&
                        ((string.Compare(sReplUid, session.DataPartId, true) == 0) ||
                            sCodFliList.Contains("'" + sReplUid.ToUpper() + "'")) &&
                        dataRow.Field<byte>("SyncSta") != 5 &&
                        dataRow.Field<bool>("SyncDis") == false)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return base.InPartitionData(dataSelectName, dataRow, session);
            }
        }

        /// <summary>
        /// When a header enters the partition, this pulls in its rows and details by the header key
        /// and returns true. Any other select name is passed to the base. The rows are loaded rows
        /// first, then details.
        /// </summary>
        public override bool AddReleatedPartitionData(string dataSelectName, LorleTec.Internal.Core.Data.Virtual.IKeyValuePair rootDataRow, SyncSessionBase session)
        {
            if (string.Compare(dataSelectName, "DocTes", true) == 0)
            {
                // These five values are the shared key prefix of DocRig and DocRigDet, so they are
                // enough to find every child of this header.
                short az = rootDataRow.Field<short>("Az");
                string sTipo = rootDataRow.Field<string>("Tipo");
                short anno = rootDataRow.Field<short>("Anno");
                string sSerie = rootDataRow.Field<string>("Serie");
                int nr = rootDataRow.Field<int>("Nr");

                AddRelatedRecords("DocRig", az, sTipo, anno, sSerie, nr, rootDataRow, session);
                AddRelatedRecords("DocRigDet", az, sTipo, anno, sSerie, nr, rootDataRow, session);

                return true;
            }
            else
            {
                return base.AddReleatedPartitionData(dataSelectName, rootDataRow, session);
            }
        }

        /// <summary>
        /// Always returns a new documents-specific publisher reconcile command, because the local
        /// is null when checked.
        /// </summary>
        public override SyncCommandBase ReconcileDataPublisherCommand(SyncSessionBase session, string transactionId)
        {
            SyncCommandBase reconcileDataCommand = null;
            if (reconcileDataCommand == null)
            {
                return new Commands.ReconcileDocsPublisherCommand(session, transactionId, this);
            }

            return reconcileDataCommand;
        }

        public override SyncCommandBase ReconcileDataSubscriberCommand(SyncSessionBase session, string transactionId)
        {
            return new Commands.ReconcileDocsSubscriberCommand(session, transactionId, this);
        }

        /// <summary>
        /// Only the phase right after the data to publish has been gathered gets the document lock
        /// command. Every other phase gets the base class's command.
        /// </summary>
        public override SyncCommandBase SendCommand(SyncSessionBase session, string transactionId, SendPhase phase)
        {
            if (phase == SendPhase.AfterGetDataToPublish)
            {
                return new Commands.LockDocumentsCommand(session, transactionId);
            }
            else
            {
                return base.SendCommand(session, transactionId, phase);
            }
        }
        #endregion



        /// <summary>
        /// Loads every row of the named table that shares the header's five-column key and appends
        /// it to that select's in-memory DataTable. It opens its own connection for the query. The
        /// SQL selects the system columns and then the published columns. Key values are inlined as
        /// literals through ToSql. If nothing matches, nothing is added.
        /// </summary>
        private void AddRelatedRecords(string dataSelectName, short az, string tipo, short anno, string serie, int nr, LorleTec.Internal.Core.Data.Virtual.IKeyValuePair rootDataRow, SyncSessionBase session)
        {
            using (System.Data.Common.DbConnection dbConn = session.CreateConnection(session.DbConnectionString))
            {
                dbConn.Open();

                string sql = string.Format("select {0}, {1} from {2} where az = {3} and tipo = {4} and anno = {5} and serie = {6} and nr = {7}",
                                           SystemColumns.GetInstance().ToSqlWithAlias(true),
                                           DataHolder.DataSelects[dataSelectName].PublishedColumns.ToString(),
                                           dataSelectName,
                                           az.ToSql(),
                                           tipo.ToSql(),
                                           anno.ToSql(),
                                           serie.ToSql(),
                                           nr.ToSql());

                using (System.Data.Common.DbCommand dbComm = session.CreateCommand(sql, dbConn))
                {
                    using (System.Data.Common.DbDataReader reader = dbComm.ExecuteReader())
                    {
                        LorleTec.Internal.Core.Data.Virtual.DataTable dataTable = DataHolder.DataSelects[dataSelectName].DataTable;
                        // Column ordinals are resolved once, on the first row, and reused for the
                        // rest. For an empty result they are never computed.
                        int[] ordinals = null;
                        while (reader.Read())
                        {
                            if (ordinals == null)
                            {
                                ordinals = dataTable.GetOrdinals(reader, false);
                            }

                            LorleTec.Internal.Core.Data.Virtual.Row dataRow = dataTable.LoadRow(reader, ordinals);
                            // Each child row is stamped with sync metadata. Its own Guid and
                            // VerRec fill SyncGuidRec and SyncVerRec, while SyncTransact and
                            // SyncOper are copied from the header row. This places the child in
                            // the same transaction and operation as its document header.
                            dataRow.SetField<Guid>("SyncGuidRec", dataRow.Field<Guid>("Guid"));
                            dataRow.SetField<long>("SyncVerRec", dataRow.Field<long>("VerRec"));
                            dataRow.SetField<long>("SyncTransact", rootDataRow.Field<long>("SyncTransact"));
                            dataRow.SetField<byte>("SyncOper", rootDataRow.Field<byte>("SyncOper"));


                            dataTable.Rows.Add(dataRow);
                        }
                    }
                }
            }
        }
    }
}
