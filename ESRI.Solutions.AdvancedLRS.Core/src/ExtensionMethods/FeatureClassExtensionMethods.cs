using ESRI.ArcGIS.Geodatabase;
using NLog;
using ESRI.ArcGIS.Geometry;
using System.Collections.Generic;
using ESRI.ArcGIS.Location;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using System.Linq;
using System;

namespace ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods
{
    /// <summary>
    /// Contains FeatureClass extension methods.
    /// </summary>
    public static class FeatureClassExtensionMethods
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        public static IWorkspace GetWorkspace(this IFeatureClass featureClass)
        {
            return (featureClass as IDataset).IfNotNull(ds => ds.Workspace);
        }

        public static IFeatureWorkspace GetFeatureWorkspace(this IFeatureClass featureClass)
        {
            return featureClass.GetWorkspace() as IFeatureWorkspace;
        }

        public static IVersionedWorkspace GetVersionedWorkspace(this IFeatureClass featureClass)
        {
            return featureClass.GetWorkspace() as IVersionedWorkspace;
        }

        public static ISpatialReference GetSpatialReference(this IFeatureClass featureClass)
        {
            return (featureClass as IGeoDataset).IfNotNull(gds => gds.SpatialReference);
        }

        public static bool HasMs(this IFeatureClass featureClass)
        {
            // Returns false when the feature class is null, using the Select fallback.
            return featureClass.Select(fc => fc.Fields.GetField(fc.ShapeFieldName).GeometryDef.HasM, false);
        }

        public static bool HasZs(this IFeatureClass featureClass)
        {
            return featureClass.Select(fc => fc.Fields.GetField(fc.ShapeFieldName).GeometryDef.HasZ, false);
        }

        /// <summary>
        /// Overloaded method.  Used to determine the LrsEntityType.  If the type is a network, event table, or intersection table,
        /// it also returns the parent Lrs, Network and Event/Intersection objects.
        /// </summary>
        /// <param name="inFeatureClass">The feature class to check</param>
        /// <param name="outLrs">The parent LRS to the network</param>
        /// <param name="outNetwork">The parent network to the event table / network feature class / intersection class</param>
        /// <param name="outEventTable">The event table</param>
        /// <param name="outIntersectionClass">The intersection class</param>
        /// <returns>The LRS Entity Type</returns>
        public static LrsEntityType GetLrsProperties(this IFeatureClass inFeatureClass, out Lrs outLrs, out Network outNetwork, out EventTable outEventTable, 
            out IntersectionClass outIntersectionClass)
        {
            outLrs = null;
            outNetwork = null;
            outEventTable = null;
            outIntersectionClass = null;

            // Only point and polyline classes can be LRS entities, so any other shape skips the
            // repository lookup.
            if (inFeatureClass == null || (inFeatureClass.ShapeType != esriGeometryType.esriGeometryPoint && inFeatureClass.ShapeType != esriGeometryType.esriGeometryPolyline))
            {
                return LrsEntityType.None;
            }

            try
            {
                List<Lrs> linearFeatureLrsList = new List<Lrs>();    // there could be more than one per geodatabase
                List<Lrs> calPointLrsList = new List<Lrs>();    // there could be more than one per geodatabase

                IFeatureWorkspace pFeatWS = inFeatureClass.GetFeatureWorkspace();
                // A route event source has no stored workspace of its own, so the LRS is looked up
                // in the workspace of its route feature class.
                if (inFeatureClass is IRouteEventSource)
                {
                    pFeatWS = (inFeatureClass as IRouteEventSource).RouteLocator.RouteFeatureClass.GetFeatureWorkspace();
                }

                var lrsList = LrsRepository.GetMultipleAsList(pFeatWS, null);
                if (lrsList.IsEmpty())
                {
                    return LrsEntityType.None;
                }

                foreach (Lrs lrs in lrsList)
                {
                    if (!IsValid(lrs))
                        continue;

                    if (inFeatureClass == lrs.CenterlineFeatureClass)
                    {
                        linearFeatureLrsList.Add(lrs);
                        continue;
                    }
                    if (inFeatureClass == lrs.CalibrationPointFeatureClass)
                    {
                        calPointLrsList.Add(lrs);
                        continue;
                    }

                    foreach (Network network in lrs.Networks)
                    {
                        if (string.IsNullOrWhiteSpace(network.PersistedFeatureClassName))
                        {
                            continue;
                        }

                        if (inFeatureClass.IsNetwork(lrs, network))
                        {
                            outLrs = lrs;
                            outNetwork = network;
                            return LrsEntityType.Network;
                        }

                        foreach (EventTable eventTable in network.EventTables)
                        {
                            if (inFeatureClass.IsEvent(lrs, eventTable))
                            {
                                outLrs = lrs;
                                outNetwork = network;
                                outEventTable = eventTable;
                                return LrsEntityType.Event;
                            }
                        }

                        foreach (IntersectionClass intersectionClass in network.IntersectionClasses)
                        {
                            if (inFeatureClass.IsIntersectionClass(lrs, intersectionClass))
                            {
                                outLrs = lrs;
                                outNetwork = network;
                                outIntersectionClass = intersectionClass;
                                return LrsEntityType.IntersectionClass;
                            }
                        }
                    }

                }

                if (linearFeatureLrsList.Count > 0)
                {
                    if (linearFeatureLrsList.Count > 1)
                    {
                        //get the highest schema version number
                        linearFeatureLrsList.RemoveAll(obj => string.IsNullOrEmpty(obj.SchemaVersion));
                        linearFeatureLrsList = linearFeatureLrsList.OrderByDescending(obj => obj.SchemaVersion.ToInt()).ToList();
                        outLrs = linearFeatureLrsList.Count > 0 ? linearFeatureLrsList[0] : null;
                    }
                    else
                    {
                        outLrs = linearFeatureLrsList[0];
                    }
                    return outLrs != null ? LrsEntityType.Centerline : LrsEntityType.None;
                }
                if (calPointLrsList.Count > 0)
                {
                    if (calPointLrsList.Count > 1)
                    {
                        //get the highest schema version number
                        calPointLrsList.RemoveAll(obj => string.IsNullOrEmpty(obj.SchemaVersion));
                        calPointLrsList = calPointLrsList.OrderByDescending(obj => obj.SchemaVersion.ToInt()).ToList();
                        outLrs = calPointLrsList.Count > 0 ? calPointLrsList[0] : null;
                    }
                    else
                    {
                        outLrs = calPointLrsList[0];
                    }
                    return outLrs != null ? LrsEntityType.CalibrationPoint : LrsEntityType.None;
                }

            }
            catch (Exception ex)
            {
                _logger.ErrorException("", ex);
            }

            return LrsEntityType.None;
        }

        /// <summary>
        /// Overloaded method.  This variation assumes that an ALRS already exists.  It does not attempt to check the current geodatabase.
        /// </summary>
        /// <param name="inFeatureClass">The feature class to check</param>
        /// <param name="inLrs">The ALRS object to check</param>
        /// <param name="outNetwork">The network object</param>
        /// <param name="outEventTable">The event table</param>
        /// <param name="outIntersectionClass">The intersection class</param>
        /// <returns>The LRS Entity Type</returns>
        public static LrsEntityType GetLrsProperties(this IFeatureClass inFeatureClass, Lrs inLrs, out Network outNetwork, out EventTable outEventTable,
            out IntersectionClass outIntersectionClass)
        {
            outNetwork = null;
            outEventTable = null;
            outIntersectionClass = null;
 
            if (!IsValid(inLrs))
                return LrsEntityType.None;

            if (inFeatureClass == inLrs.CenterlineFeatureClass)
            {
                return LrsEntityType.Centerline;
            }
            if (inFeatureClass == inLrs.CalibrationPointFeatureClass)
            {
                return LrsEntityType.CalibrationPoint;
            }

            foreach (Network network in inLrs.Networks)
            {
                if (string.IsNullOrWhiteSpace(network.PersistedFeatureClassName))
                {
                    continue;
                }

                if (inFeatureClass.IsNetwork(inLrs, network))
                {
                    outNetwork = network;
                    return LrsEntityType.Network;
                }

                foreach (EventTable eventTable in network.EventTables)
                {
                    if (inFeatureClass.IsEvent(inLrs, eventTable))
                    {
                        outNetwork = network;
                        outEventTable = eventTable;
                        return LrsEntityType.Event;
                    }
                }

                foreach (IntersectionClass intersectionClass in network.IntersectionClasses)
                {
                    if (inFeatureClass.IsIntersectionClass(inLrs, intersectionClass))
                    {
                        outNetwork = network;
                        outIntersectionClass = intersectionClass;
                        return LrsEntityType.IntersectionClass;
                    }
                }

            }

            return LrsEntityType.None;
        }

        /// <summary>
        /// Reads the three class properties only to force them to open. An LRS whose classes cannot
        /// be opened is logged and counted as invalid.
        /// </summary>
        private static bool IsValid(Lrs lrs)
        {
            if (lrs == null)
                return false;

            try
            {
                var nullVar = lrs.CenterlineFeatureClass;
                var nullVar2 = lrs.CalibrationPointFeatureClass;
                var nullVar3 = lrs.RedlineFeatureClass;
                return true;
            }
            catch (Exception ex)
            {
                _logger.ErrorException("ALRS is not valid:" + lrs.Name, ex);
                return false;
            }
        }

        /// <summary>
        /// Tests whether the provided feature class is the network for this ALRS
        /// </summary>
        /// <param name="featureClass">The feature class</param>
        /// <param name="network">The network object</param>
        /// <returns>Whether the feature class is the network for this ALRS</returns>
        private static bool IsNetwork(this IFeatureClass featureClass, Lrs lrs, Network network)
        {
            // Names are compared without case after adding the user schema prefix, for example
            // prefix "GIS." plus "Routes" matches dataset "gis.routes".
            return Utils.ExtensionMethods.IsEqual((lrs.UserSchemaPrefix + network.PersistedFeatureClassName),
                (featureClass as IDataset).Name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Tests whether the provided feature class is an intersection class for this ALRS
        /// </summary>
        /// <param name="featureClass">The feature class</param>
        /// <param name="intersectionClass">The intersection class</param>
        /// <returns>Whether the feature class is an intersection class for this ALRS</returns>
        private static bool IsIntersectionClass(this IFeatureClass featureClass, Lrs lrs, IntersectionClass intersectionClass)
        {
            // Only point feature classes can be intersection classes, so other shapes are rejected
            // before any name comparison.
            if (featureClass.ShapeType != esriGeometryType.esriGeometryPoint)
                return false;
            return Utils.ExtensionMethods.IsEqual((lrs.UserSchemaPrefix + intersectionClass.FeatureClassName),
                (featureClass as IDataset).Name, StringComparison.OrdinalIgnoreCase);
        }

        ///<summary>
        ///Tests whether the provided feature class is an event for this ALRS
        ///</summary>
        ///<param name="featureClass">The feature class</param>
        ///<param name="eventTable">The event table</param>
        ///<returns>Whether the feature class is an event for this ALRS</returns>
        private static bool IsEvent(this IFeatureClass featureClass, Lrs lrs, EventTable eventTable)
        {
            try
            {
                // A featurized event is matched by its prefixed local class name. A non-featurized
                // event is matched only through a route event source over its table.
                if (eventTable.IsFeaturized)
                {
                    return Utils.ExtensionMethods.IsEqual((lrs.UserSchemaPrefix + eventTable.FeatureClassName.GetLocalTableName(true)),
                    (featureClass as IDataset).Name, StringComparison.OrdinalIgnoreCase);
                }
                else
                {
                    IRouteEventSource pRouteEvtSrc = featureClass as IRouteEventSource;
                    if (pRouteEvtSrc == null)
                        return false;

                    string sFeatureClassName;
                    string sEvtTblName;

                    // A reference offset type of 0, or Station, is matched by comparing the event
                    // source table name with the event's internal table, which gets opened for the
                    // comparison. Any other type is matched by event id from the line or point
                    // reference offset properties.
                    if (eventTable.ReferenceOffsetType == 0 || eventTable.ReferenceOffsetType == EventReferenceOffsetType.Station)
                    {
                        sFeatureClassName = (pRouteEvtSrc.EventTable as IDataset).Name;
                        if (eventTable.InternalTableName == null) return false;
                        sEvtTblName = ((eventTable.InternalTableName.Open() as ITable) as IDataset).Name;
                        return Utils.ExtensionMethods.IsEqual(sFeatureClassName, sEvtTblName, StringComparison.OrdinalIgnoreCase);
                    }
                    else  //must be a reference offset event
                    {
                        ReferenceOffsetLineProperties referenceOffsetLineProperties = pRouteEvtSrc.EventProperties as ReferenceOffsetLineProperties;
                        ReferenceOffsetPointProperties referenceOffsetPointProperties = pRouteEvtSrc.EventProperties as ReferenceOffsetPointProperties;

                        return (referenceOffsetLineProperties != null && referenceOffsetLineProperties.ReferenceOffsetEventProperties != null 
                            && referenceOffsetLineProperties.ReferenceOffsetEventProperties.EventId == eventTable.EventId)
                            || (referenceOffsetPointProperties != null && referenceOffsetPointProperties.ReferenceOffsetEventProperties != null 
                            && referenceOffsetPointProperties.ReferenceOffsetEventProperties.EventId == eventTable.EventId);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.ErrorException(ex.Message, ex);
                return false;
            }
        }

        #region Measure Precision

        /// <summary>
        /// Get the feature class MTolerance and use it to determine the number of decimal digits being displayed
        /// </summary>
        /// <param name="featureClass"></param>
        /// <returns>number of digits to the right of the decimal</returns>
        public static int GetMeasuresDisplayPrecision(this IFeatureClass featureClass)
        {
            return GenericUtils.DisplayDecimalDigits(GetMTolerance(featureClass));
        }

        /// <summary>
        /// Get the feature class MResolution and use it to determine the number of decimal digits being stored in the database
        /// </summary>
        /// <param name="featureClass"></param>
        /// <returns>number of digits to the right of the decimal</returns>
        public static int GetMeasuresStoragePrecision(this IFeatureClass featureClass)
        {
            return GenericUtils.DisplayDecimalDigits(GetMResolution(featureClass));
        }

        public static double GetMTolerance(this IFeatureClass featureClass)
        {
            return featureClass.GetSpatialReference().GetMTolerance();
        }

        public static double GetMResolution(this IFeatureClass featureClass)
        {
            // Returns 0 when the spatial reference is missing or has no resolution interface. The
            // XY tolerance below does the same.
            return (featureClass.GetSpatialReference() as ISpatialReferenceResolution).Select(sr => sr.MResolution, 0);
        }

        public static double GetXYTolerance(this IFeatureClass featureClass)
        {
            return (featureClass.GetSpatialReference() as ISpatialReferenceTolerance).Select(sr => sr.XYTolerance, 0);
        }
        #endregion Measure Precision
    }
}
