/*
 * Warning-level exception for a document that does not exist, with a default message.
 */
using One.Core;

namespace BriraRa.Exceptions
{
	public class NotExistsDocException : WarningException
	{
		public NotExistsDocException() : base("Il documento non esiste")
		{
		}

		public NotExistsDocException(string message) : base(message)
		{
		}
	}
}
