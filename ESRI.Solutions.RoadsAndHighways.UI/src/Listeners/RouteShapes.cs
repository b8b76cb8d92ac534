/*
 * Gathers one route's polyline for each time slice start date. The constructor validates a
 * RouteInfo, copies its LRS, network and route id, and turns its temporal ranges into a list of
 * dates, dropping a trailing DateTime.MaxValue. PopulateRouteShapes queries the network feature
 * class for the rows with that route id and records each row's shape and date range in parallel
 * lists. For each date it then picks the first row whose range contains that date. Shapes ends up
 * index-aligned with TimeSlices, with null where no row covers a date, and it is set only when the
 * class and both date fields are found.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.RoadsAndHighways.UI.HelperClasses;

namespace ESRI.Solutions.RoadsAndHighways.UI.Listeners
{
    public class RouteShapes
    {
        #region Public Properties

        public Lrs Lrs { get; set; }
        public Network Network { get; set; }
        public String RouteId { get; set; }
        public List<DateTime> TimeSlices { get; private set; }
        public List<IPolyline> Shapes { get; private set; }

        #endregion

        #region Public Constructor
        private RouteShapes()
        {
        }

        public RouteShapes(RouteInfo routeInfo)
        {
            // Throws for a null info, a null Lrs, a null Network, or a null or empty route id.
            if (null == routeInfo)
                throw new ArgumentNullException("routeInfo");
            if (null == routeInfo.Lrs)
                throw new ArgumentNullException("lrs");
            if (null == routeInfo.Network)
                throw new ArgumentNullException("network");
            if (String.IsNullOrEmpty(routeInfo.RouteId))
                throw new ArgumentNullException("routeId");
            Lrs = routeInfo.Lrs;
            Network = routeInfo.Network;
            RouteId = routeInfo.RouteId;
            TimeSlices = routeInfo.TemporalRanges.GetUniqueDates();
            // if exist: remove the last date of TimeSlices that is the max date 
            if (TimeSlices != null && TimeSlices.Count > 0)
            {
                if (TimeSlices[TimeSlices.Count - 1] == DateTime.MaxValue)
                {
                    TimeSlices.RemoveAt(TimeSlices.Count - 1);
                }
            }
        }

        #endregion

        #region Public Methods

        public void PopulateRouteShapes()
        {
            // Returns without touching Shapes, which stays null on a new instance.
            IFeatureClass featureClass = DynamicFeatureClass.GetNetworkFeatureClass(Lrs, Network, null);
            if (null == featureClass)
                return;

            int fromDateFieldIndex = featureClass.Fields.FindField(Network.FromDateFieldName);
            int toDateFieldIndex = featureClass.Fields.FindField(Network.ToDateFieldName);

            //If there is no from date or to date field.
            if (fromDateFieldIndex == -1 || toDateFieldIndex == -1)
                return;

            string escapedRouteId = RouteId.EscapeSingleQuotes();

            List<IPolyline> routeShapes = new List<IPolyline>();
            List<TemporalRange> routeTimeSlices = new List<TemporalRange>();

             using (ComReleaser comReleaser = new ComReleaser())
            {
                IQueryFilter queryFilter = new QueryFilterClass();
                // Enquote is told whether the route id field is a string field, so the literal in
                // the where clause suits the field's type.
                bool routeIdIsAString = featureClass.Fields.IsStringFieldType(Network.PersistedFeatureClassRouteIdFieldName);
                queryFilter.WhereClause = Network.PersistedFeatureClassRouteIdFieldName + "=" + escapedRouteId.Enquote(routeIdIsAString);
                comReleaser.ManageLifetime(queryFilter);

                // A recycling cursor reuses one feature object, which is why ShapeCopy is taken
                // for each row instead of keeping the feature.
                IFeatureCursor cursor = featureClass.Search(queryFilter, true);
                comReleaser.ManageLifetime(cursor);
                IFeature feature;
                while ((feature = cursor.NextFeature()) != null)
                {
                    routeShapes.Add(feature.ShapeCopy as IPolyline);
                    DateTime? fromDate = feature.get_Value(fromDateFieldIndex).ToNullableDateTime();
                    DateTime? toDate = feature.get_Value(toDateFieldIndex).ToNullableDateTime();
                    // routeShapes and routeTimeSlices grow together, so the same index refers to
                    // the same row in both.
                    routeTimeSlices.Add(new TemporalRange(fromDate, toDate));
                }
            }

            // Each date appends exactly one entry, so Shapes[i] belongs to TimeSlices[i].
            Shapes = new List<IPolyline>(TimeSlices.Count);
            foreach (DateTime date in TimeSlices)
            {
                // Ranges are treated as half-open: a date equal to a range's ToDate does not match
                // that range, but it can match a row that starts on that date. When several rows
                // match, the first one read wins.
                int index = routeTimeSlices.FindIndex(range => range.FromDate <= date && date < range.ToDate);
                IPolyline shape = null;
                if (index > -1)
                {
                    shape = routeShapes[index];
                }
                Shapes.Add(shape);
            }
        }

        #endregion
    }
}
