/*
 * Lets .NET code create and drive a geoprocessing tool whose logic lives in a native COM object,
 * through the IGPFunction, IGPFunction2, IGPToolBackground and ISupportErrorInfo interfaces. Every
 * member is extern, so each call is forwarded by the runtime to the COM object created from the
 * class identifier on the type. A host reads ParameterInfo to learn the expected parameters, and
 * then passes matching arrays to Validate, UpdateParameters, UpdateMessages and Execute. The class
 * declares no fields, so any state is kept by the native object.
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
    /// ComImport means that new GPTransformRouteEventsClass() asks COM to create the object
    /// registered under the Guid attribute, and ClassInterfaceType.None stops an extra class
    /// interface from being generated. Editing the Guid changes which native object is created, or
    /// makes creation fail.
    /// </summary>
    [ComImport]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("54E56734-2070-4441-B434-5D669B2E28B1")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class GPTransformRouteEventsClass : GPTransformRouteEvents, ISupportErrorInfo, IGPFunction, IGPFunction2, IGPToolBackground
    {
        /// <summary>
        /// The riid is passed by reference because the COM signature requires it. The HRESULT is
        /// not returned to the caller, so failure codes surface as exceptions.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void InterfaceSupportsErrorInfo([In] ref Guid riid);

        /// <summary>
        /// The BStr marshalling builds a new managed string on every read, because nothing is
        /// cached on the managed side.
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
        /// This is a COM array of parameter descriptions. Its item order is the order expected in
        /// the paramvalues arrays handed to the validation and execution methods below.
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

        /// <summary>
        /// An int needs no MarshalAs attribute because it crosses the COM boundary unchanged.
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
        /// The native object computes the licence answer, and this class adds no check of its own.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool IsLicensed();

        /// <summary>
        /// The Struct marshalling returns a VARIANT, so the caller receives a boxed value, a COM
        /// object, or null for an empty variant.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object GetRenderer([In][MarshalAs(UnmanagedType.Interface)] IGPParameter pParam);

        /// <summary>
        /// The updateValues flag states whether the native code may change the entries of
        /// paramvalues while it checks them. The outcome is reported through the returned
        /// IGPMessages.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IGPMessages Validate([In][MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In] bool updateValues, [In][MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr);

        /// <summary>
        /// Progress, warnings and errors are written into the message object that the caller
        /// supplies. TrackCancel is the channel through which the host can ask the running tool to
        /// stop.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Execute([In][MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In][MarshalAs(UnmanagedType.Interface)] ITrackCancel TrackCancel, [In][MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr, [In][MarshalAs(UnmanagedType.Interface)] IGPMessages message);

        /// <summary>
        /// These are explicit IGPFunction2 implementations. A call made through an IGPFunction2
        /// reference lands here instead of on the public members above, and both paths reach the
        /// same native object.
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
        /// Execute is dispatched through the IGPFunction2 interface, and it takes the same four
        /// arguments as the public Execute.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern void IGPFunction2.Execute([In][MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In][MarshalAs(UnmanagedType.Interface)] ITrackCancel TrackCancel, [In][MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager envMgr, [In][MarshalAs(UnmanagedType.Interface)] IGPMessages message);

        /// <summary>
        /// The native tool may adjust values inside paramvalues in place. The environment manager
        /// is named pEnvMgr here but envMgr in Validate, which matters only to callers that use
        /// named arguments.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void UpdateParameters([In][MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In][MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager pEnvMgr);

        /// <summary>
        /// Nothing is returned, so the only results come back through the Messages object that the
        /// caller passes in.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void UpdateMessages([In][MarshalAs(UnmanagedType.Interface)] IArray paramvalues, [In][MarshalAs(UnmanagedType.Interface)] IGPEnvironmentManager pEnvMgr, [In][MarshalAs(UnmanagedType.Interface)] IGPMessages Messages);

        /// <summary>
        /// Both accessors forward to native code. A value that is set is therefore held by the
        /// native object, and a later read returns whatever that object reports.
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
