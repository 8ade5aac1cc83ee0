/*
 * Defines the catalog table file as two SQLite tables. The header CatalTes is keyed by Az and Cod,
 * and its rows, CatalRig, are keyed by Az, Cod, Pag and CodArt. Each table gets its own DataSelect
 * and list of published columns. Tracking triggers are turned off for both. Since two selects are
 * registered with CatalTes first, rows read through CatalRig must also pass the CatalTes partition
 * filters in the base class.
 */
using LorleTec.Sync.Common;

using LorleTec.Internal.Core.Data;

using StorageType = LorleTec.Internal.Core.Data.DatabaseSchema.StorageType;

namespace LorleTec.Sync.One.Units
{
    public class Catals : TableFileOne
    {
        /// <summary>
        /// Replaces the base behaviour entirely: SqlSchema is not consulted, and both schemas are
        /// added explicitly. Because SqlTriggersSysTrack returns null, AddDataSchema attaches no
        /// triggers.
        /// </summary>
        protected override void InitDataSchemas(SyncSessionBase session)
        {
            var name = "CatalTes";

            this.AddDataSchema(new DataSchema(name));
            this.dataSchemas[name].TableDrop.Sql = "DROP TABLE IF EXISTS CatalTes";
            this.dataSchemas[name].Table.Sql = @"
CREATE TABLE [CatalTes](
	[Az] smallint NOT NULL,
	[Cod] varchar(5) NOT NULL COLLATE NOCASE,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[Des] varchar(50) NULL COLLATE NOCASE,
	[DaData] datetime NULL,
	[AData] datetime NULL,
CONSTRAINT PK_CatalTes PRIMARY KEY(
	[Az],
	[Cod]
)
)
";

            name = "CatalRig";

            AddDataSchema(new DataSchema(name));
            dataSchemas[name].TableDrop.Sql = "DROP TABLE IF EXISTS CatalRig";
            dataSchemas[name].Table.Sql = @"
CREATE TABLE [CatalRig](
	[Az] smallint NOT NULL,
	[Cod] varchar(5) NOT NULL COLLATE NOCASE,
	[Pag] int NOT NULL,
	[CodArt] varchar(20) NOT NULL COLLATE NOCASE,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[Qta] decimal(18, 6) NULL,
CONSTRAINT PK_CatalRig PRIMARY KEY(
    [Az],
	[Cod],
	[Pag],
	[CodArt]
)
)
";
        }


        /// <summary>
        /// The name is matched against CatalTes ignoring case. Any other name, including an unknown
        /// one, gets the CatalRig columns.
        /// </summary>
        protected DataColumns GetPublishedColumns(string dataSelect)
        {
            if (string.Compare(dataSelect, "CatalTes", true) == 0)
            {
                return GetPublishedColumnsTes(dataSelect);
            }
            return GetPublishedColumnsRig(dataSelect);
        }

        protected DataColumns GetPublishedColumnsTes(string dataSelect)
        {
            // The columns follow the CREATE TABLE order. The third argument is false exactly for
            // the columns declared NOT NULL.
            return new DataColumns(dataSelect).AddColumn("Az", StorageType.Short, false).AddColumn("Cod", StorageType.String, false).AddColumn("Guid", StorageType.Guid, false).AddColumn("StaRec", StorageType.Byte, true).AddColumn("VerRec", StorageType.Int64, true).AddColumn("DataIns", StorageType.Date, true).AddColumn("DataMod", StorageType.Date, true).AddColumn("UidIns", StorageType.String, true).AddColumn("UidMod", StorageType.String, true).AddColumn("Des", StorageType.String, true).AddColumn("DaData", StorageType.Date, true).AddColumn("AData", StorageType.Date, true);
        }

        protected DataColumns GetPublishedColumnsRig(string dataSelect)
        {
            // Qta is declared decimal(18, 6) in the table but is published with
            // StorageType.Double.
            return new DataColumns(dataSelect).AddColumn("Az", StorageType.Short, false).AddColumn("Cod", StorageType.String, false).AddColumn("Pag", StorageType.Int32, false).AddColumn("CodArt", StorageType.String, false).AddColumn("Guid", StorageType.Guid, false).AddColumn("StaRec", StorageType.Byte, true).AddColumn("VerRec", StorageType.Int64, true).AddColumn("DataIns", StorageType.Date, true).AddColumn("DataMod", StorageType.Date, true).AddColumn("UidIns", StorageType.String, true).AddColumn("UidMod", StorageType.String, true).AddColumn("Qta", StorageType.Double, true);
        }

        /// <summary>
        /// Returning null makes AddDataSchema skip trigger creation for both catalog tables.
        /// </summary>
        protected override string[] SqlTriggersSysTrack
        {
            get
            {
                return null;
            }
        }


        /// <summary>
        /// The file is registered as Catals, while its tables are CatalTes and CatalRig.
        /// </summary>
        public Catals(SyncSessionBase session, TableFilesGroup parentGroup) : base(session, parentGroup, "Catals")
        { }

        protected override void InitDataHolder(SyncSessionBase session)
        {
            // The base unit check applies the filters of DataSelects.Values.First() to rows of any
            // other select. The order of these two calls therefore decides whose filters CatalRig
            // rows must also pass.
            this.dataHolder.AddDataSelect(new DataSelectOne("CatalTes") { PublishedColumns = GetPublishedColumns("CatalTes") });
            this.dataHolder.AddDataSelect(new DataSelectOne("CatalRig") { PublishedColumns = GetPublishedColumns("CatalRig") });
        }
    }
}
