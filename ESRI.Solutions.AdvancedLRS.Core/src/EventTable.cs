using System;
using System.ComponentModel;
using System.Xml.Serialization;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core.Exceptions;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core
{
  /// <summary>
  /// An event table registered on a network: where its records live (a local table, or an
  /// external table reached through a persisted name), the names of its columns, how its events
  /// are located (reference offset type, referent and stationing columns), and the feature class
  /// that holds its featurized shapes. Stored as part of the LRS metadata XML. Setting any property
  /// raises PropertyChanged with the property name.
  /// </summary>
  public class EventTable : INotifyPropertyChanged
  {
    private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

    #region Backer Variables
    private IName _internalTableName;
    private IName _referenceOffsetParentFeatureClassName;
    private ISpatialReference _referenceOffsetSpatialReference;
    #endregion

    public EventTable()
    {
      // Each new event table gets its own id; a deserialized one has it replaced by the stored
      // attribute.
      EventId = Guid.NewGuid();
      IsLocal = true;
      ReferenceOffsetUnitsOfMeasure = esriUnits.esriFeet;
      ReferentOffsetUnits = esriUnits.esriFeet;
      StationUnitOfMeasure = esriUnits.esriFeet;
      ReferenceOffsetSnapToleranceUnits = esriUnits.esriFeet;
    }

    #region Identification
    [XmlAttribute]
    public Guid EventId { get { return _eventId; } set { _eventId = value; NotifyPropertyChanged("EventId"); } }
    private Guid _eventId;

    [XmlAttribute]
    public string Name { get { return _name; } set { _name = value; NotifyPropertyChanged("Name"); } }
    private string _name;

    /// <summary>
    /// Local name of the table that holds the event records.
    /// </summary>
    [XmlAttribute]
    public string TableName { get { return _tableName; } set { _tableName = value; NotifyPropertyChanged("TableName"); } }
    private string _tableName;

    /// <summary>
    /// Local name of the feature class that holds the featurized event shapes; empty when the
    /// event is not featurized.
    /// </summary>
    [XmlAttribute]
    public string FeatureClassName { get { return _featureClassName; } set { _featureClassName = value; NotifyPropertyChanged("FeatureClassName"); } }
    private string _featureClassName;

    /// <summary>
    /// True when the event records are in a table of the LRS geodatabase; false for an external
    /// event source, reached through InternalTableName.
    /// </summary>
    [XmlAttribute]
    public bool IsLocal { get { return _isLocal; } set { _isLocal = value; NotifyPropertyChanged("IsLocal"); } }
    private bool _isLocal;

    [XmlAttribute]
    public bool IsPointEvent { get { return _isPointEvent; } set { _isPointEvent = value; NotifyPropertyChanged("IsPointEvent"); } }
    private bool _isPointEvent;

    /// <summary>
    /// Line events may start on one route and end on another (from and to route columns).
    /// </summary>
    [XmlAttribute]
    public bool CanSpanRoutes { get { return _canSpanRoutes; } set { _canSpanRoutes = value; NotifyPropertyChanged("CanSpanRoutes"); } }
    private bool _canSpanRoutes;

    [XmlAttribute]
    public EventReferenceOffsetType ReferenceOffsetType { get { return _referenceOffsetType; } set { _referenceOffsetType = value; NotifyPropertyChanged("ReferenceOffsetType"); } }
    private EventReferenceOffsetType _referenceOffsetType;

    [XmlAttribute]
    public bool StoreReferentLocationWithEventRecords { get { return _storeReferentLocationWithEventRecords; } set { _storeReferentLocationWithEventRecords = value; NotifyPropertyChanged("StoreReferentLocationWithEventRecords"); } }
    private bool _storeReferentLocationWithEventRecords;

    [XmlAttribute]
    public bool StoreFieldsFromDerivedNetworkWithEventRecords { get { return _storeFieldsFromDerivedNetworkWithEventRecords; } set { _storeFieldsFromDerivedNetworkWithEventRecords = value; NotifyPropertyChanged("StoreFieldsFromDerivedNetworkWithEventRecords"); } }
    private bool _storeFieldsFromDerivedNetworkWithEventRecords;

    /// <summary>
    /// A featurized event keeps its shapes in the feature class named by FeatureClassName.
    /// </summary>
    [XmlIgnore]
    public bool IsFeaturized
    {
      get { return !string.IsNullOrEmpty(FeatureClassName); }
    }

    /// <summary>
    /// The event records carry a route name when a route name column is set.
    /// </summary>
    [XmlIgnore]
    public bool SupportsRouteName
    {
      get { return !string.IsNullOrEmpty(RouteNameFieldName); }
    }
    #endregion

    #region Field names
    [XmlAttribute] public string ObjectIdFieldName { get { return _objectIdFieldName; } set { _objectIdFieldName = value; NotifyPropertyChanged("ObjectIdFieldName"); } }
    private string _objectIdFieldName;
    [XmlAttribute] public string EventIdFieldName { get { return _eventIdFieldName; } set { _eventIdFieldName = value; NotifyPropertyChanged("EventIdFieldName"); } }
    private string _eventIdFieldName;
    [XmlAttribute] public string RouteIdFieldName { get { return _routeIdFieldName; } set { _routeIdFieldName = value; NotifyPropertyChanged("RouteIdFieldName"); } }
    private string _routeIdFieldName;
    [XmlAttribute] public string ToRouteIdFieldName { get { return _toRouteIdFieldName; } set { _toRouteIdFieldName = value; NotifyPropertyChanged("ToRouteIdFieldName"); } }
    private string _toRouteIdFieldName;
    [XmlAttribute] public string RouteNameFieldName { get { return _routeNameFieldName; } set { _routeNameFieldName = value; NotifyPropertyChanged("RouteNameFieldName"); } }
    private string _routeNameFieldName;
    [XmlAttribute] public string ToRouteNameFieldName { get { return _toRouteNameFieldName; } set { _toRouteNameFieldName = value; NotifyPropertyChanged("ToRouteNameFieldName"); } }
    private string _toRouteNameFieldName;
    [XmlAttribute] public string FromDateFieldName { get { return _fromDateFieldName; } set { _fromDateFieldName = value; NotifyPropertyChanged("FromDateFieldName"); } }
    private string _fromDateFieldName;
    [XmlAttribute] public string ToDateFieldName { get { return _toDateFieldName; } set { _toDateFieldName = value; NotifyPropertyChanged("ToDateFieldName"); } }
    private string _toDateFieldName;
    [XmlAttribute] public string FromMeasureFieldName { get { return _fromMeasureFieldName; } set { _fromMeasureFieldName = value; NotifyPropertyChanged("FromMeasureFieldName"); } }
    private string _fromMeasureFieldName;
    [XmlAttribute] public string ToMeasureFieldName { get { return _toMeasureFieldName; } set { _toMeasureFieldName = value; NotifyPropertyChanged("ToMeasureFieldName"); } }
    private string _toMeasureFieldName;
    [XmlAttribute] public string LocErrorFieldName { get { return _locErrorFieldName; } set { _locErrorFieldName = value; NotifyPropertyChanged("LocErrorFieldName"); } }
    private string _locErrorFieldName;

    [XmlAttribute] public string DerivedRouteIdFieldName { get { return _derivedRouteIdFieldName; } set { _derivedRouteIdFieldName = value; NotifyPropertyChanged("DerivedRouteIdFieldName"); } }
    private string _derivedRouteIdFieldName;
    [XmlAttribute] public string DerivedRouteNameFieldName { get { return _derivedRouteNameFieldName; } set { _derivedRouteNameFieldName = value; NotifyPropertyChanged("DerivedRouteNameFieldName"); } }
    private string _derivedRouteNameFieldName;
    [XmlAttribute] public string DerivedFromMeasureFieldName { get { return _derivedFromMeasureFieldName; } set { _derivedFromMeasureFieldName = value; NotifyPropertyChanged("DerivedFromMeasureFieldName"); } }
    private string _derivedFromMeasureFieldName;
    [XmlAttribute] public string DerivedToMeasureFieldName { get { return _derivedToMeasureFieldName; } set { _derivedToMeasureFieldName = value; NotifyPropertyChanged("DerivedToMeasureFieldName"); } }
    private string _derivedToMeasureFieldName;

    [XmlAttribute] public string FromReferentMethodFieldName { get { return _fromReferentMethodFieldName; } set { _fromReferentMethodFieldName = value; NotifyPropertyChanged("FromReferentMethodFieldName"); } }
    private string _fromReferentMethodFieldName;
    [XmlAttribute] public string FromReferentLocationFieldName { get { return _fromReferentLocationFieldName; } set { _fromReferentLocationFieldName = value; NotifyPropertyChanged("FromReferentLocationFieldName"); } }
    private string _fromReferentLocationFieldName;
    [XmlAttribute] public string FromReferentOffsetFieldName { get { return _fromReferentOffsetFieldName; } set { _fromReferentOffsetFieldName = value; NotifyPropertyChanged("FromReferentOffsetFieldName"); } }
    private string _fromReferentOffsetFieldName;
    [XmlAttribute] public string ToReferentMethodFieldName { get { return _toReferentMethodFieldName; } set { _toReferentMethodFieldName = value; NotifyPropertyChanged("ToReferentMethodFieldName"); } }
    private string _toReferentMethodFieldName;
    [XmlAttribute] public string ToReferentLocationFieldName { get { return _toReferentLocationFieldName; } set { _toReferentLocationFieldName = value; NotifyPropertyChanged("ToReferentLocationFieldName"); } }
    private string _toReferentLocationFieldName;
    [XmlAttribute] public string ToReferentOffsetFieldName { get { return _toReferentOffsetFieldName; } set { _toReferentOffsetFieldName = value; NotifyPropertyChanged("ToReferentOffsetFieldName"); } }
    private string _toReferentOffsetFieldName;
    /// <summary>
    /// Units of the referent offsets.
    /// </summary>
    [XmlAttribute] public esriUnits ReferentOffsetUnits { get { return _referentOffsetUnits; } set { _referentOffsetUnits = value; NotifyPropertyChanged("ReferentOffsetUnits"); } }
    private esriUnits _referentOffsetUnits;

    [XmlAttribute] public string StationMeasureIncreaseField { get { return _stationMeasureIncreaseField; } set { _stationMeasureIncreaseField = value; NotifyPropertyChanged("StationMeasureIncreaseField"); } }
    private string _stationMeasureIncreaseField;
    /// <summary>
    /// Values of the station direction column that mean stations decrease along the route.
    /// </summary>
    [XmlAttribute] public string StationMeasureDecreaseValues { get { return _stationMeasureDecreaseValues; } set { _stationMeasureDecreaseValues = value; NotifyPropertyChanged("StationMeasureDecreaseValues"); } }
    private string _stationMeasureDecreaseValues;
    [XmlAttribute] public string BackStationField { get { return _backStationField; } set { _backStationField = value; NotifyPropertyChanged("BackStationField"); } }
    private string _backStationField;
    [XmlAttribute] public string AheadStationField { get { return _aheadStationField; } set { _aheadStationField = value; NotifyPropertyChanged("AheadStationField"); } }
    private string _aheadStationField;
    [XmlAttribute] public esriUnits StationUnitOfMeasure { get { return _stationUnitOfMeasure; } set { _stationUnitOfMeasure = value; NotifyPropertyChanged("StationUnitOfMeasure"); } }
    private esriUnits _stationUnitOfMeasure;
    #endregion

    #region Reference offset
    [XmlAttribute] public string OffsetFieldName { get { return _offsetFieldName; } set { _offsetFieldName = value; NotifyPropertyChanged("OffsetFieldName"); } }
    private string _offsetFieldName;
    [XmlAttribute] public string OffsetDirectionFieldName { get { return _offsetDirectionFieldName; } set { _offsetDirectionFieldName = value; NotifyPropertyChanged("OffsetDirectionFieldName"); } }
    private string _offsetDirectionFieldName;
    /// <summary>
    /// Values of the offset direction column that mean a negative offset.
    /// </summary>
    [XmlAttribute] public string NegativeOffsetValues { get { return _negativeOffsetValues; } set { _negativeOffsetValues = value; NotifyPropertyChanged("NegativeOffsetValues"); } }
    private string _negativeOffsetValues;
    [XmlAttribute] public string GPSReferenceOffsetFieldName { get { return _gpsReferenceOffsetFieldName; } set { _gpsReferenceOffsetFieldName = value; NotifyPropertyChanged("GPSReferenceOffsetFieldName"); } }
    private string _gpsReferenceOffsetFieldName;
    [XmlAttribute] public string ReferenceOffsetXCoordFieldName { get { return _referenceOffsetXCoordFieldName; } set { _referenceOffsetXCoordFieldName = value; NotifyPropertyChanged("ReferenceOffsetXCoordFieldName"); } }
    private string _referenceOffsetXCoordFieldName;
    [XmlAttribute] public string ReferenceOffsetYCoordFieldName { get { return _referenceOffsetYCoordFieldName; } set { _referenceOffsetYCoordFieldName = value; NotifyPropertyChanged("ReferenceOffsetYCoordFieldName"); } }
    private string _referenceOffsetYCoordFieldName;
    [XmlAttribute] public string ReferenceOffsetEventIdFieldName { get { return _referenceOffsetEventIdFieldName; } set { _referenceOffsetEventIdFieldName = value; NotifyPropertyChanged("ReferenceOffsetEventIdFieldName"); } }
    private string _referenceOffsetEventIdFieldName;
    [XmlAttribute] public string ReferenceOffsetEndEventIdFieldName { get { return _referenceOffsetEndEventIdFieldName; } set { _referenceOffsetEndEventIdFieldName = value; NotifyPropertyChanged("ReferenceOffsetEndEventIdFieldName"); } }
    private string _referenceOffsetEndEventIdFieldName;
    [XmlAttribute] public string ReferenceOffsetEndOffsetFieldName { get { return _referenceOffsetEndOffsetFieldName; } set { _referenceOffsetEndOffsetFieldName = value; NotifyPropertyChanged("ReferenceOffsetEndOffsetFieldName"); } }
    private string _referenceOffsetEndOffsetFieldName;
    [XmlAttribute] public string ReferenceOffsetEventLengthFieldName { get { return _referenceOffsetEventLengthFieldName; } set { _referenceOffsetEventLengthFieldName = value; NotifyPropertyChanged("ReferenceOffsetEventLengthFieldName"); } }
    private string _referenceOffsetEventLengthFieldName;
    /// <summary>
    /// Event id column of the parent table that offsets are measured from.
    /// </summary>
    [XmlAttribute] public string ReferenceOffsetParentTableEventIdFieldName { get { return _referenceOffsetParentTableEventIdFieldName; } set { _referenceOffsetParentTableEventIdFieldName = value; NotifyPropertyChanged("ReferenceOffsetParentTableEventIdFieldName"); } }
    private string _referenceOffsetParentTableEventIdFieldName;
    /// <summary>
    /// EventId of the parent event table of an offset-from-event table; Guid.Empty when none.
    /// </summary>
    [XmlAttribute] public Guid ReferenceOffsetParentEventId { get { return _referenceOffsetParentEventId; } set { _referenceOffsetParentEventId = value; NotifyPropertyChanged("ReferenceOffsetParentEventId"); } }
    private Guid _referenceOffsetParentEventId;
    /// <summary>
    /// Name of the parent point feature class of an offset-from-point-feature-class table.
    /// </summary>
    [XmlAttribute] public string ReferenceOffsetParentFeatureClassStringName { get { return _referenceOffsetParentFeatureClassStringName; } set { _referenceOffsetParentFeatureClassStringName = value; NotifyPropertyChanged("ReferenceOffsetParentFeatureClassStringName"); } }
    private string _referenceOffsetParentFeatureClassStringName;
    [XmlAttribute] public esriUnits ReferenceOffsetUnitsOfMeasure { get { return _referenceOffsetUnitsOfMeasure; } set { _referenceOffsetUnitsOfMeasure = value; NotifyPropertyChanged("ReferenceOffsetUnitsOfMeasure"); } }
    private esriUnits _referenceOffsetUnitsOfMeasure;
    [XmlAttribute] public double ReferenceOffsetSnapTolerance { get { return _referenceOffsetSnapTolerance; } set { _referenceOffsetSnapTolerance = value; NotifyPropertyChanged("ReferenceOffsetSnapTolerance"); } }
    private double _referenceOffsetSnapTolerance;
    [XmlAttribute] public esriUnits ReferenceOffsetSnapToleranceUnits { get { return _referenceOffsetSnapToleranceUnits; } set { _referenceOffsetSnapToleranceUnits = value; NotifyPropertyChanged("ReferenceOffsetSnapToleranceUnits"); } }
    private esriUnits _referenceOffsetSnapToleranceUnits;

    /// <summary>
    /// Persisted name of a parent point feature class outside the LRS geodatabase; null when the
    /// parent feature class is local and opened by ReferenceOffsetParentFeatureClassStringName.
    /// </summary>
    [XmlIgnore]
    public IName ReferenceOffsetParentFeatureClassName
    {
      get { return _referenceOffsetParentFeatureClassName; }
      set { _referenceOffsetParentFeatureClassName = value; NotifyPropertyChanged("ReferenceOffsetParentFeatureClassName"); }
    }

    [XmlAttribute(DataType = "base64Binary")]
    public byte[] ReferenceOffsetParentFeatureClassNameXml
    {
      get { return _referenceOffsetParentFeatureClassName == null ? null : PersistStream.Save(_referenceOffsetParentFeatureClassName); }
      set { _referenceOffsetParentFeatureClassName = (value == null || value.Length == 0) ? null : PersistStream.Load(value, false) as IName; }
    }

    [XmlIgnore]
    public bool IsReferenceOffsetParentFeatureClassLocal
    {
      get { return _referenceOffsetParentFeatureClassName == null; }
    }

    /// <summary>
    /// Spatial reference of the x/y coordinates of GPS offset events.
    /// </summary>
    [XmlIgnore]
    public ISpatialReference ReferenceOffsetSpatialReference
    {
      get { return _referenceOffsetSpatialReference; }
      set { _referenceOffsetSpatialReference = value; NotifyPropertyChanged("ReferenceOffsetSpatialReference"); }
    }

    [XmlAttribute(DataType = "base64Binary")]
    public byte[] ReferenceOffsetSpatialReferenceXml
    {
      get { return _referenceOffsetSpatialReference == null ? null : PersistStream.Save(_referenceOffsetSpatialReference); }
      set { _referenceOffsetSpatialReference = (value == null || value.Length == 0) ? null : PersistStream.Load(value, false) as ISpatialReference; }
    }
    #endregion

    #region External source
    /// <summary>
    /// Persisted name of the table of an external (not local) event source.
    /// </summary>
    [XmlIgnore]
    public IName InternalTableName
    {
      get { return _internalTableName; }
      set { _internalTableName = value; NotifyPropertyChanged("InternalTableName"); }
    }

    [XmlAttribute(DataType = "base64Binary")]
    public byte[] InternalTableNameXml
    {
      get { return _internalTableName == null ? null : PersistStream.Save(_internalTableName); }
      set { _internalTableName = (value == null || value.Length == 0) ? null : PersistStream.Load(value, false) as IName; }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Copy with the same EventId. The persisted names and the spatial reference are shared with
    /// this instance; listeners are not copied.
    /// </summary>
    public EventTable Clone()
    {
      var clone = (EventTable)MemberwiseClone();
      clone.PropertyChanged = null;
      return clone;
    }

    /// <summary>
    /// Opens the table holding the event records: the local table TableName (with the user schema
    /// prefix) for a local event, else the table of InternalTableName. Returns null when there is
    /// no such table name.
    /// </summary>
    public ITable GetExternalTable(IFeatureWorkspace featureWorkspace, string userSchemaPrefix)
    {
      if (IsLocal)
      {
        if (featureWorkspace == null || string.IsNullOrEmpty(TableName))
          return null;
        return featureWorkspace.OpenTable(userSchemaPrefix + TableName.GetLocalTableName());
      }

      if (InternalTableName == null)
        return null;
      return InternalTableName.Open() as ITable;
    }

    /// <summary>
    /// True when the table holding the event records can be opened.
    /// </summary>
    public bool IsExternalSystemAvailable(IFeatureWorkspace featureWorkspace, string userSchemaPrefix)
    {
      try
      {
        return GetExternalTable(featureWorkspace, userSchemaPrefix) != null;
      }
      catch (Exception ex)
      {
        Logger.Debug(ex.Message);
        return false;
      }
    }

    /// <summary>
    /// Name of the table holding the event records. A local table is opened from
    /// eventTableWorkspace (the LRS workspace when null) to get its full name; an external event
    /// gives InternalTableName. On failure the exception is thrown, or null is returned when
    /// throwException is false. The name is that of the whole table: network and
    /// temporalViewDate select nothing here, the callers filter the rows by route and date.
    /// </summary>
    public IName GetEventTableIName(Lrs lrs, Network network, DateTime? temporalViewDate = null,
      bool throwException = true, IWorkspace eventTableWorkspace = null)
    {
      try
      {
        if (!IsLocal)
        {
          if (InternalTableName == null)
            throw new LrsException(string.Format(Properties.Resources.CannotAccessTable, Name));
          return InternalTableName;
        }

        var featureWorkspace = (eventTableWorkspace as IFeatureWorkspace) ?? lrs.FeatureWorkspace;
        var table = GetExternalTable(featureWorkspace, lrs.UserSchemaPrefix);
        if (table == null)
          throw new LrsException(string.Format(Properties.Resources.CannotAccessTable, Name));
        return ((IDataset)table).FullName;
      }
      catch (Exception ex)
      {
        if (throwException)
          throw;
        Logger.ErrorException(ex.Message, ex);
        return null;
      }
    }

    /// <summary>
    /// Builds the featurized event feature class (FeatureClassName) of a local event from its
    /// records table, and names that table (or, without one, the new feature class) in an empty
    /// InternalTableName. eventTableName names the records table (when null, TableName is
    /// opened); when isExistingTable is false it only names a table whose schema is used. Indices are added
    /// to an existing records table. With replaceExistingFeatureClass an existing event feature
    /// class is deleted and built again; otherwise an existing one is kept. Returns true when a
    /// new feature class was created; false for events that are not local or not featurized, or
    /// when the feature class already existed.
    /// </summary>
    public bool CreateOrUpdateEventTableFC(Lrs lrs, Network network, IName eventTableName, bool isExistingTable,
      IProgressDialogObjects progressDialogObjects, bool replaceExistingFeatureClass = false)
    {
      if (lrs == null)
        throw new ArgumentNullException("lrs");
      if (network == null)
        throw new ArgumentNullException("network");
      if (!IsLocal)
        return false;

      ITable baseTable = null;
      ITable schemaTable = null;
      if (isExistingTable)
      {
        baseTable = eventTableName != null
          ? eventTableName.Open() as ITable
          : GetExternalTable(lrs.FeatureWorkspace, lrs.UserSchemaPrefix);
        if (baseTable != null)
          TableName = ((IDataset)baseTable).Name.GetLocalTableName();
        schemaTable = baseTable;
      }
      else if (eventTableName != null)
      {
        schemaTable = eventTableName.Open() as ITable;
      }

      var persistenceManager = new EventPersistenceManager(lrs, network, this);
      if (baseTable != null && !replaceExistingFeatureClass)
        persistenceManager.AddIndicesToBaseTable(baseTable);

      if (!IsFeaturized)
        return false;

      var featureClassName = lrs.UserSchemaPrefix + FeatureClassName.GetLocalTableName();
      var workspace2 = lrs.FeatureWorkspace as IWorkspace2;
      if (workspace2 != null && workspace2.get_NameExists(esriDatasetType.esriDTFeatureClass, featureClassName))
      {
        if (!replaceExistingFeatureClass)
          return false;
        var existing = lrs.FeatureWorkspace.OpenFeatureClass(featureClassName) as IDataset;
        if (existing != null)
          existing.Delete();
      }

      if (progressDialogObjects != null && progressDialogObjects.TrackCancel != null && !progressDialogObjects.TrackCancel.Continue())
        throw new OperationCanceledException();

      var eventFeatureClass = persistenceManager.CreatePersistedEventFeatureClass(schemaTable);
      if (eventFeatureClass == null)
        return false;
      FeatureClassName = ((IDataset)eventFeatureClass).Name.GetLocalTableName();
      // The property pages open the event's records table through InternalTableName.
      if (InternalTableName == null)
        InternalTableName = ((IDataset)(baseTable ?? (ITable)eventFeatureClass)).FullName;

      if (baseTable != null)
      {
        // A new manager opens the feature class just created.
        new EventPersistenceManager(lrs, network, this).PopulatePersistedEventFeaturClass(baseTable, progressDialogObjects);
      }
      return true;
    }

    public override string ToString()
    {
      return Name;
    }
    #endregion

    public event PropertyChangedEventHandler PropertyChanged;

    private void NotifyPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
