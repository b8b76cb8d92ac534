// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IDatasetAnalyze
    {
        int AllowableComponents { get; }
        void Analyze(int tableComponents);
    }
}
