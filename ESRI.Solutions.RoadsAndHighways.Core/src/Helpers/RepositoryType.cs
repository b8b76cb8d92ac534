namespace ESRI.Solutions.RoadsAndHighways.Core.Helpers
{
  /// <summary>
  /// No explicit values, so members are numbered 0, 1, 2 by position; inserting or reordering
  /// shifts every later number.
  /// </summary>
  public enum RepositoryType
  {
    Centerline,
    CenterlineSequence,
    CalibrationPoint,
    // Other names of the centerline and centerline sequence repositories.
    CenterlineRoute = Centerline,
    CenterlineSegment = CenterlineSequence
  }
}
