/*
 * Publishes the options table, limited to options of this app that are either global or scoped to
 * the current agent partition. InitDataHolder sets a change query over SysSyncData, a full-row
 * query, and a filter expression over Nome, Ambito and Fam. InPartitionData checks the same three
 * columns in C# for single rows. Both queries accept company 0 as well as the current company, so
 * options stored under company 0 reach every company.
 */
using System;
using System.Linq;


using LorleTec.Internal.Core.Data.DatabaseSchema;
using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Internal.Core.Extensions;

using LorleTec.Sync.Common;
using LorleTec.Sync.One;

namespace LorleTec.Sync.One.Tables
{
    public class Opzioni : TableFileOne
    {
        private const string TABLENAME = "Opzioni";

        #region Schema

        /// <summary>
        /// Unlike the other tables, the key is a single Id column. Guid has no UNIQUE constraint
        /// here, and Azienda is nullable.
        /// </summary>
        protected override string SqlSchema
        {
            get
            {
                return @"                
CREATE TABLE [Opzioni](
	[Id] bigint NOT NULL PRIMARY KEY,
	[Guid] uniqueidentifier NOT NULL,
	[StaRec] tinyint NULL,
	[VerRec] bigint NULL,
	[DataIns] datetime NULL,
	[DataMod] datetime NULL,
	[UidIns] varchar(20) NULL COLLATE NOCASE,
	[UidMod] varchar(20) NULL COLLATE NOCASE,
	[Fam] varchar(3) NULL COLLATE NOCASE,
	[Nome] varchar(200) NULL COLLATE NOCASE,
	[Area] varchar(20) NULL COLLATE NOCASE,
	[Azienda] smallint NULL,
	[Dispositivo] varchar(50) NULL COLLATE NOCASE,
	[Username] varchar(20) NULL COLLATE NOCASE,
	[Ambito] varchar(200) NULL COLLATE NOCASE,
	[Tipo] tinyint NULL,
	[Val] varchar(4000) NULL COLLATE NOCASE
)
";
            }
        }
        #endregion

        #region Triggers
        /// <summary>
        /// Three triggers are defined. The insert trigger logs Oper 1 with the new VerRec. The
        /// update trigger logs Oper 2 with VerRec plus one and the old VerRec as PrecVerRec. The
        /// delete trigger logs Oper 3 with only the old VerRec. The update trigger also writes the
        /// incremented VerRec back to the row, found by Guid: a row at VerRec 4 moves to 5 and its
        /// log entry records 5 over 4, while a null VerRec counts as 0 and becomes 1.
        /// </summary>
        protected override string[] SqlTriggersSysTrack
        {
            get
            {
                // {0} is replaced with the table name. Changes are logged only when the company's
                // SYS option BriraRa.Tracking.Enable is 'true' (any case), and never for Fam
                // 'sys', so editing the switch itself is not tracked.
                return new string[]
                {
                    @"
CREATE TRIGGER [TrSysSync{0}I] 
AFTER INSERT ON [{0}] 
FOR EACH ROW 
WHEN lower(coalesce(new.Fam, '')) <> 'sys' and 
    (SELECT lower(Val) FROM Opzioni WHERE Azienda = new.Azienda AND Fam = 'SYS' AND Nome = 'BriraRa.Tracking.Enable') = 'true'
BEGIN 

    INSERT INTO SysSyncData ([PubId],[Tabella],[GuidRec],[VerRec],[PrecVerRec],[DataIns],[Oper],[Transact],[Data])
    VALUES (new.Azienda, '{0}', new.Guid, new.VerRec, null, datetime('now'), 1, null, null);

END
"
                    ,

                    @"
CREATE TRIGGER [TrSysSync{0}U]
AFTER UPDATE ON [{0}]
FOR EACH ROW 
WHEN lower(coalesce(new.Fam, '')) <> 'sys' and
    (SELECT lower(Val) FROM Opzioni WHERE Azienda = new.Azienda AND Fam = 'SYS' AND Nome = 'BriraRa.Tracking.Enable') = 'true'
BEGIN 

    INSERT INTO SysSyncData ([PubId],[Tabella],[GuidRec],[VerRec],[PrecVerRec],[DataIns],[Oper],[Transact],[Data])
    VALUES (new.Azienda, '{0}', new.Guid, ifnull(new.VerRec, 0) + 1, old.VerRec, datetime('now'), 2, null, null);
    
    UPDATE {0} SET VerRec = ifnull(new.VerRec, 0) + 1 WHERE Guid = new.Guid;

END
"
                    ,

                    @"
CREATE TRIGGER [TrSysSync{0}D]
AFTER DELETE ON [{0}]
FOR EACH ROW 
WHEN lower(coalesce(old.Fam, '')) <> 'sys' and
    (SELECT lower(Val) FROM Opzioni WHERE Azienda = old.Azienda AND Fam = 'SYS' AND Nome = 'BriraRa.Tracking.Enable') = 'true'
BEGIN 

    INSERT INTO SysSyncData ([PubId],[Tabella],[GuidRec],[VerRec],[PrecVerRec],[DataIns],[Oper],[Transact],[Data])
    VALUES (old.Azienda, '{0}', old.Guid, null, old.VerRec, datetime('now'), 3, null, null);

END
"
                    
                };
            }
        }
        #endregion

        /// <summary>
        /// Column order and nullability follow the CREATE TABLE text; only Id and Guid are
        /// required.
        /// </summary>
        protected DataColumns GetPublishedColumns(string dataSelect)
        {
            DataColumns columns = new DataColumns(dataSelect);

            columns.AddColumn("Id", StorageType.Int64, false)
                .AddColumn("Guid", StorageType.Guid, false)
                .AddColumn("StaRec", StorageType.Byte, true)
                .AddColumn("VerRec", StorageType.Int64, true)
                .AddColumn("DataIns", StorageType.DateTime, true)
                .AddColumn("DataMod", StorageType.DateTime, true)
                .AddColumn("UidIns", StorageType.Str, true)
                .AddColumn("UidMod", StorageType.Str, true)
                .AddColumn("Fam", StorageType.Str, true)
                .AddColumn("Nome", StorageType.Str, true)
                .AddColumn("Area", StorageType.Str, true)
                .AddColumn("Azienda", StorageType.Int16, true)
                .AddColumn("Dispositivo", StorageType.Str, true)
                .AddColumn("Username", StorageType.Str, true)
                .AddColumn("Ambito", StorageType.Str, true)
                .AddColumn("Tipo", StorageType.Byte, true)
                .AddColumn("Val", StorageType.Str, true);

            return columns;
        }

        public Opzioni(SyncSessionBase session, TableFilesGroup parentGroup)
            : base(session, parentGroup, TABLENAME)
        { }

        protected override void InitDataHolder(SyncSessionBase session)
        {
            // Only options of family One, empty or null, named BriraRa.*, and either global or
            // scoped to this agent. The <tbagenti.cod> tag wraps the partition id, e.g.
            // "<tbagenti.cod>42</tbagenti.cod>".
            string pubFilterExpression = "(<TABLENAME>.Fam is null OR <TABLENAME>.Fam = '' OR <TABLENAME>.Fam = 'One')"
                                         + " and <TABLENAME>.Nome like 'BriraRa.%' and (<TABLENAME>.Ambito = '<tbagenti.cod><PARTID></tbagenti.cod>'"
                                         + " OR <TABLENAME>.Ambito = '' OR <TABLENAME>.Ambito IS NULL)";

            // Change query: it selects SysSyncData entries for this table from the current company
            // or company 0, with Id in the (previous, max] range, in Id order. The left join keeps
            // entries whose option row no longer exists.
            var join = "from SysSyncData left join <TABLENAME> on SysSyncData.PubId = <TABLENAME>.Azienda and SysSyncData.GuidRec = <TABLENAME>.Guid where (SysSyncData.PubId = <FILTER_PUBID> or SysSyncData.PubId = 0) and SysSyncData.Tabella = '<TABLENAME>' and SysSyncData.Id > <FILTER_PRECSYNCDATAID> and SysSyncData.Id <= <FILTER_MAXSYNCDATAID> order by SysSyncData.id";
            // Full query: it takes rows of the current company or of company 0. The Nome, Ambito
            // and Fam rules come from pubFilterExpression, not from this text.
            var joinAllRows = "from <TABLENAME> where (<TABLENAME>.Azienda = <FILTER_PUBID> or <TABLENAME>.Azienda = 0)";

            DataColumns columns = GetPublishedColumns(TABLENAME);
            // FilterColumns lists the three columns that pubFilterExpression and InPartitionData
            // read.
            dataHolder.AddDataSelect(new DataSelectOne(name, join, joinAllRows, pubFilterExpression) { PublishedColumns = columns, FilterColumns = columns.GetColumns("Nome", "Ambito", "Fam") });
        }

        protected override bool InPartitionData(string dataSelectName, IKeyValuePair dataRow, SyncSessionBase session)
        {
            string optionName = dataRow.Field<string>("Nome");
            string ambito = dataRow.Field<string>("Ambito");
            // For partition 7 this gives "<tbagenti.cod>7</tbagenti.cod>", the value an
            // agent-scoped Ambito must hold.
            string partecipazioneTbAgentiCod = string.Format("<tbagenti.cod>{0}</tbagenti.cod>", session.DataPartId);

            bool inPartition = base.InPartitionData(dataSelectName, dataRow, session);

            if (inPartition)
            {
                // Fam must be null, empty or "One" in any case.
                if (string.IsNullOrEmpty(dataRow.Field<string>("Fam")) || string.Compare(dataRow.Field<string>("Fam"), "One", true) == 0)
                {
                    // The "BriraRa." prefix is matched ignoring case, mirroring the SQL like
                    // 'BriraRa.%'.
                    if (optionName.StartsWith("BriraRa.", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // An empty or null Ambito makes the option global; otherwise it must equal
                        // this partition's tag, ignoring case. A row that fails any earlier test
                        // falls through to false.
                        return string.IsNullOrEmpty(ambito) || string.Compare(ambito, partecipazioneTbAgentiCod, true) == 0;
                    }
                }
            }

            return false;
        }
    }
}
