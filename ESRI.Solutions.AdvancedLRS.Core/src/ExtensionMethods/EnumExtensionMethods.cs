using System;

namespace ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods
{
    /// <summary>
    /// Contains Enum extension methods.
    /// </summary>
    public static class EnumExtensionMethods
    {
        /// <summary>
        /// Converts the string representation of an enumeration name to its Enum equivalent, ignoring case.
        /// Returns the default value if the string is empty or cannot be converted.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static T ToEnum<T>(this string value, T defaultValue)
        {
            // Null and empty input both return defaultValue without trying to parse.
            if (string.IsNullOrEmpty(value))
                return defaultValue;

            // Parsing ignores case, so "station" matches Station. Numeric strings also parse, even
            // when no member has that value. Any parse failure returns defaultValue.
            try
            {
                return (T)Enum.Parse(typeof(T), value, true);
            }
            catch (Exception) { return defaultValue; }
        }
    }
}
