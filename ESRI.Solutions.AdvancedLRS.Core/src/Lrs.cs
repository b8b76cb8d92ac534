/*
 * Holds the settings of one linear referencing system as an XML-serializable object: table and
 * feature class names, networks, field names, notification and elevation settings. The lazy table
 * properties build each name through GetFullyQualifiedName, which puts UserSchemaPrefix in front,
 * and open it from FeatureWorkspace, so that workspace must be set before any of them is read.
 * Opened tables and the elevation surface are cached on first use, and RefreshLrs reloads the
 * stored row and drops them. Equality goes through CompareTo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ESRI.ArcGIS.Analyst3D;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.Exceptions;
using ESRI.Solutions.AdvancedLRS.Core.FieldNames;
using ESRI.Solutions.AdvancedLRS.Core.Properties;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.Core
{
  [XmlRoot]
  public sealed class Lrs : BaseGdbObject, IDisposable
  {
    private static readonly Logger Logger;

    /// <summary>
    /// Runs once before the type is first used. It creates the class logger, calls
    /// DynSegAutoRefresh.SetAutoRefresh, then logs the assembly version and modification date at
    /// debug level.
    /// </summary>
    static Lrs()
    {
      Logger = LogManager.GetCurrentClassLogger();
      DynSegAutoRefresh.SetAutoRefresh();
      Logger.Debug(
        "AdvancedLrs version: " + AdvancedLrsCoreAssembly.Version +
        ", Date modified: " + AdvancedLrsCoreAssembly.LastModified);
    }

    private IdFieldType _centerlineTableIdFieldType;
    private ITable _centerlineSequenceTable;
    private IFeatureClass _calibrationPointFeatureClass;
    private IFeatureClass _centerlineFeatureClass;
    private IFeatureClass _redlineFeatureClass;
    private IName _elevationRasterName;
    private byte[] _elevationRasterNameBytes;
    private ISurface _elevationSurface;
    private bool _isElevationRasterNameChanged = true;
    private string _calibrationPointFCName;
    private string _centerlineFCName;
    private string _redlineFCName;
    private string _centerlineSequenceTableName;

    /// <summary>
    /// Every new instance gets a fresh LrsId and ObjectId -1, which IsNewLrs reads as not yet
    /// stored. RefreshLrs later replaces that ObjectId.
    /// </summary>
    public Lrs()
    {
      LrsId = Guid.NewGuid();
      ObjectId = -1;
      FieldNames = new LrsEntitiesFieldNames();
      Networks = new List<Network>();
      AllowLockTransfer = false;
    }

    ~Lrs()
    {
      Dispose(false);
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    { }

    [XmlIgnore]
    public Guid LrsId { get; set; }

    [XmlIgnore]
    public string Name { get; set; }

    [XmlIgnore]
    public string Description { get; set; }

    [XmlIgnore]
    public string UserSchemaPrefix { get; set; }

    [XmlAttribute]
    public string SchemaVersion { get; set; }

    [XmlAttribute]
    public string CalibrationPointFCName
    {
      get
      {
        return _calibrationPointFCName;
      }
      set
      {
        _calibrationPointFCName = value.StripOwnerInfo();
      }
    }

    [XmlAttribute]
    public string CenterlineFCName
    {
      get
      {
        return _centerlineFCName;
      }
      set
      {
        _centerlineFCName = value.StripOwnerInfo();
      }
    }

    [XmlAttribute]
    public string RedlineFCName
    {
      get
      {
        return _redlineFCName;
      }
      set
      {
        _redlineFCName = value.StripOwnerInfo();
      }
    }

    [XmlAttribute]
    public string CenterlineSequenceTableName
    {
      get
      {
        return _centerlineSequenceTableName;
      }
      set
      {
        _centerlineSequenceTableName = value.StripOwnerInfo();
      }
    }

    public List<Network> Networks { get; set; }

    [XmlElement]
    public LrsEntitiesFieldNames FieldNames { get; set; }

    [XmlIgnore]
    public IFeatureWorkspace FeatureWorkspace { get; set; }

    /// <summary>
    /// Each of these four properties opens its object from FeatureWorkspace on first read and
    /// returns the same object afterwards. A later change of the name or workspace has no effect
    /// until RefreshLrs clears the cached object.
    /// </summary>
    public ITable CenterlineSequenceTable { get { return _centerlineSequenceTable ?? (_centerlineSequenceTable = FeatureWorkspace.OpenTable(GetFullyQualifiedName(CenterlineSequenceTableName))); } }
    public IFeatureClass CalibrationPointFeatureClass { get { return _calibrationPointFeatureClass ?? (_calibrationPointFeatureClass = FeatureWorkspace.OpenFeatureClass(GetFullyQualifiedName(CalibrationPointFCName))); } }
    public IFeatureClass CenterlineFeatureClass { get { return _centerlineFeatureClass ?? (_centerlineFeatureClass = FeatureWorkspace.OpenFeatureClass(GetFullyQualifiedName(CenterlineFCName))); } }
    public IFeatureClass RedlineFeatureClass { get { return _redlineFeatureClass ?? (_redlineFeatureClass = FeatureWorkspace.OpenFeatureClass(GetFullyQualifiedName(RedlineFCName))); } }

    [XmlAttribute]
    public bool ConflictPreventionEnabled { get; set; }

    [XmlAttribute]
    public string DefaultVersionName { get; set; }

    [XmlAttribute]
    public bool AllowLockTransfer { get; set; }

    [XmlAttribute]
    public string NotificationSMTPServerName { get; set; }

    [XmlAttribute]
    public string NotificationSenderEmailId { get; set; }

    [XmlAttribute]
    public string NotificationEmailHeader { get; set; }

    [XmlAttribute]
    public string NotificationEmailText { get; set; }

    [XmlAttribute]
    public bool UseElevationDataset { get; set; }

    [XmlAttribute]
    public double ZFactor { get; set; }

    [XmlIgnore]
    public IName ElevationRasterName
    {
      get
      {
        return _elevationRasterName;
      }
      set
      {
        _elevationRasterName = value;
        // Marks the serialized bytes stale so the next read of ElevationRasterNameXml saves this
        // name again. The cached ElevationSurface is not rebuilt by this.
        _isElevationRasterNameChanged = true;
      }
    }

    [XmlAttribute(DataType = "base64Binary")]
    public byte[] ElevationRasterNameXml
    {
      get
      {
        if (ElevationRasterName == null)
          return null;

        // PersistStream.Save runs only after the name has changed; otherwise the cached bytes are
        // returned as they are.
        if (_isElevationRasterNameChanged)
        {
          _elevationRasterNameBytes = PersistStream.Save(ElevationRasterName);
          _isElevationRasterNameChanged = false;
        }
        return _elevationRasterNameBytes;
      }

      set
      {
        _isElevationRasterNameChanged = false;

        // Null or zero-length input clears both the name and the cached bytes.
        if (value == null || value.Length == 0)
        {
          _elevationRasterName = null;
          _elevationRasterNameBytes = null;
          return;
        }

        // The input is copied, so later writes to the caller's array cannot alter the cached
        // bytes.
        _elevationRasterNameBytes = new byte[value.Length];
        value.CopyTo(_elevationRasterNameBytes, 0);
        ElevationRasterName = PersistStream.Load(_elevationRasterNameBytes, false) as IName;
      }
    }

    /// <summary>
    /// Builds a raster surface from ElevationRasterName on first read and keeps it, so that name
    /// must be non-null here or Open fails. When the name opens to neither a raster band nor a
    /// raster dataset, null is returned and the build is tried again on the next read.
    /// </summary>
    public ISurface ElevationSurface
    {
      get
      {
        if (_elevationSurface == null)
        {
          IRasterDataset3 rasterDataSet = null;
          int bandIndex = 0;
          var nameObj = ElevationRasterName.Open();

          // For a band, the surface uses its parent dataset and the band's index there, looked up
          // by band name. A dataset alone uses band 0.
          if (nameObj is IRasterBand)
          {
            var rasterBand = nameObj as IRasterBand;
            rasterDataSet = rasterBand.RasterDataset as IRasterDataset3;
            if (rasterDataSet is IRasterBandCollection)
              bandIndex = (rasterDataSet as IRasterBandCollection).BandIndex[rasterBand.Bandname];
          }
          else if (nameObj is IRasterDataset)
            rasterDataSet = nameObj as IRasterDataset3;

          if (rasterDataSet != null)
          {
            IRaster raster = rasterDataSet.CreateFullRaster();
            IRasterSurface rasterSurface = new RasterSurfaceClass();
            rasterSurface.PutRaster(raster, bandIndex);
            _elevationSurface = rasterSurface as ISurface;
            // ZFactor is copied only when the surface is built, so a later change reaches it only
            // after RefreshLrs drops the cache.
            _elevationSurface.ZFactor = ZFactor;
          }
        }
        return _elevationSurface;
      }
    }

    /// <summary>
    /// Returns false when any event table or intersection class in any network has this name
    /// (compared with OrdinalIgnoreCase) under a different entity id. The entity's own entry is
    /// skipped so it can keep its name. For example, checking "speed" against an existing table
    /// "Speed" gives false for a new id and true for that table's own id.
    /// </summary>
    public bool IsLrsEntityNameUnique(Guid lrsEntityId, string entityName)
    {
      foreach (var network in Networks)
      {
        if (network.EventTables.Any(et => et.Name.IsEqual(entityName, StringComparison.OrdinalIgnoreCase) && lrsEntityId != et.EventId))
          return false;
        if (network.IntersectionClasses.Any(ic => ic.Name.IsEqual(entityName, StringComparison.OrdinalIgnoreCase) && lrsEntityId != ic.IntersectionClassId))
          return false;
      }

      return true;
    }

    /// <summary>
    /// The network derived from the network with the given id; null when none is.
    /// </summary>
    public Network FindDerivedNetwork(int networkId)
    {
      // When several networks derive from the same one, only the first in list order is returned.
      return Networks.FirstOrDefault(network => network.IsDerived && network.DerivedFromNetwork == networkId);
    }

    /// <summary>
    /// SchemaVersion is parsed as an integer, falling back to 1 when it is null or not a number,
    /// and compared with the fixed value 10. So "9" or a missing version gives true, and "10" or
    /// higher gives false.
    /// </summary>
    public bool IsLrsUpgradeRequired()
    {
      int schemaVersion;
      if (!Int32.TryParse(SchemaVersion, out schemaVersion))
        schemaVersion = 1;
      int lrsSchemaVersion;
      if (!Int32.TryParse("10", out lrsSchemaVersion))
        lrsSchemaVersion = 1;
      return schemaVersion < lrsSchemaVersion;
    }

    public bool IsNewLrs()
    {
      return ObjectId == -1;
    }

    /// <summary>
    /// Reloads this LRS from its metadata row, e.g. after a failed save left the in-memory copy out
    /// of step, and takes over the stored state; the networks are new objects afterwards, and the
    /// cached tables are opened again on their next read. Returns this LRS, or null when its row
    /// no longer exists (this object is then left as it was).
    /// </summary>
    public Lrs RefreshLrs()
    {
      // The stored copy is looked up by LrsId and UserSchemaPrefix through FeatureWorkspace, so
      // both must still be set.
      var stored = DAL.LrsRepository.GetSingleByObjectId(FeatureWorkspace, LrsId, UserSchemaPrefix);
      if (stored == null)
        return null;

      ObjectId = stored.ObjectId;
      Name = stored.Name;
      Description = stored.Description;
      UserSchemaPrefix = stored.UserSchemaPrefix;
      SchemaVersion = stored.SchemaVersion;
      // Backing fields are copied directly so the stored names do not pass through StripOwnerInfo
      // a second time.
      _calibrationPointFCName = stored._calibrationPointFCName;
      _centerlineFCName = stored._centerlineFCName;
      _redlineFCName = stored._redlineFCName;
      _centerlineSequenceTableName = stored._centerlineSequenceTableName;
      Networks = stored.Networks;
      FieldNames = stored.FieldNames;
      ConflictPreventionEnabled = stored.ConflictPreventionEnabled;
      DefaultVersionName = stored.DefaultVersionName;
      AllowLockTransfer = stored.AllowLockTransfer;
      NotificationSMTPServerName = stored.NotificationSMTPServerName;
      NotificationSenderEmailId = stored.NotificationSenderEmailId;
      NotificationEmailHeader = stored.NotificationEmailHeader;
      NotificationEmailText = stored.NotificationEmailText;
      UseElevationDataset = stored.UseElevationDataset;
      ZFactor = stored.ZFactor;
      ElevationRasterName = stored.ElevationRasterName;

      _centerlineTableIdFieldType = IdFieldType.Undefined;
      // Cleared so the next read of each property opens the object again under the refreshed
      // names.
      _centerlineSequenceTable = null;
      _calibrationPointFeatureClass = null;
      _centerlineFeatureClass = null;
      _redlineFeatureClass = null;
      // Rebuilt on next read with the refreshed raster name and ZFactor.
      _elevationSurface = null;
      return this;
    }

    /// <summary>
    /// Works out the type only while the cached value is IdFieldType.None, reading the RoadwayId
    /// field of CenterlineFeatureClass, and otherwise returns the cached value.
    /// </summary>
    internal IdFieldType GetCenterlineTableIdFieldType()
    {
      if (_centerlineTableIdFieldType == IdFieldType.None)
        _centerlineTableIdFieldType = GetTableIdFieldType(CenterlineFeatureClass as ITable, "Centerline", FieldNames.Centerline.RoadwayId);

      return _centerlineTableIdFieldType;
    }

    /// <summary>
    /// GUID and GlobalID fields give GUID, and double, single, integer, object id and small integer
    /// fields give Numeric. Any other type, such as text or date, gives String. Throws
    /// LrsConfigurationException when the table is null or lacks the field.
    /// </summary>
    private static IdFieldType GetTableIdFieldType(ITable table, string tableName, string idFieldName)
    {
      if (table == null)
        throw new LrsConfigurationException(Resources.CannotAccessTable, tableName);

      var idField = table.FindField(idFieldName);
      if (idField == -1)
        throw new LrsConfigurationException(Resources.CannotFindField, tableName, idFieldName);

      switch (table.Fields.Field[idField].Type)
      {
        case esriFieldType.esriFieldTypeGUID:
        case esriFieldType.esriFieldTypeGlobalID:
          return IdFieldType.GUID;
        case esriFieldType.esriFieldTypeDouble:
        case esriFieldType.esriFieldTypeSingle:
        case esriFieldType.esriFieldTypeInteger:
        case esriFieldType.esriFieldTypeOID:
        case esriFieldType.esriFieldTypeSmallInteger:
          return IdFieldType.Numeric;
        default:
          return IdFieldType.String;
      }
    }

    /// <summary>
    /// Orders by LrsId. The exception is two objects with the same LrsId, Name and UserSchemaPrefix
    /// (names compared ignoring case): they return 0 only when they share one FeatureWorkspace
    /// instance, and -1 otherwise. A null argument or any caught exception also gives -1.
    /// </summary>
    public int CompareTo(Lrs other)
    {
      try
      {
        if (other == null)
          return -1;
        if (ReferenceEquals(this, other))
          return 0;

        if (LrsId.Equals(other.LrsId) &&
            Name.IsEqual(other.Name, StringComparison.OrdinalIgnoreCase) &&
            UserSchemaPrefix.IsEqual(other.UserSchemaPrefix, StringComparison.OrdinalIgnoreCase))
          return ReferenceEquals(FeatureWorkspace, other.FeatureWorkspace) ? 0 : -1;
        return LrsId.CompareTo(other.LrsId);
      }
      catch (Exception exception)
      {
        Logger.ErrorException(exception.Message, exception);
      }

      return -1;
    }

    public static bool operator ==(Lrs a, Lrs b)
    {
      // ReSharper disable once ConvertIfStatementToReturnStatement
      // If both are null, or both are same instance, return true.
      if (ReferenceEquals(a, null))
        return ReferenceEquals(b, null);

      // A null b gets -1 from CompareTo, so a non-null a never equals null.
      if (a.CompareTo(b) == 0)
        return true;

      return false;
    }

    public static bool operator !=(Lrs a, Lrs b)
    {
      return !(a == b);
    }

    public override bool Equals(object b)
    {
      return (b is Lrs) && (this == b as Lrs);
    }

    public override int GetHashCode()
    {
      // A null part adds nothing to the concatenated text.
      return (Name + Description + UserSchemaPrefix +
              SchemaVersion + CalibrationPointFCName + CenterlineFCName +
              RedlineFCName + CenterlineSequenceTableName).GetHashCode();
    }
    
    /// <summary>
    /// Keeps only the text after the last dot of tableName and puts UserSchemaPrefix directly in
    /// front, with no separator added. For example, "OWNER.Centerline" with prefix "LRS." gives
    /// "LRS.Centerline", and a null or empty tableName gives the prefix alone.
    /// </summary>
    public string GetFullyQualifiedName(string tableName)
    {
      var tmpTableName = tableName;
      if(!string.IsNullOrEmpty(tmpTableName))
      {
        var lastDotIndex = tmpTableName.LastIndexOf('.');
        if (lastDotIndex > -1)
          tmpTableName = tmpTableName.Substring(lastDotIndex + 1);
      }
      return UserSchemaPrefix + tmpTableName;
    }
  }
}
