// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.SystemUI
{
    public interface IOperationStack
    {
        int Count { get; }
        IOperation UndoOperation { get; }
        IOperation RedoOperation { get; }
        void Remove(int index);
        IOperation this[int index] { get; }
    }
}
