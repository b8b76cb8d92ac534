/*
 * Works out which centerlines, identified by roadway guid, a route edit retires, replaces or
 * realigns, based on where its from and to points fall in the route's original centerline order.
 * The caller first fills the public fields: the centerline guid under each point, whether each
 * point lies at the start or end of that centerline, the guids of the pieces created by splitting,
 * and OrigGuidSeqList in route order. Update then fills ListToRetireOnThisRoute, the replace and
 * not-replace lists, and RealignList, and GetCenterlinesForReassign turns RealignList into
 * Centerline objects through the repository passed to the constructor. SetDownstreamFeatures cuts
 * the route geometry at SplitToPt independently of Update, and WriteToLog writes the whole state
 * to the debug log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.ArcGIS.Geometry;
using NLog;

namespace ESRI.Solutions.RoadsAndHighways.Core.Classes
{
    public class SplitInfo
    {
        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        private readonly CenterlineRepository _clRepository;

        /// <summary>
        /// Read only in the same-centerline branch of Update, where it adds the middle piece and
        /// the two outer pieces.
        /// </summary>
        public bool DoubleSplit;
        public Guid FromDown;
        public List<Guid> FromNotReplaceListThisRoute;
        public Boolean FromPntAtBeg;
        public Boolean FromPntAtEnd;
        /// <summary>
        /// Nullable; when unset, FromPtOrigClGuidAsString yields Guid.Empty, and that value is what
        /// gets compared with OrigGuidSeqList.
        /// </summary>
        public Guid? FromPtOrigClGuid;
        public List<Guid> FromReplaceList;
        public List<Guid> FromReplaceListThisRoute;
        public Guid FromUp;
        public List<Guid> ListToRetireOnThisRoute;
        public Guid MiddleGuidOnDblSplit;
        /// <summary>
        /// Not created by the constructor; it must be assigned before Update takes the
        /// different-centerline branch and before RetireInGapCheck runs, since both loop over it.
        /// </summary>
        public List<Guid> OrigGuidSeqList;
        public Dictionary<Guid, List<Guid>> SplitCenterlinesList;
        /// <summary>
        /// The reference is fixed but the contents grow: Update appends without clearing, so a
        /// second call to Update adds the same guids again.
        /// </summary>
        public readonly List<Guid> RealignList;
        public bool SplitAtFromPt;
        public bool SplitAtToPt;
        public IPoint SplitFromPt;
        public IPoint SplitToPt;
        public Guid ToDown;
        public List<Guid> ToNotReplaceListThisRoute;
        public Boolean ToPntAtBeg;
        public Boolean ToPntAtEnd;
        public Guid? ToPtOrigClGuid;
        public List<Guid> ToReplaceList;
        public List<Guid> ToReplaceListThisRoute;
        public Guid ToUp;
        /// <summary>
        /// The pieces of the route downstream of SplitToPt; filled by SetDownstreamFeatures.
        /// </summary>
        public readonly List<DownstreamFeature> DownstreamFeatures;

        /// <summary>
        /// Public and never set or read in this class, so its meaning rests with the callers.
        /// </summary>
        public bool HasErrors;

        Guid FromPtOrigClGuidAsString
        {
            get
            {
                if (FromPtOrigClGuid.HasValue)
                {
                    return FromPtOrigClGuid.Value;
                }
                return Guid.Empty;
            }
        }

        Guid ToPtOrigClGuidAsString
        {
            get
            {
                if (ToPtOrigClGuid.HasValue)
                {
                    return ToPtOrigClGuid.Value;
                }

                return Guid.Empty;
            }
        }

        /// <summary>
        /// True only when both guids are set and equal; when both are null the result is false, so
        /// Update takes the different-centerline branch.
        /// </summary>
        Boolean SameCl
        {
            get
            {
                return FromPtOrigClGuid.HasValue && ToPtOrigClGuid.HasValue && FromPtOrigClGuid.Value == ToPtOrigClGuid.Value;
            }
        }

        /// <summary>
        /// Creates every list except OrigGuidSeqList, so Update can append without null checks.
        /// </summary>
        public SplitInfo(CenterlineRepository clRepository)
        {
            ListToRetireOnThisRoute = new List<Guid>();
            FromReplaceList = new List<Guid>();
            ToReplaceList = new List<Guid>();
            FromReplaceListThisRoute = new List<Guid>();
            ToReplaceListThisRoute = new List<Guid>();
            FromNotReplaceListThisRoute = new List<Guid>();
            ToNotReplaceListThisRoute = new List<Guid>();
            SplitCenterlinesList = new Dictionary<Guid, List<Guid>>();
            RealignList = new List<Guid>();
            DownstreamFeatures = new List<DownstreamFeature>();
            _clRepository = clRepository;
        }

        /// <summary>
        /// Cuts the route at SplitToPt and keeps each part of the rest of the route, in route
        /// order, that has a length. When the split point ends a part, the first piece thus starts
        /// beyond the gap that follows it.
        /// </summary>
        public void SetDownstreamFeatures(IPolyline routePolyline)
        {
            // Cleared first, so a repeated call replaces the earlier result instead of adding to
            // it; the early return leaves the list empty.
            DownstreamFeatures.Clear();
            if (routePolyline == null || routePolyline.IsEmpty || SplitToPt == null || SplitToPt.IsEmpty)
                return;

            IPoint nearestPoint = new PointClass();
            double distanceAlong = 0;
            double distanceFrom = 0;
            bool rightSide = false;
            // With no segment extension and asRatio false, distanceAlong is the map-unit distance
            // from the route start to the point nearest SplitToPt, even when SplitToPt lies off
            // the line.
            routePolyline.QueryPointAndDistance(esriSegmentExtension.esriNoExtension, SplitToPt, false, nearestPoint,
                                                ref distanceAlong, ref distanceFrom, ref rightSide);
            ICurve downstream;
            // Example: on a route of length 100 with the split snapped 40 along, the subcurve
            // covers 40 to 100 and keeps any part breaks in that range.
            routePolyline.GetSubcurve(distanceAlong, routePolyline.Length, false, out downstream);

            var parts = downstream as IGeometryCollection;
            if (parts == null)
                return;
            // Each path of the subcurve becomes one downstream feature, in route order; empty and
            // zero-length paths are skipped.
            for (int i = 0; i < parts.GeometryCount; i++)
            {
                var path = parts.get_Geometry(i) as IPath;
                if (path != null && !path.IsEmpty && path.Length > 0)
                    DownstreamFeatures.Add(new DownstreamFeature(path));
            }
        }

        /// <summary>
        /// Looks up each guid of RealignList in order, duplicates included, and adds whatever the
        /// repository returns as it is.
        /// </summary>
        public List<Centerline> GetCenterlinesForReassign()
        {
            return GetCenterlines(RealignList, null);
        }

        /// <summary>
        /// Adds the lookups for list1 first and then those for list2; a null list is skipped, so
        /// two nulls give an empty list.
        /// </summary>
        List<Centerline> GetCenterlines(IEnumerable<Guid> list1, IEnumerable<Guid> list2)
        {
            var lCl = new List<Centerline>();
            if (list1 != null)
            {
                foreach (var l in list1)
                {
                    lCl.Add(_clRepository.GetSingleByRoadwayId(l));
                }
            }
            if (list2 != null)
            {
                foreach (var l in list2)
                {
                    lCl.Add(_clRepository.GetSingleByRoadwayId(l));
                }
            }
            return lCl;
        }

        /// <summary>
        /// Fills the retire, replace and realign lists from the point positions. One branch handles
        /// both points on one centerline, the other handles points on different centerlines and
        /// walks OrigGuidSeqList.
        /// </summary>
        public void Update()
        {
            if (SameCl)
            {
                // When both points are on one centerline, that centerline is always put on the
                // retire list.
                ListToRetireOnThisRoute.Add(FromPtOrigClGuidAsString);
                if (FromPntAtBeg && ToPntAtEnd)
                {
                    // The edit spans the whole centerline, so the whole centerline is realigned
                    // and nothing is replaced.
                    RealignList.Add(FromPtOrigClGuidAsString);
                }
                else if (FromPntAtBeg)
                {
                    FromReplaceList.Add(ToUp);
                    FromReplaceList.Add(ToDown);
                    FromReplaceListThisRoute.Add(ToDown);
                    RealignList.Add(ToUp);
                    FromNotReplaceListThisRoute.Add(ToUp);
                }
                else if (ToPntAtEnd)
                {
                    // Only the to point is at the end: FromUp stays on this route, and FromDown is
                    // realigned.
                    FromReplaceList.Add(FromUp);
                    FromReplaceList.Add(FromDown);
                    FromReplaceListThisRoute.Add(FromUp);
                    RealignList.Add(FromDown);
                    FromNotReplaceListThisRoute.Add(FromDown);
                }

                if (DoubleSplit)
                {
                    FromReplaceList.Add(FromUp);
                    FromReplaceList.Add(MiddleGuidOnDblSplit);
                    FromReplaceList.Add(ToDown);
                    FromReplaceListThisRoute.Add(FromUp);
                    FromReplaceListThisRoute.Add(ToDown);
                    FromNotReplaceListThisRoute.Add(MiddleGuidOnDblSplit);
                    RealignList.Add(MiddleGuidOnDblSplit);
                }
            }
            else
            {
                //Not Same Route
                Guid guidStart;
                // guidStart is the first centerline to retire; a from point at the start of its
                // centerline includes that centerline itself.
                if (FromPntAtBeg)
                {
                    guidStart = FromPtOrigClGuidAsString;
                }
                else if (FromPntAtEnd)
                {
                    // A from point at the end of its centerline starts from the next entry in
                    // OrigGuidSeqList. For the order A, B, C with the from point on A, guidStart
                    // is B; if the from centerline is last or not in the list, guidStart stays
                    // Guid.Empty.
                    var lTemp = false;
                    var guidTemp = Guid.Empty;
                    foreach (var g in OrigGuidSeqList)
                    {
                        if (lTemp)
                        {
                            guidTemp = g;
                            break;
                        }
                        if (g == FromPtOrigClGuidAsString)
                            lTemp = true;
                    }
                    guidStart = guidTemp;
                }
                else
                {
                    //No Match use FromPtOrigClGuidAsString
                    guidStart = FromPtOrigClGuidAsString;
                    // A from point inside its centerline starts at that centerline; FromUp
                    // replaces it on this route and FromDown is not replaced.
                    FromReplaceList.Add(FromUp);
                    FromReplaceList.Add(FromDown);
                    FromReplaceListThisRoute.Add(FromUp);
                    FromNotReplaceListThisRoute.Add(FromDown);
                }
                //ToPnt
                Guid guidEnd;
                if (ToPntAtBeg)
                {
                    // A to point at the start of its centerline ends at the previous entry. For A,
                    // B, C with the to point on C, guidEnd is B; if C is first it is Guid.Empty,
                    // and if it is absent it is the last guid in the list.
                    var lastGuid = Guid.Empty;
                    foreach (var g in OrigGuidSeqList)
                    {
                        if (g == ToPtOrigClGuidAsString)
                            break;
                        lastGuid = g;
                    }
                    guidEnd = lastGuid;
                }
                else if (ToPntAtEnd)
                {
                    guidEnd = ToPtOrigClGuidAsString;
                }
                else
                {
                    //None Match Use ToPtOrigClGuidAsString
                    guidEnd = ToPtOrigClGuidAsString;
                    ToReplaceList.Add(ToUp);
                    ToReplaceList.Add(ToDown);
                    ToReplaceListThisRoute.Add(ToDown);
                    ToNotReplaceListThisRoute.Add(ToUp);
                }
                //Start and End Match Add to List
                var isFirst = false;
                // Adds each guid from guidStart through guidEnd once. For A, B, C, D with start B
                // and end C it adds B and C; if guidEnd is met before guidStart, only guidEnd is
                // added, and if guidEnd never appears, everything from guidStart to the end of the
                // list is added.
                foreach (var g in OrigGuidSeqList)
                {
                    if (g == guidEnd)
                    {
                        if (!ListToRetireOnThisRoute.Contains(g))
                        {
                            ListToRetireOnThisRoute.Add(g);
                        }
                        break;
                    }
                    else if (isFirst)
                    {
                        if (!ListToRetireOnThisRoute.Contains(g))
                            ListToRetireOnThisRoute.Add(g);
                    }
                    if (g == guidStart)
                    {
                        if (!ListToRetireOnThisRoute.Contains(g))
                            ListToRetireOnThisRoute.Add(g);
                        isFirst = true;
                    }
                }

                //remove when shouldn't retire.
                if (guidStart == ToPtOrigClGuidAsString && guidEnd == FromPtOrigClGuidAsString)
                {
                    ListToRetireOnThisRoute.Remove(guidStart);
                    ListToRetireOnThisRoute.Remove(guidEnd);
                }

                // Every retired centerline is realigned, except a from or to centerline that was
                // split: in that case its not-replaced pieces are realigned instead of the whole
                // centerline.
                foreach (var g in ListToRetireOnThisRoute)
                {
                    if (g == FromPtOrigClGuid.Value)
                    {
                        if (!SplitAtFromPt)
                        {
                            RealignList.Add(g);
                        }
                        else
                        {
                            foreach (var g1 in FromNotReplaceListThisRoute)
                            {
                                RealignList.Add(g1);
                            }
                        }

                    }
                    else if (g == ToPtOrigClGuid.Value)
                    {
                        if (!SplitAtToPt)
                        {
                            RealignList.Add(g);
                        }
                        else
                        {
                            foreach (var g1 in ToNotReplaceListThisRoute)
                            {
                                RealignList.Add(g1);
                            }
                        }
                    }
                    else
                    {
                        RealignList.Add(g);
                    }
                }
            }
        }

        /***
         * Checks to see if the route is pulled out and equals the gap. If it does easy case is to retire the single guid
         */
        public bool RetireInGapCheck()
        {
            var lIsEasyCase = false;
            var lCount = 0;
            //If route has already been pulled. route == gap.
            if (FromPntAtEnd && ToPntAtBeg)
            {
                var lToStart = false;
                foreach (var g in OrigGuidSeqList)
                {
                    if (ToPtOrigClGuid.HasValue && g == ToPtOrigClGuid.Value)
                        break;
                    if (lToStart)
                        lCount++;
                    if (FromPtOrigClGuid.HasValue && g == FromPtOrigClGuid.Value)
                        lToStart = true;
                }

                if (lCount == 0)
                    lIsEasyCase = true;
            }
            return lIsEasyCase;
        }


        /// <summary>
        /// The message is framed by a banner line; all nine shown collections are written one item
        /// per line.
        /// </summary>
        public void WriteToLog(String msg)
        {
            _logger.Debug(String.Format("++++++++++++++++++++++++++++++++{0}++++++++++++++++++++++++++++++++", msg));
            _logger.Debug("FromPntAtBeg= " + FromPntAtBeg);
            _logger.Debug("FromPntAtEnd= " + FromPntAtEnd);
            _logger.Debug("ToPntAtBeg= " + ToPntAtBeg);
            _logger.Debug("ToPntAtEnd= " + ToPntAtEnd);
            _logger.Debug("MiddleGuidOnDblSplit= " + MiddleGuidOnDblSplit);
            _logger.Debug("FromUp= " + FromUp);
            _logger.Debug("ToDown= " + ToDown);
            _logger.Debug("FromDown= " + FromDown);
            _logger.Debug("ToUp= " + ToUp);
            _logger.Debug("DoubleSplit= " + DoubleSplit);
            _logger.Debug("SplitAtToPt= " + SplitAtToPt);
            _logger.Debug("SplitAtFromPt= " + SplitAtFromPt);
            _logger.Debug("FromPtOrigClGuid= " + FromPtOrigClGuid);
            _logger.Debug("ToPtOrigClGuid= " + ToPtOrigClGuid);
            _logger.Debug("FromPtOrigClGuidAsString = " + FromPtOrigClGuidAsString);
            _logger.Debug("ToPtOrigClGuidAsString = " + ToPtOrigClGuidAsString);
            _logger.Debug("SameCl = " + SameCl);
            LogCollection("OrigGuidSeqList", OrigGuidSeqList, true);
            LogCollection("FromReplaceList", FromReplaceList, true);
            LogCollection("ToReplaceList", ToReplaceList, true);
            LogCollection("FromReplaceListThisRoute", FromReplaceListThisRoute, true);
            LogCollection("ToReplaceListThisRoute", ToReplaceListThisRoute, true);
            LogCollection("FromNotReplaceListThisRoute", FromNotReplaceListThisRoute, true);
            LogCollection("ToNotReplaceListThisRoute", ToNotReplaceListThisRoute, true);
            LogCollection("ListToRetireOnThisRoute", ListToRetireOnThisRoute, true);
            LogCollection("RealignList", RealignList, true);
        }

        /// <summary>
        /// A null collection logs the name with an empty value. With line feeds each item goes on
        /// its own line; otherwise the items are joined with commas.
        /// </summary>
        static void LogCollection(String collName, IEnumerable<String> coll, Boolean withLineFeeds = false)
        {
            var sb = new StringBuilder();
            var iCnt = 0;
            if (coll != null)
            {
                foreach (var l in coll)
                {
                    iCnt++;
                    if (withLineFeeds)
                        sb.AppendLine(l);
                    else if (iCnt == 1)
                        sb.Append(l);
                    else
                        sb.Append("," + l);
                }
            }
            _logger.Debug(Environment.NewLine + collName + " = " + Environment.NewLine + sb);
        }

        /// <summary>
        /// Same layout as the string overload; with line feeds, each guid is formatted by
        /// ToBracketedUpperCaseString.
        /// </summary>
        static void LogCollection(String collName, IEnumerable<Guid> coll, Boolean withLineFeeds = false)
        {
            var sb = new StringBuilder();
            var iCnt = 0;
            if (coll != null)
            {
                foreach (var l in coll)
                {
                    iCnt++;
                    if (withLineFeeds)
                        sb.AppendLine(l.ToBracketedUpperCaseString());
                    else
                    {
                        if (iCnt == 1)
                            sb.Append(l);
                        else
                            sb.Append("," + l.ToBracketedUpperCaseString());
                    }
                }
            }
            _logger.Debug(Environment.NewLine + collName + " = " + Environment.NewLine + sb);
        }
    }
}
