/*
 * Defines the local ScontiGrp table and tells the sync code which of its rows to publish.
 * InitDataHolder registers one data select whose SQL condition keeps rows whose DaData..AData
 * validity range overlaps the window from today to thirty days ahead. InPartitionData applies the
 * same test to a single row in memory, after the base check. Each method reads today's date from
 * the local clock when it runs, and the two tests must be edited together so they keep agreeing on
 * which rows belong.
 */
using System;

using LorleTec.Sync.Common;
using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Internal.Core;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using LorleTec.Internal.Core.Extensions;
using LorleTec.Core;

namespace LorleTec.Sync.One.Tables
{
    public class ScontiGrp : TableFileOne
    {
        /// <summary>
        /// Text columns use COLLATE NOCASE, so comparisons on codes ignore case. The primary key
        /// spans nine columns, and Guid is unique on its own.
        /// </summary>
        protected override string SqlSchema
        {
            get
            {
                return @"
CREATE TABLE [ScontiGrp](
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
	[Sco1] decimal(8, 4) NULL,
	[Sco2] decimal(8, 4) NULL,
	[Sco3] decimal(8, 4) NULL,
	[Sco4] decimal(8, 4) NULL,
	[Sco5] decimal(8, 4) NULL,
	[Sco6] decimal(8, 4) NULL,
	[CodPromo] varchar(5) NULL COLLATE NOCASE,
CONSTRAINT PK_ScontiGrp PRIMARY KEY(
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
        /// Lists the same 23 columns as SqlSchema, in the same order. The third argument is true
        /// for exactly the columns the schema declares NULL.
        /// </summary>
        protected DataColumns GetPublishedColumns(string dataSelect)
        {
            return new DataColumns(dataSelect)
                .AddColumn("Az", StorageType.Short, false)
                .AddColumn("Cod", StorageType.Text, false)
                .AddColumn("DaData", StorageType.Date, false)
                .AddColumn("AData", StorageType.Date, false)
                .AddColumn("AQta", StorageType.Decimal, false)
                .AddColumn("DaCodGMerc", StorageType.Text, false)
                .AddColumn("ACodGMerc", StorageType.Text, false)
                .AddColumn("DaCodSGMerc", StorageType.Text, false)
                .AddColumn("ACodSGMerc", StorageType.Text, false)
                .AddColumn("Guid", StorageType.Guid, false)
                .AddColumn("StaRec", StorageType.Byte, true)
                .AddColumn("VerRec", StorageType.Long, true)
                .AddColumn("DataIns", StorageType.Date, true)
                .AddColumn("DataMod", StorageType.Date, true)
                .AddColumn("UidIns", StorageType.Text, true)
                .AddColumn("UidMod", StorageType.Text, true)
                .AddColumn("Sco1", StorageType.Decimal, true)
                .AddColumn("Sco2", StorageType.Decimal, true)
                .AddColumn("Sco3", StorageType.Decimal, true)
                .AddColumn("Sco4", StorageType.Decimal, true)
                .AddColumn("Sco5", StorageType.Decimal, true)
                .AddColumn("Sco6", StorageType.Decimal, true)
                .AddColumn("CodPromo", StorageType.Text, true);
        }

        protected override string[] SqlTriggersSysTrack { get { return null; } }

        public ScontiGrp(SyncSessionBase session, TableFilesGroup parentGroup)
            : base(session, parentGroup, @"ScontiGrp")
        {
        }

        protected override void InitDataHolder(SyncSessionBase session)
        {
            DateTime today = DateTime.Now.Date;
            // The condition is an overlap test between the row's DaData..AData range and
            // today..today+30, with both ends inclusive. A row that ended yesterday fails AData >=
            // today, a row starting in exactly 30 days passes, and one starting in 31 days fails.
            string condition = string.Format("(<TABLENAME>.AData >= {0} and <TABLENAME>.DaData <= {1})", today.ToSql(), today.AddDays(30).ToSql());

            DataColumns columns = GetPublishedColumns("ScontiGrp");

            // FilterColumns names the two columns the condition reads.
            this.dataHolder.AddDataSelect(new DataSelectOne(name, condition)
            {
                PublishedColumns = columns,
                FilterColumns = columns.GetColumns("DaData", "AData")
            });
        }

        protected override bool InPartitionData(string dataSelectName, IKeyValuePair dataRow, SyncSessionBase session)
        {
            DateTime today = DateTime.Now.Date;

            // Repeats the SQL window test on one row so that the in-memory decision matches the
            // query. Because of &&, the date test is skipped when base.InPartitionData returns
            // false.
            return
                base.InPartitionData(dataSelectName, dataRow, session) &&
                (dataRow.Field<DateTime>("AData") >= today && dataRow.Field<DateTime>("DaData") <= today.AddDays(30));
        }
    }
}
