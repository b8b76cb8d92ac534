/*
 * Relocates route events from one linear referencing network onto another as a geoprocessing tool.
 * It declares six parameters, fills in and checks them while the user edits, then parses them
 * before running the translation. The run clones the source event class to the output path and
 * adds src_ columns for the original route ID and measures, plus a Loc_Error column. Each output
 * feature that has a shape is intersected with target network routes, and new measures are read
 * from the route at the event's vertices. The row is then rewritten in place, or in ALL mode extra
 * copies are inserted. Cursors, the insert buffer and field indexes are instance state, so
 * ParseParameters must run before TranslateEventsToAnotherLRM, and one instance should process one
 * run at a time.
 */
namespace ESRI.Solutions.Transportation.DataValidation.UI.Controllers
{
    using NLog;
    using System;
    using System.Collections.Generic;
    using ESRI.ArcGIS.Carto;
    using ESRI.ArcGIS.DataManagementTools;
    using ESRI.ArcGIS.esriSystem;
    using ESRI.ArcGIS.Geodatabase;
    using ESRI.ArcGIS.Geometry;
    using ESRI.ArcGIS.Geoprocessing;
    using ESRI.Solutions.AdvancedLRS.Core;
    using ESRI.Solutions.AdvancedLRS.Core.DAL;
    using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
    using ESRI.Solutions.AdvancedLRS.Core.Utils;
    using ESRI.Solutions.Transportation.DataValidation.Core;
    using ESRI.Solutions.Transportation.DataValidation.UI.Geoprocessing;

    /// <summary>
    /// Extend ArcGIS geoprocessing service tools for use within ArcGIS Data Reviewer for Roads and Highways
    /// </summary>
    public class LrmTranslatorController
    {
        #region Fields
        /// <summary>
        /// Static NLog logger shared by all instances; the public methods wrap their bodies in
        /// try/catch blocks that report failures here at Info level before returning a failure
        /// value or carrying on.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// One GPUtilities object shared by all instances, used to unpack parameter values and to
        /// decode layers, feature classes and output feature class names.
        /// </summary>
        private static readonly GPUtilities GpUtil = new GPUtilitiesClass();

        /// <summary>
        /// Locating result texts loaded from resources. They are written into the Loc_Error column
        /// and compared with Equals to choose warnings and multi-match variants, so each resource
        /// must hold a distinct text or the results can no longer be told apart.
        /// </summary>
        private readonly string LOCATING_OK_STRING = Properties.Resources.Locating_NoError;
        private readonly string LOCATING_NO_MATCH_STRING = Properties.Resources.Locating_NoMatch;
        private readonly string LOCATING_MULTI_MATCH_STRING = Properties.Resources.Locating_MultiMatch;
        private readonly string LOCATING_PARTIAL_MATCH_STRING = Properties.Resources.Locating_PartialMatch;
        private readonly string LOCATING_PARTIAL_MATCH1_STRING = Properties.Resources.Locating_PartialMatchFromMeasure;
        private readonly string LOCATING_PARTIAL_MATCH2_STRING = Properties.Resources.Locating_PartialMatchToMeasure;
        private readonly string LOCATING_PARTIAL_MULTI_MATCH_STRING = Properties.Resources.Locating_PartialMultiMatch;
        private readonly string LOCATING_PARTIAL_MULTI_MATCH1_STRING = Properties.Resources.Locating_PartialMultiMatchFromMeasure;
        private readonly string LOCATING_PARTIAL_MULTI_MATCH2_STRING = Properties.Resources.Locating_PartialMultiMatchToMeasure;

        /// <summary>
        /// Largest length difference between an event polyline and its overlap with a route that
        /// still counts as a full match. For example, 100.0 against 99.99 differs by 0.01, which is
        /// above the limit, so the result is partial.
        /// </summary>
        private const double TOLERANCE = 0.00001;
        /// <summary>
        /// Positions in the parameter array. They must match the order in which CreateParameterInfo
        /// adds the parameters, because UpdateMessages, UpdateParameters and ParseParameters all
        /// read parameters by these indexes.
        /// </summary>
        private const int SOURCE_EVENT_LAYER_INDEX = 0;
        private const int EVENT_TABLE_PROPERTIES = 1;
        private const int TARGET_NETWORK_PARAM_INDEX = 2;
        private const int ROUTE_ID2_FIELD_NAME_INDEX = 3;
        private const int MULTI_MATCH_MODE_INDEX = 4;
        private const int TARGET_EVENT_LAYER_INDEX = 5;

        /// <summary>
        /// Name of the locating result column. AddSourceFields adds it only when the source lacks
        /// it, and may hand back a name adjusted for the output workspace.
        /// </summary>
        private const string LOC_ERROR_FIELD_NAME = "Loc_Error";

        /// <summary>
        /// Column indexes in the output event class for route ID, measures and Loc_Error. The
        /// exception is _indexRouteID2, which indexes the route ID column of the target network
        /// class. SetupFieldIndexes fills them, and every feature update reads them.
        /// </summary>
        private int _indexRouteID;
        private int _indexRouteID2;
        private int _indexFromMeasure;
        private int _indexToMeasure;
        private int _indexLocError;
        /// <summary>
        /// Indexes of the src_ copy columns. A value of -1 means the column is absent, and
        /// UpdateFeatureInDB then skips that copy.
        /// </summary>
        private int _indexSrcRouteID = -1;
        private int _indexSrcFromMeasure = -1;
        private int _indexSrcToMeasure = -1;

        /// <summary>
        /// Workspace-validated src_ column names produced by AddSourceFields and looked up by
        /// SetupFieldIndexes, so AddSourceFields has to run first. _srcToMeasure stays empty for
        /// point events.
        /// </summary>
        private string _srcRouteID = string.Empty;
        private string _srcFromMeasure = string.Empty;
        private string _srcToMeasure = string.Empty;

        /// <summary>
        /// Run state shared by TranslateEventsToAnotherLRM and UpdateFeatureInDB: the update cursor
        /// over output rows, and in ALL mode an insert cursor with one reusable buffer.
        /// _firstInsertedOid records the OID of the first inserted row so the update loop can skip
        /// rows it added itself. It is set once and kept for the life of the instance.
        /// </summary>
        private IFeatureCursor _updateCursor;
        private IFeatureCursor _insertCursor;
        private IFeatureBuffer _featureBuffer;
        private int? _firstInsertedOid;
        #endregion

        /// <summary>
        /// Create input parameters for
        /// </summary>
        /// <returns>Array of IGPParameter3.</returns>
        public IArray CreateParameterInfo()
        {
            // Builds the six parameters in the order the index constants expect: source event
            // layer, its route event properties, target network, target route ID field, route
            // matching mode and output event class. On any failure the error is logged and null is
            // returned instead of a partial array.
            try
            {
                IArray parameters = new ArrayClass();

                IGPParameter parameter = DataValidationGpUtilities.CreateSourceEventLayerGpParameter(esriGPParameterType.esriGPParameterTypeRequired);
                parameters.Add(parameter);
                // The event properties parameter is bound to in_source_event_layer by name, and
                // UpdateParameters later fills its route and measure field names from that layer's
                // fields.
                parameter = DataValidationGpUtilities.CreateEventTablePropertiesParameter(esriGPParameterType.esriGPParameterTypeRequired, "in_source_event_layer");
                parameters.Add(parameter);
                parameter = DataValidationGpUtilities.CreateTargetLRMNetworkLayerGpParameter(esriGPParameterType.esriGPParameterTypeRequired);
                parameters.Add(parameter);
                parameter = DataValidationGpUtilities.CreateFieldGpParameter("in_route_id_field", Properties.Resources.TargetRouteIDField, esriGPParameterType.esriGPParameterTypeRequired);
                parameters.Add(parameter);
                parameter = DataValidationGpUtilities.CreateRouteMatchingGpParameter(esriGPParameterType.esriGPParameterTypeRequired);
                parameters.Add(parameter);
                parameter = DataValidationGpUtilities.CreateTargetEventLayerGpParameter(esriGPParameterType.esriGPParameterTypeRequired);
                parameters.Add(parameter);

                return parameters;
            }
            catch (Exception ex)
            {
                Logger.InfoException("CreateParameterInfo() failed: " + ex.Message, ex);
            }

            return null;
        }

        /// <summary>
        /// Provide dynamic parameters validation
        /// </summary>
        /// <param name="parameters">Parameters to be validated</param>
        /// <param name="envMgr">Geoprocessing environment settings</param>
        /// <param name="messages">Error and warning messages</param>
        public void UpdateMessages(IArray parameters, IGPEnvironmentManager envMgr, IGPMessages messages)
        {
            // Only checks that the source events and target network share a spatial reference. It
            // returns quietly while either parameter is empty or does not decode to a feature
            // class, so no message appears until both are set.
            try
            {
                IGPParameter pGpParam = parameters.Element[SOURCE_EVENT_LAYER_INDEX] as IGPParameter;
                IGPValue pGpValue = GpUtil.UnpackGPValue(pGpParam);
                if (pGpValue.IsEmpty() == true)
                {
                    // Nothing to do
                    return;
                }

                IFeatureClass pSourceEventFeatureClass;
                IQueryFilter pSourceEventQueryFilter;
                GpUtil.DecodeFeatureLayer(pGpValue, out pSourceEventFeatureClass, out pSourceEventQueryFilter);
                if (pSourceEventFeatureClass == null)
                {
                    // Nothing to do
                    return;
                }

                pGpParam = parameters.Element[TARGET_NETWORK_PARAM_INDEX] as IGPParameter;
                pGpValue = GpUtil.UnpackGPValue(pGpParam);
                if (pGpValue.IsEmpty() == true)
                {
                    // Nothing to do
                    return;
                }

                IFeatureClass pTargetNetworkFeatureClass;
                GpUtil.DecodeFeatureLayer(pGpValue, out pTargetNetworkFeatureClass, out pSourceEventQueryFilter);
                if (pTargetNetworkFeatureClass == null)
                {
                    // Nothing to do
                    return;
                }

                // Factory codes are compared, with a missing spatial reference treated as 0. A
                // source without a spatial reference against a target with a nonzero code is
                // flagged; two references that both report 0 pass.
                ISpatialReference pSourceSpatialReference = pSourceEventFeatureClass.GetSpatialReference();
                ISpatialReference pTargetSpatialReference = pTargetNetworkFeatureClass.GetSpatialReference();
                var wkid1 = pSourceSpatialReference == null ? 0 : pSourceSpatialReference.FactoryCode;
                var wkid2 = pTargetSpatialReference == null ? 0 : pTargetSpatialReference.FactoryCode;

                if (wkid1 != wkid2)
                {
                    // ReplaceError attaches the message to the target network parameter, so it is
                    // shown against that input rather than the source layer.
                    messages.ReplaceError(TARGET_NETWORK_PARAM_INDEX, 0, Properties.Resources.DifferentSpatialReferences);
                }
            }
            catch (Exception ex)
            {
                Logger.InfoException("UpdateMessages() failed: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Update parameters
        /// </summary>
        /// <param name="parameters">Input parameters</param>
        public void UpdateParameters(IArray parameters)
        {
            // Prefills dependent parameters when a layer input is set: the event properties from
            // the source layer's fields, and the target route ID field choices from the network's
            // string fields. Each block runs only while HasBeenValidated is false for its layer
            // parameter, so the guesses are not reapplied once that parameter has been validated.
            try
            {
                IQueryFilter pSourceEventQueryFilter;

                IGPParameter pGpParam = parameters.Element[SOURCE_EVENT_LAYER_INDEX] as IGPParameter;
                IGPValue pGpValue = GpUtil.UnpackGPValue(pGpParam);
                if (pGpValue.IsEmpty() == false)
                {
                    IFeatureClass pSourceEventFeatureClass;
                    GpUtil.DecodeFeatureLayer(pGpValue, out pSourceEventFeatureClass, out pSourceEventQueryFilter);
                    if (pSourceEventFeatureClass != null && pGpParam.HasBeenValidated == false)
                    {
                        pGpParam = parameters.Element[EVENT_TABLE_PROPERTIES] as IGPParameter;
                        pGpValue = GpUtil.UnpackGPValue(pGpParam);
                        var pEventProperties = pGpValue as IGPRouteMeasureEventProperties;

                        // Set event type based on event source geometry
                        if (pSourceEventFeatureClass.ShapeType == esriGeometryType.esriGeometryPoint)
                        {
                            pEventProperties.Type = "POINT";
                        }
                        else
                        {
                            pEventProperties.Type = "LINE";
                        }

                        // Iterate over source feature class and find needed fields

                        /* Set ROUTE_Id_FIELD_NAME */
                        // Set FROM_MEASURE_FIELD_NAME
                        // Set TO_MEASURE_FIELD_NAME

                        //This is to avoid unecessary looping. Fill all three in the loop.
                        bool bfromFound = false;
                        // Field guesses use uppercase substring tests and keep the first hit for
                        // each role. A string field whose name contains both ROUTE and ID becomes
                        // the route ID, and a double containing FROM becomes the from measure. For
                        // non-point sources, a double containing TO becomes the to measure. For
                        // example, ROUTE_ID (text), FROM_M and TO_M (double) fill all three roles.
                        bool bRouteIDFound = false;
                        bool btoFound = false;
                        for (int i = 0; i < pSourceEventFeatureClass.Fields.FieldCount; i++)
                        {
                            IField pField = pSourceEventFeatureClass.Fields.Field[i];
                            string sFieldName = pField.Name.ToUpper();

                            if (pField.Type == esriFieldType.esriFieldTypeString)
                            {
                                if (!bRouteIDFound)
                                {
                                    if (sFieldName.Contains("ROUTE") && sFieldName.Contains("ID"))
                                    {
                                        pEventProperties.RouteIDFieldName = pField.Name;
                                        bRouteIDFound = true;
                                        // The continue after a hit stops one field from filling
                                        // two roles. A double named FROM_TO_M therefore fills only
                                        // the from measure, and a later field has to supply the to
                                        // measure.
                                        continue;
                                    }
                                }
                            }
                            else if (pField.Type == esriFieldType.esriFieldTypeDouble)
                            {
                                if (!bfromFound)
                                {
                                    if (sFieldName.Contains("FROM"))
                                    {
                                        pEventProperties.FromMeasureFieldName = pField.Name;
                                        bfromFound = true;
                                        continue;
                                    }
                                }
                                if (!btoFound)
                                {
                                    // Any double whose uppercase name contains TO qualifies, such
                                    // as TO_MEAS. The geometry test keeps point sources, which
                                    // carry a single measure, from getting a to-measure field.
                                    if (sFieldName.Contains("TO") && (pSourceEventFeatureClass.ShapeType != esriGeometryType.esriGeometryPoint))

                                    {
                                        pEventProperties.ToMeasureFieldName = pField.Name;
                                        btoFound = true;
                                        continue;
                                    }
                                }

                            }
                        }
                    }
                }

                // When the target network is set, the route ID field parameter becomes a
                // coded-value list of the network's string fields. Its previous text is read
                // before the domain and value are emptied, so it can be restored afterwards.
                pGpParam = parameters.Element[TARGET_NETWORK_PARAM_INDEX] as IGPParameter;
                pGpValue = GpUtil.UnpackGPValue(pGpParam);
                if (pGpValue.IsEmpty() == false)
                {
                    IFeatureClass pTargetNetworkFeatureClass;
                    GpUtil.DecodeFeatureLayer(pGpValue, out pTargetNetworkFeatureClass, out pSourceEventQueryFilter);
                    if (pTargetNetworkFeatureClass != null && pGpParam.HasBeenValidated == false)
                    {
                        pGpParam = parameters.Element[ROUTE_ID2_FIELD_NAME_INDEX] as IGPParameter;
                        var sWorkingValue = pGpParam.Value.GetAsText();
                        var bWorkingValueFound = false;
                        var domain = pGpParam.Domain as IGPCodedValueDomain;
                        domain.Empty(); //Clean up any pre-entered values.
                        pGpParam.Value.Empty(); //Remove the previous value for route id since we have a new network selected.
                        for (int i = 0; i < pTargetNetworkFeatureClass.Fields.FieldCount; i++)
                        {
                            IField pField = pTargetNetworkFeatureClass.Fields.Field[i];
                            var fieldName = pField.Name.ToUpper();

                            // Only string fields are offered, each added with the field name as
                            // both code and name. A field whose uppercase name contains ROUTE and
                            // ID becomes the default, and because the loop never breaks, the last
                            // such field wins.
                            if (pField.Type == esriFieldType.esriFieldTypeString)
                            {
                                domain.AddStringCode(pField.Name, pField.Name);

                                //Some standard field names just to assit. This wont always be right. But the dev can always change this
                                //to any of the entries in the list that will be populated anyway.
                                if (fieldName.Contains("ROUTE") && fieldName.Contains("ID"))
                                {
                                    //Set the route id of target network by default
                                    pGpParam.Value.SetAsText(pField.Name);
                                }

                                //If our 'last' workingvalue is found. This will be overridden by the above if it is named Route and Id. Else 
                                //it lets the user continue working on their project.
                                if (fieldName.IsEqual(sWorkingValue, StringComparison.OrdinalIgnoreCase))
                                    bWorkingValueFound = true;
                            }
                        }
                        // The earlier choice is restored after the loop. When it still names a
                        // string field of the network (compared case-insensitively), it replaces
                        // the ROUTE/ID default. Example: previous value Route_Key on a network
                        // with Route_Key and ROUTE_ID keeps Route_Key. Otherwise the default
                        // stands, or the value stays empty if nothing matched.
                        if (bWorkingValueFound)
                        {
                            pGpParam.Value.SetAsText(sWorkingValue);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures only reach the log; the parameters keep whatever state was set before
                // the exception.
                Logger.InfoException("UpdateParameters() failed: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Validate parameters on server side
        /// </summary>
        /// <param name="parameters">Input parameters</param>
        /// <param name="gpMessages">Error and warning messages</param>
        /// <param name="sourceEventLayer">Source event layer</param>
        /// <param name="targetNetworkLayer">Target network layer</param>
        /// <param name="outputPath">Output feature class path</param>
        /// <param name="outputWorkspace">Output workspace</param>
        /// <param name="outputFeatureDataset"></param>
        /// <param name="outputWorkspacePath">Output workspace path</param>
        /// <param name="outputFeatureClassName">Output feature class name</param>
        /// <param name="routeIdField">Route ID field name in source event</param>
        /// <param name="routeId2Field">Route ID field name in target network</param>
        /// <param name="fromMeasureField">From measure field in source event</param>
        /// <param name="toMeasureField">To measure field in source event</param>
        /// <param name="multiMatchMode">Multi-match mode</param>
        /// <param name="eventRouteIdFieldLength">Route id field length in target event</param>
        /// <param name="networkRouteIdFieldLength">Route id field length in target network</param>
        /// <returns>True if validation passed successfully, otherwise false.</returns>
        public bool ParseParameters(IArray parameters, IGPMessages gpMessages,
                                    out IFeatureLayer sourceEventLayer, out IFeatureLayer targetNetworkLayer, out string outputPath,
                                    out IWorkspace outputWorkspace, out IFeatureDataset outputFeatureDataset, out string outputWorkspacePath,
                                    out string outputFeatureClassName, out string routeIdField, out string routeId2Field, out string fromMeasureField,
                                    out string toMeasureField, out string multiMatchMode, out int eventRouteIdFieldLength, out int networkRouteIdFieldLength)
        {
            // Every out value is cleared first, so callers get defined results on each early
            // return. The two field lengths stay 0 whenever the route ID field cannot be found.
            sourceEventLayer = null;
            targetNetworkLayer = null;
            outputPath = null;
            outputWorkspace = null;
            outputFeatureDataset = null;
            outputWorkspacePath = null;
            outputFeatureClassName = null;
            routeIdField = null;
            routeId2Field = null;
            fromMeasureField = null;
            toMeasureField = null;
            multiMatchMode = null;
            eventRouteIdFieldLength = 0;
            networkRouteIdFieldLength = 0;

            try
            {
                IGPParameter pGpParam = parameters.Element[SOURCE_EVENT_LAYER_INDEX] as IGPParameter;
                IGPValue pGpValue = GpUtil.UnpackGPValue(pGpParam);

                // rebuild data element from the source layer name
                IQueryFilter pQueryFilter;
                IFeatureClass sourceEventClass;

                // The decoded feature class is kept even when a layer is decoded as well, because
                // it is used below for the XY tolerance comparison and the route ID field length
                // lookup.
                GpUtil.DecodeFeatureLayer(pGpValue, out sourceEventClass, out pQueryFilter);

                // file gdb/shape file/coverage
                if (pGpValue.DataType is GPLayerType)
                {
                    sourceEventLayer = (IFeatureLayer)GpUtil.DecodeLayer(pGpValue);
                }

                // sde workspace
                if (sourceEventLayer == null)
                {
                    // Fallback when the value is not a layer or did not decode to one: the decoded
                    // class is wrapped in a fresh layer named after its alias. Later code can then
                    // treat both kinds of input as an IFeatureLayer.
                    sourceEventLayer = new FeatureLayerClass();
                    sourceEventLayer.FeatureClass = sourceEventClass;
                    sourceEventLayer.Name = sourceEventClass.AliasName;
                }

                if (sourceEventLayer.FeatureClass == null)
                {
                    // Parameter problems in this method are reported with error code 2. The
                    // message reuses the resource format used for the informational echo, filled
                    // with the Null text.
                    gpMessages.AddError(2,
                        string.Format(Properties.Resources.SourceEventLayerName, ESRI.Solutions.AdvancedLRS.Core.Properties.Resources.Null));
                    return false;
                }

                // Each accepted value is echoed as an informational message, so the tool log lists
                // the resolved inputs in parameter order.
                gpMessages.AddMessage(string.Format(Properties.Resources.SourceEventLayerName, sourceEventLayer.Name));

                pGpParam = parameters.Element[TARGET_NETWORK_PARAM_INDEX] as IGPParameter;
                pGpValue = GpUtil.UnpackGPValue(pGpParam);

                // rebuild data element from the target network source layer name
                IFeatureClass targetNetworkClass;
                GpUtil.DecodeFeatureLayer(pGpValue, out targetNetworkClass, out pQueryFilter);

                // file gdb/shape file/coverage
                if (pGpValue.DataType is GPLayerType)
                {
                    targetNetworkLayer = (IFeatureLayer)GpUtil.DecodeLayer(pGpValue);
                }

                // sde workspace
                if (targetNetworkLayer == null)
                {
                    // Same fallback as for the source layer. A layer decoded directly keeps its
                    // selection and definition query, which UpdateMeasures uses to restrict
                    // candidate routes.
                    targetNetworkLayer = new FeatureLayerClass();
                    targetNetworkLayer.FeatureClass = targetNetworkClass;
                    targetNetworkLayer.Name = targetNetworkClass.AliasName;
                }

                if (targetNetworkLayer.FeatureClass == null)
                {
                    gpMessages.AddError(2,
                        string.Format(Properties.Resources.TargetLRMNetworkName, ESRI.Solutions.AdvancedLRS.Core.Properties.Resources.Null));
                    return false;
                }

                gpMessages.AddMessage(string.Format(Properties.Resources.TargetLRMNetworkName, targetNetworkLayer.Name));

                // Check XY tolerances
                var sourceNetworkXyTol = GetXYTolerance(sourceEventClass);
                var targetNetworkXyTol = GetXYTolerance(targetNetworkClass);
                // Tolerances are compared only when both are known. A difference above 1e-8, for
                // example 0.001 against 0.0001, adds a warning but does not stop the run.
                if (sourceNetworkXyTol.HasValue && targetNetworkXyTol.HasValue && Math.Abs(sourceNetworkXyTol.Value - targetNetworkXyTol.Value) > 0.00000001)
                {
                    gpMessages.AddWarning(Properties.Resources.DifferentXYTolerance);
                }

                pGpParam = parameters.Element[TARGET_EVENT_LAYER_INDEX] as IGPParameter;
                pGpValue = GpUtil.UnpackGPValue(pGpParam);
                outputPath = pGpValue.GetAsText();
                if (outputPath.Length <= 0)
                {
                    gpMessages.AddError(2,
                        string.Format(Properties.Resources.OutputEventLayerFeatureClassValue, ESRI.Solutions.AdvancedLRS.Core.Properties.Resources.Null));
                    return false;
                }

                // The output path is split at its last slash or backslash: Data.gdb/Events gives
                // workspace path Data.gdb and class name Events. A path with no separator, or one
                // ending in a separator, fails with an error.
                int lastIndex = outputPath.LastIndexOfAny(new[] { '\\', '/' });
                if (lastIndex == -1)
                {
                    gpMessages.AddError(2,
                        string.Format(Properties.Resources.OutputEventLayerFeatureClassValue, ESRI.Solutions.AdvancedLRS.Core.Properties.Resources.Null));
                    return false;
                }

                outputWorkspacePath = outputPath.Substring(0, lastIndex);
                outputFeatureClassName = outputPath.Substring(lastIndex + 1, outputPath.Length - lastIndex - 1);
                if (string.IsNullOrEmpty(outputFeatureClassName))
                {
                    gpMessages.AddError(2,
                        string.Format(Properties.Resources.OutputEventLayerFeatureClassValue, ESRI.Solutions.AdvancedLRS.Core.Properties.Resources.Null));
                    return false;
                }

                gpMessages.AddMessage(string.Format(Properties.Resources.OutputFeatureClassName, outputFeatureClassName));

                outputWorkspace = DataValidationUtilities.GetWorkspace(outputWorkspacePath);

                // If the output path names a class inside a feature dataset, the dataset is opened
                // and the workspace and its path are taken from it, so CloneEventTable creates the
                // class inside the dataset. Otherwise the workspace is opened from the split path.
                var outputFeatureClassName1 = GpUtil.CreateFeatureClassName(outputPath) as IFeatureClassName;
                if (outputFeatureClassName1 != null && outputFeatureClassName1.FeatureDatasetName != null)
                {
                    outputFeatureDataset =
                        (IFeatureDataset)((IName)outputFeatureClassName1.FeatureDatasetName).Open();
                    outputWorkspace = outputFeatureDataset.Workspace;
                    outputWorkspacePath = outputWorkspace.PathName;
                }
                else
                {
                    outputWorkspace = DataValidationUtilities.GetWorkspace(outputWorkspacePath);
                }

                if (outputWorkspace == null)
                {
                    gpMessages.AddError(2,
                        string.Format(Properties.Resources.OutputWorkspaceName, ESRI.Solutions.AdvancedLRS.Core.Properties.Resources.Null));
                    return false;
                }

                gpMessages.AddMessage(string.Format(Properties.Resources.OutputWorkspaceName, outputWorkspacePath));

                pGpParam = parameters.Element[EVENT_TABLE_PROPERTIES] as IGPParameter;
                pGpValue = GpUtil.UnpackGPValue(pGpParam);
                var eventProperties = pGpValue as IGPRouteMeasureEventProperties;
                // Route and measure field names come from the event properties parameter. The
                // route ID length read from the source class later sizes the src_ route column,
                // and it decides whether the output route ID column must be widened.
                routeIdField = eventProperties.RouteIDFieldName;
                if (string.IsNullOrEmpty(routeIdField))
                {
                    gpMessages.AddError(2,
                        string.Format(Properties.Resources.RouteIDFieldName, ESRI.Solutions.AdvancedLRS.Core.Properties.Resources.Null));
                    return false;
                }

                gpMessages.AddMessage(string.Format(Properties.Resources.RouteIDFieldName, routeIdField));

                var eventRouteIdFieldIndex = sourceEventClass.FindField(routeIdField);
                if (eventRouteIdFieldIndex > -1)
                {
                    eventRouteIdFieldLength = sourceEventClass.Fields.Field[eventRouteIdFieldIndex].Length;
                }

                fromMeasureField = eventProperties.FromMeasureFieldName;
                if (string.IsNullOrEmpty(fromMeasureField))
                {
                    gpMessages.AddError(2,
                        string.Format(Properties.Resources.FromMeasureFieldName, ESRI.Solutions.AdvancedLRS.Core.Properties.Resources.Null));
                    return false;
                }

                gpMessages.AddMessage(string.Format(Properties.Resources.FromMeasureFieldName, fromMeasureField));

                // Point events carry a single measure, so the to-measure field is required only
                // for other shape types and stays null for points.
                if (sourceEventLayer.FeatureClass.ShapeType != esriGeometryType.esriGeometryPoint)
                {
                    toMeasureField = eventProperties.ToMeasureFieldName;
                    if (string.IsNullOrEmpty(toMeasureField))
                    {
                        gpMessages.AddError(2,
                            string.Format(Properties.Resources.ToMeasureFieldName, ESRI.Solutions.AdvancedLRS.Core.Properties.Resources.Null));
                        return false;
                    }

                    gpMessages.AddMessage(string.Format(Properties.Resources.ToMeasureFieldName, toMeasureField));
                }

                pGpParam = parameters.Element[ROUTE_ID2_FIELD_NAME_INDEX] as IGPParameter;
                pGpValue = GpUtil.UnpackGPValue(pGpParam);
                routeId2Field = pGpValue.GetAsText();
                if (string.IsNullOrEmpty(routeId2Field))
                {
                    gpMessages.AddError(2,
                        string.Format(Properties.Resources.RouteID2FieldName, ESRI.Solutions.AdvancedLRS.Core.Properties.Resources.Null));
                    return false;
                }

                gpMessages.AddMessage(string.Format(Properties.Resources.RouteID2FieldName, routeId2Field));

                // CloneEventTable compares this network route ID length with the event one. A
                // longer network field forces the create-and-append path and widens the output
                // route ID column.
                var networkRouteIdFieldIndex = targetNetworkClass.FindField(routeId2Field);
                if (networkRouteIdFieldIndex > -1)
                {
                    networkRouteIdFieldLength = targetNetworkClass.Fields.Field[networkRouteIdFieldIndex].Length;
                }

                pGpParam = parameters.Element[MULTI_MATCH_MODE_INDEX] as IGPParameter;
                pGpValue = GpUtil.UnpackGPValue(pGpParam);
                // The matching mode text is passed on unchecked. UpdateMeasures acts on ANY,
                // ROUTE_ID and ALL; any other text leaves events with several candidate routes
                // unchanged.
                multiMatchMode = pGpValue.GetAsText();
                gpMessages.AddMessage(string.Format(Properties.Resources.ConcurrentRouteMatchingValue, multiMatchMode));
                gpMessages.AddMessage(" ");

                return true;
            }
            catch (Exception ex)
            {
                // An exception is logged but adds no geoprocessing message, so the caller sees
                // only the false result.
                Logger.InfoException("ParseParameters() failed: " + ex.Message, ex);
            }

            return false;
        }

        /// <summary>
        /// Translate source event to another LRM network
        /// </summary>
        /// <param name="gpMessages">Error and warning messages</param>
        /// <param name="trackCancel">Track cancel</param>
        /// <param name="sourceEventLayer">Source event layer</param>
        /// <param name="targetNetworkLayer">Target network layer</param>
        /// <param name="outputPath">Output feature class path</param>
        /// <param name="outputWorkspace">Output workspace</param>
        /// <param name="outputFeatureDataset"></param>
        /// <param name="outputWorkspacePath">Output workspace path</param>
        /// <param name="outputFeatureClassName">Output feature class name</param>
        /// <param name="routeIdField">Route ID field name in source event</param>
        /// <param name="routeId2Field">Route ID field name in target network</param>
        /// <param name="fromMeasureField">From measure field in source event</param>
        /// <param name="toMeasureField">To measure field in source event</param>
        /// <param name="multiMatchMode">Multi-match mode</param>
        /// <param name="eventRouteIdFieldLength">Route id field length in target event</param>
        /// <param name="networkRouteIdFieldLength">Route id field length in target network</param>
        /// <returns>True if translation was successful, otherwise false.</returns>
        public bool TranslateEventsToAnotherLRM(IGPMessages gpMessages, ITrackCancel trackCancel, IFeatureLayer sourceEventLayer,
                                                IFeatureLayer targetNetworkLayer, string outputPath, IWorkspace outputWorkspace, IFeatureDataset outputFeatureDataset, string outputWorkspacePath,
                                                string outputFeatureClassName, string routeIdField, string routeId2Field, string fromMeasureField, string toMeasureField,
                                                string multiMatchMode, int eventRouteIdFieldLength, int networkRouteIdFieldLength)
        {
            // The steps below must stay in this order. AddSourceFields sets the src_ names that
            // SetupFieldIndexes looks up, and the field indexes must exist before any feature is
            // rewritten. The method returns false when a step fails, and true on success or
            // cancel.
            WorkspaceEditing workspaceEditing = null;
            try
            {
                // Step 1. Clone source event into the target event feature class
                if (!CloneEventTable(sourceEventLayer, outputPath, gpMessages, outputWorkspace, outputFeatureDataset, outputFeatureClassName,
                                     routeIdField, eventRouteIdFieldLength, networkRouteIdFieldLength))
                {
                    return false;
                }

                // Check if event is point
                var isPointGeometry = sourceEventLayer.FeatureClass.ShapeType == esriGeometryType.esriGeometryPoint;

                // Check if loci error field is present
                var locErrTimeFieldsExist = sourceEventLayer.FeatureClass.FindField(LOC_ERROR_FIELD_NAME) > -1;
                // Starts as Loc_Error. AddSourceFields replaces it with the workspace-validated
                // name when it has to add the column, and SetupFieldIndexes then looks up
                // whichever name results.
                var locErrorField = LOC_ERROR_FIELD_NAME;


                // Step 2. Add 'src_' + routeIdField, 'src_' + fromMeasureField, 'src_' + toMeasureField, in the case of a line geometry, Loc_Error fields
                if (!AddSourceFields(outputWorkspacePath, outputPath, routeIdField, fromMeasureField, toMeasureField,
                                     eventRouteIdFieldLength,
                                     isPointGeometry, locErrTimeFieldsExist, ref locErrorField, gpMessages))
                {
                    return false;
                }

                // set up field indexes
                var outClass = ((IFeatureWorkspace)outputWorkspace).OpenFeatureClass(outputFeatureClassName);
                // The output class is opened by name after its schema changed, so the cached
                // indexes include the added src_ and Loc_Error columns. A missing required column
                // ends the run before any edit session is started.
                if (!SetupFieldIndexes(outClass, targetNetworkLayer.FeatureClass, routeIdField, routeId2Field,
                                       fromMeasureField, toMeasureField, locErrorField, gpMessages))
                {
                    return false;
                }

                // All row changes happen inside one edit session and edit operation on the output
                // workspace. Cancel and failure paths end it with StopEditing(false), and the
                // finally block ends it with StopEditing(true).
                workspaceEditing = new WorkspaceEditing((((IDataset)outClass).Workspace as IWorkspaceEdit2));

                workspaceEditing.StartEditing(true);
                workspaceEditing.StartEditOperation();

                using (var releaser = new ComReleaser())
                {
                    // Loop thru NOT null value features in case source event contains 0 records with no features 
                    // and Editor Tracking fields in source event are NOT NULL
                    IQueryFilter qFilter = new QueryFilterClass();
                    qFilter.WhereClause = outClass.ShapeFieldName + " IS NOT NULL";
                    int idCount = outClass.FeatureCount(qFilter);
                    IStepProgressor progressor = trackCancel as IStepProgressor;
                    // The progressor range is set to the number of rows that have a shape, with
                    // step 1; when no row qualifies, the progressor is left as it was.
                    if (progressor != null && idCount > 0)
                    {
                        progressor.MinRange = 0;
                        progressor.MaxRange = idCount;
                        if (progressor.MaxRange > 0)
                        {
                            progressor.StepValue = 1;
                        }
                        progressor.Message = string.Format(Properties.Resources.ExecutingName, LrmTranslator.GPDisplayName);
                        progressor.Position = 0;
                        progressor.Show();
                    }

                    // A recycling update cursor is opened over the same rows, and
                    // UpdateFeatureInDB writes every in-place change through it. The insert cursor
                    // and buffer exist only in ALL mode, because only InsertMultiMatches passes
                    // isNew true. The ComReleaser releases all three when the using block ends.
                    _updateCursor = outClass.Update(qFilter, true);
                    releaser.ManageLifetime(_updateCursor);
                    if (multiMatchMode.Equals("ALL"))
                    {
                        _insertCursor = outClass.Insert(true);
                        releaser.ManageLifetime(_insertCursor);
                        _featureBuffer = outClass.CreateFeatureBuffer();
                        releaser.ManageLifetime(_featureBuffer);
                    }

                    IFeature pEventFeature;
                    while ((pEventFeature = _updateCursor.NextFeature()) != null)
                    {
                        // Rows added by the insert cursor can turn up in this loop, so any OID at
                        // or above the first inserted OID is skipped and a copy made for a
                        // multi-match is not located again. Example: source OIDs 1 to 50 and a
                        // first insert of 51 mean 51 and later are passed over.
                        if (_firstInsertedOid.HasValue && pEventFeature.OID >= _firstInsertedOid.Value)
                        {
                            continue;
                        }

                        // On cancel, the edit operation is stopped and editing ends without
                        // saving, yet the method still returns true.
                        if (trackCancel != null && !trackCancel.Continue())
                        {
                            gpMessages.AddMessage(Properties.Resources.CancelPressed);
                            workspaceEditing.StopEditOperation();
                            workspaceEditing.StopEditing(false);

                            return true;
                        }

                        // A false from UpdateMeasures aborts the whole run and discards the edits.
                        // Events without a match do not cause this: they are marked and the loop
                        // continues. Only write, measure or exception failures return false.
                        if (!UpdateMeasures(pEventFeature, targetNetworkLayer, multiMatchMode, gpMessages))
                        {
                            workspaceEditing.StopEditOperation();
                            workspaceEditing.StopEditing(false);
                            return false;
                        }
                    }

                    if (multiMatchMode.Equals("ALL"))
                    {
                        // Pending inserts are flushed before the cursors are released at the end
                        // of the using block.
                        _insertCursor.Flush();
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.InfoException("TranslateEventsToAnotherLRM() failed: " + ex.Message, ex);
            }
            finally
            {
                // Runs on every exit once editing has started, including success; this is where a
                // completed run stops its edit operation and saves its edits.
                if (workspaceEditing != null)
                {
                    workspaceEditing.StopEditOperation();
                    workspaceEditing.StopEditing(true);
                }
            }

            return false;
        }

        /// <summary>
        /// Update measures, route id for event feature
        /// </summary>
        /// <param name="eventFeature">Feature from source event layer</param>
        /// <param name="targetNetworkLayer">Target network layer</param>
        /// <param name="multiMatchMode">Multi-match mode</param>
        /// <param name="gpMessages">Error and warning messages</param>
        /// <returns>True if measures were set successfully, otherwise false.</returns>
        private bool UpdateMeasures(IFeature eventFeature, IFeatureLayer targetNetworkLayer, string multiMatchMode,
                                    IGPMessages gpMessages)
        {
            // Locates one output event on the target network. The route ID and measures are read
            // as strings first, so warnings can quote them even after the row is overwritten.
            // Candidates are the routes intersecting the event shape, limited to the layer's
            // selection if one exists, otherwise to its definition query. Their count and the
            // matching mode decide which helper writes the result.
            try
            {
                var targetNetworkFeatureClass = targetNetworkLayer.FeatureClass;

                var eventRouteId = eventFeature.get_Value(_indexRouteID).ToNullableString();
                var fromM = eventFeature.get_Value(_indexFromMeasure).ToNullableString();

                string toM = null;
                var isPointEvent = (((IFeatureClass)eventFeature.Class).ShapeType == esriGeometryType.esriGeometryPoint);
                if (!isPointEvent)
                {
                    toM = eventFeature.get_Value(_indexToMeasure).ToNullableString();
                }

                // An event without geometry is marked as no match: a warning is raised, and the
                // row gets a null shape, null measures and route ID, and the no-match text.
                if (eventFeature.Shape == null || eventFeature.Shape.IsEmpty)
                {
                    AddGpWarning(gpMessages, eventFeature.Shape, eventRouteId, LOCATING_NO_MATCH_STRING, fromM, toM);
                    if (!UpdateFeatureInDB(eventFeature, null, DBNull.Value, DBNull.Value, DBNull.Value, LOCATING_NO_MATCH_STRING, gpMessages, false))
                    {
                        return false;
                    }

                    return true;
                }

                ISpatialFilter pSpatFilter = new SpatialFilterClass();
                pSpatFilter.Geometry = eventFeature.Shape;
                pSpatFilter.GeometryField = targetNetworkFeatureClass.ShapeFieldName;
                pSpatFilter.SpatialRel = esriSpatialRelEnum.esriSpatialRelIntersects;

                using (ComReleaser releaser = new ComReleaser())
                {
                    IFeatureCursor pNetworkCursor;
                    var pNetworkFeatureSelection = (IFeatureSelection)targetNetworkLayer;

                    var featureLayerDefinition = (IFeatureLayerDefinition)targetNetworkLayer;

                    // A non-empty selection on the network layer restricts candidates to the
                    // selected routes. The definition expression is applied as a where clause only
                    // when nothing is selected.
                    if (pNetworkFeatureSelection.SelectionSet.Count > 0)
                    {
                        // Search on selection for features
                        ICursor pCursor;
                        pNetworkFeatureSelection.SelectionSet.Search(pSpatFilter, false, out pCursor);

                        pNetworkCursor = pCursor as IFeatureCursor;
                    }
                    else
                    {
                        if (featureLayerDefinition.DefinitionExpression.Length > 0)
                        {
                            pSpatFilter.WhereClause = featureLayerDefinition.DefinitionExpression;
                        }

                        // Search on network feature class for features
                        pNetworkCursor = targetNetworkFeatureClass.Search(pSpatFilter, false);
                    }

                    releaser.ManageLifetime(pNetworkCursor);

                    // The network cursor is non-recycling, so each fetched route stays a separate
                    // object that can be kept in the list. The releaser keeps each one alive until
                    // the using block ends, so later steps can count and index the candidates.
                    List<IFeature> pRouteFeatures = new List<IFeature>();
                    IFeature pPolyFeat;
                    while ((pPolyFeat = pNetworkCursor.NextFeature()) != null)
                    {
                        releaser.ManageLifetime(pPolyFeat);
                        pRouteFeatures.Add(pPolyFeat);
                    }

                    // Line events drop routes they only touch, or only cross at points, so meeting
                    // a route at an end or a crossing is not a match. Point events keep every
                    // intersecting route.
                    if (!isPointEvent)
                    {
                        FilterOutTouches(eventFeature.Shape, ref pRouteFeatures);
                    }

                    // No candidate marks the row as no match. One candidate is a perfect match in
                    // every mode, so the multimatch flag is false. Two or more go to the branch
                    // for the chosen mode.
                    if (pRouteFeatures.Count == 0)
                    {
                        // Nothing found - add warning and continue
                        AddGpWarning(gpMessages, eventFeature.Shape, eventRouteId, LOCATING_NO_MATCH_STRING, fromM, toM);
                        if (!UpdateFeatureInDB(eventFeature, null, DBNull.Value, DBNull.Value, DBNull.Value, LOCATING_NO_MATCH_STRING, gpMessages, false))
                        {
                            return false;
                        }
                    }
                    else if (pRouteFeatures.Count == 1)
                    {
                        // Perfect match
                        if (!isPointEvent)
                        {
                            if (!UpdateLinearEventMeasures(eventFeature, pRouteFeatures[0], gpMessages, false, false))
                            {
                                return false;
                            }
                        }
                        else if (!UpdatePointEventMeasure(eventFeature, pRouteFeatures[0], gpMessages, false, false))
                        {
                            return false;
                        }

                    }
                    else if (multiMatchMode.Equals("ANY"))
                    {
                        // Multiple matches found
                        AddGpWarning(gpMessages, eventFeature.Shape, eventRouteId, LOCATING_MULTI_MATCH_STRING, fromM, toM);

                        if (!isPointEvent)
                        {
                            if (!UpdateLinearEventMeasures(eventFeature, pRouteFeatures[0], gpMessages, false, true))
                            {
                                return false;
                            }
                        }
                        else if (!UpdatePointEventMeasure(eventFeature, pRouteFeatures[0], gpMessages, false, true))
                        {
                            return false;
                        }

                    }
                    else if (multiMatchMode.Equals("ROUTE_ID"))
                    {
                        // ROUTE_ID: candidates are narrowed to routes whose network route ID
                        // equals the event's route ID before one is written.
                        if (!MatchByRouteId(eventFeature, pRouteFeatures, gpMessages, eventRouteId, fromM, toM,
                                                       isPointEvent))
                        {
                            return false;
                        }
                    }
                    else if (multiMatchMode.Equals("ALL"))
                    {
                        // Multiple matches found
                        AddGpWarning(gpMessages, eventFeature.Shape, eventRouteId, LOCATING_MULTI_MATCH_STRING, fromM,
                                  toM);

                        // ALL: the existing row takes the first route, and each further route is
                        // written as an inserted copy of the row.
                        if (!InsertMultiMatches(eventFeature, pRouteFeatures, gpMessages, isPointEvent))
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // Errors are logged and reported with code 2, and the false return stops the run
                // in TranslateEventsToAnotherLRM.
                Logger.InfoException("UpdateMeasures() failed: " + ex.Message, ex); gpMessages.AddError(2, string.Format(Properties.Resources.CannotUpdateMeasuresValue, string.Format(Properties.Resources.UpdateMeasuresError, ex.Message)));
                return false;
            }
        }

        private void FilterOutTouches(IGeometry eventShape, ref List<IFeature> routeFeatures)
        {
            // Removes candidate routes that share no stretch of line with the event. Iterating
            // from the end keeps RemoveAt from shifting candidates not yet visited. Touching
            // routes are removed, and crossing routes stay only if their 1D intersection with the
            // event is a polyline. Overlapping, containing or contained routes stay. A null list
            // or a shape without IRelationalOperator leaves the list unchanged.
            try
            {
                var relationalOperator = eventShape as IRelationalOperator;
                if (routeFeatures == null || relationalOperator == null)
                {
                    return;
                }

                for (int i = routeFeatures.Count - 1; i >= 0; i--)
                {
                    // ShapeCopy gives each pass its own geometry for the relation tests, released
                    // at the end of the pass; the intersection itself is computed against the
                    // route's Shape.
                    var currentGeom = routeFeatures[i].ShapeCopy;
                    if (relationalOperator.Touches(currentGeom))
                    {
                        routeFeatures.RemoveAt(i);
                    }
                    else if (relationalOperator.Crosses(currentGeom))
                    {
                        // Output of the intersect can be point for example.
                        // In this case - EXCEPTION_INVALID_GEOMETRY_TYPE exception occurres 
                        try
                        {
                            // When the intersection throws, the empty catch keeps the route in the
                            // list.
                            var intersect = ((ITopologicalOperator)eventShape).Intersect(routeFeatures[i].Shape,
                                esriGeometryDimension.esriGeometry1Dimension);
                            if (intersect == null || intersect.IsEmpty || !(intersect is IPolyline))
                            {
                                routeFeatures.RemoveAt(i);
                            }
                        }
                        catch (Exception)
                        { }
                    }

                    currentGeom.FinalReleaseComObject();
                }
            }
            catch (Exception ex)
            {
                Logger.InfoException("FilterOutTouches() failed: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Match by route id
        /// </summary>
        /// <param name="eventFeature">Feature from source event layer</param>
        /// <param name="routeFeatures">List of route features</param>
        /// <param name="gpMessages">Error and warning messages</param>
        /// <param name="eventRouteId">The current event route id</param>
        /// <param name="fromM">The current event from measure</param>
        /// <param name="toM">Current event to measure</param>
        /// <param name="isPointEvent">Set to true if event is point</param>
        /// <returns>True if match was successfull, otherwise false.</returns>
        private bool MatchByRouteId(IFeature eventFeature, List<IFeature> routeFeatures,
                                    IGPMessages gpMessages, string eventRouteId, string fromM, string toM, bool isPointEvent)
        {
            try
            {
                // Compares each candidate's network route ID with the event's route ID exactly,
                // case-sensitive and culture-invariant; null or DBNull network IDs never match.
                // Example: candidates A (event partly on it), B, then A (event within it) collect
                // the first A, skip B, and then the second A clears the list and wins.
                var relationalOperator = eventFeature.Shape as IRelationalOperator;
                var matchList = new List<IFeature>();
                foreach (var feature in routeFeatures)
                {
                    var routeId2 = feature.get_Value(_indexRouteID2);
                    if (!routeId2.IsNullOrDBNull() && string.Equals(eventRouteId, routeId2.ToString(), StringComparison.InvariantCulture))
                    {
                        // Within is the containment test. The first same-ID route that contains
                        // the whole line event, or any same-ID route for a point event, replaces
                        // all earlier matches and ends the search.
                        if (isPointEvent || relationalOperator.Within(feature.Shape))
                        {
                            matchList.Clear();
                            matchList.Add(feature);
                            break;
                        }

                        matchList.Add(feature);
                    }
                }

                // With no ID match the row is marked as no match even though routes were found
                // spatially. Otherwise the first collected match is written with multimatch false,
                // so no multi-match text is set.
                if (matchList.Count == 0)
                {
                    // Nothing found - add warning and continue
                    AddGpWarning(gpMessages, eventFeature.Shape, eventRouteId, LOCATING_NO_MATCH_STRING, fromM, toM);
                    if (!UpdateFeatureInDB(eventFeature, null, DBNull.Value, DBNull.Value, DBNull.Value, LOCATING_NO_MATCH_STRING, gpMessages, false))
                    {
                        return false;
                    }
                }
                else if (!isPointEvent)
                {
                    if (!UpdateLinearEventMeasures(eventFeature, matchList[0], gpMessages, false, false))
                    {
                        return false;
                    }
                }
                else if (!UpdatePointEventMeasure(eventFeature, matchList[0], gpMessages, false, false))
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.InfoException("MatchByRouteId() failed: " + ex.Message, ex);
                gpMessages.AddError(2, string.Format(Properties.Resources.MatchByRouteIDError, ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Insert multi matches as separate eventFeatures
        /// </summary>
        /// <param name="eventFeature">Feature from source event layer</param>
        /// <param name="routeFeatures">List of route features</param>
        /// <param name="gpMessages">Error and warning messages</param>
        /// <param name="isPointEvent">Set to true if event is point</param>
        /// <returns>True if insertion was successfull, otherwise false.</returns>
        private bool InsertMultiMatches(IFeature eventFeature, List<IFeature> routeFeatures, IGPMessages gpMessages, bool isPointEvent)
        {
            try
            {
                // The first route updates the existing row in place. Every later route uses
                // _featureBuffer, cast to IFeature, as the row to fill and insert.
                var targetFeature = eventFeature;

                for (var i = 0; i < routeFeatures.Count; i++)
                {
                    if (i > 0)
                    {
                        // Editable values of the event row are copied into the buffer by position,
                        // which works because both come from the output class. By now the first
                        // pass has written the new route ID, measures and src_ copies into
                        // eventFeature but restored its shape. Each copy therefore starts from the
                        // original geometry with the original values in src_, which isNew true
                        // leaves untouched.
                        for (var j = 0; j < _featureBuffer.Fields.FieldCount; j++)
                        {
                            if (_featureBuffer.Fields.Field[j].Editable)
                            {
                                _featureBuffer.Value[j] = eventFeature.Value[j];
                            }
                        }

                        // this newly inserted feature will now be in the edit set, and will be searched by the "while loop" later...
                        targetFeature = (IFeature)_featureBuffer;
                    }

                    if (!isPointEvent)
                    {
                        if (!UpdateLinearEventMeasures(targetFeature, routeFeatures[i], gpMessages, i > 0, true))
                        {
                            return false;
                        }
                    }
                    else if (!UpdatePointEventMeasure(targetFeature, routeFeatures[i], gpMessages, i > 0, true))
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.InfoException("InsertMultiMatches() failed: " + ex.Message, ex);
                gpMessages.AddError(2, string.Format(Properties.Resources.InsertMultiMatchesError, ex.Message));
            }

            return false;
        }

        /// <summary>
        /// Update line event measures
        /// </summary>
        /// <param name="eventFeature">Feature from source event layer</param>
        /// <param name="routeFeature">Feature from target network layer</param>
        /// <param name="gpMessages">Error and warning messages</param>
        /// <param name="multimatch"></param>
        /// <param name="isNew">Is new feature in target event?</param>
        /// <returns>True if linear event measures were updated, otherwise false.</returns>
        private bool UpdateLinearEventMeasures(IFeature eventFeature, IFeature routeFeature, IGPMessages gpMessages, bool isNew, bool multimatch)
        {
            // Derives new measures for a line event on one route. The located part is the whole
            // event when it lies within the route, otherwise their 1D intersection. Each vertex
            // takes its M from the route, with lollipop junction vertices handled separately. The
            // result is full, partial or one-ended partial, optionally as a multi-match variant,
            // and the row is written with the route's ID and the end Ms.
            var routePolyline = routeFeature.ShapeCopy as IPolyline;
            try
            {
                var eventPolyline = eventFeature.Shape as IPolyline;
                var eventRelational = eventPolyline as IRelationalOperator;

                var eventTopo = eventPolyline as ITopologicalOperator;

                IGeometry intersectSegment = null;
                // When the route covers the whole event, the event's own polyline becomes the
                // located part and no intersection is computed.
                if (eventRelational.Within(routePolyline))
                {
                    intersectSegment = eventPolyline;
                }
                else
                {
                    intersectSegment = eventTopo.Intersect(routePolyline, esriGeometryDimension.esriGeometry1Dimension);
                }

                IPolyline intersectedPolyline;
                string locError;
                // Only a non-empty polyline counts as overlap. A point or multipoint result means
                // the event meets this route only at points.
                if (intersectSegment != null && !intersectSegment.IsEmpty && intersectSegment is IPolyline)
                {
                    intersectedPolyline = intersectSegment as IPolyline;
                    // A located part shorter or longer than the event by more than TOLERANCE is
                    // partial. Example: event length 250.0 against overlap 180.0 gives a
                    // difference of 70, so partial.
                    if (Math.Abs(eventPolyline.Length - intersectedPolyline.Length) > TOLERANCE)
                    {
                        locError = LOCATING_PARTIAL_MATCH_STRING;
                    }
                    else
                    {
                        locError = LOCATING_OK_STRING;
                    }
                }
                else
                {
                    // With no line overlap on this route, the row receives the same null write as
                    // an unmatched event, and that write's result becomes this method's result.
                    Logger.Debug("UpdateLinearEventMeasures(): Unable to translate measures for event with ObjectID = " + eventFeature.OID);

                    AddGpWarning(gpMessages, eventFeature.Shape, eventFeature.get_Value(_indexRouteID).ToNullableString(), LOCATING_NO_MATCH_STRING,
                                  eventFeature.get_Value(_indexFromMeasure).ToNullableString(), eventFeature.get_Value(_indexToMeasure).ToNullableString());
                    return UpdateFeatureInDB(eventFeature, null, DBNull.Value, DBNull.Value, DBNull.Value, LOCATING_NO_MATCH_STRING, gpMessages, false);
                }

                // Handle lollipop case
                IPolyline stickSegment;
                IPolyline lollipopSegment;
                bool startsOnStick;
                // IsLollipop splits a lollipop-shaped route into its stick and loop. The junction
                // is the stick's end point, where a vertex could take either the stick-end M or a
                // loop M.
                var isLollipop = LollipopUtils.IsLollipop(routePolyline, out stickSegment, out lollipopSegment,
                                                 out startsOnStick);
                var junctionPoint = isLollipop ? stickSegment.ToPoint : null;

                // Set M values
                var pPointCollection = intersectedPolyline as IPointCollection;
                for (int i = 0; i < pPointCollection.PointCount; i++)
                {
                    IPoint point = pPointCollection.Point[i];
                    double? m;
                    // Junction vertices on a lollipop use the lollipop rule. Other vertices use
                    // GetMValue, where the first vertex takes the first non-NaN candidate and
                    // later vertices the last. Example: where a route passes the same spot at M 2
                    // and M 8, a start vertex there gets 2 and a later vertex gets 8.
                    if (isLollipop && point.TouchesPoint(junctionPoint))
                    {
                        m = GetMValueForLollipopJunctionPoint(stickSegment, lollipopSegment, startsOnStick, junctionPoint,
                                                       pPointCollection, i);
                    }
                    else
                    {
                        m = GetMValue(routePolyline, point, i == 0);
                    }

                    // A vertex with no measure at all ends the method with a message and false,
                    // and that false ends the whole run instead of only marking this event.
                    if (!m.HasValue)
                    {
                        gpMessages.AddMessage(string.Format(Properties.Resources.CannotTranslateMeasures, eventFeature.OID));
                        return false;
                    }

                    point.M = m.Value;

                    // UpdatePoint stores the point with its new M back into the located polyline.
                    pPointCollection.UpdatePoint(i, point);
                }

                // OrientByMs orients the located part by its measures. UpdateFeatureInDB also
                // swaps a reversed pair, so the stored from measure never ends up above the to
                // measure.
                if (intersectedPolyline is IMSegmentation4)
                {
                    (intersectedPolyline as IMSegmentation4).OrientByMs();
                }

                if (locError.Equals(LOCATING_PARTIAL_MATCH_STRING))
                {
                    // For a partial match, each end of the original event is intersected with the
                    // located part. isFromMMatched is true when the event's from point is not on
                    // that part, and isToMMatched likewise for its to point. Both true keeps the
                    // plain partial text, only the from flag gives the from-measure text, only the
                    // to flag gives the to-measure text, and neither keeps plain partial.
                    IPolyline sourceEventPolyline = eventFeature.Shape as IPolyline;
                    eventTopo = intersectedPolyline as ITopologicalOperator;
                    IGeometry intersect = eventTopo.Intersect(sourceEventPolyline.FromPoint, esriGeometryDimension.esriGeometry0Dimension);
                    bool isFromMMatched = intersect == null || intersect.IsEmpty;
                    intersect = eventTopo.Intersect(sourceEventPolyline.ToPoint, esriGeometryDimension.esriGeometry0Dimension);
                    bool isToMMatched = intersect == null || intersect.IsEmpty;

                    if (isFromMMatched && isToMMatched)
                    {
                        locError = LOCATING_PARTIAL_MATCH_STRING;
                    }
                    else if (isFromMMatched)
                    {
                        locError = LOCATING_PARTIAL_MATCH1_STRING;
                    }
                    else if (isToMMatched)
                    {
                        locError = LOCATING_PARTIAL_MATCH2_STRING;
                    }
                }

                // In multi-match modes the result is converted by MakeMultiMatchError; for
                // example, a partial result becomes the partial multi-match text.
                if (multimatch)
                {
                    locError = MakeMultiMatchError(locError);
                }

                // Plain OK and plain multi-match results add no warning here, since UpdateMeasures
                // already raised the multi-match warning. Every other result, partial variants
                // included, warns with the route ID and measures currently on the row.
                if (!locError.Equals(LOCATING_OK_STRING) && !locError.Equals(LOCATING_MULTI_MATCH_STRING))
                {
                    AddGpWarning(gpMessages, eventFeature.Shape, eventFeature.get_Value(_indexRouteID).ToNullableString(), locError,
                                  eventFeature.get_Value(_indexFromMeasure).ToNullableString(),
                                  eventFeature.get_Value(_indexToMeasure).ToNullableString());
                }

                // NaN Ms become DBNull, so the measure columns stay empty instead of holding NaN.
                // The route ID comes from the network feature through _indexRouteID2.
                var fromMeasure = double.IsNaN(intersectedPolyline.FromPoint.M) ? DBNull.Value : (object)intersectedPolyline.FromPoint.M;
                var toMeasure = double.IsNaN(intersectedPolyline.ToPoint.M) ? DBNull.Value : (object)intersectedPolyline.ToPoint.M;
                var routeId = routeFeature.get_Value(_indexRouteID2);
                if (!UpdateFeatureInDB(eventFeature, intersectedPolyline, fromMeasure, toMeasure, routeId, locError, gpMessages, isNew))
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.InfoException("UpdateLinearEventMeasures() failed: " + ex.Message, ex);
                gpMessages.AddError(2, string.Format(Properties.Resources.CannotUpdateMeasuresValue, string.Format(Properties.Resources.UpdateLinearEventMeasuresError, ex.Message)));
            }
            finally
            {
                // The route ShapeCopy belongs to this method and is released on every path,
                // including the early returns.
                routePolyline.FinalReleaseComObject();
            }

            return false;
        }

        /// <summary>
        /// Update point event measure
        /// </summary>
        /// <param name="eventFeature">Feature from source event layer</param>
        /// <param name="routeFeature">Feature from target network layer</param>
        /// <param name="gpMessages">Error and warning messages</param>
        /// <param name="multimatch"></param>
        /// <param name="isNew">Is new feature in target event?</param>
        /// <returns>True if point measures were updated successfully, otherwise false.</returns>
        private bool UpdatePointEventMeasure(IFeature eventFeature, IFeature routeFeature, IGPMessages gpMessages, bool isNew, bool multimatch)
        {
            // Point events take one M from the route at the event point, using the first non-NaN
            // candidate. They are reported as OK, or as multi-match in multi-match modes, and have
            // no partial result. The to measure is passed as null and is not written, because
            // _indexToMeasure is -1 for point classes.
            var routePolyline = routeFeature.ShapeCopy as IPolyline;
            try
            {
                // Set M value
                var eventPoint = eventFeature.Shape as IPoint;
                var m = GetMValue(routePolyline, eventPoint, true);
                if (!m.HasValue)
                {
                    gpMessages.AddMessage(string.Format(Properties.Resources.CannotTranslateMeasures, eventFeature.OID));
                    return false;
                }

                // The point now carries the new M and is passed to UpdateFeatureInDB as the row's
                // new shape.
                eventPoint.M = m.Value;

                // If every candidate from GetMValue was NaN, the M is NaN and the measure is
                // written as DBNull.
                var measure = double.IsNaN(eventPoint.M) ? DBNull.Value : (object)eventPoint.M;
                var routeId = routeFeature.get_Value(_indexRouteID2);
                var locError = LOCATING_OK_STRING;

                if (multimatch)
                {
                    locError = MakeMultiMatchError(locError);
                }

                if (!UpdateFeatureInDB(eventFeature, eventPoint, measure, null, routeId, locError, gpMessages, isNew))
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.InfoException("UpdatePointEventMeasure() failed: " + ex.Message, ex);
                gpMessages.AddError(2, string.Format(Properties.Resources.CannotUpdateMeasuresValue, string.Format(Properties.Resources.UpdatePointEventMeasuresError, ex.Message)));
            }
            finally
            {
                routePolyline.FinalReleaseComObject();
            }

            return false;
        }

        /// <summary>
        /// Update feature in the target event feature class
        /// </summary>
        /// <param name="eventFeature">Feature from source event layer</param>
        /// <param name="shape">New shape</param>
        /// <param name="fromMeasure">The from measure to set</param>
        /// <param name="toMeasure">The To measure to Set</param>
        /// <param name="routeId">The Route ID to set</param>
        /// <param name="locError">The locating error to set</param>
        /// <param name="gpMessages">Error and warning messages</param>
        /// <param name="isNew">Is new feature in target event?</param>
        /// <returns>True if successfull, otherwise false.</returns>
        private bool UpdateFeatureInDB(IFeature eventFeature, IGeometry shape, object fromMeasure, object toMeasure, object routeId, string locError, IGPMessages gpMessages, bool isNew)
        {
            // Writes one located result into either the update-cursor row or the insert buffer. A
            // reversed pair is swapped first: from 12 and to 5 become from 5 and to 12. If either
            // side is null or DBNull, no swap happens.
            try
            {
                if (!fromMeasure.IsNullOrDBNull() && !toMeasure.IsNullOrDBNull() && fromMeasure.ToDouble() > toMeasure.ToDouble())
                {
                    // Swap measures
                    object tmp = toMeasure.ToDouble();
                    toMeasure = fromMeasure;
                    fromMeasure = tmp;
                }

                // Here, because an update, not a new or multi occurrence
                if (!isNew)
                {
                    // Source values are copied into the src_ columns before the lines below
                    // overwrite the route ID and measure columns; reversing this order would store
                    // the new values as the source. A column index of -1 skips its copy.
                    if (_indexSrcRouteID > -1)
                    {
                        eventFeature.set_Value(_indexSrcRouteID, eventFeature.get_Value(_indexRouteID));
                    }

                    if (_indexSrcFromMeasure > -1)
                    {
                        eventFeature.set_Value(_indexSrcFromMeasure, eventFeature.get_Value(_indexFromMeasure));
                    }

                    if (_indexSrcToMeasure > -1)
                    {
                        eventFeature.set_Value(_indexSrcToMeasure, eventFeature.get_Value(_indexToMeasure));
                    }
                }

                // Write new values
                eventFeature.set_Value(_indexFromMeasure, fromMeasure);
                // _indexToMeasure is -1 for point classes, so point rows receive only a from
                // measure.
                if (_indexToMeasure > -1)
                {
                    eventFeature.set_Value(_indexToMeasure, toMeasure);
                }

                // The shape is swapped in only for the write and restored afterwards, so callers
                // keep seeing the original event geometry; InsertMultiMatches relies on this when
                // it copies the row for later routes. A null shape is what unmatched events
                // receive.
                var iOldShape = eventFeature.Shape;
                eventFeature.Shape = shape;

                eventFeature.set_Value(_indexRouteID, routeId);
                eventFeature.set_Value(_indexLocError, locError);

                // Update target event fc
                if (!isNew)
                {
                    // In-place results go through the recycling update cursor. Inserts send
                    // _featureBuffer, which on this path is the same object as eventFeature, and
                    // record the first new OID for the skip rule in TranslateEventsToAnotherLRM.
                    _updateCursor.UpdateFeature(eventFeature);
                }
                else
                {
                    var vOID = _insertCursor.InsertFeature(_featureBuffer);
                    if (!_firstInsertedOid.HasValue)
                    {
                        _firstInsertedOid = vOID.ToInt();
                    }
                }

                eventFeature.Shape = iOldShape;
                return true;
            }
            catch (Exception ex)
            {
                Logger.InfoException("UpdateFeatureInDB() failed: " + ex.Message, ex);
                // The false result propagates up through the locating methods and ends the run.
                gpMessages.AddError(2, string.Format(Properties.Resources.UpdateDatabaseMeasuresError, ex.Message));
            }

            return false;
        }

        private IFieldEdit CloneField(IField field)
        {
            // Copies a field definition onto a new field with the same name, alias, type, length,
            // precision, scale, default and domain. The copy is always nullable, so the new class
            // admits the DBNull route IDs and measures written later for unmatched events.
            IField pField = new FieldClass();

            var fieldEdit = (IFieldEdit)pField;
            fieldEdit.AliasName_2 = field.AliasName;
            fieldEdit.DefaultValue_2 = field.DefaultValue;
            fieldEdit.Domain_2 = field.Domain;
            fieldEdit.IsNullable_2 = true;
            fieldEdit.Length_2 = field.Length;
            fieldEdit.Name_2 = field.Name;
            fieldEdit.Precision_2 = field.Precision;
            fieldEdit.Scale_2 = field.Scale;
            fieldEdit.Type_2 = field.Type;

            return fieldEdit;
        }

        /// <summary>
        /// Clone event table vs. Append the source event layer
        /// </summary>
        /// <param name="sourceEventLayer">Source event layer</param>
        /// <param name="outputPath">Output feature class path</param>
        /// <param name="gpMessages">Error and warning messages</param>
        /// <param name="outputWorkspace">Output workspace</param>
        /// <param name="outputFeatureDataset"></param>
        /// <param name="outputFeatureClassName">Output feature class name</param>
        /// <param name="routeIdField">Route ID field name in source event</param>
        /// <param name="eventRouteIdFieldLength">Route id field length in target event</param>
        /// <param name="networkRouteIdFieldLength">Route id field length in target network</param>
        /// <returns>True if cloning was successfull, otherwise false.</returns>
        private bool CloneEventTable(IFeatureLayer sourceEventLayer, string outputPath, IGPMessages gpMessages, IWorkspace outputWorkspace, IFeatureDataset outputFeatureDataset, string outputFeatureClassName, string routeIdField, int eventRouteIdFieldLength, int networkRouteIdFieldLength)
        {
            try
            {
                // Produces the output class from the source events. If any field is editable and
                // non-nullable, or the network route ID is longer than the event one, the
                // CopyFeatures shortcut is ruled out and the class is created and filled by
                // Append. Example: event route ID length 10 and network length 20 forces the slow
                // path so the column can be widened to 20.
                var sourceFields = sourceEventLayer.FeatureClass.Fields;

                bool anyMandatoryField = false;
                for (int i = 0; i < sourceFields.FieldCount; i++)
                {
                    var field = sourceFields.Field[i];
                    if (field.Editable && !field.IsNullable)
                    {
                        // Found mandatory field
                        anyMandatoryField = true;
                        break;
                    }
                }

                if (!anyMandatoryField && networkRouteIdFieldLength <= eventRouteIdFieldLength)
                {
                    // fast way to clone table
                    var ct = new CopyFeatures() { in_features = sourceEventLayer, out_feature_class = outputPath };
                    // The tool is run by its ToolName_Alias string, with a variant array holding
                    // the input layer and then the output path.
                    IVariantArray pDptArray = new VarArrayClass();
                    pDptArray.Add(ct.in_features);
                    pDptArray.Add(ct.out_feature_class);
                    var gp = new ESRI.ArcGIS.Geoprocessor.Geoprocessor();
                    gp.Execute(ct.ToolName + "_" + ct.Alias, pDptArray, null);
                }
                else
                {
                    // Editor tracking settings are read so non-editable tracking fields can still
                    // be copied into the new schema.
                    bool trackingFieldsEnabled;
                    IField fieldCreatedAt;
                    IField fieldCreatedBy;
                    IField fieldUpdatedAt;
                    IField fieldUpdatedBy;
                    bool includeAdvancedManagementFields;
                    (sourceEventLayer.FeatureClass as IDataset).GetEditorTrackingInfo(out trackingFieldsEnabled, out fieldCreatedAt,
                                                                        out fieldCreatedBy, out fieldUpdatedAt,
                                                                        out fieldUpdatedBy,
                                                                        out includeAdvancedManagementFields);

                    // The source geometry definition is cloned onto the required shape field, so
                    // the new class keeps the source's geometry type, spatial reference and M or Z
                    // settings instead of the description defaults.
                    var geomDef = (IGeometryDef)((IClone)sourceFields.FindGeometryField().GeometryDef).Clone();
                    IObjectClassDescription objDesc = new FeatureClassDescriptionClass();

                    // define up the required fields
                    IFieldsEdit pRequiredFields = (IFieldsEdit)objDesc.RequiredFields;
                    var shapeField = pRequiredFields.FindGeometryField();
                    var shapeFieldName = shapeField != null ? shapeField.Name : "";
                    ((IFieldEdit)shapeField).GeometryDef_2 = geomDef;

                    var globalIdFieldName = string.Empty;

                    // The GlobalID field's name is recorded for later. Non-editable fields are
                    // copied only if they are editor tracking fields, and editable non-geometry
                    // fields are copied. The source geometry field is skipped because the required
                    // set already holds a shape field. Other non-editable fields, such as the
                    // object ID, are left to the required fields.
                    for (int i = 0; i < sourceFields.FieldCount; i++)
                    {
                        var field = sourceFields.Field[i];

                        if (field.Type == esriFieldType.esriFieldTypeGlobalID)
                        {
                            globalIdFieldName = field.Name;
                        }

                        if (field.Editable == false)
                        {
                            // Clone all non editable fields that must be copied into output fields for ERWorkspaceHelper.CreateRouteEventResultTable process
                            if (trackingFieldsEnabled && ((fieldCreatedAt != null && field.Name.IsEqual(fieldCreatedAt.Name, StringComparison.OrdinalIgnoreCase)) ||
                                (fieldCreatedBy != null && field.Name.IsEqual(fieldCreatedBy.Name, StringComparison.OrdinalIgnoreCase)) ||
                                (fieldUpdatedAt != null && field.Name.IsEqual(fieldUpdatedAt.Name, StringComparison.OrdinalIgnoreCase)) ||
                                (fieldUpdatedBy != null && field.Name.IsEqual(fieldUpdatedBy.Name, StringComparison.OrdinalIgnoreCase))))
                            {
                                pRequiredFields.AddField(CloneField(field));
                            }
                        }
                        else if (field.Type != esriFieldType.esriFieldTypeGeometry)
                        {
                            // skip geometry field, it's being replaced by the Route Events
                            pRequiredFields.AddField(CloneField(field));
                        }
                    }

                    // populate the field object collection
                    IFieldChecker fieldChecker = new FieldCheckerClass();
                    IEnumFieldError enumFieldError;
                    IFields validatedFields;
                    fieldChecker.ValidateWorkspace = outputWorkspace;
                    // FieldChecker adjusts the field set to what the output workspace allows, and
                    // the validated set, not the original, is used to create the class.
                    fieldChecker.Validate(pRequiredFields, out enumFieldError, out validatedFields);

                    // New feature class will be created in the output Workspace (or inside feature dataset if feature dataset is not null )
                    IFeatureClass newFeatureClass;
                    // The class is created directly in the workspace, or inside the feature
                    // dataset when ParseParameters found one in the output path.
                    if (outputFeatureDataset == null)
                    {
                        newFeatureClass = ((IFeatureWorkspace)outputWorkspace).CreateFeatureClass(outputFeatureClassName, validatedFields, objDesc.InstanceCLSID, null,
                                                                              esriFeatureType.esriFTSimple, shapeFieldName, "");
                    }
                    else
                    {
                        newFeatureClass = outputFeatureDataset.CreateFeatureClass(outputFeatureClassName, validatedFields, objDesc.InstanceCLSID, null,
                                                                              esriFeatureType.esriFTSimple, shapeFieldName, "");
                    }

                    if (!string.IsNullOrEmpty(globalIdFieldName))
                    {
                        // The GlobalID column is added after creation under the recorded name,
                        // passed by ref.
                        AdvancedLrsDataset.AddGlobalIdField(newFeatureClass as ITable, ref globalIdFieldName);
                    }

                    // Append table
                    var gp = new ESRI.ArcGIS.Geoprocessor.Geoprocessor();

                    // Need alter the route id of event in order to avoid the error "The value is not a domain code" from field check routine when appending
                    if (networkRouteIdFieldLength > eventRouteIdFieldLength)
                    {
                        // Widening the route ID column to the network length, for example from 10
                        // to 20, runs before Append. Later writes of network route IDs into this
                        // column then fit.
                        var alterField = new AlterField()
                                              {
                                                  in_table = outputPath,
                                                  field = routeIdField,
                                                  field_length = networkRouteIdFieldLength
                                              };
                        gp.Execute(alterField, null);
                    }

                    // Append copies the source rows into the prepared class, so the output starts
                    // with the same rows as the source before any measures are rewritten.
                    var append = new Append() { inputs = sourceEventLayer, target = outputPath };
                    IVariantArray pDptArray = new VarArrayClass();
                    pDptArray.Add(append.inputs);
                    pDptArray.Add(append.target);
                    gp.Execute(append.ToolName + "_" + append.Alias, pDptArray, null);
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.InfoException("CloneEventTable() failed: " + ex.Message, ex);
                gpMessages.AddError(2, string.Format(Properties.Resources.CloneEventTableError, ex.Message));
            }

            return false;
        }

        /// <summary>
        /// Add 'src_routeIdField', 'src_fromMeasureField', 'src_toMeasureField', in the case of a line geometry, Loc_Error fields
        /// </summary>
        /// <param name="workspacePath">Output workspace path</param>
        /// <param name="fcPath">Output feature class path</param>
        /// <param name="routeIdField">Route ID field name in source event</param>
        /// <param name="fromMeasureField">From measure field in source event</param>
        /// <param name="toMeasureField">To measure field in source event</param>
        /// <param name="eventRouteIdFieldLength">Route id field length in target event</param>
        /// <param name="isPointGeometry">Is source event layer point geometry?</param>
        /// <param name="locErrorFieldExists">Is loc error field present in source event?</param>
        /// <param name="locErrorField">The loc error field name</param>
        /// <param name="gpMessages">Error and warning messages</param>
        /// <returns>True if successfull, otherwise false.</returns>
        private bool AddSourceFields(string workspacePath, string fcPath, string routeIdField, string fromMeasureField, string toMeasureField, int eventRouteIdFieldLength, bool isPointGeometry, bool locErrorFieldExists, ref string locErrorField, IGPMessages gpMessages)
        {
            try
            {
                // Adds the columns that keep the original values. Each name goes through
                // ValidateFieldName for the output workspace, so src_ROUTE_ID may come back
                // changed, and the validated names are stored for SetupFieldIndexes. The route
                // copy is TEXT with the event route ID length, and the measure copies are DOUBLE.
                // The to copy is skipped for points, and Loc_Error (TEXT, 255) is added only when
                // the source lacks it.
                var gp = new ESRI.ArcGIS.Geoprocessor.Geoprocessor();

                _srcRouteID = gp.ValidateFieldName("src_" + routeIdField, workspacePath).ToString();
                _srcFromMeasure = gp.ValidateFieldName("src_" + fromMeasureField, workspacePath).ToString();
                _srcToMeasure = isPointGeometry ? string.Empty : gp.ValidateFieldName("src_" + toMeasureField, workspacePath).ToString();
                if (!locErrorFieldExists)
                {
                    // The validated Loc_Error name returns to the caller through ref, so
                    // SetupFieldIndexes looks up the column that was actually created.
                    locErrorField = gp.ValidateFieldName(LOC_ERROR_FIELD_NAME, workspacePath).ToString();
                }

                var pAddField = new AddField
                {
                    in_table = fcPath,
                    field_name = _srcRouteID,
                    field_type = "TEXT",
                    field_length = eventRouteIdFieldLength
                };

                gp.Execute(pAddField, null);

                pAddField.in_table = fcPath;
                pAddField.field_name = _srcFromMeasure;
                pAddField.field_type = "DOUBLE";
                gp.Execute(pAddField, null);
                if (!isPointGeometry)
                {
                    pAddField.in_table = fcPath;
                    pAddField.field_name = _srcToMeasure;
                    pAddField.field_type = "DOUBLE";
                    gp.Execute(pAddField, null);
                }

                if (!locErrorFieldExists)
                {
                    pAddField.in_table = fcPath;
                    pAddField.field_name = locErrorField;
                    pAddField.field_type = "TEXT";
                    pAddField.field_length = 255;
                    gp.Execute(pAddField, null);
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.InfoException("AddSourceFields() failed: " + ex.Message, ex);
                // Failures here use error code 0, unlike the code 2 used by the parsing and
                // measure methods.
                gpMessages.AddError(0, string.Format(Properties.Resources.AddFieldsToOutputError, ex.Message));
            }

            return false;
        }

        // Setup field indexes
        private bool SetupFieldIndexes(IFeatureClass targetEventFC, IFeatureClass targetNetworkFC, string routeIdField, string routeId2Field,
                                       string fromMeasureField, string toMeasureField, string locErrorField, IGPMessages gpMessages)
        {
            try
            {
                // Caches column positions used by every feature update. Route ID, from measure and
                // Loc_Error must exist in the output class, and the route ID column must exist in
                // the network class. A missing one adds an error and returns false. Points get -1
                // for the to measure, and src_ columns are looked up unchecked, staying -1 when
                // absent.
                _indexRouteID = targetEventFC.FindField(routeIdField);
                if (_indexRouteID < 0)
                {
                    gpMessages.AddError(0, string.Format(Properties.Resources.FieldNotFoundInTargetEvent, routeIdField));
                    return false;
                }

                _indexRouteID2 = targetNetworkFC.FindField(routeId2Field);
                if (_indexRouteID2 < 0)
                {
                    gpMessages.AddError(0, string.Format(Properties.Resources.FieldNotFoundInTargetNetwork, routeId2Field));
                    return false;
                }

                _indexFromMeasure = targetEventFC.FindField(fromMeasureField);
                if (_indexFromMeasure < 0)
                {
                    gpMessages.AddError(0, string.Format(Properties.Resources.FieldNotFoundInTargetEvent, fromMeasureField));
                    return false;
                }

                if (targetEventFC.ShapeType == esriGeometryType.esriGeometryPoint)
                {
                    _indexToMeasure = -1;
                }
                else
                {
                    _indexToMeasure = targetEventFC.FindField(toMeasureField);
                    if (_indexToMeasure < 0)
                    {
                        gpMessages.AddError(0, string.Format(Properties.Resources.FieldNotFoundInTargetEvent, toMeasureField));
                        return false;
                    }
                }


                _indexLocError = targetEventFC.FindField(locErrorField);
                if (_indexLocError < 0)
                {
                    gpMessages.AddError(0, string.Format(Properties.Resources.FieldNotFoundInTargetEvent, locErrorField));
                    return false;
                }

                _indexSrcRouteID = targetEventFC.FindField(_srcRouteID);
                _indexSrcFromMeasure = targetEventFC.FindField(_srcFromMeasure);
                if (string.IsNullOrEmpty(_srcToMeasure))
                {
                    _indexSrcToMeasure = -1;
                }
                else
                {
                    _indexSrcToMeasure = targetEventFC.FindField(_srcToMeasure);
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.InfoException("SetupFieldIndexes() failed: " + ex.Message, ex);
                gpMessages.AddError(0, string.Format(Properties.Resources.SetupFieldIndexesError, ex.Message));
            }

            return false;
        }

        /// <summary>
        /// Add warning to the geoprocessing error and warning list
        /// </summary>
        /// <param name="gpMessages">Geoprocessing error and warning object</param>
        /// <param name="shape">Source event geometry</param>
        /// <param name="routeId">Route ID</param>
        /// <param name="locError">Locating error</param>
        /// <param name="fromM">Source event FROM measure</param>
        /// <param name="toM">Source event TO measure</param>
        private void AddGpWarning(IGPMessages gpMessages, IGeometry shape, string routeId, string locError, string fromM, string toM)
        {
            // Chooses the warning text from the shape. A polyline with finite Ms at both ends
            // reports those Ms, otherwise the from and to strings passed in. A point with a finite
            // M reports that M, otherwise the from string. A null, empty or other shape reports
            // only the locating text and route ID. Failures are logged and no warning is added.
            try
            {
                string warning = string.Empty;
                IPolyline polyline = shape as IPolyline;
                IPoint point = shape as IPoint;
                if (polyline != null && !polyline.IsEmpty)
                {
                    // For a line shape type check if the source measures have been transferred to the polyline ends
                    if (!polyline.FromPoint.M.IsNaNOrInfinity() && !polyline.ToPoint.M.IsNaNOrInfinity())
                    {
                        warning = string.Format(Properties.Resources.LocErrorDetectedMeasureRange, locError, routeId,
                                                     polyline.FromPoint.M, polyline.ToPoint.M);
                    }
                    else
                    {
                        // here if not, use the measure in the to/from fields
                        warning = string.Format(Properties.Resources.LocErrorDetectedMeasureRange, locError, routeId, fromM, toM);
                    }
                }

                if (point != null && !point.IsEmpty)
                {
                    // For a point shape type check if the source measure has been transferred to the point M value
                    if (!point.M.IsNaNOrInfinity())
                    {
                        warning = string.Format(Properties.Resources.LocErrorDetectedMeasure, locError, routeId, point.M);
                    }
                    else
                    {
                        // here if the point m value is NaN 
                        warning = string.Format(Properties.Resources.LocErrorDetectedMeasure, locError, routeId, fromM);
                    }
                }

                if (string.IsNullOrEmpty(warning))
                {
                    warning = string.Format(Properties.Resources.LocErrorDetectedRouteID, locError, routeId);
                }

                gpMessages.AddWarning(warning);
            }
            catch (Exception ex)
            {
                Logger.InfoException("AddGpWarning() failed: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Calculate M value
        /// </summary>
        /// <param name="routeShape">Route polyline geometry</param>
        /// <param name="point">Source event point</param>
        /// <param name="returnFirst">Return first of a multiple matching M values?</param>
        /// <returns>The M value</returns>
        private double? GetMValue(IPolyline routeShape, IPoint point, bool returnFirst)
        {
            // Asks MeasureIdentifier for every M at which the route passes the point. The first
            // non-NaN value wins, scanning from the front when returnFirst is set and from the
            // back otherwise: [NaN, 5, 7] gives 5 or 7. If all are NaN, measures[0] (NaN) is
            // returned and later stored as DBNull. No candidates, or any exception, give null,
            // which the callers treat as a failure that ends the run.
            try
            {
                List<double> measures;
                double offset;
                var identifier = new MeasureIdentifier(null, 9, false);
                identifier.GetMsAtPoint(routeShape, point, out measures, out offset);
                if (measures == null || measures.Count == 0)
                {
                    return null;
                }

                for (int i = 0; i < measures.Count; i++)
                {
                    int j = returnFirst ? i : measures.Count - 1 - i;
                    if (!double.IsNaN(measures[j]))
                    {
                        return measures[j];
                    }
                }

                if (measures.Count > 0)
                {
                    return measures[0];
                }

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        // For lollipop event that touches the junction point - determinate actual event location to set M value properly 
        private double? GetMValueForLollipopJunctionPoint(IPolyline routePolyline1, IPolyline routePolyline2, bool startsOnStick, IPoint junctionPoint,
                                                          IPointCollection eventPolyline, int pointIndex)
        {
            try
            {
                // The parameters hold the stick as routePolyline1 and the loop as routePolyline2.
                // With a route that starts on the stick, vertex 0 at the junction takes the
                // junction M. A later junction vertex takes the junction M when the vertex before
                // it lies on the stick; otherwise it takes the loop's ToPoint M, since the event
                // arrived around the loop.
                if (startsOnStick)
                {
                    if (pointIndex == 0)
                    {
                        return junctionPoint.M;
                    }

                    var event1Point = eventPolyline.Point[pointIndex - 1];
                    if (!((IRelationalOperator)routePolyline1).Disjoint(event1Point))
                    {
                        return junctionPoint.M;
                    }

                    return routePolyline2.ToPoint.M;
                }

                // With a route that starts on the loop, vertex 0 at the junction takes the
                // junction M when the next vertex lies on the loop, otherwise the stick's
                // FromPoint M. Any later junction vertex takes the junction M.
                if (pointIndex == 0)
                {
                    var event1Point = eventPolyline.Point[pointIndex + 1];
                    if (!((IRelationalOperator)routePolyline2).Disjoint(event1Point))
                    {
                        return junctionPoint.M;
                    }

                    return routePolyline1.FromPoint.M;
                }

                return junctionPoint.M;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private double? GetXYTolerance(IFeatureClass fc)
        {
            // Returns the class's XY tolerance, or null when the class is not a geodataset, its
            // spatial reference lacks ISpatialReferenceTolerance, or the tolerance is NaN or
            // infinite. A null makes ParseParameters skip the comparison.
            var fc1GeoDataset = fc as IGeoDataset;
            if (fc1GeoDataset != null)
            {
                var fc1SpatialRefTolerance = fc1GeoDataset.SpatialReference as ISpatialReferenceTolerance;
                if (fc1SpatialRefTolerance != null && !fc1SpatialRefTolerance.XYTolerance.IsNaNOrInfinity())
                {
                    return fc1SpatialRefTolerance.XYTolerance;
                }
            }

            return null;
        }

        /// <summary>
        /// Set as multi-match
        /// </summary>
        /// <param name="locError">The current locating error</param>
        /// <returns>The locating error modified to multi-match</returns>
        private string MakeMultiMatchError(string locError)
        {
            // Maps each single-route result to its multi-match counterpart: OK to multi-match, and
            // each partial text to its partial multi-match text. Other texts, such as no match or
            // an existing multi-match variant, are returned unchanged.
            if (locError.Equals(LOCATING_OK_STRING))
            {
                return LOCATING_MULTI_MATCH_STRING;
            }

            if (locError.Equals(LOCATING_PARTIAL_MATCH_STRING))
            {
                return LOCATING_PARTIAL_MULTI_MATCH_STRING;
            }

            if (locError.Equals(LOCATING_PARTIAL_MATCH1_STRING))
            {
                return LOCATING_PARTIAL_MULTI_MATCH1_STRING;
            }

            if (locError.Equals(LOCATING_PARTIAL_MATCH2_STRING))
            {
                return LOCATING_PARTIAL_MULTI_MATCH2_STRING;
            }

            return locError;
        }
    }
}
