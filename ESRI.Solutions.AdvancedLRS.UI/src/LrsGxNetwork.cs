/*
 * Presents one LRS network as a node in the ArcGIS Catalog tree, beneath a parent LrsGxObject that
 * supplies the Lrs and the feature workspace. The node lists the network's event tables and
 * intersection classes as child catalog nodes. LoadChildren builds these lazily from a network
 * record freshly fetched from the parent, and keeps them in two lists that ReleaseChildren
 * detaches and disposes. Delete, rename and property edits first check their preconditions,
 * warning through message boxes, then change data inside a WorkspaceEditing session and notify the
 * catalog. The network's feature layer is built on demand and cached until the name or the
 * properties change, and Attach must run before any member that uses the catalog.
 */
#region
 using System;
 using System.Collections.Generic;
 using System.Drawing;
 using System.Linq;
 using System.Runtime.InteropServices;
 using System.Windows.Forms;
 using ESRI.ArcGIS.ADF.BaseClasses;
 using ESRI.ArcGIS.Carto;
 using ESRI.ArcGIS.Catalog;
 using ESRI.ArcGIS.esriSystem;
 using ESRI.ArcGIS.Framework;
 using ESRI.ArcGIS.Geodatabase;
 using ESRI.Solutions.AdvancedLRS.Core;
 using ESRI.Solutions.AdvancedLRS.Core.DAL;
 using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
 using ESRI.Solutions.AdvancedLRS.Core.Utils;
 using ESRI.Solutions.AdvancedLRS.UI.Properties;
 using ESRI.Solutions.AdvancedLRS.UI.Utils;
 #endregion
namespace ESRI.Solutions.AdvancedLRS.UI
{
  [ComVisible(true)]
  [Guid("a4e1f962-d4a6-4f07-97ee-5bb7984f302a")]
  [ClassInterface(ClassInterfaceType.None)]
  [ProgId("ESRI.Solutions.AdvancedLRS.UI.LrsGxNetwork")]
  public sealed class LrsGxNetwork : IGxObject, IGxObjectUI, IGxObjectEdit, IGxObjectContainer, IGxLayer, IMetadata, IMetadataEdit, IDisposable
  {
    #region Logger
    /// <summary>
    /// Class-wide NLog logger that records the errors caught in the catalog callbacks below.
    /// </summary>
    private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
    #endregion
    #region Members

    /// <summary>
    /// GDI bitmap handles created in the constructor and owned by this instance; the standard pair
    /// is shown for ordinary networks and the derived pair for networks whose IsDerived flag is
    /// set.
    /// </summary>
    private IntPtr _hStandardLargeBitmap;
    private IntPtr _hStandardSmallBitmap;
    private IntPtr _hDerivedLargeBitmap;
    private IntPtr _hDerivedSmallBitmap;

    /// <summary>
    /// Set by Attach and cleared by Detach; used to build FullName and to send the ObjectChanged,
    /// ObjectRefreshed and ObjectDeleted notifications.
    /// </summary>
    private IGxCatalog _catalog;
    /// <summary>
    /// Cached feature layer; null means the Layer getter builds it again on its next read, so the
    /// Name setter and a successful property edit reset it to force a rebuild.
    /// </summary>
    private ILayer _layer;

    /// <summary>
    /// Child node lists stay null until LoadChildren or AddChild allocates them; Children and
    /// HasChildren read a null list as "not loaded yet" and trigger LoadChildren.
    /// </summary>
    private List<LrsGxEvent> _childEvents;
    private List<LrsGxIntersectionClass> _childIntersectionClasses;
    private string _name;

    #endregion

    #region Properties

    /// <summary>
    /// Available only when the parent is an LrsGxObject; a null result makes Layer, EditProperties,
    /// Rename and the repository updates stop early or fail.
    /// </summary>
    internal IFeatureWorkspace FeatureWorkspace
    {
      get
      {
        var gxLrs = Parent as LrsGxObject;
        if (gxLrs == null)
          return null;
        return gxLrs.FeatureWorkspace;
      }
    }

    #endregion

    #region ILrsGxNetwork members

    /// <summary>
    /// Network record shown by this node; LoadChildren replaces it with the parent's current record
    /// with the same NetworkId, and sets it to null when that id is no longer found.
    /// </summary>
    public Network LrsNetwork { get; set; }

    #endregion

    #region ILrsGxObject Members

    #region class constructor/destructor

    /// <summary>
    /// Class constructor.
    /// </summary>
    public LrsGxNetwork()
    {
      // GetHbitmap creates a new GDI handle drawn on a white background; each of the four handles
      // must be released with DeleteObject in Dispose.
      _hStandardLargeBitmap = Properties.Resources.ALRNetwork32.GetHbitmap(Color.White);
      _hStandardSmallBitmap = Properties.Resources.ALRNetwork16.GetHbitmap(Color.White);
      _hDerivedLargeBitmap = Properties.Resources.DerivedNetwork32.GetHbitmap(Color.White);
      _hDerivedSmallBitmap = Properties.Resources.DerivedNetwork16.GetHbitmap(Color.White);
    }

    /// <summary>
    /// Class destructor.
    /// </summary>
    ~LrsGxNetwork()
    {
      // The finalizer runs the same cleanup as Dispose, so the GDI handles are freed even when
      // Dispose is never called.
      Dispose(false);
    }

    #endregion
    #region class destructor
    /// <summary>
    /// Explicit public destructor to clean up the object.
    /// Call Dispose() to free unmanaged resources before destroying the
    /// managed resources within this object.
    /// 
    /// Suppress the finalize method to keep this object out of the
    /// finalize queue.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Explicit private destructor to clean up the object both managed
    /// and unmanaged resources.
    /// </summary>
    /// <param name="disposing">Flag for whether the class is disposing
    /// in addition to during finalization.</param>
    /// <remarks>
    /// Free up the per instance resources here and not in the finalize method.
    /// </remarks>
    private void Dispose(bool disposing)
    {
      // Children are detached and disposed while the lists still exist, and only then are the
      // lists dropped; the disposing flag is not checked, so both paths release everything.
      ReleaseChildren();
      _childEvents = null;
      _childIntersectionClasses = null;

      Parent = null;
      _catalog = null;
      _layer = null;

      // The following releases the unmanaged resource.
      if (_hStandardLargeBitmap != IntPtr.Zero)
      {
        // Each handle is zeroed after deletion, so a second Dispose call or a later finalizer run
        // skips it instead of deleting it twice.
        SafeNativeMethods.DeleteObject(_hStandardLargeBitmap);
        _hStandardLargeBitmap = IntPtr.Zero;
      }
      if (_hStandardSmallBitmap != IntPtr.Zero)
      {
        SafeNativeMethods.DeleteObject(_hStandardSmallBitmap);
        _hStandardSmallBitmap = IntPtr.Zero;
      }
      if (_hDerivedLargeBitmap != IntPtr.Zero)
      {
        SafeNativeMethods.DeleteObject(_hDerivedLargeBitmap);
        _hDerivedLargeBitmap = IntPtr.Zero;
      }
      if (_hDerivedSmallBitmap != IntPtr.Zero)
      {
        SafeNativeMethods.DeleteObject(_hDerivedSmallBitmap);
        _hDerivedSmallBitmap = IntPtr.Zero;
      }
    }
    #endregion
    /// <summary>
    /// IGxObject
    /// </summary>
    /// <param name="parent"></param>
    /// <param name="catalog"></param>
    public void Attach(IGxObject parent, IGxCatalog catalog)
    {
      // Must run before FullName, Refresh or any edit method, because those read _catalog or
      // Parent.
      Parent = parent;
      _catalog = catalog;
    }

    /// <summary>
    /// IGxObject
    /// </summary>
    public string BaseName
    {
      get { return Name; }
    }

    /// <summary>
    /// IGxObject
    /// </summary>
    public string Category
    {
      get { return Resources.ALRSNetwork; }
    }

    /// <summary>
    /// IGxObject
    /// </summary>
    public UID ClassID
    {
      get { return null; }
    }

    /// <summary>
    /// IGxObject
    /// </summary>
    public void Detach()
    {
      Parent = null;
      _catalog = null;
    }

    /// <summary>
    /// IGxObject
    /// </summary>
    public string FullName
    {
      get
      {
        // Delegates to the catalog, so it needs a prior Attach.
        return _catalog.ConstructFullName(this);
      }
    }

    /// <summary>
    /// IGxObject
    /// </summary>
    public IName InternalObjectName
    {
      get
      {
        try
        {
          // Reading Layer may build the layer on the spot; the result is the full name of the
          // layer's dataset, and any exception is logged and turns into null.
          IDataset dataset = Layer as IDataset;
          if (dataset != null)
            return dataset.FullName;
        }
        catch (Exception ex)
        {
          Logger.ErrorException("LrsGxNetwork.InternalObjectName", ex);
        }
        return null;
      }
    }

    /// <summary>
    /// IGxObject
    /// </summary>
    public bool IsValid
    {
      get { return true; }
    }

    public string Name
    {
      get
      {
        return _name;
      }
      internal set
      {
        // Only a real change clears the cached layer, so the next Layer read builds a layer
        // carrying the new name.
        if (_name != value)
        {
          _name = value;
          _layer = null;
        }
      }
    }

    /// <summary>
    /// IGxObject
    /// </summary>
    public IGxObject Parent { get; private set; }

    /// <summary>
    /// IGxObject
    /// </summary>
    public void Refresh()
    {
      // Load errors are shown to the user, but the catalog is notified of the refresh in every
      // case.
      try
      {
        LoadChildren();
      }
      catch (Exception ex)
      {
        MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
      }
      _catalog.ObjectRefreshed(this);
    }

    #endregion

    #region IGxObjectUI Members

    /// <summary>
    /// IGxObjectUI
    /// </summary>
    public UID ContextMenu
    {
      get
      {
        // The menu depends on the parent's Lrs: with no LrsGxObject parent, no Lrs, or an empty
        // SchemaVersion, the first UID is returned, and otherwise the second.
        Lrs lrs = null;
        var gxLrs = Parent as LrsGxObject;
        if (gxLrs != null)
          lrs = gxLrs.Lrs;
        if (lrs == null || string.IsNullOrEmpty(lrs.SchemaVersion))
        {
          var uid = new UIDClass();
          uid.Value = "{d123f22a-2d4d-412a-9eef-33c99d7b76ea}";
          return uid;
        }
        else
        {
          var uid = new UIDClass();
          uid.Value = "{E886C5BB-BF30-4AC7-8637-3394EE459830}";
          return uid;
        }
      }
    }

    /// <summary>
    /// IGxObjectUI
    /// </summary>
    public int LargeImage
    {
      get
      {
        // The derived icon is used only when a network is set and IsDerived is true, so a null
        // network shows the standard icon; the handle is passed to the catalog as an int through
        // ToInt32.
        if (LrsNetwork == null || !LrsNetwork.IsDerived)
          return _hStandardLargeBitmap.ToInt32();
        return _hDerivedLargeBitmap.ToInt32();
      }
    }

    /// <summary>
    /// IGxObjectUI
    /// </summary>
    public int LargeSelectedImage
    {
      get
      {
        // The selected image is the same bitmap as the unselected one.
        if (LrsNetwork == null || !LrsNetwork.IsDerived)
          return _hStandardLargeBitmap.ToInt32();
        return _hDerivedLargeBitmap.ToInt32();
      }
    }


    /// <summary>
    /// IGxObjectUI
    /// </summary>
    public UID NewMenu
    {
      get
      {
        var uid = new UIDClass();
        uid.Value = "{01fd8424-00c1-4dba-865a-b348ff913a0f}";
        return uid;
      }
    }

    /// <summary>
    /// IGxObjectUI
    /// </summary>
    public int SmallImage
    {
      get
      {
        if (LrsNetwork == null || !LrsNetwork.IsDerived)
          return _hStandardSmallBitmap.ToInt32();
        return _hDerivedSmallBitmap.ToInt32();
      }
    }

    /// <summary>
    /// IGxObjectUI
    /// </summary>
    public int SmallSelectedImage
    {
      get
      {
        if (LrsNetwork == null || !LrsNetwork.IsDerived)
          return _hStandardSmallBitmap.ToInt32();
        return _hDerivedSmallBitmap.ToInt32();
      }
    }

    #endregion

    #region IGxObjectEdit Members

    /// <summary>
    /// The edit capabilities always report true; the real checks happen inside Delete and Rename,
    /// which may refuse with a message.
    /// </summary>
    public bool CanCopy()
    {
      return true;
    }

    /// <summary>
    /// IGxObjectEdit
    /// </summary>
    /// <returns></returns>
    public bool CanDelete()
    {
      return true;
    }


    /// <summary>
    /// IGxObjectEdit
    /// </summary>
    /// <returns></returns>
    public bool CanRename()
    {
      return true;
    }

    /// <summary>
    /// IGxObjectEdit
    /// </summary>
    public void Delete()
    {
      // With no LrsGxObject parent or no Lrs, nothing happens and no message is shown.
      var gxLrs = Parent as LrsGxObject;
      if (gxLrs == null || gxLrs.Lrs == null)
        return;
      WorkspaceEditing workspaceManager = null;
      try
      {
        // Deletion is refused while the network still has registered event tables or intersection
        // classes; for example, with three event tables the warning names the network and the
        // count 3, then tells the user to remove them first.
        if (LrsNetwork != null && !LrsNetwork.EventTables.IsEmpty())
        {
          MessageBox.Show(string.Format(Properties.Resources.NetworkNameRegisteredEventCount, LrsNetwork.Name, LrsNetwork.EventTables.Count) + Environment.NewLine +
                          Properties.Resources.ManuallyRemoveBeforeDeleteNetwork,
                          Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
          return;
        }
        if (LrsNetwork != null && !LrsNetwork.IntersectionClasses.IsEmpty())
        {
          MessageBox.Show(string.Format(Properties.Resources.NetworkNameRegisteredIntersectionCount, LrsNetwork.Name, LrsNetwork.IntersectionClasses.Count) + Environment.NewLine +
                          Properties.Resources.ManuallyRemoveBeforeDeleteNetwork,
                          Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
          return;
        }
        if (LrsNetwork != null)
        {
          // Also refuses when any network in the Lrs is derived and its DerivedFromNetwork equals
          // this NetworkId; the first such network found is named in the warning.
          var derivedNetwork = gxLrs.Lrs.Networks.FirstOrDefault(net => net.IsDerived && net.DerivedFromNetwork == LrsNetwork.NetworkId);
          if (derivedNetwork != null)
          {
            MessageBox.Show(string.Format(Properties.Resources.NetworkNameDerivedNetwork, LrsNetwork.Name, derivedNetwork.Name) + Environment.NewLine +
                            Properties.Resources.ManuallyRemoveDerivedNetworkBeforeDeleteNetwork,
                            Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
          }
        }
        // The parent's DeleteChild runs inside one edit operation; StopEditing(true) saves the
        // edits.
        workspaceManager = new WorkspaceEditing(gxLrs.Lrs.FeatureWorkspace as IWorkspaceEdit2);
        workspaceManager.StartEditing(true);
        workspaceManager.StartEditOperation();
        gxLrs.DeleteChild(this);
        workspaceManager.StopEditOperation();
        workspaceManager.StopEditing(true);
        // Cleared after a successful save, so the catch block only rolls back a session that is
        // still open.
        workspaceManager = null;
      }
      catch (Exception ex)
      {
        // On failure the open edit session is stopped without saving.
        if (workspaceManager != null)
          workspaceManager.StopEditing(false);
        MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
      }
    }

    /// <summary>
    /// IGxObjectEdit
    /// </summary>
    /// <param name="hParent"></param>
    public void EditProperties(int hParent)
    {
      try
      {
        // The properties dialog is never shown under the Engine developer product type.
        if (ProductEnvironment.GetProductType() == ProductType.EngineDeveloper)
          return;
        if (LrsNetwork == null || FeatureWorkspace == null)
          return;
        var gxLrs = Parent as LrsGxObject;
        if (gxLrs == null)
          return;
        var lrs = gxLrs.Lrs;
        if (lrs == null)
          return;
        var featureWorkspace = lrs.FeatureWorkspace;

        // The dialog and its warnings are owned by the main window of the current process.
        IWin32Window win32Window =
          new Win32WindowWrapper(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle);

        // Properties cannot be edited while the workspace is being edited in ArcMap.
        if (GxHelper.IsEditingInArcMap(featureWorkspace))
        {
          MessageBox.Show(win32Window, Properties.Resources.StopEditBeforeUpdateNetworkProperties,
            Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
          return;
        }

        // ResultedNetwork is a new Network constructed from LrsNetwork, and the model also
        // receives the sibling networks and every LRS the repository returns for this schema
        // prefix.
        var model = new NetworkPropertiesModel()
                      {
                        IsNewNetwork = false,
                        LRS = lrs,
                        ResultedNetwork = new Network(LrsNetwork),
                        SiblingNetworks = lrs.Networks,
                        SiblingLrss = new LrsRepository(FeatureWorkspace, lrs.UserSchemaPrefix).GetMultipleAsList(null, true)
                      };
        var networkPropertiesForm = new NetworkPropertiesForm()
                                    {
                                      Model = model
                                    };
        networkPropertiesForm.ShowDialog(win32Window);
        // Results apply only when the form reports a change and supplies a network: the layer
        // cache is cleared, and the new network replaces both LrsNetwork and the entry in
        // lrs.Networks at the index whose NetworkId matches, before the map document is refreshed.
        if (networkPropertiesForm.IsNetworkPropertiesChanged && networkPropertiesForm.ResultedNetwork != null)
        {
          _layer = null;
          if (lrs.Networks != null)
          {
            int idx = lrs.Networks.FindIndex(network => network.NetworkId == LrsNetwork.NetworkId);
            if (idx >= 0)
            {
              // data will be refreshed by GxParent
              // there is no need for this Lrs to be copied (Add) or updated in repository
              LrsNetwork = networkPropertiesForm.ResultedNetwork;
              lrs.Networks[idx] = networkPropertiesForm.ResultedNetwork;
              HelperMethods.RefreshLRSInMXDocument(null, lrs);
            }
          }
        }
        // Both this node and its parent are announced as changed even when the dialog was
        // cancelled.
        _catalog.ObjectChanged(this);
        _catalog.ObjectChanged(Parent);
      }
      catch (Exception ex)
      {
        MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
      }
    }

    /// <summary>
    /// IGxObjectEdit
    /// </summary>
    /// <param name="newShortName"></param>
    public void Rename(string newShortName)
    {
      WorkspaceEditing workspaceManager = null;
      try
      {
        if (LrsNetwork == null || FeatureWorkspace == null)
          return;
        var gxLrs = Parent as LrsGxObject;
        if (gxLrs == null)
          return;
        var lrs = gxLrs.Lrs;
        if (lrs == null)
          return;
        // The comparison ignores case, so renaming "Route" to "ROUTE" does nothing.
        if (LrsNetwork.Name.Equals(newShortName, StringComparison.InvariantCultureIgnoreCase))
          return;

        var domainManager = new DomainManager(FeatureWorkspace as IWorkspaceDomains);
        short code;
        // Rename is rejected only when both tests hold: the name exists as a coded value in the
        // dLRSNetworks domain, and a network in the Lrs has exactly that name (case-sensitive). If
        // only one holds, the rename proceeds.
        if (domainManager.IsNameExists("dLRSNetworks", newShortName, out code) &&
           lrs.Networks.FirstOrDefault(n => n.Name == newShortName) != null)
        {
          MessageBox.Show(Properties.Resources.UnableToRenameNetwork,
                          Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
          return;
        }

        workspaceManager = new WorkspaceEditing(lrs.FeatureWorkspace as IWorkspaceEdit2);
        workspaceManager.StartEditing(true);
        workspaceManager.StartEditOperation();
        // Within one edit operation, the domain coded value keyed by NetworkId (cast to short) is
        // renamed, the name is set on LrsNetwork and on the matching entry in lrs.Networks, and
        // the Lrs is written to the repository; the Name setter then clears the cached layer.
        domainManager.UpdateCodedValue("dLRSNetworks", (short)LrsNetwork.NetworkId, newShortName);
        LrsNetwork.Name = newShortName;
        var lrsNetwork = lrs.Networks.Find(n => n.NetworkId == LrsNetwork.NetworkId);
        if (lrsNetwork != null)
          lrsNetwork.Name = newShortName;
        new LrsRepository(FeatureWorkspace, lrs.UserSchemaPrefix).Update(lrs);
        Name = newShortName;

        workspaceManager.StopEditOperation();
        workspaceManager.StopEditing(true);

        //rename the network feature class alias to the network name
        IFeatureClass networkFeatureClass = DynamicFeatureClass.GetNetworkFeatureClass(lrs, lrsNetwork);
        if (!networkFeatureClass.AliasName.IsEqual(lrsNetwork.Name, StringComparison.OrdinalIgnoreCase))
        {
          if (((IDataset)networkFeatureClass).ChangeSchemaLock(esriSchemaLock.esriExclusiveSchemaLock))
          {
            ((IClassSchemaEdit)networkFeatureClass).AlterAliasName(lrsNetwork.Name);
            ((IDataset)networkFeatureClass).ChangeSchemaLock(esriSchemaLock.esriSharedSchemaLock);
          }
        }

        _catalog.ObjectChanged(this);
      }
      catch (Exception ex)
      {
        // Stops the session without saving, which discards the domain and repository changes made
        // before the failure.
        if (workspaceManager != null)
          workspaceManager.StopEditing(false);
        MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
      }
    }

    #endregion

    #region IGxLayer Members

    /// <summary>
    /// IGxLayer
    /// </summary>
    public ILayer Layer
    {
      get
      {
        // A layer is built only when none is cached, a network is set and the node is attached;
        // otherwise the cached value, which may be null, is returned.
        if (_layer == null && LrsNetwork != null && Parent != null)
        {
          var gxLrs = Parent as LrsGxObject;
          if (gxLrs == null)
            return null;
          var lrs = gxLrs.Lrs;
          if (lrs == null)
            return null;
          if (FeatureWorkspace == null)
            return null;
          //logic for network access
          try
          {
            var featureLayer = new FeatureLayerClass();
            // The layer shows the network feature class filtered by a temporal definition
            // expression built from the network's from and to date fields with no view date; on
            // failure the error is shown and _layer stays null, so the next read tries again.
            featureLayer.FeatureClass = DynamicFeatureClass.GetNetworkFeatureClass(lrs, LrsNetwork);
            var temporalWhereClause = new TemporalViewDateImplementation(LrsNetwork.FromDateFieldName, LrsNetwork.ToDateFieldName, temporalViewDate: null, workspace: FeatureWorkspace as IWorkspace);
            featureLayer.DefinitionExpression = temporalWhereClause.GetTemporalWhereClause(true);
            featureLayer.Name = LrsNetwork.Name;
            _layer = featureLayer;
          }
          catch (Exception ex)
          {
            MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
          }
        }
        return _layer;
      }
      set
      {
        // Assigning null forces the getter to rebuild the layer on its next read.
        _layer = value;
      }
    }


    #endregion

    #region IGxObjectContainer Members

    /// <summary>
    /// IGxObjectContainer
    /// </summary>
    /// <param name="child"></param>
    /// <returns></returns>
    public IGxObject AddChild(IGxObject child)
    {
      // An event node without an event table is rejected with null; if a child with the same
      // EventId is already held, for example EventId 7, that existing node is returned and the new
      // one is neither attached nor stored.
      var childEvent = child as LrsGxEvent;
      if (childEvent != null)
      {
        if (childEvent.LrsEventTable == null)
          return null;
        if (_childEvents == null)
          _childEvents = new List<LrsGxEvent>();
        try
        {
          foreach (var eventInCollection in _childEvents)
            if (eventInCollection != null && eventInCollection.LrsEventTable != null &&
               eventInCollection.LrsEventTable.EventId == childEvent.LrsEventTable.EventId)
              return eventInCollection;

          childEvent.Attach(this, _catalog);
          _childEvents.Add(childEvent);
        }
        catch (Exception ex)
        {
          MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
        }
      }
      // Intersection nodes follow the same rules as event nodes, with duplicates matched by
      // IntersectionClassId.
      var childIntersection = child as LrsGxIntersectionClass;
      if (childIntersection != null)
      {
        if (childIntersection.LrsIntersectionClass == null)
          return null;
        if (_childIntersectionClasses == null)
          _childIntersectionClasses = new List<LrsGxIntersectionClass>();
        try
        {
          foreach (var intersectionClassInCollection in _childIntersectionClasses)
            if (intersectionClassInCollection != null && intersectionClassInCollection.LrsIntersectionClass != null &&
               intersectionClassInCollection.LrsIntersectionClass.IntersectionClassId == childIntersection.LrsIntersectionClass.IntersectionClassId)
              return intersectionClassInCollection;

          childIntersection.Attach(this, _catalog);
          _childIntersectionClasses.Add(childIntersection);
        }
        catch (Exception ex)
        {
          MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
        }
      }
      // Returned both for a newly added child and for an object of any other type, which is not
      // stored.
      return child;
    }

    /// <summary>
    /// IGxObjectContainer
    /// </summary>
    public bool AreChildrenViewable
    {
      get { return true; }
    }

    /// <summary>
    /// IGxObjectContainer
    /// </summary>
    public IEnumGxObject Children
    {
      get
      {
        // Without a network the node offers no enumeration.
        if (LrsNetwork == null)
          return null;
        try
        {
          // Children load lazily when either list is missing; event nodes come first and
          // intersection nodes are appended after them.
          if (_childEvents == null || _childIntersectionClasses == null)
            LoadChildren();
          IEnumGxObject enumGxObject = GxHelper.ConvertGxObjectList(_childEvents);
          GxHelper.AppendGxObjectList(enumGxObject, _childIntersectionClasses);
          return enumGxObject;
        }
        catch (Exception ex)
        {
          MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
        }
        return null;
      }
    }

    /// <summary>
    /// IGxObjectContainer
    /// </summary>
    /// <param name="child"></param>
    public void DeleteChild(IGxObject child)
    {
      try
      {
        // The child leaves the local list and the catalog only after the repository removal
        // reports success.
        if (DeleteChildFromRepository(child))
        {
          DeleteChildFromChildrenList(child);
          _catalog.ObjectDeleted(child);
        }
      }
      catch (Exception ex)
      {
        MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
      }
    }

    /// <summary>
    /// IGxObjectContainer
    /// </summary>
    public bool HasChildren
    {
      get
      {
        if (LrsNetwork == null)
          return false;
        if (_childEvents == null || _childIntersectionClasses == null)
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
        // Evaluated after any load attempt; true when either child list has at least one entry.
        return !_childEvents.IsEmpty() || !_childIntersectionClasses.IsEmpty();
      }
    }

    #endregion

    #region IMetadata Members

    /// <summary>
    /// IMetadata
    /// </summary>
    public IPropertySet Metadata
    {
      // Metadata is not supported: the getter returns null, the setter ignores its value,
      // Synchronize does nothing and CanEditMetadata is false.
      get { return null; }
      set
      {
      }
    }

    /// <summary>
    /// IMetadata
    /// </summary>
    /// <param name="action"></param>
    /// <param name="interval"></param>
    public void Synchronize(esriMetadataSyncAction action, int interval)
    {
    }

    #endregion

    #region IMetadataEdit Members

    /// <summary>
    /// IMetadataEdit
    /// </summary>
    public bool CanEditMetadata
    {
      get { return false; }
    }

    #endregion

    #region private data access methods

    private Network GetNetwork(int networkId)
    {
      var gxLrs = Parent as LrsGxObject;
      if (gxLrs == null)
        return null;
      // The parent's Lrs is refreshed before the search, so the record returned reflects the
      // repository; the result is null when the id is not found.
      gxLrs.RefreshLrs();
      return gxLrs.Lrs.Networks.FirstOrDefault(n => n.NetworkId == networkId);
    }

    private void LoadChildren()
    {
      // The lists are created if needed and then emptied by ReleaseChildren, so old child nodes
      // are detached and disposed before new ones are built.
      if (_childEvents == null)
        _childEvents = new List<LrsGxEvent>();
      if (_childIntersectionClasses == null)
        _childIntersectionClasses = new List<LrsGxIntersectionClass>();

      ReleaseChildren();
      IMouseCursor mouseCursor = new MouseCursorClass();
      mouseCursor.SetCursor(2);
      try
      {
        // The id is read before LrsNetwork is replaced, because the replacement can be null; in
        // that case the failure is logged and the child lists stay empty.
        int networkId = LrsNetwork.NetworkId;
        LrsNetwork = GetNetwork(networkId);
        if (LrsNetwork == null)
        {
          Logger.Error("Cannot retrieve ALRS Network with Network ID '{0}'", networkId);
          return;
        }
        foreach (var eventTable in LrsNetwork.EventTables)
        {
          // One node per event table, in the network's order; each is attached to this node and
          // catalog before its record and name are set.
          var childEvent = new LrsGxEvent();
          childEvent.Attach(this, _catalog);
          _childEvents.Add(childEvent);
          childEvent.LrsEventTable = eventTable;
          childEvent.Name = eventTable.Name;
        }
        foreach (var intersectionClass in LrsNetwork.IntersectionClasses)
        {
          // One node per intersection class, built the same way as the event nodes.
          var childIntersection = new LrsGxIntersectionClass();
          childIntersection.Attach(this, _catalog);
          _childIntersectionClasses.Add(childIntersection);
          childIntersection.LrsIntersectionClass = intersectionClass;
          childIntersection.Name = intersectionClass.Name;
        }
      }
      catch (Exception ex)
      {
        // Errors are logged but not shown, so a failure part way through leaves partly filled
        // lists.
        Logger.ErrorException(ex.Message, ex);
      }
      finally
      {
        // The cursor is reset in finally, so it is restored on success, on the missing-network
        // return and on errors.
        mouseCursor.SetCursor(0);
      }
    }

    private void ReleaseChildren()
    {
      // Null entries are skipped; the lists are cleared but stay allocated, so later code can
      // treat them as "loaded and empty".
      if (_childEvents != null)
      {
        foreach (var childEvent in _childEvents)
          if (childEvent != null)
          {
            childEvent.Detach();
            childEvent.Dispose();
          }
        _childEvents.Clear();
      }
      if (_childIntersectionClasses != null)
      {
        foreach (var childIntersection in _childIntersectionClasses)
          if (childIntersection != null)
          {
            childIntersection.Detach();
            childIntersection.Dispose();
          }
        _childIntersectionClasses.Clear();
      }
    }

    /// <summary>
    /// Removes the child object from the GDB Repository.
    /// </summary>
    /// <param name="child"></param>
    /// <returns></returns>
    private bool DeleteChildFromRepository(IGxObject child)
    {
      // Returns false when the parent, the Lrs, the network or the child's record is missing;
      // otherwise it removes map layers through GxHelper and deletes matching records from
      // LrsNetwork and from every network in lrs.Networks with the same NetworkId.
      var gxLrs = Parent as LrsGxObject;
      if (gxLrs == null)
        return false;
      var lrs = gxLrs.Lrs;
      if (lrs == null)
        return false;
      var gxChildEvent = child as LrsGxEvent;
      if (gxChildEvent != null)
      {
        if (LrsNetwork == null || gxChildEvent.LrsEventTable == null)
          return false;
        GxHelper.RemoveEventLayers(gxChildEvent.LrsEventTable);
        LrsNetwork.EventTables.RemoveAll(ev =>
                                      ev.EventId == gxChildEvent.LrsEventTable.EventId);
        foreach (var network in lrs.Networks)
          if (network.NetworkId == LrsNetwork.NetworkId)
            network.EventTables.RemoveAll(ev =>
                                          ev.EventId == gxChildEvent.LrsEventTable.EventId);
      }
      var gxChildIntersection = child as LrsGxIntersectionClass;
      if (gxChildIntersection != null)
      {
        if (LrsNetwork == null || gxChildIntersection.LrsIntersectionClass == null)
          return false;
        GxHelper.RemoveIntersectionClassLayers(lrs, LrsNetwork, gxChildIntersection.LrsIntersectionClass);
        LrsNetwork.IntersectionClasses.RemoveAll(ev =>
                                      ev.IntersectionClassId == gxChildIntersection.LrsIntersectionClass.IntersectionClassId);
        foreach (var network in lrs.Networks)
          if (network.NetworkId == LrsNetwork.NetworkId)
            network.IntersectionClasses.RemoveAll(ev =>
                                          ev.IntersectionClassId == gxChildIntersection.LrsIntersectionClass.IntersectionClassId);
      }
      // Runs for any child that got this far, so a child of neither supported type removes nothing
      // but still causes an Update and a true result.
      new LrsRepository(FeatureWorkspace, lrs.UserSchemaPrefix).Update(lrs);
      return true;
    }

    /// <summary>
    /// Removes the child object from the internally managed list of children objects.
    /// </summary>
    /// <param name="child"></param>
    private void DeleteChildFromChildrenList(IGxObject child)
    {
      // Children are matched by reference, searching from the end of each list and removing only
      // the first match found.
      if (child == null)
        return;
      if (_childEvents != null)
      {
        for (int i = _childEvents.Count - 1; i >= 0; i -= 1)
          if (child == _childEvents[i])
          {
            _childEvents.RemoveAt(i);
            break;
          }
      }
      if (_childIntersectionClasses != null)
      {
        for (int i = _childIntersectionClasses.Count - 1; i >= 0; i -= 1)
          if (child == _childIntersectionClasses[i])
          {
            _childIntersectionClasses.RemoveAt(i);
            break;
          }
      }
      // The child is detached whether or not it was found in either list, and it is not disposed
      // here.
      child.Detach();
    }
    #endregion
  }
}
