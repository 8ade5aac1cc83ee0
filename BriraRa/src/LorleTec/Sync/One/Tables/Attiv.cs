/*
 * Declares the Attiv table for the sync layer and decides which of its rows reach a partition.
 * InitDataHolder builds one DataSelectOne whose queries join each row to Contatti through CodCont,
 * and on to Anag through the contact's AnaTipo and AnaCod. That select is filtered by the SQL
 * fragment from GetSqlWhereInit. InPartitionData then checks each row in code against the same
 * <TBAGENTIREL_CODFIGLIO_LIST> value and also requires VisMob.
 */
using LorleTec.Internal.Core.Data;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Sync.Common;
using System;
using System.Linq;
using LorleTec.Internal.Core.Extensions;

namespace LorleTec.Sync.One.Tables
{
    public class Attiv : TableFileOne
    {
        protected override string SqlSchema
        {
            get
            {
                // The key is Az, PartId and Cod, and Guid is unique on its own. NOCASE text
                // comparisons ignore case.
                return @"
CREATE TABLE [Attiv](
	[Az] smallint NOT NULL,
    [PartId] varchar(32) NOT NULL COLLATE NOCASE,
	[Cod] int NOT NULL,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[Des] varchar(255) NULL COLLATE NOCASE,
	[Luogo] varchar(200) NULL COLLATE NOCASE,
	[Stato] tinyint NULL,
	[DataPre] datetime NULL,
    [TempPre] decimal(18,6) NULL,
	[DataEse] datetime NULL,
    [TempEse] decimal(18,6) NULL,
	[CodAge] varchar(5) NULL COLLATE NOCASE,
	[CodCont] int NULL,
    [CodTipoAtt] int NULL,
	[CodOpp] int NULL,
	[CodCamp] int NULL,
    [Rif] varchar(100) NULL COLLATE NOCASE,
	[Note] text NULL COLLATE NOCASE,
	[VisMob] bit NULL,
	[VisWeb] bit NULL,
CONSTRAINT PK_Attiv PRIMARY KEY(
	[Az],
    [PartId],
	[Cod]
)
)
";
            }
        }

        protected DataColumns GetPublishedColumns(string dataSelect)
        {
            // The flag after each type is false for the key columns and Guid and true for the
            // nullable ones. Note is the only long-string column.
            return new DataColumns(dataSelect)
                    .AddColumn("Az", StorageType.integer2, false)
                    .AddColumn("PartId", StorageType.unicodeFixedLengthString, false)
                    .AddColumn("Cod", StorageType.integer4, false)
                    .AddColumn("Guid", StorageType.uniqueIdentifier, false)
                    .AddColumn("StaRec", StorageType.integer1, true)
                    .AddColumn("VerRec", StorageType.integer8, true)
                    .AddColumn("DataIns", StorageType.date, true)
                    .AddColumn("DataMod", StorageType.date, true)
                    .AddColumn("UidIns", StorageType.unicodeFixedLengthString, true)
                    .AddColumn("UidMod", StorageType.unicodeFixedLengthString, true)
                    .AddColumn("Des", StorageType.unicodeFixedLengthString, true)
                    .AddColumn("Luogo", StorageType.unicodeFixedLengthString, true)
                    .AddColumn("Stato", StorageType.integer1, true)
                    .AddColumn("DataPre", StorageType.date, true)
                    .AddColumn("TempPre", StorageType.numeric, true)
                    .AddColumn("DataEse", StorageType.date, true)
                    .AddColumn("TempEse", StorageType.numeric, true)
                    .AddColumn("CodAge", StorageType.unicodeFixedLengthString, true)
                    .AddColumn("CodCont", StorageType.integer4, true)
                    .AddColumn("CodTipoAtt", StorageType.integer4, true)
                    .AddColumn("CodOpp", StorageType.integer4, true)
                    .AddColumn("CodCamp", StorageType.integer4, true)
                    .AddColumn("Rif", StorageType.unicodeFixedLengthString, true)
                    .AddColumn("Note", StorageType.unicodeLongString, true)
                    .AddColumn("VisMob", StorageType.logical, true)
                    .AddColumn("VisWeb", StorageType.logical, true)

              ;
        }

        /// <summary>
        /// Contatti is passed as the single extra table name, and it is the table the queries and
        /// filters read agent codes from.
        /// </summary>
        public Attiv(SyncSessionBase session, TableFilesGroup parentGroup)
                : base(session, parentGroup, "Attiv", new string[] { "Contatti" })
        {
        }

        /// <summary>
        /// SQL AND binds tighter than OR, so this reads as A OR (B AND C). A keeps an activity with
        /// no agent and no contact outright. B keeps one whose contact has one of its five agent
        /// codes in the list, or has none set, with empty and '0' both counting as unset. C is the
        /// Anag.GetSqlWhereInit fragment, which applies only to B. For example, an activity with
        /// empty CodAge and CodCont 0 passes whatever the Anag fragment says.
        /// </summary>
        private static string GetSqlWhereInit(SyncSessionBase session)
        {
            return "(coalesce(Attiv.CodAge, '') = '' AND coalesce(Attiv.CodCont,0) = 0) OR " +
                "((Contatti.codage in <TBAGENTIREL_CODFIGLIO_LIST> OR Contatti.codage2 in <TBAGENTIREL_CODFIGLIO_LIST> OR Contatti.codage3 in <TBAGENTIREL_CODFIGLIO_LIST> OR Contatti.codage4 in <TBAGENTIREL_CODFIGLIO_LIST> OR Contatti.codage5 in <TBAGENTIREL_CODFIGLIO_LIST>) OR " +
                "((coalesce(Contatti.codage, '') = '' OR Contatti.codage = '0') AND (coalesce(Contatti.codage2, '') = '' OR Contatti.codage2 = '0') AND (coalesce(Contatti.codage3, '') = '' OR Contatti.codage3 = '0') AND (coalesce(Contatti.codage4, '') = '' OR Contatti.codage4 = '0') AND (coalesce(Contatti.codage5, '') = '' OR Contatti.codage5 = '0'))) " +
                "AND (" + Anag.GetSqlWhereInit(session) + ")";
        }

        protected override void InitDataHolder(SyncSessionBase session)
        {
            DataColumns publishedColumns = GetPublishedColumns("Attiv");
            // Reads this table's SysSyncData entries for the company whose Id is after the
            // previous sync id and up to the maximum, in Id order. The left joins keep entries
            // whose Guid matches no row, with the joined columns null.
            string intCountSql1 = "from SysSyncData left join <TABLENAME> " +
                             "on SysSyncData.PubId = <TABLENAME>.Az and SysSyncData.GuidRec = <TABLENAME>.Guid " +
                             "left join Contatti on Contatti.Az = <TABLENAME>.Az and Contatti.Cod = <TABLENAME>.CodCont " +
                             "left join Anag on Anag.Az = Contatti.Az and Anag.Tipo = Contatti.AnaTipo and Anag.Cod = Contatti.AnaCod " +
                             "where SysSyncData.PubId = <FILTER_PUBID> and SysSyncData.Tabella = '<TABLENAME>' " +
                             "and SysSyncData.Id > <FILTER_PRECSYNCDATAID> and SysSyncData.Id <= <FILTER_MAXSYNCDATAID> " +
                             "order by SysSyncData.id";

            // Reads every row of the company. The left joins keep activities with no matching
            // Contatti or Anag row, leaving those columns null for the where fragment.
            string initCountSql2 = "from <TABLENAME> left join Contatti on Contatti.Az = <TABLENAME>.Az and Contatti.Cod = <TABLENAME>.CodCont " +
                                "left join Anag on Anag.Az = Contatti.Az and Anag.Tipo = Contatti.AnaTipo and Anag.Cod = Contatti.AnaCod" +
                                " where <TABLENAME>.Az = <FILTER_PUBID>";

            string sqlWhereInit = GetSqlWhereInit(session);

            this.dataHolder.AddDataSelect(new DataSelectOne(name, intCountSql1, initCountSql2, sqlWhereInit)
            {
                PublishedColumns = publishedColumns,
            });
        }

        /// <summary>
        /// A row passes only if the base check passes and VisMob is true, and one of three cases
        /// holds. In the first, CodCont is 0 and CodAge equals session.DataPartId, ignoring case.
        /// In the second, none of the contact's five agent codes is set, with empty and '0' both
        /// counting as unset. In the third, a set code appears in the agent list.
        /// </summary>
        protected override bool InPartitionData(string dataSelectName, IKeyValuePair row, SyncSessionBase session)
        {
            string codAge = row.Field<string>("CodAge");
            int codCont = row.Field<int>("CodCont");
            bool visMob = row.Field<bool>("VisMob");

            // The Contatti_ columns are read only when the row carries them and are otherwise
            // treated as empty. The codes and the list are upper-cased so the later Contains match
            // ignores case.
            string codAge1 = row.HasColumn("Contatti_CodAge") ? row.Field<string>("Contatti_CodAge").ToUpper() : "";
            string codAge2 = row.HasColumn("Contatti_CodAge2") ? row.Field<string>("Contatti_CodAge2").ToUpper() : "";
            string codAge3 = row.HasColumn("Contatti_CodAge3") ? row.Field<string>("Contatti_CodAge3").ToUpper() : "";
            string codAge4 = row.HasColumn("Contatti_CodAge4") ? row.Field<string>("Contatti_CodAge4").ToUpper() : "";
            string codAge5 = row.HasColumn("Contatti_CodAge5") ? row.Field<string>("Contatti_CodAge5").ToUpper() : "";
            string tbAgentIrelChildsCodAgeList = this.DataHolder.DataSelects[dataSelectName].RetrieveCustomTagsSqlValue("<TBAGENTIREL_CODFIGLIO_LIST>", session).ToUpper();

            // Each code is wrapped in single quotes before the search, so only a whole quoted
            // entry matches. With a list holding 'A01', the contact code a01 becomes 'A01' and
            // matches, while A0 does not. In C# && binds tighter than ||, so each code's empty
            // check pairs only with its own search.
            bool tmp =
                (base.InPartitionData(dataSelectName, row, session) && ((codCont == 0 && string.Compare(codAge, session.DataPartId, true) == 0) ||
                ((!((codAge1 != "" && codAge1 != "0") || (codAge2 != "" && codAge2 != "0") || (codAge3 != "" && codAge3 != "0") || (codAge4 != "" && codAge4 != "0") || (codAge5 != "" && codAge5 != "0"))) ||
                (codAge1 != "" && tbAgentIrelChildsCodAgeList.Contains("'" + codAge1 + "'") || codAge2 != "" && tbAgentIrelChildsCodAgeList.Contains("'" + codAge2 + "'") ||
                 codAge3 != "" && tbAgentIrelChildsCodAgeList.Contains("'" + codAge3 + "'") || codAge4 != "" && tbAgentIrelChildsCodAgeList.Contains("'" + codAge4 + "'") || codAge5 != "" && tbAgentIrelChildsCodAgeList.Contains("'" + codAge5 + "'")
                )))
                );

            return tmp && visMob;
        }

    }
}
