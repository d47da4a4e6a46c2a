/*
 * Names four roundness center methods; the four long names are aliases sharing the short names'
 * values.
 */
namespace Belsarel.VI.Core.Data
{
    public enum RoundnessCenterType
    {
        MZC,
        LSC,
        MIC,
        MCC,
        OuterCircumscribedCircleCenter = MZC,
        LeastSquaresCircleCenter = LSC,
        MaximumInscribedCircle = MIC,
        MinimumCircumscribedCircle = MCC,
    }
}
