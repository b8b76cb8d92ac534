/*
 * Overlays the events of an LRS event layer with other events registered on the same network and
 * writes the split events to a new feature class. A geoprocessing tool builds its parameters with
 * CreateParameterInfo and refreshes the overlay choices with UpdateParameters; it then calls
 * ParseParameters and passes its out values into OverlayRouteEvents. In the event list, the first
 * entry is the input event and the rest are the overlays, in parameter order. OverlayRouteEvents
 * reads every overlay once into per-route lists and creates the output class; then, for each input
 * event, it runs SplitEvent, MergePieces and PieceShape before inserting the pieces. Position o of
 * a piece's id array, of the overlay field index list and of the overlay list all refer to the
 * same overlay event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.Transportation.DataValidation.Core;
using ESRI.Solutions.Transportation.DataValidation.UI.Geoprocessing;
using ESRI.Solutions.Transportation.DataValidation.UI.Properties;
using NLog;
using CoreResources = ESRI.Solutions.AdvancedLRS.Core.Properties.Resources;

namespace ESRI.Solutions.Transportation.DataValidation.UI.Controllers
{
    /// <summary>
    /// Controller of the Overlay Route Events tool (and of the report helper built on it). The
    /// events of an input event layer are overlaid with other events registered on the same LRS
    /// network: each input line event is split wherever an overlay event starts or ends along the
    /// route, and every piece (or input point event) is written to the output feature class with
    /// the input event's attributes and the event id of each overlay event covering it. Only the
    /// overlay events in force today take part (retired and future events do not). Neighbouring
    /// pieces of one input event that agree on all the dissolve fields are merged again.
    /// </summary>
    internal class RouteEventsOverlayerController
    {
        #region Private Fields

        /// <summary>
        /// One logger and one GPUtilities object are shared by all instances of the controller,
        /// since both fields are static.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private static readonly GPUtilities GpUtil = new GPUtilitiesClass();

        // These indexes must match the order in which CreateParameterInfo adds the parameters.
        private const int EventLayerParamIndex = 0;
        private const int OverlayEventsParamIndex = 1;
        private const int OutputFeatureClassParamIndex = 2;
        private const int DissolveFieldsParamIndex = 3;

        /// <summary>Separates the names in the overlay events and dissolve fields values.</summary>
        private static readonly char[] ListSeparators = { ';', ',' };

        private readonly IGPMessages _messages;

        #endregion

        #region Constructor

        /// <summary>
        /// The messages are where the overlay reports to; they may be null when the controller only
        /// builds or updates parameters.
        /// </summary>
        public RouteEventsOverlayerController(IGPMessages messages)
        {
            _messages = messages;
        }

        #endregion

        #region Parameters

        /// <summary>
        /// Builds the tool parameters: the input event layer, the names of the registered events to
        /// overlay (separated by ';', chosen from the events of the input's network), the output
        /// feature class, and the output fields to dissolve by (separated by ';').
        /// </summary>
        public IArray CreateParameterInfo()
        {
            try
            {
                // The order of the Add calls fixes each parameter's position, and the *ParamIndex
                // constants read them back by that position.
                IArray parameters = new ArrayClass();

                // Position 0: the required input event layer, built by the shared helper.
                parameters.Add(DataValidationGpUtilities.CreateEventLayerGpParameter(esriGPParameterType.esriGPParameterTypeRequired));

                // Position 1: an optional string holding the chosen overlay event names.
                IGPParameterEdit overlayEvents = new GPParameterClass
                {
                    DataType = new GPStringTypeClass(),
                    Value = new GPStringClass(),
                    Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                    DisplayName = Resources.EventLayers,
                    Name = "in_overlay_events",
                    ParameterType = esriGPParameterType.esriGPParameterTypeOptional
                };
                // The dependency refers to the event layer parameter by name, so this name has to
                // match the one the helper gives that parameter.
                overlayEvents.AddDependency("in_event_layer");
                // The coded value domain starts empty; UpdateParameters fills it with the event
                // names of the input's network.
                overlayEvents.Domain = new GPCodedValueDomainClass() as IGPDomain;
                parameters.Add(overlayEvents);

                // Position 2: the required output. The geometry type is left as esriGeometryNull
                // here; the created class takes the input shape field's geometry definition in
                // CreateOutputFeatureClass.
                parameters.Add(DataValidationGpUtilities.CreateOutputFeatureLayerGpParameter(esriGPParameterType.esriGPParameterTypeRequired,
                    esriGeometryType.esriGeometryNull, "out_feature", Resources.OutputEventLayer));

                // Position 3: an optional string of output field names; only names that turn out
                // to be overlay id fields change how pieces merge (see MergePieces).
                IGPParameterEdit dissolveFields = new GPParameterClass
                {
                    DataType = new GPStringTypeClass(),
                    Value = new GPStringClass(),
                    Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                    DisplayName = Resources.NetworkFields,
                    Name = "in_dissolve_fields",
                    ParameterType = esriGPParameterType.esriGPParameterTypeOptional
                };
                parameters.Add(dissolveFields);

                return parameters;
            }
            catch (Exception ex)
            {
                Logger.ErrorException("CreateParameterInfo() failed: " + ex.Message, ex);
                // On failure the error is logged and null is returned instead of a partial array.
                return null;
            }
        }

        /// <summary>
        /// Fills the overlay event choices with the registered events of the input event's
        /// network, other than the input event itself, sorted by name.
        /// </summary>
        public void UpdateParameters(IArray parameters)
        {
            try
            {
                // Both parameters are read by position. If either is missing, or the overlay
                // parameter has no coded value domain, nothing is changed.
                var eventParam = parameters.get_Element(EventLayerParamIndex) as IGPParameter;
                var overlayParam = parameters.get_Element(OverlayEventsParamIndex) as IGPParameter;
                var domain = overlayParam?.Domain as IGPCodedValueDomain;
                if (eventParam == null || domain == null)
                {
                    return;
                }

                // The old choices are cleared before the input is checked, so emptying or changing
                // the input layer also drops the choices of the previous network.
                domain.Empty();
                IGPValue eventValue = GpUtil.UnpackGPValue(eventParam);
                if (eventValue == null || eventValue.IsEmpty())
                {
                    return;
                }

                // Only the feature class matters here; the layer's query filter is discarded.
                GpUtil.DecodeFeatureLayer(eventValue, out IFeatureClass eventFc, out IQueryFilter _);
                // If the input is not registered as an LRS event, or its network cannot be found,
                // the choice list stays empty.
                if (eventFc == null ||
                    eventFc.GetLrsProperties(out Lrs _, out Network network, out EventTable eventTable, out IntersectionClass _) != LrsEntityType.Event ||
                    network == null)
                {
                    return;
                }

                // The input event is left out by a case-insensitive name match, and Distinct keeps
                // one entry per name; each name is both the code and the shown value. Example:
                // network events Speed, Pavement and Speed with input Pavement give the single
                // choice Speed.
                network.EventTables
                    .Where(evt => evt != null && !string.Equals(evt.Name, eventTable?.Name, StringComparison.OrdinalIgnoreCase))
                    .Select(evt => evt.Name)
                    .Distinct()
                    .OrderBy(name => name)
                    .ToList()
                    .ForEach(name => domain.AddStringCode(name, name));
            }
            catch (Exception ex)
            {
                // Failures are only logged at info level, and the domain keeps whatever it held
                // when the exception occurred.
                Logger.InfoException("UpdateParameters() failed: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Reads the tool parameters and reports each to the messages. Returns false, after adding
        /// an error, when the input is not an LRS event layer, an overlay event is not registered on
        /// its network, or the output cannot be resolved. continueToProcess is false (with a true
        /// return) when the input layer holds no events to overlay.
        /// </summary>
        public bool ParseParameters(IArray parameters,
            IGPMessages messages,
            out IFeatureLayer eventLayer,
            out IFeatureClass eventData,
            out Lrs lrs,
            out Network network,
            out IQueryFilter eventQueryFilter,
            out IList<string> selectedEventNames,
            out IList<EventFeatureClassLrsProperties> eventFeatureClassLrsList,
            out IWorkspace outputWorkspace,
            out IFeatureDataset outputFeatureDataset,
            out string outputFeatureClassName,
            out IGPValue dissolveFieldsValue,
            out bool continueToProcess)
        {
            // Every out value gets a default first, so the early returns below leave no value
            // unassigned; the two lists start empty rather than null.
            eventLayer = null;
            eventData = null;
            lrs = null;
            network = null;
            eventQueryFilter = null;
            selectedEventNames = new List<string>();
            eventFeatureClassLrsList = new List<EventFeatureClassLrsProperties>();
            outputWorkspace = null;
            outputFeatureDataset = null;
            outputFeatureClassName = null;
            dissolveFieldsValue = null;
            continueToProcess = false;

            try
            {
                // Input event layer
                var param = parameters.get_Element(EventLayerParamIndex) as IGPParameter;
                IGPValue gpValue = GpUtil.UnpackGPValue(param);
                // DecodeFeatureLayer gives both the feature class and the layer's filter, so a
                // selection or definition query on the layer limits which events are read and
                // counted later.
                GpUtil.DecodeFeatureLayer(gpValue, out eventData, out eventQueryFilter);
                try
                {
                    // DecodeLayer is tried on its own because the value may be a feature class
                    // path rather than a layer.
                    eventLayer = GpUtil.DecodeLayer(gpValue) as IFeatureLayer;
                }
                catch (Exception)
                {
                    // A feature class path is not a layer; the layer stays null.
                }

                EventTable eventTable;
                // GetLrsProperties must classify the class as an Event and give the LRS, network
                // and event registration. Any missing part stops the tool with one error that
                // echoes the given value, or the Null text when there is none.
                if (eventData == null ||
                    eventData.GetLrsProperties(out lrs, out network, out eventTable, out IntersectionClass _) != LrsEntityType.Event ||
                    lrs == null || network == null || eventTable == null)
                {
                    messages.AddError(0, string.Format(Resources.EventTableLayerValue, gpValue == null ? CoreResources.Null : gpValue.GetAsText()));
                    return false;
                }

                messages.AddMessage(string.Format(Resources.EventTableLayerValue, gpValue.GetAsText()));
                messages.AddMessage(string.Format(Resources.LRSName, lrs.Name));
                messages.AddMessage(string.Format(Resources.NetworkName, network.Name));

                // The input event goes first in the list; OverlayRouteEvents reads index 0 as the
                // input and treats the rest as overlays.
                eventFeatureClassLrsList.Add(new EventFeatureClassLrsProperties
                {
                    FeatureClass = eventData,
                    Lrs = lrs,
                    ParentNetwork = network,
                    EventTable = eventTable,
                    QueryFilter = eventQueryFilter
                });

                // Overlay events: each must be registered on the input event's network.
                param = parameters.get_Element(OverlayEventsParamIndex) as IGPParameter;
                gpValue = GpUtil.UnpackGPValue(param);
                // Names come from SplitList, so quotes and spaces around them are ignored; each
                // must match a registration of the input's network, ignoring case.
                foreach (string name in SplitList(gpValue))
                {
                    Network eventNetwork = network;
                    // Only the input's own network is searched, so an event registered on another
                    // network is reported as not registered.
                    EventTable overlayTable = network.EventTables.FirstOrDefault(evt => string.Equals(evt.Name, name, StringComparison.OrdinalIgnoreCase));
                    if (overlayTable == null)
                    {
                        messages.AddError(0, string.Format(Resources.EventNotRegistered, name, network.Name));
                        return false;
                    }

                    // The same error is given when the registration exists but its feature class
                    // does not open, and the tool stops at the first failing name.
                    IFeatureClass overlayFc = OpenEventFeatureClass(lrs, overlayTable);
                    if (overlayFc == null)
                    {
                        messages.AddError(0, string.Format(Resources.EventNotRegistered, name, network.Name));
                        return false;
                    }

                    // The registered name is kept, not the typed one, so its case follows the
                    // registration. A name given twice is added twice and yields two id columns.
                    selectedEventNames.Add(overlayTable.Name);
                    eventFeatureClassLrsList.Add(new EventFeatureClassLrsProperties
                    {
                        FeatureClass = overlayFc,
                        Lrs = lrs,
                        ParentNetwork = eventNetwork,
                        EventTable = overlayTable
                    });
                }

                messages.AddMessage(string.Format(Resources.SelectedEventsCount, selectedEventNames.Count));

                // Output feature class
                param = parameters.get_Element(OutputFeatureClassParamIndex) as IGPParameter;
                gpValue = GpUtil.UnpackGPValue(param);
                // The output path is split at its last backslash or slash. Example:
                // C:\data\out.gdb\Overlay gives the class name Overlay and the workspace path
                // C:\data\out.gdb; a path with no separator, or one ending in a separator, is
                // rejected.
                string outputText = gpValue == null ? null : gpValue.GetAsText();
                int separator = string.IsNullOrEmpty(outputText) ? -1 : outputText.LastIndexOfAny(new[] { '\\', '/' });
                if (separator == -1 || separator == outputText.Length - 1)
                {
                    messages.AddError(0, string.Format(Resources.OutputFeatureClassName, CoreResources.Null));
                    return false;
                }

                outputFeatureClassName = outputText.Substring(separator + 1);
                string workspacePath = outputText.Substring(0, separator);
                messages.AddMessage(string.Format(Resources.OutputFeatureClassName, outputFeatureClassName));

                // When the name object places the class in a feature dataset, the workspace is
                // that dataset's, and the class is later created inside the dataset.
                var featureClassName = GpUtil.CreateFeatureClassName(outputText);
                if (featureClassName != null && featureClassName.FeatureDatasetName != null)
                {
                    outputFeatureDataset = ((IName)featureClassName.FeatureDatasetName).Open() as IFeatureDataset;
                    outputWorkspace = outputFeatureDataset?.Workspace;
                }
                else
                {
                    // Otherwise the workspace is opened from the name object, or from the path
                    // when that fails.
                    outputWorkspace = OpenOutputWorkspace(featureClassName, workspacePath);
                }

                if (outputWorkspace == null)
                {
                    messages.AddError(0, string.Format(Resources.OutputWorkspaceName, CoreResources.Null));
                    return false;
                }

                messages.AddMessage(string.Format(Resources.OutputWorkspaceName, outputWorkspace.PathName));

                // Dissolve fields
                param = parameters.get_Element(DissolveFieldsParamIndex) as IGPParameter;
                // The dissolve value is passed on unparsed; OverlayRouteEvents splits it and looks
                // the names up in the output class.
                dissolveFieldsValue = GpUtil.UnpackGPValue(param);

                // The count uses the layer's filter. An input with no matching events still
                // succeeds, but continueToProcess is false, so only an empty output is created.
                int eventCount = eventData.FeatureCount(eventQueryFilter);
                messages.AddMessage(string.Format(Resources.EventToProcessCount, eventCount));
                continueToProcess = eventCount > 0;
                return true;
            }
            catch (Exception ex)
            {
                // Any exception is logged and reported as a parameter error, and the out values
                // keep whatever was set before it.
                Logger.InfoException("ParseParameters() failed: " + ex.Message, ex);
                messages.AddError(0, string.Format(Resources.ProcessToolParametersError, ex.Message));
                return false;
            }
        }

        #endregion

        #region Overlay

        /// <summary>
        /// Runs the overlay with the values from ParseParameters and writes the output feature
        /// class. Returns false after adding an error when it fails or is cancelled.
        /// </summary>
        public bool OverlayRouteEvents(ITrackCancel trackCancel,
            IGPEnvironmentManager envMgr,
            IGPMessages messages,
            IFeatureLayer eventLayer,
            IFeatureClass eventData,
            Lrs lrs,
            Network network,
            IQueryFilter eventQueryFilter,
            IList<string> selectedEventNames,
            IList<EventFeatureClassLrsProperties> eventFeatureClassLrsList,
            IWorkspace outputWorkspace,
            IFeatureDataset outputFeatureDataset,
            string outputFeatureClassName,
            IGPValue dissolveFieldsValue,
            bool continueToProcess)
        {
            try
            {
                // Index 0 is the input event and the rest are the overlays, as ParseParameters
                // builds the list; this order ties each overlay to its output id field.
                EventTable inputTable = eventFeatureClassLrsList[0].EventTable;
                List<EventFeatureClassLrsProperties> overlays = eventFeatureClassLrsList.Skip(1).ToList();

                // Read the overlay events once, grouped by route.
                var overlayEvents = new List<Dictionary<string, List<OverlayEvent>>>();
                // Each overlay feature class is read completely once into a route id lookup, so
                // memory grows with the overlays but input events need no further queries.
                foreach (var overlay in overlays)
                {
                    // The LRS workspace is handed on for the temporal filter that
                    // ReadOverlayEvents may add.
                    overlayEvents.Add(ReadOverlayEvents(overlay.FeatureClass, overlay.EventTable, (IWorkspace)lrs.FeatureWorkspace));
                }

                // An existing output is replaced only when the environment allows overwriting.
                var settings = envMgr as IGeoProcessorSettings;
                var workspace2 = outputWorkspace as IWorkspace2;
                // This check is made only when the environment exposes IGeoProcessorSettings and
                // the workspace supports IWorkspace2; otherwise an existing class is deleted by
                // CreateOutputFeatureClass without it.
                if (settings != null && !settings.OverwriteOutput && workspace2 != null &&
                    workspace2.get_NameExists(esriDatasetType.esriDTFeatureClass, outputFeatureClassName))
                {
                    messages.AddError(0, Resources.OutputFeatureClassAlreadyExists);
                    return false;
                }

                // The three index lists come back parallel: inputFieldIndexes[i] in the input
                // matches outputFieldIndexes[i] in the output, and overlayFieldIndexes[o] is the
                // id field of overlays[o].
                IFeatureClass outputFc = CreateOutputFeatureClass(outputWorkspace, outputFeatureDataset, outputFeatureClassName, eventData, overlays,
                                                                  out List<int> inputFieldIndexes, out List<int> outputFieldIndexes, out List<int> overlayFieldIndexes);
                if (outputFc == null)
                {
                    messages.AddError(0, Resources.CannotCreateOrOpenOutputFeatureClass);
                    return false;
                }

                // The output exists before this point, so an input with no events still leaves an
                // empty feature class and counts as success.
                if (!continueToProcess)
                {
                    return true;
                }

                // Field positions are resolved once from the registration's field names. A point
                // event, or one with no to-measure field, has idxTo -1 and then uses its
                // from-measure as its to-measure.
                int idxRouteId = eventData.Fields.FieldIndex(inputTable.RouteIdFieldName);
                int idxEventId = string.IsNullOrEmpty(inputTable.EventIdFieldName) ? -1 : eventData.Fields.FieldIndex(inputTable.EventIdFieldName);
                int idxFrom = eventData.Fields.FieldIndex(inputTable.FromMeasureFieldName);
                int idxTo = inputTable.IsPointEvent || string.IsNullOrEmpty(inputTable.ToMeasureFieldName) ? -1 : eventData.Fields.FieldIndex(inputTable.ToMeasureFieldName);
                // The measure fields are written only if the output has them, that is, if they
                // were copied as editable input fields.
                int idxOutFrom = outputFc.Fields.FieldIndex(inputTable.FromMeasureFieldName);
                int idxOutTo = idxTo < 0 ? -1 : outputFc.Fields.FieldIndex(inputTable.ToMeasureFieldName);
                // Dissolve names that are not output fields are dropped without a message.
                List<int> dissolveIndexes = SplitList(dissolveFieldsValue)
                    .Select(name => outputFc.Fields.FieldIndex(name))
                    .Where(index => index >= 0)
                    .ToList();

                var stepProgressor = trackCancel as IStepProgressor;
                if (stepProgressor != null)
                {
                    stepProgressor.MinRange = 0;
                    // The progressor range is a second count with the same filter, with one step
                    // per input event, skipped ones included.
                    stepProgressor.MaxRange = eventData.FeatureCount(eventQueryFilter);
                    stepProgressor.StepValue = 1;
                    stepProgressor.Position = 0;
                    stepProgressor.Message = string.Format(Resources.ExecutingName, Resources.OverlayRouteEvents);
                    stepProgressor.Show();
                }

                int written = 0;
                // The ComReleaser frees the cursors and buffer when the block ends, including on
                // the early return on cancel.
                using (var comReleaser = new ComReleaser())
                {
                    // Insert(true) gives a buffered insert cursor and one feature buffer is
                    // reused: each piece overwrites the buffer's values before InsertFeature, and
                    // Flush at the end writes what is still buffered.
                    IFeatureCursor insertCursor = outputFc.Insert(true);
                    comReleaser.ManageLifetime(insertCursor);
                    IFeatureBuffer buffer = outputFc.CreateFeatureBuffer();
                    comReleaser.ManageLifetime(buffer);

                    IFeatureCursor eventCursor = eventData.Search(eventQueryFilter, false);
                    comReleaser.ManageLifetime(eventCursor);
                    IFeature eventFeature;
                    while ((eventFeature = eventCursor.NextFeature()) != null)
                    {
                        // Cancellation is checked once per input event; on cancel the method
                        // returns false with an error and the output class stays in place.
                        if (trackCancel != null && !trackCancel.Continue())
                        {
                            messages.AddError(0, Resources.ToolCancelledBeforeFinishing);
                            return false;
                        }

                        // An event missing its route id or a measure is skipped with a warning
                        // naming its object id and, when there is an event id field, its event id.
                        string routeId = eventFeature.get_Value(idxRouteId).ToNullableString();
                        double? from = ToNullableDouble(eventFeature.get_Value(idxFrom));
                        double? to = idxTo < 0 ? from : ToNullableDouble(eventFeature.get_Value(idxTo));
                        if (string.IsNullOrEmpty(routeId) || !from.HasValue || !to.HasValue)
                        {
                            messages.AddWarning(string.Format(Resources.EventWithEmptyRouteID, eventData.OIDFieldName, eventFeature.OID,
                                                              inputTable.EventIdFieldName, idxEventId < 0 ? null : eventFeature.get_Value(idxEventId)));
                            stepProgressor?.Step();
                            continue;
                        }

                        // SplitEvent gives the pieces with their overlay ids and MergePieces joins
                        // neighbours by the dissolve fields; each remaining piece becomes one
                        // output feature.
                        foreach (Piece piece in MergePieces(SplitEvent(routeId, from.Value, to.Value, overlayEvents), dissolveIndexes, outputFieldIndexes, overlayFieldIndexes))
                        {
                            // Input attributes first, then the overlay event ids, then the measures
                            // and shape of the piece.
                            for (int i = 0; i < inputFieldIndexes.Count; i++)
                            {
                                // The same input values are written for every piece of this event.
                                buffer.set_Value(outputFieldIndexes[i], eventFeature.get_Value(inputFieldIndexes[i]));
                            }

                            for (int o = 0; o < overlayFieldIndexes.Count; o++)
                            {
                                // A piece with no covering event of overlay o gets DBNull in that
                                // id field.
                                buffer.set_Value(overlayFieldIndexes[o], piece.OverlayIds[o] ?? (object)DBNull.Value);
                            }

                            if (idxOutFrom >= 0)
                            {
                                buffer.set_Value(idxOutFrom, piece.From);
                            }

                            if (idxOutTo >= 0)
                            {
                                buffer.set_Value(idxOutTo, piece.To);
                            }

                            // ShapeCopy is taken for each piece, and the event's full from and to
                            // are passed so that PieceShape can tell when the piece is the whole
                            // event.
                            buffer.Shape = PieceShape(eventFeature.ShapeCopy, from.Value, to.Value, piece);
                            insertCursor.InsertFeature(buffer);
                            written++;
                        }

                        stepProgressor?.Step();
                    }

                    insertCursor.Flush();
                }

                // The message shows the class name with the number of features written in
                // brackets, for example Overlay (42).
                messages.AddMessage(string.Format(Resources.OutputEventLayerFeatureClassValue, outputFeatureClassName + " (" + written + ")"));
                return true;
            }
            catch (Exception ex)
            {
                Logger.InfoException("OverlayRouteEvents() failed: " + ex.Message, ex);
                messages.AddError(0, string.Format(Resources.OverlayRouteEventsError, ex.Message));
                return false;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>An overlay event on a route: its id and measure range (from &lt;= to).</summary>
        private class OverlayEvent
        {
            public string EventId;
            public double From;
            public double To;
        }

        /// <summary>A piece of an input event and the id of each overlay event covering it (null where none does).</summary>
        private class Piece
        {
            /// <summary>
            /// From and To follow the input event's direction, so From is greater than To for a
            /// descending event; OverlayIds has one entry per overlay, in overlay order.
            /// </summary>
            public double From;
            public double To;
            public string[] OverlayIds;
        }

        /// <summary>The names in a ';'-separated list value.</summary>
        private static IEnumerable<string> SplitList(IGPValue value)
        {
            // A null or empty value gives no names.
            if (value == null || value.IsEmpty())
            {
                return Enumerable.Empty<string>();
            }

            // Splits on ';' or ',', then trims spaces and single quotes and drops empty names.
            // Example: 'Speed'; Pavement,, gives Speed and Pavement.
            return value.GetAsText().Split(ListSeparators, StringSplitOptions.RemoveEmptyEntries)
                .Select(name => name.Trim().Trim('\''))
                .Where(name => name.Length > 0);
        }

        private static double? ToNullableDouble(object value)
        {
            if (value == null || value is DBNull)
            {
                return null;
            }

            return Convert.ToDouble(value);
        }

        /// <summary>The feature class of a registered event in its LRS workspace; null when it cannot be opened.</summary>
        private static IFeatureClass OpenEventFeatureClass(Lrs lrs, EventTable eventTable)
        {
            try
            {
                // The class name is the LRS user schema prefix plus the local table name of the
                // registration's feature class name. Any failure is logged and gives null, which
                // ParseParameters reports as not registered.
                return lrs.FeatureWorkspace.OpenFeatureClass(lrs.UserSchemaPrefix + eventTable.FeatureClassName.GetLocalTableName(true));
            }
            catch (Exception ex)
            {
                Logger.InfoException("OpenEventFeatureClass() failed for " + eventTable.Name + ": " + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Opens the workspace of the output: through the name object when it can be opened that
        /// way, otherwise from the path.
        /// </summary>
        private static IWorkspace OpenOutputWorkspace(IFeatureClassName featureClassName, string workspacePath)
        {
            try
            {
                // Each step may yield null, and a null or failing name object falls back to the
                // path below.
                var workspaceName = (featureClassName as IDatasetName)?.WorkspaceName as IName;
                var workspace = workspaceName?.Open() as IWorkspace;
                if (workspace != null)
                {
                    return workspace;
                }
            }
            catch (Exception ex)
            {
                Logger.Debug("OpenOutputWorkspace(): the name object did not open: " + ex.Message);
            }

            // The fallback also covers a null name object from CreateFeatureClassName.
            return DataValidationUtilities.GetWorkspace(workspacePath);
        }

        /// <summary>
        /// The events of an overlay feature class that are in force today, grouped by route id;
        /// point events have from equal to to.
        /// </summary>
        private static Dictionary<string, List<OverlayEvent>> ReadOverlayEvents(IFeatureClass featureClass, EventTable eventTable, IWorkspace lrsWorkspace)
        {
            var result = new Dictionary<string, List<OverlayEvent>>();
            // If the route id or from-measure field is not found, the overlay contributes no
            // events rather than failing.
            int idxRouteId = featureClass.Fields.FieldIndex(eventTable.RouteIdFieldName);
            int idxEventId = string.IsNullOrEmpty(eventTable.EventIdFieldName) ? -1 : featureClass.Fields.FieldIndex(eventTable.EventIdFieldName);
            int idxFrom = featureClass.Fields.FieldIndex(eventTable.FromMeasureFieldName);
            int idxTo = eventTable.IsPointEvent || string.IsNullOrEmpty(eventTable.ToMeasureFieldName) ? -1 : featureClass.Fields.FieldIndex(eventTable.ToMeasureFieldName);
            if (idxRouteId < 0 || idxFrom < 0)
            {
                return result;
            }

            using (var comReleaser = new ComReleaser())
            {
                IQueryFilter filter = new QueryFilterClass();
                // A temporal filter is added only when both date fields are named; without them
                // every feature of the class is read.
                if (!string.IsNullOrEmpty(eventTable.FromDateFieldName) && !string.IsNullOrEmpty(eventTable.ToDateFieldName))
                {
                    new TemporalViewDateImplementation(eventTable.FromDateFieldName, eventTable.ToDateFieldName, null, lrsWorkspace).AddTemporalFilter(filter);
                }

                // A recycling cursor is used, and values are copied out of each feature before the
                // next call.
                IFeatureCursor cursor = featureClass.Search(filter, true);
                comReleaser.ManageLifetime(cursor);
                IFeature feature;
                while ((feature = cursor.NextFeature()) != null)
                {
                    string routeId = feature.get_Value(idxRouteId).ToNullableString();
                    double? from = ToNullableDouble(feature.get_Value(idxFrom));
                    double? to = idxTo < 0 ? from : ToNullableDouble(feature.get_Value(idxTo));
                    // Events without a route id or a measure are skipped silently.
                    if (string.IsNullOrEmpty(routeId) || !from.HasValue || !to.HasValue)
                    {
                        continue;
                    }

                    // GetOrAdd creates the route's list on first use. The id falls back to the
                    // object id when the registration has no event id field. Measures are stored
                    // low to high, so an event recorded from 8 to 3 is kept as 3 to 8.
                    result.GetOrAdd(routeId).Add(new OverlayEvent
                    {
                        EventId = idxEventId < 0 ? feature.OID.ToString() : feature.get_Value(idxEventId).ToNullableString(),
                        From = Math.Min(from.Value, to.Value),
                        To = Math.Max(from.Value, to.Value)
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// Splits the range of an input event at every overlay event end inside it and notes, for
        /// each piece, the first overlay event of each overlay that covers it. A point event gives
        /// one piece.
        /// </summary>
        private static List<Piece> SplitEvent(string routeId, double from, double to, List<Dictionary<string, List<OverlayEvent>>> overlayEvents)
        {
            // The work is done on the ascending range, and the direction is restored at the end.
            double low = Math.Min(from, to), high = Math.Max(from, to);
            // The lists are kept in overlay order, with an empty list for a route the overlay has
            // no events on, so the id arrays stay aligned with the overlay fields.
            var routeEvents = overlayEvents
                .Select(byRoute => byRoute.TryGetValue(routeId, out List<OverlayEvent> list) ? list : new List<OverlayEvent>())
                .ToList();

            // Break points are the event's ends plus every overlay end strictly inside them, and
            // the sorted set drops duplicates. Example: an event from 0 to 10 with overlay A at 2
            // to 5 and overlay B at 4 to 12 gives breaks 0, 2, 4, 5 and 10.
            var breaks = new SortedSet<double> { low, high };
            foreach (var list in routeEvents)
            {
                foreach (var evt in list)
                {
                    if (evt.From > low && evt.From < high) breaks.Add(evt.From);
                    if (evt.To > low && evt.To < high) breaks.Add(evt.To);
                }
            }

            var points = breaks.ToList();
            var pieces = new List<Piece>();
            // N breaks give N-1 pieces; a point event has one break and gives a single zero-length
            // piece.
            int count = Math.Max(1, points.Count - 1);
            for (int i = 0; i < count; i++)
            {
                double pieceFrom = points[i];
                double pieceTo = points.Count > 1 ? points[i + 1] : points[i];
                // Coverage is tested at the midpoint with open bounds, so an overlay that only
                // touches a piece's end does not count. In the example, the mids 1, 3, 4.5 and 7.5
                // put A on the second and third pieces and B on the third and fourth.
                double mid = (pieceFrom + pieceTo) / 2;
                // Only the first covering event of each overlay is noted. For a zero-length piece
                // the bounds are closed, so a point at 5 counts as covered by an overlay from 2 to
                // 5.
                pieces.Add(new Piece
                {
                    From = pieceFrom,
                    To = pieceTo,
                    OverlayIds = routeEvents
                        .Select(list => list.FirstOrDefault(evt => pieceFrom == pieceTo
                                                                   ? evt.From <= mid && mid <= evt.To
                                                                   : evt.From < mid && mid < evt.To)?.EventId)
                        .ToArray()
                });
            }

            // A descending event keeps its direction: its pieces run from the higher measure.
            if (from > to)
            {
                // Reversing and then swapping turns the ascending pieces 0-2 and 2-4 of an event
                // recorded from 4 to 0 into 4-2 and 2-0.
                pieces.Reverse();
                pieces.ForEach(p =>
                {
                    double swap = p.From;
                    p.From = p.To;
                    p.To = swap;
                });
            }

            return pieces;
        }

        /// <summary>
        /// Merges neighbouring pieces when dissolve fields are given and the pieces agree on every
        /// dissolve field that is an overlay event id field (the input attributes are the same for
        /// all pieces of one event).
        /// </summary>
        private static List<Piece> MergePieces(List<Piece> pieces, List<int> dissolveIndexes, List<int> outputFieldIndexes, List<int> overlayFieldIndexes)
        {
            // Without dissolve fields, or with a single piece, every piece is kept as it is.
            if (dissolveIndexes.Count == 0 || pieces.Count < 2)
            {
                return pieces;
            }

            // Only dissolve fields that are overlay id fields are compared; input fields hold the
            // same value on all pieces. If none of the dissolve fields is an id field, the list is
            // empty and all touching pieces merge into one.
            var overlayPositions = dissolveIndexes
                .Select(index => overlayFieldIndexes.IndexOf(index))
                .Where(position => position >= 0)
                .ToList();
            var merged = new List<Piece> { pieces[0] };
            for (int i = 1; i < pieces.Count; i++)
            {
                Piece last = merged[merged.Count - 1];
                Piece next = pieces[i];
                // Pieces merge only when they touch and agree on every compared id. Example:
                // dissolving on A_ID joins pieces with ids (A1, B1) and (A1, null) into one piece
                // with (A1, null).
                if (last.To == next.From && overlayPositions.All(p => last.OverlayIds[p] == next.OverlayIds[p]))
                {
                    last.To = next.To;
                    // After a merge, an id that was not compared is kept only if both pieces had
                    // it, otherwise it becomes null, so the merged piece names no overlay that
                    // covered only part of it.
                    for (int p = 0; p < last.OverlayIds.Length; p++)
                    {
                        if (last.OverlayIds[p] != next.OverlayIds[p]) last.OverlayIds[p] = null;
                    }
                }
                else
                {
                    merged.Add(next);
                }
            }

            return merged;
        }

        /// <summary>
        /// The shape of a piece: the part of the event's m-aware polyline between the piece's
        /// measures, or the event's own shape when it is a point, the piece is the whole event, or
        /// the polyline has no measures there.
        /// </summary>
        private static IGeometry PieceShape(IGeometry eventShape, double from, double to, Piece piece)
        {
            // The whole shape is returned for a missing, empty or non-polyline shape, and when the
            // piece spans the event's full range in either direction.
            if (eventShape == null || eventShape.IsEmpty || !(eventShape is IPolyline) ||
                (Math.Min(piece.From, piece.To) == Math.Min(from, to) && Math.Max(piece.From, piece.To) == Math.Max(from, to)))
            {
                return eventShape;
            }

            try
            {
                var mSegmentation = eventShape as IMSegmentation;
                // The subcurve is taken between the piece's lower and higher measure; a null or
                // empty result, or an exception, falls back to the whole shape.
                var sub = mSegmentation?.GetSubcurveBetweenMs(Math.Min(piece.From, piece.To), Math.Max(piece.From, piece.To)) as IGeometry;
                return sub == null || sub.IsEmpty ? eventShape : sub;
            }
            catch (Exception)
            {
                return eventShape;
            }
        }

        /// <summary>
        /// Creates the output feature class: the editable fields of the input events, then one text
        /// field per overlay event named after it (event name and "_ID"), all with the input's
        /// geometry definition. An existing class of that name is deleted first.
        /// </summary>
        private static IFeatureClass CreateOutputFeatureClass(IWorkspace outputWorkspace, IFeatureDataset outputFeatureDataset, string outputFeatureClassName,
            IFeatureClass eventData, List<EventFeatureClassLrsProperties> overlays,
            out List<int> inputFieldIndexes, out List<int> outputFieldIndexes, out List<int> overlayFieldIndexes)
        {
            inputFieldIndexes = new List<int>();
            outputFieldIndexes = new List<int>();
            overlayFieldIndexes = new List<int>();
            try
            {
                var featureWorkspace = (IFeatureWorkspace)outputWorkspace;
                var workspace2 = outputWorkspace as IWorkspace2;
                // Any existing class of this name is deleted here; OverlayRouteEvents has already
                // stopped when overwriting is not allowed.
                if (workspace2 != null && workspace2.get_NameExists(esriDatasetType.esriDTFeatureClass, outputFeatureClassName))
                {
                    ((IDataset)featureWorkspace.OpenFeatureClass(outputFeatureClassName)).Delete();
                }

                // The feature class description gives the required fields, and the geometry field
                // among them takes the geometry definition of the input's shape field, so the
                // output has the input's geometry type and spatial reference.
                IObjectClassDescription description = new FeatureClassDescriptionClass();
                IFields fields = description.RequiredFields;
                var fieldsEdit = (IFieldsEdit)fields;
                string shapeFieldName = null;
                for (int i = 0; i < fields.FieldCount; i++)
                {
                    IField field = fields.get_Field(i);
                    if (field.Type == esriFieldType.esriFieldTypeGeometry)
                    {
                        shapeFieldName = field.Name;
                        int inputShape = eventData.Fields.FieldIndex(eventData.ShapeFieldName);
                        ((IFieldEdit)field).GeometryDef = eventData.Fields.get_Field(inputShape).GeometryDef;
                    }
                }

                // Input attributes (system and geometry fields come from the required fields).
                var inputNames = new List<string>();
                for (int i = 0; i < eventData.Fields.FieldCount; i++)
                {
                    IField field = eventData.Fields.get_Field(i);
                    // Object id, geometry, global id, raster and blob fields are skipped, as are
                    // read-only fields and any field whose name is already taken.
                    if (field.Type == esriFieldType.esriFieldTypeOID || field.Type == esriFieldType.esriFieldTypeGeometry ||
                        field.Type == esriFieldType.esriFieldTypeGlobalID || field.Type == esriFieldType.esriFieldTypeRaster ||
                        field.Type == esriFieldType.esriFieldTypeBlob || !field.Editable || fields.FindField(field.Name) >= 0)
                    {
                        continue;
                    }

                    // The field is cloned before it is added, and the input position i is recorded
                    // for copying values later.
                    IField copy = (IField)((IClone)field).Clone();
                    fieldsEdit.AddField(copy);
                    inputFieldIndexes.Add(i);
                    inputNames.Add(field.Name);
                }

                // One id field per overlay event.
                var overlayNames = new List<string>();
                foreach (var overlay in overlays)
                {
                    // Spaces in the event name become underscores, and a leading '_' is added
                    // until the name is free. Example: Pavement Type gives Pavement_Type_ID, and a
                    // second overlay of that name gives _Pavement_Type_ID.
                    string name = (overlay.EventTable.Name + "_ID").Replace(' ', '_');
                    while (fields.FindField(name) >= 0 || overlayNames.Contains(name))
                    {
                        name = "_" + name;
                    }

                    // Id fields are text of length 255, whatever the type of the overlay's event
                    // id field.
                    IField field = new FieldClass();
                    ((IFieldEdit)field).Name = name;
                    ((IFieldEdit)field).Type = esriFieldType.esriFieldTypeString;
                    ((IFieldEdit)field).Length = 255;
                    fieldsEdit.AddField(field);
                    overlayNames.Add(name);
                }

                // The class goes into the feature dataset when one was resolved, otherwise
                // straight into the workspace, as a simple feature class with no class extension.
                IFeatureClass outputFc = outputFeatureDataset == null
                    ? featureWorkspace.CreateFeatureClass(outputFeatureClassName, fields, null, null, esriFeatureType.esriFTSimple, shapeFieldName, "")
                    : outputFeatureDataset.CreateFeatureClass(outputFeatureClassName, fields, null, null, esriFeatureType.esriFTSimple, shapeFieldName, "");

                // Indexes are looked up in the created class, and the lists keep the same order as
                // inputFieldIndexes and the overlays.
                outputFieldIndexes.AddRange(inputNames.Select(name => outputFc.Fields.FieldIndex(name)));
                overlayFieldIndexes.AddRange(overlayNames.Select(name => outputFc.Fields.FieldIndex(name)));
                return outputFc;
            }
            catch (Exception ex)
            {
                Logger.InfoException("CreateOutputFeatureClass() failed: " + ex.Message, ex);
                // Failure is logged and returns null, which OverlayRouteEvents reports as an
                // output it could not create; the index lists may be partly filled.
                return null;
            }
        }

        #endregion
    }
}
