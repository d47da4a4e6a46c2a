/*
 * Builds a one-channel histogram of 256 bins over 0 to 256 and stores it under the Grayscale key
 * of the base dictionary. The image constructor accepts only a non-null single-channel image. The
 * dictionary constructor adopts ready-made histogram data, which Clone uses.
 */
namespace Belsarel.VI.Core.Data
{
    public class GrayscaleHistogram
        : Histogram
    {
        private const int BinCount = 256;
        private const float Min = 0.0f;
        private const float Max = 256.0f;

        private const int Channel_Grayscale = 0;

        public GrayscaleHistogram(IImage grayscaleImage, IImage maskImage = null)
            : base(HistogramType.Grayscale)
        {
            // A null image, or one whose ChannelNum is not 1, falls through the empty branch to
            // the throw below. Both cases therefore raise ArgumentNullException.
            if (grayscaleImage == null || grayscaleImage.ChannelNum != 1)
            {
            }
            else
            {
                this.Create(grayscaleImage, maskImage);
                return;
            }
            throw new System.ArgumentNullException(nameof(grayscaleImage));
        }

        public GrayscaleHistogram(System.Collections.Generic.Dictionary<HistogramColorType, IImage> histogramDictionary)
            : base(HistogramType.Grayscale, histogramDictionary)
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

            // 256 bins across the span 0 to 256 gives each bin a width of 1.
            IImage grayscaleHistogram = image.CreateHistogram(BinCount, Min, Max, Channel_Grayscale, maskImage);
            // Dictionary.Add throws if a Grayscale entry already exists, so Create can run only
            // once per instance.
            this.HistogramDictionary.Add(HistogramColorType.Grayscale, grayscaleHistogram);
        }
    }
}
