using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.RoadsAndHighways.Core.Classes;
using ESRI.Solutions.RoadsAndHighways.Core.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ESRI.Solutions.RoadsAndHighways.Core.HelperClasses
{
    /// <summary>
    /// Describes one route feature: a copy of its polyline, its measure range, dates, route id and
    /// the centerlines under it. The centerline and geometry lists start null and are filled in by
    /// the caller.
    /// </summary>
    public class SelectedRouteHelper
    {
        /// <summary>
        /// Source for the route polyline
        /// </summary>
        public IFeatureClass NetworkSource { get; private set; }
        /// <summary>
        /// From date for Route
        /// </summary>

        public DateTime? FromDate { get; private set; }
        /// <summary>
        /// To date for Route
        /// </summary>
        public DateTime? ToDate { get; private set; }
        /// <summary>
        /// User defined temporal view date
        /// </summary>
        public DateTime? TVD { get; private set; }
        /// <summary>
        /// From to to string with nulls as a "null" literal
        /// </summary>
        public string DateRange { get; private set; }
        /// <summary>
        /// Geometry of the route feature
        /// </summary>
        public IPolyline RoutePolyline { get; private set; }
        /// <summary>
        /// Route feature found in the source.
        /// </summary>
        public IFeature RouteFeature { get; private set; }
        /// <summary>
        /// Route ID value from the RouteFeature.
        /// Store as string for ease of use.
        /// </summary>
        public string RouteId { get; private set; }
        /// <summary>
        /// Defines If the route is on the entire route. User Can define a portion of the route.
        /// Default is entire route.
        /// </summary>
        public bool EntireRoute { get; set; }
        public double? MinM { get; private set; }
        public double? MaxM { get; private set; }
        public double? UserDefinedFromM { get; set; }
        public double? UserDefinedToM { get; set; }
        public IPoint FromPoint { get; set; }
        public IPoint ToPoint { get; set; }
        /// <summary>
        /// The underlying centerlines that define the run of this route.
        /// <remarks>
        /// Not readonly because we need to update!
        /// </remarks>
        /// </summary>
        public List<Centerline> UnderlyingCenterlines { get; set; }
        public List<Centerline> SharedUnderlyingCenterlines { get; set; }
        public List<SourceGeometry> SelectedGeometries {get;set;}
        public Lrs Lrs { get; private set; }
        public Network Network { get; private set; }

        public SelectedRouteHelper(IFeatureClass networkSource, Lrs lrs, Network network, IFeature routeFeature)
        {
            NetworkSource = networkSource;
            Lrs = lrs;
            Network = network;
            RouteFeature = routeFeature;
            EntireRoute = true;
            FromPoint = null;
            ToPoint = null;
            UnderlyingCenterlines = null;
            SharedUnderlyingCenterlines = null;
            SelectedGeometries = null;

            if (routeFeature != null)
            {
                if (routeFeature.Shape != null)
                {
                    // ShapeCopy gives a separate polyline, so changing RoutePolyline leaves the
                    // feature's stored shape alone.
                    RoutePolyline = routeFeature.ShapeCopy as IPolyline;

                    // The shape is expected to carry measures. The user-defined range starts as
                    // the full MMin to MMax.
                    IMSegmentation mSeg = routeFeature.Shape as IMSegmentation;
                    MinM = mSeg.MMin;
                    MaxM = mSeg.MMax;
                    UserDefinedFromM = MinM;
                    UserDefinedToM = MaxM;
                }

                // FindField returns -1 for a missing field, so a network without date fields
                // leaves FromDate and ToDate null.
                int fromDateIndex = routeFeature.Fields.FindField(network.FromDateFieldName);
                int toDateIndex = routeFeature.Fields.FindField(network.ToDateFieldName);

                if (fromDateIndex >= 0)
                    FromDate = routeFeature.Value[fromDateIndex].ToNullableDateTime();

                if (toDateIndex >= 0)
                    ToDate = routeFeature.Value[toDateIndex].ToNullableDateTime();

                // With both dates null the range is the null literal alone. Otherwise each missing
                // side is shown as the null literal inside the ValueToValue format.
                if (FromDate == null && ToDate == null)
                {
                    DateRange = Resources.LessNullGreater;
                }
                else
                {
                    DateRange = string.Format(Resources.ValueToValue,
                        FromDate == null ? Resources.LessNullGreater : FromDate.ToString(),
                        ToDate == null ? Resources.LessNullGreater : ToDate.ToString());
                }

                if (FromDate == null && ToDate == null)
                {
                    TVD = null;
                }
                else
                {
                    // The temporal view date is the from date. With only a to date it is ten
                    // minutes earlier, e.g. a to date of 12:00 gives 11:50.
                    TVD = FromDate == null ? ToDate.Value.AddMinutes(-10) : FromDate;
                }

                // The route id field must be present on the feature. Its value is kept as a
                // string.
                RouteId = routeFeature.Value[routeFeature.Fields.FieldIndex(network.PersistedFeatureClassRouteIdFieldName)].ToNullableString();
            }
        }

        /// <summary>
        /// Returns a union of RoadwayIds for unique values
        /// </summary>
        /// <returns>List of RoadwayIds</returns>
        public List<Guid?> GetCenterlinesRoadwayIds()
        {
            // Duplicates and null ids are kept as found. A null shared list yields an empty list.
            var roadwayIds = new List<Guid?>();

            if (SharedUnderlyingCenterlines != null)
            {
                foreach (var cl in SharedUnderlyingCenterlines)
                {
                    roadwayIds.Add(cl.RoadwayId);
                }
            }
            return roadwayIds;
        }

        /// <summary>
        /// Test if the route centerlines have gaps or dangles in them
        /// </summary>
        /// <returns>Yes if there is a gap, no if not or error</returns>
        public bool HasGaps()
        {
            // Any exception during the scan counts as no gap.
            try
            {
                if (SharedUnderlyingCenterlines == null || SharedUnderlyingCenterlines.Count <= 1)
                {
                    return false;
                }

                // Checks each adjacent pair (idx, idx + 1) in list order and stops at the first
                // gap.
                for (int idx = 0; idx <= SharedUnderlyingCenterlines.Count - 2; ++idx)
                {
                    IPoint p1;
                    IPoint p2;
                    if (GapBetweenCenterlines(idx, out p1, out p2))
                    {
                        return true;
                    }
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the two points that are the gap between the two centerlines.
        /// </summary>
        /// <param name="index">First of the two select centerlines in the shared centerlines collection</param>
        /// <param name="point1">First point of the closest gap found</param>
        /// <param name="point2">Second point of the closest gap found</param>
        /// <returns>True if gap found</returns>
        public bool GapBetweenCenterlines(int index, out IPoint point1, out IPoint point2)
        {
            point1 = null;
            point2 = null;

            try
            {
                if (SharedUnderlyingCenterlines == null || SharedUnderlyingCenterlines.Count <= 1)
                {
                    return false;
                }

                // Valid indexes run from 0 to Count - 2 so that index + 1 exists. Out of range
                // returns false with both points null.
                if (index < 0 || index > SharedUnderlyingCenterlines.Count - 2)
                {
                    return false;
                }

                var p1 = SharedUnderlyingCenterlines[index].Shape as IPolyline;
                var p2 = SharedUnderlyingCenterlines[index + 1].Shape as IPolyline;

                // If the two centerlines start and end at the same point it is the same
                // subline in the network, skip it
                var from1 = p1.ToPoint as IRelationalOperator;

                // A shared endpoint in either orientation means the pair is connected, so there is
                // no gap.
                if (from1.Equals(p2.FromPoint) || from1.Equals(p2.ToPoint))
                {
                    return false;
                }

                from1 = p1.FromPoint as IRelationalOperator;
                if (from1.Equals(p2.ToPoint) || from1.Equals(p2.FromPoint))
                {
                    return false;
                }

                // Find the closest gap between the two lines
                var pop = p1.FromPoint as IProximityOperator;

                // distFromTo is p1.FromPoint to p2.FromPoint and distFromFrom is p1.FromPoint to
                // p2.ToPoint. The To pair follows the same pattern from p1.ToPoint.
                var distFromTo = pop.ReturnDistance(p2.FromPoint);
                var distFromFrom = pop.ReturnDistance(p2.ToPoint);

                var pop2 = p1.ToPoint as IProximityOperator;

                var distToTo = pop2.ReturnDistance(p2.FromPoint);
                var distToFrom = pop2.ReturnDistance(p2.ToPoint);

                if (distFromTo < distFromFrom && distFromTo < distToTo && distFromTo < distToFrom)
                {
                    point1 = p1.FromPoint;
                    point2 = p2.FromPoint;
                }
                else if (distFromFrom < distFromTo && distFromFrom < distToTo && distFromFrom < distToFrom )
                {
                    point1 = p1.FromPoint;
                    point2 = p2.ToPoint;
                }
                else if (distToTo < distFromTo && distToTo < distFromFrom && distToTo < distToFrom )
                {
                    point1 = p1.ToPoint;
                    point2 = p2.FromPoint;
                }
                else
                {
                    point1 = p1.ToPoint;
                    point2 = p2.ToPoint;
                }

                // True means only that the pair shares no endpoint. The gap can be any size.
                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// Total lenght of the shared centerlines
        /// </summary>
        /// <returns>Total length of the shared centerlines</returns>
        public double GetTotalLength()
        {
            try
            {
                if (SharedUnderlyingCenterlines == null)
                {
                    return 0.0;
                }

                double length = 0.0;

                // Centerlines whose shape is not a polyline add nothing. Any exception returns 0.
                foreach (var cl in SharedUnderlyingCenterlines)
                {
                    var polyline = cl.Shape as IPolyline;
                    if (polyline != null)
                    {
                        length += polyline.Length;
                    }
                }

                return length;
            }
            catch (Exception)
            {
                return 0.0;
            }
        }
    }
}
