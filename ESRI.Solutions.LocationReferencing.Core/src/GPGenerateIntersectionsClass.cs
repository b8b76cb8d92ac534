/*
 * Exposes a second COM geoprocessing tool object to .NET. It has the same interface set as the
 * class above but its own class ID and its own typed interface. None of its members have managed
 * bodies: every property and method is an extern stub that the runtime dispatches into the COM
 * object. A host typically reads ParameterInfo and then calls UpdateParameters, Validate and
 * Execute with matching value arrays, and messages come back through IGPMessages. The explicit
 * IGPFunction2 block duplicates the IGPFunction members so that calls through either interface
 * reference bind.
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
    /// The Guid attribute is the class ID that the runtime uses to create the COM object when new
    /// is called. Because no class interface is generated, callers cast to GPGenerateIntersections,
    /// IGPFunction, IGPFunction2 or IGPToolBackground.
    /// </summary>
    [ComImport]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("95DE191D-F9ED-455D-8157-156DC7E884E6")]
    public class GPGenerateIntersectionsClass : GPGenerateIntersections, ISupportErrorInfo, IGPFunction, IGPFunction2, IGPToolBackground
    {
        /// <summary>
        /// A failing HRESULT from this ISupportErrorInfo call becomes a managed exception, because
        /// the signature returns void and does not preserve the HRESULT.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void InterfaceSupportsErrorInfo([In] ref Guid riid);

        /// <summary>
        /// The getter's BStr result is converted to a managed string, as with DisplayName, HelpFile
        /// and MetadataFile.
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
        /// Parameter definitions that the host reads before it builds the paramvalues arrays passed
        /// to the methods below.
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
        /// The result is a VARIANT marshalled to a managed object, so callers must inspect its
        /// runtime type before they use it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object GetRenderer([In] [MarshalAs(UnmanagedType.Interface)] IGPParameter pParam);

        /// <summary>
        /// Returns an IGPMessages object describing the checked paramvalues. updateValues is
        /// forwarded unchanged to the COM object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IGPMessages Validate([In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] bool updateValues, [In] [MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr);

        /// <summary>
        /// Execution runs inside the COM object. Cancellation is checked through TrackCancel, and
        /// output is written into message rather than returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Execute([In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] [MarshalAs(UnmanagedType.Interface)] ITrackCancel TrackCancel, [In] [MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr, [In] [MarshalAs(UnmanagedType.Interface)] IGPMessages message);

        /// <summary>
        /// Explicit IGPFunction2 implementations bind calls made through that interface. They
        /// forward to the same COM object as the public members above.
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
        /// These IGPFunction2 methods take the same parameter value array and environment manager
        /// that Validate receives.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void UpdateParameters([In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] [MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager pEnvMgr);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void UpdateMessages([In] [MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] [MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager pEnvMgr, [In] [MarshalAs(UnmanagedType.Interface)] IGPMessages Messages);

        /// <summary>
        /// IGPToolBackground property with both accessors forwarded to COM. [param: In] marks the
        /// assigned value as input only.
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
