/*
 * Locates point events whose measure is an offset from a reference event. QueryLocation reads the
 * route id, measure and lateral offset from an input row, converts the measure into the location's
 * unit and hands the location to the held IReferenceOffsetEventProperties to resolve. That
 * properties object is the state this class adds: Assign and Clone deep-copy it, IsEqual compares
 * it, and Save and Load persist it after a version header and the base data. AttachFields should
 * run before locating, and QueryLocation calls it itself when both the route id and event id
 * indexes are unset. ConstructLocation picks the location type from the kind of reference
 * properties held.
 */
using System;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Location;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.esriSystem;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core
{
  [Guid("E687A214-2360-4B6E-BAD1-2BF868550B10")]
  [ComVisible(true)]
  public class ReferenceOffsetPointProperties : RouteMultiMeasurePointProperties
  {
    private IUnitConverter _unitConverter = null;

    /// <summary>
    /// Only the reference-offset properties are checked here, not the base settings; invalid ones
    /// are logged and reported as a COMException with error code 1.
    /// </summary>
    public override void GetSettingError()
    {
      if (!ReferenceOffsetEventProperties.GetSettingError())
      {
        Logger.Info("Reference OffsetEvent properties not set properly");
        throw new COMException(Properties.Resources.ReferenceOffsetEventPropertiesNotSet, 1);
      }
    }

    #region IClone Implementations

    /// <summary>
    /// A null source or a source of another type leaves this object unchanged. The reference
    /// properties are cloned rather than shared, so a later change to the copy does not reach the
    /// source.
    /// </summary>
    public override void Assign(IClone src)
    {
      if (src == null)
        return;
      if (!(src is ReferenceOffsetPointProperties))
        return;
      ReferenceOffsetPointProperties impSrc = (ReferenceOffsetPointProperties)src;
      base.Assign(src);
      this.ReferenceOffsetEventProperties = impSrc.ReferenceOffsetEventProperties == null ? null : impSrc.ReferenceOffsetEventProperties.Clone(); 
    }

    /// <summary>
    /// Routing through Assign gives the new instance the base state plus its own clone of the
    /// reference properties.
    /// </summary>
    public override IClone Clone()
    {
      ReferenceOffsetPointProperties esriClassDuplicate = new ReferenceOffsetPointProperties();
      esriClassDuplicate.Assign(this); 
      return esriClassDuplicate; 
    }

    /// <summary>
    /// Both objects are modified here: either one that uses the current date loses its
    /// TemporalViewDate before the comparison and keeps it lost afterwards. The reference
    /// properties are compared with Equals.
    /// </summary>
    public override bool IsEqual(IClone other)
    {
      if (other == null)
        return false;
      if (!(other is ReferenceOffsetPointProperties))
        return false;
      ReferenceOffsetPointProperties impOther = (ReferenceOffsetPointProperties)other;

      //GetHash for TemoralViewDate returns different values if UseCurrentTimeForTemporalViewDate is true - so just remove value before calling base.IsEqual
      if (UseCurrentDateTimeAsTemporalViewDate) TemporalViewDate = null;
      if (impOther.UseCurrentDateTimeAsTemporalViewDate) impOther.TemporalViewDate = null;

      if (!base.IsEqual(other))
        return false;

      return (this.ReferenceOffsetEventProperties.Equals(impOther.ReferenceOffsetEventProperties)); 
    } 

    /// <summary>
    /// This is a reference check: it is true only when other is this same instance.
    /// </summary>
    public override bool IsIdentical(IClone other) 
    {
      if (other == null)
        return false;
      if (!(other is ReferenceOffsetPointProperties))
        return false;
      if ((ReferenceOffsetPointProperties)other == this)
        return true;
      return false; 
    }

    #endregion

    #region IPersistVariant Implementations

    public override void GetClassID(out System.Guid pClassID)
    {
      // Return the CLSID for ReferenceOffsetPointProperties. When this object is passed to PersistStream it will identify this object and instantiate it in the Load() method
      pClassID = this.GetType().GUID;
    }

    public override void GetSizeMax(out _ULARGE_INTEGER pcbSize)
    {
      // This method is used to determine storage requirements for the object when it is persisted
      pcbSize = new _ULARGE_INTEGER();
      // The same 1000-byte estimate is reported whatever the object holds.
      pcbSize.QuadPart = 1000;
    }

    public override void IsDirty()
    {
      //Not used
    }

    /// <summary>
    /// Reads in the order Save writes: the version header, then the base data, then the reference
    /// properties object.
    /// </summary>
    public override void Load(IStream pstm)
    {
      try
      {
        object version = Utils.PersistStream.Load((System.Runtime.InteropServices.ComTypes.IStream)pstm);
        // A missing version header returns without reading further, which leaves the current state
        // in place.
        if (version == null)
          return;

        int versionId;
        int.TryParse(version.ToString(), out versionId);

        base.Load(pstm);

        ObjectStreamClass stmObject = new ObjectStreamClass();
        stmObject.Stream = pstm;
        Guid oleId = new Guid("00000000-0000-0000-C000-000000000046");
        object objObject = stmObject.LoadObject(ref oleId, null);
        // The `as` cast sets the reference properties to null when the stored object does not
        // implement IReferenceOffsetEventProperties.
        this.ReferenceOffsetEventProperties = objObject as IReferenceOffsetEventProperties;
      }
      catch (Exception e)
      {
        Logger.ErrorException(e.Message, e);
        // Any failure is logged and replaced by a COMException with an empty message and code 1.
        throw new COMException("", 1);
      }
    }

    /// <summary>
    /// The write order must match Load: the version from _currentVersion, then the base data, then
    /// the reference properties.
    /// </summary>
    public override void Save(IStream pstm, int fClearDirty)
    {
      try
      {
        Utils.PersistStream.Save((System.Runtime.InteropServices.ComTypes.IStream)pstm, _currentVersion);

        base.Save(pstm, fClearDirty);
        ObjectStreamClass memStm = new ObjectStreamClass();
        memStm.Stream = pstm;
        // Saving changes this instance, because unset reference properties are replaced with new
        // GPS reference properties before they are written.
        if (this.ReferenceOffsetEventProperties == null) this.ReferenceOffsetEventProperties = new ReferenceOffsetPointGPSProperties();
        memStm.SaveObject(this.ReferenceOffsetEventProperties);

      }
      catch (Exception e)
      {
        Logger.ErrorException(e.Message, e);
        throw new COMException("", 1);
      }
    }

    #endregion

    #region ISupportErrorInfo Implementations

    public override void InterfaceSupportsErrorInfo(ref Guid riid)
    {

    }

    #endregion

    #region RouteMultiMeasurePointProperties Implementation

    /// <summary>
    /// GPS and feature-class reference properties get a GPSRouteMeasurePointLocation that carries
    /// the event measure unit and offsetting direction. Every other case, null included, uses the
    /// base construction.
    /// </summary>
    public override void ConstructLocation(out IRouteLocation location)
    {
      //create GPSRouteMeasurePointLocation if ReferenceEventProperties are defined by GPS data
      if (ReferenceOffsetEventProperties != null)
      {
        // May need to look at Reference Event Unit of messure when comparing offset points
        if ((ReferenceOffsetEventProperties is ReferenceOffsetPointGPSProperties) || (ReferenceOffsetEventProperties is ReferenceOffsetPointFeatureClassProperties))
        {
          location = new GPSRouteMeasurePointLocation();
          location.MeasureUnit = this.EventMeasureUnit;
          ((IRouteLocation2)location).MDirectionOffsetting = this.MDirectionOffsetting;
          return;
        }
      }

      base.ConstructLocation(out location);
    }

    /// <summary>
    /// Passes the temporal view date down to the reference properties so their lookups use the same
    /// date.
    /// </summary>
    public override void AttachFields(IFields inputFields)
    {
      base.AttachFields(inputFields);
      ReferenceOffsetEventProperties.TemporalViewDate = this.TemporalViewDate;
      _unitConverter = new UnitConverterClass() as IUnitConverter;
    }

    public override void QueryLocation(IRow inputRow, IRouteLocation location, bool useOriginalValues, out esriLocatingError locatingError)
    {
      // Starts as a failure, so every early return reports failure unless a later step overwrites
      // it.
      locatingError = esriLocatingError.esriLocatingErrorLocateFailure;

      IRowChanges rowChanges = null;
      if (useOriginalValues)
        rowChanges = (IRowChanges)inputRow;

      if (RIDIndex < 0 && _EventIdIndex < 0)
        this.AttachFields(inputRow.Fields);

      object srcFieldValue = null;

      //Get RouteID from inputRow and set RouteLocation.RouteID
      if (RIDIndex >= 0 && RIDIndex != _EventIdIndex)
      {
        // The route id is read only when its field is not the event id field; shapefiles store
        // both in one field. When useOriginalValues is set, the value comes from the row's
        // original values.
        if(rowChanges != null)
          srcFieldValue = rowChanges.OriginalValue[RIDIndex];
        else
          srcFieldValue = inputRow.Value[RIDIndex];

        if (!srcFieldValue.IsNullOrDBNull()) location.RouteID = srcFieldValue;

        // The field type recorded here drives the route id type conversion below.
        RouteIdFieldtype = inputRow.Fields.Field[RIDIndex].Type;
      }

      // Converts the route id when the route feature class stores ids as a different field type,
      // for example a numeric id read against a string route field.
      if (RouteFeatureClassRouteIdFieldType != null)
      {
        if (RouteIdFieldtype != RouteFeatureClassRouteIdFieldType.Value)
        {
          location.RouteID = location.RouteID.ConvertValue(RouteIdFieldtype, RouteFeatureClassRouteIdFieldType.Value);
        }
      }

      double srcMeasureValue = 0;

      srcFieldValue = null;
      if (FromMeasureIndex >= 0)
      {
        if (rowChanges != null)
          srcFieldValue = rowChanges.OriginalValue[FromMeasureIndex];
        else
          srcFieldValue = inputRow.Value[FromMeasureIndex];
      }

      // TryParse leaves srcMeasureValue at 0 for null, DBNull or non-numeric input, so such a row
      // is located at offset 0. For example, the text "12.5" gives 12.5.
      if (srcFieldValue == null || srcFieldValue == DBNull.Value || !double.TryParse(srcFieldValue.ToString(), out srcMeasureValue))
      {
        ((IRouteMeasurePointLocation)location).Measure = 0;
      }

      //Convert srsMeasureValue to same unit as reference event
      IRouteMeasurePointLocation pointLocation = location as IRouteMeasurePointLocation;
      // Converts the offset from the reference event's offset unit into the location's unit;
      // ConstructLocation set that unit to EventMeasureUnit for GPS locations.
      pointLocation.Measure = srcMeasureValue.ConvertUnits(ReferenceOffsetEventProperties.OffsetMeasureUnit, location.MeasureUnit);
      locatingError = ReferenceOffsetEventProperties.QueryLocation(inputRow, pointLocation as IRouteLocation2);
      
      if (locatingError != esriLocatingError.esriLocatingErrorNone)
      {
        // NaN marks the measure as unusable when the reference lookup fails.
        pointLocation.Measure = Double.NaN;
        return;
      }

      //Get lateral offset from inputRow and set RouteLocation.LateralOffset
      if (LateralOffsetIndex > -1)
      {
        if (rowChanges != null)
          srcFieldValue = rowChanges.OriginalValue[LateralOffsetIndex];
        else
          srcFieldValue = inputRow.Value[LateralOffsetIndex];
        
        // A non-numeric or NaN value keeps the location's existing lateral offset.
        if (double.TryParse(srcFieldValue.ToString(), out srcMeasureValue) && !double.IsNaN(srcMeasureValue))
          location.LateralOffset = srcMeasureValue;

        ((IRouteLocation2)pointLocation).MDirectionOffsetting = MDirectionOffsetting;

        if (LateralOffsetDirectionFieldIndex > -1)
        {
          string keyword = null;
          // The current value is read first, and the original value replaces it only when that
          // value is non-null. A null value falls back to the event rows cached by object id.
          srcFieldValue = inputRow.Value[LateralOffsetDirectionFieldIndex];
          if (srcFieldValue != null)
          {
            if (rowChanges != null)
              srcFieldValue = rowChanges.OriginalValue[LateralOffsetDirectionFieldIndex];
            keyword = srcFieldValue.ToString();
          }
          else if (inputRow.HasOID)
          {
            int oid = inputRow.GetOID();
            if (oid > -1)
            {
              // The event rows are loaded on first use from the row's table.
              if (_EventRows.IsEmpty())
                LoadEvents(inputRow.Table);
              RouteEventRow evtRow = GetRow(oid);
              if (evtRow != null)
                keyword = evtRow.LateralOffsetDirection;
            }
          }
          //only negative values allowed - as per ArcObjects RouteEventProperties
          location.LateralOffset = Math.Abs(location.LateralOffset);
          // The keyword is matched in upper case. For example, an offset of 5 with the keyword
          // "left" becomes -5 when "LEFT" is among the parsed negative keywords; any other keyword
          // leaves it at +5.
          if (!String.IsNullOrEmpty(keyword) && !ParsedNegativeLateralOffsetKeywords.IsEmpty() && ParsedNegativeLateralOffsetKeywords.Contains(keyword.ToUpper()))
            location.LateralOffset *= -1;
        }
      }
      
      // Resets the unit to the event measure unit after the reference lookup, which may have
      // changed it.
      location.MeasureUnit = this.EventMeasureUnit;

      //RouteID cannot be null
      if(location.RouteID.IsNullOrDBNull())
      {
        // The row fails here even though a location was found, because it has no route id.
        locatingError = esriLocatingError.esriLocatingErrorEventWithoutRoute;
        return;
      }

      locatingError = esriLocatingError.esriLocatingErrorNone;
    }

    public IReferenceOffsetEventProperties ReferenceOffsetEventProperties { get; set; }

    public const int CacheTimeOutInMinutes = 15;
    #endregion

    #region User Defined Field Members

    public string EventIdFieldName { get; set; }

    #endregion

    #region User Defined Properties and Methods

    // _EventIdIndex variable is used by Shapefiles only and refers to the index of the field that stores the event id field
    // In shapefiles the event id and route id are always stored in the same field: RID
    // For all other stand alone tables and feature classes the _EventIdIndex & _RIDIndex variables will be the same
    protected int _EventIdIndex { get; set; } = -1;

    /// <summary>
    /// Clears the reference properties' cache and asks for all fields, because the reference lookup
    /// may read fields beyond the location fields.
    /// </summary>
    public override void AddLocationFields(IQueryFilter pEvtFilter)
    {
      ReferenceOffsetEventProperties.EmptyCache();
      pEvtFilter.SubFields = "*" ; 
    }

    /// <summary>
    /// The event id is added only when a separate event id field index is set.
    /// </summary>
    protected override RouteEventRow PopulateRow(IRow row)
    {
      RouteEventRow evt = base.PopulateRow(row);
      if (_EventIdIndex > -1)
        evt.EventId = row.Value[_EventIdIndex];

      return evt;
    }
    #endregion

    #region Private memebers

    private esriFieldType RouteIdFieldtype { get; set; }

    private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Save writes this value as the version header that Load reads first.
    /// </summary>
    private int _currentVersion = 1;

    #endregion
  }
}
