namespace ESRI.Solutions.LocationReferencing.Core {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using ESRI.ArcGIS.Geodatabase;
    using ESRI.ArcGIS.esriSystem;
    using ESRI.ArcGIS.Geometry;

    /// <summary>
    /// COM coclass wrapper for the linear-referencing dataset. Unlike the other two wrappers it
    /// carries no FCanCreate flag, so instances come from the geodatabase rather than from
    /// construction. All members are extern calls into the COM object.
    /// </summary>
    [Guid("7862B906-80CC-4054-B99F-59574BAD61B3")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComImport()]
    public class LocationReferencingDatasetClass : LocationReferencingDataset, IDataset, IGeoDataset, IDatasetComponent2, IDatasetEdit, IDatasetEditInfo, IVersionedObject3, IDatasetAnalyze, ISchemaLock, IMetadata, IMetadataEdit, INativeTypeInfo {
        
        /// <summary>
        /// Name comes from storage. BrowseName is a settable display name and is not changed by
        /// Rename.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string get_Name();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IName get_FullName();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string get_BrowseName();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void set_BrowseName([In] [MarshalAs(UnmanagedType.BStr)] string Name);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.I4)]
        public virtual extern esriDatasetType get_Type();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string get_Category();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IEnumDataset get_Subsets();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IWorkspace get_Workspace();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IPropertySet get_PropertySet();
        
        /// <summary>
        /// Check CanCopy, CanDelete and CanRename before calling Copy, Delete or Rename, because
        /// those operations are not guaranteed for every dataset.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public virtual extern bool CanCopy();
        
        /// <summary>
        /// Copy creates the dataset under copyName in copyWorkspace, which may differ from this
        /// dataset's own workspace, and returns the new dataset.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IDataset Copy([In] [MarshalAs(UnmanagedType.BStr)] string copyName, [In] [MarshalAs(UnmanagedType.Interface)] IWorkspace copyWorkspace);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public virtual extern bool CanDelete();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Delete();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public virtual extern bool CanRename();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Rename([In] [MarshalAs(UnmanagedType.BStr)] string Name);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern ISpatialReference get_SpatialReference();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IEnvelope get_Extent();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IDEDataset get_DataElement();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IDataset get_Parent();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.I4)]
        public virtual extern int get_ID();
        
        /// <summary>
        /// Reports whether an edit session currently covers this dataset. The hidden CanEdit,
        /// CanUndo and CanRedo flags below describe that editing state.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public virtual extern bool IsBeingEdited();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Bool)]
        [TypeLibFunc(TypeLibFuncFlags.FHidden)]
        public virtual extern bool get_CanEdit();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Bool)]
        [TypeLibFunc(TypeLibFuncFlags.FHidden)]
        public virtual extern bool get_CanUndo();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Bool)]
        [TypeLibFunc(TypeLibFuncFlags.FHidden)]
        public virtual extern bool get_CanRedo();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IVersion get_Version();
        
        /// <summary>
        /// The versioning members belong to IVersionedObject3. Use GetVersionRegistrationInfo to
        /// get both flags in one call instead of reading them separately.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public virtual extern bool get_IsRegisteredAsVersioned();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void RegisterAsVersioned([In] [MarshalAs(UnmanagedType.Bool)] bool isVersioned);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public virtual extern bool get_HasUncompressedEdits();
        
        /// <summary>
        /// Only request moving edits to the base in RegisterAsVersioned3 when this returns true.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public virtual extern bool SupportsMovingEditsToBase();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void RegisterAsVersioned3([In] [MarshalAs(UnmanagedType.Bool)] bool moveEditsToBase);
        
        /// <summary>
        /// compressDefault controls whether edits in the default version are compressed while
        /// versioning is being removed.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void UnRegisterAsVersioned3([In] [MarshalAs(UnmanagedType.Bool)] bool compressDefault);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void GetVersionRegistrationInfo([MarshalAs(UnmanagedType.Bool)] out bool isRegistered, [MarshalAs(UnmanagedType.Bool)] out bool isMovingEditsToBase);
        
        /// <summary>
        /// tableComponents is an int mask. Only the bits reported by AllowableComponents should be
        /// passed.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Analyze([In] [MarshalAs(UnmanagedType.I4)] int tableComponents);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.I4)]
        public virtual extern int get_AllowableComponents();
        
        /// <summary>
        /// Switches between shared and exclusive schema locks. An exclusive lock is normally needed
        /// before schema changes, and acquiring it fails while other locks are held.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void ChangeSchemaLock([In] [MarshalAs(UnmanagedType.I4)] esriSchemaLock schemaLock);
        
        /// <summary>
        /// Returns every lock currently held on the dataset, including locks held by other
        /// connections. Use it to find out why a lock change failed.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void GetCurrentSchemaLocks([MarshalAs(UnmanagedType.Interface)] out IEnumSchemaLockInfo schemaLockInfo);
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IPropertySet get_Metadata();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void set_Metadata([In] [MarshalAs(UnmanagedType.Interface)] IPropertySet PropertySet);
        
        /// <summary>
        /// interval is an int passed straight to the metadata synchronizer alongside the chosen
        /// action.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Synchronize([In] [MarshalAs(UnmanagedType.I4)] esriMetadataSyncAction action, [In] [MarshalAs(UnmanagedType.I4)] int interval);
        
        /// <summary>
        /// Check this before calling set_Metadata, because metadata can be read-only.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public virtual extern bool get_CanEditMetadata();
        
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern INativeType get_NativeType();
    }
}
