/*
 * Base of chained replication commands. Each command keeps its session, transaction id and an
 * optional group or table file. It can link one next command through SetNext. Execute runs the
 * command's own step, then continues down the chain only while every step returns true. Dispose
 * walks the same chain once, and subclasses report progress through RaiseProgressEvent.
 */
using System;

namespace LorleTec.Sync.Common {
	/// <summary>
	/// Base class of replication commands
	/// </summary>
	public abstract class SyncCommandBase : IDisposable {
		protected TableFilesGroup tableFilesGroup;
		protected TableFile tableFile;
		protected SyncSessionBase session;
		protected string transactionId;
		protected SyncCommandBase nextCommand;
		protected bool disposed;

		public event EventHandler<ProgressEventArgs> Progress;

		public SyncCommandBase() : this(null, null, null, null) { }
		public SyncCommandBase(SyncSessionBase session, string transactionId) : this(session, transactionId, null, null) { }
		public SyncCommandBase(SyncSessionBase session, string transactionId, TableFile tableFile) : this(session, transactionId, null, tableFile) { }
		public SyncCommandBase(SyncSessionBase session, string transactionId, TableFilesGroup tableFilesGroup) : this(session, transactionId, tableFilesGroup, null) { }

		protected SyncCommandBase(SyncSessionBase session, string transactionId, TableFilesGroup tableFilesGroup, TableFile tableFile) {
			this.session = session;
			this.transactionId = transactionId;
			this.tableFilesGroup = tableFilesGroup;
			this.tableFile = tableFile;
		}

		/// <summary>
		/// Returns the argument, so a.SetNext(b).SetNext(c) builds a chain a→b→c.
		/// </summary>
		public SyncCommandBase SetNext(SyncCommandBase command) {
			nextCommand = command;
			return nextCommand;
		}

		/// <summary>
		/// A false result stops the chain, so later commands never run; exceptions propagate
		/// unchanged.
		/// </summary>
		public bool Execute() {
			bool result = ExecuteCommand();

			if(result && nextCommand != null) {
				result = nextCommand.Execute();
			}

			return result;
		}

		protected abstract bool ExecuteCommand();

		protected void RaiseProgressEvent(ProgressEventArgs progress) {
			if(Progress != null) {
				Progress(this, progress);
			}
		}

		/// <summary>
		/// Disposes the rest of the chain before this command's own resources; the flag prevents
		/// repeats.
		/// </summary>
		public void Dispose() {
			if(!disposed) {
				disposed = true;

				if(nextCommand != null) {
					nextCommand.Dispose();
				}

				Dispose(true);
			}
		}

		protected virtual void Dispose(bool disposing) { ;}
	}
}
