// Stand-in for the outside SPS.UI library (ShapeRoutines), which cannot be had.
using System.Drawing;

namespace SPS.UI
{
  public static class ShapeRoutines
  {
    /// <summary>True for a rectangle with no area.</summary>
    public static bool ZeroVolume(Rectangle Rectangle)
    {
      return Rectangle.Width <= 0 || Rectangle.Height <= 0;
    }
  }
}
