/*
 * SyncCommandException subtype; the parameterless constructor supplies a fixed default message,
 * others forward to the base.
 */
using System;

namespace LorleTec.Sync.Common {
	public class SyncNoSuchTableException : SyncCommandException {
		public SyncNoSuchTableException() : this("No such table") { }
		public SyncNoSuchTableException(string message) : base(message) { }
		public SyncNoSuchTableException(string message, Exception innerException) : base(message, innerException) { }
	}
}
