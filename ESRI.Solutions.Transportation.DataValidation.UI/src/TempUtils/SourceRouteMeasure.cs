using System;

namespace ESRI.Solutions.Transportation.DataValidation.UI.TempUtils
{
    /// <summary>
    /// A measure on a route of the source network: the key a measure translation is looked up
    /// by. Two keys are equal when both the route id and the measure are.
    /// </summary>
    internal class SourceRouteMeasure : IEquatable<SourceRouteMeasure>
    {
        #region Properties

        public string SourceRouteId { get; private set; }
        public double SourceMeasure { get; private set; }

        #endregion Properties

        #region Constructors

        public SourceRouteMeasure(string sourceRouteId, double sourceMeasure)
        {
            SourceRouteId = sourceRouteId;
            SourceMeasure = sourceMeasure;
        }

        #endregion Constructors

        #region Equality

        public bool Equals(SourceRouteMeasure other)
        {
            return other != null && SourceRouteId == other.SourceRouteId && SourceMeasure.Equals(other.SourceMeasure);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SourceRouteMeasure);
        }

        public override int GetHashCode()
        {
            return ((SourceRouteId ?? string.Empty).GetHashCode() * 397) ^ SourceMeasure.GetHashCode();
        }

        #endregion Equality
    }
}
