using System;
using System.ComponentModel;

namespace ESRI.Solutions.AdvancedLRS.Core.Utils
{
    /// <summary>
    /// A DefaultValue attribute whose value is the resource string of the given key, looked up in
    /// the strongly typed resource class given, so the default follows the UI culture.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class LocalizedDefaultValueAttribute : DefaultValueAttribute
    {
        // The look-up is the one of LocalizedDescriptionAttribute: the generated class's static
        // ResourceManager, or else the type taken as the base name of its resources.
        private readonly LocalizedDescriptionAttribute _localizedText;

        public LocalizedDefaultValueAttribute(Type resourceType, string resourceKey)
            : base(resourceKey)
        {
            _localizedText = new LocalizedDescriptionAttribute(resourceKey, resourceType);
        }

        /// <summary>
        /// The localized text; the key itself when the resources hold no such string.
        /// </summary>
        public override object Value
        {
            get { return _localizedText.Description; }
        }
    }
}
