/*
 * Builds ArcObjects feature classes for linear referencing. The persisted network and intersection
 * classes are opened by name from a workspace. Event data is either opened as a stored
 * (featurized) class or turned into a dynamic route event source, whose features are located along
 * network routes when the source is opened. GetEventFeatureClass picks one of four private
 * builders from the event's reference offset type. Each builder first switches to the requested
 * geodatabase version through ChangeVersion; for non-featurized events it then resolves the event
 * table name, opens the network class and sets up a route locator filtered by the temporal view
 * date. The builders differ in the event properties object they attach before opening.
 */
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Location;
using ESRI.Solutions.AdvancedLRS.Core.Exceptions;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using NLog;
using System;

namespace ESRI.Solutions.AdvancedLRS.Core.Utils
{
    /// <summary>
    /// Utility methods to instantiate networks and events traversal objects
    /// </summary>
    public class DynamicFeatureClass
    {

        #region Logger

        /// <summary>
        /// Shared by every call; only ChangeVersion writes to it, to record the underlying error
        /// when a named version lookup fails, before that failure is turned into an exception.
        /// </summary>
        private static volatile NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        
        #endregion Logger

        /// <summary>
        /// Gets the network feature class.
        /// </summary>
        /// <param name="lrs">The LRS.</param>
        /// <param name="lrsNetwork">The LRS network.</param>
        /// <param name="gdbVersion">The gdb version.</param>
        /// <returns>Feature Class representing LRS Network</returns>
        public static IFeatureClass GetNetworkFeatureClass (Lrs lrs, Network lrsNetwork, string gdbVersion = null)
        {
            // Every lookup below runs against this version-switched workspace; with a null or
            // blank gdbVersion it is the LRS workspace unchanged.
            IWorkspace workspace = ChangeVersion(lrs.FeatureWorkspace as IWorkspace, gdbVersion);

            // A null schema version is treated as LRS metadata in an old format, so the method
            // stops before opening anything.
            string schemaVersion = lrs.SchemaVersion;
            if (schemaVersion == null)
            {
                // The resource text is formatted with a line break as its only argument.
                string message = string.Format(Core.Properties.Resources.ALRSMetadataOldFormat,
                    Environment.NewLine);
                throw new LrsException(message);
            }

            // The persisted name is the network's local table name prefixed with the LRS user
            // schema prefix, so the class is opened under the schema that owns the LRS tables.
            string fullyQualifiedPersistedFCName = lrs.UserSchemaPrefix + lrsNetwork.PersistedFeatureClassName.GetLocalTableName();
            if (string.IsNullOrEmpty(fullyQualifiedPersistedFCName))
            {
                string message = string.Format(Core.Properties.Resources.FeatureClassNameEmpty, Core.Properties.Resources.Network);
                throw new LrsException(message);
            }

            // The class is opened from the versioned workspace, so the network features seen are
            // those of gdbVersion when one is given.
            var fc = (workspace as IFeatureWorkspace)
                .IfNotNull(fw => fw.OpenFeatureClass(fullyQualifiedPersistedFCName));

            // Side effect: each call copies the class's measure display precision onto lrsNetwork.
            // The event builders below call this method, so building any dynamic event source also
            // refreshes that value.
            lrsNetwork.MeasuresDisplayPrecision = fc.GetMeasuresDisplayPrecision();

            return fc;
        }

        /// <summary>
        /// Gets the event feature class.
        /// </summary>
        /// <param name="parentLrs">The parent LRS.</param>
        /// <param name="lrsNetwork">The LRS network.</param>
        /// <param name="lrsEvent">The LRS event.</param>
        /// <param name="featureClassName">Name of the feature class.</param>
        /// <param name="temporalViewDate">The temporal view date.</param>
        /// <param name="tzi">The tzi.</param>
        /// <param name="gdbVersion">The gdb version.</param>
        /// <returns><c>IFeatureClass</c> to be used based on edit/view mode and temporal bounds</returns>
        public static IFeatureClass GetEventFeatureClass(
            Lrs parentLrs,
            Network lrsNetwork,
            EventTable lrsEvent,
            string featureClassName,
            DateTime? temporalViewDate = null,
            TimeZoneInfo tzi = null,
            string gdbVersion = null)
        {
            // A missing event gives null rather than an exception, the same result as an
            // unrecognised offset type, so callers have to check for null.
            if (lrsEvent == null)
            {
                return null;
            }

            // Dispatch on how event locations are referenced. featureClassName and tzi are
            // forwarded only to the event-offset and point-feature-class-offset builders.
            switch (lrsEvent.ReferenceOffsetType)
            {
                // Station events take exactly the same path as events with no offset: their
                // measures are read straight from the event table.
                case EventReferenceOffsetType.NoOffset:
                case EventReferenceOffsetType.Station:
                    return getEventFeatureClass_NoOffset(
                        parentLrs,
                        lrsNetwork,
                        lrsEvent,
                        temporalViewDate, gdbVersion: gdbVersion);

                // GPS offset events use a snap tolerance that is converted into the network's
                // coordinate units.
                case EventReferenceOffsetType.GPSOffset:
                    return getEventFeatureClass_GPSOffset(
                        parentLrs,
                        lrsNetwork,
                        lrsEvent,
                        temporalViewDate, gdbVersion: gdbVersion);

                // Offsets measured from the location of another event.
                case EventReferenceOffsetType.OffsetFromEvent:
                    return getEventFeatureClass_EventOffset(
                        parentLrs,
                        lrsNetwork,
                        lrsEvent,
                        featureClassName,
                        temporalViewDate,
                        tzi, gdbVersion: gdbVersion);

                // Offsets measured from point features of another feature class.
                case EventReferenceOffsetType.OffsetFromPointFC:
                    return getEventFeatureClass_PointFCOffset(
                        parentLrs,
                        lrsNetwork,
                        lrsEvent,
                        featureClassName,
                        temporalViewDate,
                        tzi, gdbVersion: gdbVersion);

                // Any other offset type has no builder and yields null.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Gets the intersection feature class.
        /// </summary>
        /// <param name="parentLrs">The parent LRS.</param>
        /// <param name="lrsNetwork">The LRS network.</param>
        /// <param name="intersectionClass">The intersection class.</param>
        /// <param name="gdbVersion">The gdb version.</param>
        /// <returns>IFeatureClass representing intersections</returns>
        public static IFeatureClass GetIntersectionFeatureClass(
            Lrs parentLrs,
            Network lrsNetwork,
            IntersectionClass intersectionClass,
            string gdbVersion = null)
        {
            // Versioned in the same way as the network lookup, so intersections and routes come
            // from the same version.
            IWorkspace workspace = ChangeVersion(parentLrs.FeatureWorkspace as IWorkspace, gdbVersion);

            // Same naming rule as the network class: LRS user schema prefix plus the intersection
            // class's local table name.
            string fullyQualifiedPersistedFCName = parentLrs.UserSchemaPrefix + intersectionClass.FeatureClassName.GetLocalTableName();
            // This check uses IsNullOrWhiteSpace, so a name of only blanks is also rejected. The
            // message appends an upgrade hint after a line break.
            if (string.IsNullOrWhiteSpace(fullyQualifiedPersistedFCName))
            {
                string message = string.Format(Core.Properties.Resources.FeatureClassNameEmpty, 
                    Core.Properties.Resources.Intersection) + Environment.NewLine + 
                    Core.Properties.Resources.UpgradeToLatestALRSVersion;
                throw new LrsException(message);
            }

            // Returns the opened intersection class; unlike GetNetworkFeatureClass, nothing is
            // written back to the network here.
            return (workspace as IFeatureWorkspace)
                .IfNotNull(fw => fw.OpenFeatureClass(fullyQualifiedPersistedFCName));
        }

        /// <summary>
        /// Gets the event feature class no offset.
        /// </summary>
        /// <param name="parentLrs">The parent LRS.</param>
        /// <param name="network">The LRS network.</param>
        /// <param name="lrsEvent">The LRS event.</param>
        /// <param name="temporalViewDate">The temporal view date.</param>
        /// <param name="gdbVersion">The gdb version.</param>
        /// <returns>Feature Class representing an event with no offset, and object representing a featurized event if event is featurized</returns>
        private static IFeatureClass getEventFeatureClass_NoOffset(
            Lrs parentLrs,
            Network network,
            EventTable lrsEvent,
            DateTime? temporalViewDate,
            string gdbVersion = null)
        {
            // The version switch comes before either branch, so featurized and dynamic events are
            // both read from the same version.
            IWorkspace workspace = ChangeVersion(parentLrs.FeatureWorkspace as IWorkspace, gdbVersion);

            //if a featurized event, then return the registered event feature class name in geodatabase
            if (lrsEvent.IsFeaturized) //featurized events stored in geodatabase
            {
                // Featurized events already exist as stored feature classes. They are opened by
                // their prefixed name and no route locating takes place.
                string fullyQualifiedPersistedFCName = parentLrs.UserSchemaPrefix +
                    lrsEvent.FeatureClassName.GetLocalTableName();
                if (string.IsNullOrEmpty(fullyQualifiedPersistedFCName))
                {
                    string message = string.Format(Core.Properties.Resources.FeatureClassNameEmpty, 
                        Core.Properties.Resources.Event)+ Environment.NewLine +
                        Core.Properties.Resources.UpgradeToLatestALRSVersion;
                    throw new LrsException(message);
                }

                return (workspace as IFeatureWorkspace)
                    .IfNotNull(fw => fw.OpenFeatureClass(fullyQualifiedPersistedFCName));
            }

            // if event is from an external registration for events (non-geodatabase), we have to use that IName
            // otherwise we re-register the events each time we accessing the event feature class
            if (!lrsEvent.IsLocal && lrsEvent.InternalTableName != null && lrsEvent.InternalTableName is IFeatureClassName)
            {
                // The stored name is opened as it is, so neither gdbVersion nor temporalViewDate
                // affects this result.
                return lrsEvent.InternalTableName.Open() as IFeatureClass;
            }

            // The event table name is resolved against the versioned workspace with exceptions
            // suppressed.
            IName tableIName = lrsEvent.GetEventTableIName(parentLrs, network, temporalViewDate,
                throwException: false, eventTableWorkspace: workspace);
            // A null name means the table could not be resolved; the method returns null instead
            // of throwing.
            if (tableIName == null)
            {
                return null;
            }

            // The routes come from the persisted network class in the same version; this call also
            // refreshes the network's measure display precision.
            IFeatureClass networkFC = GetNetworkFeatureClass(parentLrs, network, gdbVersion);
            string persistedFCRouteID = network.PersistedFeatureClassRouteIdFieldName;
            // Builds a filter on the network's from and to date fields for the view date. The DBMS
            // type comes from the LRS workspace, so the clause is built for the database that
            // holds the routes.
            TemporalViewDateImplementation temporalViewDateWhereClauseImplementation =
                new TemporalViewDateImplementation(network.FromDateFieldName, network.ToDateFieldName, temporalViewDate, 
                (parentLrs.FeatureWorkspace as IWorkspace).GetDBMSType());

            // RouteIDIsUnique is false, so several route features may share one ID, and
            // RouteWhereClause narrows them to those valid at the view date. Event measures are
            // read in the network's units of measure.
            var routeLocatorName = new RouteMultiMeasureLocatorName
            {
                RouteFeatureClassName = (networkFC as IDataset).FullName,
                RouteIDFieldName = persistedFCRouteID,
                RouteIDIsUnique = false,
                RouteMeasureUnit = (esriUnits)network.UnitsOfMeasure,
                RouteWhereClause = temporalViewDateWhereClauseImplementation.GetTemporalWhereClause()
            };

            // Pairs the route locator with the event table; EventProperties is filled in below,
            // and it must be set before the name is opened.
            var eventSn = new RouteEventSourceNameClass
            {
                RouteLocatorName = routeLocatorName,
                EventTableName = tableIName
            };

            // This builder alone requires the route ID field: if the persisted class lacks it, an
            // exception is thrown, while the other builders fall back to a string type. The field
            // type found here is passed only to the custom property builders.
            int routeIDFieldIndex = networkFC.Fields.FieldIndex(persistedFCRouteID);
            esriFieldType routeIDfieldType;
            if (routeIDFieldIndex > -1)
            {
                IField routeField = networkFC.Fields.Field[routeIDFieldIndex];
                routeIDfieldType = routeField.Type;
            }
            else
            {
                throw new Exception(Core.Properties.Resources.RouteIDNotFound);
            }

            // Custom multi-measure properties are used only when both the lateral offset field and
            // its direction field are named. If either is blank, the core ArcObjects properties
            // are used; they carry only the offset field, with no direction field, keywords or
            // view date.
            if (!string.IsNullOrWhiteSpace(lrsEvent.OffsetFieldName) &&
                !string.IsNullOrWhiteSpace(lrsEvent.OffsetDirectionFieldName))
            {
                //apply custom event properties with lateral and measure directions
                if (lrsEvent.IsPointEvent)
                {
                    eventSn.EventProperties = instantiateCustomPointEventProperties(network, lrsEvent, temporalViewDate, routeIDfieldType);
                }
                else
                {
                    eventSn.EventProperties = instantiateCustomLineEventProperties(network, lrsEvent, temporalViewDate, routeIDfieldType);
                }
            }
            else //apply core event properties
            {
                if (lrsEvent.IsPointEvent)
                {
                    eventSn.EventProperties = instantiateCorePointEventProperties(network, lrsEvent);
                }
                else
                {
                    eventSn.EventProperties = instantiateCoreLineEventProperties(network, lrsEvent);
                }
            }

            // Opening the configured name produces the dynamic event feature class; the cast gives
            // null if the opened object is not a feature class.
            return (eventSn as IName).Open() as IFeatureClass;
        }

        /// <summary>
        /// Gets the event feature class gps offset.
        /// </summary>
        /// <param name="parentLrs">The parent LRS.</param>
        /// <param name="network">The LRS network.</param>
        /// <param name="lrsEvent">The LRS event.</param>
        /// <param name="temporalViewDate">The temporal view date.</param>
        /// <param name="gdbVersion">The gdb version.</param>
        /// <returns> Feature Class representing an event with a GPS offset, assumes hot/warm links, and object representing a featurized event if event is featurized</returns>
        private static IFeatureClass getEventFeatureClass_GPSOffset(
            Lrs parentLrs,
            Network network,
            EventTable lrsEvent,
            DateTime? temporalViewDate = null,
            string gdbVersion = null)
        {
            // Same version switch as the other builders; the featurized branch below matches the
            // no-offset builder.
            IWorkspace workspace = ChangeVersion(parentLrs.FeatureWorkspace as IWorkspace, gdbVersion);

            //if a featurized event, then return the registered event feature class name in geodatabase
            if (lrsEvent.IsFeaturized) //featurized events stored in geodatabase
            {
                string fullyQualifiedPersistedFCName = parentLrs.UserSchemaPrefix + 
                    lrsEvent.FeatureClassName.GetLocalTableName();
                if (string.IsNullOrEmpty(fullyQualifiedPersistedFCName))
                {
                    string message = string.Format(Core.Properties.Resources.FeatureClassNameEmpty, 
                        Core.Properties.Resources.Event) + Environment.NewLine + 
                        Core.Properties.Resources.UpgradeToLatestALRSVersion;
                    throw new LrsException(message);
                }

                return (workspace as IFeatureWorkspace)
                    .IfNotNull(fw => fw.OpenFeatureClass(fullyQualifiedPersistedFCName));
            }

            // Same table resolution as the no-offset path: errors are suppressed and a null name
            // gives a null result.
            IName tableIName = lrsEvent.GetEventTableIName(parentLrs, network, temporalViewDate,
                throwException: false, eventTableWorkspace: workspace);
            if (tableIName == null)
            {
                return null;
            }

            string lrsXFieldName = lrsEvent.ReferenceOffsetXCoordFieldName;
            string lrsYFieldName = lrsEvent.ReferenceOffsetYCoordFieldName;

            // Opening the network here also refreshes its measure display precision, and its
            // spatial reference drives the tolerance conversion below.
            IFeatureClass networkFC = GetNetworkFeatureClass(parentLrs, network, gdbVersion);
            string persistedFCRouteID = network.PersistedFeatureClassRouteIdFieldName;
            TemporalViewDateImplementation temporalViewDateWhereClauseImplementation =
                new TemporalViewDateImplementation(
                    network.FromDateFieldName,
                    network.ToDateFieldName,
                    temporalViewDate,
                    (parentLrs.FeatureWorkspace as IWorkspace).GetDBMSType());

            var routeLocatorName = new RouteMultiMeasureLocatorName
            {
                RouteFeatureClassName = (networkFC as IDataset).FullName,
                RouteIDFieldName = persistedFCRouteID,
                RouteIDIsUnique = false,
                RouteMeasureUnit = (esriUnits)network.UnitsOfMeasure,
                RouteWhereClause = temporalViewDateWhereClauseImplementation.GetTemporalWhereClause()
            };

            var eventSn = new RouteEventSourceNameClass
            {
                RouteLocatorName = routeLocatorName,
                EventTableName = tableIName
            };

            // If the route ID field is missing, the type stays string, no exception is thrown, and
            // RouteFeatureClassRouteIdFieldType is left unset further down.
            int routeIDFieldIndex = networkFC.Fields.FieldIndex(persistedFCRouteID);
            esriFieldType routeIDfieldType = esriFieldType.esriFieldTypeString;
            if (routeIDFieldIndex > -1)
            {
                IField routeField = networkFC.Fields.Field[routeIDFieldIndex];
                routeIDfieldType = routeField.Type;
            }

            // The GPS reference settings identify the LRS, network and event, and name the
            // workspace by its full name; that is the version-switched workspace. Offsets use the
            // event's own reference offset unit.
            ReferenceOffsetPointGPSProperties refOffsetPointGPSProperties =
                new ReferenceOffsetPointGPSProperties
                {
                    LrsId = parentLrs.LrsId,
                    LrsWorkspaceName = (workspace as IDataset).FullName,
                    NetworkId = network.NetworkId,
                    OffsetMeasureUnit = lrsEvent.ReferenceOffsetUnitsOfMeasure
                };

            // The raw tolerance is the starting value and stays unchanged when the network's
            // spatial reference is neither geographic nor projected.
            double snapTolerance = lrsEvent.ReferenceOffsetSnapTolerance;
            ISpatialReference sp = (networkFC as IGeoDataset).SpatialReference;

            //if network is in geographic coordinate system
            if (sp is IGeographicCoordinateSystem)
            {
                // For a geographic network, the tolerance is expressed in decimal degrees, the
                // unit of its coordinates.
                snapTolerance = lrsEvent.ReferenceOffsetSnapTolerance.ConvertUnits(
                    lrsEvent.ReferenceOffsetSnapToleranceUnits, esriUnits.esriDecimalDegrees);
            }

            //if network is in projected coordinate system
            if (sp is IProjectedCoordinateSystem)
            {
                // For a projected network, the tolerance first goes to meters and is then divided
                // by the meters per coordinate unit. For example, 10 meters on a foot-based system
                // (0.3048 meters per unit) gives about 32.81 units.
                double snapToleranceToMeters = lrsEvent.ReferenceOffsetSnapTolerance.ConvertUnits(
                    lrsEvent.ReferenceOffsetSnapToleranceUnits, esriUnits.esriMeters);
                double metersPerUnitConstant = (sp as IProjectedCoordinateSystem).CoordinateUnit.MetersPerUnit;
                // A zero factor cannot be divided by, so the meter value is used directly in that
                // case.
                if (metersPerUnitConstant != 0)
                {
                    snapTolerance = snapToleranceToMeters / metersPerUnitConstant;
                }
                else
                {
                    snapTolerance = snapToleranceToMeters;
                }
            }

            // The tolerance, view date and event ID are set on the GPS settings before they are
            // nested into the point properties below.
            refOffsetPointGPSProperties.SnapTolerance = snapTolerance;
            refOffsetPointGPSProperties.TemporalViewDate = temporalViewDate;
            refOffsetPointGPSProperties.EventId = lrsEvent.EventId;

            // The GPS settings are nested inside point properties, which is the object the route
            // event source receives.
            ReferenceOffsetPointProperties refOffsetEventProperties = new ReferenceOffsetPointProperties
            {
                ReferenceOffsetEventProperties = refOffsetPointGPSProperties
            };

            refOffsetEventProperties.EventRouteIDFieldName = lrsEvent.RouteIdFieldName;
            refOffsetEventProperties.EventIdFieldName = lrsEvent.EventIdFieldName;
            // Every dynamic event class built here gets a "Loc_Error" field, which reports events
            // the locator could not place.
            refOffsetEventProperties.AddErrorField = true;
            refOffsetEventProperties.ErrorFieldName = "Loc_Error";
            // The point measure comes from the GPS reference offset field, not from
            // FromMeasureFieldName, and is read in the network's units.
            refOffsetEventProperties.MeasureFieldName = lrsEvent.GPSReferenceOffsetFieldName;
            refOffsetEventProperties.EventMeasureUnit = (esriUnits)network.UnitsOfMeasure;
            refOffsetEventProperties.LateralOffsetFieldName = lrsEvent.OffsetFieldName;
            refOffsetEventProperties.LateralOffsetDirectionFieldName = lrsEvent.OffsetDirectionFieldName;
            refOffsetEventProperties.NegativeLateralOffsetKeywords = lrsEvent.NegativeOffsetValues;
            refOffsetEventProperties.MDirectionOffsetting = true;
            refOffsetEventProperties.TemporalViewDate = temporalViewDate;

            // Set only when the route ID field was found; otherwise the property keeps the default
            // of its class.
            if (routeIDFieldIndex > -1)
            {
                refOffsetEventProperties.RouteFeatureClassRouteIdFieldType = routeIDfieldType;
            }

            eventSn.EventProperties = refOffsetEventProperties;

            // Opening the name applies the GPS reference settings and produces the dynamic event
            // feature class.
            return (eventSn as IName).Open() as IFeatureClass;
        }

        /// <summary>
        /// Gets the event feature class event offset.
        /// </summary>
        /// <param name="parentLrs">The parent LRS.</param>
        /// <param name="network">The LRS network.</param>
        /// <param name="lrsEvent">The LRS event.</param>
        /// <param name="featureClassName">Name of the feature class.</param>
        /// <param name="temporalViewDate">The temporal view date.</param>
        /// <param name="tzi">The tzi.</param>
        /// <param name="gdbVersion">The gdb version.</param>
        /// <returns>Feature Class representing an event with an event offset, assumes station registration table, and object representing a featurized event if event is featurized</returns>
        private static IFeatureClass getEventFeatureClass_EventOffset(
            Lrs parentLrs,
            Network network,
            EventTable lrsEvent,
            string featureClassName,
            DateTime? temporalViewDate = null,
            TimeZoneInfo tzi = null,
            string gdbVersion = null)
        {
            // Same version switch as the other builders; featurized events return before any route
            // locator is built.
            IWorkspace workspace = ChangeVersion(parentLrs.FeatureWorkspace as IWorkspace, gdbVersion);

            if (lrsEvent.IsFeaturized) //featurized events stored in geodatabase
            {
                string fullyQualifiedPersistedFCName = parentLrs.UserSchemaPrefix + 
                    lrsEvent.FeatureClassName.GetLocalTableName();
                if (string.IsNullOrEmpty(fullyQualifiedPersistedFCName))
                {
                    string message = string.Format(Core.Properties.Resources.FeatureClassNameEmpty, 
                        Core.Properties.Resources.Event) + Environment.NewLine +
                        Core.Properties.Resources.UpgradeToLatestALRSVersion;
                    throw new LrsException(message);
                }

                // Opened through the feature workspace cast of the versioned workspace.
                return (workspace as IFeatureWorkspace).OpenFeatureClass(fullyQualifiedPersistedFCName);
            }

            // Same table resolution: errors are suppressed and a null name gives a null result.
            IName tableIName = lrsEvent.GetEventTableIName(parentLrs, network, temporalViewDate,
                throwException: false, eventTableWorkspace: workspace);
            if (tableIName == null)
            {
                return null;
            }

            IFeatureClass networkFC = GetNetworkFeatureClass(parentLrs, network, gdbVersion);
            string persistedFCRouteID = network.PersistedFeatureClassRouteIdFieldName;
            TemporalViewDateImplementation temporalViewDateWhereClauseImplementation =
                new TemporalViewDateImplementation(
                    network.FromDateFieldName,
                    network.ToDateFieldName,
                    temporalViewDate,
                    (parentLrs.FeatureWorkspace as IWorkspace).GetDBMSType());

            var routeLocatorName = new RouteMultiMeasureLocatorName
            {
                RouteFeatureClassName = (networkFC as IDataset).FullName,
                RouteIDFieldName = persistedFCRouteID,
                RouteIDIsUnique = false,
                RouteMeasureUnit = (esriUnits)network.UnitsOfMeasure,
                RouteWhereClause = temporalViewDateWhereClauseImplementation.GetTemporalWhereClause()
            };

            var eventSn = new RouteEventSourceNameClass
            {
                RouteLocatorName = routeLocatorName,
                EventTableName = tableIName
            };

            // A missing route ID field leaves the string default and skips setting the field type
            // below.
            int routeIDFieldIndex = networkFC.Fields.FieldIndex(persistedFCRouteID);
            esriFieldType routeIDfieldType = esriFieldType.esriFieldTypeString;
            if (routeIDFieldIndex > -1)
            {
                IField routeField = networkFC.Fields.Field[routeIDFieldIndex];
                routeIDfieldType = routeField.Type;
            }

            // Point events get a single measure with event-table reference settings. Line events
            // get a from-measure and one of two reference table property types.
            if (lrsEvent.IsPointEvent)
            {
                // The reference settings name the LRS, network, event, offset unit and
                // version-switched workspace.
                ReferenceOffsetPointEventTableProperties refOffsetPointEventProperties =
                    new ReferenceOffsetPointEventTableProperties
                    {
                        LrsId = parentLrs.LrsId,
                        NetworkId = network.NetworkId,
                        OffsetMeasureUnit = lrsEvent.ReferenceOffsetUnitsOfMeasure,
                        EventId = lrsEvent.EventId,
                        LrsWorkspaceName = (workspace as IDataset).FullName
                    };

                ReferenceOffsetPointProperties refOffsetEventProperties = new ReferenceOffsetPointProperties
                {
                    ReferenceOffsetEventProperties = refOffsetPointEventProperties
                };

                refOffsetEventProperties.EventRouteIDFieldName = lrsEvent.RouteIdFieldName;
                refOffsetEventProperties.EventIdFieldName = lrsEvent.EventIdFieldName;
                refOffsetEventProperties.AddErrorField = true;
                refOffsetEventProperties.ErrorFieldName = "Loc_Error";
                // As in the GPS builder, the measure is read from the GPS reference offset field
                // in the network's units.
                refOffsetEventProperties.MeasureFieldName = lrsEvent.GPSReferenceOffsetFieldName;
                refOffsetEventProperties.EventMeasureUnit = (esriUnits)network.UnitsOfMeasure;
                refOffsetEventProperties.LateralOffsetFieldName = lrsEvent.OffsetFieldName;
                refOffsetEventProperties.LateralOffsetDirectionFieldName = lrsEvent.OffsetDirectionFieldName;
                refOffsetEventProperties.NegativeLateralOffsetKeywords = lrsEvent.NegativeOffsetValues;
                refOffsetEventProperties.MDirectionOffsetting = true;
                refOffsetEventProperties.TemporalViewDate = temporalViewDate;

                if (routeIDFieldIndex > -1)
                {
                    refOffsetEventProperties.RouteFeatureClassRouteIdFieldType = routeIDfieldType;
                }

                eventSn.EventProperties = refOffsetEventProperties;
            }
            else
            {
                // For lines, only the from-measure is mapped here, also from the GPS reference
                // offset field. No to-measure or event ID field name is assigned on this object.
                ReferenceOffsetLineProperties refOffsetEventProperties = new ReferenceOffsetLineProperties();

                refOffsetEventProperties.EventRouteIDFieldName = lrsEvent.RouteIdFieldName;
                refOffsetEventProperties.AddErrorField = true;
                refOffsetEventProperties.ErrorFieldName = "Loc_Error";
                refOffsetEventProperties.FromMeasureFieldName = lrsEvent.GPSReferenceOffsetFieldName;
                refOffsetEventProperties.EventMeasureUnit = (esriUnits)network.UnitsOfMeasure;
                refOffsetEventProperties.LateralOffsetFieldName = lrsEvent.OffsetFieldName;
                refOffsetEventProperties.LateralOffsetDirectionFieldName = lrsEvent.OffsetDirectionFieldName;
                refOffsetEventProperties.NegativeLateralOffsetKeywords = lrsEvent.NegativeOffsetValues;
                refOffsetEventProperties.MDirectionOffsetting = true;
                refOffsetEventProperties.TemporalViewDate = temporalViewDate;

                if (routeIDFieldIndex > -1)
                {
                    refOffsetEventProperties.RouteFeatureClassRouteIdFieldType = routeIDfieldType;
                }

                IReferenceOffsetEventProperties refOffsetEventTableProperties = null;
                // An empty length field name selects the from/to reference table properties; a
                // named length field selects the length-based ones.
                if (string.IsNullOrEmpty(lrsEvent.ReferenceOffsetEventLengthFieldName))
                {
                    refOffsetEventTableProperties = new ReferenceOffsetLineFromToEventTableProperties();
                }
                else
                {
                    refOffsetEventTableProperties = new ReferenceOffsetLineLengthEventTableProperties();
                }

                // Both choices share IReferenceOffsetEventProperties, so the common identifiers
                // are set once, through that interface, after the choice.
                refOffsetEventTableProperties.LrsId = parentLrs.LrsId;
                refOffsetEventTableProperties.NetworkId = network.NetworkId;
                refOffsetEventTableProperties.OffsetMeasureUnit = lrsEvent.ReferenceOffsetUnitsOfMeasure;
                refOffsetEventTableProperties.EventId = lrsEvent.EventId;
                refOffsetEventTableProperties.LrsWorkspaceName = (workspace as IDataset).FullName;

                // The table settings are nested into the line properties first, and only then is
                // the whole set attached to the event source.
                refOffsetEventProperties.ReferenceOffsetEventProperties = refOffsetEventTableProperties;
                eventSn.EventProperties = refOffsetEventProperties;
            }

            return (eventSn as IName).Open() as IFeatureClass;
        }

        /// <summary>
        /// Gets the event feature class point FC offset.
        /// </summary>
        /// <param name="parentLrs">The parent LRS.</param>
        /// <param name="network">The LRS network.</param>
        /// <param name="lrsEvent">The LRS event.</param>
        /// <param name="featureClassName">Name of the feature class.</param>
        /// <param name="temporalViewDate">The temporal view date.</param>
        /// <param name="tzi">The tzi.</param>
        /// <param name="gdbVersion">The gdb version.</param>
        /// <returns>Featurecalss representing event that needs to filter on a polygon/polyline, assumes polygon/polyline will be provided at runtime, and object representing a featurized event if event is featurized</returns>
        private static IFeatureClass getEventFeatureClass_PointFCOffset(
            Lrs parentLrs,
            Network network,
            EventTable lrsEvent,
            string featureClassName,
            DateTime? temporalViewDate = null,
            TimeZoneInfo tzi = null,
            string gdbVersion = null)
        {
            // Same version switch; featurized events again return the stored class directly.
            IWorkspace workspace = ChangeVersion(parentLrs.FeatureWorkspace as IWorkspace, gdbVersion);

            if (lrsEvent.IsFeaturized) //featurized events stored in geodatabase
            {
                string fullyQualifiedPersistedFCName = parentLrs.UserSchemaPrefix + 
                    lrsEvent.FeatureClassName.GetLocalTableName();
                if (string.IsNullOrEmpty(fullyQualifiedPersistedFCName))
                {
                    string message = string.Format(Core.Properties.Resources.FeatureClassNameEmpty, 
                        Core.Properties.Resources.Event)+ Environment.NewLine +
                        Core.Properties.Resources.UpgradeToLatestALRSVersion;
                    throw new LrsException(message);
                }

                return (workspace as IFeatureWorkspace).OpenFeatureClass(fullyQualifiedPersistedFCName);
            }

            // Same table resolution: errors are suppressed and a null name gives a null result.
            IName tableIName = lrsEvent.GetEventTableIName(parentLrs, network, temporalViewDate,
                throwException: false, eventTableWorkspace: workspace);
            if (tableIName == null)
            {
                return null;
            }

            IFeatureClass networkFC = GetNetworkFeatureClass(parentLrs, network, gdbVersion);
            string persistedFCRouteID = network.PersistedFeatureClassRouteIdFieldName;
            TemporalViewDateImplementation temporalViewDateWhereClauseImplementation =
                new TemporalViewDateImplementation(
                    network.FromDateFieldName,
                    network.ToDateFieldName,
                    temporalViewDate,
                    (parentLrs.FeatureWorkspace as IWorkspace).GetDBMSType());

            var routeLocatorName = new RouteMultiMeasureLocatorName
            {
                RouteFeatureClassName = (networkFC as IDataset).FullName,
                RouteIDFieldName = persistedFCRouteID,
                RouteIDIsUnique = false,
                RouteMeasureUnit = (esriUnits)network.UnitsOfMeasure,
                RouteWhereClause = temporalViewDateWhereClauseImplementation.GetTemporalWhereClause()
            };

            var eventSn = new RouteEventSourceNameClass
            {
                RouteLocatorName = routeLocatorName,
                EventTableName = tableIName
            };

            // A missing route ID field leaves the string default and skips setting the field type
            // below.
            int routeIDFieldIndex = networkFC.Fields.FieldIndex(persistedFCRouteID);
            esriFieldType routeIDfieldType = esriFieldType.esriFieldTypeString;
            if (routeIDFieldIndex > -1)
            {
                IField routeField = networkFC.Fields.Field[routeIDFieldIndex];
                routeIDfieldType = routeField.Type;
            }

            // The point feature class reference settings carry the same identifying values as the
            // event-table variant.
            ReferenceOffsetPointFeatureClassProperties refOffsetFCPointProperties =
                new ReferenceOffsetPointFeatureClassProperties
                {
                    LrsId = parentLrs.LrsId,
                    NetworkId = network.NetworkId,
                    OffsetMeasureUnit = lrsEvent.ReferenceOffsetUnitsOfMeasure,
                    EventId = lrsEvent.EventId,
                    LrsWorkspaceName = (workspace as IDataset).FullName
                };

            // Wrapped in point properties with the same field mapping as the GPS builder. This
            // builder has no line-event branch, so every event is configured as a point event.
            ReferenceOffsetPointProperties refOffsetFCEventProperties = new ReferenceOffsetPointProperties
            {
                ReferenceOffsetEventProperties = refOffsetFCPointProperties
            };

            refOffsetFCEventProperties.EventRouteIDFieldName = lrsEvent.RouteIdFieldName;
            refOffsetFCEventProperties.EventIdFieldName = lrsEvent.EventIdFieldName;
            refOffsetFCEventProperties.AddErrorField = true;
            refOffsetFCEventProperties.ErrorFieldName = "Loc_Error";
            refOffsetFCEventProperties.MeasureFieldName = lrsEvent.GPSReferenceOffsetFieldName;
            refOffsetFCEventProperties.EventMeasureUnit = (esriUnits)network.UnitsOfMeasure;
            refOffsetFCEventProperties.LateralOffsetFieldName = lrsEvent.OffsetFieldName;
            refOffsetFCEventProperties.LateralOffsetDirectionFieldName = lrsEvent.OffsetDirectionFieldName;
            refOffsetFCEventProperties.NegativeLateralOffsetKeywords = lrsEvent.NegativeOffsetValues;
            refOffsetFCEventProperties.MDirectionOffsetting = true;
            refOffsetFCEventProperties.TemporalViewDate = temporalViewDate;

            if (routeIDFieldIndex > -1)
            {
                refOffsetFCEventProperties.RouteFeatureClassRouteIdFieldType = routeIDfieldType;
            }

            eventSn.EventProperties = refOffsetFCEventProperties;

            // Opening the name yields the dynamic event feature class, or null if the cast fails.
            return (eventSn as IName).Open() as IFeatureClass;
        }

        /// <summary>
        /// Changes the version.
        /// </summary>
        /// <param name="workspace">The workspace.</param>
        /// <param name="gdbVersion">The GDB version.</param>
        /// <returns></returns>
        /// <exception cref="Exception">
        /// </exception>
        public static IWorkspace ChangeVersion(IWorkspace workspace, string gdbVersion)
        {
            // A null, empty or blank version name skips all switching and returns the given
            // workspace unchanged; every public method here defaults to this case.
            if (!string.IsNullOrWhiteSpace(gdbVersion))
            {
                // Naming a version requires a versioned workspace; any other workspace throws at
                // once.
                IVersionedWorkspace versionedWorkspace = workspace as IVersionedWorkspace;
                if (versionedWorkspace == null)
                {
                    throw new Exception(Core.Properties.Resources.GDBWokspaceNotVersioned);
                }

                IVersion version = null;
                try
                {
                    // Lookup failures are logged and swallowed, so the null check below reports
                    // them with the single not-found message. The log text states that version
                    // names are matched case sensitively.
                    version = versionedWorkspace.FindVersion(gdbVersion);
                }
                catch (Exception ex)
                {
                    _logger.ErrorException($"Unable to find GDB version '{gdbVersion}' (case sensitive) in versioned workspace", ex);
                }
                if (version == null)
                {
                    throw new Exception(Core.Properties.Resources.NamedGDBVersionNotFound);
                }
                // The found version itself becomes the workspace, so every later open reads that
                // version's data. If the cast fails, the not-versioned error is raised.
                workspace = version as IWorkspace;
                if (workspace == null)
                {
                    throw new Exception(Core.Properties.Resources.GDBWokspaceNotVersioned);
                }
            }

            return workspace;
        }

        /// <summary>
        /// Instantiates the core point event properties.
        /// </summary>
        /// <param name="lrsNetwork">The LRS network.</param>
        /// <param name="lrsEvent">The LRS event.</param>
        /// <returns></returns>
        private static IRouteEventProperties2 instantiateCorePointEventProperties(Network lrsNetwork, EventTable lrsEvent)
        {
            // Core ArcObjects point properties: the event's route ID field, and the shared
            // "Loc_Error" error field.
            var mpp = new RouteMeasurePointPropertiesClass
            {
                EventRouteIDFieldName = lrsEvent.RouteIdFieldName,
                AddErrorField = true,
                ErrorFieldName = "Loc_Error"
            };

            (mpp as IRouteMeasurePointProperties2).MeasureFieldName = lrsEvent.FromMeasureFieldName;
            (mpp as IRouteMeasurePointProperties2).AsPointFeature = true;
            mpp.EventMeasureUnit = (esriUnits)lrsNetwork.UnitsOfMeasure;
            mpp.LateralOffsetFieldName = lrsEvent.OffsetFieldName;
            // Lateral offsets are read from a single field with no direction field.
            // MDirectionOffsetting places the sides relative to increasing measure rather than
            // digitized direction.
            mpp.MDirectionOffsetting = true;
            return mpp;
        }

        /// <summary>
        /// Instantiates the core line event properties.
        /// </summary>
        /// <param name="lrsNetwork">The LRS network.</param>
        /// <param name="lrsEvent">The LRS event.</param>
        /// <returns></returns>
        private static IRouteEventProperties2 instantiateCoreLineEventProperties(Network lrsNetwork, EventTable lrsEvent)
        {
            // Core ArcObjects line properties, with the same route ID and error field settings as
            // the point variant.
            var mp = new RouteMeasureLinePropertiesClass
            {
                EventRouteIDFieldName = lrsEvent.RouteIdFieldName,
                AddErrorField = true,
                ErrorFieldName = "Loc_Error"
            };

            (mp as IRouteMeasureLineProperties).FromMeasureFieldName = lrsEvent.FromMeasureFieldName;
            (mp as IRouteMeasureLineProperties).ToMeasureFieldName = lrsEvent.ToMeasureFieldName;
            mp.EventMeasureUnit = (esriUnits)lrsNetwork.UnitsOfMeasure;
            mp.LateralOffsetFieldName = lrsEvent.OffsetFieldName;
            mp.MDirectionOffsetting = true;
            return mp;
        }

        /// <summary>
        /// Instantiates the custom point event properties.
        /// </summary>
        /// <param name="lrsNetwork">The LRS network.</param>
        /// <param name="lrsEvent">The LRS event.</param>
        /// <param name="temporalViewDate">The temporal view date.</param>
        /// <param name="routeFieldType">Type of the route field.</param>
        /// <returns></returns>
        private static IRouteEventProperties2 instantiateCustomPointEventProperties(Network lrsNetwork, EventTable lrsEvent,
            DateTime? temporalViewDate, esriFieldType routeFieldType)
        {
            // Custom multi-measure point properties add, on top of the core settings, the offset
            // direction field, the negative offset keywords, the view date and the route ID field
            // type. The measure is still read from FromMeasureFieldName.
            return new RouteMultiMeasurePointProperties
            {
                EventRouteIDFieldName = lrsEvent.RouteIdFieldName,
                AddErrorField = true,
                ErrorFieldName = "Loc_Error",
                MeasureFieldName = lrsEvent.FromMeasureFieldName,
                EventMeasureUnit = (esriUnits)lrsNetwork.UnitsOfMeasure,
                LateralOffsetFieldName = lrsEvent.OffsetFieldName,
                LateralOffsetDirectionFieldName = lrsEvent.OffsetDirectionFieldName,
                NegativeLateralOffsetKeywords = lrsEvent.NegativeOffsetValues,
                MDirectionOffsetting = true,
                TemporalViewDate = temporalViewDate,
                RouteFeatureClassRouteIdFieldType = routeFieldType
            };
        }

        /// <summary>
        /// Instantiates the custom line event properties.
        /// </summary>
        /// <param name="lrsNetwork">The LRS network.</param>
        /// <param name="lrsEvent">The LRS event.</param>
        /// <param name="temporalViewDate">The temporal view date.</param>
        /// <param name="routeFieldType">Type of the route field.</param>
        /// <returns></returns>
        private static IRouteEventProperties2 instantiateCustomLineEventProperties(Network lrsNetwork, EventTable lrsEvent,
            DateTime? temporalViewDate, esriFieldType routeFieldType)
        {
            // Line counterpart of the custom point properties, using both from- and to-measure
            // fields with the same offset, view-date and route ID type settings.
            return new RouteMultiMeasureLineProperties
            {
                EventRouteIDFieldName = lrsEvent.RouteIdFieldName,
                AddErrorField = true,
                ErrorFieldName = "Loc_Error",
                FromMeasureFieldName = lrsEvent.FromMeasureFieldName,
                ToMeasureFieldName = lrsEvent.ToMeasureFieldName,
                EventMeasureUnit = (esriUnits)lrsNetwork.UnitsOfMeasure,
                LateralOffsetFieldName = lrsEvent.OffsetFieldName,
                LateralOffsetDirectionFieldName = lrsEvent.OffsetDirectionFieldName,
                NegativeLateralOffsetKeywords = lrsEvent.NegativeOffsetValues,
                MDirectionOffsetting = true,
                TemporalViewDate = temporalViewDate,
                RouteFeatureClassRouteIdFieldType = routeFieldType
            };
        }
    }
}
