/*
 * Builds a map from every FeatureId, sorted in ascending enum order, to the version the device
 * reports for it. A feature whose query yields nothing maps to None instead of being dropped.
 */
using LanguageExt;
using NLog;
using Sig.DeviceCom;
using System.Collections.Generic;
using System;

namespace Sig.DeviceAPI.Internal.Pad
{
  internal static partial class FeatureVersionEx
  {
    private static readonly Logger logger = LogManager.GetCurrentClassLogger();

    internal static Map<FeatureId, Option<int>> GetFeatures(this Device devInfo) =>
      AllFeatureID().Map(featureID => (featureID, QueryVersion(devInfo, featureID))).ToMap();

    private static IEnumerable<FeatureId> AllFeatureID()
    {
      var allElements = Enum.GetValues(typeof(FeatureId));
      List<FeatureId> allList = new();
      foreach (FeatureId e in allElements)
        allList.Add(e);
      allList.Sort();
      return allList;
    }

    /// <summary>
    /// Casts the queried Version to int and keeps None when the query returns nothing.
    /// </summary>
    internal static Option<int> QueryVersion(this Device devInfo, FeatureId featureId)
    {
      var x = Query(devInfo, featureId);
      return x.Map(x => (int)x.Version);
    }
  }
}
