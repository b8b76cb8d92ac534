/*
 * Decides, for each stretch where several routes overlap the model's route, which route has
 * priority, using the network's ordered priority rules. GetOverlaps fills Model.Overlaps, and
 * ApplyPriorityRules then sets PriorityRouteId on each entry. RemoveOriginalRoute and
 * AddOriginalRoute take the model's own route sections out of those overlaps and later put them
 * back, so they must be called as a pair, passing the returned list. ApplyPriorityRules reloads
 * the network, works out one measure range per route, and fetches one table of attribute values
 * per rule. These values come either from the network's persisted feature class or from an event
 * table. Each overlap is then walked rule by rule, and a tie carries only the tied sections into
 * the next rule.
 */
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.RoadsAndHighways.Core;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;
using NLog;

namespace ESRI.Solutions.RoadsAndHighways.UI
{
    /// <summary>
    /// All state is read from and written to the model given to the constructor, so each public
    /// method works on whatever Overlaps, RouteId, Network, LRS and TemporalViewDate the model
    /// currently holds.
    /// </summary>
    public sealed class PrioritizeRoutesController
    {
        #region Logger

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #endregion

        #region Properties

        /// <summary>
        /// Shared by every method. ApplyPriorityRules also replaces Network on it with a freshly
        /// loaded copy.
        /// </summary>
        private PrioritizeRoutesModel Model { get; set; }

        /// <summary>
        /// One attribute value and the measure range along a route where it applies. Values read
        /// from the network feature class span double.MinValue to double.MaxValue, so they match
        /// any section of the route.
        /// </summary>
        private class PriorityAttribute
        {
            public double FromValue;
            public double ToValue;
            public object Value;
        }

        /// <summary>
        /// Smallest from-measure and largest to-measure seen for one route. The infinite defaults
        /// describe an empty range that any real measure would narrow.
        /// </summary>
        private class FromToMeasures
        {
            public double FromMeasure = double.PositiveInfinity;
            public double ToMeasure = double.NegativeInfinity;
        }

        #endregion

        #region Constructors

        public PrioritizeRoutesController(PrioritizeRoutesModel model)
        {
            Model = model;
        }

        #endregion

        #region Functions

        /// <summary>
        /// Identifies the routes that overlap the model's route.
        /// </summary>
        public void GetOverlaps()
        {
            // Without a route id and a network there is nothing to search, so Overlaps is left as
            // it was.
            if (Model == null || string.IsNullOrEmpty(Model.RouteId) || Model.Network == null)
                return;

            Model.Overlaps = Model.GetOverlappingSections();
        }

        /// <summary>
        /// Removes the model's route from overlaps list. 
        /// Returns the list of <seealso cref="OverlappingRoutes"/> that contains the model's route.
        /// </summary>
        public List<OverlappingRoutes> RemoveOriginalRoute()
        {
            List<OverlappingRoutes> originalRoutes = new List<OverlappingRoutes>();

            if (Model == null || string.IsNullOrEmpty(Model.RouteId) || Model.Overlaps == null)
                return originalRoutes;

            // Walks backwards so that RemoveAt on either list does not shift entries that have not
            // been visited yet.
            for (int overlapsIndex = Model.Overlaps.Count - 1; overlapsIndex >= 0; overlapsIndex--)
            {
                OverlappingRoutes overlap = Model.Overlaps[overlapsIndex];
                // The copy keeps the overlap's measures exactly, because AddOriginalRoute finds
                // the overlap to restore into by equality on FromMeasure and ToMeasure.
                OverlappingRoutes originalRoute = new OverlappingRoutes
                    {FromMeasure = overlap.FromMeasure, ToMeasure = overlap.ToMeasure};

                if (overlap?.OverlappingRouteSections != null)
                {
                    for (int routeSectionsIndex = overlap.OverlappingRouteSections.Count - 1; routeSectionsIndex >= 0; routeSectionsIndex--)
                    {
                        OverlappingSection overlappingSection = overlap.OverlappingRouteSections[routeSectionsIndex];

                        // Only sections whose RouteId differs from the model's route stay behind.
                        // Null sections fall through and are moved along with the model's own
                        // sections.
                        if (overlappingSection != null && overlappingSection.RouteId != Model.RouteId)
                            continue;

                        // Because the inner loop runs backwards, the moved sections are stored in
                        // reverse of their original order.
                        originalRoute.OverlappingRouteSections.Add(overlappingSection);
                        overlap.OverlappingRouteSections.RemoveAt(routeSectionsIndex);
                    }
                }

                if (originalRoute.OverlappingRouteSections.Count > 0)
                    originalRoutes.Add(originalRoute);

                // An overlap left with no sections is dropped from the model. AddOriginalRoute
                // does not recreate it, so its original sections are not restored.
                if (overlap == null || overlap.OverlappingRouteSections == null || overlap.OverlappingRouteSections.Count == 0)
                    Model.Overlaps.RemoveAt(overlapsIndex);
            }

            return originalRoutes;
        }

        /// <summary>
        /// Adds back the original route that was removed by <see cref="RemoveOriginalRoute"/>.
        /// </summary>
        public void AddOriginalRoute(List<OverlappingRoutes> originalRoutes)
        {
            if (Model == null || string.IsNullOrEmpty(Model.RouteId) || Model.Overlaps == null || originalRoutes == null)
                return;

            foreach (OverlappingRoutes overlappingRoutes in Model.Overlaps)
            {
                if (overlappingRoutes?.OverlappingRouteSections != null)
                {
                    foreach (OverlappingRoutes originalRoute in originalRoutes)
                    {
                        // Every entry in originalRoutes with the same from and to measures is
                        // appended. If two saved entries share a range, both are added to the same
                        // overlap.
                        if (overlappingRoutes.FromMeasure == originalRoute.FromMeasure && overlappingRoutes.ToMeasure == originalRoute.ToMeasure &&
                            originalRoute.OverlappingRouteSections != null &&
                            originalRoute.OverlappingRouteSections.Count > 0)
                            overlappingRoutes.OverlappingRouteSections.AddRange(originalRoute.OverlappingRouteSections);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the priority rules of current selected network to overlaps and sets <seealso cref="OverlappingRoutes.PriorityRouteId"/>.
        /// </summary>
        public void ApplyPriorityRules()
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            // Nothing to rank without rules or overlaps; in that case no PriorityRouteId is
            // touched.
            if (Model == null || Model.Network == null || Model.Network.RoutePriorityRules == null || 
                Model.Overlaps == null || Model.Overlaps.Count == 0)
                return;

            // Reads the LRS again by object id and swaps in its network with the same NetworkId.
            // The rules and event tables used below come from that stored copy, not from the
            // object the caller set.
            LrsRepository lrsRepository = new LrsRepository(Model.LRS.FeatureWorkspace, Model.LRS.UserSchemaPrefix);
            Lrs lrs = lrsRepository.GetSingleByObjectId(Model.LRS.ObjectId);
            Model.Network = lrs.Networks.Find(net => net.NetworkId == Model.Network.NetworkId);

            // Serves only as a check that at least one section exists; the route ids actually
            // queried come from the keys of the measure-range dictionary.
            List<string> uniqueRouteIds = GetUniqueRouteIds();

            if (uniqueRouteIds == null || uniqueRouteIds.Count == 0)
                return;
            
            // Since an event can cover a small section of a route it is better to get fromMeasures as the first measure of the first section and
            // toMeasures as the last measure of the last section.
            Dictionary<string, FromToMeasures> minMaxMsPerRoute = GetMinMaxMsPerRoute();
            var maxFromToMeasures = minMaxMsPerRoute;

            List<Dictionary<string, List<PriorityAttribute>>> routesAttributesPerRoutePriorityRule = new List<Dictionary<string, List<PriorityAttribute>>>();

            foreach (RoutePriorityRule routePriorityRule in Model.Network.RoutePriorityRules)
            {
                if (routePriorityRule == null)
                {
                    // The null placeholder keeps this list index-aligned with
                    // Model.Network.RoutePriorityRules, since the loop below looks results up by
                    // the rule index i.
                    routesAttributesPerRoutePriorityRule.Add(null);
                    continue;
                }

                Dictionary<string, List<PriorityAttribute>> routesAttributes = QueryAttributes(routePriorityRule, maxFromToMeasures);
                routesAttributesPerRoutePriorityRule.Add(routesAttributes);
            }
            
            foreach (OverlappingRoutes overlap in Model.Overlaps)
            {
                // A single section needs no rule, so its route wins directly.
                if (overlap.OverlappingRouteSections != null && overlap.OverlappingRouteSections.Count == 1)
                {
                    overlap.PriorityRouteId = overlap.OverlappingRouteSections[0].RouteId;
                }
                else
                {
                    /* routeId = RouteIndex */
                    List<int> tieRouteIds = new List<int>();

                    for (int i = 0; i < Model.Network.RoutePriorityRules.Count; i++)
                    {
                        RoutePriorityRule routePriorityRule = Model.Network.RoutePriorityRules[i];

                        if (routePriorityRule == null)
                            continue;

                        object[] priorityAttributeValues = new object[overlap.OverlappingRouteSections.Count];

                        for (int j = 0; j < overlap.OverlappingRouteSections.Count; j++)
                        {
                            OverlappingSection overlappingSection = overlap.OverlappingRouteSections[j];
                            // Yields null when the route has no attribute for this rule, or when
                            // more than one attribute range touches the section.
                            object priorityAttribute = GetPriorityAttribute(routesAttributesPerRoutePriorityRule[i], overlappingSection);
                            priorityAttributeValues[j] = priorityAttribute;
                        }

                        // Example with rule "Highest" and values [3, 7, 7]: the result is -2 and
                        // tieRouteIds becomes {1, 2}, so the next rule only compares sections 1
                        // and 2. With values [3, 7, 5] the result is 1.
                        int priorityRouteIndex = ApplyRule(routePriorityRule, priorityAttributeValues, tieRouteIds);

                        if (priorityRouteIndex == -1)
                        {
                            // A -1 stops the rule chain and clears the priority. If every rule
                            // ends in a tie, the loop finishes without assigning PriorityRouteId
                            // on this overlap.
                            overlap.PriorityRouteId = null;
                            break;
                        }
                        else if (priorityRouteIndex == -2)
                        {
                            continue;
                        }
                        else
                        {
                            overlap.PriorityRouteId = overlap.OverlappingRouteSections[priorityRouteIndex].RouteId;
                            break;
                        }
                    }
                }
            }

            stopwatch.Stop();
            // ElapsedMilliseconds is divided by 1000d so the logged time is in fractional seconds.
            Logger.Trace("PrioritizeRoutesController. ApplyPriorityRules time: {0}sec", stopwatch.ElapsedMilliseconds / 1000d);
        }

        /// <summary>
        /// Returns route id to attribute list for one rule. A route with no usable attribute is
        /// simply absent, which GetPriorityAttribute treats as a null value.
        /// </summary>
        private Dictionary<string, List<PriorityAttribute>> QueryAttributes(RoutePriorityRule routePriorityRule, Dictionary<string, FromToMeasures> maxFromToMeasures)
        {
            Dictionary<string, List<PriorityAttribute>> routesAttributes = new Dictionary<string, List<PriorityAttribute>>();

            if (routePriorityRule.TableName == Model.Network.PersistedFeatureClassName)
            {
                // This index comes from the persisted feature class's field list and is then used
                // directly on each NetworkRoute's Values, so both must share the same field order.
                int ixField = GetNetworkFieldIndex(routePriorityRule.FieldName);

                if (ixField > -1)
                {
                    List<string> routeIds = new List<string>(maxFromToMeasures.Keys);

                    foreach (string routeId in routeIds)
                    {
                        List<object> priorityAttributes = GetNetworkAttribute(routeId, ixField);

                        if (priorityAttributes != null && priorityAttributes.Count > 0)
                        {
                            List<PriorityAttribute> prioirtyAttr = new List<PriorityAttribute>();

                            foreach (object priorityAttribute in priorityAttributes)
                            {
                                PriorityAttribute attr = new PriorityAttribute { FromValue = double.MinValue, ToValue = double.MaxValue, Value = priorityAttribute };
                                prioirtyAttr.Add(attr);
                            }

                            routesAttributes.Add(routeId, prioirtyAttr);
                        }
                    }
                }
            }
            else
            {
                EventTable eventTable = null;

                // The rule's table is matched against FeatureClassName. The event feature class,
                // by contrast, is requested with eventTable.Name.
                foreach (EventTable et in Model.Network.EventTables)
                {
                    if (et != null && routePriorityRule.TableName == et.FeatureClassName)
                    {
                        eventTable = et;
                        break;
                    }
                }

                if (eventTable == null)
                    return routesAttributes;

                IFeatureClass eventFC = DynamicFeatureClass.GetEventFeatureClass(Model.LRS, Model.Network, eventTable, eventTable.Name);

                if (eventFC == null)
                    return routesAttributes;

                
                    // Each route is queried only over the range it spans across all overlaps,
                    // which keeps the event query limited to the measures being ranked.
                    foreach (string routeId in new List<string>(maxFromToMeasures.Keys))
                    {
                        FromToMeasures fromToMeasures;

                        if (maxFromToMeasures.TryGetValue(routeId, out fromToMeasures) &&
                            fromToMeasures != null)
                        {
                            List<PriorityAttribute> priorityAttributes = GetEventAttribute(routeId, fromToMeasures, eventTable, eventFC, routePriorityRule.FieldName);

                            if (priorityAttributes != null && priorityAttributes.Count > 0)
                                routesAttributes.Add(routeId, priorityAttributes);
                        }
                    }
            }

            return routesAttributes;
        }

        /// <summary>
        /// Returns null if any of the four fields is missing from the event feature class, or if no
        /// events are found. The attribute index is later used on LineEvent.Values, so those values
        /// must follow this feature class's field order.
        /// </summary>
        private List<PriorityAttribute> GetEventAttribute(string routeId, FromToMeasures fromToMeasures, EventTable eventTable, IFeatureClass eventFC, string attributeFieldName)
        {
            int attributeFieldNameIndex = eventFC.Fields.FindField(attributeFieldName);
            int fromMeasureIndex = eventFC.Fields.FindField(eventTable.FromMeasureFieldName);
            int toMeasureIndex = eventFC.Fields.FindField(eventTable.ToMeasureFieldName);
            int routeFieldIndex = eventFC.Fields.FindField(eventTable.RouteIdFieldName);

            if (attributeFieldNameIndex == -1 || fromMeasureIndex == -1 || toMeasureIndex == -1 || routeFieldIndex == -1)
                return null;

            // TemporalViewDate.Value throws if the model has no view date, so one must be set
            // before events can be read.
            LineEventRepository lineEventRepository =
                        new LineEventRepository(eventFC as ITable, eventTable, Model.TemporalViewDate.Value, true);

            List<LineEvent> routeEvents = GetLineEvents(routeId, eventTable, lineEventRepository, fromToMeasures.FromMeasure, fromToMeasures.ToMeasure, Model.TemporalViewDate.Value);

            if (routeEvents == null || routeEvents.Count < 1)
                return null;

            List<PriorityAttribute> priorityAttributes = new List<PriorityAttribute>();

            foreach (LineEvent lrsEvent in routeEvents)
            {
                object attributeValue = lrsEvent.Values[attributeFieldNameIndex];
                double? fromM = lrsEvent.FromMeasure;
                double? toM = lrsEvent.ToMeasure;

                // Null and DBNull values are skipped, so such an event contributes no range and
                // leaves that stretch without an attribute.
                if (!attributeValue.IsNullOrDBNull())
                {
                    PriorityAttribute priorAttr = new PriorityAttribute
                    {
                        Value = attributeValue,
                        FromValue = fromM ?? fromToMeasures.FromMeasure,
                        ToValue = toM ?? fromToMeasures.ToMeasure
                    };

                    priorityAttributes.Add(priorAttr);
                }
            }

            return priorityAttributes;
        }

        /// <summary>
        /// Gets the <seealso cref="LineEvent"/>s of the given LRS Event on the route <paramref name="routeId"/> within the measure range <paramref name="oldFromMeasure"/>
        /// to <paramref name="oldToMeasure"/> that are still valid at <paramref name="operationTime"/>.
        /// </summary>
        private List<LineEvent> GetLineEvents(string routeId, EventTable lrsEvent, LineEventRepository lineEventRepository,
         double oldFromMeasure, double oldToMeasure, DateTime operationTime)
        {
            // Each guard returns null, which callers treat the same as finding no events.
            if (lrsEvent == null)
            {
                Logger.Error("EventTable is null. Cannot retrieve line events.");
                return null;
            }
            // Only events with no reference offset, or with line-event offsets, are read; any
            // other offset type returns null without logging.
            if (lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.None &&
                lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.LineEvent)
                return null;

            if (string.IsNullOrEmpty(routeId))
            {
                Logger.Error("RouteId is empty. Cannot retrieve line events.");
                return null;
            }
            if (lineEventRepository == null)
            {
                Logger.Error("LineEventRepository is null. Cannot retrieve line events.");
                return null;
            }

            // If a (query) value is NaN, treat it as an infinity.
            if (double.IsNaN(oldFromMeasure))
                oldFromMeasure = double.NegativeInfinity;
            // Example: a NaN to-measure becomes +infinity, so the query below drops its upper
            // bound and keeps only the from-measure test.
            if (double.IsNaN(oldToMeasure))
                oldToMeasure = double.PositiveInfinity;

            // Swap old F-M and old T-M if they are reversed.
            if (!double.IsNaN(oldToMeasure) && oldFromMeasure > oldToMeasure)
            {
                double temp = oldFromMeasure;
                oldFromMeasure = oldToMeasure;
                oldToMeasure = temp;
            }

            string filter = null;
            try
            {
                // Single quotes in the route id are doubled so it stays one SQL string literal.
                // Example for range 10..20: an event at 15..30 matches the first measure test and
                // one at 5..12 matches the second, while events at 25..30 and 5..8 match neither.
                // When both bounds are infinite, only the route-id test remains.
                filter = lrsEvent.RouteIdFieldName + "='" + routeId.Replace("'", "''") + "'";

                // The next three where clauses correspond to the interval relationships of 
                // ContainedBy, Equals, or Overlaps using the Allen model of temporal relationships
                // as implemented in Roads and Highways (where it is assumed that the two interval
                // are non-reversed).
                // The same test conditions can be used for the Contains relationship if we
                // reverse the order of intervals.
                if (oldFromMeasure.IsNaNOrInfinity())
                {
                    // Numbers are formatted with the invariant culture so the clause always uses
                    // '.' as the decimal separator, whatever the user's locale. Because SQL AND
                    // binds tighter than OR, the inner grouping of the last clause needs no extra
                    // parentheses.
                    if (!oldToMeasure.IsNaNOrInfinity())
                        filter += " AND " + lrsEvent.FromMeasureFieldName + "<=" + oldToMeasure.ToString(CultureInfo.InvariantCulture);
                }
                else if (oldToMeasure.IsNaNOrInfinity())
                    filter += " AND " + oldFromMeasure.ToString(CultureInfo.InvariantCulture) + "<=" + lrsEvent.ToMeasureFieldName;
                else
                    filter += " AND (" +
                              oldFromMeasure.ToString(CultureInfo.InvariantCulture) + "<=" + lrsEvent.FromMeasureFieldName + " AND " + lrsEvent.FromMeasureFieldName + "<=" + oldToMeasure.ToString(CultureInfo.InvariantCulture) +
                              " OR " +
                              lrsEvent.FromMeasureFieldName + "<=" + oldFromMeasure.ToString(CultureInfo.InvariantCulture) + " AND " + oldFromMeasure.ToString(CultureInfo.InvariantCulture) + "<=" + lrsEvent.ToMeasureFieldName +
                              ")";

                Logger.Trace("GetLineEvents.WhereClause = " + filter);
            }
            catch (Exception ex)
            {
                // The failure is logged and the query still runs with whatever was assigned to
                // filter.
                Logger.ErrorException("Error while creating a where clause: " + ex.Message, ex);
            }

            IQueryFilter lineQueryFilter = new QueryFilterClass();
            lineQueryFilter.WhereClause = filter;

            List<LineEvent> routeEvents = null;

            try
            {
                routeEvents = lineEventRepository.GetMultipleAsList(lineQueryFilter);
            }
            catch (Exception ex)
            {
                // On a query error routeEvents stays null, which the caller treats as no events.
                Logger.ErrorException("lineEventRepository.GetMultipleAsList(lineQueryFilter)->" + ex.Message, ex); 
            }
            
            // The query filter is a COM object and is released here once the query has run.
            lineQueryFilter.ReleaseComObject();

            if (routeEvents != null)
            {
                // Remove all current route events that are no longer applicable.
                for (int i = routeEvents.Count - 1; i >= 0; i--)
                {
                    LineEvent routeEvent = routeEvents[i];
                    // Drops events that ended before operationTime. Events without both measures,
                    // or with a NaN measure, are also removed, so every event returned has a
                    // numeric from-measure and to-measure.
                    if (routeEvent != null && routeEvent.ToDate.HasValue && routeEvent.ToDate.Value < operationTime)
                        routeEvents.RemoveAt(i);
                    else if (routeEvent.FromMeasure.HasValue && routeEvent.ToMeasure.HasValue &&
                        !double.IsNaN(routeEvent.FromMeasure.Value) && !double.IsNaN(routeEvent.ToMeasure.Value))
                        continue;
                    else
                        routeEvents.RemoveAt(i);
                }
            }
            return routeEvents;
        }

        private List<object> GetNetworkAttribute(string routeId, int ixField)
        {
            // The ComReleaser releases the managed query filter when the using block ends,
            // including on the early return.
            using (ComReleaser comReleaser = new ComReleaser())
            {
                IQueryFilter queryFilter = new QueryFilterClass();
                comReleaser.ManageLifetime(queryFilter);

                queryFilter.WhereClause = Model.Network.PersistedFeatureClassRouteIdFieldName + "='" + (routeId ?? string.Empty).Replace("'", "''") + "'";

                NetworkRouteRepository networkRouteRepo =
                    new NetworkRouteRepository(Model.LRS, Model.Network.NetworkId, true);

                // Applying the model's view date means only route records valid at that date are
                // returned.
                networkRouteRepo.TemporalViewDate = Model.TemporalViewDate;
                List<NetworkRoute> networkRoutes = networkRouteRepo.GetMultipleAsList(queryFilter);
                if (networkRoutes == null || networkRoutes.Count == 0)
                    return null;

                List<object> priorityAttributes = new List<object>();

                foreach (NetworkRoute networkRoute in networkRoutes)
                {
                    object attributeValue = networkRoute.Values[ixField];

                    // Each non-null value of the route's records becomes one entry. A route with
                    // several records can therefore give several values, which
                    // GetPriorityAttribute then treats as ambiguous.
                    if (!attributeValue.IsNullOrDBNull())
                        priorityAttributes.Add(attributeValue);
                }

                return priorityAttributes;
            }
        }

        /// <summary>
        /// Callers skip null rules, so routesAttributes here is always a real dictionary.
        /// </summary>
        private object GetPriorityAttribute(Dictionary<string, List<PriorityAttribute>> routesAttributes, OverlappingSection overlappingSection)
        {
            if (!routesAttributes.ContainsKey(overlappingSection.RouteId))
                return null;

            List<PriorityAttribute> attributes;

            if (!routesAttributes.TryGetValue(overlappingSection.RouteId, out attributes))
                return null;

            double fromM = overlappingSection.FromValue;
            double toM = overlappingSection.ToValue;

            // Section measures may run in either direction; ordering them lets the same overlap
            // test be used as in the event query.
            if (fromM > toM)
            {
                double temp = fromM;
                fromM = toM;
                toM = temp;
            }

            // Keeps attributes whose range starts inside the section, or that start at or before
            // it and reach its from-measure. Example: section 10..20 against events 5..15 and
            // 15..25 matches both.
            List<PriorityAttribute> priorityAttributes = attributes.FindAll(attr => (fromM <= attr.FromValue && attr.FromValue <= toM) || (attr.FromValue <= fromM && fromM <= attr.ToValue));

            // Only an unambiguous single match counts. Zero matches, or two as in the example
            // above, give null, which the rule functions treat as a missing value.
            if (priorityAttributes.Count != 1)
                return null;

            return priorityAttributes[0].Value;
        }

        /// <returns>Returns -1 if there is no rule that is applicable for all overlapping segments. Returns -2 if there are more than one segment 
        /// found by the rule. Returns an int that corresponds to the index of the priority route found by the 
        /// rule if there is more than one overlapping segment to which the rule is applicable. <paramref name="tieRouteIds"/> has the list of the same 
        /// indices.</returns>
        private int ApplyRule(RoutePriorityRule routePriorityRule, object[] priorityAttributeValues, List<int> tieRouteIds)
        {
            // Any order type other than Alphanumeric is compared numerically.
            if (routePriorityRule.OrderType == RoutePriorityOrderType.Alphanumeric)
                return ApplyRuleAlphanumeric(routePriorityRule, priorityAttributeValues, tieRouteIds);
            else
                return ApplyRuleNumeric(routePriorityRule, priorityAttributeValues, tieRouteIds);
        }

        private int ApplyRuleNumeric(RoutePriorityRule routePriorityRule, object[] priorityAttributeValues, List<int> tieRouteIds)
        {
            // When an earlier rule tied, only the tied indices are converted. Other slots keep the
            // array default 0 but are skipped again in ApplyRuleGeneric.
            bool useOnlyGivenRouteIndices = tieRouteIds.Count > 0;

            double[] values = new double[priorityAttributeValues.Length];

            for (int i = 0; i < priorityAttributeValues.Length; i++)
            {
                if (useOnlyGivenRouteIndices && !tieRouteIds.Contains(i))
                    continue;

                double tempDouble;

                // NaN marks a missing or non-numeric value. TryParse reads with the current
                // culture, the same culture ToString wrote with.
                if (priorityAttributeValues[i] == null)
                    tempDouble = double.NaN;
                else if (!double.TryParse(priorityAttributeValues[i].ToString(), out tempDouble))
                    tempDouble = double.NaN;

                values[i] = tempDouble;
            }

            return ApplyRuleGeneric<double>(routePriorityRule, values, tieRouteIds, double.NaN);
        }

        private int ApplyRuleAlphanumeric(RoutePriorityRule routePriorityRule, object[] priorityAttributeValues, List<int> tieRouteIds)
        {
            bool useOnlyGivenRouteIndices = tieRouteIds.Count > 0;

            string[] values = new string[priorityAttributeValues.Length];

            for (int i = 0; i < priorityAttributeValues.Length; i++)
            {
                // The empty string marks a missing value. An attribute whose text really is empty
                // is therefore treated as missing too.
                values[i] = "";

                if (useOnlyGivenRouteIndices && !tieRouteIds.Contains(i))
                    continue;

                if (priorityAttributeValues[i] == null)
                    values[i] = "";
                else
                    values[i] = priorityAttributeValues[i].ToString();
            }

            // string.CompareTo is culture-sensitive, so the order of alphanumeric values follows
            // the current culture.
            return ApplyRuleGeneric<string>(routePriorityRule, values, tieRouteIds, "");
        }

        /// <summary>
        /// First finds the highest value (or the lowest, for any other operator) among candidates
        /// that have a value, then collects every candidate equal to it. A single match returns its
        /// index. Two or more return -2 and replace tieRouteIds with the tied indices.
        /// </summary>
        private int ApplyRuleGeneric<T>(RoutePriorityRule routePriorityRule, T[] priorityAttributeValues, List<int> tieRouteIds, T nullValue)
            where T : IComparable, IEquatable<T>
        {
            bool useOnlyGivenRouteIndices = tieRouteIds.Count > 0;
            bool isRuleHighest = routePriorityRule.RelationalOperator == RoutePriorityRelationalOperator.Highest;

            bool compareInitialized = false;
            T compareValue = default(T);

            for (int i = 0; i < priorityAttributeValues.Length; i++)
            {
                // This works for the numeric case because double.Equals treats NaN as equal to
                // NaN, unlike the == operator.
                if (priorityAttributeValues[i].Equals(nullValue))
                    continue;

                if (useOnlyGivenRouteIndices && !tieRouteIds.Contains(i))
                    continue;

                if (!compareInitialized)
                {
                    compareValue = priorityAttributeValues[i];
                    compareInitialized = true;

                    continue;
                }

                // Missing values never reach here. In the second pass they cannot compare equal to
                // the chosen value either, since NaN.CompareTo a number and "".CompareTo non-empty
                // text are both non-zero.
                int compareValueToAttributeValue = compareValue.CompareTo(priorityAttributeValues[i]);

                if (isRuleHighest)
                {
                    if (compareValueToAttributeValue < 0)
                        compareValue = priorityAttributeValues[i];
                }
                else
                {
                    if (compareValueToAttributeValue > 0)
                        compareValue = priorityAttributeValues[i];
                }
            }
            int priorityRouteId = -1;
            List<int> compareIndices = new List<int>();

            // When no candidate has a value, every index 0..n-1 is listed, not only the earlier
            // tied ones. With two or more sections this becomes a tie over all of them; -1 results
            // only from zero or one section.
            if (!compareInitialized)
            {
                for (int i = 0; i < priorityAttributeValues.Length; i++)
                    compareIndices.Add(i);
            }
            else
            {
                for (int i = 0; i < priorityAttributeValues.Length; i++)
                {
                    if (useOnlyGivenRouteIndices && !tieRouteIds.Contains(i))
                        continue;

                    if (priorityAttributeValues[i].CompareTo(compareValue) == 0)
                    {
                        // This is overwritten by each match; it is the answer only when exactly
                        // one index matches.
                        priorityRouteId = i;
                        compareIndices.Add(i);
                    }
                }
            }

            if (compareIndices.Count > 1)
            {
                priorityRouteId = -2;
                tieRouteIds.Clear();
                tieRouteIds.AddRange(compareIndices);
            }

            return priorityRouteId;
        }

        /// <summary>
        /// Assumes every overlap has a non-null section list.
        /// </summary>
        private List<string> GetUniqueRouteIds()
        {
            HashSet<string> uniqueIds = new HashSet<string>();

            foreach (OverlappingRoutes overlappingRoute in Model.Overlaps)
            {
                foreach (OverlappingSection overlappingSections in overlappingRoute.OverlappingRouteSections)
                {
                    uniqueIds.Add(overlappingSections.RouteId);
                }
            }

            return uniqueIds.ToList();
        }

        /// <summary>
        /// Example: route A with sections 10..20 and 15..30 gives 10..30. Sections are not
        /// reordered here, and a reversed range such as 30..15 is later swapped in GetLineEvents.
        /// </summary>
        private Dictionary<string, FromToMeasures> GetMinMaxMsPerRoute()
        {
            Dictionary<string, FromToMeasures> minMaxMsPerRoute = new Dictionary<string, FromToMeasures>();

            foreach (OverlappingRoutes overlappingRoute in Model.Overlaps)
            {
                foreach (OverlappingSection overlappingSections in overlappingRoute.OverlappingRouteSections)
                {
                    if (minMaxMsPerRoute.ContainsKey(overlappingSections.RouteId))
                    {
                        FromToMeasures minMaxMsOfRoute = minMaxMsPerRoute[overlappingSections.RouteId];

                        if (minMaxMsOfRoute.FromMeasure > overlappingSections.FromValue)
                            minMaxMsOfRoute.FromMeasure = overlappingSections.FromValue;

                        if (minMaxMsOfRoute.ToMeasure < overlappingSections.ToValue)
                            minMaxMsOfRoute.ToMeasure = overlappingSections.ToValue;
                    }
                    else
                    {
                        FromToMeasures newMinMaxMsOfRoute = new FromToMeasures
                        {
                            FromMeasure = overlappingSections.FromValue,
                            ToMeasure = overlappingSections.ToValue
                        };

                        minMaxMsPerRoute.Add(overlappingSections.RouteId, newMinMaxMsOfRoute);
                    }
                }
            }

            return minMaxMsPerRoute;
        }

        /// <summary>
        /// Returns -1 when there is no LRS, when opening the feature class fails (the error is
        /// logged), or when the field does not exist. QueryAttributes then adds no attributes for
        /// the rule.
        /// </summary>
        private int GetNetworkFieldIndex(string fieldName)
        {
            IFeatureClass fc = null;

            if (Model.LRS != null)
            {
                try
                {
                    // The schema prefix is prepended because the persisted name is stored without
                    // it.
                    fc = Model.LRS.FeatureWorkspace.OpenFeatureClass(Model.LRS.UserSchemaPrefix + Model.Network.PersistedFeatureClassName);
                }
                catch (Exception ex)
                {
                    Logger.ErrorException(ex.Message, ex);
                }
            }

            if (fc == null)
                return -1;

            return fc.Fields.FindField(fieldName);
        }

        /// <summary>
        /// Returns the display field from HighwaysToolsExt's FeatureLayer if it is not null and valid.
        /// </summary>
        public static string GetNetworkDisplayField(IApplication application)
        {
            // Walks from the application's shared extension to its feature layer. The layer must
            // pass the Valid check and cast to IGeoFeatureLayer before DisplayField is read, and
            // each step goes through the helper extension methods.
            return application
                .GetHighwaysToolsSharedExt()
                .IfNotNull(ext => ext.FeatureLayer)
                .If(fl => fl.Valid)
                .IfNotNull(fl => fl as IGeoFeatureLayer)
                .IfNotNull(gfl => gfl.DisplayField);
        }

        #endregion
    }
}
