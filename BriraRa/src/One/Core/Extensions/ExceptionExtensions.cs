using System;
using System.IO;
using System.Net.Sockets;

namespace One.Core.Extensions
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Looks through the whole chain of inner exceptions for a socket failure of a listed kind
        /// or a timeout.
        /// </summary>
        public static bool IsNetworkException(this Exception ex)
        {
            bool result = false;

            // An IOException only counts if its inner cause does.
            if (ex is IOException)
            {
                if (ex.InnerException != null)
                    result = IsNetworkException(ex.InnerException);
            }
            else if (ex is SocketException)
            {
                // vedi http://support.microsoft.com/en-us/kb/819739/it
                int c = ((SocketException)ex).ErrorCode;
                result = (c == 10061 /* WSAECONNREFUSED, Connection refused */
                     || c == 10054 /* WSAECONNRESET, Connection reset by peer */
                     || c == 10053 /* WSAECONNABORTED, Software caused connection abort */
                     || c == 10065 /* WSAEHOSTUNREACH, No route to host */
                     || c == 10051 /* WSAENETUNREACH, Network is unreachable */
                     || c == 10060 /* WSAETIMEDOUT, Connection timed out */
                     || c == 11001 /* WSAHOST_NOT_FOUND, Host not found */
                   );
            }
            else if (ex is TimeoutException)
                result = true;

            // Exceptions not recognised above still count through their inner cause; after an
            // IOException this checks the same inner exception a second time.
            if (!result && ex.InnerException != null)
                result = IsNetworkException(ex.InnerException);

            return result;
        }
    }
}
