// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface ISelectionSet
    {
        int Count { get; }
        IEnumIDs IDs { get; }
        ESRI.ArcGIS.esriSystem.IName FullName { get; }
        ITable Target { get; }
        void Add(int OID);
        void AddList(int Count, ref int OIDList);
        void Search(IQueryFilter QueryFilter, bool Recycling, out ICursor Cursor);
        ISelectionSet Select(IQueryFilter QueryFilter, esriSelectionType selType, esriSelectionOption selOption, IWorkspace selectionContainer);
    }
}
