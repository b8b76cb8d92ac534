/*
 * Builds and drives a geoprocessing tool that recalculates the calibration points of one LRS
 * network from a layer of route polylines. CreateParameterInfo defines 18 parameters in a fixed
 * order, and every ParameterIndex constant must match that order. While the dialog is open,
 * UpdateParameters and UpdateMessages fill the choice lists, switch parameters on and off, and
 * reword validation errors. At run time, ParseParameters turns the parameter values into typed out
 * values, and UpdateCalibrationPoints passes them to the core CalibrationPointUpdater and then
 * indexes the calibration point table. Only UpdateParameters uses the instance fields, so the same
 * instance must handle repeated dialog refreshes for change detection to work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.esriSystem;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.Transportation.DataValidation.UI.Geoprocessing;
using NLog;
using ESRI.ArcGIS.Location;
using ESRI.Solutions.Transportation.DataValidation.UI.Properties;

namespace ESRI.Solutions.Transportation.DataValidation.UI.Controllers
{
    /// <summary>
    /// Only UpdateParameters and its helper LoadLrsList read or write the instance fields;
    /// CreateParameterInfo, UpdateMessages and the private lookup helpers are static and keep no
    /// state between calls.
    /// </summary>
    class CalibrationPointUpdaterController
    {
        /// <summary>
        /// One logger is shared by all instances; it records the exceptions that
        /// CreateParameterInfo and ParseParameters catch before they report failure.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// A single shared GPUtilities object unpacks parameter values, decodes feature layers into
        /// a feature class plus query filter, and packs the derived output value.
        /// </summary>
        private static readonly GPUtilities GpUtil = new GPUtilitiesClass();

        /// <summary>
        /// Each index is the position at which CreateParameterInfo adds that parameter: the
        /// polyline layer is added first, so it is 0, and the route ID field is added second, so it
        /// is 1. Inserting or reordering a parameter means renumbering every later constant.
        /// </summary>
        private const int ParameterIndexRouteFeatureClass = 0;
        private const int ParameterIndexRouteIdField = 1;
        private const int ParameterIndexCalibrationPointFeatureClass = 2;
        private const int ParameterIndexLrs = 3;
        private const int ParameterIndexNetwork = 4;
        private const int ParameterIndexCalculationMethod = 5;
        private const int ParameterIndexFromUpdateMethod = 6;
        private const int ParameterIndexSearchTolerance = 7;
        private const int ParameterIndexMeasureTolerance = 8;
        private const int ParameterIndexFromDateField = 9;
        private const int ParameterIndexToDateField = 10;
        private const int ParameterIndexFromMeasureField = 11;
        private const int ParameterIndexToMeasureField = 12;
        private const int ParameterIndexSourceMeasureUnits = 13;
        private const int ParameterIndexCalibrationDirection = 14;
        private const int ParameterIndexGapCalibrationType = 15;
        private const int ParameterIndexGapIncrement = 16;
        /// <summary>
        /// The derived output layer is added last, so it is 17. UpdateParameters writes a copy of
        /// the calibration point layer value into it.
        /// </summary>
        private const int ParameterIndexOutputFeatureLayer = 17;

        /// <summary>
        /// Holds the calibration point feature class decoded on the previous UpdateParameters call.
        /// A new decoded class that differs by reference counts as a change, which resets the
        /// search tolerance and reloads the LRS list.
        /// </summary>
        private IFeatureClass _calibrationPointFeatureClass;
        /// <summary>
        /// Holds the LRS name the network list was last built for. It is compared
        /// case-insensitively with the current LRS value to decide whether the network choices must
        /// be rebuilt.
        /// </summary>
        private string _lrsName;
        /// <summary>
        /// Holds the LRS objects whose calibration point feature class is the selected point layer,
        /// in the same order as the LRS choice list. LoadLrsList fills it, and UpdateParameters
        /// clears it before reloading.
        /// </summary>
        private readonly List<Lrs> _lrsList;

        /// <summary>
        /// The list is readonly, so later resets clear this one instance instead of replacing it.
        /// </summary>
        public CalibrationPointUpdaterController()
        {            
            _lrsList = new List<Lrs>();
        }

        /// <summary>
        /// Returns the tool's parameter array in ParameterIndex order, or null if any construction
        /// step throws. The LRS, network and measure field lists start empty; UpdateParameters
        /// fills them once the related layers are chosen.
        /// </summary>
        public static IArray CreateParameterInfo()
        {
            try
            {
                IArray parameters = new ArrayClass();

                // The route layer accepts only polyline feature layers; UpdateMessages rewords the
                // domain failure for any other geometry.
                IGPParameterEdit polylineParameter = new GPParameterClass();
                polylineParameter.DataType = new GPFeatureLayerTypeClass();
                polylineParameter.Value = new GPFeatureLayerClass();
                IGPFeatureClassDomain polylineFCDomain = new GPFeatureClassDomainClass();
                polylineFCDomain.AddType(esriGeometryType.esriGeometryPolyline);
                polylineParameter.Domain = (IGPDomain)polylineFCDomain;
                polylineParameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                polylineParameter.DisplayName = Properties.Resources.InputPolylineFeatures;
                polylineParameter.Name = "in_polyline_features";
                polylineParameter.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(polylineParameter);

                // The route ID field may be an integer, small integer, string, GUID or GlobalID
                // field. GetRouteIds converts every value to text, so all of these types work.
                IGPFieldDomain polylineRouteIdFieldDomain = new GPFieldDomainClass();
                polylineRouteIdFieldDomain.AddType(esriFieldType.esriFieldTypeInteger);
                polylineRouteIdFieldDomain.AddType(esriFieldType.esriFieldTypeSmallInteger);
                polylineRouteIdFieldDomain.AddType(esriFieldType.esriFieldTypeString);
                polylineRouteIdFieldDomain.AddType(esriFieldType.esriFieldTypeGUID);
                polylineRouteIdFieldDomain.AddType(esriFieldType.esriFieldTypeGlobalID);

                IGPParameterEdit inLrouteIDParameter = new GPParameterClass();
                inLrouteIDParameter.DataType = new FieldTypeClass();
                inLrouteIDParameter.Value = new GPFieldInfoClass();
                inLrouteIDParameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                inLrouteIDParameter.DisplayName = Properties.Resources.RouteIdentifierField;
                inLrouteIDParameter.Name = "in_routeid_field";
                inLrouteIDParameter.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                // The dependency makes the field picker list the fields of the chosen polyline
                // layer.
                inLrouteIDParameter.AddDependency("in_polyline_features");
                inLrouteIDParameter.Domain = (IGPDomain)polylineRouteIdFieldDomain;
                parameters.Add(inLrouteIDParameter);

                // The calibration point input must be a point feature layer. Its workspace is
                // where ParseParameters and LoadLrsList look for LRS definitions.
                IGPParameterEdit inputCPFC = new GPParameterClass();
                inputCPFC.DataType = new GPFeatureLayerTypeClass();
                inputCPFC.Value = new GPFeatureLayerClass();
                inputCPFC.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                inputCPFC.DisplayName = Properties.Resources.CalibrationPointFeatureClass;
                inputCPFC.Name = "in_calibration_point_features";
                inputCPFC.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;

                IGPFeatureClassDomain cpFCDomain = new GPFeatureClassDomainClass();
                cpFCDomain.AddType(esriGeometryType.esriGeometryPoint);
                inputCPFC.Domain = (IGPDomain)cpFCDomain;
                parameters.Add(inputCPFC);

                // The LRS is a plain string with a coded domain that starts empty. LoadLrsList
                // fills it with the names of LRSs whose calibration point class is the chosen
                // point layer.
                IGPParameterEdit inputLRS = new GPParameterClass();
                inputLRS.DataType = new GPStringTypeClass();
                inputLRS.Value = new GPStringClass();
                inputLRS.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                inputLRS.DisplayName = ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.LRS;
                inputLRS.Name = "in_lrs";
                inputLRS.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                inputLRS.AddDependency("in_calibration_point_features");

                IGPCodedValueDomain lrsDomain = new GPCodedValueDomainClass();
                inputLRS.Domain = (IGPDomain)lrsDomain;
                parameters.Add(inputLRS);

                // The network choice depends on the LRS and starts empty. UpdateParameters fills
                // it with only the non-derived networks of the selected LRS.
                IGPParameterEdit inputNetwork = new GPParameterClass();
                inputNetwork.DataType = new GPStringTypeClass();
                inputNetwork.Value = new GPStringClass();
                inputNetwork.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                inputNetwork.DisplayName = ESRI.Solutions.AdvancedLRS.Core.Properties.Resources.Network;
                inputNetwork.Name = "in_network";
                inputNetwork.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                inputNetwork.AddDependency("in_lrs");

                IGPCodedValueDomain networkDomain = new GPCodedValueDomainClass();
                inputNetwork.Domain = (IGPDomain)networkDomain;
                parameters.Add(inputNetwork);

                // The calculation method defaults to Geometry. Its codes are the enum names, so
                // ParseParameters can turn the text back into the enum with Enum.Parse.
                IGPParameterEdit calculationMethod = new GPParameterClass();
                calculationMethod.DataType = new GPStringTypeClass();
                var calculationMethodDefaultValue = new GPStringClass();
                ((IGPValue)calculationMethodDefaultValue).SetAsText(EnumCalibrationPointMeasureCalculationMethod.Geometry.ToString());
                calculationMethod.Value = calculationMethodDefaultValue;
                calculationMethod.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                calculationMethod.DisplayName = ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.CalculationMethod;
                calculationMethod.Name = "in_calculation_method";
                calculationMethod.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;

                IGPCodedValueDomain calculationMethodDomain = new GPCodedValueDomainClass();
                calculationMethodDomain.AddStringCode(EnumCalibrationPointMeasureCalculationMethod.Geometry.ToString(), EnumCalibrationPointMeasureCalculationMethod.Geometry.ToString());
                calculationMethodDomain.AddStringCode(EnumCalibrationPointMeasureCalculationMethod.Attribute.ToString(), EnumCalibrationPointMeasureCalculationMethod.Attribute.ToString());
                calculationMethodDomain.AddStringCode(EnumCalibrationPointMeasureCalculationMethod.TotalRouteMeasure.ToString(), EnumCalibrationPointMeasureCalculationMethod.TotalRouteMeasure.ToString());
                calculationMethodDomain.AddStringCode(EnumCalibrationPointMeasureCalculationMethod.TotalCalibratedRouteMeasure.ToString(), EnumCalibrationPointMeasureCalculationMethod.TotalCalibratedRouteMeasure.ToString());
                calculationMethodDomain.AddStringCode(EnumCalibrationPointMeasureCalculationMethod.TotalMeasuredDistance2D.ToString(), EnumCalibrationPointMeasureCalculationMethod.TotalMeasuredDistance2D.ToString());
                calculationMethodDomain.AddStringCode(EnumCalibrationPointMeasureCalculationMethod.TotalMeasuredDistance3D.ToString(), EnumCalibrationPointMeasureCalculationMethod.TotalMeasuredDistance3D.ToString());
                calculationMethodDomain.AddStringCode(EnumCalibrationPointMeasureCalculationMethod.TotalMeasuredDistance4D.ToString(), EnumCalibrationPointMeasureCalculationMethod.TotalMeasuredDistance4D.ToString());

                calculationMethod.Domain = (IGPDomain)calculationMethodDomain;
                parameters.Add(calculationMethod);

                // The update method defaults to MoveFeatures. Its choices come from every name in
                // the enum, so a new enum member appears in the dialog automatically.
                IGPParameterEdit updateMethod = new GPParameterClass();
                updateMethod.DataType = new GPStringTypeClass();
                var updateMethodDefaultValue = new GPStringClass();
                ((IGPValue)updateMethodDefaultValue).SetAsText(EnumCalibrationPointUpdateMethod.MoveFeatures.ToString());
                updateMethod.Value = updateMethodDefaultValue;
                updateMethod.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                updateMethod.DisplayName = ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.UpdateMethod;
                updateMethod.Name = "in_update_method";
                updateMethod.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;

                IGPCodedValueDomain updateMethodDomain = new GPCodedValueDomainClass();

                foreach (string updateMethodName in Enum.GetNames(typeof (EnumCalibrationPointUpdateMethod)))
                {
                    updateMethodDomain.AddStringCode(updateMethodName, updateMethodName);
                }

                updateMethod.Domain = (IGPDomain)updateMethodDomain;
                parameters.Add(updateMethod);

                // The search tolerance defaults to 5. UpdateParameters replaces it with the XY
                // tolerance of the calibration point class whenever that class changes and its
                // tolerance is valid.
                IGPParameterEdit searchTolerance = new GPParameterClass();
                searchTolerance.DataType = new GPDoubleTypeClass();
                var searchToleranceDefault = new GPDoubleClass();
                searchToleranceDefault.Value = 5;
                searchTolerance.Value = searchToleranceDefault;
                searchTolerance.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                searchTolerance.DisplayName = ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.SearchTolerance;
                searchTolerance.Name = "in_search_tolerance";
                searchTolerance.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(searchTolerance);

                // The measure tolerance defaults to 1. UpdateParameters replaces it with the M
                // tolerance of the polyline class while the route parameter has not yet been
                // validated.
                IGPParameterEdit measureTolerance = new GPParameterClass();
                measureTolerance.DataType = new GPDoubleTypeClass();
                var measureToleranceDefault = new GPDoubleClass();
                measureToleranceDefault.Value = 1;
                measureTolerance.Value = measureToleranceDefault;
                measureTolerance.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                measureTolerance.DisplayName = ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.MeasureTolerance;
                measureTolerance.Name = "in_measure_tolerance";
                measureTolerance.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(measureTolerance);

                // Both optional date field parameters share this domain, which accepts only date
                // fields.
                IGPFieldDomain dateFieldDomain = new GPFieldDomainClass();
                dateFieldDomain.AddType(esriFieldType.esriFieldTypeDate);

                // Both date fields are optional. UpdateMessages requires that both are set or both
                // are empty, and ParseParameters only warns when either one is missing.
                IGPParameterEdit inFromDateField = new GPParameterClass();
                inFromDateField.DataType = new FieldTypeClass();
                inFromDateField.DisplayName = ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.FromDateField;
                inFromDateField.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                inFromDateField.Name = "in_from_date_field";
                inFromDateField.Value = new FieldClass();
                inFromDateField.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                inFromDateField.AddDependency("in_polyline_features");
                inFromDateField.Domain = (IGPDomain)dateFieldDomain;
                inFromDateField.Enabled = true;
                parameters.Add(inFromDateField);

                IGPParameterEdit inToDateField = new GPParameterClass();
                inToDateField.DataType = new FieldTypeClass();
                inToDateField.DisplayName = ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.ToDateField;
                inToDateField.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                inToDateField.Name = "in_to_date_field";
                inToDateField.Value = new FieldClass();
                inToDateField.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                inToDateField.AddDependency("in_polyline_features");
                inToDateField.Domain = (IGPDomain)dateFieldDomain;
                inToDateField.Enabled = true;
                parameters.Add(inToDateField);

                // The measure fields are strings chosen from a coded domain, not field parameters.
                // LoadListOfMeasureFields fills the domain with the numeric fields of the polyline
                // class. The fields start disabled and UpdateParameters enables them for the 2D
                // and 3D distance methods.
                IGPParameterEdit fromMeasureField = new GPParameterClass();
                fromMeasureField.DataType = new GPStringTypeClass();
                fromMeasureField.Value = new GPStringClass();
                fromMeasureField.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                fromMeasureField.DisplayName = ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.FromMeasureField;
                fromMeasureField.Name = "in_from_measure_field";
                fromMeasureField.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                fromMeasureField.AddDependency("in_polyline_features");
                fromMeasureField.Domain = new GPCodedValueDomainClass();
                fromMeasureField.Enabled = false;
                parameters.Add(fromMeasureField);

                IGPParameterEdit toMeasureField = new GPParameterClass();
                toMeasureField.DataType = new GPStringTypeClass();
                toMeasureField.Value = new GPStringClass();
                toMeasureField.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                toMeasureField.DisplayName = Properties.Resources.ToMeasureField;
                toMeasureField.Name = "in_to_measure_field";
                toMeasureField.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                toMeasureField.AddDependency("in_polyline_features");
                toMeasureField.Domain = new GPCodedValueDomainClass();
                toMeasureField.Enabled = false;
                parameters.Add(toMeasureField);

                // The source unit is optional here. UpdateMessages requires it for the Geometry
                // and Attribute methods, and ParseParameters falls back to the network's units
                // when it is empty.
                var sourceMeasureUnit =
                    DataValidationGpUtilities.CreateUnitOfMeasureGpParameter("in_source_unit_of_measure", Properties.Resources.SourceMeasureUnit, esriGPParameterType.esriGPParameterTypeOptional) as 
                    IGPParameterEdit;
                parameters.Add(sourceMeasureUnit);

                // The calibration direction defaults to FromMeasure. It is enabled, and required
                // by UpdateMessages, only for the TotalRouteMeasure and
                // TotalCalibratedRouteMeasure methods.
                IGPParameterEdit calibrationDirection = new GPParameterClass();
                calibrationDirection.DataType = new GPStringTypeClass();
                var calibrationDirectionDefaultValue = new GPStringClass();
                ((IGPValue)calibrationDirectionDefaultValue).SetAsText(EnumCalibrationDirection.FromMeasure.ToString());
                calibrationDirection.Value = calibrationDirectionDefaultValue;
                calibrationDirection.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                calibrationDirection.DisplayName = ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.CalibrationDirection;
                calibrationDirection.Name = "in_calibration_direction";
                calibrationDirection.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;

                IGPCodedValueDomain calibrationDirectionDomain = new GPCodedValueDomainClass();
                calibrationDirectionDomain.AddStringCode(EnumCalibrationDirection.FromMeasure.ToString(), EnumCalibrationDirection.FromMeasure.ToString());
                calibrationDirectionDomain.AddStringCode(EnumCalibrationDirection.ToMeasure.ToString(), EnumCalibrationDirection.ToMeasure.ToString());

                calibrationDirection.Domain = (IGPDomain)calibrationDirectionDomain;
                parameters.Add(calibrationDirection);

                // The gap handling type offers Summation, Increment and Ignore and defaults to
                // Summation. Choosing a network in the dialog overwrites it with that network's
                // own gap setting.
                IGPParameterEdit calibrationGapType = new GPParameterClass();
                calibrationGapType.Name = "in_gap_calibration_type";
                calibrationGapType.DisplayName = Properties.Resources.Gaps;
                calibrationGapType.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                calibrationGapType.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                calibrationGapType.DataType = new GPStringTypeClass();

                IGPCodedValueDomain gapCalDomain = new GPCodedValueDomainClass();
                gapCalDomain.AddStringCode(EnumCalibrationGeometryGaps.Summation.ToString(), EnumCalibrationGeometryGaps.Summation.ToString());
                gapCalDomain.AddStringCode(EnumCalibrationGeometryGaps.Increment.ToString(), EnumCalibrationGeometryGaps.Increment.ToString());
                gapCalDomain.AddStringCode(EnumCalibrationGeometryGaps.Ignore.ToString(), EnumCalibrationGeometryGaps.Ignore.ToString());
                calibrationGapType.Domain = (IGPDomain)gapCalDomain;

                var defaultGapType = new GPStringClass();
                ((IGPValue)defaultGapType).SetAsText(EnumCalibrationGeometryGaps.Summation.ToString());
                calibrationGapType.Value = defaultGapType;
                parameters.Add(calibrationGapType);

                // The gap increment defaults to 0.0. UpdateMessages rejects negative or
                // non-numeric text for it when the gap type is Summation or Increment.
                IGPParameterEdit incrementValue = new GPParameterClass
                                          {
                                              DataType = new GPDoubleTypeClass(),
                                              Value = new GPDoubleClass { Value = 0.0 },
                                              Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                                              DisplayName = Properties.Resources.IncrementValue,
                                              Name = "in_gap_measure_increment",
                                              ParameterType = esriGPParameterType.esriGPParameterTypeOptional
                                          };
                parameters.Add(incrementValue);

                // Derived Output Feature Class Parameters
                IGPParameter param = DataValidationGpUtilities.CreateOutputFeatureLayerGpParameter(esriGPParameterType.esriGPParameterTypeDerived, esriGeometryType.esriGeometryPoint, "out_feature", null);
                ((IGPParameterEdit)param).AddDependency("in_calibration_point_features");
                parameters.Add(param);

                return parameters;
            }
            catch (Exception ex)
            {
                // Construction failures are logged and yield null rather than a partial parameter
                // array.
                Logger.ErrorException("CreateParameterInfo() failed: " + ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Reads each parameter by its index constant and fills the typed out values, returning
        /// false after adding a GP error at the first fatal problem. Every out value is assigned
        /// first, so callers see these defaults even on failure. The defaults are not always the
        /// dialog defaults: the calculation method defaults to TotalRouteMeasure here and the gap
        /// type to Increment.
        /// </summary>
        public bool ParseParameters(IArray paramvalues, 
                                    IGPMessages message,
                                    out IFeatureClass routeFeatureClass,
                                    out string routeIdFieldName,
                                    out string fromDateFieldName,
                                    out string toDateFieldName,
                                    out List<string> routeIdsToProcess,
                                    out IFeatureClass calibrationPointFeatureClass, 
                                    out DateTime? temporalDate,
                                    out string routeWhereClause,
                                    out Lrs lrs,
                                    out Network network,
                                    out EnumCalibrationPointMeasureCalculationMethod calculationMethod,
                                    out EnumCalibrationPointUpdateMethod updateMethod,
                                    out double searchTolerance,
                                    out double measureTolerance,
                                    out string fromMeasureFieldName,
                                    out string toMeasureFieldName,
                                    out esriUnits sourceUOM,
                                    out EnumCalibrationDirection calibrationDirection,
                                    out EnumCalibrationGeometryGaps gapCalibrationType,
                                    out double gapMeasureIncrement)
        {
            // C# requires every out parameter to be set before any return, including the early
            // returns below.
            routeFeatureClass = null;
            routeIdFieldName = null;
            routeIdsToProcess = null;
            calibrationPointFeatureClass = null;
            temporalDate = null;
            routeWhereClause = null;
            lrs = null;
            network = null;
            // These values remain only if parsing stops before reaching them, or if the matching
            // optional parameter is empty.
            calculationMethod = EnumCalibrationPointMeasureCalculationMethod.TotalRouteMeasure;
            updateMethod = EnumCalibrationPointUpdateMethod.MoveFeatures;
            searchTolerance = 0;
            measureTolerance = 0;
            fromDateFieldName = null;
            toDateFieldName = null;
            fromMeasureFieldName = null;
            toMeasureFieldName = null;
            sourceUOM = esriUnits.esriUnknownUnits;
            calibrationDirection = EnumCalibrationDirection.FromMeasure;
            // If the gap type parameter is empty, the gap type stays Increment and the increment
            // stays 0.
            gapCalibrationType = EnumCalibrationGeometryGaps.Increment;
            gapMeasureIncrement = 0;

            try
            {
                
                // Decoding the layer yields both the feature class and the layer's filter, which
                // carries its definition query or selection.
                IGPParameter routeFCParam = (IGPParameter)paramvalues.get_Element(ParameterIndexRouteFeatureClass);
                IGPValue routeFCGpValue = GpUtil.UnpackGPValue(routeFCParam);
                IQueryFilter routeFilter;
                GpUtil.DecodeFeatureLayer(routeFCGpValue, out routeFeatureClass, out routeFilter);

                // If the layer cannot be opened, parsing stops here, before route IDs are
                // collected.
                if (routeFeatureClass == null)
                {
                    // Error: No route feature class defined
                    message.AddError(0, Properties.Resources.CouldNotOpenInputPolylineFeatureClass);
                    return false;
                }

                // The route where clause is null when the layer has no filter. It is passed on to
                // the updater and is also used below to detect a temporal view date.
                routeWhereClause = routeFilter?.WhereClause;

                IGPParameter routeIdFieldNameParam = (IGPParameter)paramvalues.get_Element(ParameterIndexRouteIdField);
                IGPValue routeIdFieldNameGpValue = GpUtil.UnpackGPValue(routeIdFieldNameParam);
                routeIdFieldName = routeIdFieldNameGpValue.GetAsText();
                // Route IDs are collected through the same filter, so only routes that pass the
                // layer's query or selection are processed.
                routeIdsToProcess = GetRouteIds(routeFeatureClass, routeFilter, routeIdFieldName);

                IGPParameter fromDateFieldNameGpParam = (IGPParameter)paramvalues.get_Element(ParameterIndexFromDateField);
                IGPValue fromDateFieldNameGpValue = GpUtil.UnpackGPValue(fromDateFieldNameGpParam);
                // A missing date value produces null, and an empty one produces empty text; both
                // count as unmapped in the check below.
                fromDateFieldName = fromDateFieldNameGpValue?.GetAsText();

                IGPParameter toDateFieldNameGpParam = (IGPParameter)paramvalues.get_Element(ParameterIndexToDateField);
                IGPValue toDateFieldNameGpValue = GpUtil.UnpackGPValue(toDateFieldNameGpParam);
                toDateFieldName = toDateFieldNameGpValue?.GetAsText();

                // Missing date fields only add a warning, and parsing continues with the names
                // left null or empty.
                if ((String.IsNullOrEmpty(fromDateFieldName)) || (String.IsNullOrEmpty(toDateFieldName)))
                {
                    message.AddWarning(ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.FromToDatesNotMapped);
                }


                IGPParameter calibrationPointFCParam = (IGPParameter)paramvalues.get_Element(ParameterIndexCalibrationPointFeatureClass);
                IGPValue calibrationPointFCGpValue = GpUtil.UnpackGPValue(calibrationPointFCParam);
                IQueryFilter qf;
                // Only the feature class is used; the calibration point layer's filter (qf) plays
                // no further part.
                GpUtil.DecodeFeatureLayer(calibrationPointFCGpValue, out calibrationPointFeatureClass, out qf);

                if (calibrationPointFeatureClass == null)
                {
                    // Error: No calibration point feature class defined
                    message.AddError(0, Properties.Resources.CouldNotOpenInputCPFeatureClass);
                    return false;
                }

                IGPParameter inputLrsParam = (IGPParameter)paramvalues.get_Element(ParameterIndexLrs);
                IGPValue inputLrsGpValue = GpUtil.UnpackGPValue(inputLrsParam);
                string lrsName = inputLrsGpValue.GetAsText();
                try
                {
                    // LRS definitions are read from the calibration point class's workspace.
                    // IfNotNull yields a null workspace if the class is not a dataset, and any
                    // exception during the lookup is reported with the same LRS error as a missing
                    // name.
                    var lrsCollection = LrsRepository.GetMultipleAsList((calibrationPointFeatureClass as IDataset)
                        .IfNotNull(ds => ds.Workspace) as IFeatureWorkspace, null);
                    // This name match is exact and case-sensitive, whereas UpdateParameters
                    // matches LRS names without regard to case.
                    lrs = lrsCollection.Find(o => o.Name.Equals(lrsName));

                }
                catch 
                {
                    message.AddError(0, string.Format(Properties.Resources.LRSName, AdvancedLRS.Core.Properties.Resources.Null));
                    return false;
                }
                // No LRS with the given name is fatal, because the network list, units and
                // workspace checks below all depend on it.
                if (lrs == null)
                {
                    message.AddError(0, string.Format(Properties.Resources.LRSName, AdvancedLRS.Core.Properties.Resources.Null));
                    return false;
                }

                IGPParameter inputNetworkParam = (IGPParameter)paramvalues.get_Element(ParameterIndexNetwork);
                IGPValue inputNetworkNameGpValue = GpUtil.UnpackGPValue(inputNetworkParam);
                string networkName = inputNetworkNameGpValue.GetAsText();
                try
                {
                    // The catch reports exceptions raised while searching the networks. A name
                    // that simply does not match leaves the network null, and
                    // UpdateCalibrationPoints returns with a warning for a null network.
                    network = lrs.Networks.Find(n => n.Name.Equals(networkName));
                }
                catch 
                {
                    // Error: No network defined
                    message.AddError(0, Properties.Resources.InvalidNetwork);
                    return false;
                }

                IGPParameter calculationMethodParameter = (IGPParameter)paramvalues.get_Element(ParameterIndexCalculationMethod);
                IGPValue calculationMethodGpValue = GpUtil.UnpackGPValue(calculationMethodParameter);
                // Enum.Parse is case-sensitive and throws on unknown text; the outer catch turns
                // that into a parameter error.
                calculationMethod = (EnumCalibrationPointMeasureCalculationMethod)Enum.Parse(typeof(EnumCalibrationPointMeasureCalculationMethod), calculationMethodGpValue.GetAsText());

                IGPParameter updateMethodParameter = (IGPParameter)paramvalues.get_Element(ParameterIndexFromUpdateMethod);
                IGPValue updateMethodGpValue = GpUtil.UnpackGPValue(updateMethodParameter);
                updateMethod = (EnumCalibrationPointUpdateMethod)Enum.Parse(typeof(EnumCalibrationPointUpdateMethod), updateMethodGpValue.GetAsText());

                IGPParameter searchToleranceParameter = (IGPParameter)paramvalues.get_Element(ParameterIndexSearchTolerance);
                IGPValue searchToleranceGpValue = GpUtil.UnpackGPValue(searchToleranceParameter);
                // TryParse sets the out value to 0 when the text is not numeric, so unreadable
                // text silently becomes a tolerance of 0.
                if (searchToleranceGpValue != null)
                {
                    double.TryParse(searchToleranceGpValue.GetAsText(), out searchTolerance);
                }

                IGPParameter measureToleranceParameter = (IGPParameter)paramvalues.get_Element(ParameterIndexMeasureTolerance);
                IGPValue measureToleranceGpValue = GpUtil.UnpackGPValue(measureToleranceParameter);
                if (measureToleranceGpValue != null)
                {
                    double.TryParse(measureToleranceGpValue.GetAsText(), out measureTolerance);
                }

                IGPParameter fromMeasureFieldNameGpParam = (IGPParameter)paramvalues.get_Element(ParameterIndexFromMeasureField);
                IGPValue fromMeasureFieldNameGpValue = GpUtil.UnpackGPValue(fromMeasureFieldNameGpParam);
                fromMeasureFieldName = fromMeasureFieldNameGpValue?.GetAsText();

                IGPParameter toMeasureFieldNameGpParam = (IGPParameter)paramvalues.get_Element(ParameterIndexToMeasureField);
                IGPValue toMeasureFieldNameGpValue = GpUtil.UnpackGPValue(toMeasureFieldNameGpParam);
                toMeasureFieldName = toMeasureFieldNameGpValue?.GetAsText();

                IGPParameter sourceMeasureUnitsGpParam = (IGPParameter)paramvalues.get_Element(ParameterIndexSourceMeasureUnits);
                IGPValue sourceMeasureUnitsGpValue = GpUtil.UnpackGPValue(sourceMeasureUnitsGpParam);
                // An empty source unit falls back to the network's unit of measure, cast to
                // esriUnits. Otherwise the text is mapped by LrsUnits.GetUnitValue.
                sourceUOM = sourceMeasureUnitsGpValue == null
                    ? (esriUnits)network.UnitsOfMeasure
                    : LrsUnits.GetUnitValue(sourceMeasureUnitsGpValue.GetAsText());

                // The chosen unit is echoed only for the Geometry and Attribute methods, the ones
                // that use it. The text is null when the parameter was empty.
                if (calculationMethod == EnumCalibrationPointMeasureCalculationMethod.Geometry ||
                    calculationMethod == EnumCalibrationPointMeasureCalculationMethod.Attribute)
                {
                    message.AddMessage(string.Format(Properties.Resources.SourceMeasureUnitName, sourceMeasureUnitsGpValue.IfNotNull(pv => pv.GetAsText())));
                }

                IGPParameter calibrationDirectionGpParam = (IGPParameter)paramvalues.get_Element(ParameterIndexCalibrationDirection);
                IGPValue calibrationDirectionGpValue = GpUtil.UnpackGPValue(calibrationDirectionGpParam);
                // An unreadable direction is fatal only for the two total route methods. For any
                // other method the exception is swallowed and FromMeasure is kept.
                try
                {
                    if (calibrationDirectionGpValue.IsEmpty() == false)
                    {
                        calibrationDirection = (EnumCalibrationDirection)Enum.Parse(typeof(EnumCalibrationDirection), calibrationDirectionGpValue.GetAsText());
                    }
                }
                catch 
                {
                    if (calculationMethod == EnumCalibrationPointMeasureCalculationMethod.TotalRouteMeasure ||
                        calculationMethod == EnumCalibrationPointMeasureCalculationMethod.TotalCalibratedRouteMeasure)
                    {
                        message.AddError(0, Properties.Resources.InvalidCalibrationDirection);
                        return false;
                    }
                }

                IGPParameter calibrationGapTypeGpParam = (IGPParameter)paramvalues.get_Element(ParameterIndexGapCalibrationType);
                IGPValue calibrationGapTypeGpValue = GpUtil.UnpackGPValue(calibrationGapTypeGpParam);
                // Enum.Parse here is case-sensitive, while the comparisons below ignore case. Text
                // that differs only in case therefore throws and reaches the outer catch.
                if (calibrationGapTypeGpValue.IsEmpty() == false)
                {
                    var gapType = calibrationGapTypeGpValue.GetAsText();
                    gapCalibrationType = (EnumCalibrationGeometryGaps) Enum.Parse(typeof (EnumCalibrationGeometryGaps), gapType);

                    if (gapType.Equals(EnumCalibrationGeometryGaps.Summation.ToString(),
                                       StringComparison.InvariantCultureIgnoreCase) ||
                        gapType.Equals(EnumCalibrationGeometryGaps.Increment.ToString(),
                                       StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The increment is read only for Summation and Increment; with Ignore it
                        // stays 0.
                        IGPParameter incrementParam = (IGPParameter) paramvalues.get_Element(ParameterIndexGapIncrement);
                        IGPValue incrementValue = GpUtil.UnpackGPValue(incrementParam);
                        if (incrementValue.IsEmpty() == false)
                        {
                            double.TryParse(incrementValue.GetAsText(), out gapMeasureIncrement);
                        }
                        // double.TryParse accepts text such as "NaN" or "Infinity", so those
                        // values are reset here. For example, "Infinity" parses to positive
                        // infinity and becomes 0.0.
                        if (Double.IsNaN(gapMeasureIncrement) || Double.IsInfinity(gapMeasureIncrement))
                        {
                            gapMeasureIncrement = 0.0;
                        }
                    }
                }

                // Direction and gap settings are echoed only for the methods that use them.
                if (calculationMethod == EnumCalibrationPointMeasureCalculationMethod.TotalRouteMeasure ||
                    calculationMethod == EnumCalibrationPointMeasureCalculationMethod.TotalCalibratedRouteMeasure)
                {
                    message.AddMessage(string.Format(ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.CalibrationDirection, calibrationDirection.ToString()));
                    message.AddMessage(string.Format(ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.HandleGeometryGapsMethod, gapCalibrationType.ToString()));
                    message.AddMessage(string.Format(ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.RouteGapMeasureIncrement, gapMeasureIncrement));
                }

                // The route feature class can come from a versioned arcsde instance, but we can still use it is we know which LRS
                // we are editing and that the route feature class is a route in that LRS
                bool sameWorkspace = routeFeatureClass.GetFeatureWorkspace() == lrs.FeatureWorkspace;
                // A temporal view date is derived only when all three hold: the route layer has a
                // where clause, it lives in the LRS's feature workspace (compared by reference),
                // and its table's local name equals the network's persisted route table name,
                // ignoring case.
                if (!string.IsNullOrEmpty(routeWhereClause) && sameWorkspace && ((IDataset)routeFeatureClass).Name.GetLocalTableName(true).IsEqual(network.PersistedFeatureClassName.GetLocalTableName(true), StringComparison.OrdinalIgnoreCase))
                {
                    // ParseTVD pulls a date from the clause. IsDefQueryCustom then rebuilds the
                    // standard temporal clause for that date from the network's date fields. If
                    // the two clauses differ, or no date was found, the date is dropped and the
                    // clause is treated as an ordinary filter.
                    temporalDate = routeWhereClause.ParseTVD();
                    if (IsDefQueryCustom(lrs, routeWhereClause, temporalDate, network.FromDateFieldName,
                                         network.ToDateFieldName) || !temporalDate.HasValue)
                    {
                        temporalDate = null;
                    }
                }                
                // Reaching here means all required values were read; optional values not supplied
                // keep their defaults.
                return true;
            }
            catch (Exception ex)
            {
                // Any other exception, including a failed Enum.Parse, is logged and reported as
                // one parameter error.
                Logger.ErrorException("Error while parsing parameters for event relocation. " + ex.Message, ex);
                message.AddError(0, string.Format(Properties.Resources.ProcessToolParametersError, ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Runs the update with the values from ParseParameters. It rejects missing or derived
        /// networks, sets up progress, delegates to the core updater, and adds indexes to the LRS
        /// calibration point class only when the update succeeds.
        /// </summary>
        public void UpdateCalibrationPoints(IFeatureClass routeFeatureClass,
                                            string routeIdFieldName,
                                            string fromDateFieldName,
                                            string toDateFieldName,
                                            List<string> routeIdsToProcess,
                                            DateTime? temporalDate,
                                            string routeWhereClause,
                                            Lrs lrs,
                                            Network network,
                                            EnumCalibrationPointMeasureCalculationMethod calculationMethod,
                                            EnumCalibrationPointUpdateMethod updateMethod,
                                            double searchTolerance,
                                            double measureTolerance,
                                            string fromMeasureFieldName,
                                            string toMeasureFieldName,
                                            esriUnits sourceUOM,
                                            EnumCalibrationDirection calibrationDirection,
                                            EnumCalibrationGeometryGaps gapCalibrationType,
                                            double gapMeasureIncrement,
                                            ITrackCancel trackCancel,
                                            IGPMessages message)
        {
            // A missing or derived network ends the run with a warning rather than an error, and
            // nothing is edited. UpdateParameters never offers derived networks, but typed values
            // are checked again here.
            if (network == null || network.IsDerived)
            {
                var invalidNetwork = Properties.Resources.InvalidNetwork;
                Logger.Warn(invalidNetwork);
                message.LogGPMessage(invalidNetwork, MessageType.Warning);
                return;
            }

            IStepProgressor stepProgressor = null;
            if (trackCancel != null)
            {
                // The cancel tracker is used as a step progressor whose range runs from 0 to the
                // number of routes to process.
                stepProgressor = (IStepProgressor) trackCancel;
                stepProgressor.MinRange = 0;
                stepProgressor.MaxRange = routeIdsToProcess.Count;
                stepProgressor.Message = Properties.Resources.GeneratingCalibrationPoints;
                stepProgressor.Position = -1;
                stepProgressor.Show();
            }

            // The core updater receives the tolerances, the progress objects and the message sink;
            // the network's display precision is passed with the other options.
            var calibrationUpdater = new ESRI.Solutions.AdvancedLRS.Core.CalibrationPointUpdater(lrs, searchTolerance, measureTolerance, trackCancel, stepProgressor, message);            
            // A failed or cancelled update has reported its error and undone its edits.
            if (!calibrationUpdater.UpdateCalibrationPoints(calculationMethod, updateMethod, routeFeatureClass, network, routeIdFieldName,
                                                       fromDateFieldName, toDateFieldName,
                                                       fromMeasureFieldName, toMeasureFieldName, routeIdsToProcess,
                                                       temporalDate, sourceUOM, routeWhereClause, calibrationDirection,
                                                       Utils.GetGapCalibrationType(gapCalibrationType), gapMeasureIncrement, network.MeasuresDisplayPrecision))
            {
                // The index step is skipped after a failed or cancelled run.
                return;
            }

            // The calibration point class of the LRS gets indexes on its route ID, network ID,
            // from date and to date fields. Each index is named "ix_" followed by the field name;
            // for a field named RouteId the name is ix_RouteId.
            lrs.CalibrationPointFeatureClass.AddIndex($"ix_{lrs.FieldNames.CalibrationPoint.RouteId}", lrs.FieldNames.CalibrationPoint.RouteId);
            lrs.CalibrationPointFeatureClass.AddIndex($"ix_{lrs.FieldNames.CalibrationPoint.NetworkId}", lrs.FieldNames.CalibrationPoint.NetworkId);
            lrs.CalibrationPointFeatureClass.AddIndex($"ix_{lrs.FieldNames.CalibrationPoint.FromDate}", lrs.FieldNames.CalibrationPoint.FromDate);
            lrs.CalibrationPointFeatureClass.AddIndex($"ix_{lrs.FieldNames.CalibrationPoint.ToDate}", lrs.FieldNames.CalibrationPoint.ToDate);
        }

        /// <summary>
        /// Runs after the framework's own validation and overwrites messages for single parameters
        /// by index. It rewords domain failures and adds the cross-parameter requirements that
        /// depend on the chosen calculation method.
        /// </summary>
        public static void UpdateMessages(IArray paramvalues, IGPMessages messages)
        {
            var param = (IGPParameter)paramvalues.get_Element(ParameterIndexRouteFeatureClass);
            IGPValue fcGpValue = GpUtil.UnpackGPValue(param);
            // Route checks run only when a route layer is set, so an empty required input keeps
            // the framework's own message.
            if (fcGpValue.IsEmpty() == false)
            {
                // Any non-zero validation code against the polyline-only domain is replaced with a
                // message saying the layer is not a polyline feature class.
                if (param.DataType.ValidateValue(fcGpValue, param.Domain).ErrorCode != 0)
                {
                    messages.ReplaceError(ParameterIndexRouteFeatureClass, 0, Properties.Resources.NotAPolylineFeatureClass);
                }
                // The route ID field is only checked for blank text; whether it exists is checked
                // when GetRouteIds runs.
                if ((((IGPParameter) paramvalues.get_Element(ParameterIndexRouteIdField)).Value.GetAsText()).IsNullOrWhiteSpace())
                {
                    messages.ReplaceError(ParameterIndexRouteIdField, 0, Properties.Resources.RouteIdFieldNotFound);
                }
            }

            // From date field
            param = (IGPParameter)paramvalues.get_Element(ParameterIndexFromDateField);
            fcGpValue = GpUtil.UnpackGPValue(param);
            // Records whether a from date field is set, for the both-or-neither check below.
            bool withFromDate = fcGpValue != null && fcGpValue.IsEmpty() == false;
            // When validation returns code 308 for a set date field, the message is replaced with
            // an empty one, which clears it. Other codes are left as they are.
            if (fcGpValue != null && fcGpValue.IsEmpty() == false && param.DataType.ValidateValue(fcGpValue, param.Domain).ErrorCode == 308)
            {
                IGPMessage message = new GPMessageClass();
                message.Type = esriGPMessageType.esriGPMessageTypeEmpty;
                messages.Replace(ParameterIndexFromDateField, message);
            }

            // To date field
            param = (IGPParameter)paramvalues.get_Element(ParameterIndexToDateField);
            fcGpValue = GpUtil.UnpackGPValue(param);
            // Records whether a to date field is set, for the both-or-neither check below.
            bool withToDate = fcGpValue != null && fcGpValue.IsEmpty() == false;
            if (fcGpValue != null && fcGpValue.IsEmpty() == false && param.DataType.ValidateValue(fcGpValue, param.Domain).ErrorCode == 308)
            {
                IGPMessage message = new GPMessageClass();
                message.Type = esriGPMessageType.esriGPMessageTypeEmpty;
                messages.Replace(ParameterIndexToDateField, message);
            }

            // Check that form and to dates are both either defined or undefined
            if ((withFromDate && !withToDate) || (!withFromDate && withToDate))
            {
                // When exactly one date field is set, both parameters get the same error. For
                // example, a from date without a to date flags both. Both set or both empty
                // passes.
                messages.ReplaceError(ParameterIndexFromDateField, 0, ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.DateFieldEmpty);
                messages.ReplaceError(ParameterIndexToDateField, 0, ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.DateFieldEmpty);
            }

            param = (IGPParameter)paramvalues.get_Element(ParameterIndexCalibrationPointFeatureClass);
            fcGpValue = GpUtil.UnpackGPValue(param);
            // A non-empty value that fails the point-only domain gets a specific "not a point
            // feature class" error.
            if (!fcGpValue.IsEmpty() && param.DataType.ValidateValue(fcGpValue, param.Domain).ErrorCode != 0)
            {
                messages.ReplaceError(ParameterIndexCalibrationPointFeatureClass, 0, Properties.Resources.CPNotAPointFeatureClass);
            }

            IGPValue calculationMethodGpValue = GpUtil.UnpackGPValue(paramvalues.get_Element(ParameterIndexCalculationMethod));
            // An empty calculation method skips every method-specific requirement below.
            if (calculationMethodGpValue.IsEmpty() == false)
            {
                // Only the 2D and 3D distance methods require both measure fields, matching the
                // methods for which UpdateParameters enables those fields.
                if (calculationMethodGpValue.GetAsText().Equals(EnumCalibrationPointMeasureCalculationMethod.TotalMeasuredDistance2D.ToString(),StringComparison.InvariantCultureIgnoreCase) || 
                    calculationMethodGpValue.GetAsText().Equals(EnumCalibrationPointMeasureCalculationMethod.TotalMeasuredDistance3D.ToString(),StringComparison.InvariantCultureIgnoreCase))
                {
                    if
                    ((GpUtil.UnpackGPValue(paramvalues.get_Element(ParameterIndexFromMeasureField)).IsEmpty()))
                    {
                        messages.ReplaceError(ParameterIndexFromMeasureField, 0, ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.FromMeasureFieldNotDefined);
                    }
                    if
                    ((GpUtil.UnpackGPValue(paramvalues.get_Element(ParameterIndexToMeasureField)).IsEmpty()))
                    {
                        messages.ReplaceError(ParameterIndexToMeasureField, 0, ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.ToMeasureFieldNotDefined);
                    }                    
                }

                if (calculationMethodGpValue.GetAsText().Equals(EnumCalibrationPointMeasureCalculationMethod.Geometry.ToString(), StringComparison.InvariantCultureIgnoreCase) ||
                    calculationMethodGpValue.GetAsText().Equals(EnumCalibrationPointMeasureCalculationMethod.Attribute.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    // Geometry and Attribute require a source unit, even though the parameter
                    // itself is declared optional.
                    var sourceUOM = GpUtil.UnpackGPValue(paramvalues.get_Element(ParameterIndexSourceMeasureUnits));
                    if (sourceUOM == null || sourceUOM.IsEmpty())
                    {
                        messages.ReplaceError(ParameterIndexSourceMeasureUnits, 0, ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.LinearUnitNotDefined);
                    }
                }

                if (calculationMethodGpValue.GetAsText().Equals(EnumCalibrationPointMeasureCalculationMethod.TotalRouteMeasure.ToString(), StringComparison.InvariantCultureIgnoreCase) ||
                    calculationMethodGpValue.GetAsText().Equals(EnumCalibrationPointMeasureCalculationMethod.TotalCalibratedRouteMeasure.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    // The two total route methods require a calibration direction and a gap type.
                    var calibrationDirection = GpUtil.UnpackGPValue(paramvalues.get_Element(ParameterIndexCalibrationDirection));
                    if (calibrationDirection == null || calibrationDirection.IsEmpty())
                    {
                        messages.ReplaceError(ParameterIndexCalibrationDirection, 0, ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.CalibrationDirectionNotDefined);
                    }

                    var gapTypeGpValue = GpUtil.UnpackGPValue(paramvalues.get_Element(ParameterIndexGapCalibrationType));
                    if (gapTypeGpValue == null || gapTypeGpValue.IsEmpty())
                    {
                        messages.ReplaceError(ParameterIndexGapCalibrationType, 0, ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.AddEuclideanDistanceForGapsNotDefined);
                        // Without a gap type, the increment cannot be judged, so validation stops
                        // here.
                        return;
                    }

                    string gapType = gapTypeGpValue.GetAsText();
                    if (gapType.Equals(EnumCalibrationGeometryGaps.Summation.ToString(), StringComparison.InvariantCultureIgnoreCase) ||
                        gapType.Equals(EnumCalibrationGeometryGaps.Increment.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        var incrementValue = GpUtil.UnpackGPValue(paramvalues.get_Element(ParameterIndexGapIncrement));

                        // The increment must be present, parse as a number and be zero or more
                        // when the gap type is Summation or Increment. For example, "-1" or "abc"
                        // is flagged and "0" passes.
                        if (incrementValue == null || incrementValue.IsEmpty() ||
                            double.TryParse(incrementValue.GetAsText(), out var incrementValueNumeric) == false || incrementValueNumeric < 0)
                        {
                            messages.ReplaceError(ParameterIndexGapIncrement, 0, ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.IncrementNotDefined);
                        }
                    }
                }
            }
        }

        // Updates to controlling parameters
        public void UpdateParameters(IArray paramvalues)
        {
            // Refreshes dependent parameters after each dialog change, in this order: measure
            // field lists and M tolerance from the route layer; tolerance, LRS and network lists
            // and gap defaults from the point layer; enabled states from the calculation method;
            // and finally the derived output.
            IGPParameter param = paramvalues.get_Element(ParameterIndexRouteFeatureClass) as IGPParameter;
            IGPValue fcGpValue = GpUtil.UnpackGPValue(param);

            // Route-based refreshes happen only when a route layer is set.
            if (fcGpValue.IsEmpty() == false)
            {
                // Decode Input to Feature Class
                IFeatureClass polylineFC;
                IQueryFilter filter;

                try
                {
                    // A COM failure while decoding the route layer abandons the whole refresh,
                    // including the point layer handling and the enabled states below.
                    GpUtil.DecodeFeatureLayer(fcGpValue, out polylineFC, out filter);
                }
                catch (COMException) { return; }

                // Update From/To measure fields if not already validated
                if ((polylineFC != null) && (param != null) && (!param.HasBeenValidated))
                {
                    // Both measure field lists are rebuilt from the polyline class's numeric
                    // fields while the route parameter has not been validated, which is the case
                    // after it changes.
                    LoadListOfMeasureFields(paramvalues, polylineFC, ParameterIndexFromMeasureField);
                    LoadListOfMeasureFields(paramvalues, polylineFC, ParameterIndexToMeasureField);


                    // The measure tolerance is taken from the spatial reference's M tolerance only
                    // when one is set. This replaces any value the user typed.
                    var srt = polylineFC.GetSpatialReference() as ISpatialReferenceTolerance;
                    if (srt != null && srt.MToleranceValid != esriSRToleranceEnum.esriSRToleranceIsNaN)
                    {
                        param = paramvalues.get_Element(ParameterIndexMeasureTolerance) as IGPParameter;
                        param?.Value.SetAsText(srt.MTolerance.ToString());
                    }
                }

            }

            // The point layer drives the search tolerance, the LRS and network lists, and the gap
            // defaults.
            IGPValue cpLayerGpValue = GpUtil.UnpackGPValue(paramvalues.get_Element(ParameterIndexCalibrationPointFeatureClass));
            if (cpLayerGpValue.IsEmpty() == false)
            {
                try
                {
                    // Decode Input to Calibration Point Feature Class to obtain the feature class and definition query
                    IFeatureClass cpLayer;
                    IQueryFilter filter;
                    GpUtil.DecodeFeatureLayer(cpLayerGpValue, out cpLayer, out filter);

                    if (cpLayer != null)
                    {
                        // The index of the parameter that just changed is used further down to
                        // react to a new network choice.
                        int changedParameter = Utils.GetChangedParameterIndex(paramvalues);

                        // This is true on the first refresh, when no class has been stored yet, or
                        // when the newly decoded class is a different object from the stored one.
                        bool hasChanged = ((_calibrationPointFeatureClass == null) ||
                                            ((_calibrationPointFeatureClass != null) && (_calibrationPointFeatureClass != cpLayer)));

                        // The new class is stored immediately, so the next refresh compares
                        // against it.
                        _calibrationPointFeatureClass = cpLayer;

                        // If the point feature class has changed, then update the xytolerance value
                        if (hasChanged)
                        {                            
                            // A changed point class resets the search tolerance to its XY
                            // tolerance, when that tolerance is valid.
                            var srt = _calibrationPointFeatureClass.GetSpatialReference() as ISpatialReferenceTolerance;
                            if (srt != null && srt.XYToleranceValid != esriSRToleranceEnum.esriSRToleranceIsNaN)
                            {
                                param = paramvalues.get_Element(ParameterIndexSearchTolerance) as IGPParameter;
                                param?.Value.SetAsText(srt.XYTolerance.ToString());
                            }
                        }

                        // Check if we should update the LRS and Network list
                        IGPValue lrsGpValue = GpUtil.UnpackGPValue(paramvalues.get_Element(ParameterIndexLrs));
                        IGPValue networkGpValue = GpUtil.UnpackGPValue(paramvalues.get_Element(ParameterIndexNetwork));

                        // Empty parameter values become empty strings so the name comparisons
                        // below are safe.
                        string lrsName = lrsGpValue.IsEmpty() ? string.Empty : lrsGpValue.GetAsText();
                        string networkName = networkGpValue.IsEmpty() ? string.Empty : networkGpValue.GetAsText();

                        // A new point class or an empty LRS value triggers a reload of the LRS
                        // list. hasChanged is set so that the network list is rebuilt as well.
                        if (hasChanged || lrsGpValue.IsEmpty())
                        {
                            // Update lrsList if LRS parameter is not defined
                            _lrsName = string.Empty;
                            _lrsList.Clear();
                            LoadLrsList(paramvalues, cpLayer);
                            hasChanged = true;

                            // Clear the LRS and network values that are no longer in the updated list
                            if (!String.IsNullOrEmpty(lrsName))
                            {
                                // A previously chosen LRS is kept only if the reloaded list still
                                // offers it, matching names without regard to case.
                                int index = _lrsList.FindIndex(lrs => lrs.Name.IsEqual(lrsName, StringComparison.OrdinalIgnoreCase));

                                // If the selected lrsName is not in the updated list clear the LRS parameter
                                if (index < 0)
                                {
                                    lrsGpValue.Empty();
                                }
                            }

                            // This runs only when no network is chosen. It empties the network
                            // value when the LRS is not in the list or has no network with that
                            // name.
                            if (string.IsNullOrEmpty(networkName))
                            {
                                var index = _lrsList.FindIndex(
                                    obj => obj.Name.IsEqual(lrsName, StringComparison.OrdinalIgnoreCase));

                                if (index < 0 || 
                                    _lrsList[index].Networks.FindIndex(
                                        obj => obj.Name.IsEqual(networkName, StringComparison.OrdinalIgnoreCase)) < 0)
                                {
                                    networkGpValue.Empty();
                                }
                            }
                        }

                        param = paramvalues.get_Element(ParameterIndexLrs) as IGPParameter;

                        // Network choices are rebuilt when anything above changed or the LRS
                        // parameter has not been validated, for example right after the user picks
                        // an LRS.
                        if (hasChanged || (param != null && !param.HasBeenValidated))
                        {
                            string lrsText = lrsGpValue.GetAsText();
                            // A different LRS name than last time counts as a change, which forces
                            // the network list to be rebuilt for the new LRS.
                            if (!_lrsName.IsEqual(lrsText, StringComparison.OrdinalIgnoreCase))
                            {
                                _lrsName = lrsText;
                                hasChanged = true;
                            }

                            var networkGpParam = paramvalues.get_Element(ParameterIndexNetwork) as IGPParameter;
                            var networkCollection = networkGpParam?.Domain as IGPCodedValueDomain;

                            if (!lrsGpValue.IsEmpty())
                            {
                                // With an LRS chosen, the network list is rebuilt only after a
                                // change or while no network is selected. This avoids wiping a
                                // valid selection on unrelated refreshes.
                                if (hasChanged || networkGpValue.IsEmpty())
                                {
                                    // Check for null or empty _lrsList
                                    if (_lrsList.IsEmpty())
                                    {
                                        // The list can be empty here, for instance when an LRS
                                        // value already exists but this instance has not loaded
                                        // the list yet.
                                        LoadLrsList(paramvalues, cpLayer);
                                    }

                                    // Update the network name collection
                                    var index = _lrsList.FindIndex(lrs => lrs.Name.IsEqual(_lrsName, StringComparison.OrdinalIgnoreCase));

                                    if (index >= 0)
                                    {
                                        var lrs = _lrsList[index];
                                        networkCollection?.Empty();
                                        foreach (var network in lrs.Networks)
                                        {
                                            // Derived networks are left out because
                                            // UpdateCalibrationPoints refuses to run on them.
                                            if (network.IsDerived == false)
                                            {
                                                networkCollection?.AddStringCode(network.Name, network.Name);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // When the LRS has been cleared, its network choices are cleared
                                // too.
                                if (hasChanged)
                                {
                                    networkCollection?.Empty();
                                }
                            }
                        }

                        // Only when the user has just chosen a network, and both names are set,
                        // are the gap settings copied from that network's definition into the gap
                        // type and increment parameters.
                        if ((changedParameter == ParameterIndexNetwork) && (string.IsNullOrEmpty(lrsName) == false) && (string.IsNullOrEmpty(networkName) == false))
                        {
                             if (_lrsList.IsEmpty())
                            {
                                LoadLrsList(paramvalues, cpLayer);
                            }
                        
                            var lrs = _lrsList.Find(l => l != null && l.Name.IsEqual(lrsName, StringComparison.OrdinalIgnoreCase));
                            if (lrs != null)
                            {
                                var network = lrs.Networks.Find(n => n != null && n.Name.IsEqual(networkName, StringComparison.OrdinalIgnoreCase));
                                if (network != null)
                                {
                                    // The network's stored gap setting is converted to the
                                    // dialog's enum. For example, a network that ignores gaps sets
                                    // the gap type to Ignore, and its gap offset becomes the
                                    // increment value.
                                    EnumCalibrationGeometryGaps gapType = Utils.GetGapCalibrationType(network.GapCalibration);
                                    double incrementValue = network.GapCalibrationOffset;

                                    var gapGpValue = new GPStringClass();
                                    ((IGPValue)gapGpValue).SetAsText(gapType.ToString());
                                    var gapParameter = paramvalues.get_Element(ParameterIndexGapCalibrationType) as IGPParameterEdit;
                                    if (gapParameter != null)
                                    {
                                        gapParameter.Value = gapGpValue;
                                    }

                                    var incrementGpValue = new GPDoubleClass
                                    {
                                        Value = incrementValue
                                    };
                                   
                                    var incrementGpParameter = paramvalues.get_Element(ParameterIndexGapIncrement) as IGPParameterEdit;
                                    if (incrementGpParameter != null)
                                    {
                                        incrementGpParameter.Value = incrementGpValue;
                                    }
                                }
                            }
                        }

                    }
                }
                catch (Exception)
                {
                }
            }

            // The enabled state of each parameter follows the calculation method on every refresh,
            // even when the point layer handling above failed.
            IGPValue calculationMethodGpValue = GpUtil.UnpackGPValue(paramvalues.get_Element(ParameterIndexCalculationMethod));
            // The measure fields are enabled only for TotalMeasuredDistance2D and
            // TotalMeasuredDistance3D; every other method, or an empty method, disables them.
            if (calculationMethodGpValue.IsEmpty() ||
                (!calculationMethodGpValue.GetAsText().Equals(EnumCalibrationPointMeasureCalculationMethod.TotalMeasuredDistance2D.ToString(), StringComparison.InvariantCultureIgnoreCase) &&
                 !calculationMethodGpValue.GetAsText().Equals(EnumCalibrationPointMeasureCalculationMethod.TotalMeasuredDistance3D.ToString(), StringComparison.InvariantCultureIgnoreCase)))
            {
                (paramvalues.get_Element(ParameterIndexFromMeasureField) as IGPParameterEdit).Enabled = false;
                (paramvalues.get_Element(ParameterIndexToMeasureField) as IGPParameterEdit).Enabled = false;
            }
            else
            {
                (paramvalues.get_Element(ParameterIndexFromMeasureField) as IGPParameterEdit).Enabled = true;
                (paramvalues.get_Element(ParameterIndexToMeasureField) as IGPParameterEdit).Enabled = true;
            }
            // The source unit is enabled only for the Geometry and Attribute methods.
            if (calculationMethodGpValue.IsEmpty() ||
                (!calculationMethodGpValue.GetAsText().Equals(EnumCalibrationPointMeasureCalculationMethod.Geometry.ToString(), StringComparison.InvariantCultureIgnoreCase) &&
                 !calculationMethodGpValue.GetAsText().Equals(EnumCalibrationPointMeasureCalculationMethod.Attribute.ToString(), StringComparison.InvariantCultureIgnoreCase)))
            {
                (paramvalues.get_Element(ParameterIndexSourceMeasureUnits) as IGPParameterEdit).Enabled = false;
            }
            else
            {
                
                (paramvalues.get_Element(ParameterIndexSourceMeasureUnits) as IGPParameterEdit).Enabled = true;
            }
            // Direction, gap type and increment are enabled only for the two total route methods
            // and disabled for all others.
            if ((calculationMethodGpValue.IsEmpty() == false &&
                 calculationMethodGpValue.GetAsText().Equals(EnumCalibrationPointMeasureCalculationMethod.TotalRouteMeasure.ToString(), StringComparison.InvariantCultureIgnoreCase)) ||
                calculationMethodGpValue.GetAsText().Equals(EnumCalibrationPointMeasureCalculationMethod.TotalCalibratedRouteMeasure.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                (paramvalues.get_Element(ParameterIndexCalibrationDirection) as IGPParameterEdit).Enabled = true;
                (paramvalues.get_Element(ParameterIndexGapCalibrationType) as IGPParameterEdit).Enabled = true;
                (paramvalues.get_Element(ParameterIndexGapIncrement) as IGPParameterEdit).Enabled = true;

                var gapGpValue = GpUtil.UnpackGPValue(paramvalues.get_Element(ParameterIndexGapCalibrationType));
                string gapValue = gapGpValue.GetAsText();
                // Within those methods, the increment stays enabled for Summation or Increment and
                // is disabled for Ignore.
                if ( gapValue.Equals(EnumCalibrationGeometryGaps.Summation.ToString(),StringComparison.InvariantCultureIgnoreCase) || 
                    gapValue.Equals(EnumCalibrationGeometryGaps.Increment.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    (paramvalues.get_Element(ParameterIndexGapIncrement) as IGPParameterEdit).Enabled = true;
                }
                else if (gapValue.Equals(EnumCalibrationGeometryGaps.Ignore.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    (paramvalues.get_Element(ParameterIndexGapIncrement) as IGPParameterEdit).Enabled = false;
                }
            }
            else
            {
                (paramvalues.get_Element(ParameterIndexCalibrationDirection) as IGPParameterEdit).Enabled = false;
                (paramvalues.get_Element(ParameterIndexGapCalibrationType) as IGPParameterEdit).Enabled = false;
                (paramvalues.get_Element(ParameterIndexGapIncrement) as IGPParameterEdit).Enabled = false;
            }

            // Output Feature Class Handling
            param = paramvalues.get_Element(ParameterIndexOutputFeatureLayer) as IGPParameter;
            // The derived output always receives a fresh copy of the calibration point layer
            // value, so the tool reports the edited layer as its output.
            GpUtil.PackGPValue(cpLayerGpValue.Clone(), param);
        }

        /// <summary>
        /// Fills the LRS choice list and _lrsList with every LRS in the layer's workspace whose
        /// calibration point class equals the given class. It does not clear _lrsList itself;
        /// callers do that, or call it only when the list is empty.
        /// </summary>
        private void LoadLrsList(IArray paramvalues, IFeatureClass inputFeatureClass)
        {
            var param = paramvalues.get_Element(ParameterIndexLrs) as IGPParameter;
            if (param == null)
            {
                return;
            }

            var domain = param.Domain as IGPCodedValueDomain;
            if (domain == null)
            {
                return;
            }

            // The domain is emptied before the lookup. If the lookup fails, the dialog shows no
            // LRS choices, while _lrsList keeps any entries already added.
            domain.Empty();
            try
            {
                var dataset = inputFeatureClass as IDataset;
                if (dataset == null)
                {
                    return;
                }

                var lrsCollection = LrsRepository.GetMultipleAsList(dataset.Workspace as IFeatureWorkspace, null);
                foreach (var lrs in lrsCollection)
                {
                    // The match uses object.Equals against the passed feature class, so only LRSs
                    // tied to this exact point class are offered.
                    if (((object)lrs.CalibrationPointFeatureClass).Equals(inputFeatureClass))
                    {
                        domain.AddStringCode(lrs.Name, lrs.Name);
                        _lrsList.Add(lrs);
                    }
                }
            }
            catch
            {
                // Swallow the exception and return with the domain empty
            }
        }

        /// <summary>
        /// Replaces the coded choices of one measure field parameter with the names of the polyline
        /// class's double, single, integer and small integer fields, in field order. Any exception
        /// leaves the list empty.
        /// </summary>
        private static void LoadListOfMeasureFields(IArray paramvalues, IFeatureClass polylineFC, int parameterIndex)
        {
            try
            {                
                var param = paramvalues.get_Element(parameterIndex) as IGPParameter;
                if (param == null)
                {
                    return;
                }

                var domain = param.Domain as IGPCodedValueDomain;
                if (domain == null)
                {
                    return;
                }

                // Old choices are dropped first, so a new route layer never shows the previous
                // layer's fields.
                domain.Empty();

                var fields = polylineFC.Fields;
                for (int i = 0; i < fields.FieldCount; i++)
                {
                    var field = fields.get_Field(i);
                    // Only these four numeric types qualify; string, date and other fields are
                    // never offered as measure fields.
                    if (field.Type == esriFieldType.esriFieldTypeDouble ||
                        field.Type == esriFieldType.esriFieldTypeSingle ||
                        field.Type == esriFieldType.esriFieldTypeInteger ||
                        field.Type == esriFieldType.esriFieldTypeSmallInteger)
                    {
                        domain.AddStringCode(field.Name, field.Name);
                    }
                }
            }
            catch (Exception)
            {
                // Swallow the exception and return with the domain empty
            }
        }

        /// <summary>
        /// Returns the distinct, non-null route ID values from the features that pass the filter,
        /// converted to text and sorted as strings. For example, IDs 2, 10 and 2 give "10", "2".
        /// </summary>
        private static List<string> GetRouteIds(IFeatureClass featureClass, IQueryFilter queryFilter, string routeIdFieldName)
        {
            using (var comReleaser = new ComReleaser())
            {
                HashSet<string> routeIds = new HashSet<string>();

                int routeIdFieldIndex = featureClass.Fields.FieldIndex(routeIdFieldName);
                // An unknown field name yields an empty list rather than an exception, and the
                // search is never run.
                if (routeIdFieldIndex < 0)
                {
                    return routeIds.ToList();
                }

                // The cursor is opened as a recycling cursor, so each value is read at once.
                // ComReleaser releases the cursor and every feature when the using block ends.
                var featureCursor = featureClass.Search(queryFilter, true);
                comReleaser.ManageLifetime(featureCursor);
                IFeature feature;
                while ((feature = featureCursor.NextFeature()) != null)
                {
                    comReleaser.ManageLifetime(feature);

                    var routeIdValue = feature.Value[routeIdFieldIndex];
                    // Null and DBNull IDs are skipped, and the HashSet drops duplicates, so each
                    // route appears once.
                    if (!routeIdValue.IsNullOrDBNull())
                    {
                        routeIds.Add(routeIdValue.ToString());

                    }

                }
                var rteIds = routeIds.ToList();
                rteIds.Sort();

                return rteIds;
            }
        }

        /// <summary>
        /// Decides whether a definition query is anything other than the standard temporal view
        /// clause for the given date. An empty query counts as custom. Otherwise the clause is
        /// rebuilt from the date fields and compared after trimming, ignoring case: for example,
        /// the rebuilt clause with extra outer spaces is not custom, but one with an added
        /// condition is.
        /// </summary>
        private static bool IsDefQueryCustom(Lrs lrs, string defQuery, DateTime? temporalViewDate, string fromDateField, string toDateField)
        {
            if (string.IsNullOrEmpty(defQuery))
            {
                return true;
            }

            string tvWhereClause = new TemporalViewDateImplementation(fromDateField, toDateField,
                temporalViewDate, lrs.FeatureWorkspace as IWorkspace).GetTemporalWhereClause(true);

            return String.Compare(defQuery.Trim(), tvWhereClause.Trim(), StringComparison.InvariantCultureIgnoreCase) != 0;
        }
    }
}
