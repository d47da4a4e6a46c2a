/*
 * Names four diffusivity kinds; the last four names are aliases that share the first four's
 * values.
 */
namespace Belsarel.VI.Core.Data
{
    public enum KAZEDiffusivityType
    {
        DiffPmG1,
        DiffPmG2,
        DiffWeickert,
        DiffCharbonnier,
        PM_G1 = DiffPmG1,
        PM_G2 = DiffPmG2,
        Weickert = DiffWeickert,
        Charbonnier = DiffCharbonnier,
    }
}
