/*
 * Holds route event settings for use as IRouteEventProperties: the measure unit, the route ID
 * field and the lateral offset field. It always reports line events. Its IClone members throw
 * NotSupportedException and GetSettingError does nothing, so it serves only as a holder of these
 * values.
 */
using System;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Location;
using ESRI.Solutions.AdvancedLRS.Core.Properties;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    [Guid("19FFF626-0A37-43F5-9516-D5EC994EEED4")]
    [ComVisible(true)]
    [ProgId("ESRI.Solutions.AdvancedLRS.Core.RouteSourceProperties")]
    [Serializable]
    public class RouteSourceProperties : IRouteEventProperties, IClone
    {
        #region IClone Members

        public void Assign(IClone src)
        {
            throw new System.NotSupportedException();
        }

        public IClone Clone()
        {
            throw new System.NotSupportedException();
        }

        public bool IsEqual(IClone other)
        {
            throw new System.NotSupportedException();
        }

        public bool IsIdentical(IClone other)
        {
            throw new System.NotSupportedException();
        }
        #endregion

        #region IRouteEventProperties Members

        public esriUnits EventMeasureUnit { get; set; }

        public string EventRouteIDFieldName { get; set; }

        public void GetSettingError()
        {
        }

        /// <summary>
        /// Fixed at true with no setter, so this class never describes point events.
        /// </summary>
        public bool IsALineEvent
        {
            get { return true; }
        }

        public string LateralOffsetFieldName { get; set; }
        #endregion
    }
}
