// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.GeoDatabaseUI;
namespace ESRI.ArcGIS.ArcMapUI
{

    public interface ITableWindow3
    {
        IApplication Application { get; set; }
        ILayer Layer { get; set; }
        IStandaloneTable StandaloneTable { get; set; }
        ITable Table { get; set; }
        ITableControl TableControl { get; }
        ISelectionSet SelectionSet { get; set; }
        bool ShowSelected { get; set; }
        esriTableSelectionActions TableSelectionAction { get; set; }
        bool IsVisible { get; }
        ITableWindow3 ActiveTableWindow { get; }
        void Show(bool show);
        void Refresh();
        object FindViaLayer(ILayer layer);
        void FindOpenTableWindows(out ESRI.ArcGIS.esriSystem.ISet tableWindows);
    }
}
