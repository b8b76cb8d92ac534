/*
 * Presents one Lrs record as a node in the catalog tree, with its networks as LrsGxNetwork child
 * nodes, its icons and menus, and its delete, rename and properties actions. The catalog first
 * calls Attach, which supplies the parent database node. The feature workspace is read lazily from
 * that parent and cached, and every repository call goes through it. The child list is built on
 * demand from Lrs.Networks by Children, HasChildren or Refresh, and each rebuild detaches and
 * disposes the old children. Delete and Rename run inside a workspace edit session and operation,
 * which is stopped without saving when an exception is caught. Two COM-registered menu classes
 * supply the items for the node's context menu and New menu.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Forms;
using ESRI.Solutions.AdvancedLRS.UI.Properties;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    [ComVisible(true)]
    [Guid("f19e81f0-c870-47ae-8bc9-0b9642579fb5")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.AdvancedLRS.UI.LrsGxObject")]
    public class LrsGxObject : IGxObject, IGxObjectUI, IGxObjectEdit, IGxObjectContainer, IDisposable
    {
        #region Private Members

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// GDI bitmap handles created in the constructor and freed only in Dispose; the image
        /// properties pass them to the catalog as integers.
        /// </summary>
        private IntPtr _hLargeBitmap;
        private IntPtr _hSmallBitmap;
        /// <summary>
        /// Cached workspace taken from the parent database node; Dispose clears it, and so does
        /// RefreshLrs after a failed read, so the next read of FeatureWorkspace fetches it again.
        /// </summary>
        private IFeatureWorkspace _featureWorkspace;

        private IGxCatalog _catalog;
        /// <summary>
        /// Null means not yet loaded, while an empty list means loaded with no networks;
        /// LoadChildren fills it and AddChild may create it.
        /// </summary>
        private List<LrsGxNetwork> _children;

        /// <summary>
        /// Kept and returned as is by DatasetName; nothing else in this class reads it.
        /// </summary>
        private IDatasetName _datasetName;

        #endregion

        #region Properties

        /// <summary>
        /// The record this node shows; RefreshLrs replaces it with a fresh copy read by its LrsId.
        /// </summary>
        public Lrs Lrs { get; set; }

        /// <summary>
        /// Parent must be an IGxDatabase set through Attach. Without such a parent it returns null
        /// without caching. If the parent's workspace is null or is not an IFeatureWorkspace, it
        /// logs and caches null, so the lookup repeats on the next read.
        /// </summary>
        internal IFeatureWorkspace FeatureWorkspace
        {
            get
            {
                if (_featureWorkspace == null)
                {
                    var dbObj = this.Parent as IGxDatabase;
                    if (dbObj == null)
                    {
                        Logger.Debug("Something is wrong, parent gxDatabase object cannot be null!");
                        return null;
                    }

                    if (dbObj.Workspace == null)
                        Logger.Debug("Something is wrong, gxDatabase.Workspace object cannot be null!");

                    if (!(dbObj.Workspace is IFeatureWorkspace))
                        Logger.Debug("Something is wrong, gxDatabase.Workspace object must implement IFeatureWorkspace!");

                    _featureWorkspace = dbObj.Workspace as IFeatureWorkspace;
                }

                return _featureWorkspace;
            }
        }

        #endregion

        /// <summary>
        /// Converts the embedded icons to GDI bitmaps using white as the background color; this
        /// object owns the handles until Dispose deletes them.
        /// </summary>
        public LrsGxObject()
        {
            _hLargeBitmap = Properties.Resources.LrsLargeIcon.GetHbitmap(Color.White);
            _hSmallBitmap = Properties.Resources.LrsSmallIcon.GetHbitmap(Color.White);
        }

        /// <summary>
        /// Finalizer path: releases the children and the GDI handles even when Dispose was never
        /// called.
        /// </summary>
        ~LrsGxObject()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Both paths run the same teardown: children are detached and disposed, references are
        /// dropped, and each bitmap handle is deleted once and its field set to zero, so a second
        /// call skips it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            ReleaseChildren();
            _children = null;

            Parent = null;
            _catalog = null;
            _featureWorkspace = null;
            Lrs = null;

            if (_hLargeBitmap != IntPtr.Zero)
            {
                SafeNativeMethods.DeleteObject(_hLargeBitmap);
                _hLargeBitmap = IntPtr.Zero;
            }

            if (_hSmallBitmap != IntPtr.Zero)
            {
                SafeNativeMethods.DeleteObject(_hSmallBitmap);
                _hSmallBitmap = IntPtr.Zero;
            }
        }

        #region igxObject realization

        /// <summary>
        /// Must run before the node is used, because FeatureWorkspace reads the workspace from this
        /// parent and FullName needs the catalog.
        /// </summary>
        public void Attach(IGxObject parent, IGxCatalog catalog)
        {
            Parent = parent;
            _catalog = catalog;
        }

        public string BaseName
        {
            get { return Name; }
        }

        public string Category
        {
            get { return "Advanced LRS"; }
        }

        /// <summary>
        /// Returns null here and in InternalObjectName, so the node gives the catalog no class ID
        /// or name object.
        /// </summary>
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
        /// Uses _catalog, so it works only between Attach and Detach.
        /// </summary>
        public string FullName
        {
            get { return _catalog.ConstructFullName(this); }
        }

        public IName InternalObjectName
        {
            get { return null; }
        }

        /// <summary>
        /// Reads the cached field, not the FeatureWorkspace property, so it stays false until
        /// something has resolved the workspace.
        /// </summary>
        public bool IsValid
        {
            get { return _featureWorkspace != null; }
        }

        public string Name { get; internal set; }

        public IGxObject Parent { get; private set; }

        /// <summary>
        /// Reloads the record and rebuilds the children, showing any error in a dialog. The catalog
        /// is told of the refresh even when loading failed, so the tree redraws with whatever state
        /// is left.
        /// </summary>
        public void Refresh()
        {
            try
            {
                RefreshLrs();
                LoadChildren();
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
            }

            if (_catalog != null)
                _catalog.ObjectRefreshed(this);
        }

        #endregion

        #region igxObjectUI realization

        /// <summary>
        /// When Lrs.IsLrsUpgradeRequired() is true an upgrade menu is returned; otherwise it
        /// returns the GUID carried by LrsGxObjectMenu below. Lrs must be set before the catalog
        /// asks for this menu.
        /// </summary>
        public UID ContextMenu
        {
            get
            {
                if (Lrs.IsLrsUpgradeRequired())
                {
                    var ctxMenuUpgrade = new UIDClass();
                    ctxMenuUpgrade.Value = @"{ba6f9519-7d2a-4a00-a5ac-70fd8d085382}";
                    return ctxMenuUpgrade;
                }

                var ctxMenu = new UIDClass();
                ctxMenu.Value = @"{3703ae3c-43d6-4afa-a0df-5ab58e7eeb41}";
                return ctxMenu;
            }
        }

        /// <summary>
        /// The handle is passed as an int, as the interface requires; the selected variants reuse
        /// the same bitmap.
        /// </summary>
        public int LargeImage
        {
            get { return _hLargeBitmap.ToInt32(); }
        }

        public int LargeSelectedImage
        {
            get { return _hLargeBitmap.ToInt32(); }
        }

        /// <summary>
        /// Matches the Guid attribute of LrsGxObjectNewMenu below.
        /// </summary>
        public UID NewMenu
        {
            get { return new UIDClass { Value = "{ba6ec034-a969-41be-bba1-86bbbe4c9f5f}" }; }
        }

        public int SmallImage
        {
            get { return _hSmallBitmap.ToInt32(); }
        }

        public int SmallSelectedImage
        {
            get { return _hSmallBitmap.ToInt32(); }
        }

        #endregion

        #region IGxObjectEdit part

        public bool CanCopy()
        {
            return false;
        }

        /// <summary>
        /// Delete is offered only for a record with no networks; reading HasChildren may load the
        /// children first.
        /// </summary>
        public bool CanDelete()
        {
            return !HasChildren;
        }

        public bool CanRename()
        {
            return true;
        }

        /// <summary>
        /// Removes the record from storage, then asks the parent container to drop this node. It
        /// returns quietly if Lrs or the workspace is missing. On any exception the edit session
        /// stops without saving and the error is shown.
        /// </summary>
        public void Delete()
        {

            WorkspaceEditing edit = null;
            try
            {
                if (this.Lrs == null || FeatureWorkspace == null) return;

                // The session opens before the repository call so that StopEditing(false) in the
                // catch can discard the delete.
                edit = new WorkspaceEditing(Lrs.FeatureWorkspace as IWorkspaceEdit2);
                edit.StartEditing(true);
                edit.StartEditOperation();

                var lrsRepository = new LrsRepository(FeatureWorkspace, this.Lrs.UserSchemaPrefix);

                lrsRepository.Delete(Lrs);
                var childContainer = this.Parent as IGxObjectContainer;
                if (childContainer != null) childContainer.DeleteChild(this);

                edit.StopEditOperation();
                edit.StopEditing(true);
            }
            catch (Exception ex)
            {
                if (edit != null) edit.StopEditing(false);
                MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
            }
        }

        /// <summary>
        /// Opens the properties dialog modally on the General tab, owned by the main window, and
        /// does nothing in the engine-only product. After the dialog closes, Refresh reloads the
        /// record so that changes made in the dialog appear in the tree.
        /// </summary>
        public void EditProperties(int hParent)
        {
            try
            {
                if (this.Lrs == null || FeatureWorkspace == null) return;
                if (ProductEnvironment.GetProductType() == ProductType.EngineOnly) return;

                var ctrl = new LrsPropertiesForm2();
                ctrl.ActiveTab = LrsPropertiesForm2.LrsPropertiesTab.General;
                ctrl.LrsWorkspace = FeatureWorkspace;
                ctrl.LRS = Lrs;

                ctrl.ShowDialog(new Win32WindowWrapper(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle));

                Refresh();
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
            }
        }

        /// <summary>
        /// Checks the new name with the setup controller's general-properties check. On failure it
        /// shows that controller's message and saves nothing.
        /// </summary>
        public void Rename(string newShortName)
        {
            WorkspaceEditing edit = null;
            try
            {
                if (Lrs == null || FeatureWorkspace == null) return;

                var setupCtrl = new AlrsSetupController(FeatureWorkspace);
                var bValidate = setupCtrl.ValidateWizardPage2_GeneralProperties(newShortName);

                // if data validation failed, show the error message and skip other logic
                if (!bValidate)
                {
                    MessageBox.Show(new Win32WindowWrapper(Process.GetCurrentProcess().MainWindowHandle), setupCtrl.ValidationErrorMsg, Resources.Error,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return;
                }

                edit = new WorkspaceEditing(Lrs.FeatureWorkspace as IWorkspaceEdit2);
                edit.StartEditing(true);
                edit.StartEditOperation();

                // Lrs.Name is set first because the repository update writes it; the node's own
                // Name changes only after Update returns.
                Lrs.Name = newShortName;

                var lrsRepository = new LrsRepository(FeatureWorkspace, this.Lrs.UserSchemaPrefix);
                lrsRepository.Update(Lrs);

                Name = newShortName;

                edit.StopEditOperation();
                edit.StopEditing(true);
            }
            catch (Exception ex)
            {
                if (edit != null) edit.StopEditing(false);
                MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
            }
        }

        #endregion

        #region IGxObjectContainer part

        /// <summary>
        /// Accepts only LrsGxNetwork nodes that carry a network and returns null for anything else.
        /// Children are matched by NetworkId: with nodes for networks 1 and 2, adding another node
        /// for network 2 returns the existing one, and the new node is neither attached nor stored.
        /// </summary>
        public IGxObject AddChild(IGxObject child)
        {
            var gxChild = child as LrsGxNetwork;
            if (gxChild == null || gxChild.LrsNetwork == null)
                return null;

            // Creating the list here means a later Children or HasChildren read sees a non-null
            // list and does not load from Lrs.Networks.
            if (_children == null)
                _children = new List<LrsGxNetwork>();

            try
            {
                // check if this gxchild and underlying network are already exists - if yes - return the existing child
                foreach (var item in _children)
                {
                    if (item == null || item.LrsNetwork == null) continue;
                    if (item.LrsNetwork.NetworkId == gxChild.LrsNetwork.NetworkId) return item;
                }

                gxChild.Attach((IGxObject)this, _catalog);
                _children.Add(gxChild);
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
            }

            return child;
        }

        public bool AreChildrenViewable
        {
            get { return true; }
        }

        /// <summary>
        /// Builds the list on first use and converts it for the catalog. Returns null when Lrs or
        /// the workspace is missing, or when loading throws.
        /// </summary>
        public IEnumGxObject Children
        {
            get
            {
                if (Lrs == null || FeatureWorkspace == null)
                    return null;

                try
                {
                    if (_children == null)
                        LoadChildren();

                    return GxHelper.ConvertGxObjectList(_children);
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
                }

                return null;
            }
        }

        /// <summary>
        /// The network is first removed from the record and saved, then removed from the child
        /// list, and the catalog is notified last. If the save throws, the child stays in the list
        /// and the catalog is not told.
        /// </summary>
        public void DeleteChild(IGxObject child)
        {
            try
            {
                DeleteChildFromRepository(child);
                DeleteChildFromChildrenList(child);

                _catalog.ObjectDeleted(child);
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
            }
        }

        /// <summary>
        /// Loads the children on first read so the answer reflects Lrs.Networks; returns false when
        /// Lrs is null or no network node exists.
        /// </summary>
        public bool HasChildren
        {
            get
            {
                if (Lrs == null)
                    return false;

                if (_children == null)
                {
                    try
                    {
                        LoadChildren();
                    }
                    catch (Exception ex)
                    {
                        MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
                    }
                }

                return _children != null && _children.Count > 0;
            }
        }

        #endregion 

        #region IGxObject members

        /// <summary>
        /// Throws NotSupportedException, as Type does below; callers cannot rely on either.
        /// </summary>
        public IDataset Dataset
        {
            get
            {
                Logger.Trace("LrsGxObject.Dataset is called");
                throw new NotSupportedException();
            }
        }

        public IDatasetName DatasetName
        {
            get
            {
                Logger.Trace("LrsGxObject.DatasetName.get is called");
                return _datasetName;
            }
            set
            {
                Logger.Trace("LrsGxObject.DatasetName.set is called");
                _datasetName = value;
            }
        }

        public esriDatasetType Type
        {
            get
            {
                Logger.Trace("LrsGxObject.Type is called");
                throw new NotSupportedException();
            }
        }

        #endregion

        #region private methods
        /// <summary>
        /// Replaces Lrs with a fresh copy read by its LrsId. If the read throws, the second attempt
        /// first resolves the workspace again from the parent. A second failure is only logged, and
        /// the old Lrs stays.
        /// </summary>
        internal void RefreshLrs()
        {
            if (Lrs == null) return;
            try
            {
                Lrs = LrsRepository.GetSingleByObjectId(this.FeatureWorkspace, Lrs.LrsId, Lrs.UserSchemaPrefix);
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
                _featureWorkspace = null; //try recieveng ws again
                try
                {
                    Lrs = LrsRepository.GetSingleByObjectId(this.FeatureWorkspace, Lrs.LrsId, Lrs.UserSchemaPrefix);
                }
                catch (Exception e)
                {
                    Logger.ErrorException(e.Message, e);
                }
            }
        }

        /// <summary>
        /// An existing list is emptied through ReleaseChildren, which detaches and disposes each
        /// old node. Then one node, named after its network, is attached for each entry in
        /// Lrs.Networks. Errors, including a null Lrs, are logged and leave the nodes built so far.
        /// </summary>
        private void LoadChildren()
        {
            if (_children == null)
                _children = new List<LrsGxNetwork>();
            else
                ReleaseChildren();

            try
            {
                // networks here
                foreach (var network in Lrs.Networks)
                {
                    var gxChild = new LrsGxNetwork()
                    {
                        LrsNetwork = network,
                        Name = network.Name
                    };

                    gxChild.Attach(this, _catalog);
                    _children.Add(gxChild);
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Skips null entries. The list object itself is kept and emptied rather than replaced.
        /// </summary>
        private void ReleaseChildren()
        {
            if (_children == null) return;
            foreach (var item in _children)
            {
                if (item == null) continue;
                item.Detach();
                item.Dispose();
            }

            _children.Clear();
        }

        /// <summary>
        /// Removes every network with the child's NetworkId and saves the record outside any edit
        /// session. Nothing changes when the child is not an LrsGxNetwork with a network.
        /// </summary>
        private void DeleteChildFromRepository(IGxObject child)
        {
            var gxChild = child as LrsGxNetwork;
            if (Lrs == null || gxChild == null || gxChild.LrsNetwork == null)
                return;

            Lrs.Networks.RemoveAll(nv => nv.NetworkId == gxChild.LrsNetwork.NetworkId);

            var lrsRepository = new LrsRepository(FeatureWorkspace, this.Lrs.UserSchemaPrefix);
            lrsRepository.Update(Lrs);
        }

        /// <summary>
        /// Compares by reference and removes only the first match. The child is detached even when
        /// it was not in the list.
        /// </summary>
        private void DeleteChildFromChildrenList(IGxObject child)
        {
            if (_children == null || child == null) return;

            for (int index = 0; index < _children.Count; index++)
            {
                if (child == _children[index])
                {
                    _children.RemoveAt(index);
                    break;
                }
            }

            child.Detach();
        }

        #endregion
    }

    /// <summary>
    /// Context menu whose Guid is the value LrsGxObject.ContextMenu returns when no upgrade is
    /// needed.
    /// </summary>
    [ComVisible(true)]
    [Guid("3703ae3c-43d6-4afa-a0df-5ab58e7eeb41")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.AdvancedLRS.UI.LrsGxObjectMenu")]
    public sealed class LrsGxObjectMenu : ESRI.ArcGIS.ADF.BaseClasses.BaseMenu
    {
        #region COM Registration Function(s)
        /// <summary>
        /// Called during COM registration to add the class to the GxCommandBars and MxCommandBars
        /// categories.
        /// </summary>
        [ComRegisterFunction()]
        [ComVisible(false)]
        static void RegisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryRegistration(registerType);
        }

        [ComUnregisterFunction()]
        [ComVisible(false)]
        static void UnregisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryUnregistration(registerType);
        }

        private static void ArcGISCategoryRegistration(Type registerType)
        {
            // The doubled braces produce literal braces, giving a key of the form
            // HKEY_CLASSES_ROOT\CLSID\{guid}.
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            ESRI.ArcGIS.ADF.CATIDs.GxCommandBars.Register(regKey);
            ESRI.ArcGIS.ADF.CATIDs.MxCommandBars.Register(regKey);
        }

        private static void ArcGISCategoryUnregistration(Type registerType)
        {
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            ESRI.ArcGIS.ADF.CATIDs.GxCommandBars.Unregister(regKey);
            ESRI.ArcGIS.ADF.CATIDs.MxCommandBars.Unregister(regKey);
        }
        #endregion
        /// <summary>
        /// The product type is checked twice, so the New menu, the two wizard commands and
        /// Properties appear only outside the engine-only product. Delete, rename, refresh and LRS
        /// JTX are always present.
        /// </summary>
        public LrsGxObjectMenu()
        {
            AddItem("esriCatalogUI.DeleteMenuItem");
            AddItem("esriCatalogUI.RenameMenuItem");
            AddItem("esriCatalogUI.RefreshMenuItem");
            BeginGroup(); //Separator
            if (ProductEnvironment.GetProductType() != ProductType.EngineOnly)
            {
                AddItem("esriCatalogUI.FileNewMenu");

                AddItem("{76789EC2-5E53-47BF-98EA-A22BFCD93DBB}"); //Add Networks Using Wizard

                AddItem("{C516632C-3B44-4068-8BEF-91EA422F573F}"); //Add Data to Existing LRS
            }
            AddItem("{f6c183b0-8f9b-4ce8-99bc-e321cc33d920}"); //LRS JTX
            BeginGroup(); //Separator
            if (ProductEnvironment.GetProductType() != ProductType.EngineOnly)
            {
                AddItem("esriCatalogUI.PropertiesMenuItem");
            }
        }

        public override string Caption
        {
            get { return Resources.ALRSMenu; }
        }

        public override string Name
        {
            get { return "ALRSGxObjectMenu"; }
        }
    }

    /// <summary>
    /// New menu whose Guid matches the value LrsGxObject.NewMenu returns.
    /// </summary>
    [ComVisible(true)]
    [Guid("ba6ec034-a969-41be-bba1-86bbbe4c9f5f")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.AdvancedLRS.UI.LrsGxObjectNewMenu")]
    public sealed class LrsGxObjectNewMenu : ESRI.ArcGIS.ADF.BaseClasses.BaseMenu
    {
        #region COM Registration Function(s)
        [ComRegisterFunction()]
        [ComVisible(false)]
        static void RegisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryRegistration(registerType);
        }

        [ComUnregisterFunction()]
        [ComVisible(false)]
        static void UnregisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryUnregistration(registerType);
        }

        private static void ArcGISCategoryRegistration(Type registerType)
        {
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            ESRI.ArcGIS.ADF.CATIDs.GxCommandBars.Register(regKey);
            ESRI.ArcGIS.ADF.CATIDs.MxCommandBars.Register(regKey);
        }

        private static void ArcGISCategoryUnregistration(Type registerType)
        {
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            ESRI.ArcGIS.ADF.CATIDs.GxCommandBars.Unregister(regKey);
            ESRI.ArcGIS.ADF.CATIDs.MxCommandBars.Unregister(regKey);
        }
        #endregion

        /// <summary>
        /// Its only command is added outside the engine-only product, so in that product the menu
        /// is empty.
        /// </summary>
        public LrsGxObjectNewMenu()
        {
            if (ProductEnvironment.GetProductType() != ProductType.EngineOnly)
            {
                AddItem("{6cb51116-488d-4eec-9c5f-7561aa6a1e49}"); //LRS JTX
            }
        }

        public override string Caption
        {
            get { return Resources.ALRSNewMenu; }
        }

        public override string Name
        {
            get { return "LrsGxObjectNewMenu"; }
        }
    }



}
