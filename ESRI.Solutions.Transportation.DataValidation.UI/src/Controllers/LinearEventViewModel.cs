/*
 * Provides the shared groundwork for geoprocessing tools that check linear-referencing events
 * against a route network and write the findings to a polyline feature class. A tool first builds
 * its seven parameters with CreateParameterInfo, lets UpdateParameters prefill the tolerance, then
 * turns the filled-in values into typed inputs with ParseParameters, which logs each value and
 * stops at the first invalid one. The subclass's RunCheck receives exactly those parsed values.
 * RunCheck can load events and calibration points per route into the two caches, create or open
 * the output class, and write rows between StartEditing and StopEditing through
 * StoreOutputFeature. The caches and the cached output field indexes live on the instance, so one
 * instance serves one run and one output class.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.Transportation.DataValidation.UI.Geoprocessing;
using CoreResources = ESRI.Solutions.AdvancedLRS.Core.Properties.Resources;
using ESRI.ArcGIS.Carto;
using ESRI.Solutions.Transportation.DataValidation.UI.Properties;
using ESRI.Solutions.Transportation.DataValidation.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;

namespace ESRI.Solutions.Transportation.DataValidation.UI.Controllers
{
    /// <summary>
    /// Abstract base for a validation tool; subclasses supply RunCheck and seed the cache
    /// dictionaries, while this class handles parameters, output schema, editing and lookups.
    /// </summary>
    public abstract class LinearEventViewModel
    {
        #region Consts

        /// <summary>
        /// Positions in the parameter array; they must stay in step with the order in which
        /// CreateParameterInfo adds parameters, because every later read is by index.
        /// </summary>
        private const int NETWORK_PARAM_INDEX = 0;
        private const int EVENT_TABLES_PARAM_INDEX = 1;
        private const int OUTPUT_FC_PARAM_INDEX = 2;
        private const int TVD_PARAM_INDEX = 3;
        private const int FROM_MEASURE_PARAM_INDEX = 4;
        private const int TO_MEASURE_PARAM_INDEX = 5;
        private const int TOLERANCE_PARAM_INDEX = 6;

        //relative to output feature class created by data validation
        private const string NETWORK_NAME_FIELD_NAME = "NetworkName";

        /// <summary>
        /// Field names are used both to build the output schema and to look up field indexes when
        /// storing rows, so a change here changes both sides together.
        /// </summary>
        private const string ROUTE_ID_FIELD_NAME = "RouteID";
        private const string TVD_FIELD_NAME = "TVD";
        private const string EVENT_LAYER_FIELD_NAME = "EventLayer";
        private const string EVENT_ID_FIELD_NAME = "EventId";
        private const string FROM_MEASURE_FIELD_NAME = "FromMeasure";
        private const string TO_MEASURE_FIELD_NAME = "ToMeasure";

        #endregion

        #region Fields

        /// <summary>
        /// Set after the first StoreOutputFeature call looks up field indexes; later calls reuse
        /// the indexes, which assumes every call writes to the same feature class.
        /// </summary>
        private bool _outputFieldsFound;
        private int _outputNetworkNameIndex;
        private int _outputRouteIdIndex;
        private int _outputTvdIndex;
        private int _outputEventLayerIndex;
        private int _outputEventIdIndex;
        private int _outputFromMeasureIndex;
        private int _outputToMeasureIndex;

        /// <summary>
        /// True until PopulateEventCache has run once; while it is false, later calls to that
        /// method return at once.
        /// </summary>
        protected bool _eventCacheEmpty = true;
        /// <summary>
        /// Keyed by route id; values are List&lt;LineEvent&gt; or List&lt;PointEvent&gt; depending
        /// on the event table. The keys present before PopulateEventCache runs decide which routes
        /// are queried, so the subclass assigns and seeds it.
        /// </summary>
        protected Dictionary<string, object> _eventCache;

        /// <summary>
        /// Same one-shot guard as _eventCacheEmpty, for PopulateCPCache.
        /// </summary>
        protected bool _cpCacheEmpty = true;
        /// <summary>
        /// Calibration points grouped by route id; seeded keys limit the query just as with
        /// _eventCache.
        /// </summary>
        protected Dictionary<string, List<CalibrationPoint>> _cpCache;

        /// <summary>
        /// Static, so every tool instance shares one logger and one GP utilities object.
        /// </summary>
        protected static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        protected static GPUtilities _gpUtil = new GPUtilitiesClass();
        /// <summary>
        /// Edit session opened by StartEditing and cleared by StopEditing; StopEditing does nothing
        /// while it is null.
        /// </summary>
        private WorkspaceEditing _outputWorkspaceEditing;

        /// <summary>
        /// Passed to the event-table parameter when parameters are built; a subclass can set it to
        /// false before CreateParameterInfo so point events are offered too.
        /// </summary>
        protected bool _lineEventsOnly = true;

        #endregion

        #region Methods

        /// <summary>
        /// Builds the parameters in the index order fixed by the constants: network, event table
        /// and output are required; TVD, from/to measure and tolerance are optional. Returns null
        /// if any builder throws.
        /// </summary>
        public IArray CreateParameterInfo()
        {
            try
            {
                // Each parameter is appended in turn, so its position in this array must match its
                // *_PARAM_INDEX constant.
                var parameters = new ArrayClass();

                var param = DataValidationGpUtilities.CreateNetworkLayerGpParameter(esriGPParameterType.esriGPParameterTypeRequired);
                parameters.Add(param);

                param =
                    DataValidationGpUtilities.CreateEventTableGpParameter(esriGPParameterType.esriGPParameterTypeRequired, _lineEventsOnly);
                parameters.Add(param);

                param =
                    DataValidationGpUtilities.CreateOutputFeatureLayerGpParameter(
                        esriGPParameterType.esriGPParameterTypeRequired, esriGeometryType.esriGeometryPolyline, "out_feature", null,
                        null, null);
                parameters.Add(param);

                param = DataValidationGpUtilities.CreateTVDGpParameter(esriGPParameterType.esriGPParameterTypeOptional);
                parameters.Add(param);

                param =
                    DataValidationGpUtilities.CreateFromMeasureGpParameter(esriGPParameterType.esriGPParameterTypeOptional);
                parameters.Add(param);

                param =
                    DataValidationGpUtilities.CreateToMeasureGpParameter(esriGPParameterType.esriGPParameterTypeOptional);
                parameters.Add(param);

                param = DataValidationGpUtilities.CreateToleranceGpParameter(esriGPParameterType.esriGPParameterTypeOptional);
                parameters.Add(param);

                return parameters;
            }
            catch (Exception ex)
            {
                _logger.InfoException("CreateParameterInfo() failed: " + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Prefills the tolerance from the chosen network's M tolerance; failures are only logged
        /// so the tool dialog keeps working.
        /// </summary>
        public void UpdateParameters(IArray parameters)
        {
            try
            {
                IGPParameter param = parameters.get_Element(NETWORK_PARAM_INDEX) as IGPParameter;
                IGPValue gpValue = _gpUtil.UnpackGPValue(param);

                // With no network chosen yet, nothing is decoded and the tolerance is left alone.
                if (!gpValue.IsEmpty()) 
                {
                    IFeatureClass networkFC;
                    IQueryFilter networkQuery;
                    _gpUtil.DecodeFeatureLayer(gpValue, out networkFC, out networkQuery);

                    // HasBeenValidated is false right after the network value changes, so the
                    // tolerance is reset only then and a value the user types afterwards is kept.
                    if (networkFC != null && !param.HasBeenValidated)
                    {
                        Lrs lrs;
                        Network network;
                        EventTable eventT;
                        IntersectionClass intersectionC;
                        if (networkFC.GetLrsProperties(out lrs, out network, out eventT, out intersectionC) ==
                            LrsEntityType.Network)
                        {
                            param = parameters.get_Element(TOLERANCE_PARAM_INDEX) as IGPParameter;
                            // The format writes up to fifteen decimals with no trailing zeros; for
                            // example 0.001 becomes "0.001" and 5 becomes "5".
                            param.Value.SetAsText(networkFC.GetMTolerance().ToString("0.###############"));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.InfoException("UpdateParameters() failed: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Turns the raw parameter values into typed inputs for RunCheck, writes each value to the
        /// GP messages and returns false with an error message at the first invalid one. Every out
        /// value is reset first, so callers see null or false for anything not reached.
        /// </summary>
        public bool ParseParameters(IArray parameters, IGPMessages gpMessages, out IWorkspace workspace, out Lrs lrs,
            out Network network, out DateTime? tvd, out double? fromMeasure, out double? toMeasure, out double? tolerance,
            out EventTable selectedEventTable, out bool allRoutes, out List<string> selectedRouteIds,
            out HashSet<int> selectedEventOids, out IWorkspace outputWorkspace, out IFeatureDataset outputFeatureDataset,
            out string outputFeatureClassName)
        {
            workspace = null;
            lrs = null;
            network = null;
            tvd = null;
            fromMeasure = null;
            toMeasure = null;
            tolerance = null;
            selectedEventTable = null;
            allRoutes = false;
            selectedRouteIds = null;
            selectedEventOids = null;
            outputWorkspace = null;
            outputFeatureDataset = null;
            outputFeatureClassName = null;
            
            try
            {
                IGPParameter param = parameters.get_Element(NETWORK_PARAM_INDEX) as IGPParameter;
                IGPValue gpValue = _gpUtil.UnpackGPValue(param);

                IFeatureClass networkFC;
                IQueryFilter networkQuery;
                _gpUtil.DecodeFeatureLayer(gpValue, out networkFC, out networkQuery);

                //Get the layer value for the network
                ILayer networkLayer = null;
                // The layer object is needed, not just its feature class, because selection and
                // definition expression are read from it later to narrow routes and events.
                if (gpValue.DataType is GPLayerType)
                {
                    networkLayer = _gpUtil.DecodeLayer(gpValue);
                }

                if (networkFC == null)
                {
                    gpMessages.AddError(0,
                                        string.Format(Resources.NetworkName, CoreResources.Null));
                    return false;
                }

                EventTable eventT;
                IntersectionClass intersectionC;
                // The chosen data must be registered as an LRS network; a plain feature class or
                // an event table fails here.
                if (networkFC.GetLrsProperties(out lrs, out network, out eventT, out intersectionC) !=
                    LrsEntityType.Network)
                {
                    gpMessages.AddError(0,
                                        Resources.NetworkPropertiesNotFound);
                    return false;
                }

                // The network's own workspace is the one returned as the input workspace, whatever
                // layer path the user picked.
                workspace = lrs.FeatureWorkspace as IWorkspace;

                gpMessages.AddMessage(string.Format(Resources.ALRSWorkspaceName, workspace.PathName));
                gpMessages.AddMessage(string.Format(Resources.LRSName, lrs.Name));
                gpMessages.AddMessage(string.Format(Resources.NetworkName, network.Name));

                param = parameters.get_Element(EVENT_TABLES_PARAM_INDEX) as IGPParameter;
                gpValue = _gpUtil.UnpackGPValue(param);

                IFeatureClass eventFC;
                // networkQuery is reused only as a throwaway out argument; the event query filter
                // is not used.
                _gpUtil.DecodeFeatureLayer(gpValue, out eventFC, out networkQuery);

                //Get the layer value for the event
                ILayer eventLayer = null;
                if (gpValue.DataType is GPLayerType)
                {
                    eventLayer = _gpUtil.DecodeLayer(gpValue);
                }

                if (eventFC == null)
                {
                    gpMessages.AddError(0,
                                        string.Format(Resources.EventTableLayerValue, CoreResources.Null));
                    return false;
                }

                Lrs eventLrs;
                Network eventNetwork;
                // The event input must resolve to an event table; the same GetLrsProperties call
                // also fills eventT with its registration.
                if (eventFC.GetLrsProperties(out eventLrs, out eventNetwork, out eventT, out intersectionC) !=
                    LrsEntityType.Event)
                {
                    gpMessages.AddError(0,
                                        string.Format(Resources.EventTableLayerValue, CoreResources.Null));
                    return false;
                }

                if (eventLrs == null || eventNetwork == null)
                {
                    gpMessages.AddError(0,
                                        string.Format(Resources.EventNotRegistered, gpValue.GetAsText(), network.Name));
                    return false;
                }

                // Finds the event table in the chosen network whose name matches, and only if the
                // event belongs to the same LRS and network id; otherwise selectedEventTable stays
                // null and the event is reported as not registered.
                for (int index = 0; index < network.EventTables.Count; index++)
                {
                    if (lrs.LrsId == eventLrs.LrsId && network.NetworkId == eventNetwork.NetworkId &&
                        network.EventTables[index].Name == eventT.Name)
                    {
                        selectedEventTable = network.EventTables[index];
                        break;
                    }
                }

                if (selectedEventTable == null)
                {
                    gpMessages.AddError(0,
                                        string.Format(Resources.EventNotRegistered, gpValue.GetAsText(), network.Name));
                    return false;
                }

                gpMessages.AddMessage(string.Format(Resources.EventTableName, selectedEventTable.Name));

                // A null or empty list from GetSelectedRoutes means every route is processed.
                selectedRouteIds = GetSelectedRoutes(networkLayer, network);
                allRoutes = selectedRouteIds == null || selectedRouteIds.Count == 0;
                gpMessages.AddMessage(string.Format(Resources.AllRoutes, allRoutes));

                if (!allRoutes)
                {
                    if (selectedRouteIds.IsEmpty())
                    {
                        gpMessages.AddError(0,
                                            Resources.ZeroSelectedRoutes);
                        return false;
                    }

                    gpMessages.AddMessage(string.Format(Resources.SelectedRoutesCount, selectedRouteIds.Count));
                }

                // A null set means no selection or filter on the event layer, so every event
                // counts; a non-null set, even an empty one, restricts events to those object ids.
                selectedEventOids = GetSelectedEvents(eventLayer);
                if (selectedEventOids == null)
                {
                    gpMessages.AddMessage(Resources.AllEventsTrue);
                }
                else
                {
                    gpMessages.AddMessage(string.Format(Resources.SelectedEventsCount, selectedEventOids.Count));
                }

                param = parameters.get_Element(OUTPUT_FC_PARAM_INDEX) as IGPParameter;
                gpValue = _gpUtil.UnpackGPValue(param);

                // The output is parsed as text: the part before the last slash or backslash is the
                // container, the rest the class name. For "C:\work\out.gdb\Errors" that gives
                // "C:\work\out.gdb" and "Errors"; a text with no separator, or one ending in a
                // separator, is rejected.
                var outputFCText = gpValue.GetAsText();
                if (outputFCText.Length <= 0)
                {
                    gpMessages.AddError(0,
                                        string.Format(Resources.OutputFeatureClassName, CoreResources.Null));
                    return false;
                }

                int index2 = outputFCText.LastIndexOfAny(new[] {'\\', '/'});
                if (index2 == -1)
                {
                    gpMessages.AddError(0,
                                        string.Format(Resources.OutputFeatureClassName, CoreResources.Null));
                    return false;
                }

                var sourceWorkspacePath = outputFCText.Substring(0, index2);
                outputFeatureClassName = outputFCText.Substring(index2 + 1, outputFCText.Length - index2 - 1);
                if (string.IsNullOrEmpty(outputFeatureClassName))
                {
                    gpMessages.AddError(0,
                                        string.Format(Resources.OutputFeatureClassName, CoreResources.Null));
                    return false;
                }

                gpMessages.AddMessage(string.Format(Resources.OutputFeatureClassName, outputFeatureClassName));

                // When the path names a feature dataset, the workspace is taken from the opened
                // dataset; otherwise the text before the name is opened as a workspace.
                var featureClassName = _gpUtil.CreateFeatureClassName(outputFCText) as IFeatureClassName;
                if (featureClassName != null && featureClassName.FeatureDatasetName != null)
                {
                    outputFeatureDataset = ((IName)featureClassName.FeatureDatasetName).Open() as IFeatureDataset;
                    outputWorkspace = outputFeatureDataset.Workspace;
                }
                else
                {
                    outputWorkspace = DataValidationUtilities.GetWorkspace(sourceWorkspacePath);
                }

                if (outputWorkspace == null)
                {
                    gpMessages.AddError(0,
                                        string.Format(Resources.OutputWorkspaceName, CoreResources.Null));
                    return false;
                }

                gpMessages.AddMessage(string.Format(Resources.OutputWorkspaceName, outputWorkspace.PathName));

                param = parameters.get_Element(TVD_PARAM_INDEX) as IGPParameter;
                gpValue = _gpUtil.UnpackGPValue(param);

                DateTime tempTVD;
                // An unparsable or empty TVD leaves tvd null; the text is echoed only when parsing
                // succeeded.
                if (DateTime.TryParse(gpValue.GetAsText(), out tempTVD))
                {
                    tvd = tempTVD;
                }

                gpMessages.AddMessage(string.Format(Resources.TemporalViewDateValue,
                                                    tvd.HasValue ? gpValue.GetAsText() : CoreResources.Null));

                double measure;

                param = parameters.get_Element(FROM_MEASURE_PARAM_INDEX) as IGPParameter;
                gpValue = _gpUtil.UnpackGPValue(param);

                if (Double.TryParse(gpValue.GetAsText(), out measure))
                {
                    fromMeasure = measure;
                }

                param = parameters.get_Element(TO_MEASURE_PARAM_INDEX) as IGPParameter;
                gpValue = _gpUtil.UnpackGPValue(param);

                if (Double.TryParse(gpValue.GetAsText(), out measure))
                {
                    toMeasure = measure;
                }

                // A range of 0 to 0 means no measure filter, so both values are dropped; 0 to 10
                // is kept as a range.
                if (fromMeasure == 0 && toMeasure == 0)
                {
                    fromMeasure = null;
                    toMeasure = null;
                }

                if (fromMeasure.HasValue)
                {
                    gpMessages.AddMessage(string.Format(Resources.FromMeasureValue,
                                                        fromMeasure.ToString()));
                }
                else
                {
                    gpMessages.AddMessage(string.Format(Resources.FromMeasureValue, CoreResources.Null));
                }

                gpMessages.AddMessage(string.Format(Resources.ToMeasureValue,
                                                    toMeasure.HasValue
                                                        ? toMeasure.ToString() : CoreResources.Null));

                // Swapped only after logging, so the messages show the values as entered while
                // RunCheck always gets from <= to; for example 10 and 5 become 5 and 10.
                OrderFromToMeasures(ref fromMeasure, ref toMeasure);
                
                param = parameters.get_Element(TOLERANCE_PARAM_INDEX) as IGPParameter;
                gpValue = _gpUtil.UnpackGPValue(param);

                if (Double.TryParse(gpValue.GetAsText(), out measure))
                {
                    tolerance = measure;
                }

                if (tolerance.HasValue)
                {
                    // Zero is accepted; only a negative tolerance stops the run.
                    if (tolerance.Value < 0)
                    {
                        gpMessages.AddError(0,
                                            Resources.NegativeTolerance);
                        return false;
                    }

                    gpMessages.AddMessage(string.Format(Resources.ToleranceValue, gpValue.GetAsText()));
                }
                else
                {
                    gpMessages.AddMessage(string.Format(Resources.ToleranceValue, CoreResources.Null));
                }

                // Blank line separates the parameter summary from the check's own messages.
                gpMessages.AddMessage(" ");

                return true;
            }
            catch (Exception ex)
            {
                // Any unexpected failure is logged and reported as false, which the caller treats
                // like a failed validation.
                _logger.InfoException("ParseParameters() failed: " + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Opens an edit session and one edit operation on the feature class's workspace; it must
        /// be paired with StopEditing, which closes both. A null class leaves no session open, and
        /// errors are only logged.
        /// </summary>
        protected void StartEditing(IFeatureClass featureClass)
        {
            try
            {
                if (featureClass == null)
                {
                    return;
                }

                // The workspace is reached through the dataset interface; the session is kept in a
                // field so StopEditing can close it.
                _outputWorkspaceEditing = new WorkspaceEditing((featureClass as IDataset).Workspace as IWorkspaceEdit2);
                if (_outputWorkspaceEditing == null)
                {
                    return;
                }

                _outputWorkspaceEditing.StartEditing(true);
                _outputWorkspaceEditing.StartEditOperation();
            }
            catch (Exception ex)
            {
                _logger.InfoException("StartEditing() failed: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Closes the operation before the session, in that order, and forgets the session so a
        /// second call does nothing. saveEdits decides whether edits are kept.
        /// </summary>
        protected void StopEditing(bool saveEdits)
        {
            try
            {
                if (_outputWorkspaceEditing == null)
                {
                    return;
                }

                _outputWorkspaceEditing.StopEditOperation();
                _outputWorkspaceEditing.StopEditing(saveEdits);
                _outputWorkspaceEditing = null;
            }
            catch (Exception ex)
            {
                _logger.InfoException("StopEditing() failed: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Writes one output row: identifying attributes, the two measures and the geometry. Errors
        /// are logged and the row is skipped rather than the run being stopped.
        /// </summary>
        protected void StoreOutputFeature(IFeatureClass featureClass, string networkName, string routeId, DateTime? tvd,
            string eventLayer, string eventId, double measure1, double measure2, ISegmentCollection segments)
        {
            try
            {
                if (featureClass == null)
                {
                    return;
                }

                // If segments is not a polyline, polyline stays null and the feature is stored
                // with a null shape.
                var polyline = segments as IPolyline;
                if (polyline != null)
                {
                    (polyline as IZAware).ZAware = featureClass.HasZs();
                    (polyline as IMAware).MAware = featureClass.HasMs();
                }

                // Field indexes are looked up only on the first call and then kept, so the same
                // instance should not write to a class with a different field layout.
                if (!_outputFieldsFound)
                {
                    _outputNetworkNameIndex = featureClass.FindField(NETWORK_NAME_FIELD_NAME);
                    _outputRouteIdIndex = featureClass.FindField(ROUTE_ID_FIELD_NAME);
                    _outputTvdIndex = featureClass.FindField(TVD_FIELD_NAME);
                    _outputEventLayerIndex = featureClass.FindField(EVENT_LAYER_FIELD_NAME);
                    _outputEventIdIndex = featureClass.FindField(EVENT_ID_FIELD_NAME);
                    _outputFromMeasureIndex = featureClass.FindField(FROM_MEASURE_FIELD_NAME);
                    _outputToMeasureIndex = featureClass.FindField(TO_MEASURE_FIELD_NAME);
                    _outputFieldsFound = true;
                }

                // The releaser frees the new feature's COM object when the block ends, whether or
                // not Store succeeds.
                using (var comReleaser = new ComReleaser())
                {
                    IFeature feature = featureClass.CreateFeature();
                    comReleaser.ManageLifetime(feature);

                    feature.set_Value(_outputNetworkNameIndex, networkName);
                    feature.set_Value(_outputRouteIdIndex, routeId);
                    // With no TVD the date field is left unset.
                    if (tvd != null)
                    {
                        feature.set_Value(_outputTvdIndex, tvd);
                    }

                    feature.set_Value(_outputEventLayerIndex, eventLayer);
                    // EventId exists only when the class was created with addEventId, so a missing
                    // field (index -1) is skipped instead of written.
                    if (_outputEventIdIndex >= 0)
                    {
                        feature.set_Value(_outputEventIdIndex, eventId);
                    }

                    // measure1 goes to FromMeasure and measure2 to ToMeasure as given; no ordering
                    // is applied here.
                    feature.set_Value(_outputFromMeasureIndex, measure1);
                    feature.set_Value(_outputToMeasureIndex, measure2);

                    feature.Shape = polyline;
                    feature.Store();
                }
            }
            catch (Exception ex)
            {
                _logger.InfoException("StoreOutputFeature() failed: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns an output class for results: an existing class with the same name is opened
        /// as-is, with its fields unchecked; otherwise one is created with the required fields plus
        /// this class's attribute fields. False means an error was logged and featureClass may be
        /// null.
        /// </summary>
        protected bool CreateOutputFeatureClass(IWorkspace workspace, IFeatureDataset outputFeatureDataset,
            string featureClassName, IGeometryDef geometryDef, bool addEventId, out IFeatureClass featureClass)
        {
            featureClass = null;

            try
            {
                var featureWorkspace = workspace as IFeatureWorkspace;
                var fws2 = workspace as IWorkspace2;
                // An existence check is possible only when the workspace supports IWorkspace2;
                // otherwise creation is attempted straight away.
                if (fws2 != null && fws2.get_NameExists(esriDatasetType.esriDTFeatureClass, featureClassName))
                {
                    featureClass = featureWorkspace.OpenFeatureClass(featureClassName);
                }
                else
                {
                    IObjectClassDescription objDesc = new FeatureClassDescriptionClass();
                    // The required fields from the description supply the object id and shape
                    // fields that the added fields join.
                    IFields fields = objDesc.RequiredFields;
                    var fieldsEdit = fields as IFieldsEdit;

                    IField aField = new FieldClass();
                    (aField as IFieldEdit).Name = NETWORK_NAME_FIELD_NAME;
                    (aField as IFieldEdit).Type = esriFieldType.esriFieldTypeString;
                    (aField as IFieldEdit).Length = 100;
                    fieldsEdit.AddField(aField);

                    aField = new FieldClass();
                    (aField as IFieldEdit).Name = ROUTE_ID_FIELD_NAME;
                    (aField as IFieldEdit).Type = esriFieldType.esriFieldTypeString;
                    (aField as IFieldEdit).Length = 100;
                    fieldsEdit.AddField(aField);

                    aField = new FieldClass();
                    (aField as IFieldEdit).Name = TVD_FIELD_NAME;
                    (aField as IFieldEdit).Type = esriFieldType.esriFieldTypeDate;
                    fieldsEdit.AddField(aField);

                    aField = new FieldClass();
                    (aField as IFieldEdit).Name = EVENT_LAYER_FIELD_NAME;
                    (aField as IFieldEdit).Type = esriFieldType.esriFieldTypeString;
                    (aField as IFieldEdit).Length = 100;
                    fieldsEdit.AddField(aField);

                    // EventId is optional so tools that report per route rather than per event can
                    // omit it; StoreOutputFeature checks for it.
                    if (addEventId)
                    {
                        aField = new FieldClass();
                        (aField as IFieldEdit).Name = EVENT_ID_FIELD_NAME;
                        (aField as IFieldEdit).Type = esriFieldType.esriFieldTypeString;
                        (aField as IFieldEdit).Length = 100;
                        fieldsEdit.AddField(aField);
                    }

                    aField = new FieldClass();
                    (aField as IFieldEdit).Name = FROM_MEASURE_FIELD_NAME;
                    (aField as IFieldEdit).Type = esriFieldType.esriFieldTypeDouble;
                    fieldsEdit.AddField(aField);

                    aField = new FieldClass();
                    (aField as IFieldEdit).Name = TO_MEASURE_FIELD_NAME;
                    (aField as IFieldEdit).Type = esriFieldType.esriFieldTypeDouble;
                    fieldsEdit.AddField(aField);

                    fields = fieldsEdit;

                    string shapeFieldName = "";
                    // The geometry definition goes onto the first geometry field from the required
                    // set, and its name is passed to the create call as the shape field.
                    for (int i = 0; i < fields.FieldCount; i++)
                    {
                        if (fields.get_Field(i).Type == esriFieldType.esriFieldTypeGeometry)
                        {
                            aField = fields.get_Field(i);
                            shapeFieldName = aField.Name;
                            (aField as IFieldEdit).GeometryDef = geometryDef;
                            break;
                        }
                    }

                    // Without a feature dataset the class is created at workspace level; otherwise
                    // inside the dataset, which shares the dataset's spatial reference.
                    if (outputFeatureDataset == null)
                    {
                        featureClass = featureWorkspace.CreateFeatureClass(featureClassName, fields, null, null,
                                                                           esriFeatureType.esriFTSimple, shapeFieldName, "");
                    }
                    else
                    {
                        featureClass = outputFeatureDataset.CreateFeatureClass(featureClassName, fields, null, null,
                                                                               esriFeatureType.esriFTSimple,
                                                                               shapeFieldName, "");
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.InfoException("CreateOutputFeatureClass() failed: " + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Loads the events on the routes already keyed in _eventCache into per-route lists,
        /// honouring the event selection, and does so only once per instance. The dictionary must
        /// already be assigned, since its keys are read here.
        /// </summary>
        protected void PopulateEventCache(DateTime? tvd, ITable eventT, EventTable eventTable,
            HashSet<int> selectedEventOids, IGPMessages gpMessages)
        {
            if (!_eventCacheEmpty)
            {
                return;
            }

            // The keys are copied so the loop below can add new keys without changing the list
            // used to build the filter.
            List<string> routeIds = new List<string>(_eventCache.Keys);

            bool isStringType = eventT.Fields.IsStringFieldType(eventTable.RouteIdFieldName);
            IQueryFilter queryFilter = new QueryFilterClass();
            queryFilter.WhereClause = "";
            // Builds "<RouteIdField>=<id1> OR <RouteIdField>=<id2> ..." with each id escaped and
            // passed through Enquote with the field-type flag; no keys leaves the clause empty,
            // which queries the whole table.
            for (int i = 0; i < routeIds.Count; i++)
            {
                queryFilter.WhereClause += eventTable.RouteIdFieldName + "=" + routeIds[i].EscapeSingleQuotes().Enquote(isStringType) + ((i == routeIds.Count - 1) ? "" : " OR ");
            }

            // This name, with its "OID" fallback, is used only in the warning text for events
            // without a route.
            string objectIdFieldName = eventTable.ObjectIdFieldName;
            if (string.IsNullOrEmpty(objectIdFieldName))
            {
                objectIdFieldName = "OID";
            }

            string idFieldName = eventTable.EventIdFieldName;

            if (!eventTable.IsPointEvent)
            {
                // Without a TVD the current time is used, so the repository works with the events
                // in effect now.
                foreach (LineEvent lineEvent in new LineEventRepository(eventT, eventTable, tvd ?? DateTime.Now, false).GetMultipleAsList(queryFilter, true, null, 100))
                {
                    // Events outside the selected object ids are ignored; a null set lets every
                    // event through.
                    if (selectedEventOids == null || selectedEventOids.Contains(lineEvent.ObjectId))
                    {
                        // Events with no route id cannot be attached to a route, so they are
                        // reported as a warning and skipped.
                        if (lineEvent == null || string.IsNullOrEmpty(lineEvent.RouteId))
                        {
                            if (gpMessages != null && lineEvent != null)
                            {
                                gpMessages.AddWarning(string.Format(Resources.EventWithEmptyRouteID, objectIdFieldName,
                                                                    lineEvent.ObjectId, idFieldName, lineEvent.EventId));
                            }
                            
                            continue;
                        }
                        
                        // The existing value is cast to the list type matching the event kind and
                        // appended; new routes get a fresh list.
                        if (_eventCache.ContainsKey(lineEvent.RouteId))
                        {
                            (_eventCache[lineEvent.RouteId] as List<LineEvent>).Add(lineEvent);
                        }
                        else
                        {
                            _eventCache.Add(lineEvent.RouteId, new List<LineEvent>(){ lineEvent });
                        }
                    }
                }
            }
            else
            {
                // Same flow as the line-event branch, but the cache values are lists of point
                // events.
                foreach (PointEvent pointEvent in new PointEventRepository(eventT, eventTable, tvd ?? DateTime.Now, false).GetMultipleAsList(queryFilter, true, null, 100))
                {
                    if (selectedEventOids == null || selectedEventOids.Contains(pointEvent.ObjectId))
                    {
                        if (pointEvent == null || string.IsNullOrEmpty(pointEvent.RouteId))
                        {
                            if (gpMessages != null && pointEvent != null)
                            {
                                gpMessages.AddWarning(string.Format(Resources.EventWithEmptyRouteID, objectIdFieldName,
                                                                    pointEvent.ObjectId, idFieldName, pointEvent.EventId));
                            }
                            
                            continue;
                        }
                        
                        if (_eventCache.ContainsKey(pointEvent.RouteId))
                        {
                            (_eventCache[pointEvent.RouteId] as List<PointEvent>).Add(pointEvent);
                        }
                        else
                        {
                            _eventCache.Add(pointEvent.RouteId, new List<PointEvent>() { pointEvent });
                        }
                    }
                }
            }

            // Marked only after a full load, so an exception earlier leaves the cache marked
            // empty.
            _eventCacheEmpty = false;
        }

        /// <summary>
        /// Loads the calibration points of the chosen network, limited to the routes keyed in
        /// _cpCache, grouping them by route id; runs only once per instance.
        /// </summary>
        protected void PopulateCPCache(Lrs lrs, Network network, DateTime? tvd)
        {
            if (!_cpCacheEmpty)
            {
                return;
            }

            List<string> routeIds = new List<string>(_cpCache.Keys);

            bool isStringType = lrs.CalibrationPointFeatureClass.Fields.IsStringFieldType(lrs.FieldNames.CalibrationPoint.RouteId);
            IQueryFilter queryFilter = new QueryFilterClass();
            queryFilter.WhereClause = "";
            for (int i = 0; i < routeIds.Count; i++)
            {
                queryFilter.WhereClause += lrs.FieldNames.CalibrationPoint.RouteId + "=" + routeIds[i].EscapeSingleQuotes().Enquote(
                    isStringType) + ((i == routeIds.Count - 1) ? "" : " OR ");
            }

            // The network filter is always applied; for network 3 with keys R1 and R2 the clause
            // becomes "NetworkId=3 AND (RouteId=R1 OR RouteId=R2)" with the LRS's own field names
            // and quoting. With no keys, all points of the network are loaded.
            queryFilter.WhereClause = (routeIds.Count > 0)
                                          ? lrs.FieldNames.CalibrationPoint.NetworkId + "=" + network.NetworkId +
                                            " AND (" + queryFilter.WhereClause + ")"
                                          : lrs.FieldNames.CalibrationPoint.NetworkId + "=" + network.NetworkId;

            // The TVD is passed as given, null included, unlike PopulateEventCache, which
            // substitutes the current time.
            var cpRep = new CalibrationPointRepository(lrs, false) { TemporalViewDate = tvd };
            foreach (var calibrationPoint in cpRep.GetMultipleAsList(queryFilter, true, null, 100))
            {
                if (_cpCache.ContainsKey(calibrationPoint.RouteId))
                {
                    _cpCache[calibrationPoint.RouteId].Add(calibrationPoint);
                }
                else
                {
                    _cpCache.Add(calibrationPoint.RouteId, new List<CalibrationPoint>() {calibrationPoint});
                }
            }

            _cpCacheEmpty = false;
        }

        /// <summary>
        /// Lists the route ids the user narrowed the network layer to, first from the selection,
        /// else from all features matching the layer's definition expression. Null means no layer
        /// or an error; either result may be empty, and ParseParameters treats null and empty both
        /// as all routes.
        /// </summary>
        private List<string> GetSelectedRoutes(ILayer networkLayer, Network network)
        {
            try
            {
                if (networkLayer == null)
                {
                    return null;
                }

                var featureSelection = networkLayer as IFeatureSelection;
                // A selection takes priority over the definition expression.
                if (featureSelection.SelectionSet.Count > 0)
                {
                    using (var comReleaser = new ComReleaser())
                    {
                        ICursor cursor;
                        featureSelection.SelectionSet.Search(null, true, out cursor);
                        comReleaser.ManageLifetime(cursor);

                        List<string> selectedRouteIds = new List<string>();

                        int routeIdIndex = -1;
                        IRow row;
                        while ((row = cursor.Next()) != null)
                        {
                            // The route id field index is looked up on the first row only and
                            // reused; if the field is missing, no ids are collected.
                            if (routeIdIndex == -1)
                            {
                                routeIdIndex = row.Fields.FindField(network.PersistedFeatureClassRouteIdFieldName);
                            }

                            if (routeIdIndex >= 0)
                            {
                                var rid = row.get_Value(routeIdIndex);
                                // Null, DBNull and empty ids are skipped, so blank rows never
                                // become route filters.
                                if (rid != System.DBNull.Value && rid != null && !string.IsNullOrEmpty(rid.ToString()))
                                {
                                    selectedRouteIds.Add(rid.ToString());
                                }
                            }
                        }

                        return selectedRouteIds;
                    }
                }
                else
                {
                    var definitionExpressionLayer = networkLayer as IFeatureLayerDefinition;
                    using (var comReleaser = new ComReleaser())
                    {
                        IFeatureClass curNetworkFC = (networkLayer as IFeatureLayer).FeatureClass;

                        IQueryFilter query = new QueryFilterClass();
                        // An empty definition expression matches every feature, so every route id
                        // in the class is collected.
                        query.WhereClause = definitionExpressionLayer.DefinitionExpression;

                        var featureCursor = curNetworkFC.Search(query, true);
                        comReleaser.ManageLifetime(featureCursor);

                        List<string> selectedRouteIds = new List<string>();

                        int routeIdIndex = -1;
                        IFeature feature;
                        while ((feature = featureCursor.NextFeature()) != null)
                        {
                            if (routeIdIndex == -1)
                            {
                                routeIdIndex = feature.Fields.FindField(network.PersistedFeatureClassRouteIdFieldName);
                            }
                            
                            if (routeIdIndex >= 0)
                            {
                                var rid = feature.get_Value(routeIdIndex);
                                if (rid != System.DBNull.Value && rid != null && !string.IsNullOrEmpty(rid.ToString()))
                                {
                                    selectedRouteIds.Add(rid.ToString());
                                }
                            }
                        }

                        return selectedRouteIds;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.InfoException("GetSelectedRoutes() failed: " + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the object ids the user narrowed the event layer to, from the selection or,
        /// failing that, from the definition expression. Null means no restriction (no layer, no
        /// expression, or an error).
        /// </summary>
        private HashSet<int> GetSelectedEvents(ILayer eventLayer)
        {
            try
            {
                if (eventLayer == null)
                {
                    return null;
                }

                var featureSelection = eventLayer as IFeatureSelection;
                if (featureSelection.SelectionSet.Count > 0)
                {
                    using (var comReleaser = new ComReleaser())
                    {
                        ICursor cursor;
                        featureSelection.SelectionSet.Search(null, true, out cursor);
                        comReleaser.ManageLifetime(cursor);

                        HashSet<int> selectedOIDs = new HashSet<int>();

                        IRow row;
                        while ((row = cursor.Next()) != null)
                        {
                            selectedOIDs.Add(row.OID);
                        }

                        return selectedOIDs;
                    }
                }
                else
                {
                    var definitionExpressionLayer = eventLayer as IFeatureLayerDefinition;
                    // With neither a selection nor an expression, null signals that all events are
                    // used.
                    if (definitionExpressionLayer.DefinitionExpression.Length == 0)
                    {
                        return null;
                    }

                    using (var comReleaser = new ComReleaser())
                    {
                        IFeatureClass eventFC = (eventLayer as IFeatureLayer).FeatureClass;

                        IQueryFilter query = new QueryFilterClass();
                        query.WhereClause = definitionExpressionLayer.DefinitionExpression;

                        var featureCursor = eventFC.Search(query, true);
                        comReleaser.ManageLifetime(featureCursor);

                        HashSet<int> selectedOIDs = new HashSet<int>();

                        IFeature feature;
                        while ((feature = featureCursor.NextFeature()) != null)
                        {
                            selectedOIDs.Add(feature.OID);
                        }

                        // A filter matching no rows yields an empty set, and then no events pass
                        // the filter in PopulateEventCache.
                        return selectedOIDs;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.InfoException("GetSelectedEvents() failed: " + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Swaps the two values when both are set and from is larger; if either is null they stay
        /// as given.
        /// </summary>
        protected void OrderFromToMeasures(ref double? fromMeasure, ref double? toMeasure)
        {
            if (fromMeasure.HasValue && toMeasure.HasValue && fromMeasure.Value > toMeasure.Value)
            {
                var save = fromMeasure;
                fromMeasure = toMeasure;
                toMeasure = save;
            }
        }

        /// <summary>
        /// Returns the first non-NaN measure that MeasureIdentifier finds on the route at the
        /// point, or null when none is found or all found measures are NaN.
        /// </summary>
        protected double? GetMValue(Lrs lrs, IPolyline routeShape, IPoint point)
        {
            List<double> measures;
            double dist;
            new MeasureIdentifier(lrs, 9, false).GetMsAtPoint(routeShape, point, out measures, out dist);

            if (measures == null || measures.Count == 0)
            {
                return null;
            }

            foreach (var m in measures)
            {
                if (!Double.IsNaN(m))
                {
                    return m;
                }
            }

            return null;
        }

        /// <summary>
        /// Sets up step progress for rowCount steps, one step per row, from position 0. Nothing
        /// happens when the tracker has no step progressor or rowCount is zero or less.
        /// </summary>
        protected void InitStepProgressor(ITrackCancel trackCancel, int rowCount, string gpToolName)
        {
            var stepProgressor = trackCancel as IStepProgressor;
            if (stepProgressor != null && rowCount > 0)
            {
                stepProgressor.MinRange = 0;
                stepProgressor.MaxRange = rowCount;
                if (stepProgressor.MaxRange > 0)
                {
                    stepProgressor.StepValue = 1;
                }

                stepProgressor.Message = string.Format(Resources.ExecutingName, gpToolName);

                stepProgressor.Position = 0;
                stepProgressor.Show();
            }
        }

        #endregion

        /// <summary>
        /// Implemented by each tool to run its check with the values ParseParameters produced, in
        /// the same order; it returns a success flag.
        /// </summary>
        public abstract bool RunCheck(IGPMessages gpMessages, ITrackCancel trackCancel,
            IWorkspace workspace, Lrs lrs, Network network, DateTime? tvd, double? fromMeasure, double? toMeasure,
            double? tolerance, EventTable selectedEventTable, bool allRoutes, List<string> selectedRouteIds,
            HashSet<int> selectedEventOids, IWorkspace outputWorkspace, IFeatureDataset outputFeatureDataset,
            string outputFeatureClassName);
    }
}
