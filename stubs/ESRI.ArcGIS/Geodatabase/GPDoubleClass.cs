// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Globalization;

namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>A number; its text is written and read in the invariant culture.</summary>
    public class GPDoubleClass : GPValueBase, IGPDouble
    {
        private double? _value;

        public override IGPDataType DataType
        {
            get { return new GPDoubleTypeClass(); }
        }

        public double Value
        {
            get { return _value ?? 0.0; }
            set { _value = value; }
        }

        public override bool IsEmpty()
        {
            return !_value.HasValue;
        }

        public override string GetAsText()
        {
            return _value.HasValue ? _value.Value.ToString("R", CultureInfo.InvariantCulture) : string.Empty;
        }

        public override void Empty()
        {
            _value = null;
        }

        protected override bool Parse(string text)
        {
            double d;
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return false;
            _value = d;
            return true;
        }
    }
}
