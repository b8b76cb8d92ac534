namespace ESRI.Solutions.AdvancedLRS.UI.Properties {
    
    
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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ESRI.Solutions.AdvancedLRS.UI.Properties.Resources", typeof(Resources).Assembly);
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
        
        public static string AbortingEditOperation {
            get {
                return ResourceManager.GetString("AbortingEditOperation", resourceCulture);
            }
        }
        
        public static string AbortOperationError {
            get {
                return ResourceManager.GetString("AbortOperationError", resourceCulture);
            }
        }
        
        public static string AccessNetworkError {
            get {
                return ResourceManager.GetString("AccessNetworkError", resourceCulture);
            }
        }
        
        public static string AcquireEventLocksRequired {
            get {
                return ResourceManager.GetString("AcquireEventLocksRequired", resourceCulture);
            }
        }
        
        public static string AcquireEventLocksRequiredNotepad {
            get {
                return ResourceManager.GetString("AcquireEventLocksRequiredNotepad", resourceCulture);
            }
        }
        
        public static string AcquiringLocksRequiredBeforeCenterlineEdit {
            get {
                return ResourceManager.GetString("AcquiringLocksRequiredBeforeCenterlineEdit", resourceCulture);
            }
        }
        
        public static string Activity {
            get {
                return ResourceManager.GetString("Activity", resourceCulture);
            }
        }
        
        public static string ActivityType {
            get {
                return ResourceManager.GetString("ActivityType", resourceCulture);
            }
        }
        
        public static string ActivityTypeDescription {
            get {
                return ResourceManager.GetString("ActivityTypeDescription", resourceCulture);
            }
        }
        
        public static string AddAtLeastOneFeatureClassToIntersectWith {
            get {
                return ResourceManager.GetString("AddAtLeastOneFeatureClassToIntersectWith", resourceCulture);
            }
        }
        
        public static string AddNewEventError {
            get {
                return ResourceManager.GetString("AddNewEventError", resourceCulture);
            }
        }
        
        public static string AddToNetwork {
            get {
                return ResourceManager.GetString("AddToNetwork", resourceCulture);
            }
        }
        
        public static string AheadStation {
            get {
                return ResourceManager.GetString("AheadStation", resourceCulture);
            }
        }
        
        public static string Alert {
            get {
                return ResourceManager.GetString("Alert", resourceCulture);
            }
        }
        
        public static string AliasLabel {
            get {
                return ResourceManager.GetString("AliasLabel", resourceCulture);
            }
        }
        
        public static string AllowAnyLookupValue {
            get {
                return ResourceManager.GetString("AllowAnyLookupValue", resourceCulture);
            }
        }
        
        public static string AllowNullValues {
            get {
                return ResourceManager.GetString("AllowNullValues", resourceCulture);
            }
        }
        
        public static string AllRouteLayers {
            get {
                return ResourceManager.GetString("AllRouteLayers", resourceCulture);
            }
        }
        
        public static string Alphanumeric {
            get {
                return ResourceManager.GetString("Alphanumeric", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap ALRContainer16 {
            get {
                object obj = ResourceManager.GetObject("ALRContainer16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap ALRContainer32 {
            get {
                object obj = ResourceManager.GetObject("ALRContainer32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap ALRNetwork16 {
            get {
                object obj = ResourceManager.GetObject("ALRNetwork16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap ALRNetwork32 {
            get {
                object obj = ResourceManager.GetObject("ALRNetwork32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string ALRS {
            get {
                return ResourceManager.GetString("ALRS", resourceCulture);
            }
        }
        
        public static string ALRSCannotOpenEventLayer {
            get {
                return ResourceManager.GetString("ALRSCannotOpenEventLayer", resourceCulture);
            }
        }
        
        public static string ALRSEvent {
            get {
                return ResourceManager.GetString("ALRSEvent", resourceCulture);
            }
        }
        
        public static string ALRSEventFeatureClass {
            get {
                return ResourceManager.GetString("ALRSEventFeatureClass", resourceCulture);
            }
        }
        
        public static string ALRSEventMenu {
            get {
                return ResourceManager.GetString("ALRSEventMenu", resourceCulture);
            }
        }
        
        public static string ALRSEventProperties {
            get {
                return ResourceManager.GetString("ALRSEventProperties", resourceCulture);
            }
        }
        
        public static string ALRSIntersectionClassMenu {
            get {
                return ResourceManager.GetString("ALRSIntersectionClassMenu", resourceCulture);
            }
        }
        
        public static string ALRSMenu {
            get {
                return ResourceManager.GetString("ALRSMenu", resourceCulture);
            }
        }
        
        public static string ALRSNetwork {
            get {
                return ResourceManager.GetString("ALRSNetwork", resourceCulture);
            }
        }
        
        public static string ALRSNetworkMenu {
            get {
                return ResourceManager.GetString("ALRSNetworkMenu", resourceCulture);
            }
        }
        
        public static string ALRSNetworkNewMenu {
            get {
                return ResourceManager.GetString("ALRSNetworkNewMenu", resourceCulture);
            }
        }
        
        public static string ALRSNewMenu {
            get {
                return ResourceManager.GetString("ALRSNewMenu", resourceCulture);
            }
        }
        
        public static string ALRSNotSet {
            get {
                return ResourceManager.GetString("ALRSNotSet", resourceCulture);
            }
        }
        
        public static string ALRSNotSetUp {
            get {
                return ResourceManager.GetString("ALRSNotSetUp", resourceCulture);
            }
        }
        
        public static string ALRSSetupWizardCompleted {
            get {
                return ResourceManager.GetString("ALRSSetupWizardCompleted", resourceCulture);
            }
        }
        
        public static string ALRSTemporalDate {
            get {
                return ResourceManager.GetString("ALRSTemporalDate", resourceCulture);
            }
        }
        
        public static string AmpALRS {
            get {
                return ResourceManager.GetString("AmpALRS", resourceCulture);
            }
        }
        
        public static string AmpCancel {
            get {
                return ResourceManager.GetString("AmpCancel", resourceCulture);
            }
        }
        
        public static string AmpClose {
            get {
                return ResourceManager.GetString("AmpClose", resourceCulture);
            }
        }
        
        public static string AmpNextGreater {
            get {
                return ResourceManager.GetString("AmpNextGreater", resourceCulture);
            }
        }
        
        public static string AmpNo {
            get {
                return ResourceManager.GetString("AmpNo", resourceCulture);
            }
        }
        
        public static string AmpOK {
            get {
                return ResourceManager.GetString("AmpOK", resourceCulture);
            }
        }
        
        public static string AmpYes {
            get {
                return ResourceManager.GetString("AmpYes", resourceCulture);
            }
        }
        
        public static string AnalysingCalibrationPoints {
            get {
                return ResourceManager.GetString("AnalysingCalibrationPoints", resourceCulture);
            }
        }
        
        public static string AnalysingCenterlines {
            get {
                return ResourceManager.GetString("AnalysingCenterlines", resourceCulture);
            }
        }
        
        public static string AnalysingCenterlineSequences {
            get {
                return ResourceManager.GetString("AnalysingCenterlineSequences", resourceCulture);
            }
        }
        
        public static string AnalysingData {
            get {
                return ResourceManager.GetString("AnalysingData", resourceCulture);
            }
        }
        
        public static string AnalysingNetworkRoutes {
            get {
                return ResourceManager.GetString("AnalysingNetworkRoutes", resourceCulture);
            }
        }
        
        public static string AnalysingRouteTableRoutes {
            get {
                return ResourceManager.GetString("AnalysingRouteTableRoutes", resourceCulture);
            }
        }
        
        public static string AnalysisCompleted {
            get {
                return ResourceManager.GetString("AnalysisCompleted", resourceCulture);
            }
        }
        
        public static string AndMore {
            get {
                return ResourceManager.GetString("AndMore", resourceCulture);
            }
        }
        
        public static string ApplyingEdits {
            get {
                return ResourceManager.GetString("ApplyingEdits", resourceCulture);
            }
        }
        
        public static string BackStation {
            get {
                return ResourceManager.GetString("BackStation", resourceCulture);
            }
        }
        
        public static string BackStationLabel {
            get {
                return ResourceManager.GetString("BackStationLabel", resourceCulture);
            }
        }
        
        public static string BehaviorRulesSpecify {
            get {
                return ResourceManager.GetString("BehaviorRulesSpecify", resourceCulture);
            }
        }
        
        public static string BrowseData {
            get {
                return ResourceManager.GetString("BrowseData", resourceCulture);
            }
        }
        
        public static string BuildingIndexes {
            get {
                return ResourceManager.GetString("BuildingIndexes", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap BuildLRS32 {
            get {
                object obj = ResourceManager.GetObject("BuildLRS32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string CalibratingRoutes {
            get {
                return ResourceManager.GetString("CalibratingRoutes", resourceCulture);
            }
        }
        
        public static string Calibration {
            get {
                return ResourceManager.GetString("Calibration", resourceCulture);
            }
        }
        
        public static string CalibrationPoint {
            get {
                return ResourceManager.GetString("CalibrationPoint", resourceCulture);
            }
        }
        
        public static string CalibrationPointFeatureClass {
            get {
                return ResourceManager.GetString("CalibrationPointFeatureClass", resourceCulture);
            }
        }
        
        public static string CalibrationPointFeatureClassLabel {
            get {
                return ResourceManager.GetString("CalibrationPointFeatureClassLabel", resourceCulture);
            }
        }
        
        public static string CalibrationPointLowerCase {
            get {
                return ResourceManager.GetString("CalibrationPointLowerCase", resourceCulture);
            }
        }
        
        public static string CalibrationPointTotalCount {
            get {
                return ResourceManager.GetString("CalibrationPointTotalCount", resourceCulture);
            }
        }
        
        public static string CallBuildForMBeforeShowingTaskDialog {
            get {
                return ResourceManager.GetString("CallBuildForMBeforeShowingTaskDialog", resourceCulture);
            }
        }
        
        public static string CancelYesNo {
            get {
                return ResourceManager.GetString("CancelYesNo", resourceCulture);
            }
        }
        
        public static string CannotAddALRSEvent {
            get {
                return ResourceManager.GetString("CannotAddALRSEvent", resourceCulture);
            }
        }
        
        public static string CannotAddALRSIntersectionClass {
            get {
                return ResourceManager.GetString("CannotAddALRSIntersectionClass", resourceCulture);
            }
        }
        
        public static string CannotAddEventFeatureClassNameToDomainName {
            get {
                return ResourceManager.GetString("CannotAddEventFeatureClassNameToDomainName", resourceCulture);
            }
        }
        
        public static string CannotAddFromToDateFields {
            get {
                return ResourceManager.GetString("CannotAddFromToDateFields", resourceCulture);
            }
        }
        
        public static string CannotAddNetworkFeatureClassNameToDomain {
            get {
                return ResourceManager.GetString("CannotAddNetworkFeatureClassNameToDomain", resourceCulture);
            }
        }
        
        public static string CannotAddNetworkNameToDomain {
            get {
                return ResourceManager.GetString("CannotAddNetworkNameToDomain", resourceCulture);
            }
        }
        
        public static string CannotChangeTemporalViewDate {
            get {
                return ResourceManager.GetString("CannotChangeTemporalViewDate", resourceCulture);
            }
        }
        
        public static string CannotEditCalibrationPointsLockOwnedByOtherUser {
            get {
                return ResourceManager.GetString("CannotEditCalibrationPointsLockOwnedByOtherUser", resourceCulture);
            }
        }
        
        public static string CannotEditEventSeveralLocksAreOwnedByOtherUsers {
            get {
                return ResourceManager.GetString("CannotEditEventSeveralLocksAreOwnedByOtherUsers", resourceCulture);
            }
        }
        
        public static string CannotEditEventsLockOwnedByOtherUser {
            get {
                return ResourceManager.GetString("CannotEditEventsLockOwnedByOtherUser", resourceCulture);
            }
        }
        
        public static string CannotEditEventsYouLockedInAnotherVersion {
            get {
                return ResourceManager.GetString("CannotEditEventsYouLockedInAnotherVersion", resourceCulture);
            }
        }
        
        public static string CannotEnableExtension {
            get {
                return ResourceManager.GetString("CannotEnableExtension", resourceCulture);
            }
        }
        
        public static string CannotFindFieldFeatureClass {
            get {
                return ResourceManager.GetString("CannotFindFieldFeatureClass", resourceCulture);
            }
        }
        
        public static string CannotFindFieldTable {
            get {
                return ResourceManager.GetString("CannotFindFieldTable", resourceCulture);
            }
        }
        
        public static string CannotFixSelfClosingLoopsError {
            get {
                return ResourceManager.GetString("CannotFixSelfClosingLoopsError", resourceCulture);
            }
        }
        
        public static string CannotLoadRoutesAlreadyHasRecords {
            get {
                return ResourceManager.GetString("CannotLoadRoutesAlreadyHasRecords", resourceCulture);
            }
        }
        
        public static string CannotOpenEvent {
            get {
                return ResourceManager.GetString("CannotOpenEvent", resourceCulture);
            }
        }
        
        public static string CannotOpenEventTableValue {
            get {
                return ResourceManager.GetString("CannotOpenEventTableValue", resourceCulture);
            }
        }
        
        public static string CannotOpenIntersectionFeatureClassValue {
            get {
                return ResourceManager.GetString("CannotOpenIntersectionFeatureClassValue", resourceCulture);
            }
        }
        
        public static string CannotReuseFields {
            get {
                return ResourceManager.GetString("CannotReuseFields", resourceCulture);
            }
        }
        
        public static string CantGetSchemaLock {
            get {
                return ResourceManager.GetString("CantGetSchemaLock", resourceCulture);
            }
        }
        
        public static string CartoRealignRoute {
            get {
                return ResourceManager.GetString("CartoRealignRoute", resourceCulture);
            }
        }
        
        public static string CenterlineFeatureClass {
            get {
                return ResourceManager.GetString("CenterlineFeatureClass", resourceCulture);
            }
        }
        
        public static string CenterlineFeatureClassLabel {
            get {
                return ResourceManager.GetString("CenterlineFeatureClassLabel", resourceCulture);
            }
        }
        
        public static string CenterlineGeometryIDDescription {
            get {
                return ResourceManager.GetString("CenterlineGeometryIDDescription", resourceCulture);
            }
        }
        
        public static string CenterlineID {
            get {
                return ResourceManager.GetString("CenterlineID", resourceCulture);
            }
        }
        
        public static string CenterlineIDCenterlineSequenceDescription {
            get {
                return ResourceManager.GetString("CenterlineIDCenterlineSequenceDescription", resourceCulture);
            }
        }
        
        public static string CenterlineIDFieldsNotSameType {
            get {
                return ResourceManager.GetString("CenterlineIDFieldsNotSameType", resourceCulture);
            }
        }
        
        public static string CenterlineIDNotReferencedCenterlineCount {
            get {
                return ResourceManager.GetString("CenterlineIDNotReferencedCenterlineCount", resourceCulture);
            }
        }
        
        public static string CenterlineIDNotReferencedCenterlineSequenceCount {
            get {
                return ResourceManager.GetString("CenterlineIDNotReferencedCenterlineSequenceCount", resourceCulture);
            }
        }
        
        public static string CenterlineNotZEnabled {
            get {
                return ResourceManager.GetString("CenterlineNotZEnabled", resourceCulture);
            }
        }
        
        public static string CenterlineSequenceTable {
            get {
                return ResourceManager.GetString("CenterlineSequenceTable", resourceCulture);
            }
        }
        
        public static string CenterlineSequenceTableLabel {
            get {
                return ResourceManager.GetString("CenterlineSequenceTableLabel", resourceCulture);
            }
        }
        
        public static string CenterlineSequenceTotalCount {
            get {
                return ResourceManager.GetString("CenterlineSequenceTotalCount", resourceCulture);
            }
        }
        
        public static string CenterlineTotalCount {
            get {
                return ResourceManager.GetString("CenterlineTotalCount", resourceCulture);
            }
        }
        
        public static string ChangeRouteIDFieldLengthsYesNo {
            get {
                return ResourceManager.GetString("ChangeRouteIDFieldLengthsYesNo", resourceCulture);
            }
        }
        
        public static string ChangeSourcePolylineError {
            get {
                return ResourceManager.GetString("ChangeSourcePolylineError", resourceCulture);
            }
        }
        
        public static string CheckDuplicatesError {
            get {
                return ResourceManager.GetString("CheckDuplicatesError", resourceCulture);
            }
        }
        
        public static string ClickFinishToCloseWizard {
            get {
                return ResourceManager.GetString("ClickFinishToCloseWizard", resourceCulture);
            }
        }
        
        public static string ClickFinishToExitWizard {
            get {
                return ResourceManager.GetString("ClickFinishToExitWizard", resourceCulture);
            }
        }
        
        public static string Close {
            get {
                return ResourceManager.GetString("Close", resourceCulture);
            }
        }
        
        public static string CloseWizardYesNo {
            get {
                return ResourceManager.GetString("CloseWizardYesNo", resourceCulture);
            }
        }
        
        public static string CommittingEdits {
            get {
                return ResourceManager.GetString("CommittingEdits", resourceCulture);
            }
        }
        
        public static string ConcatenatedRouteIDFieldNameLabel {
            get {
                return ResourceManager.GetString("ConcatenatedRouteIDFieldNameLabel", resourceCulture);
            }
        }
        
        public static string ConfigureColumnNames {
            get {
                return ResourceManager.GetString("ConfigureColumnNames", resourceCulture);
            }
        }
        
        public static string ConfigurePaddingRules {
            get {
                return ResourceManager.GetString("ConfigurePaddingRules", resourceCulture);
            }
        }
        
        public static string ConfigureRouteID {
            get {
                return ResourceManager.GetString("ConfigureRouteID", resourceCulture);
            }
        }
        
        public static string ConfiguringCenterline {
            get {
                return ResourceManager.GetString("ConfiguringCenterline", resourceCulture);
            }
        }
        
        public static string ConfiguringCenterlineSequence {
            get {
                return ResourceManager.GetString("ConfiguringCenterlineSequence", resourceCulture);
            }
        }
        
        public static string ConflictPreventionDisabledNotProtected {
            get {
                return ResourceManager.GetString("ConflictPreventionDisabledNotProtected", resourceCulture);
            }
        }
        
        public static string ContinueYesNo {
            get {
                return ResourceManager.GetString("ContinueYesNo", resourceCulture);
            }
        }
        
        public static string Copy {
            get {
                return ResourceManager.GetString("Copy", resourceCulture);
            }
        }
        
        public static string CopySlipCenterlinesError {
            get {
                return ResourceManager.GetString("CopySlipCenterlinesError", resourceCulture);
            }
        }
        
        public static string CorrectInvalidALRSName {
            get {
                return ResourceManager.GetString("CorrectInvalidALRSName", resourceCulture);
            }
        }
        
        public static string Cover {
            get {
                return ResourceManager.GetString("Cover", resourceCulture);
            }
        }
        
        public static string CreateAdvancedLinearReferencing {
            get {
                return ResourceManager.GetString("CreateAdvancedLinearReferencing", resourceCulture);
            }
        }
        
        public static string CreateEventError {
            get {
                return ResourceManager.GetString("CreateEventError", resourceCulture);
            }
        }
        
        public static string CreateLRSEvent {
            get {
                return ResourceManager.GetString("CreateLRSEvent", resourceCulture);
            }
        }
        
        public static string CreateLRSIntersectionClass {
            get {
                return ResourceManager.GetString("CreateLRSIntersectionClass", resourceCulture);
            }
        }
        
        public static string CreateLRSNetwork {
            get {
                return ResourceManager.GetString("CreateLRSNetwork", resourceCulture);
            }
        }
        
        public static string CreateNetworkError {
            get {
                return ResourceManager.GetString("CreateNetworkError", resourceCulture);
            }
        }
        
        public static string CreateNetworkYesNo {
            get {
                return ResourceManager.GetString("CreateNetworkYesNo", resourceCulture);
            }
        }
        
        public static string CreateOfALRSFailed {
            get {
                return ResourceManager.GetString("CreateOfALRSFailed", resourceCulture);
            }
        }
        
        public static string CreatingEvent {
            get {
                return ResourceManager.GetString("CreatingEvent", resourceCulture);
            }
        }
        
        public static string CreatingIntersectionFeatureClass {
            get {
                return ResourceManager.GetString("CreatingIntersectionFeatureClass", resourceCulture);
            }
        }
        
        public static string CreatingNetworkFeatureClass {
            get {
                return ResourceManager.GetString("CreatingNetworkFeatureClass", resourceCulture);
            }
        }
        
        public static string CurrentStepProgressValue {
            get {
                return ResourceManager.GetString("CurrentStepProgressValue", resourceCulture);
            }
        }
        
        public static string CurrentSystemDate {
            get {
                return ResourceManager.GetString("CurrentSystemDate", resourceCulture);
            }
        }
        
        public static string CustomDefinitionFilter {
            get {
                return ResourceManager.GetString("CustomDefinitionFilter", resourceCulture);
            }
        }
        
        public static string Cut {
            get {
                return ResourceManager.GetString("Cut", resourceCulture);
            }
        }
        
        public static string DatabaseLRS {
            get {
                return ResourceManager.GetString("DatabaseLRS", resourceCulture);
            }
        }
        
        public static string DateCalibrationPointRetired {
            get {
                return ResourceManager.GetString("DateCalibrationPointRetired", resourceCulture);
            }
        }
        
        public static string DateFieldNotAdded {
            get {
                return ResourceManager.GetString("DateFieldNotAdded", resourceCulture);
            }
        }
        
        public static string DateSegmentRetired {
            get {
                return ResourceManager.GetString("DateSegmentRetired", resourceCulture);
            }
        }
        
        public static string DateTime {
            get {
                return ResourceManager.GetString("DateTime", resourceCulture);
            }
        }
        
        public static string DateValueOperational {
            get {
                return ResourceManager.GetString("DateValueOperational", resourceCulture);
            }
        }
        
        public static string DefineCenterlineIDFields {
            get {
                return ResourceManager.GetString("DefineCenterlineIDFields", resourceCulture);
            }
        }
        
        public static string DefineHowEventsSnapped {
            get {
                return ResourceManager.GetString("DefineHowEventsSnapped", resourceCulture);
            }
        }
        
        public static string DefineNetworkRouteFields {
            get {
                return ResourceManager.GetString("DefineNetworkRouteFields", resourceCulture);
            }
        }
        
        public static string DefineRouteIDFields {
            get {
                return ResourceManager.GetString("DefineRouteIDFields", resourceCulture);
            }
        }
        
        public static string DeleteUnusedCenterlineSequencesError {
            get {
                return ResourceManager.GetString("DeleteUnusedCenterlineSequencesError", resourceCulture);
            }
        }
        
        public static string DeletingIntersectionsFromFeatureClass {
            get {
                return ResourceManager.GetString("DeletingIntersectionsFromFeatureClass", resourceCulture);
            }
        }
        
        public static string DeletingRoutesPercent {
            get {
                return ResourceManager.GetString("DeletingRoutesPercent", resourceCulture);
            }
        }
        
        public static string DerivedFromMeasure {
            get {
                return ResourceManager.GetString("DerivedFromMeasure", resourceCulture);
            }
        }
        
        public static string DerivedMeasure {
            get {
                return ResourceManager.GetString("DerivedMeasure", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap DerivedNetwork16 {
            get {
                object obj = ResourceManager.GetObject("DerivedNetwork16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap DerivedNetwork32 {
            get {
                object obj = ResourceManager.GetObject("DerivedNetwork32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string DerivedNetworkCannotHaveEvents {
            get {
                return ResourceManager.GetString("DerivedNetworkCannotHaveEvents", resourceCulture);
            }
        }
        
        public static string DerivedNetworkCannotSupportLines {
            get {
                return ResourceManager.GetString("DerivedNetworkCannotSupportLines", resourceCulture);
            }
        }
        
        public static string DerivedNetworkFieldSettings {
            get {
                return ResourceManager.GetString("DerivedNetworkFieldSettings", resourceCulture);
            }
        }
        
        public static string DerivedNetworkFieldSettingsDescription {
            get {
                return ResourceManager.GetString("DerivedNetworkFieldSettingsDescription", resourceCulture);
            }
        }
        
        public static string DerivedRouteID {
            get {
                return ResourceManager.GetString("DerivedRouteID", resourceCulture);
            }
        }
        
        public static string DerivedRouteName {
            get {
                return ResourceManager.GetString("DerivedRouteName", resourceCulture);
            }
        }
        
        public static string DerivedToMeasure {
            get {
                return ResourceManager.GetString("DerivedToMeasure", resourceCulture);
            }
        }
        
        public static string Description {
            get {
                return ResourceManager.GetString("Description", resourceCulture);
            }
        }
        
        public static string DifferentSpatialReferences {
            get {
                return ResourceManager.GetString("DifferentSpatialReferences", resourceCulture);
            }
        }
        
        public static string DomainsExist {
            get {
                return ResourceManager.GetString("DomainsExist", resourceCulture);
            }
        }
        
        public static string Done {
            get {
                return ResourceManager.GetString("Done", resourceCulture);
            }
        }
        
        public static string DoNotMap {
            get {
                return ResourceManager.GetString("DoNotMap", resourceCulture);
            }
        }
        
        public static string DontPromptMessage {
            get {
                return ResourceManager.GetString("DontPromptMessage", resourceCulture);
            }
        }
        
        public static string Double {
            get {
                return ResourceManager.GetString("Double", resourceCulture);
            }
        }
        
        public static string DoYouWantToAcquireMultipleEventLock {
            get {
                return ResourceManager.GetString("DoYouWantToAcquireMultipleEventLock", resourceCulture);
            }
        }
        
        public static string DoYouWantToAcquireMultipleRouteLock {
            get {
                return ResourceManager.GetString("DoYouWantToAcquireMultipleRouteLock", resourceCulture);
            }
        }
        
        public static string DoYouWantToAcquireSingleEventLock {
            get {
                return ResourceManager.GetString("DoYouWantToAcquireSingleEventLock", resourceCulture);
            }
        }
        
        public static string DoYouWantToAcquireSingleRouteLock {
            get {
                return ResourceManager.GetString("DoYouWantToAcquireSingleRouteLock", resourceCulture);
            }
        }
        
        public static string DrawRouteLocation {
            get {
                return ResourceManager.GetString("DrawRouteLocation", resourceCulture);
            }
        }
        
        public static string DuplicateFeatureClass {
            get {
                return ResourceManager.GetString("DuplicateFeatureClass", resourceCulture);
            }
        }
        
        public static string DuplicatesNotFound {
            get {
                return ResourceManager.GetString("DuplicatesNotFound", resourceCulture);
            }
        }
        
        public static string EffectiveDate {
            get {
                return ResourceManager.GetString("EffectiveDate", resourceCulture);
            }
        }
        
        public static string EffectiveDateDescription {
            get {
                return ResourceManager.GetString("EffectiveDateDescription", resourceCulture);
            }
        }
        
        public static string ElevationDatasetConfiguration {
            get {
                return ResourceManager.GetString("ElevationDatasetConfiguration", resourceCulture);
            }
        }
        
        public static string EmailTextAndLength {
            get {
                return ResourceManager.GetString("EmailTextAndLength", resourceCulture);
            }
        }
        
        public static string EmptyCenterlineIDCount {
            get {
                return ResourceManager.GetString("EmptyCenterlineIDCount", resourceCulture);
            }
        }
        
        public static string EmptyRouteIDCount {
            get {
                return ResourceManager.GetString("EmptyRouteIDCount", resourceCulture);
            }
        }
        
        public static string EmptyShape {
            get {
                return ResourceManager.GetString("EmptyShape", resourceCulture);
            }
        }
        
        public static string EmptyShapeCount {
            get {
                return ResourceManager.GetString("EmptyShapeCount", resourceCulture);
            }
        }
        
        public static string EnableConflictPreventionNotProtected {
            get {
                return ResourceManager.GetString("EnableConflictPreventionNotProtected", resourceCulture);
            }
        }
        
        public static string EnablePadding {
            get {
                return ResourceManager.GetString("EnablePadding", resourceCulture);
            }
        }
        
        public static string EnterValidClusterTolerance {
            get {
                return ResourceManager.GetString("EnterValidClusterTolerance", resourceCulture);
            }
        }
        
        public static string EnterValidGapCalibrationIncrement {
            get {
                return ResourceManager.GetString("EnterValidGapCalibrationIncrement", resourceCulture);
            }
        }
        
        public static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        public static string EstablishesOrChangesUserAccessPrivileges {
            get {
                return ResourceManager.GetString("EstablishesOrChangesUserAccessPrivileges", resourceCulture);
            }
        }
        
        public static string EventAliasNotUnique {
            get {
                return ResourceManager.GetString("EventAliasNotUnique", resourceCulture);
            }
        }
        
        public static string EventBehaviorRules {
            get {
                return ResourceManager.GetString("EventBehaviorRules", resourceCulture);
            }
        }
        
        public static string EventBehaviorRulesFormError {
            get {
                return ResourceManager.GetString("EventBehaviorRulesFormError", resourceCulture);
            }
        }
        
        public static string EventConfigurationError {
            get {
                return ResourceManager.GetString("EventConfigurationError", resourceCulture);
            }
        }
        
        public static string EventFeatureClassHasSpecialCharacters {
            get {
                return ResourceManager.GetString("EventFeatureClassHasSpecialCharacters", resourceCulture);
            }
        }
        
        public static string EventFeatureClassMZRequiredMDisabled {
            get {
                return ResourceManager.GetString("EventFeatureClassMZRequiredMDisabled", resourceCulture);
            }
        }
        
        public static string EventFeatureClassMZRequiredZDisabled {
            get {
                return ResourceManager.GetString("EventFeatureClassMZRequiredZDisabled", resourceCulture);
            }
        }
        
        public static string EventFeatureClassSpecialCharactersNotAllowed {
            get {
                return ResourceManager.GetString("EventFeatureClassSpecialCharactersNotAllowed", resourceCulture);
            }
        }
        
        public static string EventID {
            get {
                return ResourceManager.GetString("EventID", resourceCulture);
            }
        }
        
        public static string EventLayerWarning {
            get {
                return ResourceManager.GetString("EventLayerWarning", resourceCulture);
            }
        }
        
        public static string EventLocksRequiredReconcileIsRequiredSingleRoute {
            get {
                return ResourceManager.GetString("EventLocksRequiredReconcileIsRequiredSingleRoute", resourceCulture);
            }
        }
        
        public static string EventLocksRequiredReconcileMultipleVersionsRequired {
            get {
                return ResourceManager.GetString("EventLocksRequiredReconcileMultipleVersionsRequired", resourceCulture);
            }
        }
        
        public static string EventLocksRequiredReconcileSingleVersionRequired {
            get {
                return ResourceManager.GetString("EventLocksRequiredReconcileSingleVersionRequired", resourceCulture);
            }
        }
        
        public static string EventLocksRequiredRouteIdLockedByUser {
            get {
                return ResourceManager.GetString("EventLocksRequiredRouteIdLockedByUser", resourceCulture);
            }
        }
        
        public static string EventNameAlreadyExists {
            get {
                return ResourceManager.GetString("EventNameAlreadyExists", resourceCulture);
            }
        }
        
        public static string EventNameHasSpecialCharacters {
            get {
                return ResourceManager.GetString("EventNameHasSpecialCharacters", resourceCulture);
            }
        }
        
        public static string EventNameLabel {
            get {
                return ResourceManager.GetString("EventNameLabel", resourceCulture);
            }
        }
        
        public static string EventNameNotUnique {
            get {
                return ResourceManager.GetString("EventNameNotUnique", resourceCulture);
            }
        }
        
        public static string EventNameSpecialCharactersNotAllowed {
            get {
                return ResourceManager.GetString("EventNameSpecialCharactersNotAllowed", resourceCulture);
            }
        }
        
        public static string EventPropertiesFeatureClassNameAlias {
            get {
                return ResourceManager.GetString("EventPropertiesFeatureClassNameAlias", resourceCulture);
            }
        }
        
        public static string EventPropertiesGeometryTypeKeyFields {
            get {
                return ResourceManager.GetString("EventPropertiesGeometryTypeKeyFields", resourceCulture);
            }
        }
        
        public static string EventReferentOffsetFieldSettings {
            get {
                return ResourceManager.GetString("EventReferentOffsetFieldSettings", resourceCulture);
            }
        }
        
        public static string EventsSpanRoutesWarning {
            get {
                return ResourceManager.GetString("EventsSpanRoutesWarning", resourceCulture);
            }
        }
        
        public static string EventStationingFieldSettings {
            get {
                return ResourceManager.GetString("EventStationingFieldSettings", resourceCulture);
            }
        }
        
        public static string EventTableLabel {
            get {
                return ResourceManager.GetString("EventTableLabel", resourceCulture);
            }
        }
        
        public static string ExceptionStackLabel {
            get {
                return ResourceManager.GetString("ExceptionStackLabel", resourceCulture);
            }
        }
        
        public static string ExecuteIntersectError {
            get {
                return ResourceManager.GetString("ExecuteIntersectError", resourceCulture);
            }
        }
        
        public static string Executing {
            get {
                return ResourceManager.GetString("Executing", resourceCulture);
            }
        }
        
        public static string ExtensionAvailable {
            get {
                return ResourceManager.GetString("ExtensionAvailable", resourceCulture);
            }
        }
        
        public static string ExtensionFailed {
            get {
                return ResourceManager.GetString("ExtensionFailed", resourceCulture);
            }
        }
        
        public static string ExtensionNotLicensed {
            get {
                return ResourceManager.GetString("ExtensionNotLicensed", resourceCulture);
            }
        }
        
        public static string ExtensionUnavailable {
            get {
                return ResourceManager.GetString("ExtensionUnavailable", resourceCulture);
            }
        }
        
        public static string ExternalEvent {
            get {
                return ResourceManager.GetString("ExternalEvent", resourceCulture);
            }
        }
        
        public static string ExternalEventNotSDE {
            get {
                return ResourceManager.GetString("ExternalEventNotSDE", resourceCulture);
            }
        }
        
        public static string ExternalEventSameDBMS {
            get {
                return ResourceManager.GetString("ExternalEventSameDBMS", resourceCulture);
            }
        }
        
        public static string ExternalTableNameLabel {
            get {
                return ResourceManager.GetString("ExternalTableNameLabel", resourceCulture);
            }
        }
        
        public static string ExtractCommonCenterlinesError {
            get {
                return ResourceManager.GetString("ExtractCommonCenterlinesError", resourceCulture);
            }
        }
        
        public static string ExtractingCommonCenterlines {
            get {
                return ResourceManager.GetString("ExtractingCommonCenterlines", resourceCulture);
            }
        }
        
        public static string ExtractingCommonCenterlinesPercentComplete {
            get {
                return ResourceManager.GetString("ExtractingCommonCenterlinesPercentComplete", resourceCulture);
            }
        }
        
        public static string FCNotValid {
            get {
                return ResourceManager.GetString("FCNotValid", resourceCulture);
            }
        }
        
        public static string FeatureClass {
            get {
                return ResourceManager.GetString("FeatureClass", resourceCulture);
            }
        }
        
        public static string FeatureClassAliasLabel {
            get {
                return ResourceManager.GetString("FeatureClassAliasLabel", resourceCulture);
            }
        }
        
        public static string FeatureClassAlreadyAddedToList {
            get {
                return ResourceManager.GetString("FeatureClassAlreadyAddedToList", resourceCulture);
            }
        }
        
        public static string FeatureClassAlreadyUsed {
            get {
                return ResourceManager.GetString("FeatureClassAlreadyUsed", resourceCulture);
            }
        }
        
        public static string FeatureClassDifferentSpatialReference {
            get {
                return ResourceManager.GetString("FeatureClassDifferentSpatialReference", resourceCulture);
            }
        }
        
        public static string FeatureClassesRouteIDLessThanRequiredLength {
            get {
                return ResourceManager.GetString("FeatureClassesRouteIDLessThanRequiredLength", resourceCulture);
            }
        }
        
        public static string FeatureClassLabel {
            get {
                return ResourceManager.GetString("FeatureClassLabel", resourceCulture);
            }
        }
        
        public static string FeatureClassName {
            get {
                return ResourceManager.GetString("FeatureClassName", resourceCulture);
            }
        }
        
        public static string FeatureClassNameLabel {
            get {
                return ResourceManager.GetString("FeatureClassNameLabel", resourceCulture);
            }
        }
        
        public static string FeatureClassNameNotValidForWorkspace {
            get {
                return ResourceManager.GetString("FeatureClassNameNotValidForWorkspace", resourceCulture);
            }
        }
        
        public static string FeatureClassOrTableLabel {
            get {
                return ResourceManager.GetString("FeatureClassOrTableLabel", resourceCulture);
            }
        }
        
        public static string FeatureClassSpatialReferenceNotSet {
            get {
                return ResourceManager.GetString("FeatureClassSpatialReferenceNotSet", resourceCulture);
            }
        }
        
        public static string FeatureClassSpatialReferencesDifferent {
            get {
                return ResourceManager.GetString("FeatureClassSpatialReferencesDifferent", resourceCulture);
            }
        }
        
        public static string FeatureID {
            get {
                return ResourceManager.GetString("FeatureID", resourceCulture);
            }
        }
        
        public static string FiAMPnish {
            get {
                return ResourceManager.GetString("FiAMPnish", resourceCulture);
            }
        }
        
        public static string FieldAlreadyExists {
            get {
                return ResourceManager.GetString("FieldAlreadyExists", resourceCulture);
            }
        }
        
        public static string FieldAndMessage {
            get {
                return ResourceManager.GetString("FieldAndMessage", resourceCulture);
            }
        }
        
        public static string FieldMapping {
            get {
                return ResourceManager.GetString("FieldMapping", resourceCulture);
            }
        }
        
        public static string FieldMappingErrorRowColumnValue {
            get {
                return ResourceManager.GetString("FieldMappingErrorRowColumnValue", resourceCulture);
            }
        }
        
        public static string FieldNameAndAlias {
            get {
                return ResourceManager.GetString("FieldNameAndAlias", resourceCulture);
            }
        }
        
        public static string FieldNameSelectDifferentFields {
            get {
                return ResourceManager.GetString("FieldNameSelectDifferentFields", resourceCulture);
            }
        }
        
        public static string FieldNameSpecialCharacters {
            get {
                return ResourceManager.GetString("FieldNameSpecialCharacters", resourceCulture);
            }
        }
        
        public static string FieldNameSpecialCharactersNotAllowed {
            get {
                return ResourceManager.GetString("FieldNameSpecialCharactersNotAllowed", resourceCulture);
            }
        }
        
        public static string FieldNotSpecified {
            get {
                return ResourceManager.GetString("FieldNotSpecified", resourceCulture);
            }
        }
        
        public static string FieldPadding {
            get {
                return ResourceManager.GetString("FieldPadding", resourceCulture);
            }
        }
        
        public static string FieldSelection {
            get {
                return ResourceManager.GetString("FieldSelection", resourceCulture);
            }
        }
        
        public static string FieldSelectionNotUnique {
            get {
                return ResourceManager.GetString("FieldSelectionNotUnique", resourceCulture);
            }
        }
        
        public static string FieldType {
            get {
                return ResourceManager.GetString("FieldType", resourceCulture);
            }
        }
        
        public static string FinalizingEstimatedTime {
            get {
                return ResourceManager.GetString("FinalizingEstimatedTime", resourceCulture);
            }
        }
        
        public static string FinalizingMayTakeTime {
            get {
                return ResourceManager.GetString("FinalizingMayTakeTime", resourceCulture);
            }
        }
        
        public static string FinalizingTransaction {
            get {
                return ResourceManager.GetString("FinalizingTransaction", resourceCulture);
            }
        }
        
        public static string FixedLength {
            get {
                return ResourceManager.GetString("FixedLength", resourceCulture);
            }
        }
        
        public static string FlashRouteLocation {
            get {
                return ResourceManager.GetString("FlashRouteLocation", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap FolderConnectionsFolderOpenState16 {
            get {
                object obj = ResourceManager.GetObject("FolderConnectionsFolderOpenState16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string FormClosing {
            get {
                return ResourceManager.GetString("FormClosing", resourceCulture);
            }
        }
        
        public static string From {
            get {
                return ResourceManager.GetString("From", resourceCulture);
            }
        }
        
        public static string FromDate {
            get {
                return ResourceManager.GetString("FromDate", resourceCulture);
            }
        }
        
        public static string FromMeasure {
            get {
                return ResourceManager.GetString("FromMeasure", resourceCulture);
            }
        }
        
        public static string FromMeasureDescription {
            get {
                return ResourceManager.GetString("FromMeasureDescription", resourceCulture);
            }
        }
        
        public static string FromMeasureFieldLabel {
            get {
                return ResourceManager.GetString("FromMeasureFieldLabel", resourceCulture);
            }
        }
        
        public static string FromOffsetFieldLabel {
            get {
                return ResourceManager.GetString("FromOffsetFieldLabel", resourceCulture);
            }
        }
        
        public static string FromReferentLocation {
            get {
                return ResourceManager.GetString("FromReferentLocation", resourceCulture);
            }
        }
        
        public static string FromReferentMethod {
            get {
                return ResourceManager.GetString("FromReferentMethod", resourceCulture);
            }
        }
        
        public static string FromReferentOffset {
            get {
                return ResourceManager.GetString("FromReferentOffset", resourceCulture);
            }
        }
        
        public static string FromReferentOffsetFields {
            get {
                return ResourceManager.GetString("FromReferentOffsetFields", resourceCulture);
            }
        }
        
        public static string FromRouteID {
            get {
                return ResourceManager.GetString("FromRouteID", resourceCulture);
            }
        }
        
        public static string FromRouteName {
            get {
                return ResourceManager.GetString("FromRouteName", resourceCulture);
            }
        }
        
        public static string FromToDateCannotBeSameField {
            get {
                return ResourceManager.GetString("FromToDateCannotBeSameField", resourceCulture);
            }
        }
        
        public static string GeneralEventProperties {
            get {
                return ResourceManager.GetString("GeneralEventProperties", resourceCulture);
            }
        }
        
        public static string GeneralNetworkProperties {
            get {
                return ResourceManager.GetString("GeneralNetworkProperties", resourceCulture);
            }
        }
        
        public static string GeneralProperties {
            get {
                return ResourceManager.GetString("GeneralProperties", resourceCulture);
            }
        }
        
        public static string GenerateCalibrationPoints {
            get {
                return ResourceManager.GetString("GenerateCalibrationPoints", resourceCulture);
            }
        }
        
        public static string GenerateRoutes {
            get {
                return ResourceManager.GetString("GenerateRoutes", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap GenericBlackAdd16 {
            get {
                object obj = ResourceManager.GetObject("GenericBlackAdd16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap GenericBlackDelete_B_16 {
            get {
                object obj = ResourceManager.GetObject("GenericBlackDelete_B_16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap GenericDeleteBlackSmall16 {
            get {
                object obj = ResourceManager.GetObject("GenericDeleteBlackSmall16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string Greater {
            get {
                return ResourceManager.GetString("Greater", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap GreenArrow1 {
            get {
                object obj = ResourceManager.GetObject("GreenArrow1", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap GreenArrow2 {
            get {
                object obj = ResourceManager.GetObject("GreenArrow2", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string Guid {
            get {
                return ResourceManager.GetString("Guid", resourceCulture);
            }
        }
        
        public static string GuidOrStringField {
            get {
                return ResourceManager.GetString("GuidOrStringField", resourceCulture);
            }
        }
        
        public static string HideDetails {
            get {
                return ResourceManager.GetString("HideDetails", resourceCulture);
            }
        }
        
        public static string HonorReferentLocation {
            get {
                return ResourceManager.GetString("HonorReferentLocation", resourceCulture);
            }
        }
        
        public static string HonorRouteMeasure {
            get {
                return ResourceManager.GetString("HonorRouteMeasure", resourceCulture);
            }
        }
        
        public static string ID {
            get {
                return ResourceManager.GetString("ID", resourceCulture);
            }
        }
        
        public static string IdentifyingNewRoutesPercent {
            get {
                return ResourceManager.GetString("IdentifyingNewRoutesPercent", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap IdentifyLRMS16 {
            get {
                object obj = ResourceManager.GetObject("IdentifyLRMS16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap IdentifyLRMS32 {
            get {
                object obj = ResourceManager.GetObject("IdentifyLRMS32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string IdentifyLRSRouteLocations {
            get {
                return ResourceManager.GetString("IdentifyLRSRouteLocations", resourceCulture);
            }
        }
        
        public static string IdentifyMeasuresToolMessage {
            get {
                return ResourceManager.GetString("IdentifyMeasuresToolMessage", resourceCulture);
            }
        }
        
        public static string IncrementNotNumber {
            get {
                return ResourceManager.GetString("IncrementNotNumber", resourceCulture);
            }
        }
        
        public static string IncrementNotPositive {
            get {
                return ResourceManager.GetString("IncrementNotPositive", resourceCulture);
            }
        }
        
        public static string IncrementValueNotPositiveNumber {
            get {
                return ResourceManager.GetString("IncrementValueNotPositiveNumber", resourceCulture);
            }
        }
        
        public static string Info {
            get {
                return ResourceManager.GetString("Info", resourceCulture);
            }
        }
        
        public static string InitializeWindowError {
            get {
                return ResourceManager.GetString("InitializeWindowError", resourceCulture);
            }
        }
        
        public static string InitializingSystemTables {
            get {
                return ResourceManager.GetString("InitializingSystemTables", resourceCulture);
            }
        }
        
        public static string InputValidSnapTolerance {
            get {
                return ResourceManager.GetString("InputValidSnapTolerance", resourceCulture);
            }
        }
        
        public static string InsufficientPermissionToOpenEventTable {
            get {
                return ResourceManager.GetString("InsufficientPermissionToOpenEventTable", resourceCulture);
            }
        }
        
        public static string InterruptCurrentOperationYesNo {
            get {
                return ResourceManager.GetString("InterruptCurrentOperationYesNo", resourceCulture);
            }
        }
        
        public static string IntersectionClassConfigurationError {
            get {
                return ResourceManager.GetString("IntersectionClassConfigurationError", resourceCulture);
            }
        }
        
        public static string IntersectionClassNameHasSpecialCharacters {
            get {
                return ResourceManager.GetString("IntersectionClassNameHasSpecialCharacters", resourceCulture);
            }
        }
        
        public static string IntersectionClassNameNotUnique {
            get {
                return ResourceManager.GetString("IntersectionClassNameNotUnique", resourceCulture);
            }
        }
        
        public static string IntersectionClassNameSpecialCharactersNotAllowed {
            get {
                return ResourceManager.GetString("IntersectionClassNameSpecialCharactersNotAllowed", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap IntersectionFeatureClass16 {
            get {
                object obj = ResourceManager.GetObject("IntersectionFeatureClass16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap IntersectionFeatureClass32 {
            get {
                object obj = ResourceManager.GetObject("IntersectionFeatureClass32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap IntersectionFeatureClassInvalid16 {
            get {
                object obj = ResourceManager.GetObject("IntersectionFeatureClassInvalid16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap IntersectionFeatureClassInvalid32 {
            get {
                object obj = ResourceManager.GetObject("IntersectionFeatureClassInvalid32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string IntersectionFeatureClassNameNotAddedToDomain {
            get {
                return ResourceManager.GetString("IntersectionFeatureClassNameNotAddedToDomain", resourceCulture);
            }
        }
        
        public static string IntersectionID {
            get {
                return ResourceManager.GetString("IntersectionID", resourceCulture);
            }
        }
        
        public static string IntersectionInputs {
            get {
                return ResourceManager.GetString("IntersectionInputs", resourceCulture);
            }
        }
        
        public static string IntersectionName {
            get {
                return ResourceManager.GetString("IntersectionName", resourceCulture);
            }
        }
        
        public static string IntersectionNotRegisteredAsVersioned {
            get {
                return ResourceManager.GetString("IntersectionNotRegisteredAsVersioned", resourceCulture);
            }
        }
        
        public static string IntersectionsCreateConfirmLocking {
            get {
                return ResourceManager.GetString("IntersectionsCreateConfirmLocking", resourceCulture);
            }
        }
        
        public static string IntersectionsCreateConflictingLockExists {
            get {
                return ResourceManager.GetString("IntersectionsCreateConflictingLockExists", resourceCulture);
            }
        }
        
        public static string IntersectionsUpdateConfirmLocking {
            get {
                return ResourceManager.GetString("IntersectionsUpdateConfirmLocking", resourceCulture);
            }
        }
        
        public static string IntersectionsUpdateConflictingLockExists {
            get {
                return ResourceManager.GetString("IntersectionsUpdateConflictingLockExists", resourceCulture);
            }
        }
        
        public static string InvalidClusterTolerance {
            get {
                return ResourceManager.GetString("InvalidClusterTolerance", resourceCulture);
            }
        }
        
        public static string InvalidDate {
            get {
                return ResourceManager.GetString("InvalidDate", resourceCulture);
            }
        }
        
        public static string InvalidDateFormat {
            get {
                return ResourceManager.GetString("InvalidDateFormat", resourceCulture);
            }
        }
        
        public static string InvalidEmailID {
            get {
                return ResourceManager.GetString("InvalidEmailID", resourceCulture);
            }
        }
        
        public static string InvalidNetworkRouteIDFieldType {
            get {
                return ResourceManager.GetString("InvalidNetworkRouteIDFieldType", resourceCulture);
            }
        }
        
        public static string InvalidPriorityRules {
            get {
                return ResourceManager.GetString("InvalidPriorityRules", resourceCulture);
            }
        }
        
        public static string InvalidRasterDataset {
            get {
                return ResourceManager.GetString("InvalidRasterDataset", resourceCulture);
            }
        }
        
        public static string InvalidSecondValue {
            get {
                return ResourceManager.GetString("InvalidSecondValue", resourceCulture);
            }
        }
        
        public static string InvalidStationMeasureDecreaseValues {
            get {
                return ResourceManager.GetString("InvalidStationMeasureDecreaseValues", resourceCulture);
            }
        }
        
        public static string InvalidVersionName {
            get {
                return ResourceManager.GetString("InvalidVersionName", resourceCulture);
            }
        }
        
        public static string InvalidZFactor {
            get {
                return ResourceManager.GetString("InvalidZFactor", resourceCulture);
            }
        }
        
        public static string LaunchAppendEventsToolError {
            get {
                return ResourceManager.GetString("LaunchAppendEventsToolError", resourceCulture);
            }
        }
        
        public static string LaunchUpdateCPError {
            get {
                return ResourceManager.GetString("LaunchUpdateCPError", resourceCulture);
            }
        }
        
        public static string Layers {
            get {
                return ResourceManager.GetString("Layers", resourceCulture);
            }
        }
        
        public static string Left {
            get {
                return ResourceManager.GetString("Left", resourceCulture);
            }
        }
        
        public static string LeftAndRight {
            get {
                return ResourceManager.GetString("LeftAndRight", resourceCulture);
            }
        }
        
        public static string Length {
            get {
                return ResourceManager.GetString("Length", resourceCulture);
            }
        }
        
        public static string LengthFieldLabel {
            get {
                return ResourceManager.GetString("LengthFieldLabel", resourceCulture);
            }
        }
        
        public static string Lesser {
            get {
                return ResourceManager.GetString("Lesser", resourceCulture);
            }
        }
        
        public static string LessNullGreater {
            get {
                return ResourceManager.GetString("LessNullGreater", resourceCulture);
            }
        }
        
        public static string LicenseNotAvailable {
            get {
                return ResourceManager.GetString("LicenseNotAvailable", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap LineEventFeatureClass16 {
            get {
                object obj = ResourceManager.GetObject("LineEventFeatureClass16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap LineEventFeatureClass32 {
            get {
                object obj = ResourceManager.GetObject("LineEventFeatureClass32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap LineEventFeatureClassInvalid16 {
            get {
                object obj = ResourceManager.GetObject("LineEventFeatureClassInvalid16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap LineEventFeatureClassInvalid32 {
            get {
                object obj = ResourceManager.GetObject("LineEventFeatureClassInvalid32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string LineID {
            get {
                return ResourceManager.GetString("LineID", resourceCulture);
            }
        }
        
        public static string LineName {
            get {
                return ResourceManager.GetString("LineName", resourceCulture);
            }
        }
        
        public static string LineOrder {
            get {
                return ResourceManager.GetString("LineOrder", resourceCulture);
            }
        }
        
        public static string LoadEventRecordsYesNo {
            get {
                return ResourceManager.GetString("LoadEventRecordsYesNo", resourceCulture);
            }
        }
        
        public static string LoadEventsSurrogateVersion {
            get {
                return ResourceManager.GetString("LoadEventsSurrogateVersion", resourceCulture);
            }
        }
        
        public static string LoadingRoutesCountAndPercent {
            get {
                return ResourceManager.GetString("LoadingRoutesCountAndPercent", resourceCulture);
            }
        }
        
        public static string LoadingRoutesFailed {
            get {
                return ResourceManager.GetString("LoadingRoutesFailed", resourceCulture);
            }
        }
        
        public static string LoadRoutes {
            get {
                return ResourceManager.GetString("LoadRoutes", resourceCulture);
            }
        }
        
        public static string LoadRoutesError {
            get {
                return ResourceManager.GetString("LoadRoutesError", resourceCulture);
            }
        }
        
        public static string LoadRoutesFailed {
            get {
                return ResourceManager.GetString("LoadRoutesFailed", resourceCulture);
            }
        }
        
        public static string LoadRoutesYesNo {
            get {
                return ResourceManager.GetString("LoadRoutesYesNo", resourceCulture);
            }
        }
        
        public static string LoadRouteUpdates {
            get {
                return ResourceManager.GetString("LoadRouteUpdates", resourceCulture);
            }
        }
        
        public static string LoadsRoutes {
            get {
                return ResourceManager.GetString("LoadsRoutes", resourceCulture);
            }
        }
        
        public static string LocalEventTableNotRegisteredAsVersioned {
            get {
                return ResourceManager.GetString("LocalEventTableNotRegisteredAsVersioned", resourceCulture);
            }
        }
        
        public static string LocationError {
            get {
                return ResourceManager.GetString("LocationError", resourceCulture);
            }
        }
        
        public static string LocationXYUnits {
            get {
                return ResourceManager.GetString("LocationXYUnits", resourceCulture);
            }
        }
        
        public static string LockAllRoutesBeforeEdit {
            get {
                return ResourceManager.GetString("LockAllRoutesBeforeEdit", resourceCulture);
            }
        }
        
        public static string LocksAndNotifications {
            get {
                return ResourceManager.GetString("LocksAndNotifications", resourceCulture);
            }
        }
        
        public static string LookupDisplayField {
            get {
                return ResourceManager.GetString("LookupDisplayField", resourceCulture);
            }
        }
        
        public static string LookupKeyField {
            get {
                return ResourceManager.GetString("LookupKeyField", resourceCulture);
            }
        }
        
        public static string LookupTable {
            get {
                return ResourceManager.GetString("LookupTable", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Icon LRMs {
            get {
                object obj = ResourceManager.GetObject("LRMs", resourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap LRMs16 {
            get {
                object obj = ResourceManager.GetObject("LRMs16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string LRSEvent {
            get {
                return ResourceManager.GetString("LRSEvent", resourceCulture);
            }
        }
        
        public static string LRSIntersectionClass {
            get {
                return ResourceManager.GetString("LRSIntersectionClass", resourceCulture);
            }
        }
        
        public static string LRSIntersectionClassCategory {
            get {
                return ResourceManager.GetString("LRSIntersectionClassCategory", resourceCulture);
            }
        }
        
        public static string LRSIsNotSetError {
            get {
                return ResourceManager.GetString("LRSIsNotSetError", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap LrsLargeIcon {
            get {
                object obj = ResourceManager.GetObject("LrsLargeIcon", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string LRSNetwork {
            get {
                return ResourceManager.GetString("LRSNetwork", resourceCulture);
            }
        }
        
        public static string LRSNetworkProperties {
            get {
                return ResourceManager.GetString("LRSNetworkProperties", resourceCulture);
            }
        }
        
        public static string LRSNotSet {
            get {
                return ResourceManager.GetString("LRSNotSet", resourceCulture);
            }
        }
        
        public static string LRSProperties {
            get {
                return ResourceManager.GetString("LRSProperties", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap LrsSmallIcon {
            get {
                object obj = ResourceManager.GetObject("LrsSmallIcon", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string LRSUpgradeRequired {
            get {
                return ResourceManager.GetString("LRSUpgradeRequired", resourceCulture);
            }
        }
        
        public static string LRSUpgradeRequiredBeforeCreateEvent {
            get {
                return ResourceManager.GetString("LRSUpgradeRequiredBeforeCreateEvent", resourceCulture);
            }
        }
        
        public static string MainInstruction {
            get {
                return ResourceManager.GetString("MainInstruction", resourceCulture);
            }
        }
        
        public static string MainInstructionText {
            get {
                return ResourceManager.GetString("MainInstructionText", resourceCulture);
            }
        }
        
        public static string MalformedRouteID {
            get {
                return ResourceManager.GetString("MalformedRouteID", resourceCulture);
            }
        }
        
        public static string ManuallyRemoveBeforeDeleteNetwork {
            get {
                return ResourceManager.GetString("ManuallyRemoveBeforeDeleteNetwork", resourceCulture);
            }
        }
        
        public static string ManuallyRemoveDerivedNetworkBeforeDeleteNetwork {
            get {
                return ResourceManager.GetString("ManuallyRemoveDerivedNetworkBeforeDeleteNetwork", resourceCulture);
            }
        }
        
        public static string MapAllFields {
            get {
                return ResourceManager.GetString("MapAllFields", resourceCulture);
            }
        }
        
        public static string MapFieldsStoreReferenceOffset {
            get {
                return ResourceManager.GetString("MapFieldsStoreReferenceOffset", resourceCulture);
            }
        }
        
        public static string MapFieldsStoreStationing {
            get {
                return ResourceManager.GetString("MapFieldsStoreStationing", resourceCulture);
            }
        }
        
        public static string MapNetworkFieldName {
            get {
                return ResourceManager.GetString("MapNetworkFieldName", resourceCulture);
            }
        }
        
        public static string Measure {
            get {
                return ResourceManager.GetString("Measure", resourceCulture);
            }
        }
        
        public static string MeasureFieldLabel {
            get {
                return ResourceManager.GetString("MeasureFieldLabel", resourceCulture);
            }
        }
        
        public static string MeasureValue {
            get {
                return ResourceManager.GetString("MeasureValue", resourceCulture);
            }
        }
        
        public static string MessageTitle {
            get {
                return ResourceManager.GetString("MessageTitle", resourceCulture);
            }
        }
        
        public static string MinFieldLengthValue {
            get {
                return ResourceManager.GetString("MinFieldLengthValue", resourceCulture);
            }
        }
        
        public static string MinimalSchema {
            get {
                return ResourceManager.GetString("MinimalSchema", resourceCulture);
            }
        }
        
        public static string MinRequiredFieldLegnthValue {
            get {
                return ResourceManager.GetString("MinRequiredFieldLegnthValue", resourceCulture);
            }
        }
        
        public static string MinRequiredNetworkFieldLegnthValue {
            get {
                return ResourceManager.GetString("MinRequiredNetworkFieldLegnthValue", resourceCulture);
            }
        }
        
        public static string MismatchedRouteIDNames {
            get {
                return ResourceManager.GetString("MismatchedRouteIDNames", resourceCulture);
            }
        }
        
        public static string MismatchedRouteNamesID {
            get {
                return ResourceManager.GetString("MismatchedRouteNamesID", resourceCulture);
            }
        }
        
        public static string MissingAheadStationField {
            get {
                return ResourceManager.GetString("MissingAheadStationField", resourceCulture);
            }
        }
        
        public static string MissingBackStationField {
            get {
                return ResourceManager.GetString("MissingBackStationField", resourceCulture);
            }
        }
        
        public static string MissingEndEventIDField {
            get {
                return ResourceManager.GetString("MissingEndEventIDField", resourceCulture);
            }
        }
        
        public static string MissingEventAlias {
            get {
                return ResourceManager.GetString("MissingEventAlias", resourceCulture);
            }
        }
        
        public static string MissingEventFeatureClassName {
            get {
                return ResourceManager.GetString("MissingEventFeatureClassName", resourceCulture);
            }
        }
        
        public static string MissingEventIDField {
            get {
                return ResourceManager.GetString("MissingEventIDField", resourceCulture);
            }
        }
        
        public static string MissingEventTable {
            get {
                return ResourceManager.GetString("MissingEventTable", resourceCulture);
            }
        }
        
        public static string MissingFeatureClass {
            get {
                return ResourceManager.GetString("MissingFeatureClass", resourceCulture);
            }
        }
        
        public static string MissingFeatureClassNameField {
            get {
                return ResourceManager.GetString("MissingFeatureClassNameField", resourceCulture);
            }
        }
        
        public static string MissingFeatureIDField {
            get {
                return ResourceManager.GetString("MissingFeatureIDField", resourceCulture);
            }
        }
        
        public static string MissingFieldName {
            get {
                return ResourceManager.GetString("MissingFieldName", resourceCulture);
            }
        }
        
        public static string MissingIntersectionClassName {
            get {
                return ResourceManager.GetString("MissingIntersectionClassName", resourceCulture);
            }
        }
        
        public static string MissingIntersectionFeatureClass {
            get {
                return ResourceManager.GetString("MissingIntersectionFeatureClass", resourceCulture);
            }
        }
        
        public static string MissingIntersectionIDField {
            get {
                return ResourceManager.GetString("MissingIntersectionIDField", resourceCulture);
            }
        }
        
        public static string MissingIntersectionName {
            get {
                return ResourceManager.GetString("MissingIntersectionName", resourceCulture);
            }
        }
        
        public static string MissingLengthField {
            get {
                return ResourceManager.GetString("MissingLengthField", resourceCulture);
            }
        }
        
        public static string MissingMeasureField {
            get {
                return ResourceManager.GetString("MissingMeasureField", resourceCulture);
            }
        }
        
        public static string MissingNetworkDefinition {
            get {
                return ResourceManager.GetString("MissingNetworkDefinition", resourceCulture);
            }
        }
        
        public static string MissingOffsetField {
            get {
                return ResourceManager.GetString("MissingOffsetField", resourceCulture);
            }
        }
        
        public static string MissingOffsetUnits {
            get {
                return ResourceManager.GetString("MissingOffsetUnits", resourceCulture);
            }
        }
        
        public static string MissingParentEvent {
            get {
                return ResourceManager.GetString("MissingParentEvent", resourceCulture);
            }
        }
        
        public static string MissingParentEventReferenceIDField {
            get {
                return ResourceManager.GetString("MissingParentEventReferenceIDField", resourceCulture);
            }
        }
        
        public static string MissingReferentLocationField {
            get {
                return ResourceManager.GetString("MissingReferentLocationField", resourceCulture);
            }
        }
        
        public static string MissingReferentMethodField {
            get {
                return ResourceManager.GetString("MissingReferentMethodField", resourceCulture);
            }
        }
        
        public static string MissingReferentOffsetField {
            get {
                return ResourceManager.GetString("MissingReferentOffsetField", resourceCulture);
            }
        }
        
        public static string MissingRouteIDField {
            get {
                return ResourceManager.GetString("MissingRouteIDField", resourceCulture);
            }
        }
        
        public static string MissingSchemaTable {
            get {
                return ResourceManager.GetString("MissingSchemaTable", resourceCulture);
            }
        }
        
        public static string MissingStationUnitOfMeasure {
            get {
                return ResourceManager.GetString("MissingStationUnitOfMeasure", resourceCulture);
            }
        }
        
        public static string MissingToMeasureField {
            get {
                return ResourceManager.GetString("MissingToMeasureField", resourceCulture);
            }
        }
        
        public static string MissingToOffsetField {
            get {
                return ResourceManager.GetString("MissingToOffsetField", resourceCulture);
            }
        }
        
        public static string MissingValue {
            get {
                return ResourceManager.GetString("MissingValue", resourceCulture);
            }
        }
        
        public static string MissingXCoordField {
            get {
                return ResourceManager.GetString("MissingXCoordField", resourceCulture);
            }
        }
        
        public static string MissingYCoordField {
            get {
                return ResourceManager.GetString("MissingYCoordField", resourceCulture);
            }
        }
        
        public static string Move {
            get {
                return ResourceManager.GetString("Move", resourceCulture);
            }
        }
        
        public static string MToleranceToolTip {
            get {
                return ResourceManager.GetString("MToleranceToolTip", resourceCulture);
            }
        }
        
        public static string MultiFieldConfiguration {
            get {
                return ResourceManager.GetString("MultiFieldConfiguration", resourceCulture);
            }
        }
        
        public static string MustBeBetween1AndValue {
            get {
                return ResourceManager.GetString("MustBeBetween1AndValue", resourceCulture);
            }
        }
        
        public static string MustBePositiveDecimalNumber {
            get {
                return ResourceManager.GetString("MustBePositiveDecimalNumber", resourceCulture);
            }
        }
        
        public static string MValueNotSpecifiedCount {
            get {
                return ResourceManager.GetString("MValueNotSpecifiedCount", resourceCulture);
            }
        }
        
        public static string NameIntersectionClass {
            get {
                return ResourceManager.GetString("NameIntersectionClass", resourceCulture);
            }
        }
        
        public static string NetworkAliasNameHasSpecialCharacters {
            get {
                return ResourceManager.GetString("NetworkAliasNameHasSpecialCharacters", resourceCulture);
            }
        }
        
        public static string NetworkAliasNameSpecialCharactersNotAllowed {
            get {
                return ResourceManager.GetString("NetworkAliasNameSpecialCharactersNotAllowed", resourceCulture);
            }
        }
        
        public static string NetworkCreated {
            get {
                return ResourceManager.GetString("NetworkCreated", resourceCulture);
            }
        }
        
        public static string NetworkCreationError {
            get {
                return ResourceManager.GetString("NetworkCreationError", resourceCulture);
            }
        }
        
        public static string NetworkDerivedFromThisNetwork {
            get {
                return ResourceManager.GetString("NetworkDerivedFromThisNetwork", resourceCulture);
            }
        }
        
        public static string NetworkDuplicateName {
            get {
                return ResourceManager.GetString("NetworkDuplicateName", resourceCulture);
            }
        }
        
        public static string NetworkFCAlreadyExists {
            get {
                return ResourceManager.GetString("NetworkFCAlreadyExists", resourceCulture);
            }
        }
        
        public static string NetworkFeatureClassColumns {
            get {
                return ResourceManager.GetString("NetworkFeatureClassColumns", resourceCulture);
            }
        }
        
        public static string NetworkFeatureClassEmptyButHasRecords {
            get {
                return ResourceManager.GetString("NetworkFeatureClassEmptyButHasRecords", resourceCulture);
            }
        }

        public static string NetworkFeatureClassNameHasSpecialCharacters {
            get
            {
                return ResourceManager.GetString("NetworkFeatureClassNameHasSpecialCharacters", resourceCulture);
            }
        }

        public static string NetworkFeatureClassNameSpecialCharactersNotAllowed {
            get
            {
                return ResourceManager.GetString("NetworkFeatureClassNameSpecialCharactersNotAllowed", resourceCulture);
            }
        }

        public static string NetworkFeaturesTotalCount {
            get {
                return ResourceManager.GetString("NetworkFeaturesTotalCount", resourceCulture);
            }
        }
        
        public static string NetworkHasZs {
            get {
                return ResourceManager.GetString("NetworkHasZs", resourceCulture);
            }
        }
        
        public static string NetworkID {
            get {
                return ResourceManager.GetString("NetworkID", resourceCulture);
            }
        }
        
        public static string NetworkIDDescription {
            get {
                return ResourceManager.GetString("NetworkIDDescription", resourceCulture);
            }
        }
        
        public static string NetworkInvalidFeatureClass {
            get {
                return ResourceManager.GetString("NetworkInvalidFeatureClass", resourceCulture);
            }
        }
        
        public static string NetworkNameAliasUnits {
            get {
                return ResourceManager.GetString("NetworkNameAliasUnits", resourceCulture);
            }
        }
        
        public static string NetworkNameDerivedNetwork {
            get {
                return ResourceManager.GetString("NetworkNameDerivedNetwork", resourceCulture);
            }
        }
        
        public static string NetworkNameError {
            get {
                return ResourceManager.GetString("NetworkNameError", resourceCulture);
            }
        }
        
        public static string NetworkNameLRSNetworkProperties {
            get {
                return ResourceManager.GetString("NetworkNameLRSNetworkProperties", resourceCulture);
            }
        }
        
        public static string NetworkNameMissing {
            get {
                return ResourceManager.GetString("NetworkNameMissing", resourceCulture);
            }
        }
        
        public static string NetworkNameRegisteredEventCount {
            get {
                return ResourceManager.GetString("NetworkNameRegisteredEventCount", resourceCulture);
            }
        }
        
        public static string NetworkNameRegisteredIntersectionCount {
            get {
                return ResourceManager.GetString("NetworkNameRegisteredIntersectionCount", resourceCulture);
            }
        }
        
        public static string NetworkNotZEnabled {
            get {
                return ResourceManager.GetString("NetworkNotZEnabled", resourceCulture);
            }
        }
        
        public static string NetworkNoZs {
            get {
                return ResourceManager.GetString("NetworkNoZs", resourceCulture);
            }
        }
        
        public static string NetworkRouteIDConfiguration {
            get {
                return ResourceManager.GetString("NetworkRouteIDConfiguration", resourceCulture);
            }
        }
        
        public static string NewFeatureClassAliasLabel {
            get {
                return ResourceManager.GetString("NewFeatureClassAliasLabel", resourceCulture);
            }
        }
        
        public static string NewFeatureClassNameLabel {
            get {
                return ResourceManager.GetString("NewFeatureClassNameLabel", resourceCulture);
            }
        }
        
        public static string NewIntersectionLRSUpgradeRequired {
            get {
                return ResourceManager.GetString("NewIntersectionLRSUpgradeRequired", resourceCulture);
            }
        }
        
        public static string NewIntersectionRequiresAdvancedLicense {
            get {
                return ResourceManager.GetString("NewIntersectionRequiresAdvancedLicense", resourceCulture);
            }
        }
        
        public static string NewIntersectionStopEditBeforeConfigure {
            get {
                return ResourceManager.GetString("NewIntersectionStopEditBeforeConfigure", resourceCulture);
            }
        }
        
        public static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }
        
        public static string NoCenterlineSequenceToRoutes {
            get {
                return ResourceManager.GetString("NoCenterlineSequenceToRoutes", resourceCulture);
            }
        }
        
        public static string NoLicensesRequested {
            get {
                return ResourceManager.GetString("NoLicensesRequested", resourceCulture);
            }
        }
        
        public static string NoMs {
            get {
                return ResourceManager.GetString("NoMs", resourceCulture);
            }
        }
        
        public static string NoMZs {
            get {
                return ResourceManager.GetString("NoMZs", resourceCulture);
            }
        }
        
        public static string NonNullableCannotFollowNullableFields {
            get {
                return ResourceManager.GetString("NonNullableCannotFollowNullableFields", resourceCulture);
            }
        }
        
        public static string NoPermissionToOpenIntersectionFeatureClass {
            get {
                return ResourceManager.GetString("NoPermissionToOpenIntersectionFeatureClass", resourceCulture);
            }
        }
        
        public static string NoPrivilegesToCreateTable {
            get {
                return ResourceManager.GetString("NoPrivilegesToCreateTable", resourceCulture);
            }
        }
        
        public static string NotAllFieldsMapped {
            get {
                return ResourceManager.GetString("NotAllFieldsMapped", resourceCulture);
            }
        }
        
        public static string NotAllGUIDsMatch {
            get {
                return ResourceManager.GetString("NotAllGUIDsMatch", resourceCulture);
            }
        }
        
        public static string NotAllRouteIDsAreSame {
            get {
                return ResourceManager.GetString("NotAllRouteIDsAreSame", resourceCulture);
            }
        }
        
        public static string NotAllRouteNamesAreSame {
            get {
                return ResourceManager.GetString("NotAllRouteNamesAreSame", resourceCulture);
            }
        }
        
        public static string NotAnInternalFeatureClass {
            get {
                return ResourceManager.GetString("NotAnInternalFeatureClass", resourceCulture);
            }
        }
        
        public static string NotificationsValue {
            get {
                return ResourceManager.GetString("NotificationsValue", resourceCulture);
            }
        }
        
        public static string NotNumber {
            get {
                return ResourceManager.GetString("NotNumber", resourceCulture);
            }
        }
        
        public static string NoZs {
            get {
                return ResourceManager.GetString("NoZs", resourceCulture);
            }
        }
        
        public static string NullRouteID {
            get {
                return ResourceManager.GetString("NullRouteID", resourceCulture);
            }
        }
        
        public static string NullRouteIDSNotSupported {
            get {
                return ResourceManager.GetString("NullRouteIDSNotSupported", resourceCulture);
            }
        }
        
        public static string NumberOfChars {
            get {
                return ResourceManager.GetString("NumberOfChars", resourceCulture);
            }
        }
        
        public static string Numeric {
            get {
                return ResourceManager.GetString("Numeric", resourceCulture);
            }
        }
        
        public static string ObjectIDValue {
            get {
                return ResourceManager.GetString("ObjectIDValue", resourceCulture);
            }
        }
        
        public static string OffendingObjectIDs {
            get {
                return ResourceManager.GetString("OffendingObjectIDs", resourceCulture);
            }
        }
        
        public static string OffsetFieldLabel {
            get {
                return ResourceManager.GetString("OffsetFieldLabel", resourceCulture);
            }
        }
        
        public static string OffsetPointFCNotValid {
            get {
                return ResourceManager.GetString("OffsetPointFCNotValid", resourceCulture);
            }
        }
        
        public static string OffsetUnitsOfMeasureNotSpecified {
            get {
                return ResourceManager.GetString("OffsetUnitsOfMeasureNotSpecified", resourceCulture);
            }
        }
        
        public static string OffsetValue {
            get {
                return ResourceManager.GetString("OffsetValue", resourceCulture);
            }
        }
        
        public static string OverallProgressValue {
            get {
                return ResourceManager.GetString("OverallProgressValue", resourceCulture);
            }
        }
        
        public static string OverlappingRouteEncountered {
            get {
                return ResourceManager.GetString("OverlappingRouteEncountered", resourceCulture);
            }
        }
        
        public static string PaddingCharacter {
            get {
                return ResourceManager.GetString("PaddingCharacter", resourceCulture);
            }
        }
        
        public static string PaddingEnabledCharacterNotSet {
            get {
                return ResourceManager.GetString("PaddingEnabledCharacterNotSet", resourceCulture);
            }
        }
        
        public static string PaddingEnabledPlaceNotSet {
            get {
                return ResourceManager.GetString("PaddingEnabledPlaceNotSet", resourceCulture);
            }
        }
        
        public static string PaddingLocation {
            get {
                return ResourceManager.GetString("PaddingLocation", resourceCulture);
            }
        }
        
        public static string PadNoValueProvided {
            get {
                return ResourceManager.GetString("PadNoValueProvided", resourceCulture);
            }
        }
        
        public static string PageBetweenZeroAndValue {
            get {
                return ResourceManager.GetString("PageBetweenZeroAndValue", resourceCulture);
            }
        }
        
        public static string ParentALRSNetworkNotSpecified {
            get {
                return ResourceManager.GetString("ParentALRSNetworkNotSpecified", resourceCulture);
            }
        }
        
        public static string ParentNetworkIsNotSet {
            get {
                return ResourceManager.GetString("ParentNetworkIsNotSet", resourceCulture);
            }
        }
        
        public static string Paste {
            get {
                return ResourceManager.GetString("Paste", resourceCulture);
            }
        }
        
        public static string PerpendicularOffsetOptional {
            get {
                return ResourceManager.GetString("PerpendicularOffsetOptional", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap PointEventFeatureClass16 {
            get {
                object obj = ResourceManager.GetObject("PointEventFeatureClass16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap PointEventFeatureClass32 {
            get {
                object obj = ResourceManager.GetObject("PointEventFeatureClass32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap PointEventFeatureClassInvalid16 {
            get {
                object obj = ResourceManager.GetObject("PointEventFeatureClassInvalid16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap PointEventFeatureClassInvalid32 {
            get {
                object obj = ResourceManager.GetObject("PointEventFeatureClassInvalid32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string PopulateNewRoadwayGuidError {
            get {
                return ResourceManager.GetString("PopulateNewRoadwayGuidError", resourceCulture);
            }
        }
        
        public static string PopulatingIntersectionFeatureClass {
            get {
                return ResourceManager.GetString("PopulatingIntersectionFeatureClass", resourceCulture);
            }
        }
        
        public static string PreconfigureDefaultsProperties {
            get {
                return ResourceManager.GetString("PreconfigureDefaultsProperties", resourceCulture);
            }
        }
        
        public static string PreparingDataToLoad {
            get {
                return ResourceManager.GetString("PreparingDataToLoad", resourceCulture);
            }
        }
        
        public static string PreprocessingCountAndPercent {
            get {
                return ResourceManager.GetString("PreprocessingCountAndPercent", resourceCulture);
            }
        }
        
        public static string Privileges {
            get {
                return ResourceManager.GetString("Privileges", resourceCulture);
            }
        }
        
        public static string ProceedAnywayYesNo {
            get {
                return ResourceManager.GetString("ProceedAnywayYesNo", resourceCulture);
            }
        }
        
        public static string ProceedYesNo {
            get {
                return ResourceManager.GetString("ProceedYesNo", resourceCulture);
            }
        }
        
        public static string Processing {
            get {
                return ResourceManager.GetString("Processing", resourceCulture);
            }
        }
        
        public static string ProcessingRoundabouts {
            get {
                return ResourceManager.GetString("ProcessingRoundabouts", resourceCulture);
            }
        }
        
        public static string ProcessingRoundaboutsPercent {
            get {
                return ResourceManager.GetString("ProcessingRoundaboutsPercent", resourceCulture);
            }
        }
        
        public static string ProcessingSelfClosingLoops {
            get {
                return ResourceManager.GetString("ProcessingSelfClosingLoops", resourceCulture);
            }
        }
        
        public static string ProcessingSelfClosingLoopsPercentComplete {
            get {
                return ResourceManager.GetString("ProcessingSelfClosingLoopsPercentComplete", resourceCulture);
            }
        }
        
        public static string ProcessingValueOfTotalEventTables {
            get {
                return ResourceManager.GetString("ProcessingValueOfTotalEventTables", resourceCulture);
            }
        }
        
        public static string ProductAvailable {
            get {
                return ResourceManager.GetString("ProductAvailable", resourceCulture);
            }
        }
        
        public static string ProductNotLicensed {
            get {
                return ResourceManager.GetString("ProductNotLicensed", resourceCulture);
            }
        }
        
        public static string ProvideEventAlias {
            get {
                return ResourceManager.GetString("ProvideEventAlias", resourceCulture);
            }
        }

        public static string ProvideEventFeatureClassName {
            get
            {
                return ResourceManager.GetString("ProvideEventFeatureClassName", resourceCulture);
            }
        }
        
        public static string QueryingCalibrationPoints {
            get {
                return ResourceManager.GetString("QueryingCalibrationPoints", resourceCulture);
            }
        }
        
        public static string QueryingCenterlines {
            get {
                return ResourceManager.GetString("QueryingCenterlines", resourceCulture);
            }
        }
        
        public static string QueryingCenterlineSequenceTable {
            get {
                return ResourceManager.GetString("QueryingCenterlineSequenceTable", resourceCulture);
            }
        }
        
        public static string QueryingNetworkFeatureClass {
            get {
                return ResourceManager.GetString("QueryingNetworkFeatureClass", resourceCulture);
            }
        }
        
        public static string QueryingRouteTable {
            get {
                return ResourceManager.GetString("QueryingRouteTable", resourceCulture);
            }
        }
        
        public static string Question {
            get {
                return ResourceManager.GetString("Question", resourceCulture);
            }
        }
        
        public static string RasterDatasetStoredOnFileShare {
            get {
                return ResourceManager.GetString("RasterDatasetStoredOnFileShare", resourceCulture);
            }
        }
        
        public static string RasterDatasetStoredOnRemoteDatabase {
            get {
                return ResourceManager.GetString("RasterDatasetStoredOnRemoteDatabase", resourceCulture);
            }
        }
        
        public static string RealignOverlap {
            get {
                return ResourceManager.GetString("RealignOverlap", resourceCulture);
            }
        }
        
        public static string RebuildingCenterlineIndices {
            get {
                return ResourceManager.GetString("RebuildingCenterlineIndices", resourceCulture);
            }
        }
        
        public static string RebuildingCenterlineSequenceIndices {
            get {
                return ResourceManager.GetString("RebuildingCenterlineSequenceIndices", resourceCulture);
            }
        }
        
        public static string RebuildingNetworkIndices {
            get {
                return ResourceManager.GetString("RebuildingNetworkIndices", resourceCulture);
            }
        }
        
        public static string ReconcileIsRequiredMultipleRoutesMultipleVersions {
            get {
                return ResourceManager.GetString("ReconcileIsRequiredMultipleRoutesMultipleVersions", resourceCulture);
            }
        }
        
        public static string ReconcileIsRequiredMultipleRoutesSingleVersion {
            get {
                return ResourceManager.GetString("ReconcileIsRequiredMultipleRoutesSingleVersion", resourceCulture);
            }
        }
        
        public static string ReconcileIsRequiredSingleRoute {
            get {
                return ResourceManager.GetString("ReconcileIsRequiredSingleRoute", resourceCulture);
            }
        }
        
        public static string ReconcileRequired {
            get {
                return ResourceManager.GetString("ReconcileRequired", resourceCulture);
            }
        }
        
        public static string ReconcileRequiredBeforeRegisterEvents {
            get {
                return ResourceManager.GetString("ReconcileRequiredBeforeRegisterEvents", resourceCulture);
            }
        }
        
        public static string Redline {
            get {
                return ResourceManager.GetString("Redline", resourceCulture);
            }
        }
        
        public static string RedlineFeatureClass {
            get {
                return ResourceManager.GetString("RedlineFeatureClass", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap ReferenceOffsetLineFeatureClass16 {
            get {
                object obj = ResourceManager.GetObject("ReferenceOffsetLineFeatureClass16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap ReferenceOffsetLineFeatureClass32 {
            get {
                object obj = ResourceManager.GetObject("ReferenceOffsetLineFeatureClass32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap ReferenceOffsetLineFeatureClassInvalid16 {
            get {
                object obj = ResourceManager.GetObject("ReferenceOffsetLineFeatureClassInvalid16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap ReferenceOffsetLineFeatureClassInvalid32 {
            get {
                object obj = ResourceManager.GetObject("ReferenceOffsetLineFeatureClassInvalid32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap ReferenceOffsetPointFeatureClass16 {
            get {
                object obj = ResourceManager.GetObject("ReferenceOffsetPointFeatureClass16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap ReferenceOffsetPointFeatureClass32 {
            get {
                object obj = ResourceManager.GetObject("ReferenceOffsetPointFeatureClass32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap ReferenceOffsetPointFeatureClassInvalid16 {
            get {
                object obj = ResourceManager.GetObject("ReferenceOffsetPointFeatureClassInvalid16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap ReferenceOffsetPointFeatureClassInvalid32 {
            get {
                object obj = ResourceManager.GetObject("ReferenceOffsetPointFeatureClassInvalid32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string ReferentLocation {
            get {
                return ResourceManager.GetString("ReferentLocation", resourceCulture);
            }
        }
        
        public static string ReferentMethod {
            get {
                return ResourceManager.GetString("ReferentMethod", resourceCulture);
            }
        }
        
        public static string ReferentOffset {
            get {
                return ResourceManager.GetString("ReferentOffset", resourceCulture);
            }
        }
        
        public static string ReferentOffsetFields {
            get {
                return ResourceManager.GetString("ReferentOffsetFields", resourceCulture);
            }
        }
        
        public static string RegenerateEventShapes {
            get {
                return ResourceManager.GetString("RegenerateEventShapes", resourceCulture);
            }
        }
        
        public static string RegenerateEventShapesBasedOnRouteDef {
            get {
                return ResourceManager.GetString("RegenerateEventShapesBasedOnRouteDef", resourceCulture);
            }
        }
        
        public static string RegenerateIntersectionShapes {
            get {
                return ResourceManager.GetString("RegenerateIntersectionShapes", resourceCulture);
            }
        }
        
        public static string RegeneratesRouteShapes {
            get {
                return ResourceManager.GetString("RegeneratesRouteShapes", resourceCulture);
            }
        }
        
        public static string RegeneratingIntersections {
            get {
                return ResourceManager.GetString("RegeneratingIntersections", resourceCulture);
            }
        }
        
        public static string RegeneratingRouteShapes {
            get {
                return ResourceManager.GetString("RegeneratingRouteShapes", resourceCulture);
            }
        }
        
        public static string RemoveCenterlineGeometryDuplication {
            get {
                return ResourceManager.GetString("RemoveCenterlineGeometryDuplication", resourceCulture);
            }
        }
        
        public static string RemoveCenterlineGeometryDuplicationLowerCase {
            get {
                return ResourceManager.GetString("RemoveCenterlineGeometryDuplicationLowerCase", resourceCulture);
            }
        }
        
        public static string RemoveCenterlineGeometryDuplicationYesNo {
            get {
                return ResourceManager.GetString("RemoveCenterlineGeometryDuplicationYesNo", resourceCulture);
            }
        }
        
        public static string RemoveDuplicateOverlapConcurrentCenterlines {
            get {
                return ResourceManager.GetString("RemoveDuplicateOverlapConcurrentCenterlines", resourceCulture);
            }
        }
        
        public static string RemoveDuplicateRules {
            get {
                return ResourceManager.GetString("RemoveDuplicateRules", resourceCulture);
            }
        }
        
        public static string RemovingExistingLocks {
            get {
                return ResourceManager.GetString("RemovingExistingLocks", resourceCulture);
            }
        }
        
        public static string ResolutionsDontMatchError {
            get {
                return ResourceManager.GetString("ResolutionsDontMatchError", resourceCulture);
            }
        }
        
        public static string ResolutionToleranceMismatch {
            get {
                return ResourceManager.GetString("ResolutionToleranceMismatch", resourceCulture);
            }
        }
        
        public static string Retire {
            get {
                return ResourceManager.GetString("Retire", resourceCulture);
            }
        }
        
        public static string Right {
            get {
                return ResourceManager.GetString("Right", resourceCulture);
            }
        }
        
        public static string RollingBackEdits {
            get {
                return ResourceManager.GetString("RollingBackEdits", resourceCulture);
            }
        }
        
        public static string RoundaboutShapesError {
            get {
                return ResourceManager.GetString("RoundaboutShapesError", resourceCulture);
            }
        }
        
        public static string Route {
            get {
                return ResourceManager.GetString("Route", resourceCulture);
            }
        }
        
        public static string RouteDominance {
            get {
                return ResourceManager.GetString("RouteDominance", resourceCulture);
            }
        }
        
        public static string RouteIDDescriptionForeignKey {
            get {
                return ResourceManager.GetString("RouteIDDescriptionForeignKey", resourceCulture);
            }
        }
        
        public static string RouteIDDescriptionPrimaryKey {
            get {
                return ResourceManager.GetString("RouteIDDescriptionPrimaryKey", resourceCulture);
            }
        }
        
        public static string RouteIDFieldLength {
            get {
                return ResourceManager.GetString("RouteIDFieldLength", resourceCulture);
            }
        }
        
        public static string RouteIdFieldLengthError {
            get {
                return ResourceManager.GetString("RouteIdFieldLengthError", resourceCulture);
            }
        }
        
        public static string RouteIdFieldLengthErrorMessage {
            get {
                return ResourceManager.GetString("RouteIdFieldLengthErrorMessage", resourceCulture);
            }
        }
        
        public static string RouteIDFieldLengthExceedsLimit {
            get {
                return ResourceManager.GetString("RouteIDFieldLengthExceedsLimit", resourceCulture);
            }
        }
        
        public static string RouteIDFieldLengthsLessThanMinRequired {
            get {
                return ResourceManager.GetString("RouteIDFieldLengthsLessThanMinRequired", resourceCulture);
            }
        }
        
        public static string RouteIDFieldNameLabel {
            get {
                return ResourceManager.GetString("RouteIDFieldNameLabel", resourceCulture);
            }
        }
        
        public static string RouteIDFieldsDifferentLength {
            get {
                return ResourceManager.GetString("RouteIDFieldsDifferentLength", resourceCulture);
            }
        }
        
        public static string RouteIDFieldsNotSameType {
            get {
                return ResourceManager.GetString("RouteIDFieldsNotSameType", resourceCulture);
            }
        }
        
        public static string RouteIdFieldTypeError {
            get {
                return ResourceManager.GetString("RouteIdFieldTypeError", resourceCulture);
            }
        }
        
        public static string RouteIDForeignKeyRouteTable {
            get {
                return ResourceManager.GetString("RouteIDForeignKeyRouteTable", resourceCulture);
            }
        }
        
        public static string RouteIdLockedByUser {
            get {
                return ResourceManager.GetString("RouteIdLockedByUser", resourceCulture);
            }
        }
        
        public static string RouteIDNotExistCount {
            get {
                return ResourceManager.GetString("RouteIDNotExistCount", resourceCulture);
            }
        }
        
        public static string RouteIDNotReferencedCalibrationPointCount {
            get {
                return ResourceManager.GetString("RouteIDNotReferencedCalibrationPointCount", resourceCulture);
            }
        }
        
        public static string RouteIDNotReferencedCenterlineSequenceCount {
            get {
                return ResourceManager.GetString("RouteIDNotReferencedCenterlineSequenceCount", resourceCulture);
            }
        }
        
        public static string RouteIDNotReferencedNetworkCount {
            get {
                return ResourceManager.GetString("RouteIDNotReferencedNetworkCount", resourceCulture);
            }
        }
        
        public static string RouteIDValue {
            get {
                return ResourceManager.GetString("RouteIDValue", resourceCulture);
            }
        }
        
        public static string RouteName {
            get {
                return ResourceManager.GetString("RouteName", resourceCulture);
            }
        }
        
        public static string RouteNameDescription {
            get {
                return ResourceManager.GetString("RouteNameDescription", resourceCulture);
            }
        }
        
        public static string RouteTableFieldMappedMoreThanOnce {
            get {
                return ResourceManager.GetString("RouteTableFieldMappedMoreThanOnce", resourceCulture);
            }
        }
        
        public static string RouteTableTotalCount {
            get {
                return ResourceManager.GetString("RouteTableTotalCount", resourceCulture);
            }
        }
        
        public static string RowColumnValues {
            get {
                return ResourceManager.GetString("RowColumnValues", resourceCulture);
            }
        }
        
        public static string Rules {
            get {
                return ResourceManager.GetString("Rules", resourceCulture);
            }
        }

        public static string SameEventAliasAlreadyExists
        {
            get
            {
                return ResourceManager.GetString("SameEventAliasAlreadyExists", resourceCulture);
            }
        }

        public static string SameFromToDateFields {
            get
            {
                return ResourceManager.GetString("SameFromToDateFields", resourceCulture);
            }
        }
        
        public static string SameFromToMeasureFields {
            get {
                return ResourceManager.GetString("SameFromToMeasureFields", resourceCulture);
            }
        }

        public static string SameIntersectionClassNameExists
        {
            get
            {
                return ResourceManager.GetString("SameIntersectionClassNameExists", resourceCulture);
            }
        }
        
        public static string SameNameAlreadyExists {
            get {
                return ResourceManager.GetString("SameNameAlreadyExists", resourceCulture);
            }
        }
        
        public static string SameRouteIDAndOverlapDatesFound {
            get {
                return ResourceManager.GetString("SameRouteIDAndOverlapDatesFound", resourceCulture);
            }
        }
        
        public static string SameRouteIDFound {
            get {
                return ResourceManager.GetString("SameRouteIDFound", resourceCulture);
            }
        }
        
        public static string SameRouteIDFoundNotLoaded {
            get {
                return ResourceManager.GetString("SameRouteIDFoundNotLoaded", resourceCulture);
            }
        }
        
        public static string SaveALRSError {
            get {
                return ResourceManager.GetString("SaveALRSError", resourceCulture);
            }
        }
        
        public static string SavingNetworkPropertiesFailed {
            get {
                return ResourceManager.GetString("SavingNetworkPropertiesFailed", resourceCulture);
            }
        }
        
        public static string Schema {
            get {
                return ResourceManager.GetString("Schema", resourceCulture);
            }
        }
        
        public static string SegmentLowerCase {
            get {
                return ResourceManager.GetString("SegmentLowerCase", resourceCulture);
            }
        }
        
        public static string Select {
            get {
                return ResourceManager.GetString("Select", resourceCulture);
            }
        }
        
        public static string SelectAFieldNameForValue {
            get {
                return ResourceManager.GetString("SelectAFieldNameForValue", resourceCulture);
            }
        }
        
        public static string SelectAnFieldNameForValue {
            get {
                return ResourceManager.GetString("SelectAnFieldNameForValue", resourceCulture);
            }
        }
        
        public static string SelectDescriptionFieldForValue {
            get {
                return ResourceManager.GetString("SelectDescriptionFieldForValue", resourceCulture);
            }
        }
        
        public static string SelectDifferentFromToDateFields {
            get {
                return ResourceManager.GetString("SelectDifferentFromToDateFields", resourceCulture);
            }
        }
        
        public static string SelectDifferentFromToMeasureFields {
            get {
                return ResourceManager.GetString("SelectDifferentFromToMeasureFields", resourceCulture);
            }
        }
        
        public static string SelectDifferentIntersectionNameFields {
            get {
                return ResourceManager.GetString("SelectDifferentIntersectionNameFields", resourceCulture);
            }
        }
        
        public static string SelectDifferentReferentLocationFields {
            get {
                return ResourceManager.GetString("SelectDifferentReferentLocationFields", resourceCulture);
            }
        }
        
        public static string SelectDifferentReferentLocationMethodFields {
            get {
                return ResourceManager.GetString("SelectDifferentReferentLocationMethodFields", resourceCulture);
            }
        }
        
        public static string SelectDifferentReferentLocationOffsetFields {
            get {
                return ResourceManager.GetString("SelectDifferentReferentLocationOffsetFields", resourceCulture);
            }
        }
        
        public static string SelectDifferentReferentMethodFields {
            get {
                return ResourceManager.GetString("SelectDifferentReferentMethodFields", resourceCulture);
            }
        }
        
        public static string SelectDifferentReferentMethodLocationFields {
            get {
                return ResourceManager.GetString("SelectDifferentReferentMethodLocationFields", resourceCulture);
            }
        }
        
        public static string SelectDifferentReferentMethodOffsetFields {
            get {
                return ResourceManager.GetString("SelectDifferentReferentMethodOffsetFields", resourceCulture);
            }
        }
        
        public static string SelectDifferentReferentOffsetFields {
            get {
                return ResourceManager.GetString("SelectDifferentReferentOffsetFields", resourceCulture);
            }
        }
        
        public static string SelectDifferentReferentOffsetLocationFields {
            get {
                return ResourceManager.GetString("SelectDifferentReferentOffsetLocationFields", resourceCulture);
            }
        }
        
        public static string SelectDifferentReferentOffsetMethodFields {
            get {
                return ResourceManager.GetString("SelectDifferentReferentOffsetMethodFields", resourceCulture);
            }
        }
        
        public static string SelectDifferentXCoordOffset {
            get {
                return ResourceManager.GetString("SelectDifferentXCoordOffset", resourceCulture);
            }
        }
        
        public static string SelectDifferentXYCoordFields {
            get {
                return ResourceManager.GetString("SelectDifferentXYCoordFields", resourceCulture);
            }
        }
        
        public static string SelectDifferentYCoordOffset {
            get {
                return ResourceManager.GetString("SelectDifferentYCoordOffset", resourceCulture);
            }
        }
        
        public static string SelectedNetworkUnitsNotMatch {
            get {
                return ResourceManager.GetString("SelectedNetworkUnitsNotMatch", resourceCulture);
            }
        }
        
        public static string SelectedRouteIDMinFieldLength {
            get {
                return ResourceManager.GetString("SelectedRouteIDMinFieldLength", resourceCulture);
            }
        }
        
        public static string SelectEndEventIDField {
            get {
                return ResourceManager.GetString("SelectEndEventIDField", resourceCulture);
            }
        }
        
        public static string SelectEventIDField {
            get {
                return ResourceManager.GetString("SelectEventIDField", resourceCulture);
            }
        }
        
        public static string SelectEventTable {
            get {
                return ResourceManager.GetString("SelectEventTable", resourceCulture);
            }
        }

        public static string SelectFeatureClassesToIntersect
        {
            get
            {
                return ResourceManager.GetString("SelectFeatureClassesToIntersect", resourceCulture);
            }
        }
        
        public static string SelectFeatureClassPresentInSameGDBAsALRS {
            get {
                return ResourceManager.GetString("SelectFeatureClassPresentInSameGDBAsALRS", resourceCulture);
            }
        }
        
        public static string SelectFieldForValue {
            get {
                return ResourceManager.GetString("SelectFieldForValue", resourceCulture);
            }
        }
        
        public static string SelectFieldName {
            get {
                return ResourceManager.GetString("SelectFieldName", resourceCulture);
            }
        }
        
        public static string SelectFieldNameDateFieldType {
            get {
                return ResourceManager.GetString("SelectFieldNameDateFieldType", resourceCulture);
            }
        }
        
        public static string SelectIntersectionClassProperties {
            get {
                return ResourceManager.GetString("SelectIntersectionClassProperties", resourceCulture);
            }
        }
        
        public static string SelectIntersectionPointFeatureClass {
            get {
                return ResourceManager.GetString("SelectIntersectionPointFeatureClass", resourceCulture);
            }
        }
        
        public static string SelectLengthField {
            get {
                return ResourceManager.GetString("SelectLengthField", resourceCulture);
            }
        }
        
        public static string SelectLookupTable {
            get {
                return ResourceManager.GetString("SelectLookupTable", resourceCulture);
            }
        }
        
        public static string SelectOffsetField {
            get {
                return ResourceManager.GetString("SelectOffsetField", resourceCulture);
            }
        }
        
        public static string SelectOffsetUnits {
            get {
                return ResourceManager.GetString("SelectOffsetUnits", resourceCulture);
            }
        }
        
        public static string SelectOffsetUnitsOfMeasure {
            get {
                return ResourceManager.GetString("SelectOffsetUnitsOfMeasure", resourceCulture);
            }
        }
        
        public static string SelectParentEvent {
            get {
                return ResourceManager.GetString("SelectParentEvent", resourceCulture);
            }
        }
        
        public static string SelectParentEventReferenceIDField {
            get {
                return ResourceManager.GetString("SelectParentEventReferenceIDField", resourceCulture);
            }
        }
        
        public static string SelectParentEventTableCorrespondingEventIDField {
            get {
                return ResourceManager.GetString("SelectParentEventTableCorrespondingEventIDField", resourceCulture);
            }
        }
        
        public static string SelectParentFeatureClass {
            get {
                return ResourceManager.GetString("SelectParentFeatureClass", resourceCulture);
            }
        }
        
        public static string SelectParentNetwork {
            get {
                return ResourceManager.GetString("SelectParentNetwork", resourceCulture);
            }
        }
        
        public static string SelectPerpendicularOffsetProperties {
            get {
                return ResourceManager.GetString("SelectPerpendicularOffsetProperties", resourceCulture);
            }
        }
        
        public static string SelectRasterDataset {
            get {
                return ResourceManager.GetString("SelectRasterDataset", resourceCulture);
            }
        }
        
        public static string SelectReferentLocationField {
            get {
                return ResourceManager.GetString("SelectReferentLocationField", resourceCulture);
            }
        }
        
        public static string SelectReferentMethodField {
            get {
                return ResourceManager.GetString("SelectReferentMethodField", resourceCulture);
            }
        }
        
        public static string SelectReferentOffsetField {
            get {
                return ResourceManager.GetString("SelectReferentOffsetField", resourceCulture);
            }
        }
        
        public static string SelectSingleBandDEM {
            get {
                return ResourceManager.GetString("SelectSingleBandDEM", resourceCulture);
            }
        }
        
        public static string SelectStationUnitOfMeasure {
            get {
                return ResourceManager.GetString("SelectStationUnitOfMeasure", resourceCulture);
            }
        }
        
        public static string SelectTableOrFeatureClassForEventSchema {
            get {
                return ResourceManager.GetString("SelectTableOrFeatureClassForEventSchema", resourceCulture);
            }
        }
        
        public static string SelectToOffsetField {
            get {
                return ResourceManager.GetString("SelectToOffsetField", resourceCulture);
            }
        }
        
        public static string SelectUniqueField {
            get {
                return ResourceManager.GetString("SelectUniqueField", resourceCulture);
            }
        }
        
        public static string SelectValidFeatureClass {
            get {
                return ResourceManager.GetString("SelectValidFeatureClass", resourceCulture);
            }
        }
        
        public static string SelectValidFeatureClassField {
            get {
                return ResourceManager.GetString("SelectValidFeatureClassField", resourceCulture);
            }
        }
        
        public static string SelectValidFeatureClassName {
            get {
                return ResourceManager.GetString("SelectValidFeatureClassName", resourceCulture);
            }
        }
        
        public static string SelectValidPolyline {
            get {
                return ResourceManager.GetString("SelectValidPolyline", resourceCulture);
            }
        }
        
        public static string SelectValidRouteIDField {
            get {
                return ResourceManager.GetString("SelectValidRouteIDField", resourceCulture);
            }
        }
        
        public static string SelectValidSpatialReference {
            get {
                return ResourceManager.GetString("SelectValidSpatialReference", resourceCulture);
            }
        }
        
        public static string SelectValidTable {
            get {
                return ResourceManager.GetString("SelectValidTable", resourceCulture);
            }
        }
        
        public static string SelectValidTableField {
            get {
                return ResourceManager.GetString("SelectValidTableField", resourceCulture);
            }
        }
        
        public static string SelectValidTableName {
            get {
                return ResourceManager.GetString("SelectValidTableName", resourceCulture);
            }
        }
        
        public static string SelectValidXYTolerance {
            get {
                return ResourceManager.GetString("SelectValidXYTolerance", resourceCulture);
            }
        }
        
        public static string SelectXCoordField {
            get {
                return ResourceManager.GetString("SelectXCoordField", resourceCulture);
            }
        }
        
        public static string SelectYCoordField {
            get {
                return ResourceManager.GetString("SelectYCoordField", resourceCulture);
            }
        }
        
        public static string SetDateFilter {
            get {
                return ResourceManager.GetString("SetDateFilter", resourceCulture);
            }
        }
        
        public static string SetDateFilter_CommonDate {
            get {
                return ResourceManager.GetString("SetDateFilter_CommonDate", resourceCulture);
            }
        }
        
        public static string SetDateFilter_CustomDate {
            get {
                return ResourceManager.GetString("SetDateFilter_CustomDate", resourceCulture);
            }
        }
        
        public static string SetDateFilter_Message {
            get {
                return ResourceManager.GetString("SetDateFilter_Message", resourceCulture);
            }
        }
        
        public static string SetDateFilter_NoFilter {
            get {
                return ResourceManager.GetString("SetDateFilter_NoFilter", resourceCulture);
            }
        }
        
        public static string SetDateFilter_SystemDate {
            get {
                return ResourceManager.GetString("SetDateFilter_SystemDate", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap SetDateFilter16 {
            get {
                object obj = ResourceManager.GetObject("SetDateFilter16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string SeveralLocksAreOwnedByOtherUsers {
            get {
                return ResourceManager.GetString("SeveralLocksAreOwnedByOtherUsers", resourceCulture);
            }
        }
        
        public static string Short {
            get {
                return ResourceManager.GetString("Short", resourceCulture);
            }
        }
        
        public static string ShowDetails {
            get {
                return ResourceManager.GetString("ShowDetails", resourceCulture);
            }
        }
        
        public static string ShowsXMLDataFromBlobField {
            get {
                return ResourceManager.GetString("ShowsXMLDataFromBlobField", resourceCulture);
            }
        }
        
        public static string ShowXMLData {
            get {
                return ResourceManager.GetString("ShowXMLData", resourceCulture);
            }
        }
        
        public static string Snap {
            get {
                return ResourceManager.GetString("Snap", resourceCulture);
            }
        }
        
        public static string SpatialReferenceMismatch {
            get {
                return ResourceManager.GetString("SpatialReferenceMismatch", resourceCulture);
            }
        }
        
        public static string SpatialReferenceMismatchProductName {
            get {
                return ResourceManager.GetString("SpatialReferenceMismatchProductName", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap Spinning_wheel {
            get {
                object obj = ResourceManager.GetObject("Spinning_wheel", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap StationFeatureClass16 {
            get {
                object obj = ResourceManager.GetObject("StationFeatureClass16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap StationFeatureClass32 {
            get {
                object obj = ResourceManager.GetObject("StationFeatureClass32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap StationFeatureClassInvalid16 {
            get {
                object obj = ResourceManager.GetObject("StationFeatureClassInvalid16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap StationFeatureClassInvalid32 {
            get {
                object obj = ResourceManager.GetObject("StationFeatureClassInvalid32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string StationLabel {
            get {
                return ResourceManager.GetString("StationLabel", resourceCulture);
            }
        }
        
        public static string StationProperties {
            get {
                return ResourceManager.GetString("StationProperties", resourceCulture);
            }
        }
        
        public static string StationValueDirectionLabel {
            get {
                return ResourceManager.GetString("StationValueDirectionLabel", resourceCulture);
            }
        }
        
        public static string StationValueDirectionValue {
            get {
                return ResourceManager.GetString("StationValueDirectionValue", resourceCulture);
            }
        }
        
        public static string StatusValue {
            get {
                return ResourceManager.GetString("StatusValue", resourceCulture);
            }
        }
        
        public static string StayPut {
            get {
                return ResourceManager.GetString("StayPut", resourceCulture);
            }
        }
        
        public static string Step1 {
            get {
                return ResourceManager.GetString("Step1", resourceCulture);
            }
        }
        
        public static string StepValue {
            get {
                return ResourceManager.GetString("StepValue", resourceCulture);
            }
        }
        
        public static string StepValueOfTotal {
            get {
                return ResourceManager.GetString("StepValueOfTotal", resourceCulture);
            }
        }
        
        public static string StopEditBeforeConfigureALRS {
            get {
                return ResourceManager.GetString("StopEditBeforeConfigureALRS", resourceCulture);
            }
        }
        
        public static string StopEditBeforeConfigureEvent {
            get {
                return ResourceManager.GetString("StopEditBeforeConfigureEvent", resourceCulture);
            }
        }
        
        public static string StopEditBeforeConfigureNetwork {
            get {
                return ResourceManager.GetString("StopEditBeforeConfigureNetwork", resourceCulture);
            }
        }
        
        public static string StopEditBeforeGeneratingRoutes {
            get {
                return ResourceManager.GetString("StopEditBeforeGeneratingRoutes", resourceCulture);
            }
        }
        
        public static string StopEditBeforeLoad {
            get {
                return ResourceManager.GetString("StopEditBeforeLoad", resourceCulture);
            }
        }
        
        public static string StopEditBeforeUpdateNetworkProperties {
            get {
                return ResourceManager.GetString("StopEditBeforeUpdateNetworkProperties", resourceCulture);
            }
        }
        
        public static string StopEditBeforeUpgrade {
            get {
                return ResourceManager.GetString("StopEditBeforeUpgrade", resourceCulture);
            }
        }
        
        public static string StopEditingBeforeRegenerateEventShapes {
            get {
                return ResourceManager.GetString("StopEditingBeforeRegenerateEventShapes", resourceCulture);
            }
        }
        
        public static string StopEditingBeforeUpdatingIntersections {
            get {
                return ResourceManager.GetString("StopEditingBeforeUpdatingIntersections", resourceCulture);
            }
        }
        
        public static string StoringALRS {
            get {
                return ResourceManager.GetString("StoringALRS", resourceCulture);
            }
        }
        
        public static string StringField {
            get {
                return ResourceManager.GetString("StringField", resourceCulture);
            }
        }
        
        public static string SwitchToDefaultVersion {
            get {
                return ResourceManager.GetString("SwitchToDefaultVersion", resourceCulture);
            }
        }
        
        public static string TableAlreadyExistsSpecifyDifferentOrUseExisting {
            get {
                return ResourceManager.GetString("TableAlreadyExistsSpecifyDifferentOrUseExisting", resourceCulture);
            }
        }
        
        public static string TableAlreadyUsed {
            get {
                return ResourceManager.GetString("TableAlreadyUsed", resourceCulture);
            }
        }

        public static string TableOrFeatureClassFieldNotMapped {
            get
            {
                return ResourceManager.GetString("TableOrFeatureClassFieldNotMapped", resourceCulture);
            }
        }

        public static string Text {
            get {
                return ResourceManager.GetString("Text", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap TextAlignCenter {
            get {
                object obj = ResourceManager.GetObject("TextAlignCenter", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap TextAlignLeft {
            get {
                object obj = ResourceManager.GetObject("TextAlignLeft", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap TextAlignRight {
            get {
                object obj = ResourceManager.GetObject("TextAlignRight", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string TextGreaterEqualNumber {
            get {
                return ResourceManager.GetString("TextGreaterEqualNumber", resourceCulture);
            }
        }
        
        public static string TextNumber {
            get {
                return ResourceManager.GetString("TextNumber", resourceCulture);
            }
        }
        
        public static string TimeElapsedValue {
            get {
                return ResourceManager.GetString("TimeElapsedValue", resourceCulture);
            }
        }
        
        public static string To {
            get {
                return ResourceManager.GetString("To", resourceCulture);
            }
        }
        
        public static string ToDate {
            get {
                return ResourceManager.GetString("ToDate", resourceCulture);
            }
        }
        
        public static string ToDateDescription {
            get {
                return ResourceManager.GetString("ToDateDescription", resourceCulture);
            }
        }
        
        public static string ToIDFieldLabel {
            get {
                return ResourceManager.GetString("ToIDFieldLabel", resourceCulture);
            }
        }
        
        public static string ToMeasure {
            get {
                return ResourceManager.GetString("ToMeasure", resourceCulture);
            }
        }
        
        public static string ToMeasureDescription {
            get {
                return ResourceManager.GetString("ToMeasureDescription", resourceCulture);
            }
        }
        
        public static string ToReferentLocation {
            get {
                return ResourceManager.GetString("ToReferentLocation", resourceCulture);
            }
        }
        
        public static string ToReferentMethod {
            get {
                return ResourceManager.GetString("ToReferentMethod", resourceCulture);
            }
        }
        
        public static string ToReferentOffset {
            get {
                return ResourceManager.GetString("ToReferentOffset", resourceCulture);
            }
        }
        
        public static string ToReferentOffsetFields {
            get {
                return ResourceManager.GetString("ToReferentOffsetFields", resourceCulture);
            }
        }
        
        public static string ToRouteID {
            get {
                return ResourceManager.GetString("ToRouteID", resourceCulture);
            }
        }
        
        public static string ToRouteName {
            get {
                return ResourceManager.GetString("ToRouteName", resourceCulture);
            }
        }
        
        public static string UnableToConvertToGUID {
            get {
                return ResourceManager.GetString("UnableToConvertToGUID", resourceCulture);
            }
        }
        
        public static string UnableToCreateScratchWorkspace {
            get {
                return ResourceManager.GetString("UnableToCreateScratchWorkspace", resourceCulture);
            }
        }
        
        public static string UnableToRenameNetwork {
            get {
                return ResourceManager.GetString("UnableToRenameNetwork", resourceCulture);
            }
        }
        
        public static string UnderConstruction {
            get {
                return ResourceManager.GetString("UnderConstruction", resourceCulture);
            }
        }
        
        public static string UnitsOfMeasureError {
            get {
                return ResourceManager.GetString("UnitsOfMeasureError", resourceCulture);
            }
        }
        
        public static string UpdateCalibrationPointsYesNo {
            get {
                return ResourceManager.GetString("UpdateCalibrationPointsYesNo", resourceCulture);
            }
        }
        
        public static string UpdateEventShapes {
            get {
                return ResourceManager.GetString("UpdateEventShapes", resourceCulture);
            }
        }
        
        public static string UpdateEventShapesWarning {
            get {
                return ResourceManager.GetString("UpdateEventShapesWarning", resourceCulture);
            }
        }
        
        public static string UpdateFieldLengthsYesNo {
            get {
                return ResourceManager.GetString("UpdateFieldLengthsYesNo", resourceCulture);
            }
        }
        
        public static string UpdateIntersections {
            get {
                return ResourceManager.GetString("UpdateIntersections", resourceCulture);
            }
        }
        
        public static string UpdateOriginalCenterlinesError {
            get {
                return ResourceManager.GetString("UpdateOriginalCenterlinesError", resourceCulture);
            }
        }
        
        public static string UpdateSourceNetworkWarning {
            get {
                return ResourceManager.GetString("UpdateSourceNetworkWarning", resourceCulture);
            }
        }
        
        public static string UpdatingALRSProperties {
            get {
                return ResourceManager.GetString("UpdatingALRSProperties", resourceCulture);
            }
        }
        
        public static string UpdatingCenterline {
            get {
                return ResourceManager.GetString("UpdatingCenterline", resourceCulture);
            }
        }
        
        public static string UpdatingCenterlinePercent {
            get {
                return ResourceManager.GetString("UpdatingCenterlinePercent", resourceCulture);
            }
        }
        
        public static string UpdatingCenterlineSequence {
            get {
                return ResourceManager.GetString("UpdatingCenterlineSequence", resourceCulture);
            }
        }
        
        public static string UpdatingCenterlineSequencePercent {
            get {
                return ResourceManager.GetString("UpdatingCenterlineSequencePercent", resourceCulture);
            }
        }
        
        public static string UpdatingEventShapes {
            get {
                return ResourceManager.GetString("UpdatingEventShapes", resourceCulture);
            }
        }
        
        public static string UpdatingRouteTable {
            get {
                return ResourceManager.GetString("UpdatingRouteTable", resourceCulture);
            }
        }
        
        public static string UpdatingRouteTablePercent {
            get {
                return ResourceManager.GetString("UpdatingRouteTablePercent", resourceCulture);
            }
        }
        
        public static string UpgardeToLatest {
            get {
                return ResourceManager.GetString("UpgardeToLatest", resourceCulture);
            }
        }
        
        public static string UpgradeALRS {
            get {
                return ResourceManager.GetString("UpgradeALRS", resourceCulture);
            }
        }
        
        public static string UpgradeEventCount {
            get {
                return ResourceManager.GetString("UpgradeEventCount", resourceCulture);
            }
        }
        
        public static string UpgradeNetworkCount {
            get {
                return ResourceManager.GetString("UpgradeNetworkCount", resourceCulture);
            }
        }
        
        public static string UpgradesALRSToLatestVersion {
            get {
                return ResourceManager.GetString("UpgradesALRSToLatestVersion", resourceCulture);
            }
        }
        
        public static string ValidationError {
            get {
                return ResourceManager.GetString("ValidationError", resourceCulture);
            }
        }
        
        public static string ValidSNapToleranceNotSpecified {
            get {
                return ResourceManager.GetString("ValidSNapToleranceNotSpecified", resourceCulture);
            }
        }
        
        public static string ValueALRSProperties {
            get {
                return ResourceManager.GetString("ValueALRSProperties", resourceCulture);
            }
        }
        
        public static string ValueCannotOpenIntersectionLayer {
            get {
                return ResourceManager.GetString("ValueCannotOpenIntersectionLayer", resourceCulture);
            }
        }
        
        public static string ValueError {
            get {
                return ResourceManager.GetString("ValueError", resourceCulture);
            }
        }
        
        public static string ValueLongerThanStationMeasureIncreaseFieldLength {
            get {
                return ResourceManager.GetString("ValueLongerThanStationMeasureIncreaseFieldLength", resourceCulture);
            }
        }
        
        public static string ValueNotLongInteger {
            get {
                return ResourceManager.GetString("ValueNotLongInteger", resourceCulture);
            }
        }
        
        public static string ValueNotShortInteger {
            get {
                return ResourceManager.GetString("ValueNotShortInteger", resourceCulture);
            }
        }
        
        public static string ViewRouteRelationships {
            get {
                return ResourceManager.GetString("ViewRouteRelationships", resourceCulture);
            }
        }
        
        public static string Warning {
            get {
                return ResourceManager.GetString("Warning", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap Warning16 {
            get {
                object obj = ResourceManager.GetObject("Warning16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string WelcomeToALRSEventSetup {
            get {
                return ResourceManager.GetString("WelcomeToALRSEventSetup", resourceCulture);
            }
        }
        
        public static string WelcomeToALRSIntersectionClassSetup {
            get {
                return ResourceManager.GetString("WelcomeToALRSIntersectionClassSetup", resourceCulture);
            }
        }
        
        public static string WelcomeToALRSSetup {
            get {
                return ResourceManager.GetString("WelcomeToALRSSetup", resourceCulture);
            }
        }
        
        public static string WizardCreateALRSEvent {
            get {
                return ResourceManager.GetString("WizardCreateALRSEvent", resourceCulture);
            }
        }
        
        public static string WizardCreateALRSIntersectionClass {
            get {
                return ResourceManager.GetString("WizardCreateALRSIntersectionClass", resourceCulture);
            }
        }
        
        public static string WizardCreateEmptyALRS {
            get {
                return ResourceManager.GetString("WizardCreateEmptyALRS", resourceCulture);
            }
        }
        
        public static string WizardDesigner_AddPage {
            get {
                return ResourceManager.GetString("WizardDesigner_AddPage", resourceCulture);
            }
        }
        
        public static string WizardHasNoPages {
            get {
                return ResourceManager.GetString("WizardHasNoPages", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap WizardLeft {
            get {
                object obj = ResourceManager.GetObject("WizardLeft", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string WizardPageDesigner_RemovePage {
            get {
                return ResourceManager.GetString("WizardPageDesigner_RemovePage", resourceCulture);
            }
        }
        
        public static string WizardPageNotFound {
            get {
                return ResourceManager.GetString("WizardPageNotFound", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap WizardTop {
            get {
                object obj = ResourceManager.GetObject("WizardTop", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string WorkspaceNotSet {
            get {
                return ResourceManager.GetString("WorkspaceNotSet", resourceCulture);
            }
        }
        
        public static string WorkspaceNotSetUp {
            get {
                return ResourceManager.GetString("WorkspaceNotSetUp", resourceCulture);
            }
        }
        
        public static string XYToleranceAndUnits {
            get {
                return ResourceManager.GetString("XYToleranceAndUnits", resourceCulture);
            }
        }
        
        public static string XYToleranceToolTip {
            get {
                return ResourceManager.GetString("XYToleranceToolTip", resourceCulture);
            }
        }
        
        public static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
        
        public static string YouLockedInAnotherVersion {
            get {
                return ResourceManager.GetString("YouLockedInAnotherVersion", resourceCulture);
            }
        }
        
        public static string ZoomToRouteLocation {
            get {
                return ResourceManager.GetString("ZoomToRouteLocation", resourceCulture);
            }
        }
    }
}
