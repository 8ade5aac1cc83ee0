/*
 * Describes the Sconti table, its published columns and a date-window filter. A row is sent when
 * its DaData to AData range overlaps the 30 days from today, or when it starts today or later.
 * InitDataHolder writes this as SQL with dates fixed when the data holder is built.
 * InPartitionData recomputes the same test from the current date for each row. HasSco checks
 * whether any of the six Sco values is non-zero.
 */
using System;
using LorleTec.Core;
using LorleTec.Core.Data;
using LorleTec.Internal.Core.Data;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Sync.Common;
using LorleTec.Internal.Core.Extensions;
using LorleTec.Sync.One.Groups;

namespace LorleTec.Sync.One.Tables
{
    public class Sconti : TableFileOne
    {
        protected override string SqlSchema
        {
            get
            {
                // The key spans eleven columns, including DaData, AData and AQta. The same CodArt
                // and AnaCod can therefore have several rows that differ only in their dates or
                // quantity.
                return @"
CREATE TABLE [Sconti](
	[Az] smallint NOT NULL,
	[CodArt] varchar(20) NOT NULL COLLATE NOCASE,
	[AnaTipo] varchar(1) NOT NULL COLLATE NOCASE,
	[AnaCod] int NOT NULL,
	[Cod] varchar(3) NOT NULL COLLATE NOCASE,
	[CodPromo] varchar(5) NOT NULL COLLATE NOCASE,
	[CodClsAna] varchar(5) NOT NULL COLLATE NOCASE,
	[CodClsArt] varchar(5) NOT NULL COLLATE NOCASE,
	[DaData] datetime NOT NULL,
	[AData] datetime NOT NULL,
	[AQta] decimal(18, 6) NOT NULL,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[Sco1] decimal(8, 4) NULL,
	[Sco2] decimal(8, 4) NULL,
	[Sco3] decimal(8, 4) NULL,
	[Sco4] decimal(8, 4) NULL,
	[Sco5] decimal(8, 4) NULL,
	[Sco6] decimal(8, 4) NULL,
CONSTRAINT PK_Sconti PRIMARY KEY(
	[Az],
	[CodArt],
	[AnaTipo],
	[AnaCod],
	[Cod],
	[CodPromo],
	[CodClsAna],
	[CodClsArt],
	[DaData],
	[AData],
	[AQta]
)
)
";
            }
        }

        /// <summary>
        /// AQta and Sco1 to Sco6 are decimal in the schema but are published as Double. The third
        /// argument is false exactly for the NOT NULL columns.
        /// </summary>
        protected DataColumns GetPublishedColumns(string dataSelect)
        {
            var result = new DataColumns(dataSelect)
                .AddColumn("Az", StorageType.Int16, false)
                .AddColumn("CodArt", StorageType.FixedSizeString, false)
                .AddColumn("AnaTipo", StorageType.FixedSizeString, false)
                .AddColumn("AnaCod", StorageType.Int32, false)
                .AddColumn("Cod", StorageType.FixedSizeString, false)
                .AddColumn("CodPromo", StorageType.FixedSizeString, false)
                .AddColumn("CodClsAna", StorageType.FixedSizeString, false)
                .AddColumn("CodClsArt", StorageType.FixedSizeString, false)
                .AddColumn("DaData", StorageType.DateTime, false)
                .AddColumn("AData", StorageType.DateTime, false)
                .AddColumn("AQta", StorageType.Double, false)
                .AddColumn("Guid", StorageType.Guid, false)
                .AddColumn("StaRec", StorageType.Byte, true)
                .AddColumn("VerRec", StorageType.Long, true)
                .AddColumn("DataIns", StorageType.DateTime, true)
                .AddColumn("DataMod", StorageType.DateTime, true)
                .AddColumn("UidIns", StorageType.FixedSizeString, true)
                .AddColumn("UidMod", StorageType.FixedSizeString, true)
                .AddColumn("Sco1", StorageType.Double, true)
                .AddColumn("Sco2", StorageType.Double, true)
                .AddColumn("Sco3", StorageType.Double, true)
                .AddColumn("Sco4", StorageType.Double, true)
                .AddColumn("Sco5", StorageType.Double, true)
                .AddColumn("Sco6", StorageType.Double, true);

            return result;
        }

        protected override string[] SqlTriggersSysTrack
        {
            get
            {
                return null;
            }
        }

        public Sconti(SyncSessionBase session, TableFilesGroup parentGroup) : base(session, parentGroup, "Sconti")
        {
        }

        protected override void InitDataHolder(SyncSessionBase session)
        {
            DateTime data = DateTime.Now.Date;

            // In the next line {0} becomes today and {1} becomes today plus 30 days. The second OR
            // branch admits any row that starts today or later, however far ahead.
            string dataInit = @"((" + "<TABLENAME>" + ".AData >= {0} and " + "<TABLENAME>" + ".DaData <= {1}) or (" + "<TABLENAME>" + ".DaData >= {0}))";
            string dataWhereInit = string.Format(dataInit, data.ToSql(), (data.AddDays(30)).ToSql());
            
            var publishedColumns = GetPublishedColumns("Sconti");

            dataHolder.AddDataSelect(new DataSelectOne(name, dataWhereInit)
            {
                PublishedColumns = publishedColumns,
                FilterColumns = publishedColumns.GetColumns("DaData", "AData")
            });
        }

        protected override bool InPartitionData(string dataSelectName, IKeyValuePair dataRow, SyncSessionBase session)
        {
            DateTime data = DateTime.Now.Date;
            // Example, in days from today: a row from -10 to +5 passes the first test, and one
            // from +20 to +40 passes both. One from +60 to +90 fails the first test, because
            // DaData is past +30, but passes the second. One ending yesterday fails both.
            return base.InPartitionData(dataSelectName, dataRow, session) &&
                ((dataRow.Field<DateTime>("AData") >= data && dataRow.Field<DateTime>("DaData") <= data.AddDays(30)) ||
                (dataRow.Field<DateTime>("DaData") >= data));
        }

        /// <summary>
        /// Reads Sco1 to Sco6 by building each name and returns at the first non-zero value.
        /// Example: Sco3 = 5 returns true at i = 2 without reading Sco4 to Sco6. All zeros return
        /// false.
        /// </summary>
        private bool HasSco(IKeyValuePair dataRow)
        {
            for (int i = 0; i < 6; i++)
            {
                if (dataRow.Field<decimal>("Sco" + (i + 1).ToString()) != decimal.Zero)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
