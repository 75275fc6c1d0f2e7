using System;
using System.Globalization;

namespace NotionLiteBaseUtil
{
    /// <summary>
    /// A base unit's serial number, read from its host name less "IMC" and "_".
    /// </summary>
    internal class DeviceIdentifier
    {
        private uint serialNumber;

        private DeviceIdentifier(uint serialNumber)
        {
            this.serialNumber = serialNumber;
        }

        /// <summary>
        /// Throws, as uint.Parse does, for text that is not a whole decimal number.
        /// </summary>
        public static DeviceIdentifier Parse(string text)
        {
            return new DeviceIdentifier(uint.Parse(text, CultureInfo.InvariantCulture));
        }

        public string ToLongDisplayString()
        {
            return this.serialNumber.ToString("D10", CultureInfo.InvariantCulture);
        }
    }
}
