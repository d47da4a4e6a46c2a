/*
 * Chooses ORB keypoint scoring; Harris, the zero value, is the descriptor default.
 */
namespace Belsarel.VI.Core.Data
{
    public enum ORBScoreType
    {
        Harris,
        Fast
    }
}
