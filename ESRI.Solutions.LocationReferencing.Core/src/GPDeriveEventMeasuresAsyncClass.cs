/*
 * Wraps a COM geoprocessing tool class for managed callers. Constructing it makes the runtime
 * create the COM object with the class's Guid, and each extern member forwards its call to that
 * object. The IGPFunction2 properties, IsLicensed, GetRenderer, Validate and Execute have explicit
 * implementations used only through an IGPFunction2 reference. Public virtual members cover
 * IGPFunction, direct calls, UpdateParameters, UpdateMessages and the background flag.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.Solutions.LocationReferencing.Core
{
    /// <summary>
    /// The Guid is the CLSID the runtime activates when the class is constructed.
    /// ClassInterfaceType.None adds no class interface, so callers work through the listed
    /// interfaces or the public members.
    /// </summary>
    [ComImport]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [Guid("F1968C00-5F3D-49D5-A347-963418D9B21B")]
    public class GPDeriveEventMeasuresAsyncClass : GPDeriveEventMeasuresAsync, ISupportErrorInfo, IGPFunction, IGPFunction2, IGPToolBackground
    {
        #region ISupportErrorInfo Members

        /// <summary>
        /// Whether riid supports rich error information is answered by an HRESULT. Under default
        /// translation S_FALSE does not throw, so only a failing code reaches the caller, as an
        /// exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void InterfaceSupportsErrorInfo([In] ref Guid riid);

        #endregion

        #region IGPFunction2 Members

        /// <summary>
        /// Explicit IGPFunction2 members are selected when the caller holds an IGPFunction2
        /// reference. The public properties below are used otherwise.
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

        /// <summary>
        /// The parameter definitions arrive as a COM interface pointer wrapped in a runtime
        /// callable wrapper, not as a managed collection.
        /// </summary>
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

        extern ESRI.ArcGIS.esriSystem.IName IGPFunction2.FullName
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

        /// <summary>
        /// The VARIANT result becomes a boxed managed value, a COM wrapper, or null for VT_EMPTY,
        /// depending on what the COM object returns.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        extern object IGPFunction2.GetRenderer(IGPParameter pParam);

        /// <summary>
        /// Messages come back as an IGPMessages object. Only a failed HRESULT becomes an exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        extern IGPMessages IGPFunction2.Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr);

        /// <summary>
        /// Results are reported into the message object passed in, since nothing is returned.
        /// TrackCancel lets the COM side check for a cancel request while it runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern void IGPFunction2.Execute(IArray paramvalues, ITrackCancel TrackCancel, IGPEnvironmentManager envMgr, IGPMessages message);

        #endregion

        #region IGPFunction Members

        /// <summary>
        /// The public copies serve IGPFunction and direct calls on the class.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Execute(IArray paramvalues, ITrackCancel TrackCancel, IGPEnvironmentManager envMgr, IGPMessages message);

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

        public virtual extern ESRI.ArcGIS.esriSystem.IName FullName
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
        /// The COM VARIANT_BOOL result is mapped to bool, with any nonzero value read as true.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool IsLicensed();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object GetRenderer(IGPParameter pParam);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IGPMessages Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr);

        #endregion

        #region IGPFunction2 Members

        /// <summary>
        /// With no explicit versions present, these public methods also satisfy IGPFunction2.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void UpdateParameters(IArray paramvalues, IGPEnvironmentManager pEnvMgr);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void UpdateMessages(IArray paramvalues, IGPEnvironmentManager pEnvMgr, IGPMessages Messages);

        #endregion

        #region IGPToolBackground Members

        /// <summary>
        /// The getter and setter both forward to the COM object, so the value lives there and is
        /// shared by every reference to the same instance.
        /// </summary>
        public virtual extern bool CanRunInBackground
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }

        #endregion
    }
}
