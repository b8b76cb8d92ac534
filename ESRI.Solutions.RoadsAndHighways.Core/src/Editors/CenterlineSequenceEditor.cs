/*
 * Builds, retires and re-dates rows in the centerline sequence table, the table that links each
 * centerline roadway GUID to a route, a network and a from/to date range. Every read and write
 * goes through one repository obtained from the shared extension object in the constructor. The
 * route, network and effective date used by most methods come from that same object's currently
 * selected redline. The split update first copies sequence rows onto the new centerline GUIDs and
 * inserts rows for the replacement centerlines. It then end-dates the older rows, skipping the
 * ones it has just inserted by their ObjectIds.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.RoadsAndHighways.Core.Classes;
using ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.ALRS;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;
using NLog;

namespace ESRI.Solutions.RoadsAndHighways.Core.Editors
{
    public class CenterlineSequenceEditor
    {
        /// <summary>
        /// Used unguarded by every method except AddToCenterlineSequenceTable, which skips the
        /// insert when it is null.
        /// </summary>
        private readonly CenterlineSequenceRepository _repository;
        private readonly IHighwaysToolsShared _ext;
        private IFeatureClass _mres;
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public CenterlineSequenceEditor(IHighwaysToolsShared ext)
        {
            _ext = ext;
            _mres = _ext.PersistedNetworkFeatureClass;
            _repository = ext.GetCenterlineSequenceRepository();
        }

        /// <summary>
        /// Inserts one sequence row and returns its ObjectId as it stands after Add. ToDate is set
        /// only when a value is passed, so a null leaves the new row open-ended;
        /// UpdateCenterlineSeqOnThisRoute relies on the returned id to keep fresh rows from being
        /// retired.
        /// </summary>
        public int AddToCenterlineSequenceTable(string routeId, Guid newRoadwayid, DateTime? fromDate, int? netId, DateTime? toDateofExistingClSeq)
        {
            var centerlineSequence = new CenterlineSequence
            {
                NetworkId = netId,
                RouteId = routeId,
                RoadwayId = newRoadwayid,
                FromDate = fromDate
            };
            if (toDateofExistingClSeq.HasValue)
            {
                centerlineSequence.ToDate = toDateofExistingClSeq.Value;
            }

            _repository?.Add(centerlineSequence);

            return centerlineSequence.ObjectId;
        }

        /// <summary>
        /// Retires every sequence row of the selected route in the current network by setting its
        /// ToDate to the redline's effective date; a null result from the query leaves the table
        /// untouched.
        /// </summary>
        public void RetireWhole(IHighwaysToolsShared ext)
        {
            var sequences = _repository.GetMultipleByRouteId(ext.Network.NetworkId, ext.RedlineSelected.RouteId, true, null, 100);
            if (sequences == null)
            {
                return;
            }

            foreach (var sequence in sequences)
            {
                _repository.UpdateToDateOnClSeq(sequence, ext.RedlineSelected.EffectiveDate);
            }
        }

        public void ReverseWhole(IHighwaysToolsShared ext, DateTime? newToDate)
        {
            var sequences = _repository.GetMultipleByRouteId(ext.Network.NetworkId, ext.RedlineSelected.RouteId, true, null, 100);
            if (sequences == null)
            {
                return;
            }

            foreach (var sequence in sequences)
            {
                // The existing row must be end-dated before its fields are overwritten, because
                // the same object is then reused and inserted as a new row running from the
                // effective date to newToDate.
                _repository.UpdateToDateOnClSeq(sequence, ext.RedlineSelected.EffectiveDate);
                sequence.FromDate = ext.RedlineSelected.EffectiveDate;
                sequence.ToDate = newToDate;
                _repository.Add(sequence);
            }
        }

        /// <summary>
        /// Reads route, effective date and network from the selected redline, not from splitInfo.
        /// </summary>
        public void UpdateCenterlineSeqOnThisRoute(SplitInfo splitInfo, ActivityDataObject dataObject)
        {
            var routeId = _ext.RedlineSelected.RouteId;
            var applyDate = _ext.RedlineSelected.EffectiveDate;
            var netId = _ext.Network.NetworkId;

            // Each key is a roadway id that was split and each value holds the GUIDs that replace
            // it; every sequence row of the old roadway is copied once per new GUID, keeping its
            // route, network and both dates.
            foreach (var item in splitInfo.SplitCenterlinesList)
            {
                var guids = item.Value;

                foreach (var clSeq in _repository.GetMultipleByRoadwayId(item.Key, false, null, 100))
                {
                    foreach (var guid in guids)
                    {
                        AddToCenterlineSequenceTable(clSeq.RouteId, guid, clSeq.FromDate, clSeq.NetworkId, clSeq.ToDate);
                    }
                }
            }

            // The ObjectIds of the replacement rows inserted below go here, so the retire passes
            // further down do not end-date rows this method has just created; Guid.Empty entries
            // are skipped and add nothing.
            var exclusionList = new List<int>();
            foreach (var fromClGuid in splitInfo.FromReplaceListThisRoute)
            {
                if (fromClGuid == Guid.Empty) continue;
                var objId = AddToCenterlineSequenceTable(routeId, fromClGuid, applyDate, netId, dataObject.OrigFromPntSeqFromDate);
                exclusionList.Add(objId);
            }

            foreach (var toClGuid in splitInfo.ToReplaceListThisRoute)
            {
                if (toClGuid == Guid.Empty) continue;
                var objId = AddToCenterlineSequenceTable(routeId, toClGuid, applyDate, netId, dataObject.OrigToPntSeqToDate);
                exclusionList.Add(objId);
            }

            foreach (var clGuid in splitInfo.ListToRetireOnThisRoute)
            {
                UpdateInSeqRep(clGuid, applyDate, exclusionList);
            }

            // Rows on this route for the new split GUIDs, including the copies made in the first
            // loop, are end-dated at the apply date unless their ObjectId is in the exclusion
            // list.
            foreach (var item in splitInfo.SplitCenterlinesList)
            {
                foreach (var clGuid in item.Value)
                {
                    UpdateInSeqRep(clGuid, applyDate, exclusionList);
                }
            }
        }

        public List<string> UpdateCenterlineSeqOnOtherRoute(SplitInfo splitInfo, out List<string> listOfRouteIdsAtFromPt, out List<string> listOfRouteIdsAtToPt)
        {
            listOfRouteIdsAtFromPt = new List<string>();
            listOfRouteIdsAtToPt = new List<string>();

            return new List<string>();
        }

        /// <summary>
        /// Looks up sequence rows by roadway GUID (in bracketed upper-case form), the selected
        /// route and the network, and sets ToDate on each row not listed in exclusionList. dateTime
        /// must have a value, since .Value on a null Nullable throws InvalidOperationException.
        /// </summary>
        private void UpdateInSeqRep(Guid clGuid, DateTime? dateTime, List<int> exclusionList)
        {
            var whereClause = QueryFilterGenerator.CenterlineSeqForRoadwayId(_ext.Lrs, clGuid.ToBracketedUpperCaseString(),
                _ext.RedlineSelected.RouteId, _ext.Network.NetworkId);

            var cls = _repository.GetMultipleAsList(whereClause);
            foreach (var seq in cls)
            {
                if (exclusionList.FindIndex(o => o == seq.ObjectId) >= 0) continue;

                _repository.UpdateToDateOnClSeq(seq, dateTime.Value);
            }
        }

        /// <summary>
        /// Inserts one row per non-null GUID for the given route in the current network. A missing
        /// startDate falls back to the extension's TemporalDate, and a null retireDate leaves
        /// ToDate unset.
        /// </summary>
        public void AddSgListToTable(string routeId, List<Guid?> guidList, DateTime? startDate = default(DateTime?), DateTime? retireDate = default(DateTime?))
        {
            if (!startDate.HasValue)
            {
                startDate = _ext.TemporalDate;
            }
            foreach (var guid in guidList)
            {
                if (guid.HasValue)
                {
                    AddToCenterlineSequenceTable(routeId, guid.Value, startDate, _ext.Network.NetworkId, retireDate);
                }
            }
        }
    }
}
