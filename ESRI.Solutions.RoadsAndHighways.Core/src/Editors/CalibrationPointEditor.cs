using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.RoadsAndHighways.Core.Classes;
using Redline = ESRI.Solutions.RoadsAndHighways.Core.Classes.Redline;
using ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.ALRS;
using ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.ArcGIS;
using ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.RoadsAndHighways;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;
using NLog;
using ESRI.ArcGIS.esriSystem;
using ESRI.Solutions.RoadsAndHighways.Core.HelperClasses;
using AlrsExtMethods = ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;

namespace ESRI.Solutions.RoadsAndHighways.Core.Editors
{
    public class CalibrationPointEditor
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly IHighwaysToolsShared _ext;
        private readonly Network _network;
        private readonly CalibrationPointRepository _repository;
        private readonly Redline _rl;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ext"></param>
        public CalibrationPointEditor(IHighwaysToolsShared ext){
            _ext = ext;
            _rl = _ext.RedlineSelected;
            _network = _ext.Network;
            _repository = _ext.GetCalibrationPointRepository();
            _logger.Debug("_repository.TemporalViewDate " + _repository.TemporalViewDate);
        }
        //For Realign
        public void AddCpsForRealign(SplitInfo splitInfo, ActivityDataObject dataObject, double fromM, double toM,
                                     string routeId)
        {
            var sgList = _ext.ConvertSelectedCenterlines();
            if (sgList == null || sgList.Count == 0)
                return;
            var fromPoint = sgList[0].FromPointShpCopy();
            var toPoint = sgList[sgList.Count - 1].ToPointShpCopy();
            var dupCompare = DupCompare.LocationOnly;
            var checkForDuplicates = true;
            var fromMeasure = fromM;

            // With a square gap and a start that does not touch the route, the intermediate
            // measures are computed from a start pulled back by the gap offset, while the end
            // points still use fromM.
            if (sgList.Count > 1 && _network.GapCalibration == GapCalibrationType.Square && !dataObject.IsFirstPointTouches)
                fromMeasure -= _network.GapCalibrationOffset;
            var thelocations = GetMsAlong(sgList, toM, fromMeasure.ToString(), toM.ToString());
            var orderedCpsWithDups = sgList.CreateOrderListNewAndExtend(fromM, toM, thelocations);
            var orderedListOfCps = RemoveDuplicateCps(orderedCpsWithDups);
            AdjustMsForGaps(orderedListOfCps, sgList);

            var oldRoutePolyline = CoreRouteUtils.GetRoutePolyline(_ext.PersistedNetworkFeatureClass, _ext.Lrs, _ext.Network, routeId, _ext.TemporalDate);
            var isSelfclosingLoop = oldRoutePolyline.IsSelfclosingLoop();
            var isLollipopOldPolyline = oldRoutePolyline.IsLollipop(out _, out var newGisLine, out var gisLineIsOrig);
            var newRoutePolyline = AdvancedLRS.Core.RouteGeometry.Locate(_ext.Lrs, _ext.Network.NetworkId, routeId, _ext.TemporalDate); 
            var isSelfclosingLoopNewPolyline = newRoutePolyline.IsSelfclosingLoop();
            for (var i = 0; i < orderedListOfCps.Count; i++)
            {
                var cpPair = orderedListOfCps[i];
                // On a lollipop whose realign starts past the route start, points at the shared
                // stick/loop junction are skipped so the junction does not receive a second point.
                if (isLollipopOldPolyline && !gisLineIsOrig && fromM > oldRoutePolyline.FromPoint.M + _ext.GetCalPntMTolerance() && oldRoutePolyline.IsLollipopSharedPoint(cpPair.Pnt))
                    continue;
                if (i == 0)
                {
                    // On a self-closing loop, the start uses "existing greater or equal" and the
                    // end uses "less or equal", so each replaces only the duplicate on its own
                    // side of the shared closing location.
                    dupCompare = isSelfclosingLoop ? DupCompare.ExMGtOrEqToNewAndLoc : DupCompare.LocationOnly;
                    AddNewCalPointForNetwork(fromPoint, fromM, routeId, dupCompare, checkForDuplicates);
                }
                else if (i == orderedListOfCps.Count - 1)
                {
                    dupCompare = isSelfclosingLoop ? DupCompare.ExMLtOrEqToNewMAndLoc : DupCompare.LocationOnly;
                    //this would happen for a brand new line with a single calpt that perhaps not used to calibrate anything
                    if (!isSelfclosingLoop && isSelfclosingLoopNewPolyline)
                        dupCompare = DupCompare.ExMGtOrEqToNewAndLoc;
                    AddNewCalPointForNetwork(toPoint, toM, routeId, dupCompare, checkForDuplicates);
                }
                else
                    AddNewCalPointForNetwork(cpPair.Pnt, cpPair.MeasureValue, routeId, DupCompare.LocationOnly);

            }
            // The default gap is the fixed offset. PreserveOnMap replaces it with the measured
            // distance between the segments.
            var addGap = _network.GapCalibrationOffset;
            var ptToUse1 = sgList.CreateSplitPointRealign(fromM,  true, dataObject,
                splitInfo, _ext.GetCpXyTolerance(), out var gapBetweenSegmentsOnRoute);
            if (ptToUse1 != null)
            {
                if (_network.GapCalibration == GapCalibrationType.PreserveOnMap)
                    addGap = TranslateValueToNetworkUnits(_network, _ext.PersistedNetworkFeatureClass,
                        gapBetweenSegmentsOnRoute);

                // The split point before the realigned part sits a gap below fromM, and the one
                // after sits a gap above toM.
                AddNewCalPointForNetwork(ptToUse1.Pnt, ptToUse1.MeasureValue - addGap, routeId, DupCompare.LocationOnly);
            }

            ptToUse1 = sgList.CreateSplitPointRealign(toM, false, dataObject, splitInfo, _ext.GetCpXyTolerance(), out gapBetweenSegmentsOnRoute);
            if (ptToUse1 != null)
            {
                if (_network.GapCalibration == GapCalibrationType.PreserveOnMap)
                    addGap = TranslateValueToNetworkUnits(_network, _ext.PersistedNetworkFeatureClass,
                        gapBetweenSegmentsOnRoute);

                AddNewCalPointForNetwork(ptToUse1.Pnt, ptToUse1.MeasureValue + addGap, routeId, DupCompare.LocationOnly);
            }
        }
        
        /// <summary>
        /// Call this method from Extend
        /// Adds a calibration point at the extremities of the passed in line feature, at the beginning
        /// and end of the line feature using the measures passed in
        /// </summary>
        public void AddCalPointsFromSgListForExtend(string routeId, double fromM, double toM,
            List<SourceGeometry> sourceGeometries, ActivityDataObject dataObject )
        {
            if (sourceGeometries == null || sourceGeometries.Count == 0)
                return;
            var routePolyline = CoreRouteUtils.GetRoutePolyline(_ext.PersistedNetworkFeatureClass, _ext.Lrs, _ext.Network, routeId, _ext.TemporalDate);
            bool isSelfclosingLoop = routePolyline.IsSelfclosingLoop();
            var isDisturbingTheBigLoop = false;
            //for big loop start new poly from last part to originalToPnt
            if (dataObject.GapLength == null && ((IPolyline)sourceGeometries[0].GetShape()).FromPoint.TouchesPoint(routePolyline.ToPoint)
                && ((IPolyline)sourceGeometries[sourceGeometries.Count - 1].GetShape()).ToPoint.TouchesPoint(routePolyline.FromPoint))
                isDisturbingTheBigLoop = true;
            //for extending the route as a whole
            if (sourceGeometries.Count == 1)
            {
                if (routePolyline != null)
                {
                    // Closing the big loop is always treated as extending at the end, whatever the
                    // caller's setting.
                    var wentThruLocation = isDisturbingTheBigLoop ? ExtendingAt.AtEnd : dataObject.ExtendingAt;
                    sourceGeometries.GetFromToPointForSingleSg(routePolyline, wentThruLocation,
                        out var fromPoint, out var toPoint);

                    //very end of downstream end of route should not pass measure along check if it is a loop

                    //when extending the route at the end, the from point should be 
                    //downstream and should not pass the measure along check
                    var routeIsSelfClosingLoop =isSelfclosingLoop && dataObject.ExtendingAt == ExtendingAt.AtBeginning;
                    var duplicateComparer = isDisturbingTheBigLoop ? DupCompare.ZerEqDbFBlDbT : DupCompare.ExMGtOrEqToNewAndLoc;
                    //the redline still has old fromM and we dont want to use that
                    if(!isDisturbingTheBigLoop)
                        AddCpAtOrigMeasureLocIfDup(toM, toPoint, routeId, dataObject.OrigToPnt, ExtendingAt.AtBeginning, _rl.UpdateDownstream);
                  
                    // retireOnly is set when a self-closing loop is extended at the start, so the
                    // old downstream end is only retired and no new point is written at the shared
                    // location.
                    AddNewCalPointForNetwork(toPoint, toM, routeId, duplicateComparer, true, routeIsSelfClosingLoop);

                    routeIsSelfClosingLoop = isSelfclosingLoop && dataObject.ExtendingAt == ExtendingAt.AtEnd;
                    duplicateComparer = isDisturbingTheBigLoop ? DupCompare.ZerEqDbFE : DupCompare.ExMLtOrEqToNewMAndLoc;
                    //we dont want to replace an original at the from because it
                    //does not get applied to the newly extended end.
                    if(!isDisturbingTheBigLoop)
                        AddCpAtOrigMeasureLocIfDup(fromM, fromPoint, routeId, dataObject.OrigFromPnt, ExtendingAt.AtEnd , _rl.UpdateDownstream);
                   
                    AddNewCalPointForNetwork(fromPoint, fromM, routeId, duplicateComparer, true, routeIsSelfClosingLoop);
                }
                return;
            }
            //extending individually selected segments
            List<double> thelocations;
            if (dataObject.ExtendingAt == ExtendingAt.AtEnd)
            {
                // With a square gap at the end, intermediate measures start one gap below fromM so
                // that the gap shift added later brings them back into line.
                if (dataObject.GapLength != null && _network.GapCalibration == GapCalibrationType.Square)
                    thelocations = GetMsAlong(sourceGeometries, toM, (fromM - (double) dataObject.GapLength).ToString(), toM.ToString());
                else
                    thelocations = GetMsAlong(sourceGeometries, toM, fromM.ToString(), toM.ToString()); 
            }
            else
            {
                thelocations = GetMsAlong(sourceGeometries, toM, fromM.ToString(), toM.ToString()); 
            }

            var orderedCpsWithDups = sourceGeometries.CreateOrderListNewAndExtend(fromM, toM, thelocations);
            var orderedListOfCpsX = RemoveDuplicateCps(orderedCpsWithDups);
            AdjustMsForGaps(orderedListOfCpsX, sourceGeometries);

            for (var i = 0; i < orderedListOfCpsX.Count; i++)
            {
                var cpPair = orderedListOfCpsX[i];

                //This section replaces an original CP with
                //the newly extended one if one has the same geometry.
                //we dont want to replace an original at the from because it
                //does not get applied to the newly extended end.
                if (i == 0)
                {
                    var routeIsSelfClosingLoop = isSelfclosingLoop && dataObject.ExtendingAt == ExtendingAt.AtEnd;
                    var duplicateComparer = isDisturbingTheBigLoop ? DupCompare.ZerEqDbFE : DupCompare.ExMLtOrEqToNewMAndLoc;
                    if (!isDisturbingTheBigLoop)
                        AddCpAtOrigMeasureLocIfDup(fromM, cpPair.Pnt, routeId, dataObject.OrigFromPnt, ExtendingAt.AtEnd , _rl.UpdateDownstream);
                    AddNewCalPointForNetwork(cpPair.Pnt, cpPair.MeasureValue, routeId, duplicateComparer, true, routeIsSelfClosingLoop );
                }
                else if (i == orderedListOfCpsX.Count - 1)
                {
                    var routeIsSelfClosingLoop = isSelfclosingLoop && dataObject.ExtendingAt == ExtendingAt.AtBeginning;
                    var duplicateComparer = isDisturbingTheBigLoop ? DupCompare.ZerEqDbFBlDbT : DupCompare.ExMGtOrEqToNewAndLoc;
                    //the redline still has old fromM and we dont want to use that
                    if (!isDisturbingTheBigLoop)
                        AddCpAtOrigMeasureLocIfDup(toM, cpPair.Pnt, routeId, dataObject.OrigToPnt, ExtendingAt.AtBeginning, _rl.UpdateDownstream);
                    AddNewCalPointForNetwork(cpPair.Pnt, cpPair.MeasureValue, routeId, duplicateComparer, true, routeIsSelfClosingLoop);
                }
                else
                {
                    AddNewCalPointForNetwork(cpPair.Pnt, cpPair.MeasureValue, routeId, DupCompare.LocationOnly, true, false);
                }
            }
        }

        /// <summary>
        /// Call this method from Extend
        /// Adds a calibration point at the extremities of the passed in line feature, at the beginning
        /// and end of the line feature using the measures passed in
        /// </summary>
        public void AddCalPointsForExtendLoop(string routeId, double fromM, double toM, IPolyline loop, IPolyline stick, bool startsOnStick, 
            double xyTolerance, double mTolerance, bool recalibrateDownstream)
        {
            IPoint cpPnt = new PointClass();
            IPoint cpPnt2 = new PointClass();

            // Loop points are placed 3 xy tolerances inside each piece, with measures 3 M
            // tolerances inward, so the stick end and loop start do not collide at the shared
            // junction.
            double offset = 3;
            if (startsOnStick)
            {
                stick.QueryPoint(esriSegmentExtension.esriNoExtension, stick.Length - offset * xyTolerance, false, cpPnt);
                AddNewCalPointForNetwork(cpPnt, toM - offset * mTolerance, routeId, DupCompare.MeasureEqAndLocation);

                loop.QueryPoint(esriSegmentExtension.esriNoExtension, offset * xyTolerance, false, cpPnt2);
                // When measures are recalibrated downstream, the loop's own measures are shifted
                // up by toM.
                var m = recalibrateDownstream ? cpPnt2.M + toM : cpPnt2.M;
                AddNewCalPointForNetwork(cpPnt2, m, routeId, DupCompare.MeasureEqAndLocation);
            }
            else
            {
                loop.QueryPoint(esriSegmentExtension.esriNoExtension, loop.Length - offset * xyTolerance, false, cpPnt);
                AddNewCalPointForNetwork(cpPnt, cpPnt.M, routeId, DupCompare.MeasureEqAndLocation);

                stick.QueryPoint(esriSegmentExtension.esriNoExtension, offset * xyTolerance, false, cpPnt2);
                AddNewCalPointForNetwork(cpPnt2, fromM + offset * mTolerance, routeId, DupCompare.MeasureEqAndLocation);
            }
        }

        private List<PntMeasure> RemoveDuplicateCps(List<PntMeasure> orderedListOfCpsX)
        {
            // First() throws on an empty list, so callers must pass at least one point.
            var returnList = new List<PntMeasure>() {orderedListOfCpsX.First()};
            for (int i = 1; i < orderedListOfCpsX.Count; i++)
            {
                var lastOnTheList = returnList.Last();
                var thisNewOne = orderedListOfCpsX[i];
                //if there are duplicate pnt but on both looped back lines allow duplicate locations at different measure ranges
                var sameMeasure = Math.Abs(lastOnTheList.MeasureValue - thisNewOne.MeasureValue) < Math.Pow(10, -_network.MeasuresDisplayPrecision);
                var sameLocation = lastOnTheList.Pnt.IsEqualByLocation(thisNewOne.Pnt);
                if (sameMeasure && sameLocation)
                    continue;
                returnList.Add(thisNewOne);
            }
            return returnList;
        }

        /// <summary>
        /// Adds a cal pnt at each endpoint of any SourceGeometry passed in
        /// </summary>
        /// <param name="routeId"></param>
        /// <param name="fromM"></param>
        /// <param name="toM"></param>
        /// <param name="sgList"></param>
        public void AddCalPointsForSgListForNewRoute(string routeId, double fromM, double toM, List<SourceGeometry> sgList)
        {
            if(sgList == null || sgList.Count == 0)
                return;

            if (sgList.Count == 1)
            {
                var sg = sgList[0];
                var fromPoint = sg.FromPointShpCopy();
                AddNewCalPointForNetwork(fromPoint, fromM, routeId);

                var toPoint = sg.ToPointShpCopy();
                AddNewCalPointForNetwork(toPoint, toM, routeId);
                return;
            }

            if (sgList.Count > 1)
            {
                //add one at each and every endpoint
                var thelocations = GetMsAlong(sgList, toM, fromM.ToString(), toM.ToString());
                var orderedListOfCps = sgList.CreateOrderListNewAndExtend(fromM, toM, thelocations);
                var listWithoutDups = RemoveDuplicateCps(orderedListOfCps);
                AdjustMsForGaps(listWithoutDups, sgList);

                for (int i = 0; i < listWithoutDups.Count; i++)
                {
                    var cpPair = listWithoutDups[i];
                    AddNewCalPointForNetwork(cpPair.Pnt, cpPair.MeasureValue, routeId);
                } 
            }
        }
        
        /// <summary>
        /// Gets called when a new or existing route has been created in the template workspace
        /// creates calpts at beginning, any gaps and at the end of the redline or route
        /// </summary>
       public void AddCalPointsForNewRoute(string routeId, double fromM, double toM, SelectedRouteHelper route)
        {
            var fromPoint = GetPointShapeCopy(route.FromPoint);
            var toPoint = GetPointShapeCopy(route.ToPoint);

            AddNewCalPointForNetwork(fromPoint, fromM, routeId);
            AddNewCalPointForNetwork(toPoint, toM, routeId);

            if (route.HasGaps())
            {
                var measureRange = toM - fromM;
                double lengthSoFar = 0;
                double totalLength = route.GetTotalLength();
                // Only the joins between consecutive lines are checked, so the loop stops at the
                // second-to-last line.
                for (int i = 0; i <= route.SharedUnderlyingCenterlines.Count - 2; i++)
                {
                    var polyline = route.SharedUnderlyingCenterlines[i].Shape as IPolyline;
                    lengthSoFar += polyline.Length;
                    if (route.GapBetweenCenterlines(i, out var ptA, out var ptB))
                    {
                        // Both sides of a gap get the same measure, taken from the length
                        // fraction. Example: 400 of 1000 over the range 0 to 500 gives 200.
                        double distanceFromFirstMSoFar = lengthSoFar / totalLength;
                        double cpMeasure = fromM + (distanceFromFirstMSoFar * measureRange);
                        AddNewCalPointForNetwork(ptA, cpMeasure, routeId);
                        AddNewCalPointForNetwork(ptB, cpMeasure, routeId);
                    }
                }
            }
        }

        /// <summary>
        /// Retires current calibration points, then gets any related calibration points from the source route
        /// to copy, then adds calibration points for any createlinefeatures at beginning and end, as well as any gaps
        /// Called when reassigning to a new route
        /// </summary>
        public void AddCalPointsFromSgListForReassign(FromOrToTouching routeFromOrToTouching, IPoint touchingPoint,
            string sourceRouteId, string targetRouteId, double fromM, double toM, List<SourceGeometry> sgList,
            bool creatingLoop, DupCompare dupComparer = DupCompare.LocationOnly, bool checkForDuplicates = true, bool transferIntermediateCPs = true)
        {
            if (sgList == null || sgList.Count == 0)
                return;

            var routePolyline = CoreRouteUtils.GetRoutePolyline(_ext.PersistedNetworkFeatureClass, _ext.Lrs,
                _ext.Network, targetRouteId, _ext.TemporalDate);
            // This falls back to the source route when the target route has no geometry yet.
            if(routePolyline == null)
                routePolyline = CoreRouteUtils.GetRoutePolyline(_ext.PersistedNetworkFeatureClass, _ext.Lrs,
                    _ext.Network, sourceRouteId, _ext.TemporalDate);

            var isSelfclosingLoop = routePolyline.IsSelfclosingLoop();
            var measureIdentifier = new MeasureIdentifier(_ext.Lrs, _ext.Network.MeasuresDisplayPrecision, false);
            var startAndEndPts = SourceGeoHelper.GetStartAndEndPts(sgList, _ext.GetCpXyTolerance());
            //get the ends that were part of the layer
            var fromPoint = sgList[0].FromPointShpCopy();
            var toPoint = sgList[sgList.Count - 1].ToPointShpCopy();
            var xyTolerance = _ext.PersistedNetworkFeatureClass.GetXYTolerance();

            //sometimes for existing routes toPoint and fromPoint are flipped around so we need to check
            routePolyline.QueryPointAndDistance(sgList[0].FromPointShpCopy(), false, out _, out var fromDist);
            routePolyline.QueryPointAndDistance(sgList[0].ToPointShpCopy(), false, out _, out var toDist);

            //if toDist is shorter than fromDist, it should be the first SG's fromPoint
            if (fromDist > toDist + xyTolerance)
                fromPoint = sgList[0].ToPointShpCopy();

            routePolyline.QueryPointAndDistance(sgList[sgList.Count - 1].FromPointShpCopy(), false, out _, out fromDist);
            routePolyline.QueryPointAndDistance(sgList[sgList.Count - 1].ToPointShpCopy(), false, out _, out toDist);

            //if toDist is shorter than fromDist, it should be the last SG's fromPoint
            if (fromDist > toDist + xyTolerance)
                toPoint = sgList[sgList.Count - 1].FromPointShpCopy();

            // On a self-closing loop, the touching side is worked out again from which end meets
            // the route's start or end.
            if (isSelfclosingLoop)
            {
                if (routePolyline.FromPoint.TouchesPoint(toPoint))
                    routeFromOrToTouching = FromOrToTouching.FromTouching;
                else if (routePolyline.ToPoint.TouchesPoint(fromPoint))
                    routeFromOrToTouching = FromOrToTouching.ToTouching;
            }

            if (sgList.Count == 1)
            {
                if (touchingPoint != null)
                {
                    if (routeFromOrToTouching == FromOrToTouching.FromTouching)
                    {
                        // A touching point that equals the from end on a from-touching
                        // reassignment means the piece runs backwards, so its ends are swapped.
                        if (touchingPoint.IsEqualByCoordinates(fromPoint, _ext.GetCpXyTolerance()))
                        {
                            var swap = fromPoint;
                            fromPoint = toPoint;
                            toPoint = swap;
                        }
                    }
                    else if (routeFromOrToTouching == FromOrToTouching.ToTouching)
                    {
                        if (touchingPoint.IsEqualByCoordinates(toPoint, _ext.GetCpXyTolerance()))
                        {
                            var swap = fromPoint;
                            fromPoint = toPoint;
                            toPoint = swap;
                        }
                    }
                }

                if (!creatingLoop)
                {
                    //should touch the other Origfrom/To
                    var routeIsSelfClosingLoop = isSelfclosingLoop && routeFromOrToTouching == FromOrToTouching.ToTouching;

                    dupComparer = isSelfclosingLoop ? DupCompare.ExMGtOrEqToNewAndLoc : dupComparer;
                    AddNewCalPointForNetwork(fromPoint, fromM, targetRouteId, dupComparer, checkForDuplicates, routeIsSelfClosingLoop);

                    //the end should touch the other OrigTo
                    routeIsSelfClosingLoop = isSelfclosingLoop && routeFromOrToTouching == FromOrToTouching.FromTouching;

                    dupComparer =isSelfclosingLoop ? DupCompare.ExMLtOrEqToNewMAndLoc : dupComparer;
                    AddNewCalPointForNetwork(toPoint, toM, targetRouteId, dupComparer, checkForDuplicates, routeIsSelfClosingLoop);
                }
                else
                {
                    // When creating a loop, the end uses DupCompare.None. That finds no
                    // duplicates, so the closing point is added even though the start point shares
                    // the location.
                    AddNewCalPointForNetwork(fromPoint, fromM, targetRouteId, DupCompare.MeasureEqAndLocation, true, false);
                    AddNewCalPointForNetwork(toPoint, toM, targetRouteId, DupCompare.None, true, false);
                }
                return;
            }
            
            if (sgList.Count > 1)
            {
                if (!creatingLoop && startAndEndPts.AllOthersTouching)
                {
                    if (startAndEndPts.StartPt != null && startAndEndPts.StartPtPartner != null)
                        fromPoint = startAndEndPts.StartPt;
                    if (startAndEndPts.EndPt != null && startAndEndPts.EndPtPartner != null)
                        toPoint = startAndEndPts.EndPt;
                }

                var thelocations = GetMsAlong(sgList, toM, fromM.ToString(), toM.ToString());
                var orderedListOfCps = sgList.CreateOrderListNewAndExtend(fromM, toM, thelocations);
                var listWithoutDups = RemoveDuplicateCps(orderedListOfCps);
                AdjustMsForGaps(listWithoutDups, sgList);

                for (int i = 0; i < listWithoutDups.Count; i++)
                {
                    var cpPair = listWithoutDups[i];

                    //this section replaces an original CP with
                    //the newly split one if one has the same geometry.
                    //we dont want to replace an original at the from because it
                    //does not get applied to the newly split end.
                    if (i == 0)
                    {
                        if (!creatingLoop)
                        {
                            //should touch the other Origfrom/To
                            var routeIsSelfClosingLoop = isSelfclosingLoop && routeFromOrToTouching == FromOrToTouching.ToTouching;
                            
                            AddNewCalPointForNetwork(fromPoint, fromM, targetRouteId,isSelfclosingLoop ? DupCompare.ExMGtOrEqToNewAndLoc : dupComparer, 
                                checkForDuplicates, routeIsSelfClosingLoop);
                        }
                        else
                            AddNewCalPointForNetwork(fromPoint, fromM, targetRouteId, DupCompare.MeasureEqAndLocation);
                    }
                    else if (i == listWithoutDups.Count - 1)
                    {
                        if (!creatingLoop)
                        {
                            //should touch the other Origfrom/To
                            var routeIsSelfClosingLoop = isSelfclosingLoop && routeFromOrToTouching == FromOrToTouching.FromTouching;

                            AddNewCalPointForNetwork(toPoint, toM, targetRouteId,  isSelfclosingLoop ? DupCompare.ExMLtOrEqToNewMAndLoc : dupComparer,
                                checkForDuplicates, routeIsSelfClosingLoop);
                        }
                        else
                            AddNewCalPointForNetwork(toPoint, toM, targetRouteId, DupCompare.None);
                    }
                    else if(!transferIntermediateCPs)
                          AddNewCalPointForNetwork(cpPair.Pnt, cpPair.MeasureValue, targetRouteId, DupCompare.LocationOnly, checkForDuplicates, false);
                }
            }
        }


        /// <summary>
        /// Call at extend to check if a Cp exists at this place but at a measure below 'm'
        /// then we need to catch this earlier Cp (its original m value)
        /// </summary>
        public void AddCpAtOrigMeasureLocIfDup(double m, IPoint pnt, string routeId, IPoint origPnt, ExtendingAt startOrEnd,
            bool rlUpDownstream)
        {
            var dupList = GetDupList(true, m, pnt, DupCompare.LocationOnly, routeId, _ext.GetCpXyTolerance(), _network.NetworkId,
                _repository, _ext.Lrs, _ext.GetCalPntMTolerance());
            // At the beginning, and only when downstream points are not being shifted, any
            // duplicate with a lower measure gets a point at the original from location.
            if (startOrEnd == ExtendingAt.AtBeginning && rlUpDownstream == false)
            {
                foreach (var dup in dupList)
                {
                    if (m > dup.LRMMeasure && origPnt != null)
                    {
                        AddNewCalPointForNetwork(origPnt, m, routeId, DupCompare.MeasureEqAndLocation);
                    }
                }
            }
            if (startOrEnd == ExtendingAt.AtEnd)
            {
                foreach (var dup in dupList)
                {
                    if (m < dup.LRMMeasure && origPnt != null)
                    {
                        AddNewCalPointForNetwork(origPnt, m, routeId, DupCompare.MeasureEqAndLocation);
                    }
                }
            }
        }

        /// <summary>
        /// Called by Extend, moves downstream cal points by the passed in amount. If the extend is at the beginning
        /// then it offsets the original cal points that were at/near the beginning of the route downsteam from that point 
        /// also
        /// </summary>
        public ModifiedSegment UpdateAllExisting(ExtendingAt extendingAt, bool updateDownStream, double? gapLength)
        {
            var modifiedSegment = new ModifiedSegment();
            if (extendingAt == ExtendingAt.AtBeginning && updateDownStream)
            {
                if (_ext == null)
                    return modifiedSegment;

                var offset = 0.0;
                // Offset is how far the redline's to-measure now exceeds the route's first
                // measure. Example: ToMeasure 150 and FirstM 100 give 50, so every downstream
                // point is moved up by 50.
                if (_rl.ToMeasure > _ext.FirstM)
                    offset = Math.Abs((_rl.ToMeasure - _ext.FirstM));
                if (offset.IsNaNOrInfinity())
                    return modifiedSegment;
                var measureAdj = 0.0;
                var splitJoinDistChange = false;
                var pReferenceSystem = _ext.PersistedNetworkFeatureClass.GetSpatialReference() as ISpatialReferenceTolerance;

                // When the spatial reference reports its M tolerance as valid, that tolerance
                // becomes the threshold for treating a gap adjustment or a loop start measure as
                // real; otherwise the threshold stays 0.
                if (pReferenceSystem is {MToleranceValid: esriSRToleranceEnum.esriSRToleranceOK})
                    measureAdj = pReferenceSystem.MTolerance;


                if (gapLength != null)
                {
                    // With a gap, the redline end plus the gap becomes the new start of the
                    // downstream part. Example: 150 + 10 − 100 gives an offset of 60.
                    var adjust = (_rl.ToMeasure + (double) gapLength) - _ext.FirstM;
                    if (Math.Abs(adjust) > measureAdj)
                    {
                        splitJoinDistChange = true;
                        offset = adjust;
                    }
                }

                modifiedSegment.OldFromMeasure = _ext.FirstM;
                modifiedSegment.OldToMeasure = _ext.LastM;
                modifiedSegment.NewFromMeasure = _ext.FirstM;
                modifiedSegment.NewToMeasure = _ext.LastM;
                
                if ( (_rl.ToMeasure > _ext.FirstM && offset != 0) || splitJoinDistChange)
                {
                    modifiedSegment.NewFromMeasure += offset;
                    modifiedSegment.NewToMeasure += offset;

                    // In Square mode the gap is represented by the step between paired points
                    // rather than by the range length, so it is taken back off the new to-measure.
                    if (_ext.Network.GapCalibration == GapCalibrationType.Square && splitJoinDistChange)
                        modifiedSegment.NewToMeasure -= (double)gapLength;
                    var newRoutePolyline = CoreRouteUtils.GetRoutePolyline(_ext.PersistedNetworkFeatureClass, _ext.Lrs, _ext.Network, _rl.RouteId, _ext.TemporalDate);
                    bool isSelfclosingLoop = newRoutePolyline.IsSelfclosingLoop();

                    var calibrationPoints = CpQueryHelper.OrderedCalPointsForRoute(_ext, _rl.RouteId, _ext.TemporalDate, true);
                    for (var index = 0; index < calibrationPoints.Count; index++)
                    {
                        var calibrationPoint = calibrationPoints[index];
                        if (calibrationPoint.LRMMeasure == null)
                            continue;

                        // The start point of a self-closing loop keeps its measure; moving it
                        // would separate it from the loop's closing point, which shares its
                        // location. It is still retired below, so it is not re-added at the new
                        // measure.
                        var isLoopStartCp = isSelfclosingLoop && extendingAt == ExtendingAt.AtBeginning &&
                            newRoutePolyline.FromPoint.IsEqualByLocation((IPoint)calibrationPoint.Shape) &&
                            Math.Abs(newRoutePolyline.FromPoint.M - calibrationPoint.LRMMeasure.Value) < measureAdj;

                        if (!isLoopStartCp)
                        {
                            var newCalPnt = new CalibrationPoint(calibrationPoint)
                            {
                                LRMMeasure = calibrationPoint.LRMMeasure + offset
                            };
                            newCalPnt.FromDate = _rl.EffectiveDate;
                            _repository.Add(newCalPnt);
                            _rl.AddToModifiedCalibrationPoints(newCalPnt);
                        }

                        _repository.UpdateToDateOnCalPoint(calibrationPoint, _rl.EffectiveDate);
                        _rl.AddToModifiedCalibrationPoints(calibrationPoint);
                        
                        // In Square mode the first point (index 0) already carries the gap. The
                        // remaining points are shifted by the offset minus the gap, and when that
                        // difference falls within the M tolerance the loop stops instead of
                        // shifting the rest.
                        if (_ext.Network.GapCalibration == GapCalibrationType.Square && gapLength != null && index == 0)
                        {
                            //this messes up the pairing process due to the total amount of space being realigned 
                            //between downstream and upstream calpts
                            if (Math.Abs(offset - (double) gapLength) < measureAdj)
                                break;
                            offset -= (double)gapLength;
                        }
                           
                    }

                }
            }
            else if ((extendingAt == ExtendingAt.AtBeginning &&  ! updateDownStream)
                    || (extendingAt == ExtendingAt.AtEnd)) 
            {
                modifiedSegment.OldFromMeasure = _rl.FromMeasure;
                modifiedSegment.NewFromMeasure = _rl.FromMeasure;
                modifiedSegment.OldToMeasure = _rl.ToMeasure;
                modifiedSegment.NewToMeasure = _rl.ToMeasure;
            }
            return modifiedSegment;
        }

        /// <summary>
        /// Called by ReassignRoute, moves downstream cal points by the gap length of the reassignment
        /// </summary>
        public OldNewCpMValues UpdateAllExisting2(bool updateDownStream, double gapLength)
        {
            var firstTime = true;
            var changeValues = new OldNewCpMValues();
            if (updateDownStream)
            {
                var calibrationPnts = CpQueryHelper.OrderedCalPointsForRoute(_ext, _rl.ReassignToRouteId, _ext.TemporalDate, true);
                double adjust = 0;
                if (calibrationPnts != null && calibrationPnts.Count > 0)
                {
                    var firstCpOnDownStreamPart = calibrationPnts[0];
                    // The first downstream point is pulled so that it sits gapLength past the
                    // reassign measure. Example: first point at 800, ToReassignMeasure 500, gap 5
                    // gives adjust 295, so 800 becomes 505.
                    adjust = (double) (firstCpOnDownStreamPart.LRMMeasure - _rl.ToReassignMeasure - gapLength);
                }

                // This throws when the repository returned null, because the guard above only
                // protects the adjust calculation.
                foreach (var calibrationPoint in calibrationPnts)
                {
                    var mValue = calibrationPoint.LRMMeasure - adjust;
                    if (firstTime)
                    {
                        changeValues.OldFromMeasure = calibrationPoint.LRMMeasure;
                        changeValues.NewFromMeasure = mValue;
                        // In Square mode only the first point is placed past the gap; every later
                        // point is shifted by the extra gapLength as well.
                        if (_network.GapCalibration == GapCalibrationType.Square)
                            adjust += gapLength;
                        firstTime = false;
                    }

                    changeValues.OldToMeasure = calibrationPoint.LRMMeasure;
                    changeValues.NewToMeasure = mValue;
                    var newCalPnt = new CalibrationPoint(calibrationPoint)
                    {
                        LRMMeasure = mValue,
                        FromDate = _rl.EffectiveDate,
                        ToDate = calibrationPoint.ToDate,
                    };
                    _repository.Add(newCalPnt);
                    _rl.AddToModifiedCalibrationPoints(newCalPnt);

                    _repository.UpdateToDateOnCalPoint(calibrationPoint, _rl.EffectiveDate);
                    _rl.AddToModifiedCalibrationPoints(calibrationPoint);
                }
            }
            return changeValues;
        }

        /// <summary>
        /// just retires the calibration points and returns
        /// the intermediate ones in the retiredIntermediateCps variable
        /// there is a different method to transfer right after
        /// this method gets called
        /// </summary>
        public void RetireWhole(IHighwaysToolsShared ext, ActivityDataObject dataObject,
            out List<CalibrationPoint> retiredIntermediateCps)
        {
            retiredIntermediateCps = new List<CalibrationPoint>();
            var existingCalibrationPoints = _repository.GetMultipleByRouteId(ext.Network.NetworkId, ext.RedlineSelected.RouteId);
            foreach (var calibrationPoint in existingCalibrationPoints)
            {
                _repository.UpdateToDateOnCalPoint(calibrationPoint, ext.RedlineSelected.EffectiveDate);
                _rl.AddToModifiedCalibrationPoints(calibrationPoint);

                // Every point on the route is retired. Only those not at the original ends are
                // handed back for transfer.
                if (!dataObject.OrigFromPnt.TouchesPoint((IPoint) calibrationPoint.Shape) &&
                    !dataObject.OrigToPnt.TouchesPoint((IPoint) calibrationPoint.Shape))
                {
                    retiredIntermediateCps.Add(calibrationPoint);
                }
            }
        }

        /// <summary>
        /// Known problem: original cps that were exactly at the 0 location will be rendered
        /// as primaries making 
        /// The more cps on the original line, the more noticeable is the symbology problem above
        /// Geometrically directional cps will also face the wrong way.
        /// The original route is still there but the redline is has the to and from measures switched around
        /// so we need to use the new polyline but the old From and to measures to get the correct reversed cps
        /// Retires any existing calibrationpoints for a route and creates a reversed set for use when the route polyline
        /// shape has been reversed.
        /// This is used when reversing calibrated or noncalibrated routes and also when ending a road, where the reversal 
        /// takes place to leave the road backwards when it ends, so the new end connects with original from now part
        /// </summary>
        /// <param name="ext"></param>
        /// <param name="routePolyline"></param>
        /// <param name="routeFromDate"></param>
        /// <param name="newToDate"></param>
        /// <param name="oldFromMeasure"></param>
        /// <param name="oldToMeasure"></param>
        public void ReverseWhole(IHighwaysToolsShared ext, IPolyline routePolyline, DateTime? routeFromDate, DateTime? newToDate,
                                 double? oldFromMeasure, double? oldToMeasure)
        {
            var existingCalibrationPoints = _repository.GetMultipleByRouteId(ext.Network.NetworkId, ext.RedlineSelected.RouteId);
            // Loop endpoints are added first so they are reversed along with the rest.
            AddCalibrationPointsForSelfclosingLoop(existingCalibrationPoints, routePolyline, routeFromDate, newToDate);          
            foreach (var exCalPnt in existingCalibrationPoints)
            {
                _repository.UpdateToDateOnCalPoint(exCalPnt, ext.RedlineSelected.EffectiveDate);
                _rl.AddToModifiedCalibrationPoints(exCalPnt);
                //if old from is 500 and old to is 1000 and cp is at 750 you want 250, because the segment is being flipped
                var newCalPnt = new CalibrationPoint(exCalPnt)
                {
                    FromDate = ext.RedlineSelected.EffectiveDate,
                    ToDate = newToDate,
                    LRMMeasure = oldFromMeasure + oldToMeasure - exCalPnt.LRMMeasure
                };
                _repository.Add(newCalPnt);
                _rl.AddToModifiedCalibrationPoints(newCalPnt);
            }
            
        }

        /// <summary>
        /// Prepare for the creation of calpts at the from and to point. Appends new calpoints to the list based on the 
        /// Loop Endpoints from the gis loop
        /// </summary>
        /// <param name="existingCalibrationPoints"></param>
        /// <param name="routePolyline"></param>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        public void AddCalibrationPointsForSelfclosingLoop(List<CalibrationPoint> existingCalibrationPoints, 
            IPolyline routePolyline, DateTime? fromDate, DateTime? toDate)
        {
            if (existingCalibrationPoints.IsEmpty())
                return;

            if ( !routePolyline.IsSelfclosingLoop(out var newPolyline))
                return;

            var dims = newPolyline.Supports3D();
            routePolyline = newPolyline;
 
            routePolyline.GetIntermediatePointsForSelfclosingLoop(dims, out var polylineFromPoint, 
                out var polylineToPoint, out _, out _, out _);

            var containsFromPoint = false;
            var containsToPoint = false;
            foreach (var pnt in existingCalibrationPoints)
            {
                if (pnt.Shape is IRelationalOperator pOpPoint)
                {
                    if (!containsFromPoint && pOpPoint.Equals(polylineFromPoint))
                        containsFromPoint = true;
                    if (!containsToPoint && pOpPoint.Equals(polylineToPoint))
                        containsToPoint = true;

                    if (containsFromPoint && containsToPoint)
                        break;
                }
            }
            if (!containsFromPoint)
            {
                // The new points copy the route identity from the first existing point; only the
                // dates, measure and shape differ.
                var newPnt = new CalibrationPoint(existingCalibrationPoints[0])
                {
                    FromDate = fromDate,
                    ToDate = toDate,
                    LRMMeasure = polylineFromPoint.M,
                    Shape = polylineFromPoint
                };
                _repository.Add(newPnt);
                _rl.AddToModifiedCalibrationPoints(newPnt);
                existingCalibrationPoints.Add(newPnt);
            }

            if (!containsToPoint)
            {
                var newPnt = new CalibrationPoint(existingCalibrationPoints[0])
                {
                    FromDate = fromDate,
                    ToDate = toDate,
                    LRMMeasure = polylineToPoint.M,
                    Shape = polylineToPoint
                };
                _repository.Add(newPnt);
                _rl.AddToModifiedCalibrationPoints(newPnt);
                existingCalibrationPoints.Add(newPnt);
            }
        }

        /// <summary>
        /// Compiles a list of cps to be retired according to 2 route "specs":
        ///     - old route type: a loop, the old route object polyline is a loop at the time the method gets called) -
        ///     new route type: the same loop, reassigned only partially, i.e. the loop's from or to point has been reassigned 
        ///     to form a new closing or lollipop loop
        ///     - old route type: a loop, the old route object polyline is a loop at the time the method gets called) -
        ///     new route type: the same loop, reassigned fully to a newly digit disconnected route, with it's from and to points
        ///     lying on top of each other forming a selfclosing (closing) loop
        /// 
        /// </summary>
        /// <param name="routePolyline"></param>
        /// <param name="allCalibrationPoints"></param>
        /// <param name="fromPoint"></param>
        /// <param name="toPoint"></param>
        /// <returns></returns>
        public List<CalibrationPoint> GetLoopCalibrationPointsToRetire(IPolyline routePolyline,
            List<CalibrationPoint> allCalibrationPoints, IPoint fromPoint, IPoint toPoint)
        {
            var cpsToRetire = new List<CalibrationPoint>();

            if (allCalibrationPoints.IsEmpty())
                return cpsToRetire;
            var tolerance = _ext.GetCalPntMTolerance();
            //1.: the loop is selfclosing
            if (routePolyline.IsSelfclosingLoop(out var currLine))
            {
                //the reassigned part starts on the stick part (and is fully reassigned)
                if (CpQueryHelper.ArePointsEqual(fromPoint, currLine.FromPoint))
                {
                    cpsToRetire = allCalibrationPoints
                        .Where((cp) => CpQueryHelper.ArePointsEqual(cp.Shape as IPoint, fromPoint)).ToList();
                    // On a loop, location alone does not decide; the measure also has to match the
                    // end being retired.
                    cpsToRetire = cpsToRetire.Where((cp) => cp.LRMMeasure.HasValue &&
                                                 Math.Abs(cp.LRMMeasure.Value - fromPoint.M) < tolerance).ToList();
                }
                //the reassigned part ends on the stick part (and is fully reassigned)
                else if (CpQueryHelper.ArePointsEqual(toPoint, currLine.ToPoint))
                {
                    cpsToRetire = allCalibrationPoints
                        .Where((cp) => CpQueryHelper.ArePointsEqual(cp.Shape as IPoint, toPoint)).ToList();
                    cpsToRetire = cpsToRetire.Where((cp) => cp.LRMMeasure.HasValue &&
                                                        Math.Abs(cp.LRMMeasure.Value - toPoint.M) < tolerance).ToList();
                }
            }
            //2.: the loop is a lollipop
            else if (routePolyline.IsLollipop(out var stick, out var loop, out var sticksLeftOrTop))
            {
                if (sticksLeftOrTop)
                {
                    //the to point of the loop is the same as the reassigned part's to point, also a cp to retire
                    if (CpQueryHelper.ArePointsEqual(toPoint, loop.ToPoint))
                    {
                        cpsToRetire = allCalibrationPoints
                            .Where((cp) => CpQueryHelper.ArePointsEqual(cp.Shape as IPoint, toPoint)).ToList();
                        cpsToRetire = cpsToRetire.Where((cp) => cp.LRMMeasure.HasValue
                                && Math.Abs(cp.LRMMeasure.Value - toPoint.M) < tolerance).ToList();
                    }
                }
                else {
                    //the from point of the stick is the same as the reassigned part's from point, also a cp to retire
                    if (CpQueryHelper.ArePointsEqual(fromPoint, stick.FromPoint))
                    {
                        cpsToRetire = allCalibrationPoints
                            .Where((cp) => CpQueryHelper.ArePointsEqual(cp.Shape as IPoint, fromPoint)).ToList();
                        cpsToRetire = cpsToRetire.Where((cp) => cp.LRMMeasure.HasValue
                                && Math.Abs(cp.LRMMeasure.Value - fromPoint.M) < tolerance).ToList();
                    }
                }
            }
            return cpsToRetire;
        }

        /// <summary>
        /// Adds calibration points at the touching points of any of the newly created routes' loop closinng point
        /// OR adds a CP at to from the resulting line features to and from (they should be the same)
        /// </summary>
        /// <param name="oldRoutePolyline">The polyline of the route being split. 
        /// We need it as it (when it becomes mutliple parts) won't be queriable from the calibration line featuer class</param>
        /// <param name="routePolyline">The resulting line feature. Directional</param>
        /// <param name="fromPoint">The startpoint (or intermediate point in a net split scenario) of the createlf. Directional</param>
        /// <param name="toPoint">The endpoint (or intermediate point in a net split scenario) of the createlf. Directional</param>
        /// <param name="loopCpsToRetire">Calpts at loop closing points - only exist the end splits and doesn't include all the route-
        ///                             affecting changes (i.e. the newpolyline type changes I mention in GetLoopCalibrationPointsToRetire comment</param>
        /// <param name="gapLength">How did the gap get calibrated and is there a Cp there?</param>
        public void AddCalibrationPointsAtSplitLocations(IPolyline oldRoutePolyline, IPolyline routePolyline, 
            IPoint fromPoint, IPoint toPoint, List<CalibrationPoint> loopCpsToRetire, double gapLength = 0)
        {
            var xyTolerance = _ext.GetCpXyTolerance();
            var mTolerance = _ext.GetCalPntMTolerance();
            var isSelfclosingLoop = routePolyline.IsSelfclosingLoop();
            //any previous route linework
            var isOldLollipopLoop = oldRoutePolyline.IsLollipop(out var lollipopStick, out var lollipopLoop, out var isOldPolyLollipopFromSplit);
            // The lollipop piece tested is the loop when the split came from the loop side, and
            // the stick otherwise.
            var oldRouteLollipopLine = isOldLollipopLoop ? (isOldPolyLollipopFromSplit ? lollipopLoop : lollipopStick) : null;   

            //if this new route polyline fromPoint exists in the original route polyline, that means remnant
            //is attached at the from side which means we don't want to insert new cp's (and, if we're dealing with a loop,
            //the loop may be a result of this currrent split so won't be found, so we also check that the measures 
            //are equal before we remove from the retirement list
            if(CpQueryHelper.IsCalibrationPointOnRoute(routePolyline, fromPoint, xyTolerance) &&
               !loopCpsToRetire.Exists(cp => cp.LRMMeasure.HasValue && Math.Abs(cp.LRMMeasure.Value - fromPoint.M) < mTolerance)) 
            {
                bool dropCp = false;
                if (isOldLollipopLoop && oldRouteLollipopLine.FromPoint.TouchesPoint(fromPoint))
                {
                    // The point is dropped when only one end of the new route meets the old
                    // lollipop piece's from end. A self-closing loop always keeps it.
                    dropCp = !oldRouteLollipopLine.FromPoint.TouchesPoint(toPoint);
                }

                if (!dropCp || isSelfclosingLoop)
                {      
                    AddNewCalPointForNetwork2(fromPoint, _rl.FromMeasure, _rl.RouteId, 
                    isSelfclosingLoop && routePolyline.FromPoint.TouchesPoint(fromPoint));  
                }

            }
            var modifiedToMeasure = _rl.ToMeasure;
            //if this new route polyline toPoint exists in the original route polyline, that means remnant
            //is attached at the to end which means we don't want to insert new cp's (and, if we're dealing with a loop,
            //the loop may be a result of this currrent split so won't be found, so we also check that the measures 
            //are equal before we remove from the retirement list

            if (CpQueryHelper.IsCalibrationPointOnRoute(routePolyline, toPoint, xyTolerance ) &&
                 !loopCpsToRetire.Exists(cp => cp.LRMMeasure.HasValue && Math.Abs(cp.LRMMeasure.Value - toPoint.M) < mTolerance)) 
            {
                if (_rl.UpdateDownstream)
                {
                    // When downstream is updated, the end measure becomes the redline's from
                    // measure plus the gap.
                    modifiedToMeasure = _rl.FromMeasure + gapLength;
                }
                
                bool dropCp = false;
                if (isOldLollipopLoop && oldRouteLollipopLine.ToPoint.TouchesPoint(toPoint))
                {
                    dropCp = !oldRouteLollipopLine.ToPoint.TouchesPoint(fromPoint);
                }
                
                if (!dropCp || isSelfclosingLoop)
                {
                    AddNewCalPointForNetwork2(toPoint, modifiedToMeasure, _rl.RouteId, 
                        isSelfclosingLoop && routePolyline.ToPoint.TouchesPoint(toPoint));
                }
            }
        }

        /// <summary>
        ///     Update calibration points after a redline has been realigned
        /// </summary>
        public void UpdateCPsDownstream(IEnumerable<CpDistance> downStreamList, double diff, List<int> retiredOids)
        {
            if (_rl.UpdateDownstream)
            {
                var newShortList = new List<CpDistance>();
                foreach (var cpd in downStreamList)
                {
                    if (retiredOids == null || !retiredOids.Contains(cpd.Cp.ObjectId))
                        newShortList.Add(cpd);
                }

                foreach (var cpd in newShortList)
                {
                    var calPnt = cpd.Cp;
                    var newMValue = Math.Round((double)calPnt.LRMMeasure - diff, _network.MeasuresDisplayPrecision);
                    var newCalPt = new CalibrationPoint(calPnt)
                    {
                        LRMMeasure = newMValue,
                        FromDate = _rl.EffectiveDate,
                        ToDate = calPnt.ToDate
                    };
                    _repository.Add(newCalPt);
                    _rl.AddToModifiedCalibrationPoints(newCalPt);

                    _repository.UpdateToDateOnCalPoint(calPnt, _rl.EffectiveDate);
                    _rl.AddToModifiedCalibrationPoints(calPnt);
                }
            }
        }

        /// <summary>
        ///     Update calibration points after a redline has been realigned via a split
        /// </summary>
        public void UpdateCPsDownstreamRealign(IPolyline origRoutePolyline, IEnumerable<CpDistance> downStreamList, List<int> retiredOids, SplitInfo splitInfo,
                                               ActivityDataObject dataObject, double toM, out OldNewCpMValues cpValues)
        {
            cpValues = null;
            if (_rl.UpdateDownstream)
            {
                var newShortList = new List<CpDistance>();
                foreach (var cpd in downStreamList)
                {
                    if (retiredOids == null || !retiredOids.Contains(cpd.Cp.ObjectId))
                        newShortList.Add(cpd);
                }

                //get gap length
                var gapLength = 0.0;
                var sourceGeoList = _ext.ConvertSelectedCenterlines();
                var ptToUse1 = sourceGeoList.CreateSplitPointRealign(toM, false, dataObject, splitInfo,
                    _ext.GetCpXyTolerance(), out var gapBetweenSegmentsOnRoute);
                // The gap is counted if a split point exists or if the segments are physically
                // apart; Square with a split point counts no gap, because the split point itself
                // absorbs it.
                if (ptToUse1 != null || gapBetweenSegmentsOnRoute > 0.0)
                {
                    if (_network.GapCalibration == GapCalibrationType.PreserveOnMap)
                        gapLength = TranslateValueToNetworkUnits(_network, _ext.PersistedNetworkFeatureClass,
                            gapBetweenSegmentsOnRoute);
                    else if (_network.GapCalibration == GapCalibrationType.Square && ptToUse1 != null)
                        gapLength = 0.0;
                    else
                        gapLength = _network.GapCalibrationOffset;
                }

                // Worked example: with SplitToMeasure 1200, ToMeasure 1000 and a gap of 10, diff
                // is 190, so a downstream point at 1500 becomes 1310.
                var diff = _rl.SplitToMeasure - _rl.ToMeasure - gapLength;
                var firstTime = 0;
                foreach (var cpd in newShortList)
                {
                    firstTime++;
                    var calPnt = cpd.Cp;
                    var realMValueOnFirstCp = calPnt.LRMMeasure.Value - diff;
                    //the cal point here is far away but the line remains unmoved. In this case we need to be cognizant of
                    //gaps that were preserved on the map vs gap lengths included in the gap calibration distance. 
                    //The cp were using the calibration measure (or set to 0 by default) will have been calibrated to 0ft away of a neibouring line, whereas
                    //the downstream part had had the cps moved until proxmity at toM was fulfilled for the moved part and toM is
                    //below the point where the remnant part is calibrated to, which had caused the pile up.
                    if (firstTime == 1 && 
                        CpQueryHelper.PointsFallOnAGap(origRoutePolyline, dataObject.OrigToPnt, (IPoint)calPnt.Shape, out var tf) && !tf)
                    {
                        if (_network.GapCalibration == GapCalibrationType.Square)
                        {
                            // In Square mode the first point lands at toM + gapLength and diff is
                            // taken with the gap subtracted once more; line 1055 adds the gap back
                            // so that later points keep their original spacing.
                            realMValueOnFirstCp = toM + gapLength;
                            diff = calPnt.LRMMeasure.Value - realMValueOnFirstCp - gapLength;
                        }
                           
                        else if (_network.GapCalibration == GapCalibrationType.Measure)
                        {
                            realMValueOnFirstCp = toM + gapLength;
                            diff = calPnt.LRMMeasure.Value - realMValueOnFirstCp;
                        }
                        else if (_network.GapCalibration == GapCalibrationType.PreserveOnMap)
                        {
                            var lastPt = sourceGeoList.Last().ToPointShpCopy();
                            var linearUnitsPerMeter = CalibrationPointUpdater.GetUnitsPerMeter(lastPt.SpatialReference);
                            var unitConverter = new UnitConverter();

                            var dist = lastPt.GetEuclideanDistance((IPoint) calPnt.Shape);
                            var newDist = unitConverter.ConvertUnits(dist / linearUnitsPerMeter, esriUnits.esriMeters,
                                (esriUnits) _network.UnitsOfMeasure);

                            realMValueOnFirstCp = toM + newDist;
                            diff = calPnt.LRMMeasure.Value - realMValueOnFirstCp;

                        }
                    }
                    var calPntNew = new CalibrationPoint(calPnt)
                    {
                        LRMMeasure = Math.Round(realMValueOnFirstCp, _network.MeasuresDisplayPrecision),
                        FromDate = _rl.EffectiveDate,
                        ToDate = calPnt.ToDate 
                    };
                 
                    _repository.Add(calPntNew);
                    _rl.AddToModifiedCalibrationPoints(calPntNew);

                    _repository.UpdateToDateOnCalPoint(calPnt, _rl.EffectiveDate);
                    _rl.AddToModifiedCalibrationPoints(calPnt);
                    if (firstTime == 1)
                    {

                        // The diff is restored after the first point is written, so only that
                        // first point carries the square gap; later points are offset by the plain
                        // difference.
                        if (_network.GapCalibration == GapCalibrationType.Square)
                            diff += gapLength;

                        cpValues = new OldNewCpMValues
                        {
                            OldFromMeasure = calPnt.LRMMeasure,
                            NewFromMeasure = calPntNew.LRMMeasure,
                            OldToMeasure = calPnt.LRMMeasure,
                            NewToMeasure = calPntNew.LRMMeasure
                        };
                    }
                    else
                    {
                        // Comparisons with a null nullable return false, so a null measure never
                        // replaces the running minimum or maximum; the extra null checks make no
                        // difference to the result.
                        if (calPnt.LRMMeasure < cpValues.OldFromMeasure && calPnt.LRMMeasure != null && cpValues.OldFromMeasure != null)
                            cpValues.OldFromMeasure = calPnt.LRMMeasure;
                        if (calPntNew.LRMMeasure < cpValues.NewFromMeasure && calPntNew.LRMMeasure != null && cpValues.NewFromMeasure != null)
                            cpValues.NewFromMeasure = calPntNew.LRMMeasure;
                        if (calPnt.LRMMeasure > cpValues.OldToMeasure && calPnt.LRMMeasure != null &&
                            cpValues.OldToMeasure != null)
                            cpValues.OldToMeasure = calPnt.LRMMeasure;
                        if (calPntNew.LRMMeasure > cpValues.NewToMeasure && calPntNew.LRMMeasure != null &&
                            cpValues.NewToMeasure != null)
                            cpValues.NewToMeasure = calPntNew.LRMMeasure;
                    }
                }

                // When the segments have no gap between them, no measure range is reported, even
                // though the points were already moved.
                if (gapBetweenSegmentsOnRoute == 0.0)
                    cpValues = null;
            }
        }

        /// <summary>
        /// Called for a Realign - when we do a reassignment it is done for a whole line, so all the original calibration points
        /// are already turned off. Here though we are doing a subcurve so we need to do calibration point cleanup on
        /// calibration points on the other downstream parts of the original line that still might be on the gis map
        /// Method retires any old Calibration Points on any original line segments - the parts that were not 
        /// a part of the from measure to split measure part that we just reassigned.
        /// </summary>
        public List<int> RetireCalibrationPointsOnUnusedCenterlines(ActivityDataObject dataObject,
            SplitInfo splitInfo, List<CalibrationPoint> originalCalibrationPoints,
            List<CalibrationPoint> loopCpsToRetire, out List<CalibrationPoint> retiredIntermediateCps)
        {
            retiredIntermediateCps = new List<CalibrationPoint>();
 
            var newRoutePolyline = AdvancedLRS.Core.RouteGeometry.Locate(
                _ext.Lrs, _network.NetworkId, _ext.RedlineSelected.RouteId, _ext.RedlineSelected.EffectiveDate);
            if (newRoutePolyline == null || newRoutePolyline.IsEmpty)
                return new List<int>();
            
            string shpField = _ext.PersistedNetworkFeatureClass.ShapeFieldName;
            var queryFilter = ArcGISHelper.CreateIntersectSpatialQuery(newRoutePolyline, shpField);

            var calibrationPointsinBounds = _repository.GetMultipleByRouteId(_network.NetworkId, _ext.RedlineSelected.RouteId, queryFilter);
            calibrationPointsinBounds =
                    calibrationPointsinBounds.Where(cp => !loopCpsToRetire.Exists((o) => o.ObjectId == cp.ObjectId)).ToList();
            var relOp = newRoutePolyline as IRelationalOperator;

            var workspace = (_ext.PersistedNetworkFeatureClass as IDataset).Workspace;
            var dbmsType = workspace.GetDBMSType();

            if (originalCalibrationPoints != null)
            {
                foreach (var cp in originalCalibrationPoints)
                {
                    if (loopCpsToRetire.Exists((o) => o.ObjectId == cp.ObjectId))
                        continue;

                    // Original points off the new route still count as on it when they fall within
                    // twice the xy tolerance, so points on a line endpoint are not retired by
                    // rounding.
                    if (!relOp.Disjoint(cp.Shape))
                        calibrationPointsinBounds.Add(cp);
                    else {
                        var buffer = ((ITopologicalOperator)cp.Shape).Buffer(_ext.GetCpXyTolerance() * 2);
                        if (!relOp.Disjoint(buffer))
                            calibrationPointsinBounds.Add(cp);
                    }
                }
            }
            // This throws when originalCalibrationPoints is null, because the null check above
            // covers only the loop.
            var currentRouteCpIds = originalCalibrationPoints.Select(origCp => origCp.ObjectId).ToList();
            var newRouteCpIds = calibrationPointsinBounds.Select(newRouteCp => newRouteCp.ObjectId).ToList();

            var potentialCpIdsForRetirement = new List<int>();

            foreach (var id in currentRouteCpIds)
            {
                if (!newRouteCpIds.Contains(id) && !potentialCpIdsForRetirement.Contains(id))
                    potentialCpIdsForRetirement.Add(id);
            }
            var potentialCpsForRetirement = new List<CalibrationPoint>();
            var oidsOfRetiredCps = new List<int>();
            foreach (var cal in originalCalibrationPoints)
            {

                if (potentialCpIdsForRetirement.Contains(cal.ObjectId) && !oidsOfRetiredCps.Contains(cal.ObjectId))
                {
                    oidsOfRetiredCps.Add(cal.ObjectId);
                    potentialCpsForRetirement.Add(cal);
                }
            }

            var retiredOids = new List<int>();

            foreach (var c in potentialCpsForRetirement)
            {
                retiredOids.Add(c.ObjectId);
                _repository.UpdateToDateOnCalPoint(c, _rl.EffectiveDate);
                _rl.AddToModifiedCalibrationPoints(c);

                if (!dataObject.OrigFromPnt.TouchesPoint((IPoint) c.Shape) && !dataObject.OrigToPnt.TouchesPoint((IPoint) c.Shape))
                    retiredIntermediateCps.Add(c);
            }
            return retiredOids;
        }

        /// <summary>
        /// Updates calibration points based on the list of cps that are downstream of the reassignment
        /// </summary>
        public void UpdateCalPointsForReassignRoute(bool reassignRouteExists, IEnumerable<CpDistance> downStreamList, double gapLength,
            out OldNewCpMValues cpValues)
        {
            cpValues = null;
            int firstTime = 0;
            if (downStreamList == null)
                return;
            if (reassignRouteExists)
            {
                if (_rl.UpdateDownstreamRealign)
                {
                    double adjust = 0;
                    foreach (var cpd in downStreamList)
                    {
                        firstTime++;
                        var calPnt = cpd.Cp;

                        // Same anchoring as UpdateAllExisting2: the first downstream point ends up
                        // at ToReassignMeasure + gapLength, and every point is moved by the same
                        // adjust.
                        if (firstTime == 1)
                            adjust = (double) calPnt.LRMMeasure - _rl.ToReassignMeasure - gapLength;

                        var calPntNew = new CalibrationPoint(calPnt)
                        {
                            LRMMeasure = calPnt.LRMMeasure - adjust,
                            FromDate = _rl.EffectiveDate,
                            ToDate = calPnt.ToDate
                        };
                        _repository.Add(calPntNew);
                        _rl.AddToModifiedCalibrationPoints(calPntNew);

                        _repository.UpdateToDateOnCalPoint(calPnt, _rl.EffectiveDate);
                        _rl.AddToModifiedCalibrationPoints(calPnt);

                        if (firstTime == 1)
                        {
                            // Square mode keeps the gap only on the first point; the points after
                            // it slide back by the gap as well.
                            if (_network.GapCalibration == GapCalibrationType.Square)
                                adjust += gapLength;

                            cpValues = new OldNewCpMValues
                            {
                                OldFromMeasure = calPnt.LRMMeasure,
                                NewFromMeasure = calPntNew.LRMMeasure,
                                OldToMeasure = calPnt.LRMMeasure,
                                NewToMeasure = calPntNew.LRMMeasure
                            };
                        }
                        else
                        {
                            if (calPnt.LRMMeasure < cpValues.OldFromMeasure && calPnt.LRMMeasure != null &&
                                cpValues.OldFromMeasure != null)
                                cpValues.OldFromMeasure = calPnt.LRMMeasure;
                            if (calPntNew.LRMMeasure < cpValues.NewFromMeasure && calPntNew.LRMMeasure != null &&
                                cpValues.NewFromMeasure != null)
                                cpValues.NewFromMeasure = calPntNew.LRMMeasure;
                            if (calPnt.LRMMeasure > cpValues.OldToMeasure && calPnt.LRMMeasure != null &&
                                cpValues.OldToMeasure != null)
                                cpValues.OldToMeasure = calPnt.LRMMeasure;
                            if (calPntNew.LRMMeasure > cpValues.NewToMeasure && calPntNew.LRMMeasure != null &&
                                cpValues.NewToMeasure != null)
                                cpValues.NewToMeasure = calPntNew.LRMMeasure;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks at the calibration points for this route, and gets any timeslices that are not already
        /// represented in the calibration points. Normally when calibration points are retired back
        /// to July, there will not be any timeslices, however, if a work backwards redline is made,
        /// calibration points are retired back but there is a point left at between July and Jan 18, 2020
        /// (when the target date is going to be)  so there needs to be timeslices for the July to Jan 18
        /// and then the current label points to Infinity block
        /// </summary>
        /// <param name="network"></param>
        /// <param name="routeId"></param>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <returns></returns>
        public List<DateTime?> GetTimeSlices(Network network, string routeId, DateTime? fromDate, DateTime? toDate)
        {
            try
            {
                if (fromDate == null)
                    fromDate = DateTime.MinValue;
                if (toDate == null)
                    toDate = DateTime.MaxValue;
                var timeSlices = new List<DateTime?>();
                timeSlices.Add(fromDate);
                timeSlices.Add(toDate);

                var calibrationPoints = _repository.GetMultipleByRouteId(network.NetworkId, routeId, null, false);
                foreach (var calPoint in calibrationPoints)
                {
                    // This writes the defaulted dates back onto the loaded points, so the objects
                    // from the repository are changed in memory.
                    if (calPoint.FromDate == null)
                      calPoint.FromDate = fromDate;
                    if (calPoint.ToDate == null)
                      calPoint.ToDate = toDate;

                    // Spans that are empty or inverted, and spans entirely outside the window, add
                    // no boundaries.
                    if (calPoint.FromDate >= calPoint.ToDate)
                        continue;
                    if (calPoint.FromDate >= toDate || calPoint.ToDate <= fromDate)
                        continue;
                    if (calPoint.FromDate > fromDate && calPoint.FromDate < toDate)
                    {
                        if(timeSlices.FindIndex(p => p == calPoint.FromDate) < 0) 
                            timeSlices.Add(calPoint.FromDate);
                    }
                    if (calPoint.ToDate > fromDate && calPoint.ToDate < toDate)
                    {
                        if (timeSlices.FindIndex(p => p == calPoint.ToDate) < 0)
                            timeSlices.Add(calPoint.ToDate);
                    }
                }

                // Example: window Jan–Dec and a point spanning Mar–Jun gives Jan, Mar, Jun, Dec.
                // Only boundaries strictly inside the window are added.
                timeSlices.Sort();

                //change minDate back to 1-1-1753 and maxdate back to 12-31-9999, so gis can insert rows correctly
                if (timeSlices[0] == DateTime.MinValue)
                    timeSlices[0] = null;

                if (timeSlices[timeSlices.Count - 1] == DateTime.MaxValue)
                    timeSlices[timeSlices.Count - 1] = null;

                return timeSlices;
            }
            catch (Exception e)
            {
                // Any failure returns null instead of a list, so callers have to handle null.
                _logger.ErrorException(e.Message, e);
                return null;
            }
        }

        #region Utility methods (CP-specific)
        /// <summary>
        /// Brings back a point with the current spatial reference
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        private IPoint GetPointShapeCopy(IPoint point)
        {
            _ext.GetDomainInfoCalPoints(out var geometryDef, out _, out _, out var domainZValue, out _);

            //clone of the endpoint in redline spatial reference (updown dwn spatial reference is often different than
            //template database spatial reference, so treated separately)
            var retPoint = point.Clone();
            
            //add the z aware if has z, make the z the domain z value
            if(retPoint is IZAware userPointZAwareness)
            {
                userPointZAwareness.ZAware = geometryDef.HasZ;
                if (userPointZAwareness.ZAware && !userPointZAwareness.ZSimple)
                    retPoint.Z = domainZValue;
            }

            //add the m aware if the calibration point geometry has m
            if (retPoint is IMAware userPointMAwareness)
            {
                userPointMAwareness.MAware = geometryDef.HasM;
            }
            return retPoint;
        }

        private List<double> GetMsAlong(List<SourceGeometry> sgList, double toMeasure, string fromMeasureAsStr,
                                        string toMeasureAsStr)
        {
            // Total length skips null shapes but this loop does not, so a null original shape
            // fails here.
            var totalLength = GetTotalLength(sgList);
            var locationList = new List<double>() { };
            double runningLength = 0;
            if (sgList.Count == 1)
            {
                // A single geometry simply gets the from and to measures. The string round-trip
                // parses the caller's formatted numbers back with the current culture.
                locationList.Add(Convert.ToDouble(fromMeasureAsStr));
                locationList.Add(Convert.ToDouble(toMeasureAsStr));
            }
            else
            {
                foreach (var sg in sgList)
                {
                    var shape = sg.GetOrigShape();
                    runningLength += shape.Get2Or3DLength();
                    // Each entry is the cumulative length fraction times the measure range.
                    // Example: two lines of 300 and 700 from 0 to 1000 give 300 and 1000.
                    var threePercent = runningLength / totalLength;
                    var toFrom = toMeasure - Convert.ToDouble(fromMeasureAsStr);
                    var calPntLoc = (threePercent) * toFrom + Convert.ToDouble(fromMeasureAsStr);
                    locationList.Add(calPntLoc);
                }
            }

            return locationList;
        }

        private double GetTotalLength(List<SourceGeometry> sgList)
        {
            var total = 0.0;
            foreach (var sg in sgList)
            {
                var line = sg.GetOrigShape();
                if (line == null) continue;
                var singleLineLength = line.Get2Or3DLength();
                total += singleLineLength;
            }
            return total;
        }

        /// <summary>
        /// Gets the total length of the gaps between consecutive points that share a measure but not a location
        /// </summary>
        /// <param name="orderedListOfCps"></param>
        /// <returns></returns>
        private double GetTotalGapLength(List<PntMeasure> orderedListOfCps)
        {
            var total = 0.0;
            for (var i = 0; i < orderedListOfCps.Count - 1; i++)
            {
                var cpPair = orderedListOfCps[i];
                var cpPair2 = orderedListOfCps[i + 1];

                //only return a non-null for any 2 points with the same measurement and different geometry
                var sameMeasure = Math.Abs(cpPair.MeasureValue - cpPair2.MeasureValue) < Math.Pow(10, -_network.MeasuresDisplayPrecision);
                var sameLocation = cpPair.Pnt.IsEqualByLocation(cpPair2.Pnt);
                if (sameMeasure && !sameLocation)
                {
                    var distance = cpPair.Pnt.GetEuclideanDistance(cpPair2.Pnt);
                    total += distance;
                }
            }

            return total;
        }

        private void AdjustMsForGaps(List<PntMeasure> orderedListOfCps, List<SourceGeometry> sgList)
        {
            if (sgList.Count <= 1)
                return;

            if (_network.GapCalibration == GapCalibrationType.Measure || _network.GapCalibration == GapCalibrationType.Square)
            {
                // Measure and Square with a zero offset leave the measures unchanged.
                if(_network.GapCalibrationOffset == 0.0)
                    return;
            }

            var totalGapLength = GetTotalGapLength(orderedListOfCps);
            if(totalGapLength == 0.0)
                return;

            var linearUnitsPerMeter = CalibrationPointUpdater.GetUnitsPerMeter(sgList[0].GetShape().SpatialReference);
            var unitConverter = new UnitConverter();

            if (_network.GapCalibration == GapCalibrationType.Measure)
            {
                // GapCount supplies the number of gaps. The total gap length becomes that count
                // times the offset, converted from network units into map units so it can be
                // compared with the line lengths.
                totalGapLength = sgList.GapCount(out totalGapLength) * _network.GapCalibrationOffset;
                totalGapLength = unitConverter.ConvertUnits(totalGapLength, (esriUnits)_network.UnitsOfMeasure,
                        esriUnits.esriMeters) *
                    linearUnitsPerMeter;
            }
            if (_network.GapCalibration == GapCalibrationType.PreserveOnMap || _network.GapCalibration == GapCalibrationType.Measure)
            {
                var totalLength = GetTotalLength(sgList);
                var newTotalLength = totalLength + totalGapLength;
                // Example: lines totalling 900 with 100 of gap give a multiplier of 10/9. Interior
                // measures are compressed toward the first measure by that factor, which leaves
                // room for the gap measures added below while the end measures stay fixed.
                var multiplier = newTotalLength / totalLength;

                //the total length of all the lines given the gaps included is the total line length minus 1st measure value 
                //divided by the new line length minus first measure
                //apply to all but first and last locs
                var firstMeasureValue = orderedListOfCps[0].MeasureValue;
                // The first and last points keep the measures passed in; only interior points are
                // rescaled.
                for (int i = 1; i < orderedListOfCps.Count - 1; i++)
                {
                    orderedListOfCps[i].MeasureValue = (orderedListOfCps[i].MeasureValue - firstMeasureValue) / multiplier + firstMeasureValue;
                }
            }

            for (int i = 0; i < orderedListOfCps.Count - 1; i++)
            {
                var cpPair = orderedListOfCps[i];
                var cpPair2 = orderedListOfCps[i + 1];

                //only return a non-null for any 2 points with the same measurement and different geometry
                var sameMeasure = Math.Abs(cpPair.MeasureValue - cpPair2.MeasureValue) < Math.Pow(10, -_network.MeasuresDisplayPrecision);
                var sameLocation = cpPair.Pnt.IsEqualByLocation(cpPair2.Pnt);
                // Two consecutive points with the same measure but different locations mark the
                // two sides of a gap between lines.
                if (sameMeasure && !sameLocation)
                {
                    if (_network.GapCalibration == GapCalibrationType.Square)
                    {

                        // Square shifts only the point just past the gap, by the fixed offset.
                        // Measure and PreserveOnMap shift every later interior point, and never
                        // the last.
                        cpPair2.MeasureValue = cpPair2.MeasureValue + _network.GapCalibrationOffset; 
                    }
                    else if (_network.GapCalibration == GapCalibrationType.Measure)
                    {
                        //add the offset to the rest of the cps
                        for (var m = i + 1; m < orderedListOfCps.Count - 1; m++)
                        {
                            orderedListOfCps[m].MeasureValue = orderedListOfCps[m].MeasureValue + _network.GapCalibrationOffset;
                        }
                    }
                    else if (_network.GapCalibration == GapCalibrationType.PreserveOnMap)
                    {
                        var distance = cpPair.Pnt.GetEuclideanDistance(cpPair2.Pnt);
                        // The map distance across the gap is converted to metres and then to
                        // network measure units before it is added.
                        var newDistance = unitConverter.ConvertUnits(distance / linearUnitsPerMeter, esriUnits.esriMeters,
                                                                     (esriUnits)_network.UnitsOfMeasure);

                        //add the distance to the rest of the cps
                        for (var m = i + 1; m < orderedListOfCps.Count - 1; m++)
                        {
                            orderedListOfCps[m].MeasureValue = orderedListOfCps[m].MeasureValue + newDistance;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates a calibration point given the point,measure, routename and queries the
        /// database for any existing 
        /// </summary>
        /// <param name="point"></param>
        /// <param name="measure"></param>
        /// <param name="routeId"></param>
        /// <param name="dupComparer">An enum that determines whether to assess duplicates using 
        /// just location, measure, or both.</param>
        /// <param name="checkForDups"></param>
        /// <param name="retireOnly"></param>
        private void AddNewCalPointForNetwork(IGeometry point, double measure, string routeId, DupCompare dupComparer = DupCompare.LocationOnly, 
            bool checkForDups = true, bool retireOnly = false)
        {
            var dupList = GetDupList(checkForDups, measure, point as IPoint, dupComparer, routeId,
                _ext.GetCpXyTolerance(), _network.NetworkId,
                _repository, _ext.Lrs, _ext.GetCalPntMTolerance());

            var networkID = _network.NetworkId;

            // Loop backwards so RemoveAt does not skip items. Only duplicates whose time span
            // overlaps the redline's effective-to-retire span are considered.
            for (var index = dupList.Count - 1; index >= 0; index--)
            {
                if (!GenericUtils.TimeSpansOverlap(_rl.EffectiveDate, _rl.RetireDate, dupList[index].FromDate, dupList[index].ToDate))
                    dupList.RemoveAt(index);
            }

            //look through the list of duplicates, if none of them are in our current
            //list or the list of those we have modified, we know it doesn't exist so 
            //we will create it
            bool cpExists = false;
            //stop looking when we find one that exists
            foreach (var cp in dupList)
            {
                // A duplicate that this edit has not already touched counts as existing straight
                // away. One touched by this edit counts only if it matches this edit's exact dates
                // and measure, which stops a point created earlier in the same edit from being
                // added twice.
                if (!_rl.GetModifiedCalibrationPoints().Exists((o) => o.ObjectId == cp.ObjectId))
                {
                    cpExists = true;
                    break;
                }

                //we also only want to stop if the time period and the measure are the same as the one we are making
                if (cp.FromDate == _rl.EffectiveDate && cp.ToDate == _rl.RetireDate)
                {
                    if (Math.Abs((double)cp.LRMMeasure - measure) < Math.Pow(10, -_network.MeasuresDisplayPrecision))
                    {
                        cpExists = true;
                        break;
                    }
                }
            }

            //only duplicates with time spans overlapping the redline are considered
            if (cpExists==false)
            {
                if (!retireOnly)
                {
                    var calibrationPoint = CreateCalibrationPoint(measure, routeId, point, _rl.EffectiveDate, _rl.RetireDate, networkID);
                    if (!_rl.GetModifiedCalibrationPoints().Exists(o => o.Equals(calibrationPoint)))
                    {
                        _repository.Add(calibrationPoint);
                        _rl.AddToModifiedCalibrationPoints(calibrationPoint);
                    }
                }
            }
            else
            {
                var calPointTolerance =  _ext.GetCalPntMTolerance() ;
                foreach (var existingCp in dupList)
                {
                    CalibrationPoint calibrationPoint;
                    // A replacement inherits the existing point's to-date, so a bounded point
                    // keeps its end date instead of taking the redline's retire date.
                    if(existingCp.ToDate != null)
                    {
                        var toDate = existingCp.ToDate;
                        calibrationPoint = CreateCalibrationPoint(measure, routeId, point, _rl.EffectiveDate, toDate.Value, networkID);
                    }
                    else
                        calibrationPoint = CreateCalibrationPoint(measure, routeId, point, _rl.EffectiveDate, _rl.RetireDate, networkID);

                    //if the cp returned is equivalent to the one being made, we don't need to do anything
                    if(existingCp.ExtMethodEquivalent(calibrationPoint, calPointTolerance, false))
                        continue;

                    //retire the existing one
                    if (!_rl.GetModifiedCalibrationPoints().Exists(o => o.ObjectId == existingCp.ObjectId))
                    {
                        _repository.UpdateToDateOnCalPoint(existingCp, _rl.EffectiveDate);
                        _rl.AddToModifiedCalibrationPoints(existingCp);
                    }

                    //and create a new one
                    if (!retireOnly)
                    {
                        if (!_rl.GetModifiedCalibrationPoints().Exists((o) => o.Equals(calibrationPoint)))
                        {
                            _repository.Add(calibrationPoint);
                            _rl.AddToModifiedCalibrationPoints(calibrationPoint);
                        }
                    }

                }
            }
        }

        private void AddNewCalPointForNetwork2(IGeometry point, double measure, string routeId, bool loopEndPoint)
        {
            var dupList = GetDupList(true, measure, point as IPoint, DupCompare.LocationOnly, routeId,
                _ext.GetCpXyTolerance(), _network.NetworkId, _repository, _ext.Lrs, _ext.GetCalPntMTolerance());

            var networkID = _network.NetworkId;

            // Unlike AddNewCalPointForNetwork, this changes the measure of the first point found
            // at the location in place, without retiring it or recording it in the modified list.
            // Loop end points always get a fresh point, because both loop ends share the location.
            if (dupList.Count > 0 && !loopEndPoint)
            {
                dupList[0].LRMMeasure = measure;
                _repository.Update(dupList[0]);
            }
            else
            {
                var calibrationPoint = CreateCalibrationPoint(measure, routeId, point, _rl.EffectiveDate, _rl.RetireDate, networkID);
                _repository.Add(calibrationPoint);
                _rl.AddToModifiedCalibrationPoints(calibrationPoint);
            }
        }

        /// <summary>
        /// Ensures that if the Z aware of the network has its ZAware set to false,
        /// that the z value is not set. If the Zaware is true and the z value is 0 or
        /// null, then the z value is set to 0 so that pointcomparer can compare points
        /// more easily (e.g., some will have z values if they are zaware, other points
        /// do not even if the are zaware and they could occupy the same space without a check)
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        private IPoint DealWithZAwareness(IPoint point)
        {
            if (point == null)
                return null;

            var resultPoint = point;

            //if this is not zaware but the point is, remove the point z
            var isCalPntLyerZAware = _ext.Lrs.CalibrationPointFeatureClass.HasZs();
            // The cast throws for points that do not implement IZAware.
            if (isCalPntLyerZAware == false && ((IZAware) point).ZAware)
            {
                var redlineClone = point.Clone();
                (redlineClone as IZAware).ZAware = false;
                resultPoint = redlineClone;
            }

            //else if this is zaware but the point is not, make the z zero
            if (isCalPntLyerZAware && ((IZAware) point).ZAware == false)
            {
                var redlineClone = point.Clone();
                (redlineClone as IZAware).ZAware = true;
                if ((redlineClone as IZAware).ZSimple == false)
                    redlineClone.Z = 0.0;

                resultPoint = redlineClone;
            }

            return resultPoint;
        }

        /// <summary>
        /// There should only be one calpt in the list returned, but if there are more than one, its not a big deal
        /// </summary>
        private static List<CalibrationPoint> GetDupList(bool getDups, double mValue, IPoint pnt, DupCompare dupCompare,
            string routeId, double cpXyTolerance, int networkId, CalibrationPointRepository cpRep, Lrs lrs, double cpMTolerance)
        {
            var dupList = new List<CalibrationPoint>();
            if (getDups == false)
                return dupList;

            // The comparers starting with Ex match points at the location whose measure is above
            // or below the new one, or equal within the M tolerance. Loop ends use them to tell
            // the start of the loop from its end at the same spot.
            if(dupCompare == DupCompare.MeasureEqAndLocation || dupCompare == DupCompare.ExMGtOrEqToNewAndLoc ||
               dupCompare == DupCompare.ExMLtOrEqToNewMAndLoc)
            {
                foreach (var cp in ListOfCalibrationPointsAtThisLocation(pnt, routeId, cpXyTolerance, networkId, cpRep))
                {
                    if (cp.LRMMeasure.HasValue)
                    {
                        //we can use one tolerance if we go off the cpoint layers measure tolerance
                        var hasMTolMatch = Math.Abs((double) cp.LRMMeasure - mValue) < cpMTolerance; 
                        if (dupCompare == DupCompare.MeasureEqAndLocation)
                        {
                            if (hasMTolMatch)
                                dupList.Add(cp);
                        }
                        if (dupCompare == DupCompare.ExMGtOrEqToNewAndLoc)
                        {
                            if (cp.LRMMeasure > mValue || hasMTolMatch)
                                dupList.Add(cp);
                        }
                        if (dupCompare == DupCompare.ExMLtOrEqToNewMAndLoc)
                        {
                            if (cp.LRMMeasure < mValue || hasMTolMatch)
                                dupList.Add(cp);
                        }
                    }
                }
            }

            // Any comparer value not handled here (None, and the ZerEq… variants) returns an empty
            // list, so the point is always added.
            if (dupCompare == DupCompare.MeasureOnly)
            {
                dupList = new List<CalibrationPoint>(
                    cpRep.GetMultipleByRouteId(networkId, routeId, 
                        QueryFilterGenerator.CpByMeasureEquals(lrs, mValue)));
            }

            if (dupCompare == DupCompare.LocationOnly)
            {
                dupList = ListOfCalibrationPointsAtThisLocation(pnt, routeId, cpXyTolerance, networkId, cpRep);
            }

            return dupList;
        }
      
        /// <summary>
        /// Creates a calibration Point
        /// </summary>
        /// <param name="measure"></param>
        /// <param name="routeId"></param>
        /// <param name="shape"></param>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <param name="networkID"></param>
        /// <returns></returns>
        public CalibrationPoint CreateCalibrationPoint(double measure, string routeId, IGeometry shape, DateTime? fromDate, DateTime? toDate, int networkID)
        {
            var calibrationPoint = new CalibrationPoint();

            var pntV = DealWithZAwareness((IPoint) shape);

            calibrationPoint.LRMMeasure = measure;
            calibrationPoint.NetworkId = networkID;
            calibrationPoint.RouteId = routeId;
            calibrationPoint.Shape = pntV;
            calibrationPoint.FromDate = fromDate;
            calibrationPoint.ToDate = toDate;

            return calibrationPoint;
        }

        /// <summary>
        /// PointFeatures at a location (any cal points currently stored on the route)
        /// </summary>
        private static List<CalibrationPoint> ListOfCalibrationPointsAtThisLocation(IPoint locationPoint, string routeId,
            double searchTolerance, int networkId, CalibrationPointRepository calibrationPointRepository)
        {
            if (locationPoint == null)
                throw new ArgumentNullException("locationPoint");

            if (calibrationPointRepository == null)
                throw new ArgumentNullException("calibrationPointRepository");

            var resultCps = new List<CalibrationPoint>();
            // Every point on the route is loaded on each call, so the cost grows with the route's
            // point count.
            var calibrationPoints = calibrationPointRepository.GetMultipleByRouteId(networkId, routeId);

            var toleranceSq = searchTolerance * searchTolerance;
            var locPointX = locationPoint.X;
            var locPointY = locationPoint.Y;
            foreach (var calibrationPoint in calibrationPoints)
            {
                var deltaX = locPointX - ((IPoint)calibrationPoint.Shape).X;
                var deltaY = locPointY - ((IPoint) calibrationPoint.Shape).Y;
                var distanceSq = deltaX * deltaX + deltaY * deltaY;

                // The distance test is plain 2D within the xy tolerance; Z is ignored, and a point
                // exactly at the tolerance distance still matches.
                if (distanceSq <= toleranceSq)
                {
                    resultCps.Add(calibrationPoint);
                }
            }
            return resultCps;
        }
    
        /// <summary>
        /// Proportionally move calpts
        /// </summary>
        /// <param name="cpcllist">List of Calibration point class</param>
        /// <param name="origSubPolyline">Original resized subcurve for the Realign</param>
        public void ProportionallyMoveCalPoints(List<CpFeatureAndRatio> cpcllist, IPolyline origSubPolyline)
        {
            //Calculate current and new percent distance along
            foreach (var cpAndRatio in cpcllist)
            {
                // The ratio is normalised, 0 to 1, along the old subcurve and is reapplied to the
                // same fraction of the new line.
                cpAndRatio.DistanceAlongRatio = origSubPolyline.DistanceOfPntAlong((IPoint)cpAndRatio.CpFeature.Shape, true);
            }

            //new Realign polyline
            var polyRealign = _ext.ConvertSelectedCenterlines().GetSingleShp(_ext.Lrs.CenterlineFeatureClass) as ICurve3;

            //Move calibration points
            foreach (var currCP in cpcllist)
            {
                if ((polyRealign != null) && !polyRealign.IsEmpty)
                {
                    IPoint pt = new PointClass();
                    polyRealign.QueryPoint(esriSegmentExtension.esriNoExtension, currCP.DistanceAlongRatio, true, pt);

                    //move the calibration point by storing the new point feature
                    currCP.CpFeature.Shape = pt;
                    // This writes straight to the feature, without a retire and add and without
                    // recording the change to the redline.
                    currCP.CpFeature.Store();
                }
            }
        }
        /// <summary>
        /// Calculate and add calibration points between the from and to points
        /// </summary>
        /// <param name="betweenFromAndTo">List of Calibration points class</param>
        /// <param name="origSubPolyline">Original resized subcurve for the Realign</param>
        public void ProportionallyPseudoTransfer(List<CpDistance> betweenFromAndTo, IPolyline origSubPolyline)
        {
            //Calculate current and new percent distance along
            foreach (var betFt in betweenFromAndTo)
            {
                betFt.DistanceAlongRatio = origSubPolyline.DistanceOfPntAlong((IPoint)betFt.Cp.Shape, true);
            }

            //new PseudoTransfer polyline
            var singleShapePolyline = _ext.ConvertSelectedCenterlines().GetSingleShp(_ext.Lrs.CenterlineFeatureClass) as ICurve3;

            //Move calibration points
            foreach (var betFt in betweenFromAndTo)
            {
                IPoint pt = new PointClass();
                if (singleShapePolyline != null && !singleShapePolyline.IsEmpty)
                {
                    singleShapePolyline.QueryPoint(esriSegmentExtension.esriNoExtension, betFt.DistanceAlongRatio, true, pt);
                    AddNewCalPointForNetwork(pt, betFt.MValue, betFt.Cp.RouteId, DupCompare.MeasureEqAndLocation);
                    // The old point is retired after the new one is added, so the duplicate check
                    // still sees it.
                    _repository.UpdateToDateOnCalPoint(betFt.Cp, _rl.EffectiveDate);
                    _rl.AddToModifiedCalibrationPoints(betFt.Cp);
                    betFt.NewPoint = pt.Clone();
                }
            }
        }
        public void TransferOrigRouteMsToSgEndsAsCps(List<CpDistance> betweenFromAndTo, IPolyline origSubPolyline)
        {
            var sourceGeoList = _ext.ConvertSelectedCenterlines();
            if (sourceGeoList == null)
                return;

            var singleShp = sourceGeoList.GetSingleShp(_ext.Lrs.CenterlineFeatureClass);
            //get dist along from updown route for new point that was pseudo transfer
            foreach (var cpd in betweenFromAndTo)
                cpd.DistanceAlongSg = singleShp.DistanceOfPntAlong(cpd.NewPoint, false);

            var sortedList = from cpd in betweenFromAndTo
                             orderby cpd.DistanceAlongSg, cpd.MValue
                             select cpd;

            //find any intermediate points along the newly created sourcegeometries
            //and assign them measures proportionally according to location
            var intermediationTransferList =
                new List<TransferOfCp>();
            for (var i = 0; i < sourceGeoList.Count; i++)
            {
                if (i == 0)
                {
                    //add the endpoint
                    var newUpdownPoint = sourceGeoList[i].ToPointShpCopy();

                    var dAlongEnd = singleShp.DistanceOfPntAlong(newUpdownPoint, false);

                    intermediationTransferList.Add(new TransferOfCp
                    {
                        SgPoint = newUpdownPoint,
                        DistanceAlong = dAlongEnd
                    });
                }
                else if (i == sourceGeoList.Count - 1)
                {
                    //add the fromPoint
                    var newUpdownPoint = sourceGeoList[i].FromPointShpCopy();

                    var dAlongStart = singleShp.DistanceOfPntAlong(newUpdownPoint, false);

                    intermediationTransferList.Add(new TransferOfCp
                    {
                        SgPoint = newUpdownPoint,
                        DistanceAlong = dAlongStart
                    });
                }
                else
                {
                    //add the from point
                    var newUpdownPoint = sourceGeoList[i].FromPointShpCopy();

                    var dAlongStart = singleShp.DistanceOfPntAlong(newUpdownPoint, false);

                    intermediationTransferList.Add(new TransferOfCp
                    {
                        SgPoint = newUpdownPoint,
                        DistanceAlong = dAlongStart
                    });

                    //add the to point
                    var newUpdownPoint2 = sourceGeoList[i].ToPointShpCopy();

                    var dAlongEnd = singleShp.DistanceOfPntAlong(newUpdownPoint2, false);

                    intermediationTransferList.Add(new TransferOfCp
                    {
                        SgPoint = newUpdownPoint2,
                        DistanceAlong = dAlongEnd
                    });
                }
            }

            foreach (var cpSt in intermediationTransferList)
            {
                GetUpAndDwStreamPnts(sortedList, cpSt, out var firstUpSt, out var firstDwSt);

                if (firstUpSt != null && firstDwSt != null)
                {
                    //get the part of the single shape line that exists
                    singleShp.GetSubcurve(
                        firstUpSt.DistanceAlongSg, firstDwSt.DistanceAlongSg, false, out var sub);
                    //what's the m difference
                    //what is the percent distance along the sub polyline
                    //what's the measure? percentdist along * mdifference + UPDIST Measure

                    var diffM = firstDwSt.MValue - firstUpSt.MValue;
                    var percentdisAlonSub = ((IPolyline)sub).DistanceOfPntAlong(cpSt.SgPoint, true);

                    // Measure is interpolated between the nearest transferred points on either
                    // side. Example: neighbours at 100 and 200 with the point 30% along gives 130.
                    var measure = percentdisAlonSub * diffM + firstUpSt.MValue;

                    AddNewCalPointForNetwork(cpSt.SgPoint, measure, _ext.RouteId, DupCompare.MeasureEqAndLocation);
                }
            }
        }

        /// <summary>
        /// Given list of cp distances, set the cp's from and to values
        /// </summary>
        private static void GetUpAndDwStreamPnts(IEnumerable<CpDistance> sortedList, TransferOfCp cpt, out CpDistance firstUpSt, out CpDistance firstDwSt)
        {
            IList<CpDistance> allUpStreamSt = new List<CpDistance>();
            IList<CpDistance> allDwStreamSt = new List<CpDistance>();
            IList<CpDistance> simliar = new List<CpDistance>();
            foreach (var o in sortedList)
            {
                // The names are swapped: "up" holds greater distances. Assigning them crosswise at
                // the end still yields the previous and next neighbours.
                if (o.DistanceAlongSg > cpt.DistanceAlong)
                    allUpStreamSt.Add(o);
                else if (o.DistanceAlongSg < cpt.DistanceAlong)
                    allDwStreamSt.Add(o);
                else
                    simliar.Add(o);
            }

            var sortedByLengthAndM =
                from st in allUpStreamSt
                orderby st.DistanceAlongSg, st.MValue
                select st;

            var sortedByLengthAndMDw =
                from st in allDwStreamSt
                orderby st.DistanceAlongSg, st.MValue
                select st;

            firstDwSt = sortedByLengthAndM.FirstOrDefault();
            firstUpSt = sortedByLengthAndMDw.LastOrDefault();
        }

        public static double GetGapLenth(IHighwaysToolsShared ext, List<SourceGeometry> sgList, IPolyline routePolyline)
        {
            double gapLength = 0;
            if (sgList == null || sgList.Count == 0 || routePolyline == null)
                return gapLength;

            var proximity = routePolyline as IProximityOperator;
            // The source piece closest to the route is taken to be the one attached to it.
            var fullProximity = proximity.ReturnDistance(sgList[0].GetShape());

            var originalSourceGeometry = sgList[0];

            for (int i = 1; i < sgList.Count; i++)
            {
                if (proximity.ReturnDistance(sgList[i].GetShape()) < fullProximity)
                {
                    fullProximity = proximity.ReturnDistance(sgList[i].GetShape());
                    originalSourceGeometry = sgList[i];
                }
            }

            var to = (originalSourceGeometry.GetShape() as IPolyline).ToPoint;
            var from = (originalSourceGeometry.GetShape() as IPolyline).FromPoint;

            proximity = to as IProximityOperator;
            var dTo1 = proximity.ReturnDistance(routePolyline.FromPoint);
            var dTo2 = proximity.ReturnDistance(routePolyline.ToPoint);
            proximity = from as IProximityOperator;
            var dFrom1 = proximity.ReturnDistance(routePolyline.FromPoint);
            var dFrom2 = proximity.ReturnDistance(routePolyline.ToPoint);

            // When any end touches the route, there is no gap and 0 is returned.
            if (dTo1 == 0 || dTo2 == 0 || dFrom1 == 0 || dFrom2 == 0)
                return gapLength;

            IPoint origPnt; IPoint endPnt;
            if (Math.Min(dTo2, dFrom2) > Math.Min(dTo1, dFrom1))
            {
                origPnt = dTo1 > dFrom1 ? from : to;
                endPnt = routePolyline.FromPoint;
            }
            else
            {
                origPnt = dTo2 > dFrom2 ? from : to;
                endPnt = routePolyline.ToPoint;
            }

            var network = ext.Network;
            if (network.GapCalibration == GapCalibrationType.PreserveOnMap)
            {
                gapLength = origPnt.GetEuclideanDistance(endPnt);
                gapLength = TranslateValueToNetworkUnits(network, ext.PersistedNetworkFeatureClass, gapLength);
            }
            else
                gapLength = network.GapCalibrationOffset;

            return gapLength;
        }
        public static double TranslateValueToNetworkUnits(Network network, IFeatureClass fc, double value)
        {
            if ((network == null) || (fc == null) || value.IsNaNOrInfinity())
                return double.NaN;

            var pProjectedCS = fc.GetSpatialReference() as IProjectedCoordinateSystem5;
            if (pProjectedCS == null)
                return double.NaN;

            var pUnits = (esriUnits)network.UnitsOfMeasure;
            if (pUnits == esriUnits.esriUnknownUnits)
                return double.NaN;

            //convert value from meters to units of measure
            var pUnitConvert = new UnitConverter();
            // The value in map units is converted to metres and then to the network's unit. A
            // geographic coordinate system returns NaN.
            return pUnitConvert.ConvertUnits(value * pProjectedCS.CoordinateUnit.MetersPerUnit, esriUnits.esriMeters, pUnits);
        }

        public class TransferOfCp
        {
            public IPoint SgPoint { get; set; }
            public double PercentDistanceAlong { get; set; }
            public double DistanceAlong { get; set; }
            public IPoint OrigPnt { get; set; }
            public double MValue { get; set; }
        }
        #endregion
    }
}
