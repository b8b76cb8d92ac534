/*
 * Writes concurrency records, each pairing a dominant route with a subordinate route on a shared
 * section, into an insert cursor built from dominance rows. When `_exportMode` is not All,
 * `ExportConcurrenciesHelper` runs once per network feature. It matches that route against
 * `_dominanceRowCache` by route id and section id, and clips the output dates to the feature's own
 * dates. In All mode, `ExportAllConcurrenciesHelper` streams the whole `_dominanceTable` sorted so
 * that each section's dominant row comes before its subordinates. Each method returns at once
 * unless the mode is its own, so only one of them writes for a given mode. Both refill one shared
 * row buffer, round measures when `precision` has a value, and add their run time to
 * `_concurrenciesElapsed`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.LogUtil;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.Transportation.DataValidation.Core;
using ESRI.Solutions.Transportation.DataValidation.Core.Utils;

namespace ESRI.Solutions.Transportation.DataValidation.UI.Controllers
{
    public partial class RouteExporterController
    {
        /// <summary>
        /// Emits the concurrencies that involve one source feature's route. It first covers the
        /// pairs where that route is dominant, then the pairs where it is subordinate. It always
        /// returns true, and failures from the geodatabase calls propagate as exceptions.
        /// </summary>
        private bool ExportConcurrenciesHelper(ICursor concurrencyInsertCursor, IRowBuffer concurrencyRowBuffer, IFeature srcFeature, Network network, short? precision, List<string> allRouteIds)
        {
            // The All-mode export is handled by `ExportAllConcurrenciesHelper`, so this
            // per-feature path does nothing in that mode.
            if (_exportMode == ExportMode.All)
                return true;

            DateTime now = DateTime.Now;
            object routeIdValue = srcFeature.get_Value(_networkRouteIdIndex);
            // Features with no route id, or with a missing or empty shape, produce no rows. They
            // return before the timer is added, so their time is not counted.
            if (((routeIdValue == DBNull.Value) || (routeIdValue == null)) || ((srcFeature.Shape == null) || (srcFeature.Shape.IsEmpty)))
                return true;
            string routeId = routeIdValue.ToString();
            DateTime? startDate = srcFeature.get_Value(_networkFromDateIndex).ToNullableDateTime();
            DateTime? endDate = srcFeature.get_Value(_networkToDateIndex).ToNullableDateTime();

            // Selects the cached rows where this route is the dominant one. The route id match
            // uses `string.Equals`, which is case-sensitive and ordinal. `ToList` takes a snapshot
            // of the matches before the loops run.
            foreach (var dominantRow in _dominanceRowCache.Where(x =>
                                                                 x.get_Value(_dominanceDominantFlagIndex).ToNullableInt() == 1 &&
                                                                 x.get_Value(_dominanceRouteIdIndex).ToNullableString().Equals(routeId)).ToList())
            {
                double? dominantFromMeasure = dominantRow.get_Value(_dominanceFromMeasureIndex).ToNullableDouble();
                double? dominantToMeasure = dominantRow.get_Value(_dominanceToMeasureIndex).ToNullableDouble();
                DateTime? dominantFromDate = dominantRow.get_Value(_dominanceFromDateIndex).ToNullableDateTime();
                DateTime? dominantToDate = dominantRow.get_Value(_dominanceToDateIndex).ToNullableDateTime();
                // Pairs the dominant row with every subordinate row (flag 0) that has the same
                // section id, whatever its route. For example, if dominant R1 shares section S
                // with subordinates R2 and R3, two rows are inserted: R1/R2 and R1/R3.
                foreach (var subordinateRow in _dominanceRowCache.Where(x =>
                                                                        x.get_Value(_dominanceDominantFlagIndex).ToNullableInt() == 0 &&
                                                                        ExtensionMethods.ToNullableGuid(x.get_Value(_dominanceSectionIdIndex)) ==
                                                                        ExtensionMethods.ToNullableGuid(dominantRow.get_Value(_dominanceSectionIdIndex).ToNullableGuid())).ToList())
                {
                    double? subordinateFromMeasure = subordinateRow.get_Value(_dominanceFromMeasureIndex).ToNullableDouble();
                    double? subordinateToMeasure = subordinateRow.get_Value(_dominanceToMeasureIndex).ToNullableDouble();
                    DateTime? subordinateFromDate = subordinateRow.get_Value(_dominanceFromDateIndex).ToNullableDateTime();
                    DateTime? subordinateToDate = subordinateRow.get_Value(_dominanceToDateIndex).ToNullableDateTime();

                    // Every concurrency field is set before each insert, so no value carries over
                    // from the previous pair held in the shared buffer.
                    concurrencyRowBuffer.set_Value(_concurDominantRouteIdIndex, routeId);
                    // With `precision` 3, a measure of 12.34567 is written as 12.346. When
                    // `precision` is null, the raw double is written. A null measure is written as
                    // `DBNull`.
                    if (dominantFromMeasure != null)
                        concurrencyRowBuffer.set_Value(_concurDominantStartMeasureIndex, precision != null ? Math.Round(dominantFromMeasure.Value, (int)precision) : dominantFromMeasure.Value);
                    else
                        concurrencyRowBuffer.set_Value(_concurDominantStartMeasureIndex, DBNull.Value);
                    if (dominantToMeasure != null)
                        concurrencyRowBuffer.set_Value(_concurDominantEndMeasureIndex, precision != null ? Math.Round(dominantToMeasure.Value, (int)precision) : dominantToMeasure.Value);
                    else
                        concurrencyRowBuffer.set_Value(_concurDominantEndMeasureIndex, DBNull.Value);

                    concurrencyRowBuffer.set_Value(_concurSubordinateRouteIdIndex, subordinateRow.get_Value(_dominanceRouteIdIndex));
                    if (subordinateFromMeasure != null)
                        concurrencyRowBuffer.set_Value(_concurSubordinateStartMeasureIndex, precision != null ? Math.Round(subordinateFromMeasure.Value, (int)precision) : subordinateFromMeasure.Value);
                    else
                        concurrencyRowBuffer.set_Value(_concurSubordinateStartMeasureIndex, DBNull.Value);
                    if (subordinateToMeasure != null)
                        concurrencyRowBuffer.set_Value(_concurSubordinateEndMeasureIndex, precision != null ? Math.Round(subordinateToMeasure.Value, (int)precision) : subordinateToMeasure.Value);
                    else
                        concurrencyRowBuffer.set_Value(_concurSubordinateEndMeasureIndex, DBNull.Value);
                    // The start date is the feature's from date unless `CompareFromDates` returns
                    // -1, in which case the subordinate row's from date is used. How nulls order
                    // is decided by that helper.
                    if (GenericUtils.CompareFromDates(startDate, subordinateFromDate) != -1)
                        concurrencyRowBuffer.set_Value(_concurStartDateIndex, srcFeature.get_Value(_networkFromDateIndex));
                    else
                        concurrencyRowBuffer.set_Value(_concurStartDateIndex, subordinateRow.get_Value(_dominanceFromDateIndex));

                    // The end date is the feature's to date only when `CompareToDates` returns -1;
                    // otherwise the subordinate row's to date is used.
                    if (GenericUtils.CompareToDates(endDate, subordinateToDate) == -1)
                        concurrencyRowBuffer.set_Value(_concurEndDateIndex, srcFeature.get_Value(_networkToDateIndex));
                    else
                        concurrencyRowBuffer.set_Value(_concurEndDateIndex, subordinateRow.get_Value(_dominanceToDateIndex));

                    // Inserts a row built from the buffer's current values, after which the buffer
                    // is refilled for the next pair.
                    concurrencyInsertCursor.InsertRow(concurrencyRowBuffer);
                }
            }

            if (_exportMode != ExportMode.All)
            {
                // Second pass: this route appears as the subordinate, and the dominant rows are
                // found through a shared section id.
                foreach (IRow subordinateRow in _dominanceRowCache.Where(x =>
                                                                         x.get_Value(_dominanceDominantFlagIndex).ToNullableInt() == 0 &&
                                                                         x.get_Value(_dominanceRouteIdIndex).ToNullableString().Equals(routeId)).ToList())
                {
                    double? subordinateFromMeasure = subordinateRow.get_Value(_dominanceFromMeasureIndex).ToNullableDouble();
                    double? subordinateToMeasure = subordinateRow.get_Value(_dominanceToMeasureIndex).ToNullableDouble();
                    DateTime? subordinateFromDate = subordinateRow.get_Value(_dominanceFromDateIndex).ToNullableDateTime();
                    DateTime? subordinateToDate = subordinateRow.get_Value(_dominanceToDateIndex).ToNullableDateTime();

                    foreach (IRow dominantRow in _dominanceRowCache.Where(x =>
                                                                          x.get_Value(_dominanceDominantFlagIndex).ToNullableInt() == 1 &&
                                                                          x.get_Value(_dominanceSectionIdIndex).ToNullableGuid() ==
                                                                          subordinateRow.get_Value(_dominanceSectionIdIndex).ToNullableGuid()).ToList())
                    {
                        // Skips dominant routes listed in `allRouteIds`. When such a route is
                        // itself passed to this method, its first pass emits the same pair, so
                        // writing it here as well would duplicate it.
                        if (allRouteIds.Contains(dominantRow.get_Value(_dominanceRouteIdIndex).ToNullableString()))
                            continue;

                        double? dominantFromMeasure = dominantRow.get_Value(_dominanceFromMeasureIndex).ToNullableDouble();
                        double? dominantToMeasure = dominantRow.get_Value(_dominanceToMeasureIndex).ToNullableDouble();

                        concurrencyRowBuffer.set_Value(_concurDominantRouteIdIndex, dominantRow.get_Value(_dominanceRouteIdIndex));
                        if (dominantFromMeasure != null)
                            concurrencyRowBuffer.set_Value(_concurDominantStartMeasureIndex, precision != null ? Math.Round(dominantFromMeasure.Value, (int)precision) : dominantFromMeasure.Value);
                        else
                            concurrencyRowBuffer.set_Value(_concurDominantStartMeasureIndex, DBNull.Value);
                        if (dominantToMeasure != null)
                            concurrencyRowBuffer.set_Value(_concurDominantEndMeasureIndex, precision != null ? Math.Round(dominantToMeasure.Value, (int)precision) : dominantToMeasure.Value);
                        else
                            concurrencyRowBuffer.set_Value(_concurDominantEndMeasureIndex, DBNull.Value);

                        // Here the feature's route is the subordinate side, so its id fills the
                        // subordinate column and the dominant id comes from the cached row.
                        concurrencyRowBuffer.set_Value(_concurSubordinateRouteIdIndex, routeId);
                        if (subordinateFromMeasure != null)
                            concurrencyRowBuffer.set_Value(_concurSubordinateStartMeasureIndex, precision != null ? Math.Round(subordinateFromMeasure.Value, (int)precision) : subordinateFromMeasure.Value);
                        else
                            concurrencyRowBuffer.set_Value(_concurSubordinateStartMeasureIndex, DBNull.Value);
                        if (subordinateToMeasure != null)
                            concurrencyRowBuffer.set_Value(_concurSubordinateEndMeasureIndex, precision != null ? Math.Round(subordinateToMeasure.Value, (int)precision) : subordinateToMeasure.Value);
                        else
                            concurrencyRowBuffer.set_Value(_concurSubordinateEndMeasureIndex, DBNull.Value);
                        // Clips the dates with the same rules as the first pass. `srcFeature` is
                        // now the subordinate route, so the subordinate's dates are compared with
                        // the route's own dates.
                        if (GenericUtils.CompareFromDates(startDate, subordinateFromDate) != -1)
                            concurrencyRowBuffer.set_Value(_concurStartDateIndex, srcFeature.get_Value(_networkFromDateIndex));
                        else
                            concurrencyRowBuffer.set_Value(_concurStartDateIndex, subordinateRow.get_Value(_dominanceFromDateIndex));

                        if (GenericUtils.CompareToDates(endDate, subordinateToDate) == -1)
                            concurrencyRowBuffer.set_Value(_concurEndDateIndex, srcFeature.get_Value(_networkToDateIndex));
                        else
                            concurrencyRowBuffer.set_Value(_concurEndDateIndex, subordinateRow.get_Value(_dominanceToDateIndex));

                        concurrencyInsertCursor.InsertRow(concurrencyRowBuffer);
                    }
                }
            }

            // Accumulates only the time of features that reached this point.
            _concurrenciesElapsed += (DateTime.Now - now);
            return true;
        }

        /// <summary>
        /// Emits every concurrency in `_dominanceTable` in a single sorted scan, without using the
        /// per-route cache. It always returns true.
        /// </summary>
        private bool ExportAllConcurrenciesHelper(ICursor concurrencyInsertCursor, IRowBuffer concurrencyRowBuffer,short? precision)
        {
            if (_exportMode != ExportMode.All)
                return true;

            DateTime now = DateTime.Now;

            // The `ComReleaser` releases the query filter and the search cursor when the block
            // ends, including when an exception is thrown.
            using (ComReleaser comReleaser = new ComReleaser())
            {
                IQueryFilter queryFilter = new QueryFilterClass();
                comReleaser.ManageLifetime(queryFilter);
                // Sorting by section, then by dominant flag descending, places each section's
                // dominant row (flag 1) before its subordinate rows (flag 0). The scan below
                // relies on that order.
                queryFilter.AddOrderByClause(_dominanceTable, "SectionID,DominantFlag DESC");
                // A recycling cursor reuses one row object on every `NextRow` call. The dominant
                // values are therefore copied into locals instead of the row being kept.
                ICursor cursor = _dominanceTable.Search(queryFilter, true);
                comReleaser.ManageLifetime(cursor);
                // Holds the section id and the values of the most recent dominant row. Subordinate
                // rows that follow in the same section are paired with these.
                Guid? currentDominantSectionId = new Nullable<Guid>(Guid.Empty);
                string dominantRouteId = string.Empty;
                double? dominantFromMeasure = null;
                double? dominantToMeasure = null;
                IRow row;
                while ((row = cursor.NextRow()) != null)
                {
                    Guid? currentSectionId = row.get_Value(_dominanceSectionIdIndex).ToNullableGuid();
                    // A row in the section of the last dominant row is written as its subordinate.
                    // For example, with sorted rows S1 dominant R1, S1 R2, S1 R3, S2 R4 (flag 0),
                    // the scan inserts R1/R2 and R1/R3 and writes nothing for S2.
                    if (currentSectionId.Equals(currentDominantSectionId))
                    {
                        double? subordinateFromMeasure = row.get_Value(_dominanceFromMeasureIndex).ToNullableDouble();
                        double? subordinateToMeasure = row.get_Value(_dominanceToMeasureIndex).ToNullableDouble();

                        concurrencyRowBuffer.set_Value(_concurDominantRouteIdIndex, dominantRouteId);
                        if (dominantFromMeasure != null)
                            concurrencyRowBuffer.set_Value(_concurDominantStartMeasureIndex, precision != null ? Math.Round(dominantFromMeasure.Value, (int)precision) : dominantFromMeasure.Value);
                        else
                            concurrencyRowBuffer.set_Value(_concurDominantStartMeasureIndex, DBNull.Value);
                        if (dominantToMeasure != null)
                            concurrencyRowBuffer.set_Value(_concurDominantEndMeasureIndex, precision != null ? Math.Round(dominantToMeasure.Value, (int)precision) : dominantToMeasure.Value);
                        else
                            concurrencyRowBuffer.set_Value(_concurDominantEndMeasureIndex, DBNull.Value);

                        concurrencyRowBuffer.set_Value(_concurSubordinateRouteIdIndex, row.get_Value(_dominanceRouteIdIndex));
                        if (subordinateFromMeasure != null)
                            concurrencyRowBuffer.set_Value(_concurSubordinateStartMeasureIndex, precision != null ? Math.Round(subordinateFromMeasure.Value, (int)precision) : subordinateFromMeasure.Value);
                        else
                            concurrencyRowBuffer.set_Value(_concurSubordinateStartMeasureIndex, DBNull.Value);
                        if (subordinateToMeasure != null)
                            concurrencyRowBuffer.set_Value(_concurSubordinateEndMeasureIndex, precision != null ? Math.Round(subordinateToMeasure.Value, (int)precision) : subordinateToMeasure.Value);
                        else
                            concurrencyRowBuffer.set_Value(_concurSubordinateEndMeasureIndex, DBNull.Value);

                        // The subordinate row's dates are copied as they are, with no clipping
                        // against a route's dates as in the per-feature path.
                        concurrencyRowBuffer.set_Value(_concurStartDateIndex, row.get_Value(_dominanceFromDateIndex));
                        concurrencyRowBuffer.set_Value(_concurEndDateIndex, row.get_Value(_dominanceToDateIndex));

                        concurrencyInsertCursor.InsertRow(concurrencyRowBuffer);
                    }
                    else
                    {
                        // A row that starts a new section becomes the current dominant only if its
                        // flag is 1.
                        if (row.get_Value(_dominanceDominantFlagIndex).ToNullableInt() == 1)
                        {
                            currentDominantSectionId = currentSectionId;
                            dominantRouteId = row.get_Value(_dominanceRouteIdIndex).ToNullableString();
                            dominantFromMeasure = row.get_Value(_dominanceFromMeasureIndex).ToNullableDouble();
                            dominantToMeasure = row.get_Value(_dominanceToMeasureIndex).ToNullableDouble();
                        }
                        else
                        {
                            // A section whose first row is not dominant clears the tracked section
                            // back to its starting value, so that section's later rows are not
                            // paired with the previous section's dominant row.
                            currentDominantSectionId = new Nullable<Guid>(Guid.Empty);
                        }
                    }
                }
            }

            // Adds the whole scan's duration to the same counter as the per-feature path.
            _concurrenciesElapsed += (DateTime.Now - now);
            return true;
        }
    }
}
