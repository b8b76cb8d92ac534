using ESRI.ArcGIS.Geometry;
using System;
using System.Runtime.InteropServices;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// A fixed COM GUID keeps this class's COM identity stable across builds.
    /// </summary>
    [Guid("2F364C39-03AC-4BDC-BB3A-891E036E3B77")]
    [ComVisibleAttribute(true)]
    public class RouteMultiMeasurePointLocation : ESRI.ArcGIS.Location.RouteMeasurePointLocationClass, IComparable<RouteMultiMeasurePointLocation>
    {
        #region Constructor
        public RouteMultiMeasurePointLocation() : base() { }
        #endregion

        #region Properties
        public NetworkMeasures NetworkMeasure { get; internal set; }
        public int NetworkId { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// A null other returns -1, so this instance comes first. Locations without a NetworkMeasure
        /// come after those with one. Equal network measures return 0; otherwise the locations order
        /// by ascending measure.
        /// </summary>
        public int CompareTo(RouteMultiMeasurePointLocation other)
        {
            if (other == null)
            {
                return -1;
            }
            if (this.NetworkMeasure == null)
            {
                if (other.NetworkMeasure != null)
                {
                    return 1;
                }
                return 0;
            }
            if (other.NetworkMeasure == null)
            {
                return -1;
            }
            if (this.NetworkMeasure.Equals(other.NetworkMeasure))
            {
                return 0;
            }
            return this.Measure.CompareTo(other.Measure);
        } 
        #endregion


    }   
}
