/*
 * Describes the Anag customer table for synchronization: its local table layout, the columns
 * published to each subscriber, and the rule that picks which rows a subscriber receives.
 * InitDataHolder builds the published column list with GetPublishedColumns, chooses the filter
 * columns from it, and registers one data select whose SQL condition comes from GetSqlWhereInit.
 * InPartitionData applies the same rule in memory to a single row, so GetSqlWhereInit and
 * InPartitionData must be changed together. When the root group is a MobileUploadGroup, the
 * subscriber's schema version decides which of the later columns are published and filtered on.
 */
using LorleTec.Internal.Core.Extensions;

namespace LorleTec.Sync.One.Tables
{
    /// <summary>
    /// <para>File di scambio: Anagrafiche solo fino a rootGroup = UploadMblGroup.type mentre le Rubriche erano esportate nel rootGroup = RuleGroup.type (incluso il Download)</para>
    /// <para>SqlSyncDirection: Upload && Upload-Trace</para>
    /// <para>SqlSyncOnTarget: none</para>
    /// <para>DistributeByCheck: none</para>
    /// <para>DistributeByTable: AnaCodAge + uAnag:([Guid, Tipo, CodAge, StaRap, Ces, AnaCodAge, AnaCodAge2, AnaCodAge3, AnaCodAge4, AnaCodAge5])</para>
    /// <para>SendOnlyActiveRecords: no</para>
    /// </summary>
    public class Anag : TableFileOne
    {
        /// <summary>
        /// The table always holds every column, including those only published to newer
        /// subscribers. Rows are keyed by Az, Tipo and Cod, and Guid must also be unique.
        /// </summary>
        protected override string SqlSchema
        {
            get
            {
                return @"
CREATE TABLE [Anag](
	[Az] smallint NOT NULL,
	[Tipo] varchar(1) NOT NULL COLLATE NOCASE,
	[Cod] int NOT NULL,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
    [RagSoc] varchar(100) NULL COLLATE NOCASE,
	[Ind] varchar(50) NULL COLLATE NOCASE,
	[Cap] varchar(9) NULL COLLATE NOCASE,
	[Citta] varchar(50) NULL COLLATE NOCASE,
	[Prov] varchar(2) NULL COLLATE NOCASE,
	[CodFis] varchar(16) NULL COLLATE NOCASE,
	[ParIva] varchar(11) NULL COLLATE NOCASE,
	[Abi] int NULL,
	[Cab] int NULL,
	[MobAbiDes] varchar(35) NULL COLLATE NOCASE,
	[MobCabDes] varchar(35) NULL COLLATE NOCASE,
	[CodPag] varchar(5) NULL COLLATE NOCASE,
	[Sco1] decimal(8, 4) NULL,
	[Sco2] decimal(8, 4) NULL,
	[CodList] varchar(3) NULL COLLATE NOCASE,
	[CodPorto] varchar(5) NULL COLLATE NOCASE,
	[CodVett] varchar(5) NULL COLLATE NOCASE,
	[CodDest] varchar(10) NULL COLLATE NOCASE,
	[CodCauTra] varchar(5) NULL COLLATE NOCASE,
	[CodSped] tinyint NULL,
	[CodIva] varchar(5) NULL COLLATE NOCASE,
	[CodClsSco] varchar(5) NULL COLLATE NOCASE,
	[CodClsProv] varchar(5) NULL COLLATE NOCASE,
	[CodAge] varchar(5) NULL COLLATE NOCASE,
    [CodAge2] varchar(5) NULL COLLATE NOCASE,
    [CodAge3] varchar(5) NULL COLLATE NOCASE,
    [CodAge4] varchar(5) NULL COLLATE NOCASE,
    [CodAge5] varchar(5) NULL COLLATE NOCASE,
	[Tel] varchar(18) NULL COLLATE NOCASE,
	[Fax] varchar(18) NULL COLLATE NOCASE,
	[Cel] varchar(18) NULL COLLATE NOCASE,
	[Contatto] varchar(20) NULL COLLATE NOCASE,
	[Email] varchar(150) NULL COLLATE NOCASE,
    [EmailPec] varchar(1024) NULL COLLATE NOCASE,
    [WebSite] varchar(50) NULL COLLATE NOCASE,
	[CodDocTipo] varchar(4) NULL COLLATE NOCASE,
	[CodDocPro] varchar(5) NULL COLLATE NOCASE,
	[TipoBlocco] varchar(1) NULL COLLATE NOCASE,
	[StaRap] varchar(1) NULL COLLATE NOCASE,
	[TipoInvOrd] tinyint NULL,
	[Rifat] bit NULL,
	[Note] text NULL COLLATE NOCASE,
	[TipoUm] tinyint NULL,
	[AnaCodGrp] int NULL,
	[Ces] bit NULL,
	[GiornoCons] tinyint NULL,
	[PercValReso] decimal(8, 4) NULL,
	[AnaTipoFat] varchar(1) NULL COLLATE NOCASE,
	[AnaCodFat] int NULL,
	[SiglaRic] varchar(50) NULL COLLATE NOCASE,
    [Lat] float NULL,
    [Long] float NULL,
    [FECodUffPA]  varchar(50) NULL COLLATE NOCASE,
    [FEDis] bit,
    [Rating] float NULL,
    [Iban] varchar(70) NULL COLLATE NOCASE,
    [CodCanComm] varchar(5) NULL COLLATE NOCASE,
CONSTRAINT PK_Anagra PRIMARY KEY(
	[Az],
	[Tipo],
	[Cod]
)
)
";
            }
        }

        /// <summary>
        /// Always publishes the base column set, then adds each later block only when the root
        /// group is not a MobileUploadGroup or the subscriber schema version is high enough. For
        /// example, a mobile subscriber at version 13 gets CodAge2–5 and WebSite, the electronic
        /// invoicing fields and Rating, but not Iban (17) or CodCanComm (19). A non-mobile root
        /// group gets every column.
        /// </summary>
        protected LorleTec.Sync.Common.DataColumns GetPublishedColumns(string dataSelect)
        {
            LorleTec.Sync.Common.DataColumns publishedColumns;

            // The four columns passed false are exactly the NOT NULL columns of SqlSchema. Columns
            // given no storage type use AddColumn's default.
            publishedColumns = new LorleTec.Sync.Common.DataColumns(dataSelect)
                .AddColumn("Az", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.SmallInteger, false)
                .AddColumn("Tipo", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.String, false)
                .AddColumn("Cod", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.Integer, false)
                .AddColumn("Guid", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.BlobFixedSize, false)
                .AddColumn("StaRec", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.Byte)
                .AddColumn("VerRec", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.BigInteger)
                .AddColumn("DataIns", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.DateTime)
                .AddColumn("DataMod", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.DateTime)
                .AddColumn("UidIns")
                .AddColumn("UidMod")
                .AddColumn("RagSoc")
                .AddColumn("Ind")
                .AddColumn("Cap")
                .AddColumn("Citta")
                .AddColumn("Prov")
                .AddColumn("CodFis")
                .AddColumn("ParIva")
                .AddColumn("Abi", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.Integer)
                .AddColumn("Cab", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.Integer)
                .AddColumn("MobAbiDes")
                .AddColumn("MobCabDes")
                .AddColumn("CodPag")
                .AddColumn("Sco1", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.Currency)
                .AddColumn("Sco2", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.Currency)
                .AddColumn("CodList")
                .AddColumn("CodPorto")
                .AddColumn("CodVett")
                .AddColumn("CodDest")
                .AddColumn("CodCauTra")
                .AddColumn("CodSped", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.Byte)
                .AddColumn("CodIva")
                .AddColumn("CodClsSco")
                .AddColumn("CodClsProv")
                .AddColumn("CodAge")
                .AddColumn("Tel")
                .AddColumn("Fax")
                .AddColumn("Cel")
                .AddColumn("Contatto")
                .AddColumn("Email")

                /* FIELDS 3.4.0 */
                .AddColumn("CodDocTipo")
                .AddColumn("CodDocPro")
                .AddColumn("TipoBlocco")
                .AddColumn("StaRap")
                .AddColumn("TipoInvOrd", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.Byte)
                .AddColumn("Rifat", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.Boolean)
                .AddColumn("Note", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.Text)
                .AddColumn("TipoUm", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.Byte)
                .AddColumn("AnaCodGrp", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.Integer)
                .AddColumn("Ces", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.Boolean)
                .AddColumn("GiornoCons", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.Byte)
                .AddColumn("PercValReso", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.Currency)
                
                .AddColumn("AnaTipoFat")
                .AddColumn("AnaCodFat", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.Integer)
                .AddColumn("SiglaRic")

                .AddColumn("Lat", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.Float)
                .AddColumn("Long", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.Float)
                ;

            /* FIELDS 3.4.1 (schemaver=1) */
            if (!(RootGroup is Groups.MobileUploadGroup) || session.SubscriberSchemaVer != 0)
            {
                // Unlike the later blocks, this test only excludes version 0, so any non-zero
                // version receives these columns.
                publishedColumns
                    .AddColumn("CodAge2")
                    .AddColumn("CodAge3")
                    .AddColumn("CodAge4")
                    .AddColumn("CodAge5")
                    .AddColumn("WebSite")
                    ;
            }

            /* FIELDS FATT ELETTRONICA (schemaver=6) */
            if (!(RootGroup is Groups.MobileUploadGroup) || session.SubscriberSchemaVer >= 6)
            {
                publishedColumns
                    .AddColumn("FECodUffPA")
                    .AddColumn("FEDis", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.Boolean)
                    .AddColumn("EmailPec")
                    ;
            }

            /* FIELDS 3.8.0 (schemaver=13) */
            if (!(RootGroup is Groups.MobileUploadGroup) || session.SubscriberSchemaVer >= 13)
            {
                publishedColumns.AddColumn("Rating", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.Float);
            }

            /* FIELDS 3.8.0 (schemaver=17) */
            if (!(RootGroup is Groups.MobileUploadGroup) || session.SubscriberSchemaVer >= 17)
            {
                publishedColumns.AddColumn("Iban", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.AnsiString); // dati bancari importati in anagrafico
            }

            // Requires schema version 19 or later on mobile upload subscribers.
            if (!(RootGroup is Groups.MobileUploadGroup) || session.SubscriberSchemaVer >= 19)
            {
                publishedColumns.AddColumn("CodCanComm", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.AnsiString); // canale commerciale
            }
            return publishedColumns;
        }

        /// <summary>
        /// Registers this table under the name "Anag", which is also the data select name used in
        /// InitDataHolder.
        /// </summary>
        public Anag(LorleTec.Sync.Common.SyncSessionBase session, LorleTec.Sync.Common.TableFilesGroup parentGroup)
            : base(session, parentGroup, "Anag")
        {
        }

        /// <summary>
        /// Returns a fixed SQL condition and does not read session. A row passes when Tipo is C, M,
        /// empty or null, StaRap is not I, VisMob is 1, and then at least one of these holds: one
        /// of CodAge..CodAge5 is in the agent list, all five are empty or '0', or Ces is 1. The
        /// list tag stays in the text to be resolved later. The method is static so AnagAbb can
        /// reuse it.
        /// </summary>
        public static string GetSqlWhereInit(LorleTec.Sync.Common.SyncSessionBase session)
        {
            return @"(Anag.Tipo = 'C' OR Anag.Tipo = 'M' OR Anag.Tipo = '' OR Anag.Tipo IS NULL) and coalesce(Anag.StaRap, '') <> 'I' and coalesce(Anag.VisMob, 0) = 1 and ((Anag.codage in <TBAGENTIREL_CODFIGLIO_LIST> OR Anag.codage2 in <TBAGENTIREL_CODFIGLIO_LIST> OR Anag.codage3 in <TBAGENTIREL_CODFIGLIO_LIST> OR Anag.codage4 in <TBAGENTIREL_CODFIGLIO_LIST> OR Anag.codage5 in <TBAGENTIREL_CODFIGLIO_LIST>) OR ((coalesce(Anag.codage, '') = '' OR Anag.codage = '0') AND (coalesce(Anag.codage2, '') = '' OR Anag.codage2 = '0') AND (coalesce(Anag.codage3, '') = '' OR Anag.codage3 = '0') AND (coalesce(Anag.codage4, '') = '' OR Anag.codage4 = '0') AND (coalesce(Anag.codage5, '') = '' OR Anag.codage5 = '0'))  OR coalesce(Anag.Ces, 0) = 1)";
        }

        /// <summary>
        /// Published columns must be built first, because the filter columns are taken out of that
        /// same list by name.
        /// </summary>
        protected override void InitDataHolder(LorleTec.Sync.Common.SyncSessionBase session)
        {
            LorleTec.Sync.Common.DataColumns publishedColumns;
            LorleTec.Sync.Common.DataColumns filterColumns;
            publishedColumns = GetPublishedColumns("Anag");

            /* Make here any changes reflected in Anag.InPartitionData overridden event */
            if (RootGroup is Groups.MobileUploadGroup && session.SubscriberSchemaVer == 0)
            {
                // Version 0 mobile subscribers do not publish CodAge2–CodAge5, so they cannot be
                // requested as filter columns. The in-memory check then treats them as empty.
                filterColumns = publishedColumns.GetColumns("Tipo", "CodAge", "StaRap", "Ces");
            }
            else
            {
                filterColumns = publishedColumns.GetColumns("Tipo", "CodAge", "CodAge2", "CodAge3", "CodAge4", "CodAge5", "StaRap", "Ces");
            }

            // Registers a single data select named after the table, using the Anag condition as
            // its filter.
            dataHolder.AddDataSelect
                (
                    new DataSelectOne(name, GetSqlWhereInit(session)) {PublishedColumns = publishedColumns, FilterColumns = filterColumns}
                );
        }

        /// <summary>
        /// Decides in memory whether one row belongs to this subscriber by repeating the
        /// GetSqlWhereInit rule. Every text field is uppercased and a null-like StaRap or Tipo is
        /// compared as text, so the comparisons ignore case like the NOCASE columns.
        /// </summary>
        protected override bool InPartitionData(string dataSelectName, LorleTec.Internal.Core.Data.Virtual.IKeyValuePair dataRow, LorleTec.Sync.Common.SyncSessionBase session)
        {
            bool az;
            string tipo = dataRow.Field<string>("Tipo").ToUpper(), codAge = dataRow.Field<string>("CodAge").ToUpper(), codAge2 = "", codAge3 = "", codAge4 = "", codAge5 = "", staRap = dataRow.Field<string>("StaRap").ToUpper();
            bool ces = dataRow.Field<bool>("Ces");
            // Resolves the same tag the SQL condition uses. Agent codes are later found by
            // substring search for the code wrapped in single quotes, so a tag value that lists
            // 'A1' matches a row whose CodAge is "a1".
            string codFiglioIdList = DataHolder.DataSelects[dataSelectName].RetrieveCustomTagsSqlValue("<TBAGENTIREL_CODFIGLIO_LIST>", session).ToUpper();
            // Uses the same version test as GetPublishedColumns. When it fails, codAge2–codAge5
            // stay "" and count as unassigned.
            if (!(RootGroup is Groups.MobileUploadGroup) || session.SubscriberSchemaVer != 0)
            {
                /* Make here any changes reflected in Anag.GetSqlWhereInit static method */
                codAge2 = dataRow.Field<string>("CodAge2").ToUpper();
                codAge3 = dataRow.Field<string>("CodAge3").ToUpper();
                codAge4 = dataRow.Field<string>("CodAge4").ToUpper();
                codAge5 = dataRow.Field<string>("CodAge5").ToUpper();
            }

            // The company check applies only when the row carries an az column. Without it, every
            // company is accepted.
            if (dataRow.HasColumn("az"))
            {
                az = (dataRow.Field<short>("az") == session.Az);
            }
            else
            {
                az = true;
            }

            // Example: Tipo "c", StaRap "", Ces false, CodAge "A1" and the others empty. The row
            // is upper-cased to C and passes the type and StaRap checks. The all-empty test fails
            // because CodAge is set, so the row is accepted only if the list contains 'A1'. With
            // Ces true, it is accepted whatever the agent codes are.
            if (az && (tipo == "C" || tipo == "M" || tipo == "") && staRap != "I" && (ces || (
                ((codAge == "" || codAge == "0") && (codAge2 == "" || codAge2 == "0") && (codAge3 == "" || codAge3 == "0") && (codAge4 == "" || codAge4 == "0") && (codAge5 == "" || codAge5 == "0")) || 
                (codAge != "" && codFiglioIdList.Contains("'" + codAge + "'")) ||
                (codAge2 != "" && codFiglioIdList.Contains("'" + codAge2 + "'")) ||
                (codAge3 != "" && codFiglioIdList.Contains("'" + codAge3 + "'")) ||
                (codAge4 != "" && codFiglioIdList.Contains("'" + codAge4 + "'")) ||
                (codAge5 != "" && codFiglioIdList.Contains("'" + codAge5 + "'"))
                )))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        
    }
}
