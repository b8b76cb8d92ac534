/*
 * Wraps a COM geoprocessing tool class so managed code can create and call it; no member here has
 * a managed body. Each call is routed by the runtime into the COM object whose CLS ID is in the
 * Guid attribute. Callers reach it through ISupportErrorInfo, IGPFunction, IGPFunction2 and
 * IGPToolBackground. Public members answer direct and IGPFunction calls, while the explicit
 * IGPFunction2 members answer calls made through that interface. Every path leads to the same
 * underlying instance, which keeps any state such as the background setting.
 */
namespace ESRI.Solutions.LocationReferencing.Core
{
    /// <summary>
    /// Because the class is ComImport, `new` builds the COM object for the CLS ID in the Guid
    /// attribute and runs no managed constructor. FCanCreate marks the class as creatable. With
    /// ClassInterfaceType.None there is no class interface, so access goes through the interfaces
    /// the class declares.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FCanCreate)]
    [System.Runtime.InteropServices.GuidAttribute("3CDAD393-76C4-4FFC-8EB4-1CE860712766")]
    public class GPEnableReferentFieldsClass : GPEnableReferentFields, ESRI.ArcGIS.esriSystem.ISupportErrorInfo, ESRI.ArcGIS.Geoprocessing.IGPFunction, ESRI.ArcGIS.Geoprocessing.IGPFunction2, ESRI.ArcGIS.Geoprocessing.IGPToolBackground
    {
        /// <summary>
        /// Answers whether the interface with GUID riid supports rich error information through
        /// IErrorInfo. The GUID is passed by pointer as COM requires, and In keeps it input only. A
        /// failing HRESULT becomes a managed exception.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void InterfaceSupportsErrorInfo([System.Runtime.InteropServices.InAttribute()] ref System.Guid riid);
        /// <summary>
        /// Name of the tool, fetched from the COM object. The marshaler copies the BSTR into a
        /// managed string and releases the native string.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialName]
        public virtual extern string get_Name();
        /// <summary>
        /// User-facing label of the tool, marshaled from a BSTR.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialName]
        public virtual extern string get_DisplayName();
        /// <summary>
        /// IArray of the tool's parameter definitions. The paramvalues arrays given to Validate,
        /// UpdateParameters, UpdateMessages and Execute follow this layout.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialName]
        public virtual extern ESRI.ArcGIS.esriSystem.IArray get_ParameterInfo();
        /// <summary>
        /// UID of the tool's dialog class. The returned interface pointer is wrapped in a runtime
        /// callable wrapper.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialName]
        public virtual extern ESRI.ArcGIS.esriSystem.UID get_DialogCLSID();
        /// <summary>
        /// IName from which the function object can be opened again, returned as an interface.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialName]
        public virtual extern ESRI.ArcGIS.esriSystem.IName get_FullName();
        /// <summary>
        /// Location of the tool's help file, marshaled from a BSTR.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialName]
        public virtual extern string get_HelpFile();
        /// <summary>
        /// Topic number within the help file. The int maps directly to a COM long, so no marshaling
        /// attribute is needed.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialName]
        public virtual extern int get_HelpContext();
        /// <summary>
        /// Location of the tool's metadata file, returned as a BSTR.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialName]
        public virtual extern string get_MetadataFile();
        /// <summary>
        /// Reports whether current licensing allows the tool. The bool result is marshaled as
        /// VARIANT_BOOL under COM interop.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern bool IsLicensed();
        /// <summary>
        /// Returns a renderer for the given output parameter. The VARIANT result becomes a boxed
        /// object, and an empty VARIANT gives null.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern object GetRenderer([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPParameter pParam);
        /// <summary>
        /// Validates paramvalues under the environment manager and returns the messages produced.
        /// When updateValues is set, the tool also updates the values while checking them.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern ESRI.ArcGIS.Geodatabase.IGPMessages Validate([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.IArray paramvalues, [System.Runtime.InteropServices.InAttribute()] bool updateValues, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager envMgr);
        /// <summary>
        /// Performs the tool's work on paramvalues. It reports progress and checks for cancellation
        /// through TrackCancel, and writes its output messages into message. A failure HRESULT
        /// surfaces as an exception.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void Execute([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.IArray paramvalues, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.ITrackCancel TrackCancel, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager envMgr, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geodatabase.IGPMessages message);
        /// <summary>
        /// Explicit IGPFunction2 copy of the name. The interop interface repeats the IGPFunction
        /// members, so this one is used only through an IGPFunction2 reference.
        /// </summary>
        extern string ESRI.ArcGIS.Geoprocessing.IGPFunction2.Name
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        /// <summary>
        /// Display name as seen through IGPFunction2, supplied by the same COM object.
        /// </summary>
        extern string ESRI.ArcGIS.Geoprocessing.IGPFunction2.DisplayName
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        /// <summary>
        /// Parameter definitions as seen through IGPFunction2. They have the same layout the
        /// paramvalues arrays follow.
        /// </summary>
        extern ESRI.ArcGIS.esriSystem.IArray ESRI.ArcGIS.Geoprocessing.IGPFunction2.ParameterInfo
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        /// <summary>
        /// Dialog UID as seen through IGPFunction2, wrapped for managed use.
        /// </summary>
        extern ESRI.ArcGIS.esriSystem.UID ESRI.ArcGIS.Geoprocessing.IGPFunction2.DialogCLSID
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        /// <summary>
        /// Name object as seen through IGPFunction2, marshaled as an interface.
        /// </summary>
        extern ESRI.ArcGIS.esriSystem.IName ESRI.ArcGIS.Geoprocessing.IGPFunction2.FullName
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        /// <summary>
        /// Help file path as seen through IGPFunction2.
        /// </summary>
        extern string ESRI.ArcGIS.Geoprocessing.IGPFunction2.HelpFile
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        /// <summary>
        /// Help topic number as seen through IGPFunction2, passed as a plain int.
        /// </summary>
        extern int ESRI.ArcGIS.Geoprocessing.IGPFunction2.HelpContext
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        /// <summary>
        /// Metadata file path as seen through IGPFunction2, marshaled from a BSTR.
        /// </summary>
        extern string ESRI.ArcGIS.Geoprocessing.IGPFunction2.MetadataFile
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        /// <summary>
        /// License check through IGPFunction2, with the same bool marshaling as IsLicensed.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern bool ESRI.ArcGIS.Geoprocessing.IGPFunction2.IsLicensed();
        /// <summary>
        /// Renderer lookup through IGPFunction2, returning the VARIANT as a managed object.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern object ESRI.ArcGIS.Geoprocessing.IGPFunction2.GetRenderer([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPParameter pParam);
        /// <summary>
        /// Validation through IGPFunction2. It takes the same inputs and updateValues meaning as
        /// the public Validate.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern ESRI.ArcGIS.Geodatabase.IGPMessages ESRI.ArcGIS.Geoprocessing.IGPFunction2.Validate([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.IArray paramvalues, [System.Runtime.InteropServices.InAttribute()] bool updateValues, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager envMgr);
        /// <summary>
        /// Execution through IGPFunction2. TrackCancel and message play the same roles as in the
        /// public Execute.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern void ESRI.ArcGIS.Geoprocessing.IGPFunction2.Execute([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.IArray paramvalues, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.ITrackCancel TrackCancel, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager envMgr, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geodatabase.IGPMessages message);
        /// <summary>
        /// Gives the tool a chance to change parameter values or properties in paramvalues, using
        /// the environment in pEnvMgr.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void UpdateParameters([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.IArray paramvalues, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager pEnvMgr);
        /// <summary>
        /// Gives the tool a chance to add or alter the messages for each parameter. It reads
        /// paramvalues and writes into Messages.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void UpdateMessages([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.IArray paramvalues, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager pEnvMgr, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geodatabase.IGPMessages Messages);
        /// <summary>
        /// Returns whether the COM object currently allows running in the background.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialName]
        public virtual extern bool get_CanRunInBackground();
        /// <summary>
        /// Stores the background setting in the COM object, where later reads of
        /// get_CanRunInBackground on the same instance see it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialName]
        public virtual extern void set_CanRunInBackground([System.Runtime.InteropServices.InAttribute()] bool pCanRunInBackground);
    }
}
