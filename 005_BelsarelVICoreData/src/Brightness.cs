namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// 輝度情報
    /// </summary>
    public class Brightness
    {
        /// <summary>
        /// 最小値
        /// </summary>
        public double? MinValue { get; set; }

        /// <summary>
        /// 最大値
        /// </summary>
        public double? MaxValue { get; set; }

        /// <summary>
        /// 平均値
        /// </summary>
        public double? AverageValue { get; set; }

        /// <summary>
        /// 中央値
        /// </summary>
        public double? MedianValue { get; set; }

        /// <summary>
        /// 初期化する
        /// </summary>
        public Brightness()
        {
        }

        /// <summary>
        /// Each value is nullable, so copying keeps unset statistics unset.
        /// </summary>
        private Brightness(Brightness brightness)
        {
            MinValue = brightness.MinValue;
            MaxValue = brightness.MaxValue;
            AverageValue = brightness.AverageValue;
            MedianValue = brightness.MedianValue;
        }

        /// <summary>
        /// コピーを作成する
        /// </summary>
        public Brightness Clone()
        {
            // The copy is independent, since all fields are nullable values.
            return new Brightness(this);
        }
    }
}
