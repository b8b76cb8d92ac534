/*
 * Records one edit to a calibration point as two snapshots, the old and the new CalibrationPoint,
 * keyed by feature class name and object id. Either snapshot may be null. When one side is
 * missing, each change test reports a change only if the present side has a value for that field;
 * when both sides are present, the tests compare field by field. CalculateAffectedTimeRanges
 * merges the date ranges of the two snapshots into the date list in AffectedTimeRanges. The copy
 * constructor shares the snapshot references but gives the copy its own date list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;

namespace ESRI.Solutions.RoadsAndHighways.UI.Listeners
{
    public class ChangedCalibrationPoint
    {
        //Default constructors are required for XV.
        public ChangedCalibrationPoint()
        {
        }

        /// <summary>
        /// A null source leaves every default in place. If the source's date list is null, the copy
        /// keeps its own empty list.
        /// </summary>
        public ChangedCalibrationPoint(ChangedCalibrationPoint source)
        {
            if (null == source)
                return;
            ObjectId = source.ObjectId;
            FeatureClassName = source.FeatureClassName; 
            OldCalibrationPoint = source.OldCalibrationPoint;
            NewCalibrationPoint = source.NewCalibrationPoint;
            if (null != source.AffectedTimeRanges)
            {
                AffectedTimeRanges = new List<DateTime>();
                AffectedTimeRanges.AddRange(source.AffectedTimeRanges);
            }
        }
        /// <summary>
        /// -1 until an object id is assigned.
        /// </summary>
        public int ObjectId = -1;
        public String FeatureClassName;
        public CalibrationPoint OldCalibrationPoint;
        public CalibrationPoint NewCalibrationPoint;
        public bool IsProcessed;
        /// <summary>
        /// Replaced, not appended to, by CalculateAffectedTimeRanges.
        /// </summary>
        public List<DateTime> AffectedTimeRanges = new List<DateTime>();
        public bool IsValidEdit = true;

        /// <summary>
        /// Builds at most two ranges, one per present snapshot. When both snapshots are null, an
        /// empty list goes through the normalize and unique-date helpers.
        /// </summary>
        public void CalculateAffectedTimeRanges()
        {
            List<TemporalRange> timeRanges = new List<TemporalRange>();
            if (null != OldCalibrationPoint)
            {
                timeRanges.Add(new TemporalRange(OldCalibrationPoint.FromDate, OldCalibrationPoint.ToDate));
            }
            if (null != NewCalibrationPoint)
            {
                timeRanges.Add(new TemporalRange(NewCalibrationPoint.FromDate, NewCalibrationPoint.ToDate));
            }
            timeRanges.NormalizeTemporalRanges();
            AffectedTimeRanges = timeRanges.GetUniqueDates();
        }

        [SuppressMessage("ReSharper", "AccessToStaticMemberViaDerivedType")]
        public bool IsShapeChanged()
        {
            // With only one side present, a change means that side has a real, non-empty shape.
            // With neither side present, there is no change.
            if (null == OldCalibrationPoint)
            {
                if (null == NewCalibrationPoint)
                    return false;
                return NewCalibrationPoint.Shape != null && !NewCalibrationPoint.Shape.IsEmpty;
            }

            if (null == NewCalibrationPoint)
                return OldCalibrationPoint.Shape != null && !OldCalibrationPoint.Shape.IsEmpty;

            // If the old shape cannot act as an IRelationalOperator, for example when it is null,
            // the shapes are treated as changed. Otherwise spatial equality decides.
            IRelationalOperator relOp = OldCalibrationPoint.Shape as IRelationalOperator;
            return (null == relOp || !relOp.Equals(NewCalibrationPoint.Shape));
        }

        public bool IsMeasureChanged()
        {
            //We may add an aggregated point with an empty measure and change 
            //it later. Need to evaluate the new measure.
            if (null == OldCalibrationPoint)
            {
                if (NewCalibrationPoint == null)
                    return false;
                return NewCalibrationPoint.LRMMeasure != null;
            }
            
            if (null == NewCalibrationPoint)
                return OldCalibrationPoint.LRMMeasure != null;

            // Lifted nullable comparison: two null measures count as equal, while null against a
            // value counts as a change.
            return NewCalibrationPoint.LRMMeasure != OldCalibrationPoint.LRMMeasure;
        }

        public bool IsRouteIdChanged()
        {
            if (null == OldCalibrationPoint)
            {
                if (null == NewCalibrationPoint)
                    return false;
                return NewCalibrationPoint.RouteId != null;
            }

            if (null == NewCalibrationPoint)
                return OldCalibrationPoint.RouteId != null;

            // Plain string comparison, so it is ordinal and case-sensitive.
            return NewCalibrationPoint.RouteId != OldCalibrationPoint.RouteId;
        }

        public bool IsNetworkIdChanged()
        {
            if (null == OldCalibrationPoint)
            {
                if (null == NewCalibrationPoint)
                    return false;
                return NewCalibrationPoint.NetworkId != null;
            }

            if (null == NewCalibrationPoint)
                return OldCalibrationPoint.NetworkId != null;

            return NewCalibrationPoint.NetworkId != OldCalibrationPoint.NetworkId;
        }

        /// <summary>
        /// True if either end of the date range differs.
        /// </summary>
        public bool IsDateChanged()
        {
            return IsFromDateChanged() || IsToDateChanged();
        }

        private bool IsFromDateChanged()
        {
            if (null == OldCalibrationPoint)
            {
                if (null == NewCalibrationPoint)
                    return false;
                return NewCalibrationPoint.FromDate != null;
            }

            if (null == NewCalibrationPoint)
                return OldCalibrationPoint.FromDate != null;

            // Exactly one null counts as a change. When both are null, the next line returns
            // false. Otherwise the two dates are compared by value.
            if (NewCalibrationPoint.FromDate == null ^ OldCalibrationPoint.FromDate == null)
                return true;

            return (NewCalibrationPoint.FromDate != null && (DateTime)NewCalibrationPoint.FromDate != (DateTime)OldCalibrationPoint.FromDate);
        }

        private bool IsToDateChanged()
        {
            if (null == OldCalibrationPoint)
            {
                if (null == NewCalibrationPoint)
                    return false;
                return NewCalibrationPoint.ToDate != null;
            }

            if (null == NewCalibrationPoint)
                return OldCalibrationPoint.ToDate != null;

            // Same rules as IsFromDateChanged, applied to ToDate.
            if (NewCalibrationPoint.ToDate == null ^ OldCalibrationPoint.ToDate == null)
                return true;

            return (NewCalibrationPoint.ToDate != null && (DateTime)NewCalibrationPoint.ToDate != (DateTime)OldCalibrationPoint.ToDate);
        }
    }
}
