/*
 * Defines the parameters of a geoprocessing tool that exports a route network to a zip file, then
 * reads them back and checks them. CreateParameterInfo adds the parameters in a fixed order, and
 * the *_PARAM_INDEX constants must match that order. ParseParameters reads each value at its
 * constant index and checks it. It writes progress and errors to the shared IGPMessages and
 * returns the values through out parameters, giving false on the first failure. UpdateParameters
 * fills in the precision from the chosen network for the interactive dialog. ParseParameters also
 * stores the network's XY tolerance in _xyTolerance, so it must run before anything that reads
 * that field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.Transportation.DataValidation.UI.Geoprocessing;
using ESRI.Solutions.Transportation.DataValidation.UI.Properties;

namespace ESRI.Solutions.Transportation.DataValidation.UI.Controllers
{
    public partial class RouteExporterController
    {
        /// <summary>
        /// Positions in the parameter array built by CreateParameterInfo. ParseParameters and
        /// UpdateParameters read parameters only through these values, so adding or reordering a
        /// parameters.Add call means renumbering these too, or values will be read from the wrong
        /// slot.
        /// </summary>
        private const int NETWORK_PARAM_INDEX                   = 0;
        private const int EXPORT_FILE_PARAM_INDEX               = 1;
        private const int LAST_INVOKED_TIME_PARAM_INDEX         = 2;
        private const int LRS_TIME_PARAM_INDEX                  = 3;
        private const int LAST_LRS_TIME_PARAM_INDEX             = 4;
        private const int OUTPUT_FORMAT_PARAM_INDEX             = 5;
        private const int WKID_PARAM_INDEX                      = 6;
        private const int PRECISION_PARAM_INDEX                 = 7;
        private const int LRM_TRANSLATIONS_PARAM_INDEX          = 8;
        /// <summary>
        /// Upper limit for the input network's route id field length. ParseParameters rejects a
        /// network whose field is longer, for example 300 characters, while exactly 255 passes.
        /// </summary>
        private const int ROUTE_ID_FIELD_LENGTH                 = 255;
        private const int NETWORK_NAME_FIELD_LENGTH             = 100;
        private const int LRM_TRANSLATIONS_FIELD_LENGTH         = 100;
        private const string NETWORK_ID_FIELD_NAME              = "Network_ID";
        private const string ROUTE_ID_FIELD_NAME                = "Route_ID";
        private const string START_MEASURE_FIELD_NAME           = "Start_Measure";
        private const string END_MEASURE_FIELD_NAME             = "End_Measure";
        private const string START_DATE_FIELD_NAME              = "Start_Date";
        private const string END_DATE_FIELD_NAME                = "End_Date";
        private const string GAP_START_MEASURE_FIELD_NAME       = "Gap_Start_Measure";
        private const string GAP_END_MEASURE_FIELD_NAME         = "Gap_End_Measure";
        private const string GAP_TYPE_FIELD_NAME                = "Gap_Type";
        private const string DOMINANT_NETWORK_ID_FIELD_NAME     = "Dominant_Network_ID";
        private const string DOMINANT_ROUTE_ID_FIELD_NAME       = "Dominant_Route_ID";
        private const string DOMINANT_START_MEASURE_FIELD_NAME  = "Dominant_Start_Measure";
        private const string DOMINANT_END_MEASURE_FIELD_NAME    = "Dominant_End_Measure";
        private const string SUBORDINATE_ROUTE_ID_FIELD_NAME    = "Subordinate_Route_ID";
        private const string SUBORDINATE_START_MEASURE_FIELD_NAME = "Subordinate_Start_Measure";
        private const string SUBORDINATE_END_MEASURE_FIELD_NAME = "Subordinate_End_Measure";
        private const string BASE_NETWORK_ID_FIELD_NAME         = "Base_Network_ID";
        private const string BASE_ROUTE_ID_FIELD_NAME           = "Base_Route_ID";
        private const string BASE_START_MEASURE_FIELD_NAME      = "Base_Start_Measure";
        private const string BASE_END_MEASURE_FIELD_NAME        = "Base_End_Measure";
        private const string TRANSLATED_NETWORK_ID_FIELD_NAME   = "Translated_Network_ID";
        private const string TRANSLATED_ROUTE_ID_FIELD_NAME     = "Translated_Route_ID";
        private const string TRANSLATED_START_MEASURE_FIELD_NAME= "Translated_Start_Measure";
        private const string TRANSLATED_END_MEASURE_FIELD_NAME  = "Translated_End_Measure";
        private const string LRS_TIME_FIELD_NAME                = "LRS_Time";
        private const string LAST_LRS_TIME_FIELD_NAME           = "Last_LRS_Time";
        private const string INVOKED_TIME_FIELD_NAME            = "Invoked_Time";
        private const string LAST_INVOKED_TIME_FIELD_NAME       = "Last_Invoked_Time";
        private const string WKID_FIELD_NAME                    = "Out_Sr_Wkid";
        private const string PRECISION_FIELD_NAME               = "Precision";
        private const string LRM_TRANSLATIONS_FIELD_NAME        = "Lrm_Translations";
        private const string NETWORK_NAME_FIELD_NAME            = "Network_Name";
        private const string UNITS_OF_MEASURE_FIELD_NAME        = "Units_of_Measure";
        private const string DOMINANCE_NETWORK_ID_FIELD_NAME    = "NetworkID";
        private const string DOMINANCE_ROUTE_ID_FIELD_NAME      = "RouteID";
        private const string DOMINANCE_SECTION_ID_FIELD_NAME    = "SectionID";
        private const string DOMINANCE_FROM_MEASURE_FIELD_NAME  = "FromMeasure";
        private const string DOMINANCE_TO_MEASURE_FIELD_NAME    = "ToMeasure";
        private const string DOMINANCE_FROM_DATE_FIELD_NAME     = "FromDate";
        private const string DOMINANCE_TO_DATE_FIELD_NAME       = "ToDate";
        private const string DOMINANCE_DOMINANT_FLAG_FIELD_NAME = "DominantFlag";
        private const string DOMINANCE_DOMINANT_ERROR_FIELD_NAME = "DominantError";

        /// <summary>
        /// Column position slots grouped by table prefix. Each one defaults to 0, which is also a
        /// valid field position, so a value of 0 alone does not show that a lookup has been done.
        /// </summary>
        private int _networkRouteIdIndex;
        private int _networkFromDateIndex;
        private int _networkToDateIndex;

        private int _routeNetworkIdIndex;
        private int _routeRouteIdIndex;
        private int _routeStartMeasureIndex;
        private int _routeEndMeasureIndex;
        private int _routeStartDateIndex;
        private int _routeEndDateIndex;
        
        private int _gapRouteIdIndex;
        private int _gapGapStartMeasureIndex;
        private int _gapGapEndMeasureIndex;
        private int _gapGapTypeIndex;
        private int _gapStartDateIndex;
        private int _gapEndDateIndex;

        private int _concurDominantRouteIdIndex;
        private int _concurDominantStartMeasureIndex;
        private int _concurDominantEndMeasureIndex;
        private int _concurSubordinateRouteIdIndex;
        private int _concurSubordinateStartMeasureIndex;
        private int _concurSubordinateEndMeasureIndex;
        private int _concurStartDateIndex;
        private int _concurEndDateIndex;

        private int _lrmtransBaseNetworkIdIndex;
        private int _lrmtransBaseRouteIdIndex;
        private int _lrmtransBaseStartMeasureIndex;
        private int _lrmtransBaseEndMeasureIndex;
        private int _lrmtransTranslatedNetworkIdIndex;
        private int _lrmtransTranslatedRouteIdIndex;
        private int _lrmtransTranslatedStartMeasureIndex;
        private int _lrmtransTranslatedEndMeasureIndex;
        private int _lrmtransStartDateIndex;
        private int _lrmtransEndDateIndex;

        private int _detailsLrsTimeIndex;
        private int _detailsLastLrsTimeIndex;
        private int _detailsInvokedTimeIndex;
        private int _detailsLastInvokedTimeIndex;
        private int _detailsWkidIndex;
        private int _detailsPrecisionIndex;
        private int _detailsLrmTranslationsIndex;

        private int _netNetworkIdIndex;
        private int _netNetworkNameIndex;
        private int _netNetworkUomIndex;

        private int _dominanceRouteIdIndex;
        private int _dominanceSectionIdIndex;
        private int _dominanceFromMeasureIndex;
        private int _dominanceToMeasureIndex;
        private int _dominanceFromDateIndex;
        private int _dominanceToDateIndex;
        private int _dominanceDominantFlagIndex;

        /// <summary>
        /// Receives every message and error written while parsing. It is readonly and set only by
        /// the constructor, so one controller always writes to the messages object it was built
        /// with.
        /// </summary>
        private readonly IGPMessages _gpMessages;
        
        private StreamWriter _logFile;

        // The base object data variables will be cached as these objects do not change during the execution of the tool
        private IWorkspace _scratchWorkspace;
        private ISpatialReference _outputSR;
        private IGeometryDef _outputGeometryDef;

        private IFeatureClass _networkFC;
        private List<IFeatureClass> _lrmFCs;
        private IFeatureClass _routeFC;
        private ITable _gapTable;
        private ITable _concurrencyTable;
        private ITable _lrmTranslationTable;
        private ITable _detailsTable;
        private ITable _netTable;
        private ITable _dominanceTable;

        /// <summary>
        /// These caches and sets start as null and are not created by the constructor, so code must
        /// assign them before calling any list method on them.
        /// </summary>
        private List<IFeature> _networkFeatureCache;
        private List<EditLog> _editlogCache;
        private List<CenterlineSequence> _centerlineSequenceCache;
        private List<CalibrationPoint> _calibrationPointCache;
        
        private List<IFeature> _concurrencyFeatureCache;
        private List<List<IFeature>> _lrmtransFeatureCache;

        private HashSet<string> _bulkLoadedRouteIds;
        private List<LrmTranslationRecord> _lrmTranslationRecords;

        private List<IRow> _dominanceRowCache;

        /// <summary>
        /// NaN means the tolerance has not been read yet. ParseParameters replaces it once the
        /// network has passed validation. Any comparison with NaN is false, so a check for "not
        /// set" must use double.IsNaN.
        /// </summary>
        private double _xyTolerance = double.NaN; 

        // Time when this tool was last invoked against the selected route network
        private DateTime? _lastInvokedTime;
        /// <summary>
        /// Nullable times, where null means not supplied. ParseParameters returns its parsed times
        /// through out parameters and does not assign these fields.
        /// </summary>
        private DateTime? _lastLrsTime;
        private DateTime? _lrsTime;
        private DateTime? _currentInvocationTime;

        private ExportMode _exportMode;

        // Timing info for diagnostic output
        private TimeSpan _routesAndGapsElapsed = TimeSpan.Zero;
        /// <summary>
        /// Elapsed times start at zero so that durations can be added to them directly.
        /// </summary>
        private TimeSpan _concurrenciesElapsed = TimeSpan.Zero;
        private TimeSpan _lrmTranslationsElapsed = TimeSpan.Zero;
        private TimeSpan _routeDataCachingElapsed = TimeSpan.Zero;
        private TimeSpan _translatedNetworkChangesElapsed = TimeSpan.Zero;

        /// <summary>
        /// The messages object is the only dependency taken here; all other state is filled in
        /// later.
        /// </summary>
        public RouteExporterController(IGPMessages gpMessages) => _gpMessages = gpMessages;

        //-------------------------------------------------------------------------------------------------------------
        #region Static methods

        public static IArray CreateParameterInfo()
        {
            // Any exception is logged and turns into a null return instead of a partly built
            // array, so callers must check for null.
            try
            {
                // The order of the Add calls below sets each parameter's index; it must match
                // NETWORK_PARAM_INDEX through LRM_TRANSLATIONS_PARAM_INDEX.
                var parameters = new ArrayClass();

                // Network Name, required
                IGPParameter parameter = DataValidationGpUtilities.CreateNetworkLayerGpParameter(
                    esriGPParameterType.esriGPParameterTypeRequired);
                parameters.Add(parameter);

                // Output Export File, required
                parameter = DataValidationGpUtilities.CreateExportFileGpParameter(
                    esriGPParameterType.esriGPParameterTypeRequired, "out_export_file");
                parameters.Add(parameter);

                // Last Invoked Time
                parameter = DataValidationGpUtilities.CreateDateGpParameter("in_last_invoked_time",
                    Resources.LastInvokedTime, esriGPParameterType.esriGPParameterTypeOptional,
                    esriGPParameterDirection.esriGPParameterDirectionInput);
                parameters.Add(parameter);

                // LRS Time
                parameter = DataValidationGpUtilities.CreateDateGpParameter("in_lrs_time",
                    Resources.LRSTime, esriGPParameterType.esriGPParameterTypeOptional,
                    esriGPParameterDirection.esriGPParameterDirectionInput);
                parameters.Add(parameter);

                // Last LRS Time
                parameter = DataValidationGpUtilities.CreateDateGpParameter("in_last_lrs_time",
                    Resources.LastLRSTime, esriGPParameterType.esriGPParameterTypeOptional,
                    esriGPParameterDirection.esriGPParameterDirectionInput);
                parameters.Add(parameter);

                // Output Format
                parameter = DataValidationGpUtilities.CreateOutputFormatGpParameter(
                    esriGPParameterType.esriGPParameterTypeOptional, new[] { "FGDB" }, "FGDB");
                // FGDB is the only format offered and also the default. ParseParameters falls back
                // to the same value when the text is empty.
                parameters.Add(parameter);

                // WKID
                parameter = DataValidationGpUtilities.CreateWKIDGpParameter(esriGPParameterType.esriGPParameterTypeOptional);
                parameters.Add(parameter);

                // Precision
                parameter = DataValidationGpUtilities.CreatePrecisionGpParameter(
                    esriGPParameterType.esriGPParameterTypeOptional);
                parameters.Add(parameter);

                // LRM-Translations
                parameter = DataValidationGpUtilities.CreateLrmTranslationsGpParameter(
                    esriGPParameterType.esriGPParameterTypeOptional);
                parameters.Add(parameter);

                return parameters;
            }
            catch (Exception ex)
            {
                Logger.InfoException($@"CreateParameterInfo() failed: {ex.Message}", ex);
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Reads the nine parameters in index order and checks each one as it goes. It stops with
        /// false at the first invalid value after adding one error message. Successful values are
        /// echoed as messages, with the Null resource text standing in for values that were not
        /// supplied.
        /// </summary>
        public bool ParseParameters(IArray parameters, out Lrs lrs, out Network network, out string exportFile,
            out DateTime? lastInvokedTime, out DateTime? lastLrsTime, out DateTime? lrsTime, out string format,
            out int? wkid, out short? precision, out List<int> lrmTranslations)
        {
            // The outs are cleared first so that any early return leaves unread values null.
            // Values filled before a failure stay set; for example, lrs and network keep their
            // values when the route id length check fails.
            lrs = null;
            network = null;
            exportFile = null;
            lastInvokedTime = null;
            lastLrsTime = null;
            lrsTime = null;
            format = null;
            wkid = null;
            precision = null;
            lrmTranslations = null;

            try
            {
                #region 1 Network Name parameter

                // Input network
                IGPParameter parameter = parameters.get_Element(NETWORK_PARAM_INDEX) as IGPParameter;
                IGPValue gpValue = GpUtil.UnpackGPValue(parameter);
                // Extracts the feature class behind the layer or dataset value. The query filter
                // it also returns is not needed here.
                GpUtil.DecodeFeatureLayer(gpValue, out IFeatureClass inputNetworkFc, out IQueryFilter qf);

                if (gpValue.DataType is GPLayerType)
                    GpUtil.DecodeLayer(gpValue);

                // A value that does not resolve to a feature class gives an error naming the
                // network as Null.
                if (inputNetworkFc is null)
                {
                    _gpMessages.AddError(0, string.Format(Resources.NetworkName, AdvancedLRS.Core.Properties.Resources.Null));
                    return false;
                }

                // GetLrsProperties fills lrs and network and reports what kind of LRS entity the
                // class is. Only a network feature class is accepted, so an event or intersection
                // class is rejected here.
                if (inputNetworkFc.GetLrsProperties(out lrs, out network, out _, out _) !=
                    LrsEntityType.NetworkFeatureClass)
                {
                    _gpMessages.AddError(0, Resources.NetworkPropertiesNotFound);
                    return false;
                }

                // Stored for later geometry work; it is read only once the input has been
                // confirmed to be a network.
                _xyTolerance = inputNetworkFc.GetXYTolerance();

                var vAlrsWorkspace = lrs.FeatureWorkspace as IWorkspace;
                _gpMessages.AddMessage(string.Format(Resources.ALRSWorkspaceName, vAlrsWorkspace.PathName));
                _gpMessages.AddMessage(string.Format(Resources.LRSName, lrs.Name));
                _gpMessages.AddMessage(string.Format(Resources.NetworkName, network.Name));
                
                // the route table route id field length must be less than the Route ID field length
                int vRouteIdFieldIndex = inputNetworkFc.FindField(network.PersistedFeatureClassRouteIdFieldName);
                // The length check uses the field the network records as its route id. A failure
                // leaves lrs and network set but returns false.
                if (inputNetworkFc.Fields.get_Field(vRouteIdFieldIndex).FieldLength() > ROUTE_ID_FIELD_LENGTH)
                {
                    _gpMessages.AddError(0, string.Format(Resources.RouteIDLengthGreaterThanNumberChars, ROUTE_ID_FIELD_LENGTH));
                    return false;
                }

                // output export zip file
                parameter = parameters.get_Element(EXPORT_FILE_PARAM_INDEX) as IGPParameter;
                gpValue = GpUtil.UnpackGPValue(parameter);
                exportFile = gpValue.GetAsText();

                // The extension check ignores case, so "out.ZIP" is kept as is. "out" becomes
                // "out.zip" and is packed back into the parameter so the tool shows the real path.
                if (!exportFile.EndsWith(@".zip", StringComparison.InvariantCultureIgnoreCase))
                {
                    exportFile += @".zip";
                    gpValue.SetAsText(exportFile); // ensure the zip extension is included
                    GpUtil.PackGPValue(gpValue, parameter);
                }

                _gpMessages.AddMessage(string.Format(Resources.OutputExportFileName, gpValue.GetAsText()));
                #endregion

                #region 3 Last Invoked Time parameter
                parameter = parameters.get_Element(LAST_INVOKED_TIME_PARAM_INDEX) as IGPParameter;
                gpValue = GpUtil.UnpackGPValue(parameter);
                // TryParse uses the current culture. Empty or unreadable text leaves
                // lastInvokedTime null without an error, and the code then treats it as not
                // supplied.
                if (DateTime.TryParse(gpValue.GetAsText(), out DateTime vParamDate))
                    lastInvokedTime = vParamDate;

                if (lastInvokedTime.HasValue)
                    _gpMessages.AddMessage(string.Format(Resources.LastInvokedTimeValue, gpValue.GetAsText()));
                else
                    _gpMessages.AddMessage(string.Format(Resources.LastInvokedTimeValue, AdvancedLRS.Core.Properties.Resources.Null));
                #endregion

                #region 4 LRS Time parameter
                parameter = parameters.get_Element(LRS_TIME_PARAM_INDEX) as IGPParameter;
                gpValue = GpUtil.UnpackGPValue(parameter);
                if (DateTime.TryParse(gpValue.GetAsText(), out vParamDate))
                    lrsTime = vParamDate;

                if (lrsTime.HasValue)
                    _gpMessages.AddMessage(string.Format(Resources.LRSTimeValue, gpValue.GetAsText()));
                else
                    _gpMessages.AddMessage(string.Format(Resources.LRSTimeValue, AdvancedLRS.Core.Properties.Resources.Null));
                #endregion

                #region 5 LastLRS Time parameter
                parameter = parameters.get_Element(LAST_LRS_TIME_PARAM_INDEX) as IGPParameter;
                gpValue = GpUtil.UnpackGPValue(parameter);
                if (DateTime.TryParse(gpValue.GetAsText(), out vParamDate))
                    lastLrsTime = vParamDate;

                if (lastLrsTime.HasValue)
                    _gpMessages.AddMessage(string.Format(Resources.LastLRSTimeValue, gpValue.GetAsText()));
                else
                    _gpMessages.AddMessage(string.Format(Resources.LastLRSTimeValue, AdvancedLRS.Core.Properties.Resources.Null));


                // LRS time must be strictly later than last LRS time; equal values fail too. The
                // check runs only when both are given.
                if (lastLrsTime.HasValue && lrsTime.HasValue && lastLrsTime >= lrsTime)
                {
                    _gpMessages.AddError(0, Resources.LRSTimeCannotBePriorToLastLRSTime);
                    return false;
                }

                if (lastInvokedTime.HasValue)
                {
                    // The limit is the current time reported by the LRS workspace's database, not
                    // the local clock, so clock differences between machines do not matter. Equal
                    // values count as future.
                    DateTime vCurrentTimeInDatabase = GdbUtil.GetDatabaseCurrentTime(lrs.FeatureWorkspace as IWorkspace);
                    if (lastInvokedTime >= vCurrentTimeInDatabase)
                    {
                        _gpMessages.AddError(0, Resources.LastInvokedTimeCannotBeFuture);
                        return false;
                    }
                }

                // if any user-defined times specified user must specified all 3
                if ((lastLrsTime.HasValue || lastInvokedTime.HasValue) && (!lastInvokedTime.HasValue || !lastLrsTime.HasValue || !lrsTime.HasValue))
                {
                    if (!lastLrsTime.HasValue)
                        _gpMessages.AddError(0, Resources.LastLRSTimeRequiredIfOtherTimesSpecified);
                    else if (!lastInvokedTime.HasValue)
                        _gpMessages.AddError(0, Resources.LastInvokedTimeRequiredIfOtherTimesSpecified);
                    else
                        _gpMessages.AddError(0, Resources.LRSTimeRequiredIfOtherTimesSpecified);

                    return false;
                }
                #endregion

                #region 6 Format parameter
                parameter = parameters.get_Element(OUTPUT_FORMAT_PARAM_INDEX) as IGPParameter;
                gpValue = GpUtil.UnpackGPValue(parameter);
                // Empty text falls back to FGDB, so format is never null or empty after this
                // point.
                format = gpValue.GetAsText();
                if (string.IsNullOrEmpty(format))
                    format = "FGDB";

                _gpMessages.AddMessage(string.Format(Resources.OutputFormatName, format));
                #endregion

                #region 7 WKID parameter
                parameter = parameters.get_Element(WKID_PARAM_INDEX) as IGPParameter;
                gpValue = GpUtil.UnpackGPValue(parameter);
                // An empty WKID only logs Null and leaves wkid null. Non-empty text must parse as
                // an int, or parsing stops with an error.
                if (string.IsNullOrEmpty(gpValue.GetAsText()))
                    _gpMessages.AddMessage(string.Format(Resources.SpatialReferenceWKIDValue, AdvancedLRS.Core.Properties.Resources.Null));
                else
                {
                    if (int.TryParse(gpValue.GetAsText(), out int vWkid))
                    {
                        wkid = vWkid;
                        _gpMessages.AddMessage(string.Format(Resources.SpatialReferenceWKIDValue, wkid.ToString()));
                    }
                    else
                    {
                        _gpMessages.AddError(0, string.Format(Resources.InvalidSpatialReferenceWKIDValue, gpValue.GetAsText()));
                        return false;
                    }
                }

                // A WKID of 0 is turned back into null after it has been logged as 0, so callers
                // handle it the same as a missing value.
                if (wkid == 0)
                    wkid = null;
                #endregion

                #region 8 Precision parameter
                parameter = parameters.get_Element(PRECISION_PARAM_INDEX) as IGPParameter;
                gpValue = GpUtil.UnpackGPValue(parameter);
                if (string.IsNullOrEmpty(gpValue.GetAsText()))
                    _gpMessages.AddMessage(string.Format(Resources.PrecisionValue, AdvancedLRS.Core.Properties.Resources.Null));
                else
                {
                    // Precision must fit in a short. For example, 40000 overflows and is reported
                    // as invalid, not clamped.
                    if (short.TryParse(gpValue.GetAsText(), out short vPrecision))
                    {
                        precision = vPrecision;
                        _gpMessages.AddMessage(string.Format(Resources.PrecisionValue, precision.ToString()));
                    }
                    else
                    {
                        _gpMessages.AddError(0, string.Format(Resources.InvalidPrecisionValue, gpValue.GetAsText()));
                        return false;
                    }
                }
                #endregion

                #region 9 LRM Translations parameter
                parameter = parameters.get_Element(LRM_TRANSLATIONS_PARAM_INDEX) as IGPParameter;
                gpValue = GpUtil.UnpackGPValue(parameter);
                string vLrmTranslations = gpValue.GetAsText();
                
                // translate LRM Translations string to array, [] signifies all
                if (string.IsNullOrEmpty(vLrmTranslations))
                {
                    lrmTranslations = new List<int>();
                    _gpMessages.AddMessage(string.Format(Resources.LRMTranslationsValue, AdvancedLRS.Core.Properties.Resources.Null));
                }
                else
                {
                    // Splits on commas and converts each entry. Any entry that ToInt maps to
                    // Int32.MinValue rejects the whole list, and the original text is echoed in
                    // the error.
                    lrmTranslations = vLrmTranslations.Split(',').ToList().ConvertAll(lrm => lrm.ToInt());

                    if (lrmTranslations.Exists(lrm => lrm == Int32.MinValue))
                    {
                        _gpMessages.AddError(0, string.Format(Resources.InvalidLRMTranslationsValue, vLrmTranslations));
                        return false;
                    }

                    _gpMessages.AddMessage(string.Format(Resources.LRMTranslationsValue, vLrmTranslations));
                }

                // Validate that the networks which participate in the LRM translations are valid
                foreach (var lrmTranslation in lrmTranslations)
                {
                    if (lrmTranslation == network.NetworkId)
                    {
                        _gpMessages.AddError(0, string.Format(Resources.NetworkValueIsInputNetwork, lrmTranslation));
                        return false;
                    }

                    if (lrs.Networks.Find(n => n.NetworkId == lrmTranslation) is null)
                    {
                        _gpMessages.AddError(0, string.Format(Resources.NetworkValueNotExist, lrmTranslation));
                        return false;
                    }
                }
                // A blank message visually ends the echoed parameter block.
                _gpMessages.AddMessage(" ");
                #endregion

                return true;
            }
            catch (Exception ex)
            {
                // Exceptions are only logged and then fall through to false. No GP error is added,
                // so the tool user may see a failure with no reason given.
                Logger.InfoException($@"ParseParameters() failed: {ex.Message}", ex);
            }

            return false;
        }

        /// <summary>
        /// Sets the default precision while the user is editing in a dialog. It does nothing on a
        /// server, when no usable network is selected, or once the network parameter has been
        /// validated.
        /// </summary>
        public void UpdateParameters(IArray parameters)
        {
            try
            {
                // There is no dialog to update when running on a server, so it returns before
                // touching any parameter.
                if (ProductEnvironment.IsRunningOnServer())
                    return; // the UI does not exist when executed from a server

                IGPParameter parameter = parameters.get_Element(NETWORK_PARAM_INDEX) as IGPParameter;
                IGPValue gpValue = GpUtil.UnpackGPValue(parameter);
                if (gpValue.IsEmpty())
                    return;

                // Input network
                GpUtil.DecodeFeatureLayer(gpValue, out IFeatureClass inputNetworkFc, out IQueryFilter _);
                if (inputNetworkFc is null)
                    return;

                // Returning once the network parameter has been validated means precision is
                // filled only while the network value is new. After that, a precision the user
                // typed is not overwritten on later passes.
                if (inputNetworkFc.GetLrsProperties(out Lrs _, out Network inputNetwork, out EventTable _, out IntersectionClass _) != LrsEntityType.NetworkFeatureClass || parameter.HasBeenValidated)
                    return;

                // Precision
                parameter = parameters.get_Element(PRECISION_PARAM_INDEX) as IGPParameter;
                gpValue = GpUtil.UnpackGPValue(parameter);
                // The network's display precision is written as text into the precision value, so
                // ParseParameters later reads it with short.TryParse.
                gpValue.SetAsText($@"{inputNetwork.MeasuresDisplayPrecision}");
            }
            catch (Exception ex)
            {
                Logger.InfoException($@"UpdateParameters() failed: {ex.Message}", ex);
            }
        }
    }
}
