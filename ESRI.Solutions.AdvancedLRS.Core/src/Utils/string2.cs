using System;

namespace ESRI.Solutions.AdvancedLRS.Core.Utils
{
    public class string2
    {
        /// <summary>
        /// As called from GenericsUtils.StringEquals extension
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static bool IsNullOrWhiteSpace(string s)
        {
            if (String.IsNullOrEmpty(s))
                return true;
            return s.Trim().Length == 0;
        }
    }
}
