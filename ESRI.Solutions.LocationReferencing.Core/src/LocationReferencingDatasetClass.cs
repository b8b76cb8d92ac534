/*
 * Wraps a native location-referencing dataset behind the standard geodatabase dataset interfaces:
 * naming, copy, delete and rename, spatial extent, edit state, versioning, analysis, schema locks
 * and metadata. Every member is an extern runtime call, so the interop runtime forwards it to the
 * native object, and a failing HRESULT surfaces as a .NET exception. Several operations come in
 * query-then-act pairs, such as CanCopy with Copy, CanDelete with Delete, CanRename with Rename
 * and CanEditMetadata with the Metadata setter. In each pair, the query reports whether the native
 * object allows the action.
 */
namespace ESRI.Solutions.LocationReferencing.Core {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using ESRI.ArcGIS.Geodatabase;
    using ESRI.ArcGIS.esriSystem;
    using ESRI.ArcGIS.Geometry;

    /// <summary>
    /// Unlike the two other classes in this namespace, this class has no TypeLibType FCanCreate
    /// flag, so the type library does not mark it as creatable. ComImport with this Guid still
    /// binds the class to the native class ID.
    /// </summary>
    [Guid("7862B906-80CC-4054-B99F-59574BAD61B3")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComImport()]
    public class LocationReferencingDatasetClass : LocationReferencingDataset, IDataset, IGeoDataset, IDatasetComponent2, IDatasetEdit, IDatasetEditInfo, IVersionedObject3, IDatasetAnalyze, ISchemaLock, IMetadata, IMetadataEdit, INativeTypeInfo {
        
        /// <summary>
        /// Name has no setter; changing it goes through Rename, while BrowseName has its own
        /// setter.
        /// </summary>
        public virtual extern string Name {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        /// <summary>
        /// FullName returns an IName that identifies the dataset and can reopen it later without
        /// holding this instance.
        /// </summary>
        public virtual extern IName FullName {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        
        public virtual extern string BrowseName {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// Type is an esriDatasetType enum that crosses the COM boundary as a 32-bit integer.
        /// </summary>
        public virtual extern esriDatasetType Type {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.I4)]
            get;
        }
        
        public virtual extern string Category {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        /// <summary>
        /// Subsets enumerates the datasets contained in this one, and Workspace returns the
        /// workspace that holds it.
        /// </summary>
        public virtual extern IEnumDataset Subsets {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        
        public virtual extern IWorkspace Workspace {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        
        public virtual extern IPropertySet PropertySet {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public virtual extern bool CanCopy();
        
        /// <summary>
        /// Copy writes a new dataset named copyName into copyWorkspace and returns it; CanCopy
        /// reports beforehand whether copying is allowed.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IDataset Copy([In] [MarshalAs(UnmanagedType.BStr)] string copyName, [In] [MarshalAs(UnmanagedType.Interface)] IWorkspace copyWorkspace);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public virtual extern bool CanDelete();
        
        /// <summary>
        /// Delete removes the dataset from its workspace; CanDelete reports whether that is
        /// allowed.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Delete();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public virtual extern bool CanRename();
        
        /// <summary>
        /// The new name crosses as a BSTR; CanRename reports whether renaming is allowed.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Rename([In] [MarshalAs(UnmanagedType.BStr)] string Name);
        
        /// <summary>
        /// SpatialReference and Extent come from IGeoDataset and give the coordinate system and
        /// bounding envelope of the dataset.
        /// </summary>
        public virtual extern ISpatialReference SpatialReference {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        
        public virtual extern IEnvelope Extent {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// DataElement, Parent and ID come from IDatasetComponent2. They give a data element
        /// describing the dataset, the dataset that contains it, and its integer identifier.
        /// </summary>
        public virtual extern IDEDataset DataElement {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        
        public virtual extern IDataset Parent {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        
        public virtual extern int ID {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.I4)]
            get;
        }
        
        /// <summary>
        /// IsBeingEdited is a method. CanEdit, CanUndo and CanRedo are properties whose getters are
        /// flagged hidden in the type library, so object browsers do not list them, although .NET
        /// code can still call them.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public virtual extern bool IsBeingEdited();
        
        public virtual extern bool CanEdit {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Bool)]
            [TypeLibFunc(TypeLibFuncFlags.FHidden)]
            get;
        }
        
        public virtual extern bool CanUndo {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Bool)]
            [TypeLibFunc(TypeLibFuncFlags.FHidden)]
            get;
        }
        
        public virtual extern bool CanRedo {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Bool)]
            [TypeLibFunc(TypeLibFuncFlags.FHidden)]
            get;
        }
        
        /// <summary>
        /// Version returns the geodatabase version through which this dataset is being accessed.
        /// </summary>
        public virtual extern IVersion Version {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        
        public virtual extern bool IsRegisteredAsVersioned {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Bool)]
            get;
        }

        /// <summary>
        /// RegisterAsVersioned takes a single flag, while RegisterAsVersioned3 and
        /// UnRegisterAsVersioned3 each add one choice. The first chooses whether edits move to the
        /// base tables on registration; the second chooses whether the default version is
        /// compressed on unregistering.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void RegisterAsVersioned([In] [MarshalAs(UnmanagedType.Bool)] bool isVersioned);
        
        public virtual extern bool HasUncompressedEdits {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Bool)]
            get;
        }
        
        /// <summary>
        /// SupportsMovingEditsToBase reports whether the dataset can be registered with
        /// moveEditsToBase set to true.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public virtual extern bool SupportsMovingEditsToBase();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void RegisterAsVersioned3([In] [MarshalAs(UnmanagedType.Bool)] bool moveEditsToBase);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void UnRegisterAsVersioned3([In] [MarshalAs(UnmanagedType.Bool)] bool compressDefault);
        
        /// <summary>
        /// GetVersionRegistrationInfo returns both registration answers from one native call
        /// through two out BOOLs.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void GetVersionRegistrationInfo([MarshalAs(UnmanagedType.Bool)] out bool isRegistered, [MarshalAs(UnmanagedType.Bool)] out bool isMovingEditsToBase);
        
        /// <summary>
        /// Analyze takes its component selection as a plain int. AllowableComponents returns an int
        /// of the same kind naming the components this dataset accepts, so values passed to Analyze
        /// should be drawn from it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Analyze([In] [MarshalAs(UnmanagedType.I4)] int tableComponents);
        
        public virtual extern int AllowableComponents {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.I4)]
            get;
        }
        
        /// <summary>
        /// ChangeSchemaLock takes an esriSchemaLock enum marshaled as a 32-bit integer.
        /// GetCurrentSchemaLocks returns an enumerator over the locks currently held, which is how
        /// to see other holders before requesting an exclusive lock.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void ChangeSchemaLock([In] [MarshalAs(UnmanagedType.I4)] esriSchemaLock schemaLock);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void GetCurrentSchemaLocks([MarshalAs(UnmanagedType.Interface)] out IEnumSchemaLockInfo schemaLockInfo);
        
        /// <summary>
        /// Metadata reads or replaces the whole metadata property set. Synchronize takes an
        /// esriMetadataSyncAction and an interval, both marshaled as 32-bit integers.
        /// </summary>
        public virtual extern IPropertySet Metadata {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In, MarshalAs(UnmanagedType.Interface)]
            set;
        }
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Synchronize([In] [MarshalAs(UnmanagedType.I4)] esriMetadataSyncAction action, [In] [MarshalAs(UnmanagedType.I4)] int interval);
        
        /// <summary>
        /// Check this before setting Metadata, because metadata can be read-only.
        /// </summary>
        public virtual extern bool CanEditMetadata {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Bool)]
            get;
        }
        
        /// <summary>
        /// NativeType returns an INativeType describing the dataset's type.
        /// </summary>
        public virtual extern INativeType NativeType {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
