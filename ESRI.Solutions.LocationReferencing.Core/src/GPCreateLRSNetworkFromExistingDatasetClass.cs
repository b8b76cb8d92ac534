/*
 * Wraps a native COM geoprocessing tool so managed code can create it and call it as an ordinary
 * class. Every member is an extern InternalCall stub, so each property read or method call goes to
 * the native object registered under the class GUID and none runs in C#. The same signatures
 * appear twice: calls through an IGPFunction2 reference bind to the explicit implementations,
 * while calls through the class or IGPFunction bind to the public virtual ones. No state is kept
 * on the managed side.
 */
namespace ESRI.Solutions.LocationReferencing.Core
{
  #region namespaces

  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;

  using ESRI.ArcGIS.Geodatabase;
  using ESRI.ArcGIS.esriSystem;

  #endregion

  /// <summary>
  /// ComImport with this Guid makes `new` create the COM object registered under that CLSID instead
  /// of a managed instance. ClassInterfaceType.None means no class interface is generated, so COM
  /// clients reach the members only through the listed interfaces.
  /// </summary>
  [ComImport]
  [Guid("3E8FC969-1A08-4DF1-AB9B-3C743C647AC8")]
  [ClassInterface(ClassInterfaceType.None)]
  [TypeLibType(TypeLibTypeFlags.FCanCreate)]
  public class GPCreateLRSNetworkFromExistingDatasetClass : GPCreateLRSNetworkFromExistingDataset,
                                                            ESRI.ArcGIS.esriSystem.ISupportErrorInfo,
                                                            ESRI.ArcGIS.Geoprocessing.IGPFunction,
                                                            ESRI.ArcGIS.Geoprocessing.IGPFunction2,
                                                            ESRI.ArcGIS.Geoprocessing.IGPToolBackground
  {
    #region ISupportsErrorInfo Members 

    /// <summary>
    /// With InternalCall and no body, the runtime routes the call to the matching COM method. [In]
    /// on the ref Guid passes the identifier by reference but marshals it inward only, and a
    /// failing HRESULT surfaces as an exception.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    public virtual extern void InterfaceSupportsErrorInfo([In] ref Guid riid);

    #endregion 

    #region IGPFunction and IGPFunction2 Members 

    /// <summary>
    /// BStr marshaling converts the COM BSTR result into a managed string.
    /// </summary>
    public virtual extern string Name
    {
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
    }

    public virtual extern string DisplayName
    {
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
    }

    /// <summary>
    /// Interface marshaling hands back the native parameter list wrapped as a COM interface
    /// pointer.
    /// </summary>
    public virtual extern IArray ParameterInfo
    {
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.Interface)]
      get;
    }

    public virtual extern UID DialogCLSID
    {
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.Interface)]
      get;
    }

    public virtual extern IName FullName
    {
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.Interface)]
      get;
    }

    public virtual extern string HelpFile
    {
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
    }

    public virtual extern int HelpContext
    {
      [MethodImpl(MethodImplOptions.InternalCall)]
      get;
    }

    public virtual extern string MetadataFile
    {
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
    }

    [MethodImpl(MethodImplOptions.InternalCall)]
    public virtual extern bool IsLicensed();

    /// <summary>
    /// Struct marshaling on the return treats the result as a VARIANT, so the caller gets whatever
    /// boxed value or object the native side puts in it.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.Struct)]
    public virtual extern object GetRenderer([In, MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPParameter pParam);

    /// <summary>
    /// The arguments pass straight through: updateValues and the environment manager reach the
    /// native Validate unchanged, and its messages object comes back as an interface.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.Interface)]
    public virtual extern ESRI.ArcGIS.Geodatabase.IGPMessages Validate([In, MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] bool updateValues, [In, MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager envMgr);

    /// <summary>
    /// Execute returns void, so the caller gets results back only through the interfaces passed in
    /// or through an exception raised from a failing HRESULT.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    public virtual extern void Execute([In, MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In, MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.ITrackCancel TrackCancel, [In, MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager envMgr, [In, MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geodatabase.IGPMessages message);

    #endregion

    #region IGPFunction2

    /// <summary>
    /// These explicit members take priority for calls made through an IGPFunction2 reference.
    /// Without them, the public members above would implement that interface as well. Both sets
    /// forward to the same native object.
    /// </summary>
    extern string ESRI.ArcGIS.Geoprocessing.IGPFunction2.Name
    {
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
    }

    extern string ESRI.ArcGIS.Geoprocessing.IGPFunction2.DisplayName
    {
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
    }

    extern IArray ESRI.ArcGIS.Geoprocessing.IGPFunction2.ParameterInfo
    {
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.Interface)]
      get;
    }

    extern ESRI.ArcGIS.esriSystem.UID ESRI.ArcGIS.Geoprocessing.IGPFunction2.DialogCLSID
    {
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.Interface)]
      get;
    }

    extern ESRI.ArcGIS.esriSystem.IName ESRI.ArcGIS.Geoprocessing.IGPFunction2.FullName
    {
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.Interface)]
      get;
    }

    extern string ESRI.ArcGIS.Geoprocessing.IGPFunction2.HelpFile
    {
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
    }

    extern int ESRI.ArcGIS.Geoprocessing.IGPFunction2.HelpContext
    {
      [MethodImpl(MethodImplOptions.InternalCall)]
      get;
    }

    extern string ESRI.ArcGIS.Geoprocessing.IGPFunction2.MetadataFile
    {
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
    }

    [MethodImpl(MethodImplOptions.InternalCall)]
    extern bool ESRI.ArcGIS.Geoprocessing.IGPFunction2.IsLicensed();

    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.Struct)]
    extern object ESRI.ArcGIS.Geoprocessing.IGPFunction2.GetRenderer([In, MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPParameter pParam);

    /// <summary>
    /// Same signature as the public Validate; only the interface it binds to differs.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.Interface)]
    extern ESRI.ArcGIS.Geodatabase.IGPMessages ESRI.ArcGIS.Geoprocessing.IGPFunction2.Validate([In, MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] bool updateValues, [In, MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager envMgr);

    [MethodImpl(MethodImplOptions.InternalCall)]
    extern void ESRI.ArcGIS.Geoprocessing.IGPFunction2.Execute([In, MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In, MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.ITrackCancel TrackCancel, [In, MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager envMgr, [In, MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geodatabase.IGPMessages message);

    #endregion

    #region IGPFunction2 Members

    /// <summary>
    /// These appear only once, so by implicit implementation they serve whichever listed interface
    /// declares them.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    public virtual extern void UpdateParameters([In, MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In, MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager pEnvMgr);

    [MethodImpl(MethodImplOptions.InternalCall)]
    public virtual extern void UpdateMessages([In, MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In, MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager pEnvMgr, [In, MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geodatabase.IGPMessages Messages);

    #endregion

    #region IGPToolBackground Members

    /// <summary>
    /// Both accessors are native. [param: In] marshals the assigned flag one way into the COM
    /// object, and that object decides what it keeps.
    /// </summary>
    public virtual extern bool CanRunInBackground
    {
      [MethodImpl(MethodImplOptions.InternalCall)]
      get;
      [MethodImpl(MethodImplOptions.InternalCall)]
      [param: In]
      set;
    }

    #endregion
  }
}
