/*
 * Wraps a native geoprocessing tool object so managed code can call it through typed interfaces.
 * With ComImport and the Guid, constructing the class creates the COM object under that class
 * identifier, and each extern declaration is routed to the corresponding slot of the named
 * interface. The managed side holds no state of its own: parameters, validation messages and the
 * background flag all live in the native object. Calls follow the geoprocessing function order:
 * read ParameterInfo, validate or update the parameter array, then hand the same array to Execute.
 */
using System;
using System.Runtime.InteropServices;
using ESRI.ArcGIS;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.Solutions.LocationReferencing.Core
{
  /// <summary>
  /// The object is creatable by its class identifier, and because no class interface is generated,
  /// every call goes through one of the interfaces in the base list.
  /// </summary>
  [TypeLibType(TypeLibTypeFlags.FCanCreate)]
  [ComImport]
  [ClassInterface(ClassInterfaceType.None)]
  [Guid("46BFFCAA-46D6-457C-905A-75784CE1B118")]
  public class GPDisableReferentsClass : GPDisableReferents, ISupportErrorInfo, ESRI.ArcGIS.Geoprocessing.IGPFunction, ESRI.ArcGIS.Geoprocessing.IGPFunction2, ESRI.ArcGIS.Geoprocessing.IGPToolBackground
  {
    //
    // ISupportErrorInfo Interface
    //
    public virtual extern void InterfaceSupportsErrorInfo(
      [In] ref Guid riid);

    //
    // IGPFunction Interface
    //
    public virtual extern string Name
    {
      // The name is returned as a COM BSTR and converted to a managed string by the marshaller.
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
    }

    public virtual extern string DisplayName
    {
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
    }

    /// <summary>
    /// The parameter definitions come back as an interface pointer, and the order of their entries
    /// is the order in which values appear in paramvalues.
    /// </summary>
    public virtual extern IArray ParameterInfo
    {
      [return: MarshalAs(UnmanagedType.Interface)]
      get;
    }

    /// <summary>
    /// UID and IName are marshalled as interface pointers, so the caller gets wrapped COM objects
    /// rather than copied data.
    /// </summary>
    public virtual extern UID DialogCLSID
    {
      [return: MarshalAs(UnmanagedType.Interface)]
      get;
    }

    public virtual extern IName FullName
    {
      [return: MarshalAs(UnmanagedType.Interface)]
      get;
    }

    public virtual extern string HelpFile
    {
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
    }

    public virtual extern int HelpContext
    {
      get;
    }

    public virtual extern string MetadataFile
    {
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
    }

    /// <summary>
    /// The licence check runs in the native object, and its result is converted to a managed bool.
    /// </summary>
    public virtual extern bool IsLicensed();

    /// <summary>
    /// The returned VARIANT becomes a managed object that may be null or a boxed value of any COM
    /// type.
    /// </summary>
    [return: MarshalAs(UnmanagedType.Struct)]
    public virtual extern object GetRenderer(
      [In] [MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPParameter pParam);

    /// <summary>
    /// Validation does not throw for bad parameter values; they are reported inside the returned
    /// messages, and updateValues is passed straight through.
    /// </summary>
    [return: MarshalAs(UnmanagedType.Interface)]
    public virtual extern ESRI.ArcGIS.Geodatabase.IGPMessages Validate(
      [In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues,
      [In] bool updateValues,
      [In] [MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager envMgr);

    /// <summary>
    /// Execute is void; outcomes are reported through the message argument, and TrackCancel carries
    /// any cancellation request into the native run.
    /// </summary>
    public virtual extern void Execute(
      [In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues,
      [In] [MarshalAs(UnmanagedType.Interface)] ITrackCancel TrackCancel,
      [In] [MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager envMgr,
      [In] [MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geodatabase.IGPMessages message);

    /// <summary>
    /// The IGPFunction2 block declares the same members explicitly, so a call through an
    /// IGPFunction2 reference binds to that interface's slots on the same native object.
    /// </summary>
    extern string ESRI.ArcGIS.Geoprocessing.IGPFunction2.Name
    {
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
    }

    extern string ESRI.ArcGIS.Geoprocessing.IGPFunction2.DisplayName
    {
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
    }

    extern IArray ESRI.ArcGIS.Geoprocessing.IGPFunction2.ParameterInfo
    {
      [return: MarshalAs(UnmanagedType.Interface)]
      get;
    }

    extern UID ESRI.ArcGIS.Geoprocessing.IGPFunction2.DialogCLSID
    {
      [return: MarshalAs(UnmanagedType.Interface)]
      get;
    }

    extern IName ESRI.ArcGIS.Geoprocessing.IGPFunction2.FullName
    {
      [return: MarshalAs(UnmanagedType.Interface)]
      get;
    }

    extern string ESRI.ArcGIS.Geoprocessing.IGPFunction2.HelpFile
    {
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
    }

    extern int ESRI.ArcGIS.Geoprocessing.IGPFunction2.HelpContext
    {
      get;
    }

    extern string ESRI.ArcGIS.Geoprocessing.IGPFunction2.MetadataFile
    {
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
    }

    extern bool ESRI.ArcGIS.Geoprocessing.IGPFunction2.IsLicensed();

    [return: MarshalAs(UnmanagedType.Struct)]
    extern object ESRI.ArcGIS.Geoprocessing.IGPFunction2.GetRenderer(
      [In] [MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPParameter pParam);

    [return: MarshalAs(UnmanagedType.Interface)]
    extern ESRI.ArcGIS.Geodatabase.IGPMessages ESRI.ArcGIS.Geoprocessing.IGPFunction2.Validate(
      [In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues,
      [In] bool updateValues,
      [In] [MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager envMgr);

    extern void ESRI.ArcGIS.Geoprocessing.IGPFunction2.Execute(
      [In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues,
      [In] [MarshalAs(UnmanagedType.Interface)] ITrackCancel TrackCancel,
      [In] [MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager envMgr,
      [In] [MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geodatabase.IGPMessages message);

    /// <summary>
    /// Both update methods are exposed publicly and share the parameter array and environment
    /// manager with Validate and Execute.
    /// </summary>
    public virtual extern void UpdateParameters(
      [In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues,
      [In] [MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager pEnvMgr);

    public virtual extern void UpdateMessages(
      [In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues,
      [In] [MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager pEnvMgr,
      [In] [MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geodatabase.IGPMessages Messages);

    /// <summary>
    /// This is the only settable member; the value is stored by the native object, and reading it
    /// returns whatever that object reports.
    /// </summary>
    public virtual extern bool CanRunInBackground
    {
      get;
      set;
    }
  }
}
