/*
 * Carries a progress value for Progress events; the protected constructor starts at zero.
 */
using System;

namespace LorleTec.Sync.Common {
	/// <summary>
	/// Progress changed arguments
	/// </summary>
	public class ProgressEventArgs : EventArgs {
		public double Progress { get; protected set; }

		protected ProgressEventArgs() : this(0) { }

		public ProgressEventArgs(double progress) {
			this.Progress = progress;
		}
	}
}
