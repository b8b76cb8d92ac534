/*
 * Wraps a native COM geoprocessing tool as a creatable managed class whose members are all extern
 * InternalCall declarations with no managed bodies. Each call crosses into the COM object
 * registered under this class's GUID, with strings, interfaces and VARIANTs converted by the
 * MarshalAs attributes. Public virtual members answer calls made through the class or IGPFunction.
 * The explicit IGPFunction2 block answers calls made through that interface. Both sets reach the
 * same native instance, and any state is held there.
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
  /// ComImport with this Guid makes constructing the class create the registered COM object.
  /// TypeLibTypeFlags.FCanCreate marks it as creatable, and ClassInterfaceType.None keeps a class
  /// interface from being generated.
  /// </summary>
  [ComImport]
  [Guid("36CBB80F-795D-4C6B-943E-84DD162EA661")]
  [TypeLibType(TypeLibTypeFlags.FCanCreate)]
  [ClassInterface(ClassInterfaceType.None)]
  public class GPDeleteLRSEntityClass : GPDeleteLRSEntity,
                                        ESRI.ArcGIS.esriSystem.ISupportErrorInfo,
                                        ESRI.ArcGIS.Geoprocessing.IGPFunction,
                                        ESRI.ArcGIS.Geoprocessing.IGPFunction2,
                                        ESRI.ArcGIS.Geoprocessing.IGPToolBackground
  {
    #region ISupportsErrorInfo Members 

    /// <summary>
    /// The riid is passed by reference but marked [In], so it is marshaled toward the native object
    /// only. A failure HRESULT from the call surfaces to managed callers as an exception.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    public virtual extern void InterfaceSupportsErrorInfo([In] ref Guid riid);

    #endregion 

    #region IGPFunction and IGPFunction2 Members 

    public virtual extern string Name
    {
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
    }

    /// <summary>
    /// Each string getter here is marshaled as a BSTR, which the runtime converts to a managed
    /// string.
    /// </summary>
    public virtual extern string DisplayName
    {
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
    }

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

    /// <summary>
    /// The returned name object is a COM interface pointer wrapped for managed use.
    /// </summary>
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

    /// <summary>
    /// The bool result comes straight from the native object, and no managed check is added.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    public virtual extern bool IsLicensed();

    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.Struct)]
    public virtual extern object GetRenderer([In, MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPParameter pParam);

    /// <summary>
    /// updateValues and the environment manager pass through unchanged, and the messages returned
    /// are the native object's own interface.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.Interface)]
    public virtual extern ESRI.ArcGIS.Geodatabase.IGPMessages Validate([In, MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] bool updateValues, [In, MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager envMgr);

    /// <summary>
    /// All four arguments are marshaled as COM interfaces. Because the method is void, results can
    /// reach the caller only through those objects or through an exception.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    public virtual extern void Execute([In, MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In, MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.ITrackCancel TrackCancel, [In, MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager envMgr, [In, MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geodatabase.IGPMessages message);

    #endregion

    #region IGPFunction2

    /// <summary>
    /// Explicit IGPFunction2 members bind before the public ones whenever the caller holds an
    /// IGPFunction2 reference. Their signatures must match the interface exactly.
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

    /// <summary>
    /// The VARIANT return is marshaled to object, so callers must inspect its runtime type.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.Struct)]
    extern object ESRI.ArcGIS.Geoprocessing.IGPFunction2.GetRenderer([In, MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPParameter pParam);

    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.Interface)]
    extern ESRI.ArcGIS.Geodatabase.IGPMessages ESRI.ArcGIS.Geoprocessing.IGPFunction2.Validate([In, MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] bool updateValues, [In, MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager envMgr);

    /// <summary>
    /// Same native Execute as the public one; only the interface binding differs.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    extern void ESRI.ArcGIS.Geoprocessing.IGPFunction2.Execute([In, MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In, MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.ITrackCancel TrackCancel, [In, MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager envMgr, [In, MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geodatabase.IGPMessages message);

    #endregion

    #region IGPFunction2 Members

    /// <summary>
    /// Declared once, this method is reached through the class or by implicit interface
    /// implementation.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    public virtual extern void UpdateParameters([In, MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In, MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager pEnvMgr);

    /// <summary>
    /// Messages is passed in as a COM interface, so any updates the native side makes are visible
    /// through the caller's reference.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    public virtual extern void UpdateMessages([In, MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In, MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager pEnvMgr, [In, MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geodatabase.IGPMessages Messages);

    #endregion

    #region IGPToolBackground Members

    /// <summary>
    /// The getter and the setter each call into the native object. [param: In] sends the new value
    /// in one direction only.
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
