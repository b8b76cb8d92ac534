// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.SystemUI
{
    public interface ICommand
    {
        int Bitmap { get; }
        string Caption { get; }
        string Category { get; }
        bool Checked { get; }
        bool Enabled { get; }
        int HelpContextID { get; }
        string HelpFile { get; }
        string Message { get; }
        string Name { get; }
        string Tooltip { get; }
        void OnClick();
        void OnCreate(object hook);
    }
}
