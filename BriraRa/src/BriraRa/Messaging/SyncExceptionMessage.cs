/*
 * Message keyed "sync::exception" that carries an exception. Two instances compare equal whatever
 * exceptions they hold.
 */
using System;

namespace BriraRa.Messaging
{
	public class SyncExceptionMessage : MessageBase
	{
		public SyncExceptionMessage(Exception ex)
		{
			Exception = ex;
		}

		public Exception Exception { get; private set; }

		protected override string SerializeToString()
		{
			return "sync::exception";
		}
	}
}
