/*
 * Represents one LRS event table as a catalog item, placed beneath an LrsGxNetwork whose own
 * parent LrsGxObject holds the Lrs. Assigning LrsEventTable creates four GDI bitmaps chosen by
 * offset type and by point or line geometry, takes the event's name, and decides whether the base
 * table is available. The image properties then return the enabled or disabled bitmap according to
 * that flag. The setter reads Parent to find the schema prefix and workspace, so Attach should
 * come first; without a parent the prefix stays empty and the workspace passed is null. Delete,
 * EditProperties and Rename each wrap their change in a workspace edit session and persist the
 * whole Lrs through LrsRepository; on any exception they stop editing without saving and show a
 * message box. Layer builds a feature layer from a dynamic feature class once, and Dispose frees
 * the bitmap handles.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.Exceptions;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Properties;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    [Guid("1c2fda99-15bf-4e94-9176-32c5505d5bcc")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.AdvancedLRS.UI.LrsGxEvent")]
    public class LrsGxEvent : IGxObject, IGxObjectUI, IGxObjectEdit, IGxLayer, IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// True for local events; for external events it holds the result of
        /// IsExternalSystemAvailable. The Layer getter can also change it. It selects between the
        /// enabled and disabled icons.
        /// </summary>
        private bool _baseTableAvailable;
        /// <summary>
        /// The four handles come from Bitmap.GetHbitmap, belong to this object, and are released
        /// with DeleteObject in Dispose.
        /// </summary>
        private IntPtr _hEnabledLargeBitmap;
        private IntPtr _hEnabledSmallBitmap;
        private IntPtr _hDisabledLargeBitmap;
        private IntPtr _hDisabledSmallBitmap;
        private IGxCatalog _catalog;
        private ILayer _layer;
        private EventTable _event;

        /// <summary>
        /// Null whenever the parent is not an LrsGxNetwork, for example before Attach or after
        /// Detach.
        /// </summary>
        internal IFeatureWorkspace FeatureWorkspace
        {
            get
            {
                var lrsGxNetwork = Parent as LrsGxNetwork;
                return lrsGxNetwork == null ? null : lrsGxNetwork.FeatureWorkspace;
            }
        }

        public EventTable LrsEventTable
        {
            get { return _event; }
            // Besides storing the event, the setter picks icons, sets Name and measures base-table
            // availability; assigning null changes only the stored field.
            set
            {
                _event = value;
                if (_event != null)
                {
                    switch (_event.ReferenceOffsetType)
                    {
                        // These three offset types share the reference-offset icons. For example,
                        // a StationOffsetSpecified point event gets
                        // ReferenceOffsetPointFeatureClass16 and 32 plus their Invalid variants; a
                        // line event gets the line versions.
                        case EventReferenceOffsetType.StationOffsetSpecified:
                        case EventReferenceOffsetType.StationOffsetNotSpecified:
                        case EventReferenceOffsetType.PositiveOne:
                            // Reference Offset event
                            _hEnabledSmallBitmap = _event.IsPointEvent
                                                       ? Resources.ReferenceOffsetPointFeatureClass16.GetHbitmap(Color.White)
                                                       : Resources.ReferenceOffsetLineFeatureClass16.GetHbitmap(Color.White);
                            _hEnabledLargeBitmap = _event.IsPointEvent
                                                       ? Resources.ReferenceOffsetPointFeatureClass32.GetHbitmap(Color.White)
                                                       : Resources.ReferenceOffsetLineFeatureClass32.GetHbitmap(Color.White);
                            _hDisabledSmallBitmap = _event.IsPointEvent
                                                        ? Resources.ReferenceOffsetPointFeatureClassInvalid16.GetHbitmap(Color.White)
                                                        : Resources.ReferenceOffsetLineFeatureClassInvalid16.GetHbitmap(Color.White);
                            _hDisabledLargeBitmap = _event.IsPointEvent
                                                        ? Resources.ReferenceOffsetPointFeatureClassInvalid32.GetHbitmap(Color.White)
                                                        : Resources.ReferenceOffsetLineFeatureClassInvalid32.GetHbitmap(Color.White);
                            break;

                        // Station events use one icon set, whatever their geometry.
                        case EventReferenceOffsetType.Station:
                            // Station event
                            _hEnabledSmallBitmap = Resources.StationFeatureClass16.GetHbitmap(Color.White);
                            _hEnabledLargeBitmap = Resources.StationFeatureClass32.GetHbitmap(Color.White);
                            _hDisabledSmallBitmap = Resources.StationFeatureClassInvalid16.GetHbitmap(Color.White);
                            _hDisabledLargeBitmap = Resources.StationFeatureClassInvalid32.GetHbitmap(Color.White);
                            break;

                        // Every other offset type uses the from/to icons, split only by point or
                        // line.
                        default:
                            // From / To event
                            _hEnabledSmallBitmap = _event.IsPointEvent ? Resources.PointEventFeatureClass16.GetHbitmap(Color.White) : Resources.LineEventFeatureClass16.GetHbitmap(Color.White);
                            _hEnabledLargeBitmap = _event.IsPointEvent ? Resources.PointEventFeatureClass32.GetHbitmap(Color.White) : Resources.LineEventFeatureClass32.GetHbitmap(Color.White);
                            _hDisabledSmallBitmap = _event.IsPointEvent ? Resources.PointEventFeatureClassInvalid16.GetHbitmap(Color.White) : Resources.LineEventFeatureClassInvalid16.GetHbitmap(Color.White);
                            _hDisabledLargeBitmap = _event.IsPointEvent ? Resources.PointEventFeatureClassInvalid32.GetHbitmap(Color.White) : Resources.LineEventFeatureClassInvalid32.GetHbitmap(Color.White);
                            break;
                    }

                    Name = _event.Name;
                    string userSchemaPrefix = "";
                    // Walks from the network to the grandparent LrsGxObject; any missing link
                    // leaves the prefix empty.
                    var lrsGxNetwork = Parent as LrsGxNetwork;
                    if (lrsGxNetwork != null && lrsGxNetwork.LrsNetwork != null)
                    {
                        var lrsGxObject = lrsGxNetwork.Parent as LrsGxObject;
                        if (lrsGxObject != null)
                        {
                            Lrs lrs = lrsGxObject.Lrs;
                            if (lrs != null)
                                userSchemaPrefix = lrs.UserSchemaPrefix;
                        }
                    }

                    // Local events count as available without querying anything.
                    if (_event.IsLocal)
                    {
                        _baseTableAvailable = true;
                    }
                    else
                    {
                        // The external check is timed and its duration in seconds is logged at
                        // debug level.
                        DateTime startTime = DateTime.Now;
                        _baseTableAvailable = _event.IsExternalSystemAvailable(FeatureWorkspace, userSchemaPrefix);
                        double elapsedSeconds = (DateTime.Now - startTime).TotalSeconds;
                        Logger.Debug("Checking status of external event table [" + _event.Name + "], time = " + elapsedSeconds);
                    }
                }
            }
        }

        public LrsGxEvent()
        {
        }

        ~LrsGxEvent()
        {
            Dispose(false);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Each handle is deleted only when non-zero and then set to zero, so calling Dispose a
        /// second time does not delete a handle twice.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            Parent = null;
            _catalog = null;
            _layer = null;
            _event = null;
            if (_hEnabledLargeBitmap != IntPtr.Zero)
            {
                SafeNativeMethods.DeleteObject(_hEnabledLargeBitmap);
                _hEnabledLargeBitmap = IntPtr.Zero;
            }

            if (_hEnabledSmallBitmap != IntPtr.Zero)
            {
                SafeNativeMethods.DeleteObject(_hEnabledSmallBitmap);
                _hEnabledSmallBitmap = IntPtr.Zero;
            }

            if (_hDisabledLargeBitmap != IntPtr.Zero)
            {
                SafeNativeMethods.DeleteObject(_hDisabledLargeBitmap);
                _hDisabledLargeBitmap = IntPtr.Zero;
            }

            if (_hDisabledSmallBitmap != IntPtr.Zero)
            {
                SafeNativeMethods.DeleteObject(_hDisabledSmallBitmap);
                _hDisabledSmallBitmap = IntPtr.Zero;
            }

        }
        #endregion

        #region IGxObject Members

        public void Attach(IGxObject parent, IGxCatalog catalog)
        {
            // Parent must be set here before LrsEventTable is assigned, because the setter
            // resolves the schema prefix and workspace through it.
            Parent = parent;
            _catalog = catalog;
        }

        public string BaseName
        {
            get { return Name; }
        }

        public string Category
        {
            get
            {
                return Resources.ALRSEvent;
            }
        }

        public UID ClassID
        {
            get { return null; }
        }

        public void Detach()
        {
            Parent = null;
            _catalog = null;
        }

        /// <summary>
        /// Depends on _catalog, so it works only while the item is attached.
        /// </summary>
        public string FullName
        {
            get
            {
                return _catalog.ConstructFullName(this);
            }
        }

        /// <summary>
        /// Reading Layer may build the layer on first use; the dataset name is returned when the
        /// layer implements IDataset, and otherwise, or on any exception (which is logged), null is
        /// returned.
        /// </summary>
        public IName InternalObjectName
        {
            get
            {
                try
                {
                    var ds = Layer as IDataset;
                    if (ds != null)
                    {
                        return ds.FullName;
                    }
                }
                catch (Exception ex)
                {
                    Logger.ErrorException("LrsGxEvent.InternalObjectName", ex);
                }

                return null;
            }
        }

        public bool IsValid
        {
            get { return true; }
        }

        public string Name { get; internal set; }

        public IGxObject Parent { get; private set; }

        /// <summary>
        /// Repeats the setter's availability check without recreating icons, then tells the catalog
        /// the object has refreshed so it reads the image properties again; _catalog must be set.
        /// </summary>
        public void Refresh()
        {
            if (_event != null)
            {
                string userSchemaPrefix = "";
                var lrsGxNetwork = Parent as LrsGxNetwork;
                if (lrsGxNetwork != null && lrsGxNetwork.LrsNetwork != null)
                {
                    var lrsGxObject = lrsGxNetwork.Parent as LrsGxObject;
                    if (lrsGxObject != null)
                    {
                        Lrs lrs = lrsGxObject.Lrs;
                        if (lrs != null)
                            userSchemaPrefix =lrs.UserSchemaPrefix;
                    }
                }

                if (_event.IsLocal)
                {
                    _baseTableAvailable = true;
                }
                else
                {
                    DateTime startTime = DateTime.Now;
                    _baseTableAvailable = _event.IsExternalSystemAvailable(FeatureWorkspace, userSchemaPrefix);
                    double elapsedSeconds = (DateTime.Now - startTime).TotalSeconds;
                    Logger.Debug("Checking status of external event table [" + _event.Name + "], time = " + elapsedSeconds);
                }
            }

            _catalog.ObjectRefreshed(this);
        }

        #endregion

        #region IGxObjectUI Members

        public UID ContextMenu
        {
            get
            {
                // A new UID with a fixed class id is returned on each read and names the context
                // menu for this item.
                var Uid = new UIDClass();
                Uid.Value = "{ef9a2517-ca22-4915-978c-0a6198597f63}";
                return Uid;
            }
        }

        public int LargeImage
        {
            // Selected and unselected states share one bitmap; the handle is passed to the catalog
            // as a 32-bit integer.
            get { return !_baseTableAvailable ? _hDisabledLargeBitmap.ToInt32() : _hEnabledLargeBitmap.ToInt32(); }
        }

        public int LargeSelectedImage
        {
            get { return !_baseTableAvailable ? _hDisabledLargeBitmap.ToInt32() : _hEnabledLargeBitmap.ToInt32(); }
        }

        public UID NewMenu
        {
            get { return null; }
        }

        public int SmallImage
        {
            get { return !_baseTableAvailable ? _hDisabledSmallBitmap.ToInt32() : _hEnabledSmallBitmap.ToInt32(); }
        }

        public int SmallSelectedImage
        {
            get { return !_baseTableAvailable ? _hDisabledSmallBitmap.ToInt32() : _hEnabledSmallBitmap.ToInt32(); }
        }

        #endregion

        #region IGxObjectEdit Members

        public bool CanCopy()
        {
            return true;
        }

        public bool CanDelete()
        {
            return true;
        }

        /// <summary>
        /// Reports no in-place rename to the catalog, even though Rename is implemented.
        /// </summary>
        public bool CanRename()
        {
            return false;
        }

        /// <summary>
        /// Opens an edit session and an edit operation, lets the parent network delete this child,
        /// then closes the operation and saves. If the parent is not a network, editing stops
        /// without saving; an exception discards the edits and shows a message box.
        /// </summary>
        public void Delete()
        {
            WorkspaceEditing workspaceEditing = null;
            try
            {
                LrsGxNetwork parentLrsGxNetwork = Parent as LrsGxNetwork;
                var lrsGxObject = (parentLrsGxNetwork.Parent as LrsGxObject);
                workspaceEditing = new WorkspaceEditing(lrsGxObject.Lrs.FeatureWorkspace as IWorkspaceEdit2);
                workspaceEditing.StartEditing(true);
                workspaceEditing.StartEditOperation();

                var network = Parent as LrsGxNetwork;
                if (network != null)
                {
                    network.DeleteChild(this);
                    workspaceEditing.StopEditOperation();
                    workspaceEditing.StopEditing(true);
                }
                else
                {
                    workspaceEditing.StopEditing(false);
                }
            }
            catch (Exception ce)
            {
                if (workspaceEditing != null)
                    workspaceEditing.StopEditing(false);
                MessageBoxHelper.ShowErrorMesssageBox(Logger, ce, Resources.ALRS, null);
            }
        }

        /// <summary>
        /// Does nothing in the Engine product or when the parent chain or the network list is
        /// missing. The dialog edits a clone, so Cancel leaves _event untouched; OK saves the
        /// parent Lrs in an edit session and adopts the edited definition.
        /// </summary>
        public void EditProperties(int hParent)
        {
            if (_event == null)
                return;

            if (ProductEnvironment.GetProductType() == ProductType.Engine) // ALRS runs in 'ArcGIS Engine' environment
                return;
            WorkspaceEditing workspaceEditing = null;
            try
            {
                var parentLrsGxNetwork = Parent as LrsGxNetwork;
                if (parentLrsGxNetwork == null || parentLrsGxNetwork.LrsNetwork == null)
                    return;

                var lrsGxObject = parentLrsGxNetwork.Parent as LrsGxObject;
                if (lrsGxObject == null)
                    return;
                Lrs lrs = lrsGxObject.Lrs;

                if (lrs == null || lrs.Networks == null) return;
                // save event name for compare
                string oldEventName = _event.Name;
                // The clone is what the dialog changes; _event is replaced by it only after the
                // save succeeds.
                var eventDef = _event.Clone();
                var eventRepository = new LrsRepository(parentLrsGxNetwork.FeatureWorkspace, lrs.UserSchemaPrefix);
                var eventController = new EventSetupController(lrs, parentLrsGxNetwork.LrsNetwork, eventRepository, eventDef) { EventSetupDialogTitle = Resources.ALRSEventProperties };
                var defDialog = new EventPropertiesForm(eventController);
                // The process main window owns the modal dialog.
                IntPtr mainWindow = Process.GetCurrentProcess().MainWindowHandle;
                if (defDialog.ShowDialog(new Win32WindowWrapper(mainWindow)) == DialogResult.OK)
                {
                    workspaceEditing = new WorkspaceEditing(lrs.FeatureWorkspace as IWorkspaceEdit2);
                    workspaceEditing.StartEditing(true);
                    workspaceEditing.StartEditOperation();
                    // Persists the whole parent Lrs, which was passed to the controller along with
                    // the clone.
                    SaveParentLrs();
                    workspaceEditing.StopEditOperation();
                    workspaceEditing.StopEditing(true);

                    _event = eventDef;

                    // Moves the catalog selection to the first sibling LrsGxEvent whose name
                    // matches the edited event.
                    var boArray = parentLrsGxNetwork.Children as IGxObjectArray;
                    IGxCatalog catalog = _catalog;
                    if (boArray != null)
                        for (int i = 0; i < boArray.Count; i++)
                        {
                            if (boArray.Item(i) is LrsGxEvent && boArray.Item(i).Name == _event.Name)
                            {
                                catalog.Selection.SetLocation(boArray.Item(i), null);
                                break;
                            }
                        }

                    // in ALRS 3.0 we don't have such thing as event reordering. if table not exists in network - it's just not included into network. we need to reload children
                    var currNetwork = lrs.Networks.Find(n => n.NetworkId == parentLrsGxNetwork.LrsNetwork.NetworkId);
                    // If the network no longer lists this event id, the grandparent is refreshed
                    // so its children are rebuilt.
                    if (currNetwork.EventTables.FindIndex(evt => evt.EventId == _event.EventId) < 0)
                        parentLrsGxNetwork.Parent.Refresh();

                    // Name and the catalog are updated only when the dialog changed the name.
                    if (oldEventName != eventDef.Name)
                    {
                        Name = eventDef.Name;
                        catalog.ObjectChanged(this);
                    }

                    // remove dynamic layers opened for this event
                    GxHelper.ResetEventLayers(lrs, parentLrsGxNetwork.LrsNetwork, eventDef);
                }
            }
            catch (Exception ce)
            {
                if (workspaceEditing != null)
                    workspaceEditing.StopEditing(false);
                MessageBoxHelper.ShowErrorMesssageBox(Logger, ce, Resources.ALRS, null);
            }
        }

        /// <summary>
        /// Returns silently when any link from network to Lrs is missing; otherwise it writes the
        /// whole Lrs through a repository bound to the network's workspace and the Lrs schema
        /// prefix.
        /// </summary>
        private void SaveParentLrs()
        {
            var parentLrsGxNetwork = Parent as LrsGxNetwork;
            if (parentLrsGxNetwork == null)
                return;

            var lrsGxObject = parentLrsGxNetwork.Parent as LrsGxObject;
            if (lrsGxObject == null)
                return;

            var lrs = lrsGxObject.Lrs;
            if (lrs == null)
                return;

            var lrsRepo = new LrsRepository(FeatureWorkspace, lrs.UserSchemaPrefix);
            lrsRepo.Update(lrs);
        }

        /// <summary>
        /// Returns without changes when the name is the same or when the parent chain is
        /// incomplete. A name not unique within the Lrs for this event id produces a warning box.
        /// Otherwise the event name is set and the Lrs is saved inside an edit session; an
        /// exception discards the session edits and shows a message box.
        /// </summary>
        public void Rename(string newShortName)
        {
            WorkspaceEditing workspaceEditing = null;
            try
            {
                if (_event == null || _event.Name == newShortName)
                    return;
                var parentLrsGxNetwork = Parent as LrsGxNetwork;
                if (parentLrsGxNetwork == null || parentLrsGxNetwork.LrsNetwork == null)
                    return;

                var lrsGxObject = parentLrsGxNetwork.Parent as LrsGxObject;
                if (lrsGxObject == null)
                    return;
                Lrs lrs = lrsGxObject.Lrs;
                if (lrs == null)
                    return;

                // check new name is unique:
                if (!lrs.IsLrsEntityNameUnique(LrsEventTable.EventId, newShortName))
                {
                    MessageBox.Show(Resources.EventNameAlreadyExists, Resources.EventNameNotUnique,
                                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }

                workspaceEditing = new WorkspaceEditing(lrs.FeatureWorkspace as IWorkspaceEdit2);
                workspaceEditing.StartEditing(true);
                workspaceEditing.StartEditOperation();

                _event.Name = newShortName;
                var repository = new LrsRepository(FeatureWorkspace, lrs.UserSchemaPrefix);
                repository.Update(lrs);

                // The catalog-facing Name follows the event name only after the repository update
                // has returned.
                Name = newShortName;

                workspaceEditing.StopEditOperation();
                workspaceEditing.StopEditing(true);
            }
            catch (Exception ce)
            {
                if (workspaceEditing != null)
                    workspaceEditing.StopEditing(false);
                MessageBoxHelper.ShowErrorMesssageBox(Logger, ce, Resources.ALRS, null);
            }
        }

        #endregion

        #region IGxLayer Members

        /// <summary>
        /// The layer is built once, on the first read that has an event and a parent, and then
        /// cached. When the feature class cannot be opened, _layer stays null, so the next read
        /// tries again.
        /// </summary>
        public ILayer Layer
        {
            get
            {
                if (_layer == null && LrsEventTable != null && Parent != null)
                {
                    LrsGxNetwork parentLrsGxNetwork = Parent as LrsGxNetwork;

                    if (parentLrsGxNetwork == null)
                        return null;

                    var lrsGxObject = (parentLrsGxNetwork.Parent as LrsGxObject);
                    if (lrsGxObject == null)
                        return null;

                    Lrs lrs = lrsGxObject.Lrs;
                    if (lrs == null)
                        return null;

                    try
                    {
                        IFeatureClass fc = DynamicFeatureClass.GetEventFeatureClass(lrs, parentLrsGxNetwork.LrsNetwork, LrsEventTable, LrsEventTable.Name);
                        var lyrTableAvailable = fc != null;
                        // If opening the feature class disagrees with the stored availability, the
                        // flag is corrected and the catalog is told to refresh, so the icon
                        // switches.
                        if (_baseTableAvailable != lyrTableAvailable)
                        {
                            _baseTableAvailable = lyrTableAvailable;
                            _catalog.ObjectRefreshed(this);
                        }

                        if (fc != null)
                        {
                            IFeatureLayer featureLayer = new FeatureLayerClass();
                            featureLayer.FeatureClass = fc;
                            featureLayer.Name = LrsEventTable.Name;
                            _layer = (ILayer)featureLayer;
                        }
                        else
                        {
                            _layer = null;
                        }
                    }
                    catch (InsufficientPermissionsOpenTableException ex)
                    {
                        // A permissions failure gets its own message; all other failures show the
                        // generic cannot-open message, and in both cases null is returned.
                        MessageBoxHelper.ShowErrorMesssageBox(Logger, Resources.InsufficientPermissionToOpenEventTable, ex.Message, Resources.ALRSCannotOpenEventLayer, null);
                    }
                    catch (Exception ce)
                    {
                        MessageBoxHelper.ShowErrorMesssageBox(Logger, ce, Resources.ALRSCannotOpenEventLayer, null);
                    }
                }

                return _layer;
            }
            // Lets a caller replace or clear the cached layer; after clearing, the next read
            // builds it again.
            set { _layer = value; }
        }

        #endregion
    }
}
