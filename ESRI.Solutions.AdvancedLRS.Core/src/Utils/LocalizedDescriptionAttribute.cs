using System;
using System.ComponentModel;
using System.Reflection;
using System.Resources;

namespace ESRI.Solutions.AdvancedLRS.Core.Utils
{
    /// <summary>
    /// A Description attribute whose text is the resource string of the given key, looked up in
    /// the strongly typed resource class given, so descriptions follow the UI culture.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        private readonly string _resourceKey;
        private readonly ResourceManager _resourceManager;

        public LocalizedDescriptionAttribute(string resourceKey, Type resourceType)
        {
            _resourceKey = resourceKey;
            // The generated resource classes expose their manager as a static property; any other
            // type is taken as the base name of its resources.
            var property = resourceType.GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            _resourceManager = (property != null ? property.GetValue(null, null) as ResourceManager : null) ?? new ResourceManager(resourceType);
        }

        /// <summary>
        /// The localized text; the key itself when the resources hold no such string.
        /// </summary>
        public override string Description
        {
            get
            {
                string text = _resourceManager.GetString(_resourceKey);
                return string.IsNullOrEmpty(text) ? _resourceKey : text;
            }
        }
    }
}
