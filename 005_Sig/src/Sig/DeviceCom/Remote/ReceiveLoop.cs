using LanguageExt;
using static LanguageExt.Prelude;
using static Sig.DeviceCom.StatusExtensions;

namespace Sig.DeviceCom.Remote;
/// <summary>
/// None means the read failed and no data should be handled.
/// </summary>
internal delegate Option<byte[]> ReceiveRaw();
internal delegate bool Send(Request send);
