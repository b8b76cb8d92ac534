using System;
using System.ComponentModel;
using System.Reflection;
using System.Resources;

namespace ESRI.Solutions.AdvancedLRS.Core.Utils
{
    /// <summary>
    /// A DefaultValue attribute whose value is the resource string of the given key, looked up in
    /// the strongly typed resource class given, so the default follows the UI culture.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class LocalizedDefaultValueAttribute : DefaultValueAttribute
    {
        private readonly string _resourceKey;
        private readonly ResourceManager _resourceManager;

        public LocalizedDefaultValueAttribute(Type resourceType, string resourceKey)
            : base(resourceKey)
        {
            _resourceKey = resourceKey;
            // Same look-up as LocalizedDescriptionAttribute: the generated class's static
            // ResourceManager, or else the type taken as the base name of its resources.
            var property = resourceType.GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            _resourceManager = (property != null ? property.GetValue(null, null) as ResourceManager : null) ?? new ResourceManager(resourceType);
        }

        /// <summary>
        /// The localized text; the key itself when the resources hold no such string.
        /// </summary>
        public override object Value
        {
            get
            {
                string text = _resourceManager.GetString(_resourceKey);
                return string.IsNullOrEmpty(text) ? _resourceKey : text;
            }
        }
    }
}
