/*
 * Supports splitting a road centerline in ArcMap and keeping the route data tied to it. It finds
 * the centerline layer and picks a feature and split point near a click, or finds them by route
 * and measure. A typed measure becomes a route point through GetPointAtM, and
 * AddMeasureGraphicToMap shows that point on the map. SplitCenterline cuts the polyline in two and
 * keeps the first piece on the original feature. It adds a new feature for the second piece,
 * copies attributes onto it through CopyCenterlineAttributes, and copies the original's centerline
 * sequence records to it. AcquireRouteLocks can check route locks for a centerline through
 * LockChecker before it is edited.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Carto;
using ESRI.Solutions.AdvancedLRS.UI.Extension;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.RoadsAndHighways.Core;
using ESRI.Solutions.RoadsAndHighways.Core.Editors;
using ESRI.Solutions.RoadsAndHighways.UI.Extension;
using ESRI.Solutions.RoadsAndHighways.UI.Forms;
using ESRI.Solutions.RoadsAndHighways.UI.Properties;
using ESRI.Solutions.RoadsAndHighways.UI.Utils;
using ESRI.Solutions.AdvancedLRS.UI;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.RoadsAndHighways.UI.HelperClasses
{
    public class SplitCenterlineImpl : EditFeatureImpl
    {
        #region Constructors

        /// <summary>
        /// Stores the application in _app, which AddMeasureGraphicToMap reads; the other methods
        /// take the application or data objects as parameters.
        /// </summary>
        public SplitCenterlineImpl(IApplication app)
        {
            _app = app;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the first loaded LRS layer that is a centerline layer whose feature class has
        /// the same workspace, LRS id and case-insensitive name as the extension's LRS centerline
        /// class. It returns null when the extension is missing, no layers are loaded, nothing
        /// matches, or an exception is logged.
        /// </summary>
        public static IFeatureLayer GetCenterlineFeatureLayer(IHighwaysToolsShared ext, IApplication app)
        {
            try
            {
                RoadsAndHighwaysExtension roadsAndHighwaysExtension = app.GetRoadsAndHighwaysExtension();
                List<LrsFeatureLayer> lrsLayers = null;
                if (roadsAndHighwaysExtension != null)
                {
                    lrsLayers = roadsAndHighwaysExtension.MxDocumentEventsHandler.LrsLayers;
                }
                if (lrsLayers == null || lrsLayers.Count == 0) return null;
                foreach (var lrsLyr in lrsLayers)
                {
                    if (lrsLyr.EntityType == LrsEntityType.Centerline &&
                        (((IDataset)lrsLyr.FeatureLayer.FeatureClass).Workspace == (ext.Lrs.FeatureWorkspace as IWorkspace) &&
                        lrsLyr.Lrs.LrsId == ext.Lrs.LrsId &&
                        string.Equals(((IDataset)lrsLyr.FeatureLayer.FeatureClass).Name, ((IDataset)ext.Lrs.CenterlineFeatureClass).Name, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        return lrsLyr.FeatureLayer;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
                return null;
            }
            return null;
        }

        /// <summary>
        /// Returns true without checking any locks when lrs or the feature is null, the feature has
        /// no roadway id, or no sequence rows use that roadway id. Otherwise the result comes from
        /// LockChecker.
        /// </summary>
        public bool AcquireRouteLocks(Lrs lrs, IFeature centerlineFeature)
        {
            if (lrs == null || centerlineFeature == null) return true;
            int roadwayIdx = centerlineFeature.Fields.FindField(lrs.FieldNames.Centerline.RoadwayId);
            var roadwayId = centerlineFeature.Value[roadwayIdx].ToNullableGuid();
            if (!roadwayId.HasValue)
                return true;

            var repo = new CenterlineSequenceRepository(lrs, false);
            List<CenterlineSequence> clSeqs = repo.GetMultipleByRoadwayId(roadwayId.Value);
            if (clSeqs.IsEmpty()) 
                return true;

            // Routes go into a set, and sequences whose NetworkId is null are skipped because they
            // have no network to lock a route on.
            HashSet<RouteIdentity> routesToLock = new HashSet<RouteIdentity>();
            clSeqs.ForEach(clSeq =>
                               {
                                   if (clSeq.NetworkId != null) 
                                       routesToLock.Add(new RouteIdentity(clSeq.NetworkId.Value, clSeq.RouteId));
                               });

            // The conflict dialog is owned by the main window of the current process.
            Win32WindowWrapper w32 = new Win32WindowWrapper(Process.GetCurrentProcess().MainWindowHandle);
            string conflictInfo = Resources.RoutesAssociatedToEditedCenterlineLockedByOther;
            return LockChecker.AcquireRouteLocks(w32, lrs, routesToLock, conflictInfo);
        }

        /// <summary>
        /// Turns screen X,Y into a map point and search envelope, then selects features from
        /// featureLayer inside it. One hit is taken directly, several open a chooser of route or
        /// centerline candidates, and none leaves selectedFeature null. Because errors are only
        /// logged, splitPoint can come back set while selectedFeature is null.
        /// </summary>
        public void SelectCenterlineOrRoute(IApplication app, Network network, IFeatureLayer featureLayer, int X, int Y, double mxdSearchTolerance, bool isRoute, NetworkRouteRepository networkRouteRepository,
                                            out IFeature selectedFeature, out IPoint splitPoint)
        {
            selectedFeature = null;
            splitPoint = null;
            try
            {
                IEnvelope pEnvelope;
                TransformCoordinates(app, X, Y, mxdSearchTolerance, out splitPoint, out pEnvelope);
                if (splitPoint == null) return;

                List<IFeature> pFeatureList = UtilsSelection.SelectMutipleFromFeatLayers(new List<IFeatureLayer> { featureLayer}, pEnvelope);
                if (pFeatureList.Count == 1)
                    selectedFeature = pFeatureList[0];
                else if (pFeatureList.Count > 1)
                {
                    SelectCenterlineForm form = isRoute
                                                    ? new SelectCenterlineForm(this, app, SelectCenterlineHelper.GetRouteCandidates(network, pFeatureList, networkRouteRepository), SelectCenterlineForm.SelectedFeatureType.Route)
                                                    : new SelectCenterlineForm(this, app, SelectCenterlineHelper.GetCenterlineCandidates(featureLayer, pFeatureList), SelectCenterlineForm.SelectedFeatureType.Centerline);
                    // If the dialog is cancelled or no OID is chosen, selectedFeature stays null.
                    if (form.ShowDialog(new Win32WindowWrapper(new IntPtr(app.hWnd))) == DialogResult.OK)
                    {
                        int? selectedOID = form.SelectedOID.Value;
                        if (selectedOID.HasValue)
                            selectedFeature = pFeatureList.Find((f) => f.OID == selectedOID.Value);
                    }
                }
                // Projects the split point in place into the chosen feature's spatial reference,
                // so SplitCenterline gets the point and the geometry in one coordinate system.
                if (selectedFeature != null && selectedFeature.Shape != null)
                    splitPoint.Project(selectedFeature.Shape.SpatialReference);
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
            }
        }

        /// <summary>
        /// On success the original feature keeps polyline1 and a new feature holds polyline2.
        /// Failure returns false with errorMsg empty if the splitter refuses, ZeroShapeLength if
        /// either piece is empty, or the exception message. Changes made before an exception are
        /// not undone here.
        /// </summary>
        public bool SplitCenterline(IFeature centerlineFeature, IPoint splitPoint, IFeatureClass centerlineFC, CenterlineRepository clr, CenterlineSequenceRepository clsr, out IPolyline polyline1, out IPolyline polyline2, out string errorMsg)
        {
            polyline1 = null;
            polyline2 = null;
            errorMsg = string.Empty;

            try
            {
                // ShapeCopy is projected, so the feature's stored shape stays as it is while both
                // geometries share the split point's coordinate system.
                IPolyline origGeom = centerlineFeature.ShapeCopy as IPolyline;
                origGeom.Project(splitPoint.SpatialReference);

                if (!CenterlineSplitter.SplitPolyline(origGeom, splitPoint, out polyline1, out polyline2))
                    return false;

                if (polyline1 == null || polyline1.IsEmpty || polyline2 == null || polyline2.IsEmpty)
                {
                    errorMsg = Resources.ZeroShapeLength;
                    return false;
                }

                // set the new geometry for the feature
                Centerline origCl = clr.GetSingleByObjectId(centerlineFeature.OID);
                // A centerline without a roadway id gets a new one, so the sequence lookup below
                // always has a value to read.
                if (!origCl.RoadwayId.HasValue) origCl.RoadwayId = Guid.NewGuid();
                origCl.Shape = polyline1;
                clr.Update(origCl);

                // create new feature 
                Centerline newCl = new Centerline();
                newCl.Shape = polyline2;
                // The attribute copy reads newCl.ObjectId, so it has to run after Add.
                clr.Add(newCl);

                // Copy attributes from the source to the new feature
                CopyCenterlineAttributes(centerlineFC, origCl.ObjectId, newCl.ObjectId);

                // The attribute copy writes every editable field, including the roadway id, from
                // the original. The new guid and shape are set again afterward so the new piece
                // keeps its own identity and geometry.
                newCl.RoadwayId = Guid.NewGuid();
                newCl.Shape = polyline2;
                clr.Update(newCl);

                // Create new CenterlineSequence records for all Centerline sequences
                // newly split line segments.  All of the originals are currently
                // associated to the original polyline, so we copy those records.
                foreach (CenterlineSequence origClsr in clsr.GetMultipleByRoadwayId(origCl.RoadwayId.Value))
                {
                    // Each copy keeps the network, route and date range but points to the new
                    // roadway id, so both pieces stay on the same routes for the same period.
                    CenterlineSequence newClsr = new CenterlineSequence()
                    {
                        NetworkId = origClsr.NetworkId,
                        RouteId = origClsr.RouteId,
                        RoadwayId = newCl.RoadwayId,
                        FromDate = origClsr.FromDate,
                        ToDate = origClsr.ToDate
                    };
                    clsr.Add(newClsr);
                }

                return true;

            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
                errorMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Parses the text with current-culture rules and rounds it to the network's display
        /// precision. With precision 0, "2.5" becomes 3 and "-2.5" becomes -3. Unparsable text
        /// gives MeasureIsNaN, a measure not found on the route gives MValueNotLocatedOnRoute, and
        /// any exception gives InvalidMeasure.
        /// </summary>
        public bool ValidateMeasure(Network network, IPolyline routePolyline, string measure, out IPoint pointAtM, out string errorMsg)
        {
            pointAtM = null;
            errorMsg = string.Empty;

            try
            {
                double dbMeasure;
                if (!double.TryParse(measure, out dbMeasure))
                {
                    errorMsg = Resources.MeasureIsNaN;
                    return false;
                }
                dbMeasure = Math.Round(dbMeasure, network.MeasuresDisplayPrecision, MidpointRounding.AwayFromZero);
                pointAtM = GetPointAtM(routePolyline, dbMeasure);
                if (pointAtM == null)
                {
                    errorMsg = Resources.MValueNotLocatedOnRoute;
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
                errorMsg = Resources.InvalidMeasure;
                return false;
            }
        }

        /// <summary>
        /// Existing measure graphics with the fixed tag are removed first, so at most one measure
        /// point added here stays on the map. Passing null only clears them.
        /// </summary>
        public void AddMeasureGraphicToMap(IPoint point)
        {
            try
            {
                IMxDocument mxDoc = _app.Document as IMxDocument;
                // remove any existing measure points first
                mxDoc.FocusMap.RemoveGraphics("C8E6A281-476E-4293-81B4-5F977498BB3B", point == null);
                if (point != null)
                {
                    // The tag must match the one used in RemoveGraphics above, or later calls will
                    // not find this graphic.
                    mxDoc.FocusMap.AddGraphic(point, ArcObjectsColor.RgbColorDarkViolet, ArcObjectsColor.RgbColorDarkViolet, "C8E6A281-476E-4293-81B4-5F977498BB3B");
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Finds the centerline of a route at the split point. It searches with the route's
        /// FromDate as the temporal view date, first by spatial intersection with the point.
        /// centerlineFeature stays null when nothing is found or an exception is logged.
        /// </summary>
        public void GetCenterline(Lrs lrs, Network network, NetworkRoute route, IFeatureClass centerlineFC, IPoint splitPoint, out IFeature centerlineFeature)
        {
            centerlineFeature = null;

            try
            {
                int networkId = network.NetworkId;
                ISpatialFilter spatFilter = new SpatialFilterClass()
                {
                    Geometry = splitPoint,
                    SpatialRel = esriSpatialRelEnum.esriSpatialRelIntersects
                };
                List<Centerline> lines = null;

                CenterlineRepository repo = new CenterlineRepository(lrs);
                repo.TemporalViewDate = route.FromDate;

                lines = repo.GetMultipleByRouteId(networkId, network.GetRouteId(route), spatFilter);
                if (lines == null || lines.Count < 1)
                    lines = repo.GetMultipleByRouteId(networkId, network.GetRouteId(route), splitPoint.M, splitPoint.M);
                if (lines == null || lines.Count < 1) return;

                // When several centerlines match, the first one the repository returns is used.
                centerlineFeature = centerlineFC.GetFeature(lines[0].ObjectId);
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Needs an M-aware polyline. GetPointsAtM is called with a lateral offset of 0, and the
        /// first non-null, non-empty point is returned. The result is null when the line is not
        /// M-aware, no point exists at that measure, or an exception is thrown; exceptions here are
        /// swallowed without logging.
        /// </summary>
        private IPoint GetPointAtM(IPolyline routePolyline, double measure)
        {
            try
            {
                IMSegmentation3 m3 = routePolyline as IMSegmentation3;
                if (m3 == null)
                {
                    return null;
                }

                IPointCollection points = m3.GetPointsAtM(measure, 0) as IPointCollection;
                for(int i = 0; i < points.PointCount; i++)
                {
                    IPoint mpoint = points.get_Point(i);
                    if(mpoint != null && !mpoint.IsEmpty)
                    { return mpoint; }
                }

                return null;

            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Both features are released by the ComReleaser when the using block ends. Errors are
        /// logged and rethrown, so SplitCenterline's catch turns them into a false result with the
        /// message.
        /// </summary>
        private static void CopyCenterlineAttributes(IFeatureClass centerlineFC, int originalOID, int cloneOID)
        {
            try
            {
                using (var comReleaser = new ComReleaser())
                {
                    IFeature originalFeature = centerlineFC.GetFeature(originalOID);
                    comReleaser.ManageLifetime(originalFeature);

                    IFeature cloneFeature = centerlineFC.GetFeature(cloneOID);
                    comReleaser.ManageLifetime(cloneFeature);

                    // Fields are copied by index, which works because both features come from the
                    // same class. Non-editable fields are skipped, and Store runs once after all
                    // values are set.
                    for (int fIdx = 0; fIdx < centerlineFC.Fields.FieldCount; fIdx++)
                    {
                        IField field = centerlineFC.Fields.get_Field(fIdx);
                        if (field.Editable)
                            cloneFeature.set_Value(fIdx, originalFeature.get_Value(fIdx));
                    }
                    cloneFeature.Store();
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
                throw;
            }
        }

        #endregion
    }
}
