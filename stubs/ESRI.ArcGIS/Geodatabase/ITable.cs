// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface ITable : IClass
    {
        IRow CreateRow();
        IRowBuffer CreateRowBuffer();
        void DeleteSearchedRows(IQueryFilter queryFilter);
        IRow GetRow(int OID);
        ICursor GetRows(object oids, bool recycling);
        ICursor Insert(bool useBuffering);
        int RowCount(IQueryFilter queryFilter);
        ICursor Search(IQueryFilter queryFilter, bool recycling);
        ISelectionSet Select(IQueryFilter queryFilter, esriSelectionType selType, esriSelectionOption selOption, IWorkspace selectionContainer);
        ICursor Update(IQueryFilter queryFilter, bool Recycling);
        void UpdateSearchedRows(IQueryFilter queryFilter, IRowBuffer buffer);
    }
}
