/*
 * Turns one source route feature into rows of an LRM translation table, with one or more rows for
 * each matching route in each requested LRM network. For each LRM, it picks cached LRM route
 * features that share centerline roadways with the source route. It keeps those whose dates
 * overlap the source's and whose shapes overlap or equal the source shape. It then splits the
 * source line at calibration and intersection points and writes base and translated measures for
 * each piece through the given insert cursor and row buffer. Controller state is read (field
 * indexes, caches, tolerance) and written (translation records, warnings, log file, elapsed time).
 * In reverse mode, base and translated sides are exchanged, and records stored by forward calls
 * can end a reverse call early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.Transportation.DataValidation.UI.Properties;
using CoreResources = ESRI.Solutions.AdvancedLRS.Core.Properties.Resources;

namespace ESRI.Solutions.Transportation.DataValidation.UI.Controllers
{
    public partial class RouteExporterController
    {
        /// <summary>
        /// Every return statement gives true, so the result signals nothing. Position i in
        /// lrmTranslations must line up with _lrmFCs[i] and _lrmtransFeatureCache[i], because all
        /// three are read with the same index. The caller owns the cursor and buffer. The buffer is
        /// refilled and inserted once per kept segment, so its values carry over between inserts.
        /// </summary>
        private Boolean ExportLrmTranslationsHelper(ICursor lrmtransInsertCursor, IRowBuffer lrmtransRowBuffer, IFeature srcFeature, Lrs lrs, Network network, List<Int32> lrmTranslations, short? precision, Boolean reverseTranslation)
        {
            // The time spent here is measured because this execution can take a long time when there are
            //   LRMs with a lot of route geometries.  LINQ queries are used to keep the matching fast.
            DateTime dtNow = DateTime.Now;

            #region Basic Prechecks

            // The three early returns below happen before any timing is added to
            // _lrmTranslationsElapsed, so skipped features cost nothing in that total.
            if (lrmTranslations.Count == 0)
                return true;

            // A feature with no route id or no geometry cannot be matched to anything, so it is
            // skipped rather than treated as an error.
            Object routeIdObject = srcFeature.get_Value(_networkRouteIdIndex);

            if (routeIdObject == DBNull.Value || routeIdObject == null)
                return true;

            if (srcFeature.Shape == null || srcFeature.Shape.IsEmpty)
                return true;
            #endregion

            #region Variable Declaration / Assignment
            String routeId = routeIdObject.ToString();
            // Null dates are carried through as null and are later shown in log messages using the
            // CoreResources.Null text.
            DateTime? srcFromDate = srcFeature.get_Value(_networkFromDateIndex).ToNullableDateTime();
            DateTime? srcToDate = srcFeature.get_Value(_networkToDateIndex).ToNullableDateTime();
            #endregion

            // Each pass handles one requested LRM network id and may insert zero or more rows and
            // log warnings for that LRM.
            for (Int32 i = 0; i < lrmTranslations.Count; i++)
            {
                IFeatureClass lrmFC = _lrmFCs[i];
                // Finds the LRM network definition by id; its route id field name is then resolved
                // against the LRM feature class.
                Network lrm = lrs.Networks.Find(n => n.NetworkId == lrmTranslations[i]);
                int lrmRouteFieldIdx = lrmFC.FindField(lrm.PersistedFeatureClassRouteIdFieldName);

                // Holds the preloaded route features of this LRM, taken by the same position i, so
                // matching does not query the feature class again.
                List<IFeature> lrmRoutes = _lrmtransFeatureCache[i];

                // The date fields are looked up on the LRM feature class using the source
                // network's from and to date field names.
                Int32 fromDateFieldIndex = lrmFC.FindField(network.FromDateFieldName);
                Int32 toDateFieldIndex = lrmFC.FindField(network.ToDateFieldName);

                // Links source and LRM routes through shared roadway ids. For example, if source
                // route R1 covers roadways A and B, and LRM route L7 covers B, then L7's id lands
                // in mRouteIdsLrm.
                List<Guid?> mRouteGuids = _centerlineSequenceCache.Where(c => c.NetworkId == network.NetworkId && c.RouteId == routeId).Select(c => c.RoadwayId).ToList();
                List<String> mRouteIdsLrm = _centerlineSequenceCache.Where(c => c.NetworkId == lrm.NetworkId && mRouteGuids.Contains(c.RoadwayId)).Select(c => c.RouteId).ToList();
                // Compares by the string form of the LRM route id field, because the cache stores
                // route ids as strings.
                List<IFeature> matchingFeatures = lrmRoutes.Where(f => mRouteIdsLrm.Contains(f.get_Value(lrmRouteFieldIdx).ToString())).ToList();

                // Walks backwards so that RemoveAt does not shift the index of features still to
                // be checked.
                for (Int32 j = matchingFeatures.Count - 1; j >= 0; j--)
                {
                    IFeature mFeature = matchingFeatures[j];

                    Object lrmRouteIdObj = mFeature.get_Value(lrmRouteFieldIdx);

                    // Drops features with no route id, or whose date range does not overlap the
                    // source's according to GenericUtils.TimeSpansOverlap.
                    DateTime? lrmFromDate = mFeature.get_Value(fromDateFieldIndex).ToNullableDateTime();
                    DateTime? lrmToDate = mFeature.get_Value(toDateFieldIndex).ToNullableDateTime();

                    // Match shorter based on date filter
                    if (lrmRouteIdObj == DBNull.Value || lrmRouteIdObj == null || !GenericUtils.TimeSpansOverlap(srcFromDate, srcToDate, lrmFromDate, lrmToDate))
                    {
                        matchingFeatures.RemoveAt(j);
                    }
                }

                // Spatial filter. Because && binds tighter than ||, a feature is removed if it has
                // no relational operator, or if it only touches, crosses or is disjoint from the
                // source and is not equal to it. Overlapping, containing and equal shapes are
                // kept.
                for (Int32 j = matchingFeatures.Count - 1; j >= 0; j--)
                {
                    IRelationalOperator mRelOp = matchingFeatures[j].Shape as IRelationalOperator;

                    if ((mRelOp == null) || (mRelOp.Touches(srcFeature.Shape) || mRelOp.Crosses(srcFeature.Shape) || mRelOp.Disjoint(srcFeature.Shape)) && !mRelOp.Equals(srcFeature.Shape))
                    {
                        matchingFeatures.RemoveAt(j);
                    }
                }

                // These flags only choose which warning is logged after the matching loop.
                Boolean matchedMultiSegment = false;
                Boolean matchedDifferingEquals = false;

                // These start at the source dates and are overwritten by each processed matching
                // feature's non-null dates. After the loop they hold the last ones seen, which
                // feed the shorter time span check.
                DateTime? targetFromDate = srcFromDate;
                DateTime? targetToDate = srcToDate;

                if (matchingFeatures.Count > 0)
                {
                    #region matchShorter
                    // id records whether an anchor match has been chosen. It stays -1 until the
                    // first feature is examined.
                    Int32 id = -1;
                    for (Int32 j = 0; j < matchingFeatures.Count; j++)
                    {
                        IGeometry matchingShape = null;

                        DateTime? matchingFromDate = matchingFeatures[j].get_Value(fromDateFieldIndex).ToNullableDateTime();
                        DateTime? matchingToDate = matchingFeatures[j].get_Value(toDateFieldIndex).ToNullableDateTime();


                        IRelationalOperator mfShapeRelOp = matchingFeatures[j].Shape as IRelationalOperator;
                        // An equal shape becomes the anchor only if nothing has been chosen yet. A
                        // later equal shape marks a multi-segment match.
                        if (mfShapeRelOp.Equals(srcFeature.Shape))
                        {
                            if (id == -1)
                            {
                                id = j;
                                matchedDifferingEquals = false;
                                matchingShape = srcFeature.Shape;
                            }
                            else
                                matchedMultiSegment = true;
                        }

                        // If the first examined feature is not equal to the source, it is taken as
                        // anchor 0 and the match is flagged as partial. Later equal shapes then
                        // set matchedMultiSegment instead.
                        if (id == -1)
                        {
                            id = 0;
                            matchedDifferingEquals = true;
                        }

                        // For non-equal features, only the one-dimensional overlap with the source
                        // is used as the matching shape.
                        if (matchingShape == null)
                        {
                            matchingShape = (matchingFeatures[j].Shape as ITopologicalOperator).Intersect(srcFeature.Shape, esriGeometryDimension.esriGeometry1Dimension);
                        }

                        // IMPORTANT:
                        // must handle lollipops as Intersect will return only last feature, not both.
                        // this is the only case in which it returns without erroring out, and the
                        // shape requires this case in order to get the from and to points (instead,
                        // it will return 0 for a tostate).
                        Boolean processingLollipop = LollipopUtils.IsLollipop(matchingShape as IPolyline);

                        // When the overlap equals the whole source, the source's own copy is
                        // checked for a lollipop and used in full, so both loop parts keep their
                        // original form.
                        if (!processingLollipop && matchingShape != null && !matchingShape.IsNullOrEmpty() && (matchingShape as IRelationalOperator).Equals(srcFeature.Shape))
                        {
                            processingLollipop = LollipopUtils.IsLollipop(srcFeature.ShapeCopy as IPolyline);

                            if (processingLollipop)
                            {
                                matchingShape = srcFeature.ShapeCopy;
                            }
                        }

                        // Gap lists for the source route and for the LRM route are passed to GetM
                        // so measures are read with each route's gaps taken into account.
                        List<GapInfo> targetGaps;
                        GetGaps(srcFeature.Shape as IPolyline, lrs, network, routeId, srcFromDate, srcToDate, out targetGaps);

                        List<GapInfo> devGaps;
                        GetGaps(matchingFeatures[j].Shape as IPolyline, lrs, lrm, matchingFeatures[j].get_Value(lrmRouteFieldIdx).ToNullableString(),
                            matchingFeatures[j].get_Value(fromDateFieldIndex).ToNullableDateTime(), matchingFeatures[j].get_Value(toDateFieldIndex).ToNullableDateTime(), out devGaps);

                        // A clone is used as a scratch polyline. It is emptied and refilled with
                        // one segment at a time, so the source shape itself is never changed.
                        IPolyline srcInter = srcFeature.Shape as IPolyline;
                        srcInter = srcInter.Clone();

                        // The source line is cut at calibration points of both routes, then at
                        // points where it meets the matching shape. Each resulting path becomes a
                        // candidate output row.
                        IGeometryCollection gapSplits = SplitRoutePolylineAtCalibrationPoints(srcFeature.Shape as IPolyline, matchingFeatures[j].Shape as IPolyline,
                            network.NetworkId, routeId, lrm.NetworkId, matchingFeatures[j].get_Value(lrmRouteFieldIdx).ToNullableString(), srcFromDate, srcToDate) as IGeometryCollection;
                        // split at intersection points as well
                        gapSplits = SplitRoutePolylineAtIntersectionPoints(gapSplits as IPolyline, matchingShape as IPolyline) as IGeometryCollection;

                        // Each path of the split source line is handled on its own, and at most
                        // one row is inserted for it.
                        for (Int32 k = 0; k < gapSplits.GeometryCount; k++)
                        {
                            IPath segment = gapSplits.Geometry[k] as IPath;
                            IPoint fPoint = segment.FromPoint;
                            IPoint tPoint = segment.ToPoint;
                            Double? toMeasure = null;
                            Double? fromMeasure = null;
                            IGeometry segmentShape = null;

                            // Translated measures are only computed when there is a polyline
                            // overlap. Otherwise fromMeasure and toMeasure stay null and are
                            // written as DBNull, while the source measures use the path's own end
                            // points.
                            if (matchingShape != null && !matchingShape.IsEmpty && matchingShape is IPolyline)
                            {
                                // Resets the scratch polyline so it holds only the current path
                                // before intersecting.
                                srcInter.SetEmpty();
                                (srcInter as IGeometryCollection).AddGeometry(segment, Type.Missing, Type.Missing);
                                (srcInter as IGeometryCollection).GeometriesChanged();

                                segmentShape = null;

                                // A failing intersection is ignored, leaving segmentShape null, so
                                // the path is skipped instead of ending the whole export.
                                try
                                {
                                    segmentShape = (matchingShape as ITopologicalOperator).Intersect(srcInter, esriGeometryDimension.esriGeometry1Dimension);
                                }
                                catch (Exception) { }
                                // Paths that do not overlap the matching shape produce no row.
                                if (segmentShape == null || segmentShape.IsEmpty || !(segmentShape is IPolyline))
                                    continue;

                                // IMPORTANT:
                                // must handle intersection returning only one geometry of differing lollipops, and lollipops in general
                                // since segmentShape may have been created from a lollipop, segmentShape.Equals(matchingShape) may be
                                // true, but we need to get this back into its proper form
                                if ((segmentShape as IPolyline).IsClosed && (matchingShape as IPolyline).IsClosed && (segmentShape as IRelationalOperator).Equals(matchingShape)
                                    && !(segmentShape as IPolyline).FromPoint.TouchesPoint((matchingShape as IPolyline).FromPoint))
                                {
                                    // A closed piece equal to the closed matching shape but
                                    // starting at a different point is replaced by the matching
                                    // shape, so its from and to points follow that shape's start.
                                    segmentShape = matchingShape;
                                }
                                else if (processingLollipop)
                                {
                                    // For lollipops, the intersection may give back parts in an
                                    // order that does not match the lollipop's layout, and the
                                    // code below reorders or replaces them.
                                    IGeometryCollection matchingCollection = segmentShape as IGeometryCollection;
                                    if (matchingCollection != null && matchingCollection.GeometryCount == 2)
                                    {
                                        // When a two-part result starts and ends at the lollipop's
                                        // shared point, it is rebuilt with its two parts in
                                        // reverse order.
                                        if (LollipopUtils.IsLollipopSharedPoint(matchingShape as IPolyline, (segmentShape as IPolyline).FromPoint) && LollipopUtils.IsLollipopSharedPoint(matchingShape as IPolyline, (segmentShape as IPolyline).ToPoint))
                                        {
                                            IGeometry temp = segmentShape.Clone();
                                            temp.SetEmpty();
                                            (temp as IGeometryCollection).AddGeometry(matchingCollection.get_Geometry(1), Type.Missing, Type.Missing);
                                            (temp as IGeometryCollection).AddGeometry(matchingCollection.get_Geometry(0), Type.Missing, Type.Missing);
                                            (temp as IGeometryCollection).GeometriesChanged();
                                            segmentShape = temp;
                                        }
                                    }

                                    else if (matchingCollection != null && matchingCollection.GeometryCount == 1)
                                    {
                                        IPolyline toPl;
                                        IPolyline fromPl;
                                        Boolean loopStartsAtTo;
                                        // Splits the lollipop into its loop and tail parts.
                                        // loopStartsAtTo decides which part is compared with a
                                        // single-part result.
                                        LollipopUtils.IsLollipop(matchingShape as IPolyline, out toPl, out fromPl, out loopStartsAtTo);

                                        IPolyline pl = loopStartsAtTo ? fromPl : toPl;
                                        // A closed single part equal to the chosen part, but
                                        // starting elsewhere, is replaced by that part to restore
                                        // its start point.
                                        if ((segmentShape as IPolyline).IsClosed && (segmentShape as IRelationalOperator).Equals(pl) && !(segmentShape as IPolyline).FromPoint.TouchesPoint(pl.FromPoint))
                                            segmentShape = pl;
                                    }
                                }

                                // End points are taken from the corrected piece, so measures
                                // follow its direction and not that of the raw split path.
                                fPoint = (segmentShape as IPolyline).FromPoint;
                                tPoint = (segmentShape as IPolyline).ToPoint;

                                // Measures on the LRM route. The true or false argument tells GetM
                                // whether the point is a from or a to end.
                                fromMeasure = GetM(matchingFeatures[j].Shape as IPolyline, segmentShape as IPolyline, fPoint, devGaps, _xyTolerance, true);
                                toMeasure = GetM(matchingFeatures[j].Shape as IPolyline, segmentShape as IPolyline, tPoint, devGaps, _xyTolerance, false);
                            }

                            // Measures on the source route for the same two points. With no
                            // overlap, segmentShape is null and the path's end points are used.
                            Double? sourceFromMeasure = GetM(srcFeature.Shape as IPolyline, segmentShape as IPolyline, fPoint, targetGaps, _xyTolerance, true);
                            Double? sourceToMeasure = GetM(srcFeature.Shape as IPolyline, segmentShape as IPolyline, tPoint, targetGaps, _xyTolerance, false);

                            // Puts the rows in ascending measure order on the side that becomes
                            // the base. Both pairs are swapped together so start stays paired with
                            // start. For example, a source pair of 5.2 and 1.0 becomes 1.0 and
                            // 5.2. A comparison involving null is false, so pairs with a missing
                            // value are never swapped.
                            if ((!reverseTranslation && (sourceFromMeasure > sourceToMeasure))
                                || (reverseTranslation && (fromMeasure > toMeasure)))
                            {
                                ExtensionMethods.Swap(ref sourceFromMeasure, ref sourceToMeasure);
                                ExtensionMethods.Swap(ref fromMeasure, ref toMeasure);
                            }

                            #region Set Date Filter
                            // Both the DBNull and null checks are needed, because either can
                            // appear in a field value.
                            if (matchingFeatures[j].get_Value(fromDateFieldIndex) != DBNull.Value && matchingFeatures[j].get_Value(fromDateFieldIndex) != null)
                                targetFromDate = matchingFeatures[j].get_Value(fromDateFieldIndex).ToDateTime();

                            if (matchingFeatures[j].get_Value(toDateFieldIndex) != DBNull.Value && matchingFeatures[j].get_Value(toDateFieldIndex) != null)
                                targetToDate = matchingFeatures[j].get_Value(toDateFieldIndex).ToDateTime();
                            #endregion

                            // set base
                            lrmtransRowBuffer.Value[_lrmtransBaseNetworkIdIndex] = network.NetworkId;
                            // The base side is always filled from the source network first. In
                            // reverse mode it is exchanged with the translated side further down.
                            lrmtransRowBuffer.Value[_lrmtransBaseRouteIdIndex] = srcFeature.Value[_networkRouteIdIndex];
                            // When precision is given, measures are rounded to that many decimals;
                            // for example, 12.34567 with precision 3 becomes 12.346. A null
                            // measure is stored as DBNull.
                            if (sourceFromMeasure != null)
                                lrmtransRowBuffer.Value[_lrmtransBaseStartMeasureIndex] = precision == null ? sourceFromMeasure.Value : Math.Round(sourceFromMeasure.Value, precision.Value);
                            else
                                lrmtransRowBuffer.Value[_lrmtransBaseStartMeasureIndex] = System.DBNull.Value;

                            if (sourceToMeasure != null)
                                lrmtransRowBuffer.Value[_lrmtransBaseEndMeasureIndex] = precision == null ? sourceToMeasure.Value : Math.Round(sourceToMeasure.Value, precision.Value);
                            else
                                lrmtransRowBuffer.Value[_lrmtransBaseEndMeasureIndex] = System.DBNull.Value;

                            lrmtransRowBuffer.Value[_lrmtransTranslatedNetworkIdIndex] = lrm.NetworkId;
                            // The raw field value is written, so the translated route id keeps the
                            // LRM field's type.
                            lrmtransRowBuffer.Value[_lrmtransTranslatedRouteIdIndex] = matchingFeatures[j].get_Value(lrmRouteFieldIdx);
                            if (fromMeasure != null)
                                lrmtransRowBuffer.Value[_lrmtransTranslatedStartMeasureIndex] = precision == null ? fromMeasure.Value : Math.Round(fromMeasure.Value, precision.Value);
                            else
                                lrmtransRowBuffer.Value[_lrmtransTranslatedStartMeasureIndex] = System.DBNull.Value;

                            if (toMeasure != null)
                                lrmtransRowBuffer.Value[_lrmtransTranslatedEndMeasureIndex] = precision == null ? toMeasure.Value : Math.Round(toMeasure.Value, precision.Value);
                            else
                                lrmtransRowBuffer.Value[_lrmtransTranslatedEndMeasureIndex] = System.DBNull.Value;

                            // The forward row's dates are chosen with
                            // GenericUtils.CompareFromDates and CompareToDates. The matching
                            // feature's from date is used when the from comparison returns 1, and
                            // its to date when the to comparison returns -1; otherwise the source
                            // dates are kept.
                            if (!reverseTranslation)
                            {
                                DateTime? fromDate = GenericUtils.CompareFromDates(matchingFromDate, srcFromDate) == 1 ? matchingFromDate : srcFromDate;
                                DateTime? toDate = GenericUtils.CompareToDates(matchingToDate, srcToDate) == -1 ? matchingToDate : srcToDate;

                                lrmtransRowBuffer.Value[_lrmtransStartDateIndex] = fromDate.HasValue ? (object)fromDate : DBNull.Value;
                                lrmtransRowBuffer.Value[_lrmtransEndDateIndex] = toDate.HasValue ? (object)toDate : DBNull.Value;

                                LrmTranslationRecord lrmTranslationRecord = new LrmTranslationRecord(routeId, fromDate, toDate, lrm.NetworkId, matchingFeatures[j].get_Value(lrmRouteFieldIdx).ToString());
                                // Records are kept once each, judged by
                                // LrmTranslationRecord.Compare. A reverse call later checks this
                                // list.
                                if (!_lrmTranslationRecords.Exists(r => LrmTranslationRecord.Compare(r, lrmTranslationRecord)))
                                {
                                    _lrmTranslationRecords.Add(lrmTranslationRecord);
                                }
                            }
                            else
                            {
                                // In reverse mode the row keeps the LRM feature's own dates
                                // unchanged.
                                lrmtransRowBuffer.Value[_lrmtransStartDateIndex] = matchingFeatures[j].get_Value(fromDateFieldIndex);
                                lrmtransRowBuffer.Value[_lrmtransEndDateIndex] = matchingFeatures[j].get_Value(toDateFieldIndex);

                                // Exchanges each base field with its translated counterpart, so
                                // the LRM route becomes the base of the row.
                                Object o = lrmtransRowBuffer.Value[_lrmtransBaseNetworkIdIndex];
                                lrmtransRowBuffer.Value[_lrmtransBaseNetworkIdIndex] = lrmtransRowBuffer.Value[_lrmtransTranslatedNetworkIdIndex];
                                lrmtransRowBuffer.Value[_lrmtransTranslatedNetworkIdIndex] = o;

                                o = lrmtransRowBuffer.Value[_lrmtransBaseRouteIdIndex];
                                lrmtransRowBuffer.Value[_lrmtransBaseRouteIdIndex] = lrmtransRowBuffer.Value[_lrmtransTranslatedRouteIdIndex];
                                lrmtransRowBuffer.Value[_lrmtransTranslatedRouteIdIndex] = o;

                                o = lrmtransRowBuffer.Value[_lrmtransBaseStartMeasureIndex];
                                lrmtransRowBuffer.Value[_lrmtransBaseStartMeasureIndex] = lrmtransRowBuffer.Value[_lrmtransTranslatedStartMeasureIndex];
                                lrmtransRowBuffer.Value[_lrmtransTranslatedStartMeasureIndex] = o;

                                o = lrmtransRowBuffer.Value[_lrmtransBaseEndMeasureIndex];
                                lrmtransRowBuffer.Value[_lrmtransBaseEndMeasureIndex] = lrmtransRowBuffer.Value[_lrmtransTranslatedEndMeasureIndex];
                                lrmtransRowBuffer.Value[_lrmtransTranslatedEndMeasureIndex] = o;

                                // The reverse record is built from the LRM side, with the source
                                // network and route as its target, so it can match a record stored
                                // by a forward call.
                                LrmTranslationRecord lrmTranslationRecord = new LrmTranslationRecord(matchingFeatures[j].get_Value(lrmRouteFieldIdx).ToString(),
                                    matchingFeatures[j].get_Value(fromDateFieldIndex).ToNullableDateTime(),
                                    matchingFeatures[j].get_Value(toDateFieldIndex).ToNullableDateTime(), network.NetworkId, routeId);

                                // If the forward direction already recorded this pairing, the
                                // method adds its elapsed time and returns at once. This skips the
                                // insert and any remaining pieces, features and LRMs for this
                                // source feature.
                                if (_lrmTranslationRecords.Exists(r => LrmTranslationRecord.Compare(r, lrmTranslationRecord)))
                                {
                                    // Add time spans
                                    _lrmTranslationsElapsed += DateTime.Now - dtNow;

                                    return true;
                                }
                            }

                            // Writes the current buffer values as a new row through the caller's
                            // cursor.
                            lrmtransInsertCursor.InsertRow(lrmtransRowBuffer);
                        }
                    }
                    #endregion
                }

                // At most one match warning is logged for each LRM.
                string logMessage = String.Empty;
                if (matchingFeatures.Count == 0)
                    logMessage = String.Format(Resources.NoMatchDetail, String.Format(Resources.LrmTranslationDetail, lrmTranslations[i], routeId, srcFromDate.HasValue ? srcFromDate.Value.ToShortDateString() : CoreResources.Null, srcToDate.HasValue ? srcToDate.Value.ToShortDateString() : CoreResources.Null));
                else
                {
                    // A multi-segment warning replaces a partial-match warning, because it is
                    // assigned afterwards.
                    if (matchedDifferingEquals)
                        logMessage = String.Format(Resources.PartialMatchDetail, String.Format(Resources.LrmTranslationDetail, lrmTranslations[i], routeId, srcFromDate.HasValue ? srcFromDate.Value.ToShortDateString() : CoreResources.Null, srcToDate.HasValue ? srcToDate.Value.ToShortDateString() : CoreResources.Null));
                    if (matchedMultiSegment)
                        logMessage = String.Format(Resources.MultiMatchDetail, String.Format(Resources.LrmTranslationDetail, lrmTranslations[i], routeId, srcFromDate.HasValue ? srcFromDate.Value.ToShortDateString() : CoreResources.Null, srcToDate.HasValue ? srcToDate.Value.ToShortDateString() : CoreResources.Null));
                }

                if (!String.IsNullOrEmpty(logMessage))
                {
                    // Warnings go both to the geoprocessing messages and to the log file.
                    _gpMessages.AddWarning(logMessage);
                    _logFile.WriteLine(logMessage);
                }


                // In reverse mode the source and target dates are exchanged, so the check below is
                // made from the LRM route's side. The message then shows the exchanged dates.
                if (reverseTranslation)
                {
                    ExtensionMethods.Swap(ref srcFromDate, ref targetFromDate);
                    ExtensionMethods.Swap(ref srcToDate, ref targetToDate);
                }

                // Warns when the translated dates start later or end earlier than the source's, as
                // judged by CompareFromDates and CompareToDates. This check runs for every LRM,
                // whether or not anything matched.
                if (GenericUtils.CompareFromDates(srcFromDate, targetFromDate) == -1 || GenericUtils.CompareToDates(srcToDate, targetToDate) == 1)
                {
                    logMessage = String.Format(Resources.ShorterTimeSpanDetail, String.Format(Resources.LrmTranslationDetail, lrmTranslations[i], routeId, srcFromDate.HasValue ? srcFromDate.Value.ToShortDateString() : CoreResources.Null, srcToDate.HasValue ? srcToDate.Value.ToShortDateString() : CoreResources.Null));

                    _gpMessages.AddWarning(logMessage);
                    _logFile.WriteLine(logMessage);
                }
            }

            // Add time spans
            _lrmTranslationsElapsed += DateTime.Now - dtNow;

            // The time spent on every LRM of this feature is added to the running total before
            // returning.
            return true;
        }
    }
}
