/*
 * Pack=1 lays these fields out with no padding: three single bytes, then three 16-bit values, nine
 * bytes in all.
 */
using System.Runtime.InteropServices;

namespace Sig.DeviceCom.ContinuousScroll
{
  [StructLayout(LayoutKind.Sequential, Pack=1)]
  internal struct CSSetTile
  {
    internal byte   Reserved;
    internal byte   Command;
    internal byte   SubCommand;
    internal ushort TileNo;
    internal ushort offset;
    internal ushort TotalNoOfTiles;
  }
}
