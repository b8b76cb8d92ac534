using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.Solutions.AdvancedLRS.Core
{
  /// <summary>
  /// An LRS network: the routes persisted in one feature class, the fields that make up a route id,
  /// its measure units and gap calibration settings, and the event tables and intersection classes
  /// registered on it. Stored as part of the LRS metadata XML. Each setter raises PropertyChanged
  /// with the property name when the value changes.
  /// </summary>
  public class Network : INotifyPropertyChanged
  {
    #region Backer Variables
    private int _networkId;
    private string _name;
    private string _persistedFeatureClassName;
    private string _persistedFeatureClassRouteIdFieldName;
    private string _fromDateFieldName;
    private string _toDateFieldName;
    private string _routeNameFieldName;
    private string _lineIdFieldName;
    private string _lineNameFieldName;
    private string _lineOrderFieldName;
    private string _fieldSeparator;
    private int _unitsOfMeasure;
    private int _measuresDisplayPrecision;
    private GapCalibrationType _gapCalibration;
    private double _gapCalibrationOffset;
    private bool _isDerived;
    private int _derivedFromNetwork;
    private bool _updateRouteLengthInCartoRealignment;
    private bool _autoGenerateRouteName;
    private bool _autoGenerateRouteId;
    private bool _promptPriorityWhenEditing;
    private bool _ignoreEmptyRoutes;
    private List<NetworkFieldName> _routeFieldNames;
    #endregion

    #region Constructors
    /// <summary>
    /// A new network has no id yet (NetworkId is -1, so the wizard assigns one), is not derived
    /// from any other network (DerivedFromNetwork is -1) and has no route fields, event tables,
    /// intersection classes or priority rules yet.
    /// </summary>
    public Network()
    {
      _networkId = -1;
      _derivedFromNetwork = -1;
      _measuresDisplayPrecision = 3;
      _routeFieldNames = new List<NetworkFieldName>();
      EventTables = new List<EventTable>();
      IntersectionClasses = new List<IntersectionClass>();
      RoutePriorityRules = new List<RoutePriorityRule>();
    }

    /// <summary>
    /// Deep copy: the route field names, event tables, intersection classes and priority rules are
    /// copied, so editing the copy leaves the original as it is. Listeners are not copied.
    /// </summary>
    public Network(Network original)
      : this()
    {
      if (original == null)
        throw new ArgumentNullException("original");

      _networkId = original._networkId;
      _name = original._name;
      _persistedFeatureClassName = original._persistedFeatureClassName;
      _persistedFeatureClassRouteIdFieldName = original._persistedFeatureClassRouteIdFieldName;
      _fromDateFieldName = original._fromDateFieldName;
      _toDateFieldName = original._toDateFieldName;
      _routeNameFieldName = original._routeNameFieldName;
      _lineIdFieldName = original._lineIdFieldName;
      _lineNameFieldName = original._lineNameFieldName;
      _lineOrderFieldName = original._lineOrderFieldName;
      _fieldSeparator = original._fieldSeparator;
      _unitsOfMeasure = original._unitsOfMeasure;
      _measuresDisplayPrecision = original._measuresDisplayPrecision;
      _gapCalibration = original._gapCalibration;
      _gapCalibrationOffset = original._gapCalibrationOffset;
      _isDerived = original._isDerived;
      _derivedFromNetwork = original._derivedFromNetwork;
      _updateRouteLengthInCartoRealignment = original._updateRouteLengthInCartoRealignment;
      _autoGenerateRouteName = original._autoGenerateRouteName;
      _autoGenerateRouteId = original._autoGenerateRouteId;
      _promptPriorityWhenEditing = original._promptPriorityWhenEditing;
      _ignoreEmptyRoutes = original._ignoreEmptyRoutes;

      if (original._routeFieldNames != null)
        _routeFieldNames = original._routeFieldNames.Select(rfn => new NetworkFieldName(rfn)).ToList();
      if (original.EventTables != null)
        EventTables = original.EventTables.Select(et => et.Clone()).ToList();
      if (original.IntersectionClasses != null)
        IntersectionClasses = original.IntersectionClasses.Select(ic => ic.Clone()).ToList();
      if (original.RoutePriorityRules != null)
        RoutePriorityRules = original.RoutePriorityRules.Select(rule => new RoutePriorityRule
          {
            RelationalOperator = rule.RelationalOperator,
            OrderType = rule.OrderType,
            TableName = rule.TableName,
            FieldName = rule.FieldName
          }).ToList();
    }
    #endregion

    #region Properties
    [XmlAttribute]
    public int NetworkId { get { return _networkId; } set { if (_networkId != value) { _networkId = value; NotifyPropertyChanged("NetworkId"); } } }

    [XmlAttribute]
    public string Name { get { return _name; } set { if (_name != value) { _name = value; NotifyPropertyChanged("Name"); } } }

    /// <summary>
    /// Local name (no owner prefix) of the feature class that holds the network's routes.
    /// </summary>
    [XmlAttribute]
    public string PersistedFeatureClassName { get { return _persistedFeatureClassName; } set { if (_persistedFeatureClassName != value) { _persistedFeatureClassName = value; NotifyPropertyChanged("PersistedFeatureClassName"); } } }

    /// <summary>
    /// The route id field of the persisted feature class; with several route fields it holds the
    /// combined route id.
    /// </summary>
    [XmlAttribute]
    public string PersistedFeatureClassRouteIdFieldName { get { return _persistedFeatureClassRouteIdFieldName; } set { if (_persistedFeatureClassRouteIdFieldName != value) { _persistedFeatureClassRouteIdFieldName = value; NotifyPropertyChanged("PersistedFeatureClassRouteIdFieldName"); } } }

    [XmlAttribute]
    public string FromDateFieldName { get { return _fromDateFieldName; } set { if (_fromDateFieldName != value) { _fromDateFieldName = value; NotifyPropertyChanged("FromDateFieldName"); } } }

    [XmlAttribute]
    public string ToDateFieldName { get { return _toDateFieldName; } set { if (_toDateFieldName != value) { _toDateFieldName = value; NotifyPropertyChanged("ToDateFieldName"); } } }

    [XmlAttribute]
    public string RouteNameFieldName { get { return _routeNameFieldName; } set { if (_routeNameFieldName != value) { _routeNameFieldName = value; NotifyPropertyChanged("RouteNameFieldName"); } } }

    [XmlAttribute]
    public string LineIdFieldName { get { return _lineIdFieldName; } set { if (_lineIdFieldName != value) { _lineIdFieldName = value; NotifyPropertyChanged("LineIdFieldName"); } } }

    [XmlAttribute]
    public string LineNameFieldName { get { return _lineNameFieldName; } set { if (_lineNameFieldName != value) { _lineNameFieldName = value; NotifyPropertyChanged("LineNameFieldName"); } } }

    [XmlAttribute]
    public string LineOrderFieldName { get { return _lineOrderFieldName; } set { if (_lineOrderFieldName != value) { _lineOrderFieldName = value; NotifyPropertyChanged("LineOrderFieldName"); } } }

    /// <summary>
    /// Text put between the route field values of a multi-field route id; null or empty means the
    /// values are joined directly (and split again by the fields' fixed lengths).
    /// </summary>
    [XmlAttribute]
    public string FieldSeparator { get { return _fieldSeparator; } set { if (_fieldSeparator != value) { _fieldSeparator = value; NotifyPropertyChanged("FieldSeparator"); } } }

    /// <summary>
    /// Measure units, as the numeric value of esriUnits.
    /// </summary>
    [XmlAttribute]
    public int UnitsOfMeasure { get { return _unitsOfMeasure; } set { if (_unitsOfMeasure != value) { _unitsOfMeasure = value; NotifyPropertyChanged("UnitsOfMeasure"); } } }

    /// <summary>
    /// Number of decimals shown for measures.
    /// </summary>
    [XmlAttribute]
    public int MeasuresDisplayPrecision { get { return _measuresDisplayPrecision; } set { if (_measuresDisplayPrecision != value) { _measuresDisplayPrecision = value; NotifyPropertyChanged("MeasuresDisplayPrecision"); } } }

    [XmlAttribute]
    public GapCalibrationType GapCalibration { get { return _gapCalibration; } set { if (_gapCalibration != value) { _gapCalibration = value; NotifyPropertyChanged("GapCalibration"); } } }

    [XmlAttribute]
    public double GapCalibrationOffset { get { return _gapCalibrationOffset; } set { if (_gapCalibrationOffset != value) { _gapCalibrationOffset = value; NotifyPropertyChanged("GapCalibrationOffset"); } } }

    /// <summary>
    /// A derived network takes its routes from the lines of the network named by
    /// DerivedFromNetwork.
    /// </summary>
    [XmlAttribute]
    public bool IsDerived { get { return _isDerived; } set { if (_isDerived != value) { _isDerived = value; NotifyPropertyChanged("IsDerived"); } } }

    /// <summary>
    /// NetworkId of the network this one is derived from; -1 when none.
    /// </summary>
    [XmlAttribute]
    public int DerivedFromNetwork { get { return _derivedFromNetwork; } set { if (_derivedFromNetwork != value) { _derivedFromNetwork = value; NotifyPropertyChanged("DerivedFromNetwork"); } } }

    [XmlAttribute]
    public bool UpdateRouteLengthInCartoRealignment { get { return _updateRouteLengthInCartoRealignment; } set { if (_updateRouteLengthInCartoRealignment != value) { _updateRouteLengthInCartoRealignment = value; NotifyPropertyChanged("UpdateRouteLengthInCartoRealignment"); } } }

    [XmlAttribute]
    public bool AutoGenerateRouteName { get { return _autoGenerateRouteName; } set { if (_autoGenerateRouteName != value) { _autoGenerateRouteName = value; NotifyPropertyChanged("AutoGenerateRouteName"); } } }

    [XmlAttribute]
    public bool AutoGenerateRouteId { get { return _autoGenerateRouteId; } set { if (_autoGenerateRouteId != value) { _autoGenerateRouteId = value; NotifyPropertyChanged("AutoGenerateRouteId"); } } }

    [XmlAttribute]
    public bool PromptPriorityWhenEditing { get { return _promptPriorityWhenEditing; } set { if (_promptPriorityWhenEditing != value) { _promptPriorityWhenEditing = value; NotifyPropertyChanged("PromptPriorityWhenEditing"); } } }

    [XmlAttribute]
    public bool IgnoreEmptyRoutes { get { return _ignoreEmptyRoutes; } set { if (_ignoreEmptyRoutes != value) { _ignoreEmptyRoutes = value; NotifyPropertyChanged("IgnoreEmptyRoutes"); } } }

    /// <summary>
    /// The fields whose values make up a route id, in route id order.
    /// </summary>
    [XmlElement("RouteFieldName")]
    public List<NetworkFieldName> RouteFieldNames
    {
      get { return _routeFieldNames; }
      set
      {
        if (_routeFieldNames != value)
        {
          _routeFieldNames = value;
          NotifyPropertyChanged("RouteFieldNames");
        }
      }
    }

    [XmlElement("EventTable")]
    public List<EventTable> EventTables { get; set; }

    [XmlElement("IntersectionClass")]
    public List<IntersectionClass> IntersectionClasses { get; set; }

    [XmlElement("RoutePriorityRule")]
    public List<RoutePriorityRule> RoutePriorityRules { get; set; }

    /// <summary>
    /// The routes carry a route name when a route name field is set.
    /// </summary>
    [XmlIgnore]
    public bool SupportsRouteName
    {
      get { return !string.IsNullOrEmpty(RouteNameFieldName); }
    }

    /// <summary>
    /// The routes are grouped into lines when a line id field is set.
    /// </summary>
    [XmlIgnore]
    public bool SupportsLines
    {
      get { return !string.IsNullOrEmpty(LineIdFieldName); }
    }

    [XmlIgnore]
    public int RouteFieldNamesCount
    {
      get { return _routeFieldNames == null ? 0 : _routeFieldNames.Count; }
    }
    #endregion

    #region Route field names
    /// <summary>
    /// Returns the route field names. When fields are given, each route field's fixed length is
    /// first taken from the matching field.
    /// </summary>
    public List<NetworkFieldName> GetRouteFieldNames(IFields fields = null)
    {
      if (_routeFieldNames == null)
        _routeFieldNames = new List<NetworkFieldName>();
      if (fields != null)
        SetRouteFieldFixedLength(fields);
      return _routeFieldNames;
    }

    public void AddRouteFieldName(NetworkFieldName routeFieldName)
    {
      if (routeFieldName == null)
        throw new ArgumentNullException("routeFieldName");
      if (_routeFieldNames == null)
        _routeFieldNames = new List<NetworkFieldName>();
      _routeFieldNames.Add(routeFieldName);
      NotifyPropertyChanged("RouteFieldNames");
    }

    public void ClearRouteFieldNames()
    {
      if (_routeFieldNames == null)
        _routeFieldNames = new List<NetworkFieldName>();
      _routeFieldNames.Clear();
      NotifyPropertyChanged("RouteFieldNames");
    }

    /// <summary>
    /// Sets the fixed length of each route field to the length of the field of the same name
    /// (case-insensitive) in fields. Route fields missing from fields keep their length.
    /// </summary>
    public void SetRouteFieldFixedLength(IFields fields)
    {
      if (fields == null || _routeFieldNames == null)
        return;

      foreach (var routeFieldName in _routeFieldNames)
      {
        if (string.IsNullOrEmpty(routeFieldName.Name))
          continue;
        int index = fields.FindField(routeFieldName.Name);
        if (index < 0)
          continue;
        IField field = fields.get_Field(index);
        if (field.Type == esriFieldType.esriFieldTypeString)
          routeFieldName.FixedLength = field.Length;
      }
    }
    #endregion

    #region Route id
    /// <summary>
    /// The route id of a route: built from its route column values whenever they are there,
    /// otherwise the route's own RouteId.
    /// </summary>
    public string GetRouteId(NetworkRoute route)
    {
      if (route == null)
        return null;
      if (!route.IsRouteIdCollectionEmpty())
        return GetRouteId(route.RouteColumnValues);
      return route.RouteId;
    }

    /// <summary>
    /// Builds a route id from the values of the route fields, in route field order: each value is
    /// padded as its field says and the values are joined with FieldSeparator. A single route
    /// field gives its padded value. Returns null when values is null.
    /// </summary>
    public string GetRouteId(List<string> values)
    {
      if (values == null)
        return null;

      var routeFields = GetRouteFieldNames();
      var builder = new StringBuilder();
      for (int i = 0; i < values.Count; i++)
      {
        if (i > 0 && !string.IsNullOrEmpty(FieldSeparator))
          builder.Append(FieldSeparator);
        var value = values[i];
        if (i < routeFields.Count)
          value = routeFields[i].GetPaddedValue(value);
        builder.Append(value);
      }
      return builder.ToString();
    }

    /// <summary>
    /// Like GetRouteId, but fails (returns false, routeId null) when the number of values differs
    /// from the number of route fields, or when a field that does not allow nulls has no value.
    /// </summary>
    public bool TryGetRouteId(List<string> values, out string routeId)
    {
      routeId = null;
      var routeFields = GetRouteFieldNames();
      if (values == null || values.Count != routeFields.Count)
        return false;

      for (int i = 0; i < values.Count; i++)
      {
        if (string.IsNullOrEmpty(values[i]) && !routeFields[i].IsNullAllowed)
          return false;
      }

      routeId = GetRouteId(values);
      return true;
    }

    /// <summary>
    /// Splits a route id into the values of the route fields. With a FieldSeparator the id is
    /// split on it; without one it is cut by the fixed lengths of the route fields (the lengths of
    /// the given fields, matched by name, win over the route fields' own). A single route field
    /// gets the whole id. Values are trimmed of the padding character of their field.
    /// </summary>
    public List<string> ParseRouteId(string routeId, ICollection<IField> routeIdFields = null)
    {
      var result = new List<string>();
      var routeFields = GetRouteFieldNames();
      if (routeId == null)
        return result;

      if (routeFields.Count <= 1)
      {
        result.Add(routeId);
        return result;
      }

      if (!string.IsNullOrEmpty(FieldSeparator))
      {
        var parts = routeId.Split(new[] { FieldSeparator }, StringSplitOptions.None);
        for (int i = 0; i < routeFields.Count; i++)
        {
          if (i >= parts.Length)
          {
            result.Add(null);
            continue;
          }
          // Extra separators in the id belong to the last value.
          var part = i == routeFields.Count - 1 && parts.Length > routeFields.Count
            ? string.Join(FieldSeparator, parts, i, parts.Length - i)
            : parts[i];
          result.Add(TrimPadding(routeFields[i], part));
        }
        return result;
      }

      int position = 0;
      for (int i = 0; i < routeFields.Count; i++)
      {
        int length = GetFieldLength(routeFields[i], routeIdFields);
        if (position >= routeId.Length)
        {
          result.Add(null);
          continue;
        }
        // The last value takes the rest of the id, as does a field without a length.
        if (i == routeFields.Count - 1 || length <= 0 || position + length > routeId.Length)
          length = routeId.Length - position;
        result.Add(TrimPadding(routeFields[i], routeId.Substring(position, length)));
        position += length;
      }
      return result;
    }

    private static int GetFieldLength(NetworkFieldName routeField, ICollection<IField> routeIdFields)
    {
      if (routeIdFields != null && routeField.Name != null)
      {
        var field = routeIdFields.FirstOrDefault(f => f != null && routeField.Name.Equals(f.Name, StringComparison.OrdinalIgnoreCase));
        if (field != null && field.Type == esriFieldType.esriFieldTypeString)
          return field.Length;
      }
      return routeField.FixedLength;
    }

    private static string TrimPadding(NetworkFieldName routeField, string value)
    {
      if (value == null || !routeField.IsPaddingEnabled)
        return value;
      switch (routeField.PaddingPlace)
      {
        case PaddingPlace.Right:
          return value.TrimEnd(routeField.PaddingCharacter);
        case PaddingPlace.LeftAndRight:
          return value.Trim(routeField.PaddingCharacter);
        default:
          return value.TrimStart(routeField.PaddingCharacter);
      }
    }
    #endregion

    /// <summary>
    /// Numeric format string showing MeasuresDisplayPrecision decimals, e.g. "F3".
    /// </summary>
    public string GetMeasureFormat()
    {
      return "F" + Math.Max(0, MeasuresDisplayPrecision);
    }

    public override string ToString()
    {
      return Name;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private void NotifyPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
