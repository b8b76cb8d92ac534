/*
 * Locates reference-offset events by looking up each event row's parent event ID in a point
 * feature class and returning that point's X and Y. The class is a COM-visible properties object:
 * the LRS, network, event and unit settings are set directly or restored by Load, and are written
 * by Save in the same fixed order. On the first QueryLocation it opens the workspace and resolves
 * the LRS, network, event table and parent point feature class. It then keeps an in-memory table
 * of parent IDs to projected coordinates, which it rebuilds after fifteen minutes or whenever it
 * is empty.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Location;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    [Guid("4D778B82-1545-47F2-8CE9-B301E7261A9E")]
    [ComVisible(true)]
    public class ReferenceOffsetPointFeatureClassProperties : IReferenceOffsetEventProperties, IPersistStream, IPersist, ISupportErrorInfo
    {
        /// <summary>
        /// Version number written first by Save; Load rejects any stream whose stored version
        /// differs from this value.
        /// </summary>
        private static int _currentVersion = 1;
        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        public Guid LrsId { get; set; }
        public int NetworkId { get; set; }
        public Guid EventId { get; set; }
        public esriUnits OffsetMeasureUnit { get; set; }
        public IName LrsWorkspaceName { get; set; }
        public DateTime? TemporalViewDate { get; set; }

        public IReferenceOffsetEventProperties Clone()
        {
            return new ReferenceOffsetPointFeatureClassProperties()
            {
                LrsId = this.LrsId,
                NetworkId = this.NetworkId,
                OffsetMeasureUnit = this.OffsetMeasureUnit,
                EventId = this.EventId,
                LrsWorkspaceName = this.LrsWorkspaceName
            };
        }

        /// <summary>
        /// Only another instance of this same class can be equal, and the event ids must match
        /// first. The workspace names are compared with ==, so two distinct IName objects for the
        /// same workspace count as different.
        /// </summary>
        public bool Equals(IReferenceOffsetEventProperties other)
        {
            ReferenceOffsetPointFeatureClassProperties otherProperties = other as ReferenceOffsetPointFeatureClassProperties;
            if (otherProperties == null)
                return false;
            if (this.EventId.Equals(otherProperties.EventId))
            {
                if (this.LrsId.Equals(other.LrsId) &&
                    this.NetworkId == otherProperties.NetworkId &&
                    this.OffsetMeasureUnit == otherProperties.OffsetMeasureUnit &&
                    this.LrsWorkspaceName == other.LrsWorkspaceName)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Stays false until every step of Initialize succeeds, so a failed setup is retried on the
        /// next QueryLocation.
        /// </summary>
        private bool _initialized = false;

        private Lrs _lrs;
        private Network _network;
        private EventTable _eventTable;

        private IFeatureClass _parentFeatureClass;

        /// <summary>
        /// Position in the parent feature class of the field named by
        /// ReferenceOffsetParentTableEventIdFieldName; it is read in loadEvents to build each cache
        /// key.
        /// </summary>
        private int _idFieldIndex = -1;

        /// <summary>
        /// Maps the parent event ID, as a string with null turned into an empty string, to the
        /// projected XY of that parent point.
        /// </summary>
        private Hashtable _eventRows;

        private IFeatureWorkspace _featureWorkspace;
   
        /// <summary>
        /// Taken from the first event row passed to QueryLocation and then reused, so every later
        /// row must have the same field layout.
        /// </summary>
        private int _offsetTableEventIdFieldIndex = -1;
        private double _lrsSearchTolerance;

        private MeasureIdentifier _measureIdentifier;
        private IFeatureClass _networkFeatureClass;
        /// <summary>
        /// Set to DateTime.MinValue on setup, so the first loadEvents counts as stale and runs a
        /// full read.
        /// </summary>
        private DateTime _lastCacheTime;

        /// <summary>
        /// Runs only once it succeeds. Any exception, such as a null from one of the Find lookups,
        /// is logged and leaves _initialized false. QueryLocation then reports an invalid route ID
        /// and tries the whole setup again on its next call.
        /// </summary>
        private void Initialize()
        {
            if (!_initialized)
            {
                try
                {
                    _featureWorkspace = this.LrsWorkspaceName.Open() as IFeatureWorkspace;
                    _lrs = LrsRepository.GetSingleByObjectId(_featureWorkspace, this.LrsId);
                    _network = _lrs.Networks.Find(obj => obj.NetworkId == this.NetworkId);
                    _eventTable = _network.EventTables.Find(obj => obj.EventId == this.EventId);
                    // The parent feature class has to be open here, because the field index on the
                    // next line is read from it.
                    openPointFeatureClass();
                    _idFieldIndex = _parentFeatureClass.Fields.FieldIndex(_eventTable.ReferenceOffsetParentTableEventIdFieldName);
                    _lrsSearchTolerance = 0.001;
                    if (_lrs != null && _lrs.CenterlineFeatureClass != null)
                    {
                        ESRI.ArcGIS.Geometry.ISpatialReference lrsSpatialRef = (_lrs.CenterlineFeatureClass as IGeoDataset).SpatialReference;
                        if(lrsSpatialRef != null)
                        {
                            ESRI.ArcGIS.Geometry.ISpatialReferenceTolerance spatialReferenceTolerance = lrsSpatialRef as ESRI.ArcGIS.Geometry.ISpatialReferenceTolerance;
                            // The tolerance is scaled only when the spatial reference reports a
                            // valid XY tolerance. For example, a tolerance of 0.001 gives 0.005;
                            // otherwise the default of 0.001 set above is kept.
                            if (spatialReferenceTolerance.XYToleranceValid == ESRI.ArcGIS.Geometry.esriSRToleranceEnum.esriSRToleranceOK)
                            {
                                _lrsSearchTolerance = 5 * spatialReferenceTolerance.XYTolerance;
                            }
                        }
                    }
                    _measureIdentifier = new MeasureIdentifier(_lrs, 9, false);
                    _networkFeatureClass = ESRI.Solutions.AdvancedLRS.Core.Utils.DynamicFeatureClass.GetNetworkFeatureClass(_lrs, _network, null);
                    _lastCacheTime = DateTime.MinValue;
                    
                    _initialized = true;
                }
                catch(Exception ex)
                {
                    _logger.ErrorException(ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Returns false only when setup has finished but a required piece is missing, such as the
        /// parent ID field not being found. Before initialization it returns true.
        /// </summary>
        public bool GetSettingError()
        {
            if (_initialized)
            {
                if (_idFieldIndex < 0 || _lrs == null || _network == null || _eventTable == null)
                    return false;
            }
            return true;
        }

        public esriLocatingError QueryLocation(IRow eventRow, IRouteLocation2 location)
        {
            if (!_initialized)
                Initialize();
            if (!_initialized)
                return esriLocatingError.esriLocatingInvalidRID;
            // This call refreshes the cache if needed before the lookup, so a lookup never runs
            // against a table that is more than fifteen minutes old.
            loadEvents();
            if (_offsetTableEventIdFieldIndex < 0)
                _offsetTableEventIdFieldIndex = eventRow.Fields.FieldIndex(_eventTable.ReferenceOffsetEventIdFieldName);
            if (_offsetTableEventIdFieldIndex < 0)
                return esriLocatingError.esriLocatingInvalidRID;
            object idValue = eventRow.get_Value(_offsetTableEventIdFieldIndex);
            // If the event row has no parent ID, it cannot be matched to a point, so it is
            // reported as an invalid route ID.
            if (idValue.IsNullOrDBNull())
                return esriLocatingError.esriLocatingInvalidRID;
            string value = idValue.ToString();
            EventPersistenceManager.XY row = this.getRow(value);

            // The location argument is cast to GPSRouteMeasurePointLocation, and only its X and Y
            // are set from the cached parent point.
            if (row != null)
            {
                ((location as GPSRouteMeasurePointLocation)).X = Convert.ToDouble(row.X);
                ((location as GPSRouteMeasurePointLocation)).Y = Convert.ToDouble(row.Y);
                return esriLocatingError.esriLocatingSuccess;
            }
            return esriLocatingError.esriLocatingInvalidRID;
        }



        public void GetClassID(out Guid pClassID)
        {
            pClassID = this.GetType().GUID;
        }

        /// <summary>
        /// Reports a fixed maximum size of 1000 bytes, whatever the actual length of the workspace
        /// name or the other values.
        /// </summary>
        public void GetSizeMax(out _ULARGE_INTEGER pcbSize)
        {
            pcbSize = new _ULARGE_INTEGER();
            pcbSize.QuadPart = 1000;
        }

        public void IsDirty()
        {
           
        }

        /// <summary>
        /// Reads the values in the same order Save writes them: version, workspace name object, LRS
        /// id, network id, offset unit, event id. It returns with nothing set if the first value is
        /// null. Any failure, including a version mismatch, is logged and rethrown as a
        /// COMException with code 1.
        /// </summary>
        public void Load(IStream pstm)
        {
            try
            {
                var stream = (System.Runtime.InteropServices.ComTypes.IStream)pstm;
                object obj = null;
                obj = PersistStream.Load(stream);
                if (obj == null)
                    return;
                int version;
                // If the stored value does not parse, TryParse leaves version at 0, which never
                // equals _currentVersion, so the stream is rejected.
                int.TryParse(obj.ToString(), out version);
                if (!version.Equals(_currentVersion))
                    throw new System.Runtime.InteropServices.COMException("", 1);

                ObjectStreamClass objStream = new ObjectStreamClass();
                objStream.Stream = pstm;
                
                object pObj = null;
                Guid uuid = new Guid("{00000000-0000-0000-C000-000000000046}");
                pObj = objStream.LoadObject(ref uuid, null);
                this.LrsWorkspaceName = pObj as IName;

                obj = PersistStream.Load(stream);
                this.LrsId = obj.ToGuid();

                obj = PersistStream.Load(stream);
                this.NetworkId = obj.ToInt();

                obj = PersistStream.Load(stream);
                this.OffsetMeasureUnit = (esriUnits)obj;

                obj = PersistStream.Load(stream);
                this.EventId = obj.ToGuid();
                
            }
            catch (Exception ex)
            {
                _logger.ErrorException(ex.Message, ex);
                throw new System.Runtime.InteropServices.COMException("", 1);
            }
        }

        /// <summary>
        /// The write order here must stay in step with Load. Adding or reordering a value requires
        /// changing both methods and raising _currentVersion.
        /// </summary>
        public void Save(IStream pstm, int fClearDirty)
        { 
           
            try
            {
                var stream = (System.Runtime.InteropServices.ComTypes.IStream)pstm;
                PersistStream.Save(stream, _currentVersion);

                ObjectStreamClass objStream = new ObjectStreamClass();
                objStream.Stream = pstm;
                objStream.SaveObject(this.LrsWorkspaceName);

                PersistStream.Save(stream, LrsId);
                PersistStream.Save(stream, this.NetworkId);
                PersistStream.Save(stream, this.OffsetMeasureUnit);
                PersistStream.Save(stream, EventId);
            }
            catch (Exception ex)
            {
                _logger.ErrorException(ex.Message, ex);
                throw new System.Runtime.InteropServices.COMException("", 1);
            }
        }


        public void InterfaceSupportsErrorInfo(ref Guid riid)
        {
           
        }

        public void EmptyCache()
        {
           
        }

        /// <summary>
        /// Probes the parent feature class, then reads every parent feature into the cache, with
        /// each point projected into the centerline spatial reference. An empty cache is rebuilt on
        /// every call, so a parent class with no features is re-read on each lookup.
        /// </summary>
        private void loadEvents()
        {
            try
            {
                // Reading HasOID only serves to check that the class object still works. If it
                // throws, including when the field is null, the class is reopened.
                var hasOid = _parentFeatureClass.HasOID;
            }
            catch
            {
                openPointFeatureClass();
            }

            var diff = DateTime.Now - _lastCacheTime;
            // For example, a cache built 16 minutes ago is cleared here and then rebuilt below,
            // while one built 10 minutes ago is reused.
            if (diff.TotalMinutes > 15 && _eventRows != null)
            {
                _eventRows.Clear();
            }

            if (_eventRows != null && _eventRows.Count > 0)
                return;

            _eventRows = new Hashtable();

            using (ComReleaser comReleaser = new ComReleaser())
            {
                IQueryFilter queryFilter = new QueryFilterClass();
                // Only the OID, shape and parent ID fields are requested, which is enough to build
                // the key and the coordinates.
                queryFilter.SubFields = _parentFeatureClass.OIDFieldName + "," + _parentFeatureClass.ShapeFieldName + "," +
                                        _eventTable.ReferenceOffsetParentTableEventIdFieldName;
                comReleaser.ManageLifetime(queryFilter);
                // With a recycling cursor, each NextFeature may reuse the same object, so values
                // are copied out on each pass rather than the feature being kept.
                IFeatureCursor featCursor = _parentFeatureClass.Search(queryFilter, true);
                comReleaser.ManageLifetime(featCursor);
                IFeature feat = null;
                while((feat = featCursor.NextFeature()) != null)
                {
                    var xy = new EventPersistenceManager.XY();
                    string key = feat.get_Value(_idFieldIndex).ToNullableString();
                    key = key == null ? "" : key;
                    if (feat.Shape != null)
                    {
                        // ShapeCopy is projected rather than Shape, so the stored feature geometry
                        // is left unchanged.
                        ESRI.ArcGIS.Geometry.IPoint pt = feat.ShapeCopy as ESRI.ArcGIS.Geometry.IPoint;
                        pt.Project(((_lrs.CenterlineFeatureClass as IGeoDataset).SpatialReference));
                        xy.X = pt.X;
                        xy.Y = pt.Y;
                    }
                    // When two features share the same parent ID, the first one read is kept and
                    // later ones are ignored.
                    if (!_eventRows.ContainsKey(key))
                    {
                        _eventRows.Add(key, xy);
                    }
                }
            }
            _lastCacheTime = DateTime.Now;
        }

        /// <summary>
        /// A local parent class is opened by its table name with the LRS user schema prefix added.
        /// If that name is empty, the current class is left as it is. A non-local parent is opened
        /// from its stored name.
        /// </summary>
        private void openPointFeatureClass()
        {
            if (_eventTable.IsReferenceOffsetParentFeatureClassLocal)
            {
                string tableName = _eventTable.ReferenceOffsetParentFeatureClassStringName.GetLocalTableName(true);
                if (!string.IsNullOrEmpty(tableName))
                {
                    _parentFeatureClass = _lrs.FeatureWorkspace.OpenFeatureClass(_lrs.UserSchemaPrefix + tableName);
                }
            } 
            else
            {
                _parentFeatureClass = openExternalTable(_eventTable.ReferenceOffsetParentFeatureClassName);
            }
        }

        /// <summary>
        /// Returns null when opening fails or when the opened object is a table but not a feature
        /// class; failures are logged rather than thrown.
        /// </summary>
        private static IFeatureClass openExternalTable(IName tableIName)
        {
            IFeatureClass ft = null;
            try
            {
                object table = tableIName.Open();
                if (table is ITable)
                    ft = table as IFeatureClass;
            }
            catch(Exception ex)
            {
                _logger.ErrorException(ex.Message, ex);
                string msg = "Cannot open the Event table: " + (tableIName as IDatasetName).Name + Environment.NewLine +
                             "The Event table could have been moved or deleted." + Environment.NewLine + 
                             "Please reconfigure the Event properties.";
                _logger.Error(msg);
            }
            return ft;
        }

        /// <summary>
        /// Returns null for an unknown key, which QueryLocation reports as an invalid route ID.
        /// </summary>
        private EventPersistenceManager.XY getRow(string key)
        {
            if (_eventRows.ContainsKey(key))
            {
                return (_eventRows[key] as EventPersistenceManager.XY);
            }
            return null;
        }
    }
}
