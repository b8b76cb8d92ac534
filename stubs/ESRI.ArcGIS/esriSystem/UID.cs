// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.esriSystem
{
    /// <summary>
    /// A class identifier (a GUID or ProgID string) with an optional subtype. The parts both create
    /// it as <c>new UID()</c> and assign <c>new UIDClass()</c> to it, so UIDClass derives from it.
    /// </summary>
    public class UID : IUID
    {
        public object Value { get; set; }
        public int SubType { get; set; }
    }
}
