/*
 * Maps rows of the LRS centerline sequence table to CenterlineSequence objects and back, and
 * builds the where clauses used to select them by roadway or by route. The constructor copies the
 * column names from the Lrs field-name settings into FieldInfo holders. FindFieldsIndices later
 * resolves those names to indices in the table's fields, and the read, write, sub-field and
 * temporal-filter overrides all work from those resolved holders. Each selection method builds a
 * query filter whose lifetime a ComReleaser manages, then passes it to the inherited
 * SelectAllAsList with the caller's temporal flag, callback and minimum processing time.
 */
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using NLog;
using System;
using System.Collections.Generic;

namespace ESRI.Solutions.AdvancedLRS.Core.DAL
{
    internal class CenterlineSequenceData : BaseGdbDataObject<CenterlineSequence>
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private readonly Lrs _lrs;
        /// <summary>
        /// Each holder gets its Name in the constructor and its Index in FindFieldsIndices; an
        /// Index of -1 marks a column the table lacks, which GetSubFields and AddDateTimeFilter
        /// both rely on.
        /// </summary>
        private readonly FieldInfo _fieldObjectId = new FieldInfo();
        private readonly FieldInfo _fieldRoadwayId = new FieldInfo();
        private readonly FieldInfo _fieldRouteId = new FieldInfo();
        private readonly FieldInfo _fieldFromDate = new FieldInfo();
        private readonly FieldInfo _fieldToDate = new FieldInfo();
        private readonly FieldInfo _fieldNetworkId = new FieldInfo();

        private CenterlineSequenceData()
        {
        }

        /// <summary>
        /// The field is assigned before the null test, but the throw still means any instance built
        /// here has a non-null Lrs; only the private parameterless constructor leaves it null,
        /// which the selection methods check for again.
        /// </summary>
        internal CenterlineSequenceData(Lrs lrs)
        {
            _lrs = lrs;
            if (_lrs == null)
            {
                throw new ArgumentNullException("lrs");
            }
            _fieldObjectId.Name = _lrs.FieldNames.CenterlineSequence.ObjectId;
            _fieldRoadwayId.Name = _lrs.FieldNames.CenterlineSequence.RoadwayId;
            _fieldRouteId.Name = _lrs.FieldNames.CenterlineSequence.RouteId;
            _fieldFromDate.Name = _lrs.FieldNames.CenterlineSequence.FromDate;
            _fieldToDate.Name = _lrs.FieldNames.CenterlineSequence.ToDate;
            _fieldNetworkId.Name = _lrs.FieldNames.CenterlineSequence.NetworkId;
        }

        /// <summary>
        /// Guid.Empty is rejected with ArgumentNullException, and a missing Lrs or centerline
        /// sequence table is reported as a configuration error before any query is built.
        /// </summary>
        internal List<CenterlineSequence> SelectAllByRoadwayId(Guid roadwayId, bool applyTemporalViewDate, Action callback, int minimumProcessingTime)
        {
            IQueryFilter queryFilter;

            if (roadwayId == Guid.Empty)
            {
                throw new ArgumentNullException("roadwayId");
            }
            if (_lrs == null)
            {
                throw new Exceptions.LrsConfigurationException(Properties.Resources.LrsIsNotSet);
            }
            if (_lrs.CenterlineSequenceTable == null)
            {
                throw new Exceptions.LrsConfigurationException(string.Format(Properties.Resources.LrsIsNotSetUpProperly_CannotAccessTable, Properties.Resources.CenterlineSequence));
            }

            using (var cr = new ComReleaser())
            {
                queryFilter = new QueryFilterClass();
                cr.ManageLifetime(queryFilter);
                // The Guid is rendered through ToBracketedUpperCaseString and quoted; because a
                // Guid's text holds no quotes, no escaping is applied here, unlike the route id.
                queryFilter.WhereClause = _fieldRoadwayId.Name + "='" + roadwayId.ToBracketedUpperCaseString() + "'";
                // The list is fully built before return, so the query filter can be released when
                // the using block ends.
                return ((IGdbDataObject<CenterlineSequence>)this).SelectAllAsList(queryFilter, applyTemporalViewDate, callback, minimumProcessingTime);
            }
        }

        internal List<CenterlineSequence> SelectAllByRouteId(int networkId, string routeId, bool applyTemporalViewDate, Action callback, int minimumProcessingTime)
        {
            IQueryFilter queryFilter;

            if (_lrs == null)
            {
                throw new Exceptions.LrsConfigurationException(Properties.Resources.LrsIsNotSet);
            }
            if (string.IsNullOrEmpty(routeId))
            {
                throw new ArgumentNullException("routeId");
            }
            // Escaping happens after the null-or-empty check and before the value is spliced into
            // the where clause.
            routeId = routeId.EscapeSingleQuotes();
            if (_lrs.CenterlineSequenceTable == null)
            {
                throw new Exceptions.LrsConfigurationException(string.Format(Properties.Resources.LrsIsNotSetUpProperly_CannotAccessTable, Properties.Resources.CenterlineSequence));
            }

            using (var cr = new ComReleaser())
            {
                queryFilter = new QueryFilterClass();
                cr.ManageLifetime(queryFilter);
                // The network id is an int and goes in unquoted; for network 3 and route R1 the
                // clause reads "N=3 and R='R1'", where N and R are the configured network and
                // route field names.
                queryFilter.WhereClause = _fieldNetworkId.Name + "=" + networkId + " and " + _fieldRouteId.Name + "='" + routeId + "'";
                return ((IGdbDataObject<CenterlineSequence>)this).SelectAllAsList(queryFilter, applyTemporalViewDate, callback, minimumProcessingTime);
            }
        }

        /// <summary>
        /// Queries in batches of 900 route ids, one "in (...)" clause per batch, and appends each
        /// batch's results in order. For 2000 ids the loop starts batches at 0, 900 and 1800, so it
        /// runs three queries; an empty list runs no query and returns an empty list.
        /// </summary>
        internal List<CenterlineSequence> SelectAllByRouteIds(int networkId, List<string> routeIds, bool applyTemporalViewDate, Action callback, int minimumProcessingTime)
        {
            if (_lrs == null)
            {
                throw new Exceptions.LrsConfigurationException(Properties.Resources.LrsIsNotSet);
            }
            if (routeIds == null)
            {
                throw new ArgumentNullException("routeIds");
            }
            if (_lrs.CenterlineSequenceTable == null)
            {
                throw new Exceptions.LrsConfigurationException(string.Format(Properties.Resources.LrsIsNotSetUpProperly_CannotAccessTable, Properties.Resources.CenterlineSequence));
            }

            var filteredList = new List<CenterlineSequence>();
            var minIndex = 0;

            while (minIndex < routeIds.Count)
            {
                var routeIdString = routeIds.AsCommaSeparatedString(minIndex, minIndex + 900, true, true);
                // The index advances before the emptiness test, so a batch that yields an empty
                // string is skipped rather than retried.
                minIndex += 900;
                if (!string.IsNullOrEmpty(routeIdString))
                {
                    using (var cr = new ComReleaser())
                    {
                        IQueryFilter queryFilter = new QueryFilterClass();
                        cr.ManageLifetime(queryFilter);
                        queryFilter.WhereClause = _fieldNetworkId.Name + "=" + networkId + " and " + _fieldRouteId.Name + " in (" + routeIdString + ")";
                        // The same callback and minimum processing time are handed to every batch
                        // query, not just once for the whole call.
                        filteredList.AddRange(((IGdbDataObject<CenterlineSequence>)this).SelectAllAsList(queryFilter, applyTemporalViewDate, callback, minimumProcessingTime));
                    }
                }
            }
            return filteredList;
        }

        /// <summary>
        /// Writes the five attribute columns only; the object id is never written here and on read
        /// comes from row.OID instead.
        /// </summary>
        protected override void UpdateRow(IRow row, CenterlineSequence centerlineSequence)
        {
            row.SetValue(_fieldRoadwayId, centerlineSequence.RoadwayId);
            row.SetValue(_fieldRouteId, centerlineSequence.RouteId);
            row.SetValue(_fieldFromDate, centerlineSequence.FromDate);
            row.SetValue(_fieldToDate, centerlineSequence.ToDate);
            row.SetValue(_fieldNetworkId, centerlineSequence.NetworkId);
        }

        /// <summary>
        /// Each attribute goes through a ToNullable conversion, so any property of the returned
        /// entity other than ObjectId may be null.
        /// </summary>
        protected override CenterlineSequence CreateObjectFromRow(IRow row)
        {
            if (row == null)
            {
                throw new ArgumentNullException("row");
            }
            return new CenterlineSequence
            {
                ObjectId = row.OID,
                RoadwayId = row.GetValue(_fieldRoadwayId).ToNullableGuid(),
                RouteId = row.GetValue(_fieldRouteId).ToNullableString(),
                FromDate = row.GetValue(_fieldFromDate).ToNullableDateTime(),
                ToDate = row.GetValue(_fieldToDate).ToNullableDateTime(),
                NetworkId = row.GetValue(_fieldNetworkId).ToNullableInt(),
            };
        }

        /// <summary>
        /// The object id column is mandatory: if it is absent the error is logged and an
        /// LrsException stops setup. The other five columns are optional; missing ones are only
        /// logged as a warning and keep Index -1, which later disables the temporal filter when a
        /// date column is among them.
        /// </summary>
        protected override void FindFieldsIndices(IFields fields)
        {
            string message;
            string missingFields;

            _fieldObjectId.SetFieldInfo(fields);
            if (_fieldObjectId.Index == -1)
            {
                message = string.Format(Properties.Resources.TableIsNotSetUpProperly, _lrs.CenterlineSequenceTableName) + Environment.NewLine;
                message += string.Format(Properties.Resources.CannotFindField, _fieldObjectId.Name);
                _logger.Error(message);
                throw new Exceptions.LrsException(message);
            }

            _fieldRoadwayId.SetFieldInfo(fields);
            _fieldRouteId.SetFieldInfo(fields);
            _fieldFromDate.SetFieldInfo(fields);
            _fieldToDate.SetFieldInfo(fields);
            _fieldNetworkId.SetFieldInfo(fields);

            missingFields = FieldInfo.GetMissingFields(_fieldRoadwayId, _fieldRouteId, _fieldFromDate, _fieldToDate, _fieldNetworkId);
            if (!string.IsNullOrEmpty(missingFields))
            {
                message = string.Format(Properties.Resources.TableIsNotSetUpProperly, _lrs.CenterlineSequenceTableName) + Environment.NewLine;
                message += string.Format(Properties.Resources.CannotFindFields, missingFields);
                _logger.Warn(message);
            }
        }

        /// <summary>
        /// Only columns that were found are requested, so a table lacking an optional column can
        /// still be queried.
        /// </summary>
        protected override string GetSubFields()
        {
            return FieldInfo.GetPresentFields(_fieldObjectId, _fieldRoadwayId, _fieldRouteId, _fieldFromDate, _fieldToDate, _fieldNetworkId);
        }

        /// <summary>
        /// Does nothing when the filter is null or either date column is missing. Otherwise a row
        /// passes when its FromDate is null or on or before the view date, and its ToDate is null
        /// or strictly after it; a row whose ToDate equals the view date is therefore excluded.
        /// </summary>
        protected override void AddDateTimeFilter(IQueryFilter queryFilter)
        {
            if (queryFilter != null && _fieldFromDate.Index > -1 && _fieldToDate.Index > -1)
            {
                string viewDateString;
                string fromDateString;
                string toDateString;
                // With no TemporalViewDate set, the current time, passed through Round, is used.
                DateTime viewDate = TemporalViewDate ?? DateTime.Now.Round();

                viewDateString = viewDate.FormatDateTime(_lrs.FeatureWorkspace as IWorkspace, _lrs.CenterlineSequenceTable.Fields, _fieldFromDate.Index);
                // Despite its name, fromDateString holds the same view date formatted for the
                // ToDate column, and toDateString below holds the whole temporal clause.
                fromDateString = viewDate.FormatDateTime(_lrs.FeatureWorkspace as IWorkspace, _lrs.CenterlineSequenceTable.Fields, _fieldToDate.Index);
                toDateString = "(" + _lrs.FieldNames.CenterlineSequence.FromDate + " is null or ";
                toDateString += _lrs.FieldNames.CenterlineSequence.FromDate + "<=" + viewDateString + ") and (";
                toDateString += _lrs.FieldNames.CenterlineSequence.ToDate + " is null or ";
                toDateString += _lrs.FieldNames.CenterlineSequence.ToDate + ">" + fromDateString + ")";

                if (string.IsNullOrEmpty(queryFilter.WhereClause))
                {
                    queryFilter.WhereClause = toDateString;
                }
                else
                {
                    // The existing clause is wrapped in parentheses so that an "or" inside it
                    // cannot bind with the appended temporal terms.
                    queryFilter.WhereClause = "(" + queryFilter.WhereClause + ") and " + toDateString;
                }
            }
        }
    }
}
