// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Geodatabase
{
    public class DEFileClass : GPDataValueBase
    {
        public override IGPDataType DataType
        {
            get { return new DEFileTypeClass(); }
        }
    }
}
