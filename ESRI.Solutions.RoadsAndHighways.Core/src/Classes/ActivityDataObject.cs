/*
 * Holds the state gathered for one route edit: the original from and to points, the sub-polyline
 * and calibration points between them, the centerlines found at each end, overlapping routes, and
 * flags that steer how realigning, retiring or extending is done. Every member is publicly
 * settable, so the code that fills the object decides what each one holds, and the class enforces
 * no relation between them. WriteValuesToLog reads only part of this state: the retire,
 * same-centerline and extending values, the two measure points, the two centerline lists, the two
 * dates and the overlap count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.ArcGIS;
using NLog;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geometry;

namespace ESRI.Solutions.RoadsAndHighways.Core.Classes
{
    public class ActivityDataObject
    {
        /// <summary>
        /// Static, so all instances share it; whether anything is written depends on the NLog debug
        /// level configured for this class.
        /// </summary>
        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Public fields with no initializer, so both points stay null until a caller assigns them.
        /// </summary>
        public IPoint OrigFromPnt;
        public IPoint OrigToPnt;
        private bool _doNotApplyEventBehaviors;
        private bool _isFirstPointTouches;
        private bool _isLastPointTouches;
        /// <summary>
        /// Starts true while every other flag starts false, so a new object transfers calibration
        /// points unless a caller switches it off.
        /// </summary>
        private bool _transferCpsToTargetRoute = true;

        public List<IPoint[]> ConnectedGroups { get; set; }
        public List<CpDistance> CpsBtwnFmToIncludingFmAndTo { get; set; }
        public IPolyline OrigSubPolyline { get; set; }
        public bool CartoRealignWhole { get; set; }
        public CartoRealignExistingPoints CartoRealignExistingPoints { get; set; }
        public bool FirstSgIntersectsRoute { get; set; }
        public IPoint FirstSgIntersectsRoutePnt { get; set; }
        public bool LastSgIntersectsRoute { get; set; }
        public IPoint LastSgIntersectsRoutePnt { get; set; }
        public bool RetireWhole { get; set; }
        public bool IsUseWholeRoute { get; set; }
        public ExtendingAt ExtendingAt { get; set; }
        /// <summary>
        /// Nullable, so "not set" (null) stays distinct from a gap of length zero.
        /// </summary>
        public double? GapLength { get; set; }
        public bool SameCl { get; set; }
        public IPoint PntOfFromM { get; set; }
        public IPoint PntOfToM { get; set; }
        public bool DoNotApplyEventBehaviors
        {
            get { return _doNotApplyEventBehaviors; }
            set { _doNotApplyEventBehaviors = value; }
        }

        public List<Centerline> CenterlinesAtFromPnt { get; set; }
        public List<Centerline> CenterlinesAtToPnt { get; set; }
        /// <summary>
        /// Nullable dates; WriteValuesToLog reports an unset one as "No Value" instead of failing.
        /// </summary>
        public DateTime? OrigFromPntSeqFromDate { get; set; }
        public DateTime? OrigToPntSeqToDate { get; set; }
        public List<OverlappingRoutes> Overlaps { get; set; }
        public bool IsFirstPointTouches { get { return _isFirstPointTouches; } set { _isFirstPointTouches = value; } }
        public bool IsLastPointTouches { get { return _isLastPointTouches; } set { _isLastPointTouches = value; } }
        public bool TransferCpsToTargetRoute { get { return _transferCpsToTargetRoute; } set { _transferCpsToTargetRoute = value; } }

        /// <summary>
        /// Checks each reference or nullable member before reading it, so a partly filled object
        /// can still be logged. Banner lines at the start and end mark the block in the log, and
        /// every line is written at Debug level only.
        /// </summary>
        public void WriteValuesToLog()
        {
            _logger.Debug("++++++++++++++++++++++++ActivityDataObject++++++++++++++++++++++++++");
            _logger.Debug("this.RetireWhole :  " + RetireWhole);
            _logger.Debug("this.SameCl :  " + SameCl);
            _logger.Debug("this.ExtendingAt :  " + ExtendingAt);
            if (PntOfFromM != null)
                _logger.Debug("X Y of PntOfFromM == " + PntOfFromM.X + "," + PntOfFromM.Y);
            else
                _logger.Debug("PntOfFromM is NULL ");
            if (PntOfToM != null)
                _logger.Debug("X Y of PntOfToM == " + PntOfToM.X + "," + PntOfToM.Y);
            else
                _logger.Debug("PntOfToM is NULL ");
            if (CenterlinesAtFromPnt == null)
                _logger.Debug("CenterlinesAtFromPnt is  NULL");
            else
            {
                _logger.Debug("CenterlinesAtFromPnt.Count:  " + CenterlinesAtFromPnt.Count);
                // Writes each centerline's object id and roadway id, indented under the count; an
                // empty list writes the count 0 and nothing else.
                foreach (var cl in CenterlinesAtFromPnt)
                {
                    _logger.Debug("    ObjectId == " + cl.ObjectId);
                    _logger.Debug("    RoadwayId == " + cl.RoadwayId);
                }
            }
            if (CenterlinesAtToPnt == null)
                _logger.Debug("CenterlinesAtToPnt is  NULL");
            else
            {
                _logger.Debug("CenterlinesAtToPnt.Count:  " + CenterlinesAtToPnt.Count);
                foreach (var cl in CenterlinesAtToPnt)
                {
                    _logger.Debug("    ObjectId == " + cl.ObjectId);
                    _logger.Debug("    RoadwayId == " + cl.RoadwayId);
                }
            }

            if (OrigFromPntSeqFromDate.HasValue)
                _logger.Debug("OrigFromPntSeqFromDate.Value:  " + OrigFromPntSeqFromDate.Value);
            else
                _logger.Debug("OrigFromPntSeqFromDate No Value");
            if (OrigToPntSeqToDate.HasValue)
                _logger.Debug("OrigToPntSeqToDate.Value:  " + OrigToPntSeqToDate.Value);
            else
                _logger.Debug("OrigToPntSeqToDate No Value");
            // Logs only how many overlaps there are, not what they contain.
            if (Overlaps == null)
                _logger.Debug("Overlaps is  NULL");
            else
                _logger.Debug("Overlaps.Count:  " + Overlaps.Count);
            _logger.Debug("------------------------ActivityDataObject--------------------------");
        }
    }
}
