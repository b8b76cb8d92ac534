// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>
    /// Shared state of the stand-in GP values: the value's text. Values that hold something more
    /// (a number, a date, a data object) override Parse/Format.
    /// </summary>
    public abstract class GPValueBase : IGPValue
    {
        private string _text;

        public abstract IGPDataType DataType { get; }

        public virtual bool IsEmpty()
        {
            return string.IsNullOrEmpty(GetAsText());
        }

        public virtual string GetAsText()
        {
            return _text ?? string.Empty;
        }

        /// <summary>Returns an empty message when the text was taken, an error message otherwise.</summary>
        public virtual IGPMessage SetAsText(string text)
        {
            var msg = new GPMessageClass();
            if (string.IsNullOrEmpty(text))
            {
                Empty();
                return msg;
            }
            if (!Parse(text))
            {
                msg.Type = esriGPMessageType.esriGPMessageTypeError;
                msg.Description = "Invalid value: " + text;
            }
            return msg;
        }

        public virtual void Empty()
        {
            _text = null;
        }

        /// <summary>A copy of the value (data values share the data object they hold).</summary>
        public virtual IGPValue Clone()
        {
            return (IGPValue)MemberwiseClone();
        }

        /// <summary>Takes the text; false when it is not a valid value of this type.</summary>
        protected virtual bool Parse(string text)
        {
            _text = text;
            return true;
        }

        protected void SetText(string text)
        {
            _text = text;
        }

        public override string ToString()
        {
            return GetAsText();
        }
    }
}
