/*
 * Builds the geoprocessing parameter objects that the data-validation tools expose, reads one kind
 * of value back, and runs two geoprocessing tools. Each Create method returns a new parameter with
 * its data type, an empty or defaulted value, a direction, a display name from resources, an
 * internal name and, where needed, a domain that limits geometry types, field types or allowed
 * codes. Field and properties parameters take another parameter's name as a dependency, so callers
 * must pass the Name of a parameter they also create. CheckOverwriteOutput prepares an output
 * location before a run, and the wrapper methods run CreateFeatureClass and CopyFeatures, log the
 * tool messages and rethrow failures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.Exceptions;
using ESRI.Solutions.Transportation.DataValidation.Core;

namespace ESRI.Solutions.Transportation.DataValidation.UI.Geoprocessing
{
    /// <summary>
    /// All methods are static and share the three static objects below for the life of the process,
    /// so the only state that carries from one call to another is the settings of those objects.
    /// </summary>
    static class DataValidationGpUtilities
    {
        /// <summary>
        /// One geoprocessor shared by CreateFeatureClassGpWrapper and the string overload of
        /// CopyFeaturesGpWrapper, so settings on it carry from one run to the next; the
        /// IFeatureClass overload of CopyFeaturesGpWrapper makes its own instance instead.
        /// </summary>
        static readonly IGeoProcessor2 Geoprocessor = new GeoProcessorClass();
        /// <summary>
        /// Unpacks parameter values in ParseDateParameter and tests for and deletes existing
        /// outputs in CheckOverwriteOutput.
        /// </summary>
        static readonly GPUtilities GpUtil = new GPUtilitiesClass();
        static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        #region Create Geoprocessing Parameters
        /// <summary>
        /// Input feature layer named in_network whose feature-class domain holds a single geometry
        /// type, so only polyline layers satisfy it.
        /// </summary>
        public static IGPParameter CreateNetworkLayerGpParameter(esriGPParameterType parameterType)
        {
            IGPFeatureClassDomain networkDomain = new GPFeatureClassDomainClass();
            networkDomain.AddType(esriGeometryType.esriGeometryPolyline);
            var gpNetwork = new GPParameterClass
            {
                ParameterType = parameterType,
                DataType = new GPFeatureLayerTypeClass(),
                Value = new GPFeatureLayerClass(),
                Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                DisplayName = ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.NetworkLayer,
                Name = "in_network",
                Domain = networkDomain as IGPDomain
            };

            return gpNetwork;
        }

        /// <summary>
        /// Temporal view date input named in_tvd, created with a value already filled in, unlike
        /// the plain date parameters made by CreateDateGpParameter.
        /// </summary>
        public static IGPParameter CreateTVDGpParameter(esriGPParameterType parameterType)
        {
            IGPDate tvd = new GPDateClass();
            // Rebuilding the DateTime from year, month and day drops the time of day; for example,
            // a call at 15:42 yields that same day at 00:00:00 local time.
            tvd.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);

            var gpTvd = new GPParameterClass
            {
                ParameterType = parameterType,
                DataType = new GPDateTypeClass(),
                Value = (IGPValue)tvd,
                Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                DisplayName = ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.TemporalViewDate,
                Name = "in_tvd"
            };

            return gpTvd;
        }


        /// <summary>
        /// Event layer input named in_event. With lineEventsOnly true, the domain admits polylines
        /// only; with false, it admits polylines and points.
        /// </summary>
        public static IGPParameter CreateEventTableGpParameter(esriGPParameterType parameterType, bool lineEventsOnly)
        {
            IGPFeatureClassDomain tableDomain = new GPFeatureClassDomainClass();
            tableDomain.AddType(esriGeometryType.esriGeometryPolyline);
            if (!lineEventsOnly)
            {
                tableDomain.AddType(esriGeometryType.esriGeometryPoint);
            }

            var gpTable = new GPParameterClass
            {
                ParameterType = parameterType,
                DataType = new GPFeatureLayerTypeClass(),
                Value = new GPFeatureLayerClass(),
                Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                DisplayName = ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.EventLayer,
                Name = "in_event",
                Domain = tableDomain as IGPDomain
            };

            return gpTable;
        }

        /// <summary>
        /// The from measure is a bare double with no domain, so this parameter sets no range and no
        /// order relative to the to measure.
        /// </summary>
        public static IGPParameter CreateFromMeasureGpParameter(esriGPParameterType parameterType)
        {
            var gpFromMeasure = new GPParameterClass
            {
                ParameterType = parameterType,
                DataType = new GPDoubleTypeClass(),
                Value = new GPDoubleClass(),
                Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                DisplayName = ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.FromMeasure,
                Name = "in_from_measure"
            };

            return gpFromMeasure;
        }

        /// <summary>
        /// Same shape as the from measure: a double named in_to_measure with no range and no link
        /// to the from value.
        /// </summary>
        public static IGPParameter CreateToMeasureGpParameter(esriGPParameterType parameterType)
        {
            var gpToMeasure = new GPParameterClass
            {
                ParameterType = parameterType,
                DataType = new GPDoubleTypeClass(),
                Value = new GPDoubleClass(),
                Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                DisplayName = ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.ToMeasure,
                Name = "in_to_measure"
            };

            return gpToMeasure;
        }

        /// <summary>
        /// Tolerance is a double with no domain, so zero and negative values are not excluded by
        /// the parameter itself.
        /// </summary>
        public static IGPParameter CreateToleranceGpParameter(esriGPParameterType parameterType)
        {
            var gpTolerance = new GPParameterClass
            {
                ParameterType = parameterType,
                DataType = new GPDoubleTypeClass(),
                Value = new GPDoubleClass(),
                Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                DisplayName = ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.Tolerance,
                Name = "in_tolerance"
            };

            return gpTolerance;
        }

        /// <summary>
        /// Output parameter whose properties can all be overridden. By default it has a feature
        /// class data type and value, the name out_feature and the OutputFeatureClass display name.
        /// Example: passing esriGeometryPoint and "out_points" gives an output named out_points
        /// that is limited to point feature classes.
        /// </summary>
        public static IGPParameter CreateOutputFeatureLayerGpParameter(esriGPParameterType parameterType, esriGeometryType geometryType = esriGeometryType.esriGeometryNull,
            String parameterName = "out_feature", String displayName = null, IGPDataType dataType = null, IGPValue value = null)
        {
            // The resource lookup happens here and not in the signature because C# optional
            // parameter defaults must be compile-time constants.
            if (displayName == null) {
                displayName = ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.OutputFeatureClass;
            }

            IGPParameterEdit gpParam = new GPParameterClass
            {
                DataType = dataType ?? new DEFeatureClassTypeClass(),
                Value = value ?? new DEFeatureClassClass(),
                Direction = esriGPParameterDirection.esriGPParameterDirectionOutput,
                DisplayName = displayName,
                Name = parameterName,
                ParameterType = parameterType,
            };
            // esriGeometryNull serves as the no-restriction marker, so no domain is attached and
            // the output accepts any geometry type.
            if (geometryType != esriGeometryType.esriGeometryNull)
            {
                IGPFeatureClassDomain gpDomain = new GPFeatureClassDomainClass();
                gpDomain.AddType(geometryType);
                gpParam.Domain = gpDomain as IGPDomain;
            }
            // The object was built through IGPParameterEdit to reach Domain, so it is cast back to
            // the interface the method returns.
            return (IGPParameter)gpParam;
        }

        /// <summary>
        /// String input named in_monotonicity_type with three coded choices and a text value of Any
        /// already set.
        /// </summary>
        public static IGPParameter CreateMonotonicityTypeGpParameter(esriGPParameterType parameterType)
        {
            IGPParameterEdit gpParam = new GPParameterClass
            {
                ParameterType = parameterType,
                DataType = new GPStringTypeClass(),
                Value = new GPStringClass(),
                Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                DisplayName = ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.MonotonicityType,
                Name = "in_monotonicity_type"
            };

            IGPCodedValueDomain gpDomain = new GPCodedValueDomainClass();
            gpParam.Domain = gpDomain as IGPDomain;
            // AddStringCode receives the stored value first and the code name second. The default
            // text "Any" set below matches the first argument of the first code, so the parameter
            // starts on that choice.
            gpDomain.AddStringCode("Any", "ANY");
            gpDomain.AddStringCode("Increasing", "STRICTLY_INCREASING");
            gpDomain.AddStringCode("Decreasing", "STRICTLY_DECREASING");

            (((IGPParameter)gpParam).Value as GPStringClass).SetAsText("Any");

            return (IGPParameter)gpParam;
        }

        /// <summary>
        /// String input whose allowed codes are the LRS unit names. The caller supplies both the
        /// internal name and the display name, so one tool can carry more than one unit parameter.
        /// </summary>
        public static IGPParameter CreateUnitOfMeasureGpParameter(String name, String displayName, esriGPParameterType parameterType)
        {
            IGPParameterEdit gpUnitOfMeasure = new GPParameterClass
            {
                ParameterType = parameterType,
                DataType = new GPStringTypeClass(),
                Value = new GPStringClass(),
                Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                DisplayName = displayName,
                Name = name
            };

            IGPCodedValueDomain gpDomain = new GPCodedValueDomainClass();
            gpUnitOfMeasure.Domain = gpDomain as IGPDomain;

            // The default below is read from index 5, so the list must hold at least six names;
            // the sixth name, in the order GetUnitNames returns them, becomes the initial value.
            var units = LrsUnits.GetUnitNames();
            foreach (var unit in units)
            {
                // Each unit is added with the same text as both value and name, so the stored text
                // is exactly the unit name shown.
                gpDomain.AddStringCode(unit, unit);
            }

            (((IGPParameter)gpUnitOfMeasure).Value as GPStringClass).SetAsText(units[5]);

            return (IGPParameter)gpUnitOfMeasure;
        }

        /// <summary>
        /// Long input named in_precision that is limited to 0 through 10 and starts at 3. Example:
        /// 0 and 10 both fit because both limits are inclusive, while 11 or -1 fall outside the
        /// domain.
        /// </summary>
        public static IGPParameter CreatePrecisionGpParameter(esriGPParameterType parameterType)
        {
            IGPParameterEdit gpParam = new GPParameterClass
            {
                ParameterType = parameterType,
                DataType = new GPLongTypeClass(),
                Value = new GPLongClass(),
                Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                DisplayName = ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.Precision,
                Name = "in_precision"
            };

            IGPNumericDomain gpDomain = new GPNumericDomainClass();
            gpParam.Domain = gpDomain as IGPDomain;
            // AllowEmpty false means that a cleared precision fails the domain check instead of
            // passing as no value.
            gpDomain.AllowEmpty = false;
            gpDomain.LowLimit = 0;
            gpDomain.LowLimitInclusive = true;
            gpDomain.SetHighLimit(true, 10);

            ((gpParam as IGPParameter).Value as GPLongClass).Value = 3;

            return (IGPParameter)gpParam;
        }

        /// <summary>
        /// Table view input named in_table with no domain, so any table view, spatial or not, fits
        /// the type.
        /// </summary>
        public static IGPParameter CreateTableGpParameter(esriGPParameterType parameterType)
        {
            var gpParam = new GPParameterClass
            {
                ParameterType = parameterType,
                DataType = new GPTableViewTypeClass(),
                Value = new GPTableViewClass(),
                Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                DisplayName = Properties.Resources.InputTable,
                Name = "in_table"
            };

            return gpParam;
        }

        /// <summary>
        /// Plain string named in_schema with no domain or default, so the text is accepted as
        /// typed.
        /// </summary>
        public static IGPParameter CreateSchemaGpParameter(esriGPParameterType parameterType)
        {
            var gpParam = new GPParameterClass
            {
                ParameterType = parameterType,
                DataType = new GPStringTypeClass(),
                Value = new GPStringClass(),
                Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                DisplayName = Properties.Resources.OutputSchema,
                Name = "in_schema"
            };

            return gpParam;
        }

        /// <summary>
        /// Delimiter input that offers only comma and pipe. It starts as "|", which matches the
        /// first argument of the PIPE code.
        /// </summary>
        public static IGPParameter CreateDelimiterGpParameter(esriGPParameterType parameterType)
        {
            IGPParameterEdit gpParam = new GPParameterClass
            {
                ParameterType = parameterType,
                DataType = new GPStringTypeClass(),
                Value = new GPStringClass(),
                Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                DisplayName = Properties.Resources.Delimiter,
                Name = "in_delimiter"
            };

            IGPCodedValueDomain gpDomain = new GPCodedValueDomainClass();
            gpParam.Domain = gpDomain as IGPDomain;
            gpDomain.AddStringCode(",", "COMMA");
            gpDomain.AddStringCode("|", "PIPE");

            (gpParam as IGPParameter).Value.SetAsText("|");

            return (IGPParameter)gpParam;
        }

        /// <summary>
        /// Output file parameter named out_csv_file. DEFile carries no extension filter here, so
        /// the name is not forced to end in .csv.
        /// </summary>
        public static IGPParameter CreateCsvFileGpParameter(esriGPParameterType parameterType)
        {
            var gpParam = new GPParameterClass
            {
                ParameterType = parameterType,
                DataType = new DEFileTypeClass(),
                Value = new DEFileClass(),
                Direction = esriGPParameterDirection.esriGPParameterDirectionOutput,
                DisplayName = Properties.Resources.OutputCSVFile,
                Name = "out_csv_file"
            };

            return gpParam;
        }

        /// <summary>
        /// Event layer input named in_event_layer that admits point or polyline layers. The domain
        /// equals CreateEventTableGpParameter with lineEventsOnly false, but the name differs, so
        /// both could sit in one tool.
        /// </summary>
        public static IGPParameter CreateEventLayerGpParameter(esriGPParameterType parameterType)
        {
            var gpDomain = new GPFeatureClassDomainClass();
            gpDomain.AddType(esriGeometryType.esriGeometryPolyline);
            gpDomain.AddType(esriGeometryType.esriGeometryPoint);
            var eventTable = new GPParameterClass
            {
                ParameterType = parameterType,
                DataType = new GPFeatureLayerTypeClass(),
                Value = new GPFeatureLayerClass(),
                Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                DisplayName = ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.EventLayer,
                Name = "in_event_layer",
                Domain = gpDomain as IGPDomain
            };

            return eventTable;
        }

        /// <summary>
        /// Source side of a source/target pair: an input layer named in_source_event_layer that
        /// admits point or polyline layers.
        /// </summary>
        public static IGPParameter CreateSourceEventLayerGpParameter(esriGPParameterType parameterType)
        {
            var gpDomain = new GPFeatureClassDomainClass();
            gpDomain.AddType(esriGeometryType.esriGeometryPolyline);
            gpDomain.AddType(esriGeometryType.esriGeometryPoint);
            var eventTable = new GPParameterClass
            {
                ParameterType = parameterType,
                DataType = new GPFeatureLayerTypeClass(),
                Value = new GPFeatureLayerClass(),
                Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                DisplayName = ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.SourceEventLayer,
                Name = "in_source_event_layer",
                Domain = gpDomain as IGPDomain
            };

            return eventTable;
        }

        /// <summary>
        /// The target layer is marked Output, unlike the source, yet it keeps the feature layer
        /// type and the same point-or-polyline domain.
        /// </summary>
        public static IGPParameter CreateTargetEventLayerGpParameter(esriGPParameterType parameterType)
        {
            var gpDomain = new GPFeatureClassDomainClass();
            gpDomain.AddType(esriGeometryType.esriGeometryPolyline);
            gpDomain.AddType(esriGeometryType.esriGeometryPoint);
            var eventTable = new GPParameterClass
            {
                ParameterType = parameterType,
                DataType = new GPFeatureLayerTypeClass(),
                Value = new GPFeatureLayerClass(),
                Direction = esriGPParameterDirection.esriGPParameterDirectionOutput,
                DisplayName = ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.OutputEventLayer,
                Name = "out_target_event_layer",
                Domain = gpDomain as IGPDomain
            };

            return eventTable;
        }

        /// <summary>
        /// Second network input named in_target_network, kept apart from in_network so that a tool
        /// can take a source and a target network; it is limited to polylines.
        /// </summary>
        public static IGPParameter CreateTargetLRMNetworkLayerGpParameter(esriGPParameterType parameterType)
        {
            IGPFeatureClassDomain networkDomain = new GPFeatureClassDomainClass();
            networkDomain.AddType(esriGeometryType.esriGeometryPolyline);
            var network = new GPParameterClass
            {
                ParameterType = parameterType,
                DataType = new GPFeatureLayerTypeClass(),
                Value = new GPFeatureLayerClass(),
                Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                DisplayName = Properties.Resources.TargetNetworkLayer,
                Name = "in_target_network",
                Domain = networkDomain as IGPDomain
            };

            return network;
        }

        /// <summary>
        /// String parameter with a coded-value domain that starts empty; any choices must be added
        /// to that domain through the returned parameter, since none are added here.
        /// </summary>
        public static IGPParameter CreateFieldGpParameter(String name, String displayName, esriGPParameterType parameterType)
        {
            var gpParam = new GPParameterClass
            {
                ParameterType = parameterType,
                DataType = new GPStringTypeClass(),
                Value = new GPStringClass(),
                Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                DisplayName = displayName,
                Name = name
            };

            IGPCodedValueDomain gpDomain = new GPCodedValueDomainClass();
            gpParam.Domain = gpDomain as IGPDomain;

            return gpParam;
        }

        /// <summary>
        /// Route matching choice with the codes ANY, ROUTE_ID and ALL, each stored under its own
        /// name as value, and starting at ANY.
        /// </summary>
        public static IGPParameter CreateRouteMatchingGpParameter(esriGPParameterType parameterType)
        {
            IGPParameterEdit gpParam = new GPParameterClass
            {
                ParameterType = parameterType,
                DataType = new GPStringTypeClass(),
                Value = new GPStringClass(),
                Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                DisplayName = ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.ConcurrentRouteMatching,
                Name = "in_concurrent_route_matching"
            };

            IGPCodedValueDomain gpDomain = new GPCodedValueDomainClass();
            gpParam.Domain = gpDomain as IGPDomain;
            gpDomain.AddStringCode("ANY", "ANY");
            gpDomain.AddStringCode("ROUTE_ID", "ROUTE_ID");
            gpDomain.AddStringCode("ALL", "ALL");

            (gpParam as IGPParameter).Value.SetAsText("ANY");

            return (IGPParameter)gpParam;
        }

        /// <summary>
        /// Field picker limited to date fields. The dependency must equal the Name of another
        /// parameter in the same tool, such as in_event, and the field list is drawn from that
        /// parameter's fields.
        /// </summary>
        public static IGPParameter CreateDateFieldGpParameter(String name, String displayName, esriGPParameterType parameterType, String dependency)
        {
            IGPFieldDomain gpDomain = new GPFieldDomainClass();
            gpDomain.AddType(esriFieldType.esriFieldTypeDate);

            IGPParameterEdit gpParam = new GPParameterClass
            {
                ParameterType = parameterType,
                DataType = new FieldTypeClass(),
                Value = new FieldClass(),
                Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                DisplayName = displayName,
                Name = name,
                Domain = gpDomain as IGPDomain
            };

            // A single dependency name is added; passing null or an empty string here is not
            // guarded, unlike CreateEventNameGpParameter.
            gpParam.AddDependency(dependency);

            return (IGPParameter)gpParam;
        }

        /// <summary>
        /// Route ID field picker that accepts text, short and long integer, and ObjectID fields;
        /// other types, such as doubles or dates, fall outside the domain.
        /// </summary>
        public static IGPParameter CreateRouteIdFieldGpParameter(esriGPParameterType parameterType, String dependency)
        {
            IGPFieldDomain gpDomain = new GPFieldDomainClass();
            gpDomain.AddType(esriFieldType.esriFieldTypeString);
            gpDomain.AddType(esriFieldType.esriFieldTypeSmallInteger);
            gpDomain.AddType(esriFieldType.esriFieldTypeInteger);
            gpDomain.AddType(esriFieldType.esriFieldTypeOID);

            IGPParameterEdit gpParam = new GPParameterClass
            {
                ParameterType = parameterType,
                DataType = new FieldTypeClass(),
                Value = new FieldClass(),
                Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                DisplayName = ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.RouteIDField,
                Name = "in_route_id_field",
                Domain = gpDomain as IGPDomain
            };

            gpParam.AddDependency(dependency);

            return (IGPParameter)gpParam;
        }

        /// <summary>
        /// Sample section input named in_sample_section_event_layer. Its domain admits polylines
        /// only, unlike the general event layer parameters, which also allow points.
        /// </summary>
        public static IGPParameter CreateSampleSectionEventLayerGpParameter(esriGPParameterType parameterType)
        {
            var gpDomain = new GPFeatureClassDomainClass();
            gpDomain.AddType(esriGeometryType.esriGeometryPolyline);
            var eventTable = new GPParameterClass
            {
                ParameterType = parameterType,
                DataType = new GPFeatureLayerTypeClass(),
                Value = new GPFeatureLayerClass(),
                Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                DisplayName = ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.SampleSectionEventLayer,
                Name = "in_sample_section_event_layer",
                Domain = gpDomain as IGPDomain
            };

            return eventTable;
        }


        /// <summary>
        /// Field mapping as one comma-separated string, with no domain. The default lists six
        /// qualified fields: the Event route ID, from measure and to measure, then the same three
        /// for SampleSection. The display name comes from the AdvancedLRS Core resources, not from
        /// this project's resources.
        /// </summary>
        public static IGPParameter CreateFieldMappingGpParameter(esriGPParameterType parameterType)
        {
            IGPParameterEdit gpParam = new GPParameterClass
            {
                ParameterType = parameterType,
                DataType = new GPStringTypeClass(),
                Value = new GPStringClass(),
                Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                DisplayName = ESRI.Solutions.AdvancedLRS.Core.Properties.Resources.FieldMapping,
                Name = "in_field_mapping"
            };

            (gpParam as IGPParameter).Value.SetAsText("Event.Route_ID,Event.From_Measure,Event.To_Measure,SampleSection.Route_ID,SampleSection.From_Measure,SampleSection.To_Measure");

            return (IGPParameter)gpParam;
        }

        /// <summary>
        /// Output table view named out_table; as an Output direction parameter, it is one that
        /// CheckOverwriteOutput can be run against before the tool writes.
        /// </summary>
        public static IGPParameter CreateOutputTableGpParameter(esriGPParameterType parameterType)
        {
            var gpParam = new GPParameterClass
            {
                ParameterType = parameterType,
                DataType = new GPTableViewTypeClass(),
                Value = new GPTableViewClass(),
                Direction = esriGPParameterDirection.esriGPParameterDirectionOutput,
                DisplayName = ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.OutputTable,
                Name = "out_table"
            };

            return gpParam;
        }

        /// <summary>
        /// Route-measure event properties input. Its dependency list holds exactly the one name
        /// passed in, and the event type is preset to LINE, so point event properties need a
        /// different setup.
        /// </summary>
        public static IGPParameter CreateEventTablePropertiesParameter(esriGPParameterType parameterType, String dependency)
        {
            ESRI.ArcGIS.Geoprocessing.EnumBSTRClass enumBstr = new ESRI.ArcGIS.Geoprocessing.EnumBSTRClass();
            enumBstr.AddString(dependency);
            IGPRouteMeasureEventProperties gpLrmEventProp = new GPRouteMeasureEventPropertiesClass();
            gpLrmEventProp.Type = "LINE";

            var eventProp = new GPParameterClass
            {
                ParameterType = parameterType,
                DataType = new GPRouteMeasureEventPropertiesTypeClass(),
                Value = gpLrmEventProp as IGPValue,
                Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                DisplayName = ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.EventTableProperties,
                Name = "in_event_table_properties",
                ParameterDependencies = (ESRI.ArcGIS.esriSystem.IEnumBSTR)enumBstr
            };

            return eventProp;
        }

        /// <summary>
        /// Event name chooser with an empty coded-value domain. The dependency is attached only
        /// when a non-empty name is given, so calling with the default null adds none.
        /// </summary>
        public static IGPParameter CreateEventNameGpParameter(esriGPParameterType parameterType, String dependency = null)
        {
            IGPParameterEdit gpParam = new GPParameterClass
            {
                DataType = new GPStringTypeClass(),
                Value = new GPStringClass(),
                Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                DisplayName = Properties.Resources.EventName,
                Name = "event_name",
                ParameterType = parameterType
            };

            if (!string.IsNullOrEmpty(dependency))
            {
                gpParam.AddDependency(dependency);
            }

            IGPCodedValueDomain gpDomain = new GPCodedValueDomainClass();
            gpParam.Domain = gpDomain as IGPDomain;

            return (IGPParameter)gpParam;
        }

        /// <summary>
        /// Output file parameter whose name defaults to out_export_file but can be overridden, so a
        /// tool can declare more than one export file.
        /// </summary>
        public static IGPParameter CreateExportFileGpParameter(esriGPParameterType parameterType, string name = "out_export_file")
        {
            var gpParam = new GPParameterClass
            {
                ParameterType = parameterType,
                DataType = new DEFileTypeClass(),
                Value = new DEFileClass(),
                Direction = esriGPParameterDirection.esriGPParameterDirectionOutput,
                DisplayName = Properties.Resources.OutputExportFile,
                Name = name
            };

            return gpParam;
        }

        /// <summary>
        /// General date parameter with no default date, so it starts empty. The direction defaults
        /// to Input but can be set to Output.
        /// </summary>
        public static IGPParameter CreateDateGpParameter(String name, String displayName, esriGPParameterType parameterType, esriGPParameterDirection direction = esriGPParameterDirection.esriGPParameterDirectionInput)
        {
            var gpParam = new GPParameterClass
            {
                ParameterType = parameterType,
                DataType = new GPDateTypeClass(),
                Value = new GPDateClass(),
                Direction = direction,
                DisplayName = displayName,
                Name = name
            };

            return gpParam;
        }

        /// <summary>
        /// Geodatabase version name as free text, with no domain listing existing versions.
        /// </summary>
        public static IGPParameter CreateGdbVersionGpParameter(esriGPParameterType parameterType)
        {
            var gpParam = new GPParameterClass
            {
                ParameterType = parameterType,
                DataType = new GPStringTypeClass(),
                Value = new GPStringClass(),
                Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                DisplayName = ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.GDBVersion,
                Name = "in_gdb_version"
            };
            return gpParam;
        }

        /// <summary>
        /// Create the output format parameter.
        /// </summary>
        /// <param name="parameterType">The parameter type.</param>
        /// <param name="values">The list of available output formats.</param>
        /// <param name="defaultValue">Optional, the default value. If not specified, the first value in the list will be used.</param>
        public static IGPParameter CreateOutputFormatGpParameter(esriGPParameterType parameterType, IEnumerable<string> values, string defaultValue = null)
        {
            // The coded-value domain is filled from values, with each entry serving as both value
            // and name.
            IGPParameterEdit gpParam = new GPParameterClass
            {
                DataType = new GPStringTypeClass(),
                Value = new GPStringClass(),
                Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                DisplayName = ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.OutputFormat,
                Name = "in_output_format",
                ParameterType = parameterType
            };

            IGPCodedValueDomain gpDomain = new GPCodedValueDomainClass();
            gpParam.Domain = gpDomain as IGPDomain;

            foreach (var value in values)
            {
                gpDomain.AddStringCode(value, value);
            }

            // Example: values A and B with no default give A; an explicit default wins over the
            // first entry. With an empty sequence and no default, FirstOrDefault returns null and
            // the value is left empty.
            if (defaultValue == null) defaultValue = values.FirstOrDefault();
            if (defaultValue != null)
            {
                ((IGPParameter)gpParam).Value.SetAsText(defaultValue);
            }

            return (IGPParameter)gpParam;
        }

        /// <summary>
        /// Long input named in_wkid with no domain, so the parameter itself sets no range on the
        /// spatial reference ID.
        /// </summary>
        public static IGPParameter CreateWKIDGpParameter(esriGPParameterType parameterType)
        {
            IGPParameter gpParam = new GPParameterClass
            {
                ParameterType = parameterType,
                DataType = new GPLongTypeClass(),
                Value = new GPLongClass(),
                Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                DisplayName = Properties.Resources.OutputSpatialReferenceWKID,
                Name = "in_wkid"
            };

            return gpParam;
        }

        /// <summary>
        /// LRM translations as a free-form string with no domain or default.
        /// </summary>
        public static IGPParameter CreateLrmTranslationsGpParameter(esriGPParameterType parameterType)
        {
            IGPParameterEdit gpParam = new GPParameterClass
            {
                ParameterType = parameterType,
                DataType = new GPStringTypeClass(),
                Value = new GPStringClass(),
                Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                DisplayName = Properties.Resources.LRMTranslations,
                Name = "in_lrm_translations"
            };

            return (IGPParameter)gpParam;
        }

        /// <summary>
        /// Boolean shown as two keywords: false maps to EXCLUDE_EVENT_GEOMETRY and true to
        /// INCLUDE_EVENT_GEOMETRY. The value starts as the false object, so geometry is excluded
        /// unless the user changes it.
        /// </summary>
        public static IGPParameter CreateIncludeEventGeometryGpParameter(esriGPParameterType parameterType)
        {
            IGPBoolean gpTrue = new GPBooleanClass();
            gpTrue.Value = true;
            IGPBoolean gpFalse = new GPBooleanClass();
            gpFalse.Value = false;

            IGPCodedValueDomain gpDomain = new GPCodedValueDomainClass();
            gpDomain.AddCode((IGPValue)gpFalse, "EXCLUDE_EVENT_GEOMETRY");
            gpDomain.AddCode((IGPValue)gpTrue, "INCLUDE_EVENT_GEOMETRY");
            IGPParameterEdit gpParam = new GPParameterClass
            {
                ParameterType = parameterType,
                DataType = new GPBooleanTypeClass(),
                Value = (IGPValue)gpFalse,
                Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                DisplayName = ESRI.Solutions.Transportation.DataValidation.UI.Properties.Resources.IncludeEventGeometry,
                Name = "include_event_geometry",
                Domain = gpDomain as IGPDomain
            };

            return (IGPParameter)gpParam;
        }

        /// <summary>
        /// General form of the boolean parameter above: falseName and trueName label the two coded
        /// values, and value picks which of the two objects becomes the initial value, false when
        /// omitted.
        /// </summary>
        public static IGPParameter CreateCheckboxGpParameter(esriGPParameterType parameterType, String falseName, String trueName, String displayName, String name, bool value = false)
        {
            IGPBoolean gpTrue = new GPBooleanClass();
            gpTrue.Value = true;
            IGPBoolean gpFalse = new GPBooleanClass();
            gpFalse.Value = false;

            IGPCodedValueDomain gpDomain = new GPCodedValueDomainClass();
            gpDomain.AddCode((IGPValue)gpFalse, falseName);
            gpDomain.AddCode((IGPValue)gpTrue, trueName);
            IGPParameterEdit gpParam = new GPParameterClass
            {
                ParameterType = parameterType,
                DataType = new GPBooleanTypeClass(),
                Value = value ? (IGPValue)gpTrue : (IGPValue)gpFalse,
                Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                DisplayName = displayName,
                Name = name,
                Domain = gpDomain as IGPDomain
            };

            return (IGPParameter)gpParam;
        }
        #endregion
        #region Convert Geoprocessing parameters
        /// <summary>
        /// Reads a date back from a parameter. The value is unpacked, turned to text and parsed
        /// with DateTime.TryParse under the current culture; if the text does not parse, including
        /// empty text, date stays null.
        /// </summary>
        public static void ParseDateParameter(IGPParameter param, out DateTime? date)
        {
            // An out parameter must be assigned on every path, so null is set first and is kept
            // whenever parsing fails.
            date = null;
            DateTime dt;
            if (DateTime.TryParse(GpUtil.UnpackGPValue(param).GetAsText(), out dt))
            {
                date = dt;
            }
        }
        #endregion
        #region Wrappers for GPTools

        /// <summary>
        /// Creates a feature class given a location name, feature class name, and existing feature location.
        /// </summary>
        /// <param name="featureClassLocation">The path of the new feature class.</param>
        /// <param name="featureClassName">The name of the new feature class.</param>
        /// <param name="featureClassTemplateFullPath">Path to the existing feature class that will serve as a template for this new feature class.</param>
        public static void CreateFeatureClassGpWrapper(string featureClassLocation, string featureClassName, string featureClassTemplateFullPath)
        {
            // Every failure, including an unsupported geometry, is logged and then rethrown, so
            // callers can tell whether the feature class was created.
            try
            {
                Logger.Info("Collecting parameters for create feature class tool.");
                IVariantArray parameters = new VarArrayClass();
                parameters.Add(featureClassLocation);
                parameters.Add(featureClassName);
                // The template's workspace is taken as its parent path. Example: Data.gdb\Roads
                // gives the workspace Data.gdb and the feature class name Roads.
                var templateWorkspaceFullPath = System.IO.Path.GetDirectoryName(featureClassTemplateFullPath);
                var templateFilename = System.IO.Path.GetFileName(featureClassTemplateFullPath);
                var templateWorkspace = DataValidationUtilities.GetWorkspace(templateWorkspaceFullPath) as IFeatureWorkspace;
                var templateFC = templateWorkspace.OpenFeatureClass(templateFilename);

                String geometryType = null;
                // Only four shape types are mapped to CreateFeatureClass keywords; any other, such
                // as a multipatch, leaves geometryType null.
                switch (templateFC.ShapeType)
                {
                    case esriGeometryType.esriGeometryPoint:
                        geometryType = "POINT";
                        break;
                    case esriGeometryType.esriGeometryPolyline:
                        geometryType = "POLYLINE";
                        break;
                    case esriGeometryType.esriGeometryMultipoint:
                        geometryType = "MULTIPOINT";
                        break;
                    case esriGeometryType.esriGeometryPolygon:
                        geometryType = "POLYGON";
                        break;
                }

                // A null keyword stops the method before the tool runs. The LrsException thrown
                // here goes through the catch below like any other failure.
                if (geometryType == null)
                {
                    throw new LrsException(Properties.Resources.UnsupportedGeometry);
                }

                // The spatial reference is read from the shape field's geometry definition and
                // exported as an ESRI spatial reference string, which is passed as the last tool
                // argument.
                String srText;
                int gcs;
                ((IESRISpatialReferenceGEN2)templateFC.Fields.get_Field(templateFC.FindField(templateFC.ShapeFieldName)).GeometryDef.SpatialReference).ExportToESRISpatialReference2(out srText, out gcs);

                // The arguments follow the tool's order: location, name, geometry type, template,
                // has_m, has_z and spatial reference. Example: a polyline template yields
                // POLYLINE, the template path, SAME_AS_TEMPLATE twice and its spatial reference
                // text.
                parameters.Add(geometryType);
                parameters.Add(featureClassTemplateFullPath);
                parameters.Add("SAME_AS_TEMPLATE");
                parameters.Add("SAME_AS_TEMPLATE");
                parameters.Add(srText);

                Logger.Debug("Feature class location: " + featureClassLocation);
                Logger.Debug("Feature class name: " + featureClassName);
                Logger.Debug("Feature class template: " + featureClassTemplateFullPath);
                Logger.Debug("Geometry type: " + geometryType);
                Logger.Debug("Spatial reference: " + srText);

                Logger.Info("Executing create feature class tool.");

                // The tool runs by name on the shared geoprocessor; the null argument supplies no
                // cancel tracker, so the call cannot be cancelled from here.
                var result = Geoprocessor.Execute("CreateFeatureClass_management", parameters, null);

                // Every tool message, warnings included, is written to the log at info level; the
                // result is not otherwise inspected.
                for (int i = 0; i < result.MessageCount; i++)
                {
                    Logger.Info(result.GetMessage(i));
                }
            }
            catch (Exception e)
            {
                // A bare throw keeps the original exception and its stack trace for the caller
                // after it has been logged.
                Logger.ErrorException("Error running create feature class GP tool.", e);
                throw;
            }
        }

        /// <summary>
        /// Copies features to a new feature class.
        /// </summary>
        /// <param name="inputFeatureClassLocation">The input feature class.</param>
        /// <param name="outputFeatureClassLocation">The output filepath.</param>
        public static void CopyFeaturesGpWrapper(IFeatureClass inputFeatureClassLocation, string outputFeatureClassLocation)
        {
            // Like the other wrappers, it logs errors and then rethrows them, so the caller learns
            // that the copy failed.
            try
            {
                Logger.Info("Collecting parameters for copy features class tool.");
                // A new geoprocessor with OverwriteOutput true replaces an existing output at the
                // target path instead of failing. The setting applies only to this instance, so
                // the shared Geoprocessor is left as it was.
                var geoprocessor = new ESRI.ArcGIS.Geoprocessor.Geoprocessor();
                geoprocessor.OverwriteOutput = true;

                // The managed CopyFeatures tool object accepts the feature class object itself as
                // input, so no path has to be derived from it.
                CopyFeatures copyFeatures = new CopyFeatures();
                copyFeatures.in_features = inputFeatureClassLocation;
                copyFeatures.out_feature_class = outputFeatureClassLocation;

                // Execute returns an object, which is cast so the messages can be read the same
                // way as in the other wrappers.
                var result = (IGeoProcessorResult)geoprocessor.Execute(copyFeatures, null);

                for (int i = 0; i < result.MessageCount; i++)
                {
                    Logger.Info(result.GetMessage(i));
                }
            }
            catch (Exception e)
            {
                Logger.ErrorException("Error running copy features GP tool.", e);
                throw;
            }
        }

        /// <summary>
        /// Copies features to a new feature class.
        /// </summary>
        /// <param name="inputFeatureClassLocation">The input feature class.</param>
        /// <param name="outputFeatureClassLocation">The output filepath.</param>
        public static void CopyFeaturesGpWrapper(string inputFeatureClassLocation, string outputFeatureClassLocation)
        {
            // The string overload passes both paths, input first, to the shared geoprocessor. It
            // does not force OverwriteOutput, so whether an existing output is replaced depends on
            // that shared instance's settings.
            try
            {
                Logger.Info("Collecting parameters for copy features class tool.");
                IVariantArray parameters = new VarArrayClass();
                parameters.Add(inputFeatureClassLocation);
                parameters.Add(outputFeatureClassLocation);

                Logger.Info("Executing copy features tool.");

                var result = Geoprocessor.Execute("CopyFeatures_management", parameters, null);

                for (int i = 0; i < result.MessageCount; i++)
                {
                    Logger.Info(result.GetMessage(i));
                }
            }
            catch (Exception e)
            {
                Logger.ErrorException("Error running copy features GP tool.", e);
                throw;
            }
        }

        #endregion

        /// <summary>
        /// Call before a tool writes gpValue. When the environment cannot be read as geoprocessor
        /// settings, or the output does not exist yet, the method returns without doing anything.
        /// </summary>
        public static void CheckOverwriteOutput(IGPEnvironmentManager envMgr, IGPValue gpValue, string message = null)
        {
            var gpSettings = envMgr as IGeoProcessorSettings;
            // Both checks must pass before overwrite handling starts; a missing output needs no
            // handling whatever the setting is.
            if (gpSettings != null && GpUtil.Exists(gpValue))
            {
                if (gpSettings.OverwriteOutput)
                {
                    try
                    {
                        // The existing output is deleted so that the tool can then create it again
                        // under the same name.
                        GpUtil.Delete(gpValue);
                    }
                    catch (Exception ex)
                    {
                        Logger.ErrorException("Unable to overwrite existing output table " + gpValue.GetAsText(), ex);
                        // The original exception appears only in the log; the caller gets a new
                        // Exception with the CannotOverwriteExistingOutputTable resource text.
                        throw new Exception(Properties.Resources.CannotOverwriteExistingOutputTable);
                    }
                }
                else
                {
                    // When overwriting is off, the caller's message is used if one was given;
                    // otherwise the OutputTableAlreadyExists resource text is used.
                    message = message ?? Properties.Resources.OutputTableAlreadyExists;
                    throw new Exception(message);
                }
            }
        }
    }
}
