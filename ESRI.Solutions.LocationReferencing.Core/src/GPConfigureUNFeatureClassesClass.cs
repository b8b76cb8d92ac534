/*
 * Wraps a creatable COM geoprocessing function so managed hosts can use it like an ordinary class,
 * with every member declared extern and dispatched by the runtime to the COM object. A host reads
 * metadata such as the name, parameter definitions, dialog ID and help, then validates parameter
 * values, and finally executes with the same parameter array together with cancel tracking and a
 * message collection. The IGPFunction2 members appear twice: once publicly, satisfying
 * IGPFunction, and once as explicit interface implementations.
 */
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ESRI.Solutions.LocationReferencing.Core
{
    /// <summary>
    /// Creating an instance activates the COM class registered under this Guid. Because
    /// ClassInterfaceType.None is set, callers see only the listed interfaces and no generated
    /// class interface.
    /// </summary>
    [ComImport]
    [Guid("54CF4F63-C5E5-4802-8906-0D54A3762B2D")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class GPConfigureUNFeatureClassesClass : GPConfigureUNFeatureClasses, ISupportErrorInfo, IGPFunction, IGPFunction2, IGPToolBackground
    {
        /// <summary>
        /// riid is passed by reference as a GUID. Since the method is not PreserveSig, failure
        /// HRESULTs surface as managed exceptions.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void InterfaceSupportsErrorInfo([In] ref Guid riid);

        /// <summary>
        /// Strings cross the boundary as BSTRs and are converted to managed strings, so the
        /// returned value is owned by managed code.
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
        /// Returned as a wrapped COM interface. The elements belong to the COM object's parameter
        /// description, and this class adds no checks of its own.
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
        /// The VARIANT result (UnmanagedType.Struct) is converted to a boxed value, a COM wrapper
        /// or null, depending on what the COM side stores.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object GetRenderer([In] [MarshalAs(UnmanagedType.Interface)] IGPParameter pParam);

        /// <summary>
        /// Returns its own IGPMessages object. The updateValues flag and the environment manager
        /// pass through unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IGPMessages Validate([In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] bool updateValues, [In] [MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr);

        /// <summary>
        /// Results are reported through the message argument that the caller supplies. The cancel
        /// tracker lets the COM implementation stop early when cancellation is signalled.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Execute([In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] [MarshalAs(UnmanagedType.Interface)] ITrackCancel TrackCancel, [In] [MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr, [In] [MarshalAs(UnmanagedType.Interface)] IGPMessages message);

        /// <summary>
        /// Explicit IGPFunction2 implementations are reached only through an IGPFunction2-typed
        /// reference. They are forwarded to the COM object in the same way as the public members.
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
        /// UpdateParameters and UpdateMessages belong only to IGPFunction2 and are declared once as
        /// public members.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void UpdateParameters([In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] [MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager pEnvMgr);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void UpdateMessages([In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] [MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager pEnvMgr, [In] [MarshalAs(UnmanagedType.Interface)] IGPMessages Messages);

        /// <summary>
        /// Whether the tool runs in the background can be read and also assigned by the host before
        /// execution.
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
