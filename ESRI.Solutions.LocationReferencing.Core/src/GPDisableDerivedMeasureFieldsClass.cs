/*
 * Exposes a native geoprocessing tool to managed code. Because the class carries ComImport and a
 * Guid, constructing it makes the runtime create the COM object with that class identifier, and
 * every extern member is forwarded to the matching interface slot on that object. No logic runs on
 * the managed side; the attributes only describe how strings, arrays, parameters and messages
 * cross the boundary. The members follow the geoprocessing function contract, in which the
 * parameter list described by ParameterInfo is passed in turn to Validate, UpdateParameters and
 * Execute.
 */
using System;
using System.Runtime.InteropServices;
using ESRI.ArcGIS;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.Solutions.LocationReferencing.Core
{
  /// <summary>
  /// FCanCreate marks the coclass as creatable, and ClassInterfaceType.None means no class
  /// interface is generated, so callers reach the object only through the interfaces it lists.
  /// </summary>
  [TypeLibType(TypeLibTypeFlags.FCanCreate)]
  [Guid("2F6F2019-0C17-4733-9970-F607EBA5D346")]
  [ComImport]
  [ClassInterface(ClassInterfaceType.None)]
  public class GPDisableDerivedMeasureFieldsClass : GPDisableDerivedMeasureFields, ISupportErrorInfo, ESRI.ArcGIS.Geoprocessing.IGPFunction, ESRI.ArcGIS.Geoprocessing.IGPFunction2, ESRI.ArcGIS.Geoprocessing.IGPToolBackground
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
      // BStr tells the marshaller that the name comes back as a COM BSTR, which is converted to a
      // managed string on return.
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
    }

    public virtual extern string DisplayName
    {
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
    }

    /// <summary>
    /// This comes back as a COM interface pointer wrapped for managed use; its entries describe the
    /// parameters whose values later arrive as paramvalues.
    /// </summary>
    public virtual extern IArray ParameterInfo
    {
      [return: MarshalAs(UnmanagedType.Interface)]
      get;
    }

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

    /// <summary>
    /// A plain int needs no MarshalAs because it has the same layout on both sides.
    /// </summary>
    public virtual extern int HelpContext
    {
      get;
    }

    public virtual extern string MetadataFile
    {
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
    }

    public virtual extern bool IsLicensed();

    /// <summary>
    /// UnmanagedType.Struct marshals the return as a COM VARIANT, so the caller receives a boxed
    /// value or null and must cast it.
    /// </summary>
    [return: MarshalAs(UnmanagedType.Struct)]
    public virtual extern object GetRenderer(
      [In] [MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPParameter pParam);

    /// <summary>
    /// The updateValues flag is passed unchanged to the native tool, which decides whether to alter
    /// paramvalues; problems come back as a messages object rather than as a bool.
    /// </summary>
    [return: MarshalAs(UnmanagedType.Interface)]
    public virtual extern ESRI.ArcGIS.Geodatabase.IGPMessages Validate(
      [In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues,
      [In] bool updateValues,
      [In] [MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager envMgr);

    /// <summary>
    /// Nothing is returned, so results and errors travel through the message object and
    /// paramvalues, while TrackCancel lets the caller signal cancellation during the native work.
    /// </summary>
    public virtual extern void Execute(
      [In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues,
      [In] [MarshalAs(UnmanagedType.Interface)] ITrackCancel TrackCancel,
      [In] [MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager envMgr,
      [In] [MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geodatabase.IGPMessages message);

    /// <summary>
    /// These explicit IGPFunction2 members repeat the IGPFunction ones, and a call made through an
    /// IGPFunction2 reference binds to that interface's own slots on the same native object.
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
    /// UpdateParameters and UpdateMessages are public, so they can be called on the class directly,
    /// and they take the same parameter array and environment manager that Validate gets.
    /// </summary>
    public virtual extern void UpdateParameters(
      [In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues,
      [In] [MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager pEnvMgr);

    public virtual extern void UpdateMessages(
      [In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues,
      [In] [MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager pEnvMgr,
      [In] [MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geodatabase.IGPMessages Messages);

    /// <summary>
    /// CanRunInBackground comes from IGPToolBackground and is the only member with a setter; the
    /// flag is passed to the native object, which holds the state.
    /// </summary>
    public virtual extern bool CanRunInBackground
    {
      get;
      set;
    }
  }
}
