// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Carto
{
    public interface ILegendInfo
    {
        int LegendGroupCount { get; }
        ILegendGroup get_LegendGroup(int index);
    }
}
