using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.IO;

namespace LorleTec.Core.Net.SocketServer
{
    /// <summary>
    /// Base for both ends of the link: writes and reads the eight-byte header and checks or
    /// configures the underlying socket.
    /// </summary>
    public abstract class MessageNetwork
    {
        /// <summary>
        /// The message signature
        /// </summary>
        public static readonly byte[] MessageSignature = { (byte)'V', (byte)'O', (byte)'M', 255 };

        private const int BytesPerLong = 4; // 32 / 8
        private const int BitsPerByte = 8;

        /// <summary>
        /// Sends the protocol header.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="header">The header.</param>
        /// Sets the header with the message signature based protocol version
        protected virtual void SendProtocolHeader(BinaryWriter writer, MessageHeader header)
        {
            // Only the first three signature bytes are written; the version byte takes the place
            // of the 255.
            writer.Write(MessageSignature, 0, MessageSignature.Length - 1);
            writer.Write((byte)header.ProtocolVersion);
            // BinaryWriter writes the int as four little-endian bytes, so the header ends after
            // eight bytes.
            writer.Write(header.DataLength);
        }

        /// <summary>
        /// Decodes the header.
        /// </summary>
        /// <param name="rawHeader">The buffer.</param>
        /// <param name="rawHeaderLength">The number of valid bytes in the buffer.</param>
        /// <param name="header">The header.</param>
        /// <returns>True if the provided buffer contains a valid signature, otherwise False</returns>
        /// Checks the provided buffer for a valid signature and protocol version, and returns a valid
        /// MessageHeader instance.
        protected internal virtual bool DecodeHeader(byte[] rawHeader, long rawHeaderLength, out MessageHeader header)
        {
            bool success = false;
            header = null;

            // Must have enough bytes for the signature...
            if (rawHeaderLength >= MessageSignature.Length)
            {
                success = true;

                for (int i = 0; i < MessageSignature.Length; i++)
                {
                    if ((MessageSignature[i] != 255) && rawHeader[i] != MessageSignature[i])
                    {
                        success = false;
                        break;
                    }
                }

                if (success)
                {
                    // The version comes from the slot byte; DataLength stays 0 until
                    // MessageHeader.DecodeHeader runs on the full header.
                    header = new MessageHeader((char)rawHeader[MessageSignature.Length - 1]);
                }
            }
            return success;
        }

        /// <summary>
        /// Sends one framed message: the header, then the data.
        /// </summary>
        protected void SendMessage(Stream network, byte[] data)
        {
            var writer = new BinaryWriter(network);
            SendProtocolHeader(writer, new MessageHeader(data.Length));
            writer.Write(data);
            writer.Flush();
        }

        /// <summary>
        /// Reads one framed message and returns its data; IOException when the header is not valid or the
        /// connection closes before the message ends. Progress, when given, gets the data's length and the
        /// bytes of it read so far.
        /// </summary>
        protected byte[] ReadMessage(Stream network, Action<long, long> progress)
        {
            var rawHeader = new byte[8];
            ReadFully(network, rawHeader, rawHeader.Length, null);
            MessageHeader header;
            if (!DecodeHeader(rawHeader, rawHeader.Length, out header))
                throw new IOException("Intestazione del messaggio non valida");
            header.DecodeHeader(rawHeader);
            var data = new byte[header.DataLength];
            ReadFully(network, data, data.Length, received => progress?.Invoke(data.Length, received));
            return data;
        }

        private static void ReadFully(Stream network, byte[] buffer, int length, Action<long> progress)
        {
            int offset = 0;
            while (offset < length)
            {
                int read = network.Read(buffer, offset, System.Math.Min(length - offset, 65536));
                if (read == 0)
                    throw new IOException("Connessione chiusa dal server", new SocketException((int)SocketError.ConnectionReset));
                offset += read;
                progress?.Invoke(offset);
            }
        }

        /// <summary>
        /// Determines whether the Socket is connected.
        /// </summary>
        /// <param name="socket">The socket to check </param>
        /// <returns>True if the socket is connected to a remote resource, otherwise False</returns>
        /// This is a better method than is natively supported in the framework.
        protected bool IsSocketConnected(Socket socket)
        {
            try
            {
                // A socket that polls readable within 1 microsecond yet has no bytes available has
                // been closed by the peer; Connected alone reflects only the last operation.
                if (socket == null || !socket.Connected || (socket.Poll(1, SelectMode.SelectRead) && socket.Available == 0))
                {
                    return false;
                }
                return true;
            }
            catch (SocketException)
            {
                // A failed or disposed socket counts as disconnected instead of throwing to the
                // caller.
                return false;
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }

        /// <summary>
        /// Sets the KeepAlive on the Socket...
        /// </summary>
        /// <param name="socket">The socket to configure</param>
        /// <param name="time">When to start checking for connectivity.</param>
        /// <param name="interval">How often to check for connectivity.</param>
        /// <returns>True if keepalive is set, False otherwise.</returns>
        /// Sets up the TCP keepalive settings on the socket.  Default unix + windows values are 2 hours and 75 seconds.
        /// Typically, passing a zeroed value to the call will disable the keepalive.
        internal static bool SetKeepAlive(Socket socket, ulong time, ulong interval)
        {
            try
            {
                //Turn keepalive on
                ulong[] keepAliveSettings = new ulong[] { time == 0 || interval == 0 ? 0ul : 1ul, time, interval };
                byte[] buffer = new byte[BytesPerLong * 3];

                int i;
                
                // dodgy way of doing this, but gets the intended result.
                for (i = 0; i < keepAliveSettings.Length; i++)
                {
                    // Each value is stored little-endian and only its low 32 bits are kept; for
                    // example 5000 (0x1388) becomes 88 13 00 00.
                    buffer[(i * BytesPerLong) + 3] = (byte)((keepAliveSettings[i] >> ((BitsPerByte * 3))) & 0xff);
                    buffer[(i * BytesPerLong) + 2] = (byte)((keepAliveSettings[i] >> ((BitsPerByte * 2))) & 0xff);
                    buffer[(i * BytesPerLong) + 1] = (byte)((keepAliveSettings[i] >> ((BitsPerByte * 1))) & 0xff);
                    buffer[(i * BytesPerLong)] = (byte)((keepAliveSettings[i]) & 0xff);
                }

                byte[] result = BitConverter.GetBytes(0);

                // Keep-alive is enabled before the timings are applied; a SocketException at
                // either step returns false.
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                socket.IOControl(IOControlCode.KeepAliveValues, buffer, result);
            }
            catch (SocketException)
            {
                //catch anything namely SocketError.NotSupported
                return false;
            }

            return true;
        }
    }
}
