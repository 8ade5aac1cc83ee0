/*
 * An exception with the three usual constructors, each passing straight to Exception. It adds no
 * data, so catch sites tell it apart only by its type.
 */
using System;

namespace One.Core.Exceptions
{
    public class InvalidCommandSyntaxException : Exception
    {
        public InvalidCommandSyntaxException()
            : base()
        {
        }

        public InvalidCommandSyntaxException(string message)
            : base(message)
        {
        }

        public InvalidCommandSyntaxException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
