// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>An attribute index: a name and the fields it covers.</summary>
    public class IndexClass : IIndex, IIndexEdit, IClone
    {
        public string Name { get; private set; }
        public IFields Fields { get; private set; } = new Fields();
        public bool IsAscending { get; private set; } = true;
        public bool IsUnique { get; private set; }

        public string Name_2 { set { Name = value; } }
        public IFields Fields_2 { set { Fields = value; } }
        public bool IsAscending_2 { set { IsAscending = value; } }
        public bool IsUnique_2 { set { IsUnique = value; } }

        /// <summary>Takes the state of a copy of the source.</summary>
        public void Assign(IClone src)
        {
            CloneAssign.Copy(src, this);
        }

        public IClone Clone()
        {
            return (IndexClass)MemberwiseClone();
        }
    }
}
