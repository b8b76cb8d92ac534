/*
 * Holds one overlap between a source route and another route feature: the overlapping feature, its
 * overlap geometry and measures, the source route's measures and polyline, and optional
 * user-defined overlap measures. GetOverlappingRouteId reads the route ID from the overlapping
 * feature using the network's route ID field. ToString formats the record as a multi-line message
 * for display.
 */
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.RoadsAndHighways.UI.Properties;
using System;
using System.Linq;

namespace ESRI.Solutions.RoadsAndHighways.UI.HelperClasses
{
    public class OverlapHelper
    {
        public IFeature OverlappingRoute { get; set; }
        public IPolyline OverlappingGeometry { get; set; }
        public double? OverlappingFromM { get; set; }
        public double? OverlappingToM { get; set; }

        /// <summary>
        /// These two measures are not set by the constructor and start as null; ToString does not
        /// include them.
        /// </summary>
        public double? UserDefinedOverlappingFromM { get; set; } 
        public double? UserDefinedOverlappingToM { get; set; }

        public double? SourceFromM { get; set; }
        public double? SourceToM { get; set; }

        public IPolyline SourceRoutePolyline { get; set; }

        public OverlapHelper(IFeature overlappingRoute, IPolyline overlappingGeometries, double? overlappingFromM, double? overlappingToM, double? sourceFromM, double? sourceToM, IPolyline sourceRoutePolyline)
        {
            OverlappingRoute = overlappingRoute;
            OverlappingGeometry = overlappingGeometries;
            OverlappingFromM = overlappingFromM;
            OverlappingToM = overlappingToM;
            SourceFromM = sourceFromM;
            SourceToM = sourceToM;
            SourceRoutePolyline = sourceRoutePolyline;
        }

        /// <summary>
        /// Get route id from feature member
        /// </summary>
        /// <param name="network">Network</param>
        /// <returns>string</returns>
        public string GetOverlappingRouteId(Network network)
        {
            // An empty string stands for "no ID" in every failure case: no feature, field not
            // found, or no value.
            if (OverlappingRoute == null)
                return string.Empty;

            string idField = network.PersistedFeatureClassRouteIdFieldName;

            // FindField returns -1 when the network's route ID field is missing from this
            // feature's fields.
            int fieldIndex = OverlappingRoute.Fields.FindField(idField);
            if (fieldIndex == -1)
                return string.Empty;

            // The field value is converted to text here; a DBNull value converts to an empty
            // string.
            object idValue = OverlappingRoute.Value[fieldIndex].ToString();
            if (idValue == null || idValue == DBNull.Value)
                return string.Empty;

            return idValue.ToString();
        }

        /// <summary>
        /// Builds up to four lines: object ID, overlapping measures, source measures and, when
        /// geometry is present, end-point coordinates. Each missing value is shown with the Null
        /// resource text. Example: OID 42 with measures 1.5 and null gives the overlap line "1.5 -
        /// " followed by the Null text.
        /// </summary>
        public override string ToString()
        {
            string message = Resources.OverlappingRouteObjectID;
            if (OverlappingRoute == null)
            {
                message += AdvancedLRS.Core.Properties.Resources.Null + Environment.NewLine;
            }
            else
            {
                message += OverlappingRoute.OID.ToString() + Environment.NewLine;
            }

            message += Resources.OverlappingRouteMs;
            if (!OverlappingFromM.HasValue)
            {
                message += AdvancedLRS.Core.Properties.Resources.Null + " - ";
            }
            else
            {
                message += OverlappingFromM.ToString() + " - ";
            }

            if (!OverlappingToM.HasValue)
            {
                message += AdvancedLRS.Core.Properties.Resources.Null + Environment.NewLine;
            }
            else
            {
                message += OverlappingToM.ToString() + Environment.NewLine;
            }

            message += Resources.SourceRouteMs;
            if (!SourceFromM.HasValue)
            {
                message += AdvancedLRS.Core.Properties.Resources.Null + " - ";
            }
            else
            {
                message += SourceFromM.ToString() + " - ";
            }

            if (!SourceToM.HasValue)
            {
                message += AdvancedLRS.Core.Properties.Resources.Null + Environment.NewLine;
            }
            else
            {
                message += SourceToM.ToString() + Environment.NewLine;
            }

            // The coordinate line shows the overlap geometry's FromPoint and ToPoint as "x, y - x,
            // y" and is left out when there is no geometry.
            if (OverlappingGeometry != null)
            {
                message += Resources.OverlappingRouteXYs;
                message += OverlappingGeometry.FromPoint.X.ToString() + ", " +
                    OverlappingGeometry.FromPoint.Y.ToString() + " - " +
                    OverlappingGeometry.ToPoint.X.ToString() + ", " +
                    OverlappingGeometry.ToPoint.Y.ToString() + Environment.NewLine;
            }

            return message;
        }
    }
}
