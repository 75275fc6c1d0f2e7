/*
 * Builds discovery replies byte by byte, in the tag, value, CR LF layout of a base unit's reply,
 * and checks what DiscoveryMessage reads from them without any network.
 */
using System.Linq;
using System.Net;
using System.Text;
using Xunit;

namespace NotionLiteBaseUtil.Tests
{
    public class DiscoveryMessageTests
    {
        private static readonly byte[] EndOfLine = { 0x0d, 0x0a };

        private static byte[] Field(byte tag, byte[] value)
        {
            return new[] { tag }.Concat(value).Concat(EndOfLine).ToArray();
        }

        [Fact]
        public void TruncatedTagStopsTheParse()
        {
            // Tag 1 stands where a unit marks a reply cut at its size limit, so the host-name
            // field after it must not be read.
            var message = new DiscoveryMessage(Field(2, new byte[] { 2, 0, 0, 0, 0x10, 1 }).Concat(new byte[] { 1 }).Concat(Field(4, Encoding.ASCII.GetBytes("IMC_1"))).ToArray());

            Assert.True(message.IsTruncated);
            Assert.Equal("02:00:00:00:10:01", message.MacAddress);
            Assert.Null(message.HostName);
        }

        [Fact]
        public void NewStyleFlagsAddFutureFlagsAndOldStyleDoNot()
        {
            // Flag bytes go least significant first, so 3,0,0,0 is Lite and FixedIP; tag 0xE2 also
            // sets FutureFlags, while tag 0xE1 does not.
            Assert.Equal(FeatureFlags.Lite | FeatureFlags.FixedIP | FeatureFlags.FutureFlags, new DiscoveryMessage(Field(0xE2, new byte[] { 3, 0, 0, 0 })).Flags);
            Assert.Equal(FeatureFlags.Lite, new DiscoveryMessage(Field(0xE1, new byte[] { 1, 0, 0, 0 })).Flags);
        }

        [Fact]
        public void FieldCutShortByTheEndOfTheDataIsLeftUnset()
        {
            // Tag 5 is followed by only three address bytes and no CR LF, so the data ends inside
            // the field.
            var message = new DiscoveryMessage(Field(2, new byte[] { 2, 0, 0, 0, 0x10, 1 }).Concat(new byte[] { 5, 10, 30, 30 }).ToArray());

            Assert.Equal("02:00:00:00:10:01", message.MacAddress);
            Assert.Null(message.IPv4);
        }

        [Fact]
        public void IPv6AddressKeepsTheByteOrderSent()
        {
            var message = new DiscoveryMessage(Field(6, IPAddress.Parse("2001:db8::1").GetAddressBytes()));

            Assert.Equal(IPAddress.Parse("2001:db8::1"), message.IPv6Address);
        }

        [Fact]
        public void NumericHostNameGivesTheSerialNumberAndAnotherNameStaysRaw()
        {
            var numbered = new DiscoveryMessage(Field(4, Encoding.ASCII.GetBytes("IMC_123")));
            var named = new DiscoveryMessage(Field(4, Encoding.ASCII.GetBytes("Base-Lab")));

            Assert.Equal("IMC_123", numbered.HostName);
            // The serial number drops IMC and the underscore, and pads 123 to ten digits.
            Assert.Equal("0000000123", numbered.SerialNumber);
            Assert.Equal("Base-Lab", named.SerialNumber);
        }
    }
}
