/*
 * Names a multi-measure route locator that can be saved and reopened. It keeps the route feature
 * class name, route ID field, measure unit and where clause. Open or CreateObject turns these into
 * a RouteMultiMeasureLocator, which is cached in a field. Save and Load write and read the same
 * fields in one fixed order behind a version number, so the two must change together. Equality,
 * hashing, IsEqual and IsIdentical all go through CompareTo, which compares those four fields
 * rather than object identity.
 */
using System;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Location;
using ESRI.Solutions.AdvancedLRS.Core.ResId;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    [Guid("451E8BB1-B55A-4D44-B9D3-94CE738C7BDD")]
    [ComVisible(true)]
    public class RouteMultiMeasureLocatorName : IRouteLocatorName, ILocatorName, IName, IPersistStream, IPersist, ISupportErrorInfo, IRouteFactoryNewImpl, INameChangeVersionImpl, IClone
    {
        /// <summary>
        /// Format version that Save writes first; Load rejects any stream whose version differs
        /// from this value.
        /// </summary>
        private int _currentVersion = 1;
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        #region class members
        /// <summary>
        /// Locator built by the last successful Open; CreateObject reuses it instead of opening
        /// again.
        /// </summary>
        private RouteMultiMeasureLocator _RouteMultiMeasureLocator;
        #endregion

        #region Propreties
        public IName RouteFeatureClassName { get; set; }
        public string RouteIDFieldName { get; set; }
        public bool RouteIDIsUnique { get; set; }
        public esriUnits RouteMeasureUnit { get; set; }
        public string RouteWhereClause { get; set; }
        public string Category { get; set; }
        public string Description { get; set; }
        public ILocatorWorkspaceName LocatorWorkspaceName { get; set; }
        public string Name { get; set; }
        public bool Style { get; set; }
        public string NameString { get; set; }
        #endregion

        #region Constructor
        public RouteMultiMeasureLocatorName()
        {
        }
        #endregion

        #region IRouteLocatorName members
        /// <summary>
        /// Opens the named route feature class and builds the locator from this name and that
        /// class. It then copies the opened workspace's connection properties back onto the stored
        /// name's workspace name, so the name keeps the connection actually used. Any failure,
        /// including a null RouteFeatureClassName or one that is not an IDatasetName, is logged and
        /// gives null rather than an exception.
        /// </summary>
        public object Open()
        {
            try
            {
                IFeatureClass routeFeatureClass = RouteFeatureClassName.Open() as IFeatureClass;
                _RouteMultiMeasureLocator = new RouteMultiMeasureLocator(this, routeFeatureClass);
                (RouteFeatureClassName as IDatasetName).WorkspaceName.ConnectionProperties = (_RouteMultiMeasureLocator.RouteFeatureClass as IDataset).Workspace.ConnectionProperties;
                return _RouteMultiMeasureLocator;
            }
            catch (Exception ex)
            {
                _logger.ErrorException("Unable to instantiate locator.", ex);
            }
            return null;
        }
        #endregion

        #region IPersistStream members (for COM serialization)
        public void GetClassID(out Guid pClassID)
        {
            pClassID = GetType().GUID;
        }

        /// <summary>
        /// Reports a zero-valued size, so callers get no size estimate from this object.
        /// </summary>
        public void GetSizeMax(out _ULARGE_INTEGER pcbSize)
        {
            _ULARGE_INTEGER defaultSize = new _ULARGE_INTEGER();
            pcbSize = defaultSize;
        }

        public void IsDirty() { }

        /// <summary>
        /// Called when this COM object is deserialized for those PersistStream-ables.
        /// </summary>
        /// <param name="pstm"></param>
        public void Load(IStream pstm)
        {
            try
            {
                System.Runtime.InteropServices.ComTypes.IStream stream = pstm as System.Runtime.InteropServices.ComTypes.IStream;
                object val = null;
                // The first value is the format version; if it comes back null, the method returns
                // and every property keeps its current value.
                val = PersistStream.Load(stream);
                if (val == null) return;
                int version;
                // Text that does not parse leaves version at 0, so it fails the check below like
                // any other mismatch.
                int.TryParse(val.ToString(), out version);
                // Example: a stream written by Save holds 1 and loads; one holding 2, or text such
                // as "x" (parsed as 0), throws instead.
                if (version.Equals(this._currentVersion))
                {
                    ObjectStreamClass objClass = new ObjectStreamClass();
                    objClass.Stream = pstm;
                    object obj = null;
                    Guid uid = new Guid("{00000000-0000-0000-C000-000000000046}");
                    // The feature class name was written with ObjectStreamClass.SaveObject, so it
                    // must be read back the same way, and before the plain values that follow it
                    // in the stream.
                    obj = objClass.LoadObject(ref uid, null);
                    this.RouteFeatureClassName = obj as IName;
                    val = PersistStream.Load(stream);
                    this.RouteIDFieldName = val as string;
                    val = PersistStream.Load(stream);
                    // A value that is not an esriUnits keeps the current unit instead of failing
                    // the load.
                    if (val != null && val is esriUnits)
                        this.RouteMeasureUnit = (esriUnits)val;
                    val = PersistStream.Load(stream);
                    this.RouteWhereClause = val as string;
                }
                else
                {
                    // A version mismatch raises a COMException with HRESULT 1; the catch below
                    // logs it and rethrows a new COMException of the same form.
                    System.Runtime.InteropServices.COMException cex = new System.Runtime.InteropServices.COMException("", 0x1);
                    throw cex;
                }
            }
            catch (Exception ex)
            {
                // Every failure, including a version mismatch, reaches the caller as the same
                // COMException with HRESULT 1 and an empty message; the original details exist
                // only in the log.
                _logger.ErrorException(ex.Message, ex);
                System.Runtime.InteropServices.COMException cex = new System.Runtime.InteropServices.COMException("", 0x1);
                throw cex;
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
                System.Runtime.InteropServices.ComTypes.IStream stream = pstm as System.Runtime.InteropServices.ComTypes.IStream;

                // This write order defines the stream layout Load expects: version, feature class
                // name object, route ID field, measure unit, where clause.
                PersistStream.Save(stream, this._currentVersion);

                // Wrap the supplied estream in a an object stream.
                // The supplied stream assigned to the objectStream supports ISequentialStream.
                ObjectStreamClass objClass = new ObjectStreamClass();
                objClass.Stream = pstm;

                objClass.SaveObject(this.RouteFeatureClassName);

                // A null string is stored as "", and saving also sets the property itself to "",
                // so a reload gives "" rather than null.
                if (RouteIDFieldName == null)
                    RouteIDFieldName = "";
                PersistStream.Save(stream, this.RouteIDFieldName);
                PersistStream.Save(stream, this.RouteMeasureUnit);
                if (RouteWhereClause == null)
                    RouteWhereClause = "";
                PersistStream.Save(stream, this.RouteWhereClause);
            }
            catch (Exception ex)
            {
                _logger.ErrorException(ex.Message, ex);
                System.Runtime.InteropServices.COMException cex = new System.Runtime.InteropServices.COMException("", 0x1);
                throw cex;
            }
        }
        #endregion

        #region ISupportErrorInfo Members
        public void InterfaceSupportsErrorInfo(ref Guid riid) { }
        #endregion
        #region IRouteFactoryNewImpl Members
        /// <summary>
        /// Opens on the first request only; if Open fails, instance is null and the next call tries
        /// to open again.
        /// </summary>
        public void CreateObject(out object instance)
        {
            if (_RouteMultiMeasureLocator == null)
                Open();
            instance = _RouteMultiMeasureLocator;
        }
        #endregion

        #region INameChangeVersionImpl Members
        /// <summary>
        /// A name that supports INameChangeVersionImpl switches itself. Otherwise only its
        /// workspace connection properties are replaced with those of the target version's
        /// workspace. Nothing changes if the target is not a dataset or the name has no workspace
        /// name.
        /// </summary>
        public void ChangeVersion(IVersion originalVersion, IVersion targetVersion)
        {
            INameChangeVersionImpl changeVersion = RouteFeatureClassName as INameChangeVersionImpl;
            if (changeVersion != null)
            {
                changeVersion.ChangeVersion(originalVersion, targetVersion);
                return;
            }

            IDataset targetDataset = targetVersion as IDataset;
            IDatasetName switchedDSName = RouteFeatureClassName as IDatasetName;
            if (targetDataset != null && switchedDSName != null && switchedDSName.WorkspaceName != null)
                switchedDSName.WorkspaceName.ConnectionProperties = (targetDataset.FullName as IWorkspaceName).ConnectionProperties;
        }
        #endregion

        #region IClone members
        /// <summary>
        /// Copies the four persisted fields from another RouteMultiMeasureLocatorName; null and
        /// other types are ignored without error. An MRouteEventSourceName is cloned so the two
        /// objects do not share it, while any other name object is shared by reference.
        /// </summary>
        public void Assign(IClone src)
        {
            if (src == null) return;
            if (!(src is RouteMultiMeasureLocatorName)) return;

            RouteMultiMeasureLocatorName pSrcRouteLocatorName = (RouteMultiMeasureLocatorName)src;
            if (pSrcRouteLocatorName.RouteFeatureClassName is MRouteEventSourceName)
                RouteFeatureClassName = (pSrcRouteLocatorName.RouteFeatureClassName as MRouteEventSourceName).Clone() as IName;
            else
                this.RouteFeatureClassName = pSrcRouteLocatorName.RouteFeatureClassName;
            this.RouteIDFieldName = pSrcRouteLocatorName.RouteIDFieldName;
            this.RouteMeasureUnit = pSrcRouteLocatorName.RouteMeasureUnit;
            this.RouteWhereClause = pSrcRouteLocatorName.RouteWhereClause;
        }

        public IClone Clone()
        {
            RouteMultiMeasureLocatorName clone = new RouteMultiMeasureLocatorName();
            clone.Assign(this);
            return clone;
        }

        /// <summary>
        /// Uses the overloaded ==, so the result is true whenever the four fields match under
        /// CompareTo, not only for the same instance.
        /// </summary>
        public bool IsEqual(IClone other)
        {
            if (other == null)
                return false;
            if (!(other is RouteMultiMeasureLocatorName))
                return false;
            RouteMultiMeasureLocatorName otherName = (RouteMultiMeasureLocatorName)other;
            return this == otherName;
        }

        /// <summary>
        /// Same test as IsEqual: field equality through the overloaded ==, not reference identity.
        /// </summary>
        public bool IsIdentical(IClone other)
        {
            if (other == null)
                return false;
            if (!(other is RouteMultiMeasureLocatorName))
                return false;
            if (((RouteMultiMeasureLocatorName)other) == this)
                return true;

            return false;
        }
        #endregion

        #region IComparable Members
        /// <summary>
        /// Returns only 0 or -1, so it tests equality and gives no ordering. A null argument, any
        /// differing field, or any exception during comparison gives -1. Field names and where
        /// clauses match ignoring case and the units must be equal. The feature class names must be
        /// the same reference, because == on an interface type compares references.
        /// </summary>
        public int CompareTo(RouteMultiMeasureLocatorName other)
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
            catch (Exception ex)
            {
                _logger.ErrorException(ex.Message, ex);
            }
            return -1;
        }

        /// <summary>
        /// The casts to object keep these null checks from recursing into this operator; two nulls
        /// are equal, and exactly one null is unequal.
        /// </summary>
        public static bool operator ==(RouteMultiMeasureLocatorName a, RouteMultiMeasureLocatorName b)
        {
            if ((object)a == null)
                return ((object)b == null);
            else
                return (a.CompareTo(b) == 0);
        }
        public static bool operator !=(RouteMultiMeasureLocatorName a, RouteMultiMeasureLocatorName b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            // An argument of any other type becomes null and therefore compares unequal.
            return (this.CompareTo(other as RouteMultiMeasureLocatorName) == 0);
        }

        /// <summary>
        /// Hashes the text made by joining the four compared fields; the unit adds its enum name
        /// and the feature class name adds its ToString result.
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
    }
}
