/*
 * Exposes calibration points of an Lrs through the generic geodatabase repository, backed by a
 * CalibrationPointData bound to the calibration point feature class. Adds two queries: the points
 * of one route, with extra date-based filtering, and all points of a network grouped by route id.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core.DAL
{
    public class CalibrationPointRepository : GdbBasedRepository<CalibrationPoint>
    {
        private readonly Lrs _lrs;

        public CalibrationPointRepository(Lrs lrs, bool useAllAttributes=false)
        {
            if (lrs == null) throw new ArgumentNullException("lrs");

            // The feature class is handed to the data object as its table. UseAllAttributes passes
            // the caller's choice through; it is false by default.
            var dataObject = new CalibrationPointData(lrs)
                {
                    DataObjectTable = lrs.CalibrationPointFeatureClass as ITable,
                    UseAllAttributes = useAllAttributes
                };
            GdbDataObject = dataObject;
            _lrs = lrs;
        }

        private CalibrationPointRepository()
        {
        }

        /// <summary>
        /// Delegates the network and route query, then drops points by date in memory. The cast
        /// relies on the data object created in the public constructor.
        /// </summary>
        public List<CalibrationPoint> GetMultipleByRouteId(int networkId, string routeId, IQueryFilter queryOrSptialFilter = null, bool applyTemporalViewDate = true, Action callback = null, int minimumProcessingTime = 100, bool routeHasSameFromToDates = false)
        {
            if (string.IsNullOrEmpty(routeId)) throw new ArgumentNullException("routeId");

            var results = ((CalibrationPointData)GdbDataObject).SelectAllByRouteIdAsList(networkId, routeId, queryOrSptialFilter, applyTemporalViewDate, callback, minimumProcessingTime);
            if (routeHasSameFromToDates)
            {
                // For routes whose dates coincide, points that start exactly at the view date and
                // are still open or end later are removed. Nothing is removed when no view date is
                // set.
                if (TemporalViewDate.HasValue)
                    results.RemoveAll(cp => cp.FromDate == TemporalViewDate && (cp.ToDate == null || cp.ToDate > TemporalViewDate));
            }
            else
            {
                // Otherwise zero-length points are removed, those whose from and to dates are both
                // set and equal.
                results.RemoveAll(cp => cp.FromDate != null && cp.ToDate != null && cp.FromDate == cp.ToDate );
            }
            return results;
        }

        public Dictionary<string, List<CalibrationPoint>> GetAllAsDictionaryList(
            int networkId, bool applyTemporalViewDate = true, string optionalWhereClause = null)
        {
            List<CalibrationPoint> calibrationPoints;
            // The ComReleaser releases the query filter when the block ends, after the list has
            // been read.
            using (var comReleaser = new ComReleaser())
            {
                IQueryFilter queryFilter = new QueryFilterClass();
                comReleaser.ManageLifetime(queryFilter);

                queryFilter.WhereClause = optionalWhereClause;
                // The network condition forms the clause. An optional clause is ANDed on in
                // parentheses, e.g. NetworkId=2 and (Measure>0).
                queryFilter.WhereClause = _lrs.FieldNames.CalibrationPoint.NetworkId + "=" + networkId;
                if (!string.IsNullOrEmpty(optionalWhereClause))
                {
                    queryFilter.WhereClause += " and (" + optionalWhereClause + ")";
                }

                calibrationPoints = GetMultipleAsList(queryFilter, applyTemporalViewDate, null, 100);
            }

            var calibrationPointByRouteId = new Dictionary<string, List<CalibrationPoint>>();

            // Groups by RouteId in query order, skipping null entries: points for R1, R2, R1 give
            // R1 -> [first, third] and R2 -> [second].
            if (calibrationPoints != null)
            {
                foreach (var calibrationPoint in calibrationPoints)
                {
                    if (calibrationPoint == null) continue;
                    if (!calibrationPointByRouteId.ContainsKey(calibrationPoint.RouteId))
                        calibrationPointByRouteId[calibrationPoint.RouteId] = new List<CalibrationPoint> {calibrationPoint};
                    else
                        calibrationPointByRouteId[calibrationPoint.RouteId].Add(calibrationPoint);
                }
            }
            return calibrationPointByRouteId;
        }
    }
}
