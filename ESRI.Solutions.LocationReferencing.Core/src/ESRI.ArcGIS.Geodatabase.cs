/*
 * Declares managed bindings for a COM workspace extension and for three records that cross the COM
 * boundary. LocationReferencingWorkspaceExtensionClass has no managed bodies: every extern member
 * is marked InternalCall, so the runtime forwards each call to the COM object behind the wrapper.
 * Strings are converted to BSTR and interfaces to COM pointers, as each attribute directs. Members
 * are repeated as explicit implementations of IWorkspaceExtension2/3 and IDatasetContainer3 so
 * that callers holding those interface versions reach the COM method. The structs fix field order
 * and packing so their memory layout matches the record the COM side reads and writes.
 */
namespace ESRI.Solutions.LocationReferencing.Core {
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    using ESRI.ArcGIS.esriSystem;
    using ESRI.ArcGIS.Geodatabase;
    
    
    /// <summary>
    /// ComImport makes instances runtime-callable wrappers bound to this class GUID, and
    /// ClassInterfaceType.None means no class interface is exposed, so callers work through the
    /// listed interfaces.
    /// </summary>
    [ComImport]
    [Guid("B4411997-5AD2-4435-8F46-5A38D2C39B1A")]
    [ClassInterface(ClassInterfaceType.None)]
    public class LocationReferencingWorkspaceExtensionClass : LocationReferencingWorkspaceExtension, IWorkspaceExtension, IWorkspaceExtension2, IWorkspaceExtension3, IWorkspaceExtensionControl, IDatasetContainer, IDatasetContainer2, IDatasetContainer3 {
        
        public virtual extern string Name {
            // No member uses PreserveSig, so a failing HRESULT from the COM object surfaces as an
            // exception instead of a return value.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        public virtual extern UID GUID {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// A COM property that takes an argument has no plain C# property form, so its getter
        /// appears as a get_ method taking the dataset type and returning an enumerator of names.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IEnumBSTR get_PrivateDatasetNames([In] esriDatasetType dtype);
        
        public virtual extern IEnumBSTR DataDictionaryTableNames {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// Explicit implementation bodies are also supplied by the COM object; these give
        /// IWorkspaceExtension2 callers their own entry to the same members.
        /// </summary>
        extern string IWorkspaceExtension2.Name {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        extern UID IWorkspaceExtension2.GUID {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        extern IEnumBSTR IWorkspaceExtension2.get_PrivateDatasetNames([In] esriDatasetType dtype);
        
        extern IEnumBSTR IWorkspaceExtension2.DataDictionaryTableNames {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// The dataset type passed in is compared by the COM object against the types this
        /// extension owns; the result comes back as a plain flag.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool OwnsDatasetType([In] esriDatasetType DatasetType);
        
        public virtual extern IWorkspace Workspace {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// IWorkspaceExtension3 repeats the IWorkspaceExtension2 members and adds OwnsDatasetType
        /// and Workspace, so those two also get explicit entries here.
        /// </summary>
        extern string IWorkspaceExtension3.Name {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        extern UID IWorkspaceExtension3.GUID {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        extern IEnumBSTR IWorkspaceExtension3.get_PrivateDatasetNames([In] esriDatasetType dtype);
        
        extern IEnumBSTR IWorkspaceExtension3.DataDictionaryTableNames {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern bool IWorkspaceExtension3.OwnsDatasetType([In] esriDatasetType DatasetType);
        
        extern IWorkspace IWorkspaceExtension3.Workspace {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// Both results come back from one call through out parameters: an enumerator of private
        /// table names and an enumerator of owning dataset names.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void PrivateTableAndOwnerNames([MarshalAs(UnmanagedType.Interface)] out IEnumDatasetName privateTables, [MarshalAs(UnmanagedType.Interface)] out IEnumDatasetName owningDatasets);

        /// <summary>
        /// Init hands the extension an IWorkspaceHelper; Shutdown is the matching teardown member
        /// of IWorkspaceExtensionControl.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Init([In, MarshalAs(UnmanagedType.Interface)] IWorkspaceHelper WorkspaceHelper);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Shutdown();
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void AddDataset([In, MarshalAs(UnmanagedType.Interface)] IDataset datasetToAdd);
        
        /// <summary>
        /// IDatasetContainer2 gets an explicit entry here only for AddDataset.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern void IDatasetContainer2.AddDataset([In, MarshalAs(UnmanagedType.Interface)] IDataset datasetToAdd);
        
        /// <summary>
        /// Index picks among datasets of the given type; get_DatasetCount reports how many exist
        /// for that same type.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IDataset get_Dataset([In] esriDatasetType Type, [In] int Index);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IEnumDataset get_Datasets([In] esriDatasetType Type);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int get_DatasetCount([In] esriDatasetType Type);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IDataset get_DatasetByName([In] esriDatasetType Type, [In, MarshalAs(UnmanagedType.BStr)] string Name);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IEnumDatasetName get_DatasetNames([In] esriDatasetType Type);
        
        public virtual extern IEnumDatasetType DatasetTypes {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// The data element passed in describes the dataset; the COM object builds it and returns
        /// the new dataset.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IDataset CreateDataset([In, MarshalAs(UnmanagedType.Interface)] IDEDataset DataElement);

        /// <summary>
        /// IDatasetContainer3 gets explicit entries for each container member so calls through that
        /// interface resolve to the COM object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern void IDatasetContainer3.AddDataset([In, MarshalAs(UnmanagedType.Interface)] IDataset datasetToAdd);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        extern IDataset IDatasetContainer3.get_Dataset([In] esriDatasetType Type, [In] int Index);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        extern IEnumDataset IDatasetContainer3.get_Datasets([In] esriDatasetType Type);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern int IDatasetContainer3.get_DatasetCount([In] esriDatasetType Type);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        extern IDataset IDatasetContainer3.get_DatasetByName([In] esriDatasetType Type, [In, MarshalAs(UnmanagedType.BStr)] string Name);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        extern IEnumDatasetName IDatasetContainer3.get_DatasetNames([In] esriDatasetType Type);
        
        extern IEnumDatasetType IDatasetContainer3.DatasetTypes {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        extern IDataset IDatasetContainer3.CreateDataset([In, MarshalAs(UnmanagedType.Interface)] IDEDataset DataElement);

        /// <summary>
        /// get_DatasetByID is declared only as a public member, with no explicit interface copy.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IDataset get_DatasetByID([In] esriDatasetType Type, [In] int DatasetID);
    }

    /// <summary>
    /// Sequential layout with Pack=8 keeps fields in declaration order with at most 8-byte
    /// alignment, so reordering, inserting or retyping a field breaks the record the COM side
    /// expects. The Guid identifies the struct as a type-library record.
    /// </summary>
    [Guid("32AD3B6F-E7A8-49AF-AE23-D49D3EA1DB71")]
    [StructLayout(LayoutKind.Sequential, Pack=8)]
    public struct RouteConcurrency
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string RouteId;
        
        public double FromMeasure;
        
        public double ToMeasure;
        
        /// <summary>
        /// System.DateTime fields in a marshaled struct travel as OLE Automation DATE values, which
        /// are doubles, not as .NET tick counts.
        /// </summary>
        public System.DateTime FromDate;
        
        public System.DateTime ToDate;
        
        /// <summary>
        /// These int fields are 32-bit on both sides of the call.
        /// </summary>
        public int SectionId;
        
        public int DominantFlag;
        
        public int DominantError;
    }
    
    /// <summary>
    /// Its first three fields match those of RouteConcurrency in name, type and order.
    /// </summary>
    [Guid("B73C241C-FCE0-4E43-8CF3-B059362664F9")]
    [StructLayout(LayoutKind.Sequential, Pack=8)]
    public struct RouteMeasureInterval
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string RouteId;
        
        public double FromMeasure;
        
        public double ToMeasure;
    }

    /// <summary>
    /// Mirrors the COM CONNECTDATA record used with connection points: the sink object's IUnknown
    /// pointer followed by its 32-bit cookie.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=8)]
    public struct tagCONNECTDATA
    {
        [MarshalAs(UnmanagedType.IUnknown)]
        public object pUnk;
        
        /// <summary>
        /// uint matches the unsigned 32-bit DWORD cookie in the native record.
        /// </summary>
        public uint dwCookie;
    }
}
