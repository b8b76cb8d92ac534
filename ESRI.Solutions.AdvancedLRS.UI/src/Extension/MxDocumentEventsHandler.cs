namespace ESRI.Solutions.AdvancedLRS.UI.Extension
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using Core.Utils;
    using ESRI.ArcGIS.ADF;
    using ESRI.ArcGIS.ArcMapUI;
    using ESRI.ArcGIS.esriSystem;
    using ESRI.ArcGIS.Framework;
    using ESRI.ArcGIS.Carto;
    using ESRI.ArcGIS.Geodatabase;
    using ESRI.ArcGIS.Geoprocessing;
    using ESRI.ArcGIS.Geometry;
    using ESRI.ArcGIS.Location;
    using NLog;
    using ESRI.Solutions.AdvancedLRS.Core;
    using Core.DAL;
    using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
    using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
    using ESRI.Solutions.AdvancedLRS.UI.Utils;

    #region Sealed Class MxDocumentEventsHandler

    public sealed partial class MxDocumentEventsHandler : IDisposable
    {
        private IApplication _application = null;
        private IActiveViewEvents_Event _activeViewEvents = null;
        private IDocumentEvents_Event _documentEvents = null;
        private IMapEvents_Event _mapEvents = null;

        /// <summary>
        /// LRS ids whose version-delete listeners are already running. Keyed by LRS, so several
        /// layers of the same LRS start listeners only once.
        /// </summary>
        private List<Guid> WiredUpLRSDeleteVersions = new List<Guid>();

        private static NLog.Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static, so choosing not to be prompted again lasts for the session, across documents.
        /// </summary>
        private static bool ShowDynSegWarningDialog;

        private MxDocumentEventsHandler()
        {
        }
        /// <summary>
        /// Add a command to the menu for table cells to show xml.  This will allow the user to display and edit
        /// XML data within a dialog box.
        /// </summary>
        private void AddShowXmlCommandToTableCellContextMenu()
        {
            var document = _application.Document;
            if (document == null)
                return;
            var commandBars = document.CommandBars;
            if (commandBars == null) return;
            UID uid = new UIDClass();
            uid.Value = "esriGeoDatabaseUI.TableContextMenuCell";
            var commandBar = commandBars.Find(uid, false, false) as ICommandBar;
            if (commandBar == null)
                return;
            var uid2 = new UIDClass();
            uid2.Value = "ESRI.Solutions.AdvancedLRS.UI.ShowXmlDataCommand";
            // Checked first so that repeated document changes do not add the command to the menu
            // twice.
            if (commandBar.Find(uid2, false) == null)
            {
                // Type.Missing passes the optional position argument as omitted.
                object missing = Type.Missing;
                commandBar.Add(uid2, ref missing);
            }
        }
        ~MxDocumentEventsHandler()
        {
            Dispose(false);
        }

        /// <summary>
        /// Gets or sets the list of LrsFeatureLayers
        /// </summary>
        public List<LrsFeatureLayer> LrsLayers { get; private set; }

        /// <summary>
        /// Indexing must come before WireUpDeleteViewEvents, which reads LrsLayers. Without a focus
        /// map the index is not rebuilt, but the menu command and delete listeners are still set
        /// up.
        /// </summary>
        private void DocumentChanged()
        {
            var mxDoc = _application.Document as IMxDocument;
            if (mxDoc != null && mxDoc.FocusMap != null)
            {
                WireUpActiveViewEvents(mxDoc);
                indexLrsLayers();
            }
            AddShowXmlCommandToTableCellContextMenu();
            WireUpDeleteViewEvents();

        }

        private void gp_ToolExecuted(object sender, ESRI.ArcGIS.Geoprocessor.ToolExecutedEventArgs e)
        {
            IGeoProcessorResult2 result = e.GPResult as IGeoProcessorResult2;
            // Only asynchronous tool results trigger a re-index.
            if (result != null && result.IsAsync)
                indexLrsLayers();
        }

        
        private void WireUpDeleteViewEvents()
        {
            if (_application == null || !_application.IsAdvancedLrsExtensionEnabled())
                return;

            List<LrsFeatureLayer> lrsLayers = LrsLayers;

            if (lrsLayers.IsEmpty())
                return;

            foreach (var lrsLayer in lrsLayers)
            {
                if(WiredUpLRSDeleteVersions.Contains(lrsLayer.Lrs.LrsId))
                    continue; //This LRS is already being listened to.

                // LRSs without conflict prevention are not recorded, so they are checked again on
                // every call.
                if (lrsLayer.Lrs.ConflictPreventionEnabled) //no need to wire up versions if conflict prevention is not enabled (since we will never have to worry about anything getting deleted)
                {
                    //This listener will listen for version deletions of any LRS version or any of its route version children
                    foreach (IVersion version in LrsRouteUtils.GetVersions(lrsLayer.Lrs))
                        new VersionListener(version).StartDeleteVersionListener();

                    // Recorded only after all listeners have started. If GetVersions throws, this
                    // LRS is retried on the next call.
                    WiredUpLRSDeleteVersions.Add(lrsLayer.Lrs.LrsId);
                }
            }
        }

        private void ActiveViewEvents_ItemDeleted(object item)
        {
            var lrsLayers = LrsLayers;
            if (lrsLayers.IsEmpty())
                return;

            RemoveLayerFromLrsLayerList(item);
        }

        /// <summary>
        /// A feature layer removes at most one entry and returns; duplicates are kept out by
        /// AddLayerToLrsLayerList. Group layers are searched recursively.
        /// </summary>
        private void RemoveLayerFromLrsLayerList(Object item)
        {
            //If FeatureLayer, then get the info out quickly...

            IFeatureLayer featureLayer = item as IFeatureLayer;
            if (featureLayer != null)
            {
                //Found one.  Remove it and exit loop
                var index = LrsLayers.FindIndex(obj => obj.FeatureLayer == featureLayer);
                if (index >= 0)
                {
                    LrsLayers.RemoveAt(index);
                    return;
                }
            }

            //Check all layers in group if ICompositeLayer
            ICompositeLayer composite = item as ICompositeLayer;
            if (composite != null)
            {
                for (int c = 0; c < composite.Count; c++)
                {
                    RemoveLayerFromLrsLayerList(composite.get_Layer(c));
                }
            }
        }

        /// <summary>
        /// Add LRS-Valid layers to the LrsFeatureLayer list
        /// </summary>
        /// <param name="item"></param>
        private void AddLayerToLrsLayerList(Object item, bool modifyLayerProperties)
        {
            //If FeatureLayer, then get the info out quickly...

            IFeatureLayer featureLayer = item as IFeatureLayer;
            if (featureLayer != null)
            {
                // Broken layers and layers without a feature class are never indexed.
                if (!featureLayer.Valid || featureLayer.FeatureClass == null)
                    return;

                //Already in list?
                if (LrsLayers.FindIndex(lyr => lyr.FeatureLayer == featureLayer) >= 0)
                    return;

                IFeatureClass featureClass = featureLayer.FeatureClass;

                //Is this one of our LRS layers?  If so, then add to the update list...
                LrsEntityType entitytype = featureClass.GetLrsProperties(out Lrs lrs, out Network network, out EventTable eventTable, out IntersectionClass intersection);
                if (entitytype == LrsEntityType.None)
                    return; //Not one of our layers

                LrsFeatureLayer lyr = new LrsFeatureLayer
                {
                    Lrs = lrs,
                    Network = network,
                    EventTable = eventTable,
                    IntersectionClass = intersection,
                    FeatureLayer = featureLayer,
                    EntityType = entitytype
                };
                // Added before getTVDOfMxd runs, so the new layer's own current filter takes part
                // in the shared-date check.
                LrsLayers.Add(lyr);

                // True only when a layer is added to the map. In that case the document-wide date
                // is imposed on it. When false, the layer's existing filter is read instead.
                if (modifyLayerProperties) //The content changed event was subscribed to do this.  Why doesn't the item added event work? (LRS extension might just be too late.)
                {
                    //Set the relevant LRS layer "Datefilter"
                    DateTime? tvdOfMxd = getTVDOfMxd();
                    // Null when the LRS layers disagree, or when any of them is not date
                    // controlled.
                    lyr.TemporalDate = tvdOfMxd;

                    if(entitytype == LrsEntityType.Route || entitytype == LrsEntityType.RouteEvent || entitytype == LrsEntityType.IntersectionEvent)
                    {
                        //The query might not match up to the featureclass name, so set it back explicitly...
                        featureLayer.Name = (entitytype == LrsEntityType.RouteEvent? eventTable.Name : (entitytype == LrsEntityType.Route? network.Name : intersection.Name));
                    }

                    // The feature class is rebuilt only for route event sources, and only when a
                    // shared date exists.
                    if(featureClass is IRouteEventSource && tvdOfMxd.HasValue) //MXDs saved before 1.6 might be at version.  We don't need to change their FCs unless they already are TVD aware...
                    {
                        featureLayer.FeatureClass = DynamicFeatureClass.GetEventFeatureClass(lrs, network, eventTable, eventTable.Name, tvdOfMxd);
                    }

                    // An existing definition query is kept. The date filter is applied only when
                    // the query is blank.
                    if (string.IsNullOrWhiteSpace((lyr.FeatureLayer as IFeatureLayerDefinition).DefinitionExpression))
                        HelperMethods.SetDateFilter(lyr, tvdOfMxd);

                    //Dynsegged Event Layers with unsaved table must me minscale'd and invisible 
                    if(entitytype == LrsEntityType.RouteEvent && !lyr.EventTable.IsLocal && !(lyr.EventTable.InternalTableName is IFeatureClassName))
                    {
                        // The layer is hidden and limited to scales larger than 1:25,000. For
                        // example, it is not drawn at 1:50,000.
                        lyr.FeatureLayer.Visible = false;
                        lyr.FeatureLayer.MinimumScale = 25000d;

                        if (ShowDynSegWarningDialog)
                        {
                            var dlg = new Forms.DynSegLayerWarningForm();
                            dlg.ShowDialog();
                            // The dialog's checkbox turns off further prompts for the session.
                            ShowDynSegWarningDialog = !dlg.DontPromptInThisSession;
                        }
                    }
                }
                else
                    lyr.TemporalDate = HelperMethods.GetDateFilter(lyr);
            }

            //Check all layers in group if ICompositeLayer
            ICompositeLayer composite = item as ICompositeLayer;
            if (composite != null)
            {
                for (int c = 0; c < composite.Count; c++)
                {
                    // Children of a group layer are added with the same flag.
                    AddLayerToLrsLayerList(composite.get_Layer(c), modifyLayerProperties);
                }
            }
        }

        private void ActiveViewEvents_ItemAdded(object item)
        {
            try
            {
                // The layer is indexed first so that its LRS gets delete listeners. Errors are
                // logged rather than thrown out of the map event.
                AddLayerToLrsLayerList(item, true);
                WireUpDeleteViewEvents();
            }
            catch (Exception ex)
            {
                _logger.ErrorException("Exception adding layer", ex);
            }
            
        }

        private void VersionChanged(IVersion oldVersion, IVersion newVersion)
        {
            if (LrsLayers.IsEmpty())
                return;

            foreach (var lrsFeatureLayer in LrsLayers)
            {
                // Compares workspaces by reference. Only entries on the old version are reloaded
                // from the new version, matched by LrsId.
                if (lrsFeatureLayer.Lrs != null && oldVersion as IFeatureWorkspace == lrsFeatureLayer.Lrs.FeatureWorkspace)
                    lrsFeatureLayer.Lrs = LrsRepository.GetSingleByObjectId(newVersion as IFeatureWorkspace, lrsFeatureLayer.Lrs.LrsId);
            }
        }
        /// <summary>
        /// Rebuilds the LRS layers collection when a Feature class changes (Ideally the only way this would get triggered is if a layer <p>
        /// is repaired to point to a different feature class</p>
        /// </summary>
        /// <param name="oldClass">The old feature class</param>
        /// <param name="newClass">The new Feature class</param>
        private void FeatureClassChanged(IFeatureClass oldClass, IFeatureClass newClass)
        {
            IFeatureLayer newLayer = null;

            //See if we can find a feature layer in the currently loaded list (this should almost certainly fail)
            //If not, go find the layer in the map


            if (!LrsLayers.IsEmpty())
            {
                var index = LrsLayers.FindIndex(obj => obj.FeatureLayer != null && obj.FeatureLayer.FeatureClass == newClass);
                if (index >= 0)
                {
                    newLayer = LrsLayers[index].FeatureLayer;
                    // Removed so the duplicate check in AddLayerToLrsLayerList does not skip it,
                    // and its LRS properties are read again.
                    LrsLayers.RemoveAt(index); //Remove it and re add it
                }
            }

            if (newLayer == null)
            {
                //We didn't find it, so go find it in the map

                if (_application == null) return;

                if (!(_application.Document is IMxDocument mxDoc))
                    return;

                UID featureLayerUid = new UIDClass { Value = "{E156D7E5-22AF-11D3-9F99-00C04F6BC78E}" };
                for (int m = 0; m < mxDoc.Maps.Count; m++)
                {
                    IEnumLayer layers = mxDoc.Maps[m].get_Layers(featureLayerUid, true);
                    layers.Reset();

                    ILayer layer;
                    while ((layer = layers.Next()) != null)
                    {
                        if (!(layer is IFeatureLayer featureLayer) || !featureLayer.Valid || featureLayer.FeatureClass != newClass)
                            continue; //Fail fast

                        newLayer = featureLayer;
                        break;
                    }
                }
            }

            if (newLayer != null)
            {
                // Passed false, so the layer keeps its current date filter rather than taking the
                // document's.
                AddLayerToLrsLayerList(newLayer, false);
            }
        }

        /// <summary>
        /// Returns the date shared by every LRS layer that can carry a definition query, and
        /// refreshes each layer's TemporalDate along the way. Returns null for an empty list, a
        /// mismatch or an uncontrolled layer. For example, dates D1, D1 give D1; dates D1, D2 give
        /// null.
        /// </summary>
        private DateTime? getTVDOfMxd()
        {
            //Only an empty LRS should return a null tvd.  I.e., empty table or network should still return default tvd=0...
            if (LrsLayers == null)
                return null;

            bool first = true;
            DateTime? tvd = null;

            for (int x = 0; x < LrsLayers.Count; x++)
            {
                LrsFeatureLayer lrsLayer = LrsLayers[x];

                if (lrsLayer.EntityType == LrsEntityType.RouteSystem || lrsLayer.EntityType == LrsEntityType.None)
                    continue; //Cannot have def query

                lrsLayer.TemporalDate = HelperMethods.GetDateFilter(lrsLayer);
                // MinValue means the layer is not date controlled at all.
                if (lrsLayer.TemporalDate == DateTime.MinValue)
                    return null; //We have at least one non-TVD-controlled layer in the LRS

                if (first)
                {
                    first = false;
                    tvd = lrsLayer.TemporalDate;
                }

                // A null date (temporal disabled) never matches a real date, so mixing the two
                // also yields null.
                if (tvd != lrsLayer.TemporalDate)
                    return null;
            }

            //Everything (if anything) matches up...
            return tvd;
        }

        private void indexLrsLayers()
        {
            // The list is replaced before the early returns, so it is never null once this has
            // run.
            LrsLayers = new List<LrsFeatureLayer>();

            if (_application == null) return;

            if (!(_application.Document is IMxDocument mxDoc))
                return;

            UID uID = new UIDClass { Value = "{E156D7E5-22AF-11D3-9F99-00C04F6BC78E}" };

            try
            {
                for (int i = 0; i < mxDoc.Maps.Count; i++)
                {
                    IEnumLayer layers = mxDoc.Maps[i].get_Layers(uID, true);
                    layers.Reset();
                    ILayer layer;
                    while ((layer = layers.Next()) != null)
                    {
                        if (!(layer is IFeatureLayer featureLayer) || !featureLayer.Valid)
                            continue;

                        if (featureLayer.FeatureClass == null)
                            continue;

                        var featureClass = featureLayer.FeatureClass;
                        // Only polyline and point classes can be LRS layers.
                        if (featureClass.ShapeType != esriGeometryType.esriGeometryPolyline &&
                            featureClass.ShapeType != esriGeometryType.esriGeometryPoint)
                            continue;

                        Lrs lrs = null;
                        Network network = null;
                        EventTable eventTable = null;
                        IntersectionClass intersection = null;

                        IFeatureWorkspace lrsWorkspace = featureClass.GetFeatureWorkspace();
                        // For event layers, the workspace comes from the route class behind the
                        // locator, so they group with their LRS.
                        if(featureClass is IRouteEventSource)
                            lrsWorkspace = ((IRouteEventSource)featureClass).RouteLocator.RouteFeatureClass.GetFeatureWorkspace();

                        // Reuses LRSs already found in this workspace instead of reading the
                        // feature class's LRS properties again. Layers enumerated earlier supply
                        // them.
                        var activeLrsList = LrsLayers.Where(lrsLayer => lrsLayer.Lrs != null && lrsLayer.Lrs.FeatureWorkspace == lrsWorkspace).Select(lrsLayer => lrsLayer.Lrs).ToList();
                        LrsEntityType lrsType = LrsEntityType.None;
                        if (activeLrsList.IsEmpty())
                        {
                            //Just pop the feature class to see if it is LRS-related...
                            lrsType = featureClass.GetLrsProperties(out lrs, out network, out eventTable, out intersection);
                        }
                        else //Maybe it is a new FC, but in an existing LRSs workspace, so check the other lrses
                        {
                            foreach (var listedLrs in activeLrsList)
                            {
                                lrs = listedLrs;
                                // The first LRS that claims the feature class wins.
                                lrsType = featureClass.GetLrsProperties(listedLrs, out network, out eventTable, out intersection);
                                if (lrsType != LrsEntityType.None)
                                    break;
                            }
                        }

                        if (lrsType != LrsEntityType.None) //Still None means it was not related to any known LRS's...
                        {
                            LrsFeatureLayer lyr = new LrsFeatureLayer
                            {
                                Lrs = lrs,
                                Network = network,
                                EventTable = eventTable,
                                IntersectionClass = intersection,
                                FeatureLayer = featureLayer,
                                EntityType = lrsType
                            };
                            // TemporalDate is filled in now, so it is set even before the first
                            // time-extent change.
                            lyr.TemporalDate = HelperMethods.GetDateFilter(lyr); //For whatever reason, draw is called once before tev is set, so force the tev into the lrs layers collection
                            LrsLayers.Add(lyr);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                //If there is no current LrsUid for any reason, then the enumeration will throw (Somehow the IBasicGeoprocessor class has no LrsUID when a custom command completes???)
                _logger.InfoException("Error loading list of layers", e);
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            // The finalizer is not needed once Dispose has run.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
    #endregion
}
