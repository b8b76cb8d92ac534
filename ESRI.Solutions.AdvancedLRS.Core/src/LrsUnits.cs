using System;
using System.Collections.Generic;
using ESRI.ArcGIS.esriSystem;
using ESRI.Solutions.AdvancedLRS.Core.Properties;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Names of the units of measure (esriUnits). Display names come from the resources where
    /// they hold the unit, keyed by the unit's non-localized name; the non-localized names are the
    /// unit keywords geoprocessing tools take (e.g. "5 Feet").
    /// </summary>
    public static class LrsUnits
    {
        /// <summary>
        /// Non-localized unit names, indexed by the esriUnits value.
        /// </summary>
        private static readonly string[] NonLocalizedUnitNames =
        {
            "Unknown",        // esriUnknownUnits
            "Inches",         // esriInches
            "Points",         // esriPoints
            "Feet",           // esriFeet
            "Yards",          // esriYards
            "Miles",          // esriMiles
            "NauticalMiles",  // esriNauticalMiles
            "Millimeters",    // esriMillimeters
            "Centimeters",    // esriCentimeters
            "Meters",         // esriMeters
            "Kilometers",     // esriKilometers
            "DecimalDegrees", // esriDecimalDegrees
            "Decimeters"      // esriDecimeters
        };

        /// <summary>
        /// The non-localized name of the unit; a value that is no unit gives the name of
        /// esriUnknownUnits.
        /// </summary>
        public static string GetNonLocalizedUnitName(int units)
        {
            if (units < 0 || units >= NonLocalizedUnitNames.Length)
                units = (int)esriUnits.esriUnknownUnits;
            return NonLocalizedUnitNames[units];
        }

        public static string GetNonLocalizedUnitName(esriUnits units)
        {
            return GetNonLocalizedUnitName((int)units);
        }

        /// <summary>
        /// The display name of the unit: the resource string of that name when there is one,
        /// the non-localized name otherwise.
        /// </summary>
        public static string GetUnitName(int units)
        {
            var name = GetNonLocalizedUnitName(units);
            return Resources.ResourceManager.GetString(name, Resources.Culture) ?? name;
        }

        public static string GetUnitName(esriUnits units)
        {
            return GetUnitName((int)units);
        }

        /// <summary>
        /// Display names of all units, so that the index of a name is its esriUnits value.
        /// </summary>
        public static List<string> GetUnitNames()
        {
            var names = new List<string>(NonLocalizedUnitNames.Length);
            for (int units = 0; units < NonLocalizedUnitNames.Length; units++)
                names.Add(GetUnitName(units));
            return names;
        }

        /// <summary>
        /// The unit of a display name or a non-localized name (case ignored); esriUnknownUnits for
        /// a name of no unit.
        /// </summary>
        public static esriUnits GetUnitValue(string unitName)
        {
            if (String.IsNullOrEmpty(unitName))
                return esriUnits.esriUnknownUnits;
            for (int units = 0; units < NonLocalizedUnitNames.Length; units++)
            {
                if (String.Equals(GetUnitName(units), unitName, StringComparison.CurrentCultureIgnoreCase) ||
                    String.Equals(NonLocalizedUnitNames[units], unitName, StringComparison.OrdinalIgnoreCase))
                    return (esriUnits)units;
            }
            return esriUnits.esriUnknownUnits;
        }
    }
}
