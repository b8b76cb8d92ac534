// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IGPMultiValue
    {
        IGPDataType MemberDataType { get; set; }
        int Count { get; }
        IGPValue get_Value(int index);
        void AddValue(IGPValue value);
        void Clear();
    }
}
