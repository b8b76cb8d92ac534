/*
 * Binds a creatable COM class that runs geometry checks over sets of polylines. Each method passes
 * its IPolyline array as a SAFEARRAY of IUnknown pointers and gets back a flag, a count or a new
 * polyline array. All of the work happens in the COM object.
 */
namespace ESRI.Solutions.LocationReferencing.Core {
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    using ESRI.ArcGIS.esriSystem;
    using ESRI.ArcGIS.Geometry;
    
    
    [ComImport]
    [Guid("41318BCE-9D61-424A-99F3-4E2348EB0FF4")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class RouteGeometryCheckerClass : RouteGeometryChecker, IRouteGeometryChecker, ISupportErrorInfo {

        /// <summary>
        /// ISupportErrorInfo is the standard COM query the runtime can use to attach the object's
        /// error description to thrown exceptions.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void InterfaceSupportsErrorInfo([In] ref Guid riid);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool HasGaps([In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UNKNOWN)] IPolyline[] pPolylines);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool HasBranches([In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UNKNOWN)] IPolyline[] pPolylines);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool HasSelfIntersections([In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UNKNOWN)] IPolyline[] pPolylines);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int CountConnectedGroups([In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UNKNOWN)] IPolyline[] pPolylines);

        /// <summary>
        /// The returned SAFEARRAY is turned into a new managed IPolyline array.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UNKNOWN)]
        public virtual extern IPolyline[] GetConnectedGroups([In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UNKNOWN)] IPolyline[] pPolylines);
    }
}
