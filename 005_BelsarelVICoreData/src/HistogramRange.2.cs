/*
 * Scores a one-column histogram image by the share of its total that falls inside, or outside, a
 * band of rows given as fractions of the image height, and compares that share to a threshold.
 * CalcScore produces the ratio and CheckScore tests it against RateBorder. Both read properties
 * that callers can change at any time through the public setters.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// ヒストグラム範囲のデータクラスです。
    /// </summary>
    [Serializable]
    [DataContract]
    public class HistogramRange
    {
        // 範囲始点
        private double _MinBorder;

        // 範囲終点
        private double _MaxBorder;

        // 範囲外の割合をスコアに利用するか
        private bool _IsOutRange;

        // スコア割合
        private double _RateBorder;

        /// <summary>
        /// 範囲始点を取得、設定します。
        /// </summary>
        [DataMember(Name = "minBorder")]
        public double MinBorder
        {
            get { return _MinBorder; }
            set { _MinBorder = value; }
        }

        /// <summary>
        /// 範囲終点を取得、設定します。
        /// </summary>
        [DataMember(Name = "maxBorder")]
        public double MaxBorder
        {
            get { return _MaxBorder; }
            set { _MaxBorder = value; }
        }

        /// <summary>
        /// 範囲外の割合をスコアに利用するかを取得、設定します。
        /// </summary>
        [DataMember(Name = "isOutRange")]
        public bool IsOutRange
        {
            get { return _IsOutRange; }
            set { _IsOutRange = value; }
        }

        /// <summary>
        /// スコア割合を取得、設定します。
        /// </summary>
        [DataMember(Name = "rateBorder")]
        public double RateBorder
        {
            get { return _RateBorder; }
            set { _RateBorder = value; }
        }

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        /// <param name="minBorder">範囲始点</param>
        /// <param name="maxBorder">範囲終点</param>
        /// <param name="isOutRange">範囲外の割合をスコアに利用するか</param>
        /// <param name="rateBorder">スコア割合</param>
        public HistogramRange(
            double minBorder, double maxBorder, bool isOutRange, double rateBorder)
        {
            _MinBorder = minBorder;
            _MaxBorder = maxBorder;
            _IsOutRange = isOutRange;
            _RateBorder = rateBorder;
        }

        /// <summary>
        /// スコアを計算します。
        /// </summary>
        /// <param name="histogramData">ヒストグラムデータ</param>
        public double CalcScore(IImage histogramData)
        {
            if(histogramData == null)
            {
                throw new ArgumentNullException(nameof(histogramData));
            }
            int height = histogramData.Height;
            double sum = histogramData.Sum(); // ヒストグラム全体の値の合計

            // MinBorder and MaxBorder are fractions of the height, and the casts truncate: with
            // height 256, MinBorder 0.25 and MaxBorder 0.5, rangeTop is 64 and rangeBottom is 128
            // - 64 = 64, a row count rather than a row index.
            int rangeTop = (int)(height * this.MinBorder);
            int rangeBottom = (int)(height * this.MaxBorder) - rangeTop;

            // Zero rows or a zero RateBorder returns a score of 0 without cropping.
            if(rangeBottom == 0 || this.RateBorder == 0)
            {
                return 0;
            }

            double rangeSumScore;
            // The cropped region is disposed when the using block ends, after its sum has been
            // taken.
            using(IImage region = histogramData.Crop(0, rangeTop, 1, rangeBottom))
            {
                rangeSumScore = region.Sum(); // 範囲内の値の合計

                // 割合で利用するプロパティが範囲外を指定されている場合
                if(_IsOutRange)
                {
                    // With a total of 1000 and 300 inside the band, the in-range score is 0.3 and
                    // the out-of-range score is 0.7.
                    rangeSumScore = sum - rangeSumScore; // 範囲外の値の合計を割合計算で使用する
                }
                return (rangeSumScore / sum); // 範囲内、もしくは範囲外の値の割合
            }
        }

        /// <summary>
        /// 指定のヒストグラムスコアが割合を超えているかを確認します。
        /// </summary>
        /// <param name="score">ヒストグラムスコア</param>
        /// <returns>検査結果</returns>
        public bool CheckScore(double score)
        {
            // The comparison is inclusive, so a score of 0.3 passes a RateBorder of 0.3, and the 0
            // that CalcScore returns for a zero RateBorder passes as well.
            return score >= this.RateBorder;
        }
    }
}
