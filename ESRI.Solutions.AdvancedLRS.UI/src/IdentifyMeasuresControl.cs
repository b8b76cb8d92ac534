/*
 * A dockable ArcMap window that finds route measures near a clicked point and shows them as a tree
 * of route layers beside a list of network, route, measure and date rows. OnCreate builds
 * HookHelper and calls initialize, which makes an IdentifyMeasuresController for the focus map,
 * hooks document and map events and fills the layer combo. A document or focus-map change only
 * clears _initialized, so the next IdentifyLocation initializes again. Results kept in _results
 * feed the tree, and the selected tree node feeds the list. Right-clicking a result node puts a
 * point snapped onto its route into the document's ContextItem before the menu's commands run.
 */
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using System.Drawing;
using System.Windows.Forms;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.CartoUI;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Framework;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Controls;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;


namespace ESRI.Solutions.AdvancedLRS.UI
{
    using System;
    using System.Runtime.InteropServices;
    using System.Collections.Generic;
    using Core;
    using ESRI.ArcGIS.ADF;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using UI.Properties;
    using Utils;

    /// <summary>
    /// Summary description for IdentifyMeasuresControl.
    /// </summary>
    [Guid("FE240599-25B5-4D5D-A114-640693511A27")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.AdvancedLRS.UI.IdentifyMeasuresControl")]
    [ComVisible(true)]
    public partial class IdentifyMeasuresControl : UserControl, IDockableWindowDef
    {
        #region Private variables
        /// <summary>
        /// Created in initialize for the current focus map; stays null when the hook is not an
        /// IApplication, which keeps _initialized false.
        /// </summary>
        IdentifyMeasuresController _controller;
        /// <summary>
        /// Results of the last identify; IdentifyLocation releases their route geometries before
        /// replacing them, and the combo handler redraws the tree from them without a new query.
        /// </summary>
        List<IdentifyMeasureResult> _results;

        /// <summary>
        /// Reference offset layers of the current map, offered as choices in the options dialog.
        /// </summary>
        List<IGeoFeatureLayer> _lrsReferenceOffsetLayerList;
        /// <summary>
        /// Last clicked map point; the target snapped onto a route in layerRightClickEnabled and
        /// the fallback point for Identify_Click.
        /// </summary>
        private IPoint _selectedPoint;
        /// <summary>
        /// This and the next two fields cache command items found by UID on first use; the lookup
        /// repeats only while a field is still null.
        /// </summary>
        private ICommandItem _zoomCommandItem;
        private ICommandItem _flashCommandItem;
        private ICommandItem _drawCommandItem;
        /// <summary>
        /// Created once from its ProgID and reused; its layers are cleared on every use.
        /// </summary>
        private IIdentifyDialog _identifyDialog;

        #endregion
        /// <summary>
        /// Created once in initialize and kept across reinitializations, so options chosen in the
        /// options dialog survive a document change.
        /// </summary>
        internal IdentifyDialogOptions _identifyDialogOptions;

        /// <summary>
        /// Text of the list cell last right-clicked; menuCopy_Click copies it, or clears the
        /// clipboard when it is empty.
        /// </summary>
        private string _textToCopy = string.Empty;

        #region Form and Control events

        /// <summary>
        /// Subscribed at most once, the first time initialize has an IApplication; its handler only
        /// clears _initialized.
        /// </summary>
        IDocumentEvents_Event _documentEvents;
        /// <summary>
        /// Events of the focus map the handlers are attached to; initialize moves them from the old
        /// map to the new one.
        /// </summary>
        IActiveViewEvents_Event _activeViewEvents;

        /// <summary>
        /// True only after initialize has built a controller; documentEvents_DocumentChanged sets
        /// it back to false.
        /// </summary>
        bool _initialized;
        /// <summary>
        /// Cached route layers from the controller; each entry also carries the ViewAllNetworks
        /// flag toggled from the tree menu.
        /// </summary>
        List<FeatureLayerInfo> _featureLayers;
        /// <summary>
        /// Created lazily once; turns the map's units into the name shown in the location text.
        /// </summary>
        IUnitConverter _unitConverter;


        /// <summary>Initializes a new instance of the <see cref="IdentifyMeasuresControl"/> class.</summary>
        /// <remarks></remarks>
        public IdentifyMeasuresControl()
        {
            _initialized = false;
            InitializeComponent();
            tableLayoutPanel1.SetRightToLeft(); 
        }

        void activeViewEvents_ItemDeleted(object Item)
        {
            // Adding or removing any map item rebuilds the layer combo and the reference offset
            // list.
            populateControls();
        }

        private void activeViewEvents_ItemAdded(object Item)
        {
            populateControls();
        }

        private void populateControls()
        {
            // Without a map or controller the combo keeps its previous items.
            if (Map == null || _controller == null)
                return;

            _featureLayers = _controller.GetRouteLayerList();

            if (_featureLayers == null)
                _featureLayers = new List<FeatureLayerInfo>();

            var list = new List<IGeoFeatureLayer>();
            // A new, empty layer object used only for its name; it is never found in
            // _featureLayers, so selecting it leads to the all-layers path.
            IGeoFeatureLayer defaultFeatureLayer = new FeatureLayerClass();
            defaultFeatureLayer.Name = Resources.AllRouteLayers;
            list.Add(defaultFeatureLayer);

            // Index 0 of the combo is the placeholder and every later index is one visible route
            // layer, in _featureLayers order. IdentifyLocation finds the picked layer by the item.
            list.AddRange(_featureLayers.Where(obj => obj.FeatureLayer.Visible).Select(obj => obj.FeatureLayer));
            
            // Rebinding the data source replaces every combo item, including the user's previous
            // choice.
            cbLayers.DataSource = list;
            cbLayers.DisplayMember = "Name";
            cbLayers.ValueMember = "FeatureClass";
            
            // Refreshed together with the combo, so the options dialog lists layers of the current
            // map.
            _lrsReferenceOffsetLayerList = _controller.GetReferenceOffsetLayerList();
        }

        /// <summary>
        /// Builds the controller for the current focus map, listens to the document and to the
        /// map's added and removed layers, and fills the layer lists. Another document or focus
        /// map marks the control uninitialized, so the next identify initializes it again.
        /// </summary>
        private void initialize()
        {
            // Before OnCreate there is no hook, so nothing is set up and _controller stays null.
            if (HookHelper == null)
                return;

            var application = HookHelper.Hook as IApplication;

            if (_unitConverter == null)
                _unitConverter = new UnitConverterClass();

            if (_identifyDialogOptions == null)
                _identifyDialogOptions = new IdentifyDialogOptions { ReferenceOffsetIdentifyProperties = new ReferenceOffsetIdentifyProperties() };

            // The null check keeps the document handlers from being added twice on later calls.
            if (_documentEvents == null && application != null)
            {
                _documentEvents = application.Document as IDocumentEvents_Event;
                if (_documentEvents != null)
                {
                    _documentEvents.NewDocument += documentEvents_DocumentChanged;
                    _documentEvents.OpenDocument += documentEvents_DocumentChanged;
                    _documentEvents.ActiveViewChanged += documentEvents_DocumentChanged;
                }
            }

            // The old map's handlers are removed first; otherwise a replaced map would still
            // refresh this control, and the same map would fire every handler twice.
            if (_activeViewEvents != null)
            {
                _activeViewEvents.ItemAdded -= activeViewEvents_ItemAdded;
                _activeViewEvents.ItemDeleted -= activeViewEvents_ItemDeleted;
            }
            _activeViewEvents = Map as IActiveViewEvents_Event;
            if (_activeViewEvents != null)
            {
                _activeViewEvents.ItemAdded += activeViewEvents_ItemAdded;
                _activeViewEvents.ItemDeleted += activeViewEvents_ItemDeleted;
            }

            // A new controller on every call, bound to the map current at that moment.
            _controller = application == null ? null : new IdentifyMeasuresController(application, Map);
            // Clearing the cache makes populateControls load the route layers of the new map.
            _featureLayers = null;
            populateControls();

            _initialized = _controller != null;
        }

        private void documentEvents_DocumentChanged()
        {
            _initialized = false;
        }

        #endregion

        /// <summary>
        /// Focus map of the hook; null until OnCreate has set HookHelper.
        /// </summary>
        public IMap Map
        {
            get
            {
                if (HookHelper != null)
                    return HookHelper.FocusMap;

                return null;
            }
        }

        #region Map clicked events
        /// <summary>
        /// Runs a measure identify for a search geometry and its click point. It reinitializes when
        /// the flag is false or the combo holds at most the placeholder, e.g. Count 1 after a map
        /// with no visible route layers, so layers added later are picked up.
        /// </summary>
        internal void IdentifyLocation(IGeometry geometry, IPoint clickPoint)
        {
            if (!_initialized || cbLayers.Items.Count <= 1)
                initialize();

            _selectedPoint = clickPoint;

            lvLocation.Items.Clear();
            tvLayers.Nodes.Clear();

            // Coordinates are rounded to six decimals, e.g. X 512345.1234567 shows as
            // 512345.123457, followed by the map unit name.
            string distanceUnits = _unitConverter.EsriUnitsAsString(HookHelper.FocusMap.MapUnits, esriCaseAppearance.esriCaseAppearanceUnchanged, true);
            txtLocation.Text = String.Format(Resources.LocationXYUnits, Math.Round(clickPoint.X, 6), Math.Round(clickPoint.Y, 6), distanceUnits);

            // An empty cache is filled again from the controller before searching.
            if (_featureLayers.IsEmpty())
                _featureLayers = _controller.GetRouteLayerList();

            // Only visible route layers are searched when no single layer is picked.
            var routeLayers = _featureLayers.Where(fl => fl.FeatureLayer.Visible).ToList();
            var selectedLayers = new List<FeatureLayerInfo>();
            // A combo index above 0 picks the route layer held by the selected combo item. Index 0,
            // or -1 when nothing is selected, means every visible route layer.
            var selectedLayerInfo = _featureLayers.FirstOrDefault(fl => fl.FeatureLayer == (cbLayers.SelectedItem as IGeoFeatureLayer));
            // If the picked layer is no longer cached, selectedLayerInfo is null and the search
            // falls back to every visible route layer.
            if (cbLayers.SelectedIndex > 0 && selectedLayerInfo != null)
                selectedLayers.Add(selectedLayerInfo);
            else
                selectedLayers.AddRange(routeLayers);
            

            // The ArcMap document's search tolerance is passed to the controller.
            double searchTolerance = ((IMxDocument)((IApplication)HookHelper.Hook).Document).SearchTolerance;

            //clean up the previous results, the measure object contains geometry which is unmanaged objects, so release them.
            if (_results != null)
            {
                foreach (var result in _results)
                {
                    foreach (var measure in result.Measures)
                    {
                        measure.RouteGeometry.ReleaseComObject();
                        measure.Measures.Clear();
                        measure.Measures = null;
                    }
                }

                // The old list is emptied and set to null before the new query, so if the query
                // throws, a later combo change shows only the root node.
                _results.Clear();
                _results = null;
            }

            // Reference offset properties are passed only when the option is on and a layer is
            // chosen; the display field is re-read from that layer on every identify.
            if (_identifyDialogOptions.IsVisible && _identifyDialogOptions.OffsetFeatureLayer != null && _identifyDialogOptions.ReferenceOffsetIdentifyProperties != null)
            {
                _identifyDialogOptions.ReferenceOffsetIdentifyProperties.DisplayFieldName = _identifyDialogOptions.OffsetFeatureLayer.DisplayField;
                _results = _controller.IdentifyLocation(selectedLayers, geometry, searchTolerance, _identifyDialogOptions.ReferenceOffsetIdentifyProperties);
            }
            else
            {
                // With the option off, null is passed instead of reference offset properties.
                _results = _controller.IdentifyLocation(selectedLayers, geometry, searchTolerance, null);
            }
            populateResults(_results);
        }

        /// <summary>
        /// Rebuilds the tree as one root node with one child per result that has a layer and
        /// matches the combo. Combo index 0 or -1 keeps every result; index 2 keeps only results
        /// whose FeatureLayer is that combo item.
        /// </summary>
        private void populateResults(List<IdentifyMeasureResult> identifyResults)
        {
            // Returns when the control is disposed, because its child controls can no longer be
            // used.
            if (IsDisposed)
                return;

            tvLayers.Nodes.Clear();

            var parentNode = new TreeNode();
            parentNode.Text = Resources.Layers;
            tvLayers.Nodes.Add(parentNode);

            // With no results only the root node is shown.
            if (identifyResults == null)
                return;

            for (int i = 0; i < identifyResults.Count; i++)
            {
                IdentifyMeasureResult item = identifyResults[i];

                if ((item.FeatureLayer != null) && ((cbLayers.SelectedIndex <= 0) || (item.FeatureLayer == cbLayers.SelectedItem as IGeoFeatureLayer)))
                {
                    TreeNode itemNode = new TreeNode();
                    itemNode.Text = item.FeatureLayer.Name;
                    itemNode.Tag = item;
                    parentNode.Nodes.Add(itemNode);
                }
            }

            tvLayers.ExpandAll();

            // Selecting the first child raises AfterSelect, which fills the measures list for it.
            if (parentNode.Nodes.Count > 0)
            {
                TreeNode firstChildNode = parentNode.Nodes[0];
                if (firstChildNode != null)
                    tvLayers.SelectedNode = firstChildNode;
            }
            
        }

        private void tvLayers_AfterSelect(object sender, TreeViewEventArgs e)
        {
            var selectedNode = e.Node;

            populateRouteMeasuresView(selectedNode);   
        }

        /// <summary>
        /// Clears the list and, for a node holding an IdentifyMeasureResult, adds one row per
        /// distinct measure of each network. The root node has no result, so the list stays empty.
        /// </summary>
        private void populateRouteMeasuresView(TreeNode selectedNode)
        {
            lvLocation.Items.Clear();

            if (selectedNode != null)
            {
                var identifyResult = selectedNode.Tag as IdentifyMeasureResult;

                if (identifyResult == null)
                    return;

                // Missing from and to dates show the null placeholder resource for registered
                // routes and stay blank otherwise.
                bool routeRegistered = identifyResult.LRS != null && identifyResult.LRS.LrsId != Guid.Empty;

                //Populating all the lrs measures here
                foreach (NetworkMeasures routeMeasure in identifyResult.Measures)
                {
                    var measures = routeMeasure.Measures;
                    // Duplicates are removed and the rest sorted, e.g. Measures [5.2, 1.0, 5.2]
                    // becomes [1.0, 5.2].
                    measures = measures.Distinct().ToList();
                    measures.Sort();
                    var measureDisplayStrings = routeMeasure.MeasureDisplayString;

                    for (int index = 0; index < measures.Count; index++)
                    {
                        string networkName = string.Empty;
                        if (routeMeasure.Network != null)
                            networkName = routeMeasure.Network.Name;

                        ListViewItem item = new ListViewItem(networkName);
                        item.SubItems.Add(routeMeasure.RouteId);
                        // IndexOf searches the unsorted original list, so each row gets the
                        // display string at that value's first position; this relies on
                        // MeasureDisplayString being in Measures order.
                        item.SubItems.Add(measureDisplayStrings[routeMeasure.Measures.IndexOf(measures[index])]);
                        item.SubItems.Add(routeMeasure.RouteMinMeasure.ToString());
                        item.SubItems.Add(routeMeasure.RouteMaxMeasure.ToString());
                        item.SubItems.Add(routeMeasure.FromDate.HasValue ? routeMeasure.FromDate.ToString() : routeRegistered ? Resources.LessNullGreater : string.Empty);
                        item.SubItems.Add(routeMeasure.ToDate.HasValue ? routeMeasure.ToDate.ToString() : routeRegistered ? Resources.LessNullGreater : string.Empty);
                        lvLocation.Items.Add(item);
                    }
                }
            }

            lvLocation.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
            lvLocation.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
            
        }

        #endregion

        /// <summary>
        /// Changing the combo filters the stored results again without querying the routes.
        /// </summary>
        private void cbLayers_SelectedIndexChanged(object sender, EventArgs e)
        {
            populateResults(_results);
        }

        /// <summary>
        /// Seeds the options dialog from the current options and copies them back on OK. The point
        /// feature class and display field change only when a layer is chosen; the where clause
        /// always changes. The status label shows the offset layer name while the option is on.
        /// </summary>
        private void btnOptions_Click(object sender, EventArgs e)
        {
            var optionDialog = new IdentifyMeasuresOptionsForm(HookHelper.Hook as IApplication);
            optionDialog.ReferenceOffsetVisible = _identifyDialogOptions.IsVisible;
            optionDialog.ReferenceOffsetFeatureLayer = _identifyDialogOptions.OffsetFeatureLayer;
            optionDialog.WhereClause = _identifyDialogOptions.ReferenceOffsetIdentifyProperties.WhereClause;
            optionDialog.FeatureLayersInMap = _lrsReferenceOffsetLayerList;
            if (optionDialog.ShowDialog(this) == DialogResult.OK)
            {
                _identifyDialogOptions.IsVisible = optionDialog.ReferenceOffsetVisible;
                _identifyDialogOptions.OffsetFeatureLayer = optionDialog.ReferenceOffsetFeatureLayer;

                if (optionDialog.ReferenceOffsetFeatureLayer != null)
                {
                    _identifyDialogOptions.ReferenceOffsetIdentifyProperties.PointFeatureClass = optionDialog.ReferenceOffsetFeatureLayer.FeatureClass;
                    _identifyDialogOptions.ReferenceOffsetIdentifyProperties.DisplayFieldName = optionDialog.ReferenceOffsetFeatureLayer.DisplayField;

                }

                _identifyDialogOptions.ReferenceOffsetIdentifyProperties.WhereClause = optionDialog.WhereClause;
                
                if (_identifyDialogOptions.IsVisible)
                    measureStatus.Items[0].Text = String.Format(Resources.OffsetValue, optionDialog.ReferenceOffsetFeatureLayer.Name);
                else
                    measureStatus.Items[0].Text = "";
            }
        }

        #region Tree View control events

        /// <summary>
        /// On a right-click, shows the node menu only when layerRightClickEnabled accepts the node
        /// under the cursor. Any exception is swallowed, and then no menu appears.
        /// </summary>
        private void tvLayers_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.Button == MouseButtons.Right)
                {
                    Point clickPoint = new Point(e.X, e.Y);
                    var node = tvLayers.GetNodeAt(clickPoint);

                    if (layerRightClickEnabled(node))
                    {
                        
                        // First throws when the node's layer is no longer cached; the catch below
                        // then leaves the menu hidden. Setting Checked raises CheckedChanged,
                        // whose equality check makes that a no-op.
                        viewAllNetworksToolStripMenuItem.Checked = _featureLayers.First(obj => obj.FeatureLayer == ((IdentifyMeasureResult)node.Tag).FeatureLayer).ViewAllNetworks;

                        cmTreeViewNode.Show(tvLayers, clickPoint);                        
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Accepts only leaf nodes holding a result. As side effects it stores a point in the
        /// document's ContextItem, enables the four route items when the result has measures, and
        /// selects the node; the root node changes nothing.
        /// </summary>
        private bool layerRightClickEnabled(TreeNode node)
        {
            bool result = false;
            
            if (node!= null && node.Nodes.Count == 0 && node.Tag is IdentifyMeasureResult)
            {
                if (((IdentifyMeasureResult)node.Tag).Measures != null && 
                    ((IdentifyMeasureResult) node.Tag).Measures.Count > 0)
                {
                    // Only the first network's route geometry is used to snap the point.
                    IPolyline line = ((IdentifyMeasureResult)node.Tag).Measures[0].RouteGeometry;
                    IPoint point = _selectedPoint;
                    double dist = 0, distanceAlongCurve = 0;
                    int part = 0, offsetSide = 0;
                    bool isright = false;
                    
                    if (line != null && !line.IsEmpty)
                    {
                        // Project changes the route geometry in place so the hit test compares it
                        // with the click in the same spatial reference.
                        line.Project(_selectedPoint.SpatialReference);

                        IPoint output = new PointClass();
                        // On a hit the nearest boundary point replaces the click point; otherwise
                        // the raw click point is stored.
                        if (((IHitTest)line).HitTest(_selectedPoint, -1, esriGeometryHitPartType.esriGeometryPartBoundary,
                                                     output, ref dist, ref part, ref offsetSide, ref isright))
                        {
                            point = output;
                        }
                    }

                    ISet selection = new SetClass();
                    selection.Add(point);
                    ((IMxDocument)(((IApplication)HookHelper.Hook).Document)).ContextItem = selection;
                    result = true;
                }

                // A leaf without measures disables all four items and returns false, so no menu is
                // shown.
                identifyToolStripMenuItem.Enabled = result;
                drawRouteLocationToolStripMenuItem.Enabled = result;
                zoomToRouteLocationToolStripMenuItem.Enabled = result;
                flashRouteLocationToolStripMenuItem.Enabled = result;
                tvLayers.SelectedNode = node;
            }

            return result;
        }

        /// <summary>
        /// Looks the zoom command up once by UID in the command bars and runs it if found;
        /// Flash_Click and DrawRouteLocation_Click work the same way.
        /// </summary>
        private void zoomTo_Click(object sender, EventArgs e)
        {
            if (_zoomCommandItem == null)
            {
                UID _uid = new UIDClass();
                _uid.Value = "ESRI.Solutions.AdvancedLRS.UI.LrsLocationFinderZoomCommand";
                _zoomCommandItem = ((IApplication)HookHelper.Hook).Document.CommandBars.Find(_uid, false, false);
            }
            if (_zoomCommandItem != null)
                _zoomCommandItem.Execute();
        }

        private void Flash_Click(object sender, EventArgs e)
        {
            if (_flashCommandItem == null)
            {
                UID _uid = new UIDClass();
                _uid.Value = "ESRI.Solutions.AdvancedLRS.UI.LrsLocationFinderFlashCommand";
                _flashCommandItem = ((IApplication)HookHelper.Hook).Document.CommandBars.Find(_uid, false, false);
            }
            if (_flashCommandItem != null)
                _flashCommandItem.Execute();
        }

        private void DrawRouteLocation_Click(object sender, EventArgs e)
        {
            if (_drawCommandItem == null)
            {
                UID _uid = new UIDClass();
                _uid.Value = "ESRI.Solutions.AdvancedLRS.UI.LrsLocationFinderDrawCommand";
                _drawCommandItem = ((IApplication)HookHelper.Hook).Document.CommandBars.Find(_uid, false, false);
            }
            if (_drawCommandItem != null)
                _drawCommandItem.Execute();
        }

        /// <summary>
        /// Opens ArcMap's identify dialog at the point in ContextItem if it holds one, else at the
        /// last click. Any exception is swallowed.
        /// </summary>
        private void Identify_Click(object sender, EventArgs e)
        {
            try
            {
                var document = ((IMxDocument)((IApplication)HookHelper.Hook).Document);
                IActiveView activeView = document.ActiveView;
                IPoint identifyClickPoint = _selectedPoint;

                ISet selection = document.ContextItem as ISet;

                if (selection != null && selection.Count > 0)
                {
                    selection.Reset();
                    var geometry = selection.Next() as IGeometry;

                    if (geometry is IPoint)
                        identifyClickPoint = geometry as IPoint;
                }
                
                IMap map = activeView.FocusMap;

                if (_identifyDialog == null)
                {
                    Type identifyDialogType = Type.GetTypeFromProgID("esriCartoUI.IdentifyDialog");
                    _identifyDialog = Activator.CreateInstance(identifyDialogType) as IIdentifyDialog;
                }

                _identifyDialog.Map = map;
                _identifyDialog.ClearLayers();

                IScreenDisplay screenDisplay = activeView.ScreenDisplay;
                int x, y;
                // The dialog works in screen pixels, so the map point is turned into x and y here.
                screenDisplay.DisplayTransformation.FromMapPoint(identifyClickPoint, out x, out y);
                _identifyDialog.Display = screenDisplay;

                IFeatureLayer selectedLayer = null;
                // Walks from the selected node to the root, looking for a node that holds a
                // feature layer.
                for (TreeNode node = tvLayers.SelectedNode; node != null; node = node.Parent)
                {
                    selectedLayer = node.Tag as IFeatureLayer;
                    if (selectedLayer != null)
                        break;
                }

                //Add all layers
                for (int i = 0; i < map.LayerCount; i++)
                {
                    var layer = map.Layer[i];
                    if (layer != null)
                    {
                        // When no node holds a feature layer, every layer in the map's layer list
                        // is added; otherwise only the matching one.
                        if (selectedLayer == null || selectedLayer.Equals(layer))
                        {
                            _identifyDialog.AddLayerIdentifyPoint(layer, x, y);
                        }
                    }
                }

                _identifyDialog.Show();
            }
            catch
            {
            }
        }

        #endregion

        #region IDockableWindowDef Members

        public string Caption { get { return Resources.IdentifyLRSRouteLocations; } }
        /// <summary>
        /// Reading Handle creates the control's window handle if needed, and ArcMap hosts that
        /// window.
        /// </summary>
        public int ChildHWND { get { return Handle.ToInt32(); } }

        /// <summary>
        /// Implemented explicitly because UserControl already has a Name; it returns the name set
        /// in InitializeComponent.
        /// </summary>
        string IDockableWindowDef.Name { get { return Name; } }

        /// <summary>
        /// The first point where a hook exists; initialize depends on it.
        /// </summary>
        public void OnCreate(object hook)
        {
            HookHelper = new HookHelperClass();
            HookHelper.Hook = hook;
            initialize();
        }

        /// <summary>
        /// Anyone reading the dockable window's UserData gets this control instance.
        /// </summary>
        public object UserData { get { return this; } }

        #endregion

        #region ArcGIS Component Category Registrar generated code
        /// <summary>
        /// Required method for ArcGIS Component Category registration -
        /// Do not modify the contents of this method with the code editor.
        /// </summary>
        [ComRegisterFunction]
        [ComVisible(false)]
        static void RegisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryRegistration(registerType);
        }

        /// <summary>
        /// Required method for ArcGIS Component Category unregistration -
        /// Do not modify the contents of this method with the code editor.
        /// </summary>
        [ComUnregisterFunction]
        [ComVisible(false)]
        static void UnregisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryUnregistration(registerType);
        }

        #region ArcGIS Component Category Registrar generated code
        /// <summary>
        /// Required method for ArcGIS Component Category registration -
        /// Do not modify the contents of this method with the code editor.
        /// </summary>
        private static void ArcGISCategoryRegistration(Type registerType)
        {
            // Doubled braces in the format string emit literal braces, giving
            // HKEY_CLASSES_ROOT\CLSID\{FE240599-25B5-4D5D-A114-640693511A27}.
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            // Registers the class in the ArcMap dockable windows component category; the
            // unregister path below removes it the same way.
            MxDockableWindows.Register(regKey);
        }

        /// <summary>
        /// Required method for ArcGIS Component Category unregistration -
        /// Do not modify the contents of this method with the code editor.
        /// </summary>
        private static void ArcGISCategoryUnregistration(Type registerType)
        {
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            MxDockableWindows.Unregister(regKey);
        }

        #endregion

        #endregion

        #region Override Methods

        /// <summary>
        /// Set in OnCreate; null before that, which makes Map null and initialize return early.
        /// </summary>
        public IHookHelper HookHelper { get; set; }

        #endregion

        /// <summary>
        /// Copies the menu's check state into the cached entry of the selected node's layer. The
        /// inequality check skips entries that already match.
        /// </summary>
        private void viewAllNetworksToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
        {
            // The selected node is a result node here, because layerRightClickEnabled selected it
            // before the menu opened.
            var identifyResult = (IdentifyMeasureResult)(tvLayers.SelectedNode.Tag);

            foreach (var info in _featureLayers)
            {
                if ((info.FeatureLayer == identifyResult.FeatureLayer) && (info.ViewAllNetworks != viewAllNetworksToolStripMenuItem.Checked))
                    info.ViewAllNetworks = viewAllNetworksToolStripMenuItem.Checked;
            }
        }

        /// <summary>
        /// Double-clicking a single row flashes the selected route location; layerRightClickEnabled
        /// runs first so ContextItem holds the snapped point.
        /// </summary>
        private void lvLocation_DoubleClick(object sender, EventArgs e)
        {
            if (lvLocation.SelectedItems.Count == 1)
            {
                var node = tvLayers.SelectedNode;
                if (node != null && node.Tag is IdentifyMeasureResult && layerRightClickEnabled(node))
                {
                    Flash_Click(sender, e);
                }
            }
        }

        /// <summary>
        /// A right-click remembers the text of the cell under the cursor, or empty when there is
        /// none, then shows the copy menu.
        /// </summary>
        private void lvLocation_MouseUp(object sender, MouseEventArgs e)
        {
            if(e.Button == MouseButtons.Right)
            {
                ListViewItem.ListViewSubItem subItem = lvLocation.HitTest(e.X, e.Y).SubItem;
                _textToCopy = (subItem == null) ? string.Empty : subItem.Text ;
                Point clickPoint = new Point(e.X, e.Y);
                cmsMenu.Show(lvLocation, clickPoint);
            }
        }

        /// <summary>
        /// Empty text clears the clipboard instead of copying.
        /// </summary>
        private void menuCopy_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(_textToCopy))
            {
                System.Windows.Forms.Clipboard.SetText(_textToCopy);
            }
            else
            {
                System.Windows.Forms.Clipboard.Clear();
            }
        }
    }
}
