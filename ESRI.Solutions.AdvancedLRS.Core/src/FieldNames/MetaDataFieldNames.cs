namespace ESRI.Solutions.AdvancedLRS.Core.FieldNames
{
    /// <summary>
    /// Defines the field names of LRS metadata table.
    /// </summary>
    public static class MetadataFieldNames
    {
        /// <summary>
        /// One metadata row per LRS, keyed by LrsId.
        /// </summary>
        public const string ObjectId = "ObjectId";
        public const string LrsId = "LrsId";
        public const string Name = "Name";
        public const string Description = "Description";
        public const string Metadata = "Metadata";
    }
}
