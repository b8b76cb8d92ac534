using System;
using ESRI.Solutions.AdvancedLRS.Core.Utils;



namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// ActivityTypes
    /// This denotes the type of object that is being referenced within the code and also the
    /// image list used by the this.images object
    /// </summary>
    public enum ActivityTypes
    {
        /// <summary>
        /// Activity to create route
        /// </summary>
        [LocalizedDescription("CreateRoute", typeof(Properties.Resources))]
        CreateRoute = 1,

        /// <summary>
        /// Activity to calibrate route
        /// </summary>
        [LocalizedDescription("CalibrateRoute", typeof(Properties.Resources))]
        CalibrateRoute,

        /// <summary>
        /// Activity to reverse route
        /// </summary>
        [LocalizedDescription("ReverseRoute", typeof(Properties.Resources))]
        ReverseRoute,

        /// <summary>
        /// Activity to retire route
        /// </summary>
        [LocalizedDescription("RetireRoute", typeof(Properties.Resources))]
        RetireRoute,

        /// <summary>
        /// Activity to extend route
        /// </summary>
        [LocalizedDescription("ExtendRoute", typeof(Properties.Resources))]
        ExtendRoute,

        /// <summary>
        /// Activity to reassign route
        /// </summary>
        [LocalizedDescription("ReassignRoute", typeof(Properties.Resources))]
        ReassignRoute,

        /// <summary>
        /// Real-align Route 
        /// </summary>
        [LocalizedDescription("RealignRoute", typeof(Properties.Resources))]
        RealignRoute,

        /// <summary>
        /// Re-align overlapping route
        /// </summary>
        [LocalizedDescription("RealignOverlappingRoute", typeof(Properties.Resources))]
        RealignOverlap = RealignRoute + 2,

        /// <summary>
        /// Cartographic-align Route 
        /// </summary>
        [LocalizedDescription("CartographicRealignRoute", typeof(Properties.Resources))]
        CartoRealignRoute = RealignOverlap + 3,

        /// <summary>
        /// Load routes from a source geometry (SegmentFeatureClass, what) and an alignment route id field (IdRelateField, where)
        /// </summary>
        [LocalizedDescription("LoadRoute", typeof(Properties.Resources))] LoadRoute,

        /// <summary>
        /// Retiring an event: an event edit, not a route edit, so the event behavior rules never
        /// list it.
        /// </summary>
        RetireEvent
    }

    // Retyped manually because ITable.DBMS was marked as deprecated, and 
    // user scripts may assume the enum in Geodatabase.idl is reliable.
    public enum DBMSType
    {
        /// <summary>
        /// Every value is written out because code and scripts compare these numbers. Adding,
        /// removing or reordering a member must not shift any existing value.
        /// </summary>
        SDE_Unknown = 0,
        SDE_Oracle = 1,
        SDE_Informix = 2,
        SDE_SQLServer = 3,
        SDE_DB2 = 4,
        SDE_PostgreSQL = 5,
        /// <summary>
        /// Values 6 to 9 follow the SDE values and precede the OLE DB group, which runs from 10 to
        /// 21.
        /// </summary>
        PGDB        = 6,
        FileGDB     = 7,
        Shapefile   = 8,
        Coverage    = 9,
        OLEDB_Unknown       = 10,
        OLEDB_Oracle        = 11,
        OLEDB_Informix      = 12,
        OLEDB_SQLServerMobile   = 13,
        OLEDB_SQLServer2000     = 14,
        OLEDB_SQLServer2005     = 15,
        OLEDB_SQLServer2008     = 16,
        OLEDB_DB2               = 17,
        OLEDB_Postgre           = 18,
        OLEDB_Office            = 19,
        OLEDB_Office2007        = 20,
        OLEDB_Access            = 21,   
        SDC                     = 22,
        InMemory                = 23,
        /// <summary>
        /// Unknown = 24 is distinct from SDE_Unknown = 0 and OLEDB_Unknown = 10. A check for an
        /// unknown type has to test all three.
        /// </summary>
        Unknown                 = 24,
        /// <summary>
        /// SAP HANA, an enterprise database; GetDBMSType does not tell it apart (it answers SDE_Unknown).
        /// </summary>
        SAPHANA                 = 25,
        /// <summary>
        /// The enterprise databases by their own names, with the values of their SDE_ members.
        /// </summary>
        Oracle                  = SDE_Oracle,
        Informix                = SDE_Informix,
        SQLServer               = SDE_SQLServer,
        DB2                     = SDE_DB2,
        PostgreSQL              = SDE_PostgreSQL,
        /// <summary>
        /// The last of the SDE values: RegisterDatasetAsVersioned registers datasets of the types up to it.
        /// </summary>
        SqlServer               = SDE_PostgreSQL
    }

    // NOTE: To Keep in synch with EventDirectionInfo.cs class
    /// <summary>
    /// Event Behavior that can set as inputs to define how event measures should act when the route is changed.
    /// </summary>
    public enum EventBehaviorType
    {
        /// <summary>
        /// Event measures change routinely, there is nothing special in this case.
        /// Apply when route is extended, shortened, shifted.
        /// </summary>
        EventMeasureChanges = 1,

        /// <summary>
        /// Event measures do not change, or they should have to if using conventional ALRS system.
        /// Apply when route is retired or route is changed to accommodate new geometry.
        /// </summary>
        EventMeasureConstant,

        /// <summary>
        /// Retire the events along with the event route that spawned them 
        /// so that events do not show up in selection queries for future events.
        /// Apply when route gets retired.
        /// </summary>
        EventRetires,

        /// <summary>
        /// Reassign the events to the old or new route identifier.  Often, multiple events are located
        /// on two or more routes that are to stay intact, but one or more route id attributes
        /// changed for the route that "owned" the events initially, keep them in the system by
        /// reassigning them (via UID) to a different route id, even if the event measures remain
        /// constant.
        /// </summary>
        /// <remarks>
        /// Apply when event route retires and there exist times when both routes should contain event,
        /// or even the case where you might want to extend the old, retired event overlay to the new
        /// route historically - therefore, this should be set as a parameter that is essentially optional.
        /// </remarks>
        EventIsReassigned,

        /// <summary>
        /// Apply GPS/Attribute offset to original event, but not to any event that spans the reference.
        /// Use this option when an event is located on a route incident to a referenced during the spawning edits
        /// and you desire that both events (original and referenced) stay intact - for example, you desire an
        /// event retires control point to stay intact even when a county route that is referenced is realigned.
        /// If no override parameter is set then the event is simply retired whether bisected or directly referenced.
        /// </summary>
        /// <remarks>
        /// Apply when route is realigned or cartographically realigned to account for a referent
        /// that bisects the event.  By default the event retires.
        /// </remarks>
        HonorReferentLocation,

        
        /// <summary>
        /// Apply GPS/Attribute offset to original event and also to any event that spans the reference.
        /// Use this option when an event is located on a route incident to a referenced during the spawning edits
        /// and you desire that both events (original and referenced) stay intact and that the offset values returned
        /// in the story are duplicated for the bisecting event. Otherwise, by default, the bisected events are extracted
        /// and shifted outboard of the reference which may be undesirable.
        /// </summary>
        /// <remarks>
        /// Apply when route is realigned or cartographically realigned to account for a referent
        /// that bisects the event.  By default the event is split per standard procedures and extracted.
        /// </remarks>
        HonorRouteMeasure,

        /// <summary>
        /// Cover represents an event behavior for geojson
        /// </summary>
        EventCover,

        // Behaviors of events when edits are applied to the routes.
        /// <summary>
        /// Event measures are modified and the events are realigned to their stored referent locations.
        /// </summary>
        ModifyMAndRealign,

        /// <summary>
        /// Event measures are modified and the events are clipped to the route.
        /// </summary>
        ModifyMAndClip,

        /// <summary>
        /// Events that undershoot or overshoot the edited route are clipped to it.
        /// </summary>
        ClipUndershotAndOvershot,

        // The behaviors by the names of the rules' texts (StayPut, Move, Retire, Snap, Cover).
        StayPut = EventMeasureChanges,
        Default = EventMeasureChanges,
        MaintainSegment = EventMeasureChanges,
        Move = EventMeasureConstant,
        Retire = EventRetires,
        Snap = EventIsReassigned,
        Cover = EventCover
    }

    /// <summary>
    /// Values 0-5 come in 2D/3D pairs, with even values 2D and odd values 3D. For example,
    /// GEOMETRY_LENGTH_2D = 2 and GEOMETRY_LENGTH_3D = 3. INTERPOLATE_EXISTING = 6 has no 2D/3D
    /// variant.
    /// </summary>
    public enum EnumCalibrationPointMeasureCalculationMethod
    {
        M_ON_ROUTE_2D = 0,
        M_ON_ROUTE_3D = 1,
        GEOMETRY_LENGTH_2D = 2,
        GEOMETRY_LENGTH_3D = 3,
        ATTRIBUTE_FIELDS_2D = 4,
        ATTRIBUTE_FIELDS_3D = 5,
        INTERPOLATE_EXISTING = 6,
        Geometry,
        Attribute,
        TotalRouteMeasure,
        TotalCalibratedRouteMeasure,
        TotalMeasuredDistance2D,
        TotalMeasuredDistance3D,
        TotalMeasuredDistance4D,
    }

    /// <summary>
    /// The values widen in scope. 0 updates nothing, 1 updates only the end calibration points and
    /// 2 updates every existing calibration point.
    /// </summary>
    public enum EnumCalibrationPointUpdateMethod
    {
        UPDATE_NONE = 0,
        UPDATE_END_CALIBRATION_POINTS_ONLY = 1,
        UPDATE_ALL_EXISTING_CALIBRATION_POINTS = 2,
        MoveFeatures,
    }

    /// <summary>
    /// These numbers differ from GapCalibrationType for the same options. ADDING_INCREMENT is 0
    /// here but AddingIncrement is 1 there, and STEPPING_INCREMENT is 2 here but SteppingIncrement
    /// is 0 there. Convert between the two enums by name, never by casting the number.
    /// </summary>
    public enum EnumCalibrationGeometryGaps
    {
        // Other names of the Update Calibration Points tool's Summation and Increment options.
        // Mono's ToString gives, of two names of one value, the one its binary search over the
        // names sorted by value (declaration order kept) meets; declared first, these two leave
        // the tool's names shown. A member added here can change which name it meets.
        Continue = Summation,
        Stop = Increment,
        ADDING_INCREMENT = 0,
        ADDING_EUCLIDEAN_DISTANCE = 1,
        STEPPING_INCREMENT = 2,
        Summation,
        Increment,
        Ignore,

        /// <summary>
        /// Gaps interpolated: a value of its own, which no option of the tool sets; calibrated as
        /// Ignore.
        /// </summary>
        Interpolate,
    }

    /// <summary>
    /// Only AddingEuclideanDistance has the same name in both gap enums, and its number still
    /// differs: 2 here, 1 in EnumCalibrationGeometryGaps.
    /// </summary>
    public enum GapCalibrationType
    {
        /// <summary>
        /// Apply gaps using a user defined stepping value.
        /// </summary>
        SteppingIncrement = 0,

        /// <summary>
        /// Apply gaps using a user defined value added to every stepping value.
        /// </summary>
        AddingIncrement = 1,

        /// <summary>
        /// Apply gaps using a user defined value added to the computed Euclidean distance.
        /// </summary>
        AddingEuclideanDistance = 2,

        /// <summary>
        /// Gaps add nothing to the measure (the Ignore option of the Update Calibration Points tool).
        /// </summary>
        Ignore,

        // Settings of their own, which no network has (a network has one of the three types
        // above): the branches that test for them are not taken.
        /// <summary>
        /// A network whose gaps are calibrated (as the length of an added route event asks).
        /// </summary>
        Active,

        /// <summary>
        /// An extension before the route's start overlaps the old measures by its length.
        /// </summary>
        Overlapped,

        /// <summary>
        /// A reassigned stretch takes the gap out of its own measure range.
        /// </summary>
        Proportional,

        /// <summary>
        /// The existing measures are kept; the gap is not taken off a section's range.
        /// </summary>
        KeepExistingMeasures,

        // Other names of the three network types, as the callers name them. Nothing shows or
        // lists this enum's names; the network's XML keeps the first name of each value.
        Square = SteppingIncrement,
        Concatenated = SteppingIncrement,
        None = SteppingIncrement,
        StayPut = SteppingIncrement,
        UseOffsetOnly = SteppingIncrement,
        Fixed = SteppingIncrement,
        ShiftingOff = SteppingIncrement,
        Measure = AddingIncrement,
        DistanceBasedWithGap = AddingIncrement,
        InterpolateAndUseOffset = AddingIncrement,
        USE_CURVATURE = AddingIncrement,
        PreserveOnMap = AddingEuclideanDistance,
        DistanceBased = AddingEuclideanDistance,
        InterpolateNoOffset = AddingEuclideanDistance,
        EXTRAPOLATE_TO_MEAN = AddingEuclideanDistance,
        NoCalibrationPoint = AddingEuclideanDistance,
        EuclideanDistance = AddingEuclideanDistance,
        AdjustExistingMeasures = AddingEuclideanDistance,
        // The core types of the Update Calibration Points tool's gap options by their other names
        // (Continue, Stop, Interpolate): Summation, Increment, Ignore.
        Overshoot = AddingEuclideanDistance,
        Stop = AddingIncrement,
        Interpolate = Ignore,
    }

    /// <summary>
    /// 0 follows the digitized direction of the geometry and 1 follows the measure direction.
    /// </summary>
    public enum EnumCalibrationDirection
    {
        DIGITIZED_DIRECTION = 0,
        MEASURE_DIRECTION = 1,
        FromMeasure,
        ToMeasure,
    }

    /// <summary>
    /// Connected to the cboReferenceMethod
    /// </summary>
    public enum EventReferenceOffsetType
    {
        /// <summary>
        /// No accommodation to shift events; 
        /// </summary>
        NoOffset = 0,

        /// <summary>
        /// Shift events by using the gps heading derived from pair calibration points or 
        /// sampled at regular intervals (unsupported)
        /// </summary>
        GPSOffset,

        /// <summary>
        /// Shift the event according to the accommodation method 
        /// nominal offset, maximum displacement, or units from endpoint
        /// </summary>
        OffsetFromEvent,

        /// <summary>
        /// Shift the event according to the offset found in the temporally matched point event FC (offset, offset_direction) 
        /// </summary>
        OffsetFromPointFC,

        /// <summary>
        /// Shift the event according to the value found in the measure field in the network routes table
        /// </summary>
        Station,
        lrcsmMeasure,
        lrcsmNormalizedMeasure,

        /// <summary>
        /// The offset method is chosen automatically; like Station, it needs the measure field
        /// </summary>
        Auto,

        // Other names of the same offset types.
        None = NoOffset,
        LineAndOffset = Station,
        FeatureClass = OffsetFromPointFC,
        // Events placed by their own (from/to) measures along the route.
        EventMeasures = NoOffset,
        FromToMeasure = NoOffset,
        Linear = NoOffset,
        Route = NoOffset,
        Undefined = NoOffset,
        Along = NoOffset,
        Measure = NoOffset,
        Negative = NoOffset,
        Locational = NoOffset,
        Offset = NoOffset,
        Chainage = NoOffset,
        Single = NoOffset,
        // Stationed events.
        ReferenceMeasures = Station,
        StationingReferentialOffsets = Station,
        SourceFeature = Station,
        // The three reference-offset types.
        GpsMeasure = GPSOffset,
        StationOffsetSpecified = GPSOffset,
        AbsoluteOffset = GPSOffset,
        Special = OffsetFromEvent,
        StationOffsetNotSpecified = OffsetFromEvent,
        OffsetFromPoint = OffsetFromPointFC,
        PositiveOne = OffsetFromPointFC,
        PercentageOffset = OffsetFromPointFC,

        /// <summary>
        /// Plain line event, not shifted by any offset
        /// </summary>
        LineEvent = Auto + 1,
    }

    /// <summary>
    /// These are const strings, so their values are compiled into every assembly that uses them. A
    /// change here takes effect there only after those assemblies are rebuilt.
    /// </summary>
    public static class DefaultTableNames
    {
        public const string CenterlineFeatureClassName = "Centerline";
        public const string CalibrationPointFeatureClassName = "Calibration_Point";
        public const string RedlineFeatureClassName = "Redline";
        public const string RouteTableName = "Route";
        public const string CenterlineSequenceTableName = "Centerline_Sequence";
        
    }
}
