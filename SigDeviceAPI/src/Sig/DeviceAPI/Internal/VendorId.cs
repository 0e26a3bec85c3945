/*
 * Maps each vendor name to a fixed numeric id; all five values fit in 16 bits.
 */
namespace Sig.DeviceAPI.Internal;

internal enum VendorId
{
  PriraVo = 0x22C9,
  PriraVoOldUnEncryptedPad = 0x1690,
  PriraVoInternational = 0x2689,
  Xyzmo = 0x268E,
  Topaz = 0x06A8
}
