/*
 * Defines the Azioni table for sync: its local CREATE TABLE, the columns it publishes and the rule
 * that assigns rows to a partition by agent code. InitDataHolder registers one data select whose
 * where clause ties CodAge to the partition id. InPartitionData applies the same rule row by row
 * in code, on top of the base check. No tracking triggers are supplied.
 */
using LorleTec.Internal.Core.Data;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Sync.Common;
using System;
using LorleTec.Internal.Core.Extensions;

namespace LorleTec.Sync.One.Tables
{
    /// <summary>
    /// Commands sent to agents' devices, keyed by company and Guid; Prio and Param go with each
    /// command.
    /// </summary>
    public class Azioni : TableFileOne
    {
        /// <summary>
        /// The primary key is (Az, Guid), and Guid is also unique on its own. Param is the only
        /// text column, and it is published below as a variable-length string.
        /// </summary>
        protected override string SqlSchema
        {
            get
            {
                return @"
CREATE TABLE [Azioni](
	[Az] smallint NOT NULL,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[CodAge] varchar(5) NULL COLLATE NOCASE,
	[Prio] tinyint NULL,
	[Com] varchar(10) NULL COLLATE NOCASE,
	[Param] text NULL COLLATE NOCASE,
CONSTRAINT PK_Azioni PRIMARY KEY(
	[Az],
	[Guid]
)
)
";
            }
        }

        /// <summary>
        /// Column order and nullability follow the CREATE TABLE above. Az and Guid are the only
        /// non-nullable columns.
        /// </summary>
        protected DataColumns GetPublishedColumns(string dataSelect)
        {
            return new DataColumns(dataSelect)
                    .AddColumn("Az", StorageType.integer2, false)
                    .AddColumn("Guid", StorageType.uniqueIdentifier, false)
                    .AddColumn("StaRec", StorageType.integer1, true)
                    .AddColumn("VerRec", StorageType.integer8, true)
                    .AddColumn("DataIns", StorageType.date, true)
                    .AddColumn("DataMod", StorageType.date, true)
                    .AddColumn("UidIns", StorageType.unicodeFixedLengthString, true)
                    .AddColumn("UidMod", StorageType.unicodeFixedLengthString, true)
                    .AddColumn("CodAge", StorageType.unicodeFixedLengthString, true)
                    .AddColumn("Prio", StorageType.integer1, true)
                    .AddColumn("Com", StorageType.unicodeFixedLengthString, true)
                    .AddColumn("Param", StorageType.unicodeVarLengthString, true)

              ;
        }

        /// <summary>
        /// Returning null means this table supplies no system-tracking trigger SQL.
        /// </summary>
        protected override string[] SqlTriggersSysTrack
        {
            get { return null; }
        }

        /// <summary>
        /// No dependencies: the filter uses only this table's agent code.
        /// </summary>
        public Azioni(SyncSessionBase session, TableFilesGroup parentGroup)
                : base(session, parentGroup, "Azioni")
        {
        }

        protected override void InitDataHolder(SyncSessionBase session)
        {
            // Filtro per informazioni sulla tabella
            string whereInit = "<TABLENAME>.CodAge = <FILTER_PARTID>";

            DataColumns publishedColumns = GetPublishedColumns("Azioni");
            // Only the where clause is passed, with no incremental or initial join queries,
            // because the filter needs no other table. FilterColumns marks CodAge as the column
            // the partition rule reads.
            this.dataHolder.AddDataSelect(new DataSelectOne(name, whereInit)
            {
                PublishedColumns = publishedColumns,
                FilterColumns = publishedColumns.GetColumns("CodAge"),
            });
        }

        /// <summary>
        /// Case-insensitive match of CodAge with the partition id; a null CodAge never matches a
        /// non-empty id.
        /// </summary>
        protected override bool InPartitionData(string dataSelectName, IKeyValuePair dataRow, SyncSessionBase session)
        {
            // The true argument makes the comparison ignore case. For example, CodAge "ag01"
            // against DataPartId "AG01" returns 0, so the row belongs to the partition.
            return base.InPartitionData(dataSelectName, dataRow, session) && string.Compare(dataRow.Field<string>("CodAge"), session.DataPartId, true) == 0;
        }
    }
}
