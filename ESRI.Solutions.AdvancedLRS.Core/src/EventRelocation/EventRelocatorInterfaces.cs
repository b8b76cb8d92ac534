/*
 * Internal contracts for relocating event records. A relocator reports whether it needs processing
 * or statistics and which route ids it affects, then applies to the EventRecords it matches.
 */
using System.Collections.Generic;

namespace ESRI.Solutions.AdvancedLRS.Core.EventRelocation
{
    internal interface IEventRelocator
    {
        bool RequiresProcessing();
        bool RequiresCollectingStatistics();
        IList<string> AffectedRouteIds();
        bool AppliesTo(EventRecord record);
        void Apply(EventRecord record, IEnumerable<NetworkRoute> routeFeatures = null);
        void CollectStatistics(EventRecord record);
    }
    internal interface IMergableRelocator
    {
        bool TryMerge(IMergableRelocator other);
    }
}
