/*
 * Serializable thresholds for scoring a histogram. MinBorder and MaxBorder pick a band of rows as
 * fractions of the histogram's height. IsOutRange switches the score to the rows outside that
 * band. RateBorder is the lowest share that passes. CalcScore returns the band's share of the
 * histogram total, and CheckScore compares a score with RateBorder.
 */
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Data
{
    [DataContract]
    [System.Serializable]
    public class HistogramRange
    {
        private double _MinBorder;

        [DataMember(Name = "minBorder")]
        public double MinBorder
        {
            get => this._MinBorder;
            set => this._MinBorder = value;
        }

        private double _MaxBorder;

        [DataMember(Name = "maxBorder")]
        public double MaxBorder
        {
            get => this._MaxBorder;
            set => this._MaxBorder = value;
        }

        private bool _IsOutRange;

        [DataMember(Name = "isOutRange")]
        public bool IsOutRange
        {
            get => this._IsOutRange;
            set => this._IsOutRange = value;
        }

        private double _RateBorder; // ピクセル数/面積の境界値

        [DataMember(Name = "rateBorder")]
        public double RateBorder
        {
            get => this._RateBorder;
            set => this._RateBorder = value;
        }

        public HistogramRange(double minBorder, double maxBorder, bool isOutRange, double rateBorder)
        {
            this._MinBorder = minBorder;
            this._MaxBorder = maxBorder;
            this._IsOutRange = isOutRange;
            this._RateBorder = rateBorder;
        }

        /// <summary>
        /// Returns a value in proportion to the total. A histogram whose sum is 0 gives 0/0, which
        /// is NaN, and CheckScore then returns false.
        /// </summary>
        public double CalcScore(IImage histogramData)
        {
            if (histogramData == null)
            {
                throw new System.ArgumentNullException(nameof(histogramData));
            }

            int height = histogramData.Height;
            double total = histogramData.Sum();
            // Both borders are truncated by the int cast. With height 256, MinBorder 0.25 and
            // MaxBorder 0.5, srcY is 64 and distHeight is 128 − 64 = 64, so rows 64 to 127 are
            // summed.
            int srcY = (int)(height * this.MinBorder);
            int distHeight = (int)(height * this.MaxBorder) - srcY;
            // An empty band combined with a zero RateBorder is scored as a full pass, 1, without
            // cropping.
            if (distHeight == 0 && this.RateBorder == 0d)
            {
                return 1d;
            }

            using (IImage cropData = histogramData.Crop(0, srcY, 1, distHeight))
            {
                double sum = cropData.Sum();
                if (this._IsOutRange)
                {
                    // For out-of-range scoring, subtracting the band's count from the total leaves
                    // the count outside it.
                    sum = total - sum; // 範囲外であれば総数から得る
                }

                return sum / total; // 総数と評価対象の割合を得る
            }
        }

        /// <summary>
        /// ヒストグラムのスコアを検査する
        /// </summary>
        public bool CheckScore(double score)
        {
            // Inclusive comparison: a score exactly equal to RateBorder passes.
            return score >= this.RateBorder;
        }
    }
}
