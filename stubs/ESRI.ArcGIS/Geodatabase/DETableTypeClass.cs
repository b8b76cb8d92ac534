// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public class DETableTypeClass : GPDataTypeBase
    {
        public override string Name
        {
            get { return "DETable"; }
        }

        protected override IGPValue NewValue()
        {
            return new DETableClass();
        }
    }
}
