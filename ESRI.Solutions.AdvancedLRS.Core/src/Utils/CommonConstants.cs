namespace ESRI.Solutions.AdvancedLRS.Core.Utils
{
    /// <summary>
    /// This class contains all of the constants shared by all three COM servers - ALRS, LREditor and RCS
    /// </summary>
    public static class CommonConstants
    {
        /// <summary>
        /// When performing "IN (ID1, ID2, ...)" style queries, the number of elements in the "IN" clause should
        /// not exceed this constant.
        /// </summary>
        public const int InClauseBatchSize = 1000;

        #region static constants for registry entries
        // Note: These values should only be used in aolr code. Alrs code should read and
        // write values from/to the registry by using the RegistryUtils (RegistryUtils.GetRegistryValue(),
        // RegistryUtils.SetRegistryValue()) helper class
        public const string KeepCenterlinesSelectedRegistryKey = @"SOFTWARE\EsriLocationReferencing";
        /// <summary>
        /// Subkeys are value names beneath KeepCenterlinesSelectedRegistryKey.
        /// </summary>
        public const string KeepCenterlinesSelectedRegistrySubkey = "KeepCenterlinesSelected";
        public const string WarnAboutGapsSubkey = "WarnAboutGaps";
        public const string DoNotPromptToAcquireLocksRegistrySubkey = "DoNotPromptToAcquireLocks";
        /// <summary>
        /// Both densify settings are in map units, so they change meaning when the map's coordinate
        /// system changes.
        /// </summary>
        public const string DensifyMaxSegmentLengthRegistrySubkey = "DensifyMaxSegmentLength"; // value in map units
        public const string DensifyMaxDeviationRegistrySubkey = "DensifyMaxDeviation"; // value in map units
        public const string UseSnappingToIdentifyMeasuresRegistrySubkey = "UseSnappingToIdentifyMeasures";
        public const string RouteNameSupportRegistrySubkey = "RouteNameSupport";
        public const string LinesSupportRegistrySubkey = "LinesSupport";
        public const string GuidGeneratedRouteIDSupportRegistrySubkey = "GuidGeneratedRouteIDSupport";
        public const string GuidGeneratedRouteNameSupportRegistrySubkey = "GuidGeneratedRouteNameSupport";
        public const string DoNotApplyEventBehaviorsForManualCPChangesRegistrySubkey = "DoNotApplyEventBehaviorsForManualCPChanges";
        // Work around for ArcGIS Rubberband/Realign issue when updating CP's in order to realign the network
        public const string DoNotUpdateCPsWhenCartoRealignRegistrySubkey = "DoNotUpdateCPsWhenCartoRealign";
        #endregion
        #region static constants for toolboxes
        /// <summary>
        /// Toolbox display names; tools are matched on these strings, so changing one breaks the
        /// lookup.
        /// </summary>
        public const string LocationReferencingTools = "Location Referencing Tools";
        public const string LocationReferencing = "Location Referencing";
        public const string RoadsAndHighways = "Roads and Highways";
        #endregion
    }

}
