/*
 * Lets .NET code call a COM feature-dataset extension: each member is an InternalCall extern
 * forwarded to the COM object created from the class GUID. Init passes in an IFeatureDataset, and
 * FeatureDataset reads one back from the COM object. The container members then list, count, look
 * up, add and create datasets filtered by dataset type. Nothing is computed in managed code, so a
 * missing name or an out-of-range index behaves however the COM object handles it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using ESRI.ArcGIS.Geodatabase;

namespace ESRI.Solutions.LocationReferencing.Core
{
    /// <summary>
    /// Unlike the factory and name classes, this class has no FCanCreate flag.
    /// ClassInterfaceType.None still limits clients to the listed interfaces.
    /// </summary>
    [ComImport]
    [Guid("CEAAF7F8-6965-4A7B-9043-51DA57843752")]
    [ClassInterface(ClassInterfaceType.None)]
    public class LocationReferencingFDExtensionClass : LocationReferencingFDExtension, IFeatureDatasetExtension, IDatasetContainer3, IDatasetEdit
    {
        public virtual extern IFeatureDataset FeatureDataset
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Init([In] [MarshalAs(UnmanagedType.Interface)] IFeatureDataset Dataset);

        #region IDatasetExtension Members
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void AddDataset([In] [MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geodatabase.IDataset datasetToAdd);

        /// <summary>
        /// Type filters the datasets and Index picks one within that type. The get_ prefix marks
        /// these methods as indexed-property accessors of the COM interface.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern ESRI.ArcGIS.Geodatabase.IDataset get_Dataset([In] ESRI.ArcGIS.Geodatabase.esriDatasetType Type, [In] int Index);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern ESRI.ArcGIS.Geodatabase.IEnumDataset get_Datasets([In] ESRI.ArcGIS.Geodatabase.esriDatasetType Type);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int get_DatasetCount([In] ESRI.ArcGIS.Geodatabase.esriDatasetType Type);

        /// <summary>
        /// The name is marshaled as a BSTR, and the COM object matches it within the given dataset
        /// type.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern ESRI.ArcGIS.Geodatabase.IDataset get_DatasetByName([In] ESRI.ArcGIS.Geodatabase.esriDatasetType Type, [In] [MarshalAs(UnmanagedType.BStr)] string Name);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern ESRI.ArcGIS.Geodatabase.IEnumDatasetName get_DatasetNames([In] ESRI.ArcGIS.Geodatabase.esriDatasetType Type);

        public virtual extern ESRI.ArcGIS.Geodatabase.IEnumDatasetType DatasetTypes
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        #endregion

        #region IDatasetContainer2 Members

        /// <summary>
        /// CreateDataset passes a data element that describes the dataset and returns the new
        /// IDataset produced by the COM object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IDataset CreateDataset([In] [MarshalAs(UnmanagedType.Interface)] ESRI.ArcGIS.Geodatabase.IDEDataset DataElement);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern ESRI.ArcGIS.Geodatabase.IDataset get_DatasetByID([In] ESRI.ArcGIS.Geodatabase.esriDatasetType Type, [In] int DatasetID);

        /// <summary>
        /// IsBeingEdited implements IDatasetEdit and returns the COM object's answer as a managed
        /// bool.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool IsBeingEdited();

        #endregion
    }
}
