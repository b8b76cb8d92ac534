/*
 * Describes a point event, that is, one route ID and one measure with an optional lateral offset,
 * and turns table rows into route locations and back again. Configuration lives in public
 * properties that are cloned, compared and persisted in a fixed versioned order. AttachFields
 * resolves those field names to indices on first use, and every locating, writing or change-check
 * method calls it while RIDIndex is still negative. QueryLocation reads route ID, measure and
 * offset from a row or its original values, converting the route ID type where needed. For a
 * missing lateral offset direction it falls back to an OID-keyed cache filled by LoadEvents and
 * cleared by AddLocationFields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NLog;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Location;
using ESRI.ArcGIS.Geometry;
using System.Runtime.InteropServices;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ComTypes = System.Runtime.InteropServices.ComTypes;



namespace ESRI.Solutions.AdvancedLRS.Core
{
    [ComVisible(true)]
    [Guid("A92859FA-84EC-492D-A215-6C61A5F5DA87")]
    public class RouteMultiMeasurePointProperties : IRouteMultiMeasureEventProperties,
            ESRI.ArcGIS.Location.IRouteEventProperties2, ESRI.ArcGIS.esriSystem.IClone, ESRI.ArcGIS.esriSystem.IPersistStream, ESRI.ArcGIS.esriSystem.ISupportErrorInfo,
            ESRI.Solutions.AdvancedLRS.Core.IREPropertiesImpl, ESRI.ArcGIS.Location.IRouteMeasurePointProperties, ESRI.ArcGIS.Location.IRouteMeasurePointProperties2
    {
        /// <summary>
        /// Shared by all instances; used to record failures in comparison and stream persistence
        /// before they are swallowed or rethrown.
        /// </summary>
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Cache of RouteEventRow objects keyed by row OID, built by LoadEvents and emptied by each
        /// AddLocationFields call; QueryLocation reads it only when the lateral offset direction
        /// cell yields null.
        /// </summary>
        protected Hashtable _EventRows;

        /// <summary>
        /// Written first by Save; Load gates each group of later fields on this number, so a new
        /// persisted property needs a higher value here and a matching version check in Load.
        /// </summary>
        private int _currentVersion = 5;

        #region Constructors

        public RouteMultiMeasurePointProperties()
        {
            // Defaults the time zone to the local machine's; Load with version 4 or later and
            // Assign both overwrite it.
            TimeZoneOffset = TimeZoneHelper.GetTimeZoneOffset(TimeZoneInfo.Local);
            TimeZoneId = TimeZoneInfo.Local.Id;
            // No fields are attached yet, so the first row located attaches them.
            RIDIndex = -1;
        }
        #endregion

        #region Properties
        public bool AddErrorField { get; set; }

        public string ErrorFieldName { get; set; }

        public esriUnits EventMeasureUnit { get; set; }

        public string EventRouteIDFieldName { get; set; }

        /// <summary>
        /// Throws a COMException when either the route ID or the measure field name is null or
        /// empty; these are the two fields every locate and write path indexes into.
        /// </summary>
        public virtual void GetSettingError()
        {
            if (string.IsNullOrEmpty(EventRouteIDFieldName) || string.IsNullOrEmpty(MeasureFieldName))
            {
                throw new COMException("", 1);
            }
        }

        /// <summary>
        /// Always false: the event is located by a single measure, and ToMeasureIndex is fixed at
        /// -1.
        /// </summary>
        public bool IsALineEvent
        { get { return false; } }

        public string LateralOffsetFieldName { get; set; }

        public string LateralOffsetDirectionFieldName { get; set; }

        public string NegativeLateralOffsetKeywords { get; set; }

        private List<string> _parsedNegativeLateralOffsetKeywords;
        /// <summary>
        /// Splits the comma-separated keywords once, upper-cases and trims each, and caches the
        /// list; later changes to NegativeLateralOffsetKeywords are not reflected once this has
        /// been read. Example: "Left, west ,LT" becomes ["LEFT", "WEST", "LT"].
        /// </summary>
        protected List<string> ParsedNegativeLateralOffsetKeywords
        {
            get
            {
                if (_parsedNegativeLateralOffsetKeywords == null)
                {
                    // Null or empty keywords give an empty list, so no direction value ever makes
                    // the offset negative.
                    if (string.IsNullOrEmpty(NegativeLateralOffsetKeywords))
                    {
                        _parsedNegativeLateralOffsetKeywords = new List<string>();
                    }
                    else
                    {
                        _parsedNegativeLateralOffsetKeywords = NegativeLateralOffsetKeywords.Split(',').Select(obj => obj.ToUpper().Trim()).ToList();
                    }
                }
                return _parsedNegativeLateralOffsetKeywords;
            }
        }

        public bool MDirectionOffsetting { get; set; }

        public string MeasureFieldName { get; set; }

        #endregion

        #region Implementation of IClone

        /// <summary>
        /// Copies configuration only: attached field indices, RIDIsString, the route ID field type
        /// and the event row cache are not copied, so the target attaches its own fields on first
        /// use. Any source that is not this class is ignored without error.
        /// </summary>
        public virtual void Assign(IClone src)
        {
            if (src == null) return;
            if (!(src is RouteMultiMeasurePointProperties)) return;

            RouteMultiMeasurePointProperties p = (RouteMultiMeasurePointProperties)src;
            this.AddErrorField = p.AddErrorField;
            this.ErrorFieldName = p.ErrorFieldName;
            this.EventMeasureUnit = p.EventMeasureUnit;
            this.EventRouteIDFieldName = p.EventRouteIDFieldName;
            this.MeasureFieldName = p.MeasureFieldName;
            this.LateralOffsetFieldName = p.LateralOffsetFieldName;
            this.MDirectionOffsetting = p.MDirectionOffsetting;
            this.AddAngleField = p.AddAngleField;
            this.AngleFieldName = p.AngleFieldName;
            this.AsPointFeature = p.AsPointFeature;
            this.ComplementAngle = p.ComplementAngle;
            this.NormalAngle = p.NormalAngle;
            this.RoadwayIdFieldName = p.RoadwayIdFieldName;
            this.LaneIdFieldName = p.LaneIdFieldName;
            this.LateralOffsetDirectionFieldName = p.LateralOffsetDirectionFieldName;
            this.NegativeLateralOffsetKeywords = p.NegativeLateralOffsetKeywords;
            this.LrsEventName = p.LrsEventName;
            this.FromDateFieldName = p.FromDateFieldName;
            this.ToDateFieldName = p.ToDateFieldName;
            this.TemporalViewDate = p.TemporalViewDate;
            this.UseCurrentDateTimeAsTemporalViewDate = p.UseCurrentDateTimeAsTemporalViewDate;
            this.TimeZoneOffset = p.TimeZoneOffset;
            this.TimeZoneId = p.TimeZoneId;
            this.RouteFeatureClassRouteIdFieldType = p.RouteFeatureClassRouteIdFieldType;
            this.ParentLrsId = p.ParentLrsId;
            this.ParentNetworkId = p.ParentNetworkId;


        }


        /// <summary>
        /// The new instance starts with local time zone defaults from the constructor, and Assign
        /// then overwrites them with this object's values.
        /// </summary>
        public virtual IClone Clone()
        {
            RouteMultiMeasurePointProperties tCl = new RouteMultiMeasurePointProperties();
            tCl.Assign(this);
            return tCl;
        }


        /// <summary>
        /// Compares configuration with case-insensitive field names. Any exception during
        /// comparison is logged and reported as not equal.
        /// </summary>
        public virtual bool IsEqual(IClone other)
        {
            try
            {
                if (other == null) return false;
                if (!(other is RouteMultiMeasurePointProperties)) return false;
                RouteMultiMeasurePointProperties p = (RouteMultiMeasurePointProperties)other;

                // When an object follows the current date, its TemporalViewDate is cleared on the
                // object itself, and the setter keeps the flag true. Both sides then compare by
                // the null check below, whatever date was stored before.
                if (UseCurrentDateTimeAsTemporalViewDate)
                {
                    TemporalViewDate = null;
                }

                if (p.UseCurrentDateTimeAsTemporalViewDate)
                {
                    p.TemporalViewDate = null;
                }

                if (AddErrorField == p.AddErrorField
                    && ErrorFieldName.IsEqual(p.ErrorFieldName, StringComparison.OrdinalIgnoreCase)
                   && EventMeasureUnit == p.EventMeasureUnit
                   && EventRouteIDFieldName.IsEqual(p.EventRouteIDFieldName, StringComparison.OrdinalIgnoreCase)
                   && MeasureFieldName.IsEqual(p.MeasureFieldName, StringComparison.OrdinalIgnoreCase)
                   && LateralOffsetFieldName.IsEqual(p.LateralOffsetFieldName, StringComparison.OrdinalIgnoreCase)
                   && MDirectionOffsetting == p.MDirectionOffsetting
                   && AddAngleField == p.AddAngleField
                   && AngleFieldName.IsEqual(p.AngleFieldName, StringComparison.OrdinalIgnoreCase)
                   && AsPointFeature == p.AsPointFeature
                   && ComplementAngle == p.ComplementAngle
                   && NormalAngle == p.NormalAngle
                   && RoadwayIdFieldName.IsEqual(p.RoadwayIdFieldName, StringComparison.OrdinalIgnoreCase)
                   && LaneIdFieldName.IsEqual(p.LaneIdFieldName, StringComparison.OrdinalIgnoreCase)
                   && LateralOffsetDirectionFieldName.IsEqual(p.LateralOffsetDirectionFieldName, StringComparison.OrdinalIgnoreCase)
                   && NegativeLateralOffsetKeywords.IsEqual(p.NegativeLateralOffsetKeywords, StringComparison.OrdinalIgnoreCase)
                   && LrsEventName.IsEqual(p.LrsEventName, StringComparison.OrdinalIgnoreCase)
                   && FromDateFieldName.IsEqual(p.FromDateFieldName, StringComparison.OrdinalIgnoreCase)
                   && ToDateFieldName.IsEqual(p.ToDateFieldName, StringComparison.OrdinalIgnoreCase)
                   && TemporalViewDate == p.TemporalViewDate      // null implies NOW()
                   && RouteFeatureClassRouteIdFieldType == p.RouteFeatureClassRouteIdFieldType
                   && ParentLrsId == p.ParentLrsId
                   && ParentNetworkId == p.ParentNetworkId)
                {
                    return true;
                }

            }
            catch (Exception ex)
            {
                _logger.ErrorException("EventProperties.Compare", ex);
            }
            return false;
        }


        /// <summary>
        /// Reference identity only: true just when other is this same instance.
        /// </summary>
        public virtual bool IsIdentical(IClone other)
        {
            if (other == null) return false;
            if (!(other is RouteMultiMeasurePointProperties)) return false;

            if ((RouteMultiMeasurePointProperties)other == this) return true;

            return false;
        }

        #endregion

        #region Implementation of IPersistStream

        public virtual void GetClassID(out Guid pClassID)
        {
            // Uses the class's Guid attribute, so persisted streams are tied to that GUID.
            pClassID = this.GetType().GUID;
        }


        public virtual void GetSizeMax(out _ULARGE_INTEGER pcbSize)
        {
            pcbSize = new _ULARGE_INTEGER();
            // Reports a fixed upper bound of 1000 bytes, whatever the string lengths actually are.
            pcbSize.QuadPart = 1000;
        }


        public virtual void IsDirty()
        {
        }


        /// <summary>
        /// Reads values in exactly the order Save writes them, starting with the version number. A
        /// null first object leaves all properties unchanged, and any read or cast failure is
        /// logged and rethrown as a COMException.
        /// </summary>
        public virtual void Load(IStream pstm)
        {
            try
            {
                ComTypes.IStream stm = (ComTypes.IStream)pstm;
                object obj = null;
                obj = PersistStream.Load(stm);
                if (obj == null) return;
                int version;
                // A version that does not parse stays 0, so only the unconditional fields up to
                // NegativeLateralOffsetKeywords are read.
                int.TryParse(obj.ToString(), out version);

                obj = PersistStream.Load(stm);
                AddErrorField = (bool)obj;

                obj = PersistStream.Load(stm);
                ErrorFieldName = obj.ToString();

                obj = PersistStream.Load(stm);
                // The unit is only assigned when the object really is an esriUnits value;
                // otherwise the current unit stays.
                if (obj != null && obj is esriUnits)
                {
                    EventMeasureUnit = (esriUnits)obj;
                }

                obj = PersistStream.Load(stm);
                LateralOffsetFieldName = obj.ToString();

                obj = PersistStream.Load(stm);
                MDirectionOffsetting = (bool)obj;

                obj = PersistStream.Load(stm);
                EventRouteIDFieldName = obj.ToString();

                obj = PersistStream.Load(stm);
                MeasureFieldName = obj.ToString();

                obj = PersistStream.Load(stm);
                AddAngleField = (bool)obj;

                obj = PersistStream.Load(stm);
                AngleFieldName = obj.ToString();

                obj = PersistStream.Load(stm);
                AsPointFeature = (bool)obj;

                obj = PersistStream.Load(stm);
                ComplementAngle = (bool)obj;

                obj = PersistStream.Load(stm);
                NormalAngle = (bool)obj;

                obj = PersistStream.Load(stm);
                RoadwayIdFieldName = obj.ToString();

                obj = PersistStream.Load(stm);
                LaneIdFieldName = obj.ToString();

                obj = PersistStream.Load(stm);
                LateralOffsetDirectionFieldName = obj.ToString();

                obj = PersistStream.Load(stm);
                NegativeLateralOffsetKeywords = obj.ToString();

                if (version > 1)
                {
                    obj = PersistStream.Load(stm);
                    LrsEventName = obj.ToString();
                }

                if (version > 2)
                {
                    obj = PersistStream.Load(stm);
                    FromDateFieldName = obj.ToString();

                    obj = PersistStream.Load(stm);
                    ToDateFieldName = obj.ToString();

                    obj = PersistStream.Load(stm);
                    // Save writes DateTime.MinValue for a null date, so the check below turns that
                    // marker back into null, which means "use the current date".
                    TemporalViewDate = obj.ToNullableDateTime();

                    if (TemporalViewDate != null &&
                        TemporalViewDate.Value.Equals(DateTime.MinValue))
                        TemporalViewDate = null;
                }

                if (version > 3)
                {
                    obj = PersistStream.Load(stm);
                    RouteFeatureClassRouteIdFieldType = (esriFieldType) obj;
                    // esriFieldTypeGeometry is the marker Save writes for "no route feature class
                    // field type", so it is mapped back to null.
                    if (RouteFeatureClassRouteIdFieldType == esriFieldType.esriFieldTypeGeometry) RouteFeatureClassRouteIdFieldType = null;

                    obj = PersistStream.Load(stm);
                    TimeZoneOffset = (float)obj;

                    obj = PersistStream.Load(stm);
                    TimeZoneId = (string)obj;
                }
                if (version > 4)
                {
                    obj = PersistStream.Load(stm);
                    ParentLrsId = obj.ToGuid();

                    obj = PersistStream.Load(stm);
                    ParentNetworkId = (int)obj;
                }
            }
            catch (Exception ex)
            {
                _logger.ErrorException(ex.Message, ex);
                throw new COMException("", 1);
            }
        }


        /// <summary>
        /// Writes version 5 and then every property in the order Load expects. Null strings are
        /// replaced by "" on the object itself before they are written, so saving also normalizes
        /// these properties.
        /// </summary>
        public virtual void Save(IStream pstm, int fClearDirty)
        {
            try
            {
                ComTypes.IStream stm = (ComTypes.IStream)pstm;
                PersistStream.Save(stm, _currentVersion);
                PersistStream.Save(stm, this.AddErrorField);

                if (string.IsNullOrEmpty(this.ErrorFieldName)) this.ErrorFieldName = "";
                PersistStream.Save(stm, this.ErrorFieldName);
                PersistStream.Save(stm, this.EventMeasureUnit);
                if (string.IsNullOrEmpty(this.LateralOffsetFieldName)) this.LateralOffsetFieldName = "";
                PersistStream.Save(stm, this.LateralOffsetFieldName);
                PersistStream.Save(stm, this.MDirectionOffsetting);
                if (EventRouteIDFieldName == null) EventRouteIDFieldName = "";
                PersistStream.Save(stm, this.EventRouteIDFieldName);
                if (MeasureFieldName == null) MeasureFieldName = "";
                PersistStream.Save(stm, this.MeasureFieldName);



                PersistStream.Save(stm, this.AddAngleField);
                if (this.AngleFieldName == null) this.AngleFieldName = "";
                PersistStream.Save(stm, this.AngleFieldName);
                PersistStream.Save(stm, this.AsPointFeature);
                PersistStream.Save(stm, this.ComplementAngle);
                PersistStream.Save(stm, this.NormalAngle);

                if (this.RoadwayIdFieldName == null) this.RoadwayIdFieldName = "";
                PersistStream.Save(stm, this.RoadwayIdFieldName);
                if (this.LaneIdFieldName == null) this.LaneIdFieldName = "";
                PersistStream.Save(stm, this.LaneIdFieldName);

                if (this.LateralOffsetDirectionFieldName == null) this.LateralOffsetDirectionFieldName = "";
                PersistStream.Save(stm, this.LateralOffsetDirectionFieldName);
                if (this.NegativeLateralOffsetKeywords == null) this.NegativeLateralOffsetKeywords = "";
                PersistStream.Save(stm, this.NegativeLateralOffsetKeywords);

                if (LrsEventName == null) LrsEventName = "";
                PersistStream.Save(stm, this.LrsEventName);

                if (FromDateFieldName == null) FromDateFieldName = "";
                PersistStream.Save(stm, this.FromDateFieldName);

                if (ToDateFieldName == null) ToDateFieldName = "";
                PersistStream.Save(stm, this.ToDateFieldName);

                // A null view date is stored as DateTime.MinValue, which Load maps back to null.
                DateTime saveTemporalViewDate = TemporalViewDate != null ? TemporalViewDate.Value : DateTime.MinValue;
                PersistStream.Save(stm, saveTemporalViewDate);

                // Geometry stands in for an unset nullable field type, because the stream holds a
                // plain enum value; Load reverses this.
                esriFieldType saveRouteFeatureClassRouteIdFieldType = esriFieldType.esriFieldTypeGeometry;
                if (RouteFeatureClassRouteIdFieldType.HasValue)
                    saveRouteFeatureClassRouteIdFieldType = RouteFeatureClassRouteIdFieldType.Value;

                PersistStream.Save(stm, saveRouteFeatureClassRouteIdFieldType);
                PersistStream.Save(stm, TimeZoneOffset);
                PersistStream.Save(stm, TimeZoneId == null ? "" : TimeZoneId);

                PersistStream.Save(stm, ParentLrsId);
                PersistStream.Save(stm, ParentNetworkId);
            }
            catch (Exception ex)
            {
                _logger.ErrorException(ex.Message, ex);
                throw new COMException("", 1);
            }
        }

        #endregion

        #region Implementation of ISupportErrorInfo
        public virtual void InterfaceSupportsErrorInfo(ref Guid riid)
        {
        }


        #endregion

        #region Implementation of IRouteEventProperties

        /// <summary>
        /// Resolves each configured field name to an index on the given fields and copies back the
        /// field's own name, so later name comparisons use the stored spelling. Optional lateral
        /// offset fields get -1 when no name is configured.
        /// </summary>
        public virtual void AttachFields(IFields inputFields)
        {
            this.RIDIndex = inputFields.FieldIndex(this.EventRouteIDFieldName);
            if (this.RIDIndex > -1)
            {
                IField routeIdField = inputFields.get_Field(this.RIDIndex);
                this.RouteIdFieldtype = routeIdField.Type;
                // String, GUID and GlobalID route IDs mark the ID as a string; this method only
                // ever sets the flag to true, never back to false.
                if ((routeIdField.Type == esriFieldType.esriFieldTypeString)
                    || (routeIdField.Type == esriFieldType.esriFieldTypeGUID)
                    || (routeIdField.Type == esriFieldType.esriFieldTypeGlobalID))
                    this.RIDIsString = true;
                this.EventRouteIDFieldName = routeIdField.Name;
            }

            this.FromMeasureIndex = inputFields.FieldIndex(this.MeasureFieldName);
            if (this.FromMeasureIndex > -1)
            {
                IField fromMeasureField = inputFields.get_Field(this.FromMeasureIndex);
                this.MeasureFieldName = fromMeasureField.Name;
            }
            if (!string.IsNullOrEmpty(this.LateralOffsetFieldName))
            {
                this.LateralOffsetIndex = inputFields.FieldIndex(this.LateralOffsetFieldName);
                if (this.LateralOffsetIndex > -1)
                {
                    IField lateralOffsetField = inputFields.get_Field(this.LateralOffsetIndex);
                    this.LateralOffsetFieldName = lateralOffsetField.Name;
                }
            }
            else
            {
                this.LateralOffsetIndex = -1;
            }

            if (!string.IsNullOrEmpty(this.LateralOffsetDirectionFieldName))
            {
                this.LateralOffsetDirectionFieldIndex = inputFields.FieldIndex(this.LateralOffsetDirectionFieldName);
                if (this.LateralOffsetDirectionFieldIndex > -1)
                {
                    IField lateralOffsetDirectionField = inputFields.get_Field(this.LateralOffsetDirectionFieldIndex);
                    this.LateralOffsetDirectionFieldName = lateralOffsetDirectionField.Name;
                }
            }
            else
            {
                this.LateralOffsetDirectionFieldIndex = -1;
            }

            // Re-syncs the flag with the current view date, matching what the TemporalViewDate
            // setter does.
            if (TemporalViewDate == null)
            {
                UseCurrentDateTimeAsTemporalViewDate = true;
            }
            else
            {
                UseCurrentDateTimeAsTemporalViewDate = false;
            }

        }

        /// <summary>
        /// Attaches fields lazily, then reports whether the field's position matches the route ID,
        /// measure, lateral offset or offset direction index.
        /// </summary>
        public bool IsMandatoryField(IFields fields, IField field)
        {
            if (this.RIDIndex < 0) AttachFields(fields);
            int fieldIndex = fields.FindField(field.Name);
            if ((this.RIDIndex == fieldIndex)
                || (this.FromMeasureIndex == fieldIndex)
                || (this.LateralOffsetIndex == fieldIndex)
                || (this.LateralOffsetDirectionFieldIndex == fieldIndex))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// A null row is treated as needing a shape update. Otherwise the shape is stale when the
        /// route ID, measure, lateral offset or, with an offset field attached, the offset
        /// direction value changed.
        /// </summary>
        public bool NeedToUpdateShape(IRow inputRow)
        {
            if (inputRow == null) return true;
            IRowChanges rowChanges = (IRowChanges)inputRow;
            if (rowChanges == null) return true;
            if (this.RIDIndex < 0) AttachFields(inputRow.Fields);

            // if the event ID value has changed, we will need to update the event shape;
            if (rowChanges.get_ValueChanged(this.RIDIndex))
            {
                return true;
            }

            // if the FromMeasure value has changed, we will need to update the event shape;
            if (rowChanges.get_ValueChanged(this.FromMeasureIndex))
            {
                return true;
            }

            if (this.LateralOffsetIndex > -1)
            {
                // if the LateralOffset value has changed, we will need to update the event shape;
                if (rowChanges.get_ValueChanged(this.LateralOffsetIndex))
                {
                    return true;
                }

                // The direction only matters when a lateral offset field exists, so it is checked
                // only inside that branch.
                if (this.LateralOffsetDirectionFieldIndex > -1)
                {
                    // if the LateralOffsetDirection value has changed, we will need to update the event shape;
                    if (rowChanges.get_ValueChanged(this.LateralOffsetDirectionFieldIndex))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Fills the location from the row, or from its original pre-edit values when
        /// useOriginalValues is true. It stops at the first invalid route ID or measure and reports
        /// which one failed.
        /// </summary>
        public virtual void QueryLocation(IRow inputRow, IRouteLocation location, bool useOriginalValues, out esriLocatingError locatingError)
        {
            locatingError = esriLocatingError.esriLocatingOK;
            IRouteMeasurePointLocation measurePointLocation = (IRouteMeasurePointLocation)location;
            IRowChanges inputRowChanges = null;
            if (useOriginalValues)
            {
                inputRowChanges = (IRowChanges)inputRow;
            }

            if (this.RIDIndex < 0) AttachFields(inputRow.Fields);

            // With original values requested, the cast to IRowChanges supplies pre-edit values;
            // otherwise the current values are read.
            if (inputRowChanges != null)
                location.RouteID = inputRowChanges.get_OriginalValue(this.RIDIndex);
            else if (inputRow != null)
                location.RouteID = inputRow.get_Value(this.RIDIndex);
            if (location.RouteID == null)
            {
                locatingError = esriLocatingError.esriLocatingErrorInvalidRID;
                return;
            }

            // When the route feature class keys routes with a different field type than the event
            // table, the route ID is converted so route lookups match. For example, a string event
            // ID checked against an integer route ID field.
            if (RouteFeatureClassRouteIdFieldType.HasValue)
            {
                if (this.RouteIdFieldtype != RouteFeatureClassRouteIdFieldType.Value)
                {
                    location.RouteID = location.RouteID.ConvertValue(RouteIdFieldtype, RouteFeatureClassRouteIdFieldType.Value);
                }
            }

            object measureValue = null;
            if (inputRowChanges != null)
                measureValue = inputRowChanges.get_OriginalValue(this.FromMeasureIndex);
            else if (inputRow != null)
                measureValue = inputRow.get_Value(this.FromMeasureIndex);
            double measure;
            // Null, DBNull or unparsable text sets Measure to NaN and returns an invalid-measure
            // error. For example, the text "12.5" parses to a measure of 12.5.
            if ((measureValue == null) || (measureValue == DBNull.Value) || (!double.TryParse(measureValue.ToString(), out measure)))
            {
                measurePointLocation.Measure = double.NaN;
                locatingError = esriLocatingError.esriLocatingErrorInvalidMeasure;
                return;
            }
            else
            {
                measurePointLocation.Measure = measure;
            }

            if (this.LateralOffsetIndex > -1)
            {
                object lateralOffsetValue = null;
                if (inputRowChanges != null)
                    lateralOffsetValue = inputRowChanges.get_OriginalValue(this.LateralOffsetIndex);
                else if (inputRow != null)
                    lateralOffsetValue = inputRow.get_Value(this.LateralOffsetIndex);
                double lateralOffset = -9999.9999;
                // An unparsable or NaN offset leaves the location's lateral offset as it was
                // constructed.
                if ((double.TryParse(lateralOffsetValue.ToString(), out lateralOffset))
                    && (!double.IsNaN(lateralOffset)))
                {
                    location.LateralOffset = lateralOffset;
                }

                if (inputRow != null && this.LateralOffsetDirectionFieldIndex > -1)
                {
                    string lateralOffsetDirection = null;
                    object value = inputRow.get_Value(this.LateralOffsetDirectionFieldIndex);
                    // A current direction value exists, so with original values requested the
                    // pre-edit direction is used instead; DBNull becomes "" and leaves the offset
                    // positive.
                    if (value != null)
                    {
                        // we will check the original data first - if the LateralOffsetDirection is changed
                        if (inputRowChanges != null)
                        {
                            value = inputRowChanges.get_OriginalValue(this.LateralOffsetDirectionFieldIndex);
                        }
                        lateralOffsetDirection = value.ToString();
                    }
                    else if (inputRow.HasOID)
                    {
                        int oid = inputRow.GetOID();

                        if (oid > -1)
                        {
                            // The cache is loaded once per table and then reused for later rows
                            // until AddLocationFields clears it.
                            if (_EventRows.IsEmpty())
                                LoadEvents(inputRow.Table);

                            RouteEventRow eventRow = GetRow(oid);
                            if (eventRow != null) lateralOffsetDirection = eventRow.LateralOffsetDirection;
                        }
                    }
                    // The sign comes only from the direction keyword, not from the stored number.
                    // Example: offset -3 with direction "Left" and keywords "LEFT,WEST" gives -3;
                    // the same offset with direction "Right" gives 3.
                    location.LateralOffset = Math.Abs(location.LateralOffset);
                    if (!string.IsNullOrEmpty(lateralOffsetDirection) && !this.ParsedNegativeLateralOffsetKeywords.IsEmpty() && this.ParsedNegativeLateralOffsetKeywords.Contains(lateralOffsetDirection.ToUpper()))
                    {
                        location.LateralOffset = location.LateralOffset * -1d;
                    }
                }
            }

            location.MeasureUnit = this.EventMeasureUnit;

        }

        /// <summary>
        /// Rebuilds the OID cache from the whole table, reading only the OID and location fields. A
        /// table without an OID leaves the cache empty.
        /// </summary>
        protected virtual void LoadEvents(ITable table)
        {
            this._EventRows = new Hashtable();
            if (!table.HasOID)
                return;

            using (ComReleaser comReleaser = new ComReleaser())
            {
                IQueryFilter queryFilter = new QueryFilterClass();
                queryFilter.SubFields = table.OIDFieldName;
                // SubFields is already narrowed to the OID, so AddLocationFields appends the route
                // ID, measure and attached offset fields rather than returning early on "*".
                AddLocationFields(queryFilter);
                comReleaser.ManageLifetime(queryFilter);
                // The cursor recycles its row object, so PopulateRow copies the values out before
                // the next call to Next.
                ICursor cursor = table.Search(queryFilter, true);
                comReleaser.ManageLifetime(cursor);
                IRow row;
                while ((row = cursor.Next()) != null)
                {
                    RouteEventRow eventRow = PopulateRow(row);
                    this._EventRows.Add(row.OID, eventRow);
                }
            }
        }

        /// <summary>
        /// Copies the OID and every attached location value into a detached RouteEventRow;
        /// ToMeasureIndex is always -1 here, so ToMeasure is left unset.
        /// </summary>
        protected virtual RouteEventRow PopulateRow(IRow row)
        {
            RouteEventRow eventRow = new RouteEventRow();
            eventRow.OID = row.OID;
            if (this.RIDIndex > -1)
            {
                eventRow.RouteId = row.get_Value(this.RIDIndex);
            }
            if (this.FromMeasureIndex > -1)
            {
                eventRow.FromMeasure = (row.get_Value(this.FromMeasureIndex)).ToDouble();
            }
            if (this.ToMeasureIndex > -1)
            {
                eventRow.ToMeasure = (row.get_Value(this.ToMeasureIndex)).ToDouble();
            }
            if (this.LateralOffsetDirectionFieldIndex > -1)
            {
                eventRow.LateralOffsetDirection = row.get_Value(this.LateralOffsetDirectionFieldIndex).ToString();
            }
            return eventRow;
        }

        /// <summary>
        /// Returns null when the OID is not in the cache.
        /// </summary>
        protected RouteEventRow GetRow(int oid)
        {
            if (this._EventRows.ContainsKey(oid))
            {
                return this._EventRows[oid] as RouteEventRow;
            }
            return null;
        }
        #endregion


        /// <summary>
        /// Builds a fresh location and fills it from the row's current values.
        /// </summary>
        public void GetLocation(IRow inputRow, out IRouteLocation location, out esriLocatingError locatingError)
        {

            this.ConstructLocation(out location);

            this.QueryLocation(inputRow, location, false, out locatingError);

        }


        /// <summary>
        /// Same as GetLocation, but reads the values the row had before the pending edit.
        /// </summary>
        public void GetOriginalLocation(IRow inputRow, out IRouteLocation location, out esriLocatingError locatingError)
        {
            locatingError = esriLocatingError.esriLocatingOK;
            this.ConstructLocation(out location);

            this.QueryLocation(inputRow, location, true, out locatingError);

        }


        /// <summary>
        /// Writes the route ID, measure and, when attached, the lateral offset back to the row; the
        /// offset direction field is not written. A null location or row does nothing.
        /// </summary>
        public void SetLocation(IRouteLocation location, IRowBuffer inputRow)
        {
            if ((location == null) || (inputRow == null))
            {
                return;
            }
            IRouteMeasurePointLocation measurePointLocation = (IRouteMeasurePointLocation)location;
            if (this.RIDIndex < 0) AttachFields(inputRow.Fields);
            inputRow.set_Value(this.RIDIndex, location.RouteID);

            inputRow.set_Value(this.FromMeasureIndex, measurePointLocation.Measure);
            if (this.LateralOffsetIndex >= 0)
            {
                inputRow.set_Value(this.LateralOffsetIndex, location.LateralOffset);
            }
        }



        /// <summary>
        /// Starts every location with the configured measure unit and M-direction offsetting, which
        /// QueryLocation fills in later.
        /// </summary>
        public virtual void ConstructLocation(out IRouteLocation location)
        {
            location = new RouteMeasurePointLocationClass();
            location.MeasureUnit = this.EventMeasureUnit;
            ((IRouteLocation2)location).MDirectionOffsetting = MDirectionOffsetting;
        }

        /// <summary>
        /// Returns the configured route ID field name unchanged.
        /// </summary>
        public void GetQuotedEvtRIDFieldName(ITable pEvtTable, out string pEvtRIDName)
        {
            pEvtRIDName = this.EventRouteIDFieldName;
            IWorkspace evtWorkspace = ((IDataset)pEvtTable).Workspace;
        }

        /// <summary>
        /// Returns the filter's where clause for the event table and reports whether event fields
        /// are queried and whether results need post-processing for the error field. The clause is
        /// split on " AND " and " OR " to count terms. For example, "A = 1 AND B = 2" gives 2
        /// terms.
        /// </summary>
        public void ExtractEventWhereClause(IQueryFilter pInFilter, ITable pEvtTable, out string pEvtWhereClause, out bool pPostProcessQuery, out bool pEvtFields)
        {
            pEvtWhereClause = "";
            pPostProcessQuery = false;
            pEvtFields = false;

            if (pInFilter == null || string.IsNullOrEmpty(pInFilter.WhereClause)) return;

            string tmpWhere = pInFilter.WhereClause.ToUpper();

            pEvtWhereClause = pInFilter.WhereClause;

            ReplaceAccessDateQuery(ref pEvtWhereClause);
            string[] _strsplit = { " AND ", " OR " };
            List<string> strWords = new List<string>(tmpWhere.Split(_strsplit, StringSplitOptions.None));
            int qryFieldCnt = strWords.Count;

            if (!string.IsNullOrWhiteSpace(this.ErrorFieldName) && this.AddErrorField)
            {
                // The error field is computed rather than stored, so a query on it needs
                // post-processing. Its term is not counted, and all fields are requested. Example:
                // "ERR = 1" with error field ERR gives 1 - 1 = 0 terms, so pEvtFields stays false.
                if (tmpWhere.ToUpper().Contains(this.ErrorFieldName.ToUpper()))
                {
                    pPostProcessQuery = true;
                    qryFieldCnt = qryFieldCnt - 1;
                    pEvtWhereClause = pEvtWhereClause.Replace("[", string.Empty);
                    pEvtWhereClause = pEvtWhereClause.Replace("]", string.Empty);
                    pInFilter.AddField("*");
                }
            }
            if (qryFieldCnt > 0) pEvtFields = true;

            // Without post-processing, the clause goes back to the filter's original text, so the
            // date rewrite and bracket stripping only survive when the error field is queried.
            if (!pPostProcessQuery) pEvtWhereClause = pInFilter.WhereClause;

        }

        /// <summary>
        /// Reduces the requested subfields to real event table columns. pVirtualFields tells the
        /// caller whether computed data such as the error field or the shape is also needed. "*" or
        /// a null filter keeps all fields.
        /// </summary>
        public void ExtractEventSubFields(IQueryFilter pInFilter, string oidFieldName, string shapeFieldName,
            ITable pEvtTable, out bool pVirtualFields, out string pEventSubFields)
        {
            pVirtualFields = true;
            pEventSubFields = "*";

            if (pInFilter == null) return;

            string tmpSubfield = pInFilter.SubFields;

            List<string> strWords = new List<string>(tmpSubfield.Split(','));
            strWords = strWords.ConvertAll(d => d.Trim());

            if (strWords.Count == 0)
                return;

            if (strWords.Contains("*"))
                return;

            // Removes the error field first; its presence already makes the request need virtual
            // fields.
            pVirtualFields = removeSpecificFields(strWords);

            // Example: "OBJECTID, RID, Shape" with those OID and shape names leaves "RID", and the
            // shape match sets pVirtualFields to true.
            for (int i = strWords.Count - 1; i > -1; i--)
            {
                if (strWords[i].Equals(oidFieldName, StringComparison.InvariantCultureIgnoreCase))
                {
                    strWords.RemoveAt(i);
                }
                else if (strWords[i].Equals(shapeFieldName, StringComparison.InvariantCultureIgnoreCase))
                {
                    strWords.RemoveAt(i);
                    pVirtualFields = true;
                }
            }
            // A spatial filter needs event geometry, so virtual fields are always required.
            if (pInFilter is ISpatialFilter) pVirtualFields = true;
            pEventSubFields = strWords.AsCommaSeparatedString(0, strWords.Count, false, true);

        }

        /// <summary>
        /// Removes every case-insensitive match of the error field name from the list and reports
        /// whether one was found; with no error field configured, it leaves the list unchanged and
        /// returns false.
        /// </summary>
        protected bool removeSpecificFields(List<string> fieldList)
        {
            if (!this.AddErrorField)
                return false;

            bool returnValue = false;

            for (int i = fieldList.Count - 1; i > -1; i--)
            {
                if (fieldList[i].Equals(ErrorFieldName, StringComparison.InvariantCultureIgnoreCase))
                {
                    returnValue = true;
                    fieldList.RemoveAt(i);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Adds the route ID, measure and attached lateral offset fields to a filter that lists
        /// explicit subfields, so located rows carry their location values. It also empties the
        /// event row cache first, so QueryLocation reloads it on its next fallback lookup.
        /// </summary>
        public virtual void AddLocationFields(IQueryFilter pEvtFilter)
        {
            if (this._EventRows != null)
            {
                this._EventRows.Clear();
            }
            if (pEvtFilter == null) return;

            string tmpSubfield = pEvtFilter.SubFields;
            if (string.IsNullOrEmpty(tmpSubfield))
            {
                //i.e., no subfields have been specified
                tmpSubfield = "*";
            }

            if (tmpSubfield.Equals("*", StringComparison.InvariantCultureIgnoreCase))
            {
                // return original subfields
                return;
            }

            List<string> strWords = new List<string>(tmpSubfield.Split(','));
            if (!strWords.Contains(this.EventRouteIDFieldName))
            {
                pEvtFilter.AddField(this.EventRouteIDFieldName);
            }

            if (!strWords.Contains(this.MeasureFieldName))
            {
                pEvtFilter.AddField(this.MeasureFieldName);
            }

            // Offset fields are added only when configured and attached, so a name missing from
            // the table is not requested.
            if (!string.IsNullOrWhiteSpace(this.LateralOffsetFieldName)
                && !strWords.Contains(this.LateralOffsetFieldName)
                && this.LateralOffsetIndex > -1
                )
            {
                pEvtFilter.AddField(this.LateralOffsetFieldName);
            }

            if (!string.IsNullOrWhiteSpace(this.LateralOffsetDirectionFieldName)
                && !strWords.Contains(this.LateralOffsetDirectionFieldName)
                && this.LateralOffsetDirectionFieldIndex > -1
                )
            {
                pEvtFilter.AddField(this.LateralOffsetDirectionFieldName);
            }
        }

        /// <summary>
        /// Returns the constant 0.1 for any table.
        /// </summary>
        public double GetExpandValue(ITable eventTable)
        {
            return 0.1;
        }

        #region IRouteEventProperties2  Members

        /// <summary>
        /// -1 until AttachFields runs; other methods use a negative value as the signal to attach
        /// lazily.
        /// </summary>
        public int RIDIndex { get; protected set; }
        public bool RIDIsString { get; protected set; }

        public int FromMeasureIndex { get; protected set; }

        /// <summary>
        /// Point events have no end measure, so this is fixed at -1.
        /// </summary>
        public int ToMeasureIndex
        {
            get { return -1; }
        }

        public int LateralOffsetIndex { get; protected set; }

        public int LateralOffsetDirectionFieldIndex { get; protected set; }


        #endregion IRouteEventProperties2  Members

        /// <summary>
        /// Deletes each configured route ID, measure, offset, roadway, lane and date field from the
        /// given field set by name.
        /// </summary>
        public virtual void RemoveLocationFields(IFields fields)
        {
            IFieldsEdit fieldsEdit = (IFieldsEdit)fields;

            fieldsEdit.DeleteField(this.EventRouteIDFieldName);

            fieldsEdit.DeleteField(this.MeasureFieldName);

            fieldsEdit.DeleteField(LateralOffsetFieldName);

            fieldsEdit.DeleteField(RoadwayIdFieldName);

            fieldsEdit.DeleteField(LaneIdFieldName);

            fieldsEdit.DeleteField(LateralOffsetDirectionFieldName);

            fieldsEdit.DeleteField(FromDateFieldName);

            fieldsEdit.DeleteField(ToDateFieldName);
        }

        /// <summary>
        /// AsPointFeature defaults to true, so events are single points unless it is cleared, in
        /// which case multipoint is reported.
        /// </summary>
        public esriGeometryType GeometryType
        {
            get
            {
                if (this.AsPointFeature)
                {
                    return esriGeometryType.esriGeometryPoint;
                }
                else
                {
                    return esriGeometryType.esriGeometryMultipoint;
                }
            }
        }

        public virtual string RoadwayIdFieldName { get; set; }

        public virtual string LaneIdFieldName { get; set; }

        public bool AddAngleField { get; set; }

        public string AngleFieldName { get; set; }

        private bool _asPointFeature = true;
        public bool AsPointFeature
        {
            get
            {
                return _asPointFeature;
            }
            set
            {
                _asPointFeature = value;

            }
        }

        public bool ComplementAngle { get; set; }

        public bool NormalAngle { get; set; }

        /// <summary>
        /// Rewrites each #...# date literal as DATE '...' by alternating openings and closings
        /// across the '#' splits. Example: "F = #x#" splits into "F = ", "x" and "", which gives "F
        /// = DATE 'x'".
        /// </summary>
        private static void ReplaceAccessDateQuery(ref string whereClause)
        {
            if (string.IsNullOrWhiteSpace(whereClause))
                return;
            bool lastCharMatch = false;
            string workString = whereClause;
            if (workString.Substring(workString.Length - 1).Equals('#'))
                lastCharMatch = true;

            List<string> buffer = workString.Split('#').ToList();

            workString = buffer[0];
            bool setRight = true;
            for (int i = 1; i < buffer.Count; i++)
            {
                if (setRight)
                {
                    workString += "DATE '";
                    setRight = false;
                }
                else
                {
                    workString += "'";
                    setRight = true;
                }
                workString += buffer[i];
            }

            if (lastCharMatch)
                workString += "'";

            whereClause = workString;
        }

        /// <summary>
        /// Name of the event associated with the IRouteEventProperties implementation.
        /// </summary>
        public string LrsEventName { get; set; }

        /// <summary>
        /// Name of the Date From field for the event.
        /// </summary>
        public string FromDateFieldName { get; set; }

        /// <summary>
        /// Name of the Date To field for the event.
        /// </summary>
        public string ToDateFieldName { get; set; }

        /// <summary>
        /// The TemporalViewDate is set from the Map or LrsOptions - adjusted by the Table.TimeZone.
        /// </summary>
        private DateTime? _temporalViewDate;
        /// <summary>
        /// Setting null means "use the current date"; the setter keeps
        /// UseCurrentDateTimeAsTemporalViewDate in step, so the two never disagree.
        /// </summary>
        public DateTime? TemporalViewDate
        {
            get { return _temporalViewDate; }
            set
            {
                _temporalViewDate = value;
                UseCurrentDateTimeAsTemporalViewDate = _temporalViewDate == null;
            }
        }

        /// <summary>
        /// Origin Dataset or Table TimeZone
        /// </summary>
        public float TimeZoneOffset { get; set; }

        /// <summary>
        /// Origin Dataset or Table TimeZone
        /// </summary>
        public string TimeZoneId { get; set; }

        /// <summary>
        /// Indicates that TemporalViewDate has been set to a value. If null we assume CURRENTDATETIME.
        /// </summary>
        protected bool UseCurrentDateTimeAsTemporalViewDate { get; set; }

        /// <summary>
        /// Type of the event table's route ID field, recorded by AttachFields and compared with
        /// RouteFeatureClassRouteIdFieldType in QueryLocation.
        /// </summary>
        private esriFieldType RouteIdFieldtype { get; set; }

        /// <summary>
        /// Null means no conversion of route IDs is done; Save stores null as
        /// esriFieldTypeGeometry.
        /// </summary>
        public esriFieldType? RouteFeatureClassRouteIdFieldType { get; set; }

        public Guid ParentLrsId { get; set; }

        public int ParentNetworkId { get; set; }
    }
}
