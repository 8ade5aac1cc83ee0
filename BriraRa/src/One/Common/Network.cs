/*
 * Decides whether a connection string points to a local or remote host. It takes the text before
 * the first colon and uses it as a literal address, or resolves it through DNS, preferring an IPv4
 * result. It then tests the dotted text against loopback, private, link-local and multicast
 * prefixes. Any failure inside the try block yields Unknown.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace One.Common
{
    public class Network
    {
        public static Constants.ConnectionTypes GetConnectionType(string url)
        {
            // Drops a port suffix, so "server:1433" becomes "server". This line runs outside the
            // try block, so a null url throws instead of returning Unknown.
            string ip = url.Split(':')[0];
            byte[] bytes;
            string iptext = "";
            IPAddress addr = null;
            try
            {
                if (!IPAddress.TryParse(ip, out addr))
                {
                    IPHostEntry entry = Dns.GetHostEntry(ip);
                    if (entry != null && entry.AddressList.Length > 0)
                    {
                        foreach (IPAddress tryAddr in entry.AddressList)
                        {
                            if (addr == null ||
                                addr.AddressFamily != AddressFamily.InterNetwork)
                            {
                                addr = tryAddr;
                            }
                            if (addr.AddressFamily == AddressFamily.InterNetwork)
                                break;
                        }

                        bytes = addr.GetAddressBytes();
                        foreach (byte b in bytes)
                        {
                            iptext += b.ToString() + ".";
                        }
                        iptext = iptext.TrimEnd('.');
                    }
                    else
                    {
                        throw new Exception(string.Format("Cannot resolve host address {0}", ip));
                    }
                }
                else
                {
                    iptext = ip;
                }
                // Plain text prefix test: "172." accepts only 172.16 to 172.31 and "224." multicast
                // counts as local.
                if (iptext.StartsWith("192.168.") || iptext.StartsWith("10.") || iptext.StartsWith("127.") || iptext.StartsWith("169.254") || (iptext.StartsWith("172.") && IsPrivate172(iptext)) || iptext.StartsWith("224."))
                {
                    return Constants.ConnectionTypes.Local;
                }
                else
                {
                    return Constants.ConnectionTypes.Remote;
                }
            }
            catch
            {
                // Catches DNS lookup errors and the resolve exception thrown above alike.
                return Constants.ConnectionTypes.Unknown;
            }
        }

        private static bool IsPrivate172(string text)
        {
            string[] parts = text.Split('.');
            int second;
            return parts.Length > 1 && int.TryParse(parts[1], out second) && second >= 16 && second <= 31;
        }
    }
}
