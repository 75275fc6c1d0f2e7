using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Globalization;

namespace NotionLiteBaseUtil
{
    /// <summary>
    /// Parses a discovery reply: a tag byte followed by a fixed-length field or a line ending in CR
    /// LF.
    /// </summary>
    internal class DiscoveryMessage
    {
        public bool IsTruncated
        {
            get;
            set;
        }

        public string MacAddress
        {
            get;
            set;
        }

        public string HostName
        {
            get;
            set;
        }

        public string SerialNumber
        {
            get;
            set;
        }

        public string IPv4
        {
            get;
            set;
        }

        public IPAddress IPv4Address
        {
            get
            {
                return GetDeviceIP(IPv4, AddressFamily.InterNetwork);
            }
        }

        public string IPv6
        {
            get;
            set;
        }

        public IPAddress IPv6Address
        {
            get
            {
                // Passes InterNetwork, not InterNetworkV6.
                return GetDeviceIP(IPv6, AddressFamily.InterNetwork);
            }
        }

        public FeatureFlags Flags
        {
            get;
            set;
        }



        /// <summary>
        /// Any byte that is not a known tag is skipped one at a time, so parsing resyncs on the
        /// next tag.
        /// </summary>
        public DiscoveryMessage(byte[] messageData)
        {
            // search the message for data of interest

            for (int i = 0; i < messageData.Length; i++)
            {
                switch (messageData[i])
                {
                    case 3: // Do nothing, not much of intrest in the first byte (probably contains interface type)
                        break;

                    // Parsing stops here; fields after this byte stay unset.
                    case 1: // If the message has been truncated, quit the parse
                        IsTruncated = true;
                        return;

                    case 2: // get the mac address
                        {
                            // Six MAC bytes follow the tag; if the message is too short the field
                            // is skipped.
                            int j = i + 6;
                            string mac = String.Empty;

                            if (j >= messageData.Length)
                                break;
                            // Leaves i one past the field; the loop's own increment then skips one
                            // more byte, which is why only a CR is consumed.
                            for (i++; (i <= j); i++)
                                {
                                    mac += messageData[i].ToString("X2");
                                    if (i < j)
                                        mac += ':';
                                }
                        
                            if (i < messageData.Length && messageData[i] == 0x0d) i++; // Skip over the EndOfLine marker if it is there
                            MacAddress = mac;
                        }
                        break;

                    case 4: // get the host name
                        string hostname = string.Empty;
                        string serialno = string.Empty;

                        i++;
                        // Reads until CR or until the next byte is LF, and stops one byte before
                        // the end of the data.
                        while (((i + 1) < messageData.Length) && (messageData[i] != 0x0d && messageData[i + 1] != 0x0a))
                        {
                            hostname += (char)messageData[i++];
                        }

                        hostname = hostname.Trim();
                        try
                        {
                            // If the name cannot be parsed as a device identifier, the raw name is
                            // used as the serial.
                            DeviceIdentifier Device = DeviceIdentifier.Parse(hostname.Replace("IMC", "").Replace("_", "").Trim());
                            serialno = Device.ToLongDisplayString();
                        }
                        catch 
                        {
                            serialno = hostname;
                        }

                        if (i < messageData.Length && messageData[i] == 0x0d) i++; // Skip over the EndOfLine marker if it is there
                        HostName = hostname;
                        SerialNumber = serialno;
                        break;

                    case 5: // get the IPv4 address

                        string ip4 = string.Empty;

                        // Four bytes after the tag become a dotted address, e.g. C0 A8 01 02 gives
                        // 192.168.1.2.
                        int ip4end = i + 4;

                        if (ip4end >= messageData.Length)
                            break;

                        for (i++; i <= ip4end; i++)
                        {
                            ip4 += messageData[i].ToString(CultureInfo.InvariantCulture);
                            if (i < ip4end)
                                ip4 += '.';
                        }

                        if (i < messageData.Length && messageData[i] == 0x0d) i++; // Skip over the EndOfLine marker if it is there
                        IPv4 = ip4;
                        break;

                    case 6: // get the IPv6 address
                    case 9: //send MAC address as v6 link address
                        // Sixteen address bytes follow; tag 9 carries a link address in the same
                        // layout.
                        int ip6end = i + 16;

                        if (ip6end >= messageData.Length)
                            break;

                        List<byte> IPv6bytes = new List<byte>();

                        for (i++; i <= ip6end; i++)
                            IPv6bytes.Add(messageData[i]);

                        if (i < messageData.Length && messageData[i] == 0x0d) i++; // Skip over the EndOfLine marker if it is there
                        IPv6 = IPv6ToString(IPv6bytes.ToArray());
                        break;

                    case 7:
                    case 8:
                        // Gateway entries are skipped without parsing: 17 bytes in all.
                        i += 17; // skip gateway addresses
                        if (i < messageData.Length && messageData[i] == 0x0d) 
                        {
                            i++; // Skip over the EndOfLine marker if it is there
                        }
                        break;

                    case 0xe1: // Read features (old style)
                    case 0xe2: // Read features (new style)

                        // Four flag bytes follow the tag, least significant first.
                        if (i + 4 >= messageData.Length)
                            break;

                        uint readFlags = 0;
                        // New-style tags add the FutureFlags bit on top of the read flags.
                        FeatureFlags tempFlags = (messageData[i] == 0xe2) ? FeatureFlags.FutureFlags : FeatureFlags.Unknown;

                        // Reads from the last byte down, so bytes 01 00 00 00 give 0x00000001.
                        for (int j = i + 4; j > i; j--)
                        {
                            readFlags <<= 8;
                            readFlags += messageData[j];
                        }

                        i += 4;

                        if (i < messageData.Length && messageData[i] == 0x0d) i++; // Skip over the EndOfLine marker if it is there
                        tempFlags |= (FeatureFlags)readFlags;
                        Flags = tempFlags;
                        break;

                    default:
                        break;
                }
            }
        }

        private string IPv6ToString(byte[] IPv6bytes)
        {
            string ipString = string.Empty;

            for (int i = 0; i < 8; i++)
            {
                // Each group is read as a big-endian 16-bit value, as sent, with no leading zeros.
                ipString += ((IPv6bytes[i << 1] << 8) | IPv6bytes[(i << 1) + 1]).ToString("X");
                if (i < 7) // avoid trailing ':'
                    ipString += ':';
            }
            return ipString;
        }

        /// <summary>
        /// Returns null for empty text or text that does not parse.
        /// </summary>
        private IPAddress GetDeviceIP(string ipString, AddressFamily family)
        {
            IPAddress ip = null;

            if (family == AddressFamily.InterNetwork && !string.IsNullOrWhiteSpace(ipString))
            {
                IPAddress.TryParse(ipString, out ip);
            }

            if (family == AddressFamily.InterNetworkV6 && !string.IsNullOrWhiteSpace(ipString))
            {
                IPAddress.TryParse(ipString, out ip);
            }

            return ip;
        }
    }
}
