/*
 * Erode, Dilate, Open and Close choose the operation for IImage.Morphology.
 */
namespace Belsarel.VI.Core.Data
{
    public enum MorphologyType
    {
        Erode,
        Dilate,
        Open,
        Close
    }
}
