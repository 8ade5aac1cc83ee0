/*
 * Warning-level exception for a document that already exists, with a default message.
 */
using One.Core;

namespace BriraRa.Exceptions
{
	public class ExistsDocException : WarningException
	{
		public ExistsDocException() : base("Il documento esiste")
		{
		}

		public ExistsDocException(string message) : base(message)
		{
		}
	}
}
