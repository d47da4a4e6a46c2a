/*
 * Lists the interpolation choices for resizing; Linear, the zero value, is IImage's default.
 */
namespace Belsarel.VI.Core.Data
{
    public enum ResizeMode
    {
        Linear,
        Lanczos4,
        Nearest
    }
}
