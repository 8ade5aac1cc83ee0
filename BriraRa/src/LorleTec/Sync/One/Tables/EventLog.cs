/*
 * Defines a synchronised event log table keyed by company, code and an identity event number, and
 * limits each partition to its own events. The single data selection built in InitDataHolder keeps
 * rows whose Cod equals the partition id and whose StaRec and SyncDis are null or zero.
 * InPartitionData applies the same three conditions to one in-memory row on top of the base check.
 */
using System;
using System.Data.Common;
using LorleTec.Core;
using LorleTec.Internal.Core;
using LorleTec.Internal.Core.Data;
using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Sync.Common;
using LorleTec.Internal.Core.Extensions;
using StorageType = LorleTec.Internal.Core.Data.DatabaseSchema.StorageType;

namespace LorleTec.Sync.One.Tables
{
    public class EventLog: TableFileOne
    {
        protected override string SqlSchema
        {
            get 
            {
                return @"
CREATE TABLE [EventLog](
	[Az] smallint NOT NULL,
	[Cod] varchar(5) NOT NULL COLLATE NOCASE,
	[NrEvento] int IDENTITY(1,1) NOT NULL,
	[Guid] uniqueidentifier UNIQUE NOT NULL COLLATE NOCASE,
	[StaRec] tinyint NULL,
    [VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[SyncDis] bit NULL,
	[DataOra] datetime NULL,
	[DataOraFine] datetime NULL,
	[Prov] varchar(3) NULL COLLATE NOCASE,
	[Classe] varchar(10) NULL COLLATE NOCASE,
	[Categoria] varchar(20) NULL COLLATE NOCASE,
	[Vers] tinyint NULL,
	[Messaggio] varchar(50) NULL COLLATE NOCASE,
	[Dettaglio] text NULL COLLATE NOCASE,
	[Dati] text NULL COLLATE NOCASE,
CONSTRAINT PK_EventLog PRIMARY KEY(
	[Az],
	[Cod],
	[NrEvento]
)
)
";  
            }
        }
        /// <summary>
        /// Only Cod, NrEvento, Guid and Az are marked non-nullable, matching the NOT NULL columns
        /// of the schema; Az is listed after the audit columns rather than first.
        /// </summary>
        protected DataColumns GetPublishedColumns(string dataSelect)
        {
            DataColumns res = new DataColumns(dataSelect)
                .AddColumn(@"Cod", StorageType.AnsiString, false)
				.AddColumn(@"NrEvento", StorageType.Int64, false)
				.AddColumn(@"Guid", StorageType.Guid, false)
				.AddColumn(@"StaRec", StorageType.Byte, true)
				.AddColumn(@"VerRec", StorageType.Int64, true)
				.AddColumn(@"DataIns", StorageType.DateTime, true)
				.AddColumn(@"DataMod", StorageType.DateTime, true)
				.AddColumn(@"UidIns", StorageType.AnsiString, true)
				.AddColumn(@"UidMod", StorageType.AnsiString, true)
				.AddColumn(@"Az", StorageType.Int16, false)
				.AddColumn(@"SyncDis", StorageType.Boolean, true)
				.AddColumn(@"DataOra", StorageType.DateTime, true)
				.AddColumn(@"DataOraFine", StorageType.DateTime, true)
				.AddColumn(@"Prov", StorageType.AnsiString, true)
				.AddColumn(@"Classe", StorageType.AnsiString, true)
				.AddColumn(@"Categoria", StorageType.AnsiString, true)
				.AddColumn(@"Messaggio", StorageType.AnsiString, true)
				.AddColumn(@"Dettaglio", StorageType.String, true)
				.AddColumn(@"Vers", StorageType.Byte, true)
				.AddColumn(@"Dati", StorageType.String, true)
            ;
            return res;
        }
        protected override string[] SqlTriggersSysTrack
        {
            get { return null; }
        }
        /// <summary>
        /// Unlike DocStor, this table offers only a constructor that takes an explicit parent
        /// group.
        /// </summary>
        public EventLog(SyncSessionBase session, TableFilesGroup parentGroup)
            : base(session, parentGroup, "EventLog")
        {
        }
        protected override void InitDataHolder(SyncSessionBase session)
        {
            DataColumns allColumns = GetPublishedColumns(name);//data_select_table
            // Both flag conditions use coalesce, so a null StaRec or SyncDis counts as 0 and the
            // row stays in.
            dataHolder.AddDataSelect
            (
                new DataSelectOne
                (
                    name, 
                    "<TABLENAME>.Cod = <FILTER_PARTID> and coalesce(<TABLENAME>.StaRec, 0) = 0 and coalesce(<TABLENAME>.SyncDis, 0) = 0"
                )
                {
                    PublishedColumns = allColumns,
					FilterColumns = allColumns.GetColumns(@"Cod", @"StaRec", @"SyncDis"),
                }
            );
        }
        protected override bool/*IN PARTITION TABLE*/InPartitionData(string dataSelectName, IKeyValuePair/*data_row*/ dataRow, SyncSessionBase session)
        {
            // Example: Cod 'ab1' matches partition id 'AB1' because the comparison ignores case.
            // The row is then kept only if StaRec is 0 and SyncDis is false, so a StaRec of 1
            // excludes it.
            return base.InPartitionData(dataSelectName, dataRow, session) && 
                (string.Compare(dataRow.Field<string>(@"Cod"), session.DataPartId, true) == 0
                    && dataRow.Field<byte>(@"StaRec")/*nullable*/ == 0 && !dataRow.Field<bool>(@"SyncDis"));
        }
    }
}
