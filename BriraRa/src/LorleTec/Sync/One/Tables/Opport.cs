/*
 * Publishes Opport rows only when they are marked visible on mobile. The rule is kept in two
 * places: InitDataHolder gives the data select a SQL filter on VisMob for bulk queries, and
 * InPartitionData repeats the test in C# for single rows. Changing one without the other makes the
 * two paths disagree. The schema and column list describe the same thirteen columns, keyed by
 * company and code.
 */
using System;

using LorleTec.Internal.Core.Data.DatabaseSchema;
using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Internal.Core.Extensions;

using LorleTec.Sync.Common;
using LorleTec.Sync.One;

namespace LorleTec.Sync.One.Tables
{
    public class Opport : TableFileOne
    {
        private const string TABLENAME = "Opport";

        #region Schema

        protected override string SqlSchema
        {
            get
            {
                return @"
CREATE TABLE [Opport](
	[Az] smallint NOT NULL,
	[Cod] int NOT NULL,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[Des] varchar(255) NULL COLLATE NOCASE,
	[Ord] int NULL,
	[VisMob] bit NULL,
	[VisWeb] bit NULL,
CONSTRAINT PK_Opport PRIMARY KEY(
	[Az],
	[Cod]
)
)
";
            }
        }

        /// <summary>
        /// VisMob and VisWeb are published as Bool to match the bit columns in the schema.
        /// </summary>
        protected DataColumns GetPublishedColumns(string dataSelect)
        {
            DataColumns columns = new DataColumns(dataSelect);

            columns.AddColumn("Az", StorageType.Int16, false)
                .AddColumn("Cod", StorageType.Int, false)
                .AddColumn("Guid", StorageType.Guid, false)
                .AddColumn("StaRec", StorageType.Byte, true)
                .AddColumn("VerRec", StorageType.Int64, true)
                .AddColumn("DataIns", StorageType.DateTime, true)
                .AddColumn("DataMod", StorageType.DateTime, true)
                .AddColumn("UidIns", StorageType.Str, true)
                .AddColumn("UidMod", StorageType.Str, true)
                .AddColumn("Des", StorageType.Str, true)
                .AddColumn("Ord", StorageType.Int, true)
                .AddColumn("VisMob", StorageType.Bool, true)
                .AddColumn("VisWeb", StorageType.Bool, true);

            return columns;
        }
        #endregion

        #region Triggers
        /// <summary>
        /// No change-tracking triggers are defined here.
        /// </summary>
        protected override string[] SqlTriggersSysTrack
        {
            get { return null; }
        }
        #endregion

        #region Ctor
        public Opport(SyncSessionBase session, TableFilesGroup parentGroup)
            : base(session, parentGroup, TABLENAME)
        { }
        #endregion

        protected override void InitDataHolder(SyncSessionBase session)
        {
            DataColumns columns = GetPublishedColumns(TABLENAME);
            // coalesce maps a null VisMob to 0, so a row is sent only when VisMob is exactly 1.
            // FilterColumns names that single column.
            dataHolder.AddDataSelect(new DataSelectOne(name, "coalesce(VisMob, 0) = 1") { PublishedColumns = columns, FilterColumns = columns.GetColumns("VisMob") });
        }

        protected override bool InPartitionData(string dataSelectName, IKeyValuePair row, SyncSessionBase session)
        {
            // Both the base check and the VisMob flag must hold; VisWeb plays no part.
            return base.InPartitionData(dataSelectName, row, session) && row.Field<bool>("VisMob");
        }
    }
}
