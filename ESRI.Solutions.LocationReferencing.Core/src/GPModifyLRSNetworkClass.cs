/*
 * Declares a creatable COM class that lets managed code construct the native geoprocessing tool
 * identified by the GUID below. No member has a managed body: each is an extern InternalCall stub,
 * so the runtime forwards every call to the COM object and marshals arguments and results as the
 * attributes specify. The same operations appear twice, once as public virtual members for the
 * class and IGPFunction, and once as explicit IGPFunction2 members. Any state lives in the native
 * object, not here.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geoprocessing;

namespace ESRI.Solutions.LocationReferencing.Core
{
    /// <summary>
    /// With ComImport and this Guid, constructing the class creates the COM object by CLSID;
    /// ClassInterfaceType.None means it is reached only through the interfaces it lists.
    /// </summary>
    [ComImport]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [Guid("1E715933-6732-45CC-BDC5-9A5B366FA8EC")]
    public class GPModifyLRSNetworkClass : GPModifyLRSNetwork, ISupportErrorInfo, IGPFunction, IGPFunction2, IGPToolBackground
    {
        /// <summary>
        /// Declared void, so only a failing HRESULT is observable, as a thrown COMException; riid
        /// is passed by reference for reading only.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void InterfaceSupportsErrorInfo([In] ref Guid riid);

        public virtual extern string Name
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// The BSTR returned by the native object is copied into a managed string and the native
        /// memory is released by the marshaler.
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

        /// <summary>
        /// UID and IName results come back as runtime callable wrappers over native interface
        /// pointers.
        /// </summary>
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
        /// The VARIANT returned natively becomes a managed object whose type follows the variant's
        /// content.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object GetRenderer([In] [MarshalAs(UnmanagedType.Interface)] IGPParameter pParam);

        /// <summary>
        /// The native side receives paramvalues and envMgr as interface pointers and returns its
        /// messages as another wrapped interface.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IGPMessages Validate([In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] bool updateValues, [In] [MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr);

        /// <summary>
        /// Cancellation tracker, environment manager and message sink are all passed in; with no
        /// return value, failures reach the caller only as exceptions.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Execute([In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] [MarshalAs(UnmanagedType.Interface)] ITrackCancel TrackCancel, [In] [MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr, [In] [MarshalAs(UnmanagedType.Interface)] IGPMessages message);

        /// <summary>
        /// Explicit IGPFunction2 members: a caller holding an IGPFunction2 reference binds to
        /// these, while one holding the class or an IGPFunction reference binds to the public
        /// virtual members above.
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

        /// <summary>
        /// The explicit Validate and Execute mirror the public ones, so changing a signature means
        /// changing both declarations.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        extern IGPMessages IGPFunction2.Validate([In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] bool updateValues, [In] [MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr);

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern void IGPFunction2.Execute([In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] [MarshalAs(UnmanagedType.Interface)] ITrackCancel TrackCancel, [In] [MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr, [In] [MarshalAs(UnmanagedType.Interface)] IGPMessages message);

        /// <summary>
        /// With no explicit IGPFunction2 copies, these public methods fill IGPFunction2's
        /// UpdateParameters and UpdateMessages slots through normal interface mapping.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void UpdateParameters([In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] [MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager pEnvMgr);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void UpdateMessages([In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] [MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager pEnvMgr, [In] [MarshalAs(UnmanagedType.Interface)] IGPMessages Messages);

        /// <summary>
        /// IGPToolBackground's flag is both readable and writable, with both accessors forwarded to
        /// the COM object.
        /// </summary>
        public virtual extern bool CanRunInBackground
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            // The In marking means the new value is sent to the native object and nothing is
            // copied back.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }
    }
}
