/*
 * Declares the AnagGCons table for subscribers and its published columns. It sends only rows whose
 * StaRec is null or 0 in SQL, and whose parent Anag record passes the Anag filter. InitDataHolder
 * builds one data select from two reads, both joined to Anag: the change-log read and the full
 * read. InPartitionData adds the StaRec test in memory on top of the base check.
 */
using LorleTec.Internal.Core.Data.DatabaseSchema;
using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Internal.Core.Extensions;
using LorleTec.Sync.Common;

namespace LorleTec.Sync.One.Tables
{
    public class AnagGCons : TableFileOne
    {
        /// <summary>
        /// The key is the parent customer key plus the destination code and two tinyint sub-codes.
        /// Guid is separately unique and is matched by the change-log join.
        /// </summary>
        protected override string SqlSchema => @"
CREATE TABLE [AnagGCons](
	[Az] smallint NOT NULL,
	[AnaTipo] varchar(1) NOT NULL COLLATE NOCASE,
	[AnaCod] int NOT NULL,
	[CodDest] varchar(10) NOT NULL COLLATE NOCASE,
	[Cod1] tinyint NOT NULL,
	[Cod2] tinyint NOT NULL,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[CodGCons] varchar(5) NULL COLLATE NOCASE,
CONSTRAINT PK_AnagGCons PRIMARY KEY(
	[Az],
	[AnaTipo],
	[AnaCod],
	[CodDest],
	[Cod1],
	[Cod2]
)
)
";

        protected DataColumns GetPublishedColumns(string dataSelect)
        {
            return
                new DataColumns(dataSelect)
                    .AddColumn("Az", StorageType.SmallInt, false)
                    .AddColumn("AnaTipo", StorageType.VarChar, false)
                    .AddColumn("AnaCod", StorageType.Int, false)
                    .AddColumn("CodDest", StorageType.VarChar, false)
                    .AddColumn("Cod1", StorageType.TinyInt, false)
                    .AddColumn("Cod2", StorageType.TinyInt, false)
                    .AddColumn("Guid", StorageType.Guid, false)
                    .AddColumn("StaRec", StorageType.TinyInt, true)
                    .AddColumn("VerRec", StorageType.BigInt, true)
                    .AddColumn("DataIns", StorageType.DateTime, true)
                    .AddColumn("DataMod", StorageType.DateTime, true)
                    .AddColumn("UidIns", StorageType.VarChar, true)
                    .AddColumn("UidMod", StorageType.VarChar, true)
                    .AddColumn("CodGCons", StorageType.VarChar, true);
        }
        /// <summary>
        /// Overridden to return null instead of an array of statements.
        /// </summary>
        protected override string[] SqlTriggersSysTrack => null;

        public AnagGCons(SyncSessionBase session, TableFilesGroup parentGroup) :
            base(session, parentGroup, "AnagGCons", "Anag")
        {
        }

        protected override void InitDataHolder(SyncSessionBase session)
        {
            // A null StaRec counts as 0. The Anag condition is parenthesised so that any OR inside
            // it stays bound to this AND.
            var sqlWhereInit = "coalesce(AnagGCons.StaRec, 0) = 0 and (" + Anag.GetSqlWhereInit(session) + ")";
            // This reads change-log entries for this table between the previous and the maximum
            // sync id. The left joins keep entries even when the AnagGCons or Anag row is not
            // found.
            string sqlFrom = @"from SysSyncData left join <TABLENAME> on SysSyncData.PubId = <TABLENAME>.Az and SysSyncData.GuidRec = <TABLENAME>.Guid left join Anag on Anag.Az = <TABLENAME>.Az and Anag.Tipo = <TABLENAME>.AnaTipo and Anag.Cod = <TABLENAME>.AnaCod where SysSyncData.PubId = <FILTER_PUBID> and SysSyncData.Tabella = '<TABLENAME>' and SysSyncData.Id > <FILTER_PRECSYNCDATAID> and SysSyncData.Id <= <FILTER_MAXSYNCDATAID> order by SysSyncData.id";
            // The full read keeps only rows of the publication's company that have a matching Anag
            // row.
            string sqlConnectedTablesFrom = @"from <TABLENAME> inner join Anag on Anag.Az = <TABLENAME>.Az and Anag.Tipo = <TABLENAME>.AnaTipo and Anag.Cod = <TABLENAME>.AnaCod where <TABLENAME>.Az = <FILTER_PUBID>";

            DataColumns allColumns = GetPublishedColumns("AnagGCons");
            // StaRec is the only declared filter column, which matches the one column
            // InPartitionData tests.
            dataHolder.AddDataSelect(
                new DataSelectOne(name, sqlFrom, sqlConnectedTablesFrom, sqlWhereInit) { PublishedColumns = allColumns, FilterColumns = allColumns.GetColumns("StaRec") }
            );
        }

        protected override bool InPartitionData(string dataSelectName, IKeyValuePair dataRow, SyncSessionBase session)
        {
            // This is the in-memory form of the SQL filter: the base check, plus a StaRec equal to
            // 0.
            return base.InPartitionData(dataSelectName, dataRow, session) && dataRow.Field<byte>("StaRec") == 0;
        }
    }
}
