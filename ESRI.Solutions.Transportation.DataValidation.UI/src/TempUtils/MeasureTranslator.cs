/*
 * Translates source route measures into target network measures in two passes run in order.
 * MeasureToGeometry first fills each result's RouteMeasureGeometry from the source network, then
 * GeometryToMeasure runs over the same dictionary against the target network. The loop afterwards
 * copies finite measures from each result's RouteMeasureLocationGroup into TargetMeasures and
 * drops the group.
 */
using System.Collections.Generic;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.Transportation.DataValidation.UI.Attributes;
using ESRI.Solutions.Transportation.DataValidation.UI.Controllers;
using ESRI.Solutions.Transportation.DataValidation.UI.Model;

namespace ESRI.Solutions.Transportation.DataValidation.UI.TempUtils
{
    internal class MeasureTranslator
    {
        #region Fields

        private MeasureToGeometry _measureToGeometry;
        private GeometryToMeasure _geometryToMeasure;

        #endregion

        #region Constructor

        public MeasureTranslator(NetworkLayerInfo sourceNetworkLayerInfo, IFeatureClass sourceNetworkFC, NetworkLayerInfo targetNetworkLayerInfo, IFeatureClass targetNetworkFC, ISpatialReference outputSpatialReference, double tolerance)
        {
            // The source step gets no layer, which its MeasureTranslateResult overload does not
            // read; the tolerance goes only to the target step.
            _measureToGeometry = new MeasureToGeometry(sourceNetworkLayerInfo, sourceNetworkFC, null, outputSpatialReference);
            _geometryToMeasure = new GeometryToMeasure(targetNetworkLayerInfo, targetNetworkFC, tolerance, null);
        }

        #endregion

        #region Method

        public void Translate(Dictionary<SourceRouteMeasure, MeasureTranslateResult> sourceRouteMeasureToMeasureTranslateResult)
        {
            _measureToGeometry.Locate(sourceRouteMeasureToMeasureTranslateResult);

            _geometryToMeasure.Locate(sourceRouteMeasureToMeasureTranslateResult);

            foreach (var measureTranslateResult in sourceRouteMeasureToMeasureTranslateResult.Values)
            {
                var routeMeasureLocationGroup = measureTranslateResult.RouteMeasureLocationGroup;
                if (routeMeasureLocationGroup == null)
                {
                    continue;
                }

                foreach (var location in routeMeasureLocationGroup.Locations)
                {
                    var measure = location.Measure;

                    // Missing, NaN or infinite measures are skipped. A group with locations at M
                    // 3.5 and NaN adds only 3.5.
                    if (measure.HasValue && !measure.Value.IsNaNOrInfinity())
                    {
                        measureTranslateResult.TargetMeasures.Add(measure.Value);
                    }
                }

                // The group is emptied and dropped once copied, leaving TargetMeasures as the only
                // output.
                measureTranslateResult.RouteMeasureLocationGroup.Locations.Clear(); ;
                measureTranslateResult.RouteMeasureLocationGroup = null;
            }
        }

        #endregion
    }
}
