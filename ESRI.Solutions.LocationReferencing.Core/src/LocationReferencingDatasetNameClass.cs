/*
 * Exposes a COM dataset-name object to .NET. Every member is an extern marked InternalCall, so the
 * runtime forwards each call to the COM instance created from the class GUID, and no logic runs in
 * managed code. Strings cross the boundary as BSTRs and objects as COM interface pointers. The
 * name, category, workspace, metadata, native type and stream persistence members all act on that
 * single COM instance.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.Solutions.LocationReferencing.Core
{
    /// <summary>
    /// ComImport with this GUID makes new create the COM class registered under it.
    /// ClassInterfaceType.None exposes no class interface, so clients reach the object only through
    /// the listed interfaces, and FCanCreate marks the class as creatable.
    /// </summary>
    [ComImport]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [Guid("C52C4000-5009-4303-9286-3899C484305F")]
    public class LocationReferencingDatasetNameClass : LocationReferencingDatasetName, IName, IDatasetName, IDatasetName2, IMetadata, IMetadataEdit, INativeTypeInfo, IPersist, IPersistStream
    {
        /// <summary>
        /// Both accessors marshal the string as a BSTR, and the setter's In flag passes the value
        /// into the COM object without copying it back.
        /// </summary>
        public virtual extern string NameString
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Open returns the opened object as a raw IUnknown typed as object, so callers must cast
        /// it to the interface they need. A failing HRESULT surfaces as a managed exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        public virtual extern object Open();

        public virtual extern string Name
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        public virtual extern esriDatasetType Type
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        public virtual extern string Category
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        public virtual extern IWorkspaceName WorkspaceName
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }

        public virtual extern IEnumDatasetName SubsetNames
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// These explicit IDatasetName2 members repeat the public IDatasetName ones so each
        /// interface gets its own binding. A call through either interface reaches the same COM
        /// instance.
        /// </summary>
        extern string IDatasetName2.Name
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        extern esriDatasetType IDatasetName2.Type
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        extern string IDatasetName2.Category
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        extern IWorkspaceName IDatasetName2.WorkspaceName
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }

        extern IEnumDatasetName IDatasetName2.SubsetNames
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// get_ControllerNames is the accessor form of an indexed property, with the dataset type
        /// as its index.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IEnumDatasetName get_ControllerNames([In] esriDatasetType DatasetType);

        /// <summary>
        /// ControllerName has only a setter, so the names can be read back only through
        /// get_ControllerNames.
        /// </summary>
        public virtual extern IDatasetName ControllerName
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }

        public virtual extern IPropertySet Metadata
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }

        /// <summary>
        /// The action and interval go straight to the COM object, and nothing checks their range in
        /// managed code.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Synchronize([In] esriMetadataSyncAction action, [In] int interval);

        public virtual extern bool CanEditMetadata
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        public virtual extern INativeType NativeType
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// The public GetClassID serves IPersist, while the explicit one below serves
        /// IPersistStream. Both fill the out Guid from the COM object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void GetClassID(out Guid pClassID);

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern void IPersistStream.GetClassID(out Guid pClassID);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void IsDirty();

        /// <summary>
        /// Load and Save both take an IStream interface pointer. Save's fClearDirty is an int
        /// rather than a bool, so pass a nonzero value to clear the dirty state.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Load([In] [MarshalAs(UnmanagedType.Interface)] IStream pstm);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Save([In] [MarshalAs(UnmanagedType.Interface)] IStream pstm, [In] int fClearDirty);

        /// <summary>
        /// The size bound comes back as an _ULARGE_INTEGER struct rather than a managed long.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void GetSizeMax(out _ULARGE_INTEGER pcbSize);
    }
}
