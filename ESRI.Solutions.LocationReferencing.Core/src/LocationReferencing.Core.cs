/*
 * Declares two COM wrapper classes for geoprocessing tools, so managed code can create each tool
 * with new and call it through the ArcObjects geoprocessing interfaces. Every member is extern
 * with InternalCall and has no managed body: the runtime forwards each call to the COM object
 * created from the class's Guid attribute. Strings cross as BSTR, object results as VARIANT, and
 * interface arguments as COM pointers wrapped in runtime callable wrappers. The two classes have
 * identical member lists and differ only in CLSID and first base type. The geoprocessing framework
 * reads ParameterInfo, checks a value array with Validate, and hands that same array to Execute.
 */
namespace ESRI.Solutions.LocationReferencing.Core {
    
    
    /// <summary>
    /// ComImport plus the Guid below make new GPCreateLRSFromExistingDatasetClass() create the COM
    /// object registered under that CLSID; if the class is not registered on the machine,
    /// construction throws a COMException instead of returning an instance. ClassInterfaceType.None
    /// means no class interface is generated, so the members are reachable only through the
    /// interfaces listed on the class.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("F6698C47-BC33-4790-8051-16CA0E1E242C")]
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FCanCreate)]
    public class GPCreateLRSFromExistingDatasetClass : GPCreateLRSFromExistingDataset, ESRI.ArcGIS.esriSystem.ISupportErrorInfo, ESRI.ArcGIS.Geoprocessing.IGPFunction, ESRI.ArcGIS.Geoprocessing.IGPFunction2, ESRI.ArcGIS.Geoprocessing.IGPToolBackground {
        
        /// <summary>
        /// Standard COM query asking whether the interface named by riid reports rich error details
        /// through IErrorInfo. The Guid is passed by reference to match the native pointer argument
        /// and, being In only, is not copied back. Because the managed signature returns void, the
        /// caller cannot tell a yes answer from a no answer; only a failure HRESULT shows up, as an
        /// exception.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void InterfaceSupportsErrorInfo([System.Runtime.InteropServices.In()] ref System.Guid riid);
        
        /// <summary>
        /// Getter of the tool's Name, the identifier the framework uses, as distinct from
        /// DisplayName. SpecialName marks it as a property accessor, and the marshaler converts the
        /// returned BSTR to a managed string and frees the native copy.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        [System.Runtime.CompilerServices.SpecialName()]
        public virtual extern string get_Name();
        
        /// <summary>
        /// Label shown to users in tool dialogs. It is marshaled like get_Name, so a null BSTR from
        /// the COM object arrives as null, not as an empty string.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        [System.Runtime.CompilerServices.SpecialName()]
        public virtual extern string get_DisplayName();
        
        /// <summary>
        /// Returns an IArray describing the tool's parameters in order. The framework builds the
        /// paramvalues array for Validate, UpdateParameters, UpdateMessages and Execute in this
        /// same order, so index 2 of paramvalues corresponds to element 2 of this array.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.SpecialName()]
        public virtual extern ESRI.ArcGIS.esriSystem.IArray get_ParameterInfo();
        
        /// <summary>
        /// UID naming a dialog class for the tool. The interface pointer returned by the COM object
        /// is wrapped in a runtime callable wrapper, and a null pointer arrives as null.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.SpecialName()]
        public virtual extern ESRI.ArcGIS.esriSystem.UID get_DialogCLSID();
        
        /// <summary>
        /// IName that can produce this tool object again, so a caller can keep a lightweight
        /// reference and reopen the tool later instead of holding the live instance.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.SpecialName()]
        public virtual extern ESRI.ArcGIS.esriSystem.IName get_FullName();
        
        /// <summary>
        /// Path of the help file for the tool, returned as a BSTR.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        [System.Runtime.CompilerServices.SpecialName()]
        public virtual extern string get_HelpFile();
        
        /// <summary>
        /// Topic number inside the file from get_HelpFile; the two are read together, and the
        /// number alone does not identify a help page.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialName()]
        public virtual extern int get_HelpContext();
        /// <summary>
        /// Name of the metadata document for the tool, converted from BSTR like the other string
        /// getters.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        [System.Runtime.CompilerServices.SpecialName()]
        public virtual extern string get_MetadataFile();
        
        /// <summary>
        /// Asked before the tool runs. The marshaler converts the native boolean to bool, and a
        /// false result tells the framework that the current license does not allow the tool.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern bool IsLicensed();
        
        /// <summary>
        /// UnmanagedType.Struct marshals the result as a VARIANT, so the object may be null, an
        /// interface wrapper or a boxed value, depending on what the COM object supplies for
        /// pParam. Callers must check the runtime type before casting.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        public virtual extern object GetRenderer([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPParameter pParam);
        
        /// <summary>
        /// Checks the values in paramvalues, laid out as in ParameterInfo, against the environments
        /// in envMgr, and returns an IGPMessages describing any problems. When updateValues is
        /// true, the tool may also change values in the array, so the array can differ after the
        /// call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        public virtual extern ESRI.ArcGIS.Geodatabase.IGPMessages Validate([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.IArray paramvalues, [System.Runtime.InteropServices.In()] bool updateValues, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager envMgr);
        
        /// <summary>
        /// Runs the tool on paramvalues. TrackCancel lets the caller request cancellation while it
        /// runs, and envMgr supplies environment settings. Progress, warnings and errors are
        /// written into message, which the caller creates and reads afterwards, since the method
        /// returns nothing. A failure HRESULT from the COM object surfaces as a COMException.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void Execute([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.IArray paramvalues, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.ITrackCancel TrackCancel, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager envMgr, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geodatabase.IGPMessages message);
        
        /// <summary>
        /// Explicit IGPFunction2 member. A call made through an IGPFunction2 reference lands here
        /// instead of on the public get_Name above, but it is still forwarded to the same COM
        /// object.
        /// </summary>
        extern string ESRI.ArcGIS.Geoprocessing.IGPFunction2.Name {
            // MethodImpl and the return MarshalAs can only target methods, so they sit on the get
            // accessor; the extern on the property covers this single getter.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }
        
        /// <summary>
        /// IGPFunction2 view of the display label; a call through a class-typed reference reaches
        /// get_DisplayName instead.
        /// </summary>
        extern string ESRI.ArcGIS.Geoprocessing.IGPFunction2.DisplayName {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }
        
        /// <summary>
        /// Parameter descriptions as seen through IGPFunction2, wrapped as an IArray interface
        /// pointer.
        /// </summary>
        extern ESRI.ArcGIS.esriSystem.IArray ESRI.ArcGIS.Geoprocessing.IGPFunction2.ParameterInfo {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// Dialog identifier for IGPFunction2 callers; the UID arrives as an interface wrapper.
        /// </summary>
        extern ESRI.ArcGIS.esriSystem.UID ESRI.ArcGIS.Geoprocessing.IGPFunction2.DialogCLSID {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// Name object for IGPFunction2 callers, used to reopen the tool later.
        /// </summary>
        extern ESRI.ArcGIS.esriSystem.IName ESRI.ArcGIS.Geoprocessing.IGPFunction2.FullName {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// Help file path for IGPFunction2 callers, converted from BSTR.
        /// </summary>
        extern string ESRI.ArcGIS.Geoprocessing.IGPFunction2.HelpFile {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }
        
        /// <summary>
        /// Help topic number for IGPFunction2 callers; it needs no MarshalAs because int maps
        /// directly to a 32-bit COM integer.
        /// </summary>
        extern int ESRI.ArcGIS.Geoprocessing.IGPFunction2.HelpContext {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Metadata file name for IGPFunction2 callers.
        /// </summary>
        extern string ESRI.ArcGIS.Geoprocessing.IGPFunction2.MetadataFile {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }
        
        /// <summary>
        /// License check reached only through an IGPFunction2 reference; the public IsLicensed
        /// serves calls made on the class type.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern bool ESRI.ArcGIS.Geoprocessing.IGPFunction2.IsLicensed();
        
        /// <summary>
        /// Renderer lookup for IGPFunction2 callers, again returned as a VARIANT converted to
        /// object.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        extern object ESRI.ArcGIS.Geoprocessing.IGPFunction2.GetRenderer([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPParameter pParam);
        
        /// <summary>
        /// Validation entry for IGPFunction2 callers; the arguments keep the same meaning as in the
        /// public Validate, including the updateValues switch.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        extern ESRI.ArcGIS.Geodatabase.IGPMessages ESRI.ArcGIS.Geoprocessing.IGPFunction2.Validate([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.IArray paramvalues, [System.Runtime.InteropServices.In()] bool updateValues, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager envMgr);
        
        /// <summary>
        /// Execution entry for IGPFunction2 callers. The caller still owns message and TrackCancel,
        /// and cancellation and messages behave as in the public Execute.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern void ESRI.ArcGIS.Geoprocessing.IGPFunction2.Execute([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.IArray paramvalues, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.ITrackCancel TrackCancel, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager envMgr, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geodatabase.IGPMessages message);
        
        /// <summary>
        /// Lets the tool adjust values or properties of the parameters in paramvalues as inputs
        /// change. It returns nothing, so the caller sees its work only through the parameter
        /// objects reachable from paramvalues.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void UpdateParameters([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.IArray paramvalues, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager pEnvMgr);
        
        /// <summary>
        /// Adds tool-specific messages for the current values into Messages, which is passed in by
        /// the caller and filled in place, with nothing returned.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void UpdateMessages([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.IArray paramvalues, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager pEnvMgr, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geodatabase.IGPMessages Messages);
        
        /// <summary>
        /// Getter half of the IGPToolBackground CanRunInBackground property. It reports whether the
        /// tool may run in a background process, with the native boolean converted to bool.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialName()]
        public virtual extern bool get_CanRunInBackground();
        
        /// <summary>
        /// Setter half of the same property. The flag is marshaled as a COM boolean, and whether
        /// the object keeps it is decided by the COM implementation.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialName()]
        public virtual extern void set_CanRunInBackground([System.Runtime.InteropServices.In()] bool pCanRunInBackground);
    }
    
    /// <summary>
    /// Same wrapper pattern as GPCreateLRSFromExistingDatasetClass, but with its own CLSID, so new
    /// creates a different COM class. The different order of the attributes here has no effect on
    /// behavior.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("3C9CECC2-1C04-40B0-8731-AFA445EC1EA2")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FCanCreate)]
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class GPCreateLRSIntersectionClass : GPCreateLRSIntersection, ESRI.ArcGIS.esriSystem.ISupportErrorInfo, ESRI.ArcGIS.Geoprocessing.IGPFunction, ESRI.ArcGIS.Geoprocessing.IGPFunction2, ESRI.ArcGIS.Geoprocessing.IGPToolBackground {
        
        /// <summary>
        /// COM error-info query for this tool. As in the first class, the void signature hides
        /// whether the interface is supported, and only failures raise exceptions.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void InterfaceSupportsErrorInfo([System.Runtime.InteropServices.In()] ref System.Guid riid);
        
        /// <summary>
        /// Identifier of this intersection tool, as a managed string converted from BSTR.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        [System.Runtime.CompilerServices.SpecialName()]
        public virtual extern string get_Name();
        
        /// <summary>
        /// Label users see for this tool; a null BSTR becomes null.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        [System.Runtime.CompilerServices.SpecialName()]
        public virtual extern string get_DisplayName();
        
        /// <summary>
        /// Ordered parameter descriptions; paramvalues for this class's Validate, UpdateParameters,
        /// UpdateMessages and Execute follow this order.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.SpecialName()]
        public virtual extern ESRI.ArcGIS.esriSystem.IArray get_ParameterInfo();
        
        /// <summary>
        /// Dialog class identifier for this tool, wrapped as a UID interface.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.SpecialName()]
        public virtual extern ESRI.ArcGIS.esriSystem.UID get_DialogCLSID();
        
        /// <summary>
        /// IName for recreating this tool object.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.SpecialName()]
        public virtual extern ESRI.ArcGIS.esriSystem.IName get_FullName();
        
        /// <summary>
        /// Help file path for this tool.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        [System.Runtime.CompilerServices.SpecialName()]
        public virtual extern string get_HelpFile();
        
        /// <summary>
        /// Topic number inside the help file from get_HelpFile.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialName()]
        public virtual extern int get_HelpContext();
        /// <summary>
        /// Metadata document name for this tool.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        [System.Runtime.CompilerServices.SpecialName()]
        public virtual extern string get_MetadataFile();
        
        /// <summary>
        /// License check. False tells the framework the tool cannot run under the current license.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern bool IsLicensed();
        
        /// <summary>
        /// VARIANT result for pParam, converted to object; its runtime type depends on the COM
        /// object.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        public virtual extern object GetRenderer([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPParameter pParam);
        
        /// <summary>
        /// Validates paramvalues for this tool against envMgr, returning messages. With
        /// updateValues true, entries in the array may change.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        public virtual extern ESRI.ArcGIS.Geodatabase.IGPMessages Validate([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.IArray paramvalues, [System.Runtime.InteropServices.In()] bool updateValues, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager envMgr);
        
        /// <summary>
        /// Runs this tool. Cancellation goes through TrackCancel, and output messages go into the
        /// caller-owned message.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void Execute([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.IArray paramvalues, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.ITrackCancel TrackCancel, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager envMgr, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geodatabase.IGPMessages message);
        
        /// <summary>
        /// IGPFunction2 counterpart of get_Name for this class, forwarded to the same COM object.
        /// </summary>
        extern string ESRI.ArcGIS.Geoprocessing.IGPFunction2.Name {
            // Accessor-level attributes, since InternalCall and return marshaling cannot be placed
            // on the property itself.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }
        
        /// <summary>
        /// IGPFunction2 view of this tool's display label.
        /// </summary>
        extern string ESRI.ArcGIS.Geoprocessing.IGPFunction2.DisplayName {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }
        
        /// <summary>
        /// IGPFunction2 view of this tool's parameter list.
        /// </summary>
        extern ESRI.ArcGIS.esriSystem.IArray ESRI.ArcGIS.Geoprocessing.IGPFunction2.ParameterInfo {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// IGPFunction2 view of this tool's dialog identifier.
        /// </summary>
        extern ESRI.ArcGIS.esriSystem.UID ESRI.ArcGIS.Geoprocessing.IGPFunction2.DialogCLSID {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// IGPFunction2 view of this tool's name object.
        /// </summary>
        extern ESRI.ArcGIS.esriSystem.IName ESRI.ArcGIS.Geoprocessing.IGPFunction2.FullName {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// IGPFunction2 view of this tool's help file path.
        /// </summary>
        extern string ESRI.ArcGIS.Geoprocessing.IGPFunction2.HelpFile {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }
        
        /// <summary>
        /// IGPFunction2 view of the help topic number, with no marshaling attribute needed for int.
        /// </summary>
        extern int ESRI.ArcGIS.Geoprocessing.IGPFunction2.HelpContext {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// IGPFunction2 view of this tool's metadata file name.
        /// </summary>
        extern string ESRI.ArcGIS.Geoprocessing.IGPFunction2.MetadataFile {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }
        
        /// <summary>
        /// License check reached only through IGPFunction2 references.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern bool ESRI.ArcGIS.Geoprocessing.IGPFunction2.IsLicensed();
        
        /// <summary>
        /// Renderer lookup through IGPFunction2, with the same VARIANT conversion.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        extern object ESRI.ArcGIS.Geoprocessing.IGPFunction2.GetRenderer([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPParameter pParam);
        
        /// <summary>
        /// Validation through IGPFunction2, taking the same array layout and updateValues meaning.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        extern ESRI.ArcGIS.Geodatabase.IGPMessages ESRI.ArcGIS.Geoprocessing.IGPFunction2.Validate([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.IArray paramvalues, [System.Runtime.InteropServices.In()] bool updateValues, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager envMgr);
        
        /// <summary>
        /// Execution through IGPFunction2, with the same ownership of message and TrackCancel.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        extern void ESRI.ArcGIS.Geoprocessing.IGPFunction2.Execute([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.IArray paramvalues, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.ITrackCancel TrackCancel, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager envMgr, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geodatabase.IGPMessages message);
        
        /// <summary>
        /// Parameter adjustment for this tool; results appear only as changes to the objects in
        /// paramvalues.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void UpdateParameters([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.IArray paramvalues, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager pEnvMgr);
        
        /// <summary>
        /// Fills the caller's Messages for the current values of this tool in place.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public virtual extern void UpdateMessages([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.IArray paramvalues, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager pEnvMgr, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ESRI.ArcGIS.Geodatabase.IGPMessages Messages);
        
        /// <summary>
        /// Reads this tool's CanRunInBackground flag.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialName()]
        public virtual extern bool get_CanRunInBackground();
        
        /// <summary>
        /// Writes this tool's CanRunInBackground flag, marshaled as a COM boolean.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.CompilerServices.SpecialName()]
        public virtual extern void set_CanRunInBackground([System.Runtime.InteropServices.In()] bool pCanRunInBackground);
    }
}
