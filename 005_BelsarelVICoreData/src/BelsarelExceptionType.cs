/*
 * Lists the kinds of failure the data layer can report, with None as the zero default value;
 * adding a member mid-list shifts the numbers of those after it.
 */
namespace Belsarel.VI.Core.Data
{
    public enum BelsarelExceptionType
    {
        None,
        PredictionChannelMismatch,
        CaptureDelay,
        CalculateFailure,
        TrainingError,
        CUDAOutOfMemoryError,
        ScriptTaskError,
        TrainingChannelMismatchError,
        VersionCompatibleError,
        TrainingGradientError
    }
}
