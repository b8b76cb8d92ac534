/*
 * Declares a COM-created dataset data element in which every member is an extern InternalCall, so
 * each property read, write and method call is forwarded through COM interop to the object behind
 * the class GUID. Its interfaces fall into groups: catalog description (name, paths, type, extent,
 * spatial reference), geoprocessing value and describe support, metadata, cloning, and persistence
 * to streams and XML. Strings cross as BSTRs and object references as COM interfaces. The class
 * declares no fields, so no state is held on the managed side.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;

namespace ESRI.Solutions.LocationReferencing.Core {
    /// <summary>
    /// FCanCreate allows the class to be created with new, which creates the COM object named by
    /// the GUID. ClassInterfaceType.None generates no class interface, so callers reach members
    /// through the listed interfaces.
    /// </summary>
    [ComImport]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("442FFA58-78EF-4C34-B9AC-65E2C0E62BA7")]
    public class DELocationReferencingDatasetClass : DELocationReferencingDataset, IDataElement, IDEDataset, IDEGeoDataset, IGPValue, IGPDescribe, IMetadata, IClone, IPersist, IPersistStream, IDocumentVersionSupportGEN, IXMLSerialize
    {
        #region IDataElement members
        /// <summary>
        /// Type, Name and CatalogPath are read-write strings marshalled as BSTRs in both
        /// directions.
        /// </summary>
        public virtual extern string Type{[MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get;[MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set;}
        public virtual extern string Name{[MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get;[MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set;}
        public virtual extern string CatalogPath{[MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get;[MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set;}
        /// <summary>
        /// Children is exchanged as an IArray COM interface rather than a managed collection.
        /// </summary>
        public virtual extern IArray Children{[MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get;[MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.Interface)] set;}
        /// <summary>
        /// These three flags are booleans marshalled with the default rules, since they carry no
        /// MarshalAs.
        /// </summary>
        public virtual extern bool ChildrenExpanded{[MethodImpl(MethodImplOptions.InternalCall)] get;[MethodImpl(MethodImplOptions.InternalCall)] [param: In] set;}
        public virtual extern bool MetadataRetrieved{[MethodImpl(MethodImplOptions.InternalCall)] get;[MethodImpl(MethodImplOptions.InternalCall)] [param: In] set;}
        public virtual extern bool FullPropsRetrieved{[MethodImpl(MethodImplOptions.InternalCall)] get;[MethodImpl(MethodImplOptions.InternalCall)] [param: In] set;}
        #endregion

        #region IDEDataset members
        /// <summary>
        /// The four path helpers take no arguments and return BSTR strings produced by the COM
        /// object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetPath();
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetFile();
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetBaseName();
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetExtension();

        /// <summary>
        /// DatasetType uses the esriDatasetType enumeration, while DSID is a plain int.
        /// </summary>
        public virtual extern esriDatasetType DatasetType{[MethodImpl(MethodImplOptions.InternalCall)] get;[MethodImpl(MethodImplOptions.InternalCall)] [param: In] set;}
        public virtual extern bool Versioned{[MethodImpl(MethodImplOptions.InternalCall)] get;[MethodImpl(MethodImplOptions.InternalCall)] [param: In] set;}
        public virtual extern int DSID{[MethodImpl(MethodImplOptions.InternalCall)] get;[MethodImpl(MethodImplOptions.InternalCall)] [param: In] set;}
        public virtual extern bool CanVersion{[MethodImpl(MethodImplOptions.InternalCall)] get;[MethodImpl(MethodImplOptions.InternalCall)] [param: In] set;}
        #endregion

        #region IDEGeoDataset members
        /// <summary>
        /// Extent and SpatialReference are exchanged as geometry interfaces.
        /// </summary>
        public virtual extern IEnvelope Extent{[MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get;[MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.Interface)] set;}
        public virtual extern ISpatialReference SpatialReference{[MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get;[MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.Interface)] set;}
        #endregion

        #region IGPValue members
        /// <summary>
        /// DataType declares only a getter, so it is read-only.
        /// </summary>
        public virtual extern IGPDataType DataType{[MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get;}
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool IsEmpty();
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Empty();
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetAsText();
        /// <summary>
        /// SetAsText returns an IGPMessage interface instead of void, so the caller receives a
        /// message object from each call.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IGPMessage SetAsText([In] [MarshalAs(UnmanagedType.BStr)] string text);
        /// <summary>
        /// IGPValue's own Clone, apart from the IClone one below that returns IClone.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        extern IGPValue IGPValue.Clone();
        #endregion

        #region IGPDescribe members
        /// <summary>
        /// Describe takes a property name and returns a VARIANT as object, so the caller must cast
        /// the result to the type it expects.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object Describe([In] [MarshalAs(UnmanagedType.BStr)] string Name);
        #endregion

        #region IMetadata members
        public virtual extern IPropertySet Metadata{[MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get;[MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.Interface)] set;}

        /// <summary>
        /// Synchronize takes an esriMetadataSyncAction value and an int interval.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Synchronize([In] esriMetadataSyncAction action, [In] int interval);
        #endregion

        #region IClone methods
        /// <summary>
        /// IGPValue.Clone is implemented explicitly, so calling Clone on the class itself resolves
        /// here and yields IClone. Cast to IGPValue to reach the other one.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IClone Clone();
        /// <summary>
        /// Assign, IsEqual and IsIdentical each take another IClone to work with.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Assign([In] [MarshalAs(UnmanagedType.Interface)] IClone src);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool IsEqual([In] [MarshalAs(UnmanagedType.Interface)] IClone other);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool IsIdentical([In] [MarshalAs(UnmanagedType.Interface)] IClone other);
        #endregion

        #region IPersist methods
        /// <summary>
        /// IPersist and IPersistStream both declare GetClassID. This public one serves IPersist and
        /// calls made on the class itself, while the explicit one below serves IPersistStream.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void GetClassID(out Guid pClassID);
        #endregion

        #region IPersistStream methods
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern void ESRI.ArcGIS.esriSystem.IPersistStream.GetClassID(out Guid pClassID);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void IsDirty();
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Load([In] [MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.IStream pstm);
        /// <summary>
        /// fClearDirty is a COM BOOL carried as an int; nonzero asks for the dirty flag to be
        /// cleared after saving.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Save([In] [MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.esriSystem.IStream pstm, [In] int fClearDirty);
        /// <summary>
        /// The maximum size comes back as a _ULARGE_INTEGER, the 64-bit unsigned struct used by COM
        /// streams.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void GetSizeMax(out _ULARGE_INTEGER pcbSize);
        #endregion

        #region IDocumentVersionSupportGEN methods
        /// <summary>
        /// Both version members take the target document version, and ConvertToSupportedObject
        /// returns a VARIANT as object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool IsSupportedAtVersion([In] esriArcGISVersion docVersion);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object ConvertToSupportedObject([In] esriArcGISVersion docVersion);
        #endregion

        #region IXMLSerialize methods
        /// <summary>
        /// Serialize and Deserialize both work through the same IXMLSerializeData interface.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Serialize([In] [MarshalAs(UnmanagedType.Interface)] IXMLSerializeData data);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Deserialize([In] [MarshalAs(UnmanagedType.Interface)] IXMLSerializeData data);
        #endregion
    }
}
