/*
 * Lets the user pick the temporal view date of an LRS layer's features as the current time, a
 * specific date, or a custom filter state. The host calls Applies, which finds the matching LRS
 * layer and stores it in _lrsLayer. It then calls SetObjects to capture the feature layer and
 * application, and Activate to load the stored date filter into the radio buttons, date picker and
 * time zone list. Control events mark the page dirty through SetPageDirty, which notifies the page
 * site. Apply writes the choice back; for route event source layers it first rebuilds the event
 * feature class for the new date and reconnects the layer.
 */
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Location;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.UI.Extension;
using ESRI.Solutions.AdvancedLRS.UI.Properties;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using NLog;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ESRI.Solutions.AdvancedLRS.UI.Forms
{
    /// <summary> Advanced LRS UI Extension Property Page </summary>
    [Guid("9a3b89b9-8055-47c2-8201-4cb8e979e410")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.AdvancedLRS.UI.Forms.LrsNetworkPropertyPage")]
    [ComVisible(true)]
    public partial class LrsNetworkPropertyPage : UserControl, IComPropertyPage
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Unsaved-change state, changed only through SetPageDirty so the page site hears about
        /// each transition.
        /// </summary>
        private bool _dirtyFlag;
        private readonly string _pageTitle;
        private IComPropertyPageSite _pageSite;
        /// <summary>
        /// Feature layer captured in SetObjects; Activate and Apply cast it to IFeatureLayer.
        /// </summary>
        private object _sourceObject;
        /// <summary>
        /// Editor extension, looked up on the first Activate that finds it null.
        /// </summary>
        private IEditor _editor;
        /// <summary>
        /// Set in the constructor from the running application and replaced by any IApplication
        /// passed to SetObjects.
        /// </summary>
        private IApplication _application;
        /// <summary>
        /// Resolved once in the constructor; when null, Applies returns false and SetObjects does
        /// nothing.
        /// </summary>
        private readonly IAdvancedLrsExtension _advancedLrsExtension;
        /// <summary>
        /// LRS layer matched in Applies; Activate and Apply read and write its date filter, and
        /// Deactivate clears it.
        /// </summary>
        private LrsFeatureLayer _lrsLayer;

        #region Region COM Registration Function(s)

        /// <summary>
        /// Registers the page in the layer property pages component category.
        /// HKEY_CLASSES_ROOT\CLSID\{GUID \ CLSID of ClassName }
        /// </summary>
        [ComRegisterFunction]
        [ComVisible(false)]
        private static void RegisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryRegistration(registerType);
        }

        /// <summary>
        /// Removes the category entry added by RegisterFunction when the assembly is unregistered
        /// for COM.
        /// </summary>
        [ComUnregisterFunction]
        [ComVisible(false)]
        private static void UnregisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryUnregistration(registerType);
        }

        private static void ArcGISCategoryRegistration(Type registerType)
        {
            // Registers this class's CLSID key in the layer property pages category, so the host
            // offers the page in layer properties.
            LayerPropertyPages.Register(@"HKEY_CLASSES_ROOT\CLSID\{" + registerType.GUID + @"}");
        }

        private static void ArcGISCategoryUnregistration(Type registerType)
        {
            LayerPropertyPages.Unregister(@"HKEY_CLASSES_ROOT\CLSID\{" + registerType.GUID + @"}");
        }

        #endregion

        /// <summary>
        /// Constructor for LRSNetworkPropertyPage object.
        /// </summary>
        public LrsNetworkPropertyPage()
        {
            InitializeComponent();
            GlobalizationHelper.SetRightToLeft(this);
            _pageTitle = Resources.ALRS;

            // Gets the running application through its CLSID so the extension can be found before
            // the host passes any objects.
            var type = Type.GetTypeFromCLSID(typeof(AppRefClass).GUID);
            _application = Activator.CreateInstance(type) as IApplication;
            _advancedLrsExtension = _application.GetAdvancedLrsExtension();
        }

        private void SetPageDirty(bool dirty)
        {
            // The site is notified only on a real transition, so many edits in a row raise
            // PageChanged once until Apply or Cancel clears the flag.
            if (_dirtyFlag != dirty)
            {
                _dirtyFlag = dirty;
                _pageSite?.PageChanged();
            }
        }

        #region Implementation of IComPropertyPage

        /// <summary>
        /// Gets the page's title.
        /// </summary>
        public string Title
        {
            get { return _pageTitle; }
            // The title always comes from resources; assignments are discarded.
            set { } // ignore setter calls
        }

        /// <summary>
        /// Sets the property page site.
        /// </summary>
        public IComPropertyPageSite PageSite
        {
            set { _pageSite = value; }
        }

        /// <summary>
        /// Indicate whether the property page applies to the object(s) being inspected.
        /// </summary>
        /// <param name="objects">Selected Objects</param>
        public bool Applies(ISet objects)
        {
            // Only the first feature layer with a feature class decides the result, so later
            // objects in the set are never tested.
            if (objects == null || objects.Count == 0 || _advancedLrsExtension == null) return false;

            objects.Reset();
            object testObject;
            while ((testObject = objects.Next()) != null)
            {
                if (testObject is IFeatureLayer && (testObject as IFeatureLayer).FeatureClass != null)
                {
                    // Layers are matched by reference, and route layers are excluded, so this page
                    // never applies to a route layer.
                    var layerIndex = _advancedLrsExtension.MxDocumentEventsHandler.LrsLayers.FindIndex(obj => obj.FeatureLayer == (testObject as IFeatureLayer) && obj.EntityType != LrsEntityType.Route);
                    if (layerIndex < 0) return false;
                    // Stored here because Activate and Apply rely on it; Applies must run before
                    // them.
                    _lrsLayer = _advancedLrsExtension.MxDocumentEventsHandler.LrsLayers[layerIndex];
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Add the selected objecst to this page.
        /// </summary>
        /// <param name="objects">Selected Objects</param>
        public void SetObjects(ISet objects)
        {
            if (objects == null || objects.Count == 0 || _advancedLrsExtension == null) return;

            objects.Reset();
            object obj;
            while ((obj = objects.Next()) != null)
            {
                // If several feature layers are passed, the last one becomes the source object.
                if (obj is IApplication)
                    _application = obj as IApplication;
                if (obj is IFeatureLayer && (obj as IFeatureLayer).FeatureClass != null)
                    _sourceObject = obj;
            }
        }

        /// <summary>
        /// To determine if a property page has been changed
        /// </summary>
        public bool IsPageDirty
        {
            get
            {
                return _dirtyFlag;
            }
        }

        /// <summary>
        /// Active page.
        /// </summary>
        public int Activate()
        {
            // Get the system time zone for the location of the computer. For example "Eastern Standard Time"
            var localTimeZoneId = TimeZoneInfo.Local.Id;
            // The offset is a fallback for selecting a time zone when none in the list has the
            // local Id.
            var localTimeZoneOffset = TimeZoneHelper.GetTimeZoneOffset(TimeZoneInfo.Local);
            if (_editor == null)
                getEditor();
            // Route event layers lock both groups during an edit session, because Apply would swap
            // their feature class.
            if ((_sourceObject as IFeatureLayer).FeatureClass is IRouteEventSource)
            {
                if (_editor != null && _editor.EditState != esriEditState.esriStateNotEditing)
                {
                    grpMode.Enabled = false;
                    grpConcreteDate.Enabled = false;
                }
                else
                {
                    grpMode.Enabled = true;
                    grpConcreteDate.Enabled = true;
                }
            }
            radCustom.Visible = true;

            // Three stored states: a real date selects the concrete date option, DateTime.MinValue
            // marks the custom state and hides the date group, and null means use now.
            var currentDateCustomFilter = HelperMethods.GetDateFilter(_lrsLayer);

            if (currentDateCustomFilter != null && currentDateCustomFilter != DateTime.MinValue)
            {
                // Setting Value and Checked raises the change handlers, which mark the page dirty;
                // the SetPageDirty(false) call below undoes that.
                dtpCurrentDate.Value = currentDateCustomFilter.Value;
                radConcreteDate.Checked = true;
            }
            else if (currentDateCustomFilter == DateTime.MinValue)
            {
                radCustom.Checked = true;
                grpConcreteDate.Visible = false;
            }
            else
                radUseNow.Checked = true;
            cboTimeZone.DataSource = TimeZoneHelper.GetSelectedTimeZones();
            cboTimeZone.DisplayMember = @"DisplayName";
            // An exact Id match selects and stops. Otherwise every zone with the same offset is
            // selected in turn, so if two zones share +01:00 and neither has the local Id, the
            // later one stays selected.
            for (var index = 0; index < cboTimeZone.Items.Count; index++)
            {
                var item = cboTimeZone.Items[index] as TimeZoneInfo;
                if (item != null)
                {
                    if (item.Id.Equals(localTimeZoneId))
                    {
                        cboTimeZone.SelectedIndex = index;
                        break;
                    }
                    if (TimeZoneHelper.GetTimeZoneOffset(item) == localTimeZoneOffset)
                        cboTimeZone.SelectedIndex = index;
                }
            }

            SetPageDirty(false);

            // The window handle lets the host embed this control.
            return Handle.ToInt32();
        }

        /// <summary>
        /// Deactivate this page.
        /// </summary>
        public void Deactivate()
        {
            _lrsLayer = null;

            // The control itself is disposed here, so its handle and child controls cannot be used
            // after deactivation.
            Dispose(true);
        }

        /// <summary>
        /// Commit the indicated changes to the contained layer, if any.
        /// </summary>
        public void Apply()
        {
            try
            {
                // The local time zone is passed when rebuilding the event feature class for the
                // chosen date.
                var localTimeZoneInfo = TimeZoneInfo.Local;
                if (_dirtyFlag && _sourceObject is IFeatureLayer)
                {
                    var currentDateCustomFilter = HelperMethods.GetDateFilter(_lrsLayer);
                    var isDirty = false;
                    if (radUseNow.Checked)
                    {
                        if (currentDateCustomFilter != null || 
                            currentDateCustomFilter != DateTime.MinValue)
                        {
                            isDirty = true;
                        }
                    }
                    else if (radConcreteDate.Checked)
                    {
                        // A concrete date counts as a change when nothing is stored, the stored
                        // value is the MinValue custom marker, or it differs from the rounded
                        // picker value.
                        if (currentDateCustomFilter == null || 
                            currentDateCustomFilter != dtpCurrentDate.Value.Round() ||
                            currentDateCustomFilter == DateTime.MinValue)
                        {
                            isDirty = true;
                        }
                    }
                    if (isDirty)
                    {
                        // Any choice other than a concrete date stores null, which Activate reads
                        // back as the use-now option.
                        if (radConcreteDate.Checked)
                            currentDateCustomFilter = dtpCurrentDate.Value.Round();
                        else
                            currentDateCustomFilter = null;
                        if ((_sourceObject as IFeatureLayer).FeatureClass is IRouteEventSource)
                        {
                            // Selected OIDs are read before the data source changes so the
                            // selection can be added back afterwards.
                            var oids = HelperMethods.GetSelectedOIDs(_sourceObject as IFeatureSelection);
                            // Builds the event feature class from the layer's LRS, network and
                            // event table, filtered for the new date and local time zone.
                            var outputFeatureClass = DynamicFeatureClass.GetEventFeatureClass(_lrsLayer.Lrs, 
                                _lrsLayer.Network, _lrsLayer.EventTable, _lrsLayer.EventTable.Name,
                                currentDateCustomFilter, localTimeZoneInfo, null);

                            // IDataLayer2 layers are disconnected and reconnected to the new
                            // dataset's name; other layers get the feature class assigned
                            // directly.
                            if ((_sourceObject as IFeatureLayer) is IDataLayer2)
                            {
                                var dataLayer2 = (_sourceObject as IFeatureLayer) as IDataLayer2;
                                dataLayer2.Disconnect();
                                dataLayer2.DataSourceName = (outputFeatureClass as IDataset).FullName;
                                dataLayer2.Connect((outputFeatureClass as IDataset).FullName);
                            }
                            else
                            {
                                (_sourceObject as IFeatureLayer).FeatureClass = outputFeatureClass;
                            }

                            // AddList takes a count and the first element by reference, so an
                            // empty array is skipped because oids[0] would throw.
                            if (oids.Length > 0)
                            {
                                // restore previosuly selected
                                (_sourceObject as IFeatureSelection).SelectionSet.AddList((Int32)oids.Length, ref oids[0]);
                                (_sourceObject as IFeatureSelection).SelectionChanged();
                            }

                            // The open attribute table and the table of contents are refreshed so
                            // they show the rebuilt data.
                            HelperMethods.CloseAndReopenAttributeTable(_application, _sourceObject as ILayer);
                            (_application?.Document as IMxDocument)?.UpdateContents();
                        }

                        // The filter is saved both to the layer's stored filter and to
                        // TemporalDate before the page is marked clean.
                        HelperMethods.SetDateFilter(_lrsLayer, currentDateCustomFilter);
                        _lrsLayer.TemporalDate = currentDateCustomFilter;
                        SetPageDirty(false);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are shown and logged instead of reaching the host; SetPageDirty(false) is
                // skipped, so the page stays dirty.
                MessageBox.Show(Resources.CannotChangeTemporalViewDate + Environment.NewLine + ex.Message, Resources.ALRSTemporalDate, MessageBoxButtons.OK, MessageBoxIcon.Error);
                Logger.ErrorException(@"Changing temporal date:", ex);
            }
        }


        /// <summary>
        /// Reset all changes to the layer to their saved state.
        /// </summary>
        public void Cancel()
        {
            // Only the flag is cleared; nothing reaches the layer before Apply, so there is
            // nothing to roll back.
            if (_dirtyFlag)
            {
                SetPageDirty(false);
            }
        }

        /// <summary>
        /// The page file name.
        /// </summary>
        /// <value>Help file name</value>
        public string HelpFile
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Method to instantiate the help context ID.
        /// </summary>
        /// <param name="controlID">Control ID</param>
        /// <returns>Returns <c>0</c> always</returns>
        public int get_HelpContextID(int controlID)
        {
            return 0;
        }

        /// <summary>
        /// Gets or sets the property pages importance. Useful when two different
        /// pages apply to the same object. Higher priorty pages appear before lower
        /// priority pages
        /// </summary>
        public int Priority
        {
            // Fixed priority of zero; assignments are ignored.
            get { return 0; }
            set { }
        }

        #endregion

        #region UserControl Event Handlers

        /// <summary>
        /// Show the concrete date options when a date mode other than "now" is chosen
        /// </summary>
        private void radUseNow_CheckedChanged(object sender, EventArgs e)
        {
            // The date group shows whenever the use-now option is not checked, which means either
            // of the other two options.
            grpConcreteDate.Visible = !radUseNow.Checked;
            // A picker already showing today is reset to midnight, dropping the time of day; other
            // dates are kept as they are.
            if (grpConcreteDate.Visible && dtpCurrentDate.Value.Date.Equals(DateTime.Now.Date))
                dtpCurrentDate.Value = DateTime.Now.Date;
            // Every mode switch marks the page dirty.
            SetPageDirty(true);
        }

        /// <summary>
        /// Mark the page as changed when the date is changed
        /// </summary>
        private void dtpCurrentDate_ValueChanged(object sender, EventArgs e)
        {
            SetPageDirty(true);
        }

        #endregion

        /// <summary>
        /// Gets the editor extension from the application
        /// </summary>
        private void getEditor()
        {
            // Identifies the editor extension by its ProgID; with no application, _editor stays
            // null and Activate treats the layer as not being edited.
            UID editorUid = new UIDClass();
            editorUid.Value = "esriEditor.Editor";

            if (_application == null)
                return;

            _editor = _application.FindExtensionByCLSID(editorUid) as IEditor;
        }

        private void radConcreteDate_CheckedChanged(object sender, EventArgs e)
        {
            // Shares the visibility logic, so switching between these two options runs it twice,
            // once for each option's CheckedChanged.
            radUseNow_CheckedChanged(null, null);
        }
    }
}
