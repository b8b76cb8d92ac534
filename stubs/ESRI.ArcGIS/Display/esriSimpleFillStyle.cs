// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Display
{
    public enum esriSimpleFillStyle
    {
        esriSFSSolid = 0,
        esriSFSNull = 1,
        esriSFSHollow = 1,
        esriSFSHorizontal = 2,
        esriSFSVertical = 3,
        esriSFSForwardDiagonal = 4,
        esriSFSBackwardDiagonal = 5,
        esriSFSCross = 6,
        esriSFSDiagonalCross = 7
    }
}
