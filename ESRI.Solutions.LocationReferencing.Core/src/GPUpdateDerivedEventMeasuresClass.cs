/*
 * Gives managed callers a handle to a native COM geoprocessing tool, exposed through IGPFunction,
 * IGPFunction2, IGPToolBackground and ISupportErrorInfo. There is no managed logic here: each
 * extern member hands its call to the COM object that the runtime creates from the class
 * identifier in the Guid attribute. The descriptive properties and ParameterInfo describe the
 * tool. Validate, UpdateParameters and UpdateMessages then check and adjust parameter arrays
 * shaped by ParameterInfo, and Execute runs the tool with such an array. The class declares no
 * fields, so the native object keeps any state between calls.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.LocationReferencing.Core;

namespace ESRI.Solutions.LocationReferencing.Core
{
    /// <summary>
    /// The Guid attribute selects the native object that is created by new
    /// GPUpdateDerivedEventMeasuresClass(). ClassInterfaceType.None means callers reach it only
    /// through the listed interfaces, and FCanCreate marks it as creatable.
    /// </summary>
    [ComImport]
    [Guid("BD8C9709-B479-4590-B173-F51D44062957")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ClassInterface(ClassInterfaceType.None)]
    public class GPUpdateDerivedEventMeasuresClass : GPUpdateDerivedEventMeasures, ISupportErrorInfo, IGPFunction, IGPFunction2, IGPToolBackground
    {
        /// <summary>
        /// The HRESULT from this call is hidden from managed callers, and failure codes are raised
        /// as exceptions.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void InterfaceSupportsErrorInfo([In] ref Guid riid);

        /// <summary>
        /// Each read crosses into native code and converts a BSTR into a new managed string.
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
        /// Describes the tool's parameters. The paramvalues arrays passed to Validate,
        /// UpdateParameters, UpdateMessages and Execute are expected in the same order.
        /// </summary>
        public virtual extern IArray ParameterInfo
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// The UID comes back as a COM interface pointer, as the Interface marshalling specifies.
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

        /// <summary>
        /// An int crosses the COM boundary unchanged, which is why no MarshalAs attribute appears.
        /// </summary>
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
        /// The licence answer comes entirely from the native object, and no managed code here
        /// checks it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool IsLicensed();

        /// <summary>
        /// The return value is marshalled as a VARIANT, so the caller may receive a boxed value, a
        /// COM object, or null for an empty variant.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object GetRenderer([In][MarshalAs(UnmanagedType.Interface)] IGPParameter pParam);

        /// <summary>
        /// When updateValues is true, the native code may change entries in paramvalues during the
        /// check. Results come back in the returned IGPMessages.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IGPMessages Validate([In][MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] bool updateValues, [In][MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr);

        /// <summary>
        /// The caller-supplied message object receives progress and errors while the tool runs.
        /// TrackCancel lets the host request that the native work stop.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Execute([In][MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In][MarshalAs(UnmanagedType.Interface)] ITrackCancel TrackCancel, [In][MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr, [In][MarshalAs(UnmanagedType.Interface)] IGPMessages message);

        /// <summary>
        /// These explicit IGPFunction2 implementations serve calls made through an IGPFunction2
        /// reference, while the public members above serve other references. Both reach the same
        /// native object.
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
        extern object IGPFunction2.GetRenderer([In][MarshalAs(UnmanagedType.Interface)] IGPParameter pParam);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        extern IGPMessages IGPFunction2.Validate([In][MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] bool updateValues, [In][MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr);

        /// <summary>
        /// Has the same arguments as the public Execute, but is reached through the IGPFunction2
        /// interface.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern void IGPFunction2.Execute([In][MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In][MarshalAs(UnmanagedType.Interface)] ITrackCancel TrackCancel, [In][MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr, [In][MarshalAs(UnmanagedType.Interface)] IGPMessages message);

        /// <summary>
        /// The native tool may rewrite values in paramvalues in place. Its environment manager
        /// parameter is named pEnvMgr here and envMgr in Validate, which matters only to callers
        /// that use named arguments.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void UpdateParameters([In][MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In][MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager pEnvMgr);

        /// <summary>
        /// Returns nothing, so any added or changed messages appear only in the Messages object
        /// that the caller supplies.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void UpdateMessages([In][MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In][MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager pEnvMgr, [In][MarshalAs(UnmanagedType.Interface)] IGPMessages Messages);

        /// <summary>
        /// Getting and setting both forward to the native object. This class does not store the
        /// flag, so a read reflects whatever the native side keeps.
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
