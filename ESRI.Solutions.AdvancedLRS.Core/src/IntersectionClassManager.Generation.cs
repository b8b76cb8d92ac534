/*
 * Finds the points where an LRS network meets other feature classes and writes them into a target
 * intersection class. It does this by chaining geoprocessing tools over scratch feature classes.
 * generateIntersections splits the selected route IDs into batches and narrows layers by an
 * optional start date. It then calls intersectLayers for each network and intersecting-layer pair.
 * intersectLayers runs a point Intersect for crossings, then a line Intersect, Dissolve and
 * Feature Vertices To Points for the ends of shared stretches, and merges both sets before
 * measures are filled and the points are copied. One Geoprocessor serves every step, and per-tool
 * timer fields add up across all calls until generateIntersections logs and resets them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.AnalysisTools;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.ArcGIS.Location;
using ESRI.ArcGIS.esriSystem;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Exceptions;
using ESRI.Solutions.AdvancedLRS.Core.Properties;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Class used to generate intersection classes.
    /// </summary>
    public partial class IntersectionClassManager
    {
        #region Routines

        /// <summary>
        /// Writes intersections for every layer in intersectingLayers into
        /// targetIntersectionFeatureClass. A null startDate means no temporal filtering. An empty
        /// selectedRouteIds list means the whole network is handled in a single pass. When
        /// trackCancel reports a stop, an OperationCanceledException leaves the method, and the
        /// finally block still restores the geoprocessor settings.
        /// </summary>
        private void generateIntersections(List<IntersectingSubLayer> intersectingLayers, IFeatureClass targetIntersectionFeatureClass, bool appendFeatureSuffix, Nullable<DateTime> startDate, List<string> selectedRouteIds, ITrackCancel trackCancel, IStepProgressor stepProgressor)
        {
            // This one Geoprocessor is passed to every tool call below, so the environment values
            // set here apply to all scratch outputs of the run.
            var gp = new Geoprocessor();
            // The current AddOutputsToMap and LogHistory values are captured before they are
            // switched off, so the finally block can put them back after success, failure or
            // cancellation.
            var addOutputsToMap = gp.AddOutputsToMap;
            var logHistory = gp.LogHistory;
            gp.AddOutputsToMap = false;                   // Do not add intermediary outputs to the MapDocument
            gp.LogHistory = false;
            gp.ClearMessages();
            // Scratch outputs are created with M values enabled and Z values disabled for every
            // tool this geoprocessor runs.
            gp.SetEnvironmentValue("outputMFlag", "Enabled");
            gp.SetEnvironmentValue("outputZFlag", "Disabled");

            // Query filters registered with ManageLifetime inside this block are released when the
            // block ends, not once per iteration.
            using (var comReleaser = new ComReleaser())
            {
                try
                {
                    // This is the default of one pass: with no selected route IDs, the network
                    // layer gets no definition expression and is processed whole.
                    var counter = 1;
                    if (!selectedRouteIds.IsEmpty())
                    {
                        // This is the number of batches. For example, with 2,500 route IDs and a
                        // batch size of 1,000, 2.5 is rounded up to 3 passes, and the last pass
                        // takes the remaining 500 IDs.
                        counter = Math.Ceiling(selectedRouteIds.Count / (double)NumberOfItemsToInOneLoop).ToInt();
                    }

                    // The field type is checked once, outside the loop, because every batch
                    // formats its IN list for the same route ID field.
                    var isRouteIdFieldTypeString = NetworkFeatureClass.Fields.IsStringFieldType(_network.PersistedFeatureClassRouteIdFieldName);

                    if (stepProgressor != null)
                        stepProgressor.Message = string.Format(Resources.PopulatingIntersectionFeatureClass, _intersectionClass.Name);

                    // The cancel tracker is left without a progressor, so progress is reported
                    // only through stepProgressor below.
                    if (trackCancel != null)
                        trackCancel.Progressor = null;

                    //for looping NetworkFeatureClass in batches of NumberOfItemsToInOneLoop items at a time
                    for (var i = 0; i < counter; i++)
                    {
                        #region Pull NetworkLayer with the new defined query if there are any selectedRouteIds
                        // A new layer is built on each pass, so its definition expression starts
                        // empty instead of adding to the previous batch's filter.
                        var networkFl = new FeatureLayer
                        {
                            Name = _network.Name,
                            FeatureClass = NetworkFeatureClass,
                        };
                        if (!selectedRouteIds.IsEmpty())
                        {
                            // For pass i, i times the batch size IDs are skipped. For example,
                            // pass 2 with 1,000 per batch skips 2,000 and takes up to 1,000. The
                            // flag lets the IN list be formatted for either a string or a numeric
                            // route ID field.
                            var subListOfSelectedRouteIds = selectedRouteIds.Skip(i * NumberOfItemsToInOneLoop).Take(NumberOfItemsToInOneLoop).ToList();
                            ((IFeatureLayerDefinition)networkFl).DefinitionExpression = _network.PersistedFeatureClassRouteIdFieldName + " in ("
                                    + subListOfSelectedRouteIds.AsCommaSeparatedString(isRouteIdFieldTypeString, true)
                                    + ")";
                        }
                        // The network layer is wrapped with a null properties item. Its
                        // editor-tracking fields and network come from the network feature class
                        // itself.
                        var networkLayer = getIntersectingLayer(null, networkFl, _network);
                        #endregion


                        #region Temporal

                        // This step runs once per batch, only when a start date is given, and only
                        // for layers with editor tracking. A layer on the same network as the
                        // network layer gets a separate dated layer over its feature class, which
                        // is passed to createSelectionSet with the layer. Any other layer has the
                        // temporal clause written straight into its definition expression. These
                        // settings are not undone, so they stay for the later batches and for the
                        // main intersectLayers call below.
                        if (startDate != null)
                        {
                            var workspace = _lrs.FeatureWorkspace as IWorkspace;
                            // The workspace was cast once above and is reused by the else branch.
                            // The same-network branch casts _lrs.FeatureWorkspace again, which
                            // gives the same value.
                            foreach (var intersectingLayer in intersectingLayers)
                            {
                                if (intersectingLayer.IsEditorTrackingEnabled)
                                {
                                    if (intersectingLayer.Network != null && intersectingLayer.Network.NetworkId == networkLayer.Network.NetworkId)
                                    {
                                        var networkLayer2 = new FeatureLayer
                                        {
                                            FeatureClass = intersectingLayer.FeatureLayer.FeatureClass,
                                            Name = intersectingLayer.FeatureLayer.FeatureClass.AliasName +
                                                   "_DatedSelection"
                                        };

                                        ((IFeatureLayerDefinition)networkLayer2).DefinitionExpression =

                                            GetTemporalWhereClauseForStartDate(
                                                startDate,
                                                intersectingLayer.IsTimeInUTC,
                                                intersectingLayer.CreationDateFieldName,
                                                intersectingLayer.EditDateFieldName,
                                                _lrs.FeatureWorkspace as IWorkspace,
                                                false);
                                        // The dated layer, the intersecting layer, the
                                        // geoprocessor and the cancel tracker are handed to
                                        // createSelectionSet. The intersecting layer's definition
                                        // expression is left as it was.
                                        createSelectionSet(gp, networkLayer2, intersectingLayer.FeatureLayer,
                                            trackCancel);

                                    }
                                    else
                                    {
                                        ((IFeatureLayerDefinition)intersectingLayer.FeatureLayer).DefinitionExpression =
                                            GetTemporalWhereClauseForStartDate(
                                                startDate,
                                                intersectingLayer.IsTimeInUTC,
                                                intersectingLayer.CreationDateFieldName,
                                                intersectingLayer.EditDateFieldName,
                                                workspace,
                                                false);
                                    }

                                }
                            }
                        }

                        #endregion

                        // Each intersectLayers run owns a band of ten progress positions.
                        // Iteration n uses n*10+1 through n*10+10, with intersectLayers setting
                        // +3, +6, +7 and +8 within that band.
                        var progressLoopIterator = 0;
                        foreach (var intersectingLayer in intersectingLayers)
                        {
                            if (trackCancel != null)
                            {
                                // Cancellation is checked before each layer, so a stop request
                                // takes effect between layers and never partway through setting up
                                // a layer's filters.
                                if (!trackCancel.Continue())
                                {
                                    throw new OperationCanceledException();
                                }
                                // Reset is called only after Continue returned true, which clears
                                // the tracker's state for the next check.
                                trackCancel.Reset();
                            }
                            if (stepProgressor != null)
                            {
                                // Long names are cut so the message stays short. A 25-character
                                // name becomes its first 17 characters plus "...", which is 20
                                // characters, while a name of exactly 20 characters is shown
                                // whole.
                                var subtext = intersectingLayer.FeatureClassProperties.FeatureClassName.Length > 20
                                        ? intersectingLayer.FeatureClassProperties.FeatureClassName.Substring(0, 17) + "..."
                                        : intersectingLayer.FeatureClassProperties.FeatureClassName;
                                stepProgressor.Message = string.Format(Resources.PopulatingIntersections, subtext);
                                // For example, the third run (iterator 2) starts its band at
                                // position 21.
                                stepProgressor.Position = (progressLoopIterator * 10) + 1;
                            }

                            // iTimer times the whole work for this layer. iTimer2 stops sooner, at
                            // the end of the temporal checks and the extra cross-network pass.
                            var iTimer = new Timer("intersectLayers: " + intersectingLayer.FeatureLayer.Name + ".", true);
                            var iTimer2 = new Timer("intersectLayers: " + intersectingLayer.FeatureLayer.Name + ". Temporal Date Intersects.", true);

                            // This block skips layers that have nothing to do. With a start date
                            // and a tracked layer, it first counts the layer's rows that match its
                            // current definition expression.
                            if (startDate != null &&
                                intersectingLayer.IsEditorTrackingEnabled)
                            {

                                // The filter is registered with the ComReleaser, so it is released
                                // when the outer using block ends.
                                IQueryFilter networkQueryFilter = new QueryFilter();
                                networkQueryFilter.WhereClause = ((IFeatureLayerDefinition)intersectingLayer.FeatureLayer).DefinitionExpression;
                                comReleaser.ManageLifetime(networkQueryFilter);
                                var featureCount1 = intersectingLayer.FeatureLayer.FeatureClass.FeatureCount(networkQueryFilter);
                                if (featureCount1 == 0)
                                {
                                    // When the layer has no matching rows, the network is checked
                                    // instead, using its batch expression and, if the network is
                                    // tracked, its own temporal clause.
                                    networkQueryFilter.WhereClause = ((IFeatureLayerDefinition)networkLayer.FeatureLayer)
                                        .DefinitionExpression;
                                    if (!networkQueryFilter.WhereClause.IsNullOrWhiteSpace())
                                    {
                                        // The existing clause is wrapped in parentheses so the
                                        // appended "and" applies to all of it. For example, "A or
                                        // B" joined with C gives "(A or B) and (C)" rather than "A
                                        // or B and C".
                                        networkQueryFilter.WhereClause = "(" + networkQueryFilter.WhereClause + ")";
                                    }
                                    if (networkLayer.IsEditorTrackingEnabled)
                                    {
                                        if (!networkQueryFilter.WhereClause.IsNullOrWhiteSpace())
                                        {
                                            networkQueryFilter.WhereClause += " and ";
                                        }

                                        networkQueryFilter.WhereClause += "(" +
                                            GetTemporalWhereClauseForStartDate(
                                                startDate,
                                                networkLayer.IsTimeInUTC,
                                                networkLayer.CreationDateFieldName,
                                                networkLayer.EditDateFieldName,
                                                _lrs.FeatureWorkspace as IWorkspace,
                                                false) + ")";
                                    }
                                    var networkFeatureCount = networkLayer.FeatureLayer.FeatureClass.FeatureCount(networkQueryFilter);
                                    // This is reached only when both counts are zero. continue
                                    // then skips both intersect calls, the progress update and the
                                    // iterator increment, so the next layer reuses this band.
                                    if (featureCount1 == 0 && networkFeatureCount == 0)
                                    {
                                        continue;
                                    }
                                }
                            }


                            // When tracking enabled 
                            if (startDate != null && networkLayer.IsEditorTrackingEnabled && intersectingLayer.IsEditorTrackingEnabled)
                            {
                                // This extra pass runs only for a tracked layer on a different
                                // network, when the network is also tracked. The network filter
                                // becomes the batch filter ANDed with the network's temporal
                                // clause, and the layer's filter becomes the temporal clause built
                                // with its last argument true. Both original expressions are saved
                                // first and put back right after the call, so the main pass below
                                // sees them unchanged.
                                if (intersectingLayer.Network == null || intersectingLayer.Network.NetworkId != networkLayer.Network.NetworkId)
                                {

                                    var definitionExpression1 = ((IFeatureLayerDefinition)networkLayer.FeatureLayer).DefinitionExpression;
                                    var definitionExpression2 = ((IFeatureLayerDefinition)intersectingLayer.FeatureLayer).DefinitionExpression;

                                    // An existing batch expression is wrapped and ended with " and
                                    // ", so the += below appends the temporal clause to it. An
                                    // empty expression is replaced by the clause alone.
                                    if (!definitionExpression1.IsNullOrWhiteSpace())
                                    {
                                        ((IFeatureLayerDefinition)networkLayer.FeatureLayer).DefinitionExpression = "(" + definitionExpression1 + ") and ";
                                    }

                                    ((IFeatureLayerDefinition)networkLayer.FeatureLayer).DefinitionExpression += "(" +
                                           GetTemporalWhereClauseForStartDate(
                                           startDate,
                                           networkLayer.IsTimeInUTC,
                                           networkLayer.CreationDateFieldName,
                                           networkLayer.EditDateFieldName,
                                           _lrs.FeatureWorkspace as IWorkspace,
                                           false) + ")";

                                    ((IFeatureLayerDefinition)intersectingLayer.FeatureLayer).DefinitionExpression = GetTemporalWhereClauseForStartDate(
                                        startDate,
                                        intersectingLayer.IsTimeInUTC,
                                        intersectingLayer.CreationDateFieldName,
                                        intersectingLayer.EditDateFieldName,
                                        _lrs.FeatureWorkspace as IWorkspace,
                                        true);

                                    // The extra pass uses the current band, and the increment
                                    // moves the main pass to the next band, so such a layer covers
                                    // twenty positions.
                                    intersectLayers(networkLayer, intersectingLayer, targetIntersectionFeatureClass, appendFeatureSuffix,
                                        gp, progressLoopIterator, trackCancel, stepProgressor);
                                    ((IFeatureLayerDefinition)networkLayer.FeatureLayer).DefinitionExpression = definitionExpression1;
                                    ((IFeatureLayerDefinition)intersectingLayer.FeatureLayer).DefinitionExpression = definitionExpression2;
                                    progressLoopIterator++;
                                }
                            }
                            // iTimer2 stops here whether or not the extra pass ran, so it covers
                            // the skip check plus any extra pass.
                            iTimer2.Stop(true);

                            // This main pass runs for every layer not skipped. The network carries
                            // only its batch expression, and the layer carries whatever definition
                            // expression or selection the temporal step left on it.
                            intersectLayers(networkLayer, intersectingLayer, targetIntersectionFeatureClass, appendFeatureSuffix,
                                gp, progressLoopIterator, trackCancel, stepProgressor);
                            iTimer.Stop(true);
                            if (trackCancel != null)
                            {
                                if (!trackCancel.Continue())
                                {
                                    throw new OperationCanceledException();
                                }
                                trackCancel.Reset();
                            }
                            if (stepProgressor != null)
                                stepProgressor.Position = (progressLoopIterator * 10) + 10;

                            progressLoopIterator++;

                        }
                    }

                }
                finally
                {
                    if (gp != null)
                    {
                        // The saved settings are restored here, so the shared geoprocessor behaves
                        // as it did before the run for any later caller.
                        gp.AddOutputsToMap = addOutputsToMap;
                        gp.LogHistory = logHistory;
                    }
                }
            }
            // These timers are fields added to on every tool call across all batches and layers.
            // The totals are logged only when the loop finishes without an exception, because this
            // code comes after the using block.
            Logger.Info("Cumulative tool timers...");
            _intersectGpToolTimer.WriteToLog();
            _mergeIntersectionPointsGpToolTimer.WriteToLog();
            _runDeleteIdenticalGpToolTimer.WriteToLog();
            _copyIntersectionPointsToDestinationGpToolTimer.WriteToLog();
            _populateMeasuresGpToolTimer.WriteToLog();
            _runMultiPartToSinglePartsGpToolTimer.WriteToLog();
            _findDuplicateGpToolTimer.WriteToLog();
            _runFeatureVerticesToPointToolTimer.WriteToLog();
            _runFeatureToLineToolTimer.WriteToLog();
            _runDeletePointsWithinPolygonToolTimer.WriteToLog();
            _selectingFeaturesTimer.WriteToLog();
            _runDissolveToolTimer.WriteToLog();

            // The timers are reset so the next generateIntersections call logs only its own
            // totals.
            _intersectGpToolTimer.Reset();
            _mergeIntersectionPointsGpToolTimer.Reset();
            _runDeleteIdenticalGpToolTimer.Reset();
            _copyIntersectionPointsToDestinationGpToolTimer.Reset();
            _populateMeasuresGpToolTimer.Reset();
            _runMultiPartToSinglePartsGpToolTimer.Reset();
            _findDuplicateGpToolTimer.Reset();
            _runFeatureVerticesToPointToolTimer.Reset();
            _runFeatureToLineToolTimer.Reset();
            _runDeletePointsWithinPolygonToolTimer.Reset();
            _selectingFeaturesTimer.Reset();
            _runDissolveToolTimer.Reset();
        }

        /// <summary>
        /// intersectingLayers1 and IntersectingLayers2 are just like left and right.
        /// there is not a specific order or specific intersectingLayer
        /// </summary>
        /// <param name="networkLayer"></param>
        /// <param name="intersectingLayer"></param>
        /// <param name="targetIntersectionFeatureClass"></param>
        /// <param name="gp"></param>
        /// <param name="counter"></param>
        /// <param name="trackCancel"></param>
        /// <param name="stepProgressor"></param>
        private void intersectLayers(IntersectingSubLayer networkLayer, IntersectingSubLayer intersectingLayer, IFeatureClass targetIntersectionFeatureClass, bool appendFeatureSuffix, Geoprocessor gp, int counter, ITrackCancel trackCancel, IStepProgressor stepProgressor)
        {
            // When the network layer carries a definition expression, from a route batch or a
            // temporal clause, createSelectionSet is called first with both layers. With no
            // expression, the tools see the whole network layer. Selections on both layers are
            // cleared when the method ends.
            var isNetworkFeatureLayerDefinitionExpressionNotNullOrWhiteSpace = !((IFeatureLayerDefinition)networkLayer.FeatureLayer).DefinitionExpression.IsNullOrWhiteSpace();

            if (isNetworkFeatureLayerDefinitionExpressionNotNullOrWhiteSpace)
            {
                // This timer is a local one, logged when stopped. It is not one of the cumulative
                // timer fields.
                var networkLayersTimer = new Timer("createSelectionSetBasedOnSelectedRouteIds-IntersectingLayer", true);
                createSelectionSet(gp, networkLayer.FeatureLayer, intersectingLayer.FeatureLayer, trackCancel);
                networkLayersTimer.Stop(true);

            }


            //Calculate Intersection
            var featureLayers = new List<IFeatureLayer> { networkLayer.FeatureLayer, intersectingLayer.FeatureLayer };
            // Each scratch output gets a new GUID in "N" format, which is 32 hex digits without
            // hyphens. Names therefore never repeat across batches, layers or the extra temporal
            // pass. The prefix only shows which step produced the class.
            var mergeIntersectionResult = ScratchWorkspacePath + "Int_" + Guid.NewGuid().ToString("N");
            // POINT output gives the places where the network and the other layer cross or touch.
            // The result keeps the attributes of both inputs.
            runGPIntersectTool(gp, featureLayers, mergeIntersectionResult, "POINT", trackCancel);
            if (trackCancel != null)
            {
                if (!trackCancel.Continue())
                {
                    throw new OperationCanceledException();
                }
                trackCancel.Reset();
            }
            if (stepProgressor != null)
                stepProgressor.Position = (counter * 10) + 3;

            //Convert Mutipart Features to Sigle Parts
            var mergeIntersectionSinglePartResult = ScratchWorkspacePath + "Sin_" + Guid.NewGuid().ToString("N");
            // Point Intersect output can hold several points in one multipoint feature. Splitting
            // gives one row per point, and this single-part class is the working set that every
            // later step adds to and reads from.
            runGPMultiPartToSingleParts(gp, mergeIntersectionResult, mergeIntersectionSinglePartResult, trackCancel); //Intersect Result
            if (trackCancel != null)
            {
                if (!trackCancel.Continue())
                {
                    throw new OperationCanceledException();
                }
                trackCancel.Reset();
            }
            if (stepProgressor != null)
                stepProgressor.Position = (counter * 10) + 6;


            #region Calculate Intersection points with LineFeatures seperately
            // The polygon flag decides two things below: converting the layer to its boundary
            // lines, and removing points that fall within the polygon.
            var intersectingLayerIsPolygon = intersectingLayer.FeatureLayer.FeatureClass.ShapeType == esriGeometryType.esriGeometryPolygon;

            // FeatureCount(null) counts every row of the feature class, ignoring the layer's
            // definition expression. An empty class therefore skips the overlap steps, and the
            // point result goes straight on to measures and copying.
            if (intersectingLayer.FeatureLayer.FeatureClass.FeatureCount(null) > 0)
            {
                IFeatureLayer intersectingPolylineLayer;
                if (intersectingLayerIsPolygon)
                {
                    // Polygons are first turned into lines, so the LINE intersect below finds
                    // where the network runs along a polygon boundary.
                    var featureToLineSinglePartResult = ScratchWorkspacePath + "PToL_" + Guid.NewGuid().ToString("N");
                    runFeatureToLineTool(gp, intersectingLayer, featureToLineSinglePartResult, trackCancel);
                    // The tool writes to the scratch workspace path. The class is then opened by
                    // its local name and wrapped in a layer, because runGPIntersectTool takes
                    // layers.
                    var intersectingPolylineFeatureClass = (ScratchWorkspace as IFeatureWorkspace).OpenFeatureClass(featureToLineSinglePartResult.GetLocalTableName(true));

                    intersectingPolylineLayer = new FeatureLayer { Name = intersectingPolylineFeatureClass.AliasName };
                    intersectingPolylineLayer.FeatureClass = intersectingPolylineFeatureClass;
                }
                else
                {
                    // A non-polygon layer is used as it is, so its definition expression and
                    // selection still apply to the line intersect.
                    intersectingPolylineLayer = intersectingLayer.FeatureLayer;
                }


                var intersectingPolylineLayers = new List<IFeatureLayer> { };
                intersectingPolylineLayers.Add(networkLayer.FeatureLayer);
                intersectingPolylineLayers.Add(intersectingPolylineLayer);

                var mergeIntersectionPointsPolylines = ScratchWorkspacePath + "LInt_" + Guid.NewGuid().ToString("N");
                // LINE output gives the stretches where the network and the other geometry
                // overlap, rather than single crossing points.
                runGPIntersectTool(gp, intersectingPolylineLayers, mergeIntersectionPointsPolylines, "LINE", trackCancel);
                if (trackCancel != null)
                {
                    if (!trackCancel.Continue())
                    {
                        throw new OperationCanceledException();
                    }
                    trackCancel.Reset();
                }
                if (stepProgressor != null)
                    stepProgressor.Position = (counter * 10) + 7;

                // Pieces are dissolved on the route, date, parent description and ID fields, so
                // each group becomes one feature and the end points mark the whole overlap rather
                // than every piece.
                var dissolveResult = ScratchWorkspacePath + "Merge_" + Guid.NewGuid().ToString("N");
                runDissolveFeaturesTool(gp, ScratchWorkspace, intersectingLayer, mergeIntersectionPointsPolylines, dissolveResult, trackCancel);

                var verticesFromDissolveResult = ScratchWorkspacePath + "Vert_" + Guid.NewGuid().ToString("N");
                // BOTH_ENDS gives a start point and an end point for each dissolved feature. These
                // are where an overlap begins and ends along the network.
                runFeatureVerticesToPointTool(gp, dissolveResult, verticesFromDissolveResult, trackCancel);

                if (intersectingLayerIsPolygon)
                {
                    // deletePointsWithinPolygon runs on the vertex points only for polygon layers.
                    // It receives the layer to test against.
                    deletePointsWithinPolygon(gp, ScratchWorkspace, verticesFromDissolveResult, intersectingLayer, trackCancel);
                }

                // The overlap end points are merged into the single-part crossing points, so both
                // kinds of intersection go through the rest of the steps together.
                mergeIntersectionPoints(ScratchWorkspace, verticesFromDissolveResult, mergeIntersectionSinglePartResult,
                    intersectingLayer,
                    trackCancel);

                if (trackCancel != null)
                {
                    if (!trackCancel.Continue())
                    {
                        throw new OperationCanceledException();
                    }
                    trackCancel.Reset();
                }

                if (stepProgressor != null)
                    stepProgressor.Position = (counter * 10) + 8;

                // runDeleteIdenticalTool is given the merged set. It runs only inside this branch,
                // after the overlap points have been added.
                runDeleteIdenticalTool(gp, ScratchWorkspace, mergeIntersectionSinglePartResult, intersectingLayer, trackCancel);

            }
            #endregion

            // FieldIndex returns -1 when the target has no measure field. In that case no measures
            // are computed and the points are copied without them.
            if (targetIntersectionFeatureClass.Fields.FieldIndex(_intersectionClass.MeasureFieldName) > -1)
            {
                populateMeasures(networkLayer, ScratchWorkspace,
                    mergeIntersectionSinglePartResult,
                    _network.PersistedFeatureClassRouteIdFieldName,
                    _network.FromDateFieldName,
                    _network.ToDateFieldName,
                    trackCancel);
            }

            // After copying, the selections on both layers are cleared, so the next pair or batch
            // does not start with this pair's selection.
            copyIntersectionPointsToDestination(ScratchWorkspace, mergeIntersectionSinglePartResult,
                    intersectingLayer,
                    targetIntersectionFeatureClass, appendFeatureSuffix,
                    trackCancel);

            ((IFeatureSelection)intersectingLayer.FeatureLayer).Clear();
            ((IFeatureSelection)networkLayer.FeatureLayer).Clear();

        }

        /// <summary>
        /// Builds one sublayer for each feature class entry, with a layer over the opened class,
        /// the matching network if there is one, and its editor-tracking details. The order of the
        /// input list is kept.
        /// </summary>
        private List<IntersectingSubLayer> getIntersectingLayers(List<IntersectingFeatureClassProperties> intersectingFeatureClassProperties, IGPMessages gpMessages)
        {
            var intersectingLayers = new List<IntersectingSubLayer>();
            // The name is declared outside the try block so the catch can report which table was
            // being opened. It is null if the failure comes before the first entry.
            string featureClassName = null;
            try
            {
                foreach (var featureClassProperties in intersectingFeatureClassProperties)
                {
                    featureClassName = featureClassProperties.FeatureClassName.GetLocalTableName(true);

                    IFeatureClass featureClass;
                    // When the entry names the network's own class (compared case-insensitively by
                    // local name), the already open network feature class is reused instead of
                    // being opened again.
                    if (featureClassName.IsEqual(_network.PersistedFeatureClassName.GetLocalTableName(true), StringComparison.OrdinalIgnoreCase))
                    {
                        featureClass = NetworkFeatureClass;
                    }
                    else
                    {
                        // Any other class is opened through the LRS workspace, with the user
                        // schema prefix added to the local name.
                        featureClass = _lrs.FeatureWorkspace.OpenFeatureClass(_lrs.UserSchemaPrefix + featureClassName);
                    }

                    IFeatureLayer featureLayer = new FeatureLayer
                    {
                        FeatureClass = featureClass,
                        Name = featureClassName
                    };

                    // Find returns null when no network's persisted class matches. That null
                    // Network marks the layer as not being a network, which generateIntersections
                    // and the dissolve step check.
                    var network = _lrs.Networks.Find(net => net.PersistedFeatureClassName.GetLocalTableName(true).IsEqual(featureClassName, StringComparison.OrdinalIgnoreCase));

                    var intersectingLayer = getIntersectingLayer(featureClassProperties, featureLayer, network);

                    if (gpMessages != null)
                    {
                        // Each layer's editor-tracking state is reported, using the name as
                        // entered in the properties, not the local name.
                        gpMessages.AddMessage(intersectingLayer.IsEditorTrackingEnabled
                            ? string.Format(Resources.LayerNameEditorTrackingEnabled, featureClassProperties.FeatureClassName)
                            : string.Format(Resources.LayerNameEditorTrackingDisabled, featureClassProperties.FeatureClassName));
                    }

                    intersectingLayers.Add(intersectingLayer);
                }

                // A blank message separates this list from whatever the geoprocessing messages
                // show next.
                if (gpMessages != null)
                    gpMessages.AddMessage(" ");
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error opening intersection feature classes from the database", ex);
                // Every exception in the loop is wrapped, including ones from getIntersectingLayer
                // or AddMessage, and it carries the last name tried.
                throw new TableOpenException(featureClassName, _lrs.FeatureWorkspace as IWorkspace, ex);
            }
            return intersectingLayers;
        }

        /// <summary>
        /// Reads editor-tracking details from the layer's feature class through its dataset. Any
        /// tracking field that is absent gives a null field name. The item may be null, as it is
        /// for the network layer built in generateIntersections.
        /// </summary>
        private static IntersectingSubLayer getIntersectingLayer(IntersectingFeatureClassProperties item, IFeatureLayer featureLayer, Network network)
        {
            bool isEditorTrackingEnabled;
            IField creatorField, creationDateField, editorField, editDateField;
            bool isTimeInUtc;
            EditorTrackingExtensionMethods.GetEditorTrackingInfo(featureLayer.FeatureClass as IDataset,
                out isEditorTrackingEnabled,
                out creatorField,
                out creationDateField,
                out editorField,
                out editDateField,
                out isTimeInUtc);

            return new IntersectingSubLayer
            {
                FeatureClassProperties = item,
                FeatureLayer = featureLayer,
                Network = network,
                IsEditorTrackingEnabled = isEditorTrackingEnabled,
                CreatorFieldName = creatorField != null ? creatorField.Name : null,
                CreationDateFieldName = creationDateField != null ? creationDateField.Name : null,
                EditorFieldName = editorField != null ? editorField.Name : null,
                EditDateFieldName = editDateField != null ? editDateField.Name : null,
                IsTimeInUTC = isTimeInUtc
            };
        }

        /// <summary>
        /// Runs the Intersect tool on the given layers into outputFeatureClassName. outputType is
        /// "POINT" or "LINE" in this class.
        /// </summary>
        private void runGPIntersectTool(Geoprocessor geoprocessor, List<IFeatureLayer> featureLayers, string outputFeatureClassName, string outputType, ITrackCancel trackCancel = null)
        {
            _intersectGpToolTimer.Start();

            // Start things off by initializing a new value array object of the appropriate type and size.
            IGpValueTableObject valueTable = new GpValueTableObjectClass();
            // The value table has two columns: the input layer and its rank.
            valueTable.SetColumns(2);

            object featureLayer;
            // The rank is boxed into an object because SetValue takes it by ref object. Every row
            // gets the same rank of 1, so no input takes priority over another.
            object defaultValueOne = 1;
            var valueTableRowIndex = 0;
            foreach (var nextfeatureLayer in featureLayers)
            {
                featureLayer = nextfeatureLayer;
                valueTable.SetRow(valueTableRowIndex, ref featureLayer);
                valueTable.SetValue(valueTableRowIndex, 1, ref defaultValueOne);
                valueTableRowIndex++;
            };

            try {
                var intersect = new Intersect();

                intersect.in_features = valueTable;

                intersect.out_feature_class = outputFeatureClassName;

                intersect.output_type = outputType;

                // The tolerance is sent as "value unit". For example, a tolerance of 0.5 in a unit
                // named Meters is sent as "0.5 Meters".
                intersect.cluster_tolerance = _intersectionClass.ClusterTolerance + " " + LrsUnits.GetNonLocalizedUnitName(_intersectionClass.ClusterToleranceUnitsOfMeasure);

                // ALL keeps every attribute from both inputs. The dissolve and the later steps
                // look up route, date, ID and description fields in this output.
                intersect.join_attributes = "ALL";

                // Layer inputs bring along their definition expressions and selections, which is
                // how the batch and temporal filters reach the tool.
                geoprocessor.Execute(intersect, trackCancel);
            }
            catch (COMException ex)
            {
                //Trap if stop button pressed (Error: Data source/target operation canceled by user)
                if (ex.Message.IndexOf("operation aborted", StringComparison.InvariantCultureIgnoreCase) > -1)
                {
                    // A COMException whose message contains "operation aborted" (compared
                    // case-insensitively) becomes an OperationCanceledException, so callers handle
                    // a stop the same way as a failed Continue check. Any other exception is
                    // rethrown with its stack.
                    throw new OperationCanceledException();
                }
                throw;
            }
            _intersectGpToolTimer.Stop();
        }

        /// <summary>
        /// Splits multipart features into single parts. Input and output are scratch paths, not
        /// layers.
        /// </summary>
        private void runGPMultiPartToSingleParts(Geoprocessor geoprocessor, string inputFeatureClassName, string outputFeatureClassName, ITrackCancel trackCancel = null)
        {
            _runMultiPartToSinglePartsGpToolTimer.Start();

            try {
                var multipartToSinglePart = new MultipartToSinglepart();

                multipartToSinglePart.in_features = inputFeatureClassName;

                multipartToSinglePart.out_feature_class = outputFeatureClassName;

                geoprocessor.Execute(multipartToSinglePart, trackCancel);
            }
            catch (COMException ex)
            {
                if (ex.Message.IndexOf("operation aborted", StringComparison.InvariantCultureIgnoreCase) > -1)
                {
                    throw new OperationCanceledException();
                }
                throw;
            }
            _runMultiPartToSinglePartsGpToolTimer.Stop();
        }

        /// <summary>
        /// Turns the layer's features into lines in the scratch workspace. The layer itself is the
        /// single input, so its definition expression and selection apply.
        /// </summary>
        private void runFeatureToLineTool(Geoprocessor geoprocessor, IntersectingSubLayer intersectingLayer, string outputFeatureClassName, ITrackCancel trackCancel = null)
        {
            _runFeatureToLineToolTimer.Start();
            try {
                IGpValueTableObject valueTable = new GpValueTableObjectClass();
                // A one-column value table holds just the layer. FeatureToLine reads its input
                // from such a table.
                valueTable.SetColumns(1);

                object featureLayer = intersectingLayer.FeatureLayer;

                valueTable.SetRow(0, ref featureLayer);
                var featureToLine = new FeatureToLine();

                featureToLine.in_features = valueTable;
                featureToLine.out_feature_class = outputFeatureClassName;

                geoprocessor.Execute(featureToLine, trackCancel);
            }
            catch (COMException ex)
            {
                if (ex.Message.IndexOf("operation aborted", StringComparison.InvariantCultureIgnoreCase) > -1)
                {
                    throw new OperationCanceledException();
                }
                throw;
            }
            _runFeatureToLineToolTimer.Stop();
        }

        /// <summary>
        /// Writes one point at each end of every input line into a new scratch class.
        /// </summary>
        private void runFeatureVerticesToPointTool(Geoprocessor geoprocessor, string inputFeatureClassName, string outputFeatureClassName, ITrackCancel trackCancel = null)
        {
            _runFeatureVerticesToPointToolTimer.Start();
            try
            {
                var featureVerticesToPoint = new FeatureVerticesToPoints();

                featureVerticesToPoint.in_features = inputFeatureClassName;
                featureVerticesToPoint.out_feature_class = outputFeatureClassName;
                // BOTH_ENDS gives two points per feature, the start and the end. No middle
                // vertices are written.
                featureVerticesToPoint.point_location = "BOTH_ENDS";

                geoprocessor.Execute(featureVerticesToPoint, trackCancel);
            }
            catch (COMException ex)
            {
                if (ex.Message.IndexOf("operation aborted", StringComparison.InvariantCultureIgnoreCase) > -1)
                {
                    throw new OperationCanceledException();
                }
                throw;
            }
            _runFeatureVerticesToPointToolTimer.Stop();
        }

        /// <summary>
        /// Dissolves the line intersect output. The dissolve fields are made up of the network's
        /// route ID and date fields, the parent description field, and the layer's ID and
        /// description fields as they appear in the merged output.
        /// </summary>
        private void runDissolveFeaturesTool(Geoprocessor geoprocessor, IWorkspace scratchWorkspace, IntersectingSubLayer intersectingLayer, string inputFeatureClassName, string outputFeatureClassName, ITrackCancel trackCancel = null)
        {
            _runDissolveToolTimer.Start();
            try
            {
                // The line intersect output is opened only to read the real field names at the
                // indices found below.
                var intersectingTable = (scratchWorkspace as IFeatureWorkspace).OpenFeatureClass(inputFeatureClassName.GetLocalTableName(true));

                var dissolveFields = new List<string>();

                // The semicolon-delimited string and the list are built side by side. The list is
                // used only for duplicate checks. For example, route field RouteId with dates
                // FromDate and ToDate gives "RouteId;FromDate;ToDate" so far.
                var dissolveFieldsString = _network.PersistedFeatureClassRouteIdFieldName;
                dissolveFieldsString += ";" + _network.FromDateFieldName;
                dissolveFieldsString += ";" + _network.ToDateFieldName;
                dissolveFields.Add(_network.PersistedFeatureClassRouteIdFieldName);
                dissolveFields.Add(_network.FromDateFieldName);
                dissolveFields.Add(_network.ToDateFieldName);

                // The parent description field is added only if it is not already one of the three
                // network fields, so no name appears twice.
                if (!dissolveFields.Contains(_intersectionClass.ParentNetworkDescriptionFieldName))
                {
                    dissolveFieldsString += ";" + _intersectionClass.ParentNetworkDescriptionFieldName;
                    dissolveFields.Add(_intersectionClass.ParentNetworkDescriptionFieldName);
                }

                // getMergedTableFieldIndex finds the layer's ID field among the merged table's
                // fields. A negative index means the field is not there, and it is left out of the
                // dissolve.
                var idFieldIndex = getMergedTableFieldIndex(intersectingLayer, intersectingLayer.FeatureClassProperties.IdFieldName);
                if (idFieldIndex >= 0 && !dissolveFields.Contains(intersectingTable.Fields.get_Field(idFieldIndex).Name))
                {
                    dissolveFieldsString += ";" + intersectingTable.Fields.get_Field(idFieldIndex).Name;
                    dissolveFields.Add(intersectingTable.Fields.get_Field(idFieldIndex).Name);
                }

                var descriptionFieldIndex = getMergedTableFieldIndex(intersectingLayer, intersectingLayer.FeatureClassProperties.DescriptionFieldName);
                if (descriptionFieldIndex >= 0 && !dissolveFields.Contains(intersectingTable.Fields.get_Field(descriptionFieldIndex).Name))
                {
                    dissolveFieldsString += ";" + intersectingTable.Fields.get_Field(descriptionFieldIndex).Name;
                    dissolveFields.Add(intersectingTable.Fields.get_Field(descriptionFieldIndex).Name);
                }

                // For a layer on the same network, the intersecting side's route ID and date
                // fields are also added, under the names found in the merged table. They are added
                // to the string only, not to the duplicate-check list.
                if (intersectingLayer.Network != null && intersectingLayer.Network.NetworkId == _network.NetworkId)
                {
                    var networkRouteIdFieldIndex = getMergedTableFieldIndex(intersectingLayer, _network.PersistedFeatureClassRouteIdFieldName);
                    if (networkRouteIdFieldIndex >= 0)
                        dissolveFieldsString += ";" + intersectingTable.Fields.get_Field(networkRouteIdFieldIndex).Name;

                    var networkFromDateFieldIndex = getMergedTableFieldIndex(intersectingLayer, _network.FromDateFieldName);
                    if (networkFromDateFieldIndex >= 0)
                        dissolveFieldsString += ";" + intersectingTable.Fields.get_Field(networkFromDateFieldIndex).Name;

                    var networkToDateFieldIndex = getMergedTableFieldIndex(intersectingLayer, _network.ToDateFieldName);
                    if (networkToDateFieldIndex >= 0)
                        dissolveFieldsString += ";" + intersectingTable.Fields.get_Field(networkToDateFieldIndex).Name;
                }

                var dissolve = new Dissolve();

                dissolve.in_features = inputFeatureClassName;
                dissolve.out_feature_class = outputFeatureClassName;
                // The tool receives the semicolon-separated field list as a single string.
                dissolve.dissolve_field = dissolveFieldsString;

                geoprocessor.Execute(dissolve, trackCancel);

            }
            catch (COMException ex)
            {
                if (ex.Message.IndexOf("operation aborted", StringComparison.InvariantCultureIgnoreCase) > -1)
                {
                    throw new OperationCanceledException();
                }
                throw;
            }
            _runDissolveToolTimer.Stop();
        }
        #endregion
    }
}
