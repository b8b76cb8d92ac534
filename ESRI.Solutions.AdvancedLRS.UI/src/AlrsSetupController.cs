/*
 * Runs the logic behind a wizard that defines a new linear referencing system in a feature
 * workspace. Page initializers fill combo boxes and the mapping grid, page validators check the
 * choices and report through ValidationErrorMsg, and SaveLrs builds and stores the result. The
 * pages share state, so calls must follow page order: the page-2 check caches the existing LRS
 * records used to exclude datasets already taken, the page-5 initializer and check produce the
 * FieldNames that SaveLrs needs, and SaveLrs sets the LRS that LaunchCreateNetworkDialog uses.
 * CreateMinimalSchema records the domains and tables it creates, so DeleteMinimalSchema can remove
 * them until SaveLrs clears that record.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.CatalogUI;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.SystemUI;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using NLog;
using ValueType = System.ValueType;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.DataSourcesRaster;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    /// <summary>
    /// One instance serves one wizard run. Fields such as _existingLrs, FieldNames, _mappedTables
    /// and _createdLrs are filled by earlier pages and read by later ones, so a fresh instance
    /// starts with none of them set, and methods that read them depend on the earlier calls having
    /// run.
    /// </summary>
    public class AlrsSetupController
    {
        #region Class fields
        /// <summary>
        /// Groups the field definitions of one input table under the label shown in the table combo
        /// box. ValidateWizardPage5_FieldMapping and UpdateFieldsToMapDataGridView find entries by
        /// comparing this label with resource strings, so the label set in each GetFieldsFor*
        /// method must stay exactly equal to the one those lookups use.
        /// </summary>
        private class MappedTable
        {
            public string TableLabel;
            /// <summary>
            /// Kept in grid order: row i of the mapping grid edits element i, and
            /// HandleFieldsToMapCellLeaveEvent relies on this when it indexes the list by row
            /// number.
            /// </summary>
            public readonly List<FieldDefinition> FieldNames = new List<FieldDefinition>();
        }

        /// <summary>
        /// Mapped field names for all four tables. The page-5 initializer replaces it with a fresh
        /// instance, the page-5 check fills it from the grid, SaveLrs may replace the roadway id
        /// names, and the finished object is stored on the new Lrs. It is null until page 5 has
        /// been initialized.
        /// </summary>
        private Core.FieldNames.LrsEntitiesFieldNames FieldNames { get; set; }
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly IFeatureWorkspace _featureWorkspace;
        /// <summary>
        /// Set only when a validator fails; a later successful call leaves the previous message in
        /// place, so it is meaningful only right after a false result.
        /// </summary>
        private string _validationErrorMsg;

        /// <summary>
        /// Tables built by CreateMinimalSchema. DeleteMinimalSchema deletes them, while SaveLrs
        /// only releases their COM references and empties the list, after which they can no longer
        /// be removed through this class.
        /// </summary>
        private readonly List<ITable> _minimumSchemaTables = new List<ITable>();
        /// <summary>
        /// Names of the domains CreateMinimalSchema found absent and created, so
        /// DeleteMinimalSchema removes only those and leaves any domain that existed before.
        /// </summary>
        private readonly List<string> _createdDomains = new List<string>();
        /// <summary>
        /// Built by InitializeWizardPage5_FieldMapping in the order calibration point, centerline,
        /// centerline sequence, redline. The page-5 check and the grid update call Find on it,
        /// which throws while it is still null.
        /// </summary>
        private List<MappedTable> _mappedTables;
        /// <summary>
        /// The table whose fields the grid currently shows; HandleFieldsToMapCellLeaveEvent writes
        /// the user's edits into its definitions.
        /// </summary>
        private MappedTable _selectedMappedTable;
        /// <summary>
        /// Set only after SaveLrs has stored the record; LaunchCreateNetworkDialog does nothing
        /// while it is null.
        /// </summary>
        private Lrs _createdLrs;
        /// <summary>
        /// Loaded by the page-2 check only when the LRS system tables exist. While it is null,
        /// every "already used by another LRS" check and every candidate filter is skipped.
        /// </summary>
        private List<Lrs> _existingLrs;

        /// <summary>
        /// Progress controls lent by the caller for the duration of SaveLrs. They are cleared in
        /// its finally block, and both progress updaters return at once unless all five are set.
        /// </summary>
        private Label _lblOverallProgress;
        private ProgressBar _pbOverallProgress;
        private Label _lblCurStepProgress;
        private ProgressBar _pbCurStepProgress;
        private Label _lblTimeElapsed;
        /// <summary>
        /// Start time of SaveLrs; both progress updaters measure the elapsed-time label from it.
        /// </summary>
        private DateTime _timerStart;
        /// <summary>
        /// One-based overall step: 1 selects the first label in _progressSteps. UpdateProgress
        /// increments it at each sub-step start, and SaveLrs sets it directly to 1, 4 and 5.
        /// </summary>
        private int _curProgressStep;
        /// <summary>
        /// Labels indexed by step minus one. Five entries cover steps 1 to 5; for a step above 5,
        /// UpdateOverallProgress leaves the label unchanged.
        /// </summary>
        private readonly string[] _progressSteps =
        { Properties.Resources.InitializingSystemTables, Properties.Resources.ConfiguringCenterline,
            Properties.Resources.ConfiguringCenterlineSequence, Properties.Resources.StoringALRS, Properties.Resources.Done };
        #endregion

        #region Constructor
        /// <summary>
        /// Stores the workspace with no checks. Later code casts it to IWorkspace, IWorkspace2,
        /// IVersionedWorkspace or IWorkspaceEdit2 as needed, and InitializeWizardPage4_Schema
        /// throws an LrsException when it is not an IWorkspace.
        /// </summary>
        public AlrsSetupController(IFeatureWorkspace featureWorkspace)
        {
            _featureWorkspace = featureWorkspace;
        }

        public string ValidationErrorMsg
        {
            get { return _validationErrorMsg; }
        }
        #endregion

        #region Validations

        /// <summary>
        /// Checks the proposed LRS name and, as a side effect, caches the existing LRS records in
        /// _existingLrs for the later pages and candidate filters.
        /// </summary>
        internal bool ValidateWizardPage2_GeneralProperties(string name)
        {
            // The class matches any character that is not a word character, hyphen, underscore or
            // space, so a match means the name holds a bad character. For example, "Main LRS-1"
            // passes and "LRS#1" fails at "#".
            Regex goodALRSNameRegex = new Regex(@"[^\w\-_ ]");
            // Empty names and names starting with a space are rejected before the pattern is
            // tried; a trailing space is still allowed because space is in the permitted set.
            if (name.Length == 0 || name.Substring(0, 1).Equals(" ") || goodALRSNameRegex.IsMatch(name))
            {
                _validationErrorMsg = Properties.Resources.CorrectInvalidALRSName;
                return false;
            }

            AdvancedLrsDataset lrsDataset = new AdvancedLrsDataset(_featureWorkspace);
            // Without the system tables there are no stored LRS records to compare against, so the
            // name is accepted and _existingLrs keeps whatever it held before.
            if (lrsDataset.IsLrsTablesExist())
            {
                LrsRepository lrsRepository = new LrsRepository(_featureWorkspace, lrsDataset.CurrentUserSchemaPrefix);
                _existingLrs = lrsRepository.GetMultipleAsList();

                foreach (Lrs existingLrs in _existingLrs)
                {
                    // Names are compared ignoring case under the invariant culture, so "Roads"
                    // clashes with an existing "ROADS".
                    if (existingLrs.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        _validationErrorMsg = Properties.Resources.SameNameAlreadyExists;
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Checks the inputs for creating a minimal schema: the spatial reference, both tolerances,
        /// and then each of the four target names in turn. The first problem found sets the message
        /// and returns false, so later inputs are not examined.
        /// </summary>
        internal bool ValidateWizardPage3_MinimalSchema(string spatialReferenceString, ISpatialReference spatialReference, string centerlineFeatureClass, string calibrationPointFeatureClass,
            string redlineFeatureClass, string centerlineSequenceTable, string xyTolerance, string zTolerance)
        {
            // Both the spatial reference object and its display string are required, and an
            // unknown coordinate system counts as not chosen.
            if (spatialReference == null || spatialReference is IUnknownCoordinateSystem || string.IsNullOrEmpty(spatialReferenceString))
            {
                _validationErrorMsg = Properties.Resources.SelectValidSpatialReference;
                return false;
            }

            double xyTol;
            // A tolerance must parse under the current culture as a finite, non-negative double.
            // For example, "0" and "0.001" pass, while "-0.1" and "abc" fail.
            if (!double.TryParse(xyTolerance, out xyTol) || xyTol.IsNaNOrInfinity() || xyTol < 0)
            {
                _validationErrorMsg = Properties.Resources.SelectValidXYTolerance;
                return false;
            }

            // The Z tolerance gets the same parse and range test, reusing the same local variable.
            if (!double.TryParse(zTolerance, out xyTol) || xyTol.IsNaNOrInfinity() || xyTol < 0)
            {
                _validationErrorMsg = Properties.Resources.SelectValidXYTolerance;
                return false;
            }

            // One field checker bound to the target workspace judges all four names by that
            // workspace's naming rules; a non-zero result from ValidateTableName counts as
            // invalid.
            var pFieldChecker = (IFieldChecker)new FieldChecker();
            pFieldChecker.InputWorkspace = _featureWorkspace as IWorkspace;
            string validatedName;

            // Each feature class name passes three tests in order: a valid, non-blank name; not
            // already the centerline of another LRS; and, when a class of that name already
            // exists, a spatial reference with the chosen factory code. An existing class that
            // passes is later reused by CreateMinimalSchema instead of being created.
            if (string.IsNullOrEmpty(centerlineFeatureClass.Trim()) || pFieldChecker.ValidateTableName(centerlineFeatureClass, out validatedName) != 0)
            {
                _validationErrorMsg = string.Format(Properties.Resources.SelectValidFeatureClassName, Core.Properties.Resources.Centerline);
                return false;
            }
            else if (_existingLrs != null && _existingLrs.Exists(lrs => lrs.CenterlineFCName.Equals(centerlineFeatureClass.Trim(), StringComparison.InvariantCultureIgnoreCase)))
            {
                _validationErrorMsg = string.Format(Properties.Resources.FeatureClassAlreadyUsed, Core.Properties.Resources.Centerline, centerlineFeatureClass);
                return false;
            }
            else
            {
                IDatasetName datasetName;
                // SameSpatialReference compares only factory codes. It also returns false when the
                // dataset cannot be opened or has no spatial reference, so such a dataset is
                // reported here as having a different spatial reference.
                if (DatasetExists(centerlineFeatureClass.Trim(), esriDatasetType.esriDTFeatureClass, out datasetName)
                    && !SameSpatialReference(spatialReference.FactoryCode, datasetName))
                {
                    _validationErrorMsg = string.Format(Properties.Resources.FeatureClassDifferentSpatialReference, Core.Properties.Resources.Centerline, centerlineFeatureClass);
                    return false;
                }
            }

            // The calibration point name gets the same three tests, with the reuse check made only
            // against other LRSs' calibration point names.
            if (string.IsNullOrEmpty(calibrationPointFeatureClass.Trim()) || pFieldChecker.ValidateTableName(calibrationPointFeatureClass, out validatedName) != 0)
            {
                _validationErrorMsg = string.Format(Properties.Resources.SelectValidFeatureClassName, Properties.Resources.CalibrationPoint);
                return false;
            }
            else if (_existingLrs != null && _existingLrs.Exists(lrs => lrs.CalibrationPointFCName.Equals(calibrationPointFeatureClass.Trim(), StringComparison.InvariantCultureIgnoreCase)))
            {
                _validationErrorMsg = string.Format(Properties.Resources.FeatureClassAlreadyUsed, Properties.Resources.CalibrationPoint, calibrationPointFeatureClass);
                return false;
            }
            else
            {
                IDatasetName datasetName;
                if (DatasetExists(calibrationPointFeatureClass.Trim(), esriDatasetType.esriDTFeatureClass, out datasetName) && !SameSpatialReference(spatialReference.FactoryCode, datasetName))
                {
                    _validationErrorMsg = string.Format(Properties.Resources.FeatureClassDifferentSpatialReference, Properties.Resources.CalibrationPoint, calibrationPointFeatureClass);
                    return false;
                }
            }

            // The redline name gets the same three tests, with the reuse check made only against
            // other LRSs' redline names.
            if (string.IsNullOrEmpty(redlineFeatureClass.Trim()) || pFieldChecker.ValidateTableName(redlineFeatureClass, out validatedName) != 0)
            {
                _validationErrorMsg = string.Format(Properties.Resources.SelectValidFeatureClassName, Properties.Resources.Redline);
                return false;
            }
            else if (_existingLrs != null && _existingLrs.Exists(lrs => lrs.RedlineFCName.Equals(redlineFeatureClass.Trim(), StringComparison.InvariantCultureIgnoreCase)))
            {
                _validationErrorMsg = string.Format(Properties.Resources.FeatureClassAlreadyUsed, Properties.Resources.Redline, redlineFeatureClass);
                return false;
            }
            else
            {
                IDatasetName datasetName;
                if (DatasetExists(redlineFeatureClass.Trim(), esriDatasetType.esriDTFeatureClass, out datasetName) && !SameSpatialReference(spatialReference.FactoryCode, datasetName))
                {
                    _validationErrorMsg = string.Format(Properties.Resources.FeatureClassDifferentSpatialReference, Properties.Resources.Redline, redlineFeatureClass);
                    return false;
                }
            }

            // The sequence table gets the name and reuse tests but no spatial reference test,
            // because a table has no geometry.
            if (string.IsNullOrEmpty(centerlineSequenceTable.Trim()) || pFieldChecker.ValidateTableName(centerlineSequenceTable, out validatedName) != 0)
            {
                _validationErrorMsg = string.Format(Properties.Resources.SelectValidTableName, Core.Properties.Resources.CenterlineSequence);
                return false;
            }
            else if (_existingLrs != null && _existingLrs.Exists(lrs => lrs.CenterlineSequenceTableName.Equals(centerlineSequenceTable.Trim(), StringComparison.InvariantCultureIgnoreCase)))
            {
                _validationErrorMsg = string.Format(Properties.Resources.TableAlreadyUsed, Core.Properties.Resources.CenterlineSequence, centerlineSequenceTable);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks the existing-data selections. Every combo must hold a real listed item rather
        /// than typed text, and the calibration point and redline classes must share the
        /// centerline's spatial reference factory code.
        /// </summary>
        internal bool ValidateWizardPage4_Schema(ComboBox cboCenterlineFeatureClass, ComboBox cboCalibrationPointFeatureClass, ComboBox cboRedlineFeatureClass, ComboBox cboCenterlineSequenceTable)
        {
            // The type test fails both for an empty selection and for text typed into the combo
            // without picking an item, because SelectedItem is then not a NamedFeatureClass.
            if (!(cboCenterlineFeatureClass.SelectedItem is NamedFeatureClass))
            {
                _validationErrorMsg = string.Format(Properties.Resources.SelectValidFeatureClass, Core.Properties.Resources.Centerline);
                return false;
            }

            // Only the centerline is rechecked against existing LRSs here. The lists that
            // InitializeWizardPage4_Schema filled already leave out classes and tables used by
            // other LRSs.
            if (_existingLrs != null && _existingLrs.Exists(lrs => lrs.CenterlineFCName.Equals(cboCenterlineFeatureClass.Text, StringComparison.InvariantCultureIgnoreCase)))
            {
                _validationErrorMsg = string.Format(Properties.Resources.FeatureClassAlreadyUsed, Core.Properties.Resources.Centerline, cboCenterlineFeatureClass.Text);
                return false;
            }

            IFeatureClass centerlineFeatureClass = (cboCenterlineFeatureClass.SelectedItem as NamedFeatureClass).FeatureClass;
            ISpatialReference centerlineSpatialReference = (centerlineFeatureClass as IGeoDataset).SpatialReference;
            // The centerline's spatial reference is the baseline for the next two comparisons, so
            // a centerline without one stops validation here.
            if (centerlineSpatialReference == null)
            {
                _validationErrorMsg = string.Format(Properties.Resources.FeatureClassSpatialReferenceNotSet, Core.Properties.Resources.Centerline);
                return false;
            }

            if (!(cboCalibrationPointFeatureClass.SelectedItem is NamedFeatureClass))
            {
                _validationErrorMsg = string.Format(Properties.Resources.SelectValidFeatureClass, Properties.Resources.CalibrationPoint);
                return false;
            }

            IFeatureClass calibrationPointFeatureClass = (cboCalibrationPointFeatureClass.SelectedItem as NamedFeatureClass).FeatureClass;
            // The calibration point class is reopened through its full name to compare codes, so a
            // dataset that fails to open also fails this test.
            if (!SameSpatialReference(centerlineSpatialReference.FactoryCode, (calibrationPointFeatureClass as IDataset).FullName as IDatasetName))
            {
                _validationErrorMsg = string.Format(Properties.Resources.FeatureClassSpatialReferencesDifferent, Core.Properties.Resources.Centerline, Properties.Resources.CalibrationPoint);
                return false;
            }

            if (!(cboRedlineFeatureClass.SelectedItem is NamedFeatureClass))
            {
                _validationErrorMsg = string.Format(Properties.Resources.SelectValidFeatureClass, Properties.Resources.Redline);
                return false;
            }

            IFeatureClass redlineFeatureClass = (cboRedlineFeatureClass.SelectedItem as NamedFeatureClass).FeatureClass;
            if (!SameSpatialReference(centerlineSpatialReference.FactoryCode, (redlineFeatureClass as IDataset).FullName as IDatasetName))
            {
                _validationErrorMsg = string.Format(Properties.Resources.FeatureClassSpatialReferencesDifferent, Core.Properties.Resources.Centerline, Properties.Resources.Redline);
                return false;
            }

            // The sequence table only has to be a listed item; there is no spatial reference to
            // compare.
            if (!(cboCenterlineSequenceTable.SelectedItem is NamedTable))
            {
                _validationErrorMsg = string.Format(Properties.Resources.SelectValidTable, Core.Properties.Resources.CenterlineSequence);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies each grid mapping into FieldNames and fails on the first required field left
        /// unmapped. This is the step that writes the names SaveLrs later uses, so it must run and
        /// succeed before SaveLrs. A failure leaves FieldNames partly updated.
        /// </summary>
        internal bool ValidateWizardPage5_FieldMapping()
        {
            // Tables are found by their resource labels and a missing table is skipped, but
            // InitializeWizardPage5_FieldMapping adds all four.
            MappedTable calibrationPoint = _mappedTables.Find(mt => mt.TableLabel == Properties.Resources.CalibrationPointFeatureClass);
            if (calibrationPoint != null)
            {
                // Row labels match case-insensitively, and GetFieldName strips any alias suffix
                // from the chosen entry. If no row carries the label, the emptiness test sees
                // whatever value the fresh FieldNames instance already held.
                FieldDefinition fd = calibrationPoint.FieldNames.Find(fn => fn.FieldLabel.Equals(Properties.Resources.Measure, StringComparison.InvariantCultureIgnoreCase));
                if (fd != null)
                    FieldNames.CalibrationPoint.Measure = GetFieldName(fd.MappedField);

                if (string.IsNullOrEmpty(FieldNames.CalibrationPoint.Measure))
                {
                    _validationErrorMsg = string.Format(Properties.Resources.TableOrFeatureClassFieldNotMapped, Properties.Resources.Measure, Properties.Resources.CalibrationPoint);
                    return false;
                }

                fd = calibrationPoint.FieldNames.Find(fn => fn.FieldLabel.Equals(Properties.Resources.FromDate, StringComparison.InvariantCultureIgnoreCase));
                if (fd != null)
                    FieldNames.CalibrationPoint.FromDate = GetFieldName(fd.MappedField);

                if (string.IsNullOrEmpty(FieldNames.CalibrationPoint.FromDate))
                {
                    _validationErrorMsg = string.Format(Properties.Resources.TableOrFeatureClassFieldNotMapped, Properties.Resources.FromDate, Properties.Resources.CalibrationPoint);
                    return false;
                }

                fd = calibrationPoint.FieldNames.Find(fn => fn.FieldLabel.Equals(Properties.Resources.ToDate, StringComparison.InvariantCultureIgnoreCase));
                if (fd != null)
                    FieldNames.CalibrationPoint.ToDate = GetFieldName(fd.MappedField);

                if (string.IsNullOrEmpty(FieldNames.CalibrationPoint.ToDate))
                {
                    _validationErrorMsg = string.Format(Properties.Resources.TableOrFeatureClassFieldNotMapped, Properties.Resources.ToDate, Properties.Resources.CalibrationPoint);
                    return false;
                }

                // From and to dates must be different fields, compared with OrdinalIgnoreCase, so
                // mapping "FromDate" and "FROMDATE" fails.
                if (FieldNames.CalibrationPoint.FromDate.IsEqual(FieldNames.CalibrationPoint.ToDate, StringComparison.OrdinalIgnoreCase))
                {
                    _validationErrorMsg = string.Format(Properties.Resources.FromToDateCannotBeSameField, Properties.Resources.CalibrationPoint);
                    return false;
                }

                fd = calibrationPoint.FieldNames.Find(fn => fn.FieldLabel.Equals(Core.Properties.Resources.RouteID, StringComparison.InvariantCultureIgnoreCase));
                if (fd != null)
                    FieldNames.CalibrationPoint.RouteId = GetFieldName(fd.MappedField);

                if (string.IsNullOrEmpty(FieldNames.CalibrationPoint.RouteId))
                {
                    _validationErrorMsg = string.Format(Properties.Resources.TableOrFeatureClassFieldNotMapped, Core.Properties.Resources.RouteID, Properties.Resources.CalibrationPoint);
                    return false;
                }

                fd = calibrationPoint.FieldNames.Find(fn => fn.FieldLabel.Equals(Properties.Resources.NetworkID, StringComparison.InvariantCultureIgnoreCase));
                if (fd != null)
                    FieldNames.CalibrationPoint.NetworkId = GetFieldName(fd.MappedField);

                if (string.IsNullOrEmpty(FieldNames.CalibrationPoint.NetworkId))
                {
                    _validationErrorMsg = string.Format(Properties.Resources.TableOrFeatureClassFieldNotMapped, Properties.Resources.NetworkID, Properties.Resources.CalibrationPoint);
                    return false;
                }
            }

            // Only the centerline id is needed from the centerline class. If that field is not a
            // GUID or GlobalID, SaveLrs adds roadway fields and replaces this name.
            MappedTable centerline = _mappedTables.Find(mt => mt.TableLabel == Properties.Resources.CenterlineFeatureClass);
            if (centerline != null)
            {
                FieldDefinition fd = centerline.FieldNames.Find(fn => fn.FieldLabel.Equals(Properties.Resources.CenterlineID, StringComparison.InvariantCultureIgnoreCase));
                if (fd != null)
                    FieldNames.Centerline.RoadwayId = GetFieldName(fd.MappedField);

                if (string.IsNullOrEmpty(FieldNames.Centerline.RoadwayId))
                {
                    _validationErrorMsg = string.Format(Properties.Resources.TableOrFeatureClassFieldNotMapped, Properties.Resources.CenterlineID, Core.Properties.Resources.Centerline);
                    return false;
                }
            }

            // The sequence table needs five mapped fields, checked in grid order before the date
            // distinctness rule.
            MappedTable centerlineSequence = _mappedTables.Find(mt => mt.TableLabel == Properties.Resources.CenterlineSequenceTable);
            if (centerlineSequence != null)
            {
                FieldDefinition fd = centerlineSequence.FieldNames.Find(fn => fn.FieldLabel.Equals(Properties.Resources.CenterlineID, StringComparison.InvariantCultureIgnoreCase));
                if (fd != null)
                    FieldNames.CenterlineSequence.RoadwayId = GetFieldName(fd.MappedField);

                if (string.IsNullOrEmpty(FieldNames.CenterlineSequence.RoadwayId))
                {
                    _validationErrorMsg = string.Format(Properties.Resources.TableOrFeatureClassFieldNotMapped, Properties.Resources.CenterlineID, Core.Properties.Resources.CenterlineSequence);
                    return false;
                }

                fd = centerlineSequence.FieldNames.Find(fn => fn.FieldLabel.Equals(Core.Properties.Resources.RouteID, StringComparison.InvariantCultureIgnoreCase));
                if (fd != null)
                    FieldNames.CenterlineSequence.RouteId = GetFieldName(fd.MappedField);

                if (string.IsNullOrEmpty(FieldNames.CenterlineSequence.RouteId))
                {
                    _validationErrorMsg = string.Format(Properties.Resources.TableOrFeatureClassFieldNotMapped, Core.Properties.Resources.RouteID, Core.Properties.Resources.CenterlineSequence);
                    return false;
                }

                fd = centerlineSequence.FieldNames.Find(fn => fn.FieldLabel.Equals(Properties.Resources.FromDate, StringComparison.InvariantCultureIgnoreCase));
                if (fd != null)
                    FieldNames.CenterlineSequence.FromDate = GetFieldName(fd.MappedField);

                if (string.IsNullOrEmpty(FieldNames.CenterlineSequence.FromDate))
                {
                    _validationErrorMsg = string.Format(Properties.Resources.TableOrFeatureClassFieldNotMapped, Properties.Resources.FromDate, Core.Properties.Resources.CenterlineSequence);
                    return false;
                }

                fd = centerlineSequence.FieldNames.Find(fn => fn.FieldLabel.Equals(Properties.Resources.ToDate, StringComparison.InvariantCultureIgnoreCase));
                if (fd != null)
                    FieldNames.CenterlineSequence.ToDate = GetFieldName(fd.MappedField);

                if (string.IsNullOrEmpty(FieldNames.CenterlineSequence.ToDate))
                {
                    _validationErrorMsg = string.Format(Properties.Resources.TableOrFeatureClassFieldNotMapped, Properties.Resources.ToDate, Core.Properties.Resources.CenterlineSequence);
                    return false;
                }

                fd = centerlineSequence.FieldNames.Find(fn => fn.FieldLabel.Equals(Properties.Resources.NetworkID, StringComparison.InvariantCultureIgnoreCase));
                if (fd != null)
                    FieldNames.CenterlineSequence.NetworkId = GetFieldName(fd.MappedField);

                if (string.IsNullOrEmpty(FieldNames.CenterlineSequence.NetworkId))
                {
                    _validationErrorMsg = string.Format(Properties.Resources.TableOrFeatureClassFieldNotMapped, Properties.Resources.NetworkID, Core.Properties.Resources.CenterlineSequence);
                    return false;
                }

                // The same rule that the from and to dates must differ applies to the sequence
                // table, checked only after all five of its fields are mapped.
                if (FieldNames.CenterlineSequence.FromDate.IsEqual(FieldNames.CenterlineSequence.ToDate, StringComparison.OrdinalIgnoreCase))
                {
                    _validationErrorMsg = string.Format(Properties.Resources.FromToDateCannotBeSameField, Core.Properties.Resources.CenterlineSequence);
                    return false;
                }
            }

            // All seven redline fields are required and are checked in the order they appear in
            // the grid.
            MappedTable redline = _mappedTables.Find(mt => mt.TableLabel == Properties.Resources.RedlineFeatureClass);
            if (redline != null)
            {
                FieldDefinition fd = redline.FieldNames.Find(fn => fn.FieldLabel.Equals(Properties.Resources.FromMeasure, StringComparison.InvariantCultureIgnoreCase));
                if (fd != null)
                    FieldNames.Redline.FromMeasure = GetFieldName(fd.MappedField);

                if (string.IsNullOrEmpty(FieldNames.Redline.FromMeasure))
                {
                    _validationErrorMsg = string.Format(Properties.Resources.TableOrFeatureClassFieldNotMapped, Properties.Resources.FromMeasure, Properties.Resources.Redline);
                    return false;
                }

                fd = redline.FieldNames.Find(fn => fn.FieldLabel.Equals(Properties.Resources.ToMeasure, StringComparison.InvariantCultureIgnoreCase));
                if (fd != null)
                    FieldNames.Redline.ToMeasure = GetFieldName(fd.MappedField);

                if (string.IsNullOrEmpty(FieldNames.Redline.ToMeasure))
                {
                    _validationErrorMsg = string.Format(Properties.Resources.TableOrFeatureClassFieldNotMapped, Properties.Resources.ToMeasure, Properties.Resources.Redline);
                    return false;
                }

                fd = redline.FieldNames.Find(fn => fn.FieldLabel.Equals(Core.Properties.Resources.RouteID, StringComparison.InvariantCultureIgnoreCase));
                if (fd != null)
                    FieldNames.Redline.RouteId = GetFieldName(fd.MappedField);

                if (string.IsNullOrEmpty(FieldNames.Redline.RouteId))
                {
                    _validationErrorMsg = string.Format(Properties.Resources.TableOrFeatureClassFieldNotMapped, Core.Properties.Resources.RouteID, Properties.Resources.Redline);
                    return false;
                }

                fd = redline.FieldNames.Find(fn => fn.FieldLabel.Equals(Properties.Resources.RouteName, StringComparison.InvariantCultureIgnoreCase));
                if (fd != null)
                    FieldNames.Redline.RouteName = GetFieldName(fd.MappedField);

                if (string.IsNullOrEmpty(FieldNames.Redline.RouteName))
                {
                    _validationErrorMsg = string.Format(Properties.Resources.TableOrFeatureClassFieldNotMapped, Properties.Resources.RouteName, Properties.Resources.Redline);
                    return false;
                }

                fd = redline.FieldNames.Find(fn => fn.FieldLabel.Equals(Properties.Resources.EffectiveDate, StringComparison.InvariantCultureIgnoreCase));
                if (fd != null)
                    FieldNames.Redline.EffectiveDate = GetFieldName(fd.MappedField);

                if (string.IsNullOrEmpty(FieldNames.Redline.EffectiveDate))
                {
                    _validationErrorMsg = string.Format(Properties.Resources.TableOrFeatureClassFieldNotMapped, Properties.Resources.EffectiveDate, Properties.Resources.Redline);
                    return false;
                }

                fd = redline.FieldNames.Find(fn => fn.FieldLabel.Equals(Properties.Resources.ActivityType, StringComparison.InvariantCultureIgnoreCase));
                if (fd != null)
                    FieldNames.Redline.ActivityType = GetFieldName(fd.MappedField);

                if (string.IsNullOrEmpty(FieldNames.Redline.ActivityType))
                {
                    _validationErrorMsg = string.Format(Properties.Resources.TableOrFeatureClassFieldNotMapped, Properties.Resources.ActivityType, Properties.Resources.Redline);
                    return false;
                }

                fd = redline.FieldNames.Find(fn => fn.FieldLabel.Equals(Properties.Resources.NetworkID, StringComparison.InvariantCultureIgnoreCase));
                if (fd != null)
                    FieldNames.Redline.NetworkId = GetFieldName(fd.MappedField);

                if (string.IsNullOrEmpty(FieldNames.Redline.NetworkId))
                {
                    _validationErrorMsg = string.Format(Properties.Resources.TableOrFeatureClassFieldNotMapped, Properties.Resources.NetworkID, Properties.Resources.Redline);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks the locking and notification settings. A versioned workspace needs a master
        /// version, an SMTP server needs a sender address, and any address given must be well
        /// formed. The header and message text are not checked.
        /// </summary>
        internal bool ValidateWizardPage6_LockingAndNotifications(string masterVersionName, string smtpServerName, string emailId, string messageHeader, string messageText)
        {
            // For a non-versioned workspace the page-6 initializer disables the version combo, so
            // an empty name is accepted there.
            if (_featureWorkspace is IVersionedWorkspace && string.IsNullOrEmpty(masterVersionName))
            {
                _validationErrorMsg = Properties.Resources.InvalidVersionName;
                return false;
            }

            // Whitespace counts as empty for both the server and the address. An address given
            // without a server is still validated below.
            if (!string.IsNullOrWhiteSpace(smtpServerName) && string.IsNullOrWhiteSpace(emailId))
            {
                _validationErrorMsg = Properties.Resources.InvalidEmailID;
                return false;
            }

            if (!string.IsNullOrWhiteSpace(emailId))
            {
                // A FormatException from the address check is reported as an invalid address
                // instead of escaping to the wizard.
                try
                {
                    var email = new ESRI.Solutions.AdvancedLRS.Core.Utils.RegexUtilities();
                    if (!email.IsValidEmail(emailId))
                    {
                        _validationErrorMsg = Properties.Resources.InvalidEmailID;
                        return false;
                    }
                }
                catch (System.FormatException)
                {
                    _validationErrorMsg = Properties.Resources.InvalidEmailID;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks the optional elevation raster: a valid Z factor, a raster dataset or band name
        /// that opens, and a single band. remoteRasterWarning stays empty unless the raster lives
        /// on a remote database or a mapped drive; true is still returned in that case, and the
        /// caller decides whether to proceed.
        /// </summary>
        internal bool ValidateWizardPage7_RasterDataset(bool useRaster, IName rasterName, string zFactor, out string remoteRasterWarning)
        {
            remoteRasterWarning = string.Empty;

            // With the raster option off nothing else is examined, so an invalid Z factor or a
            // missing name passes.
            if (!useRaster)
                return true;

            double zFact;
            // The Z factor follows the tolerance rule: finite and non-negative, with zero allowed.
            if (!double.TryParse(zFactor, out zFact) || zFact.IsNaNOrInfinity() || zFact < 0)
            {
                _validationErrorMsg = Properties.Resources.InvalidZFactor;
                return false;
            }

            // The name must be a dataset name and also either a raster dataset name or a raster
            // band name; anything else is treated as no selection.
            if (!(rasterName is IDatasetName) || (!(rasterName is IRasterDatasetName) && !(rasterName is IRasterBandName)))
            {
                _validationErrorMsg = Properties.Resources.SelectRasterDataset;
                return false;
            }

            object dataObj = null;
            try
            {
                // Opening the raster is the only readability test, and any exception becomes the
                // invalid-raster message.
                dataObj = rasterName.Open();
            }
            catch (System.Exception)
            {
                _validationErrorMsg = Properties.Resources.InvalidRasterDataset;
                return false;
            }

            // A band is accepted as it is. A whole dataset is rejected only when its band
            // collection reports more than one band, so a dataset with one band passes.
            if (!(dataObj is IRasterBand) && dataObj is IRasterDataset)
            {
                IRasterDataset3 raster = dataObj as IRasterDataset3;
                if (raster is IRasterBandCollection && (raster as IRasterBandCollection).Count > 1)
                {
                    _validationErrorMsg = Properties.Resources.SelectSingleBandDEM;
                    return false;
                }
            }

            // The warnings exclude each other: a remote database workspace takes precedence, and
            // only otherwise is the workspace path tested as a mapped drive, whose share name goes
            // into the message.
            IWorkspaceName workspaceName = (rasterName as IDatasetName).WorkspaceName;
            if (workspaceName.Type == esriWorkspaceType.esriRemoteDatabaseWorkspace)
            {
                remoteRasterWarning = Properties.Resources.RasterDatasetStoredOnRemoteDatabase +
                                      System.Environment.NewLine + Properties.Resources.ProceedYesNo;
            }
            else
            {
                string shareName;
                if (GenericUtils.IsDriveMapped(workspaceName.PathName, out shareName))
                {
                    remoteRasterWarning = string.Format(Properties.Resources.RasterDatasetStoredOnFileShare, shareName) +
                                      System.Environment.NewLine + Properties.Resources.ProceedYesNo;
                }
            }

            return true;
        }
        #endregion

        #region UI Initializing
        /// <summary>
        /// Fills the four selection combos from the workspace and preselects likely items. Classes
        /// inside feature datasets get the dataset name and a backslash in front of their displayed
        /// name. Tables that are LRS system tables, or that another LRS uses as its sequence table,
        /// are left out.
        /// </summary>
        internal void InitializeWizardPage4_Schema(ComboBox cboCenterlineFeatureClass, ComboBox cboCalibrationPointFeatureClass, ComboBox cboRedlineFeatureClass,
            ComboBox cboCenterlineSequenceTable, bool isCreateMinimalSchema, string centerlineFeatureClassName, string calibrationPointFeatureClassName,
            string redlineFeatureClassName, string centerlineSequenceTableName)
        {
            IWorkspace pWorkspace = _featureWorkspace as IWorkspace;
            if (pWorkspace == null)
            {
                throw new Core.Exceptions.LrsException(Properties.Resources.WorkspaceNotSet);
            }

            // The lists are cleared first so that revisiting the page does not duplicate entries.
            cboCenterlineFeatureClass.Items.Clear();
            cboCalibrationPointFeatureClass.Items.Clear();
            cboRedlineFeatureClass.Items.Clear();
            cboCenterlineSequenceTable.Items.Clear();

            // Feature datasets are walked first and standalone feature classes second, so nested
            // classes come before top-level ones in each list.
            IEnumDataset enumDataset = pWorkspace.Datasets[esriDatasetType.esriDTFeatureDataset];
            enumDataset.Reset();

            IDataset dataset;
            while ((dataset = enumDataset.Next()) != null)
            {
                IFeatureDataset featureDataset = dataset as IFeatureDataset;
                if (featureDataset != null)
                {
                    IEnumDataset subsets = featureDataset.Subsets;
                    subsets.Reset();
                    IDataset fc;
                    while ((fc = subsets.Next()) != null)
                    {
                        // A nested class is offered under a name such as "Transport\Roads"; the
                        // prefix affects only the displayed name, since SaveLrs reads names from
                        // the datasets themselves.
                        AnalyseFeatureClassCandidate(fc, cboCenterlineFeatureClass, cboCalibrationPointFeatureClass, cboRedlineFeatureClass,
                            featureDataset.Name + @"\");
                    }
                    // The feature dataset object is released once its subsets are walked. Each
                    // subset is released or kept by AnalyseFeatureClassCandidate.
                    Marshal.ReleaseComObject(dataset);
                }
            }

            enumDataset = pWorkspace.Datasets[esriDatasetType.esriDTFeatureClass];
            enumDataset.Reset();

            while ((dataset = enumDataset.Next()) != null)
            {
                AnalyseFeatureClassCandidate(dataset, cboCenterlineFeatureClass, cboCalibrationPointFeatureClass, cboRedlineFeatureClass);
            }

            // After a minimal schema was created, the defaults are the names just created;
            // otherwise they are fixed name fragments. The one-slot array is reused for each
            // combo. Index 0 is selected first so that a combo with no match still shows its first
            // item.
            string[] defaultValues = { isCreateMinimalSchema ? centerlineFeatureClassName : "Centerline" };
            cboCenterlineFeatureClass.DisplayMember = "Name";
            if (cboCenterlineFeatureClass.Items.Count > 0) cboCenterlineFeatureClass.SelectedIndex = 0;
            preSelectFeatureClass(cboCenterlineFeatureClass, defaultValues);

            // "Calibrat" is a fragment, so the upper-cased substring match finds names such as
            // "CalibrationPoint" or "Calibration_Points".
            defaultValues[0] = isCreateMinimalSchema ? calibrationPointFeatureClassName : "Calibrat";
            cboCalibrationPointFeatureClass.DisplayMember = "Name";
            if (cboCalibrationPointFeatureClass.Items.Count > 0) cboCalibrationPointFeatureClass.SelectedIndex = 0;
            preSelectFeatureClass(cboCalibrationPointFeatureClass, defaultValues);

            defaultValues[0] = isCreateMinimalSchema ? redlineFeatureClassName : "Redline";
            cboRedlineFeatureClass.DisplayMember = "Name";
            if (cboRedlineFeatureClass.Items.Count > 0) cboRedlineFeatureClass.SelectedIndex = 0;
            preSelectFeatureClass(cboRedlineFeatureClass, defaultValues);

            // Exclude LRS tables.
            List<string> systemTableNames = GetSystemTableNames(_featureWorkspace);

            // Tables are walked last; only datasets that are of table type and implement ITable
            // are considered for the sequence list.
            enumDataset = pWorkspace.Datasets[esriDatasetType.esriDTTable];
            enumDataset.Reset();

            while ((dataset = enumDataset.Next()) != null)
            {
                if (dataset.Type == esriDatasetType.esriDTTable && dataset is ITable)
                {
                    // The name test is an exact, case-sensitive match against the fixed list from
                    // GetSystemTableNames.
                    if (!systemTableNames.Contains(dataset.Name))
                    {
                        NamedTable namedTable = new NamedTable();
                        namedTable.Name = dataset.Name;
                        namedTable.Table = dataset as ITable;
                        // A table already used as some LRS's sequence table is skipped; with no
                        // cached LRS list, every non-system table is offered.
                        if (_existingLrs == null ||
                            !_existingLrs.Exists(
                                lrs =>
                                    lrs.CenterlineSequenceTableName.Equals(dataset.Name,
                                        StringComparison.InvariantCultureIgnoreCase)))
                        {
                            cboCenterlineSequenceTable.Items.Add(namedTable);
                        }
                    }
                }
                else
                {
                    // Datasets that are not tables are released here; listed tables stay
                    // referenced through their NamedTable.
                    Marshal.ReleaseComObject(dataset);
                }
            }

            // For existing data, three fragments are tried. preSelectTable prefers an exact name
            // over any substring match and skips null entries, which occur when no created table
            // name was passed.
            defaultValues = isCreateMinimalSchema
                ? new[] { centerlineSequenceTableName }
                : new[] { "CenterlineSequence", "Sequence", "Relationship" };
            cboCenterlineSequenceTable.DisplayMember = "Name";
            if (cboCenterlineSequenceTable.Items.Count > 0) cboCenterlineSequenceTable.SelectedIndex = 0;
            preSelectTable(cboCenterlineSequenceTable, defaultValues);
        }

        /// <summary>
        /// Rebuilds the field mapping state from the four chosen datasets. FieldNames is replaced,
        /// so mappings from an earlier visit are dropped, and the combo is refilled with the four
        /// table labels.
        /// </summary>
        internal void InitializeWizardPage5_FieldMapping(NamedFeatureClass centerlineNamedFeatureClass, NamedFeatureClass calibrationPointNamedFeatureClass,
            NamedFeatureClass redlineNamedFeatureClass, NamedTable centerlineNamedSequenceTable, ComboBox cboMappedTable)
        {
            FieldNames = new Core.FieldNames.LrsEntitiesFieldNames();

            _mappedTables = new List<MappedTable>();
            _mappedTables.Add(GetFieldsForCalibrationPoint(calibrationPointNamedFeatureClass));
            _mappedTables.Add(GetFieldsForCenterline(centerlineNamedFeatureClass));
            _mappedTables.Add(GetFieldsForCenterlineSequence(centerlineNamedSequenceTable));
            _mappedTables.Add(GetFieldsForRedline(redlineNamedFeatureClass));

            cboMappedTable.Items.Clear();
            foreach (MappedTable mappedTable in _mappedTables)
            {
                cboMappedTable.Items.Add(mappedTable.TableLabel);
            }

            // Selecting index 0 shows the calibration point table first, because it is the first
            // entry added.
            if (cboMappedTable.Items.Count > 0)
                cboMappedTable.SelectedIndex = 0;
        }

        /// <summary>
        /// Enables or disables the locking and notification controls according to whether the
        /// workspace is versioned, and lists its versions with the default version selected.
        /// </summary>
        internal void InitializeWizardPage6_LockingAndNotifications(CheckBox chkEnableConflictPrevention,
            ComboBox cboMasterVersion, CheckBox chkAllowLockTransfer, TextBox txtSMTPServer, TextBox txtEmailId, TextBox txtEmailHeader, TextBox txtEmailMessage, Label lblMasterVersion)
        {
            cboMasterVersion.Items.Clear();
            IVersionedWorkspace versionedWorkspace = _featureWorkspace as IVersionedWorkspace;
            // Whether conflict prevention can be turned on comes from a helper given the versioned
            // interface, which is null for a non-versioned workspace.
            chkEnableConflictPrevention.Enabled = HelperMethods.IsChkEnableConflictPreventionEnabled(versionedWorkspace);
            // For a non-versioned workspace, the version, lock transfer and all notification
            // inputs are disabled and no versions are listed.
            if (versionedWorkspace == null)
            {
                cboMasterVersion.Enabled = false;
                chkAllowLockTransfer.Enabled = false;
                txtEmailId.Enabled = false;
                txtEmailHeader.Enabled = false;
                txtEmailMessage.Enabled = false;
                txtSMTPServer.Enabled = false;
                lblMasterVersion.Enabled = false;
                return;
            }

            // Lock transfer is enabled exactly when conflict prevention is checked at the moment
            // the page is initialized.
            chkAllowLockTransfer.Enabled = chkEnableConflictPrevention.Checked;

            IEnumVersionInfo versions = versionedWorkspace.Versions;
            versions.Reset();
            IVersionInfo versionInfo;
            int selIndex = 0;
            // selIndex tracks the position of each added name, so the default version's position
            // becomes the selection. If the default is not among the listed versions, nothing is
            // selected.
            while ((versionInfo = versions.Next()) != null)
            {
                cboMasterVersion.Items.Add(versionInfo.VersionName);
                if (versionInfo.VersionName == versionedWorkspace.DefaultVersion.VersionName)
                    cboMasterVersion.SelectedIndex = selIndex;

                selIndex++;
            }
        }

        /// <summary>
        /// Shows the unit for the centerline's Z values: the Z coordinate unit if the spatial
        /// reference has one, otherwise the XY unit of a projected system, otherwise the unknown
        /// unit. With no spatial reference at all, the text box is left unchanged.
        /// </summary>
        internal void InitializeWizardPage7_RasterDataset(IFeatureClass centerlineFeatureClass, TextBox txtCenterlineZUnits)
        {
            int shapeFieldIndex = centerlineFeatureClass.FindField(centerlineFeatureClass.ShapeFieldName);
            IGeometryDef geometryDef = centerlineFeatureClass.Fields.Field[shapeFieldIndex].GeometryDef;
            if (geometryDef.SpatialReference == null) return;

            ILinearUnit linearUnit = geometryDef.SpatialReference.ZCoordinateUnit;
            if (linearUnit == null && geometryDef.SpatialReference is IProjectedCoordinateSystem)
                linearUnit = (geometryDef.SpatialReference as IProjectedCoordinateSystem).CoordinateUnit;

            if (linearUnit != null)
            {
                // The unit object is reduced to its meters-per-unit factor, mapped back to an
                // esriUnits value, and that value's name is displayed.
                var units = linearUnit.MetersPerUnit.GetEsriUnitsFromMetersPerUnit();
                txtCenterlineZUnits.Text = LrsUnits.GetUnitName((int)units);
            }
            else
            {
                txtCenterlineZUnits.Text = LrsUnits.GetUnitName((int)esriUnits.esriUnknownUnits);
            }
        }

        /// <summary>
        /// Rebuilds the mapping grid for the table selected in the combo: column 0 holds the label,
        /// column 1 a drop-down of candidate fields, and column 2 the description. It also records
        /// that table in _selectedMappedTable for the cell-leave handler.
        /// </summary>
        public void UpdateFieldsToMapDataGridView(ComboBox cboMappedTable, DataGridView dgvFieldsToMap)
        {
            dgvFieldsToMap.Rows.Clear();

            // With no selection the grid stays empty and _selectedMappedTable keeps its previous
            // value.
            if (cboMappedTable.SelectedIndex < 0)
                return;

            _selectedMappedTable = _mappedTables.Find(mt => mt.TableLabel == cboMappedTable.SelectedItem.ToString());
            if (_selectedMappedTable == null)
                return;
            
            foreach (FieldDefinition fieldDefinition in _selectedMappedTable.FieldNames)
            {
                int rowIndex = dgvFieldsToMap.Rows.Add();
                dgvFieldsToMap[0, rowIndex].Value = fieldDefinition.FieldLabel;
                // The cast yields null if column 1 is not a combo column; in that case only the
                // label and description are filled.
                DataGridViewComboBoxCell cbo = dgvFieldsToMap[1, rowIndex] as DataGridViewComboBoxCell;
                if (cbo != null)
                {
                    cbo.DataSource = fieldDefinition.MappingFields;
                    if (cbo.Items.Count > 0)
                    {
                        // With no stored mapping, the first candidate is displayed. MappedField
                        // itself stays empty until the user leaves the cell, when
                        // HandleFieldsToMapCellLeaveEvent copies the displayed value back.
                        if (string.IsNullOrEmpty(fieldDefinition.MappedField))
                        {
                            cbo.Value = cbo.Items[0];
                        }
                        else
                        {
                            // Any exception from assigning the stored mapping is swallowed, so the
                            // grid still builds and the cell keeps whatever it held.
                            try
                            {
                                cbo.Value = fieldDefinition.MappedField;
                            }
                            catch
                            {
                                // No action needed.
                            }
                        }
                    }
                }

                dgvFieldsToMap[2,rowIndex].Value = fieldDefinition.Description;
            }
        }

        /// <summary>
        /// Copies the choice shown in the mapping column back into the matching FieldDefinition,
        /// which ValidateWizardPage5_FieldMapping later reads.
        /// </summary>
        public void HandleFieldsToMapCellLeaveEvent(DataGridView dgvFieldsToMap, DataGridViewCellEventArgs e)
        {
            // Only column 1 holds mappings; leaving a label or description cell changes nothing.
            if (e.ColumnIndex != 1) return;

            if(_selectedMappedTable == null)
                return;

            // The row index doubles as the list index, because UpdateFieldsToMapDataGridView added
            // one row per FieldDefinition in list order.
            FieldDefinition fieldDefinition = _selectedMappedTable.FieldNames[e.RowIndex];
            if (fieldDefinition == null)
                return;

            DataGridViewComboBoxCell cbo = dgvFieldsToMap[1, e.RowIndex] as DataGridViewComboBoxCell;
            // EditedFormattedValue includes a choice that has not yet been committed, so the
            // mapping is current even when the cell is left in mid-edit; a value that is not a
            // string stores null.
            if (cbo != null)
                fieldDefinition.MappedField = cbo.EditedFormattedValue as string;
        }
        #endregion

        #region Save Lrs
        /// <summary>
        /// Creates the LRS from the wizard's choices and stores its record. It requires FieldNames
        /// as filled by ValidateWizardPage5_FieldMapping. On failure it shows an error and returns
        /// false; in every case the progress controls are released and the minimal-schema
        /// bookkeeping is cleared on exit.
        /// </summary>
        internal bool SaveLrs(IntPtr hwnd, string lrsName, string lrsDescription,
            NamedFeatureClass namedCenterlineFC, NamedFeatureClass namedCalibrationPointFC, NamedFeatureClass namedRedlineFC, NamedTable namedCenterlineSequenceTable,
            bool enableConflictPrevention, string masterVersionName, bool allowLockTransfer,
            string smtpServerName, string notificationSenderEmailId, string notificationEmailHeader, string notificationEmailText,
            bool useRaster, IName rasterName, string zFactor,
            Label lblOverallProgress, ProgressBar pbOverallProgress, Label lblCurStepProgress, ProgressBar pbCurStepProgress, Label lblTimeElapsed)
        {
            // The controls are kept in fields so that the UpdateProgress callback passed to
            // AddRoadwayFields can reach them.
            _lblOverallProgress = lblOverallProgress;
            _pbOverallProgress = pbOverallProgress;
            _lblCurStepProgress = lblCurStepProgress;
            _pbCurStepProgress = pbCurStepProgress;
            _lblTimeElapsed = lblTimeElapsed;

            // Wraps the workspace's edit interface. When the workspace does not support it, the
            // cast yields null and is passed to the wrapper as it is.
            WorkspaceEditing workspaceEditing =
                new WorkspaceEditing(_featureWorkspace as IWorkspaceEdit2);

            try
            {
                _timerStart = DateTime.Now;
                // Step 1 shows the first label, which covers system table setup.
                _curProgressStep = 1;
                UpdateOverallProgress();

                AdvancedLrsDataset lrsDataset = new AdvancedLrsDataset(_featureWorkspace);
                // The LRS system tables are created on first use only; existing ones are reused as
                // they are.
                if (!lrsDataset.IsLrsTablesExist())
                {
                    lrsDataset.CreateLrsTables();
                }

                bool domainExists;
                // The activity type domain is ensured here because the redline activity type field
                // is bound to it just below; this method does not create the networks domain.
                CreateActivityTypeDomain(_featureWorkspace, out domainExists);
                // The mapped network id fields of the calibration point, sequence and redline data
                // are bound to the networks domain, and the redline activity type field to the
                // activity type domain.
                GdbUtil.AssignDomainToField(namedCalibrationPointFC.FeatureClass as ITable, FieldNames.CalibrationPoint.NetworkId, "dLRSNetworks");
                GdbUtil.AssignDomainToField(namedCenterlineSequenceTable.Table, FieldNames.CenterlineSequence.NetworkId, "dLRSNetworks");
                GdbUtil.AssignDomainToField(namedRedlineFC.FeatureClass as ITable, FieldNames.Redline.ActivityType, "dActivityType");
                GdbUtil.AssignDomainToField(namedRedlineFC.FeatureClass as ITable, FieldNames.Redline.NetworkId, "dLRSNetworks");

                // On a remote database the edit session opens before the roadway fields and
                // indexes are added. For other workspace types it opens later, only around storing
                // the record.
                if ((_featureWorkspace as IWorkspace).Type == esriWorkspaceType.esriRemoteDatabaseWorkspace)
                {
                    workspaceEditing.StartEditing(true);
                    workspaceEditing.StartEditOperation();
                }

                // The mapped centerline id must exist on the class, because FindField returns -1
                // for an unknown name.
                int centerlineRoadwayIdIndex = namedCenterlineFC.FeatureClass.FindField(FieldNames.Centerline.RoadwayId);
                IField pField = namedCenterlineFC.FeatureClass.Fields.Field[centerlineRoadwayIdIndex];
                // A centerline id that is not a GUID or GlobalID is replaced. AddRoadwayFields
                // adds roadway fields to the centerline class and the sequence table, starting
                // from the default names, and may change the names passed by reference. The
                // returned names overwrite FieldNames so that the indexes and the stored record
                // use the new fields. UpdateProgress serves as its progress callback, and each
                // sub-step start advances the overall step.
                if (pField.Type != esriFieldType.esriFieldTypeGUID && pField.Type != esriFieldType.esriFieldTypeGlobalID)
                {
                    string cfRoadwayField = new Core.FieldNames.CenterlineFieldNames().RoadwayId;
                    string cpsRoadwayField = new Core.FieldNames.CenterlineSequenceFieldNames().RoadwayId;
                    CenterlineIdRegistration.AddRoadwayFields(namedCenterlineFC.FeatureClass, FieldNames.Centerline.RoadwayId, ref cfRoadwayField,
                        namedCenterlineSequenceTable.Table, FieldNames.CenterlineSequence.RoadwayId, ref cpsRoadwayField,
                        null, null, UpdateProgress);
                    FieldNames.Centerline.RoadwayId = cfRoadwayField;
                    FieldNames.CenterlineSequence.RoadwayId = cpsRoadwayField;
                }

                #region Add indices
                // Index names are "idx_" plus the field name, so RouteId gives idx_RouteId.
                // Calibration points and the sequence table get indexes on route, network and both
                // dates.
                namedCalibrationPointFC.FeatureClass.AddIndex("idx_" + FieldNames.CalibrationPoint.RouteId, FieldNames.CalibrationPoint.RouteId);
                namedCalibrationPointFC.FeatureClass.AddIndex("idx_" + FieldNames.CalibrationPoint.NetworkId, FieldNames.CalibrationPoint.NetworkId);
                namedCalibrationPointFC.FeatureClass.AddIndex("idx_" + FieldNames.CalibrationPoint.FromDate, FieldNames.CalibrationPoint.FromDate);
                namedCalibrationPointFC.FeatureClass.AddIndex("idx_" + FieldNames.CalibrationPoint.ToDate, FieldNames.CalibrationPoint.ToDate);

                // The centerline roadway index is built after any rename above, so it lands on the
                // field the record will reference.
                namedCenterlineFC.FeatureClass.AddIndex("idx_" + FieldNames.Centerline.RoadwayId, FieldNames.Centerline.RoadwayId);
                
                namedCenterlineSequenceTable.Table.AddIndex("idx_" + FieldNames.CenterlineSequence.RouteId, FieldNames.CenterlineSequence.RouteId);
                namedCenterlineSequenceTable.Table.AddIndex("idx_" + FieldNames.CenterlineSequence.NetworkId, FieldNames.CenterlineSequence.NetworkId);
                namedCenterlineSequenceTable.Table.AddIndex("idx_" + FieldNames.CenterlineSequence.FromDate, FieldNames.CenterlineSequence.FromDate);
                namedCenterlineSequenceTable.Table.AddIndex("idx_" + FieldNames.CenterlineSequence.ToDate, FieldNames.CenterlineSequence.ToDate);
                namedCenterlineSequenceTable.Table.AddIndex("idx_" + FieldNames.CenterlineSequence.RoadwayId, FieldNames.CenterlineSequence.RoadwayId);

                namedRedlineFC.FeatureClass.AddIndex("idx_" + FieldNames.Redline.RouteId, FieldNames.Redline.RouteId);
                #endregion

                // Table names are taken from the datasets themselves, so the "Dataset\" prefix
                // shown in the combos is not stored. The schema version is a fixed string.
                Lrs lrs = new Lrs();
                lrs.FeatureWorkspace = _featureWorkspace;
                lrs.Name = lrsName;
                lrs.Description = lrsDescription;
                lrs.CenterlineFCName = (namedCenterlineFC.FeatureClass as IDataset).Name;
                lrs.CenterlineSequenceTableName = namedCenterlineSequenceTable.Name;
                lrs.CalibrationPointFCName = (namedCalibrationPointFC.FeatureClass as IDataset).Name;
                lrs.RedlineFCName = (namedRedlineFC.FeatureClass as IDataset).Name;
                lrs.FieldNames = FieldNames;
                lrs.SchemaVersion = "10";
                lrs.ConflictPreventionEnabled = enableConflictPrevention;
                lrs.DefaultVersionName = masterVersionName;
                lrs.AllowLockTransfer = allowLockTransfer;
                lrs.NotificationSMTPServerName = smtpServerName;
                lrs.NotificationSenderEmailId = notificationSenderEmailId;
                lrs.NotificationEmailHeader = notificationEmailHeader;
                lrs.NotificationEmailText = notificationEmailText;
                lrs.UseElevationDataset = useRaster;
                // The Z factor text is parsed only when the raster is used; otherwise 0 and no
                // raster name are stored. The page-7 check ensures the text parses in that case.
                lrs.ZFactor = useRaster ? zFactor.ToDouble() : 0;
                lrs.ElevationRasterName = useRaster ? rasterName : null;

                // This opens the edit session for workspaces that are not remote databases, just
                // before the record is written.
                if ((_featureWorkspace as IWorkspace).Type != esriWorkspaceType.esriRemoteDatabaseWorkspace)
                {
                    workspaceEditing.StartEditing(true);
                    workspaceEditing.StartEditOperation();
                }

                // Step 4 labels the storing phase, whatever step the roadway registration reached.
                _curProgressStep = 4;                
                UpdateOverallProgress();
                LrsRepository lrsRepository = new LrsRepository(lrsDataset.FeatureWorkspace, "");
                lrsRepository.Add(lrs);

                workspaceEditing.StopEditOperation();
                workspaceEditing.StopEditing(true);
                // Clearing the wrapper means that an exception from the progress update below
                // cannot call StopEditing(false) on a session that is already saved.
                workspaceEditing = null;

                _curProgressStep = 5;                
                UpdateOverallProgress();

                // Kept so that LaunchCreateNetworkDialog can open the network wizard for this LRS.
                _createdLrs = lrs;
                return true;
            }
            catch (Exception ex)
            {
                // Shows the error and discards unsaved edits whenever an edit session wrapper is
                // still held.
                MessageBoxHelper.ShowErrorMesssageBox(_logger, ex, Properties.Resources.SaveALRSError);
                if (workspaceEditing != null)
                {
                    workspaceEditing.StopEditing(false);
                }
                return false;
            }
            finally
            {
                // The bars are filled to their maximum even on failure. The control references are
                // then dropped, so any later progress callback does nothing.
                if (_pbOverallProgress != null)
                    _pbOverallProgress.Value = _pbOverallProgress.Maximum;
                if (_pbCurStepProgress != null)
                    _pbCurStepProgress.Value = _pbCurStepProgress.Maximum;

                _lblOverallProgress = null;
                _pbOverallProgress = null;
                _lblCurStepProgress = null;
                _pbCurStepProgress = null;
                _lblTimeElapsed = null;


                // Minimal-schema tables are released and both lists cleared even when saving
                // failed, so from here on DeleteMinimalSchema can no longer remove what
                // CreateMinimalSchema built.
                foreach (ITable table in _minimumSchemaTables)
                {
                    table.ReleaseComObject();
                }
                _minimumSchemaTables.Clear();
                _createdDomains.Clear();
            }
        }
        #endregion

        #region Tasks
        /// <summary>
        /// Creates whichever of the four minimal-schema datasets do not already exist, plus the two
        /// coded value domains, in the given spatial reference after adjusting its tolerances and
        /// resolutions. Everything newly created is recorded for DeleteMinimalSchema. On the first
        /// failure it returns false and leaves earlier creations recorded for that rollback.
        /// </summary>
        public bool CreateMinimalSchema(ISpatialReference spatialReference, string centerlineFeatureClass, string calibrationPointFeatureClass, string redlineFeatureClass, string centerlineSequenceTable, double xyTolerance, double zTolerance)
        {
            try
            {
                bool domainExists;

                // Only domains this call actually created are recorded, so a rollback does not
                // delete a domain that was already there.
                CreateNetworksDomain(_featureWorkspace, out domainExists);
                if (!domainExists)
                {
                    _createdDomains.Add("dLRSNetworks");
                }

                CreateActivityTypeDomain(_featureWorkspace, out domainExists);
                if (!domainExists)
                {
                    _createdDomains.Add("dActivityType");
                }

                // Fixed XY and Z domain extents are set on the object the caller passed, which
                // this method changes in place, as it does with the tolerances and resolutions
                // below.
                if (spatialReference is IUnknownCoordinateSystem) // LCS
                {
                    spatialReference.SetDomain(-4.50359962737050E+11, 4.50359962737050E+11, -4.50359962737050E+11, 4.50359962737050E+11);
                    spatialReference.SetZDomain(-1e5, 9.00719825474099E+11);
                }

                // Tolerances are written only if the reference supports the tolerance interface;
                // the page-3 validator has already range-checked the values.
                ISpatialReferenceTolerance spatialReferenceTolerance = spatialReference as ISpatialReferenceTolerance;
                if (spatialReferenceTolerance != null)
                {
                    spatialReferenceTolerance.XYTolerance = xyTolerance;
                    spatialReferenceTolerance.ZTolerance = zTolerance;
                }

                ISpatialReferenceResolution spatialReferenceResolution = spatialReference as ISpatialReferenceResolution;
                if (spatialReferenceResolution != null)
                {
                    // The resolution becomes a tenth of the tolerance when it is undefined or
                    // larger than half the tolerance. For example, with an XY tolerance of 0.001,
                    // a resolution of 0.0001 is kept because it is not above 0.0005, while 0.001
                    // is replaced by 0.0001.
                    double resolution = spatialReferenceResolution.get_XYResolution(false);
                    if (resolution.IsNaNOrInfinity() || resolution > 0.5 * xyTolerance)
                    {
                        spatialReferenceResolution.set_XYResolution(false, xyTolerance / 10);
                    }

                    // Z follows the same rule; with a Z tolerance of 0, any positive Z resolution
                    // exceeds 0 and is set to 0 / 10 = 0.
                    double zResolution = spatialReferenceResolution.get_ZResolution(false);
                    if (zResolution.IsNaNOrInfinity() || zResolution > 0.5 * zTolerance)
                    {
                        spatialReferenceResolution.set_ZResolution(false, zTolerance / 10);
                    }
                }

                // Existing datasets are reused untouched and never reach _minimumSchemaTables, so
                // a rollback removes only what was created here.
                if (!DatasetExists(centerlineFeatureClass, esriDatasetType.esriDTFeatureClass))
                {
                    // The centerline is a polyline with Z and without M, and has a single GUID
                    // CenterlineId field that is indexed.
                    bool bRes = CreateALRSEntity(spatialReference, centerlineFeatureClass,
                        esriGeometryType.esriGeometryPolyline, false, true,
                        new List<string> { "CenterlineId" },
                        new List<esriFieldType> { esriFieldType.esriFieldTypeGUID },
                        new List<string> { null }, new List<string> { "CenterlineId" });
                    if (!bRes)
                        return false;
                }
                if (!DatasetExists(calibrationPointFeatureClass, esriDatasetType.esriDTFeatureClass))
                {
                    // The calibration point is a point with Z. Its small-integer NetworkId gets
                    // the networks domain, and Measure is the only field without an index.
                    bool bRes = CreateALRSEntity(spatialReference, calibrationPointFeatureClass,
                        esriGeometryType.esriGeometryPoint, false, true,
                        new List<string> { "FromDate", "ToDate", "NetworkId", "RouteId", "Measure" },
                        new List<esriFieldType> { esriFieldType.esriFieldTypeDate, esriFieldType.esriFieldTypeDate, esriFieldType.esriFieldTypeSmallInteger, esriFieldType.esriFieldTypeString, esriFieldType.esriFieldTypeDouble },
                        new List<string> { null, null, "dLRSNetworks", null, null }, new List<string> { "FromDate", "ToDate", "NetworkId", "RouteId" });
                    if (!bRes)
                        return false;
                }
                if (!DatasetExists(redlineFeatureClass, esriDatasetType.esriDTFeatureClass))
                {
                    // The redline is a polyline without Z. ActivityType and NetworkId are small
                    // integers bound to their domains, and only RouteId is indexed.
                    bool bRes = CreateALRSEntity(spatialReference, redlineFeatureClass,
                        esriGeometryType.esriGeometryPolyline, false, false,
                        new List<string> { "FromMeasure", "ToMeasure", "RouteId", "RouteName", "EffectiveDate", "ActivityType", "NetworkId" },
                        new List<esriFieldType> { esriFieldType.esriFieldTypeDouble, esriFieldType.esriFieldTypeDouble, esriFieldType.esriFieldTypeString, esriFieldType.esriFieldTypeString, esriFieldType.esriFieldTypeDate, esriFieldType.esriFieldTypeSmallInteger, esriFieldType.esriFieldTypeSmallInteger },
                        new List<string> { null, null, null, null, null, "dActivityType", "dLRSNetworks" }, new List<string> { "RouteId" });
                    if (!bRes)
                        return false;
                }
                if (!DatasetExists(centerlineSequenceTable, esriDatasetType.esriDTTable))
                {
                    // The sequence table has no geometry, so it becomes a plain object class. All
                    // five fields are indexed, and NetworkId gets the networks domain.
                    bool bRes = CreateALRSEntity(spatialReference, centerlineSequenceTable,
                        esriGeometryType.esriGeometryNull, false, false,
                        new List<string> { "FromDate", "ToDate", "NetworkId", "RouteId", "CenterlineId" },
                        new List<esriFieldType> { esriFieldType.esriFieldTypeDate, esriFieldType.esriFieldTypeDate, esriFieldType.esriFieldTypeSmallInteger, esriFieldType.esriFieldTypeString, esriFieldType.esriFieldTypeGUID },
                        new List<string> { null, null, "dLRSNetworks", null, null }, new List<string> { "FromDate", "ToDate", "NetworkId", "RouteId", "CenterlineId" });
                    if (!bRes)
                        return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Failures are logged at info level and reported to the caller only through the
                // false result.
                _logger.InfoException("CreateMinimalSchema() failed: " + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Rolls back what CreateMinimalSchema recorded. Each listed table is deleted when its
        /// dataset allows deletion and is then released; after that, the recorded domains are
        /// deleted. A pass that completes empties both lists, so a second call does nothing.
        /// </summary>
        public bool DeleteMinimalSchema()
        {
            try
            {
                // Tables are removed before the domains, so each table is gone by the time the
                // domains its fields use are deleted; a table that refuses deletion is still
                // released.
                foreach (ITable table in _minimumSchemaTables)
                {
                    if ((table as IDataset).CanDelete())
                        (table as IDataset).Delete();
                    table.ReleaseComObject();
                }
                _minimumSchemaTables.Clear();

                DomainManager domainManager = new DomainManager(_featureWorkspace);
                foreach (string domainName in _createdDomains)
                {
                    domainManager.DeleteDomain(domainName);
                }
                _createdDomains.Clear();

                return true;
            }
            catch (Exception ex)
            {
                _logger.InfoException("DeleteMinimalSchema() failed: " + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Opens the network creation wizard for the LRS stored by SaveLrs, inside a fresh edit
        /// session on that LRS's workspace. Edits are saved when the wizard returns OK with a named
        /// network and discarded otherwise. The method returns true when no LRS was stored and
        /// whenever the dialog completes without an exception; ret only drives the cleanup in the
        /// finally block.
        /// </summary>
        public bool LaunchCreateNetworkDialog()
        {
            WorkspaceEditing workspaceEditing = null;
            Network newNetwork = null;
            bool ret = true;

            try
            {
                if (_createdLrs == null)
                    return true;

                workspaceEditing =
                    new WorkspaceEditing(_createdLrs.FeatureWorkspace as IWorkspaceEdit2);
                workspaceEditing.StartEditing(true);
                workspaceEditing.StartEditOperation();

                // The dialog is owned by the main window of the current process.
                IWin32Window win32Window = new Win32WindowWrapper(Process.GetCurrentProcess().MainWindowHandle);
                NetworkPropertiesModel networkPropertiesModel = new NetworkPropertiesModel();
                networkPropertiesModel.IsNewNetwork = true;
                networkPropertiesModel.LRS = _createdLrs;
                // The model receives the new LRS, its existing networks, and all stored LRS
                // records loaded with the LRS's own schema prefix.
                networkPropertiesModel.SiblingNetworks = _createdLrs.Networks;
                LrsRepository lrsRepository = new LrsRepository(_createdLrs.FeatureWorkspace, _createdLrs.UserSchemaPrefix);
                networkPropertiesModel.SiblingLrss = lrsRepository.GetMultipleAsList();

                CreateNetworkWizard networkWizardDialog =
                    new CreateNetworkWizard(new NetworkPropertiesController(networkPropertiesModel, workspaceEditing));
                
                DialogResult result = networkWizardDialog.ShowDialog(win32Window);
                // OK alone is not enough: the model must also hold a resulting network with a
                // non-empty name before the edits are saved.
                if (result == DialogResult.OK && networkPropertiesModel.ResultedNetwork != null && !string.IsNullOrEmpty(networkPropertiesModel.ResultedNetwork.Name))
                {
                    workspaceEditing.StopEditOperation();
                    workspaceEditing.StopEditing(true);

                    newNetwork = networkPropertiesModel.ResultedNetwork;
                }
                else
                {
                    workspaceEditing.StopEditing(false);
                    ret = false;
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.InfoException("LaunchCreateNetworkDialog() failed: " + ex.Message, ex);
                ret = false;
                if (workspaceEditing != null)
                {
                    workspaceEditing.StopEditing(false);
                }

                // A cancellation exception is only logged; any other failure is also shown to the
                // user.
                if (!(ex is OperationCanceledException))
                {
                    MessageBoxHelper.ShowErrorMesssageBox(_logger, ex);
                }
                return false;
            }
            finally
            {
                // When the method is failing after a network was captured, that network's
                // persisted feature class is deleted from the LRS workspace.
                if (!ret && newNetwork != null)
                {
                    _createdLrs.FeatureWorkspace.DeleteDatasets(new List<string> { newNetwork.PersistedFeatureClassName });
                }
            }
        }

        /// <summary>
        /// Lets the user browse for an existing polyline or point feature class and returns its
        /// spatial reference, tolerances and XY unit name as text. It returns false on cancel or on
        /// any exception. If the chosen item is not a feature class, it returns true with the
        /// initial defaults.
        /// </summary>
        public bool GetFeatureClassProperties(IntPtr hwnd, out ISpatialReference spatialReference, out string xyTolerance,out string zTolerance, out string xyUnits)
        {
            spatialReference = null;
            xyTolerance = string.Empty;
            zTolerance = string.Empty;
            xyUnits = LrsUnits.GetUnitName(0);

            try
            {
                // ComReleaser releases every object registered with it when the using block ends,
                // including on the early return after a cancel.
                using (ComReleaser comReleaser = new ComReleaser())
                {
                    IGxDialog gxDialog = new GxDialogClass();
                    comReleaser.ManageLifetime(gxDialog);
                    IGxObjectFilterCollection gxObjectFilterCollection = (IGxObjectFilterCollection) gxDialog;
                    comReleaser.ManageLifetime(gxObjectFilterCollection);

                    IGxObjectFilter gxPolylineFCFilter = new GxFilterPolylineFeatureClassesClass();
                    comReleaser.ManageLifetime(gxPolylineFCFilter);
                    IGxObjectFilter gxPointFCFilter = new GxFilterPointFeatureClassesClass();
                    comReleaser.ManageLifetime(gxPointFCFilter);

                    // The polyline filter is the default and the point filter is the alternative.
                    gxObjectFilterCollection.AddFilter(gxPolylineFCFilter, true);
                    gxObjectFilterCollection.AddFilter(gxPointFCFilter, false);

                    gxDialog.Title = Properties.Resources.BrowseData;
                    gxDialog.ButtonCaption = Properties.Resources.Select;
                    gxDialog.AllowMultiSelect = false;

                    IEnumGxObject resDataset;
                    // The caller's window handle owns the modal dialog.
                    int ghwnd = new Win32WindowWrapper(hwnd).Handle.ToInt32();
                    if (!gxDialog.DoModalOpen(ghwnd, out resDataset))
                        return false;
                    if (resDataset != null)
                        comReleaser.ManageLifetime(resDataset);
                    IGxObject gxObj = resDataset.Next();
                    if (gxObj != null)
                        comReleaser.ManageLifetime(gxObj);

                    if (gxObj.InternalObjectName is IFeatureClassName)
                    {
                        IFeatureClass featureClass = gxObj.InternalObjectName.Open() as IFeatureClass;
                        comReleaser.ManageLifetime(featureClass);
                        int shapeFieldIndex = featureClass.FindField(featureClass.ShapeFieldName);
                        IGeometryDef geometryDef = featureClass.Fields.Field[shapeFieldIndex].GeometryDef;
                        spatialReference = geometryDef.SpatialReference;
                        ISpatialReferenceTolerance spatialReferenceTolerance = spatialReference as ISpatialReferenceTolerance;
                        // The custom format prints up to fifteen decimals without exponent
                        // notation: 0.001 gives "0.001" and 1E-10 gives "0.0000000001". Both parse
                        // back in the page-3 check under the same culture.
                        xyTolerance = spatialReferenceTolerance.XYTolerance.ToString("0.###############");
                        zTolerance = spatialReferenceTolerance.ZTolerance.ToString("0.###############");

                        // Only projected systems yield an XY unit; a geographic one keeps the unit
                        // name set at the start.
                        IProjectedCoordinateSystem projectedCoordinateSystem = spatialReference as IProjectedCoordinateSystem;
                        if (projectedCoordinateSystem != null)
                        {
                            var units = projectedCoordinateSystem.CoordinateUnit.MetersPerUnit.GetEsriUnitsFromMetersPerUnit();

                            xyUnits = LrsUnits.GetUnitName((int)units);
                        }
                    }
                }

                return true;
            }
            catch(Exception ex)
            {
                _logger.InfoException("GetFeatureClassProperties() failed: " + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Lets the user browse for a raster and returns its name object and display name. Only a
        /// raster dataset or raster band name counts; anything else, a cancel or an exception
        /// returns false with rasterName null.
        /// </summary>
        public bool GetRasterProperties(IntPtr hwnd, out IName rasterName, out string rasterBrowseName)
        {
            rasterName = null;
            rasterBrowseName = string.Empty;

            try
            {
                using (ComReleaser comReleaser = new ComReleaser())
                {
                    IGxDialog gxDialog = new GxDialogClass();
                    comReleaser.ManageLifetime(gxDialog);
                    IGxObjectFilterCollection gxObjectFilterCollection = (IGxObjectFilterCollection)gxDialog;
                    comReleaser.ManageLifetime(gxObjectFilterCollection);

                    IGxObjectFilter gxRasterDataFilter = new GxFilterRasterDatasetsClass();
                    comReleaser.ManageLifetime(gxRasterDataFilter);

                    gxObjectFilterCollection.AddFilter(gxRasterDataFilter, true);
                    gxDialog.Title = Properties.Resources.BrowseData;
                    gxDialog.ButtonCaption = Properties.Resources.Select;
                    gxDialog.AllowMultiSelect = false;

                    Win32WindowWrapper window = new Win32WindowWrapper(hwnd);
                    IEnumGxObject resDataset;
                    int whandle = window.Handle.ToInt32();
                    if (!gxDialog.DoModalOpen(whandle, out resDataset))
                        return false;
                    if (resDataset != null)
                        comReleaser.ManageLifetime(resDataset);
                    IGxObject gxObj = resDataset.Next();
                    if (gxObj != null)
                        comReleaser.ManageLifetime(gxObj);

                    if (gxObj.InternalObjectName is IDatasetName)
                    {
                        if (gxObj.InternalObjectName is IRasterDatasetName || gxObj.InternalObjectName is IRasterBandName)
                        {
                            rasterName = gxObj.InternalObjectName;
                            // The name object is returned unopened;
                            // ValidateWizardPage7_RasterDataset opens it later to test it.
                            rasterBrowseName = (rasterName as IDatasetName).Name;
                            return true;
                        }
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                _logger.InfoException("GetRasterProperties() failed: " + ex.Message, ex);
                return false;
            }
        }
        #endregion

        #region Utility methods
        /// <summary>
        /// Existence test for callers that do not need the name object; the out value is released
        /// before returning.
        /// </summary>
        public bool DatasetExists(string name, esriDatasetType datasetType)
        {
            IDatasetName dataSetName;
            bool ret = DatasetExists(name, datasetType, out dataSetName);
            dataSetName.FinalReleaseComObject();
            return ret;
        }

        /// <summary>
        /// Looks for a dataset of the given type by name. A direct hit builds a fresh name object
        /// for it in this workspace. On a remote database, a second pass also accepts a qualified
        /// name whose last dot-separated part matches, ignoring case. Any exception counts as not
        /// found.
        /// </summary>
        private bool DatasetExists(string name, esriDatasetType datasetType,
            out IDatasetName datasetName)
        {
            datasetName = null;

            try
            {
                IWorkspace workspace = _featureWorkspace as IWorkspace;
                if ((_featureWorkspace as IWorkspace2).NameExists[datasetType, name])
                {
                    // A new FeatureClassName or TableName object points at this workspace, so
                    // callers such as SameSpatialReference can open the dataset through it.
                    datasetName = datasetType == esriDatasetType.esriDTFeatureClass
                        ? new FeatureClassNameClass() as IDatasetName
                        : new TableNameClass();
                    datasetName.Name = name;
                    datasetName.WorkspaceName =
                        (workspace as IDataset).FullName as IWorkspaceName;
                    return true;
                }

                IWorkspace remoteWorkspace = _featureWorkspace as IWorkspace;
                // Outside remote databases the direct check is final.
                if (remoteWorkspace.Type != esriWorkspaceType.esriRemoteDatabaseWorkspace)
                {
                    return false;
                }

                IEnumDatasetName enumDatasetName = workspace.DatasetNames[datasetType];
                enumDatasetName.Reset();
                IDatasetName dataset;
                while((dataset = enumDatasetName.Next()) != null)
                {
                    string datasetNameValue = dataset.Name;
                    if(string.IsNullOrEmpty(datasetNameValue))
                        continue;

                    // Only the part after the last dot is compared, so "gis.owner.Centerline"
                    // matches "centerline", while a name with no dot never matches in this pass.
                    int pos = datasetNameValue.LastIndexOf('.');
                    if (pos > -1 && string.Compare(datasetNameValue.Substring(pos + 1), name, true) == 0)
                    {
                        datasetName = dataset;
                        return true;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                _logger.InfoException("DatasetExists() failed: " + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// True only when the named dataset opens as a geodataset with a spatial reference whose
        /// factory code equals wkid; any exception gives false.
        /// </summary>
        private bool SameSpatialReference(int wkid, IDatasetName datasetName)
        {
            try
            {
                IGeoDataset dataSet = (datasetName as IName).Open() as IGeoDataset;
                if (dataSet == null || dataSet.SpatialReference == null || dataSet.SpatialReference.FactoryCode != wkid)
                    return false;
                return true;
            }
            catch (Exception ex)
            {
                _logger.InfoException("SameSpatialReference() failed: " + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Creates one feature class or table from parallel lists of field names, types and domain
        /// names, indexes the listed fields, and records the result for rollback. The three field
        /// lists must be the same length, and a domain name is used only for small-integer fields.
        /// On any failure it logs and returns false.
        /// </summary>
        private bool CreateALRSEntity(ISpatialReference sr, string name, esriGeometryType geometryType, bool mEnabled, bool zEnabled,
            List<string> fieldNames, List<esriFieldType> fieldTypes, List<string> domains, List<string> indices)
        {
            IWorkspace workspace = _featureWorkspace as IWorkspace;
            try
            {
                IObjectClassDescription objectClassDescription;
                // Null geometry means a plain table; any other type uses a feature class
                // description, whose required fields include a shape field.
                if (geometryType != esriGeometryType.esriGeometryNull)
                {
                    objectClassDescription = new FeatureClassDescriptionClass();
                }
                else
                {
                    objectClassDescription = new ObjectClassDescriptionClass();
                }

                IFields requiredFields = objectClassDescription.RequiredFields;
                IFieldsEdit pFieldsEdit = requiredFields as IFieldsEdit;

                for (int i = 0; i < fieldNames.Count; i++)
                {
                    IField pField = new FieldClass();
                    IFieldEdit pFieldEdit = pField as IFieldEdit;
                    pFieldEdit.Name_2 = fieldNames[i];
                    pFieldEdit.Type_2 = fieldTypes[i];
                    // The RouteName test is exact and case-sensitive, so a field named "routename"
                    // gets the longer length.
                    if (fieldTypes[i] == esriFieldType.esriFieldTypeString)
                    {
                        if (fieldNames[i].Equals("RouteName"))
                        {
                            pFieldEdit.Length_2 = 38;
                        }
                        else
                        {
                            pFieldEdit.Length_2 = 255;
                        }
                    }
                    else if (fieldTypes[i] == esriFieldType.esriFieldTypeSmallInteger && !string.IsNullOrEmpty(domains[i]))
                    {
                        // The domain is looked up by name in the workspace, so it must exist
                        // already; CreateMinimalSchema ensures both domains before it creates
                        // entities.
                        DomainManager domainManager = new DomainManager(_featureWorkspace);
                        pFieldEdit.Domain_2 = domainManager.GetDomain(domains[i]);
                    }

                    pFieldsEdit.AddField(pField);
                }

                string shapeName = String.Empty;
                if (geometryType != esriGeometryType.esriGeometryNull)
                {
                    // The geometry definition carries the given spatial reference, the M and Z
                    // flags, and a single spatial grid of size 0. It is attached to the
                    // description's shape field, whose name is then passed to CreateFeatureClass.
                    IGeometryDefEdit pGeometryDef = new GeometryDefClass();
                    pGeometryDef.GeometryType_2 = geometryType;
                    pGeometryDef.SpatialReference_2 = sr;
                    pGeometryDef.HasM_2 = mEnabled;
                    pGeometryDef.HasZ_2 = zEnabled;
                    pGeometryDef.GridCount_2 = 1;
                    pGeometryDef.set_GridSize(0, 0);

                    IField pFinalField = requiredFields.FindGeometryField();
                    if (pFinalField != null)
                    {
                        shapeName = pFinalField.Name;
                        (pFinalField as IFieldEdit).GeometryDef_2 = pGeometryDef as IGeometryDef;
                    }
                }
              
                var pFieldChecker = new FieldChecker();
                pFieldChecker.ValidateWorkspace = workspace;
                IEnumFieldError fieldErrors;
                IFields pFinalFields;
                pFieldChecker.Validate(requiredFields, out fieldErrors, out pFinalFields);

                ITable outputTable;
                if (geometryType != esriGeometryType.esriGeometryNull)
                {
                    outputTable = _featureWorkspace.CreateFeatureClass(name, requiredFields, objectClassDescription.InstanceCLSID,
                        null, esriFeatureType.esriFTSimple, shapeName, "") as ITable;
                }
                else
                {
                    outputTable = _featureWorkspace.CreateTable(name, requiredFields,
                        objectClassDescription.InstanceCLSID, null, "");
                }

                // Each listed field gets an index named "idx_" plus the field name, so RouteId
                // gives idx_RouteId.
                foreach (string fieldName in indices)
                {
                    GdbUtil.AddIndexToTable(outputTable, fieldName, "idx_" + fieldName);
                }

                // On a remote database each new dataset is registered as versioned right after
                // creation.
                if (workspace.Type == esriWorkspaceType.esriRemoteDatabaseWorkspace)
                {
                    (outputTable as IDataset).RegisterDatasetAsVersioned();
                }
                // The dataset is recorded only after creation, indexing and registration have all
                // succeeded.
                _minimumSchemaTables.Add(outputTable);
                return true;
            }
            catch (Exception ex)
            {
                _logger.InfoException("CreateALRSEntity() failed: " + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Accepts polyline classes that another LRS does not already use as its centerline or its
        /// redline.
        /// </summary>
        private bool IsCenterlineCandidate(IFeatureClass featureClass)
        {
            if (featureClass == null)
                return false;

            if (featureClass.ShapeType != esriGeometryType.esriGeometryPolyline)
                return false;
            IDataset dataset = featureClass as IDataset;
            if (_existingLrs != null && (_existingLrs.Exists(lrs => lrs.CenterlineFCName.Equals(dataset.Name, StringComparison.InvariantCultureIgnoreCase)) ||
                _existingLrs.Exists(lrs => lrs.RedlineFCName.Equals(dataset.Name, StringComparison.InvariantCultureIgnoreCase))))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Accepts point classes that another LRS does not already use for calibration points; the
        /// reuse test runs before the shape test.
        /// </summary>
        private bool IsCalibrationPointCandidate(IFeatureClass featureClass)
        {
            if (featureClass == null)
                return false;

            IDataset dataset = featureClass as IDataset;
            if (_existingLrs != null && _existingLrs.Exists(lrs => (lrs.CalibrationPointFCName.Equals(dataset.Name, StringComparison.InvariantCultureIgnoreCase))))
            {
                return false;
            }

            return featureClass.ShapeType == esriGeometryType.esriGeometryPoint;
        }

        /// <summary>
        /// Uses the same exclusions as the centerline test, so one polyline class can appear in
        /// both the centerline and redline lists.
        /// </summary>
        private bool IsRedlineCandidate(IFeatureClass featureClass)
        {
            if (featureClass == null)
                return false;

            IDataset dataset = featureClass as IDataset;
            if (_existingLrs != null && 
                (   _existingLrs.Exists(lrs => lrs.RedlineFCName.Equals(dataset.Name, StringComparison.InvariantCultureIgnoreCase)) ||
                    _existingLrs.Exists(lrs => lrs.CenterlineFCName.Equals(dataset.Name, StringComparison.InvariantCultureIgnoreCase))))
            {
                return false;
            }

            return featureClass.ShapeType == esriGeometryType.esriGeometryPolyline;
        }

        /// <remarks>If exception is thrown then the dataset will be disposed accordingly.</remarks>
        private void AnalyseFeatureClassCandidate(IDataset dataset, ComboBox cboCenterlineFeatureClass, ComboBox cboCalibrationPointFeatureClass,
            ComboBox cboRedlineFeatureClass, string name = "")
        {
            // Offers one dataset to each of the three combos whose test it passes, under the
            // prefixed display name. Several NamedFeatureClass items may share the same feature
            // class object, which is released only when no combo took it, including on the early
            // returns for datasets that are not feature classes.
            bool accepted = false;
            try
            {
                if (dataset.Type != esriDatasetType.esriDTFeatureClass) return;

                IFeatureClass featureClass = dataset as IFeatureClass;
                if (featureClass == null)
                    return;
                if (IsCenterlineCandidate(featureClass))
                {
                    accepted = true;
                    NamedFeatureClass namedFeatureClass = new NamedFeatureClass();
                    namedFeatureClass.Name = name + dataset.Name;
                    namedFeatureClass.FeatureClass = featureClass;
                    cboCenterlineFeatureClass.Items.Add(namedFeatureClass);
                }
                if (IsCalibrationPointCandidate(featureClass))
                {
                    accepted = true;
                    NamedFeatureClass namedFeatureClass = new NamedFeatureClass();
                    namedFeatureClass.Name = name + dataset.Name;
                    namedFeatureClass.FeatureClass = featureClass;
                    cboCalibrationPointFeatureClass.Items.Add(namedFeatureClass);
                }
                if (IsRedlineCandidate(featureClass))
                {
                    accepted = true;
                    NamedFeatureClass namedFeatureClass = new NamedFeatureClass();
                    namedFeatureClass.Name = name + dataset.Name;
                    namedFeatureClass.FeatureClass = featureClass;
                    cboRedlineFeatureClass.Items.Add(namedFeatureClass);
                }
            }
            finally
            {
                if (!accepted)
                    Marshal.ReleaseComObject(dataset);
            }
        }

        /// <summary>
        /// Selects the first item, in list order, whose upper-cased name contains any default, so
        /// item order wins over default order. With no match, the current selection stays.
        /// </summary>
        private void preSelectFeatureClass(ComboBox comboBox, IEnumerable<string> defaultValues)
        {
            foreach (NamedFeatureClass namedFeatureClass in comboBox.Items)
            {
                foreach (string val in defaultValues)
                {
                    if (namedFeatureClass.Name.ToUpper().Contains(val.ToUpper()))
                    {
                        comboBox.SelectedItem = namedFeatureClass;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Makes two passes over the defaults: first an exact case-insensitive name, then a
        /// substring. Example: with defaults CenterlineSequence, Sequence, Relationship and tables
        /// RouteSequence and CenterlineSequence, the exact pass picks CenterlineSequence even
        /// though RouteSequence contains "Sequence".
        /// </summary>
        private void preSelectTable(ComboBox comboBox, IEnumerable<string> defaultValues)
        {
            foreach (string val in defaultValues)
            {
                if (val == null) continue;
                string v = val.ToUpper();
                foreach (NamedTable namedTable in comboBox.Items)
                {
                    if (namedTable.Name.ToUpper() == v)
                    {
                        comboBox.SelectedItem = namedTable;
                        return;
                    }
                }
            }
            foreach (string val in defaultValues)
            {
                if (val == null) continue;
                string v = val.ToUpper();
                foreach (NamedTable namedTable in comboBox.Items)
                {
                    if (namedTable.Name.ToUpper().Contains(v))
                    {
                        comboBox.SelectedItem = namedTable;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first string, GUID, GlobalID, integer or small-integer field whose
        /// upper-cased name contains a default, trying the defaults in order, or null when none
        /// matches. Example: with defaults RouteId, Route_Id and fields ROUTE_ID and OLDROUTEID,
        /// the first default already matches OLDROUTEID.
        /// </summary>
        private string SelectFieldName(IFields fields, IEnumerable<string> defaultValues)
        {
            List<string> fieldNames = new List<string>();
            for (int i = 0; i < fields.FieldCount; i++)
            {
                IField pField = fields.Field[i];
                if (pField.Type == esriFieldType.esriFieldTypeString || pField.Type == esriFieldType.esriFieldTypeGUID || pField.Type == esriFieldType.esriFieldTypeGlobalID ||
                    pField.Type == esriFieldType.esriFieldTypeInteger || pField.Type == esriFieldType.esriFieldTypeSmallInteger)
                {
                    fieldNames.Add(pField.Name);
                }
            }

            foreach (string val in defaultValues)
            {
                string v = val.ToUpper();
                foreach (string name in fieldNames)
                {
                    if (name.ToUpper().Contains(v))
                    {
                        return name;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Picks a default entry from the candidate list, taking exact case-insensitive matches
        /// across all defaults before any substring match. It returns an empty string, never null,
        /// when nothing fits. Example: with candidates RouteIdOld and Route_Id and defaults
        /// RouteId, Route_Id, the exact pass returns Route_Id even though RouteIdOld contains
        /// RouteId.
        /// </summary>
        private string SelectValue(IEnumerable<string> selectionSet, IEnumerable<string> defaultValues)
        {
            foreach (string val in defaultValues)
            {
                if (val == null) continue;
                string v = val.ToUpper();
                foreach (string item in selectionSet)
                {
                    if (item != null && item.ToUpper() == v)
                    {
                        return item;
                    }
                }
            }
            foreach (string val in defaultValues)
            {
                if (val == null) continue;
                string v = val.ToUpper();
                foreach (string item in selectionSet)
                {
                    if (item != null && item.ToUpper().Contains(v))
                    {
                        return item;
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Strips a trailing alias in parentheses together with the character before the bracket.
        /// For example, "RouteId (Route ID)" has its bracket at index 8 and yields "RouteId". A
        /// string with no bracket, or one that starts with it, is returned whole, and a null
        /// argument throws.
        /// </summary>
        private string GetFieldName(string fieldAndAliasName)
        {
            int pos = fieldAndAliasName.IndexOf("(");
            if (pos > 0)
            {
                return fieldAndAliasName.Substring(0, pos - 1);
            }
            return fieldAndAliasName;
        }

        /// <summary>
        /// Builds the calibration point rows in grid order: measure, from date, to date, route id
        /// and network id, each with its candidate fields and a guessed default. The labels must
        /// stay equal to those ValidateWizardPage5_FieldMapping searches for.
        /// </summary>
        private MappedTable GetFieldsForCalibrationPoint(NamedFeatureClass calibrationPointFeatureClass)
        {
            IFields fields = calibrationPointFeatureClass.FeatureClass.Fields;
            MappedTable mappedTable = new MappedTable();
            mappedTable.TableLabel = Properties.Resources.CalibrationPointFeatureClass;

            FieldDefinition fieldDef = new FieldDefinition();
            fieldDef.FieldLabel = Properties.Resources.Measure;
            fieldDef.Description = Properties.Resources.MeasureValue;
            fieldDef.MappingFields = FieldNamesSelector.PopulateNumericFieldsList(fields, true, true);
            // Splitting a string with no comma gives a one-element array, so only "Measure" is
            // tried.
            fieldDef.MappedField = SelectValue(fieldDef.MappingFields, "Measure".Split(','));
            mappedTable.FieldNames.Add(fieldDef);

            fieldDef = new FieldDefinition();
            fieldDef.FieldLabel = Properties.Resources.FromDate;
            fieldDef.Description = string.Format(Properties.Resources.DateValueOperational, Properties.Resources.CalibrationPointLowerCase);
            fieldDef.MappingFields = FieldNamesSelector.PopulateDateFieldsList(fields, false, true);
            fieldDef.MappedField = SelectValue(fieldDef.MappingFields, "FromDate,From_Date".Split(','));
            // Date fields fall back to the first candidate when no name matches; rows of other
            // kinds stay empty, and the user has to choose for them.
            if (string.IsNullOrEmpty(fieldDef.MappedField) && fieldDef.MappingFields.Count > 0)
                fieldDef.MappedField = fieldDef.MappingFields[0];
            mappedTable.FieldNames.Add(fieldDef);

            fieldDef = new FieldDefinition();
            fieldDef.FieldLabel = Properties.Resources.ToDate;
            fieldDef.Description = Properties.Resources.DateCalibrationPointRetired;
            fieldDef.MappingFields = FieldNamesSelector.PopulateDateFieldsList(fields, false, true);
            fieldDef.MappedField = SelectValue(fieldDef.MappingFields, "ToDate,To_Date,RetiredDate,Retired_Date,Retired".Split(','));
            if (string.IsNullOrEmpty(fieldDef.MappedField) && fieldDef.MappingFields.Count > 0)
                fieldDef.MappedField = fieldDef.MappingFields[0];
            mappedTable.FieldNames.Add(fieldDef);

            fieldDef = new FieldDefinition();
            fieldDef.FieldLabel = Core.Properties.Resources.RouteID;
            fieldDef.Description = Properties.Resources.RouteIDForeignKeyRouteTable;
            fieldDef.MappingFields = FieldNamesSelector.PopulateIdFieldsList(fields, true, true);
            fieldDef.MappedField = SelectValue(fieldDef.MappingFields, "RouteId,Route_Id".Split(','));
            mappedTable.FieldNames.Add(fieldDef);

            fieldDef = new FieldDefinition();
            fieldDef.FieldLabel = Properties.Resources.NetworkID;
            fieldDef.Description = Properties.Resources.NetworkIDDescription;
            List<esriFieldType> fieldTypes = new List<esriFieldType>();
            fieldTypes.Add(esriFieldType.esriFieldTypeInteger);
            fieldTypes.Add(esriFieldType.esriFieldTypeSmallInteger);
            // Network id candidates are limited to integer and small-integer fields.
            fieldDef.MappingFields = FieldNamesSelector.PopulateFieldsList(fields, fieldTypes, true, true, 0);
            fieldDef.MappedField = SelectValue(fieldDef.MappingFields, "NetworkId,Network_Id,Network".Split(','));
            mappedTable.FieldNames.Add(fieldDef);

            return mappedTable;
        }

        /// <summary>
        /// Builds one row, the centerline id, offered from GUID candidates and guessed from roadway
        /// or centerline id names.
        /// </summary>
        private MappedTable GetFieldsForCenterline(NamedFeatureClass centerlineFeatureClass)
        {
            IFields fields = centerlineFeatureClass.FeatureClass.Fields;

            MappedTable mappedTable = new MappedTable();
            mappedTable.TableLabel = Properties.Resources.CenterlineFeatureClass;

            FieldDefinition fieldDef = new FieldDefinition();
            fieldDef.FieldLabel = Properties.Resources.CenterlineID;
            fieldDef.Description = Properties.Resources.CenterlineGeometryIDDescription;
            fieldDef.MappingFields = FieldNamesSelector.PopulateGuidFieldsList(fields, true, true);
            fieldDef.MappedField = SelectValue(fieldDef.MappingFields, "RoadwayIdGuid,RoadwayId,CenterlineId".Split(','));
            mappedTable.FieldNames.Add(fieldDef);

            return mappedTable;
        }

        /// <summary>
        /// Builds the sequence table rows in the order centerline id, route id, from date, to date
        /// and network id. The centerline id row uses the same candidates and defaults as the
        /// centerline class.
        /// </summary>
        private MappedTable GetFieldsForCenterlineSequence(NamedTable centerlineSequenceTable)
        {
            IFields fields = centerlineSequenceTable.Table.Fields;
            MappedTable mappedTable = new MappedTable();
            mappedTable.TableLabel = Properties.Resources.CenterlineSequenceTable;

            FieldDefinition fieldDef = new FieldDefinition();
            fieldDef.FieldLabel = Properties.Resources.CenterlineID;
            fieldDef.Description = Properties.Resources.CenterlineGeometryIDDescription;
            fieldDef.MappingFields = FieldNamesSelector.PopulateGuidFieldsList(fields, true, true);
            fieldDef.MappedField = SelectValue(fieldDef.MappingFields, "RoadwayIdGuid,RoadwayId,CenterlineId".Split(','));
            mappedTable.FieldNames.Add(fieldDef);

            fieldDef = new FieldDefinition();
            fieldDef.FieldLabel = Core.Properties.Resources.RouteID;
            fieldDef.Description = Properties.Resources.RouteIDDescriptionForeignKey;
            fieldDef.MappingFields = FieldNamesSelector.PopulateIdFieldsList(fields, true, true);
            fieldDef.MappedField = SelectValue(fieldDef.MappingFields, "RouteId,Route_Id".Split(','));
            mappedTable.FieldNames.Add(fieldDef);

            fieldDef = new FieldDefinition();
            fieldDef.FieldLabel = Properties.Resources.FromDate;
            fieldDef.Description = string.Format(Properties.Resources.DateValueOperational, Properties.Resources.SegmentLowerCase);
            fieldDef.MappingFields = FieldNamesSelector.PopulateDateFieldsList(fields, false, true);
            fieldDef.MappedField = SelectValue(fieldDef.MappingFields, "FromDate,From_Date".Split(','));
            if (string.IsNullOrEmpty(fieldDef.MappedField) && fieldDef.MappingFields.Count > 0)
                fieldDef.MappedField = fieldDef.MappingFields[0];
            mappedTable.FieldNames.Add(fieldDef);


            fieldDef = new FieldDefinition();
            fieldDef.FieldLabel = Properties.Resources.ToDate;
            fieldDef.Description = Properties.Resources.DateSegmentRetired;
            fieldDef.MappingFields = FieldNamesSelector.PopulateDateFieldsList(fields, false, true);
            fieldDef.MappedField = SelectValue(fieldDef.MappingFields, "ToDate,To_Date,RetiredDate,Retired_Date,Retired".Split(','));
            if (string.IsNullOrEmpty(fieldDef.MappedField) && fieldDef.MappingFields.Count > 0)
                fieldDef.MappedField = fieldDef.MappingFields[0];
            mappedTable.FieldNames.Add(fieldDef);

            fieldDef = new FieldDefinition();
            fieldDef.FieldLabel = Properties.Resources.NetworkID;
            fieldDef.Description = Properties.Resources.NetworkIDDescription;
            List<esriFieldType> fieldTypes = new List<esriFieldType>();
            fieldTypes.Add(esriFieldType.esriFieldTypeInteger);
            fieldTypes.Add(esriFieldType.esriFieldTypeSmallInteger);
            fieldDef.MappingFields = FieldNamesSelector.PopulateFieldsList(fields, fieldTypes, true, true, 0);
            fieldDef.MappedField = SelectValue(fieldDef.MappingFields, "NetworkId,Network_Id,Network".Split(','));
            mappedTable.FieldNames.Add(fieldDef);

            return mappedTable;
        }

        /// <summary>
        /// Builds seven rows: from and to measure, route id, route name, effective date, activity
        /// type and network id. Only the effective date falls back to the first candidate when no
        /// name matches.
        /// </summary>
        private MappedTable GetFieldsForRedline(NamedFeatureClass redlineFeatureClass)
        {
            IFields fields = redlineFeatureClass.FeatureClass.Fields;

            MappedTable mappedTable = new MappedTable();
            mappedTable.TableLabel = Properties.Resources.RedlineFeatureClass;

            FieldDefinition fieldDef = new FieldDefinition();
            fieldDef.FieldLabel = Properties.Resources.FromMeasure;
            fieldDef.Description = Properties.Resources.FromMeasureDescription;
            fieldDef.MappingFields = FieldNamesSelector.PopulateNumericFieldsList(fields, true, true);
            fieldDef.MappedField = SelectValue(fieldDef.MappingFields, "FromMeasure,From_Measure".Split(','));
            mappedTable.FieldNames.Add(fieldDef);

            fieldDef = new FieldDefinition();
            fieldDef.FieldLabel = Properties.Resources.ToMeasure;
            fieldDef.Description = Properties.Resources.ToMeasureDescription;
            fieldDef.MappingFields = FieldNamesSelector.PopulateNumericFieldsList(fields, true, true);
            fieldDef.MappedField = SelectValue(fieldDef.MappingFields, "ToMeasure,To_Measure".Split(','));
            mappedTable.FieldNames.Add(fieldDef);

            fieldDef = new FieldDefinition();
            fieldDef.FieldLabel = Core.Properties.Resources.RouteID;
            fieldDef.Description = Properties.Resources.RouteIDDescriptionPrimaryKey;
            fieldDef.MappingFields = FieldNamesSelector.PopulateIdFieldsList(fields, true, true);
            fieldDef.MappedField = SelectValue(fieldDef.MappingFields, "RouteId,Route_Id".Split(','));
            mappedTable.FieldNames.Add(fieldDef);

            fieldDef = new FieldDefinition();
            fieldDef.FieldLabel = Properties.Resources.RouteName;
            fieldDef.Description = Properties.Resources.RouteNameDescription;
            // Route name candidates come from string fields.
            fieldDef.MappingFields = FieldNamesSelector.PopulateStringFieldsList(fields, true, true, 0);
            fieldDef.MappedField = SelectValue(fieldDef.MappingFields, "RouteName,Route_Name".Split(','));
            mappedTable.FieldNames.Add(fieldDef);

            fieldDef = new FieldDefinition();
            fieldDef.FieldLabel = Properties.Resources.EffectiveDate;
            fieldDef.Description = Properties.Resources.EffectiveDateDescription;
            fieldDef.MappingFields = FieldNamesSelector.PopulateDateFieldsList(fields, false, true);
            fieldDef.MappedField = SelectValue(fieldDef.MappingFields, "EffectiveDate,Effective_Date".Split(','));
            if (string.IsNullOrEmpty(fieldDef.MappedField) && fieldDef.MappingFields.Count > 0)
                fieldDef.MappedField = fieldDef.MappingFields[0];
            mappedTable.FieldNames.Add(fieldDef);

            fieldDef = new FieldDefinition();
            fieldDef.FieldLabel = Properties.Resources.ActivityType;
            fieldDef.Description = Properties.Resources.ActivityTypeDescription;
            List<esriFieldType> fieldTypes = new List<esriFieldType>();
            fieldTypes.Add(esriFieldType.esriFieldTypeInteger);
            fieldTypes.Add(esriFieldType.esriFieldTypeSmallInteger);
            fieldDef.MappingFields = FieldNamesSelector.PopulateFieldsList(fields, fieldTypes, true, true, 0);
            fieldDef.MappedField = SelectValue(fieldDef.MappingFields, "ActivityType,Activity_Type".Split(','));
            mappedTable.FieldNames.Add(fieldDef);

            fieldDef = new FieldDefinition();
            fieldDef.FieldLabel = Properties.Resources.NetworkID;
            fieldDef.Description = Properties.Resources.NetworkIDDescription;
            fieldTypes = new List<esriFieldType>();
            fieldTypes.Add(esriFieldType.esriFieldTypeInteger);
            fieldTypes.Add(esriFieldType.esriFieldTypeSmallInteger);
            fieldDef.MappingFields = FieldNamesSelector.PopulateFieldsList(fields, fieldTypes, true, true, 0);
            fieldDef.MappedField = SelectValue(fieldDef.MappingFields, "NetworkId,Network_Id,Network".Split(','));
            mappedTable.FieldNames.Add(fieldDef);

            return mappedTable;
        }

        /// <summary>
        /// Returns the fixed names of the LRS system tables that the page-4 table list leaves out.
        /// </summary>
        List<string> GetSystemTableNames(IFeatureWorkspace featureWorkspace)
        {
            List<string> systemTables = new List<string>();
            try
            {
                systemTables.Add("Lrs_Metadata");
                systemTables.Add("Lrs_Event_Behavior");
                systemTables.Add("Lrs_Edit_Log");
                systemTables.Add("Lrs_Locks");
                return systemTables;
            }
            catch (Exception)
            {
                return systemTables;
            }
        }

        /// <summary>
        /// Ensures the small-integer coded domain for redline activity types, with codes 1 to 7 in
        /// the order create, calibrate, reverse, retire, extend, reassign, realign. domainExists is
        /// true only when the domain was already present. An exception is swallowed and leaves it
        /// false, so CreateMinimalSchema then records the name for rollback.
        /// </summary>
        private void CreateActivityTypeDomain(IFeatureWorkspace featureWorkspace, out bool domainExists)
        {
            domainExists = false;

            try
            {
                DomainManager domainManager = new DomainManager(featureWorkspace);
                if (domainManager.IsDomainExists("dActivityType"))
                {
                    domainExists = true;
                    return;
                }
                domainManager.CreateCodedValueDomain("dActivityType", esriFieldType.esriFieldTypeSmallInteger);
                domainManager.AddCodedValue("dActivityType", 1, Core.Properties.Resources.CreateRoute);
                domainManager.AddCodedValue("dActivityType", 2, Core.Properties.Resources.CalibrateRoute);
                domainManager.AddCodedValue("dActivityType", 3, Core.Properties.Resources.ReverseRoute);
                domainManager.AddCodedValue("dActivityType", 4, Core.Properties.Resources.RetireRoute);
                domainManager.AddCodedValue("dActivityType", 5, Core.Properties.Resources.ExtendRoute);
                domainManager.AddCodedValue("dActivityType", 6, Core.Properties.Resources.ReassignRoute);
                domainManager.AddCodedValue("dActivityType", 7, Core.Properties.Resources.RealignRoute);
            }
            catch (Exception)
            {
                // No action needed.
            }
        }

        /// <summary>
        /// Ensures that the small-integer networks coded domain exists; this method adds no coded
        /// values to it. Existence and exceptions are handled as for the activity type domain.
        /// </summary>
        private void CreateNetworksDomain(IFeatureWorkspace featureWorkspace, out bool domainExists)
        {
            domainExists = false;

            try
            {
                DomainManager domainManager = new DomainManager(featureWorkspace);
                if (domainManager.IsDomainExists("dLRSNetworks"))
                {
                    domainExists = true;
                    return;
                }
                domainManager.CreateCodedValueDomain("dLRSNetworks", esriFieldType.esriFieldTypeSmallInteger);
            }
            catch (Exception)
            {
                // No action needed.
            }
        }

        /// <summary>
        /// Progress callback for long steps. A value of 1 marks a new sub-step, which sets the
        /// current bar's range and label and advances the overall step. Example: a sub-step with
        /// range 1 to 200 reported at 50 shows the bar at 50. Nothing happens unless SaveLrs has
        /// lent all five controls.
        /// </summary>
        private void UpdateProgress(int curValue, int minValue, int maxValue, string status)
        {
            if (_lblOverallProgress == null || _pbOverallProgress == null || _lblCurStepProgress == null || _pbCurStepProgress == null || _lblTimeElapsed == null)
                return;

            if (curValue == 1)
            {
                _pbCurStepProgress.Minimum = minValue;
                _pbCurStepProgress.Maximum = maxValue;
                _lblCurStepProgress.Text = string.Format(Properties.Resources.CurrentStepProgressValue, status);

                _curProgressStep++;
                UpdateOverallProgress();
            }

            // Values outside the range are skipped rather than assigned, since ProgressBar.Value
            // throws for them.
            if (curValue >= minValue && curValue <= maxValue)
                _pbCurStepProgress.Value = curValue;

            TimeSpan span = DateTime.Now - _timerStart;
            // The elapsed time is formatted from a DateTime built from the span's ticks, so 75
            // seconds reads 00:01:15; only the time-of-day part is shown.
            _lblTimeElapsed.Text = string.Format(Properties.Resources.TimeElapsedValue, new DateTime(span.Ticks).ToString("HH:mm:ss"));
            // DoEvents lets the form repaint and handle input while the work runs on the UI
            // thread.
            Application.DoEvents();
        }

        /// <summary>
        /// Shows the current overall step on the bar when it is within the bar's range, and the
        /// matching label from _progressSteps; step 4 shows the fourth label. It also refreshes the
        /// elapsed time.
        /// </summary>
        private void UpdateOverallProgress()
        {
            if (_lblOverallProgress == null || _pbOverallProgress == null || _lblCurStepProgress == null || _pbCurStepProgress == null || _lblTimeElapsed == null)
                return;

            if (_curProgressStep >= _pbOverallProgress.Minimum && _curProgressStep <= _pbOverallProgress.Maximum)
                _pbOverallProgress.Value = _curProgressStep;

            if (_curProgressStep <= _progressSteps.Length)
                _lblOverallProgress.Text = string.Format(Properties.Resources.OverallProgressValue, _progressSteps[_curProgressStep - 1]);

            TimeSpan span = DateTime.Now - _timerStart;
            _lblTimeElapsed.Text = string.Format(Properties.Resources.TimeElapsedValue, new DateTime(span.Ticks).ToString("HH:mm:ss"));
            Application.DoEvents();
        }
        #endregion
    }
}
