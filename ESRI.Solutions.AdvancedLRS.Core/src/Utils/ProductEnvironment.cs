/*
 * Reads install and product details from the registry and the ArcGIS licensing object and caches
 * them in static fields, so each lookup runs at most once per process once it has produced a
 * result. GetProductInstallDirectory falls back to a fixed path when the registry gives nothing,
 * and always returns a path ending in a separator. GetFullToolboxPath builds on that path, and
 * GetProductName builds on GetProductType.
 */
using System;
using System.IO;
using ESRI.ArcGIS.esriSystem;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.Core.Utils
{
    public static class ProductEnvironment
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private static bool _loggedMissingRegistryKey = false;

        private static string _productInstallDirectory;
        private static ProductType? _productType;

        public static string GetProductInstallDirectory()
        {
            // A cached value is returned as is, including the fixed fallback path, so the registry
            // is not read again after the first call.
            if (_productInstallDirectory != null)
                return _productInstallDirectory;

            string newDir = null;
            try
            {
                if (IsRunningOnServer())
                {
                    newDir =
                        RegistryHelper.GetRegistryStrKey(
                            "SOFTWARE\\EsriLocationReferencing",
                            "InstallDir");
                }
                else
                {
                    newDir =
                        RegistryHelper.GetRegistryStrKey(
                            "SOFTWARE\\EsriLocationReferencing"
                            , "InstallDir");
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Unable to locate product install directory in registry.", ex);
            }

            // GetRegistryStrKey returns an empty string when the key or value is missing and null
            // when it failed, so both cases end here and take the fixed path.
            if (string.IsNullOrEmpty(newDir))
            {
                // If the files have been installed, we expect the installer to preset the registry key,
                // in which case we won't get here. Cascade to default of C:\Program Files (x86)\ArcGIS\EsriRoadsandHighways\Desktop10.8\
                // so that most developer debug sessions continue to work unchanged.
                newDir = @"C:\Program Files (x86)\ArcGIS\EsriRoadsandHighways\Desktop10.8\";
                if (! _loggedMissingRegistryKey)
                {
                    _loggedMissingRegistryKey = true;
                    Logger.Debug("No product InstallDir found in registry; using hardcoded path: " + newDir);
                }
            }

            // A trailing separator is added when missing, because GetFullToolboxPath appends a
            // relative path with no leading separator; for example "D:\App" becomes "D:\App\".
            if (!newDir.EndsWith(Path.DirectorySeparatorChar.ToString()) &&
                !newDir.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                newDir = newDir + Path.DirectorySeparatorChar.ToString();
            }
            _productInstallDirectory = newDir;
            return newDir;
        }

        public static string GetFullToolboxPath()
        {
            return GetProductInstallDirectory() + @"ArcToolbox\Toolboxes\Location Referencing Tools.tbx";
        }

        public static bool IsRunningOnServer()
        {
            try
            {
                // A new licensing object is created on every call and asked which product was
                // initialized; only the ArcGIS Server code gives true.
                IAoInitialize aoInitialize = new AoInitializeClass();
                var esriProductCode = aoInitialize.InitializedProduct();
                return (esriProductCode == esriLicenseProductCode.esriLicenseProductCodeArcServer);
            }
            catch (Exception ex)
            {
                Logger.ErrorException(
                    "Unable to check ArcGIS product code. Defaulting to Desktop.",
                    ex);
            }
            // Any failure in the licensing check is logged and treated as Desktop.
            return false;
        }

        public static ProductType GetProductType()
        {
            // The result is cached, including None after a failed or empty lookup, so a later
            // registry change is not seen until the process restarts.
            if (_productType != null) return _productType.Value;

            try
            {
                // Check the actual key for whether R and H is installed, not the AssemblyDescriptionAttribute
                if (!string.IsNullOrEmpty(RegistryHelper.GetRegistryStrKey("SOFTWARE\\EsriLocationReferencing\\RoadsandHighways10.8", "RealVersion")))
                {
                    // Roads and Highways is checked first, so it wins when both products have a
                    // non-empty RealVersion value.
                    _productType = ProductType.RoadsAndHighways;
                }
                else if (!string.IsNullOrEmpty(RegistryHelper.GetRegistryStrKey("SOFTWARE\\EsriLocationReferencing\\PipelineReferencing10.8", "RealVersion")))
                {
                    _productType = ProductType.Pipelines;
                }
                else
                {
                    Logger.Error("Unable to check ALRS product code. Registry settings might be corrupted.");
                    // None is reached when neither key has a value, which also covers a lookup
                    // that failed inside GetRegistryStrKey and returned null.
                    _productType = ProductType.None;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException(
                    "Unable to check ALRS product code. Registry settings might be corrupted.",
                    ex);
                _productType = ProductType.None;
            }
            return _productType.Value;
        }


        public static string GetProductName()
        {
            var productCode = GetProductType();
            // Only Pipelines gives "Location Referencing"; RoadsAndHighways and None both fall to
            // the default name.
            switch (productCode)
            {
                case ProductType.Pipelines:
                    return "Location Referencing";
                default:
                    return "Roads and Highways";
            }
        }
    }
}
