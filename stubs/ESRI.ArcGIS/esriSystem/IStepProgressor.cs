// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.esriSystem
{
    public interface IStepProgressor
    {
        string Message { get; set; }
        int MinRange { get; set; }
        int MaxRange { get; set; }
        int StepValue { get; set; }
        int Position { get; set; }
        int OffsetPosition(int offsetValue);
        void Show();
        void Step();
        void Hide();
    }
}
