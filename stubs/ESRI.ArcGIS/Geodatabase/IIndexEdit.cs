// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IIndexEdit
    {
        string Name_2 { set; }
        IFields Fields_2 { set; }
        bool IsAscending_2 { set; }
        bool IsUnique_2 { set; }
    }
}
