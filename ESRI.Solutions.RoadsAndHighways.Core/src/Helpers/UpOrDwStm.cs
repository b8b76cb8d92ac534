/*
 * Holds a direction value of Up (0), Down (1) or Unk (2).
 */
namespace ESRI.Solutions.RoadsAndHighways.Core.Helpers
{
  public enum UpOrDwStm
  {
    Up = 0,
    Down = 1,
    Unk = 2
  }
}
