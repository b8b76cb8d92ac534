namespace ESRI.Solutions.AdvancedLRS.Core.Properties {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ESRI.Solutions.AdvancedLRS.Core.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AbbreviationValue {
            get {
                return ResourceManager.GetString("AbbreviationValue", resourceCulture);
            }
        }
        
        public static string AliasValue {
            get {
                return ResourceManager.GetString("AliasValue", resourceCulture);
            }
        }
        
        public static string Alphanumeric {
            get {
                return ResourceManager.GetString("Alphanumeric", resourceCulture);
            }
        }
        
        public static string ALRSMetadataOldFormat {
            get {
                return ResourceManager.GetString("ALRSMetadataOldFormat", resourceCulture);
            }
        }
        
        public static string ALRSRouteFeatureClass {
            get {
                return ResourceManager.GetString("ALRSRouteFeatureClass", resourceCulture);
            }
        }
        
        public static string BinaryLargeObject {
            get {
                return ResourceManager.GetString("BinaryLargeObject", resourceCulture);
            }
        }
        
        public static string CalculatingNumberOfFeatures {
            get {
                return ResourceManager.GetString("CalculatingNumberOfFeatures", resourceCulture);
            }
        }
        
        public static string CalibrateActivityLabel {
            get {
                return ResourceManager.GetString("CalibrateActivityLabel", resourceCulture);
            }
        }
        
        public static string CalibratedPortationValue {
            get {
                return ResourceManager.GetString("CalibratedPortationValue", resourceCulture);
            }
        }
        
        public static string CalibrateRoute {
            get {
                return ResourceManager.GetString("CalibrateRoute", resourceCulture);
            }
        }
        
        public static string CalibrationPointFeatureClassIsNotSetUpProperly {
            get {
                return ResourceManager.GetString("CalibrationPointFeatureClassIsNotSetUpProperly", resourceCulture);
            }
        }
        
        public static string CalibrationPointsGenerationNotCompleted {
            get {
                return ResourceManager.GetString("CalibrationPointsGenerationNotCompleted", resourceCulture);
            }
        }
        
        public static string CalibrationPointTemporalValues {
            get {
                return ResourceManager.GetString("CalibrationPointTemporalValues", resourceCulture);
            }
        }
        
        public static string CancelButtonPressed {
            get {
                return ResourceManager.GetString("CancelButtonPressed", resourceCulture);
            }
        }
        
        public static string Canceled {
            get {
                return ResourceManager.GetString("Canceled", resourceCulture);
            }
        }
        
        public static string Cancelling {
            get {
                return ResourceManager.GetString("Cancelling", resourceCulture);
            }
        }
        
        public static string CannotAccessCaliabrationPoint {
            get {
                return ResourceManager.GetString("CannotAccessCaliabrationPoint", resourceCulture);
            }
        }
        
        public static string CannotAccessTable {
            get {
                return ResourceManager.GetString("CannotAccessTable", resourceCulture);
            }
        }
        
        public static string CannotCreateAnObjectFromIRow {
            get {
                return ResourceManager.GetString("CannotCreateAnObjectFromIRow", resourceCulture);
            }
        }
        
        public static string CannotFindALRSNetworkWithId {
            get {
                return ResourceManager.GetString("CannotFindALRSNetworkWithId", resourceCulture);
            }
        }
        
        public static string CannotFindField {
            get {
                return ResourceManager.GetString("CannotFindField", resourceCulture);
            }
        }
        
        public static string CannotFindFields {
            get {
                return ResourceManager.GetString("CannotFindFields", resourceCulture);
            }
        }
        
        public static string CannotOpenEventDataset {
            get {
                return ResourceManager.GetString("CannotOpenEventDataset", resourceCulture);
            }
        }
        
        public static string CannotOpenTable {
            get {
                return ResourceManager.GetString("CannotOpenTable", resourceCulture);
            }
        }
        
        public static string CannotOpenTableFromWorkspace {
            get {
                return ResourceManager.GetString("CannotOpenTableFromWorkspace", resourceCulture);
            }
        }
        
        public static string CantLocRouteId {
            get {
                return ResourceManager.GetString("CantLocRouteId", resourceCulture);
            }
        }
        
        public static string CartographicRealignRoute {
            get {
                return ResourceManager.GetString("CartographicRealignRoute", resourceCulture);
            }
        }
        
        public static string Centerline {
            get {
                return ResourceManager.GetString("Centerline", resourceCulture);
            }
        }
        
        public static string CenterlineSequence {
            get {
                return ResourceManager.GetString("CenterlineSequence", resourceCulture);
            }
        }
        
        public static string CommittingEdits {
            get {
                return ResourceManager.GetString("CommittingEdits", resourceCulture);
            }
        }
        
        public static string ComparingIntersections {
            get {
                return ResourceManager.GetString("ComparingIntersections", resourceCulture);
            }
        }
        
        public static string ConflictingLockDetails {
            get {
                return ResourceManager.GetString("ConflictingLockDetails", resourceCulture);
            }
        }
        
        public static string CreateEventFeatureClassError {
            get {
                return ResourceManager.GetString("CreateEventFeatureClassError", resourceCulture);
            }
        }
        
        public static string CreateIntersectionsSurrogateVersion {
            get {
                return ResourceManager.GetString("CreateIntersectionsSurrogateVersion", resourceCulture);
            }
        }
        
        public static string CreateRoute {
            get {
                return ResourceManager.GetString("CreateRoute", resourceCulture);
            }
        }
        
        public static string CreatingIntersectionFeatureClass {
            get {
                return ResourceManager.GetString("CreatingIntersectionFeatureClass", resourceCulture);
            }
        }
        
        public static string CreatingNetwork {
            get {
                return ResourceManager.GetString("CreatingNetwork", resourceCulture);
            }
        }
        
        public static string DataObjectsFeatureClassTableIsNull {
            get {
                return ResourceManager.GetString("DataObjectsFeatureClassTableIsNull", resourceCulture);
            }
        }
        
        public static string Date {
            get {
                return ResourceManager.GetString("Date", resourceCulture);
            }
        }
        
        public static string DateLocked {
            get {
                return ResourceManager.GetString("DateLocked", resourceCulture);
            }
        }
        
        public static string DeletingIntersections {
            get {
                return ResourceManager.GetString("DeletingIntersections", resourceCulture);
            }
        }
        
        public static string DoublePrecisionNumber {
            get {
                return ResourceManager.GetString("DoublePrecisionNumber", resourceCulture);
            }
        }
        
        public static string EarlierLastInvokedTimeNeed {
            get {
                return ResourceManager.GetString("EarlierLastInvokedTimeNeed", resourceCulture);
            }
        }
        
        public static string EarlierLastLRSTimeNeed {
            get {
                return ResourceManager.GetString("EarlierLastLRSTimeNeed", resourceCulture);
            }
        }
        
        public static string EmptyRouteGeometry {
            get {
                return ResourceManager.GetString("EmptyRouteGeometry", resourceCulture);
            }
        }
        
        public static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        public static string ErrorOccuredValue {
            get {
                return ResourceManager.GetString("ErrorOccuredValue", resourceCulture);
            }
        }
        
        public static string EsriGlobalID {
            get {
                return ResourceManager.GetString("EsriGlobalID", resourceCulture);
            }
        }
        
        public static string Event {
            get {
                return ResourceManager.GetString("Event", resourceCulture);
            }
        }
        
        public static string EventName {
            get {
                return ResourceManager.GetString("EventName", resourceCulture);
            }
        }
        
        public static string EventNotBelongToLRSNetwork {
            get {
                return ResourceManager.GetString("EventNotBelongToLRSNetwork", resourceCulture);
            }
        }
        
        public static string EventsFieldIsNotSet {
            get {
                return ResourceManager.GetString("EventsFieldIsNotSet", resourceCulture);
            }
        }
        
        public static string EventTableIsNotSetUpProperly {
            get {
                return ResourceManager.GetString("EventTableIsNotSetUpProperly", resourceCulture);
            }
        }
        
        public static string ExtendRoute {
            get {
                return ResourceManager.GetString("ExtendRoute", resourceCulture);
            }
        }
        
        public static string FactoryCodeValue {
            get {
                return ResourceManager.GetString("FactoryCodeValue", resourceCulture);
            }
        }
        
        public static string FalseMUnitsValues {
            get {
                return ResourceManager.GetString("FalseMUnitsValues", resourceCulture);
            }
        }
        
        public static string FalseXYUnitsValues {
            get {
                return ResourceManager.GetString("FalseXYUnitsValues", resourceCulture);
            }
        }
        
        public static string FalseZUnitsValues {
            get {
                return ResourceManager.GetString("FalseZUnitsValues", resourceCulture);
            }
        }
        
        public static string FeatureClassAlreadyExists {
            get {
                return ResourceManager.GetString("FeatureClassAlreadyExists", resourceCulture);
            }
        }
        
        public static string FeatureClassIsNotSetUpProperly {
            get {
                return ResourceManager.GetString("FeatureClassIsNotSetUpProperly", resourceCulture);
            }
        }
        
        public static string FeatureClassIsNullOrFieldNotValid {
            get {
                return ResourceManager.GetString("FeatureClassIsNullOrFieldNotValid", resourceCulture);
            }
        }
        
        public static string FeatureClassNameEmpty {
            get {
                return ResourceManager.GetString("FeatureClassNameEmpty", resourceCulture);
            }
        }
        
        public static string Feet {
            get {
                return ResourceManager.GetString("Feet", resourceCulture);
            }
        }
        
        public static string FieldIsNotSetUpProperly {
            get {
                return ResourceManager.GetString("FieldIsNotSetUpProperly", resourceCulture);
            }
        }
        
        public static string FieldMapping {
            get {
                return ResourceManager.GetString("FieldMapping", resourceCulture);
            }
        }
        
        public static string FieldsNotSetupProperly {
            get {
                return ResourceManager.GetString("FieldsNotSetupProperly", resourceCulture);
            }
        }
        
        public static string FieldsNotSpecified {
            get {
                return ResourceManager.GetString("FieldsNotSpecified", resourceCulture);
            }
        }
        
        public static string FromDateFieldNotSet {
            get {
                return ResourceManager.GetString("FromDateFieldNotSet", resourceCulture);
            }
        }
        
        public static string FromEventRouteNotFound {
            get {
                return ResourceManager.GetString("FromEventRouteNotFound", resourceCulture);
            }
        }
        
        public static string FromOrToDateFieldNotValid {
            get {
                return ResourceManager.GetString("FromOrToDateFieldNotValid", resourceCulture);
            }
        }
        
        public static string FromOrToMeasureFieldNotValid {
            get {
                return ResourceManager.GetString("FromOrToMeasureFieldNotValid", resourceCulture);
            }
        }
        
        public static string GdbDataObjectIsNotSet {
            get {
                return ResourceManager.GetString("GdbDataObjectIsNotSet", resourceCulture);
            }
        }
        
        public static string GDBWokspaceNotVersioned {
            get {
                return ResourceManager.GetString("GDBWokspaceNotVersioned", resourceCulture);
            }
        }
        
        public static string GenerateForRouteError {
            get {
                return ResourceManager.GetString("GenerateForRouteError", resourceCulture);
            }
        }
        
        public static string Geometry {
            get {
                return ResourceManager.GetString("Geometry", resourceCulture);
            }
        }
        
        public static string GeometryNotFound {
            get {
                return ResourceManager.GetString("GeometryNotFound", resourceCulture);
            }
        }
        
        public static string GettingOldAndSettingNewCenterlineIDsFeatureClass {
            get {
                return ResourceManager.GetString("GettingOldAndSettingNewCenterlineIDsFeatureClass", resourceCulture);
            }
        }
        
        public static string GettingOldAndSettingNewCenterlineIDsTable {
            get {
                return ResourceManager.GetString("GettingOldAndSettingNewCenterlineIDsTable", resourceCulture);
            }
        }
        
        public static string GloballyUniqueIdentifier {
            get {
                return ResourceManager.GetString("GloballyUniqueIdentifier", resourceCulture);
            }
        }
        
        public static string GpsMissingRequiredOffset {
            get {
                return ResourceManager.GetString("GpsMissingRequiredOffset", resourceCulture);
            }
        }
        
        public static string GpsNoRouteId {
            get {
                return ResourceManager.GetString("GpsNoRouteId", resourceCulture);
            }
        }
        
        public static string GPSVertexInvalid {
            get {
                return ResourceManager.GetString("GPSVertexInvalid", resourceCulture);
            }
        }
        
        public static string Greater {
            get {
                return ResourceManager.GetString("Greater", resourceCulture);
            }
        }
        
        public static string HasMPrecisionValue {
            get {
                return ResourceManager.GetString("HasMPrecisionValue", resourceCulture);
            }
        }
        
        public static string HasXYPrecisionValue {
            get {
                return ResourceManager.GetString("HasXYPrecisionValue", resourceCulture);
            }
        }
        
        public static string HasZPrecisionValue {
            get {
                return ResourceManager.GetString("HasZPrecisionValue", resourceCulture);
            }
        }
        
        public static string InsufficientPermissionsToCreateTable {
            get {
                return ResourceManager.GetString("InsufficientPermissionsToCreateTable", resourceCulture);
            }
        }
        
        public static string Integer {
            get {
                return ResourceManager.GetString("Integer", resourceCulture);
            }
        }
        
        public static string Intersection {
            get {
                return ResourceManager.GetString("Intersection", resourceCulture);
            }
        }
        
        public static string IntersectionsUpdateConflictingLockExists {
            get {
                return ResourceManager.GetString("IntersectionsUpdateConflictingLockExists", resourceCulture);
            }
        }
        
        public static string LayerNameEditorTrackingDisabled {
            get {
                return ResourceManager.GetString("LayerNameEditorTrackingDisabled", resourceCulture);
            }
        }
        
        public static string LayerNameEditorTrackingEnabled {
            get {
                return ResourceManager.GetString("LayerNameEditorTrackingEnabled", resourceCulture);
            }
        }
        
        public static string Lesser {
            get {
                return ResourceManager.GetString("Lesser", resourceCulture);
            }
        }
        
        public static string LoadRoute {
            get {
                return ResourceManager.GetString("LoadRoute", resourceCulture);
            }
        }
        
        public static string LOCATING_E_CANT_FIND_EXTENT {
            get {
                return ResourceManager.GetString("LOCATING_E_CANT_FIND_EXTENT", resourceCulture);
            }
        }
        
        public static string LOCATING_E_CANT_FIND_LOCATION {
            get {
                return ResourceManager.GetString("LOCATING_E_CANT_FIND_LOCATION", resourceCulture);
            }
        }
        
        public static string LOCATING_E_CANT_FIND_PARENT_EVENT {
            get {
                return ResourceManager.GetString("LOCATING_E_CANT_FIND_PARENT_EVENT", resourceCulture);
            }
        }
        
        public static string LOCATING_E_CANT_FIND_ROUTE {
            get {
                return ResourceManager.GetString("LOCATING_E_CANT_FIND_ROUTE", resourceCulture);
            }
        }
        
        public static string LOCATING_E_DIFFERENT_LINE_IDS {
            get {
                return ResourceManager.GetString("LOCATING_E_DIFFERENT_LINE_IDS", resourceCulture);
            }
        }
        
        public static string LOCATING_E_FROM_PARTIAL_MATCH {
            get {
                return ResourceManager.GetString("LOCATING_E_FROM_PARTIAL_MATCH", resourceCulture);
            }
        }
        
        public static string LOCATING_E_FROM_REFERENT_NOT_FOUND {
            get {
                return ResourceManager.GetString("LOCATING_E_FROM_REFERENT_NOT_FOUND", resourceCulture);
            }
        }
        
        public static string LOCATING_E_FROM_TO_PARTIAL_MATCH {
            get {
                return ResourceManager.GetString("LOCATING_E_FROM_TO_PARTIAL_MATCH", resourceCulture);
            }
        }
        
        public static string LOCATING_E_FROM_TO_REFERENTS_NOT_FOUND {
            get {
                return ResourceManager.GetString("LOCATING_E_FROM_TO_REFERENTS_NOT_FOUND", resourceCulture);
            }
        }
        
        public static string LOCATING_E_INVALID_DATES {
            get {
                return ResourceManager.GetString("LOCATING_E_INVALID_DATES", resourceCulture);
            }
        }
        
        public static string LOCATING_E_INVALID_LINE_ID {
            get {
                return ResourceManager.GetString("LOCATING_E_INVALID_LINE_ID", resourceCulture);
            }
        }
        
        public static string LOCATING_E_INVALID_LINE_ORDER {
            get {
                return ResourceManager.GetString("LOCATING_E_INVALID_LINE_ORDER", resourceCulture);
            }
        }
        
        public static string LOCATING_E_INVALID_REFERENT_METHOD {
            get {
                return ResourceManager.GetString("LOCATING_E_INVALID_REFERENT_METHOD", resourceCulture);
            }
        }
        
        public static string LOCATING_E_INVALID_XY_LOCATION {
            get {
                return ResourceManager.GetString("LOCATING_E_INVALID_XY_LOCATION", resourceCulture);
            }
        }
        
        public static string LOCATING_E_INVALIDMEASURE {
            get {
                return ResourceManager.GetString("LOCATING_E_INVALIDMEASURE", resourceCulture);
            }
        }
        
        public static string LOCATING_E_INVALIDRID {
            get {
                return ResourceManager.GetString("LOCATING_E_INVALIDRID", resourceCulture);
            }
        }
        
        public static string LOCATING_E_MULTIPLE_LOCATION {
            get {
                return ResourceManager.GetString("LOCATING_E_MULTIPLE_LOCATION", resourceCulture);
            }
        }
        
        public static string LOCATING_E_NULL_EXTENT {
            get {
                return ResourceManager.GetString("LOCATING_E_NULL_EXTENT", resourceCulture);
            }
        }
        
        public static string LOCATING_E_PARENT_EVENT_INVALID_LENGTH {
            get {
                return ResourceManager.GetString("LOCATING_E_PARENT_EVENT_INVALID_LENGTH", resourceCulture);
            }
        }
        
        public static string LOCATING_E_PARENT_EVENT_INVALID_MEASURE {
            get {
                return ResourceManager.GetString("LOCATING_E_PARENT_EVENT_INVALID_MEASURE", resourceCulture);
            }
        }
        
        public static string LOCATING_E_REVERSED_LINE_ORDER {
            get {
                return ResourceManager.GetString("LOCATING_E_REVERSED_LINE_ORDER", resourceCulture);
            }
        }
        
        public static string LOCATING_E_ROUTE_MS_NULL {
            get {
                return ResourceManager.GetString("LOCATING_E_ROUTE_MS_NULL", resourceCulture);
            }
        }
        
        public static string LOCATING_E_ROUTE_NOT_MAWARE {
            get {
                return ResourceManager.GetString("LOCATING_E_ROUTE_NOT_MAWARE", resourceCulture);
            }
        }
        
        public static string LOCATING_E_ROUTE_SHAPE_EMPTY {
            get {
                return ResourceManager.GetString("LOCATING_E_ROUTE_SHAPE_EMPTY", resourceCulture);
            }
        }
        
        public static string LOCATING_E_TO_PARTIAL_MATCH {
            get {
                return ResourceManager.GetString("LOCATING_E_TO_PARTIAL_MATCH", resourceCulture);
            }
        }
        
        public static string LOCATING_E_TO_REFERENT_NOT_FOUND {
            get {
                return ResourceManager.GetString("LOCATING_E_TO_REFERENT_NOT_FOUND", resourceCulture);
            }
        }
        
        public static string LOCATING_OK {
            get {
                return ResourceManager.GetString("LOCATING_OK", resourceCulture);
            }
        }
        
        public static string LrsIsNotSet {
            get {
                return ResourceManager.GetString("LrsIsNotSet", resourceCulture);
            }
        }
        
        public static string LrsIsNotSetUpProperly_CannotAccessFeatureClass {
            get {
                return ResourceManager.GetString("LrsIsNotSetUpProperly_CannotAccessFeatureClass", resourceCulture);
            }
        }
        
        public static string LrsIsNotSetUpProperly_CannotAccessTable {
            get {
                return ResourceManager.GetString("LrsIsNotSetUpProperly_CannotAccessTable", resourceCulture);
            }
        }
        
        public static string LRSUpgradeNeed {
            get {
                return ResourceManager.GetString("LRSUpgradeNeed", resourceCulture);
            }
        }
        
        public static string MDomainValues {
            get {
                return ResourceManager.GetString("MDomainValues", resourceCulture);
            }
        }
        
        public static string Meters {
            get {
                return ResourceManager.GetString("Meters", resourceCulture);
            }
        }
        
        public static string MethodNotSupported {
            get {
                return ResourceManager.GetString("MethodNotSupported", resourceCulture);
            }
        }
        
        public static string MissingInput {
            get {
                return ResourceManager.GetString("MissingInput", resourceCulture);
            }
        }
        
        public static string MissingLRSNetwork {
            get {
                return ResourceManager.GetString("MissingLRSNetwork", resourceCulture);
            }
        }
        
        public static string NamedGDBVersionNotFound {
            get {
                return ResourceManager.GetString("NamedGDBVersionNotFound", resourceCulture);
            }
        }
        
        public static string NameValue {
            get {
                return ResourceManager.GetString("NameValue", resourceCulture);
            }
        }
        
        public static string NaNMeasure {
            get {
                return ResourceManager.GetString("NaNMeasure", resourceCulture);
            }
        }
        
        public static string Network {
            get {
                return ResourceManager.GetString("Network", resourceCulture);
            }
        }
        
        public static string NoMeasureForDateRange {
            get {
                return ResourceManager.GetString("NoMeasureForDateRange", resourceCulture);
            }
        }
        
        public static string NonGeocodeableLocation {
            get {
                return ResourceManager.GetString("NonGeocodeableLocation", resourceCulture);
            }
        }
        
        public static string NonStationSeriesNetwork {
            get {
                return ResourceManager.GetString("NonStationSeriesNetwork", resourceCulture);
            }
        }
        
        public static string NoRangesForRoute {
            get {
                return ResourceManager.GetString("NoRangesForRoute", resourceCulture);
            }
        }
        
        public static string NoRouteId {
            get {
                return ResourceManager.GetString("NoRouteId", resourceCulture);
            }
        }
        
        public static string NotInitializedTemporal {
            get {
                return ResourceManager.GetString("NotInitializedTemporal", resourceCulture);
            }
        }
        
        public static string NotSupported {
            get {
                return ResourceManager.GetString("NotSupported", resourceCulture);
            }
        }
        
        public static string Null {
            get {
                return ResourceManager.GetString("Null", resourceCulture);
            }
        }
        
        public static string Numeric {
            get {
                return ResourceManager.GetString("Numeric", resourceCulture);
            }
        }
        
        public static string ObjectIdCannotBeNegative {
            get {
                return ResourceManager.GetString("ObjectIdCannotBeNegative", resourceCulture);
            }
        }
        
        public static string ObjectIdColumnIsNotSetUpProperly {
            get {
                return ResourceManager.GetString("ObjectIdColumnIsNotSetUpProperly", resourceCulture);
            }
        }
        
        public static string ObjectIdentifierInteger {
            get {
                return ResourceManager.GetString("ObjectIdentifierInteger", resourceCulture);
            }
        }
        
        public static string ObjectIDFieldNotSet {
            get {
                return ResourceManager.GetString("ObjectIDFieldNotSet", resourceCulture);
            }
        }
        
        public static string OneOrMoreRoutesLocked {
            get {
                return ResourceManager.GetString("OneOrMoreRoutesLocked", resourceCulture);
            }
        }
        
        public static string OpenIntersectionFeatureClassError {
            get {
                return ResourceManager.GetString("OpenIntersectionFeatureClassError", resourceCulture);
            }
        }
        
        public static string OperationNotSupported {
            get {
                return ResourceManager.GetString("OperationNotSupported", resourceCulture);
            }
        }
        
        public static string OutputDirectoryNotExist {
            get {
                return ResourceManager.GetString("OutputDirectoryNotExist", resourceCulture);
            }
        }
        
        public static string OutputFeatureClassNotSpecified {
            get {
                return ResourceManager.GetString("OutputFeatureClassNotSpecified", resourceCulture);
            }
        }
        
        public static string OutputFormatNotSpecified {
            get {
                return ResourceManager.GetString("OutputFormatNotSpecified", resourceCulture);
            }
        }
        
        public static string OutputPathNotSpecified {
            get {
                return ResourceManager.GetString("OutputPathNotSpecified", resourceCulture);
            }
        }
        
        public static string PolylineNotFound {
            get {
                return ResourceManager.GetString("PolylineNotFound", resourceCulture);
            }
        }
        
        public static string PolylineOrCalibrationPointIsNullOrInvalidRouteIDField {
            get {
                return ResourceManager.GetString("PolylineOrCalibrationPointIsNullOrInvalidRouteIDField", resourceCulture);
            }
        }
        
        public static string PopulateCenterlineSequence {
            get {
                return ResourceManager.GetString("PopulateCenterlineSequence", resourceCulture);
            }
        }
        
        public static string PopulateEventError {
            get {
                return ResourceManager.GetString("PopulateEventError", resourceCulture);
            }
        }
        
        public static string PopulatingIntersectionFeatureClass {
            get {
                return ResourceManager.GetString("PopulatingIntersectionFeatureClass", resourceCulture);
            }
        }
        
        public static string PopulatingIntersections {
            get {
                return ResourceManager.GetString("PopulatingIntersections", resourceCulture);
            }
        }
        
        public static string PrecisionExImplValue {
            get {
                return ResourceManager.GetString("PrecisionExImplValue", resourceCulture);
            }
        }
        
        public static string PrecisionImplValue {
            get {
                return ResourceManager.GetString("PrecisionImplValue", resourceCulture);
            }
        }
        
        public static string ProcessingOfRecords {
            get {
                return ResourceManager.GetString("ProcessingOfRecords", resourceCulture);
            }
        }
        
        public static string ProcessingRecords {
            get {
                return ResourceManager.GetString("ProcessingRecords", resourceCulture);
            }
        }
        
        public static string ProcessingRouteOutOfRoutes {
            get {
                return ResourceManager.GetString("ProcessingRouteOutOfRoutes", resourceCulture);
            }
        }
        
        public static string ProcessRecord {
            get {
                return ResourceManager.GetString("ProcessRecord", resourceCulture);
            }
        }
        
        public static string ProgressDialogTitle {
            get {
                return ResourceManager.GetString("ProgressDialogTitle", resourceCulture);
            }
        }
        
        public static string Raster {
            get {
                return ResourceManager.GetString("Raster", resourceCulture);
            }
        }
        
        public static string RealignOverlappingRoute {
            get {
                return ResourceManager.GetString("RealignOverlappingRoute", resourceCulture);
            }
        }
        
        public static string RealignOverlapRouteInfo_Activity {
            get {
                return ResourceManager.GetString("RealignOverlapRouteInfo_Activity", resourceCulture);
            }
        }
        
        public static string RealignRoute {
            get {
                return ResourceManager.GetString("RealignRoute", resourceCulture);
            }
        }
        
        public static string RealignRouteInfo_Activity {
            get {
                return ResourceManager.GetString("RealignRouteInfo_Activity", resourceCulture);
            }
        }
        
        public static string ReassignRoute {
            get {
                return ResourceManager.GetString("ReassignRoute", resourceCulture);
            }
        }
        
        public static string ReassignRouteInfo_Activity {
            get {
                return ResourceManager.GetString("ReassignRouteInfo_Activity", resourceCulture);
            }
        }
        
        public static string ReconcileBeforeCreatingIntersection {
            get {
                return ResourceManager.GetString("ReconcileBeforeCreatingIntersection", resourceCulture);
            }
        }
        
        public static string ReconcileBeforeUpdatingIntersection {
            get {
                return ResourceManager.GetString("ReconcileBeforeUpdatingIntersection", resourceCulture);
            }
        }
        
        public static string ReconcileRequired {
            get {
                return ResourceManager.GetString("ReconcileRequired", resourceCulture);
            }
        }
        
        public static string ReferenceOffsetEventPropertiesNotSet {
            get {
                return ResourceManager.GetString("ReferenceOffsetEventPropertiesNotSet", resourceCulture);
            }
        }
        
        public static string ReferenceOffsetNotSupported {
            get {
                return ResourceManager.GetString("ReferenceOffsetNotSupported", resourceCulture);
            }
        }
        
        public static string RegeneratingEventShapes {
            get {
                return ResourceManager.GetString("RegeneratingEventShapes", resourceCulture);
            }
        }
        
        public static string RegeneratingEventShapesTableName {
            get {
                return ResourceManager.GetString("RegeneratingEventShapesTableName", resourceCulture);
            }
        }
        
        public static string RemarksValue {
            get {
                return ResourceManager.GetString("RemarksValue", resourceCulture);
            }
        }
        
        public static string RetireRoute {
            get {
                return ResourceManager.GetString("RetireRoute", resourceCulture);
            }
        }
        
        public static string RetireRouteInfo_Activity {
            get {
                return ResourceManager.GetString("RetireRouteInfo_Activity", resourceCulture);
            }
        }
        
        public static string ReverseActivityLabel {
            get {
                return ResourceManager.GetString("ReverseActivityLabel", resourceCulture);
            }
        }
        
        public static string ReversedPortion {
            get {
                return ResourceManager.GetString("ReversedPortion", resourceCulture);
            }
        }
        
        public static string ReverseRoute {
            get {
                return ResourceManager.GetString("ReverseRoute", resourceCulture);
            }
        }
        
        public static string RouteContainsMultipleRepresentations {
            get {
                return ResourceManager.GetString("RouteContainsMultipleRepresentations", resourceCulture);
            }
        }
        
        public static string RouteID {
            get {
                return ResourceManager.GetString("RouteID", resourceCulture);
            }
        }
        
        public static string RouteIDFieldNotDetermined {
            get {
                return ResourceManager.GetString("RouteIDFieldNotDetermined", resourceCulture);
            }
        }
        
        public static string RouteIDFieldNotSet {
            get {
                return ResourceManager.GetString("RouteIDFieldNotSet", resourceCulture);
            }
        }
        
        public static string RouteIdIsNotSpecified {
            get {
                return ResourceManager.GetString("RouteIdIsNotSpecified", resourceCulture);
            }
        }
        
        public static string RouteIDNotFound {
            get {
                return ResourceManager.GetString("RouteIDNotFound", resourceCulture);
            }
        }
        
        public static string RouteMultiMeasureLocator {
            get {
                return ResourceManager.GetString("RouteMultiMeasureLocator", resourceCulture);
            }
        }
        
        public static string RouteNotFound {
            get {
                return ResourceManager.GetString("RouteNotFound", resourceCulture);
            }
        }
        
        public static string RouteSourceMeasureLocator {
            get {
                return ResourceManager.GetString("RouteSourceMeasureLocator", resourceCulture);
            }
        }
        
        public static string SavingEdits {
            get {
                return ResourceManager.GetString("SavingEdits", resourceCulture);
            }
        }
        
        public static string SearchingAffectedRoutes {
            get {
                return ResourceManager.GetString("SearchingAffectedRoutes", resourceCulture);
            }
        }
        
        public static string SearchMethodForDataObjectReturnedEmptyCursor {
            get {
                return ResourceManager.GetString("SearchMethodForDataObjectReturnedEmptyCursor", resourceCulture);
            }
        }
        
        public static string ShortInteger {
            get {
                return ResourceManager.GetString("ShortInteger", resourceCulture);
            }
        }
        
        public static string SinglePrecisionNumber {
            get {
                return ResourceManager.GetString("SinglePrecisionNumber", resourceCulture);
            }
        }
        
        public static string SourceFeatureClassMissingRouteIDs {
            get {
                return ResourceManager.GetString("SourceFeatureClassMissingRouteIDs", resourceCulture);
            }
        }
        
        public static string SpatialReferenceImplValue {
            get {
                return ResourceManager.GetString("SpatialReferenceImplValue", resourceCulture);
            }
        }
        
        public static string String {
            get {
                return ResourceManager.GetString("String", resourceCulture);
            }
        }
        
        public static string TableIsNotSet {
            get {
                return ResourceManager.GetString("TableIsNotSet", resourceCulture);
            }
        }
        
        public static string TableIsNotSetUpProperly {
            get {
                return ResourceManager.GetString("TableIsNotSetUpProperly", resourceCulture);
            }
        }
        
        public static string ThereAreMoreThanOneObjectWithTheSameObjectId {
            get {
                return ResourceManager.GetString("ThereAreMoreThanOneObjectWithTheSameObjectId", resourceCulture);
            }
        }
        
        public static string TheWorkspaceIsNotSet {
            get {
                return ResourceManager.GetString("TheWorkspaceIsNotSet", resourceCulture);
            }
        }
        
        public static string ThisClassDoesNotSupportGuidsAsObjectIDs {
            get {
                return ResourceManager.GetString("ThisClassDoesNotSupportGuidsAsObjectIDs", resourceCulture);
            }
        }
        
        public static string ToDateFieldNotSet {
            get {
                return ResourceManager.GetString("ToDateFieldNotSet", resourceCulture);
            }
        }
        
        public static string TotalFeaturesToUpdate {
            get {
                return ResourceManager.GetString("TotalFeaturesToUpdate", resourceCulture);
            }
        }
        
        public static string UnableToGetName {
            get {
                return ResourceManager.GetString("UnableToGetName", resourceCulture);
            }
        }
        
        public static string UnableToGetValidIntersectionClassName {
            get {
                return ResourceManager.GetString("UnableToGetValidIntersectionClassName", resourceCulture);
            }
        }
        
        public static string UnableToOverwriteExistingOutput {
            get {
                return ResourceManager.GetString("UnableToOverwriteExistingOutput", resourceCulture);
            }
        }
        
        public static string UnableToValidate {
            get {
                return ResourceManager.GetString("UnableToValidate", resourceCulture);
            }
        }
        
        public static string UnableToValidateName {
            get {
                return ResourceManager.GetString("UnableToValidateName", resourceCulture);
            }
        }
        
        public static string UpdateProgress {
            get {
                return ResourceManager.GetString("UpdateProgress", resourceCulture);
            }
        }
        
        public static string UpdatingIntersectionFeatureClass {
            get {
                return ResourceManager.GetString("UpdatingIntersectionFeatureClass", resourceCulture);
            }
        }
        
        public static string UpdatingRecords {
            get {
                return ResourceManager.GetString("UpdatingRecords", resourceCulture);
            }
        }
        
        public static string UpgradeToLatestALRSVersion {
            get {
                return ResourceManager.GetString("UpgradeToLatestALRSVersion", resourceCulture);
            }
        }
        
        public static string User {
            get {
                return ResourceManager.GetString("User", resourceCulture);
            }
        }
        
        public static string ValueNull {
            get {
                return ResourceManager.GetString("ValueNull", resourceCulture);
            }
        }
        
        public static string ValueParameterNull {
            get {
                return ResourceManager.GetString("ValueParameterNull", resourceCulture);
            }
        }
        
        public static string Version {
            get {
                return ResourceManager.GetString("Version", resourceCulture);
            }
        }
        
        public static string WritingRecordsException {
            get {
                return ResourceManager.GetString("WritingRecordsException", resourceCulture);
            }
        }
        
        public static string XMLDocument {
            get {
                return ResourceManager.GetString("XMLDocument", resourceCulture);
            }
        }
        
        public static string XYDomainValues {
            get {
                return ResourceManager.GetString("XYDomainValues", resourceCulture);
            }
        }
        
        public static string Yards {
            get {
                return ResourceManager.GetString("Yards", resourceCulture);
            }
        }
        
        public static string ZDomainValues {
            get {
                return ResourceManager.GetString("ZDomainValues", resourceCulture);
            }
        }
    }
}
