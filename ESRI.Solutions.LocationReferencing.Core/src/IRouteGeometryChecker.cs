namespace ESRI.Solutions.LocationReferencing.Core {
    using System.Runtime.InteropServices;
    using ESRI.ArcGIS.Geometry;


    /// <summary>
    /// Geometry checks on route polylines, implemented natively by RouteGeometryCheckerClass. Every
    /// check takes the polylines as a SAFEARRAY of VT_UNKNOWN.
    /// </summary>
    public interface IRouteGeometryChecker {

        bool HasGaps([In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UNKNOWN)] IPolyline[] pPolylines);

        bool HasBranches([In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UNKNOWN)] IPolyline[] pPolylines);

        bool HasSelfIntersections([In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UNKNOWN)] IPolyline[] pPolylines);

        /// <summary>
        /// Number of connected groups the polylines form.
        /// </summary>
        int CountConnectedGroups([In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UNKNOWN)] IPolyline[] pPolylines);

        /// <summary>
        /// One polyline per connected group.
        /// </summary>
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UNKNOWN)]
        IPolyline[] GetConnectedGroups([In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UNKNOWN)] IPolyline[] pPolylines);
    }
}
