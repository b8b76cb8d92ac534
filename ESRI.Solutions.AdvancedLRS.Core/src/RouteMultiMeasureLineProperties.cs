using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Location;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using static ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods.FieldExtensionMethods;
using static ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods.QueryExtensionMethods;
using NLog;
using Type = System.Type;
using Object = System.Object;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Settings object for line events located by a from and a to measure on a route. It is COM
    /// visible, and its GUID is what GetClassID reports, so the persisted stream is tied to this
    /// class identity.
    /// </summary>
    [ComVisible(true),
    Guid("416293B0-61FB-4C76-94FD-F3D927F6A803")]
    public class RouteMultiMeasureLineProperties : IRouteMultiMeasureEventProperties, IREPropertiesImpl, IRouteMeasureLineProperties
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        protected Hashtable _EventRows;

        private int _currentVersion = 5;

        #region ctor

        /// <summary>
        /// Constructor
        /// </summary>
        public RouteMultiMeasureLineProperties()
        {
            TimeZoneOffset = TimeZoneHelper.GetTimeZoneOffset(TimeZoneInfo.Local);
            TimeZoneId = TimeZoneInfo.Local.Id;
            // No fields are attached yet, so the first row located attaches them.
            RIDIndex = -1;
        }

        #endregion

        #region IRouteMultiMeasureEventProperties Members

        /// <summary>
        /// Whether a new error field shall be added to
        /// the output feature class
        /// </summary>
        public bool AddErrorField { get; set; }

        /// <summary>
        /// Field Name for the new error field
        /// </summary>
        public string ErrorFieldName { get; set; }

        /// <summary>
        /// Event unit property
        /// </summary>
        public esriUnits EventMeasureUnit { get; set; }

        /// <summary>
        /// RouteID field name property (from FC)
        /// </summary>
        public string EventRouteIDFieldName { get; set; }

        /// <summary>
        /// Gets the setting errorcode.
        /// </summary>
        public virtual void GetSettingError()
        {
            if (string.IsNullOrEmpty(EventRouteIDFieldName) ||
                string.IsNullOrEmpty(FromMeasureFieldName) ||
                string.IsNullOrEmpty(ToMeasureFieldName))
            {
                throw new COMException("", 1);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is a line event.
        /// </summary>
        /// <value><c>true</c> if this instance is a line event; otherwise, <c>false</c>.</value>
        public bool IsALineEvent
        {
            get { return true; }
        }

        /// <summary>
        /// Field name of the field that contains the lateral offset distance
        /// </summary>
        public string LateralOffsetFieldName { get; set; }

        /// <summary>
        /// Field name of the field that contains the lateral offset direction.  This is used with
        /// the NegativeLateralOffsetKeywords to determine if the lateral offset should be negated.
        /// </summary>
        public string LateralOffsetDirectionFieldName { get; set; }

        /// <summary>
        /// List of comma separated keywords in the lateral offset direction field that indicate whether
        /// a negative value should be used for the lateral offset distance.
        /// </summary>
        public string NegativeLateralOffsetKeywords { get; set; }


        /// <summary>
        /// Caches the parsed negative lateral offset keywords and standardizes them by forcing uppercase
        /// </summary>
        private List<string> _parsedNegativeLateralOffsetKeywords;
        protected List<string> ParsedNegativeLateralOffsetKeywords
        {
            get
            {
                // The parsed list is built once and cached. It is not rebuilt if
                // NegativeLateralOffsetKeywords is assigned later, for example through Assign or
                // Load, so the list can become out of date.
                if (_parsedNegativeLateralOffsetKeywords == null)
                {
                    if (string.IsNullOrEmpty(NegativeLateralOffsetKeywords))
                    {
                        _parsedNegativeLateralOffsetKeywords = new List<string>();
                    }
                    else
                    {
                        // Each keyword is uppercased and trimmed. For example, "left, w" gives
                        // "LEFT" and "W". QueryLocation uppercases the row value before looking it
                        // up but does not trim it.
                        _parsedNegativeLateralOffsetKeywords =
                            NegativeLateralOffsetKeywords.Split(',').Select(obj => obj.ToUpper().Trim()).ToList();
                    }
                }

                return _parsedNegativeLateralOffsetKeywords;
            }
        }

        /// <summary>
        /// Whether multi-directional event offsetting should be used
        /// </summary>
        public bool MDirectionOffsetting { get; set; }


        #endregion

        #region IClone Support

        /// <summary>
        /// Assign
        /// </summary>
        /// <param name="src">Source</param>
        public virtual void Assign(IClone src)
        {
            if (src == null) return;
            if (!(src is RouteMultiMeasureLineProperties)) return;
            RouteMultiMeasureLineProperties newEventProperties = (RouteMultiMeasureLineProperties)src;
            AddErrorField = newEventProperties.AddErrorField;
            ErrorFieldName = newEventProperties.ErrorFieldName;
            EventMeasureUnit = newEventProperties.EventMeasureUnit;
            EventRouteIDFieldName = newEventProperties.EventRouteIDFieldName;
            FromMeasureFieldName = newEventProperties.FromMeasureFieldName;
            ToMeasureFieldName = newEventProperties.ToMeasureFieldName;
            LateralOffsetFieldName = newEventProperties.LateralOffsetFieldName;
            MDirectionOffsetting = newEventProperties.MDirectionOffsetting;
            FromRoadwayIdFieldName = newEventProperties.FromRoadwayIdFieldName;
            ToRoadwayIdFieldName = newEventProperties.ToRoadwayIdFieldName;
            LaneIdFieldName = newEventProperties.LaneIdFieldName;
            LateralOffsetDirectionFieldName = newEventProperties.LateralOffsetDirectionFieldName;
            NegativeLateralOffsetKeywords = newEventProperties.NegativeLateralOffsetKeywords;
            LrsEventName = newEventProperties.LrsEventName;
            FromDateFieldName = newEventProperties.FromDateFieldName;
            ToDateFieldName = newEventProperties.ToDateFieldName;
            TemporalViewDate = newEventProperties.TemporalViewDate;
            UseCurrentDateTimeAsTemporalViewDate = newEventProperties.UseCurrentDateTimeAsTemporalViewDate;
            TimeZoneOffset = newEventProperties.TimeZoneOffset;
            TimeZoneId = newEventProperties.TimeZoneId;
            RouteFeatureClassRouteIdFieldType = newEventProperties.RouteFeatureClassRouteIdFieldType;
            ParentLrsId = newEventProperties.ParentLrsId;
            ParentNetworkId = newEventProperties.ParentNetworkId;
        }

        /// <summary>
        /// Clone
        /// </summary>
        /// <returns></returns>
        public virtual IClone Clone()
        {
            RouteMultiMeasureLineProperties newEventProperties = new RouteMultiMeasureLineProperties();
            newEventProperties.Assign(this);
            return (IClone)newEventProperties;
        }

        /// <summary>
        /// Compare
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns></returns>
        public virtual bool IsEqual(IClone other)
        {
            try
            {
                if (other == null) return false;
                if (!(other is RouteMultiMeasureLineProperties)) return false;
                RouteMultiMeasureLineProperties newEventProperties = (RouteMultiMeasureLineProperties)other;
                // don't compare if use currentDate flag is set
                if(UseCurrentDateTimeAsTemporalViewDate)
                {
                    TemporalViewDate = null;
                }
                if(newEventProperties.UseCurrentDateTimeAsTemporalViewDate)
                {
                    newEventProperties.TemporalViewDate = null;
                }
                // Field names are compared case-insensitively, but NegativeLateralOffsetKeywords
                // is compared exactly with ==.
                if (AddErrorField == newEventProperties.AddErrorField &&
                    ErrorFieldName.IsEqual(newEventProperties.ErrorFieldName, StringComparison.OrdinalIgnoreCase) &&
                    EventMeasureUnit == newEventProperties.EventMeasureUnit &&
                    EventRouteIDFieldName.IsEqual(newEventProperties.EventRouteIDFieldName, StringComparison.OrdinalIgnoreCase) &&
                    FromMeasureFieldName.IsEqual(newEventProperties.FromMeasureFieldName, StringComparison.OrdinalIgnoreCase) &&
                    ToMeasureFieldName.IsEqual(newEventProperties.ToMeasureFieldName, StringComparison.OrdinalIgnoreCase) &&
                    LateralOffsetFieldName.IsEqual(newEventProperties.LateralOffsetFieldName, StringComparison.OrdinalIgnoreCase) &&
                    MDirectionOffsetting == newEventProperties.MDirectionOffsetting &&
                    FromRoadwayIdFieldName.IsEqual(newEventProperties.FromRoadwayIdFieldName, StringComparison.OrdinalIgnoreCase) &&
                    ToRoadwayIdFieldName.IsEqual(newEventProperties.ToRoadwayIdFieldName, StringComparison.OrdinalIgnoreCase) &&
                    LaneIdFieldName.IsEqual(newEventProperties.LaneIdFieldName, StringComparison.OrdinalIgnoreCase) &&
                    LateralOffsetDirectionFieldName.IsEqual(newEventProperties.LateralOffsetDirectionFieldName, StringComparison.OrdinalIgnoreCase) &&
                    NegativeLateralOffsetKeywords == newEventProperties.NegativeLateralOffsetKeywords &&
                    LrsEventName.IsEqual(newEventProperties.LrsEventName, StringComparison.OrdinalIgnoreCase) &&
                    FromDateFieldName.IsEqual(newEventProperties.FromDateFieldName, StringComparison.OrdinalIgnoreCase) &&
                    ToDateFieldName.IsEqual(newEventProperties.ToDateFieldName, StringComparison.OrdinalIgnoreCase))
                {
                    // The first alternative is already covered by the nullable == that follows it.
                    // Two null dates compare equal, and one null date against a set date compares
                    // unequal.
                    if (((TemporalViewDate == null && newEventProperties.TemporalViewDate == null) ||
                        (TemporalViewDate == newEventProperties.TemporalViewDate)) &&
                        RouteFeatureClassRouteIdFieldType == newEventProperties.RouteFeatureClassRouteIdFieldType &&
                        ParentLrsId == newEventProperties.ParentLrsId &&
                        ParentNetworkId == newEventProperties.ParentNetworkId)
                        {
                        return true;
                        }
                }
            }
            catch(Exception e)
            {
                // Any exception during the comparison, for example from a null field name if
                // IsEqual does not handle null, is logged and the objects are treated as unequal.
                _logger.ErrorException("EventProperties.Compare", e);
            }
            return false;
        }

        /// <summary>
        /// Compare to input IIdentify
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns></returns>
        public virtual bool IsIdentical(IClone other)
        {
            if (other == null) return false;
            if (!(other is RouteMultiMeasureLineProperties)) return false;
            // This is reference identity only. Two distinct objects with equal settings are not
            // identical.
            if (other == (RouteMultiMeasureLineProperties)this) return true;
            return false;
        }

        #endregion

        #region IPersistStream Members

        /// <summary>
        /// Gets the class ID.
        /// </summary>
        /// <param name="pClassID">The p class ID.</param>
        public virtual void GetClassID(out Guid pClassID)
        {
            pClassID = GetType().GUID;
        }

        /// <summary>
        /// Gets the size max.
        /// </summary>
        /// <param name="pcbSize">Size of the pcb.</param>
        public virtual void GetSizeMax(out _ULARGE_INTEGER pcbSize)
        {
            pcbSize = new _ULARGE_INTEGER();
            // A fixed upper bound is reported rather than a computed stream size.
            pcbSize.QuadPart = 1000;
        }

        /// <summary>
        /// Whether the object has changed since the last save
        /// </summary>
        public virtual void IsDirty()
        {
        }

        /// <summary>
        /// Load
        /// </summary>
        /// <param name="pstm">IStream</param>
        public virtual void Load(IStream pstm)
        {
            try
            {
                System.Runtime.InteropServices.ComTypes.IStream stream = (System.Runtime.InteropServices.ComTypes.IStream)pstm;

                Object data = null;
                //version
                data = PersistStream.Load(stream);
                if (data == null) return;
                int propVersion;
                // If the version text does not parse, propVersion stays 0. Only the base fields
                // are then read, and none of the version-gated blocks below run.
                int.TryParse(data.ToString(), out propVersion);
                //error field
                data = PersistStream.Load(stream);
                AddErrorField = (Boolean)data;
                //error field name
                data = PersistStream.Load(stream);
                ErrorFieldName = data.ToString();
                //event measure unit
                data = PersistStream.Load(stream);
                if (data != null && data is esriUnits)
                    EventMeasureUnit = (esriUnits)data;
                //lateral offset field name
                data = PersistStream.Load(stream);
                LateralOffsetFieldName = data.ToString();
                //m direction offsetting
                data = PersistStream.Load(stream);
                MDirectionOffsetting = (Boolean)data;
                //route id field name
                data = PersistStream.Load(stream);
                EventRouteIDFieldName = data.ToString();
                //from measure field name
                data = PersistStream.Load(stream);
                FromMeasureFieldName = data.ToString();
                //to measure field name
                data = PersistStream.Load(stream);
                ToMeasureFieldName = data.ToString();
                //from roadway field name
                data = PersistStream.Load(stream);
                FromRoadwayIdFieldName = data.ToString();
                //to roadway field name
                data = PersistStream.Load(stream);
                ToRoadwayIdFieldName = data.ToString();
                //lane field name
                data = PersistStream.Load(stream);
                LaneIdFieldName = data.ToString();
                //lateral offset direction field name
                data = PersistStream.Load(stream);
                LateralOffsetDirectionFieldName = data.ToString();
                //negative lateral offset keywords
                data = PersistStream.Load(stream);
                NegativeLateralOffsetKeywords = data.ToString();
                //version2
                if (propVersion > 1)
                {
                    data = PersistStream.Load(stream);
                    LrsEventName = data.ToString();
                }
                //version3
                if (propVersion > 2)
                {
                    data = PersistStream.Load(stream);
                    FromDateFieldName = data.ToString();
                    data = PersistStream.Load(stream);
                    ToDateFieldName = data.ToString();
                    data = PersistStream.Load(stream);
                    // Save writes DateTime.MinValue when no view date is set, so MinValue read
                    // back here is turned into null. Setting null also switches
                    // UseCurrentDateTimeAsTemporalViewDate on through the property setter.
                    TemporalViewDate = data.ToNullableDateTime();
                    if (TemporalViewDate != null && TemporalViewDate.Value.Equals(DateTime.MinValue))
                    {
                        TemporalViewDate = null; // set to null if date is initial
                    }
                }
                //version 4
                if (propVersion > 3)
                {
                    data = PersistStream.Load(stream);
                    RouteFeatureClassRouteIdFieldType = (esriFieldType)data;
                    // Save writes esriFieldTypeGeometry to mean that no route id type is set, so
                    // that value is mapped back to null here.
                    if (RouteFeatureClassRouteIdFieldType == esriFieldType.esriFieldTypeGeometry)
                    {
                        // previous default value before nullable
                        RouteFeatureClassRouteIdFieldType = null;
                    }
                    data = PersistStream.Load(stream);
                    // The boxed value is unboxed directly, so the stored object must be a float.
                    // Any other numeric type would throw and end up as the COMException below.
                    TimeZoneOffset = (float)data;
                    data = PersistStream.Load(stream);
                    TimeZoneId = (string)data;
                }
                //version 5
                if (propVersion > 4)
                {
                    data = PersistStream.Load(stream);
                    ParentLrsId = data.ToGuid();
                    data = PersistStream.Load(stream);
                    ParentNetworkId = (int) data;
                }
            }
            catch (System.Exception e)
            {
                _logger.ErrorException(e.Message, e);
                // Any failure, including a short stream or a wrong cast, is logged and reported to
                // COM as a generic error code 1. Fields already read stay assigned.
                throw new COMException("", 1);
            }
        }

        /// <summary>
        /// Save
        /// </summary>
        /// <param name="pstm">IStream</param>
        /// <param name="fClearDirty">Whether to clear dirty flag</param>
        public virtual void Save(IStream pstm, int fClearDirty)
        {
            try
            {
                System.Runtime.InteropServices.ComTypes.IStream stream = (System.Runtime.InteropServices.ComTypes.IStream)pstm;
                //Version
                PersistStream.Save(stream, _currentVersion);
                //error field
                PersistStream.Save(stream, AddErrorField);
                //error field name
                if (string.IsNullOrEmpty(ErrorFieldName))
                    ErrorFieldName = string.Empty;
                // Empty strings are written instead of null, because Load calls ToString on every
                // value it reads. Note that this normalises the property itself, not just the
                // stored value.
                PersistStream.Save(stream, ErrorFieldName);
                //event measure unit
                PersistStream.Save(stream, EventMeasureUnit);
                //lateral offset field name
                if (string.IsNullOrEmpty(LateralOffsetFieldName))
                    LateralOffsetFieldName = string.Empty;
                PersistStream.Save(stream, LateralOffsetFieldName);
                //m direction offsetting properties
                PersistStream.Save(stream, MDirectionOffsetting);
                //route id field name
                if (EventRouteIDFieldName == null)
                    EventRouteIDFieldName = string.Empty;
                PersistStream.Save(stream, EventRouteIDFieldName);
                //from measure field name
                if (FromMeasureFieldName == null)
                    FromMeasureFieldName = string.Empty;
                PersistStream.Save(stream, FromMeasureFieldName);
                //to measure field name
                if (ToMeasureFieldName == null)
                    ToMeasureFieldName = string.Empty;
                PersistStream.Save(stream, ToMeasureFieldName);
                //from roadway field name
                if (FromRoadwayIdFieldName == null)
                    FromRoadwayIdFieldName = string.Empty;
                PersistStream.Save(stream, FromRoadwayIdFieldName);
                //to roadway field name
                if (ToRoadwayIdFieldName == null)
                    ToRoadwayIdFieldName = string.Empty;
                PersistStream.Save(stream, ToRoadwayIdFieldName);
                //lane field name
                if (LaneIdFieldName == null)
                    LaneIdFieldName = string.Empty;
                PersistStream.Save(stream, LaneIdFieldName);
                //lateral offset direction field name
                if (LateralOffsetDirectionFieldName == null)
                    LateralOffsetDirectionFieldName = string.Empty;
                PersistStream.Save(stream, LateralOffsetDirectionFieldName);
                //negative lateral offset keywords
                if (NegativeLateralOffsetKeywords == null)
                    NegativeLateralOffsetKeywords = string.Empty;
                PersistStream.Save(stream, NegativeLateralOffsetKeywords);
                //LRS Event name
                if (LrsEventName == null)
                    LrsEventName = string.Empty;
                PersistStream.Save(stream, LrsEventName);
                //From date field name
                if (FromDateFieldName == null)
                    FromDateFieldName = string.Empty;
                PersistStream.Save(stream, FromDateFieldName);
                //To date field name
                if (ToDateFieldName == null)
                    ToDateFieldName = string.Empty;
                PersistStream.Save(stream, ToDateFieldName);
                //Temporal view date
                //use min value if null due to persist stream class not supporting nullable types
                DateTime temporalDate = TemporalViewDate == null ? DateTime.MinValue : TemporalViewDate.Value;
                PersistStream.Save(stream, temporalDate);
                // route id field type
                esriFieldType routeIdFieldType = esriFieldType.esriFieldTypeGeometry; // stands for no type set
                if (RouteFeatureClassRouteIdFieldType != null)
                {
                    routeIdFieldType = (esriFieldType)RouteFeatureClassRouteIdFieldType;
                }
                PersistStream.Save(stream, routeIdFieldType);
                //time zone offset
                PersistStream.Save(stream, TimeZoneOffset);
                //time zone id
                PersistStream.Save(stream, TimeZoneId == null ? string.Empty : TimeZoneId);
                //lrs id
                PersistStream.Save(stream, ParentLrsId);
                //network id
                PersistStream.Save(stream, ParentNetworkId);
            }
            catch (System.Exception e)
            {
                _logger.ErrorException(e.Message, e);
                throw new COMException("", 1);
            }
        }

        #endregion

        #region ISupportErrorInfo Members

        /// <summary>
        /// Interfaces the support error info.
        /// </summary>
        /// <param name="riid">The riid.</param>
        public virtual void InterfaceSupportsErrorInfo(ref Guid riid)
        {
        }

        #endregion

        #region IREPropertiesInterface

        /// <summary>
        /// Attach to table.
        /// Store field index info.
        /// </summary>
        /// <param name="inputFields">IFields</param>
        public virtual void AttachFields(IFields inputFields)
        {
            // EventRouteIDFieldName
            RIDIndex = inputFields.FieldIndex(EventRouteIDFieldName);
            IField field;
            if (RIDIndex > -1)
            {
                field = inputFields.get_Field(RIDIndex);
                RouteIdFieldtype = field.Type;
                // RIDIsString is only ever set to true here. Attaching a non-string route id field
                // afterwards does not reset it.
                if (field.Type == esriFieldType.esriFieldTypeString ||
                    field.Type == esriFieldType.esriFieldTypeGUID ||
                    field.Type == esriFieldType.esriFieldTypeGlobalID)
                    RIDIsString = true;
                // The name is replaced with the table's own spelling, so later Contains checks and
                // subfield lists match the field's actual case.
                EventRouteIDFieldName = field.Name;
            }

            //FromMeasureFieldName
            FromMeasureIndex = inputFields.FieldIndex(FromMeasureFieldName);
            if (FromMeasureIndex > -1)
            {
                field = inputFields.get_Field(FromMeasureIndex);
                FromMeasureFieldName = field.Name;
            }
            //ToMeasureFieldName
            ToMeasureIndex = inputFields.FieldIndex(ToMeasureFieldName);
            if (ToMeasureIndex > -1)
            {
                field = inputFields.get_Field(ToMeasureIndex);
                ToMeasureFieldName = field.Name;
            }

            //LateralOffsetFieldName
            if (!LateralOffsetFieldName.IsNullOrWhiteSpace())
            {
                LateralOffsetIndex = inputFields.FieldIndex(LateralOffsetFieldName);
                if (LateralOffsetIndex > -1)
                {
                    field = inputFields.get_Field(LateralOffsetIndex);
                    LateralOffsetFieldName = field.Name;
                }
            }
            else
            {
                LateralOffsetIndex = -1;
            }

            //LateralOffsetDirectionFieldName
            if (!string.IsNullOrEmpty(LateralOffsetDirectionFieldName))
            {
                LateralOffsetDirectionFieldIndex = inputFields.FieldIndex(LateralOffsetDirectionFieldName);
                if (LateralOffsetDirectionFieldIndex > -1)
                {
                    field = inputFields.get_Field(LateralOffsetDirectionFieldIndex);
                    LateralOffsetDirectionFieldName = field.Name;
                }
            }
            else
            {
                LateralOffsetDirectionFieldIndex = -1;
            }

            // set defaults just in case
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
        /// Determine whether this field is necessary for this topology
        /// </summary>
        /// <param name="fields">IFields</param>
        /// <param name="field">IField</param>
        /// <returns>True if the field is necessary for this topology</returns>
        public virtual bool IsMandatoryField(IFields fields, IField field)
        {
            // AttachFields runs lazily the first time the route id index is needed.
            if (RIDIndex < 0)
            {
                AttachFields(fields);
            }
            int idx = fields.FindField(field.Name);
            // A field that is not found has idx of -1. That matches any index that was never
            // attached, so an unknown field can be reported as mandatory.
            if (RIDIndex == idx || FromMeasureIndex == idx
                                || ToMeasureIndex == idx || LateralOffsetIndex == idx || LateralOffsetDirectionFieldIndex == idx)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Test whether the shape should update according to the row change.
        /// </summary>
        /// <param name="inputRow">IRow</param>
        /// <returns>True if the row change impact the shape</returns>
        public bool NeedToUpdateShape(IRow inputRow)
        {
            // With no row, or no change tracking, the code assumes the shape must be recomputed.
            if (inputRow == null) return true;
            IRowChanges changes = (IRowChanges)inputRow;
            if (changes == null) return true;

            if (RIDIndex < 0)
            {
                AttachFields(inputRow.Fields);
            }

            // Route id, from measure and to measure are always checked. The offset direction field
            // counts only when an offset field is also attached.
            if (changes.get_ValueChanged(RIDIndex))
                return true;
            if (changes.get_ValueChanged(FromMeasureIndex))
                return true;
            if (changes.get_ValueChanged(ToMeasureIndex))
                return true;
            if (LateralOffsetIndex > -1)
            {
                if (changes.get_ValueChanged(LateralOffsetIndex))
                    return true;
                if (LateralOffsetDirectionFieldIndex > -1 && changes.get_ValueChanged(LateralOffsetDirectionFieldIndex))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Query the location for the event based on row
        /// </summary>
        /// <param name="inputRow">IRow</param>
        /// <param name="location">IRouteMeasureLineLocation</param>
        /// <param name="useOriginalValues">Whether to use current row values of original ones</param>
        /// <param name="locatingError">Whether the query failed</param>
        public virtual void QueryLocation(IRow inputRow, IRouteLocation location, bool useOriginalValues, out esriLocatingError locatingError)
        {
            locatingError = esriLocatingError.esriLocatingSuccess;
            IRouteMeasureLineLocation m = (IRouteMeasureLineLocation)location;
            IRowChanges changes = null;
            // Original values are read only when asked for. Otherwise the current row values are
            // used.
            if (useOriginalValues)
                changes = (IRowChanges)inputRow;
            //RouteID
            if (RIDIndex < 0)
            {
                AttachFields(inputRow.Fields);
            }
            if (changes != null)
                location.RouteID = changes.get_OriginalValue(RIDIndex);
            else if (inputRow != null)
                location.RouteID = inputRow.get_Value(RIDIndex);
            // A missing route id stops locating here, and measures are not read.
            if (location.RouteID == null)
            {
                locatingError = esriLocatingError.esriLocatingNullRouteID;
                return;
            }

            // The route id is converted to the route feature class id type when the two differ, so
            // that the lookup on the route matches.
            if (RouteFeatureClassRouteIdFieldType != null)
            {
                if (RouteIdFieldtype != (esriFieldType)RouteFeatureClassRouteIdFieldType)
                {
                    location.RouteID = location.RouteID.ConvertValue(RouteIdFieldtype, (esriFieldType)RouteFeatureClassRouteIdFieldType);
                }
            }

            //From
            Object measure = null;
            if (changes != null)
                measure = changes.get_OriginalValue(FromMeasureIndex);
            else if (inputRow != null)
                measure = inputRow.get_Value(FromMeasureIndex);
            double double_measure;
            // A null, DBNull or unparsable from measure sets NaN and a measure error, and the to
            // measure is not read.
            if ((measure == null) || (measure == DBNull.Value) || !Double.TryParse(measure.ToString(), out double_measure))
            {
                m.FromMeasure = double.NaN;
                locatingError = esriLocatingError.esriLocatingNullRouteMeasure;
                return;
            }
            m.FromMeasure = double_measure;
            //To
            measure = null;
            if (changes != null)
                measure = changes.get_OriginalValue(ToMeasureIndex);
            else if (inputRow != null)
                measure = inputRow.get_Value(ToMeasureIndex);
            if ((measure == null) || (measure == DBNull.Value) || !Double.TryParse(measure.ToString(), out double_measure))
            {
                m.ToMeasure = double.NaN;
                locatingError = esriLocatingError.esriLocatingNullRouteMeasure;
                return;
            }
            m.ToMeasure = double_measure;

            //LateralOffsetFieldName
            if (LateralOffsetIndex > -1)
            {
                Object value = null;
                if (changes != null)
                    value = changes.get_OriginalValue(LateralOffsetIndex);
                else if (inputRow != null)
                    value = inputRow.get_Value(LateralOffsetIndex);
                double double_value;
                // An offset that is missing, unparsable or NaN leaves the location's existing
                // lateral offset unchanged.
                if (value != null && double.TryParse(value.ToString(), out double_value) && !double.IsNaN(double_value))
                {
                    location.LateralOffset = double_value;
                }
                //LateralOffsetDirectionFieldName
                if ((LateralOffsetDirectionFieldIndex > -1) && (inputRow != null))
                {
                    string val = null;
                    object obj2 = null;
                    // The direction value is read from the current row first. Only when that value
                    // is not null is it replaced by the original value in the original-values
                    // case.
                    obj2 = inputRow.get_Value(LateralOffsetDirectionFieldIndex);
                    if (obj2 != null)
                    {
                        if (changes != null)
                        {
                            obj2 = changes.get_OriginalValue(LateralOffsetDirectionFieldIndex);
                        }
                        val = obj2.ToString();
                    }
                    else if (inputRow.HasOID)
                    {
                        int oid = inputRow.GetOID();
                        if (oid > -1)
                        {
                            // The cache is filled on the first lookup and then reused for every
                            // later row. Rows edited after that point are seen with their cached
                            // direction.
                            if (_EventRows.IsEmpty())
                            {
                                LoadEvents(inputRow.Table);
                            }
                            var row = GetRow(oid);
                            if (row != null)
                            {
                                val = row.LateralOffsetDirection;
                            }
                        }
                    }
                    // The sign of the stored offset is dropped, so the direction keyword alone
                    // decides the side. With a keyword match, an offset of -5 or 5 becomes -5, and
                    // with no match it becomes 5.
                    location.LateralOffset = Math.Abs(location.LateralOffset);
                    if (!string.IsNullOrEmpty(val) && !ParsedNegativeLateralOffsetKeywords.IsEmpty() && ParsedNegativeLateralOffsetKeywords.Contains(val.ToUpper()))
                    {
                        location.LateralOffset *= -1;
                    }
                }
            }

            //measure unit
            location.MeasureUnit = EventMeasureUnit;
        }

        //load event row vaules into an indexed hashtable
        protected virtual void LoadEvents(ITable table)
        {
            // A table without an object id leaves the cache empty, so every lookup finds no row.
            _EventRows = new Hashtable();
            if (!table.HasOID)
            {
                return;
            }

            using (ComReleaser releaser = new ComReleaser())
            {
                IQueryFilter filter = new QueryFilterClass();
                // Only the object id and location fields are requested. AddLocationFields appends
                // the route, measure and offset fields to this filter.
                filter.SubFields = table.OIDFieldName;
                AddLocationFields(filter);
                releaser.ManageLifetime(filter);

                ICursor rows = table.Search(filter, true);
                releaser.ManageLifetime(rows);

                IRow row;
                while ((row = rows.Next()) != null)
                {
                    RouteEventRow eventRow = PopulateRow(row);
                    // Hashtable.Add throws on a duplicate key, so each object id is expected to
                    // appear once in the cursor.
                    _EventRows.Add(row.OID, eventRow);
                }
            }
        }

        protected virtual RouteEventRow PopulateRow(IRow row)
        {
            var eventRow = new RouteEventRow();
            eventRow.OID = row.OID;
            if (RIDIndex > -1)
            {
                eventRow.RouteId = row.get_Value(RIDIndex);
            }
            if (FromMeasureIndex > -1)
            {
                eventRow.FromMeasure = row.get_Value(FromMeasureIndex).ToDouble();
            }
            if (ToMeasureIndex > -1)
            {
                eventRow.ToMeasure = row.get_Value(ToMeasureIndex).ToDouble();
            }
            if (LateralOffsetDirectionFieldIndex > -1)
            {
                // A null value here would throw if ToString is called on it. The shown code relies
                // on the direction field having a value whenever it is indexed.
                eventRow.LateralOffsetDirection = row.get_Value(LateralOffsetDirectionFieldIndex).ToString();
            }

            return eventRow;
        }

        protected RouteEventRow GetRow(int oid)
        {
            // Keys are boxed ints from row.OID, and lookups use an int oid, so the two match by
            // value.
            if (_EventRows.ContainsKey(oid))
            {
                return _EventRows[oid] as RouteEventRow;
            }

            return null;
        }

        /// <summary>
        /// Queries the location. If lateral offset should be based on current event value
        /// </summary>
        /// <param name="inputRow">The input row.</param>
        /// <param name="location">The location.</param>
        /// <param name="locatingError">The locating error.</param>
        public void GetLocation(IRow inputRow, out IRouteLocation location, out esriLocatingError locatingError)
        {
            ConstructLocation(out location);
            QueryLocation(inputRow, location, false, out locatingError);
        }

        /// <summary>
        /// Queries the location. If lateral offset should based on original event value
        /// </summary>
        /// <param name="inputRow">The input row.</param>
        /// <param name="location">The location.</param>
        /// <param name="locatingError">The locating error.</param>
        public void GetOriginalLocation(IRow inputRow, out IRouteLocation location, out esriLocatingError locatingError)
        {
            // QueryLocation overwrites this value. The assignment only gives the out parameter a
            // definite value.
            locatingError = esriLocatingError.esriLocatingSuccess;
            ConstructLocation(out location);
            QueryLocation(inputRow, location, true, out locatingError); // use original values
        }

        /// <summary>
        /// Stores the given location into the IRowBuffer.
        /// <param name="location">The location.</param>
        /// <param name="inputRow">The input row.</param>
        /// </summary>
        public void SetLocation(IRouteLocation location, IRowBuffer inputRow)
        {
            if (location == null || inputRow == null)
                return;

            IRouteMeasureLineLocation m = (IRouteMeasureLineLocation)location;

            if (RIDIndex < 0)
            {
                AttachFields(inputRow.Fields);
            }
            // Route id and both measures are always written. The offset is written only when an
            // offset field is attached.
            inputRow.set_Value(RIDIndex, location.RouteID);
            inputRow.set_Value(FromMeasureIndex, m.FromMeasure);
            inputRow.set_Value(ToMeasureIndex, m.ToMeasure);
            if (LateralOffsetIndex >= 0)
            {
                inputRow.set_Value(LateralOffsetIndex, location.LateralOffset);
            }
        }

        /// <summary>
        /// Construct an empty route location
        /// </summary>
        /// <param name="location">IRouteLocation</param>
        public void ConstructLocation(out IRouteLocation location)
        {
            // A fresh line location that carries this object's unit and offsetting mode.
            // QueryLocation then fills in its values.
            location = new RouteMeasureLineLocationClass();
            location.MeasureUnit = EventMeasureUnit;
            ((IRouteLocation2)location).MDirectionOffsetting = MDirectionOffsetting;
        }

        /// <summary>
        /// Get quoted field names with
        /// </summary>
        /// <param name="pEvtTable"></param>
        /// <param name="pEvtRIDName"></param>
        public void GetQuotedEvtRIDFieldName(ITable pEvtTable, out string pEvtRIDName)
        {
            pEvtRIDName = EventRouteIDFieldName;
            IDataset datasetTable;

            datasetTable = (IDataset)pEvtTable;
            IWorkspace workspace = datasetTable.Workspace;
        }

        /// <summary>
        /// Performs additional processing on the input where clause to make it ready for event
        /// </summary>
        /// <param name="pInFilter"></param>
        /// <param name="pEvtTable"></param>
        /// <param name="pEvtWhereClause"></param>
        /// <param name="pPostProcessQuery"></param>
        /// <param name="pEvtFields"></param>
        public void ExtractEventWhereClause(IQueryFilter pInFilter, ITable pEvtTable, out string pEvtWhereClause,
                                                out bool pPostProcessQuery, out bool pEvtFields)
        {
            pEvtWhereClause = "";
            pPostProcessQuery = false;
            pEvtFields = false;

            // With no where clause, the out values stay as empty clause, no post-processing and no
            // event fields.
            if (pInFilter == null || string.IsNullOrEmpty(pInFilter.WhereClause))
                return;

            string whereClause = pInFilter.WhereClause.ToUpper();
            pEvtWhereClause = pInFilter.WhereClause;

            // replace Access date char '#' with DATE (Access#yyyy-mm-dd# != OracleDate(yyyy-MM-dd) != SQLServerDate('yyyy-MM-dd') != FileGDBDate('yyyy-MM-dd'))
            ReplaceAccessDateQuery(ref pEvtWhereClause);

            string[] seperators = new string[]
                                  {
                                      " AND ",
                                      " OR "
                                  };
            // The count of AND and OR pieces estimates how many conditions there are. For example,
            // "A = 1 AND B = 2" counts 2.
            int whereClauseCountItem = whereClause.Split(seperators, StringSplitOptions.None).Count();
            // Get clause count above could be changed later if we need to rebuild the post process query.
            int otherFields = whereClauseCountItem;

            // Filter out additional fields, if any 
            if (!ErrorFieldName.IsNullOrWhiteSpace() && AddErrorField && whereClause.ToUpper().Contains(ErrorFieldName.ToUpper()))
            {
                pPostProcessQuery = true;
                otherFields--;
                // remove any [] that might have been added for whereclause
                // ex: WHERE "DISTRICT" = 1 AND [ErrorField] = 'Overlap'
                pEvtWhereClause = pEvtWhereClause.Replace("[", string.Empty);
                pEvtWhereClause = pEvtWhereClause.Replace("]", string.Empty);
                // add all fields from feature class for post processing since the event will have column ErrorField which may not exist on FC
                pInFilter.AddField("*");
            }

            // pEvtFields is true when at least one condition besides the error field remains.
            if (otherFields > 0)
            {
                pEvtFields = true;
            }
        }

        /// <summary>
        /// Process the input subfields to eliminate those not in event.
        /// </summary>
        /// <param name="pInFilter"></param>
        /// <param name="oidFieldName"></param>
        /// <param name="shapeFieldName"></param>
        /// <param name="pEvtTable"></param>
        /// <param name="pVirtualFields"></param>
        /// <param name="pEventSubFields"></param>
        public void ExtractEventSubFields(IQueryFilter pInFilter, string oidFieldName, string shapeFieldName, ITable pEvtTable,
                                              out bool pVirtualFields, out string pEventSubFields)
        {
            pVirtualFields = true;
            pEventSubFields = "*";
            if (pInFilter == null) return;

            var subFieldsStr = pInFilter.SubFields.Split(',').ToList();
            subFieldsStr = subFieldsStr.ConvertAll((d => d.Trim()));
            // Split always returns at least one item, so this count is never zero. An empty
            // SubFields gives one empty name.
            if (subFieldsStr.Count == 0)
                return;

            if (subFieldsStr.Contains("*"))
                return;

            // remove any additional error fields need for post process query
            pVirtualFields = removeSpecificFields(subFieldsStr);

            // Iterating backwards keeps the indexes valid while items are removed. The shape is
            // dropped and flagged as virtual, and the object id is just dropped.
            for (int i = subFieldsStr.Count - 1; i > -1; i--)
            {
                if (subFieldsStr[i].Equals(oidFieldName, StringComparison.InvariantCultureIgnoreCase))
                {
                    subFieldsStr.RemoveAt(i);
                }
                else if (subFieldsStr[i].Equals(shapeFieldName, StringComparison.InvariantCultureIgnoreCase))
                {
                    subFieldsStr.RemoveAt(i);
                    pVirtualFields = true;
                }
            }

            // A spatial filter needs geometry, so it always counts as having virtual fields.
            if (pInFilter is ISpatialFilter)
                pVirtualFields = true;

            pEventSubFields = subFieldsStr.AsCommaSeparatedString(0, subFieldsStr.Count, false, true);
        }

        /// <summary>
        /// Removes fields that need to be added for post processing
        /// </summary>
        /// <param name="fieldList"></param>
        /// <returns></returns>
        protected bool removeSpecificFields(List<string> fieldList)
        {
            if (!AddErrorField)
                return false;
            var found = false;
            for (var i = fieldList.Count - 1; i > -1; i--)
            {
                if (fieldList[i].Equals(ErrorFieldName, StringComparison.InvariantCultureIgnoreCase))
                {
                    found = true;
                    fieldList.RemoveAt(i);
                }
            }
            return found;
        }

        /// <summary>
        /// Add location fields into the query filter. Otherwise, query from Event would fail if subfield does not contain
        /// location fields.
        /// </summary>
        /// <param name="pEvtFilter"></param>
        public virtual void AddLocationFields(IQueryFilter pEvtFilter)
        {
            if (pEvtFilter == null) return;

            var subFields = pEvtFilter.SubFields;
            // An empty subfield list already means every field, so nothing is added. The local
            // assignment has no effect.
            if (string.IsNullOrEmpty(subFields))
            {
                subFields = "*";
                return;
            }
            if (subFields.Equals("*", StringComparison.InvariantCultureIgnoreCase)) return;

            List<string> fieldsArray = new List<string>(subFields.Split(','));
            // The check is case-sensitive against the raw split pieces, which are not trimmed. A
            // name with a different case or a leading space can be added a second time.
            if (!fieldsArray.Contains(EventRouteIDFieldName))
                pEvtFilter.AddField(EventRouteIDFieldName);
            if (!fieldsArray.Contains(FromMeasureFieldName))
                pEvtFilter.AddField(FromMeasureFieldName);
            if (!fieldsArray.Contains(ToMeasureFieldName))
                pEvtFilter.AddField(ToMeasureFieldName);
            if (LateralOffsetIndex >= 0 && !fieldsArray.Contains(LateralOffsetFieldName) && LateralOffsetIndex > -1)
                pEvtFilter.AddField(LateralOffsetFieldName);
            if (!LateralOffsetDirectionFieldName.IsNullOrWhiteSpace() && !fieldsArray.Contains(LateralOffsetDirectionFieldName) &&
                LateralOffsetDirectionFieldIndex > -1)
                pEvtFilter.AddField(LateralOffsetDirectionFieldName);
        }

        /// <summary>
        /// Get Expand value double number to expand spatial filter during feature class-event table join.
        /// </summary>
        /// <param name="eventTable"></param>
        /// <returns></returns>
        public double GetExpandValue(ITable eventTable)
        {
            // This is a fixed expansion value. The table argument is not used.
            return 0.1;
        }

        public int RIDIndex { get; protected set; }
        public bool RIDIsString { get; protected set; }
        public int FromMeasureIndex { get; protected set; }
        public int ToMeasureIndex { get; protected set; }
        public int LateralOffsetIndex { get; protected set; }
        public int LateralOffsetDirectionFieldIndex { get; protected set; }

        /// <summary>
        /// Removes the location fields from the input fields.  This does not include
        /// the additional lrs fields
        /// </summary>
        /// <param name="fields">The fields.</param>
        public void RemoveLocationFields(IFields fields)
        {
            IFieldsEdit editedFields = fields as IFieldsEdit;

            // All location and LRS field names are deleted by name, including names that may be
            // empty when they were never set.
            editedFields.DeleteField(EventRouteIDFieldName);
            editedFields.DeleteField(FromMeasureFieldName);
            editedFields.DeleteField(ToMeasureFieldName);
            editedFields.DeleteField(LateralOffsetFieldName);
            editedFields.DeleteField(FromRoadwayIdFieldName);
            editedFields.DeleteField(ToRoadwayIdFieldName);
            editedFields.DeleteField(LaneIdFieldName);
            editedFields.DeleteField(LateralOffsetDirectionFieldName);
            editedFields.DeleteField(FromDateFieldName);
            editedFields.DeleteField(ToDateFieldName);
        }

        /// <summary>
        /// Property holds the esri geometry type.
        /// </summary>
        /// <value></value>
        /// <returns>using ESRI.ArcGIS.Geometry.esriGeometryType</returns>

        public esriGeometryType GeometryType
        {
            get { return esriGeometryType.esriGeometryPolyline; }
        }

        /// <summary>
        /// Gets or sets the name of the from roadway id field.
        /// </summary>
        /// <value>The name of the from roadway id field.</value>
        public virtual string FromRoadwayIdFieldName { get; set; }

        /// <summary>
        /// Gets or sets the name of the to roadway id field.
        /// </summary>
        /// <value>The name of the to roadway id field.</value>
        public virtual string ToRoadwayIdFieldName { get; set; }

        /// <summary>
        /// Gets or sets the name of the lane id field.
        /// </summary>
        /// <value>The name of the lane id field.</value>
        public virtual string LaneIdFieldName { get; set; }

        /// <summary>
        /// Gets or sets the name of the from measure field.
        /// </summary>
        /// <value>The name of the from measure field.</value>
        public string FromMeasureFieldName { get; set; }

        /// <summary>
        /// Gets or sets the name of the to measure field.
        /// </summary>
        /// <value>The name of the to measure field.</value>
        public string ToMeasureFieldName { get; set; }

        /// <summary>
        /// Replaces Access specific date query with more generic "DATE" syntax.
        /// </summary>
        /// <param name="whereClause">Query expressions </param>
        /// <returns>Updated query expression string</returns>
        //
        // Access uses the '#' char to denote a date block.  By replacing '#' with 'DATE' ' : Access#yyyy-mm-dd# will work with 
        // Oracle, SQL and FileGDB
        //
        // Example :
        //
        // Input :  FromDate = #2012-04-03# AND ToDate IS NULL
        //
        // Output : FromDate = DATE '2012-04-03' AND ToDate IS NULL
        private static void ReplaceAccessDateQuery(ref string whereClause)
        {
            if(whereClause.IsNullOrWhiteSpace()) return;
            
            string queryStr = whereClause;
            const char delim = '#';
            // Substring returns a string and delim is a char, so this Equals compares a string
            // with a boxed char and is false for every input. As the code stands, the trailing
            // quote step below never runs.
            var endsWithDelim = queryStr.Substring(queryStr.Length - 1).Equals(delim);
            // Splitting on '#' alternates outside and inside pieces. For "A = #2012-04-03# AND B",
            // the pieces are "A = ", "2012-04-03" and " AND B".
            var wcArray = queryStr.Split(delim).ToList();
            queryStr = wcArray[0];
            // k is true while the next '#' opens a date block and false while it closes one. The
            // toggle relies on the '#' characters coming in pairs.
            var k = true;
            for (var i = 1; i < wcArray.Count; i++)
            {
                if (k)
                {
                    // An opening '#' becomes DATE followed by an opening quote. With the example
                    // pieces, the result is "A = DATE '2012-04-03' AND B".
                    queryStr += "DATE '";
                    k = false;
                }
                else
                {
                    queryStr += "'";
                    k = true;
                }
                queryStr += wcArray[i];
            }
            // last date block is a starting date block
            if (endsWithDelim)
            {
                queryStr += "'";
            }
            whereClause = queryStr;
        }

        /// <summary>
        /// Name to use for the LRS event
        /// </summary>
        public string LrsEventName { get; set; }

        /// <summary>
        /// Name of the field that holds the from date value
        /// </summary>
        public string FromDateFieldName { get; set; }

        /// <summary>
        /// Name of the field that holds the to date value
        /// </summary>
        public string ToDateFieldName { get; set; }

        /// <summary>
        /// Point in time the event is viewed.  If offset events are viewed at a particular date that "fall off" the real network
        /// the offset distance will adjusted to compensate.
        /// </summary>
        private DateTime? _temporalViewDate;
        public DateTime? TemporalViewDate
        {
            get
            {
                return _temporalViewDate;
            }
            set
            {
                _temporalViewDate = value;
                if(_temporalViewDate == null)
                {
                    UseCurrentDateTimeAsTemporalViewDate = true;
                }
            }
        }

        /// <summary>
        /// Gets the time zone offset from UTC time.
        /// </summary>
        /// <value>The time zone offset.</value>
        public float TimeZoneOffset { get; set; }

        /// <summary>
        /// Gets or time zone id.
        /// </summary>
        /// <value>The time zone id.</value>
        public string TimeZoneId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [using temporal date time].
        /// </summary>
        /// <value><c>true</c> if [using temporal date time]; otherwise, <c>false</c>.</value>
        protected bool UseCurrentDateTimeAsTemporalViewDate { get; set; }

        private esriFieldType RouteIdFieldtype
        {
            get; 
            set;
        }

        /// <summary>
        /// Route feature class field type
        /// </summary>
        public esriFieldType? RouteFeatureClassRouteIdFieldType { get; set; }

        /// <summary>
        /// The LRS associated with this event
        /// </summary>
        public Guid ParentLrsId { get; set; }

        /// <summary>
        /// The network associated with this event
        /// </summary>
        public int ParentNetworkId { get; set; }

        #endregion
    }
}
