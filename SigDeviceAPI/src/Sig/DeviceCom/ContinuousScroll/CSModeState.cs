/*
 * Holds a continuous-scroll status record with a fixed layout. Sequential layout with Pack = 1
 * places the fields back to back with no padding, 11 bytes in all.
 */
using LanguageExt;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Principal;
using IntDef = System.Int32;
using static LanguageExt.Prelude;
using Sig.DeviceAPI;

namespace Sig.DeviceCom.ContinuousScroll
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct CSModeState
    {
        internal Byte Extra;
        internal Byte Command;
        internal Byte Result;
        internal Byte SubStatus;
        internal Byte SubMode;
        internal UInt16 Reserved;
        internal Int16 RequestedTileNumber;
        internal Byte ButtonEvent;
        internal Byte CSmodeInitErrorSts;

        /// <summary>
        /// Both operators defer to the struct's default Equals, which compares every field.
        /// </summary>
        public static bool operator ==(CSModeState x, CSModeState y) => x.Equals(y);

        public static bool operator !=(CSModeState x, CSModeState y) => !x.Equals(y);
    }
}
