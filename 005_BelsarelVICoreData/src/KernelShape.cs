/*
 * Kernel shapes for morphology; Elliptic is an alias with Ellipse's value.
 */
namespace Belsarel.VI.Core.Data
{
    public enum KernelShape
    {
        Rect,
        Ellipse,
        Cross,
        Elliptic = Ellipse,
    }
}
