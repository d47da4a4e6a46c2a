using System;
using System.Collections.Generic;
using Belsarel.VI.Core.Data;
using static Slnx.encrypt;

namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// RGB 히스토그램
    /// </summary>
    public class RGBHistogram : Histogram
    {
        #region 1. Define

        /// <summary>
        /// 히스토그램 Size
        /// </summary>
        private const int histSize = 256;

        /// <summary>
        /// 히스토그램 최솟값
        /// </summary>
        private const float rangeMin = 0.0f;

        /// <summary>
        /// 히스토그램 최댓값
        /// </summary>
        private const float rangeMax = 256f;

        /// <summary>
        /// Red Channel Index
        /// </summary>
        private const int red = 2;

        /// <summary>
        /// Green Channel Index
        /// </summary>
        private const int green = 1;

        /// <summary>
        /// Blue Channel Index
        /// </summary>
        private const int blue = 0;
        #endregion

        #region 2. Constructor

        /// <summary>
        /// 히스토그램을 생성한다.
        /// </summary>
        /// <param name="rgbImage">RGB 이미지</param>
        /// /// <param name="maskImage">마스크 이미지</param>
        public RGBHistogram(IImage rgbImage, IImage maskImage = null) : base(HistogramType.RGB)
        {
            // A null image fails this test as well, since a null ChannelNum never equals 3, so
            // null and non-three-channel images are rejected alike.
            if (rgbImage?.ChannelNum != 3)
            {
                throw new ArgumentNullException(fg("b46c12e0a5879aef997fd493cdb3c14ceef45776abb6cef3a69dc7edef1bdb0e"));
            }

            // Create is sealed, so this call from the constructor always runs this class's version
            // and cannot reach a subclass override.
            Create(rgbImage, maskImage);
        }

        /// <summary>
        /// 히스토그램을 생성한다.
        /// </summary>
        /// <param name="histogramDictionary">히스토그램 사전</param>
        public RGBHistogram(Dictionary<HistogramColorType, IImage> histogramDictionary)
            : base(HistogramType.RGB, histogramDictionary)
        {
        }
        #endregion

        #region 3. Override Methods

        /// <summary>
        /// 히스토그램을 생성한다.
        /// </summary>
        /// <param name="image">이미지</param>
        /// <param name="maskImage">마스크 이미지</param>
        public sealed override void Create(IImage image, IImage maskImage = null)
        {
            if (image == null)
            {
                throw new ArgumentNullException(fg("3ad92a62f64cc6685a1decd5d636991aa98e87a40aebb1e51e6f6716afad3b2b"));
            }

            // Red
            IImage newImageR = image.CreateHistogram(histSize, rangeMin, rangeMax, red, maskImage);
            // Dictionary.Add throws on a duplicate key, so calling Create again on an instance
            // that already holds histograms fails at this line.
            HistogramDictionary.Add(HistogramColorType.Red, newImageR);

            // Green
            IImage newImageG = image.CreateHistogram(histSize, rangeMin, rangeMax, green, maskImage);
            HistogramDictionary.Add(HistogramColorType.Green, newImageG);

            // Blue
            IImage newImageB = image.CreateHistogram(histSize, rangeMin, rangeMax, blue, maskImage);
            // Channel indices follow BGR order: blue is channel 0, green 1, red 2. Each histogram
            // has 256 bins over the range 0 to 256, one bin per 8-bit intensity level, with the
            // same mask applied to every channel.
            HistogramDictionary.Add(HistogramColorType.Blue, newImageB);
        }
        #endregion
    }
}
