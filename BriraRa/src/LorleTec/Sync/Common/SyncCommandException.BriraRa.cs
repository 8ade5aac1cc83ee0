/*
 * Defines an exception for sync command failures that adds nothing beyond the standard message and
 * inner-exception constructors.
 */
using System;

namespace LorleTec.Sync.Common
{
    public class SyncCommandException : Exception
    {
        public SyncCommandException() : base() { }
        public SyncCommandException(string message) : base(message) { }
        public SyncCommandException(string message, Exception innerException) : base(message, innerException) { }
    }
}
