/*
 * Classes a shape's length as unknown, two-dimensional or one of three three-dimensional kinds,
 * each with a localized description under the matching resource key in Res.
 */
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using Res = ESRI.Solutions.RoadsAndHighways.Core.Properties.Resources;


namespace ESRI.Solutions.RoadsAndHighways.Core.Helpers
{
  public enum ShapeLengthType
  {
    [LocalizedDescription("Unknown", typeof(Res))]
    Unk = 0,
    [LocalizedDescription("TwoD", typeof(Res))]
    TwoD = 1,
    [LocalizedDescription("ThreeD", typeof(Res))]
    ThreeD = 2,
    [LocalizedDescription("ThreeDWithNaN", typeof(Res))]
    ThreeDWithNaN = 3,
    [LocalizedDescription("ThreeDAllZeros", typeof(Res))]
    ThreeDAllZeros = 4
  }
}
