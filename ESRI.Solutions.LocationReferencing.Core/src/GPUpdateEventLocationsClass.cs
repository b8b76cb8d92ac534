/*
 * Exposes a COM geoprocessing tool object to managed code. Constructing the class makes the
 * runtime create the COM class named by the Guid attribute, and each extern member is forwarded by
 * the runtime to the matching COM interface method. No managed fields exist, so properties such as
 * Name or ParameterInfo return whatever the COM object gives at call time. The IGPFunction and
 * IGPFunction2 members are declared twice, once publicly and once explicitly, so a call through
 * either interface type reaches the same COM object.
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
    /// ComImport with this Guid makes the new operator activate the object through COM instead of
    /// allocating it in managed memory. ClassInterfaceType.None means no extra class interface is
    /// generated, so COM clients see only the listed interfaces.
    /// </summary>
    [ComImport, ClassInterface(ClassInterfaceType.None), Guid("8BC91D6D-2BDD-4265-AA51-AFD4C00016D8"), TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class GPUpdateEventLocationsClass : GPUpdateEventLocations, ISupportErrorInfo, IGPFunction, IGPFunction2, IGPToolBackground
    {
        /// <summary>
        /// A failing HRESULT from the COM side is raised as an exception, so returning normally
        /// means the call succeeded. A success code reporting no error-info support looks the same
        /// as plain success here.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public extern virtual void InterfaceSupportsErrorInfo([In] ref Guid riid);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public extern virtual bool IsLicensed();
        [MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Struct)]
        public extern virtual object GetRenderer([In, MarshalAs(UnmanagedType.Interface)] IGPParameter pParam);
        /// <summary>
        /// updateValues is marshalled as a COM boolean. The returned message set arrives as an
        /// interface pointer wrapped for managed use.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)]
        public extern virtual IGPMessages Validate([In, MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] bool updateValues, [In, MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr);
        /// <summary>
        /// Receives the parameter values, a cancel tracker, the environment manager and a messages
        /// object that the COM side writes into. The method returns nothing, so results come back
        /// through those arguments and errors come back as exceptions.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public extern virtual void Execute([In, MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In, MarshalAs(UnmanagedType.Interface)] ITrackCancel TrackCancel, [In, MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr, [In, MarshalAs(UnmanagedType.Interface)] IGPMessages message);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public extern virtual void UpdateParameters([In, MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In, MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager pEnvMgr);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public extern virtual void UpdateMessages([In, MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In, MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager pEnvMgr, [In, MarshalAs(UnmanagedType.Interface)] IGPMessages Messages);
        /// <summary>
        /// Both accessors forward to the COM object, so a value set here is stored there and read
        /// back through the getter, not kept in a managed field.
        /// </summary>
        public extern virtual bool CanRunInBackground
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }
        /// <summary>
        /// BStr marshalling converts the returned COM string to a managed string, and a null BSTR
        /// arrives as null.
        /// </summary>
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
        /// These are explicit IGPFunction2 copies of the public members. A call made through an
        /// IGPFunction2 reference binds here instead of to the public members above, yet both reach
        /// the same COM object.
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
        [MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)]
        extern IGPMessages IGPFunction2.Validate([In, MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] bool updateValues, [In, MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr);
        /// <summary>
        /// This has the same arguments and marshalling as the public Execute. If one signature
        /// changes without the other, the two interface paths stop matching.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern void IGPFunction2.Execute([In, MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In, MarshalAs(UnmanagedType.Interface)] ITrackCancel TrackCancel, [In, MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr, [In, MarshalAs(UnmanagedType.Interface)] IGPMessages message);
        #endregion
    }
}
