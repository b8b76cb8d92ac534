// Stand-in for the host application's API (not the real library): only what the parts call.
using System;
using System.Globalization;

namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>A date and time; its text is read and written in the current culture, as the host does.</summary>
    public class GPDateClass : GPValueBase, IGPDate
    {
        private DateTime? _value;

        public override IGPDataType DataType
        {
            get { return new GPDateTypeClass(); }
        }

        public DateTime Value
        {
            get { return _value ?? DateTime.MinValue; }
            set { _value = value; }
        }

        public override bool IsEmpty()
        {
            return !_value.HasValue;
        }

        public override string GetAsText()
        {
            return _value.HasValue ? _value.Value.ToString(CultureInfo.CurrentCulture) : string.Empty;
        }

        public override void Empty()
        {
            _value = null;
        }

        protected override bool Parse(string text)
        {
            DateTime d;
            if (!DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out d)
                && !DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) return false;
            _value = d;
            return true;
        }
    }
}
