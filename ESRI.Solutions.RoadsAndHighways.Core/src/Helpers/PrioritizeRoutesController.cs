/*
 * Decides which route takes priority on each stretch where other routes overlap the model's route,
 * using the network's ordered route priority rules. GetOverlaps must run first, because it fills
 * Model.Overlaps, which ApplyPriorityRulesForEachSection reads. For each rule, the priority step
 * builds a lookup from route id to measure-ranged attribute values. Those values come either from
 * the network's persisted route feature class or from an LRS event table queried over each route's
 * overlapping extent. Every other section's value is then compared with the model route's value.
 * Rules are tried in order: a section decided by one rule is skipped by later rules, while a tie
 * or a missing value leaves it open for the next rule.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using LineEvent = ESRI.Solutions.AdvancedLRS.Core.LineEvent;

namespace ESRI.Solutions.RoadsAndHighways.Core.Helpers
{
    /// <summary>
    /// Keeps no state besides the model; queries read Model.LRS, Model.Network, Model.RouteId and
    /// Model.TemporalViewDate, and results are written back into the model's overlap objects.
    /// </summary>
    public sealed class PrioritizeRoutesController
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        private PrioritizeRoutesModel Model { get; set; }

        public PrioritizeRoutesController(PrioritizeRoutesModel model)
        {
            Model = model;
        }

        /// <summary>
        /// Returns null without touching Model.Overlaps when the model, its route id or its network
        /// is missing; otherwise it replaces Model.Overlaps with a fresh set of sections.
        /// </summary>
        public List<OverlappingRoutes> GetOverlaps()
        {
            if (Model == null || string.IsNullOrEmpty(Model.RouteId) || Model.Network == null)
                return null;

            Model.Overlaps = Model.GetOverlappingSections();
            return Model.Overlaps;
        }

        /// <summary>
        /// Sets OriginatingRouteId, PriorityRouteId or section PriorityId values on the objects in
        /// Model.Overlaps and returns nothing; it does nothing unless GetOverlaps has produced at
        /// least one overlap.
        /// </summary>
        public void ApplyPriorityRulesForEachSection()
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            if (Model == null || Model.Network == null || Model.Network.RoutePriorityRules == null ||
                Model.Overlaps == null || Model.Overlaps.Count == 0)
                return;

            // Reloads the LRS and swaps Model.Network for the freshly loaded network with the same
            // NetworkId, so the rules iterated below come from this load rather than from the
            // object checked above.
            Lrs refreshedLrs = new LrsRepository(Model.LRS.FeatureWorkspace, Model.LRS.UserSchemaPrefix).GetSingleByObjectId(Model.LRS.ObjectId);
            Model.Network = refreshedLrs.Networks.Find(net => net.NetworkId == Model.Network.NetworkId);

            // The distinct ids are only used here to stop early when the overlaps contain no
            // sections at all.
            List<string> uniqueRouteIds = GetUniqueRouteIds();
            if (uniqueRouteIds == null || uniqueRouteIds.Count == 0)
                return;

            // One measure extent per route, covering all its overlapping sections, bounds the
            // event queries done per rule.
            Dictionary<string, FromToMeasures> maxFromToMeasures = GetMinMaxMsPerRoute();
            List<Dictionary<string, List<PriorityAttribute>>> lisRouteIdFT = new List<Dictionary<string, List<PriorityAttribute>>>();

            // A null rule gets a null placeholder so that lisRouteIdFT[ruleIndex] stays aligned
            // with RoutePriorityRules[ruleIndex]; the comparison loop skips null rules before
            // indexing.
            foreach (RoutePriorityRule rpr in Model.Network.RoutePriorityRules)
            {
                if (rpr == null)
                {
                    lisRouteIdFT.Add(null);
                    continue;
                }
                // This holds one route-to-attributes dictionary per rule, in rule order, with null
                // for a null rule. The loop below reads it by ruleIndex.
                lisRouteIdFT.Add(QueryAttributes(rpr, maxFromToMeasures));
            }

            foreach (OverlappingRoutes overlappingRoute in Model.Overlaps)
            {
                // With a single section there is nothing to compare, so that section's route
                // becomes the priority route directly.
                overlappingRoute.OriginatingRouteId = Model.RouteId;
                if (overlappingRoute.OverlappingRouteSections != null && overlappingRoute.OverlappingRouteSections.Count == 1)
                {
                    // There is only one section of the overlapping route overlapping with the original route
                    overlappingRoute.PriorityRouteId = overlappingRoute.OverlappingRouteSections[0].RouteId;
                    continue;
                }

                // Both collections live for one overlap across all rules: tieRouteIds remembers
                // which value positions tied under an earlier rule, and decidedSections holds
                // sections already settled by a rule.
                List<int> tieRouteIds = new List<int>();
                HashSet<OverlappingSection> decidedSections = new HashSet<OverlappingSection>();
                for (int ruleIndex = 0; ruleIndex < Model.Network.RoutePriorityRules.Count; ruleIndex++)
                {
                    RoutePriorityRule rpr = Model.Network.RoutePriorityRules[ruleIndex];
                    if (rpr == null)
                        continue;

                    // The section belonging to the model's own route supplies the reference value
                    // at position 0 for every comparison.
                    OverlappingSection mainOverlappingSection = null;
                    foreach (OverlappingSection overlappingSection in overlappingRoute.OverlappingRouteSections)
                    {
                        if (overlappingSection.RouteId != Model.RouteId)
                            continue;

                        mainOverlappingSection = overlappingSection;
                        break;
                    }

                    // Position 0 holds the originating route's value and position 1 the other
                    // section's value, so ApplyRule's results 0 and 1 map to these two routes.
                    var priorityAttributeValues = new object[2];
                    priorityAttributeValues[0] = GetPriorityAttribute(lisRouteIdFT[ruleIndex],mainOverlappingSection);

                    foreach (OverlappingSection overlappingSection in overlappingRoute.OverlappingRouteSections)
                    {
                        // Sections of the model route itself always take its own route id as their
                        // priority.
                        if (overlappingSection.RouteId == mainOverlappingSection.RouteId)
                        {
                            overlappingSection.PriorityId = mainOverlappingSection.RouteId;
                            continue;
                        }

                        if (decidedSections.Contains(overlappingSection))
                            continue;

                        object priorityAttributeValue = GetPriorityAttribute(lisRouteIdFT[ruleIndex], overlappingSection);
                        priorityAttributeValues[1] = priorityAttributeValue;

                        // A result of -2 (tie) leaves PriorityId unchanged and the section
                        // undecided, so the next rule compares it again, limited to the tied
                        // positions stored in tieRouteIds.
                        int priorityResult = ApplyRule(rpr, priorityAttributeValues, tieRouteIds);
                        // A -1 clears PriorityId but does not mark the section decided, so a later
                        // rule can still assign it.
                        if (priorityResult == -1) //None obtains priority
                        {
                            overlappingSection.PriorityId = null;
                            continue;
                        }

                        if (priorityResult == 0) // First obtains priority
                            overlappingSection.PriorityId = Model.RouteId;
                        else if (priorityResult == 1) // Second obtains priority
                            overlappingSection.PriorityId = overlappingSection.RouteId;

                        if (priorityResult == 0 || priorityResult == 1)
                            decidedSections.Add(overlappingSection);
                    }
                }
            }

            // The early returns above skip this timing trace.
            stopwatch.Stop();
            Logger.Trace("PrioritizeRoutesController. ApplyPriorityRules time: {0}sec", (stopwatch.ElapsedMilliseconds / 1000.0).ToString());
        }

        /// <summary>
        /// Builds a route id to attribute list map for one rule, with entries only for routes that
        /// produced at least one non-null value; routes left out later read as having no value.
        /// </summary>
        private Dictionary<string, List<PriorityAttribute>> QueryAttributes(RoutePriorityRule routePriorityRule, Dictionary<string, FromToMeasures> maxFromToMeasures)
        {
            var priorityAttributes = new Dictionary<string, List<PriorityAttribute>>(); // Dictionary<RouteId, List<PriorityAttribute>

            // The rule reads the route feature class itself when its table name matches the
            // network's persisted class; otherwise it is looked up among the network's event
            // tables.
            if (routePriorityRule.TableName == Model.Network.PersistedFeatureClassName)
            {
                // The field position comes from the persisted feature class and is used directly
                // as an index into NetworkRoute.Values.
                int ixOfField = GetNetworkFieldIndex(routePriorityRule.FieldName);
                if (ixOfField > -1)
                {
                    foreach (string routeId in new List<string>(maxFromToMeasures.Keys))
                    {
                        List<object> values = GetNetworkAttribute(routeId, ixOfField);
                        if (values != null && values.Count > 0)
                        {
                            var lisPriorityAttribute = new List<PriorityAttribute>();
                            foreach (object value in values)
                            {
                                // Route-level values apply to the whole route, so the widest
                                // double range is used; GetPriorityAttribute returns a single such
                                // value without checking ranges.
                                var priorityAttribute = new PriorityAttribute
                                {
                                    FromValue = double.MinValue,
                                    ToValue = double.MaxValue,
                                    Value = value
                                }; 
                                // Ignore FromValue / ToValue because we want to get the value of the central line 
                                lisPriorityAttribute.Add(priorityAttribute);
                            }
                            priorityAttributes.Add(routeId, lisPriorityAttribute);
                        }
                    }
                }
            }
            else
            {
                // Event tables are matched by FeatureClassName, and the first match wins.
                EventTable eventTable = null;
                foreach (EventTable et in Model.Network.EventTables)
                {
                    if (et == null || routePriorityRule.TableName != et.FeatureClassName)
                        continue;

                    eventTable = et;
                    break;
                }

                if (eventTable == null)
                    return priorityAttributes;

                // A missing event feature class yields an empty map, so this rule gives every
                // section no value.
                var eventFC = DynamicFeatureClass.GetEventFeatureClass(Model.LRS, Model.Network, eventTable, eventTable.Name);
                if (eventFC == null)
                    return priorityAttributes;

                foreach (string routeId in new List<string>(maxFromToMeasures.Keys))
                {
                    FromToMeasures characteristics = null;
                    // Routes whose extent cannot be read are skipped and so have no entry for this
                    // rule.
                    if (!maxFromToMeasures.TryGetValue(routeId, out characteristics) || characteristics == null)
                        continue;

                    List<PriorityAttribute> priorityAttributes1 = GetEventAttribute(routeId, characteristics, eventTable, eventFC,
                                                             routePriorityRule.FieldName);
                    if (priorityAttributes1 != null && priorityAttributes1.Count > 0)
                    {
                        priorityAttributes.Add(routeId, priorityAttributes1);
                    }
                }
            }

            return priorityAttributes;
        }

        // It is only used when the rule attribute belongs to a LRS EventTable
        private List<PriorityAttribute> GetEventAttribute(string routeId, FromToMeasures fromToMeasures, EventTable eventTable, 
                                                          IFeatureClass eventFC, string attributeFieldName)
        {
            // Field positions are found on the event feature class and then used to index
            // LineEvent.Values; if any of the four fields is absent the route gets no attributes.
            int attributeFieldIndex = eventFC.Fields.FindField(attributeFieldName);
            int fromMeasureFieldIndex = eventFC.Fields.FindField(eventTable.FromMeasureFieldName);
            int toMeasureFieldIndex = eventFC.Fields.FindField(eventTable.ToMeasureFieldName);
            int routeIdFieldIndex = eventFC.Fields.FindField(eventTable.RouteIdFieldName);
            if (attributeFieldIndex == -1 || fromMeasureFieldIndex == -1 || toMeasureFieldIndex == -1 || routeIdFieldIndex == -1)
                return null;

            // TemporalViewDate must be set here; reading .Value on an empty nullable throws
            // InvalidOperationException.
            LineEventRepository lineEventRepository = new LineEventRepository((ITable) eventFC,eventTable,Model.TemporalViewDate.Value, true);
            List<LineEvent> events = GetLineEvents(routeId, eventTable, lineEventRepository, fromToMeasures.FromMeasure, fromToMeasures.ToMeasure,
                                                                   Model.TemporalViewDate.Value);
            if (events == null || events.Count < 1)
                return null;

            var eventAttributes = new List<PriorityAttribute>();
            foreach (LineEvent lineEvent in events)
            {
                object eventCalue = lineEvent.Values[attributeFieldIndex];
                double? fromM = lineEvent.FromMeasure;
                double? toM = lineEvent.ToMeasure;

                // Null and DBNull values are skipped, so events without a value do not take part
                // in the overlap lookup.
                if (eventCalue.IsNullOrDBNull())
                    continue;

                var priorityAttribute = new PriorityAttribute
                {
                    Value = eventCalue,
                    FromValue = fromM ?? fromToMeasures.FromMeasure,
                    ToValue = toM ?? fromToMeasures.ToMeasure
                };
                eventAttributes.Add(priorityAttribute);
            }

            return eventAttributes;
        }

        /// <summary>
        /// Returns the still-valid events of one route that touch the given measure range; it
        /// returns null for unsupported offset types, bad input or a failed query.
        /// </summary>
        private List<LineEvent> GetLineEvents(string routeId, EventTable lrsEvent, LineEventRepository lineEventRepository,
                                      double oldFromMeasure, double oldToMeasure, DateTime operationTime)
        {
            // Only handle measure based events so far
            if (lrsEvent == null)
            {
                Logger.Error("EventTable is null. Cannot retrieve line events.");

                return null;
            }

            // Only events referenced by event measures or reference measures are queried; any
            // other offset type returns null.
            if (lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.EventMeasures &&
                lrsEvent.ReferenceOffsetType != EventReferenceOffsetType.ReferenceMeasures)
            {
                return null;
            }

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

            //NOTE: in edge cases, where the measures are either NaN or Infinity there are special cases for running the query
            if (double.IsNaN(oldFromMeasure))
                oldFromMeasure = double.NegativeInfinity;

            if (double.IsNaN(oldToMeasure))
                oldToMeasure = double.PositiveInfinity;

            // Reversed bounds are swapped, so a range given as 20 to 10 is queried as 10 to 20.
            if (!double.IsNaN(oldToMeasure) && oldFromMeasure > oldToMeasure)
            {
                double temp = oldFromMeasure;
                oldFromMeasure = oldToMeasure;
                oldToMeasure = temp;
            }

            // Find all events that fall in the specified measure extent, we allow for overlapping
            // to ensure all events that are affected are included.
            string whereClauseStr = null;
            try
            {
                // Single quotes in the route id are doubled so the id stays a single SQL string
                // literal.
                whereClauseStr = string.Format("{0}='{1}'", lrsEvent.RouteIdFieldName, routeId.Replace("'", "''"));
                // With an open start, only events starting at or before the end bound are kept;
                // when both ends are open, only the route filter applies.
                if (oldFromMeasure.IsNaNOrInfinity())
                {
                    if (!oldToMeasure.IsNaNOrInfinity())
                        whereClauseStr += string.Format(CultureInfo.InvariantCulture, " AND {0}<={1}", lrsEvent.FromMeasureFieldName, oldToMeasure);
                }
                else if (oldToMeasure.IsNaNOrInfinity())
                {
                    // With an open end the clause reads, for a start of 12.5,
                    // "12.5<=ToMeasureField", which keeps events ending at or after 12.5.
                    whereClauseStr += string.Format(CultureInfo.InvariantCulture, " AND {0}<={1}", oldFromMeasure, lrsEvent.ToMeasureFieldName);
                }
                else
                {
                    // Keeps events that start inside the range, or start before it and reach its
                    // start; for 10 to 20, an event 15–30 matches the first part, 5–12 the second,
                    // and 25–30 neither.
                    whereClauseStr += string.Format(CultureInfo.InvariantCulture, " AND ({0}<={1} AND {1}<={2} OR {1}<={0} AND {0}<={3})",
                                                    oldFromMeasure, lrsEvent.FromMeasureFieldName, oldToMeasure, lrsEvent.ToMeasureFieldName);
                }

                Logger.Trace("GetLineEvents.WhereClause = " + whereClauseStr);
            }
            catch (Exception ex)
            {
                // If building the clause fails, the error is logged and the query still runs with
                // whatever clause text was built.
                Logger.ErrorException("Error while creating a where clause: " + ex.Message, ex);
            }

            var lineQueryFilter = new QueryFilterClass { WhereClause = whereClauseStr };

            List<LineEvent> lineEvents = null;
            try
            {
                lineEvents = lineEventRepository.GetMultipleAsList(lineQueryFilter);
            }
            catch (Exception ex)
            {
                Logger.ErrorException("lineEventRepository.GetMultipleAsList(lineQueryFilter)->" + ex.Message, ex);
            }

            // The COM query filter is released right after the query, whether or not the query
            // succeeded.
            lineQueryFilter.ReleaseComObject();
            if (lineEvents != null)
            {
                // Iterating backwards keeps RemoveAt from shifting entries that have not yet been
                // checked.
                for (int i = lineEvents.Count - 1; i >= 0; i--)
                {
                    LineEvent lineEvent = lineEvents[i];
                    // Events whose ToDate is before the operation time are dropped, as are null
                    // events and events with a missing or NaN from or to measure.
                    if ((lineEvent != null) && lineEvent.ToDate.HasValue &&
                        (lineEvent.ToDate.Value < operationTime))
                    {
                        // Remove all events that expired before our operation time
                        lineEvents.RemoveAt(i);
                    }
                    else if ((lineEvent == null) || (!lineEvent.FromMeasure.HasValue) || (!lineEvent.ToMeasure.HasValue) ||
                             (double.IsNaN(lineEvent.FromMeasure.Value)) || (double.IsNaN(lineEvent.ToMeasure.Value)))
                    {
                        lineEvents.RemoveAt(i);
                    }
                }
            }

            return lineEvents;
        }

        /// <summary>
        /// Collects the non-null values of one field over every network route row with the given id
        /// at the model's temporal view date; it returns null when no row matches and may return an
        /// empty list.
        /// </summary>
        private List<object> GetNetworkAttribute(string routeId, int ixField)
        {
            // The ComReleaser frees the query filter when the using block ends, including on the
            // early return.
            using (var releasable = new ComReleaser())
            {
                IQueryFilter routeIdQueryFilter = new QueryFilterClass();
                releasable.ManageLifetime(routeIdQueryFilter);

                routeIdQueryFilter.WhereClause = Model.Network.PersistedFeatureClassRouteIdFieldName + "='" + routeId.Replace("'", "''") + "'";
                var networkRouteRepo = new NetworkRouteRepository(Model.LRS, Model.Network.NetworkId, true);
                networkRouteRepo.TemporalViewDate = Model.TemporalViewDate;
                List<NetworkRoute> returnVal = networkRouteRepo.GetMultipleAsList(routeIdQueryFilter);

                if (returnVal == null || returnVal.Count == 0)
                    return null;

                var lisAttributes = new List<object>();
                foreach (NetworkRoute nr in returnVal)
                {
                    // ixField is a position in the persisted feature class, applied to the route's
                    // Values array.
                    object attribute = nr.Values[ixField];
                    if (attribute.IsNullOrDBNull())
                        continue;

                    lisAttributes.Add(attribute);
                }

                return lisAttributes;
            }
        }

        /// <summary>
        /// Returns the value that applies to a section's measure range, or null when the route has
        /// no entry or the value is ambiguous.
        /// </summary>
        private object GetPriorityAttribute(Dictionary<string, List<PriorityAttribute>> routesAttributes, OverlappingSection overlappingSection)
        {
            if (!routesAttributes.ContainsKey(overlappingSection.RouteId))
                return null;

            List<PriorityAttribute> attributes;
            if (!routesAttributes.TryGetValue(overlappingSection.RouteId, out attributes))
                return null;

            // Section bounds are normalised so that a section running from 20 to 10 is tested as
            // 10 to 20.
            double fromM = overlappingSection.FromValue;
            double toM = overlappingSection.ToValue;
            if (fromM > toM)
            {
                double temp = fromM;
                fromM = toM;
                toM = temp;
            }

            if (attributes.Count == 1) // There is only one attribute for the entire section and the values of FromValue and ToValue are double.MinValue and double.MaxValue
                return attributes[0].Value;

            // An attribute matches if it starts inside the section or the section starts inside
            // it; for section 10–20, attributes 0–15 and 15–30 both match, so the result is null,
            // while for 16–20 only 15–30 matches.
            List<PriorityAttribute> attributesThatOverlap = attributes.FindAll(attr => (fromM <= attr.FromValue && attr.FromValue <= toM) ||
                                                                                     (attr.FromValue <= fromM && fromM <= attr.ToValue));

            if (attributesThatOverlap.Count != 1) // None or all are in this range we cannot get a value
                return null;

            return attributesThatOverlap[0].Value;
        }

        /// <summary>
        /// The Alphanumeric order type compares values as strings; every other order type compares
        /// them as numbers.
        /// </summary>
        private int ApplyRule(RoutePriorityRule routePriorityRule, object[] priorityAttributeValues, List<int> tieRouteIds)
        {
            if (routePriorityRule.OrderType == RoutePriorityOrderType.Alphanumeric)
                return ApplyRuleAlphanumeric(routePriorityRule, priorityAttributeValues, tieRouteIds);

            return ApplyRuleNumeric(routePriorityRule, priorityAttributeValues, tieRouteIds);
        }

        /// <summary>
        /// Converts values to doubles: null or unparsable text becomes NaN and counts as no value.
        /// During a tie recalculation, positions outside tieRouteIds stay 0 and are ignored by
        /// ApplyRuleGeneric.
        /// </summary>
        private int ApplyRuleNumeric(RoutePriorityRule routePriorityRule, object[] priorityAttributeValues, List<int> tieRouteIds)
        {
            bool isRecalc = tieRouteIds.Count > 0;

            var priorityAttributeValuesT = new double[priorityAttributeValues.Length];
            for (int i = 0; i < priorityAttributeValues.Length; i++)
            {
                if (isRecalc && !tieRouteIds.Contains(i))
                    continue;
                else
                {
                    double value;
                    // double.TryParse uses the current culture, so the decimal separator accepted
                    // depends on the thread's culture settings.
                    if (priorityAttributeValues[i] == null)
                        value = double.NaN;
                    else if (!double.TryParse(priorityAttributeValues[i].ToString(), out value))
                        value = double.NaN;

                    priorityAttributeValuesT[i] = value;
                }
            }

            return ApplyRuleGeneric(routePriorityRule, priorityAttributeValuesT, tieRouteIds, double.NaN);
        }

        /// <summary>
        /// Values are compared as strings with null mapped to the empty string, which counts as no
        /// value; under string ordering "10" sorts before "9".
        /// </summary>
        private int ApplyRuleAlphanumeric(RoutePriorityRule routePriorityRule, object[] priorityAttributeValues, List<int> tieRouteIds)
        {
            bool isRecalc = tieRouteIds.Count > 0;

            var priorityAttributeValuesT = new string[priorityAttributeValues.Length];
            for (int i = 0; i < priorityAttributeValues.Length; i++)
            {
                priorityAttributeValuesT[i] = "";
                if (isRecalc && !tieRouteIds.Contains(i))
                    continue;
                else
                {
                    if (priorityAttributeValues[i] == null)
                        priorityAttributeValuesT[i] = "";
                    else
                        priorityAttributeValuesT[i] = priorityAttributeValues[i].ToString();
                }
            }

            return ApplyRuleGeneric(routePriorityRule, priorityAttributeValuesT, tieRouteIds, "");
        }

        // Returns the index of the attribute value that obtains priority:
        // -1: None obtains priority
        //  0: The first one obtains priority
        //  1: The second one obtains priority
        // -2: There is a tie; tieRouteIds holds the indexes of the tied values
        private int ApplyRuleGeneric<T>(RoutePriorityRule routePriorityRule, T[] priorityAttributeValues, List<int> tieRouteIds, T nullValue)
                                 where T : IComparable, IEquatable<T>
        {
            // A non-empty tieRouteIds marks a recalculation in which only the tied positions
            // compete.
            bool isRecalc = tieRouteIds.Count > 0;
            bool isMinOperator = (routePriorityRule.RelationalOperator == RoutePriorityRelationalOperator.Minimum);

            bool hasValue = false;
            T computedValue = default(T);
            for (int i = 0; i < priorityAttributeValues.Length; i++)
            {
                // For doubles, NaN.Equals(NaN) is true, so NaN entries are skipped just as empty
                // strings are.
                if (priorityAttributeValues[i].Equals(nullValue))
                    continue;

                if (isRecalc && !tieRouteIds.Contains(i))
                    continue;

                if (hasValue)
                {
                    // The first value seeds computedValue; later values replace it only when they
                    // are strictly smaller (Minimum) or strictly larger (any other operator). With
                    // Minimum and values [3, 5], 3 is kept and position 0 wins.
                    int comparison = computedValue.CompareTo(priorityAttributeValues[i]);
                    if (isMinOperator)
                    {
                        if (comparison > 0)
                            computedValue = priorityAttributeValues[i];
                    }
                    else if (comparison < 0)
                        computedValue = priorityAttributeValues[i];
                }
                else
                {
                    computedValue = priorityAttributeValues[i];
                    hasValue = true;
                }
            }

            int priorityResult = -1;
            var lisRouteIdsWhereValueIsFound = new List<int>();
            // When no position has a value, every position is listed, so two missing values
            // produce a tie (-2) rather than -1.
            if (!hasValue) // None or all elements have null values
            {
                for (int i = 0; i < priorityAttributeValues.Length; i++)
                {
                    lisRouteIdsWhereValueIsFound.Add(i);
                }
            }
            else
            {
                for (int i = 0; i < priorityAttributeValues.Length; i++)
                {
                    if (isRecalc && !tieRouteIds.Contains(i))
                        continue;

                    // Every position equal to the best value is collected; priorityResult ends at
                    // the last match, and it is kept only when exactly one position matches.
                    // Values [4, 4] give a tie.
                    if (priorityAttributeValues[i].CompareTo(computedValue) == 0)
                    {
                        priorityResult = i;
                        lisRouteIdsWhereValueIsFound.Add(i); // Id, Index of the original routes, that match the min/max  value
                    }
                }
            }

            // On a tie the indexes replace tieRouteIds, which the caller keeps passing to the
            // following rules.
            if (lisRouteIdsWhereValueIsFound.Count > 1) // There is a tie with the same minimum value
            {
                priorityResult = -2;
                tieRouteIds.Clear();
                tieRouteIds.AddRange(lisRouteIdsWhereValueIsFound);
            }

            return priorityResult;
        }

        private List<string> GetUniqueRouteIds()
        {
            // Collects each route id that appears in any section of any overlap, dropping
            // duplicates.
            var uniqueRouteIds = new HashSet<string>();
            foreach (OverlappingRoutes overlappingRoutes in Model.Overlaps)
            {
                foreach (OverlappingSection overlappingSection in overlappingRoutes.OverlappingRouteSections)
                {
                    uniqueRouteIds.Add(overlappingSection.RouteId);
                }
            }

            return uniqueRouteIds.ToList();
        }

        /// <summary>
        /// Gets the minimum from measure and the maximum to measure of the overlapping sections for each route id.
        /// </summary>
        private Dictionary<string, FromToMeasures> GetMinMaxMsPerRoute()
        {
            var routeIdFromToMeasures = new Dictionary<string, FromToMeasures>(); // Dictionary<RouteId, min_max_FromToM>

            foreach (OverlappingRoutes overlappingRoutes in Model.Overlaps)
            {
                foreach (OverlappingSection overlappingSection in overlappingRoutes.OverlappingRouteSections)
                {
                    // Extends the stored extent to cover each further section; route A with
                    // sections 10–20 and 5–12 ends with 5 to 20.
                    if (routeIdFromToMeasures.ContainsKey(overlappingSection.RouteId))
                    {
                        // FromToMeasures is a class, so updating minmaxPoint changes the entry
                        // stored in the dictionary.
                        FromToMeasures minmaxPoint = routeIdFromToMeasures[overlappingSection.RouteId];
                        if (minmaxPoint.FromMeasure > overlappingSection.FromValue)
                            minmaxPoint.FromMeasure = overlappingSection.FromValue;

                        if (minmaxPoint.ToMeasure < overlappingSection.ToValue)
                            minmaxPoint.ToMeasure = overlappingSection.ToValue;
                    }
                    else
                    {
                        var minmaxPoint = new FromToMeasures
                        {
                            FromMeasure = overlappingSection.FromValue,
                            ToMeasure = overlappingSection.ToValue
                        };

                        routeIdFromToMeasures.Add(overlappingSection.RouteId, minmaxPoint);
                    }
                }
            }

            return routeIdFromToMeasures;
        }

        /// <summary>
        /// Opens the persisted route feature class, including the user schema prefix, on each call;
        /// an open failure is logged and, like a missing field, gives -1.
        /// </summary>
        private int GetNetworkFieldIndex(string fieldName)
        {
            IFeatureClass fc = null;
            if (Model.LRS != null)
            {
                try
                {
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
        /// A mutable measure extent per route; the infinite defaults describe an empty extent that
        /// any real measure narrows.
        /// </summary>
        private class FromToMeasures
        {
            public double FromMeasure = double.PositiveInfinity;

            public double ToMeasure = double.NegativeInfinity;
        }
        
        /// <summary>
        /// One attribute value together with the measure range it applies to; route-level values
        /// use the full double range.
        /// </summary>
        private class PriorityAttribute
        {
            public double FromValue;
            public double ToValue;
            public object Value;
        }
    }
}
