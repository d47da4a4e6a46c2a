/*
 * Builds three histograms from one image, for channels 0, 1 and 2, each with 256 bins over 0 to
 * 256. They are stored under the Hue, Saturation and Value keys of the base dictionary. Unlike the
 * grayscale version, the image constructor does not check the channel count; it only rejects a
 * null image inside Create. The dictionary constructor adopts existing data for Clone.
 * CreateHueHistogramImage renders one stored histogram with a hue-coloured style.
 */
namespace Belsarel.VI.Core.Data
{
    public class HSVHistogram
        : Histogram
    {
        private const int BinCount = 256;
        private const float Min = 0.0f;
        private const float Max = 256.0f;

        /// <summary>
        /// Channel 0 is read as Hue, 1 as Saturation and 2 as Value, the order CreateHSVImage
        /// (BGR2HSV) gives.
        /// </summary>
        private const int Channel_Value = 2;
        private const int Channel_Hue = 0;
        private const int Channel_Saturation = 1;

        public HSVHistogram(IImage image, IImage maskImage = null)
            : base(HistogramType.HSV)
        {
            this.Create(image, maskImage);
        }

        public HSVHistogram(System.Collections.Generic.Dictionary<HistogramColorType, IImage> histogramDictionary)
            : base(HistogramType.HSV, histogramDictionary)
        {
        }

        /// <summary>
        /// ヒストグラムを作成する
        /// </summary>
        public sealed override void Create(IImage image, IImage maskImage = null)
        {
            if (image == null)
            {
                throw new System.ArgumentNullException(nameof(image));
            }

            // All three channels use the same bin count and range, so each bin has a width of 1 in
            // every histogram.
            IImage hueHistogram = image.CreateHistogram(BinCount, Min, Max, Channel_Hue, maskImage);
            this.HistogramDictionary.Add(HistogramColorType.Hue, hueHistogram);

            IImage saturationHistogram = image.CreateHistogram(BinCount, Min, Max, Channel_Saturation, maskImage);
            this.HistogramDictionary.Add(HistogramColorType.Saturation, saturationHistogram);

            IImage valueHistogram = image.CreateHistogram(BinCount, Min, Max, Channel_Value, maskImage);
            // Every Add throws on an existing key, so calling Create a second time fails at the
            // Hue entry before anything is overwritten.
            this.HistogramDictionary.Add(HistogramColorType.Value, valueHistogram);
        }

        /// <summary>
        /// 色相のヒストグラムを作成する
        /// </summary>
        public IImage CreateHueHistogramImage(HistogramColorType histogramColorType, System.Drawing.Color backgroundColor)
        {
            // Any key already in the dictionary is accepted, not only Hue. A missing key throws
            // KeyNotFoundException carrying the key's name.
            if (!this.HistogramDictionary.ContainsKey(histogramColorType))
            {
                throw new System.Collections.Generic.KeyNotFoundException(histogramColorType.ToString());
            }
            else
            {
                return this.HistogramDictionary[histogramColorType].CreateHueHistogramImage(backgroundColor);
            }
        }
    }
}
