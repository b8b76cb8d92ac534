// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    public interface IEnumSegment
    {
        void Next(out ISegment outSegment, ref int outPartIndex, ref int segmentIndex);
        void Previous(out ISegment outSegment, ref int outPartIndex, ref int segmentIndex);
        void Reset();
        void ResetToEnd();
        void SetAt(int iPart, int iSegment);
        void Skip(int numSegments);
    }
}
