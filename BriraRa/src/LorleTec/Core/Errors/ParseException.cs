/*
 * Defines an exception type that carries a message and the exception that caused it.
 */
namespace LorleTec.Core.Errors
{
    using System;

    public class ParseException : System.Exception
    {
        public ParseException(string message, System.Exception ex) : base(message, ex)
        {
        }
    }
}
