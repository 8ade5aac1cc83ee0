/*
 * Defines a base table-file class for syncing SQLite tables. It builds each table's schema, its
 * drop statement and its tracking triggers, registers one DataSelect under the table name, and
 * classifies each changed row against the session's partition. GetPartitionDataStatus unpacks the
 * row's earlier state from its SyncData XML and checks whether the earlier row and the current row
 * each fall in the partition. It turns that pair into Synchronize, Insert, Delete or Skip. The
 * current-row check chains the row's own filters, the first DataSelect's filters and each
 * dependency's filters, and stops at the first failure. Subclasses override the virtual SQL
 * properties and filters.
 */
using System.Collections.Generic;
using System.Linq;

using System.Data;

using LorleTec.Internal.Core.Data;

using LorleTec.Sync.Common;

using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Internal.Core.Extensions;

namespace LorleTec.Sync.One
{
    public abstract class TableFileOne : TableFile
    {
        public TableFileOne(SyncSessionBase session, TableFilesGroup parentGroup, string name) : base(session, parentGroup, name)
        { }

        public TableFileOne(SyncSessionBase session, TableFilesGroup parentGroup, string name, params string[] depends) : base(session, parentGroup, name, depends)
        { }


        /// <summary>
        /// Registers a schema only when a subclass supplies SqlSchema; with the default null, no
        /// table is added at all. The drop SQL is set only when SqlSchemaDrop is non-null.
        /// </summary>
        protected override void InitDataSchemas(SyncSessionBase session)
        {
            if (SqlSchema != null)
            {
                AddDataSchema(new DataSchema(this.name));
                this.dataSchemas[this.name].Table.Sql = this.SqlSchema;
                if (SqlSchemaDrop != null)
                {
                    this.dataSchemas[this.name].TableDrop.Sql = this.SqlSchemaDrop;
                }
            }
        }

        protected override void InitDataHolder(SyncSessionBase session)
        {
            // Registers a single DataSelect named after the table file. With only one select,
            // InUnitsPartitionData adds no extra check.
            this.dataHolder.AddDataSelect(new DataSelectOne(name));
        }


        /// <summary>
        /// Adds the schema keyed by its table name and then attaches one trigger per template. Each
        /// trigger is registered as TrSysTrack plus the table plus a counter starting at 1, so
        /// table Foo gets TrSysTrackFoo1 to TrSysTrackFoo3 from the three default templates. The
        /// SQL inside the templates names them TrSysTrackFooI, U and D.
        /// </summary>
        protected void AddDataSchema(DataSchema ds)
        {
            this.dataSchemas.Add(ds.Table.Name, ds);

            if (this.SqlTriggersSysTrack != null)
            {
                var i = 1;
                foreach (var trigger in this.SqlTriggersSysTrack)
                {
                    // string.Format treats every brace pair in a template as a placeholder, so
                    // templates may contain only {0} as a brace sequence.
                    var sql = string.Format(trigger, ds.Table.Name);
                    var name = string.Format("TrSysTrack{0}{1}", ds.Table.Name, i++);
                    this.dataSchemas[ds.Table.Name].AddTriggers(new DataSQL(name, sql));
                }
            }
        }

        /// <summary>
        /// Truth table: a row in both the earlier and the current partition gives Synchronize, only
        /// in the current one gives Insert, only in the earlier one gives Delete, and in neither
        /// gives Skip. For example, if the earlier az equals session.Az and the current az does
        /// not, the result is Delete.
        /// </summary>
        public override TableFile.FilterPartitionDataResult GetPartitionDataStatus(string dataSelectName, IKeyValuePair dataRow, SyncSessionBase session)
        {
            var oper = dataRow.Field<byte>("SyncOper");
            var data = dataRow.Field<string>("SyncData");
            // Any exception from reading the XML reaches the caller unchanged. A null result
            // counts as inside the earlier partition.
            var previousRowData = this.UnPackPreviousPartitionData(dataSelectName, data);
            var inPreviousPartitionData = this.InPreviousPartitionData(dataSelectName, previousRowData, session);
            var inCurrPartitionData = this.InCurrentPartitionData(dataSelectName, dataRow, session);
            FilterPartitionDataResult result;

            if (inPreviousPartitionData && inCurrPartitionData)
            {
                result = FilterPartitionDataResult.Synchronize;
            }
            else if (!inPreviousPartitionData && inCurrPartitionData)
            {
                result = FilterPartitionDataResult.Insert;
            }
            else if (inPreviousPartitionData && !inCurrPartitionData)
            {
                result = FilterPartitionDataResult.Delete;
            }
            else
            {
                result = FilterPartitionDataResult.Skip;
            }

            return result;
        }

        /// <summary>
        /// A missing earlier row counts as inside the partition. Such a row therefore becomes
        /// Synchronize when the current row passes and Delete when it fails, never Insert.
        /// </summary>
        protected virtual bool InPreviousPartitionData(string dataSelectName, IKeyValuePair dataRow, SyncSessionBase session)
        {
            if (dataRow == null)
            {
                return true;
            }

            return this.InPartitionData(dataSelectName, dataRow, session);
        }

        /// <summary>
        /// The checks run in order and each later one runs only if the earlier one passed. A check
        /// that is skipped stays false, so the result is their AND.
        /// </summary>
        protected virtual bool InCurrentPartitionData(string dataSelectName, IKeyValuePair dataRow, SyncSessionBase session)
        {
            if (dataRow == null)
            {
                return true;
            }

            var inPartition = this.InPartitionData(dataSelectName, dataRow, session);    //filtri base du record della DataSelect
            var inUnitsPartition = false;
            var inDependPartition = false;
            if (inPartition)
            {
                inUnitsPartition = this.InUnitsPartitionData(dataSelectName, dataRow, session);  //filtri della eventuale seconda data-select
                if (inUnitsPartition)
                {
                    inDependPartition = this.InDependenciesPartitionData(dataSelectName, dataRow, session);  //filtri delle dipendenze
                }
            }

            return inPartition && inUnitsPartition && inDependPartition;
        }

        /// <summary> Verifica eventuali filtri di una seconda/ulteriore DataSelect</summary>
        protected virtual bool InUnitsPartitionData(string dataSelectName, IKeyValuePair dataRow, SyncSessionBase session)
        {
            var inPartitionData = true;  //filtri della eventuale seconda data-select

            //solo se ho definito più di una DataSelect
            if (this.DataHolder.DataSelects.Count > 1)
            {
                //verifico filtri della PRIMA DataSelect se diversa da quella corrente (restituisce false se filtri non soddisfatti)
                var dataSelect = this.DataHolder.DataSelects.Values.First();
                // The compare ignores case. When the current select is the first one, its filters
                // were already applied in InCurrentPartitionData, so they are not repeated. The
                // DataRowDependency wrapper lets InPartitionData reach the inner row's az and
                // starec through its last branch.
                if (string.Compare(dataSelect.Name, dataSelectName, true) != 0)
                {
                    inPartitionData = this.InPartitionData(dataSelect.Name, new DataRowDependency(dataRow, dataSelect.Name), session);
                }
            }

            return inPartitionData;
        }

        /// <summary>
        /// Each dependency must be a TableFileOne, or the foreach cast throws. Each one is tested
        /// with its own first DataSelect, and the loop stops at the first one that fails. With no
        /// dependencies the result is true.
        /// </summary>
        protected virtual bool InDependenciesPartitionData(string dataSelectName, IKeyValuePair dataRow, SyncSessionBase session)
        {
            var inPartitionData = true;  //filtri delle dipendenze

            //verifico i filtri per le dipendenze
            foreach (TableFileOne dependencyTable in this.DependenciesTableFile)
            {
                var dependencyDataSelectName = dependencyTable.DataHolder.DataSelects.Values.First().Name;
                inPartitionData = dependencyTable.InPartitionData(dependencyDataSelectName, new DataRowDependency(dataRow, dependencyDataSelectName), session);   //restituisce false se filtri non soddisfatti

                if (!inPartitionData)
                {
                    break;
                }
            }

            return inPartitionData;
        }

        /// <summary> Restituisce true se la partizione specificata (campo AZIENDA) corrisponde a quella corrente e il campo STAREC vale 0 o 5</summary>
        protected virtual bool InPartitionData(string dataSelectName, IKeyValuePair row, SyncSessionBase session)
        {
            var find = true;

            if (row.HasColumn("az"))
            {
                find = row.Field<short>("az") == session.Az;
                if (find && row.HasColumn("starec"))
                {
                    find = row.Field<byte>("starec") == 0 || row.Field<byte>("starec") == 5;
                }
            }
            else if (row.HasColumn("azienda"))
            {
                find = row.Field<short>("azienda") == 0 || row.Field<short>("azienda") == session.Az;
                if (find && row.HasColumn("starec"))
                {
                    find = row.Field<byte>("starec") == 0 || row.Field<byte>("starec") == 5;
                }
            }
            else if (row is DataRowDependency)
            {
                // Reads az from the wrapped row, using the same equality rule as the az branch.
                find = row.As<DataRowDependency>().Row.Field<short>("az") == session.Az;
                if (find && row.As<DataRowDependency>().Row.HasColumn("starec"))
                {
                    find = row.As<DataRowDependency>().Row.Field<byte>("starec") == 0 || row.As<DataRowDependency>().Row.Field<byte>("starec") == 5;
                }
            }
            return find;
        }

        /// <summary> Restituisce la riga dei dati precedenti letta dall'XML</summary>
        protected virtual IKeyValuePair UnPackPreviousPartitionData(string dataSelectName, string data)
        {
            IKeyValuePair result = null;

            // The catch only rethrows, so loading errors propagate to GetPartitionDataStatus with
            // their stack intact.
            try
            {
                result = this.LoadRowFromXml(data, dataSelectName);
            }
            catch
            {
                throw;
            }

            return result;
        }


        /// <summary>
        /// Resolves each name in depends through the session's resolver within the root group. The
        /// names keep their declaration order, and each call builds a new list.
        /// </summary>
        protected override IEnumerable<TableFile> GetDependenciesIterator()
        {
            var deps = new List<TableFile>();

            foreach (var dat in this.depends)
            {
                deps.Add(this.session.PublicationNamesResolver.ResolveTableFile(this.session, dat, this.RootGroup));
            }

            return deps;
        }






        protected virtual string SqlSchema { get { return null; } }

        /// <summary>
        /// The table name is appended unquoted, unlike the bracketed name used in the trigger
        /// templates.
        /// </summary>
        protected virtual string SqlSchemaDrop { get { return ("DROP TABLE IF EXISTS " + this.name); } }

        /// <summary>
        /// Builds the three templates on every call, with {0} standing for the table name. The
        /// insert log leaves PrecVerRec null, and the delete log leaves VerRec null and keeps the
        /// old version. On update, the log gets VerRec plus 1 and the old VerRec, and the row is
        /// written back with the same value. For example, an update that leaves VerRec at 4 logs 5
        /// with PrecVerRec 4 and stores 5. A null VerRec becomes 1.
        /// </summary>
        protected virtual string[] SqlTriggersSysTrack
        {
            get
            {
                // Triggers run only when the company's SYS option BriraRa.Tracking.Enable reads
                // 'true', whatever its case. Oper is 1 for insert, 2 for update, 3 for delete.
                return new string[] { @"
CREATE TRIGGER [TrSysTrack{0}I] 
AFTER INSERT ON [{0}] 
FOR EACH ROW 
WHEN (SELECT lower(Val) FROM Opzioni WHERE Azienda = new.Az AND Fam = 'SYS' AND Nome = 'BriraRa.Tracking.Enable') = 'true'
BEGIN 

    INSERT INTO SysSyncData ([PubId],[Tabella],[GuidRec],[VerRec],[PrecVerRec],[DataIns],[Oper],[Transact],[Data])
    VALUES (new.Az, '{0}', new.Guid, new.VerRec, null, datetime('now'), 1, null, null);

END
",
"\r\nCREATE TRIGGER [TrSysTrack{0}U]\r\nAFTER UPDATE ON [{0}]\r\nFOR EACH ROW \r\nWHEN (SELECT lower(Val) FROM Opzioni WHERE Azienda = new.Az AND Fam = 'SYS' AND Nome = 'BriraRa.Tracking.Enable') = 'true'\r\nBEGIN \r\n\r\n    INSERT INTO SysSyncData ([PubId],[Tabella],[GuidRec],[VerRec],[PrecVerRec],[DataIns],[Oper],[Transact],[Data])\r\n    VALUES (new.Az, '{0}', new.Guid, ifnull(new.VerRec, 0) + 1, old.VerRec, datetime('now'), 2, null, null);\r\n\r\n    UPDATE {0} SET VerRec = ifnull(new.VerRec, 0) + 1 WHERE Guid = new.Guid;\r\n\r\nEND\r\n"
                ,
"\r\nCREATE TRIGGER [TrSysTrack{0}D]\r\nAFTER DELETE ON [{0}]\r\nFOR EACH ROW \r\nWHEN (SELECT lower(Val) FROM Opzioni WHERE Azienda = old.Az AND Fam = 'SYS' AND Nome = 'BriraRa.Tracking.Enable') = 'true'\r\nBEGIN \r\n\r\n    INSERT INTO SysSyncData ([PubId],[Tabella],[GuidRec],[VerRec],[PrecVerRec],[DataIns],[Oper],[Transact],[Data])\r\n    VALUES (old.Az, '{0}', old.Guid, null, old.VerRec, datetime('now'), 3, null, null);\r\n\r\nEND\r\n"
                };
            }
        }
    }
}
