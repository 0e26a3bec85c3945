/*
 * A plain mutable struct that holds a snapshot of the pad's display size, touch size, serial
 * number, clock, rotation, free memory and open state.
 */
using System;

namespace Sig.DeviceAPI {

    /// <summary>
    /// Obsolete: IHardware, reached through IDeviceProperties.Hardware, offers most of these values
    /// as read-only properties.
    /// </summary>
    [Obsolete("Might be removed in the next major version. See IDeviceProperties.Hardware.")]
    public struct DevHardware
    {
        public int DispWidth;
        public int DispHeight;
        public double DispWidthInmm;
        public double DispHeightInmm;
        public int DispWidthSansButtonBar;
        public int DispHeightSansButtonBar;
        public int TouchWidth;
        public int TouchHeight;
        /// <summary>
        /// IHardware spells these SerialNumber and FreeRAMSize, and the casing of the fields below
        /// is mixed, so copy values by meaning, not by name.
        /// </summary>
        public string Serialnumber;
        public DateTime? PadClockvalue;
        public int currentDeviceRotation;
        public int freedevicememory;
        public byte OpenStateStatus;
        public int DeviceKind;
    }
}
