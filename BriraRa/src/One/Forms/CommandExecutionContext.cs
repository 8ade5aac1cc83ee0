/*
 * Represents one running execution of a Command; disposing it raises Completed, which
 * CommandExtensions uses to take the command out of its running list.
 */
using System;

using LorleTec.Foundations;
using Xamarin.Forms;

namespace One.Forms {
	public class CommandExecutionContext : IDisposable {
		private bool disposed = false;

		public CommandExecutionContext(Command command) {
			this.command = command;
		}

		/// <summary>
		/// Raised from Dispose; CommandExtensions subscribes to it to unregister the command and
		/// refresh its CanExecute state.
		/// </summary>
		public event EventHandler Completed;

		public Command Command {
			get {
				return command;
			}
		}

		private Command command;

		public void Dispose() {
			Dispose(true);
		}

		private void Dispose(bool disposing) {
			// Check to see if Dispose has already been called.
			if (!this.disposed) {
				if (this.Completed != null)
					this.Completed(this, EventArgs.Empty);
			}
		}
	}
}
