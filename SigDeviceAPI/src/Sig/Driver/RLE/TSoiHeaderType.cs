/*
 * Header type codes 1 through 5, with 0xFF for unknown; each fits in a byte.
 */
namespace Sig.Driver.RLE;

internal enum TSoiHeaderType
{
    SOIHT_SIMPLE_IMAGE               = 0x01,
    SOIHT_TRANSPARENT_IMAGE          = 0x02,
    SOIHT_ALPHA_CHANNEL_IMAGE        = 0x03,
    SOIHT_SIMPLE_IMAGE_ORIENTATION   = 0x04,
    SOIHT_TRANSPARENT_IMAGE_ORIENTATION = 0x05,
    SOIHT_UNKNOWN                   = 0xFF
}
