namespace ESRI.Solutions.LocationReferencing.Core {
    using ESRI.ArcGIS.esriSystem;
    using ESRI.ArcGIS.Geodatabase;
    using ESRI.ArcGIS.Geoprocessing;


    // Coclass interfaces: each ...Class of this library names one of these as its first base. As
    // in any interop assembly, the interface carries the class's default interface and adds no
    // members of its own. (No [ComImport]/[CoClass] here: `new` on the interface is not used, and
    // the interface IDs are not known to this declaration.)

    /// <summary>Coclass interface of <see cref="CalculateRouteConcurrenciesClass"/>.</summary>
    public interface CalculateRouteConcurrencies : ICalculateRouteConcurrencies {
    }

    /// <summary>Coclass interface of <see cref="DELocationReferencingDatasetClass"/>.</summary>
    public interface DELocationReferencingDataset : IDataElement {
    }

    /// <summary>Coclass interface of <see cref="DELocationReferencingDatasetDataTypeFactoryClass"/>.</summary>
    public interface DELocationReferencingDatasetDataTypeFactory : IGPDataTypeFactory {
    }

    /// <summary>Coclass interface of <see cref="DELocationReferencingDatasetTypeClass"/>.</summary>
    public interface DELocationReferencingDatasetType : IGPDataType {
    }

    /// <summary>Coclass interface of <see cref="GPAppendEventsAsyncClass"/>.</summary>
    public interface GPAppendEventsAsync : IGPFunction {
    }

    /// <summary>Coclass interface of <see cref="GPConfigureLookupTableClass"/>.</summary>
    public interface GPConfigureLookupTable : IGPFunction {
    }

    /// <summary>Coclass interface of <see cref="GPConfigureUNFeatureClassesClass"/>.</summary>
    public interface GPConfigureUNFeatureClasses : IGPFunction {
    }

    /// <summary>Coclass interface of <see cref="GPCreateLRSEventClass"/>.</summary>
    public interface GPCreateLRSEvent : IGPFunction {
    }

    /// <summary>Coclass interface of <see cref="GPCreateLRSEventFromExistingDatasetClass"/>.</summary>
    public interface GPCreateLRSEventFromExistingDataset : IGPFunction {
    }

    /// <summary>Coclass interface of <see cref="GPCreateLRSFromExistingDatasetClass"/>.</summary>
    public interface GPCreateLRSFromExistingDataset : IGPFunction {
    }

    /// <summary>Coclass interface of <see cref="GPCreateLRSIntersectionClass"/>.</summary>
    public interface GPCreateLRSIntersection : IGPFunction {
    }

    /// <summary>Coclass interface of <see cref="GPCreateLRSIntersectionFromExisitingDatasetClass"/>.</summary>
    public interface GPCreateLRSIntersectionFromExisitingDataset : IGPFunction {
    }

    /// <summary>Coclass interface of <see cref="GPCreateLRSNetworkClass"/>.</summary>
    public interface GPCreateLRSNetwork : IGPFunction {
    }

    /// <summary>Coclass interface of <see cref="GPCreateLRSNetworkFromExistingDatasetClass"/>.</summary>
    public interface GPCreateLRSNetworkFromExistingDataset : IGPFunction {
    }

    /// <summary>Coclass interface of <see cref="GPDeleteLRSEntityClass"/>.</summary>
    public interface GPDeleteLRSEntity : IGPFunction {
    }

    /// <summary>Coclass interface of <see cref="GPDeleteRoutesClass"/>.</summary>
    public interface GPDeleteRoutes : IGPFunction {
    }

    /// <summary>Coclass interface of <see cref="GPDeriveEventMeasuresAsyncClass"/>.</summary>
    public interface GPDeriveEventMeasuresAsync : IGPFunction {
    }

    /// <summary>Coclass interface of <see cref="GPDisableDerivedMeasureFieldsClass"/>.</summary>
    public interface GPDisableDerivedMeasureFields : IGPFunction {
    }

    /// <summary>Coclass interface of <see cref="GPDisableReferentsClass"/>.</summary>
    public interface GPDisableReferents : IGPFunction {
    }

    /// <summary>Coclass interface of <see cref="GPEnableDerivedMeasureFieldsClass"/>.</summary>
    public interface GPEnableDerivedMeasureFields : IGPFunction {
    }

    /// <summary>Coclass interface of <see cref="GPEnableReferentFieldsClass"/>.</summary>
    public interface GPEnableReferentFields : IGPFunction {
    }

    /// <summary>Coclass interface of <see cref="GPGenerateIntersectionsClass"/>.</summary>
    public interface GPGenerateIntersections : IGPFunction {
    }

    /// <summary>Coclass interface of <see cref="GPGenerateIntersectionsAsyncClass"/>.</summary>
    public interface GPGenerateIntersectionsAsync : IGPFunction {
    }

    /// <summary>Coclass interface of <see cref="GPGenerateRoutesClass"/>.</summary>
    public interface GPGenerateRoutes : IGPFunction {
    }

    /// <summary>Coclass interface of <see cref="GPGenerateRoutesAsyncClass"/>.</summary>
    public interface GPGenerateRoutesAsync : IGPFunction {
    }

    /// <summary>Coclass interface of <see cref="GPModifyEventBehaviorRulesClass"/>.</summary>
    public interface GPModifyEventBehaviorRules : IGPFunction {
    }

    /// <summary>Coclass interface of <see cref="GPModifyGapCalibrationRulesClass"/>.</summary>
    public interface GPModifyGapCalibrationRules : IGPFunction {
    }

    /// <summary>Coclass interface of <see cref="GPModifyLRSIntersectionClass"/>.</summary>
    public interface GPModifyLRSIntersection : IGPFunction {
    }

    /// <summary>Coclass interface of <see cref="GPModifyLRSNetworkClass"/>.</summary>
    public interface GPModifyLRSNetwork : IGPFunction {
    }

    /// <summary>Coclass interface of <see cref="GPRemoveOverlappingCenterlinesClass"/>.</summary>
    public interface GPRemoveOverlappingCenterlines : IGPFunction {
    }

    /// <summary>Coclass interface of <see cref="GPRemoveOverlappingCenterlinesAsyncClass"/>.</summary>
    public interface GPRemoveOverlappingCenterlinesAsync : IGPFunction {
    }

    /// <summary>Coclass interface of <see cref="GPTransformRouteEventsClass"/>.</summary>
    public interface GPTransformRouteEvents : IGPFunction {
    }

    /// <summary>Coclass interface of <see cref="GPUpdateDerivedEventMeasuresClass"/>.</summary>
    public interface GPUpdateDerivedEventMeasures : IGPFunction {
    }

    /// <summary>Coclass interface of <see cref="GPUpdateEventLocationsClass"/>.</summary>
    public interface GPUpdateEventLocations : IGPFunction {
    }

    /// <summary>Coclass interface of <see cref="GPUpdateEventShapesClass"/>.</summary>
    public interface GPUpdateEventShapes : IGPFunction {
    }

    /// <summary>Coclass interface of <see cref="GPUpdateEventShapesAsyncClass"/>.</summary>
    public interface GPUpdateEventShapesAsync : IGPFunction {
    }

    /// <summary>Coclass interface of <see cref="GPUpdateMeasuresFromLRSAsyncClass"/>.</summary>
    public interface GPUpdateMeasuresFromLRSAsync : IGPFunction {
    }

    /// <summary>Coclass interface of <see cref="LocRefEventsHelperClass"/>.</summary>
    public interface LocRefEventsHelper : ILocRefEventsHelper, ILocRefEvents_Event {
    }

    /// <summary>Coclass interface of <see cref="LocRefTrackCancelClass"/>.</summary>
    public interface LocRefTrackCancel : ITrackCancel {
    }

    /// <summary>Coclass interface of <see cref="LocationReferencingDatasetClass"/>.</summary>
    public interface LocationReferencingDataset : IDataset {
    }

    /// <summary>Coclass interface of <see cref="LocationReferencingDatasetNameClass"/>.</summary>
    public interface LocationReferencingDatasetName : IName {
    }

    /// <summary>Coclass interface of <see cref="LocationReferencingFDExtensionClass"/>.</summary>
    public interface LocationReferencingFDExtension : IFeatureDatasetExtension {
    }

    /// <summary>Coclass interface of <see cref="LocationReferencingGPFunctionFactoryClass"/>.</summary>
    public interface LocationReferencingGPFunctionFactory : IGPFunctionFactory {
    }

    /// <summary>Coclass interface of <see cref="LocationReferencingServerGPFunctionFactoryClass"/>.</summary>
    public interface LocationReferencingServerGPFunctionFactory : IGPFunctionFactory {
    }

    /// <summary>Coclass interface of <see cref="LocationReferencingWorkspaceExtensionClass"/>.</summary>
    public interface LocationReferencingWorkspaceExtension : IWorkspaceExtension {
    }

    /// <summary>Coclass interface of <see cref="RouteGeometryCheckerClass"/>.</summary>
    public interface RouteGeometryChecker : IRouteGeometryChecker {
    }
}
