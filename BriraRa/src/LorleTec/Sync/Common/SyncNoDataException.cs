/*
 * SyncCommandException subtype; the parameterless constructor supplies a fixed default message,
 * others forward to the base.
 */
using System;

namespace LorleTec.Sync.Common {
	public class SyncNoDataException : SyncCommandException {
		public SyncNoDataException() : this("Nessun dato") { }
		public SyncNoDataException(string message) : base(message) { }
		public SyncNoDataException(string message, Exception innerException) : base(message, innerException) { }
    }
}
