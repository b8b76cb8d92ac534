// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Framework
{
    /// <summary>
    /// Sets the host's mouse cursor; remembers the last one set.
    /// </summary>
    public class MouseCursorClass : IMouseCursor
    {
        public object Cursor { get; private set; }

        public void SetCursor(object cursor)
        {
            Cursor = cursor;
        }
    }
}
