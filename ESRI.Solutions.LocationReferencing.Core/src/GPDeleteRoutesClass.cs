/*
 * Makes a COM geoprocessing tool class usable from managed code. Creating an instance has the
 * runtime create the COM object registered under the class's Guid. Every member is an extern
 * InternalCall stub, so each call is forwarded to that object and no logic runs in C#. The
 * IGPFunction2 metadata, validation and Execute members are implemented explicitly and are reached
 * only through an IGPFunction2 reference. The public members serve the class and IGPFunction.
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
    /// ComImport with this Guid means that constructing the class with new creates the COM object
    /// for that CLSID, so every later call is made on one COM instance.
    /// </summary>
    [ComImport]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [Guid("6E965392-3AA9-452E-81F6-1C6A90AE37A4")]
    public class GPDeleteRoutesClass : GPDeleteRoutes, ISupportErrorInfo, IGPFunction, IGPFunction2, IGPToolBackground
    {
        #region ISupportErrorInfo Members

        /// <summary>
        /// The COM method returns an HRESULT. With default HRESULT translation only a failing code
        /// throws, so S_OK and S_FALSE both return normally here.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void InterfaceSupportsErrorInfo([In] ref Guid riid);

        #endregion

        #region IGPFunction2 Members

        /// <summary>
        /// These explicit implementations receive calls made through an IGPFunction2 reference.
        /// Calls on the class itself or through IGPFunction use the public members further down
        /// instead.
        /// </summary>
        extern string IGPFunction2.Name
        {
            // The BSTR return is converted to a managed string, and the marshaller frees the
            // native copy.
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
        /// UnmanagedType.Struct marshals the return as a VARIANT, so the managed object takes
        /// whatever type the VARIANT holds, and VT_EMPTY becomes null.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        extern object IGPFunction2.GetRenderer(IGPParameter pParam);

        /// <summary>
        /// Validation results come back as an IGPMessages object. Only a failing HRESULT surfaces
        /// as an exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        extern IGPMessages IGPFunction2.Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr);

        /// <summary>
        /// Execute returns nothing. Its outcome is written into the supplied message object, and
        /// the COM side can consult TrackCancel to stop early.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern void IGPFunction2.Execute(IArray paramvalues, ITrackCancel TrackCancel, IGPEnvironmentManager envMgr, IGPMessages message);

        #endregion

        #region IGPFunction Members

        /// <summary>
        /// These public members satisfy IGPFunction and can also be called directly on the class.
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
        /// In COM interop, bool marshals as VARIANT_BOOL by default, so any nonzero value reads as
        /// true.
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
        /// UpdateParameters and UpdateMessages have no explicit twins, so these public members also
        /// answer calls made through IGPFunction2.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void UpdateParameters(IArray paramvalues, IGPEnvironmentManager pEnvMgr);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void UpdateMessages(IArray paramvalues, IGPEnvironmentManager pEnvMgr, IGPMessages Messages);

        #endregion

        #region IGPToolBackground Members

        /// <summary>
        /// Both accessors forward to the COM object, so the flag is stored in the COM instance. A
        /// value set through one reference is seen through any other reference to that same object.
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
