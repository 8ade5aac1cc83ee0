/*
 * Publishes the MobRep table to subscribers without any row filter of its own. The SQL schema and
 * the published column list describe the same thirteen columns, keyed by company and code.
 * InitDataHolder registers one data select with only a name, so no filter expression or custom
 * joins are supplied, and InPartitionData is not overridden.
 */
using System;

using LorleTec.Internal.Core.Data.DatabaseSchema;

using LorleTec.Sync.Common;
using LorleTec.Sync.One;

namespace LorleTec.Sync.One.Tables
{
    public class MobRep : TableFileOne
    {
        private const string TABLENAME = "MobRep";

        #region Schema

        protected override string SqlSchema
        {
            get
            {
                return @"
CREATE TABLE [MobRep](
	[Az] smallint NOT NULL,
	[Cod] int NOT NULL,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[Des] varchar(25) NULL COLLATE NOCASE,
	[NomeFile] varchar(25) NULL COLLATE NOCASE,
	[Printer] varchar(50) NULL COLLATE NOCASE,
	[Tipo] tinyint NULL,
CONSTRAINT PK_MobRep PRIMARY KEY(
	[Az],
	[Cod]
)
)
";
            }
        }


        /// <summary>
        /// Order and nullability match the CREATE TABLE text. Only Az, Cod and Guid are required.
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
                .AddColumn("NomeFile", StorageType.Str, true)
                .AddColumn("Printer", StorageType.Str, true)
                .AddColumn("Tipo", StorageType.Byte, true);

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
        public MobRep(SyncSessionBase session, TableFilesGroup parentGroup)
            : base(session, parentGroup, TABLENAME)
        { }
        #endregion

        protected override void InitDataHolder(SyncSessionBase session)
        {
            // No filter expression is given, so row selection rests on DataSelectOne's defaults
            // and the base partition check.
            dataHolder.AddDataSelect(new DataSelectOne(name) { PublishedColumns = GetPublishedColumns(TABLENAME) });
        }
    }
}
