/*
 * Describes the ScadenAge table, its published columns and its partition rule. The rule keeps only
 * rows whose CodAge equals the subscriber's partition id and that pass the Anag filter.
 * InitDataHolder states this rule in SQL through the <FILTER_PARTID> token. InPartitionData
 * repeats the CodAge test in C# on top of the base check.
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

namespace LorleTec.Sync.One.Tables
{
    public class ScadenAge : TableFileOne
    {
        protected override string SqlSchema
        {
            get
            {
                // The key is the seven columns Az through CodAge, so there is one row per CodAge
                // for each Az, AnaTipo, AnaCod, Anno, Serie and Num. Guid is unique as well, for
                // the SysSyncData join.
                return @"
CREATE TABLE [ScadenAge](
	[Az] smallint NOT NULL,
	[AnaTipo] varchar(1) NOT NULL COLLATE NOCASE,
	[AnaCod] int NOT NULL,
	[Anno] smallint NOT NULL,
	[Serie] varchar(2) NOT NULL COLLATE NOCASE,
	[Num] int NOT NULL,
	[CodAge] varchar(5) NOT NULL COLLATE NOCASE,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[RigaExt] int NULL,
CONSTRAINT PK_ScadenAge PRIMARY KEY(
	[Az],
	[AnaTipo],
	[AnaCod],
	[Anno],
	[Serie],
	[Num],
	[CodAge]
)
)
";
            }
        }

        /// <summary>
        /// The third argument is false exactly for the columns declared NOT NULL in SqlSchema, and
        /// RigaExt is the only nullable non-audit column.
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
                .AddColumn("CodAge", StorageType.FixedSizeString, false)
                .AddColumn("Guid", StorageType.Guid, false)
                .AddColumn("StaRec", StorageType.Byte, true)
                .AddColumn("VerRec", StorageType.Long, true)
                .AddColumn("DataIns", StorageType.DateTime, true)
                .AddColumn("DataMod", StorageType.DateTime, true)
                .AddColumn("UidIns", StorageType.FixedSizeString, true)
                .AddColumn("UidMod", StorageType.FixedSizeString, true)
                .AddColumn("RigaExt", StorageType.Int32, true);

            return result;
        }

        protected override string[] SqlTriggersSysTrack
        {
            get
            {
                return null;
            }
        }

        public ScadenAge(SyncSessionBase session, TableFilesGroup parentGroup) : base(session, parentGroup, "ScadenAge", new string[] { "Anag" })
        {
        }

        protected override void InitDataHolder(SyncSessionBase session)
        {
            // Joins the CodAge match with the where clause that Anag.GetSqlWhereInit returns for
            // this session, using AND.
            var dataWhereInit = @"" + "<TABLENAME>" + ".CodAge = <FILTER_PARTID> AND " + LorleTec.Sync.One.Tables.Anag.GetSqlWhereInit(session) + @"";
            // Same incremental and full queries as in Scaden. The left joins keep SysSyncData
            // entries that have no matching row, and the inner join requires an Anag record.
            var queryFrom = "from SysSyncData left join <TABLENAME> on SysSyncData.PubId = <TABLENAME>.Az and SysSyncData.GuidRec = <TABLENAME>.Guid left join Anag on Anag.Az = <TABLENAME>.Az and Anag.Tipo = <TABLENAME>.AnaTipo and Anag.Cod = <TABLENAME>.AnaCod where SysSyncData.PubId = <FILTER_PUBID> and SysSyncData.Tabella = '<TABLENAME>' and SysSyncData.Id > <FILTER_PRECSYNCDATAID> and SysSyncData.Id <= <FILTER_MAXSYNCDATAID> order by SysSyncData.id";
            var fullQueryFrom = "from <TABLENAME> inner join Anag on Anag.Az = <TABLENAME>.Az and Anag.Tipo = <TABLENAME>.AnaTipo and Anag.Cod = <TABLENAME>.AnaCod where <TABLENAME>.Az = <FILTER_PUBID>";

            var publishedColumns = GetPublishedColumns("Scadenage");

            // FilterColumns names only CodAge, the one column this table's own where clause tests.
            dataHolder.AddDataSelect(new DataSelectOne(name, queryFrom, fullQueryFrom, dataWhereInit)
            {
                PublishedColumns = publishedColumns,
                FilterColumns = publishedColumns.GetColumns("CodAge")
            });
        }

        protected override bool InPartitionData(string dataSelectName, IKeyValuePair dataRow, SyncSessionBase session)
        {
            var dataSelect = DataHolder.DataSelects[dataSelectName];

            // The case-insensitive Compare makes 'ab1' and 'AB1' match, just as the NOCASE
            // collation on CodAge does in SQL.
            return base.InPartitionData(dataSelectName, dataRow, session) &&
                (string.Compare(dataRow.Field<string>("CodAge"), session.DataPartId, true) == 0);
        }
    }
}
