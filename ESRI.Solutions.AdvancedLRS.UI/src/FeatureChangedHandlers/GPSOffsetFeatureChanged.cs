/*
 * Relocates a GPS-offset point event feature after an edit to its route id, X/Y reference
 * coordinates, offset or dates. The constructor resolves field indexes from the event table's
 * field names and hands the date and locating-error details to the base class's Initialize.
 * HandleFeatureChanged leaves the row untouched unless ShouldEventBeModified reports a change. If
 * the coordinates or route id are missing, it clears the shape and records a locating error.
 * Otherwise it rewrites the row through UpdateExistingRow; after a date or route change it first
 * slices the event's dates against the route's temporal ranges, writes one slice to this row and
 * creates extra features for the remaining slices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Properties;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Extension;
using ESRI.Solutions.AdvancedLRS.UI.Utils;

namespace ESRI.Solutions.AdvancedLRS.UI.FeatureChangedHandlers
{
    internal class GPSOffsetFeatureChanged : AbstractFeatureChanged
    {
        private readonly IAdvancedLrsExtension _advancedLrsExtension;
        private readonly LrsFeatureLayer _lrsFeatureLayer;
        private readonly IRow _row;
        /// <summary>
        /// The same row seen as IRowChanges, which reports per field whether the edited value
        /// differs from the stored one; the `as` cast gives null when the row does not implement
        /// it.
        /// </summary>
        private readonly IRowChanges _rowChanges;
        /// <summary>
        /// Indexes come from IFields.FieldIndex, which returns -1 for a name not in the class; the
        /// change checks and the locating-error writes test for that before use.
        /// </summary>
        private readonly int _ixRouteId;
        private readonly int _ixXCoord;
        private readonly int _ixYCoord;
        private readonly int _ixOffset;
        private readonly int _ixFromDate;
        private readonly int _ixToDate;
        private readonly int _ixLocError;

        public GPSOffsetFeatureChanged(IAdvancedLrsExtension advancedLrsExtension, LrsFeatureLayer lrsFeatureLayer, IRow row)
        {
            _advancedLrsExtension = advancedLrsExtension;
            _lrsFeatureLayer = lrsFeatureLayer;
            _row = row;
            _rowChanges = row as IRowChanges;

            IFeatureClass fClass = lrsFeatureLayer.FeatureLayer.FeatureClass;

            _ixRouteId = fClass.Fields.FieldIndex(lrsFeatureLayer.EventTable.RouteIdFieldName);
            _ixXCoord = fClass.Fields.FieldIndex(lrsFeatureLayer.EventTable.ReferenceOffsetXCoordFieldName);
            _ixYCoord = fClass.Fields.FieldIndex(lrsFeatureLayer.EventTable.ReferenceOffsetYCoordFieldName);
            _ixOffset = fClass.Fields.FieldIndex(lrsFeatureLayer.EventTable.GPSReferenceOffsetFieldName);
            _ixFromDate = fClass.Fields.FieldIndex(lrsFeatureLayer.EventTable.FromDateFieldName);
            _ixToDate = fClass.Fields.FieldIndex(lrsFeatureLayer.EventTable.ToDateFieldName);
            _ixLocError = fClass.Fields.FieldIndex(lrsFeatureLayer.EventTable.LocErrorFieldName);

            // The nullability of both date fields goes to Initialize along with the date and
            // locating-error indexes.
            bool isFromDateNullable = fClass.Fields.get_Field(_ixFromDate).IsNullable;
            bool isToDateNullable = fClass.Fields.get_Field(_ixToDate).IsNullable;

            Initialize(row as IFeature, lrsFeatureLayer, _ixFromDate, _ixToDate, _ixLocError, isFromDateNullable, isToDateNullable);
        }

        protected override bool ShouldEventBeModified()
        {
            // Short-circuiting keeps get_ValueChanged from being called with -1, so a field absent
            // from the class counts as unchanged.
            bool routeIdChanged = ((_ixRouteId > -1) && _rowChanges.get_ValueChanged(_ixRouteId));
            bool xCoordChanged = ((_ixXCoord > -1) && _rowChanges.get_ValueChanged(_ixXCoord));
            bool yCoordChanged = ((_ixYCoord > -1) && _rowChanges.get_ValueChanged(_ixYCoord));
            bool offsetChanged = ((_ixOffset > -1) && _rowChanges.get_ValueChanged(_ixOffset));
            bool fromDateChanged = ((_ixFromDate > -1) && _rowChanges.get_ValueChanged(_ixFromDate));
            bool toDateChanged = ((_ixToDate > -1) && _rowChanges.get_ValueChanged(_ixToDate));

            return (routeIdChanged || xCoordChanged || yCoordChanged || offsetChanged || fromDateChanged || toDateChanged);
        }

        #region HandleFeatureChanged

        public override void HandleFeatureChanged()
        {
            if (!ShouldEventBeModified())
                return;

            // Current row values are read as nullable types so that a missing coordinate or offset
            // can be told apart from zero.
            string routeId = _row.Value[_ixRouteId].ToNullableString();
            double? xCoordinate = _row.Value[_ixXCoord].ToNullableDouble();
            double? yCoordinate = _row.Value[_ixYCoord].ToNullableDouble();
            double? offset = _row.Value[_ixOffset].ToNullableDouble();

            DateTime? fromDate = _row.Value[_ixFromDate].ToNullableDateTime();
            DateTime? toDate = _row.Value[_ixToDate].ToNullableDateTime();

            // Example: X = 500.2 with Y null clears the shape and records GPSVertexInvalid; a
            // route id of only spaces records CantLocRouteId whatever the coordinates hold.
            if (!xCoordinate.HasValue || Double.IsNaN(xCoordinate.Value) ||
                !yCoordinate.HasValue || Double.IsNaN(yCoordinate.Value) || String.IsNullOrWhiteSpace(routeId))
            {
                (_row as IFeature).Shape = null;

                if (_ixLocError > -1)
                {
                    // The route id is tested first, so a blank route id is reported ahead of bad
                    // coordinates.
                    LocatingError locError = string.IsNullOrWhiteSpace(routeId)
                                                 ? LocatingError.CantLocRouteId
                                                 : LocatingError.GPSVertexInvalid;
                    // The stored value is the localized resource text looked up by the enum
                    // member's name, not the enum's number.
                    _row.Value[_ixLocError] = Resources.ResourceManager.GetString(locError.ToString());
                }

                // Returning here skips every later step, so no route lookup runs for an event that
                // cannot be placed.
                return;
            }

            // These are recomputed from the row changes; an edit that touched only X, Y or the
            // offset falls through to the simple update at the end.
            bool fromDateChanged = ((_ixFromDate > -1) && _rowChanges.get_ValueChanged(_ixFromDate));
            bool toDateChanged = ((_ixToDate > -1) && _rowChanges.get_ValueChanged(_ixToDate));
            bool routeIdChanged = ((_ixRouteId > -1) && _rowChanges.get_ValueChanged(_ixRouteId));

            if (fromDateChanged || toDateChanged || routeIdChanged)
            {
                // A loaded route layer on the same workspace, LRS and network supplies the feature
                // class for the range lookup; without one the network feature class is built
                // dynamically.
                int index = _advancedLrsExtension.MxDocumentEventsHandler.LrsLayers.FindIndex(lrsLayer => (
                                                                                                              lrsLayer.EntityType == LrsEntityType.RtLrsType &&
                                                                                                              lrsLayer.Lrs.FeatureWorkspace == _lrsFeatureLayer.Lrs.FeatureWorkspace &&
                                                                                                              lrsLayer.Lrs.LrsId == _lrsFeatureLayer.Lrs.LrsId &&
                                                                                                              lrsLayer.Network.NetworkId == _lrsFeatureLayer.Network.NetworkId &&
                                                                                                              lrsLayer.FeatureLayer != null &&
                                                                                                              lrsLayer.FeatureLayer.FeatureClass != null));
                // Feature class holding the route geometry; it is used both for the range lookup
                // and for creating features for extra slices.
                IFeatureClass fc;
                if (index >= 0)
                    fc = _advancedLrsExtension.MxDocumentEventsHandler.LrsLayers[index].FeatureLayer.FeatureClass;
                else
                    fc = DynamicFeatureClass.GetNetworkFeatureClass(_lrsFeatureLayer.Lrs, _lrsFeatureLayer.Network, null);

                // Temporal ranges are returned keyed by route id; a route with no ranges has no
                // key, which the TryGetValue below treats as not found.
                Dictionary<string, List<TemporalRange>> ranges = new RouteManager(_lrsFeatureLayer.Lrs,
                    _lrsFeatureLayer.Network, routeId).GetTemporalRanges(fc,
                        new List<string> { routeId });

                if (ranges.TryGetValue(routeId, out List<TemporalRange> temporalRanges))
                {
                    // Time Slice the temporal ranges with the temporal range passed in
                    TemporalRange tRange = new TemporalRange(fromDate, toDate);
                    // The event's own from/to dates are cut against the route's ranges, giving one
                    // or more slices.
                    List<TemporalRange> timeSlicedTemporalRanges = EventPersistenceManager.TimeSliceTemporalRangesWithRoute(temporalRanges, tRange);
                    int timeSliceIndex = 0;

                    // IF - we time slice, we need to decide which row to use to handle this edit
                    // IF - only the from date has been modified, we want to use the last time slice
                    // IF - both dates have been modified, we have to use
                    // the time slice at the current time "epoch" if there is one
                    if (timeSlicedTemporalRanges.Count > 1)
                    {
                        // Example with three slices: only the from date changed gives index 2, the
                        // last slice; only the to date or only the route id changed keeps index 0.
                        if ((fromDateChanged && !toDateChanged))
                        {
                            timeSliceIndex = timeSlicedTemporalRanges.Count - 1;
                        }
                        else if (fromDateChanged && toDateChanged)
                        {
                            // Without a temporal date set on the layer, the current clock time
                            // picks the slice.
                            DateTime? layerTVD = _lrsFeatureLayer.TemporalDate ?? DateTime.Now;
                            timeSliceIndex = timeSlicedTemporalRanges.FindIndex(dtRange =>
                            {
                                // A slice matches when its from date is at or before the chosen
                                // time and its to date is after it, so a time falling exactly on a
                                // slice boundary selects the later slice.
                                return (dtRange.FromDate <= layerTVD && dtRange.ToDate > layerTVD);
                            });
                            // When no slice covers that time, the first slice is used.
                            if (timeSliceIndex < 0)
                                timeSliceIndex = 0;
                        }
                    }

                    // With a single slice the index stays 0 and this row simply takes that slice's
                    // dates.
                    TemporalRange timeSliceRange = timeSlicedTemporalRanges[timeSliceIndex];
                    PointEvent point = new PointEvent { RouteId = routeId, Offset = offset, XCoordinate = xCoordinate, YCoordinate = yCoordinate, FromDate = timeSliceRange.FromDate, ToDate = timeSliceRange.ToDate };
                    // Minimum and maximum DateTime values mark open-ended bounds and are turned
                    // back into null so that an open end is stored as an empty date.
                    if (point.FromDate == DateTime.MinValue) point.FromDate = null;
                    if (point.ToDate == DateTime.MaxValue) point.ToDate = null;

                    // This row keeps its identity and takes the chosen slice, while the other
                    // slices become new features below.
                    UpdateExistingRow(_row, point);

                    // If we have additional temporal ranges create the new features
                    if (timeSlicedTemporalRanges.Count > 1)
                    {
                        // Remove the feature with the temporal range we've already updated
                        timeSlicedTemporalRanges.RemoveAt(timeSliceIndex);

                        // The remaining slices are passed together with the point just written and
                        // the route feature class so that a new event feature is created for each
                        // of them.
                        this.CreateEventFeaturesForOtherTemporalRanges(timeSlicedTemporalRanges, point, fc);

                        // The attribute table is refreshed so that the newly created features
                        // appear in it.
                        HelperMethods.RefreshAttributeTableView(_lrsFeatureLayer.FeatureLayer);
                    }
                }
                else
                {
                    // if the current temporal range doesn't intersect the events range or there are no ranges for the route
                    // then we want to load the geometry with (Load.SHAPE = NULL) and set the load error to 3 (Route Not Found) 
                    ((IFeature)_row).Shape = null;

                    // The same guard as above applies: the locating-error text is written only
                    // when that field exists.
                    if (_ixLocError > -1)
                    {
                        _row.Value[_ixLocError] = Resources.ResourceManager.GetString(LocatingError.NoRangesForRoute.ToString());
                    }
                }
            }
            else
            {
                // Without a date or route change, the row's own dates are kept as they are and no
                // temporal lookup is made.
                PointEvent ev = new PointEvent
                {
                    RouteId = routeId,
                    Offset = offset,
                    XCoordinate = xCoordinate,
                    YCoordinate = yCoordinate,
                    FromDate = fromDate,
                    ToDate = toDate
                };

                UpdateExistingRow(_row, ev);
            }
    }
        #endregion
    }
}
