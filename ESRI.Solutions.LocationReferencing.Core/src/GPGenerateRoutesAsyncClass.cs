/*
 * Exposes a COM geoprocessing tool class to .NET so that managed code can create it and drive it
 * through the ArcObjects geoprocessing interfaces. Every member is an extern declaration with no
 * managed body, and the runtime forwards each call to the COM object, converting BSTR strings,
 * interface pointers and VARIANT values across the boundary. The tool's description (name, help,
 * parameter list) and its behaviour (licensing, validation, parameter updates, execution) live on
 * the same object. The parameter value array passed to Validate, UpdateParameters, UpdateMessages
 * and Execute is the state those calls share. IGPFunction2 members are declared twice, once public
 * and once explicitly, so that a call through either route reaches the COM object.
 */
namespace ESRI.Solutions.LocationReferencing.Core
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using ESRI.ArcGIS.esriSystem;
    using ESRI.ArcGIS.Carto;
    using ESRI.ArcGIS.Geoprocessing;
    using ESRI.ArcGIS.Geodatabase;
    using ESRI.ArcGIS.Geometry;


    /// <summary>
    /// Because of ComImport with this Guid, constructing the class asks COM to create the class
    /// with that identifier instead of running a managed constructor. ClassInterfaceType.None
    /// exposes no class interface, so callers work through the listed interfaces.
    /// </summary>
    [ComImport]
    [Guid("F0EDD25C-87A8-41F7-8C4A-83C173799737")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType((TypeLibTypeFlags.FCanCreate))]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class GPGenerateRoutesAsyncClass : GPGenerateRoutesAsync, ISupportErrorInfo, IGPFunction, IGPFunction2, IGPToolBackground
    {

        /// <summary>
        /// Implements the standard COM ISupportErrorInfo check on whether the given interface
        /// supplies rich error information. riid goes by reference as the COM signature requires,
        /// and since the HRESULT is not preserved, a failing result arrives as a managed exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void InterfaceSupportsErrorInfo([In] ref System.Guid riid);

        /// <summary>
        /// The name comes back as a BSTR that the interop layer converts into a managed string.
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
        /// Returns the tool's parameter definitions as an IArray, and the value arrays given to
        /// Validate and Execute correspond to these definitions by position.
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

        /// <summary>
        /// Returns a COM IName for the tool rather than a string, so callers can keep a reference
        /// that can later be resolved back to the tool.
        /// </summary>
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
        /// Calls the COM licensing check; false means the tool should not be executed in the
        /// current licence context.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool IsLicensed();

        /// <summary>
        /// GetRenderer returns a VARIANT (UnmanagedType.Struct) that is marshaled to object, so the
        /// result can be null when the VARIANT is empty, or a wrapped COM value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object GetRenderer([In, MarshalAs(UnmanagedType.Interface)] IGPParameter pParam);

        /// <summary>
        /// When updateValues is true, Validate may write corrected values back into paramvalues.
        /// The messages come back as the return value, not through the envMgr argument.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IGPMessages Validate([In, MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] bool updateValues, [In, MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr);
        
        /// <summary>
        /// Execute returns nothing, so its outcome is reported through the caller-supplied message
        /// object, and work can be cancelled through TrackCancel.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Execute([In, MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In, MarshalAs(UnmanagedType.Interface)] ITrackCancel TrackCancel, [In, MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr, [In, MarshalAs(UnmanagedType.Interface)] IGPMessages message);

        /// <summary>
        /// These explicit IGPFunction2 members are reached only through an IGPFunction2 reference,
        /// and they map to that interface's own slots, so the public members above do not serve
        /// those calls.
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
        extern object IGPFunction2.GetRenderer([In, MarshalAs(UnmanagedType.Interface)] IGPParameter pParam);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        extern IGPMessages IGPFunction2.Validate([In, MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] bool updateValues, [In, MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr);

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern void IGPFunction2.Execute([In, MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In, MarshalAs(UnmanagedType.Interface)] ITrackCancel TrackCancel, [In, MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr, [In, MarshalAs(UnmanagedType.Interface)] IGPMessages message);

        /// <summary>
        /// Because UpdateParameters and UpdateMessages are not explicitly qualified, they satisfy
        /// every implemented interface that declares these signatures.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void UpdateParameters([In, MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In, MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager pEnvMgr);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void UpdateMessages([In, MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In, MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager pEnvMgr, [In, MarshalAs(UnmanagedType.Interface)] IGPMessages Messages);

        /// <summary>
        /// IGPToolBackground flag; the setter's value is marshaled in only, and nothing is copied
        /// back.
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
