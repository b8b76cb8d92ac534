using System;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.Solutions.LocationReferencing.Core    {
    /// <summary>
    /// Route concurrency calculation, implemented natively by CalculateRouteConcurrenciesClass.
    /// </summary>
    public interface ICalculateRouteConcurrencies
    {
        /// <summary>
        /// Returns, through the out array, concurrency records for the given route intervals
        /// between FromDate and ToDate.
        /// </summary>
        void CalculateRouteConcurrencies([In] [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_RECORD)] RouteMeasureInterval[] pRouteMeasureIntervals, [In] [MarshalAs(UnmanagedType.Interface)] IFeatureClass pNetworkFeatureClass, [In] System.DateTime FromDate, [In] System.DateTime ToDate, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_RECORD)] out RouteConcurrency[] ppRouteConcurrencies);

        /// <summary>
        /// Writes results to the named output table for one view date instead of returning them.
        /// </summary>
        void CalculateRouteConcurrencies2([In] [MarshalAs(UnmanagedType.Interface)] IFeatureLayer pNetworkFeatureLayer, [In] [MarshalAs(UnmanagedType.BStr)] string outputTable, [In] System.DateTime temporalViewDate, [In] bool usePriorityRules);
    }
}
