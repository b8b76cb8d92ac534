/*
 * Splits centerline features at the from and to points of a route range, and reports which roadway
 * GUIDs now lie upstream, downstream or between those points in a SplitInfo. Split2 is the entry
 * point. It breaks multipart centerlines into single-part ones, then narrows the candidate
 * centerline lists held on the shared ActivityDataObject. Next it decides from route measures
 * whether each point already sits at a centerline end, and then splits once or twice. Each
 * resulting piece is classed against the route's measure direction. Lollipop and self-closing loop
 * shapes are handled separately because their shared vertex carries two route measures.
 */
namespace ESRI.Solutions.RoadsAndHighways.Core.Editors
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    using ESRI.ArcGIS.Geodatabase;
    using ESRI.ArcGIS.Geometry;
    using ESRI.ArcGIS.esriSystem;
    using ESRI.Solutions.AdvancedLRS.Core;
    using ESRI.Solutions.AdvancedLRS.Core.DAL;
    using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
    using ESRI.Solutions.AdvancedLRS.Core.Utils;
    using ESRI.Solutions.RoadsAndHighways.Core.Classes;
    using Redline = ESRI.Solutions.RoadsAndHighways.Core.Classes.Redline;
    using ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.ALRS;
    using ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.ArcGIS;
    using ESRI.Solutions.RoadsAndHighways.Core.Helpers;

    /// <summary>
    /// One instance serves one split run: the repositories and tolerances are read once from the
    /// extension, and the results build up in _splitInfo, which Split2 returns.
    /// </summary>
    public class FeatureSplitter
    {
        private readonly CenterlineEditor _centerlineEditor;
        private readonly CenterlineRepository _clRep;
        private readonly CenterlineSequenceRepository _clSeqRep;
        /// <summary>
        /// The candidate centerline lists and flags on this object are changed in place by
        /// SplitMultipartCenterlines and UpdateActivityObj, so after Split2 the caller sees the
        /// narrowed lists, SameCl and the sequence dates.
        /// </summary>
        private readonly ActivityDataObject _dataObject;
        private readonly IHighwaysToolsShared _ext;
        private readonly Lrs _lrs;
        /// <summary>
        /// XY tolerance passed to every measure lookup, and added as slack in the loop midpoint
        /// test of IsNewPolyUpOrDwStm.
        /// </summary>
        private readonly double _searchTolerance;
        /// <summary>
        /// M tolerance used only when a point is a lollipop's shared vertex, to tell whether its
        /// measure matches the route's start or end measure.
        /// </summary>
        private readonly double _mTolerance;
        private readonly IFeatureClass _mres;
        private readonly Network _network;
        /// <summary>
        /// The redline's RouteId and EffectiveDate drive all measure and sequence lookups;
        /// EffectiveDate must have a value because SetupSplitInfoObject reads EffectiveDate.Value.
        /// </summary>
        private readonly Redline _rl;

        // NLog
        private readonly static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Split2 fills and returns this same instance rather than creating a new one per call.
        /// </summary>
        private readonly SplitInfo _splitInfo;

        #region Constructors

        public FeatureSplitter(
            IHighwaysToolsShared ext,
            ActivityDataObject dataObject)
        {
            _ext = ext;
            _dataObject = dataObject;
            _lrs = ext.Lrs;
            _network = ext.Network;
            _rl = ext.RedlineSelected;
            _mres = ext.PersistedNetworkFeatureClass;
            _clSeqRep = ext.GetCenterlineSequenceRepository();
            _clRep = ext.GetCenterlineRepository();
            _centerlineEditor = new CenterlineEditor(ext);
            // _clRep has to be assigned before this line because SplitInfo is constructed with it.
            _splitInfo = new SplitInfo(_clRep);
            _searchTolerance = ext.GetCpXyTolerance();
            _mTolerance = ext.GetCalPntMTolerance();
        }

        #endregion

        #region Public Method

        /// <summary>
        /// Returns the shared SplitInfo with the split flags and the up/down GUIDs set; errors
        /// raised during a split set HasErrors instead of throwing.
        /// </summary>
        public SplitInfo Split2(
            IPolyline routePolyline)
        {
            // A multipart centerline cannot be split, and might keep multipart, after it has been split.
            // Therefore we need to split the multipart first.
            SplitMultipartCenterlines();

            // The order matters: UpdateActivityObj counts and filters the lists that the multipart
            // split has just rewritten. SetupSplitInfoObject then reads index 0 of the from list
            // and the last index of the to list, so both lists must be non-empty at this point.
            UpdateActivityObj(routePolyline);

            SetupSplitInfoObject(routePolyline);

            var fromPnt = _dataObject.PntOfFromM;
            var toPnt = _dataObject.PntOfToM;

            _splitInfo.SplitFromPt = fromPnt;
            _splitInfo.SplitToPt = toPnt;
            // The split points are stored before any branch so SplitInfo holds them even when no
            // split is made.
            _splitInfo.SetDownstreamFeatures(routePolyline);

            // SameCl is true only when exactly one centerline remains at each point and both carry
            // the same roadway id.
            if (_dataObject.SameCl)
            {
                var cl = _dataObject.CenterlinesAtFromPnt[0];

                // When the range spans the whole centerline, no split is made and only a debug
                // message is written.
                if (_splitInfo.FromPntAtBeg && _splitInfo.ToPntAtEnd)
                {
                    _logger.Debug("Remove this entire centerline, Guid = " + cl.RoadwayId.Value.ToBracketedUpperCaseString());
                }
                else if (_splitInfo.FromPntAtBeg)
                {
                    // The from point already sits at the centerline's low-measure end, so a vertex
                    // is needed only at the to point.
                    var splitSet = SplitFeatureOnce(cl, toPnt);
                    SetSplitInfoValues(cl, routePolyline, splitSet, FromOrTo.To, false);
                    _splitInfo.SplitAtToPt = true;
                }
                else if (_splitInfo.ToPntAtEnd)
                {
                    // The to point already sits at the high-measure end, so only the from point
                    // needs a split.
                    var splitSet = SplitFeatureOnce(cl, fromPnt);
                    SetSplitInfoValues(cl, routePolyline, splitSet, FromOrTo.From, false);
                    _splitInfo.SplitAtFromPt = true;
                }
                else
                {
                    // Split the centerline at two points, Disconnect the centerline at the first split and then connect at the second split.
                    _splitInfo.DoubleSplit = true;

                    // Create a new polyline from the existing polyline.  This new polyline does not have any lineage
                    // and it will be used to determine if the segments are upstream or downstream.
                    var newPolyline = cl.Shape.Clone() as IPolyline;
                    var splitSet = SplitFeatureOnce(cl, fromPnt);
                    SetSplitInfoValues(cl, routePolyline, splitSet, FromOrTo.From, true);

                    // Use the cl feature from the from pnt split for the split at the "to" pnt.
                    var splitSet2 = SplitFeatureOnce(splitSet, toPnt);
                    // Restoring the pre-split shape on the in-memory Centerline means the second
                    // classification compares the pieces against the whole original line and not
                    // against a piece of the first split.
                    cl.Shape = newPolyline.Clone();
                    // With deleteExtra true, only the upstream piece at the from split and the
                    // downstream piece at the to split have their GUIDs recorded in SplitInfo.
                    SetSplitInfoValues(cl, routePolyline, splitSet2, FromOrTo.To, true);

                    // The middle piece touches neither end of the original line, so
                    // IsNewPolyUpOrDwStm classes it as Unk; GetMiddle picks it out that way.
                    _splitInfo.MiddleGuidOnDblSplit = GetMiddle(newPolyline, routePolyline, splitSet2);

                    _splitInfo.SplitAtFromPt = true;
                    _splitInfo.SplitAtToPt = true;
                }

                // Update is called once, after all the split flags and GUIDs for this branch are
                // in place.
                _splitInfo.Update();
            }
            else
            {
                // Two points are not on the same existing centerline.
                if (_dataObject.CenterlinesAtFromPnt.Count == 1)
                {
                    // A point is split here only when exactly one centerline is found at it; with
                    // two or more centerlines, that side is left unsplit.
                    var cl = _dataObject.CenterlinesAtFromPnt[0];

                    if (cl.RoadwayId.HasValue)
                    {
                        // A point at either end of the centerline already lies on a vertex, so the
                        // split is skipped. For example, a from point on the centerline's low-M
                        // end leaves FromPntAtBeg true and makes no change.
                        if (!_splitInfo.FromPntAtBeg && !_splitInfo.FromPntAtEnd)
                        {
                            var splitSet = SplitFeatureOnce(cl, fromPnt);
                            SetSplitInfoValues(cl, routePolyline, splitSet, FromOrTo.From, false);
                            _splitInfo.SplitAtFromPt = true;
                        }
                    }
                }

                if (_dataObject.CenterlinesAtToPnt.Count == 1)
                {
                    var cl = _dataObject.CenterlinesAtToPnt[0];

                    // Mirrors the from side: a centerline without a roadway id, or a to point at
                    // either end of the line, gets no split.
                    if (cl.RoadwayId.HasValue && !_splitInfo.ToPntAtBeg && !_splitInfo.ToPntAtEnd)
                    {
                        var splitSet = SplitFeatureOnce(cl, toPnt);
                        SetSplitInfoValues(cl, routePolyline, splitSet, FromOrTo.To, false);
                        _splitInfo.SplitAtToPt = true;
                    }
                }

                _splitInfo.Update();
            }

            // The log is written for both branches, including runs where no split was made.
            _splitInfo.WriteToLog("Split");
            return _splitInfo;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Do a singular split at a location pair of feature.
        /// </summary>
        /// <param name="initialFeature"></param>
        /// <param name="pnt"></param>
        /// <returns></returns>
        private ISet SplitFeatureOnce(
            IFeature initialFeature,
            IPoint pnt)
        {
            // The lollipop split is tried first. A null result means the shape is not a lollipop
            // or the point is not its shared vertex, so IFeatureEdit.Split is used instead. Any
            // exception shows a message box, is logged, sets HasErrors and leaves splitSet null,
            // which callers treat as no split.
            ISet splitSet = null;
            var anEditor = initialFeature as IFeatureEdit;
            try
            {
                splitSet = SplitLollipopFeatureOnce(initialFeature, pnt);
                if (splitSet is null)
                {
                    splitSet = anEditor.Split(pnt);
                }
            }

            #region Error Handling

            catch (Exception ex)
            {
                MessageBox.Show(Properties.Resources.ErrorSplittingLine);
                _logger.ErrorException("SplitFeatureOnce exception: ", ex);
                _splitInfo.HasErrors = true;
            }

            #endregion

            if (splitSet != null)
            {
                IFeature feat = null;
                // The first feature returned by the set is read and passed over, so only the
                // second and later features reach UpdateNewCenterline. For a lollipop split the
                // first feature is the original row and the second is the new stem.
                feat = splitSet.Next() as IFeature;
                while ((feat = splitSet.Next() as IFeature) != null)
                {
                    _centerlineEditor.UpdateNewCenterline(feat.OID);
                }

                // Reset rewinds the set, because callers iterate it again from the start.
                splitSet.Reset();
            }

            return splitSet;
        }

        private ISet SplitLollipopFeatureOnce(
            IFeature feature,
            IPoint splitPoint)
        {
            // A non-lollipop shape returns null, so the caller falls back to the generic split.
            if (!LollipopUtils.IsLollipop(feature.Shape as IPolyline, out IPolyline loop, out IPolyline stem, out _))
            {
                return null;
            }

            // A lollipop is split here only at the vertex the loop shares with the stem; any other
            // point goes to the generic split.
            if (!loop.ToPoint.TouchesPoint(splitPoint))
            {
                // Split point is not on the loop to point.  No split needed.
                return null;
            }

            // Create a new feature with attributes and shape
            var newFeature = feature.Table.CreateRow() as IFeature;
            // Every editable field value is copied, so the new stem row starts with the original
            // row's attributes before UpdateNewCenterline runs on it.
            for (var i = 0; i < feature.Fields.FieldCount; i++)
            {
                if (feature.Fields.get_Field(i).Editable)
                {
                    newFeature.set_Value(i, feature.get_Value(i));
                }
            }

            // The original row keeps its identity and takes the loop part, while the new row takes
            // the stem.
            feature.Shape = loop;
            feature.Store();

            newFeature.Shape = stem;
            newFeature.Store();

            // The original feature is added before the new one, so the new stem is what
            // SplitFeatureOnce hands to UpdateNewCenterline.
            var set = new SetClass();
            set.Add(feature);
            set.Add(newFeature);
            set.Reset();
            return set;
        }

        /// <summary>
        /// Do a singular split at a location for centerline
        /// </summary>
        /// <param name="centerline"></param>
        /// <param name="pnt"></param>
        /// <returns></returns>
        private ISet SplitFeatureOnce(
            Centerline centerline,
            IPoint pnt)
        {
            // The feature is read again by ObjectId from the centerline feature class, so the
            // split edits the stored row.
            var cntrln = _lrs.CenterlineFeatureClass.GetFeature(centerline.ObjectId);

            return SplitFeatureOnce(cntrln, pnt);
        }

        /// <summary>
        /// Do a singular split at a location over a set of polylines
        /// </summary>
        /// <param name="centerlineParts"></param>
        /// <param name="pnt"></param>
        /// <returns></returns>
        private ISet SplitFeatureOnce(
            ISet centerlineParts,
            IPoint pnt)
        {
            // The set has already been read to the end by SetSplitInfoValues, so it must be
            // rewound before searching it.
            centerlineParts.Reset();

            IFeature feature;
            while ((feature = centerlineParts.Next() as IFeature) != null)
            {
                // Only parts that the point lies on are considered.
                if (!((IRelationalOperator)pnt).Disjoint(feature.Shape))
                {
                    // Use the part where the point lies inside the line, or where it is the shared vertex of a lollipop.
                    var clPolyline = feature.Shape as IPolyline;
                    // This reads as (not at the from end and not at the to end) or lollipop shared
                    // point. A part is chosen when the point is strictly inside it, so splitting
                    // it yields two pieces, or when the point is a lollipop's shared vertex, which
                    // the lollipop split handles. If no part qualifies, feature is null after the
                    // loop and the null feature makes the IFeature overload fail into its catch,
                    // which sets HasErrors.
                    if (!clPolyline.FromPoint.TouchesPoint(pnt) && !clPolyline.ToPoint.TouchesPoint(pnt) || LollipopUtils.IsLollipopSharedPoint(clPolyline, pnt))
                    {
                        break;
                    }
                }
            }

            return SplitFeatureOnce(feature, pnt);
        }

        private Guid GetMiddle(
            IPolyline centerlinePolyline,
            IPolyline routePolyline,
            ISet splitSet)
        {
            // Guid.Empty is returned when no piece is classed Unk or when an exception is shown to
            // the user.
            var guid = Guid.Empty;
            try
            {
                // The set is rewound because SplitFeatureOnce returned it already reset but the
                // caller may iterate it again.
                splitSet.Reset();
                IFeature feature;
                while ((feature = splitSet.Next() as IFeature) != null)
                {
                    var pld = feature.Shape as IPolyline;
                    var upOrDown = IsNewPolyUpOrDwStm(centerlinePolyline, pld, routePolyline);
                    if (upOrDown == UpOrDwStm.Unk)
                    {
                        guid = GetRoadwayIdValue(feature, _lrs);
                        break;
                    }
                }
            }
            catch (Exception anException)
            {
                anException.ShowExceptionMessage(AdvancedLRS.Core.Properties.Resources.Error);
            }

            return guid;
        }

        private Guid CreateMiddle(
            Centerline centerline,
            IPoint pnt1,
            IPoint pnt2)
        {
            // Works on a copy of the centerline: the copy is cut at pnt1 and pnt2, the piece
            // between them is kept, and all other pieces from these splits are deleted. Returns
            // the kept piece's id from UpdateNewCenterline, or Guid.Empty.
            var guid = Guid.Empty;
            try
            {
                IFeature middleFeature = null;
                var cl = _lrs.CenterlineFeatureClass.GetFeature(centerline.ObjectId);

                // The copy is stored before splitting so IFeatureEdit.Split acts on a persisted
                // row.
                var newFeat = CopyFeature(cl, _lrs);
                newFeat.Store();

                ISet splitSet2 = null;
                ISet splitSet = null;

                IFeature featureToSplit = null;

                var anEditor = newFeat as IFeatureEdit;
                IRelationalOperator anRelOp;
                anRelOp = newFeat.Shape as IRelationalOperator;
                // If pnt1 only touches the copy's boundary, the copy is not cut there and the
                // whole copy goes on to the pnt2 split.
                if (!anRelOp.Touches(pnt1))
                {
                    splitSet = anEditor.Split(pnt1);
                }
                else
                {
                    featureToSplit = newFeat;
                }

                // Add the resultant features to a collection for further processing
                var featureCollection = new System.Collections.ObjectModel.Collection<IFeature>();
                IFeature feature;
                if (splitSet != null)
                {
                    feature = splitSet.Next() as IFeature;
                    while (feature != null)
                    {
                        anRelOp = feature.Shape as IRelationalOperator;
                        // The piece that contains pnt2 is cut again; the other pieces from the
                        // first cut are marked for deletion.
                        if (anRelOp.Contains(pnt2))
                        {
                            featureToSplit = feature;
                        }
                        else
                        {
                            featureCollection.Add(feature);
                        }

                        feature = splitSet.Next() as IFeature;
                    }
                }

                if (featureToSplit != null)
                {
                    var featureToSplitEditor = featureToSplit as IFeatureEdit;
                    anRelOp = featureToSplit.Shape as IRelationalOperator;
                    // A pnt2 that lies on the boundary leaves splitSet2 null, so no middle feature
                    // is found and every other piece is still deleted.
                    if (!anRelOp.Touches(pnt2))
                    {
                        splitSet2 = featureToSplitEditor.Split(pnt2);
                    }

                    if (splitSet2 != null)
                    {
                        var feature2 = splitSet2.Next() as IFeature;
                        while (feature2 != null)
                        {
                            anRelOp = feature2.Shape as IRelationalOperator;

                            // The middle piece is the one whose boundary touches pnt1, because the
                            // first cut left pnt1 at its end.
                            if (anRelOp.Touches(pnt1))
                            {
                                middleFeature = feature2;
                            }
                            else
                            {
                                featureCollection.Add(feature2);
                            }

                            feature2 = splitSet2.Next() as IFeature;
                        }
                    }
                }

                // Delete all other features just resulting from our split.
                foreach (var temp in featureCollection)
                {
                    // Pieces outside the range are deleted only after both splits are done, so
                    // neither split set is changed while it is being read.
                    temp.Delete();
                }

                if (middleFeature != null)
                {
                    guid = _centerlineEditor.UpdateNewCenterline(middleFeature.OID);
                }
            }

            #region Error Handling

            catch (Exception anException)
            {
                anException.ShowExceptionMessage(AdvancedLRS.Core.Properties.Resources.Error);
            }

            #endregion

            return guid;
        }

        /// <summary>
        /// Retrieve information to be stored using the SplitInfo class.
        /// </summary>
        /// <param name="routePolyline"></param>
        private void SetupSplitInfoObject(
            IPolyline routePolyline)
        {
            // The original GUIDs are taken before any split: the first centerline at the from
            // point and the last at the to point.
            _splitInfo.FromPtOrigClGuid = _dataObject.CenterlinesAtFromPnt[0].RoadwayId;
            _splitInfo.ToPtOrigClGuid = _dataObject.CenterlinesAtToPnt[_dataObject.CenterlinesAtToPnt.Count - 1].RoadwayId;

            var fromPnt = _dataObject.PntOfFromM;
            IPoint fromPntClFromPnt;
            IPoint fromPntClToPnt;
            // The centerline's end points come back ordered by route measure, so "from" means the
            // low-M end even when the line is digitized against the route.
            DetermineFromAndToPoints(_dataObject.CenterlinesAtFromPnt[0], _rl.RouteId, routePolyline, _searchTolerance, _ext, _rl.EffectiveDate.Value,
                                     out fromPntClFromPnt, out fromPntClToPnt);

            // IsEqualByLocation is tested against the low-M end first, so a point matching both
            // ends is marked only as at the beginning.
            if (fromPnt.IsEqualByLocation(fromPntClFromPnt))
            {
                // There is a small margin of error on the M values (not just XY).
                if (LollipopUtils.IsLollipopSharedPoint(_dataObject.CenterlinesAtFromPnt[0].Shape as IPolyline, fromPnt))
                {
                    // A lollipop's shared vertex is both an end of the route and a point inside
                    // it, so XY alone cannot decide. For example, with _mTolerance 0.001 and a
                    // route starting at M 0, a point with M 0.0004 is at the beginning, while the
                    // same vertex reached at M 12 is not.
                    if (Math.Abs(routePolyline.FromPoint.M - fromPnt.M) < _mTolerance)
                    {
                        _splitInfo.FromPntAtBeg = true;
                    }
                }
                else
                {
                    _splitInfo.FromPntAtBeg = true;
                }
            }
            else if (fromPnt.IsEqualByLocation(fromPntClToPnt))
            {
                // There is a small margin of error on the M values (not just XY).
                if (LollipopUtils.IsLollipopSharedPoint(_dataObject.CenterlinesAtFromPnt[0].Shape as IPolyline, fromPnt))
                {
                    if (Math.Abs(routePolyline.ToPoint.M - fromPnt.M) < _mTolerance)
                    {
                        _splitInfo.FromPntAtEnd = true;
                    }
                }
                else
                {
                    _splitInfo.FromPntAtEnd = true;
                }
            }

            var toPnt = _dataObject.PntOfToM;
            IPoint toPntClFromPnt;
            IPoint toPntClToPnt;
            DetermineFromAndToPoints(_dataObject.CenterlinesAtToPnt[_dataObject.CenterlinesAtToPnt.Count - 1], _rl.RouteId, routePolyline, _searchTolerance,
                                     _ext, _rl.EffectiveDate.Value, out toPntClFromPnt, out toPntClToPnt);

            // The to point is tested against the high-M end first, the mirror of the from test,
            // and the same M check applies at a lollipop's shared vertex.
            if (toPnt.IsEqualByLocation(toPntClToPnt))
            {
                // There is a small margin of error on the M values (not just XY).
                if (LollipopUtils.IsLollipopSharedPoint(_dataObject.CenterlinesAtToPnt[_dataObject.CenterlinesAtToPnt.Count - 1].Shape as IPolyline, toPnt))
                {
                    if (Math.Abs(routePolyline.ToPoint.M - toPnt.M) < _mTolerance)
                    {
                        _splitInfo.ToPntAtEnd = true;
                    }
                }
                else
                {
                    _splitInfo.ToPntAtEnd = true;
                }
            }
            else if (toPnt.IsEqualByLocation(toPntClFromPnt))
            {
                // There is a small margin of error on the M values (not just XY).
                if (LollipopUtils.IsLollipopSharedPoint(_dataObject.CenterlinesAtToPnt[_dataObject.CenterlinesAtToPnt.Count - 1].Shape as IPolyline, toPnt))
                {
                    if (Math.Abs(routePolyline.FromPoint.M - toPnt.M) < _mTolerance)
                    {
                        _splitInfo.ToPntAtBeg = true;
                    }
                }
                else
                {
                    _splitInfo.ToPntAtBeg = true;
                }
            }

            // The ordered GUID list is captured after the flags are set but before any split in
            // Split2 changes the centerlines.
            _splitInfo.OrigGuidSeqList = _clRep.GetOrderClGuidList(_mres, _lrs, _network, _rl.RouteId, _rl.EffectiveDate);
        }

        /// <summary>
        /// Prepares clRep list for split FromPoint and ToPoint
        /// </summary>
        /// <param name="routePolyline"></param>
        private void UpdateActivityObj(
            IPolyline routePolyline)
        {
            // Narrowing is only attempted when a point has several candidate centerlines, the
            // route closes on itself and one of the points is the route's start vertex, where
            // several centerlines meet.
            if (_dataObject.CenterlinesAtFromPnt.Count > 1 || _dataObject.CenterlinesAtToPnt.Count > 1)
            {
                if (routePolyline.IsSelfclosingLoop())
                {
                    if (_dataObject.PntOfFromM.ArePointsEqual(routePolyline.FromPoint) || _dataObject.PntOfToM.ArePointsEqual(routePolyline.FromPoint))
                    {
                        // Find the measure that is associated with the From and To point.
                        var fromM = _dataObject.PntOfFromM.GetDistanceAlongRoute(routePolyline);
                        var toM = _dataObject.PntOfToM.GetDistanceAlongRoute(routePolyline);

                        // The route is cut between the two points by distance along it, with false
                        // meaning the values are not ratios, giving the stretch actually being
                        // edited.
                        routePolyline.GetSubcurve(fromM, toM, false, out var curve);
                        var subPolyline = curve as IPolyline;

                        if (!subPolyline.IsNullOrEmpty())
                        {
                            // Iterate through the clRepFrom list to see if it contains the subPolyline.
                            for (var i = _dataObject.CenterlinesAtFromPnt.Count - 1; i >= 0; i--)
                            {
                                // A centerline is kept only when its overlap with that stretch
                                // ends at the point. Iterating backwards keeps RemoveAt from
                                // shifting entries that are still to be visited.
                                var intersectPolyline = (_dataObject.CenterlinesAtFromPnt[i].Shape as ITopologicalOperator).Intersect(subPolyline, esriGeometryDimension.esriGeometry1Dimension) as IPolyline;
                                if (intersectPolyline.IsNullOrEmpty() || (!_dataObject.PntOfFromM.ArePointsEqual(intersectPolyline.FromPoint) && !_dataObject.PntOfFromM.ArePointsEqual(intersectPolyline.ToPoint)))
                                {
                                    _dataObject.CenterlinesAtFromPnt.RemoveAt(i);
                                }
                            }

                            // Iterate through the clRepTo list to see if it contains the subPolyline.
                            for (var i = _dataObject.CenterlinesAtToPnt.Count - 1; i >= 0; i--)
                            {
                                var intersectPolyline = (_dataObject.CenterlinesAtToPnt[i].Shape as ITopologicalOperator).Intersect(subPolyline, esriGeometryDimension.esriGeometry1Dimension) as IPolyline;
                                if (intersectPolyline.IsNullOrEmpty() || (!_dataObject.PntOfToM.ArePointsEqual(intersectPolyline.FromPoint) && !_dataObject.PntOfToM.ArePointsEqual(intersectPolyline.ToPoint)))
                                {
                                    _dataObject.CenterlinesAtToPnt.RemoveAt(i);
                                }
                            }
                        }

                        // It's a self closing loop route and from and to point are the same point.
                        // If there are multiple centerlines at From and To point, then remove the split centerlines that do not share the starting vertex.
                        if (_dataObject.CenterlinesAtFromPnt.Count > 1 && _dataObject.CenterlinesAtToPnt.Count > 1 && _dataObject.PntOfFromM.ArePointsEqual(_dataObject.PntOfToM))
                        {
                            // When both points are the same start vertex, the route's second
                            // vertex and second-to-last vertex show which centerline leaves the
                            // start and which one returns to it.
                            var beginVertex = (routePolyline as IPointCollection).get_Point(1);
                            var endVertex = (routePolyline as IPointCollection).get_Point((routePolyline as IPointCollection).PointCount - 2);
                            // From-side candidates that do not contain the vertex after the start
                            // are removed.
                            for (var i = _dataObject.CenterlinesAtFromPnt.Count - 1; i >= 0; i--)
                            {
                                if ((_dataObject.CenterlinesAtFromPnt[i].Shape as ITopologicalOperator).Intersect(beginVertex, esriGeometryDimension.esriGeometry0Dimension).IsNullOrEmpty())
                                {
                                    _dataObject.CenterlinesAtFromPnt.RemoveAt(i);
                                }
                            }

                            for (var i = _dataObject.CenterlinesAtToPnt.Count - 1; i >= 0; i--)
                            {
                                if ((_dataObject.CenterlinesAtToPnt[i].Shape as ITopologicalOperator).Intersect(endVertex, esriGeometryDimension.esriGeometry0Dimension).IsNullOrEmpty())
                                {
                                    _dataObject.CenterlinesAtToPnt.RemoveAt(i);
                                }
                            }
                        }
                    }
                }
            }

            // SameCl can be true only with exactly one candidate at each point; any other count
            // sets it false.
            if (_dataObject.CenterlinesAtFromPnt.Count == 1 && _dataObject.CenterlinesAtToPnt.Count == 1)
            {
                _dataObject.SameCl = AreCenterlinesTheSame(_dataObject.CenterlinesAtFromPnt[0], _dataObject.CenterlinesAtToPnt[0]);
            }
            else
            {
                _dataObject.SameCl = false;
            }

            // A date is looked up only when a single centerline is known at the point; otherwise
            // it stays null.
            DateTime? fromToDate = null;
            DateTime? toToDate = null;
            if (_dataObject.CenterlinesAtFromPnt.Count == 1)
            {
                fromToDate = GetToDateValue(_dataObject.CenterlinesAtFromPnt[0].RoadwayId, _clSeqRep, _network.NetworkId, _rl.RouteId);
            }

            if (_dataObject.SameCl)
            {
                // For the same centerline the lookup is reused, avoiding a second scan of the
                // route's sequences.
                toToDate = fromToDate;
            }
            else if (_dataObject.CenterlinesAtToPnt.Count == 1)
            {
                toToDate = GetToDateValue(_dataObject.CenterlinesAtToPnt[0].RoadwayId, _clSeqRep, _network.NetworkId, _rl.RouteId);
            }

            // Both stored values hold the ToDate of the matching sequence record.
            _dataObject.OrigFromPntSeqFromDate = fromToDate;
            _dataObject.OrigToPntSeqToDate = toToDate;
        }

        /// <summary>
        /// Set the splitInfo values
        /// </summary>
        /// <param name="cl"></param>
        /// <param name="routePolyline"></param>
        /// <param name="splitSet"></param>
        /// <param name="fromOrTo"></param>
        /// <param name="deleteExtra"></param>
        private void SetSplitInfoValues(
            Centerline cl,
            IPolyline routePolyline,
            ISet splitSet,
            FromOrTo fromOrTo,
            bool deleteExtra)
        {
            // A null set comes from a failed split, and nothing is recorded for it.
            if (splitSet == null)
            {
                return;
            }

            var deleteList = new List<IFeature>();
            IFeature feat;
            // The set is read from where it stands; SplitFeatureOnce resets it before returning,
            // so this covers every piece.
            while ((feat = splitSet.Next() as IFeature) != null)
            {
                var guid = GetRoadwayIdValue(feat, _lrs);

                var pld = feat.Shape as IPolyline;
                var upOrDown = IsNewPolyUpOrDwStm(cl.Shape as IPolyline, pld, routePolyline);

                if (deleteExtra)
                {
                    if (upOrDown == UpOrDwStm.Down && fromOrTo == FromOrTo.From)
                    {
                        deleteList.Add(feat);
                    }
                    else if (upOrDown == UpOrDwStm.Up && fromOrTo == FromOrTo.To)
                    {
                        deleteList.Add(feat);
                    }
                    else if (upOrDown == UpOrDwStm.Up && fromOrTo == FromOrTo.From)
                    {
                        _splitInfo.FromUp = guid;
                    }
                    else if (upOrDown == UpOrDwStm.Down && fromOrTo == FromOrTo.To)
                    {
                        _splitInfo.ToDown = guid;
                    }
                }
                else
                {
                    // For a single split both sides are recorded. Pieces classed Unk set no GUID.
                    if (fromOrTo == FromOrTo.From)
                    {
                        if (upOrDown == UpOrDwStm.Up)
                        {
                            _splitInfo.FromUp = guid;
                        }
                        else if (upOrDown == UpOrDwStm.Down)
                        {
                            _splitInfo.FromDown = guid;
                        }
                    }

                    if (fromOrTo == FromOrTo.To)
                    {
                        if (upOrDown == UpOrDwStm.Up)
                        {
                            _splitInfo.ToUp = guid;
                        }
                        else if (upOrDown == UpOrDwStm.Down)
                        {
                            _splitInfo.ToDown = guid;
                        }
                    }
                }

                // Every piece whose GUID differs from the original is listed under the original
                // roadway id, which maps each split centerline to the new ids it produced.
                if (guid != cl.RoadwayId.Value)
                {
                    List<Guid> guids = null;
                    foreach (var kvp in _splitInfo.SplitCenterlinesList)
                    {
                        if (kvp.Key == cl.RoadwayId.Value)
                        {
                            guids = kvp.Value;
                            break;
                        }
                    }

                    if (guids == null)
                    {
                        guids = new List<Guid>();
                        _splitInfo.SplitCenterlinesList.Add(cl.RoadwayId.Value, guids);
                    }

                    // A GUID is added only once per original, so repeated calls for the two splits
                    // of a double split do not duplicate entries.
                    if (guids.FindIndex(g => g == guid) < 0)
                    {
                        guids.Add(guid);
                    }
                }
            }
        }

        /// <summary>
        /// Split multipart centerlines found at the from and to points, and update cl.shape and clSeq.RoadwayId.
        /// Centerline with a multipart geometry cannot be split.
        /// </summary>
        /// <returns></returns>
        private bool SplitMultipartCenterlines()
        {
            try
            {
                // Keyed by ObjectId so a centerline found at both points is split only once.
                var clFeatures = new Dictionary<int, Centerline>();
                if (_dataObject.CenterlinesAtFromPnt != null)
                {
                    foreach (var cl in _dataObject.CenterlinesAtFromPnt)
                    {
                        if (!clFeatures.ContainsKey(cl.ObjectId))
                        {
                            clFeatures.Add(cl.ObjectId, cl);
                        }
                    }
                }

                if (_dataObject.CenterlinesAtToPnt != null)
                {
                    foreach (var cl in _dataObject.CenterlinesAtToPnt)
                    {
                        if (!clFeatures.ContainsKey(cl.ObjectId))
                        {
                            clFeatures.Add(cl.ObjectId, cl);
                        }
                    }
                }

                var origCenterlineSeqGuidList = new Dictionary<int, List<Centerline>>();
                foreach (var kvp in clFeatures)
                {
                    var cl = kvp.Value;
                    // A failure stops the loop and returns false; centerlines already split before
                    // the failure stay split.
                    if (!SplitMultipartCenterline(cl, out var isSplit, out var clList))
                    {
                        // The error has already been logged in SplitMultipartCenterline
                        return false;
                    }

                    if (isSplit)
                    {
                        origCenterlineSeqGuidList.Add(cl.ObjectId, clList);
                    }
                }


                if (_dataObject.CenterlinesAtFromPnt != null)
                {
                    // Each split original is replaced, at its own index, by those of its pieces
                    // that touch the from point. Inserting at i in backward j order keeps the
                    // pieces in clList order: with pieces [P0, P1, P2] and P0 and P2 touching, the
                    // list reads P0, P2.
                    for (var i = _dataObject.CenterlinesAtFromPnt.Count - 1; i >= 0; i--)
                    {
                        var cl = _dataObject.CenterlinesAtFromPnt[i];
                        if (origCenterlineSeqGuidList.ContainsKey(cl.ObjectId))
                        {
                            _dataObject.CenterlinesAtFromPnt.RemoveAt(i);
                            var clList = origCenterlineSeqGuidList[cl.ObjectId];
                            for (var j = clList.Count - 1; j >= 0; j--)
                            {
                                // Pieces disjoint from the point are left out, so the list keeps
                                // only centerlines that actually meet the point.
                                if (!(clList[j].Shape as IRelationalOperator).Disjoint(_dataObject.PntOfFromM))
                                {
                                    _dataObject.CenterlinesAtFromPnt.Insert(i, clList[j]);
                                }
                            }
                        }
                    }
                }

                if (_dataObject.CenterlinesAtToPnt != null)
                {
                    for (var i = _dataObject.CenterlinesAtToPnt.Count - 1; i >= 0; i--)
                    {
                        var cl = _dataObject.CenterlinesAtToPnt[i];
                        if (origCenterlineSeqGuidList.ContainsKey(cl.ObjectId))
                        {
                            _dataObject.CenterlinesAtToPnt.RemoveAt(i);
                            var clList = origCenterlineSeqGuidList[cl.ObjectId];
                            for (var j = clList.Count - 1; j >= 0; j--)
                            {
                                if (!(clList[j].Shape as IRelationalOperator).Disjoint(_dataObject.PntOfToM))
                                {
                                    _dataObject.CenterlinesAtToPnt.Insert(i, clList[j]);
                                }
                            }
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.ErrorException(ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Split multipart centerline, and update cl.shape and clSeq.RoadwayId
        /// </summary>
        /// <param name="centerline"></param>
        /// <param name="isSplit"></param>
        /// <param name="splitCenterlines"></param>
        /// <returns></returns>
        private bool SplitMultipartCenterline(
            Centerline centerline,
            out bool isSplit,
            out List<Centerline> splitCenterlines)
        {
            isSplit = false;
            splitCenterlines = new List<Centerline>();
            try
            {
                // A null centerline counts as success with no split.
                if (centerline is null)
                {
                    return true;
                }

                var clPolylines = centerline.Shape as IPolyline;
                if (!SplitMultipartPolyline(clPolylines, out var polylines))
                {
                    return false;
                }

                // Fewer than two parts means nothing to split; SplitMultipartPolyline returns an
                // empty list for single-part shapes.
                if (polylines.Count < 2)
                {
                    return true;
                }

                isSplit = true;
                // The first part stays on the existing centerline, keeping its roadway id; only
                // the later parts get new ids.
                centerline.Shape = polylines[0];
                _clRep.Update(centerline);
                splitCenterlines.Add(centerline);
                for (var i = 1; i < polylines.Count; i++)
                {
                    var cl = new Centerline();
                    // Each further part becomes a new centerline with a fresh GUID, added through
                    // the repository.
                    cl.RoadwayId = Guid.NewGuid();
                    cl.Shape = polylines[i];
                    _clRep.Add(cl);
                    splitCenterlines.Add(cl);

                    // Duplicate CenterlineSequence
                    var clSeqs = _clSeqRep.GetMultipleByRoadwayId(centerline.RoadwayId.Value);
                    // Each sequence record of the original roadway is copied to the new roadway
                    // with the same network, route and dates, so the new piece belongs to the same
                    // routes over the same period.
                    foreach (var oldClSeq in clSeqs)
                    {
                        var clSeq = new CenterlineSequence();
                        clSeq.NetworkId = oldClSeq.NetworkId;
                        clSeq.RouteId = oldClSeq.RouteId;
                        clSeq.RoadwayId = cl.RoadwayId;
                        clSeq.FromDate = oldClSeq.FromDate;
                        clSeq.ToDate = oldClSeq.ToDate;
                        _clSeqRep.Add(clSeq);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.ErrorException(ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Split multipart polyline
        /// </summary>
        /// <param name="polyline"></param>
        /// <param name="splitPolylines"></param>
        /// <returns></returns>
        private bool SplitMultipartPolyline(
            IPolyline polyline,
            out List<IPolyline> splitPolylines)
        {
            object missing = Type.Missing;
            splitPolylines = new List<IPolyline>();
            try
            {
                var segmentCollection = polyline as ISegmentCollection;
                var geometryCollection = polyline as IGeometryCollection;
                // A polyline with fewer than two parts returns true with an empty list, which the
                // caller reads as no split.
                if (geometryCollection is null || geometryCollection.GeometryCount < 2)
                {
                    return true;
                }

                // Segments are read from the whole polyline's flat segment list, so this running
                // offset tracks where each part begins. Example: parts of 3 and 2 segments take
                // segments 0 to 2 and then 3 to 4.
                var segmentIndex = 0;
                for (var i = 0; i < geometryCollection.GeometryCount; i++)
                {
                    var segmentCollection2 = geometryCollection.Geometry[i] as ISegmentCollection;
                    if (segmentCollection2 is null || segmentCollection2.SegmentCount == 0)
                    {
                        continue;
                    }

                    IPolyline pPolyline = new PolylineClass();
                    var newSegmentCollection = pPolyline as ISegmentCollection;
                    // Spatial reference and Z and M awareness are copied so the new parts keep
                    // their vertex measures and heights.
                    pPolyline.SpatialReference = polyline.SpatialReference;
                    (pPolyline as IZAware).ZAware = (polyline as IZAware).ZAware;
                    (pPolyline as IMAware).MAware = (polyline as IMAware).MAware;

                    for (var j = 0; j < segmentCollection2.SegmentCount; j++)
                    {
                        // Type.Missing for both positions appends each segment at the end.
                        newSegmentCollection.AddSegment(segmentCollection.Segment[segmentIndex + j], ref missing, ref missing);
                    }

                    // Each part is simplified before it is returned, so the new centerline gets a
                    // simplified shape.
                    pPolyline.Simplify(true, true);
                    splitPolylines.Add(pPolyline);
                    segmentIndex += segmentCollection2.SegmentCount;
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.ErrorException(ex.Message, ex);
                return false;
            }
        }

        private UpOrDwStm IsNewPolyUpOrDwStm(
            IPolyline origClPolyline,
            IPolyline newClPolyline,
            IPolyline routePolyline)
        {
            // The original centerline is itself a closed loop, so its ends cannot be ordered by
            // measure; the loop is oriented to the route and tested geometrically instead.
            if (origClPolyline.IsSelfclosingLoop(out var selfclosingLoop))
            {
                LollipopUtils.OrientCenterlineGeometry(routePolyline, ref selfclosingLoop);

                // A piece that touches neither end of the loop at its start vertex is a middle
                // piece.
                if (!(newClPolyline.FromPoint.ArePointsEqual(selfclosingLoop.FromPoint)
                      || newClPolyline.ToPoint.ArePointsEqual(selfclosingLoop.FromPoint)))
                {
                    return UpOrDwStm.Unk;
                }

                // Create a middle point to determine if newClPolyline is in the loop or overlaid to the route loop.
                var midPoint = new PointClass();
                // The midpoint sits at half the piece's length, with true meaning 0.5 is a ratio.
                newClPolyline.QueryPoint(esriSegmentExtension.esriNoExtension, 0.5, true, midPoint);

                IPoint resultPoint = new PointClass();
                var distance = 0d;
                selfclosingLoop.QueryPointAndDistance(midPoint, false, out resultPoint, out distance);

                // Up when the returned distance is at most half the piece's length plus the search
                // tolerance, otherwise Down. Example: a 40-unit piece with tolerance 0.1 is Up for
                // a distance of 20.1 or less.
                if (!(distance > 0.5 * newClPolyline.Length + _searchTolerance))
                {
                    return UpOrDwStm.Up;
                }

                return UpOrDwStm.Down;
            }

            var fromPnt = origClPolyline.FromPoint;
            var fromM = fromPnt.GetMAtPoint(_rl.RouteId, _searchTolerance, _ext, _rl.EffectiveDate);
            var toPnt = origClPolyline.ToPoint;
            var toM = toPnt.GetMAtPoint(_rl.RouteId, _searchTolerance, _ext, _rl.EffectiveDate);

            // On a loop or lollipop route, an end at the start vertex has two measures, so they
            // are resolved from the route's first or last segment.
            FixMeasuresForLoopRoute(origClPolyline, routePolyline, ref fromM, ref toM);

            var polylineIsLollipop = origClPolyline.IsLollipop(out _, out _, out var isLollipopShaftPath);

            IPoint pntFr, pntTo;
            // The ends are swapped so pntFr is always the low-measure end. For a centerline A to B
            // measured 10 to 0, pntFr is B.
            if (fromM > toM)
            {
                pntFr = toPnt;
                pntTo = fromPnt;
                // On a lollipop, reversing the order also swaps which path lies on the route, and
                // a reversed clone of the piece keeps the caller's geometry unchanged.
                if (polylineIsLollipop)
                {
                    // Switch to an opposite lollipop path to revaluate if it is overlaid to the route.
                    isLollipopShaftPath = !isLollipopShaftPath;

                    // clone object and reverse orientation.
                    newClPolyline = newClPolyline.Clone();
                    newClPolyline.ReverseOrientation();
                }
            }
            else
            {
                pntFr = fromPnt;
                pntTo = toPnt;
            }

            var upDw = UpOrDwStm.Unk;
            var pntRelOp = pntFr as IRelationalOperator;
            // For a lollipop's loop path only the piece's from point is compared, since both ends
            // of the loop share a vertex and either end would match.
            if (polylineIsLollipop && !isLollipopShaftPath)
            {
                if (pntRelOp.Equals(newClPolyline.FromPoint))
                {
                    upDw = UpOrDwStm.Up;
                }
            }
            else if (pntRelOp.Equals(newClPolyline.FromPoint) || pntRelOp.Equals(newClPolyline.ToPoint))
            {
                upDw = UpOrDwStm.Up;
            }

            // On a lollipop's shaft path an Up result is final, so the to-end test cannot override
            // it.
            if (upDw == UpOrDwStm.Up && polylineIsLollipop && isLollipopShaftPath)
            {
                return upDw;
            }

            // A piece touching the high-measure end becomes Down, overriding Up. Example:
            // splitting A (M 0) to B (M 10) at C makes A–C Up and C–B Down.
            pntRelOp = pntTo as IRelationalOperator;
            if (polylineIsLollipop && isLollipopShaftPath)
            {
                if (pntRelOp.Equals(newClPolyline.ToPoint))
                {
                    upDw = UpOrDwStm.Down;
                }
            }
            else if (pntRelOp.Equals(newClPolyline.FromPoint) || pntRelOp.Equals(newClPolyline.ToPoint))
            {
                upDw = UpOrDwStm.Down;
            }

            // Unk means the piece touches neither end of the original line, as the middle piece of
            // a double split does.
            return upDw;
        }

        /// <summary>
        /// Corrects a centerline's end measures when the route closes on itself or is a lollipop,
        /// because a point on the shared vertex has both a start and an end measure. Other routes
        /// leave the values untouched.
        /// </summary>
        private void FixMeasuresForLoopRoute(
            IPolyline centerlinePolyline,
            IPolyline routePolyline,
            ref double fromMeasure,
            ref double toMeasure)
        {
            // On a lollipop route only the path recorded by the shaft flag is used as the
            // reference line.
            if (!routePolyline.IsSelfclosingLoop())
            {
                if (!routePolyline.IsLollipop(out var loop, out var shaft, out var isLollipopShaftPath))
                {
                    return;
                }

                routePolyline = isLollipopShaftPath ? shaft : loop;
            }

            // A centerline equal to the whole route simply takes the route's end measures.
            if ((routePolyline as IRelationalOperator).Equals(centerlinePolyline))
            {
                fromMeasure = routePolyline.FromPoint.M;
                toMeasure = routePolyline.ToPoint.M;
                return;
            }

            // Only the route's first segment is kept, the one leaving the start vertex. Example:
            // on a loop measured 0 to 10, a centerline along that segment gets M 0 at the vertex
            // instead of 10.
            var traceSegment = routePolyline.Clone();
            var traceSegmentSegmentCollection = traceSegment as ISegmentCollection;
            traceSegmentSegmentCollection.RemoveSegments(1, traceSegmentSegmentCollection.SegmentCount - 1, false);

            var intersectPolyline = (traceSegment as ITopologicalOperator).Intersect(centerlinePolyline, esriGeometryDimension.esriGeometry1Dimension) as IPolyline;
            if (intersectPolyline.IsNullOrEmpty())
            {
                // If the first segment does not overlap the centerline, the last segment is tried,
                // keeping only segment SegmentCount - 1.
                traceSegment = routePolyline.Clone();
                traceSegmentSegmentCollection = traceSegment as ISegmentCollection;
                traceSegmentSegmentCollection.RemoveSegments(0, traceSegmentSegmentCollection.SegmentCount - 1, false);
                intersectPolyline = (traceSegment as ITopologicalOperator).Intersect(centerlinePolyline, esriGeometryDimension.esriGeometry1Dimension) as IPolyline;
            }

            // An end measure is replaced only for a centerline end that coincides with an end of
            // the overlap; otherwise the caller's value stays.
            if (!intersectPolyline.IsNullOrEmpty())
            {
                if (centerlinePolyline.FromPoint.ArePointsEqual(intersectPolyline.FromPoint))
                {
                    fromMeasure = intersectPolyline.FromPoint.M;
                }
                else if (centerlinePolyline.FromPoint.ArePointsEqual(intersectPolyline.ToPoint))
                {
                    fromMeasure = intersectPolyline.ToPoint.M;
                }

                if (centerlinePolyline.ToPoint.ArePointsEqual(intersectPolyline.FromPoint))
                {
                    toMeasure = intersectPolyline.FromPoint.M;
                }
                else if (centerlinePolyline.ToPoint.ArePointsEqual(intersectPolyline.ToPoint))
                {
                    toMeasure = intersectPolyline.ToPoint.M;
                }
            }
        }

        /// <summary>
        /// Determine the end points of the centerline in the order of the route measures.
        /// </summary>
        /// <param name="centerline"></param>
        /// <param name="routeId"></param>
        /// <param name="routePolyline"></param>
        /// <param name="searchTolerance"></param>
        /// <param name="ext"></param>
        /// <param name="effDate"></param>
        /// <param name="fromPntClFromPnt"></param>
        /// <param name="fromPntClToPnt"></param>
        private void DetermineFromAndToPoints(
            Centerline centerline,
            string routeId,
            IPolyline routePolyline,
            double searchTolerance,
            IHighwaysToolsShared ext,
            DateTime effDate,
            out IPoint fromPntClFromPnt,
            out IPoint fromPntClToPnt)
        {
            // The outputs start in digitized order and are swapped below when the measures run the
            // other way.
            var fromPnt = centerline.ExtMethodGetFromPoint();
            var toPnt = centerline.ExtMethodGetToPoint();

            fromPntClFromPnt = fromPnt;
            fromPntClToPnt = toPnt;

            var fromM = fromPnt.GetMAtPoint(routeId, searchTolerance, ext, effDate);
            var toM = toPnt.GetMAtPoint(routeId, searchTolerance, ext, effDate);
            FixMeasuresForLoopRoute(centerline.Shape as IPolyline, routePolyline, ref fromM, ref toM);

            // The swap makes the first output the low-measure end. Equal measures keep the
            // digitized order.
            if (fromM > toM)
            {
                fromPntClFromPnt = toPnt;
                fromPntClToPnt = fromPnt;
            }
        }

        /// <summary>
        /// Gets the to date of the centerline sequence of the roadway on the route
        /// </summary>
        /// <param name="roadwayId"></param>
        /// <param name="clSeqRep"></param>
        /// <param name="networkId"></param>
        /// <param name="routeId"></param>
        /// <returns></returns>
        private static DateTime? GetToDateValue(
            Guid? roadwayId,
            CenterlineSequenceRepository clSeqRep,
            int networkId,
            string routeId)
        {
            DateTime? measure = null;

            if (roadwayId.HasValue)
            {
                // The first sequence on the route whose roadway id matches supplies the date; null
                // is returned when the id is missing or nothing matches.
                var clSeqObjs = clSeqRep.GetMultipleByRouteId(networkId, routeId, true);

                foreach (var clSeq in clSeqObjs)
                {
                    if (clSeq.RoadwayId == null)
                    {
                        continue;
                    }

                    // Records without a roadway id are skipped before the comparison.
                    if (clSeq.RoadwayId == roadwayId.Value)
                    {
                        measure = clSeq.ToDate;
                        break;
                    }
                }
            }

            return measure;
        }

        /// <summary>
        /// Determine if two centerlines are the same
        /// </summary>
        /// <param name="fromCenterline"></param>
        /// <param name="toCenterline"></param>
        /// <returns></returns>
        private static bool AreCenterlinesTheSame(
            Centerline fromCenterline,
             Centerline toCenterline)
        {
            if (fromCenterline != null && toCenterline != null)
            {
                // A missing centerline or roadway id on either side counts as different, even if
                // both are missing.
                if (fromCenterline.RoadwayId.HasValue && toCenterline.RoadwayId.HasValue)
                {
                    return fromCenterline.RoadwayId.Value.CompareTo(toCenterline.RoadwayId.Value) == 0;
                }

                return false;
            }

            return false;
        }

        private static IFeature CopyFeature(
            IFeature initialFeature,
            Lrs lrs)
        {
            // A new feature is created in the centerline feature class and returned unstored; the
            // caller stores it.
            IFeature newFeature = lrs.CenterlineFeatureClass.CreateFeature();

            for (int i = 0; i < initialFeature.Fields.FieldCount; i++)
            {
                // Fields are matched by index, so the source must share the centerline class's
                // field layout, as the centerline read in CreateMiddle does. Non-editable fields
                // and types in NonCopyFieldTypes are left at their defaults.
                if (newFeature.Fields.get_Field(i).Editable)
                {
                    if (!CorePublicConsts.NonCopyFieldTypes.Contains(newFeature.Fields.get_Field(i).Type))
                    {
                        newFeature.set_Value(i, initialFeature.get_Value(i));
                    }
                }
            }

            // ShapeCopy gives the new feature its own geometry, so later edits to it leave the
            // source shape alone.
            newFeature.Shape = initialFeature.ShapeCopy;

            return newFeature;
        }

        private static Guid GetRoadwayIdValue(
            IFeature f,
            Lrs lrs)
        {
            // The field index is looked up on the centerline feature class, so f must come from
            // that class.
            var fieldIndex = lrs.CenterlineFeatureClass.FindField(lrs.FieldNames.Centerline.RoadwayId);
            var id = f.get_Value(fieldIndex);
            if (id is null)
            {
                return Guid.Empty;
            }

            var idString = id.ToString();
            // The stored value is parsed from text. A null value, an empty string or text that is
            // not a GUID all yield Guid.Empty.
            if (!string.IsNullOrEmpty(idString) && Guid.TryParse(idString, out var theIdGuid))
            {
                return theIdGuid;
            }

            return Guid.Empty;
        }

        #endregion
    }
}
