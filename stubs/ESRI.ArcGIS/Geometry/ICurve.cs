// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geometry
{
    /// <summary>
    /// Unlike ArcObjects' ICurve, this stub declares no QueryTangent or QueryNormal.
    /// </summary>
    public interface ICurve : IGeometry
    {
        double Length { get; }
        IPoint FromPoint { get; set; }
        IPoint ToPoint { get; set; }
        bool IsClosed { get; }
        void ReverseOrientation();
        void QueryPoint(esriSegmentExtension extension, double distanceAlongCurve, bool asRatio, IPoint outPoint);
        void QueryPointAndDistance(esriSegmentExtension extension, IPoint inPoint, bool asRatio, IPoint outPoint, ref double distanceAlongCurve, ref double distanceFromCurve, ref bool bRightSide);
        void GetSubcurve(double fromDistance, double toDistance, bool asRatio, out ICurve outSubcurve);
        void QueryFromPoint(IPoint from);
        void QueryToPoint(IPoint to);
    }
}
