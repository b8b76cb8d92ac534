// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IWorkspaceEdit
    {
        void StartEditing(bool withUndoRedo);
        void StopEditing(bool saveEdits);
        void StartEditOperation();
        void StopEditOperation();
        void AbortEditOperation();
        bool IsBeingEdited();
        void UndoEditOperation();
        void RedoEditOperation();
        void HasEdits(ref bool pHasEdits);
        void HasUndos(ref bool pHasUndos);
        void HasRedos(ref bool pHasRedos);
        void EnableUndoRedo();
        void DisableUndoRedo();
    }
}
