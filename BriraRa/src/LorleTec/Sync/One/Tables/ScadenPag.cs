/*
 * Describes the ScadenPag table, the columns published for it and which rows reach a subscriber. A
 * row is sent when its CodAge equals the partition id, SyncDis is not set and PagDaCont is 'S'.
 * GetPublishedColumns drops newer columns for subscribers under MobileUploadGroup that report an
 * older schema version. InitDataHolder and InPartitionData state the same three-part filter, one
 * in SQL and one in C#. The data select gets only a where clause, with no custom from clauses.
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
    public class ScadenPag : TableFileOne
    {
        protected override string SqlSchema
        {
            get
            {
                // The key is Az, Anno, CodAge, Nr and Riga. AnaTipo, AnaCod and the Sca* columns
                // are nullable here, while Scaden declares its matching columns NOT NULL.
                return @"
CREATE TABLE [ScadenPag](
	[Az] smallint NOT NULL,
	[Anno] smallint NOT NULL,
	[CodAge] varchar(5) NOT NULL COLLATE NOCASE,
	[Nr] int NOT NULL,
	[Riga] smallint NOT NULL,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[AnaTipo] varchar(1) NULL COLLATE NOCASE,
	[AnaCod] int NULL,
	[CodDest] varchar(10) NULL COLLATE NOCASE,
	[Segno] varchar(1) NULL COLLATE NOCASE,
	[DataPag] datetime NULL,
	[ImpPag] decimal(18, 2) NULL,
	[ImpAbb] decimal(18, 2) NULL,
	[Saldo] varchar(1) NULL COLLATE NOCASE,
	[PagDaCont] varchar(1) NULL COLLATE NOCASE,
	[ScaAnno] smallint NULL,
	[ScaSerie] varchar(2) NULL COLLATE NOCASE,
	[ScaNum] int NULL,
	[ScaRata] smallint NULL,
	[SyncDis] bit NULL,
	[DocRifTipo] varchar(4) NULL,
	[DocRifAnno] smallint NULL,
	[DocRifSerie] varchar(3) NULL,
	[DocRifNr] int NULL,
	[IdTurno] int NULL,
CONSTRAINT PK_ScadenPag PRIMARY KEY(
	[Az],
	[Anno],
	[CodAge],
	[Nr],
	[Riga]
)
)
";
            }
        }

        /// <summary>
        /// The third argument is false exactly for the columns declared NOT NULL in SqlSchema.
        /// ImpPag and ImpAbb are decimal in the schema but are published as Double.
        /// </summary>
        protected DataColumns GetPublishedColumns(string dataSelect)
        {
            var result = new DataColumns(dataSelect)
                .AddColumn("Az", StorageType.Int16, false)
                .AddColumn("Anno", StorageType.Int16, false)
                .AddColumn("CodAge", StorageType.FixedSizeString, false)
                .AddColumn("Nr", StorageType.Int32, false)
                .AddColumn("Riga", StorageType.Int16, false)
                .AddColumn("Guid", StorageType.Guid, false)
                .AddColumn("StaRec", StorageType.Byte, true)
                .AddColumn("VerRec", StorageType.Long, true)
                .AddColumn("DataIns", StorageType.DateTime, true)
                .AddColumn("DataMod", StorageType.DateTime, true)
                .AddColumn("UidIns", StorageType.FixedSizeString, true)
                .AddColumn("UidMod", StorageType.FixedSizeString, true)
                .AddColumn("AnaTipo", StorageType.FixedSizeString, true)
                .AddColumn("AnaCod", StorageType.Int32, true)
                .AddColumn("CodDest", StorageType.FixedSizeString, true)
                .AddColumn("Segno", StorageType.FixedSizeString, true)
                .AddColumn("DataPag", StorageType.DateTime, true)
                .AddColumn("ImpPag", StorageType.Double, true)
                .AddColumn("ImpAbb", StorageType.Double, true)
                .AddColumn("Saldo", StorageType.FixedSizeString, true)
                .AddColumn("PagDaCont", StorageType.FixedSizeString, true)
                .AddColumn("ScaAnno", StorageType.Int16, true)
                .AddColumn("ScaSerie", StorageType.FixedSizeString, true)
                .AddColumn("ScaNum", StorageType.Int32, true)
                .AddColumn("ScaRata", StorageType.Int16, true)
                .AddColumn("SyncDis", StorageType.Bool, true);

            // Outside MobileUploadGroup the DocRif columns are always added. Inside it they are
            // added only when the subscriber reports schema version 13 or later. Example: a mobile
            // subscriber at version 12 gets the list without them.
            if (!(this.RootGroup is MobileUploadGroup) || session.SubscriberSchemaVer >= 13)
            {
                result.AddColumn("DocRifTipo", StorageType.FixedSizeString, true)
                .AddColumn("DocRifAnno", StorageType.Int16, true)
                .AddColumn("DocRifSerie", StorageType.FixedSizeString, true)
                .AddColumn("DocRifNr", StorageType.Int32, true);
            }

            // The same rule with version 23 applies to IdTurno. Example: a mobile subscriber at
            // version 15 gets the DocRif columns but not IdTurno.
            if (!(this.RootGroup is MobileUploadGroup) || session.SubscriberSchemaVer >= 23)
            {
                result.AddColumn("IdTurno", StorageType.Int32, true);
            }

            return result;
        }

        public ScadenPag(SyncSessionBase session, TableFilesGroup parentGroup) : base(session, parentGroup, "ScadenPag")
        {
        }

        protected override void InitDataHolder(SyncSessionBase session)
        {
            // COALESCE counts a NULL SyncDis as 0, so the row is kept. It counts a NULL PagDaCont
            // as 'N', so the row is dropped. Only rows explicitly marked 'S' pass.
            var dataWhereInit = @"" + "<TABLENAME>" + ".CodAge = <FILTER_PARTID> AND COALESCE(" + "<TABLENAME>" + ".SyncDis, 0) = 0 AND COALESCE(" + "<TABLENAME>" + ".PagDaCont, 'N') = 'S'";

            var publishedColumns = GetPublishedColumns("ScadenPag");

            // FilterColumns lists exactly the three columns the where clause tests.
            dataHolder.AddDataSelect(new DataSelectOne(name, dataWhereInit)
            {
                PublishedColumns = publishedColumns,
                FilterColumns = publishedColumns.GetColumns("CodAge", "SyncDis", "PagDaCont")
            });
        }

        protected override bool InPartitionData(string dataSelectName, IKeyValuePair dataRow, SyncSessionBase session)
        {
            // Both Compare calls ignore case, so a PagDaCont of 's' passes just as it would under
            // the NOCASE collation in SQL.
            return base.InPartitionData(dataSelectName, dataRow, session) &&
                (string.Compare(dataRow.Field<string>("CodAge"), session.DataPartId, true) == 0) &&
                (!dataRow.Field<bool>("SyncDis")) &&
                (string.Compare(dataRow.Field<string>("PagDaCont"), "S", true) == 0);
        }
    }
}
