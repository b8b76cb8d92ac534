namespace ESRI.Solutions.AdvancedLRS.Core
{
    // NOTE: WARNING: The following enumerations are imported as-is in R&H's VB GPLRS utility.
    // Check with them beforing changing any values or order of existing values, or adding more enum values!
    /// <summary>
    /// Method of defining a unique route id field
    /// </summary>
    public enum IdFieldType
    {
        /// <summary>
        /// Explicit values are shared with external VB code, so never renumber them.
        /// </summary>
        Undefined = 0,  //default property for new association
        String = 1, //String (text) GUID or other key field
        Numeric = 2, //Numeric field OID, Long, Float, 
        GUID = 3, //ArcGIS Binary Guid
        Date = 4,//Date based route ID
        // Not resolved yet (the default).
        None = Undefined
    }

    /// <summary>
    /// Different types of messages displayed by the ALRS message reporting framework
    /// </summary>
    public enum MessageType
    {
        Info,
        Warning,
        Error,
    }

    /// <summary>
    /// Specifies different direction into which a string may be "padded" (with zeros in this usage).
    /// </summary>
    public enum PaddingPlace
    {
        /// <summary>
        /// Relies on default numbering, so inserting a member shifts every value after it.
        /// </summary>
        None,       // no padding (aka "Identity padding")
        Left,       // padding on the left (aka "Left-pad")
        LeftAndRight, // padding on both the left and right (aka "Center-padding")
        Right,      // padding on the right (aka "Right-pad")
        // Other names of the same places.
        NoPadding = None,
        Undefined = None,
        LeftRight = LeftAndRight,
    }

    /// <summary>
    /// Different types of locks registered with an LRS
    /// </summary>
    public enum LockType
    {
        /// <summary>
        /// Any matches both route and event locks when querying.
        /// </summary>
        Any,
        Route,
        Event
    }

    /// <summary>
    /// User "filter" filter to be used while querying for locks
    /// </summary>
    public enum LockUserType
    {
        /// <summary>
        /// Any turns off the user filter.
        /// </summary>
        Any,
        CurrentUser,
        AnotherUser
    }

    /// <summary>
    /// VErsion "filter" filter to be used while querying for locks
    /// </summary>
    public enum LockVersionType
    {
        /// <summary>
        /// Any turns off the version filter.
        /// </summary>
        Any,
        CurrentVersion,
        AnotherVersion
    }

    /// <summary>
    /// Different types of tables that exist in an LRS geodatabase
    /// </summary>
    public enum LrsEntityType
    {
        /// <summary>
        /// Identifies a route feature class with which an LRS is registered; also know as
        /// simply 'Routes' in LRS-speak
        /// </summary>
        Network,
        /// <summary>
        /// Identifies an event table with which an LRS is registered
        /// </summary>
        Event,
        /// <summary>
        /// Identifies a feature class that has become a 'roadway' (or as per the R&H roadmap, simply 
        /// 'centerlines'); the underlying data may or may not be the same as the source of truth for LRS 
        /// routes (e.g. can either be the same as the network feature class or an alternate line feature 
        /// class. Generally, R&H roadway host alternate line feature class. For this enum to be of use,
        /// the source featureclass will also need to be passed around along with this enum value.
        /// </summary>
        Centerline,
        /// <summary>
        /// Identifies a standalone calibration point table, optionally with one ore more event tables
        /// behind it. In either case, a standalone CP table will be tagged with an LrsID.
        /// </summary>
        CalibrationPoint,
        /// <summary>
        /// Identifies an intersection class, which is basically an event table with two routeId fields.
        /// </summary>
        IntersectionClass,
        /// <summary>
        /// Used as an initializer, or when types of object being processed can be any type listed above.
        /// NOTE: Networkhelper C# and VB APIs may no longer rely on this type, but legacy code may still.
        /// So, do NOT remove this type.
        /// </summary>
        None,
        /// <summary>
        /// Identifies a static route feature class; counted together with Route where route locks apply.
        /// </summary>
        StaticRoute,
        Intersection = IntersectionClass,
        NetworkFeatureClass = Network,
        Route = Network,
        RouteEvent = Event,
        // Other names of the same tables: events, route (network) layers, calibration points,
        // intersections and centerlines (the spatial layer, which has no dates).
        EventType = Event,
        RtLrsType = Network,
        Line = Network,
        CalibrationPoints = CalibrationPoint,
        PointEvent = CalibrationPoint,
        IntersectionEvent = IntersectionClass,
        SpatialLayer = Centerline,
        RouteSystem = Centerline,
        DynamicSegmentation = Centerline,
        // The layer bound to the centerlines, which carries no date filter.
        BoundEvent = Centerline,
        // A layer of no LRS table, as GetLrsProperties answers for it.
        BusinessThemeLayer = None,
    }

    /// <summary>
    /// Identifies expected error conditions when retrieving shape information for an event.
    /// </summary>
    public enum LocatingError
    {
        /// <summary>
        /// LOCATING_OK is 0 and the others count upward by declaration order, so new codes go at
        /// the end.
        /// </summary>
        LOCATING_OK,
        LOCATING_E_INVALIDRID,
        LOCATING_E_INVALIDMEASURE,
        LOCATING_E_CANT_FIND_ROUTE,
        LOCATING_E_ROUTE_SHAPE_EMPTY,
        LOCATING_E_CANT_FIND_LOCATION,
        LOCATING_E_CANT_FIND_EXTENT,
        LOCATING_E_FROM_PARTIAL_MATCH,
        LOCATING_E_TO_PARTIAL_MATCH,
        LOCATING_E_ROUTE_MS_NULL,
        LOCATING_E_ROUTE_NOT_MAWARE,
        LOCATING_E_FROM_TO_PARTIAL_MATCH,
        LOCATING_E_MULTIPLE_LOCATION,
        LOCATING_E_NULL_EXTENT,
        LOCATING_E_CANT_FIND_PARENT_EVENT,
        LOCATING_E_PARENT_EVENT_INVALID_MEASURE,
        LOCATING_E_PARENT_EVENT_INVALID_LENGTH,
        LOCATING_E_INVALID_XY_LOCATION,
        LOCATING_E_INVALID_REFERENT_METHOD,
        LOCATING_E_FROM_REFERENT_NOT_FOUND,
        LOCATING_E_TO_REFERENT_NOT_FOUND,
        LOCATING_E_FROM_TO_REFERENTS_NOT_FOUND,
        LOCATING_E_INVALID_DATES,
        LOCATING_E_INVALID_LINE_ID,
        LOCATING_E_DIFFERENT_LINE_IDS,
        LOCATING_E_INVALID_LINE_ORDER,
        LOCATING_E_REVERSED_LINE_ORDER,
        // Other names of one code: ToString() may give any of them, so the resources hold the
        // code's text under each of its names.
        NoLocatingError = LOCATING_OK,
        None = LOCATING_OK,
        NoError = LOCATING_OK,
        // The measure translation codes of the data validation tools follow the locating codes,
        // so no two errors share a value.
        InvalidMeasure = LOCATING_E_REVERSED_LINE_ORDER + 1,
        InvalidRouteId,
        PolylineIsNotMSimple,
        ArcGisReportedNoErrors,
        AdvancedLrsInvalidResponse,
        AmbiguousMeasureTranslation,
        MeasureTranslationFailed,
        OidWithNullOrEmptyGeometry,
        OidWithNonMawareGeometry,
        OidWithNanMeasure,
        OidToMeasureOutsideRoute,
        OidMeasuresOutsideRouteFrom,
        OidFromMeasureOutsideRoute,
        RouteIdNotFound,
        SourceRouteIdNotFound,
        SourceRouteMeasureOutsideRouteExtent,
        SourceRouteNotCalibrated,
        RouteGeometryUnavailable = LOCATING_E_ROUTE_SHAPE_EMPTY,
        PartialMatchWithGaps = SourceRouteNotCalibrated + 1,
        PartialMatchForFromMeasure = LOCATING_E_FROM_PARTIAL_MATCH,
        PartialMatchForToMeasure = LOCATING_E_TO_PARTIAL_MATCH,
        PartialMatchForFromAndToMeasures = LOCATING_E_FROM_TO_PARTIAL_MATCH,
        // The feature changed handlers' name of the code they mean.
        RouteNotFound = LOCATING_E_CANT_FIND_ROUTE,
        // The feature changed handlers' own errors, each with its own text: values of their own
        // after the measure translation codes.
        CantLocRouteId = PartialMatchWithGaps + 1,
        MissingInput,
        GpsNoRouteId,
        NoRouteId,
        GPSVertexInvalid,
        NoRangesForRoute,
        NoMeasureForDateRange,
        FromEventRouteNotFound,
        GpsMissingRequiredOffset,
        NonGeocodeableLocation,
        NotInitializedTemporal,
    }

    /// <summary>
    /// Different types of relational operators used while setting priorities on Routes. This is
    /// specifically used in conjunction with the RoutePriority class.
    /// </summary>
    /// <seealso cref="T:ESRI.Solutions.AdvancedLRS.Core.Utils.RoutePriority"/>
    public enum RoutePriorityRelationalOperator
    {
        /// <summary>
        /// Starts at 1, so Lesser is 2 and a default-initialized value of 0 names no operator.
        /// </summary>
        Greater = 1,
        Lesser,
        Highest = Greater,
        Minimum = Lesser
    }

    /// <summary>
    /// Different types of orders in which route priorities may apply.
    /// </summary>
    public enum RoutePriorityOrderType
    {
        /// <summary>
        /// Starts at 1, so 0 names no order type.
        /// </summary>
        Alphanumeric = 1,
        Numeric = 2,
        Alpha = Alphanumeric
    }

}

namespace ESRI.Solutions.AdvancedLRS.Core.Utils
{
    /// <summary>
    /// Represents the supported tool boxes.
    /// "None" is used as the default and to indicate an unknown toolbox if the tool class is 
    /// initialized with a different toolbox.
    /// </summary>
    public enum ProductType
    {
        /// <summary>
        /// None (0) is also what an unrecognized toolbox resolves to.
        /// </summary>
        None = 0,
        RoadsAndHighways = 1,
        Pipelines = 2,
        Designer,
        // Other product types the parts test for; GetProductType answers none of them.
        Runtime,
        EngineOnly,
        Engine,
        EngineDeveloper,
        ArcGISPro,
        Core,
        ArcView,
        Enterprise,
        EnterpriseGeodatabase,
        Desktop,
        ArcMap,
        Server,
        Smallworld,
        EsriLRM,
    }

    /// <summary>
    /// Different types of support options used to refer to whether a particular feature like Id
    /// Route name, linear referencing system is not supported, optionally supported or required
    /// to be supported.
    /// </summary>
    public enum SupportTypes
    {
        /// <summary>
        /// Not_Supported is 0, so a zero or unset value means not supported.
        /// </summary>
        Not_Supported = 0,
        Optional,
        Required,
        // The installer's values for the guid generated route id: supported on the server only,
        // or in the desktop as well.
        ServerFull,
        DesktopFull,
        NotSupported = Not_Supported
    }
}
