// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Globalization;

namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>A whole number.</summary>
    public class GPLongClass : GPValueBase
    {
        private int? _value;

        public override IGPDataType DataType
        {
            get { return new GPLongTypeClass(); }
        }

        public int Value
        {
            get { return _value ?? 0; }
            set { _value = value; }
        }

        public override bool IsEmpty()
        {
            return !_value.HasValue;
        }

        public override string GetAsText()
        {
            return _value.HasValue ? _value.Value.ToString(CultureInfo.InvariantCulture) : string.Empty;
        }

        public override void Empty()
        {
            _value = null;
        }

        protected override bool Parse(string text)
        {
            int i;
            if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) return false;
            _value = i;
            return true;
        }
    }
}
