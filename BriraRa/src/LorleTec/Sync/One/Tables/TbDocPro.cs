/*
 * Registers the TbDocPro table with the sync framework: its subscriber CREATE TABLE text, a
 * published column list with one version-gated column, and a data select that partitions rows by
 * CodClsDocPro. The select's SQL condition contains placeholder tags that are resolved per
 * session. InPartitionData resolves the same tag to test a single row in memory. A row is shared
 * when its CodClsDocPro matches the tag value or is empty.
 */
#region Using directives
using System;
using System.Data.Common;
using System.Data.SqlClient;

using LorleTec.Sync.Common;
using LorleTec.Internal.Core.Data;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using LorleTec.Internal.Core.Extensions;
#endregion

namespace LorleTec.Sync.One.Tables
{
    public class TbDocPro: TableFileOne
    {
        protected override string SqlSchema
        {
            get
            {
                return @"
CREATE TABLE [TbDocPro](
	[Az] smallint NOT NULL,
	[Cod] varchar(5) NOT NULL COLLATE NOCASE,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[DocTipo] char(2) NULL COLLATE NOCASE,
	[Des] varchar(50) NULL COLLATE NOCASE,
	[CodCau] varchar(5) NULL COLLATE NOCASE,
	[CodMag] int NULL,
	[CodMagContr] int NULL,
	[CodExt] varchar(5) NULL COLLATE NOCASE,
	[AnaTipo] varchar(1) NULL COLLATE NOCASE,
	[AnaCod] int NULL,
	[CodCauTra] varchar(5) NULL COLLATE NOCASE,
	[CodClsDocPro] varchar(5) NULL COLLATE NOCASE,
	[CodPag] varchar(5) NULL COLLATE NOCASE,
	[StamPrz] bit NULL,
	[StamTot] bit NULL,
	[StamSitCF] bit NULL,
    [CodCol] varchar(5) NULL COLLATE NOCASE,
    [DocSerie] varchar(255) NULL COLLATE NOCASE,
CONSTRAINT PK_TbDocPro PRIMARY KEY(
	[Az],
	[Cod]
)
)
";
            }

        }

        protected DataColumns GetPublishedColumns (string dataSelect)
        {
            DataColumns s= new DataColumns(dataSelect)
        	.AddColumn("Az", StorageType.Short, false)
            .AddColumn("Cod", StorageType.String, false)
            .AddColumn("Guid", StorageType.Guid, false)
            .AddColumn("StaRec", StorageType.Byte, true)
            .AddColumn("VerRec", StorageType.Long, true)
            .AddColumn("DataIns", StorageType.DateTime, true)
            .AddColumn("DataMod", StorageType.DateTime, true)
            .AddColumn("UidIns", StorageType.String, true)
            .AddColumn("UidMod", StorageType.String, true)
            .AddColumn("DocTipo", StorageType.String, true)
            .AddColumn("Des", StorageType.String, true)
            .AddColumn("CodCau", StorageType.String, true)
            .AddColumn("CodMag", StorageType.Integer, true)
            .AddColumn("CodMagContr", StorageType.Integer, true)
            .AddColumn("CodExt", StorageType.String, true)
            .AddColumn("AnaTipo", StorageType.String, true)
            .AddColumn("AnaCod", StorageType.Integer, true)
            .AddColumn("CodCauTra", StorageType.String, true)
            .AddColumn("CodClsDocPro", StorageType.String, true)
            .AddColumn("CodPag", StorageType.String, true)
            .AddColumn("StamPrz", StorageType.Bool, true)
            .AddColumn("StamTot", StorageType.Bool, true)
            .AddColumn("StamSitCF", StorageType.Bool, true)
            .AddColumn("CodCol", StorageType.String, true);

            // DocSerie is left out only for a MobileUploadGroup root whose SubscriberSchemaVer is
            // below 21. Version 20 omits it and version 21 includes it.
            if ((!(RootGroup is Groups.MobileUploadGroup)) || (session.SubscriberSchemaVer >= 21)) 
                s.AddColumn("DocSerie", StorageType.Text, true);

            return s;
        }

        protected override string[] SqlTriggersSysTrack
        {
            get
            {
 
                return null;
            }
        }


        public TbDocPro(SyncSessionBase session, TableFilesGroup parentGroup) : 
                base (session, parentGroup, "TbDocPro")
        {
        }

        protected override void InitDataHolder(SyncSessionBase session)
        {
            // <TABLENAME> and <TBAGENTI_PARTID> are tags replaced before the query runs. coalesce
            // makes a null CodClsDocPro count as empty, so unclassified rows pass the condition
            // whatever the tag's value.
            string sqlWhere= @"(<TBAGENTI_PARTID>.CodClsDocPro = <TABLENAME>.CodClsDocPro or coalesce(<TABLENAME>.CodClsDocPro, '') = '')";

            DataColumns s = GetPublishedColumns("TbDocPro");
            dataHolder.AddDataSelect(new DataSelectOne(name, sqlWhere)
            {
                PublishedColumns = s, 
                FilterColumns = s.GetColumns("CodClsDocPro")
            });
        }

        protected override bool InPartitionData(string dataSelectName, LorleTec.Internal.Core.Data.Virtual.IKeyValuePair dataRow, SyncSessionBase session)
        {

            // The tag resolves to its SQL form, which the comparison below expects to be a quoted
            // literal.
            string codClsDocPro= DataHolder.DataSelects[dataSelectName].RetrieveCustomTagsSqlValue("<TBAGENTI_PARTID>.CodClsDocPro", session);

            string docProCodClsDocPro= dataRow.Field<string>("CodClsDocPro");
            
            // The row value is wrapped in single quotes to match that literal form and compared
            // ignoring case, so a tag value of 'AB' matches a row code of ab. A null code
            // concatenates to '' for the comparison. An empty code is accepted by the second test.
            return (base.InPartitionData(dataSelectName, dataRow, session) && 
                    (string.Compare(codClsDocPro, "'" + docProCodClsDocPro + "'", true) == 0 || docProCodClsDocPro == ""));
        }
    }
}
