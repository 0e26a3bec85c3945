/*
 * An immutable local pad identity made of vendor id, product id and serial number, which it
 * supplies to Pad through the Get overrides. Instances come only from Of, because the constructor
 * is private. Equality, hashing and ordering all compare the ToString form
 * "vendor_product_serial", so two instances with the same three values are interchangeable as
 * dictionary keys and sort by that string.
 */
using System;
using System.Collections.Concurrent;
using LanguageExt;
using static LanguageExt.Prelude;
using static Sig.DeviceCom.DeviceEx;

namespace Sig.DeviceCom
{
    internal class LocalPad : Pad
        , IComparable<LocalPad>
    {
        internal readonly int __VendorId;
        internal readonly int __ProductId;
        internal readonly string __SerialNumber;

        LocalPad(int vendorId, int productId, string serialNumber)
        {
            __VendorId = vendorId;
            __ProductId = productId;
            __SerialNumber = serialNumber;
        }

        internal static LocalPad Of(int vendorId, int productId, string serialNumber)
        {
            return new LocalPad(vendorId, productId, serialNumber);
        }

        private protected override Option<int> GetProductId()
        {
            return __ProductId;
        }

        private protected override Option<string> GetSerialNumber()
        {
            return __SerialNumber;
        }

        private protected override Option<int> GetVendorId()
        {
            return __VendorId;
        }

        public override string ToString()
        {
            // Vendor 1, product 2 and serial "AB" give "1_2_AB". Equals, GetHashCode and CompareTo
            // all depend on this exact format.
            return $"{__VendorId}_{__ProductId}_{__SerialNumber}";
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public override bool Equals(object? obj)
        {
            return obj is LocalPad other && ToString() == other.ToString();
        }

        public int CompareTo(LocalPad? other)
        {
            // Ordering compares the strings, so the numbers sort as text, not by value. A null
            // other gives a positive result.
            return ToString().CompareTo(other?.ToString());
        }
    }
}
