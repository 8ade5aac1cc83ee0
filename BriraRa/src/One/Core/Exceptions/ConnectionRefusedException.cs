/*
 * A warning-type exception for a failed connection, carrying an Italian message that tells the
 * user to check the connection settings. The address and port overloads append "(address:port)" to
 * that message, for example "(host:8080)".
 */
using System;

namespace One.Core.Exceptions
{
    public class ConnectionRefusedException : WarningException
    {
        public ConnectionRefusedException()
            : base("Connessione ad Internet assente.\r\n\nControllare o modificare i parametri di connessione")
        {
        }

        /// <summary>
        /// Forwards with no inner exception.
        /// </summary>
        public ConnectionRefusedException(string address, int port)
            : this(address, port, null)
        {

        }

        public ConnectionRefusedException(string address, int port, Exception innerException)
            : base(FormatMessage(address, port), innerException)
        {

        }


        /// <summary>
        /// Builds the same base text as the parameterless constructor, with the endpoint and a full
        /// stop added.
        /// </summary>
        private static string FormatMessage(string address, int port)
        {
            return $"Connessione ad Internet assente.\r\n\nControllare o modificare i parametri di connessione ({address}:{port}).";
        }
    }
}
