/*
 * Exposes a COM geoprocessing tool object to .NET. The class has no managed bodies: every member
 * is an extern stub that the runtime forwards to the COM object created from the Guid below. A
 * host drives the object through the ArcObjects geoprocessing interfaces. It reads ParameterInfo
 * for the parameter definitions, then passes arrays of parameter values to UpdateParameters,
 * Validate and Execute, and results come back through IGPMessages. The IGPFunction and
 * IGPFunction2 members are declared twice so that calls through either interface reach the object.
 * IGPToolBackground adds a read-write flag about background running.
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
    /// Creating this class with new makes the runtime create the COM object whose class ID is in
    /// the Guid attribute. ClassInterfaceType.None means no class interface is generated, so
    /// callers work through the interfaces listed on the class.
    /// </summary>
    [ComImport]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("A13C5AC3-0B96-42CB-90E5-52B874D837F6")]
    public class GPGenerateIntersectionsAsyncClass : GPGenerateIntersectionsAsync, ISupportErrorInfo, IGPFunction, IGPFunction2, IGPToolBackground
    {
        /// <summary>
        /// Belongs to ISupportErrorInfo and asks whether the interface named by riid supplies rich
        /// error information. Because PreserveSig is not set, a failing HRESULT from the COM side
        /// is thrown as an exception instead of being returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void InterfaceSupportsErrorInfo([In] ref Guid riid);

        /// <summary>
        /// BStr marshalling turns the COM string the object returns into a managed string. The
        /// other string properties in this class work the same way.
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
        /// Returns the array of parameter definitions that the host reads before it builds and
        /// passes in parameter values.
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

        /// <summary>
        /// Forwarded as-is; the answer comes entirely from the COM object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool IsLicensed();

        /// <summary>
        /// Struct marshalling delivers the result as a COM VARIANT. On the managed side it arrives
        /// as an object whose runtime type depends on what the COM side stored in it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object GetRenderer([In] [MarshalAs(UnmanagedType.Interface)] IGPParameter pParam);

        /// <summary>
        /// The updateValues flag passes through unchanged. The returned IGPMessages object carries
        /// the outcome of checking paramvalues against envMgr.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IGPMessages Validate([In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] bool updateValues, [In] [MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr);

        /// <summary>
        /// TrackCancel lets the COM side poll for cancellation. Output text goes into the message
        /// object that is passed in, not into a return value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Execute([In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] [MarshalAs(UnmanagedType.Interface)] ITrackCancel TrackCancel, [In] [MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr, [In] [MarshalAs(UnmanagedType.Interface)] IGPMessages message);

        /// <summary>
        /// These are explicit IGPFunction2 members. Calls through an IGPFunction2 reference bind
        /// here, while the public members above serve IGPFunction. Both sets forward to the same
        /// COM object.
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
        /// UpdateParameters and UpdateMessages come from IGPFunction2 and receive the same
        /// parameter value array and environment manager as Validate.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void UpdateParameters([In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] [MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager pEnvMgr);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void UpdateMessages([In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] [MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager pEnvMgr, [In] [MarshalAs(UnmanagedType.Interface)] IGPMessages Messages);

        /// <summary>
        /// The flag comes from IGPToolBackground, and both accessors are forwarded. [param: In]
        /// marks the assigned value as travelling into the COM object only.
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
