using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI;
using ESRI.Solutions.AdvancedLRS.UI.Extension;
using ESRI.Solutions.RoadsAndHighways.Core;
using ESRI.Solutions.RoadsAndHighways.Core.Editors;
using ESRI.Solutions.RoadsAndHighways.UI.Extension;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.UI.Forms;
using ESRI.Solutions.RoadsAndHighways.UI.Listeners;
using ESRI.Solutions.RoadsAndHighways.UI.Properties;
using ESRI.Solutions.RoadsAndHighways.UI.Utils;
using LocRef = ESRI.Solutions.LocationReferencing.Core;

namespace ESRI.Solutions.RoadsAndHighways.UI.HelperClasses
{
    /// <summary>
    /// EditCalibrationPointImpl provides some common services for CalibrationPoint Creation in the Roads And Highways Toolbar.
    /// </summary>
    public class EditCalibrationPointImpl : EditFeatureImpl
    {
        /// <summary>
        /// Keeps the ArcMap application in the base class field so that inherited helpers can reach
        /// the document and the editor without it being passed in again.
        /// </summary>
        public EditCalibrationPointImpl(IApplication app)
        {
            _app = app;
        }

        #region public methods

        /// <summary>
        /// Gets feature layer of CalibrationPoints (returns only one, even if there are more than one PointEventFeatureClass).<br/>
        /// Use <paramref name="ext"/> to determine which PointEventLayer/LRS to return.<br/>
        /// Only return the visible LRS CalibrationPoint feature layer.
        /// </summary>
        /// <param name="ext">ArcMap extension</param>
        /// <returns></returns>
        public static IFeatureLayer GetCalibrationPointFeatureLayer(IHighwaysToolsShared ext, IApplication app)
        {
            // Any failure while reading layer or dataset properties is logged and treated as "no
            // layer found", so callers only ever have to check for null.
            try
            {
                RoadsAndHighwaysExtension rahExt = app.GetRoadsAndHighwaysExtension();
                // The extension may be absent, which the null-conditional turns into a null list,
                // handled the same as an empty one.
                List<LrsFeatureLayer> lrsLayers = rahExt?.MxDocumentEventsHandler.LrsLayers;
                if (lrsLayers == null || lrsLayers.Count == 0)
                    return null;

                // A layer is returned only when all five tests pass: calibration point type,
                // visible, same workspace, same LRS id, and a dataset name that matches without
                // regard to case. The first match wins, so if two visible layers qualify, the one
                // listed earlier is used.
                foreach (LrsFeatureLayer lrsLayer in lrsLayers)
                    if (lrsLayer.EntityType == LrsEntityType.CalibrationPoint &&
                        lrsLayer.FeatureLayer.Visible &&
                        (lrsLayer.FeatureLayer.FeatureClass as ESRI.ArcGIS.Geodatabase.IDataset).Workspace == ext.Lrs.FeatureWorkspace &&
                        lrsLayer.Lrs.LrsId == ext.Lrs.LrsId &&
                        string.Equals((lrsLayer.FeatureLayer.FeatureClass as ESRI.ArcGIS.Geodatabase.IDataset).Name, (ext.Lrs.CalibrationPointFeatureClass as ESRI.ArcGIS.Geodatabase.IDataset).Name, StringComparison.InvariantCultureIgnoreCase))
                         return lrsLayer.FeatureLayer;
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
                return null;
            }

            return null;
        }

        /// <summary>
        /// Select a route in the mxdocument map using the supplied mxdocument map point and network. <br/>
        /// If more then one route is underneath the search point, then the user is provided with a list of 
        /// available centerlines to select from.
        /// </summary>
        /// <param name="app">ArcMap application</param>
        /// <param name="network">Network to search from</param>
        /// <param name="featureLayer">FeatureLayer to select route from</param>
        /// <param name="X">Mxdocument map point X-coordinate</param>
        /// <param name="Y">Mxdocument map point Y-coordinate</param>
        /// <param name="mxdSearchTolerance">Map tolerance (in map units) to use for route search</param>
        /// <param name="networkRouteRepository">Route repository for fetching route details</param>
        /// <param name="selectedFeature"></param>
        /// <param name="selectedPoint"></param>
        public void SelectRoute(IApplication app, Network network, IFeatureLayer featureLayer, int X, int Y, double mxdSearchTolerance,
            NetworkRouteRepository networkRouteRepository,
            out ESRI.ArcGIS.Geodatabase.IFeature selectedFeature, out IPoint selectedPoint)
        {
            // The out values are reset first, so an early return or a caught exception leaves the
            // caller holding nulls rather than stale values.
            selectedFeature = null;
            selectedPoint = null;

            try
            {
                IEnvelope selectionEnv;
                TransformCoordinates(app, X, Y, mxdSearchTolerance, out selectedPoint, out selectionEnv);
                // A null point means there was no map document, no focus map, or an empty full
                // extent, so nothing can be searched.
                if (selectedPoint == null)
                    return;

                List<ESRI.ArcGIS.Geodatabase.IFeature> inputFeatures = UtilsSelection.SelectMutipleFromFeatLayers(
                    new List<IFeatureLayer> { featureLayer }, selectionEnv);

                // With exactly one hit the route is taken directly. Zero hits leave
                // selectedFeature null. More than one hit opens the chooser dialog.
                if (inputFeatures.Count == 1)
                    selectedFeature = inputFeatures[0];
                else if (inputFeatures.Count > 1)
                {
                    SelectCenterlineForm selectCenterlineForm = new SelectCenterlineForm(this, app,
                        SelectCenterlineHelper.GetRouteCandidates(network, inputFeatures, networkRouteRepository),
                        SelectCenterlineForm.SelectedFeatureType.Route);

                    // If the user cancels the dialog, or picks an OID that is not in the hit list,
                    // selectedFeature stays null.
                    if (selectCenterlineForm.ShowDialog(new Win32WindowWrapper((IntPtr)app.hWnd)) == DialogResult.OK)
                    {
                        int? selectedOID = selectCenterlineForm.SelectedOID.Value;
                        if (selectedOID.HasValue)
                            selectedFeature = inputFeatures.Find((f) => f.OID == selectedOID.Value);
                    }
                }

                // The point is projected into the route's spatial reference so that a later
                // measure lookup along that route shape works in the same coordinates.
                if (selectedFeature != null && selectedFeature.Shape != null)
                    selectedPoint.Project(selectedFeature.Shape.SpatialReference);
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Select a CalibrationPoint (and the route which the CalibrationPoint relates to) in the mxdocument map using the
        /// supplied mxdocument map point, the LRS, optionally using the NetworkId, and a CalibrationPoint feature layer.<br/> 
        /// If more then one CalibrationPoint is underneath the search point, then the user is provided with a list of CalibrationPoints, with 
        /// the associated centerlines to select from.
        /// </summary>
        /// <param name="app">ArcMap application</param>
        /// <param name="lrs">LRS object used to lookup the Network and calibration point FieldNames</param>
        /// <param name="networkId">Optional networkId to restrict the CalibrationPoint search</param>
        /// <param name="cpFeatureLayer">FeatureLayer to select calibration point from</param>
        /// <param name="X">Mxdocument map point X-coordinate</param>
        /// <param name="Y">Mxdocument map point Y-coordinate</param>
        /// <param name="mxdSearchTolerance">Map tolerance (in map units) to use for search</param>
        /// <param name="cpr">CalibrationPoint repository for database search and updates</param>
        /// <param name="network">Associated Network for the selectedCp</param>
        /// <param name="selectedCpFeature">Selected CalibrationPoint feature</param>
        /// <param name="selectedCp">The CalibrationPoint object which corresponds to the selectedCpFeature</param>
        /// <param name="selectedRoute">The route which corresponds to the selectedCp</param>
        /// <param name="measure">Measure string which corresponds to the selectedCp and the associated routes</param>
        public void SelectRoute(IApplication app, Lrs lrs, int? networkId, IFeatureLayer cpFeatureLayer, int X, int Y, double mxdSearchTolerance,
        CalibrationPointRepository cpr,
        out Network network, out ESRI.ArcGIS.Geodatabase.IFeature selectedCpFeature, out CalibrationPoint selectedCp, out NetworkRoute selectedRoute, out string measure)
        {
            // Every out value starts as null or empty, so an early return or a swallowed exception
            // still leaves the caller with defined outputs.
            network = null;
            selectedCpFeature = null;
            selectedCp = null;
            selectedRoute = null;
            measure = string.Empty;

            try
            {
                IEnvelope selectionEnv;
                IPoint selectedPoint;
                TransformCoordinates(app, X, Y, mxdSearchTolerance, out selectedPoint, out selectionEnv);
                if (selectedPoint == null)
                    return;

                List<ESRI.ArcGIS.Geodatabase.IFeature> inputFeatures = UtilsSelection.SelectMutipleFromFeatLayers(
                    new List<IFeatureLayer> { cpFeatureLayer }, selectionEnv);

                // The network filter applies only when a networkId is given and the layer actually
                // has the network id field. Otherwise every point under the click is kept. Rows
                // whose field is null never match a non-null networkId.
                if (networkId != null)
                {
                    int fieldIndex = cpFeatureLayer.FeatureClass.FindField(lrs.FieldNames.CalibrationPoint.NetworkId);
                    if (fieldIndex > -1)
                        inputFeatures = inputFeatures.Where((f) => f.Value[fieldIndex].ToNullableInt() == networkId).ToList();
                }

                // After filtering, zero hits mean no selection, one hit is taken directly, and
                // several hits go to the user through the dialog.
                if (inputFeatures.Count == 1)
                    selectedCpFeature = inputFeatures[0];
                else if (inputFeatures.Count > 1)
                {
                    SelectCenterlineForm selectCenterlineForm = new SelectCenterlineForm(this, app,
                        SelectCenterlineHelper.GetRouteCandidates(inputFeatures, cpr),
                        SelectCenterlineForm.SelectedFeatureType.CalibrationPoint);

                    if (selectCenterlineForm.ShowDialog(new Win32WindowWrapper((IntPtr)app.hWnd)) == DialogResult.OK)
                    {
                        int? selectedOID = selectCenterlineForm.SelectedOID.Value;
                        if (selectedOID.HasValue)
                            selectedCpFeature = inputFeatures.Find((f) => f.OID == selectedOID.Value);
                    }
                }

                if (selectedCpFeature != null)
                {
                    // The chosen row is converted into a CalibrationPoint object so its network,
                    // route and dates can be read from it.
                    selectedCp = cpr.GetSingleFromRow(selectedCpFeature);

                    // A calibration point with no network cannot be tied to a route or a measure
                    // format, so the whole selection is discarded and every output stays empty.
                    if (selectedCp.NetworkId == null)
                    {
                        selectedCpFeature = null;
                        selectedCp = null;
                        return;
                    }

                    int selectedNetworkId = selectedCp.NetworkId.Value;
                    // This is null when the LRS has no network with this id. The measure and route
                    // id steps below dereference it, so any exception they raise is caught and
                    // logged, and the outputs filled in before that point are kept.
                    network = lrs.Networks.Find((n) => { return n.NetworkId == selectedNetworkId; });

                    // The route carries the calibration point's date range. Its route id is filled
                    // in below only when the LRS supplies route id fields.
                    selectedRoute = new NetworkRoute() { FromDate = selectedCp.FromDate, ToDate = selectedCp.ToDate };
                    // Measure stays an empty string when the point has no LRM measure. Otherwise
                    // it is formatted using the network's own measure format.
                    if (selectedCp.LRMMeasure != null)
                        measure = selectedCp.LRMMeasure.Value.ToString(network.GetMeasureFormat());

                    ICollection<ESRI.ArcGIS.Geodatabase.IField> routeIdFields = lrs.GetRouteIdFields(network);
                    if (routeIdFields != null)
                    {
                        // The stored route id is split into its component values according to the
                        // network's route id fields before being set on the route.
                        List<string> rtCdComps = network.ParseRouteId(selectedCp.RouteId, routeIdFields);
                        selectedRoute.SetRouteId(rtCdComps);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Creates a new CalibrationPoint in the supplied LRS and Network, at the supplied measure and point.
        /// </summary>
        /// <param name="ext">HighwaysToolsShared ArcMap extension</param>
        /// <param name="editor">Editor</param>
        /// <param name="networkId">NetworkId of the CalibrationPoint</param>
        /// <param name="routeId">RouteId of the CalibrationPoint</param>
        /// <param name="measure">Measure of the CalibrationPoint</param>
        /// <param name="fromDate">FromDate of the CalibrationPoint</param>
        /// <param name="toDate">ToDate of the CalibrationPoint</param>
        /// <param name="point">Point geometry of the CalibrationPoint</param>
        /// <returns>True (success) or False (failure)</returns>
        public bool CreateCalibrationPoint(IHighwaysToolsShared ext, IEditor2 editor,
                                            int networkId, string routeId, double measure, DateTime? fromDate, DateTime? toDate,
                                            ESRI.ArcGIS.Geometry.IPoint point, bool recalibrateDownstream)
        {
            // Centerline edit listening is paused while the edit operation runs and is switched
            // back on in the finally block, whether the create succeeds or fails.
            CenterlineEditListener.PauseListening = true;
            editor.StartOperation();
            bool stopped = false;

            try
            {
                CalibrationPointEditor calibrationPointEditor = new CalibrationPointEditor(ext);
                // The editor builds the point from the given values, and the repository then
                // stores it inside the open edit operation.
                CalibrationPoint calibrationPoint = calibrationPointEditor.CreateCalibrationPoint(measure, routeId, point, fromDate, toDate, networkId);
                ext.GetCalibrationPointRepository().Add(calibrationPoint);

                string description = Resources.AddCalibrationPoint;
                // The operation is closed with this description only after the repository add has
                // succeeded. Any exception before this point aborts the operation instead.
                editor.StopOperation(description);
                stopped = true;

                // The dataset's browse name is preferred for display. The configured feature class
                // name is the fallback when the browse name is null or empty.
                string cpFcNameToDisplay = (ext.Lrs.CalibrationPointFeatureClass as ESRI.ArcGIS.Geodatabase.IDataset).BrowseName;
                if (String.IsNullOrEmpty(cpFcNameToDisplay))
                    cpFcNameToDisplay = ext.Lrs.CalibrationPointFCName;

                // The cast to HighwayDataManagementExtension is applied without a type check, so
                // any other extension type gives a null listener. The exception that follows is
                // caught and logged, and the already committed create is still reported as done.
                CalibrationPointEditListener calPointEditListener = (ext as HighwayDataManagementExtension).CalibrationPointEditListener;
                // The point goes into exactly one of the two listener lists: the downstream
                // recalibration list when requested, otherwise the manual calibration point list.
                if (recalibrateDownstream)
                {
                    calPointEditListener.AddCalibrationPointToRecalibrateDownstreamList(cpFcNameToDisplay, calibrationPoint);
                }
                else
                {
                    calPointEditListener.AddCalibrationPointToManualCPList(cpFcNameToDisplay, calibrationPoint);
                }
                if (ext is HighwayDataManagementExtension)
                {                    
                    ((ext as HighwayDataManagementExtension).CenterlineEditListener).CalibrationPointManualEditsFlag = true;
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
                // Rolls back whatever was written inside the operation, so a failed create leaves
                // no partial edit behind.
                if (!stopped)
                    editor.AbortOperation();
                return stopped;
            }
            finally
            {
                CenterlineEditListener.PauseListening = false;
            }
        }

        /// <summary>
        /// Updates an existing CalibrationPoint in the supplied LRS and Network, at the supplied measure and point.
        /// </summary>
        /// <param name="ext">HighwaysToolsShared ArcMap extension</param>
        /// <param name="editor">Editor</param>
        /// <param name="calibrationPoint">The CalibrationPoint object to update</param>
        /// <param name="networkId">NetworkId of the CalibrationPoint</param>
        /// <param name="routeId">RouteId of the CalibrationPoint</param>
        /// <param name="measure">Measure of the CalibrationPoint</param>
        /// <param name="fromDate">FromDate of the CalibrationPoint</param>
        /// <param name="toDate">ToDate of the CalibrationPoint</param>
        /// <returns>True (success) or False (failure)</returns>
        public bool UpdateCalibrationPoint(IHighwaysToolsShared ext, IEditor2 editor,
                                            CalibrationPoint calibrationPoint,
                                            int networkId, string routeId, double measure,
                                            DateTime? fromDate, DateTime? toDate,
                                            bool recalibrateDownstream)
        {
            // Centerline edit listening is paused while the edit operation runs and is re-enabled
            // in the finally block on every path.
            CenterlineEditListener.PauseListening = true;
            editor.StartOperation();
            bool stopped = false;

            try
            {
                // The passed-in object is changed in place before the repository update. If the
                // update then throws, the object keeps the new values even though the operation is
                // aborted.
                calibrationPoint.NetworkId = networkId;
                calibrationPoint.RouteId = routeId;
                calibrationPoint.LRMMeasure = measure;
                calibrationPoint.FromDate = fromDate;
                calibrationPoint.ToDate = toDate;
                ext.GetCalibrationPointRepository().Update(calibrationPoint);

                string description = Resources.EditCalibrationPoint;
                // The operation is committed only after the repository update has succeeded.
                editor.StopOperation(description);
                stopped = true;

                string cpFcNameToDisplay = (ext.Lrs.CalibrationPointFeatureClass as ESRI.ArcGIS.Geodatabase.IDataset).BrowseName;
                if (String.IsNullOrEmpty(cpFcNameToDisplay))
                    cpFcNameToDisplay = ext.Lrs.CalibrationPointFCName;

                // As in the create path, this cast has no type check, so another extension type
                // gives a null listener and the following call throws into the catch block.
                CalibrationPointEditListener calPointEditListener = (ext as HighwayDataManagementExtension).CalibrationPointEditListener;
                if (recalibrateDownstream)
                {
                    calPointEditListener.AddCalibrationPointToRecalibrateDownstreamList(cpFcNameToDisplay, calibrationPoint);
                }
                else
                {
                    calPointEditListener.AddCalibrationPointToManualCPList(cpFcNameToDisplay, calibrationPoint);
                }
                if (ext is HighwayDataManagementExtension)
                {
                    ((ext as HighwayDataManagementExtension).CenterlineEditListener).CalibrationPointManualEditsFlag = true;
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
                if (!stopped)
                    editor.AbortOperation();
                return stopped;
            }
            finally
            {
                CenterlineEditListener.PauseListening = false;
            }
        }
        #endregion
    }
}
