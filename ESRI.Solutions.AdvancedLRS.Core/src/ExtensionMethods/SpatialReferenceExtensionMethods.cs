/*
 * Derives x,y coordinate units, reads a non-negative M tolerance and builds a multi-line
 * description for an ISpatialReference. GetCoordinateUnits returns decimal degrees for geographic
 * systems, maps a projected system's linear unit through GenericUtils, and otherwise returns
 * unknown units, including for null. GetMTolerance returns 0.0 when the tolerance is flagged NaN
 * or the reference does not expose tolerances. ToString fills resource format strings with the
 * reference's properties, domains and false origins, one entry per line.
 */
using System.Text;

using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core.Properties;

namespace ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods
{
    /// <summary>
    /// Contains {{ISpatialReference}} extension methods
    /// </summary>
    public static class SpatialReferenceExtensionMethods
    {
        /// <summary>
        ///     Get the units for coordinate space units (x,y) for the
        ///     specified {{ISpatialReference};
        /// </summary>
        /// <param name="sr">{{ISpatialReference}} to get the units from.</param>
        /// <returns>
        ///     {{ESRI.ArcGIS.esriSystem.esriUnits.esriUnknownUnits}} if they could not
        ///     be determined or the {{ESRI.ArcGIS.esriSystem.esriUnits}}
        /// </returns>
        public static esriUnits GetCoordinateUnits(this ISpatialReference sr)
        {
            // sr can be null
            if (sr is IGeographicCoordinateSystem)
                return esriUnits.esriDecimalDegrees;

            // A null sr fails the is check above and gives null here as well, so it falls through
            // to unknown units.
            var projected = sr as IProjectedCoordinateSystem;
            if (projected != null)
            {
                // CoordinateUnit is a linear unit, and its MetersPerUnit ratio (1.0 for meters) is
                // what GenericUtils maps back to an esriUnits value.
                var linearUnits = projected.CoordinateUnit;
                if (linearUnits != null)
                    return GenericUtils.GetEsriUnitsFromMetersPerUnit(linearUnits.MetersPerUnit);
            }

            // Reached for null, for references that are neither geographic nor projected, and for
            // projected ones without a coordinate unit.
            return esriUnits.esriUnknownUnits;
        }

        /// <summary>
        /// Get the M coordinate tolerance of the <see cref="ISpatialReference"/>
        /// </summary>
        /// <param name="sr"></param>
        /// <returns>MTolerance is MToleranceValid otherwise it will return 0</returns>
        public static double GetMTolerance(this ISpatialReference sr)
        {
            // A null reference, or one without tolerance support, gives null here and takes the
            // 0.0 path.
            var tolerance = sr as ISpatialReferenceTolerance;
            // Only the NaN state is rejected, so any other MToleranceValid state still reads
            // MTolerance.
            if (tolerance != null && tolerance.MToleranceValid != esriSRToleranceEnum.esriSRToleranceIsNaN)
            {
                double mTolerance = tolerance.MTolerance;
                // Negative tolerances are clamped, so -0.001 returns 0.0 and callers never see a
                // value below zero.
                if (mTolerance < 0.0)
                    mTolerance = 0.0;

                return mTolerance;
            }
            return 0.0;
        }

        public static string ToString(this ISpatialReference spatialReference)
        {
            // A null reference yields the Null resource text instead of throwing.
            if (spatialReference == null)
                return Resources.Null;

            // Each property uses its own resource format string and is followed by a line break,
            // giving one labelled entry per line.
            var textBuilder = new StringBuilder(string.Format(Resources.NameValue, spatialReference.Name));
            textBuilder.AppendLine();
            textBuilder.AppendFormat(Resources.AbbreviationValue, spatialReference.Abbreviation);
            textBuilder.AppendLine();
            textBuilder.AppendFormat(Resources.AliasValue, spatialReference.Alias);
            textBuilder.AppendLine();
            textBuilder.AppendFormat(Resources.FactoryCodeValue, spatialReference.FactoryCode);
            textBuilder.AppendLine();
            textBuilder.AppendFormat(Resources.RemarksValue, spatialReference.Remarks);
            textBuilder.AppendLine();
            textBuilder.AppendFormat(Resources.PrecisionImplValue, spatialReference.PrecisionImpl);
            textBuilder.AppendLine();
            textBuilder.AppendFormat(Resources.PrecisionExImplValue, spatialReference.PrecisionExImpl);
            textBuilder.AppendLine();
            textBuilder.AppendFormat(Resources.SpatialReferenceImplValue, spatialReference.SpatialReferenceImpl);
            textBuilder.AppendLine();
            textBuilder.AppendFormat(Resources.HasXYPrecisionValue, spatialReference.HasXYPrecision());
            textBuilder.AppendLine();
            textBuilder.AppendFormat(Resources.HasZPrecisionValue, spatialReference.HasZPrecision());
            textBuilder.AppendLine();
            textBuilder.AppendFormat(Resources.HasMPrecisionValue, spatialReference.HasMPrecision());
            textBuilder.AppendLine();

            // GetDomain fills the x,y extent as xmin, ymin, xmax, ymax, which is also the argument
            // order passed to XYDomainValues.
            double xmin, ymin, xmax, ymax;
            spatialReference.GetDomain(out xmin, out ymin, out xmax, out ymax);
            textBuilder.AppendFormat(Resources.XYDomainValues, xmin, ymin, xmax, ymax);
            textBuilder.AppendLine();

            double falseX, falseY, xyUnits;
            spatialReference.GetFalseOriginAndUnits(out falseX, out falseY, out xyUnits);
            textBuilder.AppendFormat(Resources.FalseXYUnitsValues, falseX, falseY, xyUnits);
            textBuilder.AppendLine();


            // The M and Z sections repeat the x,y pattern, with the domain first and then the
            // false origin and units.
            double mMin, mMax;
            spatialReference.GetMDomain(out mMin, out mMax);
            textBuilder.AppendFormat(Resources.MDomainValues, mMin, mMax);
            textBuilder.AppendLine();

            double falseM, mUnits;
            spatialReference.GetMFalseOriginAndUnits(out falseM, out mUnits);
            textBuilder.AppendFormat(Resources.FalseMUnitsValues, falseM, mUnits);
            textBuilder.AppendLine();

            double zMin, zMax;
            spatialReference.GetZDomain(out zMin, out zMax);
            textBuilder.AppendFormat(Resources.ZDomainValues, zMin, zMax);
            textBuilder.AppendLine();

            double falseZ, zUnits;
            spatialReference.GetZFalseOriginAndUnits(out falseZ, out zUnits);
            textBuilder.AppendFormat(Resources.FalseZUnitsValues, falseZ, zUnits);
            textBuilder.AppendLine();

            // The text ends with a trailing line break from the last AppendLine.
            return textBuilder.ToString();
        }
    }
}
