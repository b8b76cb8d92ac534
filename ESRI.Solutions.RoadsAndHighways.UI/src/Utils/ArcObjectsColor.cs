/*
 * Builds ArcObjects RGB colors from System.Drawing colors and exposes a fixed palette of them.
 * Each palette entry is a static field, created once when the class is first used and shared by
 * all callers.
 */
using System.Drawing;
using ESRI.ArcGIS.Display;

namespace ESRI.Solutions.RoadsAndHighways.UI.Utils
{
  /// <summary>
  /// Contains colors used for screen and host object drawing purposes.
  /// </summary>
  public static class ArcObjectsColor
  {
    /// <summary>
    /// Copies only the red, green and blue channels, so the alpha of inColor is dropped. For
    /// example, Color.Red gives 255, 0, 0 with Windows dithering turned on.
    /// </summary>
    public static IRgbColor CreateArcObjectsColor(Color inColor)
    {
      return new RgbColorClass { Red = inColor.R, Green = inColor.G, Blue = inColor.B, UseWindowsDithering = true };
    }

    public static readonly IRgbColor RgbColorRed = CreateArcObjectsColor(Color.Red);
    public static readonly IRgbColor ColorLawnGreen = CreateArcObjectsColor(Color.LawnGreen);
    public static readonly IRgbColor RgbColorBlue = CreateArcObjectsColor(Color.Blue);
    public static readonly IRgbColor RgbColorCyan = CreateArcObjectsColor(Color.Cyan);
    public static readonly IRgbColor RgbColorLightGreen = CreateArcObjectsColor(Color.LightGreen);
    public static readonly IRgbColor RgbColorGreen = CreateArcObjectsColor(Color.Green);
    public static readonly IRgbColor RgbColorViolet = CreateArcObjectsColor(Color.Violet);
    public static readonly IRgbColor RgbColorDarkViolet = CreateArcObjectsColor(Color.DarkViolet);
    public static readonly IRgbColor RgbColorLightBlue = CreateArcObjectsColor(Color.LightBlue);
    public static readonly IRgbColor RgbColorDarkBlue = CreateArcObjectsColor(Color.DarkBlue);
    public static readonly IRgbColor RgbColorYellow = CreateArcObjectsColor(Color.Yellow);

    /// <summary>
    /// Set from raw channel values instead of a named Color. Like the other fields it is one shared
    /// mutable object, so changing its channels affects every user.
    /// </summary>
    public static readonly IRgbColor RgbColorPink = new RgbColorClass
    {
      Red = 255,
      Green = 128,
      Blue = 255,
      UseWindowsDithering = true
    };
  }
}
