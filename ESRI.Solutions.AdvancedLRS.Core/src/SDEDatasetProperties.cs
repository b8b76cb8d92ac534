/*
 * A plain data holder with four settable properties and no logic; callers set and read each value
 * directly.
 */
namespace ESRI.Solutions.AdvancedLRS.Core
{
    using ESRI.ArcGIS.DataSourcesGDB;
    using ESRI.ArcGIS.esriSystem;
    using ESRI.ArcGIS.Geodatabase;

    internal class SDEDatasetProperties
    {
        public string UserSchemaPrefix { get; set; }
        public string DatasetName { get; set; }
        public int SQLPrivileges { get; set; }
        public IName DatasetIName { get; set; }
    }
}
