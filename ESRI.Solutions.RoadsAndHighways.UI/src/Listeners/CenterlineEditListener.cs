/*
 * Watches ArcMap editor events and keeps LRS data consistent when centerline and calibration point
 * features are edited. The constructor hooks change, create, delete, selection and vertex-move
 * events, and Stop unhooks them. When a selection changes, its features are stored and the
 * route-lock and elevation flags are reset. The first vertex move or shape change then runs both
 * checks once for that selection, and later edits reuse the result. A centerline shape change
 * densifies curves, writes elevations, applies cartographic realignment and records the route
 * edits. Deleting a centerline that routes still use opens a conflicts dialog and aborts the
 * operation. Calibration point creates, changes and deletes are passed to the calibration point
 * edit listener. The static PauseListening flag stops handlers from reacting to edits made inside
 * them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.SystemUI;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.CatalogUI;
using ESRI.ArcGIS.esriSystem;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI;
using ESRI.Solutions.AdvancedLRS.UI.Extension;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.Core;
using ESRI.Solutions.RoadsAndHighways.Core.Editors;
using ESRI.Solutions.RoadsAndHighways.UI.Extension;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.UI.Forms;
using ESRI.Solutions.RoadsAndHighways.UI.HelperClasses;
using ESRI.Solutions.RoadsAndHighways.UI.Properties;
using NLog;
using IAoInitialize = ESRI.ArcGIS.esriSystem.IAoInitialize;
using IObjectClass = ESRI.ArcGIS.Geodatabase.IObjectClass;

// ReSharper disable once CheckNamespace
namespace ESRI.Solutions.RoadsAndHighways.UI.Listeners
{
    /// <summary>
    /// This class listens to centerline edits.
    /// </summary>
    class CenterlineEditListener
    {
        #region Class level variables

        // ReSharper disable NotAccessedField.Local
        private readonly IEditor _editor;

        /// <summary>
        /// Host application. It provides the Roads and Highways extension, the document whose
        /// active view is refreshed after each centerline edit, and the 3D Analyst enablement
        /// check.
        /// </summary>
        private readonly IApplication _application;
        /// <summary>
        /// Receives the recorded edit operations and the cached calibration point edits.
        /// </summary>
        private readonly HighwayDataManagementExtension _extension;
        /// <summary>
        /// Supplies the LRS layers used to classify edited features. The three feature handlers
        /// ignore events while it is null.
        /// </summary>
        private readonly RoadsAndHighwaysExtension _rhExtension;

        /// <summary>
        /// The method to perform carto realignment calibration point updates.
        /// </summary>
        private CartoRealignmentCalibrationPointUpdateMethod _cpUpdateMethod;

        /// <summary>
        /// The features that are currently selected
        /// </summary>
        private IEnumFeature _selectedFeatures;

        /// <summary>
        /// Initialize to Initialized Product to avoid writing redundant led to leaving and grant back ESRI license frequently.
        /// This is used to see whether 3D Analyst license is accessible. 
        /// </summary>
        private readonly IAoInitialize _aoInit;

        /// <summary>
        /// Initialize to Initialized Product to avoid writing redundant led to leaving and grant back ESRI license frequently.
        /// This is used to see whether 3D Analyst license is accessible. 
        /// </summary>
        private readonly esriLicenseProductCode _initializedProduct;

        /// <summary>
        /// True if the locks for the routes have been checked
        /// </summary>
        private bool _isLockCheckComplete;
        /// <summary>
        /// True if the routes can be locked by the person editing
        /// </summary>
        private bool _locksAcquired;

        /// <summary>
        /// True if the elevation check has been performed
        /// </summary>
        private bool _isElevationCheckComplete;
        /// <summary>
        /// True if the elevation data can be accessed and stream geometry found in it's vertices
        /// </summary>
        private bool _elevationsAvailable;

        #endregion Class Level Variables

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether to pause event listener activity.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [pause listening]; otherwise, <c>false</c>.
        /// </value>
        public static bool PauseListening { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether calibration point manual edits happened.
        /// </summary>
        /// <value>
        ///   <c>true</c> if calibration point manual edits happened; otherwise, <c>false</c>.
        /// </value>
        public bool CalibrationPointManualEditsFlag { get; set; }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="editor">An IEditor reference.</param>
        /// <param name="application">AO application object.</param>
        /// <param name="extension">The highway data management extension.</param>
        public CenterlineEditListener(IEditor editor, IApplication application, HighwayDataManagementExtension extension)
        {
            _editor = editor;
            _application = application;
            _extension = extension;
            // PauseListening is static, so constructing any listener clears it for every instance,
            // not only this one.
            PauseListening = false;
            // If this lookup yields null, FeatureChanged, FeatureCreated and FeatureDeleted return
            // without acting.
            _rhExtension = application.GetRoadsAndHighwaysExtension();
            // Starts as Unknown. ApplyCartoRealignment then receives it by ref, so whatever that
            // call stores carries over to later edits until ClearModifiedCenterlineInfos resets
            // it.
            _cpUpdateMethod = CartoRealignmentCalibrationPointUpdateMethod.Unknown;
            CalibrationPointManualEditsFlag = false;
            // Licence object that Perform3dAnalystChecks queries for 3D Analyst availability,
            // together with the product read below.
            _aoInit = new AoInitializeClass();
            // Without an initialized product the query throws; zero stands for "none", as in 003's
            // LicenseInitializer, and the 3D Analyst query then finds no licence.
            try
            {
                _initializedProduct = _aoInit.InitializedProduct();
            }
            catch (COMException)
            {
                _initializedProduct = 0;
            }

            // The handlers stay hooked for the listener's lifetime; PauseListening silences them.
            var editEvents = _editor as IEditEvents_Event;
            // If the editor does not expose this event interface, none of the four feature and
            // selection handlers are attached.
            if (editEvents != null)
            {
                editEvents.OnChangeFeature += FeatureChanged;
                editEvents.OnCreateFeature += FeatureCreated;
                editEvents.OnDeleteFeature += FeatureDeleted;
                editEvents.OnSelectionChanged += SelectionChanged;
            }
            // Vertex moves come from the second event interface, so a separate cast guards that
            // subscription.
            var editEvents2 = _editor as IEditEvents2_Event;
            if (editEvents2 != null)
                editEvents2.OnVertexMoved += vertexModified;
        }

        /// <summary>
        /// Unhooks the editor events the constructor hooked.
        /// </summary>
        internal void Stop()
        {
            // Unhooking uses the same method groups that the constructor added. Delegates built
            // from the same instance method compare equal, so -= removes those subscriptions.
            var editEvents = _editor as IEditEvents_Event;
            if (editEvents != null)
            {
                editEvents.OnChangeFeature -= FeatureChanged;
                editEvents.OnCreateFeature -= FeatureCreated;
                editEvents.OnDeleteFeature -= FeatureDeleted;
                editEvents.OnSelectionChanged -= SelectionChanged;
            }
            var editEvents2 = _editor as IEditEvents2_Event;
            if (editEvents2 != null)
                editEvents2.OnVertexMoved -= vertexModified;
        }

        #endregion Constructor

        #region Private Methods

        /// <summary>
        /// Clear the cache of modified centerline feature ids in the carto realignment calibration point updates method.
        /// </summary>
        public void ClearModifiedCenterlineInfos()
        {
            // Returns the shared update method to Unknown. The next carto realignment therefore
            // starts from that value, not from the one kept by earlier edits.
            _cpUpdateMethod = CartoRealignmentCalibrationPointUpdateMethod.Unknown;
        }

        /// <summary>
        /// Centerlines are processed in this method.
        /// </summary>
        /// <param name="obj">An IObject reference.</param>
        /// 
        private void FeatureChanged(IObject obj)
        {
            // Edits made while processing, such as writing a densified shape back, raise this
            // event again; the flag makes those nested calls return immediately.
            if (PauseListening)
                return;

            // Only features that belong to a feature class are handled. Plain rows and other
            // object classes are ignored.
            if (!(obj is IFeature) || !(obj.Class is IFeatureClass) || _rhExtension == null)
                return;

            // Set before the centerline work so that nested change events are ignored. The finally
            // block clears it even when handleCenterlineEdits rethrows.
            PauseListening = true;

            try
            {
                handleCenterlineEdits(obj);
            }
            finally
            {
                PauseListening = false;

                // For zero or one selected feature, the elevation check runs again on the next
                // edit. With several selected, the first result holds until the selection changes.
                if (_editor != null && _editor.SelectionCount <= 1)
                    _isElevationCheckComplete = false;
            }

            LrsFeatureLayer calLayer;
            // Reached only if handleCenterlineEdits did not throw. It runs after PauseListening is
            // cleared because IsCalibrationPointEdit returns false while paused. A match also sets
            // CalibrationPointManualEditsFlag.
            if (!IsCalibrationPointEdit(obj.Class as IFeatureClass, out calLayer) || calLayer == null)
                return;

            var calibrationPoint = createCPObjectFromRow(obj as IFeature, calLayer.Lrs);
            // Uses the dataset's browse name as the cache key and falls back to the configured
            // class name when that name is null or empty.
            string fcName = (calLayer.Lrs.CalibrationPointFeatureClass as IDataset).BrowseName;
            if (string.IsNullOrEmpty(fcName))
                fcName = calLayer.Lrs.CalibrationPointFCName;
            // maintain a local cache of changed cp features
            _extension.CalibrationPointEditListener.AddCalibrationPointToManualCPList(fcName, calibrationPoint);
        }

        /// <summary>
        /// The feature is deleted.
        /// </summary>
        /// <param name="obj">An IObject reference.</param>
        private void FeatureDeleted(IObject obj)
        {
            // The whole handler is wrapped, so any exception is logged here and never reaches the
            // editor.
            try
            {
                if (PauseListening)
                    return;
                if (!(obj is IFeature) || !(obj.Class is IFeatureClass) || _rhExtension == null)
                    return;

                var fClass = obj.Class as IFeatureClass;

                LrsFeatureLayer cpLayer;
                // A deleted calibration point is cached for the calibration point listener, and
                // the centerline delete checks are skipped.
                if (IsCalibrationPointEdit(obj.Class as IFeatureClass, out cpLayer) && cpLayer != null)
                {
                    var calibrationPoint = createCPObjectFromRow(obj as IFeature, cpLayer.Lrs);
                    string fcName = (cpLayer.Lrs.CalibrationPointFeatureClass as IDataset).BrowseName;
                    if (string.IsNullOrEmpty(fcName))
                        fcName = cpLayer.Lrs.CalibrationPointFCName;
                    // maintain a local cache of deleted cp features
                    _extension.CalibrationPointEditListener.AddCalibrationPointToDeletedList(fcName, calibrationPoint);
                    return;
                }

                // Only centerline layers take part. Here a layer matches by feature class
                // reference, whereas the other handlers compare workspace and dataset name.
                var lrsLayers = _rhExtension.MxDocumentEventsHandler.LrsLayers.Where(cel => cel.EntityType == LrsEntityType.Centerline).ToList();

                int findIndex =
                    lrsLayers.FindIndex(delegate(LrsFeatureLayer layer)
                                            {
                                                return layer.FeatureLayer != null &&
                                                       layer.FeatureLayer.FeatureClass == fClass;
                                            }
                    );
                if (findIndex < 0)
                    return;

                var rtLayer = lrsLayers[findIndex];
                if (rtLayer.Lrs == null)
                    return;

                //for multipart features we can not tell which part of the feature the row corresponds to.
                //so, fetch all routes associated to selected centerline features
                var associatedClRouteIds = new List<Guid>();
                // With a stored selection, every selected feature of the same class adds its
                // roadway id, including features that are not being deleted.
                if(_selectedFeatures != null)
                {
                    _selectedFeatures.Reset();
                    IFeature tempFeature;
                    while ((tempFeature = _selectedFeatures.Next()) != null)
                    {
                        if (tempFeature.Class == fClass)
                        {
                            var tempCenterline = createCenterlineObjectFromRow(tempFeature, rtLayer.Lrs);
                            if(tempCenterline.RoadwayId.HasValue)
                                associatedClRouteIds.Add(tempCenterline.RoadwayId.Value);
                        }
                    }
                }
                else
                {
                    var centerline = createCenterlineObjectFromRow(obj, rtLayer.Lrs);
                    if(centerline.RoadwayId.HasValue)
                        associatedClRouteIds.Add(centerline.RoadwayId.Value);
                }

                 // A centerline with no roadway id, or a selection without any, cannot have route
                 // conflicts, so the delete goes ahead.
                 if (associatedClRouteIds.IsEmpty())
                    return;

                // Ids are queried in batches of 500 to keep each IN list bounded. For example,
                // 1,201 ids give Ceiling(2.402) = 3 batches holding 500, 500 and 201 ids.
                int numOfTimes = (Math.Ceiling(associatedClRouteIds.Count/(double) 500)).ToInt();
                var associatedCLSeq = new List<CenterlineSequence>();
                using (var comReleaser = new ComReleaser())
                {
                    for (int i = 0; i < numOfTimes; i++)
                    {
                        // Batch i takes ids from position i*500 up to, but not including, position
                        // (i+1)*500.
                        var roadwayIdsList = associatedClRouteIds.Skip(i * 500).Take(500).ToList();
                        var queryFilter = new QueryFilterClass();
                        // Matches centerline sequences whose roadway id is one of this batch's
                        // ids.
                        queryFilter.WhereClause =   rtLayer.Lrs.FieldNames.Centerline.RoadwayId +
                                                    " in (" + roadwayIdsList.AsCommaSeparatedString(0, roadwayIdsList .Count, true, true) + ")";

                        var csRepository = new CenterlineSequenceRepository(rtLayer.Lrs, false);
                        var associatedCLSeqTemp = csRepository.GetMultipleAsList(queryFilter, false, null, 100);
                        // Sequences without a route id do not count as conflicts and are dropped
                        // before the results are merged.
                        associatedCLSeqTemp.RemoveAll(clSeq => clSeq.RouteId.IsNullOrWhiteSpace());
                        associatedCLSeq.AddRange(associatedCLSeqTemp);
                        roadwayIdsList.Clear();
                        // Each query filter is released when the using block ends, not after each
                        // batch.
                        comReleaser.ManageLifetime(queryFilter);
                    }
                }

                // If any route still references the centerline, the user sees the conflicts dialog
                // and the editor's current operation is aborted after the dialog closes.
                if (associatedCLSeq.Count > 0)
                {
                    var deleteCenterlineConflictsForm = new DeleteCenterlineConflictsForm(_application, rtLayer.Lrs,
                                                                               associatedCLSeq,
                                                                               Properties.Resources.CoreDelete);
                    deleteCenterlineConflictsForm.ShowDialog();
                    _editor.AbortOperation();
                }
            }
            catch(Exception ex)
            {
                Logger.ErrorException("Exception in Centerline onDelete event handler", ex);
            }
        }

        /// <summary>
        /// Handles a newly created feature.
        /// </summary>
        /// <param name="obj">The IObject that was just created</param>
        void FeatureCreated(IObject obj)
        {
            // Exceptions are logged and swallowed, so creation errors never propagate to the
            // editor.
            try
            {
                if (PauseListening)
                    return;
                if (!(obj is IFeature) || !(obj.Class is IFeatureClass) || _rhExtension == null)
                    return;

                LrsFeatureLayer cpLayer;
                // A new calibration point goes into the same manual list as a changed one, and no
                // centerline handling follows.
                if (IsCalibrationPointEdit(obj.Class as IFeatureClass, out cpLayer) && cpLayer != null)
                {
                    var calibrationPoint = createCPObjectFromRow(obj as IFeature, cpLayer.Lrs);
                    string fcName = (cpLayer.Lrs.CalibrationPointFeatureClass as IDataset).BrowseName;
                    if (string.IsNullOrEmpty(fcName))
                        fcName = cpLayer.Lrs.CalibrationPointFCName;
                    // maintain a local cache of created cp features
                    _extension.CalibrationPointEditListener.AddCalibrationPointToManualCPList(fcName, calibrationPoint);
                    return;
                }

                // Any other feature goes to creation handling, which returns unless the feature's
                // class matches a centerline LRS layer.
                HandleCenterlineCreation(obj);
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Exception in Centerline onDelete event handler", ex);
            }
        }

        /// <summary>
        /// Keep track of the selected features to check for lock and elevation on vertex modified
        /// Lock and elevation checks occur on shape change, so this is here to handle multiple editing
        /// </summary>
        private void SelectionChanged()
        {
            // Stores the new edit selection. Clearing all four flags makes the lock and elevation
            // checks run again for these features on the next vertex move or shape change.
            _selectedFeatures = _editor.EditSelection;
            _isLockCheckComplete = false;
            _locksAcquired = false;
            _isElevationCheckComplete = false;
            _elevationsAvailable = false;
        }

        /// <summary>
        /// Runs the lock and elevation checks during a vertex drag, ahead of the shape change
        /// event. The outcome is kept in the four flags that handleCenterlineEdits reads later.
        /// </summary>
        private void vertexModified(IPoint point)
        {
            // Once both checks have run for the current selection, further vertex moves do
            // nothing.
            if (_isLockCheckComplete && _isElevationCheckComplete)
                return;

            try
            {
                if (_selectedFeatures != null)
                {
                    _selectedFeatures.Reset();
                    IFeature tempFeature;
                    // Only the first selected feature is used to find the layer. The lock check
                    // itself then walks every selected feature of that class.
                    if ((tempFeature = _selectedFeatures.Next()) != null)
                    {
                        var fClass = tempFeature.Class as IFeatureClass;

                        LrsFeatureLayer rtLayer = _rhExtension.MxDocumentEventsHandler.LrsLayers.Where(cel => cel.EntityType == LrsEntityType.Centerline).ToList().Find(delegate(LrsFeatureLayer layer)
                        {
                            // A layer matches when it shares the feature's workspace and its
                            // dataset name is equal, ignoring case.
                            return layer.FeatureLayer != null && (layer.FeatureLayer.FeatureClass as IDataset).Workspace == (fClass as IDataset).Workspace && string.Equals((layer.FeatureLayer.FeatureClass as IDataset).Name, (fClass as IDataset).Name, StringComparison.CurrentCultureIgnoreCase);
                        });
                        // A feature outside any centerline LRS layer needs no checks. Marking both
                        // as done and passed keeps later edits from being blocked.
                        if(rtLayer == null || rtLayer.Lrs == null)
                        {
                            _isLockCheckComplete = true;
                            _locksAcquired = true;

                            _isElevationCheckComplete = true;
                            _elevationsAvailable = true;
                        }
                        else
                        {
                            bool lockCheckWasComplete = _isLockCheckComplete;
                            performRouteLockCheck(rtLayer.Lrs, tempFeature);
                            // This is set only after performRouteLockCheck returns, and only when
                            // that call ran the check. That method throws when locks cannot be
                            // acquired, and the catch below records the failure.
                            if (!lockCheckWasComplete)
                                _locksAcquired = true;
                            // Throws when elevations are required but unavailable, or when the
                            // user declines to continue. In that case the next line is skipped.
                            Perform3dAnalystChecks(rtLayer.Lrs, tempFeature);
                            _elevationsAvailable = true;
                        }
                    }
                } 
            }
            catch (Exception ex)
            {
                // Any failure marks both checks as done and failed. handleCenterlineEdits then
                // rejects every change to this selection until the selection changes.
                _locksAcquired = false;
                _isLockCheckComplete = true;
                _elevationsAvailable = false;
                _isElevationCheckComplete = true;

                Exception exc = ex;
                Logger.ErrorException(exc.Message, exc);
                // The operation is aborted before the exception is rethrown to the editor event
                // source.
                _editor.AbortOperation();
                throw;
            }
        }

        /// <summary>
        /// Processes a changed feature. It rejects the change if an earlier check failed, returns
        /// unless the feature is in a centerline LRS layer and its shape changed, and stops on an
        /// LRS that needs an upgrade. It then densifies curves, checks locks and elevations, writes
        /// Z values and applies carto realignment, logging each resulting route edit. Errors abort
        /// the operation and are rethrown; the view is refreshed in all cases.
        /// </summary>
        private void handleCenterlineEdits(IObject obj)
        {
            try
            {
                // A failed lock check from vertexModified or an earlier change blocks this edit
                // without querying again.
                if (_isLockCheckComplete && !_locksAcquired)
                    throw new Exception(Resources.CannotAcquireRouteLocks);

                if (_isElevationCheckComplete && !_elevationsAvailable)
                    throw new Exception(Resources.CannotAccessElevationDataset);

                var fClass = obj.Class as IFeatureClass;

                var rtLayer = _rhExtension.MxDocumentEventsHandler.LrsLayers.Where(cel => cel.EntityType == LrsEntityType.Centerline).ToList().Find(delegate(LrsFeatureLayer layer)
                    {
                        return layer.FeatureLayer != null && (layer.FeatureLayer.FeatureClass as IDataset).Workspace == (fClass as IDataset).Workspace && string.Equals((layer.FeatureLayer.FeatureClass as IDataset).Name, (fClass as IDataset).Name, StringComparison.CurrentCultureIgnoreCase);
                    });
                if (rtLayer == null || rtLayer.Lrs == null)
                    return;

                // Edits on an LRS that still needs an upgrade are refused before any data changes.
                if (rtLayer.Lrs.IsLrsUpgradeRequired())
                    throw new Exception(AdvancedLRS.Core.Properties.Resources.LRSUpgradeNeed);

                var fChanges = obj as IFeatureChanges;
                var feature  = obj as IFeature;

                // Attribute-only edits need no realignment, so the method returns unless the shape
                // changed.
                if (fChanges == null || !fChanges.ShapeChanged || feature == null) return;

                // The shape before the edit is the baseline that carto realignment compares with
                // the new centerline shape.
                IGeometry originalShape = fChanges.OriginalShape;
                //densify the original shape to preserve the shape of the centerline as it would be if captured with updates
                //densify only curve segments
                originalShape.DensifyCurveSegments(true);

                //check if featureShape is segmented, apparently densification is only supported for straight segment 
                if (feature.Shape.HasNonLinearSegments())
                {
                    // The copy is densified and written back, so the stored shape has no curve
                    // segments when Z values and realignment are computed.
                    IGeometry tempGeom = feature.ShapeCopy;
                    tempGeom.DensifyCurveSegments(false);
                    feature.Shape = tempGeom;
                }

                // Built after densification, so the centerline's Shape is a copy of the densified
                // geometry.
                var centerline = createCenterlineObjectFromRow(obj, rtLayer.Lrs);
                // Projects the source geometry to the output spatial reference
                if (originalShape != null)
                    originalShape.Project(centerline.Shape.SpatialReference);
                // Only centerlines with a roadway id can carry routes. The check returns at once
                // if it already ran for this selection.
                if (centerline.RoadwayId.HasValue)
                    performRouteLockCheck(rtLayer.Lrs, obj as IFeature);
                // IRelationalOperator.Equals tests spatial equality, so a new shape covering the
                // same points as the original skips the elevation checks and Z update.
                if (feature.Shape != null
                    && fChanges.OriginalShape != null
                    && !(feature.Shape as IRelationalOperator).Equals(fChanges.OriginalShape))
                {
                    Perform3dAnalystChecks(rtLayer.Lrs, obj as IFeature);
                    // Passing the centerline object lets UpdateZs copy the Z-enabled shape onto it
                    // as well. fChanges as IFeature is the same object as feature.
                    UpdateZs(rtLayer.Lrs, fChanges as IFeature, centerline);
                }

                // Without a roadway id there are no routes to realign, so the method stops after
                // the geometry work.
                if (!centerline.RoadwayId.HasValue)
                    return;

                var cartoRealignmentImpl = new CartographicRealignmentImpl(_application, rtLayer.Lrs, _rhExtension, _extension);
                
                //perform routeEdits due to carto realignment
                List<CartoRealignRouteInfo> cartoRealignInfos;
                List<KeyValuePair<CalibrateRouteInfo, DateTime?>> calibrationInfo;

                // Returns route realignment infos and calibration infos. Each calibration info is
                // paired with a nullable date that is passed to the edit log.
                cartoRealignmentImpl.ApplyCartoRealignment(centerline, originalShape, ref _cpUpdateMethod, out cartoRealignInfos, out calibrationInfo);

                // One id shared by every log entry from this edit ties them to a single edit
                // event.
                var editEventGuid = Guid.NewGuid();

                // Add carto realignment operations to the log file
                if(!cartoRealignInfos.IsEmpty())
                {
                    foreach (var cartoRealignInfo in cartoRealignInfos)
                    {
                        // Each realigned route is added to the extension's edit operations and
                        // written to the edit log as a carto realign activity.
                        _extension.EditOperations.Add(cartoRealignInfo);
                        RouteEditActivityInfoWriter.AddToTheEditLog(_extension,
                                                                    rtLayer.Lrs,
                                                                    cartoRealignInfo,
                                                                    ActivityTypes.CartoRealignRoute,
                                                                    editEventGuid);
                    }
                }

                if (!calibrationInfo.IsEmpty())
                {
                    foreach (var calRouteInfoWithDate in calibrationInfo)
                    {
                        // Calibrations produced here are flagged as coming from carto realignment
                        // before they are recorded.
                        calRouteInfoWithDate.Key.IsCartoRealignRoute = true;
                        _extension.EditOperations.Add(calRouteInfoWithDate.Key);
                        RouteEditActivityInfoWriter.AddToTheEditLog(_extension,
                            rtLayer.Lrs,
                            calRouteInfoWithDate.Key,
                            editEventGuid,
                            calRouteInfoWithDate.Value);
                    }
                }
            }
            catch (Exception ex)
            {
                // After logging, the operation is aborted and the exception rethrown.
                // FeatureChanged therefore skips its calibration point step.
                Logger.ErrorException(ex.Message, ex);
                _editor.AbortOperation();
                throw;
            }
            finally
            {
                (_application.Document as IMxDocument).ActiveView.PartialRefresh(esriViewDrawPhase.esriViewGeography | esriViewDrawPhase.esriViewGraphics, null, (_application.Document as IMxDocument).ActiveView.Extent);
            }
        }

        /// <summary>
        /// Handles a new feature in a centerline LRS layer. It densifies curves, runs the elevation
        /// check and writes Z values onto the feature. It does no lock check or realignment, and
        /// its errors abort the operation without being rethrown.
        /// </summary>
        private void HandleCenterlineCreation(IObject obj)
        {
            try
            {
                var fClass = obj.Class as IFeatureClass;

                var rtLayer = _rhExtension.MxDocumentEventsHandler.LrsLayers.Where(cel => cel.EntityType == LrsEntityType.Centerline).ToList().Find(delegate(LrsFeatureLayer layer)
                {
                    return layer.FeatureLayer != null && (layer.FeatureLayer.FeatureClass as IDataset).Workspace == (fClass as IDataset).Workspace && string.Equals((layer.FeatureLayer.FeatureClass as IDataset).Name, (fClass as IDataset).Name, StringComparison.CurrentCultureIgnoreCase);
                });

                if (rtLayer == null || rtLayer.Lrs == null)
                    return;

                //check if featureShape is segmented, apparently densification is only supported for straight segment 
                if (obj is IFeature && (obj as IFeature).Shape.HasNonLinearSegments())
                {
                    // Densified the same way as a changed shape, so new centerlines are stored
                    // without curve segments.
                    IGeometry tempGeom = (obj as IFeature).ShapeCopy;
                    tempGeom.DensifyCurveSegments(false);
                    (obj as IFeature).Shape = tempGeom;
                }

                // The shared check flags apply here too. If the check already ran for the current
                // selection, the call returns without checking again.
                Perform3dAnalystChecks(rtLayer.Lrs, obj as IFeature);
                // No Centerline object is passed, so only the feature's shape receives the Z
                // values.
                UpdateZs(rtLayer.Lrs, obj as IFeature, null);
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
                _editor.AbortOperation();
            }
        }

        /// <summary>
        /// Writes elevation Z values onto the feature shape when the LRS uses an elevation dataset.
        /// It first interpolates all vertices from the surface. If that yields nothing, it copies
        /// the shape and asks for each vertex's elevation on its own. Vertices whose elevation is
        /// NaN or infinite keep their existing Z.
        /// </summary>
        private void UpdateZs(Lrs lrs, IFeature centerlineFeature, Centerline centerline = null)
        {
            // Returns without changes when elevations are not used or the shape is null or empty.
            if (!lrs.UseElevationDataset ||
                centerlineFeature.Shape.IsNullOrEmpty())
                return;

            IGeometry zesFeatureShape;
            lrs.ElevationSurface.InterpolateShapeVertices(centerlineFeature.Shape, out zesFeatureShape);
            if (zesFeatureShape.IsNullOrEmpty())
            {
                zesFeatureShape = centerlineFeature.ShapeCopy;
                var points = zesFeatureShape as IPointCollection;
                if (points != null)
                {
                    // For example, with three vertices where only the middle one gets a NaN
                    // elevation, the first and last receive new Z values and the middle one keeps
                    // its old Z.
                    for (int i = 0; i < points.PointCount; i++)
                    {
                        var p = points.Point[i];
                        double z = lrs.ElevationSurface.GetElevation(points.Point[i]);
                        if (!z.IsNaNOrInfinity())
                        {
                            p.Z = z;
                            points.UpdatePoint(i, p);
                        }
                    }
                }
            }
            // The spatial reference is copied only when the result has none, so an existing
            // reference is kept.
            if (zesFeatureShape.SpatialReference == null)
                zesFeatureShape.SpatialReference = centerlineFeature.Shape.SpatialReference;
            centerlineFeature.Shape = zesFeatureShape;
            if (centerline != null)
                centerline.Shape = zesFeatureShape.Clone();
        }

        /// <summary>
        /// Checks once per selection that elevations can be written. It confirms that 3D Analyst is
        /// enabled and licensed, that the elevation surface can be opened, and that interpolation
        /// gives a result for the edited feature and the other selected features. Each failure
        /// shows a message and throws, except that the user may choose to go on when a shape gets
        /// no interpolation result.
        /// </summary>
        private void Perform3dAnalystChecks(Lrs lrs, IFeature obj)
        {
            if (_isElevationCheckComplete)
                return;

            // Marked done before the checks, so an exception thrown below still leaves the check
            // recorded as complete.
            _isElevationCheckComplete = true;

            // When the LRS does not use an elevation dataset there is nothing to verify, and the
            // check passes.
            if (!lrs.UseElevationDataset)
            {
                _elevationsAvailable = true;
                return;
            }

            // Uses the product read in the constructor, which is zero when no product was
            // initialized.
            esriLicenseStatus status = _aoInit.IsExtensionCodeAvailable(_initializedProduct, esriLicenseExtensionCode.esriLicenseExtensionCode3DAnalyst);
            // Both conditions must hold: the extension is enabled in the application, and the
            // licence is available or already initialized.
            if (!(_application.Is3DAnalystExtensionEnabled() &&
                 (status == esriLicenseStatus.esriLicenseAvailable ||
                  status == esriLicenseStatus.esriLicenseAlreadyInitialized)))
            {
                MessageBox.Show(new Win32WindowWrapper(Process.GetCurrentProcess().MainWindowHandle),
                                       Resources.ThreeDAnalystExtensionUnavailable, AdvancedLRS.UI.Properties.Resources.Info,
                                       MessageBoxButtons.OK, MessageBoxIcon.Information);
                Logger.Info("3D Analyst extension is not turned on");
                throw new Exception(Resources.AnalystExtensionNotTurnedOn);
            }

            // An exception while opening the surface is treated the same as a null surface.
            ISurface surface = null;
            try
            {
                surface = lrs.ElevationSurface;
            }
            catch (Exception)
            {
            }
            if (surface == null)
            {
                string sElevationFilePath = "";
                // The workspace path appears in the message only when the raster name is a dataset
                // name that has a workspace.
                if (lrs.ElevationRasterName is IDatasetName && (lrs.ElevationRasterName as IDatasetName).WorkspaceName != null)
                {
                    sElevationFilePath = (lrs.ElevationRasterName as IDatasetName).WorkspaceName.PathName;
                    // The path is wrapped in new lines so it stands on its own line in the
                    // message.
                    sElevationFilePath = Environment.NewLine + sElevationFilePath + Environment.NewLine;
                }
                MessageBox.Show(new Win32WindowWrapper(Process.GetCurrentProcess().MainWindowHandle),
                                               String.Format(Properties.Resources.ElevationRasterUnaccessable, sElevationFilePath), AdvancedLRS.UI.Properties.Resources.Info,
                                               MessageBoxButtons.OK, MessageBoxIcon.Information);
                Logger.Info("DEM is unaccessable");
                throw new Exception(Properties.Resources.CannotAccessElevationDataset);
            }

            bool geometryFound = true;
            IGeometry zesFeatureShape;
            // An empty interpolation result for the edited shape counts as the surface not
            // containing the geometry.
            lrs.ElevationSurface.InterpolateShapeVertices(obj.Shape, out zesFeatureShape);
            if (zesFeatureShape.IsNullOrEmpty())
                geometryFound = false;

            // Other selected features of the same class are checked as well. Null or empty shapes
            // and the edited feature itself are skipped, and the first empty result stops the
            // loop.
            if (geometryFound && _selectedFeatures != null)
            {
                _selectedFeatures.Reset();
                IFeature tempFeature;
                while ((tempFeature = _selectedFeatures.Next()) != null)
                {
                    if (tempFeature.Class != obj.Class ||
                        tempFeature.Shape.IsNullOrEmpty() ||
                        tempFeature.OID == obj.OID) continue;
                    lrs.ElevationSurface.InterpolateShapeVertices(tempFeature.Shape, out zesFeatureShape);
                    if (zesFeatureShape.IsNullOrEmpty())
                    {
                        geometryFound = false;
                        break;
                    }
                }
            }

            if (!geometryFound)
            {
                Logger.Info("DEM does not contain geometry");
                // Answering Yes continues without full elevation coverage. Answering No throws, so
                // the edit is aborted.
                if (MessageBox.Show(new Win32WindowWrapper(Process.GetCurrentProcess().MainWindowHandle),
                                    Resources.ElevationRasterDoesNotContainGeometry, AdvancedLRS.UI.Properties.Resources.Question,
                                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) ==
                    DialogResult.No)
                    throw new Exception(Resources.DEMNotContainGeometry);
            }
            // Reached when every shape interpolated, or when the user chose to continue.
            _elevationsAvailable = true;
        }

        /// <summary>
        /// Acquires locks, once per selection, on the routes that use the edited centerlines. It
        /// collects roadway ids from the selection or the single feature, then finds their
        /// centerline sequences and groups route ids by network. It throws when LockChecker cannot
        /// acquire the locks. With no roadway ids or no networks, the check passes without locking.
        /// </summary>
        private void performRouteLockCheck(Lrs lrs, IFeature obj)
        {
            if (_isLockCheckComplete)
                return;

            // Marked done first, so an exception from the query or the lock attempt still records
            // the check as complete. Callers turn that exception into a failed lock state.
            _isLockCheckComplete = true;

            var associatedClRouteIds = new List<Guid>();
            // With a selection, the roadway ids of all selected features in the same class are
            // gathered, so the whole selection is locked at once.
            if (_selectedFeatures != null)
            {
                _selectedFeatures.Reset();
                IFeature tempFeature;
                while ((tempFeature = _selectedFeatures.Next()) != null)
                {
                    if (tempFeature.Class == obj.Class)
                    {
                        var tempCenterline = createCenterlineObjectFromRow(tempFeature, lrs);
                        if (tempCenterline.RoadwayId.HasValue)
                            associatedClRouteIds.Add(tempCenterline.RoadwayId.Value);
                    }
                }

            }
            else
            {
                var centerline = createCenterlineObjectFromRow(obj, lrs);
                if (centerline.RoadwayId.HasValue)
                    associatedClRouteIds.Add(centerline.RoadwayId.Value);
            }

            if (associatedClRouteIds.IsEmpty())
            {
                _locksAcquired = true;
                return;
            }

            var queryFilter = new QueryFilterClass();
            // Unlike the delete path, all roadway ids go into one IN list without batching.
            queryFilter.WhereClause = lrs.FieldNames.CenterlineSequence.RoadwayId + " in (" +
                                      associatedClRouteIds.AsCommaSeparatedString(true, true) + ")";
            var csRepository = new CenterlineSequenceRepository(lrs, false);
            var associatedCLSeq = csRepository.GetMultipleAsList(queryFilter, false, null, 100);

            // The filter is released as soon as the query has returned.
            Marshal.ReleaseComObject(queryFilter);

            // Sequences without a network id are ignored, and duplicate networks are removed.
            var networkIds = associatedCLSeq.Where(clSeq => clSeq.NetworkId.HasValue).Select(clSeq => clSeq.NetworkId.Value).Distinct().ToList();
            if (networkIds.IsEmpty())
            {
                _locksAcquired = true;
                return;
            }

            var associatedrouteByNetworkIDs = new Hashtable();
            // The set removes duplicate network and route pairs that come from several sequences.
            var routesToLock = new HashSet<RouteIdentity>(); //hold non-null networkId routes
            foreach (var networkId in networkIds)
            {
                // Networks that the LRS does not define are skipped, so their routes are never
                // locked.
                if (lrs.Networks.FindIndex(n => n.NetworkId == networkId) < 0)
                    continue;

                var routesAssociatedToCenterline = associatedCLSeq.Where(p => p.NetworkId == networkId).Select(p => p.RouteId).Distinct().ToList();
                routesAssociatedToCenterline.ForEach(routeId => routesToLock.Add(new RouteIdentity(networkId, routeId)));
                if (!routesAssociatedToCenterline.IsEmpty())
                    associatedrouteByNetworkIDs.Add(networkId, routesAssociatedToCenterline);
            }

            var parentWindow = new Win32WindowWrapper(Process.GetCurrentProcess().MainWindowHandle);
            var text = Resources.RoutesAssociatedToEditedCenterlineLockedByOther;

            // A false result means the routes could not be locked. The exception marks the lock
            // check as failed for the rest of this selection.
            if (!LockChecker.AcquireRouteLocks(parentWindow, lrs, routesToLock, text))
                throw new Exception(Resources.CannotAcquireRouteLocks);

            _locksAcquired = true;
        }

        /// <summary>
        /// Finds the calibration point LRS layer whose workspace and case-insensitive dataset name
        /// match the feature class. A match sets CalibrationPointManualEditsFlag, which nothing
        /// here resets. While PauseListening is set it always returns false with a null layer.
        /// </summary>
        private bool IsCalibrationPointEdit(IFeatureClass featureClass, out LrsFeatureLayer cpLayer)
        {
            cpLayer = null;
            if (PauseListening)
                return false;

            var calLayer =
                _rhExtension.MxDocumentEventsHandler.LrsLayers.Where(
                    cel => cel.EntityType == LrsEntityType.CalibrationPoint).ToList();
            int findCalLayerIndex =
                calLayer.FindIndex(delegate(LrsFeatureLayer layer)
                                   {
                                       if (layer.FeatureLayer == null) return false;
                                       var iDataset = layer.FeatureLayer.FeatureClass as IDataset;
                                       return iDataset != null && iDataset.Workspace == (featureClass as IDataset).Workspace
                                               && string.Equals(iDataset.Name, (featureClass as IDataset).Name, StringComparison.CurrentCultureIgnoreCase);
                                   });
            if (findCalLayerIndex >= 0)
            {
                CalibrationPointManualEditsFlag = true;
                cpLayer = calLayer[findCalLayerIndex];
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds a Centerline from a row, which must be a feature. The roadway id field index
        /// comes from the LRS centerline class, so the row must share that class's field layout. If
        /// that field is missing, RoadwayId is not set.
        /// </summary>
        private Centerline createCenterlineObjectFromRow(IRow row, Lrs lrs)
        {
            var feature = row as IFeature;
            var centerline = new Centerline();
            centerline.ObjectId = feature.OID;
            // ShapeCopy is used, so later changes to the centerline's Shape leave the feature's
            // geometry untouched.
            centerline.Shape = feature.ShapeCopy;

            int routeIdIndex = lrs.CenterlineFeatureClass.Fields.FindField(lrs.FieldNames.Centerline.RoadwayId);
            if (routeIdIndex > -1)
                centerline.RoadwayId = feature.get_Value(routeIdIndex).ToNullableGuid();
            return centerline;
        }

        /// <summary>
        /// Builds a CalibrationPoint from a feature row. Each field index comes from the LRS
        /// calibration point class, and any field that is not found leaves its property unset.
        /// </summary>
        private CalibrationPoint createCPObjectFromRow(IRow row, Lrs lrs)
        {
            var feature = row as IFeature;
            var calibrationPoint = new CalibrationPoint();
            calibrationPoint.ObjectId = feature.OID;
            calibrationPoint.Shape = feature.ShapeCopy;

            int networkIdIndex = lrs.CalibrationPointFeatureClass.Fields.FindField(lrs.FieldNames.CalibrationPoint.NetworkId);
            int routeIdIndex = lrs.CalibrationPointFeatureClass.Fields.FindField(lrs.FieldNames.CalibrationPoint.RouteId);
            int measureIndex = lrs.CalibrationPointFeatureClass.Fields.FindField(lrs.FieldNames.CalibrationPoint.Measure);
            int fromDateIndex = lrs.CalibrationPointFeatureClass.Fields.FindField(lrs.FieldNames.CalibrationPoint.FromDate);
            int toDateIndex = lrs.CalibrationPointFeatureClass.Fields.FindField(lrs.FieldNames.CalibrationPoint.ToDate);

            if (networkIdIndex > -1)
                calibrationPoint.NetworkId = feature.get_Value(networkIdIndex).ToNullableInt();
            if (routeIdIndex > -1)
                calibrationPoint.RouteId = feature.get_Value(routeIdIndex).ToNullableString();
            if (measureIndex > -1)
                calibrationPoint.LRMMeasure = feature.get_Value(measureIndex).ToNullableDouble();
            if (fromDateIndex > -1)
                calibrationPoint.FromDate = feature.get_Value(fromDateIndex).ToNullableDateTime();
            if (toDateIndex > -1)
                calibrationPoint.ToDate = feature.get_Value(toDateIndex).ToNullableDateTime();

            return calibrationPoint;
        }

            #endregion Private Methods

        /// <summary>
        /// One logger shared by all instances, used for handler errors and check results.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    }
}
