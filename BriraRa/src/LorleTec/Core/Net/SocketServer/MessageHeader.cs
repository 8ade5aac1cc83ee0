using System;

namespace LorleTec.Core.Net.SocketServer
{
    /// <summary>
    /// Header layout for version 'a': three signature bytes, one version byte, then a four-byte
    /// data length, eight bytes in all.
    /// </summary>
    public class MessageHeader
    {
        /// <summary>
        /// Gets the protocol version.
        /// </summary>
        /// <value>The protocol version.</value>
        public char ProtocolVersion
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets the length of the data.
        /// </summary>
        /// <value>The length of the data.</value>
        public int DataLength
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets the length of the header.
        /// </summary>
        /// <value>The length of the header.</value>
        public int HeaderLenght
        {
            get
            {
                // Only 'a' has a known size; any other version, including the '\0' set by the
                // parameterless constructor, throws here.
                switch (ProtocolVersion)
                {
                    case 'a':
                        return 8;
                    default:
                        throw new ArgumentOutOfRangeException(String.Format("Unknown protocol version '{0}'.", ProtocolVersion));
                }
            }
        }

        /// <summary>
        /// Decodes the header.
        /// </summary>
        /// <param name="data">The data contained in the header.</param>
        public void DecodeHeader(byte[] data)
        {
            switch (ProtocolVersion)
            {
                case 'a':
                    // Offset 4 skips the three signature bytes and the version byte, so data must
                    // hold at least eight bytes.
                    DataLength = BitConverter.ToInt32(data, 4);
                    break;

                // An unknown version leaves DataLength as it was.
                default:
                    break;
            }
        }

        public MessageHeader() : this('\0', 0)
        {
        }

        /// <summary>
        /// A length given alone implies protocol version 'a'.
        /// </summary>
        public MessageHeader(int dataLength) : this('a', dataLength)
        {
        }

        public MessageHeader(char protocolVersion) : this(protocolVersion, 0)
        {
        }

        public MessageHeader(char protocolVersion, int dataLength)
        {
            this.ProtocolVersion = protocolVersion;
            this.DataLength = dataLength;
        }
    }
}
