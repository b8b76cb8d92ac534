/*
 * Searches a network feature class for the features whose route ID is in a given list, fetching
 * only the route ID and shape, and optionally projecting them to an output spatial reference.
 */
using ESRI.ArcGIS.ADF.COMSupport;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.Transportation.DataValidation.UI.Model;
using System.Collections.Generic;

namespace ESRI.Solutions.Transportation.DataValidation.UI.TempUtils
{
  internal static class QueryUtil
  {
    public static IFeatureCursor QueryRoutes(IFeatureClass networkFC,
                                                    NetworkLayerInfo networkLayerInfo,
                                                    IList<string> routeIds,
                                                    ISpatialReference outSR = null)
    {
      var targetNetwork = networkLayerInfo.Network;
      var isString = networkFC.Fields.IsStringFieldType(targetNetwork.PersistedFeatureClassRouteIdFieldName);
      IQueryFilter qf = new QueryFilterClass();
      // The IN clause quotes values only when the route ID field is a string type.
      qf.WhereClause = routeIds.BuildSqlInClause(targetNetwork.PersistedFeatureClassRouteIdFieldName, isString);
      qf.SubFields = targetNetwork.PersistedFeatureClassRouteIdFieldName + "," + networkFC.ShapeFieldName;
      // The output spatial reference is set only when one is given; otherwise shapes keep the
      // feature class's own reference.
      if (outSR != null) { qf.set_OutputSpatialReference(networkFC.ShapeFieldName, outSR); }
      return networkFC.Search(qf, true);
    }
  }
}
