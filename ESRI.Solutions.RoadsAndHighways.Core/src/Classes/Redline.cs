/*
 * Reads a redline feature's route id, from and to measures and effective date through the LRS
 * field-name map, then carries the user's edit inputs: split measures, reassign measures, dates,
 * target route and the calibration points changed during the edit. For a realign activity,
 * SwapFromToWithSplitFromIfRealign saves the from and to measures and replaces them with the split
 * measures, and SwapMsToOrigForRealign puts the saved values back. That order matters, because the
 * restore acts only after something has been saved. Text inputs go through double.TryParse, so
 * text that fails to parse leaves the previous numeric value in place.
 */
using System;
using System.Collections.Generic;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.ArcGIS;
using NLog;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace ESRI.Solutions.RoadsAndHighways.Core.Classes
{
    public class Redline
    {
        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        private readonly Lrs _lrs;
        private string _separator;
        /// <summary>
        /// NaN means "nothing saved"; SwapMsToOrigForRealign checks for it, so one swap is undone
        /// at most once.
        /// </summary>
        private double _origFromMeasure = double.NaN;
        private double _origToMeasure = double.NaN;
        /// <summary>
        /// Set once in the constructor and never replaced, so GetModifiedCalibrationPoints always
        /// hands out this same list.
        /// </summary>
        private readonly List<CalibrationPoint> _modifiedCalibrationPoints;

        /// <summary>
        /// The measures start as NaN, so a null feature leaves them NaN and FeatureExists false.
        /// _lrs is assigned before ReadFeatureValues because the field names are read from it.
        /// </summary>
        public Redline(IFeature feature, Lrs lrsInMap, string separator)
        {
            FromMeasure = double.NaN;
            ToMeasure = double.NaN;
            _lrs = lrsInMap;
            _separator = separator;
            _modifiedCalibrationPoints = new List<CalibrationPoint>();
            ReadFeatureValues(feature);
        }

        public List<string> RouteIdAsList { get; private set; }
        public Dictionary<string, object> OptionalRouteAttributes { get; set; }
        public bool FeatureExists { get { return RedlineFeature != null; } }
        public IFeature RedlineFeature { get; private set; }
        public string RouteId { get; set; }
        public double FromMeasure { get; set; }

        public double ToMeasure { get; set; }

        /// <summary>
        /// This is the Measure Value of the Split Location
        /// </summary>
        public double SplitFromMeasure { get; private set; }
        public string SplitFromMeasureAsStr { get; set; }

        /// <summary>
        /// This is the Measure Value of the 2nd Split Location
        /// </summary>
        public double SplitToMeasure { get; private set; }
        public string SplitToMeasureAsStr { get; set; }

        public double FromReassignMeasure { get; private set; }
        public double ToReassignMeasure { get; private set; }
        public DateTime? EffectiveDate { get; set; }
        public DateTime? RetireDate { get; set; }
        public bool UpdateDownstream { get; set; }
        public bool UpdateDownstreamRealign { get; set; }
        public String ReassignToRouteId { get; set; }

        /// <summary>
        /// Restores only for RealignRoute and only when both saved values are present, then resets
        /// them to NaN so a second call does nothing. Example: From 10 and To 20 with split
        /// measures 12 and 18 become 12 and 18 after the swap, and 10 and 20 again after this
        /// restore.
        /// </summary>
        public void SwapMsToOrigForRealign(ActivityTypes activityType)
        {
            if (activityType == ActivityTypes.RealignRoute &&
                !double.IsNaN(_origFromMeasure) && !double.IsNaN(_origToMeasure))
            {
                FromMeasure = _origFromMeasure;
                ToMeasure = _origToMeasure;
                _origFromMeasure = double.NaN;
                _origToMeasure = double.NaN;
            }
        }

        public void SetRouteIdAsList(List<string> listValues)
        {
            RouteIdAsList = listValues;
        }

        /// <summary>
        /// Text that fails to parse leaves FromReassignMeasure unchanged (0 if it was never set);
        /// parsing uses the current culture.
        /// </summary>
        public void SetFromReassignMeasure(string text)
        {
            double res;
            if (double.TryParse(text, out res))
            {
                FromReassignMeasure = res;
            }
        }

        public void SetToReassignMeasure(string text)
        {
            double res;
            if (double.TryParse(text, out res))
            {
                ToReassignMeasure = res;
            }
        }

        /// <summary>
        /// Call once before restoring: a second call before SwapMsToOrigForRealign would save the
        /// already swapped split values as the originals.
        /// </summary>
        public void SwapFromToWithSplitFromIfRealign(ActivityTypes activityType)
        {
            if (activityType == ActivityTypes.RealignRoute)
            {
                _origFromMeasure = FromMeasure;
                _origToMeasure = ToMeasure;
                FromMeasure = SplitFromMeasure;
                ToMeasure = SplitToMeasure;
            }
        }

        /// <summary>
        /// Always returns true. A null feature sets nothing, so RedlineFeature, RouteId and the
        /// dates stay at their defaults and the measures stay NaN.
        /// </summary>
        bool ReadFeatureValues(IFeature feature)
        {
            var res = true;
            if (feature != null)
            {
                RedlineFeature = feature;
                RouteId = RedlineFeature.GetFieldValue(_lrs.FieldNames.Redline.RouteId);
                FromMeasure = RedlineFeature.GetFieldValue(_lrs.FieldNames.Redline.FromMeasure).ToDouble();
                ToMeasure = RedlineFeature.GetFieldValue(_lrs.FieldNames.Redline.ToMeasure).ToDouble();
                EffectiveDate = RedlineFeature.GetFieldValue(_lrs.FieldNames.Redline.EffectiveDate).ToNullableDateTime();
            }
            return res;
        }

        /// <summary>
        /// The raw text is kept even when it fails to parse, so the logged string can differ from
        /// SplitFromMeasure, which keeps its earlier value.
        /// </summary>
        public void SetIntersectionFromM(string text)
        {
            SplitFromMeasureAsStr = text;
            double res;
            if (double.TryParse(text, out res))
            {
                SplitFromMeasure = res;
            }
        }

        /// <summary>
        /// Same rule as SetIntersectionFromM: SplitToMeasureAsStr always takes the text, while
        /// SplitToMeasure changes only when the text parses.
        /// </summary>
        public void SetIntersectionToM(string text)
        {
            SplitToMeasureAsStr = text;
            double res;
            if (double.TryParse(text, out res))
            {
                SplitToMeasure = res;
            }
        }

        /// <summary>
        /// Appends without checking, so the same calibration point can be added more than once.
        /// </summary>
        public void AddToModifiedCalibrationPoints(CalibrationPoint cp)
        {
            _modifiedCalibrationPoints.Add(cp);
        }

        /// <summary>
        /// Returns the internal list itself, so changes the caller makes to it show up in this
        /// object.
        /// </summary>
        public List<CalibrationPoint> GetModifiedCalibrationPoints()
        {
            return _modifiedCalibrationPoints;
        }


        /// <summary>
        /// The try/catch means a failure while reading feature values is logged as an error instead
        /// of being thrown to the caller. The OID is read only when the feature exists and reports
        /// having one.
        /// </summary>
        public void LogRedlineObjValues()
        {
            try
            {
                _logger.Debug("Redline Object Values:");
                _logger.Debug("Feature Exists :" + FeatureExists);
                if (FeatureExists && RedlineFeature.HasOID)
                {
                    _logger.Debug("Feature OID  :" + RedlineFeature.OID);
                }
                _logger.Debug("RouteId  :" + RouteId);
                _logger.Debug("FromMeasure  :" + FromMeasure);
                _logger.Debug("ToMeasure  :" + ToMeasure);
                _logger.Debug("InputDate  :" + EffectiveDate);
                _logger.Debug("SplitFromMeasure  :" + SplitFromMeasure);
                _logger.Debug("SplitFromMeasureAsStr  :" + SplitFromMeasureAsStr);
                _logger.Debug("SplitToMeasure  :" + SplitToMeasure);
                _logger.Debug("SplitToMeasureAsStr  :" + SplitToMeasureAsStr);
            }
            catch (Exception ex)
            {
                _logger.ErrorException("LogRedlineObjValues", ex);
            }
        }
    }
}
