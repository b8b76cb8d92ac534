using System;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using NLog;
using ESRI.ArcGIS.Location;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// GPS Measure along route GeoEventPoints feature class will be derived from a line table (*_evt table) using a reference offset
    /// to the routes in the LRS Network Centerline feature class. 
    /// The XY coordinates of the points will be recalculated during event update at the end by calling the geoprocessing tool UpdateReferenceOffsetEventXYCoordinates_ReferenceOffsetEvents
    /// </summary>
    [Guid("B788D8E1-7926-46D3-9EEA-4831E32CFA59"), ComVisible(true)]
    public class ReferenceOffsetPointGPSProperties : IReferenceOffsetEventProperties, IPersistStream, ISupportErrorInfo, IDisposable
    {
        private static NLog.Logger _logger = LogManager.GetCurrentClassLogger();

        #region IReferenceOffsetEventProperties Members

        private bool _initialized = false;

        public esriUnits OffsetMeasureUnit
        {
            get;
            set;
        }

        public Guid EventId
        {
            get;
            set;
        }

        public string TimeZoneId
        {
            get;
            set;
        }

        public int NetworkId
        {
            get;
            set;
        }

        public Guid LrsId
        {
            get;
            set;
        }

        private ISpatialReference _xySpatialReference
        {
            get;
            set;
        }

        public double SnapTolerance
        {
            get;
            set;
        }

        public DateTime? TemporalViewDate
        {
            get;
            set;
        }

        public IName LrsWorkspaceName
        {
            get;
            set;
        }

        private int _XCoordinateFieldIndex
        {
            get;
            set;
        }

        private int _YCoordinateFieldIndex
        {
            get;
            set;
        }


        private int _IdFieldIndex
        {
            get;
            set;
        }

        private int _EventRouteIdFieldIndex
        {
            get;
            set;
        }

        private Lrs _lrs
        {
            get;
            set;
        }

        private Network _Network
        {
            get;
            set;
        }

        private IFeatureClass _RouteFeatureClass
        {
            get;
            set;
        }

        private MeasureIdentifier _MeasureIdentifier
        {
            get;
            set;
        }

        private IPoint _point = null;

        public ReferenceOffsetPointGPSProperties()
        {
        }

        ~ReferenceOffsetPointGPSProperties()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            
        }

        private void Initialize()
        {
            try
            {
                if (_initialized)
                {
                    return;
                }

                IFeatureWorkspace featureWorkspace = LrsWorkspaceName.Open() as IFeatureWorkspace;
                _lrs = AdvancedLRS.Core.DAL.LrsRepository.GetSingleByObjectId(featureWorkspace, LrsId);
                _Network = _lrs.Networks.Find(obj => obj.NetworkId == NetworkId);

                var EventTable = _Network.EventTables.Find(obj => obj.EventId == EventId);

                var eventTableObj = EventTable.GetExternalTable(featureWorkspace, _lrs.UserSchemaPrefix);

                _XCoordinateFieldIndex = eventTableObj.Fields.FieldIndex(EventTable.ReferenceOffsetXCoordFieldName);
                _YCoordinateFieldIndex = eventTableObj.Fields.FieldIndex(EventTable.ReferenceOffsetYCoordFieldName);
                _IdFieldIndex = eventTableObj.Fields.FieldIndex(EventTable.EventIdFieldName);
                _EventRouteIdFieldIndex = eventTableObj.Fields.FieldIndex(EventTable.RouteIdFieldName);

                if (!string.IsNullOrEmpty(TimeZoneId))
                {
                    System.TimeZoneInfo.FindSystemTimeZoneById(TimeZoneId);
                }
 
                _RouteFeatureClass = AdvancedLRS.Core.Utils.DynamicFeatureClass.GetNetworkFeatureClass(_lrs, _Network, null);

                //from the event properties get the Spatial Reference for the calculated geometry
                _xySpatialReference = EventTable.ReferenceOffsetSpatialReference;

                //if no Spatial Refernce was set on the event use a default one spanning the planet.
                if (_xySpatialReference == null)
                {
                    _xySpatialReference = createGeographicSpatialReference();
                }

                if (SnapTolerance == 0)
                {
                    ISpatialReference sr = ((IGeoDataset)_RouteFeatureClass).SpatialReference;
                    if (sr != null)
                    {
                        double falseX = 0;
                        double falseY = 0;
                        double xyUnits = 0;
                        ISpatialReferenceTolerance tol = (ISpatialReferenceTolerance)sr;
                        if (tol.XYToleranceValid == ESRI.ArcGIS.Geometry.esriSRToleranceEnum.esriSRToleranceTooLarge)
                        {
                            SnapTolerance = 50 * tol.XYTolerance;
                        }
                        else
                        {
                            sr.GetFalseOriginAndUnits(out falseX, out falseY, out xyUnits);
                            if (xyUnits == 0)
                            {
                                xyUnits = 1;
                            }
                            double meter = 10.0 / xyUnits;
                            SnapTolerance = 50 * meter;
                        }
                    }
                }

                _MeasureIdentifier = new MeasureIdentifier(_lrs, 9, false);

                _point = new PointClass();
                if (_xySpatialReference != null)
                {
                    _point.SpatialReference = _xySpatialReference;
                }

                _initialized = true;

            }
            catch (Exception ex)
            {
                _logger.ErrorException(ex.Message, ex);
                _initialized = false;
            }
        }

        /// <summary>
        /// Returns true if Location Event properties are set correctly
        /// </summary>
        /// <returns>True - all event properties are set properly 
        /// False - some event properties are missing</returns>
        public bool GetSettingError()
        {
            if (_initialized)
            {
                if (_XCoordinateFieldIndex < 0 || _YCoordinateFieldIndex < 0 || _IdFieldIndex < 0 ||
                    _lrs == null || _Network == null || _RouteFeatureClass == null)
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// queries for the event row and calculates the calculated geometry for the event
        /// point using the reference offset information from the event properties
        /// </summary>
        /// <param name="eventRow">IRow input that corresponds to the event row</param>
        /// <param name="location">IRouteLocation that migth be nullor with route id set</param>
        /// <returns>return esriLocatingError on error otherwise esriLocatingNoError</returns>
        public esriLocatingError QueryLocation(IRow eventRow, IRouteLocation2 location)
        {
            try
            {
                if (eventRow == null)
                {
                    return esriLocatingError.esriLocatingMissingInputValue;
                }

                if (!_initialized)
                {
                    Initialize();
                }

                //query for the row
                if (_EventRouteIdFieldIndex > -1)
                {
                    location.RouteID = eventRow.get_Value(_EventRouteIdFieldIndex);
                }
               
                var X = eventRow.get_Value(_XCoordinateFieldIndex).ToDouble();
                var Y = eventRow.get_Value(_YCoordinateFieldIndex).ToDouble();

                if (double.IsNaN(X) || double.IsNaN(Y))
                {
                    return esriLocatingError.esriLocatingInvalidMeasures;
                }

                //reuse point object
                _point.SetEmpty();
                _point.PutCoords(X, Y);
                _point.Project(((IGeoDataset)_lrs.CenterlineFeatureClass).SpatialReference);

                (location as GPSRouteMeasurePointLocation).X = _point.X;
                (location as GPSRouteMeasurePointLocation).Y = _point.Y;

                return esriLocatingError.esriLocatingNoError;
            }
            catch
            {
                return esriLocatingError.esriLocatingInvalidMeasures;
            }
        }
        
        #endregion

        #region IPersistStream Members

        public void GetClassID(out Guid pClassID)
        {
            pClassID = GetType().GUID;
        }

        public void GetSizeMax(out _ULARGE_INTEGER pcbSize)
        {
            pcbSize = new _ULARGE_INTEGER();
            pcbSize.QuadPart = 1000;
        }

        public void IsDirty()
        {
            // yeah right
        }

        private static int _currentVersion = 1;
        public void Load(IStream pstm)
        {
            try
            {

#if DEBUG
                _logger.Info("ReferenceOffsetPointGPSProperties Load");
#endif

                var _comIStream = (System.Runtime.InteropServices.ComTypes.IStream)pstm;

                object val = null;
                val = Utils.PersistStream.Load(_comIStream);
                if (val == null)
                {
                    return;
                }
                var version = 0; int.TryParse(val.ToString(), out version);

                if (version.Equals(_currentVersion))
                {
#if DEBUG
                    _logger.Info("ReferenceOffsetPointGPSProperties Load SnapTolerance");
#endif
                    val = Utils.PersistStream.Load(_comIStream);
                    SnapTolerance = double.Parse(val.ToString());

#if DEBUG
                    _logger.Info("ReferenceOffsetPointGPSProperties Load NetworkId");
#endif
                    val = Utils.PersistStream.Load(_comIStream);
                    NetworkId = val.ToInt();


#if DEBUG
                    _logger.Info("ReferenceOffsetPointGPSProperties Load LrsId");
#endif
                    val = Utils.PersistStream.Load(_comIStream);
                    LrsId = val.ToGuid();


#if DEBUG
                    _logger.Info("ReferenceOffsetPointGPSProperties Load EventId");
#endif
                    val = Utils.PersistStream.Load(_comIStream);
                    EventId = val.ToGuid();

#if DEBUG
                    _logger.Info("ReferenceOffsetPointGPSProperties Load OffsetMeasureUnit");
#endif
                    val = Utils.PersistStream.Load(_comIStream);
                    OffsetMeasureUnit = (esriUnits)val;

                    val = Utils.PersistStream.Load(_comIStream);
                    TimeZoneId = val.ToString();

                    //temporal view date
                    val = Utils.PersistStream.Load(_comIStream);

#if DEBUG
                    _logger.Info("ReferenceOffsetPointGPSProperties Load Current TemporalViewDate value");
#endif
                    TemporalViewDate = val.ToDateTime();
                    if (TemporalViewDate == DateTime.MinValue)
                    {
                        TemporalViewDate = null;
                    }

                    //load workspace
#if DEBUG
                    _logger.Info("ReferenceOffsetPointGPSProperties Load Current Open Workspace IName");
#endif
                    ObjectStreamClass oindex = new ObjectStreamClass();
                    ((IObjectStream)oindex).Stream = pstm;

                    object openWorkspace = null;
                    Guid withIUnknownGuid = new Guid("00000000-0000-0000-C000-000000000046");
                    openWorkspace = ((IObjectStream)oindex).LoadObject(ref withIUnknownGuid, null);

                    LrsWorkspaceName = (openWorkspace as ESRI.ArcGIS.esriSystem.IName);



                }
                else
                {
                    throw new COMException("", 1);
                }



            }
            catch (Exception ex)
            {
                _logger.ErrorException(ex.Message, ex);
                throw new COMException("", 1);
            }
        }

        public void Save(IStream pstm, int fClearDirty)
        {
            try
            {

#if DEBUG
                _logger.Info("ReferenceOffsetPointGPSProperties Save");
#endif

                var comIStream = (System.Runtime.InteropServices.ComTypes.IStream)pstm;
                Utils.PersistStream.Save(comIStream, _currentVersion);

#if DEBUG
                _logger.Info("ReferenceOffsetPointGPSProperties Save SnapTolerance ");
#endif

                Utils.PersistStream.Save(comIStream, SnapTolerance);

#if DEBUG
                _logger.Info("ReferenceOffsetPointGPSProperties Save NetworkId ");
#endif

                Utils.PersistStream.Save(comIStream, NetworkId);

#if DEBUG
                _logger.Info("ReferenceOffsetPointGPSProperties Save LrsId ");
#endif

                Utils.PersistStream.Save(comIStream, LrsId);

#if DEBUG
                _logger.Info("ReferenceOffsetPointGPSProperties Save EventId");
#endif

                Utils.PersistStream.Save(comIStream, EventId);

#if DEBUG
                _logger.Info("ReferenceOffsetPointGPSProperties Save OffsetMeasureUnit ");
#endif

                Utils.PersistStream.Save(comIStream, OffsetMeasureUnit);

                //save the time zone
                if (string.IsNullOrEmpty(TimeZoneId))
                {
                    TimeZoneId = "";
                }
                Utils.PersistStream.Save(comIStream, TimeZoneId);


                //temporal view date
                if (TemporalViewDate == null)
                {
                    TemporalViewDate = DateTime.MinValue;
                }

                Utils.PersistStream.Save(comIStream, TemporalViewDate);

                //persist the lrs workspace

#if DEBUG
                _logger.Info("ReferenceOffsetPointGPSProperties Save workspace ");
#endif

                ObjectStreamClass oindex = new ObjectStreamClass();

                ((IObjectStream)oindex).Stream = pstm;
                ((IObjectStream)oindex).SaveObject(LrsWorkspaceName);
#if DEBUG
                _logger.Info("ReferenceOffsetPointGPSProperties Save Done");
#endif

            }
            catch (Exception ex)
            {
                _logger.ErrorException(ex.Message, ex);
                throw new COMException("", 1);
            }
        }
        #endregion





        #region ISupportErrorInfo Members

        public void InterfaceSupportsErrorInfo(ref Guid riid)
        {
           
        }

        #endregion


        #region IReferenceOffsetEventProperties Members


        public void EmptyCache()
        {
            
        }
        #endregion

        #region IClone Members

        #region IReferenceOffsetEventProperties Members

        public IReferenceOffsetEventProperties Clone()
        {
            return new ReferenceOffsetPointGPSProperties
                {
                    LrsId = this.LrsId,
                    LrsWorkspaceName = this.LrsWorkspaceName, 
                    NetworkId = this.NetworkId,
                    OffsetMeasureUnit = this.OffsetMeasureUnit,
                    SnapTolerance = this.SnapTolerance,
                    EventId = this.EventId,
                    TemporalViewDate = this.TemporalViewDate,
                    TimeZoneId = this.TimeZoneId
                };
        }

        public bool Equals(IReferenceOffsetEventProperties other)
        {
            ReferenceOffsetPointGPSProperties ep = other as ReferenceOffsetPointGPSProperties;

            if (ep == null)
            {
                return false;
            }
            if (this.EventId.Equals(ep.EventId) && 
                this.NetworkId == ep.NetworkId && 
                this.LrsWorkspaceName == ep.LrsWorkspaceName &&
                this.OffsetMeasureUnit == ep.OffsetMeasureUnit &&
                this.TemporalViewDate == ep.TemporalViewDate &&
                this.SnapTolerance == ep.SnapTolerance)
            {
                return true;
            }
            return false;
        }

        #endregion
        #endregion

        /// <summary>
        /// creates a default spatial reference spanning the world
        /// </summary>
        private static ISpatialReference createGeographicSpatialReference()
        {
            var isr = AdvancedLRS.Core.Utils.GdbFactory.CreateSpatialReferenceFactory();
            var ft = isr.CreateGeographicCoordinateSystem((int)esriSRGeoCSType.esriSRGeoCS_WGS1984);
            ft.SetFalseOriginAndUnits(-180, -180, 5000000);
            ft.SetZFalseOriginAndUnits(0, 100000);
            ft.SetMFalseOriginAndUnits(0, 100000);

            return ft;
        }
    }
}
