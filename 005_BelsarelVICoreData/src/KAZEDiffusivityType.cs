namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// Diffusion functions for AKAZE, with DiffPmG2 as the default used by IImage.
    /// </summary>
    public enum KAZEDiffusivityType
    {
        DiffPmG1,
        DiffPmG2,
        DiffWeickert,
        DiffCharbonnier
    }
}
