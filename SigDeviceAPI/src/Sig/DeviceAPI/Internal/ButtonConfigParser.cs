/*
 * Converts a button config between its 16-character hex string and flag and colour properties.
 * Byte 0 holds Visible in bit 0 and Enabled in bit 1, bytes 1 to 3 are written as zero and ignored
 * when read, and bytes 4 to 7 hold A, B, G and R in that order.
 */
using System;
using System.Linq;

namespace Sig.DeviceAPI.Internal;

internal class ButtonConfigParser
{
    private const int numberOfBytes = 8;

    public bool Enabled { get; set; }
    public bool Visible { get; set; }

    public byte A { get; set; }
    public byte R { get; set; }
    public byte G { get; set; }
    public byte B { get; set; }

    /// <summary>
    /// BitConverter gives upper-case hex pairs joined by dashes, so removing the dashes and
    /// lowering yields 16 lower-case characters; Visible only, with A 0x80, B 0x30, G 0x20 and R
    /// 0x10, gives "0100000080302010".
    /// </summary>
    public string ConfigString => BitConverter.ToString(
            new byte[] { this.FirstByte(), 0, 0, 0, this.A, this.B, this.G, this.R }.ToArray()
        ).Replace("-", "").ToLower();

    private byte FirstByte()
    {
        byte first = 0;
        if (this.Visible)
        {
            first |= 0x01;
        }

        if (this.Enabled)
        {
            first |= 0x02;
        }

        return first;
    }

    internal ButtonConfigParser()
    {
    }

    internal ButtonConfigParser(string configString)
    {
        // Any length other than 16 throws before parsing starts; a pair that is not hex makes
        // Convert.ToByte throw.
        if (numberOfBytes * 2 != configString.Length)
        {
            throw new ArgumentOutOfRangeException("A button config has a length of 16.");
        }

        var firstByte = Convert.ToByte(configString.Substring(0, 2), 16);
        if ((firstByte & 1) != 0)
        {
            this.Visible = true;
        }

        if ((firstByte & 2) != 0)
        {
            this.Enabled = true;
        }

        this.A = Convert.ToByte(configString.Substring(8, 2), 16);
        this.B = Convert.ToByte(configString.Substring(10, 2), 16);
        this.G = Convert.ToByte(configString.Substring(12, 2), 16);
        this.R = Convert.ToByte(configString.Substring(14, 2), 16);
    }
}
