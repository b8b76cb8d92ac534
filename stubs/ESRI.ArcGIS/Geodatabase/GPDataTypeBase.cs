// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>Shared part of the stand-in GP data types: a name and a value factory.</summary>
    public abstract class GPDataTypeBase : IGPDataType
    {
        public abstract string Name { get; }

        public virtual string DisplayName
        {
            get { return Name; }
        }

        protected abstract IGPValue NewValue();

        /// <summary>
        /// Checks a value against this type and a domain: an empty value passes, a value of another
        /// type fails, and otherwise the domain (if any) decides.
        /// </summary>
        public virtual IGPMessage ValidateValue(IGPValue value, IGPDomain domain)
        {
            if (value == null || value.IsEmpty()) return new GPMessageClass();
            var type = value.DataType;
            if (type != null && !type.GetType().IsInstanceOfType(this) && !GetType().IsInstanceOfType(type))
            {
                return new GPMessageClass
                {
                    Type = esriGPMessageType.esriGPMessageTypeError,
                    ErrorCode = 1,
                    Description = "The value is not of type " + Name + "."
                };
            }
            return domain != null ? domain.MemberOf(value) : new GPMessageClass();
        }

        public IGPValue CreateValue(string text)
        {
            var value = NewValue();
            if (!string.IsNullOrEmpty(text))
            {
                var msg = value.SetAsText(text);
                if (msg != null && msg.IsError()) return null;
            }
            return value;
        }
    }
}
