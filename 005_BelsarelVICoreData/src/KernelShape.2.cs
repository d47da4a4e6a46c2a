/*
 * Lists kernel shapes Rect, Ellipse and Cross, with Rect as the zero default.
 */
namespace Belsarel.VI.Core.Data
{
    public enum KernelShape
    {
        Rect,
        Ellipse,
        Cross
    }
}
