/*
 * Describes the Scaden table for sync: its schema, the columns it publishes and the rule that
 * picks which rows reach a subscriber. InitDataHolder registers one data select. Its SQL where
 * clause keeps rows whose Saldo is not 'S', and rows whose Saldo is 'S' with a DataScad no more
 * than ten days back, a Tipo below 3 and Ins unset. It then ANDs in the Anag filter and a SyncDis
 * check. InPartitionData applies the same test in C# to each row, so the two have to be changed
 * together.
 */
using System;
using LorleTec.Core;
using LorleTec.Core.Data;
using LorleTec.Internal.Core.Data;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Sync.Common;
using LorleTec.Internal.Core.Extensions;
using System.Linq;
using LorleTec.Sync.One.Groups;
using LorleTec.Sync.One;

namespace LorleTec.Sync.One.Tables
{
    public class Scaden : TableFileOne
    {
        /// <summary>
        /// Day offset added to today's date. AddDays(-10) gives the earliest DataScad still kept
        /// for rows whose Saldo is 'S', both in the SQL where clause and in InPartitionData.
        /// </summary>
        private const int DelayGG = -10;

        protected override string SqlSchema
        {
            get
            {
                // Az through Rata form the composite key. Guid is unique on its own as well, and
                // the incremental query joins SysSyncData.GuidRec on it.
                return @"
CREATE TABLE [Scaden](
	[Az] smallint NOT NULL,
	[AnaTipo] varchar(1) NOT NULL COLLATE NOCASE,
	[AnaCod] int NOT NULL,
	[Anno] smallint NOT NULL,
	[Serie] varchar(2) NOT NULL COLLATE NOCASE,
	[Num] int NOT NULL,
	[Rata] smallint NOT NULL,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[Tipo] tinyint NULL,
	[DataFat] datetime NULL,
	[TotFat] decimal(18, 2) NULL,
	[DataScad] datetime NULL,
	[Imp] decimal(18, 2) NULL,
	[Saldo] varchar(1) NULL COLLATE NOCASE,
	[Ins] bit NULL,
	[Aut] bit NULL,
    [SyncDis] bit NULL,
CONSTRAINT PK_Scaden PRIMARY KEY(
	[Az],
	[AnaTipo],
	[AnaCod],
	[Anno],
	[Serie],
	[Num],
	[Rata]
)
)
";
            }
        }

        /// <summary>
        /// The third argument of AddColumn is false exactly for the columns declared NOT NULL in
        /// SqlSchema. TotFat and Imp are decimal in the schema but are published as Double.
        /// </summary>
        protected DataColumns GetPublishedColumns(string dataSelect)
        {
            var result = new DataColumns(dataSelect)
                .AddColumn("Az", StorageType.Int16, false)
                .AddColumn("AnaTipo", StorageType.FixedSizeString, false)
                .AddColumn("AnaCod", StorageType.Int32, false)
                .AddColumn("Anno", StorageType.Int16, false)
                .AddColumn("Serie", StorageType.FixedSizeString, false)
                .AddColumn("Num", StorageType.Int32, false)
                .AddColumn("Rata", StorageType.Int16, false)
                .AddColumn("Guid", StorageType.Guid, false)
                .AddColumn("StaRec", StorageType.Byte, true)
                .AddColumn("VerRec", StorageType.Long, true)
                .AddColumn("DataIns", StorageType.DateTime, true)
                .AddColumn("DataMod", StorageType.DateTime, true)
                .AddColumn("UidIns", StorageType.FixedSizeString, true)
                .AddColumn("UidMod", StorageType.FixedSizeString, true)
                .AddColumn("Tipo", StorageType.Byte, true)
                .AddColumn("DataFat", StorageType.DateTime, true)
                .AddColumn("TotFat", StorageType.Double, true)
                .AddColumn("DataScad", StorageType.DateTime, true)
                .AddColumn("Imp", StorageType.Double, true)
                .AddColumn("Saldo", StorageType.FixedSizeString, true)
                .AddColumn("Ins", StorageType.Bool, true)
                .AddColumn("Aut", StorageType.Bool, true)
                .AddColumn("SyncDis", StorageType.Bool, true);

            return result;
        }

        protected override string[] SqlTriggersSysTrack
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Both where clauses built below join Anag on Az, Tipo and Cod. Anag is also the one name
        /// passed to the base next to the table name.
        /// </summary>
        public Scaden(SyncSessionBase session, TableFilesGroup parentGroup) : base(session, parentGroup, "Scaden", new string[] { "Anag" })
        {
        }

        protected override void InitDataHolder(SyncSessionBase session)
        {
            // {0} is the cutoff date, filled in on the next line. The <TABLENAME> tokens stay in
            // the text as they are.
            var dataInit = @"(" + @"<TABLENAME>" + @".Saldo <> 'S' or (" + @"<TABLENAME>" + @".Saldo = 'S' and " + @"<TABLENAME>" + @".DataScad >= {0} and " + @"<TABLENAME>" + @".Tipo < 3 AND IsNull(" + @"<TABLENAME>" + @".Ins, 0) = 0))";
            // The cutoff is computed once, when the data holder is built, while InPartitionData
            // reads DateTime.Now on every call. The two agree only while the date stays the same.
            var dataWhereInit = string.Format(dataInit, (DateTime.Now.Date.AddDays(DelayGG)).ToSql());
            // The Anag clause is wrapped in parentheses before the AND. coalesce counts a NULL
            // SyncDis as 0, so rows without the flag are kept.
            dataWhereInit = $"{dataWhereInit} and ({LorleTec.Sync.One.Tables.Anag.GetSqlWhereInit(session)}) and coalesce({@"<TABLENAME>"}.SyncDis, 0) = 0";
            // Incremental query: SysSyncData entries for this publication and table with Id above
            // the previous sync id and up to the max id, in id order. The left joins keep an entry
            // even when no Scaden or Anag row matches it.
            var queryFrom = "from SysSyncData left join <TABLENAME> on SysSyncData.PubId = <TABLENAME>.Az and SysSyncData.GuidRec = <TABLENAME>.Guid left join Anag on Anag.Az = <TABLENAME>.Az and Anag.Tipo = <TABLENAME>.AnaTipo and Anag.Cod = <TABLENAME>.AnaCod where SysSyncData.PubId = <FILTER_PUBID> and SysSyncData.Tabella = '<TABLENAME>' and SysSyncData.Id > <FILTER_PRECSYNCDATAID> and SysSyncData.Id <= <FILTER_MAXSYNCDATAID> order by SysSyncData.id";
            // Full query: the inner join drops Scaden rows that have no matching Anag record.
            var fullQueryFrom = "from <TABLENAME> inner join Anag on Anag.Az = <TABLENAME>.Az and Anag.Tipo = <TABLENAME>.AnaTipo and Anag.Cod = <TABLENAME>.AnaCod where <TABLENAME>.Az = <FILTER_PUBID>";

            var publishedColumns = GetPublishedColumns("Scaden");

            dataHolder.AddDataSelect(new DataSelectOne(name, queryFrom, fullQueryFrom, dataWhereInit)
            {
                PublishedColumns = publishedColumns,
                FilterColumns = publishedColumns.GetColumns("Saldo", "DataScad", "Tipo", "SyncDis")
            });
        }

        protected override bool InPartitionData(string dataSelectName, IKeyValuePair dataRow, SyncSessionBase session)
        {
            // Upper-casing makes 's' count as 'S', as the NOCASE collation does in SQL.
            var saldo = dataRow.Field<string>("Saldo").ToUpper();

            bool ins = false;
            // Ins stays false when the row carries no Ins column.
            if (dataRow.HasColumn("Ins"))
            {
                ins = dataRow.Field<bool>("Ins");
            }

            if (base.InPartitionData(dataSelectName, dataRow, session) &&
                (!dataRow.Field<bool>("SyncDis")))
            {
                // Example: Saldo 'S', DataScad five days ago, Tipo 2 and Ins false returns true.
                // DataScad eleven days ago, Tipo 3 or Ins true each return false.
                if (saldo != "S") {
                    return true;
                }
                else if (saldo == "S" && (dataRow.Field<DateTime>("DataScad") >= (DateTime.Now.Date.AddDays(DelayGG))) && (dataRow.Field<byte>("Tipo") < 3))
                {
                    return ins ? false : true;
                }
            }

            return false;
        }
    }
}
