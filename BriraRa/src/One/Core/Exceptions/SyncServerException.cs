/*
 * An exception that keeps a second text, ServerMessage, next to its own message.
 */
using System;

namespace One.Core.Exceptions
{
    public class SyncServerException : Exception
    {
        public string ServerMessage { get; private set; }

        public SyncServerException(string message, string serverMessage) 
            : base(message)
        {
            this.ServerMessage = serverMessage;
        }

        public SyncServerException(string message, string serverMessage, Exception innerException)
            : base(message, innerException)
        {
            this.ServerMessage = serverMessage;
        }

        public override string ToString()
        {
            // Writes the message, then the server text under an Italian heading, then
            // base.ToString(), which repeats the message together with the type and stack trace.
            return this.Message + "\r\nMessaggio Server:\r\n" + this.ServerMessage + "\r\n\r\nUlteriori dettagli:\r\n" + base.ToString();
        }
    }
}
