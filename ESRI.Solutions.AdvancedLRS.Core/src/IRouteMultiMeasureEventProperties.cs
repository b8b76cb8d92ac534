/*
 * Route event properties COM interface combining cloning, stream persistence, error info,
 * IRouteEventProperties2 and IREPropertiesImpl. It adds settings for lateral offset direction,
 * event name, date range fields, temporal view date and time zone.
 */
using System;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Location;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    [Guid("111D91BE-EE4D-4F1F-8B16-35217783AE69")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IRouteMultiMeasureEventProperties : IClone, IPersistStream, ISupportErrorInfo, IRouteEventProperties2, IREPropertiesImpl
    {
        #region Public Members
        #region Properties
        string LateralOffsetDirectionFieldName { get; set; }
        string NegativeLateralOffsetKeywords { get; set; }
        string LrsEventName { get; set; }
        string FromDateFieldName { get; set; }
        string ToDateFieldName { get; set; }
        DateTime? TemporalViewDate { get; set; }
        float TimeZoneOffset { get; set; }
		string TimeZoneId { get; set; }
        /// <summary>
        /// Nullable, so null means no route id field type has been given for the route feature
        /// class.
        /// </summary>
        esriFieldType? RouteFeatureClassRouteIdFieldType { get; set; }
        #endregion Properties
        #endregion Public Members
    }
}
