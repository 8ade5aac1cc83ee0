/*
 * Defines the local TbAgentiRel table of CodPadre/CodFiglio pairs per company and limits
 * synchronized rows to those involving the session's data partition. The SQL condition in
 * InitDataHolder and the check in InPartitionData express the same rule: a row belongs when either
 * code equals the partition id. In the SQL, the <FILTER_PARTID> token takes the place where
 * InPartitionData uses session.DataPartId.
 */
using LorleTec.Sync.Common;

using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Internal.Core;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using LorleTec.Internal.Core.Extensions;
using System;

namespace LorleTec.Sync.One.Tables
{
    public class TbAgentiRel : TableFileOne
    {
        protected override string SqlSchema
        {
            // The key is Az plus the pair, so a given CodPadre/CodFiglio pair can appear once for
            // each Az value.
            get { return @"
CREATE TABLE [TbAgentiRel](
	[Az] smallint NOT NULL,
	[CodPadre] varchar(5) NOT NULL COLLATE NOCASE,
	[CodFiglio] varchar(5) NOT NULL COLLATE NOCASE,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
CONSTRAINT PK_TbAgentiRel PRIMARY KEY(
	[Az],
	[CodPadre],
	[CodFiglio]
)
)
"; }
        }

        protected DataColumns GetPublishedColumns(string dataSelect)
        {
            // Same ten columns, in the same order, as SqlSchema. Only the key columns and Guid are
            // non-nullable.
            return new DataColumns(dataSelect)
                .AddColumn("Az", StorageType.Short, false)
                .AddColumn("CodPadre", StorageType.Text, false)
                .AddColumn("CodFiglio", StorageType.Text, false)
                .AddColumn("Guid", StorageType.Guid, false)
                .AddColumn("StaRec", StorageType.Byte, true)
                .AddColumn("VerRec", StorageType.Long, true)
                .AddColumn("DataIns", StorageType.Date, true)
                .AddColumn("DataMod", StorageType.Date, true)
                .AddColumn("UidIns", StorageType.Text, true)
                .AddColumn("UidMod", StorageType.Text, true);
        }

        protected override string[] SqlTriggersSysTrack { get { return null; } }

        public TbAgentiRel(SyncSessionBase session, TableFilesGroup parentGroup)
            : base(session, parentGroup, @"TbAgentiRel")
        {
        }

        protected override void InitDataHolder(SyncSessionBase session)
        {
            // Matching on either column means a partition receives both the rows where it is the
            // parent and the rows where it is the child.
            string condition = "(<TABLENAME>.CodPadre = <FILTER_PARTID> OR <TABLENAME>.CodFiglio = <FILTER_PARTID>)";

            DataColumns columns = GetPublishedColumns("TbAgentiRel");

            this.dataHolder.AddDataSelect(new DataSelectOne(name, condition) 
            { 
                PublishedColumns = columns,
                FilterColumns = columns.GetColumns("CodPadre")
            });
        }

        protected override bool InPartitionData(string dataSelectName, IKeyValuePair dataRow, SyncSessionBase session)
        {
            // The ignoreCase argument makes the comparison case-insensitive, in line with COLLATE
            // NOCASE on both columns. For a partition id "A1", a row with CodFiglio "a1" is
            // accepted.
            return
                base.InPartitionData(dataSelectName, dataRow, session) &&
                (string.Compare(dataRow.Field<string>("CodPadre"), session.DataPartId, true) == 0 || string.Compare(dataRow.Field<string>("CodFiglio"), session.DataPartId, true) == 0);
        }

    }
}
