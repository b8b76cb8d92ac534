// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>A table data element: its catalog path, and the table when made from one.</summary>
    public class DETableClass : GPDataValueBase
    {
        public override IGPDataType DataType
        {
            get { return new DETableTypeClass(); }
        }
    }
}
