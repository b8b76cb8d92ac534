using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Turns on the automatic refresh of dynamically segmented (route event) layers for the
    /// current user. The setting is a per-user registry value beside the other location
    /// referencing settings, written once per process.
    /// </summary>
    internal static class DynSegAutoRefresh
    {
        private const string SettingsSubKey = "SOFTWARE\\EsriLocationReferencing";
        private const string AutoRefreshValueName = "DynSegAutoRefresh";

        private static readonly object SyncRoot = new object();
        private static bool _isSet;

        public static void SetAutoRefresh()
        {
            lock (SyncRoot)
            {
                if (_isSet)
                    return;
                // RegistryHelper logs a failure instead of throwing.
                RegistryHelper.SetRegistryKey(SettingsSubKey, AutoRefreshValueName, 1);
                _isSet = true;
            }
        }
    }
}
