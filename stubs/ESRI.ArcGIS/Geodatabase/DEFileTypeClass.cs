// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Geodatabase
{
    public class DEFileTypeClass : GPDataTypeBase
    {
        public override string Name
        {
            get { return "DEFile"; }
        }

        protected override IGPValue NewValue()
        {
            return new DEFileClass();
        }
    }
}
