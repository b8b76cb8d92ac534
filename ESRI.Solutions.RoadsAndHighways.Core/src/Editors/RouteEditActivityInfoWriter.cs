using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.RoadsAndHighways.Core.Classes;
using ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.ArcGIS;
using NLog;
using Redline = ESRI.Solutions.RoadsAndHighways.Core.Classes.Redline;

namespace ESRI.Solutions.RoadsAndHighways.Core.Editors
{
    /// <summary>
    /// Records a route edit: builds the route edit activity info that describes it, queues it in
    /// ext.EditOperations and writes the matching entry to the LRS edit log table and to
    /// ext.EditLogs. The events of the route are changed from these entries when the edits are
    /// applied.
    /// </summary>
    public static class RouteEditActivityInfoWriter
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// A new route: the activity covers the redline's route from its effective date.
        /// </summary>
        public static void Create(IHighwaysToolsShared ext, Redline redline)
        {
            var createRouteInfo = SetRouteAndTime(new CreateRouteInfo(), ext, redline, redline.RouteId);

            AddToEditOperationsAndEditLog(ext, createRouteInfo, ActivityTypes.CreateRoute, redline.RetireDate);
        }

        /// <summary>
        /// An extension. A null info (nothing calibrated) writes nothing; with onlyForEditLog the
        /// entry goes to the edit log only and is not queued as an edit operation.
        /// </summary>
        public static void Extend(IHighwaysToolsShared ext, ExtendRouteInfo extendRouteInfo, bool onlyForEditLog)
        {
            if (extendRouteInfo == null)
                return;

            if (!onlyForEditLog)
                ext.EditOperations.Add(extendRouteInfo);
            AddToTheEditLog(ext, ext.Lrs, extendRouteInfo, ActivityTypes.ExtendRoute, Guid.NewGuid(), ext.RedlineSelected.RetireDate);
        }

        /// <summary>
        /// A reversal of the whole route: every measure m between the route's first and last
        /// measure becomes first + last - m.
        /// </summary>
        public static void Reverse(IHighwaysToolsShared ext, bool doNotApplyEventBehaviors)
        {
            var redline = ext.RedlineSelected;
            var reverseRouteInfo = SetRouteTimeAndMeasures(new ReverseRouteInfo(), ext, redline, redline.RouteId);
            reverseRouteInfo.ReversedPortion = new ModifiedSegment(ext.FirstM, ext.LastM, ext.LastM, ext.FirstM);
            reverseRouteInfo.DoNotApplyEventBehaviors = doNotApplyEventBehaviors;

            AddToEditOperationsAndEditLog(ext, reverseRouteInfo, ActivityTypes.ReverseRoute, redline.RetireDate);
        }

        /// <summary>
        /// A retirement of the redline's measure range (or of the whole route). downstreamCpValues
        /// holds the old and new measures of the calibration points downstream of the retired range
        /// (null when the whole route is retired); noDownstreamPortion is set when the range runs to
        /// the end of the route, so nothing downstream is recalibrated.
        /// </summary>
        public static void Retire(IHighwaysToolsShared ext, OldNewCpMValues downstreamCpValues, List<OverlappedPortion> overlappedPortions,
            bool noDownstreamPortion, bool doNotApplyEventBehaviors, bool isUseWholeRoute)
        {
            var redline = ext.RedlineSelected;
            var retireRouteInfo = SetRouteTimeAndMeasures(new RetireRouteInfo(), ext, redline, redline.RouteId);
            // The retired range has no measures after the edit; only its old measures are kept.
            retireRouteInfo.RetiredPortion = new ModifiedSegment { OldFromMeasure = redline.FromMeasure, OldToMeasure = redline.ToMeasure };
            retireRouteInfo.DownStreamPortion = ToModifiedSegment(downstreamCpValues);
            retireRouteInfo.IsPerformDownstreamCalibration = redline.UpdateDownstream && !noDownstreamPortion;
            retireRouteInfo.IsUseWholeRoute = isUseWholeRoute;
            retireRouteInfo.DoNotApplyEventBehaviors = doNotApplyEventBehaviors;
            if (overlappedPortions != null)
                retireRouteInfo.OverlappedPortions = overlappedPortions;

            AddToEditOperationsAndEditLog(ext, retireRouteInfo, ActivityTypes.RetireRoute, redline.RetireDate);
        }

        /// <summary>
        /// A reassignment of the redline's measure range to the redline's target route.
        /// downstreamCpValues holds the old and new measures downstream on the source route,
        /// reassignCpValues those downstream on the target route.
        /// </summary>
        public static void Reassign(IHighwaysToolsShared ext, Redline redline, OldNewCpMValues downstreamCpValues,
            OldNewCpMValues reassignCpValues, bool doNotApplyEventBehaviors)
        {
            var reassignRouteInfo = SetRouteTimeAndMeasures(new ReassignRouteInfo(), ext, redline, redline.ReassignToRouteId);
            reassignRouteInfo.ReassignedPortion = new ModifiedSegment(redline.FromMeasure, redline.ToMeasure,
                                                                      redline.FromReassignMeasure, redline.ToReassignMeasure);
            reassignRouteInfo.DownStreamPortion = ToModifiedSegment(downstreamCpValues);
            reassignRouteInfo.DownStreamReassignedPortion = ToModifiedSegment(reassignCpValues);
            reassignRouteInfo.IsPerformDownstreamCalibration = redline.UpdateDownstream;
            reassignRouteInfo.IsPerformDownstreamReassignedCalibration = redline.UpdateDownstreamRealign;
            reassignRouteInfo.DoNotApplyEventBehaviors = doNotApplyEventBehaviors;

            AddToEditOperationsAndEditLog(ext, reassignRouteInfo, ActivityTypes.ReassignRoute, redline.RetireDate);
        }

        /// <summary>
        /// A realignment. The realigned range runs from the redline's split measures (old) to its
        /// from and to measures (new). Upstream, the stretch from the previous calibration point
        /// to the realigned start is recalibrated; downstream, the recalibrated values are used
        /// when present (downstreamAfterValues), otherwise the stretch from the realigned end to
        /// the next calibration point, or failing that downstreamRealignCpValues. When the edit
        /// overlaps other routes (modRouteSegments), the overlapped portions are recorded too.
        /// </summary>
        public static void Realign(IHighwaysToolsShared ext, OldNewCpMValues downstreamRealignCpValues,
            OldNewCpMValues downstreamAfterValues, double? prevCpMeasure, double? nextCpMeasure,
            ActivityDataObject dataObject, List<OverlappedPortion> modRouteSegments, List<OverlappingRoutes> overlaps,
            bool isRealigningAtBeginningOfAGap, bool doNotApplyEventBehaviors,
            IPolyline shapeBeforeSimplifying, IPolyline orgShape)
        {
            var redline = ext.RedlineSelected;
            var network = ext.Network;
            var realignedPortion = new ModifiedSegment(redline.SplitFromMeasure, redline.SplitToMeasure,
                                                       redline.FromMeasure, redline.ToMeasure);

            ModifiedSegment upStreamPortion = null;
            if (prevCpMeasure.HasValue)
                upStreamPortion = new ModifiedSegment(prevCpMeasure.Value, realignedPortion.OldFromMeasure,
                                                      prevCpMeasure.Value, realignedPortion.NewFromMeasure);

            ModifiedSegment downStreamPortion;
            if (downstreamAfterValues != null)
                downStreamPortion = ToModifiedSegment(downstreamAfterValues);
            else if (!redline.UpdateDownstream && nextCpMeasure.HasValue)
                downStreamPortion = new ModifiedSegment(realignedPortion.OldToMeasure, nextCpMeasure.Value,
                                                        realignedPortion.NewToMeasure, nextCpMeasure.Value);
            else
                downStreamPortion = ToModifiedSegment(downstreamRealignCpValues);

            var realignRouteInfo = modRouteSegments != null && modRouteSegments.Count > 0
                ? new RealignOverlapRouteInfo { OverlappedPortions = modRouteSegments }
                : new RealignRouteInfo();

            SetRouteTimeAndMeasures(realignRouteInfo, ext, redline, redline.RouteId);
            realignRouteInfo.RealignedPortion = realignedPortion;
            realignRouteInfo.UpStreamPortion = upStreamPortion;
            realignRouteInfo.DownStreamPortion = downStreamPortion;
            realignRouteInfo.TargetOverlappedRoutes = overlaps;
            realignRouteInfo.IsFirstPointTouches = dataObject.IsFirstPointTouches;
            // A realigned stretch ending where a gap of the route begins does not join the route
            // at its end.
            realignRouteInfo.IsLastPointTouches = dataObject.IsLastPointTouches && !isRealigningAtBeginningOfAGap;
            realignRouteInfo.IsPerformDownstreamCalibration = redline.UpdateDownstream;
            realignRouteInfo.GapCalibrationType = network.GapCalibration;
            realignRouteInfo.GapCalibrationOffset = network.GapCalibrationOffset;
            realignRouteInfo.PreviousGappedGroupsMeasures = GetConnectedGroupsMeasures(orgShape, network.MeasuresDisplayPrecision);
            realignRouteInfo.NewGappedGroupsMeasures = GetConnectedGroupsMeasures(shapeBeforeSimplifying, network.MeasuresDisplayPrecision);
            realignRouteInfo.DoNotApplyEventBehaviors = doNotApplyEventBehaviors;

            AddToEditOperationsAndEditLog(ext, realignRouteInfo, ActivityTypes.RealignRoute, redline.RetireDate);
        }

        /// <summary>
        /// Writes the edit log entry of a calibration (which the caller has already queued as an
        /// edit operation). Entries written together share transactionId; operationDate is the
        /// end of the time slice the calibration applies to (null when open ended).
        /// </summary>
        public static void AddToTheEditLog(IHighwaysToolsShared ext, Lrs lrs, CalibrateRouteInfo calibrateRouteInfo,
            Guid transactionId, DateTime? operationDate)
        {
            AddToTheEditLog(ext, lrs, calibrateRouteInfo, ActivityTypes.CalibrateRoute, transactionId, operationDate);
        }

        /// <summary>
        /// Writes the edit log entry of an activity (which the caller has already queued as an
        /// edit operation). Entries written together share transactionId.
        /// </summary>
        public static void AddToTheEditLog(IHighwaysToolsShared ext, Lrs lrs, RouteEditActivityInfo routeEditActivityInfo,
            ActivityTypes activityType, Guid transactionId)
        {
            AddToTheEditLog(ext, lrs, routeEditActivityInfo, activityType, transactionId, null);
        }

        private static void AddToEditOperationsAndEditLog(IHighwaysToolsShared ext, RouteEditActivityInfo routeEditActivityInfo,
            ActivityTypes activityType, DateTime? toDate)
        {
            ext.EditOperations.Add(routeEditActivityInfo);
            AddToTheEditLog(ext, ext.Lrs, routeEditActivityInfo, activityType, Guid.NewGuid(), toDate);
        }

        private static void AddToTheEditLog(IHighwaysToolsShared ext, Lrs lrs, RouteEditActivityInfo routeEditActivityInfo,
            ActivityTypes activityType, Guid transactionId, DateTime? toDate)
        {
            var editLog = new EditLog
            {
                TransactionId = transactionId,
                TransactionDate = GdbUtil.GetDatabaseCurrentTime(lrs.FeatureWorkspace as IWorkspace),
                UserName = Environment.UserDomainName + @"\" + Environment.UserName,
                ActivityType = activityType,
                LrsId = routeEditActivityInfo.LrsId,
                NetworkId = routeEditActivityInfo.NetworkId,
                RouteId = routeEditActivityInfo.RouteId,
                ToRouteId = routeEditActivityInfo.NewRouteId,
                FromDate = routeEditActivityInfo.OperationTime,
                ToDate = toDate,
                RouteEditModel = new RouteEditModel { RouteEditActivity = routeEditActivityInfo }
            };

            var editLogRepository = new EditLogRepository(new AdvancedLrsDataset(lrs.FeatureWorkspace), lrs.UserSchemaPrefix);
            editLogRepository.Add(editLog);
            ext.EditLogs.Add(editLog);
            Logger.Debug("Edit log written: " + activityType + " on route " + editLog.RouteId + " " + routeEditActivityInfo);
        }

        /// <summary>
        /// What every activity info holds: the LRS, the network, the redline's route, the route it
        /// moves to (newRouteId) and the time of the edit.
        /// </summary>
        private static T SetRouteAndTime<T>(T routeEditActivityInfo, IHighwaysToolsShared ext, Redline redline, string newRouteId)
            where T : RouteEditActivityInfo
        {
            routeEditActivityInfo.LrsId = ext.Lrs.LrsId;
            routeEditActivityInfo.NetworkId = ext.Network.NetworkId;
            routeEditActivityInfo.RouteId = redline.RouteId;
            routeEditActivityInfo.NewRouteId = newRouteId;
            routeEditActivityInfo.OperationTime = GetOperationTime(redline);
            return routeEditActivityInfo;
        }

        /// <summary>
        /// As SetRouteAndTime, and also the route's first and last measure before the edit.
        /// </summary>
        private static T SetRouteTimeAndMeasures<T>(T routeEditActivityInfo, IHighwaysToolsShared ext, Redline redline, string newRouteId)
            where T : RouteEditActivityInfo
        {
            SetRouteAndTime(routeEditActivityInfo, ext, redline, newRouteId);
            routeEditActivityInfo.FirstM = ext.FirstM;
            routeEditActivityInfo.LastM = ext.LastM;
            return routeEditActivityInfo;
        }

        private static DateTime GetOperationTime(Redline redline)
        {
            // Without an effective date the edit is stamped with the current time.
            return (redline.EffectiveDate ?? DateTime.Now).Round();
        }

        /// <summary>
        /// Null stays null, and so do values that hold no measure at all; a missing measure
        /// becomes NaN.
        /// </summary>
        private static ModifiedSegment ToModifiedSegment(OldNewCpMValues cpValues)
        {
            if (cpValues == null ||
                (!cpValues.OldFromMeasure.HasValue && !cpValues.OldToMeasure.HasValue &&
                 !cpValues.NewFromMeasure.HasValue && !cpValues.NewToMeasure.HasValue))
                return null;

            return new ModifiedSegment(cpValues.OldFromMeasure ?? double.NaN, cpValues.OldToMeasure ?? double.NaN,
                                       cpValues.NewFromMeasure ?? double.NaN, cpValues.NewToMeasure ?? double.NaN);
        }

        /// <summary>
        /// The first and last measure (rounded to precision) of each run of connected parts of the
        /// route, in part order; a route without gaps gives one group.
        /// </summary>
        private static List<List<double>> GetConnectedGroupsMeasures(IPolyline routePolyline, int precision)
        {
            var groups = new List<List<double>>();
            var parts = routePolyline as IGeometryCollection;
            if (routePolyline == null || routePolyline.IsEmpty || parts == null)
                return groups;

            IPoint groupFrom = null;
            IPoint groupTo = null;
            for (int i = 0; i < parts.GeometryCount; i++)
            {
                var path = parts.get_Geometry(i) as IPath;
                if (path == null || path.IsEmpty)
                    continue;

                if (groupFrom != null && !groupTo.IsEqualByLocation(path.FromPoint))
                {
                    groups.Add(new List<double> { Math.Round(groupFrom.M, precision), Math.Round(groupTo.M, precision) });
                    groupFrom = null;
                }
                if (groupFrom == null)
                    groupFrom = path.FromPoint;
                groupTo = path.ToPoint;
            }
            if (groupFrom != null)
                groups.Add(new List<double> { Math.Round(groupFrom.M, precision), Math.Round(groupTo.M, precision) });

            return groups;
        }
    }
}
