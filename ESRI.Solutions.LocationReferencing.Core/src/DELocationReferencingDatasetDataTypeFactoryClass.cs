/*
 * Declares a COM-created geoprocessing data type factory whose extern members forward to the COM
 * object behind the GUID. It exposes its class id, looks up a data type or its name by string, and
 * enumerates all the names it offers.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;


namespace ESRI.Solutions.LocationReferencing.Core    {


    [ComImport]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [Guid("A40BB762-2D29-453D-9024-E2EAF7AD2F6F")]
    [ClassInterface(ClassInterfaceType.None)]
    public class DELocationReferencingDatasetDataTypeFactoryClass : DELocationReferencingDatasetDataTypeFactory, IGPDataTypeFactory {
        public virtual extern UID CLSID { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// GetDataType and GetDataTypeName both take the same BSTR name string.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IGPDataType GetDataType([In] [MarshalAs(UnmanagedType.BStr)] string Name);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IGPName GetDataTypeName([In] [MarshalAs(UnmanagedType.BStr)] string Name);

        /// <summary>
        /// Returns an IEnumGPName enumerator instead of an array.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IEnumGPName GetDataTypeNames();
    }
}
