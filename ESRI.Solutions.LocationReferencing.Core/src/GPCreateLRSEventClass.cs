/*
 * A runtime callable wrapper for a COM geoprocessing tool that creates a location referencing
 * event. It has no managed logic: `new GPCreateLRSEventClass()` asks COM to create the object
 * registered under the class GUID, and every extern member is forwarded by the runtime to that
 * object. The host reads the tool's name and parameter list, validates or updates the parameter
 * values, and then calls Execute with those values. IGPToolBackground adds a flag that controls
 * whether the tool may run in the background.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;

namespace ESRI.Solutions.LocationReferencing.Core
{
    /// <summary>
    /// FCanCreate together with ComImport lets managed code instantiate the coclass directly by its
    /// CLSID. ClassInterfaceType.None means no class interface is generated, so callers reach
    /// members through the listed interfaces.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("3D6672FC-8FD1-4761-9434-A25A93CCE227")]
    [ComImport]
    public class GPCreateLRSEventClass : GPCreateLRSEvent, ISupportErrorInfo, IGPFunction, IGPFunction2, IGPToolBackground
    {
        /// <summary>
        /// InternalCall with MethodCodeType.Runtime means the runtime supplies the body as a COM
        /// dispatch. A failing HRESULT from the object becomes a managed exception instead of a
        /// return value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void InterfaceSupportsErrorInfo([In] ref Guid riid);

        /// <summary>
        /// SpecialName marks these get_ methods as property accessors written out as methods. BStr
        /// marshaling converts the returned COM BSTR into a managed string.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        [SpecialName]
        public virtual extern string get_Name();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        [SpecialName]
        public virtual extern string get_DisplayName();

        /// <summary>
        /// Returns the tool's parameter definitions as an ArcObjects IArray. The arrays passed
        /// later to Validate and Execute use the same parameters.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [SpecialName]
        public virtual extern IArray get_ParameterInfo();

        /// <summary>
        /// The dialog class is returned as a UID, which is an ArcObjects identifier object rather
        /// than a System.Guid.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [SpecialName]
        public virtual extern UID get_DialogCLSID();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [SpecialName]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IName get_FullName();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [SpecialName]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string get_HelpFile();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [SpecialName]
        public virtual extern int get_HelpContext();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [SpecialName]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string get_MetadataFile();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern bool IsLicensed();

        /// <summary>
        /// UnmanagedType.Struct on an object return means the value crosses as a VARIANT. The
        /// caller must therefore check its runtime type.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object GetRenderer([In][MarshalAs(UnmanagedType.Interface)] IGPParameter pParam);

        /// <summary>
        /// Messages for each parameter come back in the returned IGPMessages. updateValues is
        /// passed through unchanged, and the COM object decides whether to change the values in
        /// paramvalues.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IGPMessages Validate([In][MarshalAs(UnmanagedType.Interface)]IArray paramvalues, [In]bool updateValues, [In][MarshalAs(UnmanagedType.Interface)]IGPEnvironmentManager envMgr);


        /// <summary>
        /// The tool does its work with paramvalues and reports progress and errors through the
        /// message object passed in. TrackCancel is the channel for a caller to request
        /// cancellation.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Execute([In][MarshalAs(UnmanagedType.Interface)]IArray paramvalues, [In][MarshalAs(UnmanagedType.Interface)]ITrackCancel TrackCancel, [In][MarshalAs(UnmanagedType.Interface)]IGPEnvironmentManager envMgr, [In][MarshalAs(UnmanagedType.Interface)]IGPMessages message);

        #region "IGPFunction2 Implementations"
        /// <summary>
        /// These explicit implementations are bound when the object is used through an IGPFunction2
        /// reference. The public members above serve IGPFunction and calls made on the class
        /// itself.
        /// </summary>
        extern string ESRI.ArcGIS.Geoprocessing.IGPFunction2.Name
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        extern string ESRI.ArcGIS.Geoprocessing.IGPFunction2.DisplayName
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        extern IArray ESRI.ArcGIS.Geoprocessing.IGPFunction2.ParameterInfo
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        extern UID ESRI.ArcGIS.Geoprocessing.IGPFunction2.DialogCLSID
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        extern IName ESRI.ArcGIS.Geoprocessing.IGPFunction2.FullName
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        extern string ESRI.ArcGIS.Geoprocessing.IGPFunction2.HelpFile
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        extern int ESRI.ArcGIS.Geoprocessing.IGPFunction2.HelpContext
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }

        extern string ESRI.ArcGIS.Geoprocessing.IGPFunction2.MetadataFile
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern bool ESRI.ArcGIS.Geoprocessing.IGPFunction2.IsLicensed();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Struct)]
        extern object ESRI.ArcGIS.Geoprocessing.IGPFunction2.GetRenderer([In] [MarshalAs(UnmanagedType.Interface)] IGPParameter pParam);

        /// <summary>
        /// Validate has the same signature as the public version, but a call through IGPFunction2
        /// binds here.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        extern IGPMessages ESRI.ArcGIS.Geoprocessing.IGPFunction2.Validate([In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] bool updateValues, [In] [MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern void ESRI.ArcGIS.Geoprocessing.IGPFunction2.Execute([In][MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In][MarshalAs(UnmanagedType.Interface)] ITrackCancel TrackCancel, [In][MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr, [In][MarshalAs(UnmanagedType.Interface)] IGPMessages message);

        #endregion

        /// <summary>
        /// The host can call UpdateParameters while parameter values are being edited, so the tool
        /// can adjust other parameters in paramvalues before validation messages are produced.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void UpdateParameters([In][MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In][MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager pEnvMgr);

        /// <summary>
        /// Adds the tool's own messages to the Messages object supplied for paramvalues.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void UpdateMessages([In][MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In][MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager pEnvMgr, [In][MarshalAs(UnmanagedType.Interface)] IGPMessages Messages);
        /// <summary>
        /// This getter and setter form the IGPToolBackground flag, read and written through the COM
        /// object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [SpecialName]
        public virtual extern bool get_CanRunInBackground();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [SpecialName]
        public virtual extern void set_CanRunInBackground([In] bool pCanRunInBackground);
    }
}
