/*
 * A runtime callable wrapper for the COM geoprocessing tool that builds a location referencing
 * event from an existing dataset. All members are extern, so construction creates the COM object
 * registered under this class GUID, and every call is routed by the runtime into it. The usual
 * flow has the host read the parameter definitions, then call Validate, UpdateParameters and
 * UpdateMessages as values change, and finally call Execute. The IGPFunction2 members are declared
 * twice, once public and once explicit, so the right binding exists for whichever interface
 * reference a caller holds.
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
    /// ComImport means the class body holds no code of its own. ClassInterfaceType.None stops an
    /// automatic class interface, leaving the listed interfaces as the only COM entry points.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [Guid("89D94BF2-DF61-4478-9DD3-EA79AEC50D32")]
    [ComImport]
    public class GPCreateLRSEventFromExistingDatasetClass : GPCreateLRSEventFromExistingDataset, ISupportErrorInfo, IGPFunction, IGPFunction2, IGPToolBackground
    {
        /// <summary>
        /// The runtime builds this body as a call into ISupportErrorInfo on the COM object. A
        /// failing HRESULT is raised as a managed exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void InterfaceSupportsErrorInfo([In] ref Guid riid);

        /// <summary>
        /// BStr marshaling turns the COM string into a managed string. SpecialName marks this as
        /// the Name property getter written as a method.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        [SpecialName]
        public virtual extern string get_Name();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [SpecialName]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string get_DisplayName();

        /// <summary>
        /// The IArray returned here defines which parameters the tool takes and in what order.
        /// Validate and Execute receive value arrays shaped by it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [SpecialName]
        public virtual extern IArray get_ParameterInfo();

        /// <summary>
        /// Returns an ArcObjects UID object rather than a System.Guid.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [SpecialName]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern UID get_DialogCLSID();

        /// <summary>
        /// The IName returned here names the tool so that it can be referred to without holding
        /// this instance.
        /// </summary>
        [SpecialName]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IName get_FullName();

        [SpecialName]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string get_HelpFile();

        [SpecialName]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern int get_HelpContext();

        [SpecialName]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string get_MetadataFile();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern bool IsLicensed();

        /// <summary>
        /// The object return is marshaled as a VARIANT (UnmanagedType.Struct), so its runtime type
        /// depends on what the COM object puts in it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object GetRenderer([In][MarshalAs(UnmanagedType.Interface)] IGPParameter pParam);

        /// <summary>
        /// The result carries messages for the parameters. The updateValues flag is forwarded as
        /// given.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IGPMessages Validate([In][MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] bool updateValues, [In][MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr);

        /// <summary>
        /// Runs the tool on paramvalues and writes its output messages into the supplied
        /// IGPMessages. TrackCancel carries cancellation requests from the caller into the running
        /// tool.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Execute([In][MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In][MarshalAs(UnmanagedType.Interface)] ITrackCancel TrackCancel, [In][MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr, [In][MarshalAs(UnmanagedType.Interface)] IGPMessages message);

        #region IGPFunction2 Implementations
        /// <summary>
        /// The explicit IGPFunction2 members below are reached only through an IGPFunction2
        /// reference. Each one is still dispatched by the runtime to the same COM object.
        /// </summary>
        extern string ESRI.ArcGIS.Geoprocessing.IGPFunction2.Name
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }

        extern string ESRI.ArcGIS.Geoprocessing.IGPFunction2.DisplayName
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }

        extern IArray ESRI.ArcGIS.Geoprocessing.IGPFunction2.ParameterInfo
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }

        extern UID ESRI.ArcGIS.Geoprocessing.IGPFunction2.DialogCLSID
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }

        extern IName ESRI.ArcGIS.Geoprocessing.IGPFunction2.FullName
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }

        extern string ESRI.ArcGIS.Geoprocessing.IGPFunction2.HelpFile
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }

        extern int ESRI.ArcGIS.Geoprocessing.IGPFunction2.HelpContext
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }

        extern string ESRI.ArcGIS.Geoprocessing.IGPFunction2.MetadataFile
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern bool ESRI.ArcGIS.Geoprocessing.IGPFunction2.IsLicensed();

        [return: MarshalAs(UnmanagedType.Struct)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern object ESRI.ArcGIS.Geoprocessing.IGPFunction2.GetRenderer([In][MarshalAs(UnmanagedType.Interface)] IGPParameter pParam);

        /// <summary>
        /// This is the IGPFunction2 path for Validate. Calls made on the class or through
        /// IGPFunction use the public Validate instead.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern IGPMessages ESRI.ArcGIS.Geoprocessing.IGPFunction2.Validate([In][MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] bool updateValues, [In][MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        extern void ESRI.ArcGIS.Geoprocessing.IGPFunction2.Execute([In][MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In][MarshalAs(UnmanagedType.Interface)] ITrackCancel TrackCancel, [In][MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr, [In][MarshalAs(UnmanagedType.Interface)] IGPMessages message);


        #endregion

        /// <summary>
        /// Lets the tool revise paramvalues while they are being edited.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void UpdateParameters([In][MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In][MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager pEnvMgr);

        /// <summary>
        /// Lets the tool add messages of its own to the Messages object for the current
        /// paramvalues.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void UpdateMessages([In][MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In][MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager pEnvMgr, [In][MarshalAs(UnmanagedType.Interface)] IGPMessages Messages);

        /// <summary>
        /// This getter and setter carry the IGPToolBackground flag. Both forward directly to the
        /// COM object, with no managed storage.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [SpecialName]
        public virtual extern bool get_CanRunInBackground();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [SpecialName]
        public virtual extern void set_CanRunInBackground([In] bool pCanRunInBackground);
    }
}
