/*
 * Lists the image color formats and header types. Each color format value except UNKNOWN equals
 * the bits per pixel in its name, and header types run from 1 to 5.
 */
namespace Sig.DeviceAPI.Internal.RLE;

internal enum TSoiColorFormat
{
  SOIIHT_1BPP = 1,
  SOIIHT_2BPP = 2,
  SOIIHT_8BPPAlpha = 8,
  SOIIHT_16BPPBGR565 = 16,
  SOIIHT_32BPPRGBA8888 = 32,
  SOIIHT_UNKNOWN = 0xFF
}

internal enum TSoiHeaderType : UInt16
{
  SOIHT_SIMPLE_IMAGE = 1,
  SOIHT_TRANSPARENT_IMAGE,
  SOIHT_ALPHA_CHANNEL_IMAGE,
  SOIHT_SIMPLE_IMAGE_ORIENTATION,
  SOIHT_TRANSPARENT_IMAGE_ORIENTATION,
  SOIHT_UNKNOWN = 0xFF
}
