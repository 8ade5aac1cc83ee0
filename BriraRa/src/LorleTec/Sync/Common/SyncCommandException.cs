/*
 * Base exception for sync command failures; constructors only forward message and inner exception.
 */
using System;

namespace LorleTec.Sync.Common {
	public class SyncCommandException : Exception {
		public SyncCommandException() : base() {}
		public SyncCommandException(string message) : base(message) { }
		public SyncCommandException(string message, Exception innerException) : base(message, innerException) { }
    }
}
