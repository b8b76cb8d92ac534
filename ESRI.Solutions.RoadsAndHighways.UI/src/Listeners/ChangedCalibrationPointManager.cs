/*
 * Collects the edits made to calibration-point feature classes during the current edit session
 * into a caller-owned list of ChangedCalibrationPoint entries. GetAllChanges reads the session's
 * data changes and matches each modified class to an Lrs by its calibration point class name. For
 * each matched class it extracts updates, then deletes, then inserts. Each difference row becomes
 * old and new CalibrationPoint snapshots, read through the field names configured on that Lrs. A
 * feature that is already in the list gets a further entry chained from its latest one, so one
 * feature can have several entries, in the order found. The list is only appended to here.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.RoadsAndHighways.UI.Extension;

namespace ESRI.Solutions.RoadsAndHighways.UI.Listeners
{
    internal class ChangedCalibrationPointManager
    {
        #region Member Variables

        /// <summary>
        /// Searched in order by GetLrsForCalibrationPointFeatureClass. Null entries are skipped.
        /// </summary>
        private readonly List<Lrs> _allLrs;

        #endregion

        #region Constructors

        internal ChangedCalibrationPointManager(List<Lrs> allLrs)
        {
            _allLrs = allLrs;
        }

        private ChangedCalibrationPointManager()
        {
        }

        #endregion

        #region Public methods

        /// <summary>
        /// The workspace must implement IWorkspaceEdit2, or the cast throws. Cancellation is
        /// checked before each class and between the three passes. It throws
        /// OperationCanceledException and leaves any entries added so far in the list.
        /// </summary>
        internal void GetAllChanges(IWorkspace workspace, List<ChangedCalibrationPoint> changedCalibrationPoints, HighwayDataManagementExtension extension, ITrackCancel trackCancel = null)
        {
            if (_allLrs.Count == 0)
                return;

            //Z-Add this check because XV cannot manipulate shapes fast enough
            if (extension != null)
            {
                CenterlineEditListener listener = extension.CenterlineEditListener;
                if (listener != null)
                {
                    if (!listener.CalibrationPointManualEditsFlag)
                    {
                        return;
                    }
                }
            }

            // Changes are taken across the whole edit session rather than a single operation.
            IDataChangesEx dataChangesEx = (IDataChangesEx)((IWorkspaceEdit2)workspace).get_EditDataChanges(esriEditDataChangesType.esriEditDataChangesWithinSession);

            IEnumBSTR modifiedClasses = dataChangesEx.ModifiedClasses;
            String modifiedClass = null;
            // Next returns null once every modified class name has been read.
            while ((modifiedClass = modifiedClasses.Next()) != null)
            {
                if (trackCancel != null && !trackCancel.Continue())
                    throw new OperationCanceledException();

                Lrs lrs = GetLrsForCalibrationPointFeatureClass(modifiedClass);
                // Classes that match no Lrs, such as non-calibration classes, are ignored.
                if (lrs == null)
                    continue;

                // The passes run in this order, so for a given feature, entries from a later pass
                // chain onto entries added by an earlier one.
                GetChangesForClass(dataChangesEx, modifiedClass, esriDifferenceType.esriDifferenceTypeUpdateNoChange, changedCalibrationPoints, lrs);
                if (trackCancel != null && !trackCancel.Continue())
                    throw new OperationCanceledException();
                GetChangesForClass(dataChangesEx, modifiedClass, esriDifferenceType.esriDifferenceTypeDeleteNoChange, changedCalibrationPoints, lrs);
                if (trackCancel != null && !trackCancel.Continue())
                    throw new OperationCanceledException();
                GetChangesForClass(dataChangesEx, modifiedClass, esriDifferenceType.esriDifferenceTypeInsert, changedCalibrationPoints, lrs);
            }
        }

        /// <summary>
        /// The difference cursor is released when the using block ends. Rows that are not features
        /// become null through the as casts.
        /// </summary>
        private void GetChangesForClass(IDataChangesEx dataChangesEx, String modifiedClass, esriDifferenceType diffType, List<ChangedCalibrationPoint> changedCalibrationPoints, Lrs lrs)
        {
            using (ComReleaser comReleaser = new ComReleaser())
            {
                IDifferenceCursorEx differences = dataChangesEx.ExtractEx(modifiedClass, diffType);
                comReleaser.ManageLifetime(differences);
                Int32 featureOIDUnsigned;
                IRow originalRow;
                IRow currentRow;
                ILongArray changedFields;

                // A priming read comes before the loop. An object id of -1 marks the end of the
                // differences.
                differences.Next(out featureOIDUnsigned, out currentRow, out originalRow, out changedFields);
                while (featureOIDUnsigned != -1)
                {
                    CreateDifferenceRow(modifiedClass, featureOIDUnsigned, originalRow as IFeature, currentRow as IFeature, lrs, changedCalibrationPoints);
                    differences.Next(out featureOIDUnsigned, out currentRow, out originalRow, out changedFields);
                }
            }
        }

        /// <summary>
        /// First tries an exact, case-insensitive match against every Lrs. If none matches and the
        /// name is qualified, it retries with the part after the last dot, so "a.b.CP" is matched
        /// as "CP".
        /// </summary>
        private Lrs GetLrsForCalibrationPointFeatureClass(string featureClassName)
        {
            foreach (Lrs l in _allLrs)
            {
                if (l == null)
                    continue;
                if (featureClassName.Equals(l.CalibrationPointFCName, StringComparison.InvariantCultureIgnoreCase))
                    return l;
            }

            if (featureClassName.Contains("."))
            {
                featureClassName = featureClassName.Substring(featureClassName.LastIndexOf(".") + 1);
                foreach (Lrs l in _allLrs)
                {
                    if (l == null)
                        continue;
                    if (featureClassName.Equals(l.CalibrationPointFCName, StringComparison.InvariantCultureIgnoreCase))
                        return l;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds at most one entry per difference row. A row with neither an original nor a current
        /// feature is skipped.
        /// </summary>
        private void CreateDifferenceRow(String modifiedClass, Int32 featureOID, IFeature originalRow, IFeature currentRow, Lrs lrs, List<ChangedCalibrationPoint> changedCalibrationPoints)
        {
            if (null == originalRow && null == currentRow)
                return;

            CalibrationPoint currentCP = CreateCalibrationPoint(currentRow, lrs);

            //See if we already have changes to this CalibrationPoint. That could happen if a user "loses" an edit and
            //then undoes the loss.
            ChangedCalibrationPoint lastVersion = FindLastVersion(modifiedClass, featureOID, changedCalibrationPoints);
            // First sighting of this feature: the original snapshot is built only here, and an
            // entry is added only if the two snapshots compare unequal.
            if (null == lastVersion)
            {
                CalibrationPoint originalCP = CreateCalibrationPoint(originalRow, lrs);
                if (originalCP != currentCP)
                {
                    //No previous version of this calibration point in the list, add a new change.
                    ChangedCalibrationPoint calibrationPoint = new ChangedCalibrationPoint
                                                       {
                                                           OldCalibrationPoint = originalCP, 
                                                           NewCalibrationPoint = currentCP,
                                                           ObjectId = featureOID,
                                                           FeatureClassName = modifiedClass
                                                       };
                    calibrationPoint.CalculateAffectedTimeRanges();
                    changedCalibrationPoints.Add(calibrationPoint);
                }
            }
            else if (currentCP != lastVersion.NewCalibrationPoint)
            {
                //Previous version of this calibration point, add a new change and set the previous end point
                //with the one from this row.
                ChangedCalibrationPoint calibrationPoint = new ChangedCalibrationPoint(lastVersion)
                                                   {
                                                       OldCalibrationPoint = lastVersion.NewCalibrationPoint,
                                                       NewCalibrationPoint = currentCP
                                                   };
                calibrationPoint.CalculateAffectedTimeRanges();
                changedCalibrationPoints.Add(calibrationPoint);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// A null result stands for a missing side, such as the original of an insert or the
        /// current of a delete. ShapeCopy keeps the snapshot's geometry separate from the feature.
        /// Field indexes are looked up by the Lrs's configured names on every call.
        /// </summary>
        private CalibrationPoint CreateCalibrationPoint(IFeature feature, Lrs lrs)
        {
            if (null == feature || null == lrs)
                return null;

            CalibrationPoint cp = new CalibrationPoint();
            cp.ObjectId = feature.OID;
            cp.Shape = feature.ShapeCopy;
            cp.LRMMeasure = feature.get_Value(feature.Fields.FindField(lrs.FieldNames.CalibrationPoint.Measure)).ToDouble();
            cp.RouteId = feature.get_Value(feature.Fields.FindField(lrs.FieldNames.CalibrationPoint.RouteId)).ToString();
            cp.NetworkId = feature.get_Value(feature.Fields.FindField(lrs.FieldNames.CalibrationPoint.NetworkId)).ToInt();
            cp.FromDate = feature.get_Value(feature.Fields.FindField(lrs.FieldNames.CalibrationPoint.FromDate)).ToNullableDateTime();
            cp.ToDate = feature.get_Value(feature.Fields.FindField(lrs.FieldNames.CalibrationPoint.ToDate)).ToNullableDateTime();
            
            return cp;
        }

        /// <summary>
        /// Returns the most recently added entry with the same class name (ignoring case) and
        /// object id, or null if there is none.
        /// </summary>
        private ChangedCalibrationPoint FindLastVersion(String modifiedClassName, Int32 featureOID, List<ChangedCalibrationPoint> changedCalibrationPoints)
        {
            return changedCalibrationPoints.FindLast((ChangedCalibrationPoint cp) => cp.FeatureClassName.Equals(modifiedClassName, StringComparison.InvariantCultureIgnoreCase) && cp.ObjectId == featureOID);
        }

        #endregion
    }
}
