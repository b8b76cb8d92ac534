// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Geoprocessing
{
    public interface IGPCodedValueDomain
    {
        int CodeCount { get; }
        IGPValue get_Value(int index);
        string get_Name(int index);
        void AddCode(IGPValue value, string name);
        void AddStringCode(string value, string name);
        IGPValue FindValue(string name);
        string FindName(string value);
        void Empty();
    }
}
