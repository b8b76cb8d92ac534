/*
 * Creates and maintains a point feature class of intersections between an LRS network and its
 * intersecting feature classes. The static CreateAndPopulateIntersectionFeatureClass fills in
 * default field names, builds the output through CreatePersistedIntersectionFeatureClass,
 * optionally fills it through PopulateIntersectionFeatureClass, and then registers it as
 * versioned. UpdateIntersections runs the same create and populate steps against a uniquely named
 * feature class in a file geodatabase scratch workspace. It then compares that result with the
 * persisted intersection feature class inside an edit session and passes the per-route temporal
 * ranges to updateEvents. The network and intersection feature classes, their M/Z flags and the
 * scratch workspace are opened lazily on first use and cached on the instance.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.AnalysisTools;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Location;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.Exceptions;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using NLog;
using ESRI.Solutions.AdvancedLRS.Core.Properties;

#endregion

namespace ESRI.Solutions.AdvancedLRS.Core
{

    ///<summary>
    /// This class exposes functionality needed to manage an IntersectionClass, e.g. initial creation and updating based on network edits
    ///</summary>
    public partial class IntersectionClassManager
    {
        #region Private Fields

        private readonly Lrs _lrs;
        private readonly Network _network;
        private readonly IntersectionClass _intersectionClass;
        /// <summary>
        /// Backing fields for the lazy properties below; null until first access, after which the
        /// same object is reused for the lifetime of this manager.
        /// </summary>
        private IFeatureClass _networkFeatureClass;
        private IFeatureClass _intersectionFeatureClass;
        /// <summary>
        /// Null means not yet read; both flags are set together with _intersectionFeatureClass by
        /// initializeIntersectionFC.
        /// </summary>
        private bool? _hasMs;
        private bool? _hasZs;

        #endregion

        /// <summary>
        /// Opens the network feature class once through DynamicFeatureClass and caches it. If that
        /// throws, it logs and retries by opening the user schema prefix plus the network's
        /// persisted feature class name directly from the LRS workspace. A second failure is
        /// wrapped in an exception carrying the missing-network resource message. When _lrs or
        /// _network is null nothing is opened and the cached value, null on first use, is returned.
        /// </summary>
        private IFeatureClass NetworkFeatureClass
        {
            get
            {
                try
                {
                    if (_lrs != null && _network != null && _networkFeatureClass == null)
                    {
                        _networkFeatureClass = DynamicFeatureClass.GetNetworkFeatureClass(_lrs, _network);
                    }
                }
                catch (Exception ex)
                {
                    Logger.ErrorException("Error opening network featureclass", ex);
                    try
                    {
                        if (_lrs != null && _network != null)
                        {
                            _networkFeatureClass = _lrs.FeatureWorkspace.OpenFeatureClass(_lrs.UserSchemaPrefix + _network.PersistedFeatureClassName);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.ErrorException("Error opening network featureclass a second time" ,e);

                        throw new Exception(Resources.MissingLRSNetwork, e);
                    }
                }
                return _networkFeatureClass;
            }
        }

        /// <summary>
        /// Whichever of IntersectionFeatureClass, HasMs or HasZs is read first triggers
        /// initializeIntersectionFC, which fills all three backing fields at once.
        /// </summary>
        private IFeatureClass IntersectionFeatureClass
        {
            get
            {
                if (_intersectionFeatureClass == null)
                {
                    initializeIntersectionFC();
                }
                return _intersectionFeatureClass;
            }
        }

        /// <summary>
        /// .Value is only reached after initializeIntersectionFC has either set the flag or thrown,
        /// so a failed open surfaces as that method's wrapped exception.
        /// </summary>
        private bool HasMs
        {
            get
            {
                if (_hasMs == null)
                {
                    initializeIntersectionFC();
                }
                return _hasMs.Value;
            }
        }

        private bool HasZs
        {
            get
            {
                if (_hasZs == null)
                {
                    initializeIntersectionFC();
                }
                return _hasZs.Value;
            }
        }

        /// <summary>
        /// Initialize the _intersectionFeatureClass field from the Lrs's list of IntersectionFeatureClasses
        /// </summary>
        private void initializeIntersectionFC()
        {
            try
            {
                // Feature class and both geometry flags are read in one try block; any failure is
                // logged and rethrown as a general Exception naming
                // _intersectionClass.FeatureClassName, with the original kept as inner exception.
                _intersectionFeatureClass = DynamicFeatureClass.GetIntersectionFeatureClass(_lrs, _network, _intersectionClass);
                _hasMs = _intersectionFeatureClass.HasMs();
                _hasZs = _intersectionFeatureClass.HasZs();
            }
            catch (Exception e)
            {
                Logger.ErrorException("Error opening intersection feature class: " + _intersectionClass.FeatureClassName, e);
                throw new Exception(string.Format(Resources.OpenIntersectionFeatureClassError, _intersectionClass.FeatureClassName), e);
            }
        }

        private IWorkspace _scratchWorkspace;
        private IWorkspace ScratchWorkspace
        {
            get {
                // The factory is looked up by ProgID and its default scratch workspace is reused
                // for every scratch feature class this instance creates; the path is logged once,
                // on creation.
                if (_scratchWorkspace == null)
                {
                    //Create a scratch workspace for the temporary network featurelcasses we'll create
                    IScratchWorkspaceFactory scratchWorkspaceFactoryObject = (IScratchWorkspaceFactory) Activator.CreateInstance(Type.GetTypeFromProgID("esriDataSourcesGDB.FileGDBScratchWorkspaceFactory"));
                    _scratchWorkspace = scratchWorkspaceFactoryObject.DefaultScratchWorkspace;
                    Logger.Info("Scratch Workspace:" + _scratchWorkspace.PathName);
                }
                return _scratchWorkspace;
            }
        }

        private string ScratchWorkspacePath
        {
            // The trailing backslash lets callers append a dataset name directly to the path.
            get { return ScratchWorkspace.PathName + "\\"; }
        }


        // max value for ntiles clause in query filter
        const int NumberOfItemsToInOneLoop = 950;

        /// <summary>
        /// Only stores the three collaborators; no feature class is opened until one of the lazy
        /// properties is read.
        /// </summary>
        public IntersectionClassManager(Lrs lrs, Network network, IntersectionClass intersectionClass)
        {
            _lrs = lrs;
            _network = network;
            _intersectionClass = intersectionClass;
        }

        // ReSharper disable InconsistentNaming
        readonly Timer _intersectGpToolTimer = new Timer("_intersectGPToolTimer", false);
        /// <summary>
        /// Stage timers kept per instance and created with false, unlike the method-local timers
        /// below, which are created with true and stopped as soon as their stage ends.
        /// </summary>
        readonly Timer _mergeIntersectionPointsGpToolTimer = new Timer("_mergeIntersectionPointsGPToolTimer", false);
        readonly Timer _runDeleteIdenticalGpToolTimer = new Timer("_runDeleteIdenticalGPToolTimer", false);
        readonly Timer _copyIntersectionPointsToDestinationGpToolTimer = new Timer("_copyIntersectionPointsToDestinationGPToolTimer", false);
        readonly Timer _populateMeasuresGpToolTimer = new Timer("_populateMeasuresGPToolTimer", false);
        readonly Timer _runMultiPartToSinglePartsGpToolTimer = new Timer("_runMultiPartToSinglePartsGPToolTimer", false);
        readonly Timer _findDuplicateGpToolTimer = new Timer("_findDuplicateGPToolTimer", false);
        // ReSharper restore InconsistentNaming
        readonly Timer _runFeatureVerticesToPointToolTimer = new Timer("_runFeatureVerticesToPointToolTimer", false);
        readonly Timer _runFeatureToLineToolTimer = new Timer("_runFeatureToLineToolTimer", false);
        readonly Timer _runDeletePointsWithinPolygonToolTimer = new Timer("_runDeletePointsWithinPolygonToolTimer", false);
        readonly Timer _selectingFeaturesTimer = new Timer("_selectingFeaturesTimer", false);
        readonly Timer _runDissolveToolTimer = new Timer("_runDissolveToolTimer", false);

        /// <summary>
        /// Static entry point that sets up an intersection class and its feature class in one pass,
        /// mutating intersectionClass along the way. It returns false only when
        /// CreatePersistedIntersectionFeatureClass returns null. It throws
        /// OperationCanceledException when the cancel tracker stops at any of its three
        /// checkpoints.
        /// </summary>
        public static bool CreateAndPopulateIntersectionFeatureClass(
            Lrs parentLrs, Network parentNetwork, IntersectionClass intersectionClass
            , bool generateIntersections, bool hasMeasureField
            , IProgressDialogObjects progressDialogObjects)
        {
            if(progressDialogObjects != null)
            {
                progressDialogObjects.StepProgressor.Message = string.Format(Resources.CreatingIntersectionFeatureClass, intersectionClass.Name);
                progressDialogObjects.StepProgressor.Position = 0;
            }
            // Every progress and cancel use in this method is guarded, so a null
            // progressDialogObjects simply runs without reporting or cancellation.
            if (progressDialogObjects != null && progressDialogObjects.TrackCancel != null && !progressDialogObjects.TrackCancel.Continue())
                throw new OperationCanceledException();

            // if featureclassname is specified make sure it doesn't already exist
            if (!string.IsNullOrEmpty(intersectionClass.FeatureClassName))
            {
                // A name already used by a table or a feature class is discarded, so the next
                // block derives a fresh one from intersectionClass.Name instead of failing later
                // with FeatureClassAlreadyExists.
                if(((IWorkspace2)parentLrs.FeatureWorkspace).NameExists[esriDatasetType.esriDTTable, intersectionClass.FeatureClassName] || ((IWorkspace2)parentLrs.FeatureWorkspace).NameExists[esriDatasetType.esriDTFeatureClass, intersectionClass.FeatureClassName])
                {
                    intersectionClass.FeatureClassName = string.Empty;
                }
            }

            if (string.IsNullOrEmpty(intersectionClass.FeatureClassName))
            {
                string cleanedName, validationMessage;
                // The validator either returns a cleaned name or false with a message; on false an
                // LrsException carries both the display name and that message.
                if (GdbUtil.ValidateTableOrFeatureClassName(parentLrs.FeatureWorkspace, intersectionClass.Name, "", out cleanedName, out validationMessage))
                    intersectionClass.FeatureClassName = cleanedName;
                else
                {
                    throw new LrsException(string.Format(Resources.UnableToGetValidIntersectionClassName, intersectionClass.Name, validationMessage));
                }
            }

            // Defaults apply only to blank names; names already set on the intersection class are
            // kept as given.
            if (string.IsNullOrEmpty(intersectionClass.IntersectionIdFieldName))
                intersectionClass.IntersectionIdFieldName = "INTERSECTIONID";
            if (string.IsNullOrEmpty(intersectionClass.IntersectionNameFieldName))
                intersectionClass.IntersectionNameFieldName = "INTERSECTIONNAME";
            if (string.IsNullOrEmpty(intersectionClass.RouteIdFieldName))
                intersectionClass.RouteIdFieldName = "ROUTEID";
            if (string.IsNullOrEmpty(intersectionClass.FeatureIdFieldName))
                intersectionClass.FeatureIdFieldName = "FEATUREID";
            if (string.IsNullOrEmpty(intersectionClass.IntersectingFeatureClassNameFieldName))
                intersectionClass.IntersectingFeatureClassNameFieldName = "FEATURECLASSNAME";
            if (string.IsNullOrEmpty(intersectionClass.FromDateFieldName))
                intersectionClass.FromDateFieldName = "FROMDATE";
            if (string.IsNullOrEmpty(intersectionClass.ToDateFieldName))
                intersectionClass.ToDateFieldName = "TODATE";
            // Without a measure field, MeasureFieldName is forced to empty, which makes
            // CreatePersistedIntersectionFeatureClass leave out the Double measure column.
            if (hasMeasureField)
            {
                if (string.IsNullOrEmpty(intersectionClass.MeasureFieldName))
                    intersectionClass.MeasureFieldName = "Measure";
            }
            else
            {
                intersectionClass.MeasureFieldName = "";
            }

            var ic = new IntersectionClassManager(
                parentLrs, parentNetwork, intersectionClass);
            // The physical name carries the user schema prefix, while
            // intersectionClass.FeatureClassName keeps the unprefixed name.
            IFeatureClass intersectionFeatureClass = ic.CreatePersistedIntersectionFeatureClass(
                parentLrs.FeatureWorkspace, parentLrs.UserSchemaPrefix + intersectionClass.FeatureClassName);

            if (progressDialogObjects != null && progressDialogObjects.TrackCancel != null && !progressDialogObjects.TrackCancel.Continue())
                throw new OperationCanceledException();
            // A null result clears FeatureClassName and reports false, leaving the intersection
            // class with no feature class recorded.
            if (intersectionFeatureClass == null)
            {
                intersectionClass.FeatureClassName = string.Empty;
                return false;
            }
            //Update the intersectionClass field names since the intersection featureclass fields may have been validated and names changed.
            intersectionClass.IntersectionIdFieldName = intersectionFeatureClass.Fields.Field[intersectionFeatureClass.Fields.FieldIndex(intersectionClass.IntersectionIdFieldName)].Name;
            intersectionClass.IntersectionNameFieldName = intersectionFeatureClass.Fields.Field[intersectionFeatureClass.Fields.FieldIndex(intersectionClass.IntersectionNameFieldName)].Name;
            intersectionClass.RouteIdFieldName = intersectionFeatureClass.Fields.Field[intersectionFeatureClass.Fields.FieldIndex(intersectionClass.RouteIdFieldName)].Name;
            intersectionClass.FeatureIdFieldName = intersectionFeatureClass.Fields.Field[intersectionFeatureClass.Fields.FieldIndex(intersectionClass.FeatureIdFieldName)].Name;
            intersectionClass.IntersectingFeatureClassNameFieldName = intersectionFeatureClass.Fields.Field[intersectionFeatureClass.Fields.FieldIndex(intersectionClass.IntersectingFeatureClassNameFieldName)].Name;
            intersectionClass.FromDateFieldName = intersectionFeatureClass.Fields.Field[intersectionFeatureClass.Fields.FieldIndex(intersectionClass.FromDateFieldName)].Name;
            intersectionClass.ToDateFieldName = intersectionFeatureClass.Fields.Field[intersectionFeatureClass.Fields.FieldIndex(intersectionClass.ToDateFieldName)].Name;

            if (generateIntersections)
            {
                if(progressDialogObjects != null)
                {
                    // Resets the progressor for population: with 3 intersecting feature classes
                    // the range runs from 0 to 30 in steps of 1.
                    progressDialogObjects.StepProgressor.Message = string.Format(Resources.PopulatingIntersectionFeatureClass, intersectionClass.Name);
                    progressDialogObjects.StepProgressor.Position = 0;
                    progressDialogObjects.StepProgressor.MinRange = 0;
                    progressDialogObjects.StepProgressor.StepValue = 1;
                    // 10 steps per intersectingFC2
                    progressDialogObjects.StepProgressor.MaxRange = intersectionClass.IntersectingFeatureClassNames.Count * 10;
                    progressDialogObjects.TrackCancel.Progressor = null;
                }
          
                // Full population: no start date, no route filter and null layers, so the layers
                // are read from the intersection class, with appendFeatureSuffix set to true.
                ic.PopulateIntersectionFeatureClass(
                    intersectionFeatureClass,
                                                true,
                                                null,
                                                null,
                                                null,
                                                progressDialogObjects != null ? progressDialogObjects.TrackCancel : null,
                                                progressDialogObjects != null ? progressDialogObjects.StepProgressor : null);
            }

            if (progressDialogObjects != null && progressDialogObjects.TrackCancel != null && !progressDialogObjects.TrackCancel.Continue())
                throw new OperationCanceledException();

            // Versioning is registered only after population has finished; a result that is not an
            // IDataset is returned unregistered.
            var intersectionDataset = intersectionFeatureClass as IDataset;
            if (intersectionDataset != null)
            {
                intersectionDataset.RegisterDatasetAsVersioned();
            }

            return true;
        }

        #region Create New Intersection Featureclass
        ///<summary>
        ///Create a featureclass with the passed in featureClassName for the intersection between this LRS's networkClass 
        /// and all intersectingFeatureClasses.
        ///</summary>
        ///<param name="featureWorkspace">IFeatureWorkspace in which the new featureclass will be created.</param>
        ///<param name="featureClassName">Name of the featureclass to create.</param>
        /// <param name="configKeyword">Configuration keyword.</param> 
        ///<returns>New intersection featureclass</returns>
        public IFeatureClass CreatePersistedIntersectionFeatureClass(IFeatureWorkspace featureWorkspace, string featureClassName, string configKeyword = "")
        {
            //if featureClassName is not provided, no featureclass is created
            if (string.IsNullOrEmpty(featureClassName))
                return null;
            //Create featureclass description
            if (((IWorkspace2)featureWorkspace).NameExists[esriDatasetType.esriDTFeatureClass, featureClassName])
                throw new Exception(Resources.FeatureClassAlreadyExists);
            // The description supplies the standard required fields, including the geometry field
            // found later by FindGeometryField, plus the instance CLSID used when creating the
            // class.
            IObjectClassDescription intersectionFeatureClassDescription = new FeatureClassDescriptionClass();
            
            //The featurclass' fields must include the required fields.
            IFieldsEdit requiredFieldsEdit = ((IFieldsEdit)intersectionFeatureClassDescription.RequiredFields);

            //The featurclass' fields must include the required fields.
            requiredFieldsEdit.AddField(GenericUtils.CreateField(_intersectionClass.IntersectionIdFieldName, esriFieldType.esriFieldTypeGUID, 38)); 
            //Create the required NAME field for the new feature class!
            requiredFieldsEdit.AddField(GenericUtils.CreateField(_intersectionClass.IntersectionNameFieldName, esriFieldType.esriFieldTypeString, 255, null, true));

            //Copy RouteId field from Network featureclass.
            var routeIdFieldEdit = (NetworkFeatureClass.Fields.GetField(_network.PersistedFeatureClassRouteIdFieldName)).Clone() as IFieldEdit;
            // Cloning the network's route id field keeps its type and length identical to the
            // network's. The clone is renamed to the intersection class's route id name and made
            // non-nullable. If the clone is not an IFieldEdit, no route id column is added.
            if (routeIdFieldEdit != null)
            {
                routeIdFieldEdit.Name = _intersectionClass.RouteIdFieldName;
                routeIdFieldEdit.AliasName = _intersectionClass.RouteIdFieldName;
                routeIdFieldEdit.IsNullable = false;
                requiredFieldsEdit.AddField(routeIdFieldEdit);
            }
            //Create the optional FEATURE ID field.
            requiredFieldsEdit.AddField(GenericUtils.CreateField(_intersectionClass.FeatureIdFieldName, esriFieldType.esriFieldTypeString, 100, null, true));
            //Create the intersecting FEATURECLASS NAME field.
            requiredFieldsEdit.AddField(GenericUtils.CreateField(_intersectionClass.IntersectingFeatureClassNameFieldName, esriFieldType.esriFieldTypeString, 150));
            //Create FROM Date field.
            requiredFieldsEdit.AddField(GenericUtils.CreateField(_intersectionClass.FromDateFieldName, esriFieldType.esriFieldTypeDate, 38, null, true));
            //Create TO Date field.
            requiredFieldsEdit.AddField(GenericUtils.CreateField(_intersectionClass.ToDateFieldName, esriFieldType.esriFieldTypeDate, 38, null, true));

            // The measure column exists only when a measure field name is set;
            // CreateAndPopulateIntersectionFeatureClass clears that name when no measure field is
            // wanted.
            if (!string.IsNullOrEmpty(_intersectionClass.MeasureFieldName))
            {
                requiredFieldsEdit.AddField(GenericUtils.CreateField(_intersectionClass.MeasureFieldName, esriFieldType.esriFieldTypeDouble, 0, null, true));
            }

            // Stays empty when no geometry field is present, in which case no geometry definition
            // is assigned.
            var strShapeField = "";
            IField geometryFieldEdit = requiredFieldsEdit.FindGeometryField();
            if (geometryFieldEdit != null)
            {
                strShapeField = geometryFieldEdit.Name;

                // make sure m and z aren't written
                IGeometryDefEdit geometryDefEdit = 
                    (IGeometryDefEdit)((IClone)(NetworkFeatureClass.Fields.GetField(NetworkFeatureClass.ShapeFieldName)).GeometryDef)
                    .Clone();
                // Starting from a clone of the network's geometry definition carries over its
                // spatial reference and leaves the network field untouched. Point type, dropped M
                // and Z, a single grid of size 0 and one average point then turn it into a plain
                // 2D point definition.
                geometryDefEdit.HasM = false;
                geometryDefEdit.HasZ = false;
                geometryDefEdit.GridCount = 1;
                geometryDefEdit.set_GridSize(0, 0.0);
                geometryDefEdit.GeometryType = esriGeometryType.esriGeometryPoint;
                geometryDefEdit.AvgNumPoints = 1;
                ((IFieldEdit)geometryFieldEdit).GeometryDef = (IGeometryDef)geometryDefEdit;
            }

            //"Validate" the fields collection - try modifying any bad fields as appropriate
            var fieldChecker =new FieldCheckerClass
                                                {
                                                    ValidateWorkspace = (IWorkspace)featureWorkspace
                                                };
            IEnumFieldError enumFieldError;
            IFields validatedFields;
            // Validation runs against the target workspace and may rename fields; validatedFields
            // is what gets created, and the returned field errors are not inspected.
            fieldChecker.Validate((IFields)requiredFieldsEdit, out enumFieldError, out validatedFields);
            IFeatureClass featureClass = null;
            try
            {
                // Created as a simple feature class with no class extension, using the shape field
                // name found above and the given configKeyword, empty by default.
                featureClass = featureWorkspace.CreateFeatureClass(featureClassName, validatedFields, intersectionFeatureClassDescription.InstanceCLSID
                                                                   , null, esriFeatureType.esriFTSimple, strShapeField, configKeyword);
            }
            catch (COMException exc)
            {
                // -2147216100: 'Current user does not have sufficient privileges
                if (exc.ErrorCode == -2147216100)
                {
                    throw new Exceptions.InsufficientPermissionsCreateTableException(
                        new COMException(Resources.InsufficientPermissionsToCreateTable));
                }

                // Other COM errors propagate unchanged; non-COM exceptions are not caught here.
                throw;
            }


            return featureClass;
        }
        #endregion


        #region Populate Intersection Featureclass
        ///<summary>
        ///Populates an intersection featureclass for this LRS.
        ///This method is most useful shortly after a new intersection featureclass has been created from the CreatePersistedIntersectionFeatureClass() method, 
        /// and the new featureclass's fields have been populated.
        ///</summary>
        ///<param name="targetIntersectionFeatureClass">IntersectionFeatureClass that will contain the intersection records generated</param>
        ///<param name="appendFeatureSuffix">Set to true to append featureClassName string ("_1", "_2" etc) to the rows inserted in the new intersection featureclass</param>
        ///<param name="selectedRouteIds">Generate intersections only for the specified routes in the Network. If null all intersections are generated</param>
        ///<param name="intersectingLayers">List of IntersectingSubLayer to intersect with the network. If null they are read from the intersection class</param>
        ///<param name="trackCancel">trackCancel</param>
        ///<param name="stepProgressor">stepProgressor</param>
        ///<param name="startDate">Generate intersections after given date</param>
        ///<param name="gpMessages">gpMessages</param>
        public void PopulateIntersectionFeatureClass(
            IFeatureClass targetIntersectionFeatureClass, 
            bool appendFeatureSuffix, 
            DateTime? startDate, 
            List<string> selectedRouteIds = null, 
            List<IntersectingSubLayer> intersectingLayers = null,
            ITrackCancel trackCancel = null,
            IStepProgressor stepProgressor = null,
            IGPMessages gpMessages = null)
        {
            // This check comes before the null check on the target, so an intersection class
            // without intersecting feature classes returns even when the target is null.
            if (_intersectionClass.IntersectingFeatureClassNames.IsEmpty())
                return;

            if (targetIntersectionFeatureClass == null)
            {
                Exception e = new ArgumentNullException("targetIntersectionFeatureClass");
                Logger.ErrorException(e.Message, e);
                throw e;
            }

            IFeatureClassLoad featureClassLoad = null;
            try
            {
                if (trackCancel != null && !trackCancel.Continue())
                    throw new OperationCanceledException();

                /* only use load only mode if there is no selection
                 * selection requires ability to QueryLowerLeftCoords on IFeatureBufferExt2, need normal featureclass cursor for this (or QueryByOID?)
                 */
                if (selectedRouteIds.IsEmpty())
                {
                    // featureClassLoad stays null when a route filter is given or the class lacks
                    // IFeatureClassLoad, which makes both resets below no-ops.
                    featureClassLoad = targetIntersectionFeatureClass as IFeatureClassLoad;
                    if (featureClassLoad != null)
                        featureClassLoad.LoadOnlyMode = true;
                }

                var popIntersectionTimer = new Timer("PopulateIntersectionFeatureClassTimer", true);

                // Callers such as UpdateIntersections pass layers they already resolved, so
                // getIntersectingLayers is not run a second time. The timer below is only stopped
                // on success.
                if (intersectingLayers == null)
                    intersectingLayers = getIntersectingLayers(_intersectionClass.IntersectingFeatureClassNames, gpMessages);

                /* Generate Persisted OUTPUT */
                generateIntersections(intersectingLayers,
                                               targetIntersectionFeatureClass, appendFeatureSuffix, startDate,
                                               selectedRouteIds, trackCancel, stepProgressor);
                popIntersectionTimer.Stop(true);

                //Reset the loadOnlyMode property on the target intersectionFeatureClass!!!
                if (featureClassLoad != null)
                    featureClassLoad.LoadOnlyMode = false;
            }
            catch (Exception e)
            {
                // Load-only mode is switched off on failure too, before the exception is logged
                // and rethrown with its original stack.
                if (featureClassLoad != null)
                    featureClassLoad.LoadOnlyMode = false;
                Logger.ErrorException("Error populating intersection featureclass", e);
                throw;
            }
        }
        #endregion

        #region Update Intersections

        ///<summary>
        /// Update the Intersection featureclass to account for Routes that have been added, edited, or deleted. 
        /// This allows intersections to be preserved continually as Routes are edited.
        ///</summary>
        ///<param name="startDate">updates intersections for routes start edited after this date</param>
        ///<param name="selectedRouteIds">Limits updating of intersections to these routes</param>
        ///<param name="trackCancel"></param>
        ///<param name="stepProgressor"></param>
        ///<param name="gpMessages"></param>
        public void UpdateIntersections(DateTime? startDate
            , List<string> selectedRouteIds, ITrackCancel trackCancel,
            IStepProgressor stepProgressor, IGPMessages gpMessages)
        {
            WorkspaceEditing wkspEditing = null;
            // AddOutputsToMap is saved and switched off for the route queries, and the finally
            // block restores it on every exit path, early returns included.
            var geoprocessor = new Geoprocessor();
            var oldAddOutputs = geoprocessor.AddOutputsToMap;
            geoprocessor.AddOutputsToMap = false;
            try
            {
                #region Validation
                // Returning inside the try still runs the finally block; wkspEditing is null at
                // that point, so nothing is saved.
                if (_intersectionClass.IntersectingFeatureClassNames.IsEmpty())
                    return;    
                
                // start the progress bar
                if (stepProgressor != null)
                {
                    stepProgressor.Message = string.Format(
                        Resources.UpdatingIntersectionFeatureClass, _intersectionClass.Name);
                    stepProgressor.Position = 0;
                    stepProgressor.MinRange = 0;
                    stepProgressor.StepValue = 1;
                    // Progress range is 15 steps per intersecting feature class. With 2 of them
                    // MaxRange is 30, and later the position jumps to 26 after comparing and to 28
                    // before committing.
                    stepProgressor.MaxRange = _intersectionClass.IntersectingFeatureClassNames.Count*15;
                }
                if (trackCancel != null)
                    trackCancel.Progressor = null;
                #endregion

                #region Collection of edited routes
                var identifyRoutesTimer = new Timer("IdentifyRoutesToProcess", true);

                // get list of intersecting FCs from existing intersectionfc
                var intersectingLayers = getIntersectingLayers(_intersectionClass.IntersectingFeatureClassNames, gpMessages);

                if (startDate.HasValue)
                {
                    // A start date narrows the work only when at least one intersecting layer has
                    // editor tracking; otherwise it is dropped and the update covers the given
                    // routes or the whole network.
                    if (!intersectingLayers.Any(il => il.IsEditorTrackingEnabled))
                    {
                        //set the startdate to null when there are no tracked featureclasses registered
                        startDate = null;
                    }
                }

                // scan all intersectingFCs for IDs of routes edited since LastUpdated
                if (selectedRouteIds.IsEmpty() && startDate != null)
                    selectedRouteIds = queryModifiedRouteIdsFromStartDate(startDate, intersectingLayers, trackCancel, geoprocessor);

                // Explicit route ids take precedence, and the start date is used to find routes
                // only when none were passed. If the list is still empty here, the expansion is
                // skipped and PopulateIntersectionFeatureClass receives no route filter.
                if (!selectedRouteIds.IsEmpty())
                {
                    //Get routes intersecting selected routes from all intersection layers.
                    var routesIntersectingTimer = new Timer("getRoutesIntersectingSelectedRoutes", true);
                    // Widens the selection with every route that meets a selected route through
                    // the intersecting layers, so intersections on crossing routes are regenerated
                    // too. For example, selected {A} with B crossing A yields {A, B} after the
                    // union.
                    var routesIntersectingSelection = getRoutesIntersectingSelectedRoutes
                        (intersectingLayers, selectedRouteIds, startDate, trackCancel, geoprocessor);

                    //This should be added to selectedRouteIds.
                    routesIntersectingSelection.UnionWith(selectedRouteIds);
                    selectedRouteIds = routesIntersectingSelection.ToList();

                    routesIntersectingTimer.Stop(true);
                    Logger.Info("All Selected routes:" + selectedRouteIds.AsCommaSeparatedString(true, true));
                }

                identifyRoutesTimer.Stop(true);
                #endregion

                // Create a new featureclass for our intersection results, just like when we're generating new intersections, but then we'll use that featureclass to update our existing one.
                #region New Featureclass for our results
                var createTimer = new Timer("createPersistedIntersectionFeatureClass", true);

                // The GUID in N format is 32 hex digits without hyphens, which gives each run a
                // distinct scratch feature class name.
                var name = "Intersect_" + Guid.NewGuid().ToString("N");
                IFeatureClass scratchClass = CreatePersistedIntersectionFeatureClass(ScratchWorkspace as IFeatureWorkspace, name);
                createTimer.Stop(true);

                // Unlike the initial population, appendFeatureSuffix is false here. The already
                // resolved layers and the route filter are reused, and with a non-empty filter the
                // scratch class is not put in load-only mode.
                PopulateIntersectionFeatureClass(scratchClass, false, startDate, selectedRouteIds, intersectingLayers, trackCancel, stepProgressor, gpMessages);
                #endregion

                // Ready to update the results in the work database

                // start an edit session
                wkspEditing = new WorkspaceEditing(_lrs.FeatureWorkspace as IWorkspaceEdit2);
                // The edit session starts only after the scratch class is filled, so failures
                // while collecting routes or populating the scratch class leave no edit session to
                // discard.
                wkspEditing.StartEditing(true);
                wkspEditing.StartEditOperation();

                // We're going to compare our new set of intersections (stored in the scratch featureclass) to the ones in the existing featureclass.

                #region Compare intersection featuresets to determine how to update

                var compareTimer = new Timer("updateIntersectionsTimer", true);

                Dictionary<string,List<TemporalRange>> routeTemporalRanges;

                // The persisted class is read through the lazy IntersectionFeatureClass property.
                // The method hands back a dictionary of TemporalRange lists keyed by string, which
                // updateEvents consumes next.
                compareIntersections(IntersectionFeatureClass, scratchClass, selectedRouteIds, startDate
                                    , trackCancel, stepProgressor, out routeTemporalRanges);

                compareTimer.Stop(true);
                #endregion


                #region Reset Progress
                // Each stage boundary checks for cancel before resetting the tracker; a cancel
                // here jumps to the catch block, which discards the edit session.
                if (trackCancel != null)
                {
                    if (!trackCancel.Continue())
                        throw new OperationCanceledException();
                    trackCancel.Reset();
                }
                if (stepProgressor != null)
                {
                    stepProgressor.Position = _intersectionClass.IntersectingFeatureClassNames.Count*13;
                }
                #endregion


                //Update the the workspace's persisted intersectionpointfeatures based on the new info.
                #region Update Persisted Measures
                var updateEventsTimer = new Timer("updateEventsTimer", true);
                // Runs inside the edit operation opened above, so its edits are saved or discarded
                // together with it.
                updateEvents(routeTemporalRanges, trackCancel, stepProgressor);
                updateEventsTimer.Stop(true);
                #endregion

                //Save any remaining edits.
                #region Save Edits
                if (trackCancel != null)
                {
                    if (!trackCancel.Continue())
                        throw new OperationCanceledException();
                    trackCancel.Reset();
                }
                if (stepProgressor != null)
                {
                    stepProgressor.Position = _intersectionClass.IntersectingFeatureClassNames.Count * 14;
                    stepProgressor.Message = Resources.CommittingEdits;
                }
                #endregion
                // Saving happens in the finally block on this return, because wkspEditing is still
                // non-null on the success path.
                return;
            }
            catch (Exception e)
            {
                // Discards the edit session and clears the reference, so the finally block does
                // not stop and save it as well.
                if (wkspEditing != null)
                {
                    wkspEditing.StopEditing(false);
                    wkspEditing = null;
                }

                Logger.ErrorException(e.Message, e);
                // A cancel is logged but swallowed, so the caller sees a normal return with any
                // edit session discarded. Other exceptions put an error message on the progressor
                // and are rethrown.
                if (!(e is OperationCanceledException))
                {
                    if(stepProgressor != null)
                        stepProgressor.Message = string.Format(Resources.ErrorOccuredValue, e.Message);
                    throw;
                }

                return;
            }
            finally
            {
                // Always restores the geoprocessor setting, and commits the edit operation and
                // session only when the catch block has not cleared wkspEditing.
                geoprocessor.AddOutputsToMap = oldAddOutputs;

                if (wkspEditing != null)
                {
                    var stopEditTimer = new Timer("stopEditingTimer", true);
                    wkspEditing.StopEditOperation();
                    wkspEditing.StopEditing(true);

                    stopEditTimer.Stop(true);
                }
            }
        }
        #endregion
    }
}
