/*
 * Reads and writes registry values and turns lookup failures into logged errors and empty, null or
 * default results instead of exceptions. String reads use the local machine hive. Integer and
 * double reads, and all writes, use the current user hive, so a value written here is not seen by
 * GetRegistryStrKey.
 */
using System;
using Microsoft.Win32;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.Core.Utils
{
    public static class RegistryHelper
    {
        private static volatile Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Gets the subkey for the installer. A non-empty version of this must exist.
        /// </summary>
        /// <returns>
        /// String.
        /// </returns>
        public static string GetInstallerRegistrySubKey()
        {
            try
            {
                // Only the existence of the Roads and Highways key is checked. If it is missing,
                // or the check throws, the Pipeline subkey is returned without checking that it
                // exists.
                if (Registry.LocalMachine.OpenSubKey("SOFTWARE\\EsriLocationReferencing\\RoadsandHighways10.8") !=
                    null)
                {
                    return "SOFTWARE\\EsriLocationReferencing\\RoadsandHighways10.8";
                }
            }
            catch
            {
                // Do nothing
            }
            return "SOFTWARE\\EsriLocationReferencing\\PipelineReferencing10.8";
        }

        public static string GetRegistryStrKey(string subkey, string name)
        {
            try
            {
                // A missing key or value gives String.Empty, while an exception gives null.
                // Callers that use IsNullOrEmpty treat both the same.
                RegistryKey pRegistryKey =
                    Registry.LocalMachine.OpenSubKey(subkey);
                if (pRegistryKey != null)
                {
                    object ver = pRegistryKey.GetValue(name);
                    if (ver != null) return ver.ToString();
                }

                return String.Empty;
            }
            catch (Exception ex)
            {
                _logger.ErrorException(ex.Message, ex);
            }
            return null;
        }

        public static int? GetRegistryKey(string subkey, string name, int defaultValue = 0)
        {
            try
            {
                RegistryKey pRegistryKey =
                    Registry.CurrentUser.OpenSubKey(subkey);
                if (pRegistryKey != null)
                {
                    // Passing defaultValue to GetValue means a missing value yields defaultValue
                    // (0 unless given), but a missing key skips this and yields null. A stored
                    // value is parsed from its string form, so "12" gives 12 and "abc" gives null.
                    object value = pRegistryKey.GetValue(name, defaultValue);
                    int result;
                    if ((value != null) && int.TryParse(value.ToString(), out result))
                    {
                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.ErrorException(ex.Message, ex);
            }
            return null;
        }

        public static double? GetRegistryDoubleKey(string subkey, string name)
        {
            try
            {
                RegistryKey pRegistryKey =
                    Registry.CurrentUser.OpenSubKey(subkey);
                if (pRegistryKey != null)
                {
                    object value = pRegistryKey.GetValue(name);
                    double result;
                    // There is no default here, so a missing value gives null. Parsing uses the
                    // current culture, so the decimal separator the stored text needs depends on
                    // the machine settings.
                    if ((value != null) && double.TryParse(value.ToString(), out result))
                    {
                        return result;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                _logger.ErrorException(ex.Message, ex);
            }
            return null;
        }

        public static void SetRegistryKey(string subkey, string name, int value)
        {
            try
            {
                // CreateSubKey opens the key for writing, creating it first if needed. The int
                // overload stores a DWord and the string overload stores a String value. Failures
                // are only logged.
                RegistryKey pRegistryKey =
                    Registry.CurrentUser.CreateSubKey(subkey);
                if (pRegistryKey != null)
                {
                    pRegistryKey.SetValue(name, value, RegistryValueKind.DWord);
                }
                else
                {
                    _logger.Warn("SetRegistryKey(): Unable to create/open " + subkey + "registry key");
                }
            }
            catch (Exception ex)
            {
                _logger.ErrorException(ex.Message, ex);
            }
        }

        public static void SetRegistryKey(string subkey, string name, string value)
        {
            try
            {
                RegistryKey pRegistryKey =
                    Registry.CurrentUser.CreateSubKey(subkey);
                if (pRegistryKey != null)
                {
                    pRegistryKey.SetValue(name, value, RegistryValueKind.String);
                }
                else
                {
                    _logger.Warn("SetRegistryKey(): Unable to create/open " + subkey + "registry key");
                }
            }
            catch (Exception ex)
            {
                _logger.ErrorException(ex.Message, ex);
            }
        }
    }
}
