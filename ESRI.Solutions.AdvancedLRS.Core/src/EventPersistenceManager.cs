/*
 * Builds a feature class that stores located event geometry for one LRS network and event table,
 * fills it from a base attribute table, and can later recompute its shapes.
 * CreatePersistedEventFeatureClass assembles the schema from the base table or from the event
 * table settings, copies domains and subtypes, and writes the real field names back onto the event
 * table. PopulatePersistedEventFeaturClass and RegenerateEventShapes split the distinct route ids
 * into chunks of at most 950. For each chunk they load route temporal ranges, cut every event's
 * date range against them, locate one shape per matching route version through queryEventShape,
 * and insert or update features. Offset events first need the parent caches that
 * initializeOffsetData fills for that chunk.
 */
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.Core.Utils.shared;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Methods to persist Advanced Event featureclasses
    /// </summary>
    public class EventPersistenceManager
    {
        /// <summary>
        /// Chunk size for every route id IN list and temporal range lookup. For example 2,000
        /// distinct route ids give Math.Ceiling(2000 / 950.0) = 3 loops, covering 950, 950 and 100
        /// ids, and each loop issues its own network, event and parent queries.
        /// </summary>
        private const int NumberOfRoutesToCacheInOneLoop = 950; // ~ 1000 is the maximum number accepted in a where clause (SQL Server throws this exception if more than 1000 routeIds specified - "There a maximum of 1000 intervals allowed in a temporal predicate list")

        /// <summary>
        /// Set once by the constructor. Every lazily opened feature class, the derived network and
        /// the per-chunk caches below are derived from these three values, so replacing them would
        /// need a new manager.
        /// </summary>
        private readonly Lrs _lrs;
        private readonly Network _network;
        private readonly EventTable _eventTable;

        /// <summary>
        /// Locator bound to the event feature class fields in initialize. Its EventFieldIndices
        /// decide which date and location error columns get written on the target, and its
        /// OffsetTable keeps the opened parent table so later chunks reuse it instead of opening it
        /// again.
        /// </summary>
        private EventGeometry _eventGeometry;
        /// <summary>
        /// Parent point coordinates keyed by parent id, already projected into the network spatial
        /// reference. cacheGPSOffsetData fills it once and initializeOffsetData rebuilds it only
        /// while it is null or empty, so it spans all routes rather than one chunk.
        /// </summary>
        private Dictionary<string, XY> _xyOffsetCache;
        /// <summary>
        /// Maps route id to parent event id to the list of temporal versions of that parent point
        /// event. cacheEventOffsetData replaces it for every chunk, so it only holds parents on the
        /// routes of the chunk being processed.
        /// </summary>
        private Dictionary<string, Dictionary<string, List<PointEventData>>> _pointEventData;
        /// <summary>
        /// Scratch point handed to MeasureIdentifier.GetMAtPoint on every offset-from-point lookup,
        /// so no new point has to be allocated per row.
        /// </summary>
        private IPoint _tempPoint;
        /// <summary>
        /// Empty point or polyline that matches the event kind and the feature class's M and Z
        /// awareness. It is stored as the shape when an event cannot be located and the shape field
        /// does not accept null.
        /// </summary>
        private IGeometry _emptyGeometry;
        // NLog logger instance.
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// network featureclass reference
        /// </summary>
        private IFeatureClass NetworkFeatureClass
        {
            // Opened on first use and cached. If opening throws, the error is logged and one more
            // attempt is made; only a second failure throws, with the missing network message and
            // the inner exception. With _lrs or _network null the cached field, possibly null, is
            // returned unchanged.
            get
            {
                try
                {
                    if (_lrs != null && _network != null && _networkFeatureClass == null)
                    {
                        _networkFeatureClass = DynamicFeatureClass.GetNetworkFeatureClass(_lrs, _network, null);
                    }
                }
                catch (System.Exception ex)
                {
                    Logger.ErrorException("Error opening network featureclass", ex);

                    // one more try
                    try
                    {
                        _networkFeatureClass = DynamicFeatureClass.GetNetworkFeatureClass(_lrs, _network, null);
                    }
                    catch (System.Exception ex2)
                    {
                        Logger.ErrorException("Error opening network featureclass a second time", ex2);
                        throw new System.Exception(Properties.Resources.MissingLRSNetwork, ex2);
                    }
                }

                return _networkFeatureClass;
            }
        }

        private IFeatureClass _networkFeatureClass;

        /// <summary>
        /// Same open, cache and single retry pattern as NetworkFeatureClass, applied to the derived
        /// network. Because it goes through DerivedNetwork, it stays null while no derived network
        /// is found for this network id.
        /// </summary>
        private IFeatureClass DerivedNetworkFeatureClass
        {
            get
            {
                try
                {
                    if (_lrs != null && DerivedNetwork != null && _derivedNetworkFeatureClass == null)
                    {
                        _derivedNetworkFeatureClass = DynamicFeatureClass.GetNetworkFeatureClass(_lrs, DerivedNetwork, null);
                    }
                }
                catch (System.Exception ex)
                {
                    Logger.ErrorException("Error opening derived network featureclass", ex);

                    // one more try
                    try
                    {
                        _derivedNetworkFeatureClass = DynamicFeatureClass.GetNetworkFeatureClass(_lrs, DerivedNetwork, null);
                    }
                    catch (System.Exception ex2)
                    {
                        Logger.ErrorException("Error opening derived network featureclass a second time", ex2);
                        throw new System.Exception(Properties.Resources.MissingLRSNetwork, ex2);
                    }
                }

                return _derivedNetworkFeatureClass;
            }
        }

        /// <summary>
        /// Found through the LRS by this network's id and cached. The null check runs on every
        /// access, so a lookup that returned null is simply attempted again next time.
        /// </summary>
        private Network DerivedNetwork
        {
            get
            {
                if (_lrs != null && _network != null)
                {
                    if (_derivedNetwork == null)
                    {
                        _derivedNetwork = _lrs.FindDerivedNetwork(_network.NetworkId);
                    }
                }

                return _derivedNetwork;
            }
        }

        private IFeatureClass _derivedNetworkFeatureClass;
        private Network _derivedNetwork = null;

        /// <summary>
        /// Set by initialize. It stays null when initialize failed, which is why the populate and
        /// regenerate entry points call initialize again before doing any work.
        /// </summary>
        private IFeatureClass EventFeatureClass { get; set; }

        /// <summary>
        /// These three values are captured once so that every located geometry can be projected
        /// into the event spatial reference and given matching M and Z awareness before it is
        /// stored.
        /// </summary>
        private bool _eventFeatureClassHasMs;
        private bool _eventFeatureClassHasZs;
        private ISpatialReference _eventSpatialReference;

        /// <summary>
        /// The event feature class is opened right away, but initialize only logs its exceptions,
        /// so construction succeeds even when that feature class cannot be opened yet.
        /// </summary>
        public EventPersistenceManager(Lrs lrs, Network network, EventTable eventTable)
        {
            _lrs = lrs;
            _network = network;
            _eventTable = eventTable;

            initialize();
        }

        private void initialize()
        {
            try
            {
                // Failure anywhere in this block is logged and swallowed, leaving later fields
                // unset. For example, if the open throws, _eventGeometry, _tempPoint and
                // _emptyGeometry all stay null.
                EventFeatureClass = DynamicFeatureClass.GetEventFeatureClass(_lrs, _network, _eventTable, _eventTable.Name, null);

                _eventFeatureClassHasMs = EventFeatureClass.HasMs();
                _eventFeatureClassHasZs = EventFeatureClass.HasZs();
                _eventSpatialReference = ((IGeoDataset) EventFeatureClass).SpatialReference;

                // This EventGeometry uses the target feature class fields, so its indices address
                // columns of the feature class. featurizeEventTable builds a second locator on the
                // base table fields to read measures from source rows.
                _eventGeometry = new EventGeometry(_lrs, _network, _eventTable, EventFeatureClass.Fields, null);
                _tempPoint = new PointClass();
                // The empty shape matches the event kind, a point for point events and a polyline
                // otherwise, so it can be assigned to a non-nullable shape field of that geometry
                // type.
                _emptyGeometry = _eventTable.IsPointEvent ? (IGeometry)new PointClass() : new PolylineClass();

                ((IMAware)_emptyGeometry).MAware = _eventFeatureClassHasMs;
                ((IZAware)_emptyGeometry).ZAware = _eventFeatureClassHasZs;
            }
            catch (System.Exception ex)
            {
                Logger.ErrorException("Unable to open event featureclass", ex);
            }
        }

        public IFeatureClass CreatePersistedEventFeatureClass(ITable baseEventTable, string strConfigKeyword = "")
        {
            try
            {
                // With no feature class name configured, nothing is created and null is returned.
                // An existing feature class of that name throws instead, and the catch below wraps
                // that error too.
                if (string.IsNullOrEmpty(_eventTable.FeatureClassName))
                {
                    return null;
                }

                var featureWorkspace = (IWorkspace2)_lrs.FeatureWorkspace;
                
                if (featureWorkspace.NameExists[esriDatasetType.esriDTFeatureClass, _eventTable.FeatureClassName])
                {
                    throw new System.Exception(Properties.Resources.FeatureClassAlreadyExists);
                }

                IObjectClassDescription objectClassDescription = new FeatureClassDescriptionClass();
                IFieldsEdit fieldsEdit;

                if (baseEventTable != null)
                {
                    // Starts from the required fields of a feature class description, the object
                    // id and the shape, and then appends the base table's attribute fields as
                    // clones.
                    fieldsEdit = (IFieldsEdit)objectClassDescription.RequiredFields;


                    for (int fldCtr = 0; fldCtr < baseEventTable.Fields.FieldCount; fldCtr++)
                    {
                        IField field = baseEventTable.Fields.get_Field(fldCtr);

                        // Object id and geometry fields of the base table are skipped, as is any
                        // field named objectid in any letter case, because the required fields
                        // already supply the object id and the shape.
                        if (field.Type != esriFieldType.esriFieldTypeOID && field.Type != esriFieldType.esriFieldTypeGeometry &&
                            !field.Name.IsEqual("objectid", StringComparison.OrdinalIgnoreCase))
                        {
                            fieldsEdit.AddField(field.Clone());
                        }
                    }

                    // The location error column is added only when the base table lacks it. The
                    // derived network, stationing and referent helpers then each skip names that
                    // already exist, so a base table that already carries those columns keeps its
                    // own definitions.
                    if (fieldsEdit.FieldIndex(_eventTable.LocErrorFieldName) < 0)
                    {
                        fieldsEdit.AddField(GenericUtils.CreateField(_eventTable.LocErrorFieldName, esriFieldType.esriFieldTypeString, 100));
                    }

                    CreateFieldsFromDerivedNetwork(_eventTable, fieldsEdit);
                    CreateStationingFields(_eventTable, fieldsEdit);
                    CreateReferentOffsetFields(_eventTable, fieldsEdit);
                }
                else
                {
                    // Without a base table, the whole schema comes from the event table settings
                    // through createEventFields.
                    fieldsEdit = createEventFields();
                }

                string shapeFieldName = "";
                // The shape definition is cloned from the network's shape field so the spatial
                // reference follows the routes. It is then forced to carry M values, to follow the
                // network's Z setting and to use a single grid of size zero.
                IField shapeField = fieldsEdit.FindGeometryField();
                if (shapeField != null)
                {
                    shapeFieldName = shapeField.Name;
                    IGeometryDefEdit geomDef = (IGeometryDefEdit)((IClone)NetworkFeatureClass.Fields.GetField(NetworkFeatureClass.ShapeFieldName).GeometryDef).Clone();
                    geomDef.HasM = true;
                    geomDef.HasZ = NetworkFeatureClass.HasZs();
                    geomDef.GridCount = 1;
                    geomDef.set_GridSize(0, 0);

                    // Line events keep the polyline type inherited from the network definition.
                    // Point events switch to the point type with an average of one point per
                    // feature.
                    if (_eventTable.IsPointEvent)
                    {
                        geomDef.GeometryType = esriGeometryType.esriGeometryPoint;
                        geomDef.AvgNumPoints = 1;
                    }

                    ((IFieldEdit)shapeField).GeometryDef = geomDef;
                }

                var domainManager = new DomainManager(_lrs.FeatureWorkspace);

                // Create db domain for FromReferentMethod and ToReferentMethod
                if (_eventTable.StoreReferentLocationWithEventRecords)
                {
                    // The referent method domain comes from the target workspace. Only the from
                    // field gets it for point events, which matches CreateReferentOffsetFields
                    // creating to-referent columns for line events only.
                    var dReferentMethodDomain = domainManager.GetDomain("dReferentMethod");

                    for (int i = 0; i < fieldsEdit.FieldCount; i++)
                    {
                        var field = fieldsEdit.Field[i] as IFieldEdit;

                        if (field.Name.IsEqual(_eventTable.FromReferentMethodFieldName, StringComparison.OrdinalIgnoreCase) ||
                            (!_eventTable.IsPointEvent && field.Name.IsEqual(_eventTable.ToReferentMethodFieldName, StringComparison.OrdinalIgnoreCase)))
                        {
                            field.Domain = dReferentMethodDomain;
                        }
                    }
                }

                // FieldChecker validates the names against the target workspace and may rename
                // invalid ones. That is why the feature class is created from validatedFields and
                // why the real names are read back after creation.
                var fieldChecker = new FieldCheckerClass { ValidateWorkspace = (IWorkspace)_lrs.FeatureWorkspace };
                IEnumFieldError enumFieldError;
                IFields validatedFields;
                fieldChecker.Validate(fieldsEdit, out enumFieldError, out validatedFields);

                // Check fields and copy domains from source fields.

                // copies the domains (in case tables have range, duplicate, subtype domains specified)
                var sourceTargetDomainPairs = CopyDomains(baseEventTable);

                // A validated field whose domain was copied under a new name is pointed at that
                // copy, fetched by its target name. Fields whose domain is absent from the map
                // keep the domain they already had.
                for (var f = 0; f < validatedFields.FieldCount; f++)
                {
                    var sourceField = validatedFields.get_Field(f) as IFieldEdit;

                    if (sourceField.Domain != null && sourceTargetDomainPairs.ContainsKey(sourceField.Domain.Name))
                    {
                        var targetDomainName = sourceTargetDomainPairs[sourceField.Domain.Name];

                        var domain = domainManager.GetDomain(targetDomainName);

                        sourceField.Domain = domain;
                    }
                }

                // Create Feature Class
                var newFeatureClass = _lrs.FeatureWorkspace.CreateFeatureClass(_lrs.UserSchemaPrefix + _eventTable.FeatureClassName,
                                                                validatedFields,
                                                                objectClassDescription.InstanceCLSID,
                                                                null,
                                                                esriFeatureType.esriFTSimple,
                                                                shapeFieldName,
                                                                strConfigKeyword);

                // Subtypes can only be set on the created feature class, so they are copied here.
                // CopySubtypes logs and ignores its own failures and returns at once when the base
                // table is null or has no subtypes.
                CopySubtypes(baseEventTable, newFeatureClass, sourceTargetDomainPairs);

                // Set fields names dependent on baseTable
                for (int i = 0; i < newFeatureClass.Fields.FieldCount; i++)
                {
                    // Validation may have renamed fields, so every configured name on the event
                    // table is replaced with the real name of the field matching it by name or by
                    // alias, ignoring case. The else-if chain updates at most one setting per
                    // field; for example, a setting that matches only an alias takes that field's
                    // real name.
                    var field = newFeatureClass.Fields.get_Field(i);

                    if (field.Name.Equals(_eventTable.FromDateFieldName, StringComparison.OrdinalIgnoreCase) || field.AliasName.Equals(_eventTable.FromDateFieldName, StringComparison.OrdinalIgnoreCase))
                    {
                        _eventTable.FromDateFieldName = field.Name;
                    }
                    else if (field.Name.Equals(_eventTable.ToDateFieldName, StringComparison.OrdinalIgnoreCase) || field.AliasName.Equals(_eventTable.ToDateFieldName, StringComparison.OrdinalIgnoreCase))
                    {
                        _eventTable.ToDateFieldName = field.Name;
                    }
                    else if (field.Name.Equals(_eventTable.EventIdFieldName, StringComparison.OrdinalIgnoreCase) || field.AliasName.Equals(_eventTable.EventIdFieldName, StringComparison.OrdinalIgnoreCase))
                    {
                        _eventTable.EventIdFieldName = field.Name;
                    }
                    else if (field.Name.Equals(_eventTable.RouteIdFieldName, StringComparison.OrdinalIgnoreCase) || field.AliasName.Equals(_eventTable.RouteIdFieldName, StringComparison.OrdinalIgnoreCase))
                    {
                        _eventTable.RouteIdFieldName = field.Name;
                    }
                    else if (field.Name.Equals(_eventTable.FromMeasureFieldName, StringComparison.OrdinalIgnoreCase) || field.AliasName.Equals(_eventTable.FromMeasureFieldName, StringComparison.OrdinalIgnoreCase))
                    {
                        _eventTable.FromMeasureFieldName = field.Name;
                    }
                    else if (field.Name.Equals(_eventTable.ToRouteIdFieldName, StringComparison.OrdinalIgnoreCase) || field.AliasName.Equals(_eventTable.ToRouteIdFieldName, StringComparison.OrdinalIgnoreCase))
                    {
                        _eventTable.ToRouteIdFieldName = field.Name;
                    }
                    else if (field.Name.Equals(_eventTable.ToMeasureFieldName, StringComparison.OrdinalIgnoreCase) || field.AliasName.Equals(_eventTable.ToMeasureFieldName, StringComparison.OrdinalIgnoreCase))
                    {
                        _eventTable.ToMeasureFieldName = field.Name;
                    }
                    else if (field.Name.Equals(_eventTable.LocErrorFieldName, StringComparison.OrdinalIgnoreCase) || field.AliasName.Equals(_eventTable.LocErrorFieldName, StringComparison.OrdinalIgnoreCase))
                    {
                        _eventTable.LocErrorFieldName = field.Name;
                    }
                    else if (field.Name.Equals(_eventTable.DerivedRouteIdFieldName, StringComparison.OrdinalIgnoreCase) || field.AliasName.Equals(_eventTable.DerivedRouteIdFieldName, StringComparison.OrdinalIgnoreCase))
                    {
                        _eventTable.DerivedRouteIdFieldName = field.Name;
                    }
                    else if (field.Name.Equals(_eventTable.DerivedRouteNameFieldName, StringComparison.OrdinalIgnoreCase) || field.AliasName.Equals(_eventTable.DerivedRouteNameFieldName, StringComparison.OrdinalIgnoreCase))
                    {
                        _eventTable.DerivedRouteNameFieldName = field.Name;
                    }
                    else if (field.Name.Equals(_eventTable.DerivedFromMeasureFieldName, StringComparison.OrdinalIgnoreCase) || field.AliasName.Equals(_eventTable.DerivedFromMeasureFieldName, StringComparison.OrdinalIgnoreCase))
                    {
                        _eventTable.DerivedFromMeasureFieldName = field.Name;
                    }
                    else if (field.Name.Equals(_eventTable.DerivedToMeasureFieldName, StringComparison.OrdinalIgnoreCase) || field.AliasName.Equals(_eventTable.DerivedToMeasureFieldName, StringComparison.OrdinalIgnoreCase))
                    {
                        _eventTable.DerivedToMeasureFieldName = field.Name;
                    }
                    else if (field.Name.Equals(_eventTable.AheadStationField, StringComparison.OrdinalIgnoreCase) || field.AliasName.Equals(_eventTable.AheadStationField, StringComparison.OrdinalIgnoreCase))
                    {
                        _eventTable.AheadStationField = field.Name;
                    }
                    else if (field.Name.Equals(_eventTable.BackStationField, StringComparison.OrdinalIgnoreCase) || field.AliasName.Equals(_eventTable.BackStationField, StringComparison.OrdinalIgnoreCase))
                    {
                        _eventTable.BackStationField = field.Name;
                    }
                    else if (field.Name.Equals(_eventTable.StationMeasureIncreaseField, StringComparison.OrdinalIgnoreCase) || field.AliasName.Equals(_eventTable.StationMeasureIncreaseField, StringComparison.OrdinalIgnoreCase))
                    {
                        _eventTable.StationMeasureIncreaseField = field.Name;
                    }
                    else if (field.Name.Equals(_eventTable.FromReferentMethodFieldName, StringComparison.OrdinalIgnoreCase) || field.AliasName.Equals(_eventTable.FromReferentMethodFieldName, StringComparison.OrdinalIgnoreCase))
                    {
                        _eventTable.FromReferentMethodFieldName = field.Name;
                    }
                    else if (field.Name.Equals(_eventTable.FromReferentLocationFieldName, StringComparison.OrdinalIgnoreCase) || field.AliasName.Equals(_eventTable.FromReferentLocationFieldName, StringComparison.OrdinalIgnoreCase))
                    {
                        _eventTable.FromReferentLocationFieldName = field.Name;
                    }
                    else if (field.Name.Equals(_eventTable.FromReferentOffsetFieldName, StringComparison.OrdinalIgnoreCase) || field.AliasName.Equals(_eventTable.FromReferentOffsetFieldName, StringComparison.OrdinalIgnoreCase))
                    {
                        _eventTable.FromReferentOffsetFieldName = field.Name;
                    }
                    else if (field.Name.Equals(_eventTable.ToReferentMethodFieldName, StringComparison.OrdinalIgnoreCase) || field.AliasName.Equals(_eventTable.ToReferentMethodFieldName, StringComparison.OrdinalIgnoreCase))
                    {
                        _eventTable.ToReferentMethodFieldName = field.Name;
                    }
                    else if (field.Name.Equals(_eventTable.ToReferentLocationFieldName, StringComparison.OrdinalIgnoreCase) || field.AliasName.Equals(_eventTable.ToReferentLocationFieldName, StringComparison.OrdinalIgnoreCase))
                    {
                        _eventTable.ToReferentLocationFieldName = field.Name;
                    }
                    else if (field.Name.Equals(_eventTable.ToReferentOffsetFieldName, StringComparison.OrdinalIgnoreCase) || field.AliasName.Equals(_eventTable.ToReferentOffsetFieldName, StringComparison.OrdinalIgnoreCase))
                    {
                        _eventTable.ToReferentOffsetFieldName = field.Name;
                    }
                }

                return newFeatureClass;
            }
            catch (System.Exception ex)
            {
                // Every failure, including the already-exists case, is rethrown wrapped in the
                // creation error message with the original exception kept as the inner one.
                throw new System.Exception(Properties.Resources.CreateEventFeatureClassError, ex);
            }
        }

        private IFieldsEdit createEventFields()
        {
            IObjectClassDescription objectClassDescription = new FeatureClassDescriptionClass();
            IFieldsEdit fieldsEdit = (IFieldsEdit)objectClassDescription.RequiredFields;

            // The date columns are added first, then a non-null text event id of length 38. The
            // remaining columns follow in a fixed order, ending with the location error column and
            // the helper-added columns.
            fieldsEdit.AddField(GenericUtils.CreateField(_eventTable.FromDateFieldName, esriFieldType.esriFieldTypeDate));
            fieldsEdit.AddField(GenericUtils.CreateField(_eventTable.ToDateFieldName, esriFieldType.esriFieldTypeDate));
            fieldsEdit.AddField(GenericUtils.CreateField(_eventTable.EventIdFieldName, esriFieldType.esriFieldTypeString, 38, bNullable: false));

            // Route id columns copy their length from the network's persisted route id field, so
            // any id stored on a route fits the event column.
            IField routeIdField = NetworkFeatureClass.Fields.GetField(_network.PersistedFeatureClassRouteIdFieldName);
            fieldsEdit.AddField(GenericUtils.CreateField(_eventTable.RouteIdFieldName, esriFieldType.esriFieldTypeString, routeIdField.Length, bNullable: false));

            // The network route name field is read even when no route name column is configured.
            // Its length sizes both the route name and the to-route name columns.
            IField routeNameField = NetworkFeatureClass.Fields.GetField(_network.RouteNameFieldName);
            if (!string.IsNullOrEmpty(_eventTable.RouteNameFieldName))
            {
                fieldsEdit.AddField(GenericUtils.CreateField(_eventTable.RouteNameFieldName, esriFieldType.esriFieldTypeString, routeNameField.Length, bNullable: false));
            }

            fieldsEdit.AddField(GenericUtils.CreateField(_eventTable.FromMeasureFieldName, esriFieldType.esriFieldTypeDouble, bNullable: false));

            // To-route id and to-route name columns exist only for line events, and only when a
            // name is configured for them. Point events have a single measure and no to columns.
            if (!_eventTable.IsPointEvent)
            {
                if (!string.IsNullOrEmpty(_eventTable.ToRouteIdFieldName))
                {
                    fieldsEdit.AddField(GenericUtils.CreateField(_eventTable.ToRouteIdFieldName, esriFieldType.esriFieldTypeString, routeIdField.Length, bNullable: false));
                }

                if (!string.IsNullOrEmpty(_eventTable.ToRouteNameFieldName))
                {
                    fieldsEdit.AddField(GenericUtils.CreateField(_eventTable.ToRouteNameFieldName, esriFieldType.esriFieldTypeString, routeNameField.Length, bNullable: false));
                }
            }

            if (!_eventTable.IsPointEvent)
            {
                fieldsEdit.AddField(GenericUtils.CreateField(_eventTable.ToMeasureFieldName, esriFieldType.esriFieldTypeDouble, bNullable: false));
            }

            fieldsEdit.AddField(GenericUtils.CreateField(_eventTable.LocErrorFieldName, esriFieldType.esriFieldTypeString, 100));

            CreateFieldsFromDerivedNetwork(_eventTable, fieldsEdit);
            CreateStationingFields(_eventTable, fieldsEdit);
            CreateReferentOffsetFields(_eventTable, fieldsEdit);

            return fieldsEdit;
        }

        public void CreateFieldsFromDerivedNetwork(EventTable eventTable, IFieldsEdit fieldsEdit)
        {
            // if this is a derived event tables, add fields specific to Derived Network
            if (eventTable.StoreFieldsFromDerivedNetworkWithEventRecords)
            {
                // add derived route id field
                if (fieldsEdit.FieldIndex(eventTable.DerivedRouteIdFieldName) < 0)
                {
                    // The column's type and length follow the derived network's persisted route id
                    // field. Opening that field goes through DerivedNetworkFeatureClass, which
                    // throws after a failed retry.
                    IField derivedRouteIdField = DerivedNetworkFeatureClass.Fields.GetField(DerivedNetwork.PersistedFeatureClassRouteIdFieldName);
                    fieldsEdit.AddField(GenericUtils.CreateField(eventTable.DerivedRouteIdFieldName, derivedRouteIdField.Type, derivedRouteIdField.Length));
                }

                // add derived route name field, if route name is supported
                if (DerivedNetwork.SupportsRouteName && fieldsEdit.FieldIndex(eventTable.DerivedRouteNameFieldName) < 0)
                {
                    IField derivedRouteNameField = DerivedNetworkFeatureClass.Fields.GetField(DerivedNetwork.RouteNameFieldName);
                    fieldsEdit.AddField(GenericUtils.CreateField(eventTable.DerivedRouteNameFieldName, derivedRouteNameField.Type, derivedRouteNameField.Length));
                }

                // add derived event from measure field
                if (fieldsEdit.FieldIndex(eventTable.DerivedFromMeasureFieldName) < 0)
                {
                    // Derived measures are stored as doubles. The to-measure column is added only
                    // for line events, mirroring the event table's own from and to measures.
                    fieldsEdit.AddField(GenericUtils.CreateField(eventTable.DerivedFromMeasureFieldName, esriFieldType.esriFieldTypeDouble));
                }

                // add derived event to measure field
                if (!_eventTable.IsPointEvent && fieldsEdit.FieldIndex(eventTable.DerivedToMeasureFieldName) < 0)
                {
                    fieldsEdit.AddField(GenericUtils.CreateField(eventTable.DerivedToMeasureFieldName, esriFieldType.esriFieldTypeDouble));
                }
            }
        }

        public static void CreateReferentOffsetFields(EventTable eventTable, IFieldsEdit fieldsEdit)
        {
            // if Event was creating with Let LRS engine determine method then include
            // needed fields for referent method
            // the method selected for referent methods, the actual location, and the offsets applied
            if (eventTable.StoreReferentLocationWithEventRecords)
            {
                // from referent method
                if (fieldsEdit.FieldIndex(eventTable.FromReferentMethodFieldName) < 0)
                {
                    // A missing from-referent method column is created as a small integer with a
                    // default value of 5. An existing one has its domain cleared here, and
                    // CreatePersistedEventFeatureClass later assigns dReferentMethod to it.
                    fieldsEdit.AddField(GenericUtils.CreateField(eventTable.FromReferentMethodFieldName, esriFieldType.esriFieldTypeSmallInteger,
                        0, vDefaultValue: 5));
                }
                else
                {
                    ((fieldsEdit.Field[fieldsEdit.FieldIndex(eventTable.FromReferentMethodFieldName)]) as IFieldEdit).Domain = null;
                }

                // from referent location
                if (fieldsEdit.FieldIndex(eventTable.FromReferentLocationFieldName) < 0)
                {
                    // Referent location and referent offset are kept as text of up to 100
                    // characters, so the values are stored as strings rather than as numbers.
                    fieldsEdit.AddField(GenericUtils.CreateField(eventTable.FromReferentLocationFieldName, esriFieldType.esriFieldTypeString, 100));
                }

                // from referent offset
                if (fieldsEdit.FieldIndex(eventTable.FromReferentOffsetFieldName) < 0)
                {
                    fieldsEdit.AddField(GenericUtils.CreateField(eventTable.FromReferentOffsetFieldName, esriFieldType.esriFieldTypeString, 100));
                }

                // The to-referent method, location and offset columns are added only for line
                // events, following the same rules as the from-referent columns.
                if (!eventTable.IsPointEvent)
                {
                    // to referent method
                    if (fieldsEdit.FieldIndex(eventTable.ToReferentMethodFieldName) < 0)
                    {
                        fieldsEdit.AddField(GenericUtils.CreateField(eventTable.ToReferentMethodFieldName, esriFieldType.esriFieldTypeSmallInteger,
                            0, vDefaultValue: 5));
                    }
                    else
                    {
                        ((fieldsEdit.Field[fieldsEdit.FieldIndex(eventTable.ToReferentMethodFieldName)]) as IFieldEdit).Domain = null;
                    }

                    // to referent location
                    if (fieldsEdit.FieldIndex(eventTable.ToReferentLocationFieldName) < 0)
                    {
                        fieldsEdit.AddField(GenericUtils.CreateField(eventTable.ToReferentLocationFieldName, esriFieldType.esriFieldTypeString, 100));
                    }

                    // to referent offset
                    if (fieldsEdit.FieldIndex(eventTable.ToReferentOffsetFieldName) < 0)
                    {
                        fieldsEdit.AddField(GenericUtils.CreateField(eventTable.ToReferentOffsetFieldName, esriFieldType.esriFieldTypeString, 100));
                    }
                }
            }
        }

        public static void CreateStationingFields(EventTable eventTable, IFieldsEdit fieldsEdit)
        {
            // special fields for stationing
            if (eventTable.ReferenceOffsetType == EventReferenceOffsetType.Station)
            {
                // Only station-based events get these columns, each text of length 100. The ahead
                // station column is non-nullable with a default value of 0, so inserts that leave
                // it unset still succeed.
                if (fieldsEdit.FieldIndex(eventTable.BackStationField) < 0)
                {
                    fieldsEdit.AddField(GenericUtils.CreateField(eventTable.BackStationField, esriFieldType.esriFieldTypeString, 100));
                }
                if (fieldsEdit.FieldIndex(eventTable.AheadStationField) < 0)
                {
                    fieldsEdit.AddField(GenericUtils.CreateField(eventTable.AheadStationField, esriFieldType.esriFieldTypeString, 100, bNullable: false, vDefaultValue: 0));
                }
                if (fieldsEdit.FieldIndex(eventTable.StationMeasureIncreaseField) < 0)
                {
                    fieldsEdit.AddField(GenericUtils.CreateField(eventTable.StationMeasureIncreaseField, esriFieldType.esriFieldTypeString, 100));
                }
            }
        }

        private Dictionary<string, string> CopyDomains(ITable baseEventTable)
        {
            // Maps each source domain name to the name it was copied under in the LRS workspace.
            // An empty result means no field domain needs to be changed.
            var sourceTargetDomainPairs = new Dictionary<string, string>();

            // if there is no source table with attributes to use to populate event featureclass, we don't need to copy any domains
            if (baseEventTable == null)
            {
                return sourceTargetDomainPairs;
            }

            // No copies are made when the base table already sits in the LRS workspace, because
            // its fields then already refer to domains of that workspace.
            try
            {
                // if they are in the same geodatabase don't need to copy domains
                if (baseEventTable.GetFeatureWorkspace() == _lrs.FeatureWorkspace)
                {
                    return sourceTargetDomainPairs;
                }

                // gather up all the domains associated with basetable
                var domainNames = GdbUtil.GetDomainNamesAssociatedWithTable(baseEventTable);
                // Domains that are equal in both workspaces are left out of the map, so fields
                // using them keep their existing domain and nothing is copied for them.
                foreach (var domainName in domainNames)
                {
                    // check to see if a domain of the same name exists in target table and is the same.
                    if (GdbUtil.DomainsEqual(baseEventTable.GetWorkspace(), (IWorkspace)_lrs.FeatureWorkspace, domainName))
                    {
                        // don't need to do anything with that one
                        continue;
                    }

                    // except the LRS referent method domain
                    if (domainName.Equals("dReferentMethod", StringComparison.OrdinalIgnoreCase))
                    {
                        // dReferentMethod is never copied or mapped. The referent method fields
                        // get it from the LRS workspace inside CreatePersistedEventFeatureClass
                        // instead.
                        continue;
                    }

                    // We don't want to copy the domain as the same name, in case it already exists with different rules.
                    // Lets get a safe name and use that for our target domain name
                    string targetDomainName = GdbUtil.ValidateDomainName((IWorkspace)_lrs.FeatureWorkspace, domainName);

                    // keep track of the source domainname - target domain name pairs
                    sourceTargetDomainPairs.Add(domainName, targetDomainName);
                }

                // All mapped domains are copied in a single call, and only when there is at least
                // one. A failure at any point is logged at info level, and the map built so far is
                // still returned.
                if (sourceTargetDomainPairs.Count > 0)
                {
                    // copy the domains
                    GdbUtil.CopyDomains(baseEventTable.GetWorkspace(), (IWorkspace)_lrs.FeatureWorkspace, sourceTargetDomainPairs);
                }
            }
            catch (System.Exception ex)
            {
                Logger.InfoException("CopyDomains() failed: " + ex.Message, ex);
            }

            return sourceTargetDomainPairs;
        }

        /// <summary>
        /// Copies the subtypes from the base table to the event feature class being created
        /// </summary>
        /// <param name="baseEventTable">The base event data / attribute table</param>
        /// <param name="eventFeatureClass">New event feature class being created.</param>
        /// <param name="domainNamesMap">domains that were copied</param>
        protected void CopySubtypes(ITable baseEventTable, IFeatureClass eventFeatureClass, Dictionary<string, string> domainNamesMap)
        {
            try
            {
                var baseTableSubTypes = baseEventTable as ISubtypes;
                var targetEventFeatureClassSubtypes = eventFeatureClass as ISubtypes;
                // Nothing is copied when the base table is null, does not support subtypes, or has
                // no subtypes defined.
                if (baseTableSubTypes == null || !baseTableSubTypes.HasSubtype)
                {
                    return;
                }

                var domainManager = new DomainManager(eventFeatureClass.GetFeatureWorkspace());
                // The subtype field name is copied verbatim, so the new feature class needs a
                // field with exactly that name. If this assignment fails, the whole copy ends and
                // the error is only logged.
                targetEventFeatureClassSubtypes.SubtypeFieldName = baseTableSubTypes.SubtypeFieldName;
                var subtypesEnumerator = baseTableSubTypes.Subtypes;
                subtypesEnumerator.Reset();
                string subtypeName;
                int subtypeCode;
                // Next returns null after the last subtype, which ends the loop. Each code is
                // added together with its name before any of its per-field defaults and domains
                // are set.
                while ((subtypeName = subtypesEnumerator.Next(out subtypeCode)) != null)
                {
                    targetEventFeatureClassSubtypes.AddSubtype(subtypeCode, subtypeName);

                    for (int fieldIndex = 0; fieldIndex < baseEventTable.Fields.FieldCount; fieldIndex++)
                    {
                        string fieldName = baseEventTable.Fields.get_Field(fieldIndex).Name;

                        // there won't be any OID or GEOMETRY fields in a route attribute table
                        // but we still need to make sure that the fields we put defaults on actually exist
                        // in the featureclass we created
                        string eventFeatureClassFieldName = fieldName;
                        // Fields that are missing from the new feature class or not editable there
                        // are skipped, so defaults and domains are only set on columns that can
                        // hold them.
                        if (eventFeatureClass.FindField(eventFeatureClassFieldName) < 0 ||
                            !eventFeatureClass.Fields.get_Field(eventFeatureClass.FindField(eventFeatureClassFieldName)).Editable)
                        {
                            continue;
                        }

                        var defaultValue = baseTableSubTypes.get_DefaultValue(subtypeCode, fieldName);
                        var domain = baseTableSubTypes.get_Domain(subtypeCode, fieldName);

                        targetEventFeatureClassSubtypes.set_DefaultValue(subtypeCode, eventFeatureClassFieldName, defaultValue);

                        if (domain != null)
                        {
                            // A domain copied under a different name is swapped for its copy in
                            // the target workspace. Otherwise the source domain object is assigned
                            // as it is.
                            if (domainNamesMap.ContainsKey(domain.Name) && domainNamesMap[domain.Name] != domain.Name)
                            {
                                domain = domainManager.GetDomain(domainNamesMap[domain.Name]);
                            }

                            targetEventFeatureClassSubtypes.set_Domain(subtypeCode, eventFeatureClassFieldName, domain);
                        }
                    }
                }

                // The default subtype code is set last, after every subtype it could refer to has
                // been added.
                targetEventFeatureClassSubtypes.DefaultSubtypeCode = baseTableSubTypes.DefaultSubtypeCode;
            }

            catch (System.Exception ex)
            {
                // failure to copy domain shouldn't stop the creation of featureclass. just log and keep moving forward
                Logger.InfoException("CopySubtypes() failed: " + ex.Message, ex);
            }
        }

        public void PopulatePersistedEventFeaturClass(ITable baseEventTable, IProgressDialogObjects progressDialogObjects)
        {
            // Tries to open the event feature class again if it is still unset.
            // CreatePersistedEventFeatureClass does not set EventFeatureClass, so a manager built
            // before the feature class existed relies on this call.
            if (EventFeatureClass == null)
            {
                initialize();
            }

            HashSet<string> distinctRouteIds = null;
            var featureClassLoad = EventFeatureClass as IFeatureClassLoad;

            try
            {
                // A cancel request before any work throws OperationCanceledException. The catch
                // below switches load-only mode off and rethrows it.
                if (progressDialogObjects != null && progressDialogObjects.TrackCancel != null && !progressDialogObjects.TrackCancel.Continue())
                {
                    throw new OperationCanceledException();
                }

                int totalItemsToLoad = baseEventTable.RowCount(null);

                if (progressDialogObjects != null)
                {
                    progressDialogObjects.StepProgressor.Position = 0;
                    progressDialogObjects.StepProgressor.MinRange = 0;
                    // The range is the row count plus 5, and the message shows the count without
                    // that padding. Names longer than 15 characters are cut to 12 characters plus
                    // an ellipsis; for example, a 20-character name shows as its first 12
                    // characters followed by three dots.
                    progressDialogObjects.StepProgressor.MaxRange = totalItemsToLoad + 5;

                    var name = (_eventTable.Name.Length > 15) ? _eventTable.Name.Substring(0, 12) + "..." : _eventTable.Name;
                    var message = string.Format(Properties.Resources.ProcessingRecords, name, progressDialogObjects.StepProgressor.MaxRange - 5);
                    progressDialogObjects.StepProgressor.Message = message;
                }

                // Route ids come from the whole base table, and null or empty ids are left out.
                // Rows carrying such ids never fall into any chunk's IN filter and are therefore
                // not loaded.
                distinctRouteIds = getDistinctRouteIdsByQueryFilter(null, (ITable)baseEventTable);
                // For example, 1,901 ids give Math.Ceiling(1901 / 950.0) = 3 loops. An empty set
                // gives 0 loops, and nothing is inserted.
                var numberOfCacheLoops = (int)Math.Ceiling(distinctRouteIds.Count / (double)NumberOfRoutesToCacheInOneLoop);

                #region "update featureclass load settings"

                if (featureClassLoad != null)
                {
                    // Load-only mode stays on for the bulk inserts and is switched off both on
                    // success and in the catch, so an exception does not leave the feature class
                    // in that mode.
                    featureClassLoad.LoadOnlyMode = true;
                }

                #endregion

                int numberOfItemsProcessed = 0;
                var routeManager = new RouteManager(_lrs, _network, null);

                // loop through
                for (int i = 0; i < numberOfCacheLoops; i++)
                {
                    // Skip and Take walk the set's enumeration order in consecutive slices. The
                    // set is not changed during the loop, so each route id falls into exactly one
                    // chunk.
                    var routeIdChunk = distinctRouteIds.Skip(i * NumberOfRoutesToCacheInOneLoop).Take(NumberOfRoutesToCacheInOneLoop).ToList();

                    // make sure temporal ranges for routes are loaded into cache
                    var temporalRangesInFeatureClass = routeManager.GetTemporalRanges(NetworkFeatureClass, routeIdChunk);

                    // The processed count is passed by reference so it keeps growing across chunks
                    // and can drive the progressor position against the total row count.
                    featurizeEventTable((ITable)baseEventTable, temporalRangesInFeatureClass, routeIdChunk,
                        progressDialogObjects, ref numberOfItemsProcessed);

                    // The per-chunk temporal ranges and id list are cleared before the next slice
                    // is loaded.
                    temporalRangesInFeatureClass.Clear();
                    routeIdChunk.Clear();
                }

                if (featureClassLoad != null)
                {
                    featureClassLoad.LoadOnlyMode = false;
                }
            }
            catch (System.Exception ex)
            {
                // must ensure to unlock features even if there is an exception
                if (featureClassLoad != null)
                {
                    featureClassLoad.LoadOnlyMode = false;
                }

                Logger.ErrorException("Error populating event featureclass", ex);
                // A bare rethrow keeps the original stack trace. The finally block still clears
                // the route id set on both success and failure.
                throw;
            }
            finally
            {
                if (distinctRouteIds != null)
                {
                    distinctRouteIds.Clear();
                }
            }
        }

        public void RegenerateEventShapes(IQueryFilter recordsToUpdateFilter, IProgressDialogObjects progressDialogObjects,
            ISelectionSet2 eventSelectionSet = null, IGPMessages gpMessages = null)
        {
            // event featureclasses change, so make sure we have not cached schema information that is no longer valid.
            if (EventFeatureClass == null)
            {
                initialize();
            }

            // All updates run in one edit session and one edit operation. Success stops editing
            // and saves the edits, while any exception, including cancellation, stops the
            // operation and discards the edits.
            var workspaceEditing = new WorkspaceEditing(_lrs.FeatureWorkspace as IWorkspaceEdit2);

            workspaceEditing.StartEditing(false);
            workspaceEditing.StartEditOperation();

            HashSet<string> distinctRouteIds = null;

            try
            {
                // A non-empty selection set takes priority over the query filter for counting,
                // route id discovery and the update cursor. A null or empty selection falls back
                // to the filter.
                bool useOnlySelectionSet = eventSelectionSet != null && eventSelectionSet.Count > 0;

                int totalNumberOfFeaturesToUpdate = useOnlySelectionSet ? eventSelectionSet.Count : EventFeatureClass.FeatureCount(recordsToUpdateFilter);
                // progress bar
                if (progressDialogObjects != null && progressDialogObjects.StepProgressor != null)
                {
                    //progressor
                    progressDialogObjects.StepProgressor.MinRange = 0;
                    // This message is overwritten a few statements later. The total set here also
                    // serves as the progressor's maximum.
                    progressDialogObjects.StepProgressor.Message = Properties.Resources.CalculatingNumberOfFeatures; //calculating number of rows
                    progressDialogObjects.StepProgressor.MaxRange = totalNumberOfFeaturesToUpdate;

                    var name = (_eventTable.Name.Length > 15) ? _eventTable.Name.Substring(0, 12) + "..." : _eventTable.Name;
                    var message = string.Format(Properties.Resources.RegeneratingEventShapes, name, progressDialogObjects.StepProgressor.MaxRange);
                    progressDialogObjects.StepProgressor.Message = message;
                }

                if (gpMessages != null)
                {
                    gpMessages.LogGPMessage(string.Format(Properties.Resources.RegeneratingEventShapesTableName, _eventTable.Name), MessageType.Info);
                    gpMessages.LogGPMessage(string.Format(Properties.Resources.TotalFeaturesToUpdate, totalNumberOfFeaturesToUpdate), MessageType.Info);
                }

                // get distinct routeIds in event featureclass (limited by selectionSet, if provided)
                if (useOnlySelectionSet)
                {
                    distinctRouteIds = getDistinctRouteIdsBySelectionSet(eventSelectionSet, (ITable)EventFeatureClass);
                }
                else
                {
                    distinctRouteIds = getDistinctRouteIdsByQueryFilter(recordsToUpdateFilter, (ITable)EventFeatureClass);
                }

                // The chunking is the same as in PopulatePersistedEventFeaturClass. With no
                // matching route ids the loop never runs, but the edit session is still stopped
                // and saved.
                int numberOfCacheLoops = (int)Math.Ceiling(distinctRouteIds.Count / (double)NumberOfRoutesToCacheInOneLoop);
                int numberOfFeaturesUpdated = 0;

                var routeManager = new RouteManager(_lrs, _network, null);

                for (int i = 0; i < numberOfCacheLoops; i++)
                {
                    var routeIdChunk = distinctRouteIds.Skip(i * NumberOfRoutesToCacheInOneLoop).Take(NumberOfRoutesToCacheInOneLoop).ToList();

                    // make sure temporal ranges for routes are loaded into cache
                    var temporalRangesInFeatureClass = routeManager.GetTemporalRanges(NetworkFeatureClass, routeIdChunk);

                    // The updated-feature counter is passed by reference across chunks, so
                    // progress messages read as a running position against the overall total.
                    regenerateEventShapesForInputRoutes(recordsToUpdateFilter, routeIdChunk, eventSelectionSet,
                        temporalRangesInFeatureClass, totalNumberOfFeaturesToUpdate, ref numberOfFeaturesUpdated,
                        progressDialogObjects, gpMessages);

                    temporalRangesInFeatureClass.Clear();
                    routeIdChunk.Clear();
                }

                if (gpMessages != null)
                {
                    gpMessages.LogGPMessage(Properties.Resources.SavingEdits, MessageType.Info);
                }

                workspaceEditing.StopEditOperation();
                workspaceEditing.StopEditing(true);
            }
            catch (System.Exception ex)
            {
                // Cancellation is not logged as an error. Like any other exception, though, it
                // discards the edits before being rethrown to the caller.
                if (!(ex is OperationCanceledException))
                {
                    var message = Properties.Resources.PopulateEventError;
                    Logger.ErrorException(message, ex);
                    if (gpMessages != null)
                    {
                        gpMessages.LogGPMessage(message, MessageType.Error);
                    }
                }

                workspaceEditing.StopEditOperation();
                workspaceEditing.StopEditing(false);

                // The progressor shows the canceled message only when the exception was a
                // cancellation and a step progressor exists.
                if (ex is OperationCanceledException && progressDialogObjects != null && progressDialogObjects.StepProgressor != null)
                {
                    progressDialogObjects.StepProgressor.Message = Properties.Resources.Canceled;
                }

                throw;
            }
            finally
            {
                if (distinctRouteIds != null)
                {
                    distinctRouteIds.Clear();
                }
            }
        }

        private void regenerateEventShapesForInputRoutes(IQueryFilter recordsToUpdateFilter, List<string> routeIds, ISelectionSet2 eventSelectionSet,
            Dictionary<string, List<TemporalRange>> temporalRangesForRoutes, int numberOfFeaturesToUpdate, ref int numberOfFeaturesUpdated,
            IProgressDialogObjects progressDialogObjects, IGPMessages gpMessages)
        {
            // The releaser frees every registered filter, cursor and feature when the using block
            // ends, including each event feature fetched in the loop.
            using (var comReleaser = new ComReleaser())
            {
                // get all routes that need to be updated from RouteManagerCache. Specify IN routeId where clause in query
                IQueryFilter networkQueryFilter = new QueryFilterClass();
                comReleaser.ManageLifetime(networkQueryFilter);
                // All versions of the chunk's routes are fetched with one query and filtered in
                // memory per event. The network list always passes true as the third argument,
                // while the event filters below pass the event route id field's string-type flag.
                networkQueryFilter.WhereClause = _network.PersistedFeatureClassRouteIdFieldName + " in (" +
                    routeIds.AsCommaSeparatedString(0, routeIds.Count, true, true) + ")";

                var networkRouteRepository = new NetworkRouteRepository(_lrs, _network.NetworkId);
                var networkRoutes = networkRouteRepository.GetMultipleAsList(networkQueryFilter);

                #region "update rows in event featureclass"

                IFeatureCursor eventFeaturesCursor = null;
                ICursor eventCursor = null;

                // to figure out whether this route geometry is different from previous, order the route rows by fromDate ASC toDate DESC
                string featureClassRows = _eventTable.RouteIdFieldName;
                // Rows are ordered by route id and then by the date columns present on the feature
                // class, so rows of the same route and dates come one after another and can reuse
                // the cached polylines.
                if (!string.IsNullOrEmpty(_eventTable.FromDateFieldName) && _eventGeometry.EventFieldIndices.FromDateFieldIndex >= 0)
                {
                    featureClassRows += ", " + _eventTable.FromDateFieldName;
                }

                if (!string.IsNullOrEmpty(_eventTable.ToDateFieldName) && _eventGeometry.EventFieldIndices.ToDateFieldIndex >= 0)
                {
                    featureClassRows += ", " + _eventTable.ToDateFieldName;
                }

                // Offset parents for this chunk must be cached before any row is located, because
                // queryEventShape reads those caches.
                initializeOffsetData(routeIds, progressDialogObjects);

                // Nullability decides what an event that cannot be located receives as its shape:
                // null, or the empty geometry.
                bool isShapeFieldNullable = EventFeatureClass.Fields.GetField(EventFeatureClass.ShapeFieldName).IsNullable;
                bool useOnlySelectionSet = eventSelectionSet != null && eventSelectionSet.Count > 0;

                if (useOnlySelectionSet)
                {
                    IQueryFilter selectedFeaturesQueryFilter = new QueryFilterClass();

                    // The selected rows are narrowed to this chunk's route ids and sorted. Update
                    // then returns an updatable cursor over the selected rows that match the
                    // filter.
                    selectedFeaturesQueryFilter.WhereClause = _eventTable.RouteIdFieldName + " in (" +
                        routeIds.AsCommaSeparatedString(0, routeIds.Count, _eventGeometry.EventFieldIndices.IsRouteIdStringFieldType, true) + ")";

                    comReleaser.ManageLifetime(selectedFeaturesQueryFilter);

                    selectedFeaturesQueryFilter.AddOrderByClause(EventFeatureClass, featureClassRows);

                    // get the rows
                    eventSelectionSet.Update(selectedFeaturesQueryFilter, true, out eventCursor);
                    comReleaser.ManageLifetime(eventCursor);
                }
                else
                {
                    // cursor to update event features
                    var featureClassQueryFilter = recordsToUpdateFilter.GetCloneOrDefault();
                    // The where clause is set to the chunk's route id list and the same ordering
                    // is added, so the filter path visits rows in the same grouping as the
                    // selection path.
                    featureClassQueryFilter.WhereClause = _eventTable.RouteIdFieldName + " in (" +
                        routeIds.AsCommaSeparatedString(0, routeIds.Count, _eventGeometry.EventFieldIndices.IsRouteIdStringFieldType, true) + ")";

                    comReleaser.ManageLifetime(featureClassQueryFilter);

                    featureClassQueryFilter.AddOrderByClause(EventFeatureClass, featureClassRows);

                    eventFeaturesCursor = EventFeatureClass.Update(featureClassQueryFilter, true);
                    comReleaser.ManageLifetime(eventFeaturesCursor);
                }

                // Together with the null polyline list, these starting values force a route lookup
                // for the first row of the chunk.
                string currentRouteId = null;
                DateTime? currentFromDate = DateTime.MinValue;
                DateTime? currentToDate = DateTime.MaxValue;
                
                IFeature eventFeature;
                List<IPolyline> currentRoutePolylines = null;
                
                // GetNextFeature reads from the row cursor in the selection path and from the
                // feature cursor otherwise. Exactly one of the two cursors is open.
                while ((eventFeature = GetNextFeature(useOnlySelectionSet, eventFeaturesCursor, eventCursor)) != null)
                {
                    comReleaser.ManageLifetime(eventFeature);

                    numberOfFeaturesUpdated++;

                    string message = string.Format(Properties.Resources.ProcessingOfRecords, numberOfFeaturesUpdated, numberOfFeaturesToUpdate);

                    if (gpMessages != null)
                    {
                        gpMessages.LogGPMessage(message, MessageType.Info);
                    }

                    // A geoprocessing message is logged for every feature, while the progressor
                    // message changes only on every 500th, for example at 500, 1000 and 1500.
                    if ((numberOfFeaturesUpdated % 500 == 0) && progressDialogObjects != null && progressDialogObjects.StepProgressor != null)
                    {
                        progressDialogObjects.StepProgressor.Message = message;
                    }

                    // The route id is read through the target feature class's field index, because
                    // these rows come from the event feature class itself.
                    string routeId = eventFeature.get_Value(_eventGeometry.EventFieldIndices.RouteIdFieldIndex).ToNullableString();

                    DateTime? fromDate = null;
                    DateTime? toDate = null;

                    if (_eventGeometry.EventFieldIndices.FromDateFieldIndex >= 0)
                    {
                        fromDate = eventFeature.get_Value(_eventGeometry.EventFieldIndices.FromDateFieldIndex).ToNullableDateTime();
                    }

                    if (_eventGeometry.EventFieldIndices.ToDateFieldIndex >= 0)
                    {
                        toDate = eventFeature.get_Value(_eventGeometry.EventFieldIndices.ToDateFieldIndex).ToNullableDateTime();
                    }

                    List<TemporalRange> eventTemporalRanges;

                    // Route ids without an entry in the temporal range map skip locating. The else
                    // branch gives those features a null or empty shape and a can't-find-route
                    // message.
                    if (temporalRangesForRoutes.TryGetValue(routeId, out eventTemporalRanges))
                    {
                        // The existing feature takes the first range of the sliced list. Any
                        // further ranges become new features further down.
                        TemporalRange eventSpecificTemporalRange = new TemporalRange(fromDate, toDate);
                        var timeSlicedEventTemporalRanges =
                            TimeSliceTemporalRangesWithRoute(eventTemporalRanges, eventSpecificTemporalRange);

                        if (timeSlicedEventTemporalRanges != null && timeSlicedEventTemporalRanges.Count > 0)
                        {
                            fromDate = timeSlicedEventTemporalRanges[0].FromDate;
                            toDate = timeSlicedEventTemporalRanges[0].ToDate;
                        }

                        // Convert min / max dates back to original nulls
                        if (fromDate == DateTime.MinValue) fromDate = null;
                        if (toDate == DateTime.MaxValue) toDate = null;

                        // if this is the same as last route getting processed (by fromDate or toDate), don't bother trying to determine
                        // which route geometry for calculating new event geom. we already know it.
                        if (routeId != currentRouteId || (fromDate != currentFromDate) || (toDate != currentToDate) || currentRoutePolylines == null)
                        {
                            currentRouteId = routeId;
                            currentFromDate = fromDate;
                            currentToDate = toDate;

                            var currentRouteToDate = currentToDate;
                            var currentRouteFromDate = currentFromDate;

                            // A route version qualifies when its from date is null or not after
                            // the event's from date, and its to date is null or not before the
                            // event's to date. With an event from date of null, only versions
                            // whose own from date is null qualify, because a lifted comparison
                            // with null is false.
                            var routes = networkRoutes.FindAll(r =>
                            {
                                if (r.RouteId == routeId)
                                {
                                    if (r.FromDate == null || r.FromDate <= currentRouteFromDate)
                                    {
                                        if (r.ToDate == null || r.ToDate >= currentRouteToDate)
                                        {
                                            return true;
                                        }
                                    }
                                }

                                return false;
                            });

                            // With no matching version the list stays null, and queryEventShape
                            // then reports can't-find-route for the feature.
                            if (routes == null || routes.Count == 0)
                                currentRoutePolylines = null;
                            else
                            {
                                currentRoutePolylines = new List<IPolyline>();

                                routes.ForEach(r =>
                                {
                                    currentRoutePolylines.Add(r.Shape as IPolyline);
                                });
                            }
                        }

                        // if unable to find corresponding route geometry for event, ignore it.
                        IPolyline routePolyline = currentRoutePolylines.IsEmpty() ? null : currentRoutePolylines[0];
                        // Only the first matching route version is used to locate the updated
                        // feature. Additional matches are handled as overlapping copies below.
                        updateCurrentFeature(eventFeature, routePolyline, fromDate, toDate, isShapeFieldNullable);

                        try
                        {
                            if (useOnlySelectionSet)
                            {
                                eventCursor.UpdateRow(eventFeature);
                            }
                            else
                            {
                                eventFeaturesCursor.UpdateFeature(eventFeature);
                            }
                        }
                        catch (System.Exception ex)
                        {
                            // When saving fails, the shape is cleared and the update tried once
                            // more. A second failure is only logged, so one bad row does not stop
                            // the run.
                            try
                            {
                                // try to save one more time
                                eventFeature.Shape = null;
                                Logger.ErrorException("Unable to save event. Try one more time", ex);

                                if (useOnlySelectionSet)
                                {
                                    eventCursor.UpdateRow(eventFeature);
                                }
                                else
                                {
                                    eventFeaturesCursor.UpdateFeature(eventFeature);
                                }
                            }
                            catch (System.Exception ex2)
                            {
                                Logger.ErrorException("Unable to save event second time. Ignoring it.", ex2);
                            }
                        }

                        // create features for temporal overlaps
                        if (!currentRoutePolylines.IsEmpty() && currentRoutePolylines.Count > 1)
                        {
                            // Each extra matching route version gets a new feature cloned from
                            // this one and located on that version's polyline.
                            List<IPolyline> routePolylinesForOverlap = currentRoutePolylines.Skip(1).ToList();
                            cloneExistingEventForOverlappingRouteRanges(eventFeature, routePolylinesForOverlap);
                        }

                        // create features for other versions
                        if (timeSlicedEventTemporalRanges.Count > 1)
                        {
                            // The first range was already applied to the updated feature, so it is
                            // removed before the rest become new features. The cached polylines
                            // are reset so the next row looks its route up again.
                            timeSlicedEventTemporalRanges.RemoveAt(0);
                            createEventFeaturesForOtherTemporalRanges(eventFeature, timeSlicedEventTemporalRanges, routeId, networkRoutes);
                            currentRoutePolylines = null;
                        }
                    }
                    else
                    {
                        // if route id didn't match any in route featureclass, set shape for event to empty
                        if (isShapeFieldNullable)
                        {
                            eventFeature.Shape = null;
                        }
                        else
                        {
                            eventFeature.Shape = _emptyGeometry;
                        }
                        // The can't-find-route message is fetched from resources by the enum name
                        // and stored in the location error column before the row is saved.
                        eventFeature.set_Value(_eventGeometry.EventFieldIndices.LocErrorFieldIndex, Properties.Resources.ResourceManager.GetString(LocatingError.LOCATING_E_CANT_FIND_ROUTE.ToString()));

                        if (useOnlySelectionSet)
                        {
                            eventCursor.UpdateRow(eventFeature);
                        }
                        else
                        {
                            eventFeaturesCursor.UpdateFeature(eventFeature);
                        }
                    }

                    // Cancellation is checked after every feature. The exception unwinds to
                    // RegenerateEventShapes, which discards all edits of the session.
                    if (progressDialogObjects != null && progressDialogObjects.TrackCancel != null && !progressDialogObjects.TrackCancel.Continue())
                    {
                        string cancelMessage = Properties.Resources.CancelButtonPressed;

                        Logger.Warn(cancelMessage);

                        if (gpMessages != null)
                        {
                            gpMessages.LogGPMessage(cancelMessage, MessageType.Warning);
                        }

                        if (progressDialogObjects.StepProgressor != null)
                        {
                            progressDialogObjects.StepProgressor.Message = Properties.Resources.Cancelling;
                        }

                        throw new OperationCanceledException();
                    }
                }

                // Route shapes are released only after every feature of the chunk has been
                // processed, because the cached polylines refer to them throughout the loop.
                if (networkRoutes != null)
                {
                    foreach (var r in networkRoutes)
                    {
                        if (r != null)
                        {
                            r.Shape.FinalReleaseComObject();
                        }
                    }
                }
                #endregion
            }
        }

        private void cloneExistingEventForOverlappingRouteRanges(IFeature eventFeature, List<IPolyline> currentRoutePolylines)
        {
            if (currentRoutePolylines == null)
                return;

            using (var comReleaser = new ComReleaser())
            {
                for (int i = 0; i < currentRoutePolylines.Count; i++)
                {
                    // CopyFields copies the attributes of the already updated source feature,
                    // including the dates it was just given, so the clone falls in the same time
                    // slice on a different route version.
                    var feature = EventFeatureClass.CreateFeature();
                    comReleaser.ManageLifetime(feature);

                    eventFeature.CopyFields(feature);

                    LocatingError loc;
                    IGeometry eventGeometry;

                    // A date field missing from the event feature class leaves that date null.
                    DateTime? fromDate = null;
                    DateTime? toDate = null;

                    if (_eventGeometry.EventFieldIndices.FromDateFieldIndex >= 0)
                    {
                        fromDate = eventFeature.get_Value(_eventGeometry.EventFieldIndices.FromDateFieldIndex).ToNullableDateTime();
                    }

                    if (_eventGeometry.EventFieldIndices.ToDateFieldIndex >= 0)
                    {
                        toDate = eventFeature.get_Value(_eventGeometry.EventFieldIndices.ToDateFieldIndex).ToNullableDateTime();
                    }

                    // Locating reads the source feature's attributes rather than the clone's; both
                    // hold the same values after CopyFields.
                    queryEventShape(_eventGeometry, currentRoutePolylines[i], eventFeature, fromDate, toDate, out loc, out eventGeometry);

                    if (eventGeometry != null)
                    {
                        // The projection and M/Z settings match updateCurrentFeature, so clones
                        // and updated features are stored the same way.
                        eventGeometry.Project(_eventSpatialReference);
                        ((IMAware)eventGeometry).MAware = _eventFeatureClassHasMs;
                        ((IZAware)eventGeometry).ZAware = _eventFeatureClassHasZs;
                    }

                    var eventGeometryCopy = eventGeometry;

                    try
                    {
                        // If Store fails, the clone falls back to a null shape and the
                        // can't-find-location message. A second failure is logged and that clone
                        // is skipped.
                        feature.Shape = eventGeometryCopy;
                        if (_eventGeometry.EventFieldIndices.LocErrorFieldIndex > -1)
                        {
                            feature.set_Value(_eventGeometry.EventFieldIndices.LocErrorFieldIndex, Properties.Resources.ResourceManager.GetString(loc.ToString()));
                        }
                        feature.Store();
                    }
                    catch (System.Exception ex)
                    {
                        try
                        {
                            Logger.ErrorException("Unable to save shape", ex);

                            feature.Shape = null;
                            if (_eventGeometry.EventFieldIndices.LocErrorFieldIndex > -1)
                            {
                                feature.set_Value(_eventGeometry.EventFieldIndices.LocErrorFieldIndex, Properties.Resources.ResourceManager.GetString(LocatingError.LOCATING_E_CANT_FIND_LOCATION.ToString()));
                            }
                            feature.Store();
                        }
                        catch (System.Exception ex2)
                        {
                            // don't want a single error to kill all event populating. just log it and keep moving forward
                            Logger.ErrorException("Unable to save shape, skipping it.", ex2);
                        }
                    }
                }
            }
        }

        private void updateCurrentFeature(IFeature eventFeature, IPolyline routePolyline, DateTime? fromDate, DateTime? toDate, bool isShapeFieldNullable)
        {
            LocatingError loc;
            IGeometry eventGeometry;

            queryEventShape(_eventGeometry, routePolyline, eventFeature, fromDate, toDate, out loc, out eventGeometry);

            // A located shape is projected into the event spatial reference and given the feature
            // class's M and Z awareness. A missing shape becomes null, or the shared empty
            // geometry when the field forbids null.
            if (eventGeometry != null)
            {
                eventGeometry.Project(_eventSpatialReference);
                ((IMAware)eventGeometry).MAware = _eventFeatureClassHasMs;
                ((IZAware)eventGeometry).ZAware = _eventFeatureClassHasZs;
            }
            else if (!isShapeFieldNullable)
            {
                eventGeometry = _emptyGeometry;
            }

            eventFeature.Shape = eventGeometry;
            // The message text is looked up in resources by the LocatingError name, for example
            // LOCATING_OK, and written only when the location error column exists.
            if (_eventGeometry.EventFieldIndices.LocErrorFieldIndex > -1)
            {
                eventFeature.set_Value(_eventGeometry.EventFieldIndices.LocErrorFieldIndex, Properties.Resources.ResourceManager.GetString(loc.ToString()));
            }

            // The dates are rewritten because time slicing may have narrowed the stored range.
            // GetDBDateValue receives the column's nullability flag along with the value.
            if (_eventGeometry.EventFieldIndices.FromDateFieldIndex >= 0)
            {
                eventFeature.set_Value(_eventGeometry.EventFieldIndices.FromDateFieldIndex, fromDate.GetDBDateValue(_eventGeometry.EventFieldIndices.IsFromDateFieldNullable));
            }

            if (_eventGeometry.EventFieldIndices.ToDateFieldIndex >= 0)
            {
                eventFeature.set_Value(_eventGeometry.EventFieldIndices.ToDateFieldIndex, toDate.GetDBDateValue(_eventGeometry.EventFieldIndices.IsToDateFieldNullable));
            }
        }

        private void createEventFeaturesForOtherTemporalRanges(IFeature sourceFeature, IEnumerable<TemporalRange> eventTemporalRanges,
            string routeId, List<NetworkRoute> networkRoutes)
        {
            using (var comReleaser = new ComReleaser())
            {
                foreach (var temporalRange in eventTemporalRanges)
                {
                    DateTime? fromDate = temporalRange.FromDate;
                    DateTime? toDate = temporalRange.ToDate;

                    // MinValue and MaxValue act as open-ended bounds inside ranges and are turned
                    // back into null before they are used or stored.
                    if (fromDate == DateTime.MinValue) fromDate = null;
                    if (toDate == DateTime.MaxValue) toDate = null;

                    // tvd is one instant inside the slice, used to pick route versions: the from
                    // date when present, otherwise one second before the to date. For example, a
                    // slice open at its start and ending at T selects the versions valid at T
                    // minus one second.
                    DateTime tvd;

                    // edge case of null from and to dates. set tvd to now, since currentdate == shape and can't use a null value
                    if (fromDate == null && toDate == null)
                        tvd = System.DateTime.Now.Round();
                    else
                        tvd = fromDate ?? toDate.Value.AddSeconds(-1);

                    // A route version qualifies when it is valid at that single instant: its from
                    // date is at or before it, and its to date is strictly after it.
                    var routePolylines =
                    networkRoutes.FindAll(r =>
                    {
                        if(r.RouteId == routeId)
                        {
                            if (r.FromDate == null || r.FromDate <= tvd)
                            {
                                if (r.ToDate == null || r.ToDate > tvd)
                                {
                                    return true;
                                }
                            }
                        }

                        return false;
                    });

                    List<IPolyline> currentRoutePolylines =  null;

                    if (routePolylines == null || routePolylines.Count == 0)
                        currentRoutePolylines = null;
                    else
                    {
                        currentRoutePolylines = new List<IPolyline>();

                        routePolylines.ForEach(r =>
                        {
                            currentRoutePolylines.Add(r.Shape as IPolyline);
                        });
                    }
                    
                    // With no matching version, one feature is still created from a null route, so
                    // it carries a can't-find-route message. Otherwise one feature is created per
                    // matching version.
                    var count = currentRoutePolylines.IsEmpty() ? 1 : currentRoutePolylines.Count;

                    for(int i = 0; i < count; i++)
                    {
                        LocatingError loc;
                        IGeometry eventGeometry;
                        
                        var routePolyline = currentRoutePolylines.IsEmpty() ? null : currentRoutePolylines[i];
                            queryEventShape(_eventGeometry,
                                                routePolyline,
                                                sourceFeature, fromDate, toDate,
                                                out loc, out eventGeometry);

                        // The geometry is registered for release when the using block ends, which
                        // is after it has been stored on the new feature.
                        comReleaser.ManageLifetime(eventGeometry);

                        var feature = EventFeatureClass.CreateFeature();
                        comReleaser.ManageLifetime(feature);

                        // Attributes come from the source feature first, and the dates are then
                        // overwritten with this slice's range.
                        sourceFeature.CopyFields(feature);

                        if (eventGeometry != null)
                        {
                            eventGeometry.Project(_eventSpatialReference);
                            ((IMAware)eventGeometry).MAware = _eventFeatureClassHasMs;
                            ((IZAware)eventGeometry).ZAware = _eventFeatureClassHasZs;
                        }

                        if (_eventGeometry.EventFieldIndices.LocErrorFieldIndex > -1)
                        {
                            feature.set_Value(_eventGeometry.EventFieldIndices.LocErrorFieldIndex,
                                    Properties.Resources.ResourceManager.GetString(loc.ToString()));
                        }

                        if (_eventGeometry.EventFieldIndices.FromDateFieldIndex >= 0)
                        {
                            feature.set_Value(_eventGeometry.EventFieldIndices.FromDateFieldIndex,
                                    fromDate.GetDBDateValue(_eventGeometry.EventFieldIndices.IsFromDateFieldNullable));
                        }

                        if (_eventGeometry.EventFieldIndices.ToDateFieldIndex >= 0)
                        {
                            feature.set_Value(_eventGeometry.EventFieldIndices.ToDateFieldIndex,
                                    toDate.GetDBDateValue(_eventGeometry.EventFieldIndices.IsToDateFieldNullable));
                        }

                        var eventGeometryCopy = eventGeometry;

                        try
                        {
                            feature.Shape = eventGeometryCopy;
                            feature.Store();
                        }
                        catch (System.Exception ex)
                        {
                            try
                            {
                                Logger.ErrorException("Failed to save shape", ex);

                                feature.Shape = null;
                                if (_eventGeometry.EventFieldIndices.LocErrorFieldIndex > -1)
                                {
                                    feature.set_Value(_eventGeometry.EventFieldIndices.LocErrorFieldIndex,
                                            Properties.Resources.ResourceManager.GetString(LocatingError.LOCATING_E_CANT_FIND_LOCATION.ToString()));
                                }
                                feature.Store();
                            }
                            catch (System.Exception ex2)
                            {
                                Logger.ErrorException("Failed to save shape the second time", ex2);
                            }
                        }
                    }
                }
            }
        }

        private void queryEventShape(EventGeometry eventTableGeometry, IPolyline routePolyline, IRow eventRow,
            DateTime? fromDate, DateTime? toDate, out LocatingError locError, out IGeometry eventGeometry)
        {
            // The outputs default to can't-find-location with no shape. A null route and an empty
            // route shape are reported before any locating is attempted.
            locError = LocatingError.LOCATING_E_CANT_FIND_LOCATION;
            eventGeometry = null;

            if (routePolyline == null)
            {
                locError = LocatingError.LOCATING_E_CANT_FIND_ROUTE;
            }
            else if (routePolyline.IsEmpty)
            {
                locError = LocatingError.LOCATING_E_ROUTE_SHAPE_EMPTY;
            }
            else
            {
                // No-offset, GPS-offset and station events go straight to LocateEventRow. The two
                // offset types derive their measures from a parent instead. Any other offset type
                // keeps the defaults.
                switch (_eventTable.ReferenceOffsetType)
                {
                    case EventReferenceOffsetType.NoOffset:
                    case EventReferenceOffsetType.GPSOffset:
                    case EventReferenceOffsetType.Station:
                        // Normal (non-offset) behavior
                        eventTableGeometry.LocateEventRow(routePolyline, eventRow, out eventGeometry, out locError);
                        break;

                    case EventReferenceOffsetType.OffsetFromEvent:
                        // Find referent by offset from another event
                        queryEventShape_OffsetFromEvent(eventTableGeometry, routePolyline, eventRow, fromDate, toDate, out locError, out eventGeometry);
                        break;

                    case EventReferenceOffsetType.OffsetFromPointFC:
                        // Find referent by offset from another feature class
                        queryEventShape_OffsetFromPointFC(eventTableGeometry, routePolyline, eventRow, out eventGeometry, out locError);
                        break;
                }
            }
        }

        private void queryEventShape_OffsetFromEvent(EventGeometry eventTableGeometry, IPolyline routePolyline, IRow eventRow,
                                                     DateTime? fromDate, DateTime? toDate, out LocatingError locError, out IGeometry eventGeometry)
        {
            locError = LocatingError.LOCATING_E_CANT_FIND_LOCATION;
            eventGeometry = null;

            try
            {
                #region Locate event from row

                // Get event attributes from current point event row
                var offsetFieldIndices = eventTableGeometry.EventFieldIndices as FieldIndices_OffsetFromEvent;

                // The route id and parent ids are read through the offset-from-event index set
                // attached to the locator.
                var routeId = eventRow.get_Value(offsetFieldIndices.RouteIdFieldIndex).ToNullableString();

                var fromId = eventRow.get_Value(offsetFieldIndices.FromIdFieldIndex).ToNullableString();
                fromId = fromId ?? "";

                var fromOffset = eventRow.get_Value(offsetFieldIndices.FromOffsetFieldIndex).ToNullableDouble();

                // Open event dates widen to MinValue and MaxValue, so the parent version test
                // below becomes a plain half-open interval check.
                var fromTemporalDate = fromDate ?? DateTime.MinValue;
                var toTemporalDate = toDate ?? DateTime.MaxValue;

                // Initialize to invalid value
                double? parentMeasure = null;
                double? overrideLength = null;
                string toId = null;
                double? toOffset = null;

                // Line events take their end either from a length column or from a second parent
                // id and offset. Point events use only the from parent.
                var isLengthSpecifiedInParentMeasureUnits = !_eventTable.IsPointEvent && !string.IsNullOrEmpty(_eventTable.ReferenceOffsetEventLengthFieldName);

                if (!_eventTable.IsPointEvent)
                {
                    if (isLengthSpecifiedInParentMeasureUnits)
                    {
                        overrideLength = eventRow.get_Value(offsetFieldIndices.LengthFieldIndex).ToNullableDouble();
                    }
                    else
                    {
                        toId = eventRow.get_Value(offsetFieldIndices.ToIdFieldIndex).ToNullableString();
                        toId = toId ?? "";
                        toOffset = eventRow.get_Value(offsetFieldIndices.ToOffsetFieldIndex).ToNullableDouble();
                    }
                }

                // Get parent event data. _pointEventData cache has only point event data, so build it if it doesn't exist.
                if (!_pointEventData.ContainsKey(routeId))
                {
                    // If parent event was not found raise an error
                    locError = LocatingError.LOCATING_E_CANT_FIND_PARENT_EVENT;
                    return;
                }

                // Read "from" referent. For current version of point event, there should be only one referent point
                var pointsOnRoute = _pointEventData[routeId];
                // A missing route, a missing from parent, or a parent without versions all end
                // with the can't-find-parent-event result.
                if (!pointsOnRoute.ContainsKey(fromId))
                {
                    // If "from" referent point wasn't found raise an error
                    locError = LocatingError.LOCATING_E_CANT_FIND_PARENT_EVENT;
                    return;
                }

                var eventTemporalRows = pointsOnRoute[fromId];
                if (eventTemporalRows.IsEmpty())
                {
                    // If "from" referent point wasn't found raise an error
                    locError = LocatingError.LOCATING_E_CANT_FIND_PARENT_EVENT;
                    return;
                }

                // NaN means that no parent version matched. It survives the loop when no version's
                // chosen instant falls inside the event range.
                parentMeasure = double.NaN;
                double? parentEndMeasure = double.NaN;

                foreach (var pointEventDatum in eventTemporalRows)
                {
                    // Each parent version is reduced to one instant: now if the version is
                    // current, otherwise its from date, otherwise 0.1 minute (6 seconds) before
                    // its to date. The first version whose instant lies in [event from, event to)
                    // supplies the measure.
                    var currentTemporalVersion = (pointEventDatum.FromDate == null || pointEventDatum.FromDate <= DateTime.Now) && (pointEventDatum.ToDate == null || pointEventDatum.ToDate > DateTime.Now) ? DateTime.Now : (pointEventDatum.FromDate ?? pointEventDatum.ToDate.Value.AddMinutes(-.1));
                    if (currentTemporalVersion >= fromTemporalDate && currentTemporalVersion < toTemporalDate)
                    {
                        parentMeasure = pointEventDatum.Measure;
                        break;
                    }
                }

                // need to do the same logic as above. if there are multiple entries for toid
                // we want to make sure the temporal version of the "from" data is the same as the to data we get
                if (_eventTable.IsPointEvent == false && !isLengthSpecifiedInParentMeasureUnits)
                {
                    // The end parent must exist on the same route. Its version is chosen with the
                    // same instant rule, so both ends come from the same period.
                    if(!pointsOnRoute.ContainsKey(toId))
                    {
                        locError = LocatingError.LOCATING_E_CANT_FIND_PARENT_EVENT;
                        return;
                    }
                    else
                    {
                        eventTemporalRows = pointsOnRoute[toId];
                        foreach (var pointEventDatum in eventTemporalRows)
                        {
                            var currentTemporalVersion = (pointEventDatum.FromDate == null || pointEventDatum.FromDate <= DateTime.Now) && (pointEventDatum.ToDate == null || pointEventDatum.ToDate > DateTime.Now) ? DateTime.Now : (pointEventDatum.FromDate ?? pointEventDatum.ToDate.Value.AddMinutes(-.1));
                            if (currentTemporalVersion >= fromTemporalDate && currentTemporalVersion < toTemporalDate)
                            {
                                parentEndMeasure = pointEventDatum.Measure;
                                break;
                            }
                        }
                    }
                }

                // An end parent that exists but has no matching version leaves parentEndMeasure as
                // NaN, and the event fails with the invalid-measure result.
                if (double.IsNaN(parentMeasure.Value) ||
                    (!_eventTable.IsPointEvent && !isLengthSpecifiedInParentMeasureUnits && double.IsNaN(parentEndMeasure.Value)))
                {
                    // If measures were not valid raise an error
                    locError = LocatingError.LOCATING_E_PARENT_EVENT_INVALID_MEASURE;
                    return;
                }


                // Apply measures offset to referent measures
                if (fromOffset != null && !double.IsNaN(fromOffset.Value))
                {
                    // A null or NaN offset leaves the parent measure unchanged. Otherwise the
                    // offset is converted from ReferenceOffsetUnitsOfMeasure into the network's
                    // units before it is added; for example, parent 40 with a converted offset of
                    // 2 gives 42.
                    parentMeasure += fromOffset.Value.ConvertUnits(_eventTable.ReferenceOffsetUnitsOfMeasure,
                        (esriUnits)_network.UnitsOfMeasure);
                }

                // A point event is located at the shifted parent measure, and the result comes
                // straight from LocatePointEvent.
                if (_eventTable.IsPointEvent)
                {
                    // if offset from a point event, it is a point event
                    EventGeometry.LocatePointEvent(routePolyline, parentMeasure.Value, out eventGeometry, out locError);
                }
                else // if offset from a line event
                {
                    double toMeasure;

                    // Determine to measure from length or to referent
                    if (isLengthSpecifiedInParentMeasureUnits)
                    {
                        // A missing or NaN length fails with the invalid-length result. Otherwise
                        // the end is the start plus the converted length; for example, start 10
                        // with a converted length of 2.5 gives 12.5.
                        if (!overrideLength.HasValue || double.IsNaN(overrideLength.Value))
                        {
                            locError = LocatingError.LOCATING_E_PARENT_EVENT_INVALID_LENGTH;
                            return;
                        }

                        toMeasure = parentMeasure.Value +
                            overrideLength.Value.ConvertUnits(_eventTable.ReferenceOffsetUnitsOfMeasure,
                            (esriUnits)_network.UnitsOfMeasure);
                    }

                    else
                    {
                        // The end is the end parent's measure, plus its own converted offset when
                        // that offset is present and not NaN.
                        toMeasure = parentEndMeasure.Value;

                        if (toOffset != null && !double.IsNaN(toOffset.Value))
                        {
                            toMeasure += toOffset.Value.ConvertUnits(_eventTable.ReferenceOffsetUnitsOfMeasure,
                                (esriUnits)_network.UnitsOfMeasure);
                        }
                    }

                    // if offset from line event, it is a line event, unless the specified offsets make the from and to reference to the same location        
                    EventGeometry.LocateLineEvent(routePolyline, parentMeasure, toMeasure, out eventGeometry, out locError);
                }

                #endregion
            }
            catch (System.Exception ex)
            {
                // Exceptions are logged and swallowed. The outputs then keep their last assigned
                // values, which start as can't-find-location and no shape.
                Logger.ErrorException(ex.Message, ex);
            }
        }

        private void queryEventShape_OffsetFromPointFC(EventGeometry eventTableGeometry, IPolyline routePolyline, IRow eventRow,
            out IGeometry eventGeometry, out LocatingError locError)
        {
            locError = LocatingError.LOCATING_E_CANT_FIND_LOCATION;
            eventGeometry = null;

            try
            {
                #region Locate event from row

                var id = eventRow.get_Value(((FieldIndices_OffsetFromPointFC)eventTableGeometry.EventFieldIndices).IdFieldIndex).ToNullableString();
                id = id ?? "";

                var offset = eventRow.get_Value(((FieldIndices_OffsetFromPointFC)eventTableGeometry.EventFieldIndices).OffsetFieldIndex).ToNullableDouble();
                // A missing offset becomes 0, so the parent measure is used unchanged. A present
                // offset is converted into the network's units.
                offset = ((offset.HasValue) ?
                            offset.Value.ConvertUnits(_eventTable.ReferenceOffsetUnitsOfMeasure, (esriUnits)_network.UnitsOfMeasure) :
                            0);

                // Get parent event geometry from point event featureclass
                if (!_xyOffsetCache.ContainsKey(id))
                {
                    // If parent event was not found raise an error
                    locError = LocatingError.LOCATING_E_CANT_FIND_PARENT_EVENT;
                    return;
                }

                // The cached coordinates were projected into the network spatial reference when
                // they were cached, so the rebuilt point lines up with the route polyline.
                IPoint parentPoint = new PointClass();
                var data = _xyOffsetCache[id];

                parentPoint.PutCoords(data.X, data.Y);

                // Get parent measure
                double? parentM = new MeasureIdentifier(null).GetMAtPoint(
                    routePolyline, parentPoint, _tempPoint);

                // parentM is the route measure at the parent point, found by MeasureIdentifier.
                // NaN there fails with the invalid-measure result.
                if (double.IsNaN(parentM.Value))
                {
                    // If measures were not valid raise an error
                    locError = LocatingError.LOCATING_E_PARENT_EVENT_INVALID_MEASURE;
                    return;
                }

                // if point just send back the parentPoint
                if (double.IsNaN(offset.Value))
                {
                    // Nulls became 0 above, so the offset is NaN here only when the stored value
                    // or its conversion produced NaN. In that case the parent point itself is
                    // returned as the shape.
                    eventGeometry = parentPoint;
                    locError = LocatingError.LOCATING_OK;
                    return;
                }

                // Apply measures offset to referent measures
                parentM += offset.Value;
                // The parent measure is shifted by the offset and located on the route; for
                // example, parent M 50 with an offset of 5 locates the event at measure 55.
                EventGeometry.LocatePointEvent(routePolyline, parentM.Value, out eventGeometry, out locError);

                #endregion
            }
            catch (System.Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
            }
        }

        private static IFeature GetNextFeature(bool useRowCursor, IFeatureCursor featureCursor, ICursor rowCursor)
        {
            // The selection path uses a row cursor whose rows are cast to IFeature. The filter
            // path uses a feature cursor.
            if (useRowCursor)
                return rowCursor.NextRow() as IFeature;

            return featureCursor.NextFeature();
        }

        /// <summary>
        /// Featurizes the base event table populating geometry and autofilling other columns. 
        /// </summary>
        /// <param name="baseEventTable">base event table to read records from and produce features to be inserted into target event featureclass.</param>
        /// <param name="temporalRangesForRoutes">to be determined from network route features. helps identify specific route versions and inserted event FCs getting marked with proper route versions.</param>
        /// <param name="routeIds">to further filter event records and, if present, geometry calculator.</param>
        /// <param name="progressDialogObjects">for providing information to user.</param>
        /// <param name="numRecordsProcessed">records that were processed from the base event table.</param>
        private void featurizeEventTable(ITable baseEventTable, Dictionary<string, List<TemporalRange>> temporalRangesForRoutes,
            List<string> routeIds, IProgressDialogObjects progressDialogObjects, ref int numRecordsProcessed)
        {
            var eventFeatureClass = EventFeatureClass;
            // This locator reads measures and referent values from the base table's own fields.
            // _eventGeometry still addresses the target columns used for dates and the location
            // error.
            var eventTableGeometry = new EventGeometry(_lrs, _network, _eventTable, baseEventTable.Fields, null);

            int baseEventRouteIdFld = baseEventTable.Fields.FieldIndex(_eventTable.RouteIdFieldName);
            int baseEventFromDateFld = baseEventTable.Fields.FieldIndex(_eventTable.FromDateFieldName);
            int baseEventToDateFld = baseEventTable.Fields.FieldIndex(_eventTable.ToDateFieldName);

            // The base fields are validated the same way as during creation, so the names match
            // the columns of the created feature class.
            var validator = new FieldCheckerClass { ValidateWorkspace = (IWorkspace)_lrs.FeatureWorkspace };

            var cpyFldsToTargetFld = new Dictionary<int, int>();

            //copy the fields from the base table that are part of basetable but not as part of eventtable
            IEnumFieldError enumFieldError;
            IFields validatedFields;
            validator.Validate(baseEventTable.Fields, out enumFieldError, out validatedFields);

            // Each editable validated field that has an editable target column of the same name is
            // mapped from its position to the target position. The keys are later used as
            // positions in the base rows.
            for (var baseTableFieldIdx = 0; baseTableFieldIdx < validatedFields.FieldCount; baseTableFieldIdx++)
            {
                IField baseTableField = validatedFields.get_Field(baseTableFieldIdx);

                if (!baseTableField.Editable)
                    continue;

                var targetFeatureClassFieldIdx = eventFeatureClass.Fields.FieldIndex(baseTableField.Name);

                if (targetFeatureClassFieldIdx >= 0 && eventFeatureClass.Fields.get_Field(targetFeatureClassFieldIdx).Editable)
                {
                    cpyFldsToTargetFld.Add(baseTableFieldIdx, targetFeatureClassFieldIdx);
                }
            }

            var isRouteIdFieldString =  EventFeatureClass.Fields.IsStringFieldType(_eventTable.RouteIdFieldName);

            using (var comReleaser = new ComReleaser())
            {
                initializeOffsetData(routeIds, progressDialogObjects);

                // One buffer is reused for every insert, so every path below must set each varying
                // column it depends on, including the shape, before inserting.
                IFeatureBuffer featureBuffer = eventFeatureClass.CreateFeatureBuffer();
                comReleaser.ManageLifetime(featureBuffer);

                // An insert cursor with buffering on may hold features in memory. The Flush after
                // the loop writes any that are still pending.
                IFeatureCursor featureCursorInsert = eventFeatureClass.Insert(true);
                comReleaser.ManageLifetime(featureCursorInsert);

                // get all routes from network route repository (it caches temporal version values)
                // which belongs to routeIds.                                
                IQueryFilter networkQueryFilter = new QueryFilterClass();
                comReleaser.ManageLifetime(networkQueryFilter);
                networkQueryFilter.WhereClause = _network.PersistedFeatureClassRouteIdFieldName + " in (" +
                                                 routeIds.AsCommaSeparatedString(0, routeIds.Count, true, true) + ")";
                var networkRouteRepository = new NetworkRouteRepository(_lrs, _network.NetworkId);
                var networkRoutes = networkRouteRepository.GetMultipleAsList(networkQueryFilter);

                IQueryFilter baseEventTableQueryFilter = new QueryFilterClass();
                comReleaser.ManageLifetime(baseEventTableQueryFilter);
                // Base rows are limited to the chunk's route ids and ordered by route id and the
                // available dates, so consecutive rows of one route version can reuse the cached
                // polylines.
                baseEventTableQueryFilter.WhereClause = _eventTable.RouteIdFieldName + " in (" +
                                                        routeIds.AsCommaSeparatedString(0, routeIds.Count, isRouteIdFieldString, true) + ")";

                // to figure out whether this event landed on the route that is different from previous one, order the event rows by RouteId, fromDate, toDate
                // note that base table might not have both from date and toDate. If that's the case, use what is available.
                string baseTableEventRows = _eventTable.RouteIdFieldName;
                if (!string.IsNullOrEmpty(_eventTable.FromDateFieldName) && baseEventFromDateFld >= 0)
                {
                    baseTableEventRows += ", " + _eventTable.FromDateFieldName;
                }

                if (!string.IsNullOrEmpty(_eventTable.ToDateFieldName) && baseEventToDateFld >= 0)
                {
                    baseTableEventRows += ", " + _eventTable.ToDateFieldName;
                }

                baseEventTableQueryFilter.AddOrderByClause(baseEventTable, baseTableEventRows);

                ICursor eventAttributesCursor = baseEventTable.Search(baseEventTableQueryFilter, true);

                comReleaser.ManageLifetime(eventAttributesCursor);

                IRow eventAttributesRow;
                string currentRouteId = null;
                // These starting values force a route lookup on the first row of the chunk, just
                // as in the regenerate path.
                DateTime? currentFromDate = DateTime.MinValue;
                DateTime? currentToDate = DateTime.MaxValue;
                List<IPolyline> currentRoutePolylines = null;

                while ((eventAttributesRow = eventAttributesCursor.NextRow()) != null)
                {
                    numRecordsProcessed = numRecordsProcessed + 1;

                    // Cancellation is checked on every row. The exception unwinds to
                    // PopulatePersistedEventFeaturClass, which switches load-only mode off and
                    // rethrows it.
                    if (progressDialogObjects != null && progressDialogObjects.TrackCancel != null &&
                        !progressDialogObjects.TrackCancel.Continue())
                    {
                        string cancelMessage = Properties.Resources.CancelButtonPressed;
                        Logger.Warn(cancelMessage);
                        throw new OperationCanceledException();
                    }

                    // The progressor position moves only on every 500th row, for example at 500
                    // and 1000.
                    if (numRecordsProcessed % 500 == 0 &&
                        progressDialogObjects != null && progressDialogObjects.StepProgressor != null)
                    {
                        progressDialogObjects.StepProgressor.Position = numRecordsProcessed;
                    }

                    // Get attribute values for event
                    string routeId = eventAttributesRow.get_Value(baseEventRouteIdFld).ToNullableString();

                    DateTime? fromDate = null;
                    if (baseEventFromDateFld >= 0)
                    {
                        fromDate = eventAttributesRow.get_Value(baseEventFromDateFld).ToNullableDateTime();
                    }

                    DateTime? toDate = null;
                    if (baseEventToDateFld >= 0)
                    {
                        toDate = eventAttributesRow.get_Value(baseEventToDateFld).ToNullableDateTime();
                    }

                    List<TemporalRange> eventTemporalRanges;

                    // Rows whose route id has no temporal ranges are still inserted in the else
                    // branch, with their attributes, a null shape and the can't-find-route
                    // message.
                    if (temporalRangesForRoutes.TryGetValue(routeId, out eventTemporalRanges))
                    {
                        TemporalRange eventSpecificTemporalRange = new TemporalRange(fromDate, toDate);
                        var timeSlicedEventTemporalRanges =
                        TimeSliceTemporalRangesWithRoute(eventTemporalRanges, eventSpecificTemporalRange);

                        // One base row can produce several features: one per time slice, and
                        // within each slice one per matching route version. For example, two
                        // slices with two versions in the first and one in the second insert three
                        // features.
                        foreach (var temporalRange in timeSlicedEventTemporalRanges)
                        {
                            fromDate = temporalRange.FromDate;
                            toDate = temporalRange.ToDate;

                            if (fromDate == DateTime.MinValue) fromDate = null;
                            if (toDate == DateTime.MaxValue) toDate = null;

                            // if this is the same as last route getting processed (by fromDate or toDate), don't bother trying to determine
                            // which route geometry for calculating new event geom. we already know it.                        
                            if (routeId != currentRouteId || (fromDate != currentFromDate) || (toDate != currentToDate) || currentRoutePolylines == null)
                            {
                                currentRouteId = routeId;
                                currentFromDate = fromDate;
                                currentToDate = toDate;

                                var routes = networkRoutes.FindAll(r =>
                                {
                                    if (r.RouteId == routeId)
                                    {
                                        // Containment is checked against the slice's raw dates,
                                        // where open ends are still MinValue and MaxValue. A slice
                                        // ending at MaxValue therefore only matches versions whose
                                        // to date is null or MaxValue.
                                        if (r.FromDate == null || r.FromDate <= temporalRange.FromDate)
                                        {
                                            if (r.ToDate == null || r.ToDate >= temporalRange.ToDate)
                                            {
                                                return true;
                                            }
                                        }
                                    }
                                    return false;
                                });

                                if (routes == null || routes.Count == 0)
                                    currentRoutePolylines = null;
                                else
                                {
                                    currentRoutePolylines = new List<IPolyline>();

                                    routes.ForEach(r =>
                                    {
                                        currentRoutePolylines.Add(r.Shape as IPolyline);
                                    });
                                }
                            }

                            // if unable to find corresponding route geometry for event, ignore it.
                            var count = currentRoutePolylines.IsEmpty() ? 1 : currentRoutePolylines.Count;

                            // The count is at least 1, so an event with no matching route version
                            // is still inserted once, from a null route polyline with a
                            // can't-find-route message.
                            for(int j = 0; j < count; j++)
                            {
                                for (int k = 0; k < eventAttributesRow.Fields.FieldCount; k++)
                                {                                   
                                    if(cpyFldsToTargetFld.ContainsKey(k))
                                       featureBuffer.set_Value(cpyFldsToTargetFld[k], eventAttributesRow.get_Value(k));
                                }

                                // The slice dates override any date values copied from the base
                                // row, so each inserted feature carries its own slice range.
                                if (_eventGeometry.EventFieldIndices.FromDateFieldIndex >= 0)
                                {
                                    featureBuffer.set_Value(_eventGeometry.EventFieldIndices.FromDateFieldIndex,
                                                fromDate.GetDBDateValue(_eventGeometry.EventFieldIndices.IsFromDateFieldNullable));
                                }

                                if (_eventGeometry.EventFieldIndices.ToDateFieldIndex >= 0)
                                {
                                    featureBuffer.set_Value(_eventGeometry.EventFieldIndices.ToDateFieldIndex,
                                                toDate.GetDBDateValue(_eventGeometry.EventFieldIndices.IsToDateFieldNullable));
                                }

                                var routePolyline = currentRoutePolylines.IsEmpty() ? null : currentRoutePolylines[j];
                                // Locate event
                                LocatingError loc;
                                IGeometry eventGeometry;
                                queryEventShape(eventTableGeometry,
                                                routePolyline,
                                                eventAttributesRow, fromDate, toDate,
                                                out loc, out eventGeometry);

                                if (_eventGeometry.EventFieldIndices.LocErrorFieldIndex > -1)
                                {
                                    featureBuffer.set_Value(_eventGeometry.EventFieldIndices.LocErrorFieldIndex,
                                            Properties.Resources.ResourceManager.GetString(loc.ToString()));
                                }
                                try
                                {
                                    // If an insert fails, it is retried once with a null shape and
                                    // the can't-find-location message. A second failure is logged,
                                    // and that feature is skipped.
                                    featureBuffer.Shape = eventGeometry;
                                    featureCursorInsert.InsertFeature(featureBuffer);
                                }
                                catch (System.Exception ex)
                                {
                                    try
                                    {
                                        Logger.ErrorException("Error saving event shape", ex);

                                        featureBuffer.Shape = null;
                                        if (_eventGeometry.EventFieldIndices.LocErrorFieldIndex > -1)
                                        {
                                            featureBuffer.set_Value(_eventGeometry.EventFieldIndices.LocErrorFieldIndex,
                                                    Properties.Resources.ResourceManager.GetString(LocatingError.LOCATING_E_CANT_FIND_LOCATION.ToString()));
                                        }
                                        featureCursorInsert.InsertFeature(featureBuffer);
                                    }
                                    catch (System.Exception ex2)
                                    {
                                        Logger.ErrorException("Error saving event shape in second attempt", ex2);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Attributes are copied with a null shape and no second attempt, so a
                        // failed insert here propagates to the caller.
                        for (int i = 0; i < eventAttributesRow.Fields.FieldCount; i++)
                        {
                            if (cpyFldsToTargetFld.ContainsKey(i))
                                featureBuffer.set_Value(cpyFldsToTargetFld[i], eventAttributesRow.get_Value(i));
                        }

                        LocatingError loc = LocatingError.LOCATING_E_CANT_FIND_ROUTE;

                        featureBuffer.Shape = null;

                        if (_eventGeometry.EventFieldIndices.LocErrorFieldIndex > -1)
                        {
                            featureBuffer.set_Value(_eventGeometry.EventFieldIndices.LocErrorFieldIndex,
                            Properties.Resources.ResourceManager.GetString(loc.ToString()));
                        }

                        featureCursorInsert.InsertFeature(featureBuffer);
                    }
                }

                // Flush writes any buffered features before the route shapes are released and the
                // cursor is freed.
                featureCursorInsert.Flush();

                if (networkRoutes != null)
                {
                    foreach (var r in networkRoutes)
                    {
                        if (r != null)
                        {
                            r.Shape.FinalReleaseComObject();
                        }
                    }
                }
            }
        }

        private void initializeOffsetData(List<string> routeIds,IProgressDialogObjects progressDialogObjects)
        {
            // Only the two offset types need a parent cache. Event offsets are reloaded for each
            // chunk's route ids, while point coordinates are loaded once for all ids and kept
            // while the cache is non-empty.
            switch (_eventTable.ReferenceOffsetType)
            {
                case EventReferenceOffsetType.OffsetFromEvent:
                    cacheEventOffsetData(routeIds, progressDialogObjects);
                    break;

                case EventReferenceOffsetType.OffsetFromPointFC:
                    // if referent offset is from a point featureclass, cache it all in memory for faster read and processing

                    if (_xyOffsetCache == null || _xyOffsetCache.Count <= 0)
                    {
                        cacheGPSOffsetData(progressDialogObjects);
                    }

                    break;
            }
        }

        /// <summary>
        /// Reads all the point event rows from the point event table / feature class, caches them in a dictionary object
        /// for fast random lookup later.
        /// </summary>
        private void cacheEventOffsetData(List<string> routeIds,IProgressDialogObjects progressDialogObjects)
        {
            try
            {
                // The cache is replaced rather than merged, so it only holds parents on the given
                // route ids.
                _pointEventData = new Dictionary<string, Dictionary<string, List<PointEventData>>>();

                using (var comReleaser = new ComReleaser())
                {
                    // The parent event table is found among the network's event tables by
                    // ReferenceOffsetParentEventId.
                    var parentEventTable = _network.EventTables.Find(obj => obj.EventId == _eventTable.ReferenceOffsetParentEventId);

                    ITable parentPointEventTable;

                    // if external table has already been read, we don't need to do it again
                    if (_eventGeometry.OffsetTable == null)
                    {
                        // The opened parent table is stored on the locator, so later chunks and
                        // AddIndicesToBaseTable reuse it.
                        parentPointEventTable = parentEventTable.GetExternalTable(_lrs.FeatureWorkspace,_lrs.UserSchemaPrefix);
                        _eventGeometry.OffsetTable = parentPointEventTable;
                    }
                    else
                    {
                        parentPointEventTable = _eventGeometry.OffsetTable;
                    }

                    // Without a parent table the cache stays empty, and every lookup then ends
                    // with the can't-find-parent-event result.
                    if (parentPointEventTable == null)
                        return;

                    var routeIdFieldIsString = parentPointEventTable.Fields.IsStringFieldType(parentEventTable.RouteIdFieldName);

                    IQueryFilter queryFilter = new QueryFilterClass();
                    queryFilter.WhereClause = parentEventTable.RouteIdFieldName + " in (" +
                                              routeIds.AsCommaSeparatedString(0, routeIds.Count, routeIdFieldIsString, true) + ")";

                    var pointEventAttributesCursor = parentPointEventTable.Search(queryFilter, true);

                    comReleaser.ManageLifetime(pointEventAttributesCursor);

                    int parentEventRouteIdFld = parentPointEventTable.Fields.FieldIndex(parentEventTable.RouteIdFieldName);
                    int parentEventMeasureFld = parentPointEventTable.Fields.FieldIndex(parentEventTable.FromMeasureFieldName);
                    // The parent id column name comes from this event table's settings. The route,
                    // measure and date columns come from the parent event table's definition.
                    int parentEventIdFld = parentPointEventTable.Fields.FieldIndex(_eventTable.ReferenceOffsetParentTableEventIdFieldName);

                    // to address multiple versions of same event, we need to have their temporal information
                    int parentEventFromDateFld = parentPointEventTable.Fields.FieldIndex(parentEventTable.FromDateFieldName);
                    int parentEventToDateFld = parentPointEventTable.Fields.FieldIndex(parentEventTable.ToDateFieldName);

                    IRow pointEventAttributesRow;
                    long count = 0;

                    while ((pointEventAttributesRow = pointEventAttributesCursor.NextRow()) != null)
                    {
                        count++;

                        var routeId = pointEventAttributesRow.get_Value(parentEventRouteIdFld).ToNullableString();
                        routeId = routeId ?? "";

                        var measure = pointEventAttributesRow.get_Value(parentEventMeasureFld).ToNullableDouble();

                        // Rows with a null or NaN measure are skipped entirely and cannot serve as
                        // parents.
                        if (measure.HasValue && !double.IsNaN(measure.Value))
                        {
                            var parentEventId = pointEventAttributesRow.get_Value(parentEventIdFld).ToNullableString();
                            parentEventId = parentEventId ?? "";

                            var fromDate = pointEventAttributesRow.get_Value(parentEventFromDateFld).ToNullableDateTime();
                            var toDate = pointEventAttributesRow.get_Value(parentEventToDateFld).ToNullableDateTime();

                            var pointEventData = new PointEventData { FromDate = fromDate, Measure = measure.Value, ToDate = toDate };

                            // Add event row data for given route id and for given parent id (factoring in temporal versions)
                            if (_pointEventData.ContainsKey(routeId))
                            {
                                // Versions accumulate in cursor order per route and parent id. The
                                // lookup later takes the first version whose chosen instant
                                // matches.
                                var pointsOnRoute = _pointEventData[routeId];
                                if (pointsOnRoute.ContainsKey(parentEventId))
                                    pointsOnRoute[parentEventId].Add(pointEventData);
                                else
                                    pointsOnRoute[parentEventId] = new List<PointEventData> { pointEventData };
                            }
                            else
                            {
                                var temporalRows = new Dictionary<string, List<PointEventData>>();
                                temporalRows.Add(parentEventId, new List<PointEventData> { pointEventData });
                                _pointEventData.Add(routeId, temporalRows);
                            }

                            // Break out if user cancelled operation
                            if (count % 500 == 0 && progressDialogObjects != null && progressDialogObjects.TrackCancel != null && !progressDialogObjects.TrackCancel.Continue())
                            {
                                // Cancellation is checked only on rows with a measure, when the
                                // running row count, which also counts skipped rows, is a multiple
                                // of 500.
                                throw new OperationCanceledException();
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Other errors are logged and swallowed, leaving a partly filled cache.
                // Cancellation is rethrown.
                Logger.ErrorException(ex.Message, ex);
                if (ex is OperationCanceledException) throw;
            }
        }

        private void cacheGPSOffsetData(IProgressDialogObjects progressDialogObjects)
        {
            _xyOffsetCache = new Dictionary<string, XY>();

            // get the fc regardless of whether it's in the same gdb or in a differnt one
            IFeatureClass parentFeatureClass = null;

            try
            {
                // A local parent feature class is opened by its local name plus the user schema
                // prefix in the LRS workspace. An external one is opened from its stored name.
                if (_eventGeometry.OffsetTable == null)
                {
                    // See if the offset featureclass is in the event gdb
                    if (_eventTable.IsReferenceOffsetParentFeatureClassLocal)
                    {
                        var localName = _eventTable.ReferenceOffsetParentFeatureClassStringName.GetLocalTableName();

                        if (!string.IsNullOrEmpty(localName))
                        {
                            parentFeatureClass = _lrs.FeatureWorkspace.OpenFeatureClass(_lrs.UserSchemaPrefix + localName);
                        }
                    }
                    else
                    {
                        parentFeatureClass = _eventTable.ReferenceOffsetParentFeatureClassName.Open() as IFeatureClass;
                    }

                    // The parent is kept on the locator, even when null, so later calls skip
                    // reopening it.
                    _eventGeometry.OffsetTable = parentFeatureClass as ITable;
                }
                else
                {
                    parentFeatureClass = _eventGeometry.OffsetTable as IFeatureClass;
                }

                if (parentFeatureClass != null)
                {
                    using (var releaser = new ComReleaser())
                    {
                        // Go through the point attributes and get their geometry
                        IQueryFilter queryFilter = new QueryFilterClass();
                        // Only the shape and id columns are fetched, because only the coordinates
                        // and the parent id are cached.
                        queryFilter.SubFields = parentFeatureClass.ShapeFieldName + "," + _eventTable.ReferenceOffsetParentTableEventIdFieldName;
                        releaser.ManageLifetime(queryFilter);

                        var cursor = parentFeatureClass.Search(queryFilter, true);
                        releaser.ManageLifetime(cursor);

                        IFeature parentRow;

                        var idFld = parentFeatureClass.Fields.FieldIndex(_eventTable.ReferenceOffsetParentTableEventIdFieldName);
                        int count = 0;

                        while ((parentRow = cursor.NextFeature()) != null)
                        {
                            count++;

                            if (parentRow.Shape != null && !parentRow.Shape.IsEmpty)
                            {
                                // ShapeCopy is projected instead of Shape, so the feature's own
                                // geometry stays untouched. Projecting into the network spatial
                                // reference puts the coordinates in the same space as the route
                                // polylines.
                                var projectedPoint = parentRow.ShapeCopy as IPoint;
                                projectedPoint.Project(((IGeoDataset)NetworkFeatureClass).SpatialReference);

                                var xyData = new XY { X = projectedPoint.X, Y = projectedPoint.Y };

                                var parentId = parentRow.get_Value(idFld).ToNullableString();
                                parentId = parentId ?? "";

                                // Only the first point seen for a parent id is kept. Later rows
                                // with the same id are ignored.
                                if (!_xyOffsetCache.ContainsKey(parentId))
                                    _xyOffsetCache.Add(parentId, xyData);

                                if (count % 500 == 0 && progressDialogObjects != null && progressDialogObjects.TrackCancel != null && !progressDialogObjects.TrackCancel.Continue())
                                {
                                    throw new OperationCanceledException();
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
                if (ex is OperationCanceledException) throw;
            }
        }

        #region "helpers"

        private HashSet<string> getDistinctRouteIdsByQueryFilter(IQueryFilter queryFilter, ITable table)
        {
            HashSet<string> routeIds = new HashSet<string>();

            // The route id column is requested with a DISTINCT clause, and the HashSet also drops
            // any duplicates that still come back.
            IQueryFilter qf = queryFilter.GetCloneOrDefault();
            qf.SubFields = _eventTable.RouteIdFieldName;
            qf.AddDistinctClause(table);

            IRow row;

            ICursor resultsCursor = table.Search(qf, true);
            int routeIdFieldIndex = table.Fields.FieldIndex(_eventTable.RouteIdFieldName);

            // A table without the route id column yields an empty set, so the caller runs no
            // chunks.
            if (routeIdFieldIndex < 0) return routeIds;

            while ((row = resultsCursor.NextRow()) != null)
            {
                string currentRouteId = row.get_Value(routeIdFieldIndex).ToNullableString();

                // Null and empty ids are left out, so such rows never fall into any chunk.
                if (!string.IsNullOrEmpty(currentRouteId))
                {
                    routeIds.Add(currentRouteId);
                }
            }

            // The cursor and the filter are released explicitly here, because this helper uses no
            // ComReleaser.
            Marshal.ReleaseComObject(resultsCursor);
            Marshal.ReleaseComObject(qf);

            return routeIds;
        }

        public static List<TemporalRange> TimeSliceTemporalRangesWithRoute(List<TemporalRange> routeTemporalRanges, TemporalRange eventTemporalRange)
        {
            // The list always starts with the event's own range, so callers always get at least
            // one element. With no route ranges, it is the only one.
            var timeSliceTemporalRangesWithRoute = new List<TemporalRange> { eventTemporalRange };

            if (routeTemporalRanges.IsEmpty()) return timeSliceTemporalRangesWithRoute;

            // Reversed event dates are swapped on the passed object itself; for example, a range
            // from T5 to T2 becomes T2 to T5.
            if (eventTemporalRange.FromDate > eventTemporalRange.ToDate)
            {
                var originalFromDate = eventTemporalRange.FromDate;
                eventTemporalRange.FromDate = eventTemporalRange.ToDate;
                eventTemporalRange.ToDate = originalFromDate;
            }

            // Get matching eventRouteTemporalRanges to eventTemporalRange
            var matchingEventRouteTemporalRanges = routeTemporalRanges.FindAll(range =>
                                                    (range.FromDate <= eventTemporalRange.FromDate && range.ToDate > eventTemporalRange.FromDate) ||
                                                    (range.FromDate < eventTemporalRange.ToDate && range.ToDate >= eventTemporalRange.ToDate) ||
                                                    (range.FromDate >= eventTemporalRange.FromDate && range.ToDate <= eventTemporalRange.ToDate));

            // A route range matches when it contains the event's start, contains its end, or lies
            // inside it. For example, with event T2–T8 the ranges T0–T3, T7–T9 and T4–T5 match,
            // while T9–T10 does not.
            foreach (var eventRouteTemporalRange in matchingEventRouteTemporalRanges)
            {
                // Create eventTemporalRange fragment for each overlapping eventRouteTemporalRange
                // Also, fit these overlapping ranges within the bounds of specified event temporal range - if needed
                var timeSliceRange = new TemporalRange();

                // Each match is clipped to the event range; for example, route T0–T3 against event
                // T2–T8 gives the piece T2–T3.
                timeSliceRange.FromDate = eventRouteTemporalRange.FromDate;
                {
                    if (timeSliceRange.FromDate < eventTemporalRange.FromDate) timeSliceRange.FromDate = eventTemporalRange.FromDate;
                }

                timeSliceRange.ToDate = eventRouteTemporalRange.ToDate;
                {
                    if (timeSliceRange.ToDate > eventTemporalRange.ToDate) timeSliceRange.ToDate = eventTemporalRange.ToDate;
                }

                timeSliceTemporalRangesWithRoute.Add(timeSliceRange);
            }

            // The combined list, the original range plus the clipped pieces, is then passed to
            // NormalizeTemporalRanges. Callers use its first element for an existing feature.
            timeSliceTemporalRangesWithRoute.NormalizeTemporalRanges();

            return timeSliceTemporalRangesWithRoute;
        }

        private HashSet<string> getDistinctRouteIdsBySelectionSet(ISelectionSet selectionSet, ITable table)
        {
            HashSet<string> routeIds = new HashSet<string>();

            IQueryFilter queryFilter = new QueryFilterClass();
            queryFilter.SubFields = _eventTable.RouteIdFieldName;
            queryFilter.AddDistinctClause(table);

            IRow row;
            ICursor resultsCursor;

            // Searching through the selection set restricts the results to the selected rows,
            // while the route id index is taken from the table's fields.
            selectionSet.Search(queryFilter, true, out resultsCursor);

            int routeIdFieldIndex = table.Fields.FieldIndex(_eventTable.RouteIdFieldName);

            while ((row = resultsCursor.NextRow()) != null)
            {
                string currentRouteId = row.get_Value(routeIdFieldIndex).ToNullableString();

                if (!string.IsNullOrEmpty(currentRouteId))
                {
                    routeIds.Add(currentRouteId);
                }
            }

            Marshal.ReleaseComObject(resultsCursor);
            Marshal.ReleaseComObject(queryFilter);

            return routeIds;
        }

        public bool AddIndicesToBaseTable(ITable baseEventTable)
        {
            if (baseEventTable == null)
            {
                return false;
            }

            bool success;

            try
            {
                // add the same indices we are going to put on event feature class so that featurizing the event is faster
                success = baseEventTable.AddIndex("ix_" + _eventTable.RouteIdFieldName, _eventTable.RouteIdFieldName);
                success = success && baseEventTable.AddIndex("ix_" + _eventTable.FromDateFieldName, _eventTable.FromDateFieldName);
                success = success && baseEventTable.AddIndex("ix_" + _eventTable.ToDateFieldName, _eventTable.ToDateFieldName);

                if (_eventTable.ReferenceOffsetType == EventReferenceOffsetType.OffsetFromEvent ||
                _eventTable.ReferenceOffsetType == EventReferenceOffsetType.OffsetFromPointFC)
                {
                    // Offset events also index the parent id column on the base table.
                    success = success && baseEventTable.AddIndex("ix_" + _eventTable.ReferenceOffsetEventIdFieldName, _eventTable.ReferenceOffsetEventIdFieldName);

                    if (!_eventTable.IsPointEvent && string.IsNullOrWhiteSpace(_eventTable.ReferenceOffsetEventLengthFieldName))
                    {
                        // The end parent id column is indexed only for line events that have no
                        // length column.
                        success = success && baseEventTable.AddIndex("ix_" + _eventTable.ReferenceOffsetEndEventIdFieldName, _eventTable.ReferenceOffsetEndEventIdFieldName);
                    }

                    // The parent table is indexed only when it has already been opened and cached
                    // on the locator.
                    if (_eventGeometry != null && _eventGeometry.OffsetTable != null)
                    {
                        success = success && _eventGeometry.OffsetTable.AddIndex("ix_" + _eventTable.ReferenceOffsetParentTableEventIdFieldName, _eventTable.ReferenceOffsetParentTableEventIdFieldName);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
                // Any exception is logged and turns the result into false, whatever indexes were
                // already added.
                success = false;
            }

            return success;
        }

        #endregion "helpers"

        /// <summary>
        /// Point struct to cache offset point geometry
        /// </summary>
        internal class XY
        {
            /// <summary>
            /// The coordinates are in the network feature class's spatial reference, because the
            /// point is projected before it is cached.
            /// </summary>
            public double X;
            public double Y;
        }

        /// <summary>
        /// point structure to cache event attributes and geometry from offset point event featureclass.
        /// </summary>
        private class PointEventData
        {
            /// <summary>
            /// One temporal version of a parent point event. A null date counts as an open end when
            /// the lookup picks the version's test instant.
            /// </summary>
            public double Measure;
            public DateTime? FromDate;
            public DateTime? ToDate;
        }
    }
}
