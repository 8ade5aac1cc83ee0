/*
 * Describes the TbNote table for synchronization, keyed on company, type, code and agent code, and
 * limits notes by agent. InitDataHolder builds two SQL bodies: one reads changes from the
 * SysSyncData journal and one reads the table directly. Both join Anag through AnaTipo and AnaCod
 * and carry a condition on CodAge or on Anag's initial filter. InPartitionData checks single rows
 * against the agent list that the SQL placeholder stands for. It fetches that list through the
 * data select registered here, so it depends on InitDataHolder having run first.
 */
using System;
using System.Data;
using System.Data.Common;
using LorleTec.Internal.Core;
using LorleTec.Internal.Core.Data;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using LorleTec.Internal.Core.Extensions;
using LorleTec.Sync.Common;
using LorleTec.Core;

namespace LorleTec.Sync.One.Tables
{
    public class TbNote : TableFileOne
    {
        protected override string SqlSchema
        {
            get
            {
                return @"
CREATE TABLE [TbNote](
	[Az] smallint NOT NULL,
	[Tipo] tinyint NOT NULL,
	[Cod] int NOT NULL,
	[CodAge] varchar(5) NOT NULL COLLATE NOCASE,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[Nota] text NULL COLLATE NOCASE,
	[CodTipoDoc] varchar(2) NULL COLLATE NOCASE,
	[AnaTipo] varchar(1) NULL COLLATE NOCASE,
	[AnaCod] int NULL,
CONSTRAINT PK_TbNote PRIMARY KEY(
	[Az],
	[Tipo],
	[Cod],
    [CodAge]
)
)
";
            }
        }

        protected DataColumns GetPublishedColumns(string dataSelect)
        {
            return new DataColumns(dataSelect)
                .AddColumn("Az", StorageType.Int16, false)
                .AddColumn("Tipo", StorageType.Byte, false)
                .AddColumn("Cod", StorageType.Int32, false)
                .AddColumn("CodAge", StorageType.String, false)
                .AddColumn("Guid", StorageType.Guid, false)
                .AddColumn("StaRec", StorageType.Byte, true)
                .AddColumn("VerRec", StorageType.Int64, true)
                .AddColumn("DataIns", StorageType.DateTime, true)
                .AddColumn("DataMod", StorageType.DateTime, true)
                .AddColumn("UidIns", StorageType.String, true)
                .AddColumn("UidMod", StorageType.String, true)
                .AddColumn("Nota", StorageType.RawText, true)
                .AddColumn("CodTipoDoc", StorageType.String, true)
                .AddColumn("AnaTipo", StorageType.String, true)
                .AddColumn("AnaCod", StorageType.Int32, true);
        }

        protected override string[] SqlTriggersSysTrack
        {
            get
            {
                return null;
            }
        }

        public TbNote(SyncSessionBase session, TableFilesGroup parentGroup) :
            base(session, parentGroup, "TbNote", "Anag")
        {
        }

        protected override void InitDataHolder(SyncSessionBase session)
        {
            // A note is kept if its CodAge is in the agent-list placeholder, or if its joined Anag
            // row meets Anag's initial filter for this session. The outer parentheses keep the OR
            // as a single term when it is combined with other conditions.
            string filterAgenti = "(<TABLENAME>.CodAge in <TBAGENTIREL_CODFIGLIO_LIST> or (" + Anag.GetSqlWhereInit(session) + "))";

            // Journal form: each SysSyncData entry for this company and table, with an Id after
            // the previous sync point and up to the maximum, is joined to its note by Guid and
            // read in Id order. The left joins keep entries whose note or Anag row is absent.
            string dataSelectSql = "from SysSyncData left join <TABLENAME> on SysSyncData.PubId = <TABLENAME>.Az and SysSyncData.GuidRec = <TABLENAME>.Guid left join Anag on Anag.Az = <TABLENAME>.Az and Anag.Tipo = <TABLENAME>.AnaTipo and Anag.Cod = <TABLENAME>.AnaCod where SysSyncData.PubId = <FILTER_PUBID> and SysSyncData.Tabella = '<TABLENAME>' and SysSyncData.Id > <FILTER_PRECSYNCDATAID> and SysSyncData.Id <= <FILTER_MAXSYNCDATAID> order by SysSyncData.id";
            // Direct form, used without the journal: every note of the company, still left-joined
            // to Anag so the filter can refer to Anag columns.
            string dataSelectSqlNoJournaling = "from <TABLENAME> left join Anag on Anag.Az = <TABLENAME>.Az and Anag.Tipo = <TABLENAME>.AnaTipo and Anag.Cod = <TABLENAME>.AnaCod where <TABLENAME>.Az = <FILTER_PUBID>";
            DataColumns publishedColumns = GetPublishedColumns("TbNote");

            dataHolder.AddDataSelect(new DataSelectOne(name, dataSelectSql, dataSelectSqlNoJournaling, filterAgenti)
            {
                PublishedColumns = publishedColumns,
                FilterColumns = publishedColumns.GetColumns("CodAge"), 
            });
        }

        protected override bool InPartitionData(string dataSelectName, Internal.Core.Data.Virtual.IKeyValuePair dataRow, SyncSessionBase session)
        {
            // Upper-casing both sides makes the match case-insensitive, in line with the NOCASE
            // collation on CodAge.
            string codAge = dataRow.Field<string>("CodAge").ToUpper();
            string strCodAge = base.DataHolder.DataSelects[dataSelectName].RetrieveCustomTagsSqlValue("<TBAGENTIREL_CODFIGLIO_LIST>", session).ToUpper();
            
            // The code is searched wrapped in single quotes, so "AB" matches an entry 'AB' in the
            // list text but not 'ABC'. Unlike the SQL filter, this check has no Anag alternative.
            return base.InPartitionData(dataSelectName, dataRow, session)
                   && strCodAge.Contains("'" + codAge + "'");
        }
    }
}
