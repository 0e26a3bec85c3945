/*
 * Codes equal their bits per pixel, except UNKNOWN, 0xFF.
 */
namespace Sig.Driver.RLE;

internal enum TSoiColorFormat
{
    SOIIHT_1BPP           = 0x01,
    SOIIHT_8BPPAlpha      = 0x08,
    SOIIHT_16BPPBGR565    = 0x10,
    SOIIHT_32BPPRGBA8888  = 0x20,
    SOIIHT_UNKNOWN        = 0xFF
}
