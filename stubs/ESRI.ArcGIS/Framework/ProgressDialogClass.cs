// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.esriSystem;
namespace ESRI.ArcGIS.Framework
{

    /// <summary>
    /// The host's progress dialog: keeps its texts, range and position; showing it draws nothing.
    /// </summary>
    public class ProgressDialogClass : IProgressDialog2, IStepProgressor
    {
        public bool CancelEnabled { get; set; }
        public string Description { get; set; }
        public string Title { get; set; }
        public esriProgressAnimationTypes Animation { get; set; }
        public bool Visible { get; private set; }
        public void ShowDialog() { Visible = true; }
        public void HideDialog() { Visible = false; }

        public string Message { get; set; }
        public int MinRange { get; set; }
        public int MaxRange { get; set; }
        public int StepValue { get; set; }
        public int Position { get; set; }
        public int OffsetPosition(int offsetValue)
        {
            int old = Position;
            Position += offsetValue;
            return old;
        }
        public void Show() { Visible = true; }
        public void Step() { Position += StepValue; }
        public void Hide() { Visible = false; }
    }
}
