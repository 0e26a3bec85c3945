/*
 * Fetches an encrypted AES key for a crypto id by reading transfer RAM while holding the device
 * lock. A null read is logged and yields None, and any other data goes through
 * NoneIfFilledWithZeroes.
 */
using Sig.CustomExtensions;
using LanguageExt;
using NLog;
using Sig.DeviceCom;
using static LanguageExt.Prelude;

namespace Sig.DeviceAPI.Internal.Pad
{
  internal static class EncryptedAesKeyEx
  {
    private static readonly Logger logger = LogManager.GetCurrentClassLogger();

    internal static Option<byte[]> GetEncryptedAesKey(this Device device, byte cryptoId)
    {
      return device.Lock(() =>
      {
        var ram = BinaryReader.ReadTransferRam(device, cryptoId, 0);
        if (null == ram)
        {
          logger.Error("Failed to read the encrypted AES key.");
          return None;
        }
        return ram.NoneIfFilledWithZeroes();
      });
    }
  }
}
