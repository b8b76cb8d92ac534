using System.Collections.Generic;

namespace ESRI.Solutions.Transportation.DataValidation.UI.TempUtils
{
    /// <summary>
    /// The translation of one source route measure onto its target route. MeasureToGeometry fills
    /// RouteMeasureGeometry (using Results as scratch space), GeometryToMeasure fills
    /// RouteMeasureLocationGroup, and MeasureTranslator collects the TargetMeasures.
    /// </summary>
    internal class MeasureTranslateResult
    {
        #region Properties

        /// <summary>The route of the target network the source measure is translated onto.</summary>
        public string TargetRouteId { get; set; }

        /// <summary>The located source geometry; starts with no error and no geometry.</summary>
        public RouteMeasureGeometry RouteMeasureGeometry { get; set; }

        /// <summary>Candidate geometries while the source measure is being located; starts empty.</summary>
        public List<RouteMeasureGeometry> Results { get; set; }

        /// <summary>The locations found on the target route.</summary>
        public RouteMeasureLocationGroup RouteMeasureLocationGroup { get; set; }

        /// <summary>The translated measures on the target route.</summary>
        public IList<double> TargetMeasures { get; private set; }

        #endregion Properties

        #region Constructors

        public MeasureTranslateResult(string targetRouteId)
        {
            TargetRouteId = targetRouteId;
            RouteMeasureGeometry = new RouteMeasureGeometry();
            Results = new List<RouteMeasureGeometry>();
            TargetMeasures = new List<double>();
        }

        #endregion Constructors
    }
}
