using System;
using System.Collections.Generic;
using System.Linq;

using LorleTec.Internal.Core.Data.DatabaseSchema;
using LorleTec.Internal.Core.Data.Virtual;
using System.Data.Common;
using LorleTec.Sync.Common.Commands;
using LorleTec.Core.Data;
using static LorleTec.Sync.Common.DataSelect;

namespace LorleTec.Sync.Common {
    /// <remarks>
    /// Records in masterfile on PUBLISHER's side are identified by means of following criteria:
    /// <list type="bullet">
    /// <item>guid: key must be with "GuidRec" name</item>
    /// <item>oper: key must be with "Oper" name, keys can be with "ID" and "VerRec" names</item>
    /// </list>
    /// This means: (1) publication database contain a table name SysSyncData (see <see cref="SystemColumns.GetInstance()"/>)
    /// with apporpriate keys and indexes (2) publication metadata reports where what masterfile is.
    /// </remarks>
    public abstract class TableFile : IReconcileData {
        /// <summary>
        /// Per-table counters of records sent, received and in conflict.
        /// </summary>
        public class TableStat {
            public int RecordSended { get; set; }
            public int RecordReceived { get; set; }
            public int RecordConficted { get; set; }

            public TableStat() { ;}
        }

		/// <summary>
		/// ReceiveFromAnagraficheOne comes after LoadData and before the reconcile; AfterGetDataToPublish and
		/// SendToAnagraficheOne come after ExtractData, in this order.
		/// </summary>
		public enum ReceivePhase { BeforeLoadData, AfterReconcileData, ReceiveFromAnagraficheOne };
        public enum SendPhase { BeforeExtractData, AfterExtractData, BeforePublish, AfterGetDataToPublish, SendToAnagraficheOne };

        public enum FilterPartitionDataResult { InBoth, InCurrent, InPrevious, None, NotApplicable = InBoth, Synchronize = InBoth, Insert = InCurrent, Delete = InPrevious, Skip = None };

        protected string name;
        protected TableFilesGroup parentGroup;
		protected List<string> depends;
		protected DataHolder dataHolder;
		protected IDictionary<string, DataSchema> dataSchemas;
		protected TableFile.TableStat tableStat;
		protected SyncSessionBase session;
		protected Lazy<IEnumerable<TableFile>> dependenciesTableFile;

		protected abstract IEnumerable<TableFile> GetDependenciesIterator();

		protected abstract void InitDataSchemas(SyncSessionBase session);
		protected abstract void InitDataHolder(SyncSessionBase session);

        /// <summary>
        /// Passes a null array; the main constructor turns it into an empty Depends list.
        /// </summary>
        public TableFile(SyncSessionBase session, TableFilesGroup parentGroup, string name) : this(session, parentGroup, name, null) { ;}
        public TableFile(SyncSessionBase session, TableFilesGroup parentGroup, string name, params string[] depends) {
            this.name = name;
            this.parentGroup = parentGroup;
			this.session = session;

			if(depends == null) {
				this.depends = new List<string>();
			} else {
				this.depends = depends.ToList();
			}

			// Dependencies are resolved on first access, after construction. Lazy caches the
			// returned sequence, not its items, so a deferred iterator runs again on each
			// enumeration.
			dependenciesTableFile = new Lazy<IEnumerable<TableFile>>(() => {
				return GetDependenciesIterator();
			});
			// Schemas, holder and stats exist before Initialize, so the abstract initializers can
			// fill them.
			dataSchemas = new Dictionary<string, DataSchema>();
			dataHolder = new DataHolder();
			tableStat = new TableStat();

			// This is a virtual call from the constructor. Derived InitDataSchemas and
			// InitDataHolder run before the derived constructor body, while its fields are still
			// unset.
			Initialize(session);
        }

		protected virtual void Initialize(SyncSessionBase session) {
			InitDataSchemas(session);
			InitDataHolder(session);
		}

		public TableFilesGroup ParentGroup {
            get { return this.parentGroup; }
		}

		public TableFilesGroup RootGroup {
			get {
				// Climbs at most two levels. For file, group, parent group, root group, this
				// returns the parent group.
				if(parentGroup != null && parentGroup.ParentGroup != null) {
					return parentGroup.ParentGroup;
				} else {
					return parentGroup;
				}
			}
		}

        public string Name {
            get { return this.name; }
        }

		public List<string> Depends {
			get { return this.depends; }
		}

		protected void AddUnitsFilterColumns(string dataSelectName, DataColumns columns) {
			// With more than one data select, the first one's filter columns are added to every
			// other select, and the first gets none. Names compare case-insensitively.
			if(this.DataHolder.DataSelects.Count > 1) {
				DataSelect dataSelect = this.DataHolder.DataSelects.Values.First();

				if(string.Compare(dataSelect.Name, dataSelectName, true) != 0) {
					columns.AddColumns(dataSelect.FilterColumns);
				}
			}
		}

		protected void AddDependenciesFilterColumns(string dataSelectName, DataColumns columns) {
			foreach(var dependentTableFile in this.DependenciesTableFile) {
				// Each dependency must have at least one data select, or First throws
				// InvalidOperationException.
				DataSelect dataSelect = dependentTableFile.DataHolder.DataSelects.Values.First();
				columns.AddColumns(dataSelect.FilterColumns);
			}
		}

		public virtual DataColumns FiltersColumns(string dataSelectName) {
			// Unit filter columns come first, then those of each dependency in dependency order.
			var result = new DataColumns(dataSelectName);
			AddUnitsFilterColumns(dataSelectName, result);
			AddDependenciesFilterColumns(dataSelectName, result);
			
			return result;
		}

		public IEnumerable<TableFile> DependenciesTableFile {
			get { return dependenciesTableFile.Value; }
		}

        public DataHolder DataHolder {
			get { return dataHolder; }
			private set { dataHolder = value; }
        }

		public IDictionary<string, DataSchema> DataSchemas { get { return this.dataSchemas; } }

        public TableStat TableStatistics {
            get { return this.tableStat; }
        }

		/// <summary>
		/// Calcolo se il dato appartiente ad un una partizione
		/// </summary>
		/// <returns>Esito della verifica</returns>
		/// <param name="dataSelectName">Nome della selezione dati</param>
		/// <param name="dataRow">Riga relativa al dato da verificare, formato SDF</param>
		/// <param name="session">Sotto-sessione di sincronizzazione</param>
		public virtual FilterPartitionDataResult GetPartitionDataStatus(string dataSelectName, IKeyValuePair dataRow, SyncSessionBase session) {
            // By default every row counts as belonging to both the current and the previous
            // partition.
            return FilterPartitionDataResult.InBoth;
        }

		/// <summary>
		/// In a parend/child report it allows the <b>catche</b> of parent record when its child
		/// are written into the staging area. This happens before calling <see cref="ReconcileDataSubscriberCommand"/> so
		/// you could also modify <i>dataRow</i> to function as now.
		/// </summary>
		/// <param name="dataSelectName"></param>
		/// <param name="rootDataRow"></param>
		/// <param name="session"></param>
		/// <returns></returns>
		public virtual bool AddReleatedPartitionData(string dataSelectName, IKeyValuePair rootDataRow, SyncSessionBase session) {
            // By default no related parent data is added.
            return false;
        }

		/// <summary>
		/// Cerca di selezionare il comando da eseguire prima dell'invio
		/// </summary>
		/// <returns>Comando da eseguire</returns>
		/// <param name="session">Sotto-sessione di sincronizzazione</param>
		/// <param name="transactionId">Identificativo della transazione</param>
		/// <param name="phase">Fase in cui ci si trova</param>
		public virtual SyncCommandBase SendCommand(SyncSessionBase session, string transactionId, SendPhase phase) {
			// A new no-op command on each call lets the caller chain and dispose it freely.
			return new NopCommand();
		}

		/// <summary>
		/// El método tiene la misma signatura del SendCommand
		/// Esto método se llama antes de conectarse para verificar si es necesario hacer la sicronizacion de inicializacion
		/// El metodo de e overridear para cada grupo y asi controlar las prerequisitas antes de comenzar el proceso de sincronizacion
		/// </summary>
		/// <param name="session">Sotto-sessione di sincronizzazione</param>
		/// <param name="transactionId">Identificativo della transazione</param>
		public virtual bool IsInitRequired(SyncSessionBase session, string transactionId) {
			return false;
		}

		/// <summary>
		/// Cerca di selezionare il comando da eseguire prima dell'invio
		/// </summary>
		/// <returns>Comando da eseguire</returns>
		/// <param name="session">Sotto-sessione di sincronizzazione</param>
		/// <param name="transactionId">Identificativo della transazione</param>
		/// <param name="phase">Fase in cui ci si trova</param>
		public virtual SyncCommandBase ReceiveCommand(SyncSessionBase session, string transactionId, ReceivePhase phase) {
			return new NopCommand();
		}
		
		/// <summary>
		/// Cerca di selezionare il comando da eseguire durante l'importazione
		/// </summary>
		/// <returns>Comando da eseguire</returns>
		/// <param name="session">Sotto-sessione di sincronizzazione</param>
		/// <param name="transactionId">Identificativo della transazione</param>
		public virtual SyncCommandBase ReconcileDataSubscriberCommand(SyncSessionBase session, string transactionId) {
			return new ReconcileDataSubscriberCommand(session, transactionId, this);
        }

		/// <summary>
		/// Cerca di selezionare il comando da eseguire durante l'extraction
		/// </summary>
		/// <returns>Comando da eseguire</returns>
		/// <param name="session">Sotto-sessione di sincronizzazione</param>
		/// <param name="transactionId">Identificativo della transazione</param>
		public virtual SyncCommandBase ReconcileDataPublisherCommand(SyncSessionBase session, string transactionId) {
            SyncCommandBase command = null;

			if(command == null) {
				command = new ReconcileDataPublisherCommand(session, transactionId, this);
			}

			return command;
        }

		public virtual bool ResolveRowConflict(ReconcileDataOperation operation, ReconcileRowContext context, Exception innerException) {
			// Returning false leaves the conflict unresolved.
			return false;
		}

		/// <summary>
		/// Convert an XML data record coming from a message returned by publisher
		/// into an IndexedRowCollection provided with the schema related to some 
		/// specified data selection. XML data record is the net information obtained from
		/// DataSQL running on PUBLISHER.
		/// </summary>
		/// <param name="data">XML record</param>
		/// <param name="dataSelectName">Name of replication query that has produced that <i>data</i> record</param>
		/// <returns>A map from record's columns to values contained into <i>data</i></returns>
		protected virtual IKeyValuePair LoadRowFromXml(string data, string dataSelectName) {
			// Null or empty input yields no row rather than an empty one.
			if(string.IsNullOrEmpty(data)) {
				return null;
			}

			DataRow dataRow = new DataRow(dataSelectName);
			// State 0 reads a tag name, 1 reads its value, and 2 skips the closing tag.
			// "<Cod>A1</Cod><Qta>5</Qta>" gives Cod="A1" and Qta="5". Values stay strings, with no
			// entity or attribute handling, so they must not contain '<' or '>'.
			int state = 0;
			string columnName = "";
			string columnValue = "";

			foreach(char letter in data) {
				switch(letter) {
				case '<':
					if(state == 0) {
						// Text between a closing tag and the next '<' collects in columnName and
						// is dropped here.
						columnName = "";
						columnValue = "";
					} else if(state == 1) {
						state = 2;
					}

					break;
				case '>':
					if(state == 0) {
						state = 1;
					} else if(state == 2) {
						state = 0;

						dataRow.Add(columnName, columnValue);
					}

					break;
				default:
					if(state == 0) {
						columnName += letter.ToString();
					} else if(state == 1) {
						columnValue += letter.ToString();
					}

					break;
				}
			}

			return dataRow;
		}
	}
}
