/*
 * Lists how calibration points are handled during cartographic realignment, with alias names for
 * the first two values.
 */
namespace ESRI.Solutions.RoadsAndHighways.UI.Listeners
{
    internal enum CartoRealignmentCalibrationPointUpdateMethod
    {
        ProportionalSnap,
        Delete,
        Unknown,
        // Other names of the first two.
        UpdateCalibrationPointLocation = ProportionalSnap,
        RetireCalibrationPoint = Delete,
    }
}
