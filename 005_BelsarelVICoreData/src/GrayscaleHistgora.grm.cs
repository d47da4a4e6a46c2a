/*
 * Builds a single-channel histogram: the first constructor checks that the image has one channel
 * and then calls Create, which asks the image for a 256-bin histogram and stores it under the
 * Grayscale key of the inherited HistogramDictionary. The second constructor hands an already
 * computed dictionary to the base class instead of computing anything.
 */
using System;
using System.Collections.Generic;

namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// グレースケールのヒストグラムクラスです。
    /// </summary>
    public class GrayscaleHistogram : Histogram
    {
        // グレースケール画像作成で利用する定数
        private const int BinNumber = 256;
        /// <summary>
        /// These values are passed unchanged to CreateHistogram: 256 bins over the range 0 to 256,
        /// and an Accumulate value of 0.
        /// </summary>
        private const float MinRange = 0.0f;
        private const float MaxRange = 256.0f;
        private const int Accumulate = 0;

        /// <summary>
        /// グレースケール画像からヒストグラムクラスを作成
        /// します。
        /// </summary>
        /// <param name="grayscaleImage">グレースケール画像</param>
        /// <param name="maskImage">マスク画像</param>
        public GrayscaleHistogram(IImage grayscaleImage, IImage maskImage = null)
            : base(HistogramType.Grayscale)
        {
            // グレースケール画像でない場合
            if (grayscaleImage?.ChannelNum != 1)
            {
                // A null image also lands here, since a null ChannelNum is not equal to 1, so both
                // a null image and a multi-channel image raise ArgumentNullException.
                throw new ArgumentNullException(nameof(grayscaleImage));
            }

            Create(grayscaleImage, maskImage);
        }

        /// <summary>
        /// ヒストグラムの辞書からグレースケールヒストグラムの
        /// インスタンスを作成します。
        /// </summary>
        /// <param name="histogramDictionary"></param>
        public GrayscaleHistogram(
            Dictionary<HistogramColorType,IImage> histogramDictionary)
            : base(HistogramType.Grayscale, histogramDictionary)
        {
        }

        /// <summary>
        /// ヒストグラムデータを作成します。
        /// </summary>
        /// <param name="image">画像</param>
        /// <param name="maskImage">マスク画像</param>
        public override sealed void Create(IImage image, IImage maskImage = null)
        {
            if (image == null)
            {
                throw new ArgumentNullException(nameof(image));
            }

            // グレースケールのヒストグラムを作成
            IImage hist = image.CreateHistogram(BinNumber, MinRange,
                MaxRange, Accumulate, maskImage);

            HistogramDictionary.Add(HistogramColorType.Grayscale, hist);
        }
    }
}
