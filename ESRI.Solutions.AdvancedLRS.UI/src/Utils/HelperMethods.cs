/*
 * Gathers ArcGIS Desktop UI helpers for the LRS tools: refreshing open attribute tables while
 * keeping selections, redrawing the map, reading and writing a layer's temporal definition query,
 * finding window handles and the install folder, and rebinding loaded LRS layers to a freshly
 * loaded LRS. The single-table refresh methods share one pattern: capture the selected OIDs, turn
 * off ShowSelected, refresh and reload the table control, restore ShowSelected, then add the saved
 * OIDs back. GetDateFilter and SetDateFilter both derive date field names from the layer's entity
 * type. GetDateFilter relies on isDefQueryCustom to tell a generated temporal clause from a
 * user-written query.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.CatalogUI;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Location;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Extension;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.UI.Utils
{
    public static class HelperMethods
    {
        private static volatile Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// True only when the running product is not ArcMap and a versioned workspace is given.
        /// </summary>
        public static bool IsChkEnableConflictPreventionEnabled(IVersionedWorkspace versionedWorkspace)
        {
            return ProductEnvironment.GetProductType() != ProductType.ArcMap && versionedWorkspace != null;
        }

        /// <summary>
        /// Walks every open table window and reloads the cached rows of those whose table control
        /// implements ITableControl3; other windows are skipped.
        /// </summary>
        public static void RefreshAttributeTableViews()
        {
            ESRI.ArcGIS.esriSystem.ISet set;
            ESRI.ArcGIS.ArcMapUI.ITableWindow3 window3 = new ESRI.ArcGIS.ArcMapUI.TableWindowClass();
            window3.FindOpenTableWindows(out set);
            // When no table windows are open the set is null, and the method returns without doing
            // anything.
            if (set == null) return;
            set.Reset();
            ESRI.ArcGIS.ArcMapUI.ITableWindow3 window3Table;
            while ((window3Table = set.Next() as ESRI.ArcGIS.ArcMapUI.ITableWindow3) != null)
            {
                if (window3Table.TableControl is ESRI.ArcGIS.GeoDatabaseUI.ITableControl3)
                {
                    window3Table.TableControl.RemoveAndReloadCache();
                }
            }
        }

        public static void RefreshAttributeTableView(ESRI.ArcGIS.Carto.IFeatureLayer layer)
        {
            ESRI.ArcGIS.ArcMapUI.ITableWindow3 window3 = new ESRI.ArcGIS.ArcMapUI.TableWindowClass();
            window3 = window3.FindViaLayer(layer) as ESRI.ArcGIS.ArcMapUI.ITableWindow3;
            if (window3 != null && window3.TableControl != null)
            {
                // The selected OIDs are captured before the refresh so they can be added back once
                // the table cache has been reloaded.
                int[] selectedOids = GetSelectedOIDs(layer as ESRI.ArcGIS.Carto.IFeatureSelection);
                bool showSelectedBackup = window3.ShowSelected;
                if (showSelectedBackup) window3.ShowSelected = false;
                window3.Refresh();
                window3.TableControl.RereadFIDs(window3.SelectionSet);
                window3.TableControl.RemoveAndReloadCache();
                window3.ShowSelected = showSelectedBackup;

                ESRI.ArcGIS.Carto.IFeatureSelection featSel = layer as ESRI.ArcGIS.Carto.IFeatureSelection;
                // The length check is needed because the first array element is passed by
                // reference as the start of the list; an empty array would throw on index 0.
                if (selectedOids.Length > 0 && featSel != null)
                {
                    featSel.SelectionSet.AddList(selectedOids.Length, ref selectedOids[0]);
                    // SelectionChanged is raised so that listeners on the layer see the restored
                    // selection.
                    featSel.SelectionChanged();
                }
            }
        }

        /// <summary>
        /// Refreshes the first open table window whose standalone table's dataset name matches
        /// tableName ignoring case; the selection is restored on the window's own selection set,
        /// and no selection-changed notification is raised.
        /// </summary>
        public static void RefreshAttributeTableView(string tableName)
        {
            ESRI.ArcGIS.ArcMapUI.ITableWindow3 tableWindow = new ESRI.ArcGIS.ArcMapUI.TableWindowClass();
            ESRI.ArcGIS.esriSystem.ISet set;
            tableWindow.FindOpenTableWindows(out set);

            if (set == null) return;
            set.Reset();

            // tableWindow is reused to hold the match, so it is cleared first; if no window
            // matches it stays null and nothing is refreshed.
            tableWindow = null;
            ESRI.ArcGIS.ArcMapUI.ITableWindow3 tableWindow3;
            while ((tableWindow3 = set.Next() as ESRI.ArcGIS.ArcMapUI.ITableWindow3) != null)
            {
                if (tableWindow3.StandaloneTable != null)
                {
                    ESRI.ArcGIS.Geodatabase.IDataset dataset = tableWindow3.StandaloneTable.Table as ESRI.ArcGIS.Geodatabase.IDataset;
                    if (dataset != null && dataset.Name.Equals(tableName, StringComparison.OrdinalIgnoreCase))
                    {
                        tableWindow = tableWindow3;
                        break;
                    }
                }
            }

            if (tableWindow != null && tableWindow.TableControl != null)
            {
                int[] selectedOids = GetSelectedOIDs(tableWindow.SelectionSet);
                bool showSelectedBackup = tableWindow.ShowSelected;
                if (showSelectedBackup) tableWindow.ShowSelected = false;
                tableWindow.Refresh();
                tableWindow.TableControl.RereadFIDs(tableWindow.SelectionSet);
                tableWindow.TableControl.RemoveAndReloadCache();
                tableWindow.ShowSelected = showSelectedBackup;
                if (selectedOids.Length > 0)
                {
                    tableWindow.SelectionSet.AddList(selectedOids.Length, ref selectedOids[0]);
                }
            }
        }

        public static void RefreshAndRedraw(IApplication application)
        {
            // Table windows are reloaded first, then the geography phase of the whole active view
            // is redrawn, since null is passed for both the data and the envelope.
            RefreshAttributeTableViews();
            IActiveView activeView = application.GetActiveView();
            if (activeView != null)
                activeView.PartialRefresh(esriViewDrawPhase.esriViewGeography, null, null);
        }

        /// <summary>
        /// Returns the largest network ID among the given networks and the coded values of the
        /// dLRSNetworks domain. For networks 1 and 3 and a domain maximum of 5 it returns 5; with
        /// no networks and no domain manager it returns 0.
        /// </summary>
        public static short GetMaxNetworkId(List<Network> networks, DomainManager domainManager)
        {
            short maxId = 0;
            if (networks != null)
            {
                foreach (Network net in networks)
                {
                    if (net != null && maxId < net.NetworkId)
                        maxId = (short)net.NetworkId;
                }
            }
            if (domainManager != null)
            {
                short maxCodedId = domainManager.GetMaxCodedValue("dLRSNetworks");
                if (maxId < maxCodedId)
                    maxId = maxCodedId;
            }
            return maxId;
        }

        /// <summary>
        /// Returns the installation directory location of ArcGISDesktop.
        /// such as "C:\\Program Files (x86)\\ArcGIS\\Desktop10.8\\"
        /// </summary>
        /// <returns></returns>
        public static string GetArcGISDesktopInstallDir()
        {
            // Fallback returned when the module path is empty, holds no bin segment, or cannot be
            // read.
            string strArcGISInstallDir = @"C:\Program Files (x86)\ArcGIS\Desktop10.8\";

            try
            {

                // The folder comes from the path of the process's first module, cut just before
                // the last occurrence of bin in any letter case, so X\bin\ArcMap.exe gives X\.
                string modulePathName = Process.GetCurrentProcess().Modules[0].FileName;
                if (!string.IsNullOrEmpty(modulePathName))
                {
                    int posEndDir = modulePathName.ToLower().LastIndexOf("bin");
                    if (posEndDir >= 0)
                    {
                        strArcGISInstallDir = modulePathName.Substring(0, posEndDir);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so the caller still receives the fallback
                // path.
                _logger.ErrorException(ex.Message, ex);
            }
            return strArcGISInstallDir;
        }

        //returns TemporalViewDate or null if not defined
        public static DateTime? GetDateFilter(LrsFeatureLayer lrsLayer)
        {
            // get date of the definition query if valid 
            if (lrsLayer == null || lrsLayer.FeatureLayer == null || lrsLayer.FeatureLayer.FeatureClass == null || lrsLayer.EntityType == LrsEntityType.DynamicSegmentation)
            {
                // Null is returned for a missing layer or feature class and for a dynamic
                // segmentation layer, so a null result means no filter applies here.
                return null;
            }

            string defQuery = ((IFeatureLayerDefinition)lrsLayer.FeatureLayer).DefinitionExpression;
            bool isCustom = false;
            // The parsed date is kept only if regenerating the temporal clause for it reproduces
            // the query; otherwise it is replaced further down.
            DateTime? temporalViewDate = Core.Utils.ExtensionMethods.ParseTVD(defQuery);

            //get the workspace
            IWorkspace workspace = null;
            IDataset dataset = lrsLayer.FeatureLayer.FeatureClass as IDataset;
            if (dataset != null)
            {
                workspace = dataset.Workspace;
            }

            switch (lrsLayer.EntityType)
            {
                case LrsEntityType.Route:
                    isCustom = isDefQueryCustom(workspace, defQuery, temporalViewDate, lrsLayer.Network.FromDateFieldName, lrsLayer.Network.ToDateFieldName);
                    break;
                case LrsEntityType.Event:
                    string fromDateFieldName = lrsLayer.EventTable.FromDateFieldName;
                    string toDateFieldName = lrsLayer.EventTable.ToDateFieldName;
                    // For an event layer on a route event source whose class lacks either event
                    // date field, the filter is read from the route locator's where clause and
                    // checked against the network's date fields instead.
                    if (lrsLayer.FeatureLayer.FeatureClass is IRouteEventSource)
                    {
                        //if no from/to date fields rely on RTE source for date definition query
                        if (lrsLayer.FeatureLayer.FeatureClass.Fields.FieldIndex(lrsLayer.EventTable.FromDateFieldName) < 0
                            || lrsLayer.FeatureLayer.FeatureClass.Fields.FieldIndex(lrsLayer.EventTable.ToDateFieldName) < 0)
                        {
                            defQuery = ((IRouteEventSource)lrsLayer.FeatureLayer.FeatureClass).RouteLocator.RouteWhereClause;
                            temporalViewDate = Core.Utils.ExtensionMethods.ParseTVD(defQuery);
                            //time filter does not come through for RTE Source
                            fromDateFieldName = lrsLayer.Network.FromDateFieldName;
                            toDateFieldName = lrsLayer.Network.ToDateFieldName;
                        }
                    }
                    isCustom = isDefQueryCustom(workspace, defQuery, temporalViewDate, fromDateFieldName, toDateFieldName);
                    break;
                case LrsEntityType.PointEvent:
                    // Point event layers take their date fields from the LRS calibration point
                    // field names rather than from an event table.
                    isCustom = isDefQueryCustom(workspace, defQuery, temporalViewDate, lrsLayer.Lrs.FieldNames.CalibrationPoint.FromDate, lrsLayer.Lrs.FieldNames.CalibrationPoint.ToDate);
                    break;
                case LrsEntityType.IntersectionEvent:
                    isCustom = isDefQueryCustom(workspace, defQuery, temporalViewDate, lrsLayer.IntersectionClass.FromDateFieldName, lrsLayer.IntersectionClass.ToDateFieldName);
                    break;
                case LrsEntityType.DynamicSegmentation:
                    //dynamic segmentation has this property turned off
                    break;
            }

            if (isCustom)
            {
                // DateTime.MinValue marks a query that is empty or was not produced by the
                // temporal clause generator, keeping it apart from both a real date and null.
                temporalViewDate = DateTime.MinValue;
            }

            return temporalViewDate;
        }

        /// <summary>
        /// Writes a temporal definition query for tvd, built from the date fields that match the
        /// layer's entity type.
        /// </summary>
        public static void SetDateFilter(LrsFeatureLayer lrsLayer, DateTime? tvd)
        {
            if (lrsLayer == null || lrsLayer.FeatureLayer == null || lrsLayer.FeatureLayer.FeatureClass == null)
            {
                // This is expected for Dynamic Segmentation
                return;
            }
            string fromDateField = null;
            string toDateField = null;
            switch (lrsLayer.EntityType)
            {
                case LrsEntityType.Route:
                    fromDateField = lrsLayer.Network.FromDateFieldName;
                    toDateField = lrsLayer.Network.ToDateFieldName;
                    break;
                case LrsEntityType.Event:
                    fromDateField = lrsLayer.EventTable.FromDateFieldName;
                    toDateField = lrsLayer.EventTable.ToDateFieldName;
                    break;
                case LrsEntityType.PointEvent:
                    fromDateField = lrsLayer.Lrs.FieldNames.CalibrationPoint.FromDate;
                    toDateField = lrsLayer.Lrs.FieldNames.CalibrationPoint.ToDate;
                    break;
                case LrsEntityType.IntersectionEvent:
                    fromDateField = lrsLayer.IntersectionClass.FromDateFieldName;
                    toDateField = lrsLayer.IntersectionClass.ToDateFieldName;
                    break;
                case LrsEntityType.DynamicSegmentation:
                    //dynamic segmentation has this property turned off
                    break;
            }

            // The query is replaced only when both field names are set and exist in the feature
            // class; dynamic segmentation layers leave them null, and classes lacking either field
            // keep their current query.
            if (fromDateField != null && toDateField != null && lrsLayer.FeatureLayer.FeatureClass.Fields.FieldIndex(fromDateField) >= 0 && lrsLayer.FeatureLayer.FeatureClass.Fields.FieldIndex(toDateField) >= 0)
            {
                TemporalViewDateImplementation tvdImp = new TemporalViewDateImplementation(fromDateField, toDateField, tvd, ((IDataset)lrsLayer.FeatureLayer.FeatureClass).Workspace);
                ((IFeatureLayerDefinition)lrsLayer.FeatureLayer).DefinitionExpression = tvdImp.GetTemporalWhereClause(true);
            }

        }
        /// <summary>
        /// Rebuilds the temporal where clause for the given date and fields, then compares it to
        /// the query after trimming, ignoring case. Any difference, or an empty query, counts as
        /// custom, so a generated clause with an extra attribute condition appended is custom.
        /// </summary>
        private static bool isDefQueryCustom(IWorkspace workspace, string defQuery, DateTime? temporalViewDate, string fromDateField, string toDateField)
        {
            if (string.IsNullOrWhiteSpace(defQuery))
                return true;  // no definition query found

            TemporalViewDateImplementation tvdImp = new TemporalViewDateImplementation(fromDateField, toDateField, temporalViewDate, workspace);

            return string.Compare(defQuery.Trim(), tvdImp.GetTemporalWhereClause(true).Trim(), StringComparison.InvariantCultureIgnoreCase) != 0;
        }

        /// <summary>
        /// Takes the first nonzero handle in this order: the application window, the catalog view,
        /// the map display, and finally the process's main window, which is also used when no
        /// application is given.
        /// </summary>
        public static int GetOwnerWindowHandle(IApplication application = null)
        {
            if (application != null)
            {
                if (application.hWnd != 0) return application.hWnd;
                ESRI.ArcGIS.CatalogUI.IGxApplication gxApplication = application as ESRI.ArcGIS.CatalogUI.IGxApplication;
                if (gxApplication != null && gxApplication.View != null && gxApplication.View.hWnd != 0)
                    return gxApplication.View.hWnd;
                ESRI.ArcGIS.ArcMapUI.IMxApplication mxApplication = application as ESRI.ArcGIS.ArcMapUI.IMxApplication;
                if (mxApplication != null && mxApplication.Display != null && mxApplication.Display.hWnd != 0)
                    return mxApplication.Display.hWnd;
            }
            IntPtr ptrWnd = Process.GetCurrentProcess().MainWindowHandle;
            return ptrWnd.ToInt32();
        }

        //When layers / tables are added or deleted from workspace, 
        //it causes Edit tools and stereo-mate-snap feature related error messages to pop up.
        //to remedy this error, reopen the table.
        public static void CloseAndReopenAttributeTable(IApplication application, ILayer layer)
        {
            if (layer == null) return;
            try
            {
                ESRI.ArcGIS.ArcMapUI.ITableWindow3 tableWindow = new ESRI.ArcGIS.ArcMapUI.TableWindowClass();
                tableWindow = tableWindow.FindViaLayer(layer) as ESRI.ArcGIS.ArcMapUI.ITableWindow3;
                // A layer without an open table window is left alone.
                if (tableWindow == null) return;

                tableWindow.Refresh();

                //This will separate the selection event listener to close / reopen attribute table.
                var dataWindow2 = tableWindow as ESRI.ArcGIS.ArcMapUI.IDataWindow2;
                dataWindow2.Show(false);
                dataWindow2.Destroy();

                // With no application the old window is still destroyed, but no new one is opened.
                if (application == null) return;

                tableWindow = new ESRI.ArcGIS.ArcMapUI.TableWindowClass();
                tableWindow.Application = application;
                tableWindow.Layer = layer;
                // The new window replaces the selection when rows are picked and shows all rows,
                // not only the selected ones.
                tableWindow.TableSelectionAction = ESRI.ArcGIS.GeoDatabaseUI.esriTableSelectionActions.esriTSA_ReplaceSelection;
                tableWindow.ShowSelected = false;
                tableWindow.Show(true);

                //if attribute table not recreated properly, recreate the dockable window.
                if (!(tableWindow.IsVisible))
                {
                    // If the new window did not become visible, the dockable window with this
                    // fixed UID is hidden and shown again.
                    IDockableWindow dockableWindow = getDockableWindow(application, "{2B740D8F-442C-4975-BCE7-59D9949DAD9E}");
                    if (dockableWindow == null) return;
                    dockableWindow.Show(false);
                    dockableWindow.Show(true);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a failed reopen leaves the table closed
                // without interrupting the caller.
                _logger.ErrorException("Error closing and reopening attribute table",ex);
            }
        }

        /// <summary>
        /// windowName is the UID string of the dockable window, not its caption, and the
        /// application must implement IDockableWindowManager for the lookup to run.
        /// </summary>
        public static IDockableWindow getDockableWindow(IApplication application, string windowName)
        {
            IDockableWindowManager dockWinManager = application as IDockableWindowManager;
            ESRI.ArcGIS.esriSystem.UID pUID = new ESRI.ArcGIS.esriSystem.UIDClass();
            pUID.Value = windowName;
            return dockWinManager.GetDockableWindow(pUID);
        }

        /// <summary>
        /// Returns an empty array rather than null when there is no selection object, so callers
        /// can test Length alone.
        /// </summary>
        public static int[] GetSelectedOIDs(ESRI.ArcGIS.Carto.IFeatureSelection featureSelection)
        {
            if (featureSelection == null || featureSelection.SelectionSet == null)
                return new int[0];
            return GetSelectedOIDs(featureSelection.SelectionSet);
        }

        private static int[] GetSelectedOIDs(ESRI.ArcGIS.Geodatabase.ISelectionSet selectionSet)
        {
            if (selectionSet == null)
                return new int[0];

            // The array is sized from Count and filled in enumeration order until NextId returns a
            // negative value.
            int[] oids = new int[selectionSet.Count];
            if (selectionSet.Count > 0)
            {
                ESRI.ArcGIS.Geodatabase.IEnumIDs enumIds = selectionSet.IDs;
                enumIds.Reset();
                int id;
                int i = 0;
                while ((id = Core.Utils.ExtensionMethods.NextId(enumIds)) > -1)
                {
                    oids[i] = id;
                    i += 1;
                }
            }
            return oids;
        }

        /// <summary>
        /// Points each loaded LRS layer that has the same LRS ID and feature workspace at the newly
        /// loaded lrs. It then rebinds the layer's network, event table and intersection class to
        /// the objects with matching IDs in that LRS.
        /// </summary>
        public static void RefreshLRSInMXDocument(IApplication application, Lrs lrs)
        {
            if (lrs == null)
                return;

            if (application == null)
            {
                // Without an application, the running ArcGIS application is obtained through
                // AppRefClass.
                application = Activator.CreateInstance(Type.GetTypeFromCLSID(typeof(AppRefClass).GUID)) as IApplication;
            }

            if (application != null)
            {
                var ext = application.GetAdvancedLrsExtension();
                if (ext != null && ext.MxDocumentEventsHandler != null && ext.MxDocumentEventsHandler.LrsLayers != null)
                {
                    ext.MxDocumentEventsHandler.LrsLayers.ForEach(delegate(LrsFeatureLayer lrsLayer)
                    {
                        if (lrsLayer.Lrs != null && lrsLayer.Lrs.LrsId == lrs.LrsId && lrsLayer.FeatureLayer != null
                            && lrsLayer.FeatureLayer.FeatureClass != null
                            && ((IDataset)lrsLayer.FeatureLayer.FeatureClass).Workspace == lrs.FeatureWorkspace)
                        {
                            lrsLayer.Lrs = lrs;

                            if (lrsLayer.Network != null)
                            {
                                int netIndex = lrs.Networks.FindIndex(net => net.NetworkId == lrsLayer.Network.NetworkId);
                                // The network is rebound first because the event table and
                                // intersection class lookups below search the rebound network; a
                                // network ID missing from the new LRS sets it to null.
                                lrsLayer.Network = netIndex >= 0 ? lrs.Networks[netIndex] : null;
                            }
                            if (lrsLayer.EventTable != null && lrsLayer.Network != null)
                            {
                                int eventIndex = lrsLayer.Network.EventTables.FindIndex(net => net.EventId == lrsLayer.EventTable.EventId);
                                lrsLayer.EventTable = eventIndex >= 0 ? lrsLayer.Network.EventTables[eventIndex] : null;
                            }
                            if (lrsLayer.IntersectionClass != null && lrsLayer.Network != null)
                            {
                                int intIndex = lrsLayer.Network.IntersectionClasses.FindIndex(net => net.IntersectionClassId == lrsLayer.IntersectionClass.IntersectionClassId);
                                lrsLayer.IntersectionClass = intIndex >= 0 ? lrsLayer.Network.IntersectionClasses[intIndex] : null;
                            }
                        }
                    }
                    );
                }
            }
        }
    }
}
