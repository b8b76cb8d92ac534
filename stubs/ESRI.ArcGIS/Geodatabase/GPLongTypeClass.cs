// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public class GPLongTypeClass : GPDataTypeBase
    {
        public override string Name
        {
            get { return "GPLong"; }
        }

        protected override IGPValue NewValue()
        {
            return new GPLongClass();
        }
    }
}
