using Sig.DeviceCom;

namespace Sig.DeviceAPI.Internal;

internal partial class Features
{
    /// <summary>
    /// A feature the pad did not report counts as not supported, 0.
    /// </summary>
    private int FindVersion(FeatureId featureId) => featureVersions.Find(featureId).Bind(x => x).IfNone(0);
}
