// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public class GPBooleanTypeClass : GPDataTypeBase
    {
        public override string Name
        {
            get { return "GPBoolean"; }
        }

        protected override IGPValue NewValue()
        {
            return new GPBooleanClass();
        }
    }
}
