// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Geoprocessing
{
    public class GPTableViewTypeClass : GPDataTypeBase
    {
        public override string Name
        {
            get { return "GPTableView"; }
        }

        protected override IGPValue NewValue()
        {
            return new GPTableViewClass();
        }
    }
}
