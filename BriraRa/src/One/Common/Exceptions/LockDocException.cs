/*
 * Warning-level exception that only passes its message to WarningException.
 */
using One.Core;

namespace One.Common.Exceptions
{
    public class LockDocException : WarningException
    {
        public LockDocException(string message) : base(message)
        {
        }
    }
}
