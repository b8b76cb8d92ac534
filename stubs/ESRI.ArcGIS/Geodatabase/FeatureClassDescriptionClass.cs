// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>
    /// What a simple feature class needs: an object id field and a shape field (polygons without
    /// z or m until the caller changes the geometry definition).
    /// </summary>
    public class FeatureClassDescriptionClass : ObjectClassDescriptionClass, IObjectClassDescription, IFeatureClassDescription
    {
        public new const string InstanceClassId = "{7F2BC55C-B902-43D0-A566-AA47EA9F0002}";

        public new UID InstanceCLSID
        {
            get { return new UIDClass { Value = InstanceClassId }; }
        }

        public string ShapeFieldName
        {
            get { return "SHAPE"; }
        }

        public esriFeatureType FeatureType
        {
            get { return esriFeatureType.esriFTSimple; }
        }

        public override IFields RequiredFields
        {
            get
            {
                IFieldsEdit fields = (IFieldsEdit)base.RequiredFields;
                GeometryDefClass geometryDef = new GeometryDefClass();
                geometryDef.GeometryType_2 = esriGeometryType.esriGeometryPolygon;
                geometryDef.SpatialReference_2 = new UnknownCoordinateSystemClass();
                FieldClass shape = new FieldClass();
                shape.Name_2 = ShapeFieldName;
                shape.Type_2 = esriFieldType.esriFieldTypeGeometry;
                shape.GeometryDef_2 = geometryDef;
                fields.AddField(shape);
                return fields;
            }
        }
    }
}
