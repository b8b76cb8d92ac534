/*
 * Exposes a COM class to managed code so it can be run as a geoprocessing tool. None of its
 * members has a managed body: every call goes through the runtime into the COM object named by the
 * class GUID. The object is reached through the ISupportErrorInfo, IGPFunction, IGPFunction2 and
 * IGPToolBackground interfaces. The public members serve calls made on the class or through
 * IGPFunction, and the explicit members serve calls made through an IGPFunction2 reference. All of
 * them act on one shared COM instance, so state such as the background flag belongs to that object
 * and not to the wrapper.
 */
namespace ESRI.Solutions.LocationReferencing.Core
{
    /// <summary>
    /// ComImport with the Guid attribute makes `new` create the COM object for that CLS ID instead
    /// of running managed code. FCanCreate marks the class as creatable. ClassInterfaceType.None
    /// means no class interface is exposed, so callers work through the interfaces listed on the
    /// class.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("B6BC8D89-FC94-4C99-A0D9-4D531B30C93F")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FCanCreate)]
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class GPEnableDerivedMeasureFieldsClass : GPEnableDerivedMeasureFields, ESRI.ArcGIS.esriSystem.ISupportErrorInfo, ESRI.ArcGIS.Geoprocessing.IGPFunction, ESRI.ArcGIS.Geoprocessing.IGPFunction2, ESRI.ArcGIS.Geoprocessing.IGPToolBackground
    {
        /// <summary>
        /// Reports whether the interface named by riid provides rich error information through
        /// IErrorInfo. The GUID is passed by reference because COM expects a pointer, and In marks
        /// it as input only. A failure HRESULT comes back to managed callers as an exception rather
        /// than a return code.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void InterfaceSupportsErrorInfo([System.Runtime.InteropServices.InAttribute()] ref System.Guid riid);
        /// <summary>
        /// Tool name read from the COM object. It comes back as a BSTR, and the marshaler turns it
        /// into a managed string and frees the native copy.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialName]
        public virtual extern string get_Name();
        /// <summary>
        /// Label shown to users for the tool, returned as a BSTR in the same way as the name.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialName]
        public virtual extern string get_DisplayName();
        /// <summary>
        /// Parameter definitions of the tool as an IArray. The paramvalues arrays passed to
        /// Validate, UpdateParameters, UpdateMessages and Execute are laid out to match these
        /// definitions, so their order matters to all four methods.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialName]
        public virtual extern ESRI.ArcGIS.esriSystem.IArray get_ParameterInfo();
        /// <summary>
        /// UID of the dialog class used for the tool. Interface marshaling wraps the returned COM
        /// pointer in a runtime callable wrapper.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialName]
        public virtual extern ESRI.ArcGIS.esriSystem.UID get_DialogCLSID();
        /// <summary>
        /// IName that can be used to open the function object again. It is wrapped like any other
        /// returned interface pointer.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialName]
        public virtual extern ESRI.ArcGIS.esriSystem.IName get_FullName();
        /// <summary>
        /// Path of the help file for the tool, returned as a BSTR.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialName]
        public virtual extern string get_HelpFile();
        /// <summary>
        /// Help topic number within the help file. A plain int maps straight to the COM long, so it
        /// needs no MarshalAs.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialName]
        public virtual extern int get_HelpContext();
        /// <summary>
        /// Path of the metadata file describing the tool, marshaled from a BSTR.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialName]
        public virtual extern string get_MetadataFile();
        /// <summary>
        /// Tells the caller whether the tool may run under the current licensing. In COM interop a
        /// bool return is marshaled as VARIANT_BOOL.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern bool IsLicensed();
        /// <summary>
        /// Renderer for an output parameter. Struct marshaling converts the returned VARIANT into a
        /// boxed managed object, which can be null when the VARIANT is empty.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern object GetRenderer([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPParameter pParam);
        /// <summary>
        /// Checks the parameter values against the environment and returns the resulting messages.
        /// updateValues asks the tool to also update the values as part of the check.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern ESRI.ArcGIS.Geodatabase.IGPMessages Validate([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.IArray paramvalues, [System.Runtime.InteropServices.InAttribute()] bool updateValues, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager envMgr);
        /// <summary>
        /// Runs the tool on paramvalues. TrackCancel carries progress and cancellation between
        /// caller and tool, and message collects what the run reports. Failures surface as
        /// exceptions translated from the HRESULT.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void Execute([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.IArray paramvalues, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.ITrackCancel TrackCancel, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager envMgr, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geodatabase.IGPMessages message);
        /// <summary>
        /// Explicit IGPFunction2 member: the interop interface repeats IGPFunction's members, so
        /// this entry is reached only through an IGPFunction2 reference. It returns the same name
        /// as get_Name.
        /// </summary>
        extern string ESRI.ArcGIS.Geoprocessing.IGPFunction2.Name
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        /// <summary>
        /// Display name seen through IGPFunction2, answered by the same COM object as
        /// get_DisplayName.
        /// </summary>
        extern string ESRI.ArcGIS.Geoprocessing.IGPFunction2.DisplayName
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        /// <summary>
        /// Parameter definitions seen through IGPFunction2. They describe the same paramvalues
        /// layout the other methods use.
        /// </summary>
        extern ESRI.ArcGIS.esriSystem.IArray ESRI.ArcGIS.Geoprocessing.IGPFunction2.ParameterInfo
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        /// <summary>
        /// Dialog UID seen through IGPFunction2, wrapped as a managed interface reference.
        /// </summary>
        extern ESRI.ArcGIS.esriSystem.UID ESRI.ArcGIS.Geoprocessing.IGPFunction2.DialogCLSID
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        /// <summary>
        /// Name object seen through IGPFunction2, returned as an interface pointer.
        /// </summary>
        extern ESRI.ArcGIS.esriSystem.IName ESRI.ArcGIS.Geoprocessing.IGPFunction2.FullName
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        /// <summary>
        /// Help file path seen through IGPFunction2, marshaled from a BSTR.
        /// </summary>
        extern string ESRI.ArcGIS.Geoprocessing.IGPFunction2.HelpFile
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        /// <summary>
        /// Help topic number seen through IGPFunction2, with no marshaling needed for the int.
        /// </summary>
        extern int ESRI.ArcGIS.Geoprocessing.IGPFunction2.HelpContext
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        /// <summary>
        /// Metadata file path seen through IGPFunction2.
        /// </summary>
        extern string ESRI.ArcGIS.Geoprocessing.IGPFunction2.MetadataFile
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        /// <summary>
        /// License check reached through IGPFunction2, marshaled like IsLicensed.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern bool ESRI.ArcGIS.Geoprocessing.IGPFunction2.IsLicensed();
        /// <summary>
        /// Renderer lookup reached through IGPFunction2. The VARIANT result becomes a managed
        /// object.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern object ESRI.ArcGIS.Geoprocessing.IGPFunction2.GetRenderer([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPParameter pParam);
        /// <summary>
        /// Validation reached through IGPFunction2. It takes the same arguments and rules as the
        /// public Validate.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern ESRI.ArcGIS.Geodatabase.IGPMessages ESRI.ArcGIS.Geoprocessing.IGPFunction2.Validate([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.IArray paramvalues, [System.Runtime.InteropServices.InAttribute()] bool updateValues, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager envMgr);
        /// <summary>
        /// Execution reached through IGPFunction2. It has the same cancel tracker and message sink
        /// contract as the public Execute.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern void ESRI.ArcGIS.Geoprocessing.IGPFunction2.Execute([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.IArray paramvalues, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.ITrackCancel TrackCancel, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager envMgr, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geodatabase.IGPMessages message);
        /// <summary>
        /// Lets the tool change parameter values or properties in paramvalues, for example after an
        /// input changes. pEnvMgr supplies the current environment settings.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void UpdateParameters([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.IArray paramvalues, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager pEnvMgr);
        /// <summary>
        /// Lets the tool add to or change the messages attached to the parameters. It runs on the
        /// same paramvalues array and writes into Messages.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void UpdateMessages([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.IArray paramvalues, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager pEnvMgr, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geodatabase.IGPMessages Messages);
        /// <summary>
        /// Reads whether the tool is allowed to run as a background process. The flag is kept by
        /// the COM object.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialName]
        public virtual extern bool get_CanRunInBackground();
        /// <summary>
        /// Sets the background flag on the COM object. A later get_CanRunInBackground on the same
        /// instance reads it back.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialName]
        public virtual extern void set_CanRunInBackground([System.Runtime.InteropServices.InAttribute()] bool pCanRunInBackground);
    }
}
