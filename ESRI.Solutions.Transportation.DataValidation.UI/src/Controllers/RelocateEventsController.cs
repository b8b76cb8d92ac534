/*
 * Backs a geoprocessing tool that relocates LRS events. It declares the tool's ten parameters,
 * enables and fills them as the user edits, turns their values into typed inputs, then runs
 * relocation and writes the results. The static members serve the tool's parameter stage. An
 * instance carries the message sink used by ParseParameters and RelocateEvents. ParseParameters
 * must run first, and its out values go unchanged into RelocateEvents. RelocateEvents refreshes
 * the workspace version, drives EventRelocationController into an EventRelocationExporter, and
 * packs the run's invoked time into the derived output parameter. On a server, empty outputs are
 * replaced with scratch locations.
 */
using System;
using System.Linq;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.esriSystem;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.EventRelocation;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.Transportation.DataValidation.Core;
using ESRI.Solutions.Transportation.DataValidation.UI.Geoprocessing;
using NLog;
using NLog.Fluent;

namespace ESRI.Solutions.Transportation.DataValidation.UI.Controllers
{
    /// <summary>
    /// Maps positional tool parameters to relocation inputs. The index constants below must match
    /// the order in which CreateParameterInfo adds parameters.
    /// </summary>
    internal class RelocateEventsController
    {
        static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared helper for unpacking, packing and decoding GP values, used by both the static and
        /// the instance members.
        /// </summary>
        static readonly GPUtilities GpUtil = new GPUtilitiesClass();

        /// <summary>
        /// Positions in the array built by CreateParameterInfo. If the Add calls there are
        /// reordered without updating these, every lookup reads the wrong parameter.
        /// </summary>
        const int NETWORK_LAYER_PARAM_INDEX = 0;
        const int EVENT_NAME_PARAM_INDEX = 1;
        const int LAST_INVOKED_TIME_PARAM_INDEX = 2;
        const int LRS_TIME_PARAM_INDEX = 3;
        const int LAST_LRS_TIME_PARAM_INDEX = 4;
        const int OUTPUT_FORMAT_PARAM_INDEX = 5;
        const int EXPORT_FILE_PARAM_INDEX = 6;
        const int OUTPUT_FC_PARAM_INDEX = 7;
        const int INCLUDE_EVENT_GEOMETRY_PARAM_INDEX = 8;
        const int INVOKED_TIME_PARAM_INDEX = 9;

        /// <summary>
        /// Choice-list values for output_format. Every comparison against them ignores case, and
        /// CSV is preselected and also used as the fallback.
        /// </summary>
        const string FMT_CSV = "CSV";
        const string FMT_JSON = "JSON";
        const string FMT_FC = "FEATURE_CLASS";

        /// <summary>
        /// Receives the errors and progress messages added by ParseParameters and RelocateEvents.
        /// </summary>
        private readonly IGPMessages _messages;

        // Constructor
        public RelocateEventsController(IGPMessages messages = null)
        {
            _messages = messages;
        }


        // Create parameters for RelocateEvents tool
        public static IArray CreateParameterInfo()
        {
            // Adds exactly ten parameters, in the order the index constants assume. Any exception
            // is logged and null is returned instead of a partial array.
            try
            {
                IArray parameters = new ArrayClass();

                var parameter = DataValidationGpUtilities.CreateNetworkLayerGpParameter(esriGPParameterType.esriGPParameterTypeRequired);
                // The network layer's parameter name is kept so the event name parameter can be
                // created with it as its dependency.
                var networkLayerParamName = parameter.Name;
                parameters.Add(parameter);

                parameter = DataValidationGpUtilities.CreateEventNameGpParameter(esriGPParameterType.esriGPParameterTypeRequired, networkLayerParamName);
                parameters.Add(parameter);

                // ParseParameters reads the three optional dates back as nullable values, and
                // RelocateEvents hands them to EventRelocationController.
                parameter = DataValidationGpUtilities.CreateDateGpParameter("last_invoked_time", Properties.Resources.LastInvokedTime,
                    esriGPParameterType.esriGPParameterTypeOptional, esriGPParameterDirection.esriGPParameterDirectionInput);
                parameters.Add(parameter);

                parameter = DataValidationGpUtilities.CreateDateGpParameter("lrs_time", Properties.Resources.LRSTime,
                    esriGPParameterType.esriGPParameterTypeOptional, esriGPParameterDirection.esriGPParameterDirectionInput);
                parameters.Add(parameter);

                parameter = DataValidationGpUtilities.CreateDateGpParameter("last_lrs_time", Properties.Resources.LastLRSTime,
                    esriGPParameterType.esriGPParameterTypeOptional, esriGPParameterDirection.esriGPParameterDirectionInput);
                parameters.Add(parameter);

                // Offers the three format choices with CSV as the default. The name is then set so
                // that the parameter is exposed as output_format.
                parameter = DataValidationGpUtilities.CreateOutputFormatGpParameter(esriGPParameterType.esriGPParameterTypeOptional,
                    new[] { FMT_CSV, FMT_JSON, FMT_FC }, FMT_CSV);
                (parameter as IGPParameterEdit).Name = "output_format";
                parameters.Add(parameter);

                parameter = DataValidationGpUtilities.CreateExportFileGpParameter(esriGPParameterType.esriGPParameterTypeOptional, "export_file");
                parameters.Add(parameter);

                // Declared with a null geometry type. The only place here that fixes a geometry
                // type is CreateBlankFeatureClass, which uses points.
                parameter = DataValidationGpUtilities.CreateOutputFeatureLayerGpParameter(
                    esriGPParameterType.esriGPParameterTypeOptional,
                    esriGeometryType.esriGeometryNull,
                    "out_features", null, null, null);
                parameters.Add(parameter);

                parameter = DataValidationGpUtilities.CreateIncludeEventGeometryGpParameter(
                    esriGPParameterType.esriGPParameterTypeOptional);
                parameters.Add(parameter);

                // Derived output, so the user never sets it. RelocateEvents fills it with the
                // relocator's invoked time after a run that is not cancelled.
                parameter = DataValidationGpUtilities.CreateDateGpParameter("invoked_time", Properties.Resources.InvokedTime,
                    esriGPParameterType.esriGPParameterTypeDerived, esriGPParameterDirection.esriGPParameterDirectionOutput);
                parameters.Add(parameter);

                return parameters;
            }
            catch (Exception exc)
            {
                Logger.ErrorException("CreateParameterInfo() failed: " + exc.Message, exc);
                return null;
            }
        }

        // Update the tool parameters
        public static void UpdateParameters(IArray parameters)
        {
            // Runs as parameters are edited. Every exception is logged at info level and
            // swallowed, so a bad value never aborts the update.
            try
            {
                // Enable/Disable inputs associated with output format
                var outputFormat = GpUtil.UnpackGPValue(parameters.Element[OUTPUT_FORMAT_PARAM_INDEX]).GetAsText();
                // Example: a value of "json" makes isJson true. That enables the export file and
                // include-geometry inputs and disables the output feature class.
                var isCsv = FMT_CSV.Equals(outputFormat, StringComparison.InvariantCultureIgnoreCase);
                var isJson = FMT_JSON.Equals(outputFormat, StringComparison.InvariantCultureIgnoreCase);
                var isFc = FMT_FC.Equals(outputFormat, StringComparison.InvariantCultureIgnoreCase);

                // Export file enabled if CSV or JSON output requested
                (parameters.Element[EXPORT_FILE_PARAM_INDEX] as IGPParameterEdit).Enabled = (isJson | isCsv);

                // Output feature class enabled if FC output requested
                (parameters.Element[OUTPUT_FC_PARAM_INDEX] as IGPParameterEdit).Enabled = isFc;

                // Include event geometry enabled if JSON or FC output selected
                (parameters.Element[INCLUDE_EVENT_GEOMETRY_PARAM_INDEX] as IGPParameterEdit).Enabled = (isJson | isFc);

                // Populate the event name domain based on events defined for the selected network
                var gpEventNameParam = parameters.Element[EVENT_NAME_PARAM_INDEX] as IGPParameter;
                // The domain is null if the parameter has no coded-value domain, and then the
                // event list is left untouched.
                var eventNameDomain = gpEventNameParam.Domain as IGPCodedValueDomain;
                var gpNetworkLayerParam = parameters.Element[NETWORK_LAYER_PARAM_INDEX] as IGPParameter;
                // Rebuilds the list only while the network layer parameter has not been validated.
                // This keeps edits to other parameters from emptying and refilling the domain each
                // time.
                if (!gpNetworkLayerParam.HasBeenValidated && (eventNameDomain != null))
                {
                    // Emptied first so that events from a previously chosen layer do not linger.
                    // An empty layer value or a non-network layer therefore leaves an empty list.
                    eventNameDomain.Empty();
                    var networkLayerValue = GpUtil.UnpackGPValue(gpNetworkLayerParam);
                    if (!networkLayerValue.IsEmpty())
                    {
                        IFeatureClass fc;
                        IQueryFilter qf;
                        GpUtil.DecodeFeatureLayer(networkLayerValue, out fc, out qf);
                        Lrs lrs;
                        Network network;
                        EventTable eventTable;
                        IntersectionClass intersectionClass;
                        // Only a feature class whose LRS lookup reports a Network fills the list.
                        // Any other entity type, or no feature class at all, leaves it empty.
                        if (fc != null && (fc.GetLrsProperties(out lrs, out network, out eventTable, out intersectionClass) == LrsEntityType.Network))
                        {
                            // Collects events from every network in the LRS, not only the selected
                            // one. It keeps only non-local events referenced by measure or
                            // normalized measure. A name shared by several networks appears once,
                            // and names are sorted with OrderBy's default string comparer.
                            lrs.Networks.SelectMany(net => net.EventTables)
                                .Where(evt => !evt.IsLocal &&
                                                (evt.ReferenceOffsetType == EventReferenceOffsetType.lrcsmMeasure ||
                                                evt.ReferenceOffsetType == EventReferenceOffsetType.lrcsmNormalizedMeasure))
                                .Select(evt => evt.Name)
                                .Distinct()
                                .OrderBy(name => name)
                                .ToList()
                                .ForEach(
                                    name =>
                                    {
                                        eventNameDomain.AddStringCode(name, name);
                                    });
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.InfoException("UpdateParameters() failed: " + exc.Message, exc);
            }
        }

        // Update the tool messages before execution
        public static void UpdateMessages(IArray paramValues, IGPMessages messages)
        {
            try
            {
                var msgs = messages.Messages;
                // Inspects only the message at index 1, and only when there are at least two
                // messages. An error there whose description contains 000800 is replaced with an
                // empty string. Every other message is left unchanged.
                if (messages.Count > 1)
                {
                    var msg = msgs.Element[1] as IGPMessage;
                    if ((msg != null ) && (msg.Type == esriGPMessageType.esriGPMessageTypeError) && 
                        (msg.Description != null) && msg.Description.Contains(@"000800"))
                    {
                        // Remove the 000800 error message
                        messages.ReplaceMessage(1, "");
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.ErrorException("UpdateMessages() failed: " + exc.Message, exc);
            }
        }

        /// <summary>
        /// Checks inputs in order and stops at the first problem, adding one error and returning
        /// false. It also writes back into the parameter array: a corrected file extension, scratch
        /// paths, or cleared values. Callers that read the parameters afterwards see these adjusted
        /// values.
        /// </summary>
        public bool ParseParameters(IArray parameters, IGPEnvironmentManager envMgr,
            out Lrs lrs, out Network network, out EventTable eventInfo,
            out DateTime? lastInvokedTime, out DateTime? lastLrsTime, out DateTime? lrsTime,
            out EventRelocationExportFormat outputFormat, out bool includeEventGeometry,
            out string exportFile,
            out IWorkspace outputWorkspace, out string outputFeatureClassName,
            out ISpatialReference outSR)
        {
            // Every out parameter gets a default here because C# requires assignment on every
            // path, including the early returns and the catch block.
            lrs = null;
            network = null;
            eventInfo = null;
            lastInvokedTime = null;
            lastLrsTime = null;
            lrsTime = null;
            outputFormat = EventRelocationExportFormat.CSV;
            includeEventGeometry = false;
            exportFile = null;
            outputWorkspace = null;
            outputFeatureClassName = null;
            outSR = null;
            try
            {
                // This flag splits the server and desktop paths below. On a server, empty outputs
                // get scratch locations and a blank feature class is created. On desktop, unused
                // outputs are cleared instead.
                var runningOnServer = ProductEnvironment.IsRunningOnServer();
                outSR = GpEnvironmentUtils.GetOutputCoordSys(envMgr);

                // Network layer name
                var paramValue = GpUtil.UnpackGPValue(parameters.Element[NETWORK_LAYER_PARAM_INDEX]);
                if (paramValue.IsEmpty())
                {
                    _messages.AddError(0, Properties.Resources.NetworkLayerNotSpecified);
                    return false;
                }

                IFeatureClass networkLayerFeatureClass;
                IQueryFilter networkLayerQueryFilter;
                GpUtil.DecodeFeatureLayer(paramValue, out networkLayerFeatureClass, out networkLayerQueryFilter);
                if (networkLayerFeatureClass == null)
                {
                    _messages.AddError(0, Properties.Resources.InvalidNetworkLayer);
                    return false;
                }

                IntersectionClass intersectionClass;
                // Assigns lrs, network and eventInfo. The name lookup below replaces eventInfo, so
                // the value GetLrsProperties puts there is not what is returned.
                if (networkLayerFeatureClass.GetLrsProperties(out lrs, out network, out eventInfo,
                    out intersectionClass) != LrsEntityType.Network)
                {
                    _messages.AddError(0, Properties.Resources.ValidNetworkNotReferenced);
                    return false;
                }

                // Event name
                var eventName = GpUtil.UnpackGPValue(parameters.Element[EVENT_NAME_PARAM_INDEX]).GetAsText();
                // Searches only the selected network's event tables, with an exact, case-sensitive
                // name match. The dropdown lists events from all networks, so a name that exists
                // only on another network fails here.
                eventInfo = network.EventTables.FirstOrDefault(evt => evt.Name == eventName);
                if (eventInfo == null)
                {
                    _messages.AddError(0, string.Format(
                        Properties.Resources.ValidEventForNetworkNameNotReferenced, network.Name));
                    return false;
                }

                // Time periods
                DataValidationGpUtilities.ParseDateParameter(parameters.Element[LAST_INVOKED_TIME_PARAM_INDEX] as IGPParameter, out lastInvokedTime);
                DataValidationGpUtilities.ParseDateParameter(parameters.Element[LRS_TIME_PARAM_INDEX] as IGPParameter, out lrsTime);
                DataValidationGpUtilities.ParseDateParameter(parameters.Element[LAST_LRS_TIME_PARAM_INDEX] as IGPParameter, out lastLrsTime);

                // Output Format
                var outFormat = GpUtil.UnpackGPValue(parameters.Element[OUTPUT_FORMAT_PARAM_INDEX]).GetAsText();
                // A blank format falls back to CSV. Unrecognised text also ends as CSV, because
                // CSV is the starting value and only JSON or FEATURE_CLASS replace it.
                if (string.IsNullOrEmpty(outFormat)) outFormat = FMT_CSV;
                outputFormat = EventRelocationExportFormat.CSV;
                if (FMT_JSON.Equals(outFormat, StringComparison.InvariantCultureIgnoreCase))
                {
                    outputFormat = EventRelocationExportFormat.JSON;
                }
                else if (FMT_FC.Equals(outFormat, StringComparison.InvariantCultureIgnoreCase))
                {
                    outputFormat = EventRelocationExportFormat.FEATURE_CLASS;
                }

                // Include event geometry
                paramValue = GpUtil.UnpackGPValue(parameters.Element[INCLUDE_EVENT_GEOMETRY_PARAM_INDEX]);
                // Read whatever the format is. UpdateParameters only enables this input for JSON
                // and feature class output.
                includeEventGeometry = (paramValue as IGPBoolean).Value;

                // Export file
                paramValue = GpUtil.UnpackGPValue(parameters.Element[EXPORT_FILE_PARAM_INDEX]);
                // The file path is used only for CSV and JSON. For feature class output it is
                // ignored on desktop and emptied on a server.
                if (outputFormat == EventRelocationExportFormat.CSV || (outputFormat == EventRelocationExportFormat.JSON))
                {
                    exportFile = paramValue.GetAsText();
                    if (!string.IsNullOrEmpty(exportFile))
                    {
                        // Fix the file extension if needed
                        var ext = GetFileExtension(outputFormat);
                        // Example: "events.txt" with JSON output becomes "events.json". If
                        // ChangeExtension throws, the extension is appended instead, giving
                        // "events.txt.json". A path that already ends in ".JSON" is kept, since
                        // the check ignores case.
                        if (!string.IsNullOrEmpty(ext) && !exportFile.EndsWith(ext, StringComparison.InvariantCultureIgnoreCase))
                        {
                            try
                            {
                                // Change the extension
                                exportFile = System.IO.Path.ChangeExtension(exportFile, ext);
                            }
                            catch
                            {
                                // Append the extension
                                exportFile += ext;
                            }
                            // The corrected path is packed back so that the tool parameter names
                            // the file that is actually written.
                            paramValue.SetAsText(exportFile);
                            GpUtil.PackGPValue(paramValue, parameters.Element[EXPORT_FILE_PARAM_INDEX]);
                        }
                    }
                    else if (runningOnServer)
                    {
                        // Populate a scratch file
                        exportFile = GetScratchFile(envMgr, GetFileExtension(outputFormat));
                        if (!string.IsNullOrEmpty(exportFile))
                        {
                            paramValue.SetAsText(exportFile);
                            GpUtil.PackGPValue(paramValue, parameters.Element[EXPORT_FILE_PARAM_INDEX]);
                        }
                    }
                }
                else if (runningOnServer)
                {
                    // Clear the file parameter
                    paramValue.Empty();
                    GpUtil.PackGPValue(paramValue, parameters.Element[EXPORT_FILE_PARAM_INDEX]);
                }
                
                // Output FC
                paramValue = GpUtil.UnpackGPValue(parameters.Element[OUTPUT_FC_PARAM_INDEX]);
                var outFC = paramValue.GetAsText();
                if (!string.IsNullOrEmpty(outFC))
                {
                    // The output path is split at its last slash or backslash. For example,
                    // "db.gdb\roads_out" gives workspace "db.gdb" and name "roads_out". A bare
                    // name with no separator is rejected, and so is a path ending in a separator,
                    // because its name part is empty.
                    var idx = outFC.LastIndexOfAny(new []{'/', '\\'});
                    if (idx == -1)
                    {
                        _messages.AddError(0, Properties.Resources.InvalidOutputFeatureClassWorkspaceNotSpecified);
                        return false;
                    }
                    var fcWorkspace = outFC.Substring(0, idx);
                    outputFeatureClassName = outFC.Substring(idx + 1);
                    if (string.IsNullOrEmpty(outputFeatureClassName))
                    {
                        _messages.AddError(0, Properties.Resources.InvalidOutputFeatureNameNotSpecified);
                        return false;
                    }
                    // A workspace path that GetWorkspace cannot open is reported as an unsupported
                    // workspace type.
                    outputWorkspace = DataValidationUtilities.GetWorkspace(fcWorkspace);
                    if (outputWorkspace == null)
                    {
                        _messages.AddError(0, Properties.Resources.InvalidOutputFeatureClassWorkspaceTypeNotSupported);
                        return false;
                    }
                }
                else if (runningOnServer)
                {
                    // On a server with no output path, the scratch workspace is used. If it does
                    // not open directly, a scratch.gdb inside it is tried next.
                    var scratchWorkspacePath = GpEnvironmentUtils.GetScratchWorkspace(envMgr);
                    if (string.IsNullOrEmpty(scratchWorkspacePath))
                    {
                        _messages.AddError(0, Properties.Resources.InvalidOutputFeatureClassScratchWorkspaceNotFound);
                        return false;
                    }
                    outputWorkspace = DataValidationUtilities.GetWorkspace(scratchWorkspacePath);
                    if (outputWorkspace == null)
                    {
                        scratchWorkspacePath = System.IO.Path.Combine(scratchWorkspacePath, "scratch.gdb");
                        outputWorkspace = DataValidationUtilities.GetWorkspace(scratchWorkspacePath);
                        if (outputWorkspace == null)
                        {
                            _messages.AddError(0, Properties.Resources.InvalidOutputFeatureClassScratchWorkspaceTypeNotSupported);
                            return false;
                        }
                    }
                    // The name is "f" plus the first 29 of the GUID's 32 hex digits. That makes 30
                    // characters in all, always starting with a letter.
                    outputFeatureClassName = "f" + Guid.NewGuid().ToString("N").Substring(0, 29);
                    // The packed path uses the final scratchWorkspacePath. It therefore includes
                    // scratch.gdb when that fallback was taken.
                    paramValue.SetAsText(scratchWorkspacePath + @"\" + outputFeatureClassName);
                    GpUtil.PackGPValue(paramValue, parameters.Element[OUTPUT_FC_PARAM_INDEX]);
                }

                // Create a blank output feature class on the server, otherwise clear the output parameter
                if (outputFormat != EventRelocationExportFormat.FEATURE_CLASS)
                {
                    // For CSV or JSON output on a server, an empty feature class is still created
                    // at the chosen location. CreateBlankFeatureClass skips this when no workspace
                    // or name was set. On desktop the output parameter is emptied instead.
                    if (runningOnServer)
                    {
                        CreateBlankFeatureClass(outputWorkspace, outputFeatureClassName, outSR);
                    }
                    else
                    {
                        paramValue.Empty();
                        GpUtil.PackGPValue(paramValue, parameters.Element[OUTPUT_FC_PARAM_INDEX]);
                    }
                }

                return true;
            }
            catch (Exception exc)
            {
                Logger.ErrorException("Error while parsing parameters for event relocation. " + exc.Message, exc);
                _messages.AddError(0, string.Format(Properties.Resources.ProcessToolParametersError, exc.Message));
                return false;
            }
        }

        /// <summary>
        /// Expects the values from a successful ParseParameters call. Returns false on
        /// cancellation, or on any exception after logging it and adding an error.
        /// </summary>
        public bool RelocateEvents(IArray parameters, ITrackCancel trackCancel,
            Lrs lrs, Network network, EventTable eventInfo,
            DateTime? lastInvokedTime, DateTime? lastLrsTime, DateTime? lrsTime,
            EventRelocationExportFormat outputFormat, bool includeEventGeometry,
            string exportFile,
            IWorkspace outputWorkspace, string outputFeatureClassName,
            ISpatialReference outSR)
        {
            try
            {
                // Force a version refresh to do our best to get the latest & greatest state and avoid shadow tables for events in higher versions and state IDs
                var version = lrs.FeatureWorkspace as IVersion;
                // Only a workspace that implements IVersion is refreshed. Any other workspace is
                // used as it stands.
                if (version != null)
                {
                    WorkspaceExtensionMethods.RefreshVersion(version);
                }

                // The exporter is disposed on every exit from this block, including the
                // cancellation return and exceptions.
                using (var exporter = new EventRelocationExporter(outputFormat, includeEventGeometry,
                    exportFile,
                    outputWorkspace, outputFeatureClassName,
                    outSR))
                {
                    _messages.AddMessage(Properties.Resources.RelocateEvents_RelocatingEvents);
                    // The times go in as lrsTime, lastLrsTime, lastInvokedTime, which differs from
                    // the order ParseParameters returns them. The last argument is passed as null.
                    var relocator = new EventRelocationController(lrs, network, lrsTime, lastLrsTime, lastInvokedTime, null);
                    relocator.Execute(eventInfo, exporter, trackCancel);
                    // Cancellation is checked only after Execute returns. A cancelled run skips
                    // writing the invoked time and reports false.
                    if ((trackCancel != null) && !trackCancel.Continue())
                    {
                        _messages.AddMessage(Properties.Resources.ToolCancelledBeforeFinishing);
                        return false;
                    }

                    // Send back the invoked time
                    var gpParam = new GPDateClass(){Value = relocator.InvokedTime };
                    GpUtil.PackGPValue(gpParam, parameters.Element[INVOKED_TIME_PARAM_INDEX]);
                }
                return true;
            }
            catch (Exception exc)
            {
                Logger.ErrorException("Error while relocating events. " + exc.Message, exc);
                _messages.AddError(0, string.Format(Properties.Resources.RelocateEventsError, exc.Message));
                return false;
            }
        }

        /// <summary>
        /// Builds the scratch workspace path plus "f", the GUID's 32 hex digits and the extension,
        /// for example a name ending in ".csv". When no scratch workspace is set it returns an
        /// empty string, which ParseParameters treats as no file.
        /// </summary>
        string GetScratchFile( IGPEnvironmentManager envMgr, string fileExtension)
        {
            var scratchWorkspacePath = GpEnvironmentUtils.GetScratchWorkspace(envMgr);
            return !string.IsNullOrEmpty(scratchWorkspacePath)
                ? (System.IO.Path.Combine(scratchWorkspacePath, @"f" + Guid.NewGuid().ToString("N") + fileExtension))
                : "";
        }

        /// <summary>
        /// Only CSV and JSON map to an extension. FEATURE_CLASS, and any other value, yields an
        /// empty string, which turns off the extension check in ParseParameters.
        /// </summary>
        private string GetFileExtension(EventRelocationExportFormat format)
        {
            switch(format)
            {
                case EventRelocationExportFormat.CSV:
                    return ".csv";
                case EventRelocationExportFormat.JSON:
                    return ".json";
                default:
                    return "";
            }
        }

        // Create the output feature class if it does not exist
        private void CreateBlankFeatureClass(IWorkspace outputWorkspace, string outputFeatureClassName, ISpatialReference outSR)
        {
            // Nothing is created unless both a workspace and a name are set. This is the case when
            // ParseParameters found no output path and the run is not on a server.
            if (outputWorkspace == null || string.IsNullOrEmpty(outputFeatureClassName))
            {
                return;
            }

            // Keep an existing feature class
            if ((outputWorkspace as IWorkspace2).NameExists[esriDatasetType.esriDTFeatureClass, outputFeatureClassName])
            {
                return;
            }

            // Default to WGS 1984 when no spatial reference is given
            if (outSR == null)
            {
                outSR = GdbFactory.CreateSpatialReference(4326);
            }

            // Get the default fields
            IObjectClassDescription objectClassDescription = new FeatureClassDescriptionClass();
            // RequiredFields supplies the default fields for a simple feature class, including the
            // shape field that is redefined below.
            var fields = objectClassDescription.RequiredFields;

            // Determine geometry field
            var geomFieldName = "";
            // If no geometry field is found, geomFieldName stays empty and CreateFeatureClass
            // receives an empty shape field name.
            var geomField = fields.FindGeometryField();
            if (geomField != null)
            {
                geomFieldName = geomField.Name;

                // Substitute a dummy point
                IGeometryDefEdit geometryDef = new GeometryDefClass();
                geometryDef.SpatialReference_2 = outSR;
                geometryDef.GeometryType_2 = esriGeometryType.esriGeometryPoint;
                geometryDef.AvgNumPoints_2 = 1;
                geometryDef.GridCount_2 = 1;
                geometryDef.set_GridSize(0, 0);
                (geomField as IFieldEdit).GeometryDef_2 = geometryDef;
            }

            // Create the output feature class
            (outputWorkspace as IFeatureWorkspace).CreateFeatureClass(
                outputFeatureClassName, 
                fields,
                objectClassDescription.InstanceCLSID, null, 
                esriFeatureType.esriFTSimple, geomFieldName,
                "");
        }
    }
}
