using System;
using ESRI.ArcGIS.esriSystem;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Represents XY/M/Z tolerance and resolution values with units.
    /// </summary>
    /// <remarks>
    /// XYUnits/XYMetersPerUnit are constant.
    /// If units changed MTolerance/MResolution/ZTolerance/ZResolution/IsZEnabled
    /// should be explicitly recalculated or reset by user.
    /// It depends on the tolerance/resolution usage conetxt.
    /// E.g. in Workspace optimization resulted M tolerance in map units
    /// should be converted to KM or Miles units
    /// depending on existing measures values.
    /// </remarks>
    public class TolerancePropertiesModel
    {
        /// <summary>
        /// XY Units. CONSTANT.
        /// </summary>
        public readonly esriUnits XYUnits;

        /// <summary>
        /// XY Units meters length in one spatial reference unit. CONSTANT.
        /// </summary>
        public readonly double XYMetersPerUnit;

        /// <summary>
        /// M units.
        /// </summary>
        public readonly esriUnits MUnits;

        /// <summary>
        /// XY tolerance in spatial reference units.
        /// </summary>
        public double XYTolerance;

        /// <summary>
        /// XY resolution in spatial reference units.
        /// </summary>
        public double XYResolution;

        /// <summary>
        /// M tolerance in meaure units.
        /// </summary>
        public double MTolerance;

        /// <summary>
        /// M resolution in meaure units.
        /// </summary>
        public double MResolution;

        /// <summary>
        /// Z tolerance in Z spatial reference units.
        /// </summary>
        public double ZTolerance;

        /// <summary>
        /// Z resolution in Z spatial reference units.
        /// </summary>
        public double ZResolution;

        /// <summary>
        /// Z enabled
        /// </summary>
        public readonly bool IsZEnabled;

        /// <summary>
        /// Run time instance used to calculate M tolerance in different measure units.
        /// </summary>
        /// <param name="xyUnits">XY units.</param>
        /// <param name="xyMetersPerUnit">Meters per xyUnits.</param>
        /// <param name="mUnits">M units.</param>
        /// <param name="xyTolerance">XY tolerance in xy units.</param>
        /// <param name="xyResolution">XY resolution in xy units.</param>
        /// <param name="mTolerance">M tolerance in M units.</param>
        /// <param name="mResolution">M resolution in M units.</param>
        /// <param name="zTolerance">Z tolerance in Z units.</param>
        /// <param name="zResolution">Z resolution in Z units.</param>
        /// <param name="isZEnabled">Z enabled.</param>
        public TolerancePropertiesModel(esriUnits xyUnits, double xyMetersPerUnit, esriUnits mUnits,
                                       double xyTolerance, double xyResolution, double mTolerance, double mResolution,
                                       double zTolerance, double zResolution, bool isZEnabled)
        {
            // Units and IsZEnabled are readonly; changing M units means building a new instance,
            // while the tolerance fields can be recalculated in place.
            XYUnits = xyUnits;
            XYMetersPerUnit = xyMetersPerUnit;
            MUnits = mUnits;
            XYTolerance = xyTolerance;
            XYResolution = xyResolution;
            MTolerance = mTolerance;
            MResolution = mResolution;
            ZTolerance = zTolerance;
            ZResolution = zResolution;
            IsZEnabled = isZEnabled;
        }

        /// <summary>
        /// Copy-constructor.
        /// </summary>
        /// <param name="other"></param>
        public TolerancePropertiesModel(TolerancePropertiesModel other)
        {
            // Copies every field, so the copy can be recalculated without touching the source
            // instance.
            XYUnits = other.XYUnits;
            XYMetersPerUnit = other.XYMetersPerUnit;
            MUnits = other.MUnits;
            XYTolerance = other.XYTolerance;
            XYResolution = other.XYResolution;
            MTolerance = other.MTolerance;
            MResolution = other.MResolution;
            ZTolerance = other.ZTolerance;
            ZResolution = other.ZResolution;
            IsZEnabled = other.IsZEnabled;
        }

        /// <summary>
        /// Converts MTolerance and MResolution to MUnits
        /// </summary>
        public void CalculateMTolerance()
        {
            // Tolerance is first put into meters so any M unit can be reached from one base; e.g.
            // 0.001 feet at 0.3048 meters per unit is 0.0003048 m before conversion.
            double xy = XYTolerance*XYMetersPerUnit;
            MTolerance = xy.ConvertUnits(esriUnits.esriMeters, MUnits);
            // Resolution follows the same path as tolerance, so the two stay in the same ratio
            // after conversion as they had in XY units.
            double mres = XYResolution*XYMetersPerUnit;
            MResolution = mres.ConvertUnits(esriUnits.esriMeters, MUnits);
        }

        /// <summary>
        /// Calculates XY tolerance in XYUnits for MTolerance in MUnits.
        /// </summary>
        public void CalculateXYTolerance()
        {
            // Inverse of CalculateMTolerance: M units to meters, then divided by meters per XY
            // unit. A zero XYMetersPerUnit gives infinity or NaN, not an exception.
            double mt = MTolerance.ConvertUnits(MUnits, esriUnits.esriMeters);
            XYTolerance = mt/XYMetersPerUnit;
        }

        /// <summary>
        /// Returns decimal digits number of M tolerance value.
        /// </summary>
        /// <returns>Decimal digits number of M tolerance value.</returns>
        public int GetMeasuresDisplayPrecision()
        {
            // Display precision follows the current MTolerance, so it changes only after
            // MTolerance is recalculated or set.
            return GenericUtils.DisplayDecimalDigits(MTolerance);
        }
    }
}
