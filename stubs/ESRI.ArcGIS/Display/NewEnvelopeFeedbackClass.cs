// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Display
{
    /// <summary>
    /// The rubber-band rectangle dragged with the mouse: Start takes the corner, MoveTo the
    /// opposite corner, Stop gives the envelope of the two (null if never started).
    /// </summary>
    public class NewEnvelopeFeedbackClass : INewEnvelopeFeedback
    {
        private IPoint _start;
        private IPoint _current;

        public IScreenDisplay Display { get; set; }

        public void Start(IPoint point)
        {
            _start = point;
            _current = point;
        }

        public void MoveTo(IPoint point)
        {
            _current = point;
        }

        public IEnvelope Stop()
        {
            if (_start == null)
                return null;
            var envelope = new EnvelopeClass();
            envelope.PutCoords(System.Math.Min(_start.X, _current.X), System.Math.Min(_start.Y, _current.Y),
                System.Math.Max(_start.X, _current.X), System.Math.Max(_start.Y, _current.Y));
            envelope.SpatialReference = _start.SpatialReference;
            _start = null;
            _current = null;
            return envelope;
        }
    }
}
