/*
 * A plain exception that only carries a message; there is no parameterless or inner-exception
 * constructor.
 */
using System;

namespace One.Core.Exceptions
{
	public class DataDefinitionException : Exception
	{
        public DataDefinitionException(string message) : base(message) { }
	}
}
