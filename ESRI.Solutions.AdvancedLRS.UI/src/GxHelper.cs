using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.CatalogUI;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.ArcGIS.Location;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Editor;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.StagingTables;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.UI.Extension;
using NLog;
using UID = ESRI.ArcGIS.esriSystem.UID;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    /// <summary>
    /// Helpers used when the catalog browser runs inside the map application; every public entry
    /// point returns quietly when it does not, and logs rather than throws on failure.
    /// </summary>
    public static class GxHelper
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        #region Public methods

        /// <summary>
        /// Copies conflict-prevention settings onto every loaded layer whose route system has the
        /// same LrsId, so open layers match the edited route system without reloading. Layers with
        /// no route system are skipped.
        /// </summary>
        public static void UpdateConflictPreventionProperties(Core.Lrs modifiedLrs)
        {
            try
            {
                IMxApplication mxApp;
                IGxApplication gxApplication;
                if (!IsArcCatalogInsideArcMap(out mxApp, out gxApplication))
                    return;

                // The extension may not be loaded in this session, in which case there is nothing
                // to update.
                var advancedLrsExtension = ((IApplication)mxApp).GetAdvancedLrsExtension();
                if (advancedLrsExtension != null)
                {
                    foreach (var lrsLayer in advancedLrsExtension.MxDocumentEventsHandler.LrsLayers)
                    {
                        if (lrsLayer.Lrs != null && lrsLayer.Lrs.LrsId == modifiedLrs.LrsId)
                        {
                            lrsLayer.Lrs.ConflictPreventionEnabled = modifiedLrs.ConflictPreventionEnabled;
                            lrsLayer.Lrs.DefaultVersionName = modifiedLrs.DefaultVersionName;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
            }
        }

        /// <summary>
        ///     This method will reset the event layer table view if it is loaded into ArcMap. Typically, this is needed if
        ///     advanced properties is changed for the layer or table.
        /// </summary>
        /// <param name="lrs">Route system containing the event</param>
        /// <param name="network">Network which is used to maintain the route system</param>
        /// <param name="eventTable">Event data that represents the event</param>
        public static void ResetEventLayers(Core.Lrs lrs, Core.Network network, Core.EventTable eventTable)
        {
            try
            {
                IMxApplication mxApp;
                IGxApplication gxApplication;
                if (!IsArcCatalogInsideArcMap(out mxApp, out gxApplication))
                    return;

                // A null result means the layer search failed and was logged; it is treated the
                // same as finding no layers.
                var eventLayers = GetEventLayers(mxApp as IApplication, eventTable);
                if (eventLayers == null || eventLayers.Count == 0)
                    return;

                foreach (var eventLayer in eventLayers)
                {
                    // Each matching layer gets its data source rebuilt. A failure on one layer is
                    // logged inside the call and does not stop the rest.
                    ResetLayersDataSource(lrs, network, eventTable, eventLayer);
                }

                // The document is marked dirty so the new data sources are saved, then the table
                // of contents and view are redrawn.
                var pMxDoc = ((IApplication)mxApp).Document as IMxDocument;
                ((IDocumentDirty2)pMxDoc).SetDirty();
                pMxDoc.UpdateContents();
                pMxDoc.ActiveView.Refresh();
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
            }
        }

        /// <summary>
        ///     This method will remove the event layer if it is loaded into ArcMap.
        /// </summary>
        /// <param name="eventTable">Event data that represents the event</param>
        public static void RemoveEventLayers(Core.EventTable eventTable)
        {
            try
            {
                IMxApplication mxApp;
                IGxApplication gxApplication;
                if (!IsArcCatalogInsideArcMap(out mxApp, out gxApplication))
                    return;

                var eventLayers = GetEventLayers(mxApp as IApplication, eventTable);
                if (eventLayers == null || eventLayers.Count == 0)
                    return;

                var pMxDoc = ((IApplication)mxApp).Document as IMxDocument;
                // A layer found in one map is also offered to every other map's DeleteLayer,
                // because the search collects layers from all maps into one list.
                for (var index = 0; index < pMxDoc.Maps.Count; index++)
                {
                    var pMap = pMxDoc.Maps[index];
                    foreach (var eventLayer in eventLayers)
                    {
                        pMap.DeleteLayer(eventLayer);
                    }
                }

                ((IDocumentDirty2)pMxDoc).SetDirty();
                pMxDoc.UpdateContents();
                pMxDoc.ActiveView.Refresh();
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
            }
        }

        /// <summary>
        ///     This method will remove the intersection class layer if it is loaded into ArcMap.
        /// </summary>
        /// <param name="lrs">Route system containing the event</param>
        /// <param name="network">Network which is used to maintain the route system</param>
        /// <param name="intersectionClass">Intersections that are used for routing</param>
        public static void RemoveIntersectionClassLayers(Core.Lrs lrs, Core.Network network, IntersectionClass intersectionClass)
        {
            try
            {
                IMxApplication mxApp;
                IGxApplication gxApplication;
                if (!IsArcCatalogInsideArcMap(out mxApp, out gxApplication))
                    return;

                // Layers are matched by the feature class alias name, not by dataset identity, so
                // any layer whose alias equals this name, ignoring case, is removed.
                var intersectionFeatureLayers = GetIntersectionClassLayers(mxApp as IApplication, intersectionClass.FeatureClassName);
                if (intersectionFeatureLayers == null || intersectionFeatureLayers.Count == 0)
                    return;

                var pMxDoc = ((IApplication)mxApp).Document as IMxDocument;
                for (var index = 0; index < pMxDoc.Maps.Count; index++)
                {
                    var pMap = pMxDoc.Maps[index];
                    foreach (var eventLayer in intersectionFeatureLayers)
                    {
                        pMap.DeleteLayer(eventLayer);
                    }
                }

                ((IDocumentDirty2)pMxDoc).SetDirty();
                pMxDoc.UpdateContents();
                pMxDoc.ActiveView.Refresh();
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
            }
        }

        /// <summary>
        ///     This method will return whether or not the input workspace is being edited in ArcMap.
        /// </summary>
        /// <param name="workspace">Workspace</param>
        /// <returns>True/False</returns>
        public static bool IsEditingInArcMap(IFeatureWorkspace workspace)
        {
            try
            {
                IMxApplication mxApp;
                IGxApplication gxApplication;
                // Outside the map application this reports false, even if the workspace is being
                // edited in some other way.
                if (!IsArcCatalogInsideArcMap(out mxApp, out gxApplication))
                    return false;

                // A workspace that does not support IWorkspaceEdit2 gives null here, and the
                // resulting exception is caught below and reported as not editing.
                var workspaceEdit = workspace as IWorkspaceEdit2;
                // ReSharper disable once SuspiciousTypeConversion.Global
                return workspaceEdit.IsBeingEdited();
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
                return false;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Returns true only when the running application exposes both the map and catalog
        /// interfaces, which is the embedded-browser case. Both out values are set to null first so
        /// callers never see stale references when this fails.
        /// </summary>
        private static bool IsArcCatalogInsideArcMap(out IMxApplication mxApp, out IGxApplication gxApp)
        {
            mxApp = null;
            gxApp = null;

            try
            {
                // Attempt to get handle to ArcMap application
                var application = Activator.CreateInstance(Type.GetTypeFromCLSID(typeof(AppRefClass).GUID)) as IApplication;
                mxApp = application as IMxApplication;
                gxApp = application as IGxApplication;
                return mxApp != null && gxApp != null;
            }
            catch
            {
                // Unable to get access to ArcMap application, Catalog must be running solo
                return false;
            }
        }

        /// <summary>
        ///     Return List of Event Layers in all maps in map doc.
        /// </summary>
        /// <param name="mxApp">The IApplication interface.</param>
        /// <param name="eventTable">Event table used to query existing event layers.</param>
        private static List<IFeatureLayer> GetEventLayers(IApplication mxApp, Core.EventTable eventTable)
        {
            var eventLayers = new List<IFeatureLayer>();

            try
            {
                var mxDoc = mxApp.Document as IMxDocument;
                var featureLayerId = new UID();
                // Restricts the layer enumeration to feature layers; the true argument makes it
                // recurse into group layers.
                featureLayerId.Value = "{E156D7E5-22AF-11D3-9F99-00C04F6BC78E}"; //FeatureLayer CLSID
                for (var mapIndex = 0; mapIndex < mxDoc.Maps.Count; mapIndex++)
                {
                    var enumLayers = mxDoc.Maps[mapIndex].get_Layers(featureLayerId, true);
                    enumLayers.Reset();
                    ILayer aLayer;
                    while ((aLayer = enumLayers.Next()) != null)
                    {
                        // Only route event layers backed by a BaseEventTable carry an EventId to
                        // compare; other feature layers are ignored.
                        if (((IFeatureLayer) aLayer).FeatureClass is IRouteEventSource layerProps && (layerProps.EventTable is BaseEventTable))
                        {
                            var eventName = ((BaseEventTable)layerProps.EventTable).FullName as BaseEventTableName;
                            if (eventTable.EventId == eventName.EventId)
                                eventLayers.Add((IFeatureLayer)aLayer);
                        }
                    }
                }

                return eventLayers;
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
                // On any failure, null is returned instead of a partial list, so callers can tell
                // a failed search from an empty one.
                return null;
            }
        }

        /// <summary>
        ///     Return List of Intersection Layers in all maps in map doc.
        /// </summary>
        /// <param name="mxApp">The IApplication interface.</param>
        /// <param name="featureClassName">Intersection feature class name</param>
        private static List<IFeatureLayer> GetIntersectionClassLayers(IApplication mxApp, string featureClassName)
        {
            var resultList = new List<IFeatureLayer>();

            try
            {
                var mxDoc = mxApp.Document as IMxDocument;
                var featureLayerId = new UID();
                featureLayerId.Value = "{E156D7E5-22AF-11D3-9F99-00C04F6BC78E}"; //FeatureLayer CLSID
                for (var mapIndex = 0; mapIndex < mxDoc.Maps.Count; mapIndex++)
                {
                    var enumLayers = mxDoc.Maps[mapIndex].get_Layers(featureLayerId, true);
                    enumLayers.Reset();
                    ILayer aLayer;
                    while ((aLayer = enumLayers.Next()) != null)
                    {
                        // An alias that is null, or a layer with no feature class, throws here,
                        // and that abandons the whole search with a null result.
                        if (((IFeatureLayer) aLayer).FeatureClass.AliasName.IsEqual(featureClassName, StringComparison.OrdinalIgnoreCase))
                        {
                            resultList.Add((IFeatureLayer) aLayer);
                        }
                    }
                }

                return resultList;
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
                return null;
            }
        }

        private static void ResetLayersDataSource(Core.Lrs lrs, Core.Network network, Core.EventTable eventTable, IFeatureLayer eventLayer)
        {
            try
            {
                var targetAsRouteEventSource = eventLayer.FeatureClass as IRouteEventSource;
                // The temporal view date is first taken from the route where clause. When the
                // event properties are the multi-measure kind for the layer's geometry, their own
                // date replaces it.
                var tvd = targetAsRouteEventSource.RouteLocator.RouteWhereClause.ParseTVD();

                if (eventLayer.FeatureClass.ShapeType == esriGeometryType.esriGeometryPoint)
                {
                    if (targetAsRouteEventSource.EventProperties is RouteMultiMeasurePointProperties routeMultiMeasurePointProperties)
                        tvd = routeMultiMeasurePointProperties.TemporalViewDate;
                }
                else
                {
                    if (targetAsRouteEventSource.EventProperties is RouteMultiMeasureLineProperties routeMultiMeasureLineProperties)
                        tvd = routeMultiMeasureLineProperties.TemporalViewDate;
                }

                // The event feature class is rebuilt with the current event definition; only its
                // name is assigned to the layer, so the layer reopens from the new source.
                var eventFeatureClass = DynamicFeatureClass.GetEventFeatureClass(lrs, network, eventTable, eventTable.Name, tvd, null, null);
                var eventFcFullName = ((IDataset)eventFeatureClass).FullName;
                ((IDataLayer2)eventLayer).DataSourceName = eventFcFullName;
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
            }
        }

        #endregion

        /// <summary>
        ///     Convert strongly typed enumerable to IGxObjectArray.
        /// </summary>
        /// <typeparam name="T">Type that extends IGxObject.</typeparam>
        /// <param name="gxObjects">Enumerable collection of T.</param>
        /// <returns>IEnumGxObject.</returns>
        public static IEnumGxObject ConvertGxObjectList<T>(IEnumerable<T> gxObjects) where T : IGxObject
        {
            // Insert at index -1 appends, so the output keeps the input order. A null input yields
            // an empty array rather than null.
            var enumWrapper = new GxObjectArrayClass();
            if (gxObjects != null)
                foreach (var gxObject in gxObjects)
                {
                    var gxObj = (IGxObject) gxObject;
                    enumWrapper.Insert(-1, gxObj);
                }

            return enumWrapper;
        }

        /// <summary>
        /// Opens the browse dialog in the folder or geodatabase of the workspace. A workspace
        /// without a path (an enterprise connection) leaves the dialog's own starting location.
        /// </summary>
        public static void SetGxDialogStartingLocation(IGxDialog gxDialog, IWorkspaceName workspaceName)
        {
            if (gxDialog == null || workspaceName == null || string.IsNullOrEmpty(workspaceName.PathName))
                return;
            gxDialog.set_StartingLocation(workspaceName.PathName);
        }

        /// <summary>
        /// Add gxObjects to enumerable list
        /// </summary>
        /// <typeparam name="T">GxObject</typeparam>
        /// <param name="gxEnum">GxEnumList</param>
        /// <param name="gxObjects">GxObjects</param>
        /// <returns>Updated gxEnum with gxObjects appended</returns>
        public static IEnumGxObject AppendGxObjectList<T>(IEnumGxObject gxEnum, IEnumerable<T> gxObjects) where T : IGxObject
        {
            // A null list starts a new array. A non-null list must be a GxObjectArrayClass,
            // because the cast below fails for any other IEnumGxObject.
            if (gxEnum == null)
                gxEnum = new GxObjectArrayClass();
            if (gxObjects != null)
                foreach (var gxObject in gxObjects)
                {
                    var gxObj = (IGxObject) gxObject;
                    ((GxObjectArrayClass) gxEnum).Insert(-1, gxObj);
                }

            return gxEnum;
        }

        /// <summary>
        /// Convert IEnumGxObject instance to an enumerable of IGxObject.
        /// </summary>
        private static IEnumerable<IGxObject> AsEnumerable(IEnumGxObject enumGxObject)
        {
            if (enumGxObject == null) throw new ArgumentNullException("enumGxObject");

            // Reset is called first so enumeration starts at the first item even if the enumerator
            // was partly read before.
            enumGxObject.Reset();
            IGxObject current;
            while ((current = enumGxObject.Next()) != null)
                yield return current;
        }
    }
}
