/*
 * Subclasses the System.ComponentModel exception of the same name and only forwards the message
 * and inner-exception constructors.
 */
using System;

namespace One.Core
{
    public class WarningException : System.ComponentModel.WarningException
    {
        public WarningException(string message)
            : base(message)
        { }

        public WarningException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }
}
