// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Geoprocessing
{
    public class GPTableViewClass : GPDataValueBase
    {
        public override IGPDataType DataType
        {
            get { return new GPTableViewTypeClass(); }
        }
    }
}
