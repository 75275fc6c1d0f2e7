// Stand-in for the base units, which cannot be had here. One process plays the units named on its
// command line (host name, MAC, IPv4 address, feature flags), bound to UDP port 30303, and answers
// each discovery request with one reply per unit, laid out as DiscoveryMessage reads it. The unit
// a set-up command names by its MAC applies the command's settings and acks it.
// baseunit.sh beside it builds it and runs it in a network namespace of its own.
// Usage: mono BaseUnit.exe HOSTNAME,MAC,IPV4,FLAGS ...   e.g. IMC_1001,02:00:00:00:10:01,10.30.30.11,3
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace BaseUnitStandIn
{
    internal class BaseUnit
    {
        private const int SearchPort = 30303;

        // A unit's reply holds at most this many bytes; the first field that does not fit is
        // replaced by the truncation tag 1, and the reply ends there.
        private const int ReplyLimit = 64;

        private string hostName;
        private string mac;
        private IPAddress ipv4;
        private uint flags;

        private BaseUnit(string description)
        {
            string[] parts = description.Split(',');
            this.hostName = parts[0];
            this.mac = parts[1].ToUpperInvariant();
            this.ipv4 = IPAddress.Parse(parts[2]);
            this.flags = uint.Parse(parts[3]);
        }

        /// <summary>
        /// Tag 2 and the MAC bytes, tag 4 and the host name, tag 5 and the IPv4 bytes, tag 0xE2
        /// and the flag bytes least significant first; each field ends in CR LF.
        /// </summary>
        private byte[] DiscoveryReply()
        {
            var fields = new List<byte[]>
            {
                Field(2, this.mac.Split(':').Select(part => Convert.ToByte(part, 16)).ToArray()),
                Field(4, Encoding.ASCII.GetBytes(this.hostName)),
                Field(5, this.ipv4.GetAddressBytes()),
                Field(0xE2, new[] { (byte)this.flags, (byte)(this.flags >> 8), (byte)(this.flags >> 16), (byte)(this.flags >> 24) })
            };
            var reply = new List<byte>();
            foreach (byte[] field in fields)
            {
                if (reply.Count + field.Length >= ReplyLimit)
                {
                    reply.Add(1);
                    break;
                }
                reply.AddRange(field);
            }
            return reply.ToArray();
        }

        /// <summary>
        /// "DHCP":"OFF" makes baseIP the unit's address; "DHCP":"ON" keeps it. The settings taken
        /// go to the stand-in's log.
        /// </summary>
        private void Apply(string settings)
        {
            if (Setting(settings, "DHCP") == "OFF")
            {
                this.ipv4 = IPAddress.Parse(Setting(settings, "baseIP"));
            }
            Console.WriteLine("{0}: DHCP {1}, address {2}, gateway {3}, DNS {4}, mask {5}", this.hostName, Setting(settings, "DHCP"),
                this.ipv4, Setting(settings, "gateIP"), Setting(settings, "dnsIP"), Setting(settings, "mask"));
        }

        private static string Setting(string settings, string name)
        {
            return Regex.Match(settings, "\"" + name + "\":\"([^\"]*)\"").Groups[1].Value;
        }

        private static byte[] Field(byte tag, byte[] value)
        {
            return new[] { tag }.Concat(value).Concat(new byte[] { 0x0d, 0x0a }).ToArray();
        }

        private static void Main(string[] args)
        {
            List<BaseUnit> units = args.Select(arg => new BaseUnit(arg)).ToList();
            using (var socket = new UdpClient(new IPEndPoint(IPAddress.Any, SearchPort)))
            {
                Console.WriteLine("Playing {0} base unit(s) on UDP port {1}", units.Count, SearchPort);
                while (true)
                {
                    IPEndPoint sender = null;
                    string[] lines = Encoding.ASCII.GetString(socket.Receive(ref sender)).Split(new[] { "\r\n" }, 3, StringSplitOptions.None);
                    // The legacy request starts "Discovery:"; the current one's first line ends in
                    // "Discovery".
                    if (lines[0].StartsWith("Discovery:") || lines[0].EndsWith(" Discovery"))
                    {
                        foreach (BaseUnit unit in units)
                        {
                            byte[] reply = unit.DiscoveryReply();
                            socket.Send(reply, reply.Length, sender);
                        }
                    }
                    // A set-up command: its first line ends in "Command", then the MAC line, then
                    // the JSON settings. A MAC that no unit here has gets no reply.
                    else if (lines.Length == 3 && lines[0].EndsWith(" Command"))
                    {
                        BaseUnit unit = units.FirstOrDefault(candidate => candidate.mac == lines[1].Trim().ToUpperInvariant());
                        if (unit != null)
                        {
                            unit.Apply(lines[2]);
                            byte[] ack = Encoding.ASCII.GetBytes("{\"r\":\"ack\"}");
                            socket.Send(ack, ack.Length, sender);
                        }
                    }
                }
            }
        }
    }
}
