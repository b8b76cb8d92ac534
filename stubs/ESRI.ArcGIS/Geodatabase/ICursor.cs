// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface ICursor
    {
        IFields Fields { get; }
        int FindField(string name);
        IRow NextRow();
        object InsertRow(IRowBuffer buffer);
        void UpdateRow(IRow row);
        void DeleteRow();
        void Flush();
    }
}
