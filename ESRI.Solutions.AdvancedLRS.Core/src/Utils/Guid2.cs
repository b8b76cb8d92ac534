using System;

namespace ESRI.Solutions.AdvancedLRS.Core.Utils
{
    public class Guid2
    {
        /// <summary>
        /// Like Guid.TryParse: false and Guid.Empty for null or text that is not a GUID.
        /// </summary>
        public static bool TryParse(string s, out Guid result)
        {
            return Guid.TryParse(s, out result);
        }
    }
}
