// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Catalog
{
    /// <summary>A browse filter that shows containers and lets only polyline feature classes be chosen.</summary>
    public class GxFilterPolylineFeatureClassesClass : IGxObjectFilter
    {
        public string Name { get { return "Polyline feature classes"; } }
        public string Description { get { return "Polyline feature classes"; } }

        public bool CanChooseObject(IGxObject obj, ref esriDoubleClickResult result)
        {
            var name = obj == null ? null : obj.InternalObjectName;
            return name is IFeatureClassName && ((IFeatureClassName)name).ShapeType == esriGeometryType.esriGeometryPolyline;
        }

        public bool CanDisplayObject(IGxObject obj)
        {
            var result = esriDoubleClickResult.esriDCRDefault;
            return obj is IGxObjectContainer || CanChooseObject(obj, ref result);
        }

        public bool CanSaveObject(IGxObject location, string newObjectName, ref bool objectAlreadyExists)
        {
            return false;
        }
    }
}
