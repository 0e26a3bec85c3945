using LanguageExt;
using Sig.DeviceCom;

namespace Sig.DeviceAPI.Internal.Pad
{
  internal static partial class FeatureVersionEx
  {
    /// <summary>
    /// None when the pad does not answer the query for this feature.
    /// </summary>
    static Option<FeatureResponse> Query(Device device, FeatureId featureId) =>
      HidCommander.Query<FeatureQuery, FeatureResponse>(device, new FeatureQuery { Command = (byte)TPadCommand.FeatureQuery, FeatureId = featureId })
        .Filter(r => r.CmdParam == RETVAL.SUCCESS && r.FeatureId == (ushort)featureId);
  }
}
