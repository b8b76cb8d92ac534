using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.esriSystem;
using NLog;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Location;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Summary Note: LRS Event dynamically referencing points at varying distances from the network centerline.
    /// <para>Detail Note: This topic covers aspects of event behaviors that are unique to dynamic segmentation of measured geospatial data to the LRS network centerline features. These data are also measured along the network centerline, but each event is mapped near the centerline depending on where they occur—off to the side of a road or off near the centroid of a parcel. First the ReferenceDistance is used to offset the geometric line along the normal of the LRS line at a distance perpendicular to each segment. Then the event feature can be interpolated between its beginning and end just as with a regular Route Event Line (except is not snapped to the route now at the offset). These dynamically located features that move from displayed event to event viewing would be data like accident removal and water main replacement lines. In the latter, each bit of replacement would extend from the main at varying distances from it and would accordingly be moved to that offset distance as the line is interpolated in event view. This avoids the necessity of creating and data-maintaining a static offsetted layer from the static LRS geometry.</para>
    /// <para>The configuration of the Reference Offset Event is included in this LGIM class. 
    /// The configuration properties used in the UpdateRouteEventTablesForReferenceOffsetEvents tool are described for the line event match method in the definition of the Match Method parameter of the Locate Features Along Routes (Linear Referencing) tool.</para>
    /// </summary>
    [Guid("66CBEC77-BCEE-4E02-A776-5C321EF553E1"), ComVisible(true)]
    public class ReferenceOffsetLineProperties :RouteMultiMeasureLineProperties
    {
        /// <summary>
        /// Member variable - _currentVersion. Do not change!
        /// Every time there is a change in the variables to be stored, change this up by 1!
        /// </summary>
        private int _currentVersion = 1;

        /// <summary>
        /// a logger reference
        /// </summary>
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// esriFieldType of the Route ID
        /// </summary>
        private esriFieldType RouteIdFieldtype
        {
            get;
            set;
        }
        #region ILocationEventProperties Members

        /// <summary>
        /// Indicates whether location event settings are saved correctly
        /// </summary>
        public override void GetSettingError()
        {
            // Check for valid event
            if (string.IsNullOrEmpty(EventRouteIDFieldName) ||
                string.IsNullOrEmpty(FromMeasureFieldName) ||
                !this.ReferenceOffsetEventProperties.GetSettingError())
            {
                Logger.Info("Reference OffsetEvent properties not set properly");
                throw new System.Runtime.InteropServices.COMException(ESRI.Solutions.AdvancedLRS.Core.Properties.Resources.ReferenceOffsetEventPropertiesNotSet, 1);
            }
        }

        #endregion

        #region IClone Methods
        public override void Assign(IClone src)
        {

            if (src == null) return;

            var CastToType = src as ReferenceOffsetLineProperties;
            if(CastToType == null) return;

            base.Assign(src);

            ReferenceOffsetEventProperties = CastToType.ReferenceOffsetEventProperties == null ? null : CastToType.ReferenceOffsetEventProperties.Clone();
        }

        public override ESRI.ArcGIS.esriSystem.IClone Clone()
        {
            var routeEvent = new ReferenceOffsetLineProperties();

            routeEvent.Assign(this);
            return routeEvent;
        }

        /// <summary>
        /// Compares other properties with current one to see if they are the same
        /// </summary>
        /// <param name="other">Properties to compare to</param>
        /// <returns>Returns true if properties are the same</returns>
        public override bool IsEqual(ESRI.ArcGIS.esriSystem.IClone other)
        {
            if (other == null)
            {
                return false;
            }

            var otherAsReferenceOffsetLine = other as ReferenceOffsetLineProperties;

            if (otherAsReferenceOffsetLine == null)
            {
                return false;
            }

            if (this.UseCurrentDateTimeAsTemporalViewDate)
            {
                this.TemporalViewDate = null;
            }

            if (otherAsReferenceOffsetLine.UseCurrentDateTimeAsTemporalViewDate)
            {
                otherAsReferenceOffsetLine.TemporalViewDate = null;
            }

            if (!base.IsEqual(other))
            {
                return false;
            }

            return this.ReferenceOffsetEventProperties.Equals(otherAsReferenceOffsetLine.ReferenceOffsetEventProperties);
        }


        public override bool IsIdentical(ESRI.ArcGIS.esriSystem.IClone other)
        {
            if (other == null)
            {
                return false;
            }

            var otherAsReferenceOffsetLine = other as ReferenceOffsetLineProperties;

            if (otherAsReferenceOffsetLine == null)
            {
                return false;
            }

            if (otherAsReferenceOffsetLine == this) return true;

            return false;
        }

        #endregion

       
        #region IPersistStream Members

        public override void GetClassID(out Guid pClassID)
        {
            pClassID = this.GetType().GUID;
        }

        public override void GetSizeMax(out _ULARGE_INTEGER pcbSize)
        {
            pcbSize = new _ULARGE_INTEGER();
            pcbSize.QuadPart = 1000;
        }

        public override void IsDirty()
        {
            // yeah right
        }

        public override void Load(IStream pstm)
        {
            try
            {
#if DEBUG
                Logger.Info("ReferenceOffsetLineProperties Load");
#endif


                object val = null;
                val = Utils.PersistStream.Load((System.Runtime.InteropServices.ComTypes.IStream)pstm);
                if (val == null)
                {
                    return;
                }
                var version = 0; int.TryParse(val.ToString(), out version);

                base.Load(pstm);
                
#if DEBUG
                Logger.Info("ReferenceOffsetLineProperties Load ReferenceOffsetEventProperties");
#endif

                //Load the current version of reference offset properties
                ObjectStreamClass oindexEventProps = new ObjectStreamClass();
                ((IObjectStream)oindexEventProps).Stream = pstm;

                object objectEventProps = null;
                Guid classIdentifierEventProps = new Guid("00000000-0000-0000-C000-000000000046");
                objectEventProps = ((IObjectStream)oindexEventProps).LoadObject(ref classIdentifierEventProps, null);

                this.ReferenceOffsetEventProperties = objectEventProps as IReferenceOffsetEventProperties;

                
            }
            catch (Exception ex)
            {
               Logger.ErrorException(ex.Message, ex);
                throw new COMException("", 1);
            }
        }

        public override void Save(IStream pstm, int fClearDirty)
        {
            try
            {

#if DEBUG
                Logger.Info("ReferenceOffsetLineProperties Save");
#endif

                Utils.PersistStream.Save((System.Runtime.InteropServices.ComTypes.IStream)pstm, _currentVersion);

                base.Save(pstm, fClearDirty);


#if DEBUG
                Logger.Info("ReferenceOffsetLineProperties Save ReferenceOffsetEventProperties");
#endif

                //persist the reference offset event properties
                //the base method saves these properties as a class reference
                ObjectStreamClass oindexEventProps = new ObjectStreamClass();
                ((IObjectStream)oindexEventProps).Stream = pstm;

                if (this.ReferenceOffsetEventProperties == null)
                {
                    this.ReferenceOffsetEventProperties = new ReferenceOffsetLineLengthEventTableProperties();
                }
                ((IObjectStream)oindexEventProps).SaveObject(this.ReferenceOffsetEventProperties);



            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
                throw new COMException("", 1);
            }
        }
        #endregion

        #region ISupportErrorInfo Members

        public override void InterfaceSupportsErrorInfo(ref Guid riid)
        {
            
        }

        #endregion
        
        #region IEventPropertiesAttach Members

        public override void AttachFields(IFields inputFields)
        {
            base.AttachFields(inputFields);
            this.ReferenceOffsetEventProperties.TemporalViewDate = this.TemporalViewDate;
        }

        #endregion
    
        #region ILocationQuery Members

        public override void QueryLocation(IRow inputRow, IRouteLocation location, bool useOriginalValues, out esriLocatingError locatingError)
        {
            locatingError = esriLocatingError.esriLocatingMissingInputValue;

            IRowChanges inputRowChanges = null;
            if (useOriginalValues)
            {
                inputRowChanges = inputRow as IRowChanges;
            }
            
            //do field indexes
            if (RIDIndex < 0)
            {
                AttachFields(inputRow.Fields);
            }

            //do from measures.
            object value = null;
            if (FromMeasureIndex >= 0)
            {
                if (inputRowChanges != null)
                {
                    value = inputRowChanges.OriginalValue[FromMeasureIndex];
                }
                else
                {
                    value = inputRow.Value[FromMeasureIndex];
                }
            }

            double inputFromMeasure = 0;
            if (value == null || value == System.DBNull.Value || !double.TryParse(value.ToString(), out inputFromMeasure))
            {
                ((IRouteMeasureLineLocation)location).FromMeasure = double.NaN;
                ((IRouteMeasureLineLocation)location).ToMeasure = double.NaN;
                locatingError = esriLocatingError.esriLocatingMissingInputValue;
                return;
            }

            if (RIDIndex >= 0)
            {
                if (inputRowChanges != null)
                {
                    value = inputRowChanges.OriginalValue[RIDIndex];
                }
                else
                {
                    value = inputRow.Value[RIDIndex];
                }

                if (value.IsNullOrDBNull() == false)
                    location.RouteID = value;

                RouteIdFieldtype = inputRow.Fields.Field[RIDIndex].Type;
            }

            if (RouteFeatureClassRouteIdFieldType != null)
            {
                if (RouteIdFieldtype != (esriFieldType)RouteFeatureClassRouteIdFieldType)
                {
                    location.RouteID = location.RouteID.ConvertValue((esriFieldType)RouteIdFieldtype, (esriFieldType)RouteFeatureClassRouteIdFieldType);
                }
            }

            IRouteMeasureLineLocation routelinelocation = (IRouteMeasureLineLocation)location;
            routelinelocation.FromMeasure = inputFromMeasure.ConvertUnits(this.ReferenceOffsetEventProperties.OffsetMeasureUnit, location.MeasureUnit);


            locatingError = ReferenceOffsetEventProperties.QueryLocation(inputRow, routelinelocation as IRouteLocation2);

            if (locatingError != esriLocatingError.esriLocatingNoError)
            {
                routelinelocation.FromMeasure = double.NaN;
                routelinelocation.ToMeasure = double.NaN;
                return;
            }

            if (LateralOffsetIndex > -1)
            {
                if (inputRowChanges != null)
                {
                    value = inputRowChanges.OriginalValue[LateralOffsetIndex];
                }
                else
                {
                    value = inputRow.Value[LateralOffsetIndex];
                }

                double dValue = 0;
                if (double.TryParse(value.ToString(), out dValue))
                {
                    if (!double.IsNaN(dValue))
                    {
                        location.LateralOffset = dValue;
                    }
                }

                (routelinelocation as IRouteLocation2).MDirectionOffsetting = this.MDirectionOffsetting; 

                // check for negative using lateral direction attribute
                if (LateralOffsetDirectionFieldIndex > -1)
                {
                    string lateralOffsetDirection = null;

                    value = inputRow.Value[LateralOffsetDirectionFieldIndex];

                    if (value != null)
                    {
                        if (inputRowChanges != null)
                        {
                            value = inputRowChanges.OriginalValue[LateralOffsetDirectionFieldIndex];
                        }

                        lateralOffsetDirection = value.ToString();
                    }
                    else
                    {
                        if (inputRow.HasOID)
                        {
                            int OID = inputRow.GetOID();

                            if (OID > -1)
                            {
                                if (_EventRows.IsEmpty())
                                {
                                    LoadEvents(inputRow.Table);
                                }

                                RouteEventRow eventRow = GetRow(OID);

                                if (eventRow != null)
                                {
                                    lateralOffsetDirection = eventRow.LateralOffsetDirection;
                                }
                            }
                        }
                    }
 
                    location.LateralOffset = Math.Abs(location.LateralOffset);

                    // use lateral direction attribute to determine sign of lateral offset
                    if (!string.IsNullOrEmpty(lateralOffsetDirection) 
                        && !ParsedNegativeLateralOffsetKeywords.IsEmpty()
                        && ParsedNegativeLateralOffsetKeywords.Contains(lateralOffsetDirection.ToUpper()))
                    {
                        // keywords matching for negative lateral offset
                        // make lateral offset negative
                        location.LateralOffset = location.LateralOffset * -1;
                    }
                }
            }

            location.MeasureUnit = EventMeasureUnit;

            if (location.RouteID.IsNullOrDBNull())
            {
                locatingError = esriLocatingError.esriLocatingMissingInputValue;
                return;
            }

            locatingError = esriLocatingError.esriLocatingNoError;
        }
        #endregion


        public IReferenceOffsetEventProperties ReferenceOffsetEventProperties
        {
            get;
            set;
        }

        public override void AddLocationFields(ESRI.ArcGIS.Geodatabase.IQueryFilter pEvtFilter)
        {
            ReferenceOffsetEventProperties.EmptyCache();
            pEvtFilter.SubFields = "*";
        }

    }
}
