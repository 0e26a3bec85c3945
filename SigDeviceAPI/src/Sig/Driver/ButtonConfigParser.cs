/*
 * Converts between a 16-hex-digit button configuration string and its fields. Byte 0 holds the
 * flags, bytes 1 to 3 are zero, and bytes 4 to 7 hold A, B, G and R. The constructor parses a
 * string into the properties, and ConfigString rebuilds a lower-case string from their current
 * values. A parse-then-format round trip keeps only bits 0x01 and 0x02 of byte 0 and writes bytes
 * 1 to 3 as zero.
 */
using System;

namespace Sig.Driver
{
    internal class ButtonConfigParser
    {
        private const int numberOfBytes = 8;
        public bool Enabled { get; set; } = false;
        public bool Visible { get; set; } = false;
        public byte A { get; set; } = 0;
        public byte R { get; set; } = 0;
        public byte G { get; set; } = 0;
        public byte B { get; set; } = 0;

        /// <summary>
        /// gets a Hex string from Button parameters
        /// </summary>
        public string ConfigString =>
            BitConverter.ToString(new byte[] { FirstByte(), 0, 0, 0, A, B, G, R }).Replace("-", "").ToLower();

        /// <summary>
        /// Packs the flags into one byte: Visible sets 0x01 and Enabled sets 0x02, so both true
        /// gives 0x03.
        /// </summary>
        private byte FirstByte()
        {
            byte result = 0;
            if (Visible)
            {
                result |= 0x01;
            }
            if (Enabled)
            {
                result |= 0x02;
            }

            return result;
        }

        /// <summary>
        /// The string must be exactly 16 characters, which is 8 bytes. A non-hex character makes
        /// Convert.FromHexString throw FormatException.
        /// </summary>
        public ButtonConfigParser(string configString)
        {
            if (16 != configString.Length)
            {
                throw new ArgumentOutOfRangeException("A button config has a length of 16.");
            }

            byte[] firstByteInHex = Convert.FromHexString(configString);

            // Only bits 0x01 and 0x02 are read; any other bits in byte 0 are ignored.
            if ((firstByteInHex[0] & 0x01) != 0)
            {
                Visible = true;
            }

            if ((firstByteInHex[0] & 0x02) != 0)
            {
                Enabled = true;
            }

            A = firstByteInHex[4];
            B = firstByteInHex[5];
            G = firstByteInHex[6];
            R = firstByteInHex[7];
        }
    }
}
