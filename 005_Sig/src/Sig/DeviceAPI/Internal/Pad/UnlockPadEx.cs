using NLog;
using Sig.DeviceAPI.Internal.Crypto;
using Sig.DeviceCom;

namespace Sig.DeviceAPI.Internal.Pad
{
    static class UnlockPadEx
    {
        static readonly Logger logger = LogManager.GetCurrentClassLogger();
    }

}
