/*
 * Two-valued direction, Upstream as 0 and Downstream as 1, with no unknown value.
 */
namespace ESRI.Solutions.RoadsAndHighways.Core.Helpers
{
  public enum UpstreamOrDownstream
  {
    Upstream = 0,
    Downstream = 1
  }
}
