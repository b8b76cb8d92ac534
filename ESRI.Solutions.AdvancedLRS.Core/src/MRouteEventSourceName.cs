/*
 * A COM-visible name object describes a polyline feature class over route events, holding event
 * properties, workspace and route locator names, an internal table name and temporal settings.
 * Most of its state is plain properties. Save writes that state to a COM stream in a fixed order,
 * and Load reads it back in the same order, so the two methods must change together. Several
 * members return fixed values and ignore what is assigned to them.
 */
using System;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.esriSystem;
using ESRI.Solutions.AdvancedLRS.Core.Properties;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    [Guid("33401E6D-AC27-4B0C-BEAA-D25A0D09673E")]
    [ComVisible(true)]
    public class MRouteEventSourceName : IDatasetName, IFeatureClassName, IName, IPersistStream, IPersist, ISupportErrorInfo, INameChangeVersionImpl, IClone
    {
        /// <summary>
        /// Save writes this as the first stream value. Load reads it back as text before it reads
        /// the remaining values.
        /// </summary>
        private const int _currentVersion = 1;

        public RouteSourceProperties EventProperties { get; set; }

        public string Name { get; set; }
        /// <summary>
        /// Always returns the resource string. The empty setter throws away any assigned value, as
        /// the setters of ShapeFieldName, FeatureType and ShapeType also do.
        /// </summary>
        public string Category { get { return Resources.ALRSRouteFeatureClass; } set { } }
        public IEnumDatasetName SubsetNames { get { return null; } }
        public esriDatasetType Type { get { return esriDatasetType.esriDTFeatureClass; } }
        public RouteSourceLocatorName RouteLocatorName { get; set; }
        public void GetClassID(out Guid pClassID)
        {
            // Reads the Guid attribute from the runtime type, so a subclass reports its own class
            // id.
            pClassID = GetType().GUID;
        }
        public void GetSizeMax(out _ULARGE_INTEGER pcbSize)
        {
            pcbSize = new _ULARGE_INTEGER();
            // The size is a fixed estimate of 1000 bytes whatever the properties hold.
            pcbSize.QuadPart = 1000;
        }

        public void IsDirty()
        {
        }

        public void InterfaceSupportsErrorInfo(ref Guid riid)
        {
        }
        internal IName InternalTableFullName { get; set; }
        internal string InternalTableName { get; set; }

        public DateTime? TemporalViewDate { get; set; }

        public float TimeZoneOffset { get; set; }

        public string TimeZoneId { get; set; }

        public string ShapeFieldName { get { return "Shape"; } set { } }

        public IWorkspaceName WorkspaceName { get; set; }

        public object Open()
        {
            return null;
        }

        /// <summary>
        /// Reads values in exactly Save's sequence: version, event properties, three COM objects,
        /// then internal table name, name, temporal date, offset and zone id. Any exception is
        /// swallowed, so properties read before a failure keep their new values and the rest keep
        /// their old ones.
        /// </summary>
        public void Load(IStream pstm)
        {
            try
            {
                System.Runtime.InteropServices.ComTypes.IStream theStm = (System.Runtime.InteropServices.ComTypes.IStream)pstm;
                object theData = PersistStream.Load(theStm);
                // A null first value ends loading and leaves every property as it was.
                if (theData == null) return;

                int theStmVersion;
                Int32.TryParse(theData.ToString(), out theStmVersion);

                // get the route event source properties
                //
                theData = PersistStream.Load(theStm);
                EventProperties = theData as RouteSourceProperties;

                ObjectStreamClass theObj = new ObjectStreamClass();
                theObj.Stream = pstm;
                // This is the IID of IUnknown, so each object is loaded through its base COM
                // interface.
                Guid theGuid = new Guid("00000000-0000-0000-C000-000000000046");
                object theObjData = theObj.LoadObject(ref theGuid, null);
                // First object is the workspace name

                WorkspaceName = theObjData as IWorkspaceName;

                //Second object is the route locator name
                theObjData = theObj.LoadObject(ref theGuid, null);
                RouteLocatorName = theObjData as RouteSourceLocatorName;

                // The third object Save writes is the internal table's full name.
                theObjData = theObj.LoadObject(ref theGuid, null);
                InternalTableFullName = theObjData as IName;

                //Internal table name
                theData = PersistStream.Load(theStm);
                InternalTableName = (string)theData;

                theData = PersistStream.Load(theStm);
                Name = (string)theData;

                // temporal view date
                theData = PersistStream.Load(theStm);
                DateTime tv;
                // DateTime.MinValue is the marker Save writes when there is no date. For example,
                // saving with a null TemporalViewDate writes MinValue, and loading it leaves
                // TemporalViewDate untouched.
                if (DateTime.TryParse(theData.ToString(), out tv))
                {
                    if (tv != DateTime.MinValue) TemporalViewDate = tv;
                }

                theData = PersistStream.Load(theStm);
                // The unboxing cast works only because Save writes a float here.
                TimeZoneOffset = (float)theData;
                theData = PersistStream.Load(theStm);
                TimeZoneId = (string)theData;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Unlike Load, this rethrows failures. Null InternalTableName and Name are replaced with
        /// "" on the object itself before they are written.
        /// </summary>
        public void Save(IStream pstm, int fClearDirty)
        {
            try
            {
                System.Runtime.InteropServices.ComTypes.IStream theStm = (System.Runtime.InteropServices.ComTypes.IStream)pstm;
                PersistStream.Save(theStm, _currentVersion);
                // Save route event source properties
                PersistStream.Save(theStm, EventProperties);

                ObjectStreamClass theObj = new ObjectStreamClass();
                theObj.Stream = pstm;
                theObj.SaveObject(WorkspaceName);
                theObj.SaveObject(RouteLocatorName);
                theObj.SaveObject(InternalTableFullName);

                // After a Save, these properties read "" instead of null.
                if (InternalTableName == null) InternalTableName = "";
                PersistStream.Save(theStm, InternalTableName);
                if (Name == null) Name = "";
                PersistStream.Save(theStm, Name);

                if (TemporalViewDate.HasValue) PersistStream.Save(theStm, TemporalViewDate.Value);
                else PersistStream.Save(theStm, DateTime.MinValue);

                // TimeZoneId is written as "" when null, but the property itself is left null.
                PersistStream.Save(theStm, TimeZoneOffset);
                PersistStream.Save(theStm, TimeZoneId ?? "");
            }
            catch
            {
                throw;
            }
        }

        #region INameChangeVersionImpl Members

        public void ChangeVersion(IVersion originalVersion, IVersion targetVersion)
        {
        }

        #endregion

        #region IClone Members

        /// <summary>
        /// Assign and ChangeVersion do nothing, while Clone, IsEqual and IsIdentical throw
        /// NotSupportedException.
        /// </summary>
        public void Assign(IClone src)
        {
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

        #region IDatasetName Members

        /// <summary>
        /// Save does not write FeatureDatasetName, so a freshly loaded object leaves it unset.
        /// </summary>
        public IDatasetName FeatureDatasetName { get; set; }

        public esriFeatureType FeatureType { get { return esriFeatureType.esriFTSimple; } set { } }

        public esriGeometryType ShapeType { get { return esriGeometryType.esriGeometryPolyline; } set { } }
        #endregion

        #region IName Members
        /// <summary>
        /// Save does not persist NameString either, and it is independent of Name.
        /// </summary>
        public string NameString { get; set; }

        #endregion
    }
}
