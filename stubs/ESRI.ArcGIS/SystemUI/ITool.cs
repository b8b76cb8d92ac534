// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.SystemUI
{
    public interface ITool
    {
        int Cursor { get; }
        bool Deactivate();
        bool OnContextMenu(int x, int y);
        void OnDblClick();
        void OnKeyDown(int keyCode, int shift);
        void OnKeyUp(int keyCode, int shift);
        void OnMouseDown(int button, int shift, int x, int y);
        void OnMouseMove(int button, int shift, int x, int y);
        void OnMouseUp(int button, int shift, int x, int y);
        void Refresh(int hdc);
    }
}
