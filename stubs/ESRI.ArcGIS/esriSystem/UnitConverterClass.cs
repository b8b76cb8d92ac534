// Stand-in for the host application's API (not the real library): only what the parts call.
using System;

namespace ESRI.ArcGIS.esriSystem
{
    /// <summary>Converts lengths between linear units through metres.</summary>
    public class UnitConverterClass : IUnitConverter
    {
        private static double MetersPer(esriUnits units)
        {
            switch (units)
            {
                case esriUnits.esriInches: return 0.0254;
                case esriUnits.esriPoints: return 0.0254 / 72.0;
                case esriUnits.esriFeet: return 0.3048;
                case esriUnits.esriYards: return 0.9144;
                case esriUnits.esriMiles: return 1609.344;
                case esriUnits.esriNauticalMiles: return 1852.0;
                case esriUnits.esriMillimeters: return 0.001;
                case esriUnits.esriCentimeters: return 0.01;
                case esriUnits.esriMeters: return 1.0;
                case esriUnits.esriKilometers: return 1000.0;
                case esriUnits.esriDecimeters: return 0.1;
                default: throw new ArgumentException("Cannot convert units " + units);
            }
        }

        public double ConvertUnits(double dValue, esriUnits inUnits, esriUnits outUnits)
        {
            if (inUnits == outUnits)
                return dValue;
            return dValue * MetersPer(inUnits) / MetersPer(outUnits);
        }
        public string EsriUnitsAsString(esriUnits units, esriCaseAppearance appearance, bool pluralForm)
        {
            string text = units.ToString().Substring(4);
            if (text == "UnknownUnits") text = "Unknown Units";
            if (text == "NauticalMiles") text = "Nautical Miles";
            if (text == "DecimalDegrees") text = "Decimal Degrees";
            if (!pluralForm && text.EndsWith("s") && units != esriUnits.esriUnknownUnits)
                text = units == esriUnits.esriFeet ? "Foot" : text.Substring(0, text.Length - 1);
            switch (appearance)
            {
                case esriCaseAppearance.esriCaseAppearanceUpper: return text.ToUpperInvariant();
                case esriCaseAppearance.esriCaseAppearanceLower: return text.ToLowerInvariant();
                default: return text;
            }
        }
    }
}
