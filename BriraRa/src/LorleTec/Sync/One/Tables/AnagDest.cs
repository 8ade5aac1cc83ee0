/*
 * Defines the AnagDest table on the subscriber, which of its columns are published, and which rows
 * each subscriber receives. GetPublishedColumns picks the column set from the root group and the
 * subscriber's schema version. InitDataHolder puts that column set into a single data select,
 * together with an agent-code SQL filter and two FROM clauses. InPartitionData repeats the
 * agent-code filter in memory on one row, so the SQL text and the C# test must be changed
 * together. Both paths also require the parent Anag record to pass its own filter: the SQL through
 * Anag.GetSqlWhereInit, and the in-memory path through the base check.
 */
using System;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Internal.Core.Extensions;
using LorleTec.Sync.Common;
using LorleTec.Sync.One.Groups;

namespace LorleTec.Sync.One.Tables
{
    public class AnagDest : TableFileOne
    {
        /// <summary>
        /// The primary key is company, customer type, customer code and destination code. Guid is
        /// separately unique, and it is the column the change-log join in InitDataHolder matches
        /// on.
        /// </summary>
        protected override string SqlSchema => @"
CREATE TABLE [AnagDest](
	[Az] smallint NOT NULL,
	[AnaTipo] varchar(1) NOT NULL COLLATE NOCASE,
	[AnaCod] int NOT NULL,
	[Cod] varchar(10) NOT NULL COLLATE NOCASE,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
    [RagSoc] varchar(80) NULL COLLATE NOCASE,
	[Ind] varchar(50) NULL COLLATE NOCASE,
	[Cap] varchar(9) NULL COLLATE NOCASE,
	[Citta] varchar(50) NULL COLLATE NOCASE,
	[Prov] varchar(2) NULL COLLATE NOCASE,
    [Tel] varchar(18) NULL COLLATE NOCASE,
    [Cel] varchar(18) NULL COLLATE NOCASE,
    [Fax] varchar(18) NULL COLLATE NOCASE,
    [Contatto] varchar(50) NULL COLLATE NOCASE,
    [Email] varchar(150) NULL COLLATE NOCASE,
	[CodAge] varchar(5) NULL COLLATE NOCASE,
    [CodAge2] varchar(5) NULL COLLATE NOCASE,
    [CodAge3] varchar(5) NULL COLLATE NOCASE,
    [CodAge4] varchar(5) NULL COLLATE NOCASE,
    [CodAge5] varchar(5) NULL COLLATE NOCASE,
	[AnaTipoCol] varchar(1) NULL COLLATE NOCASE,
	[AnaCodCol] int NULL,
	[PercValReso] decimal(8, 4) NULL,
	[SiglaRic] varchar(50) NULL COLLATE NOCASE,
    [Lat] float NULL,
    [Long] float NULL,
CONSTRAINT PK_DestMerc PRIMARY KEY(
	[Az],
	[AnaTipo],
	[AnaCod],
	[Cod]
)
)
";

        /// <summary>
        /// The optional column groups are added only for subscribers whose schema has them. A
        /// MobileUploadGroup root at schema version 0 gets none of them. At version 1 it gains
        /// CodAge2 to CodAge5, at 2 it also gets Tel, Cel, Fax, Contatto and Email, and from 13 it
        /// also gets Lat and Long. Any other root group always gets every column. Here session is
        /// the instance member, not a parameter.
        /// </summary>
        protected DataColumns GetPublishedColumns(string dataSelect)
        {
            DataColumns dataColumns = 
                new DataColumns(dataSelect)
                    .AddColumn("Az", StorageType.SmallInt, false)
                    .AddColumn("AnaTipo", StorageType.VarChar, false)
                    .AddColumn("AnaCod", StorageType.Int, false)
                    .AddColumn("Cod", StorageType.VarChar, false)
                    .AddColumn("Guid", StorageType.Guid, false)
				    .AddColumn("StaRec", StorageType.TinyInt, true)
				    .AddColumn("VerRec", StorageType.BigInt, true)
				    .AddColumn("DataIns", StorageType.DateTime, true)
				    .AddColumn("DataMod", StorageType.DateTime, true)
				    .AddColumn("UidIns", StorageType.VarChar, true)
				    .AddColumn("UidMod", StorageType.VarChar, true)
                    .AddColumn("RagSoc", StorageType.VarChar, true)
                    .AddColumn("Ind", StorageType.VarChar, true)
                    .AddColumn("Cap", StorageType.VarChar, true)
                    .AddColumn("Citta", StorageType.VarChar, true)
                    .AddColumn("Prov", StorageType.VarChar, true)
                    .AddColumn("CodAge", StorageType.VarChar, true)
                    .AddColumn("AnaTipoCol", StorageType.VarChar, true)
                    .AddColumn("AnaCodCol", StorageType.Int, true)
                    .AddColumn("PercValReso", StorageType.Decimal, true)
                    .AddColumn("SiglaRic", StorageType.VarChar, true);
            if (!(RootGroup is MobileUploadGroup) || session.SubscriberSchemaVer >= 1)
                dataColumns.AddColumn("CodAge2", StorageType.VarChar, true).AddColumn("CodAge3", StorageType.VarChar, true).AddColumn("CodAge4", StorageType.VarChar, true).AddColumn("CodAge5", StorageType.VarChar, true);
            if (!(RootGroup is MobileUploadGroup) || session.SubscriberSchemaVer >= 2)
                dataColumns.AddColumn("Tel", StorageType.VarChar, true).AddColumn("Cel", StorageType.VarChar, true).AddColumn("Fax", StorageType.VarChar, true).AddColumn("Contatto", StorageType.VarChar, true).AddColumn("Email", StorageType.VarChar, true);
            if (!(RootGroup is MobileUploadGroup) || session.SubscriberSchemaVer >= 13)
                dataColumns.AddColumn("Lat", StorageType.Double, true).AddColumn("Long", StorageType.Double, true);
            return dataColumns;
        }

        public AnagDest(SyncSessionBase session, TableFilesGroup parentGroup)
            : base(session, parentGroup, "AnagDest", "Anag")
        {
        }

        protected override void InitDataHolder(SyncSessionBase session)
        {
            // A row passes when any of the five agent codes is in the agent's child list, or when
            // all five are empty, null or '0', which makes the address visible to every agent. The
            // two branches are grouped together, so the Anag condition applies to both of them.
            var sqlWhereInit = "((AnagDest.CodAge in <TBAGENTIREL_CODFIGLIO_LIST> OR AnagDest.CodAge2 in <TBAGENTIREL_CODFIGLIO_LIST> OR AnagDest.CodAge3 in <TBAGENTIREL_CODFIGLIO_LIST> OR AnagDest.CodAge4 in <TBAGENTIREL_CODFIGLIO_LIST> OR AnagDest.CodAge5 in <TBAGENTIREL_CODFIGLIO_LIST>)" + 
                "or ((coalesce(AnagDest.CodAge, '') = '' OR AnagDest.CodAge = '0') AND (coalesce(AnagDest.CodAge2, '') = '' OR AnagDest.CodAge2 = '0') AND (coalesce(AnagDest.CodAge3, '') = '' OR AnagDest.CodAge3 = '0') AND (coalesce(AnagDest.CodAge4, '') = '' OR AnagDest.CodAge4 = '0') AND (coalesce(AnagDest.CodAge5, '') = '' OR AnagDest.CodAge5 = '0'))) " +
                "and (" + Anag.GetSqlWhereInit(session) + ")";
            // This is the incremental read. It walks this table's change-log entries for the
            // publication whose id is above the previous sync id and at most the maximum, in id
            // order. It left-joins the table on company and Guid, then Anag on the customer key,
            // so a log entry is kept even when no matching AnagDest or Anag row is found.
            string sqlFrom = @"from SysSyncData left join <TABLENAME> on SysSyncData.PubId = <TABLENAME>.Az and SysSyncData.GuidRec = <TABLENAME>.Guid left join Anag on Anag.Az = <TABLENAME>.Az and Anag.Tipo = <TABLENAME>.AnaTipo and Anag.Cod = <TABLENAME>.AnaCod where SysSyncData.PubId = <FILTER_PUBID> and SysSyncData.Tabella = '<TABLENAME>' and SysSyncData.Id > <FILTER_PRECSYNCDATAID> and SysSyncData.Id <= <FILTER_MAXSYNCDATAID> order by SysSyncData.id";
            // This is the full read. It returns every row of the publication's company, and the
            // inner join drops destinations that have no Anag row.
            string sqlConnectedTablesFrom = @"from <TABLENAME> inner join Anag on Anag.Az = <TABLENAME>.Az and Anag.Tipo = <TABLENAME>.AnaTipo and Anag.Cod = <TABLENAME>.AnaCod where <TABLENAME>.Az = <FILTER_PUBID>";

            DataColumns allColumns = GetPublishedColumns("AnagDest");
            DataColumns filterColumns;
            // Schema-0 mobile subscribers only publish CodAge, so only that column is declared as
            // a filter column for them. This matches the gating in GetPublishedColumns and
            // InPartitionData.
            if (RootGroup is MobileUploadGroup && session.SubscriberSchemaVer == 0)
                filterColumns = allColumns.GetColumns("CodAge");
            else
                filterColumns = allColumns.GetColumns("CodAge", "CodAge2", "CodAge3", "CodAge4", "CodAge5");
            dataHolder.AddDataSelect(
                new DataSelectOne(name, sqlFrom, sqlConnectedTablesFrom, sqlWhereInit) {  PublishedColumns = allColumns, FilterColumns = filterColumns }
            );
        }

        protected override bool InPartitionData(string dataSelectName, IKeyValuePair dataRow, SyncSessionBase session)
        {
            // Codes are upper-cased, and so is the agent list below, so the match ignores case
            // like the NOCASE columns. For schema-0 mobile subscribers, codes 2 to 5 stay empty,
            // and the all-unset test then treats them as unset.
            string codAge = dataRow.Field<string>("CodAge").ToUpper();
            string codAge2 = "";
            string codAge3 = "";
            string codAge4 = "";
            string codAge5 = "";
            if (!(RootGroup is MobileUploadGroup) || session.SubscriberSchemaVer != 0)
			{
                codAge2 = dataRow.Field<string>("CodAge2").ToUpper();
                codAge3 = dataRow.Field<string>("CodAge3").ToUpper();
                codAge4 = dataRow.Field<string>("CodAge4").ToUpper();
                codAge5 = dataRow.Field<string>("CodAge5").ToUpper();
			}

            // This expands the same tag that fills the SQL IN clause. Each code is matched by
            // searching for it wrapped in single quotes. For example, with the list ('A1','B2')
            // and CodAge a1, the code becomes A1, the text 'A1' is found, and the row passes.
            string tbagentiRel_CodFiglio_List = DataHolder.DataSelects[dataSelectName].RetrieveCustomTagsSqlValue("<TBAGENTIREL_CODFIGLIO_LIST>", session).ToUpper();
            // The base check must hold. In addition, either all five codes are empty or '0', or at
            // least one of them appears in the agent list.
            return base.InPartitionData(dataSelectName, dataRow, session)
                && ((codAge == "" || codAge == "0") && (codAge2 == "" || codAge2  == "0") && (codAge3 == "" || codAge3 == "0") && (codAge4 == "" || codAge4 == "0") && (codAge5 == "" || codAge5 == "0") || 
                (tbagentiRel_CodFiglio_List.Contains("'" + codAge + "'") || tbagentiRel_CodFiglio_List.Contains("'" + codAge2 + "'") || tbagentiRel_CodFiglio_List.Contains("'" + codAge3 + "'") || tbagentiRel_CodFiglio_List.Contains("'" + codAge4 + "'") || tbagentiRel_CodFiglio_List.Contains("'" + codAge5 + "'")))
                ;
        }
    }
}
