// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>The name of a feature class: its own name, its workspace's name and (if any) its feature dataset's name.</summary>
    public class FeatureClassNameClass : IFeatureClassName, IDatasetName, IName
    {
        public string Name { get; set; }
        public IWorkspaceName WorkspaceName { get; set; }
        public IDatasetName FeatureDatasetName { get; set; }
        public string Category { get; set; }

        public esriDatasetType Type
        {
            get { return esriDatasetType.esriDTFeatureClass; }
        }

        /// <summary>A feature class holds no subsets.</summary>
        public IEnumDatasetName SubsetNames
        {
            get { return null; }
        }

        public string NameString
        {
            get { return Name; }
            set { Name = value; }
        }

        /// <summary>Opens the feature class in its workspace.</summary>
        public object Open()
        {
            var ws = ((IName)WorkspaceName).Open() as IFeatureWorkspace;
            if (ws == null)
                throw new System.Runtime.InteropServices.COMException("Cannot open feature class " + Name);
            return ws.OpenFeatureClass(Name);
        }
        public ESRI.ArcGIS.Geometry.esriGeometryType ShapeType { get; set; }
    }
}
