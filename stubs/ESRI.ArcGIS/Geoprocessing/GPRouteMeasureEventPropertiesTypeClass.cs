// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Geoprocessing
{
    public class GPRouteMeasureEventPropertiesTypeClass : GPDataTypeBase
    {
        public override string Name
        {
            get { return "GPRouteMeasureEventProperties"; }
        }

        protected override IGPValue NewValue()
        {
            return new GPRouteMeasureEventPropertiesClass();
        }
    }
}
