/*
 * Declares a COM-created class whose members have no managed body. Each extern InternalCall method
 * is forwarded through COM interop to the object registered under the class GUID. One method turns
 * route measure intervals, a network feature class and a date range into route concurrencies. The
 * other takes a network feature layer, an output table name, a view date and a priority-rules
 * flag, and returns nothing.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.Solutions.LocationReferencing.Core    {
    [ComImport]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("E7553B0E-574B-46D5-B79E-279D914991FF")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class CalculateRouteConcurrenciesClass : CalculateRouteConcurrencies, ESRI.ArcGIS.esriSystem.ISupportErrorInfo, ICalculateRouteConcurrencies
    {
        #region ISupportErrorInfo members
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void InterfaceSupportsErrorInfo([In] ref Guid riid);

        #endregion

        /// <summary>
        /// Both arrays cross as SAFEARRAYs of records, and the result array comes back through the
        /// out parameter.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void CalculateRouteConcurrencies([In] [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_RECORD)] RouteMeasureInterval[] pRouteMeasureIntervals, [In] [MarshalAs(UnmanagedType.Interface)] IFeatureClass pNetworkFeatureClass, [In] System.DateTime FromDate, [In] System.DateTime ToDate, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_RECORD)] out RouteConcurrency[] ppRouteConcurrencies);

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void CalculateRouteConcurrencies2([In] [MarshalAs(UnmanagedType.Interface)] IFeatureLayer pNetworkFeatureLayer, [In] [MarshalAs(UnmanagedType.BStr)] string outputTable, [In] System.DateTime temporalViewDate, [In] bool usePriorityRules);
    }
}
