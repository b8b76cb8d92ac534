namespace ESRI.Solutions.AdvancedLRS.Core.EventRelocation
{
    /// <summary>
    /// Output formats for exported event relocation results.
    /// </summary>
    public enum EventRelocationExportFormat
    {
        CSV,
        JSON,
        FeatureClass,
        FEATURE_CLASS = FeatureClass,
        // The default (0): delimited text without event shapes.
        None = CSV,
    }
}
