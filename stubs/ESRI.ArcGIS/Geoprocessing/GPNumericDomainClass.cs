// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Globalization;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Geoprocessing
{
    /// <summary>A numeric range; with no limits set every number is a member.</summary>
    public class GPNumericDomainClass : IGPNumericDomain, IGPDomain
    {
        private double? _low;
        private double? _high;

        public bool AllowEmpty { get; set; } = true;

        public double LowLimit
        {
            get { return _low ?? double.MinValue; }
            set { _low = value; }
        }

        public bool LowLimitInclusive { get; set; }

        public double HighLimit
        {
            get { return _high ?? double.MaxValue; }
        }

        public bool HighLimitInclusive { get; private set; }

        public void SetHighLimit(bool inclusive, double limit)
        {
            HighLimitInclusive = inclusive;
            _high = limit;
        }

        public IGPMessage MemberOf(IGPValue value)
        {
            var msg = new GPMessageClass();
            if (value == null || value.IsEmpty())
            {
                if (!AllowEmpty)
                {
                    msg.Type = esriGPMessageType.esriGPMessageTypeError;
                    msg.Description = "A value is required.";
                }
                return msg;
            }
            double d;
            if (!double.TryParse(value.GetAsText(), NumberStyles.Float, CultureInfo.InvariantCulture, out d)
                || (_low.HasValue && (LowLimitInclusive ? d < _low.Value : d <= _low.Value))
                || (_high.HasValue && (HighLimitInclusive ? d > _high.Value : d >= _high.Value)))
            {
                msg.Type = esriGPMessageType.esriGPMessageTypeError;
                msg.Description = "Value is out of range: " + value.GetAsText();
            }
            return msg;
        }
    }
}
