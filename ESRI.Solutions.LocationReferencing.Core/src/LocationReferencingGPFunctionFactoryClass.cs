/*
 * Binds a COM geoprocessing function factory for use from .NET. Every member is an InternalCall
 * extern that forwards to the COM object created from the class GUID. Callers read CLSID, Name and
 * Alias to identify the factory, enumerate function names with GetFunctionNames, and fetch a
 * single function or its name by a BSTR name string.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geoprocessing;

namespace ESRI.Solutions.LocationReferencing.Core
{
    [ComImport]
    [Guid("0A4A9218-07A4-497A-8506-CED528063FB9")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ClassInterface(ClassInterfaceType.None)]
    public class LocationReferencingGPFunctionFactoryClass : LocationReferencingGPFunctionFactory, ISupportErrorInfo, IGPFunctionFactory
    {
        /// <summary>
        /// riid is passed by reference because the COM signature takes a pointer to the interface
        /// ID.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void InterfaceSupportsErrorInfo([In] ref Guid riid);

        /// <summary>
        /// CLSID comes back as a UID interface pointer, not as a managed Guid.
        /// </summary>
        public virtual extern UID CLSID
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        public virtual extern string Name
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        public virtual extern string Alias
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IGPFunction GetFunction([In] [MarshalAs(UnmanagedType.BStr)] string Name);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern ESRI.ArcGIS.Geodatabase.IGPName GetFunctionName([In] [MarshalAs(UnmanagedType.BStr)] string Name);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern ESRI.ArcGIS.Geodatabase.IEnumGPName GetFunctionNames();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IEnumGPEnvironment GetFunctionEnvironments();
    }
}
