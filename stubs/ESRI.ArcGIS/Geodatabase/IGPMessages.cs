// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IGPMessages
    {
        ESRI.ArcGIS.esriSystem.IArray Messages { get; }
        int Count { get; }
        IGPMessage GetMessage(int index);
        esriGPMessageType MaxSeverity { get; }
        void Add(IGPMessage message);
        void AddMessage(string message);
        void AddWarning(string message);
        void AddError(int errorCode, string message);
        void AddAbort(string message);
        void Replace(int index, IGPMessage message);
        void ReplaceMessage(int index, string message);
        void ReplaceWarning(int index, string message);
        void ReplaceError(int index, int errorCode, string message);
        void Clear();
        void Remove(int index);
    }
}
