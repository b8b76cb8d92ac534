// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>Names a table (or feature class) of a workspace; Open opens it.</summary>
    public class TableNameClass : IName, IDatasetName, ITableName, IObjectClassName
    {
        private esriDatasetType _type = esriDatasetType.esriDTTable;

        public TableNameClass()
        {
            ObjectClassID = -1;
        }

        internal TableNameClass(InMemoryWorkspace workspace, string name, esriDatasetType type, int objectClassId)
        {
            Name = name;
            _type = type;
            ObjectClassID = objectClassId;
            WorkspaceName = (IWorkspaceName)((IDataset)workspace).FullName;
        }

        public string Name { get; set; }
        public string Category { get; set; }

        public esriDatasetType Type
        {
            get { return _type; }
        }

        public IWorkspaceName WorkspaceName { get; set; }

        public IEnumDatasetName SubsetNames
        {
            get { return null; }
        }

        public int ObjectClassID { get; private set; }

        public string NameString
        {
            get { return Name; }
            set { Name = value; }
        }

        public object Open()
        {
            IFeatureWorkspace workspace = (IFeatureWorkspace)((IName)WorkspaceName).Open();
            return workspace.OpenTable(Name);
        }
    }
}
