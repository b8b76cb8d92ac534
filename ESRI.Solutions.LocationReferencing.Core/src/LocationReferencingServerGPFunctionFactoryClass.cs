/*
 * Exposes a second COM geoprocessing function factory, with its own class GUID, through the same
 * interfaces and members as the other factory class. Each member is an InternalCall extern, so
 * identifying the factory through CLSID, Name and Alias and looking up functions by name all run
 * inside the COM object.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geoprocessing;

namespace ESRI.Solutions.LocationReferencing.Core
{
    /// <summary>
    /// These attributes match the other factory: FCanCreate allows creation, and
    /// ClassInterfaceType.None leaves only the listed interfaces visible.
    /// </summary>
    [ComImport]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("10763384-0A71-4576-9D16-29A7E8805D2E")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class LocationReferencingServerGPFunctionFactoryClass : LocationReferencingServerGPFunctionFactory, ISupportErrorInfo, IGPFunctionFactory
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void InterfaceSupportsErrorInfo([In] ref Guid riid);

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

        /// <summary>
        /// GetFunction and GetFunctionName both look up by the BSTR name. The first returns the
        /// function object, the second its IGPName.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IGPFunction GetFunction([In] [MarshalAs(UnmanagedType.BStr)] string Name);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern ESRI.ArcGIS.Geodatabase.IGPName GetFunctionName([In] [MarshalAs(UnmanagedType.BStr)] string Name);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern ESRI.ArcGIS.Geodatabase.IEnumGPName GetFunctionNames();

        /// <summary>
        /// GetFunctionEnvironments returns an enumerator interface pointer produced by the COM
        /// object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern IEnumGPEnvironment GetFunctionEnvironments();
    }
}
