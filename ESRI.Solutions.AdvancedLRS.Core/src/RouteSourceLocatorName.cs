/*
 * Names a route-source locator by its LRS workspace, LRS id, network id, route where clause and
 * optional temporal view settings. Save and Load write and read these values in a fixed order
 * behind a version number. Open returns null, and ChangeVersion and every IClone member throw
 * NotSupportedException, so the type only carries and stores these values. Equality and hashing go
 * through CompareTo, which looks at the route ID field, measure unit, where clause and feature
 * class name rather than the LRS fields.
 */
using System;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Location;
using ESRI.Solutions.AdvancedLRS.Core.ResId;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    [Guid("BFA4304C-D445-4B35-99E4-3A04F868E0EE")]
    [ComVisible(true)]
    public class RouteSourceLocatorName : IRouteLocatorName, ILocatorName, IName, IPersistStream, IPersist, ISupportErrorInfo, INameChangeVersionImpl, IClone
    {
        #region Class Members
        /// <summary>
        /// Save writes this first; Load reads it but loads the remaining values whatever it holds.
        /// </summary>
        private const int _currentVersion = 1;
        /// <summary>
        /// Backing field, filled on the first get of LocatorWorkspaceName when it is null.
        /// </summary>
        private ILocatorWorkspaceName _locatorWorkspaceName = null;
        #endregion

        #region Properties
        public Guid LRSId { get; set; }
        public Int32 NetworkId { get; set; }
        public IWorkspaceName LrsWorkspaceName { get; set; }
        public DateTime? TemporalViewDate { get; set; }
        public float TimeZoneOffset { get; set; }
        public string TimeZoneId { get; set; }
        public string RouteWhereClause { get; set; }

        public string Category { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Creates a locator workspace name with an empty path and name string when none is held,
        /// so the getter never returns null; setting null makes the next get create a new one.
        /// </summary>
        public ILocatorWorkspaceName LocatorWorkspaceName
        {
            get
            {
                if (_locatorWorkspaceName == null)
                {
                    ILocatorWorkspaceName pLocatorWSName = new LocatorWorkspaceNameClass();
                    pLocatorWSName.Path = "";
                    pLocatorWSName.NameString = "";
                    _locatorWorkspaceName = pLocatorWSName;
                }
                return _locatorWorkspaceName;
            }
            set
            {
                _locatorWorkspaceName = value;
            }
        }
        /// <summary>
        /// Always returns the resource text; assignments are ignored.
        /// </summary>
        public string Name
        {
            get
            {
                return Properties.Resources.RouteSourceMeasureLocator;
            }
            set {}
        }
        public bool Style { get; set; }
        public string NameString { get; set; }
        #endregion

        #region Constructors
        public RouteSourceLocatorName(){}
        #endregion
        #region IRouteLocatorName Members

        /// <summary>
        /// Returns null; this name does not produce a locator object.
        /// </summary>
        public object Open()
        {
            return null;
        }

        #endregion

        #region IPersistStream Members

        public void GetClassID(out Guid pClassID)
        {
            pClassID = this.GetType().GUID;
        }

        public void GetSizeMax(out _ULARGE_INTEGER pcbSize)
        {
            pcbSize = new _ULARGE_INTEGER();
        }

        public void IsDirty() { }

        /// <summary>
        /// Called when this COM object is deserialized for those PersistStream-ables.
        /// </summary>
        /// <param name="pstm"></param>
        public void Load(IStream pstm)
        {
            // Any exception at any step is swallowed without being reported. Properties read
            // before the failure stay set, and the rest keep their previous values.
            try
            {
                System.Runtime.InteropServices.ComTypes.IStream strm = pstm as System.Runtime.InteropServices.ComTypes.IStream;
                object val = PersistStream.Load(strm);
                // A null first value stops the load, with all properties unchanged.
                if (val == null) return;
                int version;
                // The parsed version is not compared with _currentVersion; the values that follow
                // are read the same way for any version.
                int.TryParse(val.ToString(), out version);

                ObjectStreamClass objClass = new ObjectStreamClass();
                objClass.Stream = pstm;
                Guid uid = new Guid("{00000000-0000-0000-C000-000000000046}");
                // Reads the workspace name written by SaveObject; it must come before the plain
                // values, matching Save's order.
                object obj = objClass.LoadObject(ref uid, null);
                LrsWorkspaceName = obj as IWorkspaceName;
                val = PersistStream.Load(strm);
                RouteWhereClause = val as string;
                val = PersistStream.Load(strm);
                Guid lrsId;
                // The LRS id and the network id are set only when their text parses; otherwise the
                // current values stay.
                if (Guid.TryParse(val.ToString(), out lrsId))
                {
                    LRSId = lrsId;
                }
                val = PersistStream.Load(strm);
                int networkId;
                if (int.TryParse(val.ToString(), out networkId))
                {
                    NetworkId = networkId;
                }
                val = PersistStream.Load(strm);
                DateTime temporalViewDate;
                // DateTime.MinValue is the marker Save writes for no temporal date, so that value
                // leaves TemporalViewDate as it was (null on a new instance).
                if (DateTime.TryParse(val.ToString(), out temporalViewDate) && temporalViewDate != DateTime.MinValue)
                    TemporalViewDate = temporalViewDate;
                val = PersistStream.Load(strm);
                // These are direct casts: if the stored value is not a float, or not a string for
                // the time zone id, the cast throws. The catch above then discards the error,
                // leaving this property and any later one at their previous values.
                TimeZoneOffset = (float)val;
                val = PersistStream.Load(strm);
                TimeZoneId = (string)val;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Called when this COM object is serialized.  This object is PersistStream-able.
        /// </summary>
        /// <param name="pstm"></param>
        /// <param name="fClearDirty"></param>
        public void Save(IStream pstm, int fClearDirty)
        {
            try
            {
                System.Runtime.InteropServices.ComTypes.IStream strm = pstm as System.Runtime.InteropServices.ComTypes.IStream;

                // This write order is the layout Load reads: version, LRS workspace name object,
                // where clause, LRS id, network id, temporal date, time zone offset, time zone id.
                PersistStream.Save(strm, _currentVersion);

                // Wrap the supplied estream in a an object stream.
                // The supplied stream assigned to the objectStream supports ISequentialStream.
                ObjectStreamClass objClass = new ObjectStreamClass();
                objClass.Stream = pstm;

                objClass.SaveObject(LrsWorkspaceName);

                // A null where clause is stored as "", and the property is also left as "" after
                // saving.
                if (RouteWhereClause == null)
                    RouteWhereClause = "";
                PersistStream.Save(strm, RouteWhereClause);

                PersistStream.Save(strm, LRSId);
                PersistStream.Save(strm, NetworkId);
                // A null date is saved as DateTime.MinValue, which Load treats as no date.
                if (TemporalViewDate != null)
                    PersistStream.Save(strm, (DateTime)TemporalViewDate);
                else
                    PersistStream.Save(strm, DateTime.MinValue);
                PersistStream.Save(strm, TimeZoneOffset);
                // A null or empty time zone id is saved as "", so Load's string cast finds a
                // string.
                PersistStream.Save(strm, string.IsNullOrEmpty(TimeZoneId) ? "" : TimeZoneId);
            }
            catch
            {
                // Rethrows the original exception unchanged, unlike Load, which swallows errors.
                throw;
            }
        }
        #endregion

        #region ISupportErrorInfo Members
        public void InterfaceSupportsErrorInfo(ref Guid riid) { }
        #endregion

        #region INameChangeVersionImpl Members
        /// <summary>
        /// Not supported: every call throws.
        /// </summary>
        public void ChangeVersion(IVersion originalVersion, IVersion targetVersion)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region INameCompare Members
        /// <summary>
        /// Follows the same rules as the multi-measure name and returns only 0 or -1. It compares
        /// the field name and where clause ignoring case, requires equal units, and requires the
        /// same feature class name reference. LRSId, NetworkId, the workspace and the time fields
        /// are not compared, and any exception gives -1.
        /// </summary>
        public int CompareTo(RouteSourceLocatorName other)
        {
            try
            {
                if ((object)other == null)
                    return -1;

                if ((object)this == (object)other)
                    return 0;

                if (!this.RouteIDFieldName.IsEqual(other.RouteIDFieldName, StringComparison.OrdinalIgnoreCase) ||
                    this.RouteMeasureUnit != other.RouteMeasureUnit ||
                    !this.RouteWhereClause.IsEqual(other.RouteWhereClause, StringComparison.OrdinalIgnoreCase) ||
                    this.RouteFeatureClassName != other.RouteFeatureClassName)
                    return -1;

                // they are equal
                return 0;
            }
            catch
            {
            }
            return -1;
        }
        public static bool operator ==(RouteSourceLocatorName a, RouteSourceLocatorName b)
        {
            // ReferenceEquals keeps these null checks from recursing into this operator.
            if (ReferenceEquals(a, null))
                return ReferenceEquals(b, null);

            return (a.CompareTo(b) == 0);
        }
        public static bool operator !=(RouteSourceLocatorName a, RouteSourceLocatorName b)
        {
            return !(a == b);
        }
        public override bool Equals(object other)
        {
            // An argument of any other type becomes null and therefore compares unequal.
            return (this.CompareTo(other as RouteSourceLocatorName) == 0);
        }

        /// <summary>
        /// Builds the hash from the same four fields that CompareTo checks.
        /// </summary>
        public override int GetHashCode()
        {
            return (this.RouteIDFieldName +
                this.RouteMeasureUnit +
                this.RouteWhereClause +
                this.RouteFeatureClassName
                ).GetHashCode();
        }
        #endregion
        #region IClone implementation
        /// <summary>
        /// All four IClone members throw NotSupportedException, so these names cannot be copied or
        /// compared through IClone.
        /// </summary>
        public void Assign(IClone src)
        {
            throw new NotSupportedException();
        }

        public IClone Clone()
        {
            throw new NotSupportedException();
        }

        public bool IsEqual(IClone other)
        {
            throw new NotSupportedException();
        }

        public bool IsIdentical(IClone other)
        {
            throw new NotSupportedException();
        }
        #endregion
        #region IRouteLocatorName Members

        /// <summary>
        /// Save and Load do not store these route fields, so after a reload they are at their
        /// defaults.
        /// </summary>
        public IName RouteFeatureClassName { get; set; }

        public string RouteIDFieldName { get; set; }

        public bool RouteIDIsUnique { get; set; }

        public esriUnits RouteMeasureUnit { get; set; }
        #endregion
    }
}
