// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    public interface IConstructCurve
    {
        void ConstructOffset(IPolycurve inCurve, double offset, ref object constructOffsetEnum, object bevelRatio);
        void ConstructOffset(IPolycurve inCurve, double offset, object constructOffsetEnum, object bevelRatio);
    }
}
