/*
 * A packed 16-byte record of two points, each a line number plus X, Y and Z in unsigned 16-bit
 * fields; sequential layout with Pack 1 makes it exactly one AES block wide for marshalling.
 */
using System;
using System.Runtime.InteropServices;

namespace Sig.Crypto.BioBlocks
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [CLSCompliant(false)]
    public struct BioBlock
    {
        public ushort LineNumber1;
        public ushort X1;
        public ushort Y1;
        public ushort Z1;
        public ushort LineNumber2;
        public ushort X2;
        public ushort Y2;
        public ushort Z2;

        /// <summary>
        /// The casts keep only the low 16 bits in an unchecked context, so 70000 is stored as 4464
        /// and -1 as 65535.
        /// </summary>
        public BioBlock(int lineNumber1, int x1, int y1, int z1, int lineNumber2, int x2, int y2, int z2)
        {
            LineNumber1 = (ushort)lineNumber1;
            X1 = (ushort)x1;
            Y1 = (ushort)y1;
            Z1 = (ushort)z1;
            LineNumber2 = (ushort)lineNumber2;
            X2 = (ushort)x2;
            Y2 = (ushort)y2;
            Z2 = (ushort)z2;
        }
    }
}
