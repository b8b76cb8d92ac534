// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Framework;
namespace ESRI.ArcGIS.ArcMapUI
{

    public interface IMxDocument : IDocument
    {
        IMap FocusMap { get; set; }
        IActiveView ActiveView { get; set; }
        IMaps Maps { get; }
        ILayer SelectedLayer { get; }
        object SelectedItem { get; }
        void UpdateContents();
        object ContextItem { get; set; }
        double SearchTolerance { get; set; }
        int SearchTolerancePixels { get; set; }
        ESRI.ArcGIS.SystemUI.IOperationStack OperationStack { get; }
    }
}
