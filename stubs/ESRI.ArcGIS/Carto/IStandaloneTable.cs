// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geodatabase;
namespace ESRI.ArcGIS.Carto
{

    public interface IStandaloneTable
    {
        string Name { get; set; }
        ITable Table { get; set; }
        bool Valid { get; }
    }
}
