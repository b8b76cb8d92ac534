// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Display
{
    public interface ISimpleLineDecorationElement : ILineDecorationElement
    {
        IMarkerSymbol MarkerSymbol { get; set; }
        int PositionCount { get; }
        double get_Position(int index);
        void AddPosition(double position);
    }
}
