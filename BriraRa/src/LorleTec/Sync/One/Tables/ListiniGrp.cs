/*
 * Describes a table of price-list entries keyed by company, code, date range, quantity and two
 * merchandise-code ranges, and publishes only entries whose date range touches the next 30 days.
 * InitDataHolder registers one data select that carries a SQL filter for bulk queries.
 * InPartitionData applies the same date test in C# to single rows, so the two paths must be edited
 * together. Both compute the window from today's date at the moment they run.
 */
using System;

using LorleTec.Core;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Internal.Core.Extensions;

using LorleTec.Sync.Common;
using LorleTec.Sync.One;


namespace LorleTec.Sync.One.Tables
{
    public class ListiniGrp : TableFileOne
    {
        private const string TABLENAME = "ListiniGrp";

        #region Schema

        /// <summary>
        /// The primary key spans nine columns, so two rows that differ only in, say, AQta are
        /// distinct entries.
        /// </summary>
        protected override string SqlSchema
        {
            get
            {
                return @"
CREATE TABLE [ListiniGrp](
	[Az] smallint NOT NULL,
	[Cod] varchar(3) NOT NULL COLLATE NOCASE,
	[DaData] datetime NOT NULL,
	[AData] datetime NOT NULL,
	[AQta] decimal(18, 6) NOT NULL,
	[DaCodGMerc] varchar(5) NOT NULL COLLATE NOCASE,
	[ACodGMerc] varchar(5) NOT NULL COLLATE NOCASE,
	[DaCodSGMerc] varchar(5) NOT NULL COLLATE NOCASE,
	[ACodSGMerc] varchar(5) NOT NULL COLLATE NOCASE,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[Prz] decimal(18, 6) NULL,
	[CodPromo] varchar(5) NULL COLLATE NOCASE,
CONSTRAINT PK_ListiniGrp PRIMARY KEY(
    [Az],
	[Cod],
	[DaData],
	[AData],
	[AQta],
	[DaCodGMerc],
	[ACodGMerc],
	[DaCodSGMerc],
	[ACodSGMerc]
)
)
";
            }
        }

        /// <summary>
        /// Column names and nullability follow the CREATE TABLE text one for one, with the nine key
        /// columns and Guid marked not nullable. A column added to the schema but not here is not
        /// published.
        /// </summary>
        protected DataColumns GetPublishedColumns(string dataSelect)
        {
            DataColumns columns = new DataColumns(dataSelect);

            columns.AddColumn("Az", StorageType.Int16, false)
                .AddColumn("Cod", StorageType.Str, false)
                .AddColumn("DaData", StorageType.DateTime, false)
                .AddColumn("AData", StorageType.DateTime, false)
                .AddColumn("AQta", StorageType.Decimal, false)
                .AddColumn("DaCodGMerc", StorageType.Str, false)
                .AddColumn("ACodGMerc", StorageType.Str, false)
                .AddColumn("DaCodSGMerc", StorageType.Str, false)
                .AddColumn("ACodSGMerc", StorageType.Str, false)
                .AddColumn("Guid", StorageType.Guid, false)
                .AddColumn("StaRec", StorageType.Byte, true)
                .AddColumn("VerRec", StorageType.Int64, true)
                .AddColumn("DataIns", StorageType.DateTime, true)
                .AddColumn("DataMod", StorageType.DateTime, true)
                .AddColumn("UidIns", StorageType.Str, true)
                .AddColumn("UidMod", StorageType.Str, true)
                .AddColumn("Prz", StorageType.Decimal, true)
                .AddColumn("CodPromo", StorageType.Str, true);

            return columns;
        }
        #endregion

        #region Triggers
        /// <summary>
        /// Returning null means this class defines no change-tracking triggers for the table.
        /// </summary>
        protected override string[] SqlTriggersSysTrack
        {
            get { return null; }
        }
        #endregion

        public ListiniGrp(SyncSessionBase session, TableFilesGroup parentGroup)
            : base(session, parentGroup, TABLENAME)
        { }


        protected override void InitDataHolder(SyncSessionBase session)
        {
            // Date only, so the window starts at midnight today. Example: on 10 March a row valid
            // 1–30 April passes, because AData is after 10 March and DaData is before 9 April. A
            // row starting 15 April is left out.
            DateTime dataInBase = DateTime.Now.Date;
            string pubFilterExpression = string.Format("(<TABLENAME>.AData >= {0} and <TABLENAME>.DaData <= {1})"
                , Conversions.ToSql(dataInBase), Conversions.ToSql(dataInBase.AddDays(30)));

            DataColumns columns = GetPublishedColumns(TABLENAME);
            // FilterColumns names the two date columns that the filter expression reads.
            dataHolder.AddDataSelect(new DataSelectOne(name, pubFilterExpression) { PublishedColumns = columns, FilterColumns = columns.GetColumns("DaData", "AData") });
        }

        protected override bool InPartitionData(string dataSelectName, IKeyValuePair dataRow, SyncSessionBase session)
        { 
            DateTime dataInBase = DateTime.Now.Date;
            // The base check must pass first. The date test then keeps the row only if its range
            // overlaps today through today plus 30 days, inclusive at both ends.
            return base.InPartitionData(dataSelectName, dataRow, session) && (dataRow.Field<DateTime>("AData") >= dataInBase && dataRow.Field<DateTime>("DaData") <= dataInBase.AddDays(30));
        }
    }
}
