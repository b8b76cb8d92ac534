// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.esriSystem
{
    /// <summary>
    /// Cancel tracker that also serves as its own step progressor (as the one handed to a tool's
    /// Execute does). Continue answers false once Cancel has been called, until Reset.
    /// </summary>
    public class CancelTrackerClass : ITrackCancel, IStepProgressor
    {
        private bool _cancelled;

        public bool Continue()
        {
            return !_cancelled;
        }

        public void Cancel()
        {
            _cancelled = true;
        }

        public void Reset()
        {
            _cancelled = false;
        }

        public IProgressor Progressor { get; set; }

        public string Message { get; set; }
        public int MinRange { get; set; }
        public int MaxRange { get; set; }
        public int StepValue { get; set; } = 1;
        public int Position { get; set; }

        public int OffsetPosition(int offsetValue)
        {
            int old = Position;
            Position += offsetValue;
            return old;
        }

        public void Show()
        {
        }

        public void Step()
        {
            Position += StepValue;
        }

        public void Hide()
        {
        }
    }
}
