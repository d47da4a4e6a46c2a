/*
 * Names the four corners of a rectangle, with None as the zero default.
 */
namespace Belsarel.VI.Core.Data
{
   public enum CornerPosition
    {
        None = 0,
        TopLeft = 1,
        TopRight =2,
        BottomLeft = 3,
        BottomRight = 4
    }
}
