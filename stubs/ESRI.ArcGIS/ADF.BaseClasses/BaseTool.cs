// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Windows.Forms;
using ESRI.ArcGIS.SystemUI;
namespace ESRI.ArcGIS.ADF.BaseClasses
{

    /// <summary>
    /// Base of the host's map tools: a command that also takes the mouse and keys on the map.
    /// </summary>
    public abstract class BaseTool : BaseCommand, ITool
    {
        protected Cursor m_cursor;
        protected int m_deactivate = -1;

        public virtual int Cursor { get { return m_cursor == null ? 0 : m_cursor.Handle.ToInt32(); } }
        public virtual bool Deactivate() { return true; }
        public virtual bool OnContextMenu(int x, int y) { return false; }
        public virtual void OnDblClick() { }
        public virtual void OnKeyDown(int keyCode, int shift) { }
        public virtual void OnKeyUp(int keyCode, int shift) { }
        public virtual void OnMouseDown(int button, int shift, int x, int y) { }
        public virtual void OnMouseMove(int button, int shift, int x, int y) { }
        public virtual void OnMouseUp(int button, int shift, int x, int y) { }
        public virtual void Refresh(int hdc) { }
    }
}
