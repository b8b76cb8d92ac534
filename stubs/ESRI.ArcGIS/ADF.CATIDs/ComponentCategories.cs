// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Collections.Generic;

namespace ESRI.ArcGIS.ADF.CATIDs
{
    /// <summary>
    /// What the installer's registration functions put into the host's component categories:
    /// for each category name, the registry keys (HKEY_CLASSES_ROOT\CLSID\{guid}) registered in it.
    /// </summary>
    public static class ComponentCategories
    {
        private static readonly Dictionary<string, List<string>> _keys = new Dictionary<string, List<string>>();

        public static void Add(string category, string regKey)
        {
            List<string> keys;
            if (!_keys.TryGetValue(category, out keys))
                _keys[category] = keys = new List<string>();
            if (!keys.Contains(regKey))
                keys.Add(regKey);
        }

        public static void Remove(string category, string regKey)
        {
            List<string> keys;
            if (_keys.TryGetValue(category, out keys))
                keys.Remove(regKey);
        }

        /// <summary>The keys registered in the category, in registration order.</summary>
        public static IList<string> Keys(string category)
        {
            List<string> keys;
            return _keys.TryGetValue(category, out keys) ? keys.AsReadOnly() : new List<string>().AsReadOnly();
        }
    }
}
