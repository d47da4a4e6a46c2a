/*
 * Resize interpolation modes; NearestNeighbor and Lanczos are aliases, and Normal is 3.
 */
namespace Belsarel.VI.Core.Data
{
    public enum ResizeMode
    {
        Linear,
        Lanczos4,
        Nearest,
        NearestNeighbor = Nearest,
        Lanczos = Lanczos4,
        Normal = 3,
    }
}
