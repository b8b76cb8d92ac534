using System;
using System.IO;
using System.Reflection;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Version and file date of this assembly, as written to the log.
    /// </summary>
    internal static class AdvancedLrsCoreAssembly
    {
        private static readonly Assembly CoreAssembly = typeof(AdvancedLrsCoreAssembly).Assembly;

        public static Version Version
        {
            get { return CoreAssembly.GetName().Version; }
        }

        /// <summary>
        /// The last write time of the assembly file; DateTime.MinValue when the assembly was not
        /// loaded from a file.
        /// </summary>
        public static DateTime LastModified
        {
            get
            {
                var location = CoreAssembly.Location;
                return String.IsNullOrEmpty(location) || !File.Exists(location)
                    ? DateTime.MinValue
                    : File.GetLastWriteTime(location);
            }
        }
    }
}
