/*
 * Wraps a creatable COM geoprocessing tool class so managed code can instantiate and call it. No
 * logic is written in C#: each extern InternalCall member is routed by the runtime to the
 * unmanaged implementation. The members follow the IGPFunction contract, where parameter
 * definitions, validation and execution pass IArray, IGPEnvironmentManager and IGPMessages objects
 * back and forth. IGPFunction2 adds parameter and message updating, IGPToolBackground adds the
 * background flag, and ISupportErrorInfo reports error-info support.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;

namespace ESRI.Solutions.LocationReferencing.Core
{
    /// <summary>
    /// The GUID is the CLSID the runtime activates when this class is constructed, so it must name
    /// a registered COM class. ClassInterfaceType.None suppresses an automatic class interface,
    /// leaving only the implemented interfaces as entry points.
    /// </summary>
    [ComImport]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [Guid("33B27CD8-46FA-4A40-9753-081EC3918342")]
    public class GPCreateLRSNetworkClass : GPCreateLRSNetwork, ISupportErrorInfo, IGPFunction, IGPFunction2, IGPToolBackground
    {
        /// <summary>
        /// Because PreserveSig is absent, a failure HRESULT for the queried interface id is thrown
        /// as a COMException instead of being returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void InterfaceSupportsErrorInfo([In] ref Guid riid);

        /// <summary>
        /// String properties return COM BSTRs converted to managed strings by the marshaler.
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
        /// Gives the parameter definitions as an ArcObjects IArray.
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
        /// UnmanagedType.Struct marshals the result as a VARIANT, so the caller receives a boxed
        /// value or null depending on the unmanaged side.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object GetRenderer([In] [MarshalAs(UnmanagedType.Interface)] IGPParameter pParam);

        /// <summary>
        /// Validation goes wholly to the unmanaged code. The bool chooses whether parameter values
        /// may be updated, and the returned IGPMessages carries its findings.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IGPMessages Validate([In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] bool updateValues, [In] [MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr);

        /// <summary>
        /// Execute has no return value. The caller learns the outcome from the IGPMessages passed
        /// in or from a COMException, and receives the ITrackCancel and environment manager as
        /// given.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Execute([In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] [MarshalAs(UnmanagedType.Interface)] ITrackCancel TrackCancel, [In] [MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr, [In] [MarshalAs(UnmanagedType.Interface)] IGPMessages message);

        /// <summary>
        /// These explicit implementations own the IGPFunction2 slots. Calls through that interface
        /// reach them, while calls on the class reference reach the public members above.
        /// </summary>
        extern string IGPFunction2.Name
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        extern string IGPFunction2.DisplayName
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        extern IArray IGPFunction2.ParameterInfo
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        extern UID IGPFunction2.DialogCLSID
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        extern IName IGPFunction2.FullName
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        extern string IGPFunction2.HelpFile
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        extern int IGPFunction2.HelpContext
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        extern string IGPFunction2.MetadataFile
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern bool IGPFunction2.IsLicensed();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        extern object IGPFunction2.GetRenderer([In] [MarshalAs(UnmanagedType.Interface)] IGPParameter pParam);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        extern IGPMessages IGPFunction2.Validate([In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] bool updateValues, [In] [MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr);

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern void IGPFunction2.Execute([In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] [MarshalAs(UnmanagedType.Interface)] ITrackCancel TrackCancel, [In] [MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr, [In] [MarshalAs(UnmanagedType.Interface)] IGPMessages message);

        /// <summary>
        /// Only IGPFunction2 supplies these two calls among the interfaces listed. Both receive the
        /// parameter array and environment manager, and UpdateMessages also gets the messages
        /// object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void UpdateParameters([In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] [MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager pEnvMgr);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void UpdateMessages([In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] [MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager pEnvMgr, [In] [MarshalAs(UnmanagedType.Interface)] IGPMessages Messages);

        /// <summary>
        /// The IGPToolBackground flag. Unlike every other member here it can be set, and its getter
        /// and setter both call into the COM object.
        /// </summary>
        public virtual extern bool CanRunInBackground
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }
    }
}
