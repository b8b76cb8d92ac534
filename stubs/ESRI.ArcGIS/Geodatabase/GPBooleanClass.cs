// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>A true/false value; its text is "true" or "false" (also read: 1/0, yes/no).</summary>
    public class GPBooleanClass : GPValueBase, IGPBoolean
    {
        private bool? _value;

        public override IGPDataType DataType
        {
            get { return new GPBooleanTypeClass(); }
        }

        public bool Value
        {
            get { return _value ?? false; }
            set { _value = value; }
        }

        public override bool IsEmpty()
        {
            return !_value.HasValue;
        }

        public override string GetAsText()
        {
            return _value.HasValue ? (_value.Value ? "true" : "false") : string.Empty;
        }

        public override void Empty()
        {
            _value = null;
        }

        protected override bool Parse(string text)
        {
            switch (text.Trim().ToLowerInvariant())
            {
                case "true": case "1": case "yes":
                    _value = true;
                    return true;
                case "false": case "0": case "no":
                    _value = false;
                    return true;
            }
            return false;
        }
    }
}
