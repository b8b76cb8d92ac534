// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public class GPStringClass : GPValueBase, IGPString
    {
        public override IGPDataType DataType
        {
            get { return new GPStringTypeClass(); }
        }

        public string Value
        {
            get { return GetAsText(); }
            set { SetText(value); }
        }
    }
}
