/*
 * Presents an LRS intersection class as an item in the catalog tree and supplies its context menu.
 * LrsGxIntersectionClass is attached under an LrsGxNetwork parent, which sits under an LrsGxObject
 * holding the Lrs. Most operations walk this two-level parent chain to reach the Lrs, its network
 * and its feature workspace, and they return early when a link is missing. Delete, Rename and
 * property edits run inside workspace edit sessions and persist through LrsRepository. The Layer
 * property lazily builds a feature layer from a dynamically produced feature class, and the
 * ContextMenu UID names LrsGxIntersectionClassMenu by its Guid.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using ESRI.Solutions.AdvancedLRS.UI.Forms;
using ESRI.Solutions.AdvancedLRS.UI.Properties;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.esriSystem;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using NLog;
using ILayer = ESRI.ArcGIS.Carto.ILayer;
using FeatureLayer = ESRI.ArcGIS.Carto.FeatureLayerClass;
using IFeatureLayer = ESRI.ArcGIS.Carto.IFeatureLayer;
using IDataset = ESRI.ArcGIS.Geodatabase.IDataset;
using IFeatureClass = ESRI.ArcGIS.Geodatabase.IFeatureClass;
using IFeatureWorkspace = ESRI.ArcGIS.Geodatabase.IFeatureWorkspace;
using IWorkspaceEdit2 = ESRI.ArcGIS.Geodatabase.IWorkspaceEdit2;
using UID = ESRI.ArcGIS.esriSystem.UID;

namespace ESRI.Solutions.AdvancedLRS.UI
{
  [Guid("18731849-E8AA-43E8-9D36-E8717F664807")]
  [ClassInterface(ClassInterfaceType.None)]
  [ProgId("ESRI.Solutions.AdvancedLRS.UI.LrsGxIntersectionClass")]
  [ComVisible(true)]
  public class LrsGxIntersectionClass : IGxObject, IGxObjectUI, IGxObjectEdit, IGxLayer, IDisposable
  {
    /// <summary>
    /// One logger shared by all instances and handed to the error message helper whenever an
    /// operation fails.
    /// </summary>
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// GDI bitmap handles created in the constructor and released in Dispose; only the enabled pair
    /// is handed to the catalog by the image properties.
    /// </summary>
    private IntPtr _hEnabledLargeBitmap;
    private IntPtr _hEnabledSmallBitmap;
    private IntPtr _hDisabledLargeBitmap;
    private IntPtr _hDisabledSmallBitmap;

    /// <summary>
    /// Set by Attach and cleared by Detach or Dispose; FullName, Refresh and EditProperties
    /// dereference it, so they need an attached object.
    /// </summary>
    private IGxCatalog _catalog;
    /// <summary>
    /// Cache for the Layer getter; null means the layer has not been built yet or the last attempt
    /// to build it produced nothing.
    /// </summary>
    private ILayer _layer;
    private IntersectionClass _intersectionClass;

    /// <summary>
    /// Taken from the parent LrsGxNetwork through the IfNotNull helper when the parent has that
    /// type.
    /// </summary>
    internal IFeatureWorkspace FeatureWorkspace
    {
      get
      {
        return ((Parent as LrsGxNetwork)
          .IfNotNull(parentLrsGxNetwork => parentLrsGxNetwork.FeatureWorkspace));
      }
    }

    public IntersectionClass LrsIntersectionClass
    {
      get { return _intersectionClass; }
      // Assigning a non-null class also copies its name into Name so the catalog label follows the
      // model; assigning null leaves Name as it was.
      set
      {
        _intersectionClass = value;
        if (_intersectionClass != null)
        {
          Name = _intersectionClass.Name;
        }
      }
    }

    /// <summary>
    /// Each GetHbitmap call creates a new GDI bitmap, using white as the background for transparent
    /// pixels; such handles must be freed with DeleteObject, which Dispose does.
    /// </summary>
    public LrsGxIntersectionClass()
    {
      _hEnabledLargeBitmap = Resources.IntersectionFeatureClass32.GetHbitmap(Color.White);
      _hEnabledSmallBitmap = Resources.IntersectionFeatureClass16.GetHbitmap(Color.White);
      _hDisabledLargeBitmap = Resources.IntersectionFeatureClassInvalid32.GetHbitmap(Color.White);
      _hDisabledSmallBitmap = Resources.IntersectionFeatureClassInvalid16.GetHbitmap(Color.White);
    }

    /// <summary>
    /// Frees the bitmap handles when Dispose was never called explicitly.
    /// </summary>
    ~LrsGxIntersectionClass()
    {
      Dispose(false);
    }

    #region IDisposable Implementation

    public void Dispose()
    {
      Dispose(true);
      // The finalizer is skipped after explicit disposal because the handles are already freed.
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The explicit and finalizer paths run the same steps; each handle is zeroed after deletion,
    /// so a second call skips it and no handle is freed twice.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      Parent = null;
      _catalog = null;

      _layer = null;
      _intersectionClass = null;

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

    #region IGxObject Implementation

    /// <summary>
    /// The parent passed here must be an LrsGxNetwork for the workspace, layer, edit and rename
    /// logic to find the Lrs.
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
      get { return Resources.LRSIntersectionClassCategory; }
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

    public string FullName
    {
      // Delegates to the catalog, so it needs Attach to have been called.
      get { return _catalog.ConstructFullName(this); }
    }

    public IName InternalObjectName
    {
      get
      {
        try
        {
          // Reading Layer here may build and cache the layer on first use; any exception is logged
          // and null is returned.
          return ((Layer as IDataset).IfNotNull(layerDataset => layerDataset.FullName));
        }
        catch (Exception e)
        {
          Logger.ErrorException("LrsGxEvent.InternalObjectName", e);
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
    /// Tells the catalog this item was refreshed; needs Attach.
    /// </summary>
    public void Refresh()
    {
      _catalog.ObjectRefreshed(this);
    }

    #endregion

    #region IGxObjectUI Implementation

    public UID ContextMenu
    {
      // This value is the Guid of LrsGxIntersectionClassMenu below, so the catalog shows that menu
      // for this item.
      get { return new UIDClass { Value = "{75EE285F-C545-4559-A77F-6E1D8202F911}" }; }
    }

    /// <summary>
    /// Selected and unselected states share the same enabled bitmap; the handle is passed as an
    /// int, as the interface requires.
    /// </summary>
    public int LargeImage
    {
      get { return _hEnabledLargeBitmap.ToInt32(); }
    }

    public int LargeSelectedImage
    {
      get { return _hEnabledLargeBitmap.ToInt32(); }
    }

    public UID NewMenu
    {
      get { return null; }
    }

    public int SmallImage
    {
      get { return _hEnabledSmallBitmap.ToInt32(); }
    }

    public int SmallSelectedImage
    {
      get { return _hEnabledSmallBitmap.ToInt32(); }
    }

    #endregion

    #region IGxObjectEdit Implementation
    public bool CanCopy()
    {
      return true;
    }

    public bool CanDelete()
    {
      return true;
    }

    public bool CanRename()
    {
      return false;
    }

    public void Delete()
    {
      WorkspaceEditing editing = null;

      try
      {
        // The edit session is opened on the workspace of the Lrs two levels up, and the edits are
        // saved only after DeleteChild returns; if any step throws, the session stops without
        // saving and the error is shown.
        var parentLrsGxNetwork = Parent as LrsGxNetwork;
        editing = new WorkspaceEditing((((parentLrsGxNetwork.Parent as LrsGxObject)).Lrs.FeatureWorkspace) as
          IWorkspaceEdit2);
        editing.StartEditing(true);
        editing.StartEditOperation();

        if (parentLrsGxNetwork != null)
        {
          parentLrsGxNetwork.DeleteChild(this);

          editing.StopEditOperation();
          editing.StopEditing(true);
        }
        else
        {
          editing.StopEditing(false);
        }
      }
      catch (Exception e)
      {

        if (editing != null)
        {
          editing.StopEditing(false);
        }

        MessageBoxHelper.ShowErrorMesssageBox(Logger, e);
      }
    }

    public void EditProperties(int hParent)
    {
      // Nothing happens without a loaded model or a complete parent chain of LrsGxNetwork with
      // LrsNetwork, LrsGxObject and an Lrs with networks.
      if (_intersectionClass == null) return;

      try
      {
        var parentLGN = Parent as LrsGxNetwork;
        if (parentLGN == null || parentLGN.LrsNetwork == null) return;

        var parentLrsGxObject = parentLGN.Parent as LrsGxObject;
        if (parentLrsGxObject == null) return;

        var lrs = parentLrsGxObject.Lrs;
        if ((lrs == null) || (lrs.Networks == null)) return;

        var name = _intersectionClass.Name;
        // The dialog edits a clone, so cancelling or a failure leaves the shown object untouched;
        // the original name is kept to detect a rename afterwards.
        var copy = _intersectionClass.Clone();

        var lrsRepository = new LrsRepository(parentLGN.FeatureWorkspace, lrs.UserSchemaPrefix);
        var form = new IntersectionClassSetupForm(
          new IntersectionClassSetupController(lrs, parentLGN.LrsNetwork, lrsRepository, copy)
          {
            IntersectionClassSetupDialogTitle = "LRS Intersection Class Properties"
          });

        // The host's main window becomes the owner so the modal form stays above it.
        IntPtr mainWindowHandle = Process.GetCurrentProcess().MainWindowHandle;
        if (form.ShowDialog(new Win32WindowWrapper(mainWindowHandle)) == System.Windows.Forms.DialogResult.OK)
        {
          // On OK the edited clone replaces the model, then the catalog selection moves to the
          // first child of the parent network whose name matches the edited class.
          _intersectionClass = copy;

          var parentCatalog = _catalog;
          var parentArray = parentLGN.Children as IGxObjectArray;
          if (parentArray != null)
          {
            for (var i = 0; i < parentArray.Count; i++)
            {
              if (parentArray.get_Item(i).Name == _intersectionClass.Name)
              {
                parentCatalog.Selection.SetLocation(parentArray.get_Item(i), null);
                break;
              }
            }
          }

          // Only a changed name updates Name and raises ObjectChanged; for example, renaming A to
          // B in the dialog leaves name as A and _intersectionClass.Name as B, so the label is
          // refreshed.
          if (name != _intersectionClass.Name)
          {
            Name = _intersectionClass.Name;
            parentCatalog.ObjectChanged(this);
          }
        }
        else
        {
          // On cancel the parent network is refreshed so its children reload.
          parentLGN.Refresh();
        }
      }
      catch (Exception e)
      {
        // After showing the error, the parent network is refreshed to bring the tree back in line
        // with stored data.
        MessageBoxHelper.ShowErrorMesssageBox(Logger, e);

        var parent = Parent as LrsGxNetwork;
        parent?.Refresh();
      }
    }

    #region Persistence

    /// <summary>
    /// Writes the whole Lrs, not only this class, through LrsRepository using the parent network's
    /// workspace and the Lrs user schema prefix; returns without writing if any link of the parent
    /// chain is missing.
    /// </summary>
    private void SaveParentLrs()
    {
      //If something went wrong with loading of the Lrs object or the object is not on LrsGxObject level, do not save.
      var parentLrs = (((Parent as LrsGxNetwork)
        .IfNotNull(parentLGN => parentLGN.Parent as LrsGxObject))
        .IfNotNull(parentLrsGxObject => parentLrsGxObject.Lrs));

      if (parentLrs == null)
      {
        return;
      }

      var lrsRepository = new LrsRepository(FeatureWorkspace, parentLrs.UserSchemaPrefix);
      lrsRepository.Update(parentLrs);
    }
    #endregion

    public void Rename(string newShortName)
    {
      WorkspaceEditing editing = null;

      try
      {
        // Returns early for a null model or an unchanged name, and later for a parent network
        // without LrsNetwork or a missing Lrs.
        if ((_intersectionClass == null) || (_intersectionClass.Name == newShortName))
        {
          return;
        }

        //If something went wrong with loading of the Lrs object or the object is not on LrsGxObject level, do not save.
        var parentLrs = ((Parent as LrsGxNetwork)
          .If(parentLGN => parentLGN.LrsNetwork != null)
          .IfNotNull(parentLrsGxNetwork => parentLrsGxNetwork.Parent as LrsGxObject))
          .IfNotNull(parentLrsGxObject => parentLrsGxObject.Lrs);

        if (parentLrs == null)
        {
          return;
        }

        // The new name must be unique among Lrs entities for this class id; otherwise a warning is
        // shown and nothing changes.
        if (parentLrs.IsLrsEntityNameUnique(LrsIntersectionClass.IntersectionClassId, newShortName) == false)
        {
          System.Windows.Forms.MessageBox.Show(
            Resources.SameIntersectionClassNameExists,
            Resources.IntersectionClassNameNotUnique,
            System.Windows.Forms.MessageBoxButtons.OK,
            System.Windows.Forms.MessageBoxIcon.Exclamation);
          return;
        }

        // The model name is set and the whole Lrs persisted inside one edit operation; this item's
        // Name changes only after Update succeeds.
        editing = new WorkspaceEditing((parentLrs.FeatureWorkspace) as IWorkspaceEdit2);
        editing.StartEditing(true);
        editing.StartEditOperation();

        LrsIntersectionClass.Name = newShortName;

        var lrsGdbRepository = new LrsRepository(FeatureWorkspace, parentLrs.UserSchemaPrefix);
        lrsGdbRepository.Update(parentLrs);

        //Update this GxObject's name
        Name = newShortName;

        editing.StopEditOperation();
        editing.StopEditing(true);
      }
      catch (Exception e)
      {

        // Stops the session without saving so the workspace keeps no half-finished edit.
        if (editing != null)
        {
          editing.StopEditing(false);
        }

        MessageBoxHelper.ShowErrorMesssageBox(Logger, e);
      }
    }
    #endregion

    #region IGxLayer Implementation

    public ILayer Layer
    {
      get
      {
        // The layer is built only when no cached layer exists and both model and parent are set;
        // once built, later reads return the cache. When the feature class is null or creation
        // throws, the cache stays null and the next read tries again.
        if ((_layer == null) && (LrsIntersectionClass != null) && (Parent != null))
        {
          var parentLGN = Parent as LrsGxNetwork;
          if (parentLGN == null) return null;

          var parentLrsGxObject = parentLGN.IfNotNull(parentLGN1 => (parentLGN1.Parent) as LrsGxObject);

          var lrs = parentLrsGxObject.IfNotNull(parentLrsGxObject1 => parentLrsGxObject1.Lrs);
          if (lrs == null)
          {
            return null;
          }

          try
          {
            IFeatureClass fc = DynamicFeatureClass.GetIntersectionFeatureClass(lrs, parentLGN.LrsNetwork, LrsIntersectionClass);
            if (fc != null)
            {
              var featLyr = new FeatureLayer();
              featLyr.FeatureClass = fc;
              featLyr.Name = LrsIntersectionClass.Name;

              _layer = featLyr;
            }
            else
            {
              _layer = null;
            }
          }
          catch (Core.Exceptions.InsufficientPermissionsOpenTableException ex)
          {
            // Missing table permissions get a dedicated message and other errors a generic one; in
            // both cases the getter returns null.
            MessageBoxHelper.ShowErrorMesssageBox(Logger,
             Resources.NoPermissionToOpenIntersectionFeatureClass, ex.Message, string.Format(Resources.ValueCannotOpenIntersectionLayer, ProductEnvironment.GetProductName()));
          }
          catch (Exception e)
          {
            MessageBoxHelper.ShowErrorMesssageBox(Logger, e, string.Format(Resources.ValueCannotOpenIntersectionLayer, ProductEnvironment.GetProductName()));
          }
        }

        return _layer;
      }
      // Lets callers replace or clear the cached layer; setting null forces a rebuild on the next
      // read.
      set { _layer = value; }
    }

    #endregion
  }

  /// <summary>
  /// Represents a ArcADF Custom Menu.
  /// </summary>
  [Guid("75EE285F-C545-4559-A77F-6E1D8202F911")]
  [ClassInterface(ClassInterfaceType.None)]
  [ProgId("ESRI.Solutions.AdvancedLRS.UI.LrsGxIntersectionClassMenu")]
  [ComVisible(true)]
  public sealed class LrsGxIntersectionClassMenu : BaseMenu
  {
    #region Registrar Functions
    /// <summary>
    /// Registers this custom menu with ArcGIS component categories.
    /// </summary>
    [ComRegisterFunction]
    [ComVisible(false)]
    private static void RegisterFunction(Type registerType)
    {
      // Required for ArcGIS Component Category Registrar support.
      ArcGISCategoryRegistration(registerType);
    }
    /// <summary>
    /// Unregisters this custom menu from ArcGIS component categories.
    /// </summary>
    [ComUnregisterFunction]
    [ComVisible(false)]
    private static void UnregisterFunction(Type registerType)
    {
      // Required for ArcGIS Component Category Registrar support.
      ArcGISCategoryUnregistration(registerType);
    }

    #region ArcGIS Component Category Registrar support
    #region Function: ArcGISCategoryRegistration(registerType)
    /// <summary>
    /// Required method for ArcGIS Component Category registration -
    /// Registers this class into categories of ArcGIS Controls
    /// </summary>
    /// <param name="registerType">The component the COM System Registrar is registering.</param>
    private static void ArcGISCategoryRegistration(Type registerType)
    {
      // The doubled braces in the format string yield literal braces, so a Guid such as
      // 75ee285f-c545-4559-a77f-6e1d8202f911 gives
      // HKEY_CLASSES_ROOT\CLSID\{75ee285f-c545-4559-a77f-6e1d8202f911}.
      string regKey = string.Format(@"HKEY_CLASSES_ROOT\CLSID\{{{0}}}", registerType.GUID);
      // Registering under both the Gx and Mx command bar categories makes the menu available to
      // ArcCatalog and to ArcMap.
      ESRI.ArcGIS.ADF.CATIDs.GxCommandBars.Register(regKey);
      ESRI.ArcGIS.ADF.CATIDs.MxCommandBars.Register(regKey);
    }
    #endregion
    #region Function: ArcGISCategoryUnregistration(registerType)
    /// <summary>
    /// Required method for ArcGIS Component Category unregistration -
    /// Unregisters this class from categories of ArcGIS Controls
    /// </summary>
    /// <param name="registerType">The component the COM System Registrar is unregistering.</param>
    private static void ArcGISCategoryUnregistration(Type registerType)
    {
      string regKey = string.Format(@"HKEY_CLASSES_ROOT\CLSID\{{{0}}}", registerType.GUID);
      // Removes the class from both categories, mirroring registration.
      ESRI.ArcGIS.ADF.CATIDs.GxCommandBars.Unregister(regKey);
      ESRI.ArcGIS.ADF.CATIDs.MxCommandBars.Unregister(regKey);
    }
    #endregion
    #endregion
    #endregion

    /// <summary>
    /// Items appear in insertion order, and each BeginGroup puts a separator before the next item:
    /// delete, rename, refresh, then copy and column export, then properties.
    /// </summary>
    public LrsGxIntersectionClassMenu()
    {
      AddItem("esriCatalogUI.DeleteMenuItem");
      AddItem("esriCatalogUI.RenameMenuItem");
      AddItem("esriCatalogUI.RefreshMenuItem");
      BeginGroup();
      AddItem("{f6c183b0-8f9b-4ce8-99bc-e321cc33d920}"); //Copy
      AddItem("{98573E3E-DCAE-4639-8305-F6C72EDB76EA}"); // Export column definition to csv.
      BeginGroup();
      AddItem("esriCatalogUI.PropertiesMenuItem");
    }

    public override string Caption
    {
      get { return Resources.ALRSIntersectionClassMenu; }
    }

    /// <summary>
    /// Fixed identifier for the menu, while Caption is the localized text from resources.
    /// </summary>
    public override string Name
    {
      get { return "LrsGxIntersectionClassMenu"; }
    }
  }
}
