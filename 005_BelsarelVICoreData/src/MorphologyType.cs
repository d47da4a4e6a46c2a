/*
 * Morphology operations: erode, dilate, and the combined open and close.
 */
namespace Belsarel.VI.Core.Data
{
    public enum MorphologyType
    {
        Erode,
        Dilate,
        Open,
        Close,
    }
}
