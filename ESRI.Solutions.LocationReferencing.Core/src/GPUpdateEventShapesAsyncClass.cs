/*
 * Lets managed code create and drive a COM geoprocessing tool whose class is named by the Guid
 * attribute. No member has a managed body, and the runtime routes every extern member to the
 * corresponding COM interface method. Creating an instance with new triggers COM activation, and
 * all tool state, including the background-run flag, lives in the COM object. IGPFunction and
 * IGPFunction2 members appear both publicly and as explicit implementations, so either interface
 * reference reaches the same object.
 */
namespace ESRI.Solutions.LocationReferencing.Core
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using ESRI.ArcGIS.esriSystem;
    using ESRI.ArcGIS.Geodatabase;
    using ESRI.ArcGIS.Geoprocessing;

    /// <summary>
    /// Because of ComImport, the Guid here is the COM class id used for activation, and FCanCreate
    /// marks the class as creatable. With ClassInterfaceType.None, only the implemented interfaces
    /// are visible to COM callers.
    /// </summary>
    [ComImport, ClassInterface(ClassInterfaceType.None), Guid("214AF25C-8F90-4D47-877A-EDC4AB920EC9"), TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class GPUpdateEventShapesAsyncClass : GPUpdateEventShapesAsync, ISupportErrorInfo, IGPFunction, IGPFunction2, IGPToolBackground
    {
        /// <summary>
        /// The riid is passed by reference for input only. Failure HRESULTs turn into exceptions,
        /// while every success code, including a "not supported" success, returns silently.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public extern virtual void InterfaceSupportsErrorInfo([In] ref Guid riid);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public extern virtual bool IsLicensed();
        /// <summary>
        /// UnmanagedType.Struct on the return converts a COM VARIANT into a managed object. The
        /// object's runtime type depends on what the COM side put in the variant.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Struct)]
        public extern virtual object GetRenderer([In, MarshalAs(UnmanagedType.Interface)] IGPParameter pParam);
        [MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)]
        public extern virtual IGPMessages Validate([In, MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] bool updateValues, [In, MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr);
        /// <summary>
        /// The cancel tracker, environment manager and messages object go across as interface
        /// pointers. Output and errors come back only through the messages object or as an
        /// exception, since the method returns void.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public extern virtual void Execute([In, MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In, MarshalAs(UnmanagedType.Interface)] ITrackCancel TrackCancel, [In, MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr, [In, MarshalAs(UnmanagedType.Interface)] IGPMessages message);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public extern virtual void UpdateParameters([In, MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In, MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager pEnvMgr);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public extern virtual void UpdateMessages([In, MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In, MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager pEnvMgr, [In, MarshalAs(UnmanagedType.Interface)] IGPMessages Messages);
        /// <summary>
        /// No backing field exists on this side. The flag is held by the COM object, and both get
        /// and set forward there.
        /// </summary>
        public extern virtual bool CanRunInBackground
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }
        public extern virtual string Name
        {
            [MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        public extern virtual string DisplayName
        {
            [MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        /// <summary>
        /// Returns an interface pointer to a COM array built by the COM object on each read, with
        /// nothing cached here.
        /// </summary>
        public extern virtual IArray ParameterInfo
        {
            [MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        public extern virtual UID DialogCLSID
        {
            [MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        public extern virtual IName FullName
        {
            [MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        public extern virtual string HelpFile
        {
            [MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        public extern virtual int HelpContext
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        public extern virtual string MetadataFile
        {
            [MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        #region "IGPFunction2 Implementations"
        /// <summary>
        /// These explicit IGPFunction2 members mirror the public ones. Calls made through an
        /// IGPFunction2 reference land here but still go to the same COM object.
        /// </summary>
        extern string IGPFunction2.Name
        {
            [MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        extern string IGPFunction2.DisplayName
        {
            [MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        extern IArray IGPFunction2.ParameterInfo
        {
            [MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        extern UID IGPFunction2.DialogCLSID
        {
            [MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        extern IName IGPFunction2.FullName
        {
            [MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        extern string IGPFunction2.HelpFile
        {
            [MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        extern int IGPFunction2.HelpContext
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        extern string IGPFunction2.MetadataFile
        {
            [MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern bool IGPFunction2.IsLicensed();
        [MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Struct)]
        extern object IGPFunction2.GetRenderer([In, MarshalAs(UnmanagedType.Interface)] IGPParameter pParam);
        /// <summary>
        /// This is the explicit form of Validate, and its bool is marshalled as a COM boolean just
        /// as in the public version.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)]
        extern IGPMessages IGPFunction2.Validate([In, MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] bool updateValues, [In, MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr);
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern void IGPFunction2.Execute([In, MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In, MarshalAs(UnmanagedType.Interface)] ITrackCancel TrackCancel, [In, MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr, [In, MarshalAs(UnmanagedType.Interface)] IGPMessages message);
        #endregion
    }
}
