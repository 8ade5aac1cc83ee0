/*
 * Declares the Articoli item table for subscribers, its published columns, and which items each
 * subscriber receives. GetSqlWhereInit is public and static, so the item filter can be built
 * without an instance. InitDataHolder uses it for a single data select that has no custom FROM
 * clauses. InPartitionData tests one row in memory without calling the base. It checks company and
 * record state from whichever columns the row carries, then requires VisMob, then matches the item
 * class against the agent's class list.
 */
using System;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Internal.Core.Extensions;
using LorleTec.Sync.Common;
using LorleTec.Sync.One.Tables;

namespace LorleTec.Sync.One.Tables
{
    public class Articoli : TableFileOne
    {
        /// <summary>
        /// The key is company and item code, and Guid is separately unique.
        /// </summary>
        protected override string SqlSchema => @"
CREATE TABLE [Articoli](
	[Az] smallint NOT NULL,
	[Cod] varchar(50) NOT NULL COLLATE NOCASE,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[Tipo] tinyint NULL,
	[Des] varchar(255) NULL COLLATE NOCASE,
	[DesAna] varchar(150) NULL COLLATE NOCASE,
	[DesEcr] varchar(15) NULL COLLATE NOCASE,
	[CodUm] varchar(3) NULL COLLATE NOCASE,
	[CodUmVen] varchar(3) NULL COLLATE NOCASE,
	[CodUmAcq] varchar(3) NULL COLLATE NOCASE,
	[CodUmPrzVen] varchar(3) NULL COLLATE NOCASE,
	[CodUmPrzAcq] varchar(3) NULL COLLATE NOCASE,
	[QtaConf] decimal(18, 6) NULL,
	[CodIva] varchar(5) NULL COLLATE NOCASE,
	[CodGMerc] varchar(5) NULL COLLATE NOCASE,
	[CodSGMerc] varchar(5) NULL COLLATE NOCASE,
	[CodRagr1] varchar(5) NULL COLLATE NOCASE,
	[CodRagr2] varchar(5) NULL COLLATE NOCASE,
	[CodRagr3] varchar(5) NULL COLLATE NOCASE,
	[CodRagr4] varchar(5) NULL COLLATE NOCASE,
	[CodRagr5] varchar(5) NULL COLLATE NOCASE,
	[CodClsSco] varchar(5) NULL COLLATE NOCASE,
	[CodClsProv] varchar(5) NULL COLLATE NOCASE,
	[CodClsRic] varchar(5) NULL COLLATE NOCASE,
	[Ubic1] varchar(20) NULL COLLATE NOCASE,
	[Ubic2] varchar(5) NULL COLLATE NOCASE,
	[Ubic3] varchar(5) NULL COLLATE NOCASE,
	[Esaur] bit NULL,
	[GesLotti] bit NULL,
	[GesKit] tinyint NULL,
	[GesMatr] tinyint NULL,
	[QtaScoMin] decimal(18, 6) NULL,
    [CodAlt] varchar(50) NULL COLLATE NOCASE,
	[CodCls] varchar(5) NULL COLLATE NOCASE,
	[QtaMinOrd] decimal(18, 6) NULL,
	[DepAli] varchar(1) NULL COLLATE NOCASE,
    [VisMob] bit NULL,
CONSTRAINT PK_Articoli PRIMARY KEY(
	[Az],
	[Cod]
)
)
";

        /// <summary>
        /// Publishes every schema column in schema order. Only Az, Cod and Guid are non-nullable,
        /// and the bit columns map to Bool.
        /// </summary>
        protected DataColumns GetPublishedColumns(string dataSelect)
        {
            return
                  new DataColumns(dataSelect)
                    .AddColumn("Az", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.SmallInt, false)
                    .AddColumn("Cod", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.VarChar, false)
                    .AddColumn("Guid", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.Guid, false)
                    .AddColumn("StaRec", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.TinyInt, true)
                    .AddColumn("VerRec", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.BigInt, true)
                    .AddColumn("DataIns", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.DateTime, true)
                    .AddColumn("DataMod", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.DateTime, true)
                    .AddColumn("UidIns", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.VarChar, true)
                    .AddColumn("UidMod", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.VarChar, true)
                    .AddColumn("Tipo", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.TinyInt, true)
                    .AddColumn("Des", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.VarChar, true)
                    .AddColumn("DesAna", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.VarChar, true)
                    .AddColumn("DesEcr", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.VarChar, true)
                    .AddColumn("CodUm", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.VarChar, true)
                    .AddColumn("CodUmVen", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.VarChar, true)
                    .AddColumn("CodUmAcq", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.VarChar, true)
                    .AddColumn("CodUmPrzVen", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.VarChar, true)
                    .AddColumn("CodUmPrzAcq", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.VarChar, true)
                    .AddColumn("QtaConf", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.Decimal, true)
                    .AddColumn("CodIva", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.VarChar, true)
                    .AddColumn("CodGMerc", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.VarChar, true)
                    .AddColumn("CodSGMerc", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.VarChar, true)
                    .AddColumn("CodRagr1", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.VarChar, true)
                    .AddColumn("CodRagr2", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.VarChar, true)
                    .AddColumn("CodRagr3", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.VarChar, true)
                    .AddColumn("CodRagr4", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.VarChar, true)
                    .AddColumn("CodRagr5", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.VarChar, true)
                    .AddColumn("CodClsSco", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.VarChar, true)
                    .AddColumn("CodClsProv", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.VarChar, true)
                    .AddColumn("CodClsRic", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.VarChar, true)
                    .AddColumn("Ubic1", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.VarChar, true)
                    .AddColumn("Ubic2", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.VarChar, true)
                    .AddColumn("Ubic3", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.VarChar, true)
                    .AddColumn("Esaur", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.Bool, true)
                    .AddColumn("GesLotti", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.Bool, true)
                    .AddColumn("GesKit", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.TinyInt, true)
                    .AddColumn("GesMatr", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.TinyInt, true)
                    .AddColumn("QtaScoMin", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.Decimal, true)
                    .AddColumn("CodAlt", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.VarChar, true)
                    .AddColumn("CodCls", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.VarChar, true)
                    .AddColumn("QtaMinOrd", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.Decimal, true)
                    .AddColumn("DepAli", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.VarChar, true)
                    .AddColumn("VisMob", LorleTec.Internal.Core.Data.DatabaseSchema.StorageType.Bool, true);
        }


        /// <summary>
        /// Also overridden to return null instead of an array of statements.
        /// </summary>
        protected override string[] SqlTriggersSysTrack => null;

        /// <summary>
        /// This constructor passes no fourth argument to the base, while AnagDest and AnagGCons
        /// pass Anag there.
        /// </summary>
        public Articoli(SyncSessionBase session, TableFilesGroup parentGroup) : base(session, parentGroup, "Articoli")
        {
        }

        /// <summary>
        /// An item passes when three conditions hold. It must be active (StaRec null or 0) and
        /// flagged VisMob. Then one of these must be true: the agent row behind
        /// &lt;TBAGENTI_PARTID&gt; has no CodClsArt, the item's CodCls is in the agent's class
        /// list, or the item has no class. A null VisMob fails, because coalesce turns it into 0.
        /// </summary>
        public static string GetSqlWhereInit(SyncSessionBase session)
        {
            return "coalesce(Articoli.StaRec, 0) = 0 and coalesce(Articoli.VisMob, 0) = 1 and (coalesce(<TBAGENTI_PARTID>.CodClsArt , '') = '' or  Articoli.CodCls IN <TBAGENTI_CODCLSART_LIST> or coalesce(Articoli.CodCls, '') = '')";
        }

        protected override void InitDataHolder(SyncSessionBase session)
        {
            DataColumns allColumns = GetPublishedColumns("Articoli");

            dataHolder.AddDataSelect(
                new DataSelectOne(name, GetSqlWhereInit(session)) { PublishedColumns = allColumns, FilterColumns = allColumns.GetColumns("CodCls", "StaRec", "Tipo", "VisMob") }
            );
        }

        protected override bool InPartitionData(string dataSelectName, IKeyValuePair dataRow, SyncSessionBase session)
        {
            try
            {
                // The value starts as true. A row that matches none of the three column layouts
                // below therefore skips the company and state checks, and only faces the VisMob
                // and class tests.
                bool value = true;
                if (dataRow.HasColumn("az"))
                {
                    // For a plain row, the company must equal the session's company, and a present
                    // StaRec must be 0 or 5.
                    value = dataRow.Field<short>("az") == session.Az;
                    if (value && dataRow.HasColumn("starec"))
                    {
                        value = (dataRow.Field<byte>("starec") == 0) || (dataRow.Field<byte>("starec") == 5);
                    }
                }
                else if (dataRow.HasColumn("azienda"))
                {
                    // A row with an azienda column also passes when that column is 0, not only
                    // when it equals the session's company.
                    value = dataRow.Field<short>("azienda") == 0 || dataRow.Field<short>("azienda") == session.Az;
                    if (value && dataRow.HasColumn("starec"))
                    {
                        value = (dataRow.Field<byte>("starec") == 0) || (dataRow.Field<byte>("starec") == 5);
                    }
                }
                else if (dataRow is DataRowDependency drwDep)
                {
                    value = drwDep.Row.Field<short>("az") == session.Az;
                    if (value && drwDep.Row.HasColumn("articoli_starec"))
                    {
                        value = (drwDep.Row.Field<byte>("articoli_starec") == 0) || (drwDep.Row.Field<byte>("articoli_starec") == 5);
                    }
                    else if (value && drwDep.Row.HasColumn("starec"))
                    {
                        value = (drwDep.Row.Field<byte>("starec") == 0) || (drwDep.Row.Field<byte>("starec") == 5);
                    }
                }
                // CodCls, and VisMob below, are read from the outer row, even for a dependency
                // row.
                string articoliCodCls = dataRow.Field<string>("CodCls");
                string tbagentiCodClsArt_List = DataHolder.DataSelects[dataSelectName].RetrieveCustomTagsSqlValue("<TBAGENTI_CODCLSART_LIST>", session);

                // VisMob must be true, in step with coalesce(VisMob, 0) = 1 in the SQL.
                value = value && dataRow.Field<bool>("VisMob");

                // The class test runs only when the item has a class other than '0' and the
                // expanded list is not empty, '' or (''). Otherwise the row keeps the value
                // computed so far.
                if (value && !string.IsNullOrEmpty(articoliCodCls) && articoliCodCls != "0" && !string.IsNullOrEmpty(tbagentiCodClsArt_List) && tbagentiCodClsArt_List != "''" && tbagentiCodClsArt_List != "('')")
                {
                    bool codClsArtFound = false;
                    // The outer quotes and parentheses are stripped, then the text is split on
                    // comma, space or semicolon. For example, ('A', 'B') becomes A', 'B, and the
                    // split gives A', an empty piece, and 'B.
                    string[] codClsList = tbagentiCodClsArt_List.Trim(new char[] { '\'', '(', ')' }).Split(new char[] { ',', ' ', ';' });
                    for (int i = 0; i < codClsList.Length; i++)
                    {
                        string codCls = codClsList[i];
                        // Empty pieces are skipped, and the quote left on each piece is trimmed
                        // before a case-insensitive compare. In the example, A and B are compared.
                        if (!string.IsNullOrEmpty(codCls) && string.Compare(codCls.Trim('\''), articoliCodCls, true) == 0)
                        {
                            codClsArtFound = true;
                            break;
                        }
                    }

                    // If no list entry matches the item's class, the row is rejected.
                    value = value & codClsArtFound;
                }
                return value;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
