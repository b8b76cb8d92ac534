/*
 * Wraps the COM geoprocessing tool class for generating routes so that .NET code can instantiate
 * it and call it through ISupportErrorInfo, IGPFunction, IGPFunction2 and IGPToolBackground. No
 * member has a managed body: each is an InternalCall extern that the runtime forwards to the COM
 * object, marshaling BSTR strings to managed strings, interface pointers to wrappers and VARIANTs
 * to object. Metadata members describe the tool, while Validate, UpdateParameters, UpdateMessages
 * and Execute all act on the same parameter value array the caller passes in. The IGPFunction2
 * members appear both publicly and explicitly, so calls through either surface reach the COM
 * object.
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
    /// Creating this class goes through COM activation for the class identifier in the Guid
    /// attribute. ClassInterfaceType.None provides no class interface, so use the interface types
    /// the class lists.
    /// </summary>
    [ComImport]
    [Guid("6B33D01B-8FF5-4F39-8E1F-050DC6D23FBB")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType((TypeLibTypeFlags.FCanCreate))]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class GPGenerateRoutesClass : GPGenerateRoutes, ISupportErrorInfo, IGPFunction, IGPFunction2, IGPToolBackground
    {

        /// <summary>
        /// Asks the COM object whether the interface named by riid supports IErrorInfo. Without
        /// preserved signatures, a failing HRESULT is thrown as an exception rather than returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void InterfaceSupportsErrorInfo([In] ref System.Guid riid);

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
        /// Supplies the parameter definitions whose positions the paramvalues arrays in Validate,
        /// UpdateParameters, UpdateMessages and Execute follow.
        /// </summary>
        public virtual extern IArray ParameterInfo
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// Returns a UID, so the dialog identifier arrives as a COM object, not as a .NET Guid.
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
        /// HelpContext is a plain int and needs no marshaling attribute, unlike the BSTR string
        /// members.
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

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool IsLicensed();

        /// <summary>
        /// Because the VARIANT result is marshaled as Struct into object, callers must test for
        /// null and type-check what comes back.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object GetRenderer([In, MarshalAs(UnmanagedType.Interface)] IGPParameter pParam);

        /// <summary>
        /// The updateValues flag decides whether validation may change the entries of paramvalues
        /// in place. Any findings are returned as a new IGPMessages.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IGPMessages Validate([In, MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] bool updateValues, [In, MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr);

        /// <summary>
        /// Runs the tool against paramvalues with no return value. Progress and results go to
        /// message, and TrackCancel lets the caller stop the run.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Execute([In, MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In, MarshalAs(UnmanagedType.Interface)] ITrackCancel TrackCancel, [In, MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr, [In, MarshalAs(UnmanagedType.Interface)] IGPMessages message);

        /// <summary>
        /// Explicit IGPFunction2 members, used only when the object is accessed as IGPFunction2,
        /// while public members with the same names serve the other interfaces.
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
        /// UpdateParameters may modify paramvalues, and UpdateMessages writes into Messages. Being
        /// public and unqualified, both satisfy any listed interface that declares them.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void UpdateParameters([In, MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In, MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager pEnvMgr);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void UpdateMessages([In, MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In, MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager pEnvMgr, [In, MarshalAs(UnmanagedType.Interface)] IGPMessages Messages);

        /// <summary>
        /// Read and written through IGPToolBackground. The setter's argument is input-only.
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
