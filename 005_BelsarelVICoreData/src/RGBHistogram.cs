/*
 * Builds a colour histogram by computing one 256-bin histogram for each of the image's three
 * channels, optionally limited by a mask, and storing them in the base dictionary under Red, Green
 * and Blue.
 */
using System;
using System.Collections.Generic;

namespace Belsarel.VI.Core.Data
{
    public class RGBHistogram : Histogram
    {
        const int HSIZE       = 256;
        const float RANGE_MIN = 0f;
        /// <summary>
        /// 256 bins over 0 to 256 give each bin a width of one, so intensity 200 falls in bin 200.
        /// </summary>
        const float RANGE_MAX = 256f;

        //! Channels
        const int CHANNEL_B = 0;
        /// <summary>
        /// Indices assume blue-green-red channel order, so red is read from index 2.
        /// </summary>
        const int CHANNEL_G = 1;
        const int CHANNEL_R = 2;
        public RGBHistogram(IImage rgbImage, IImage maskImage = null)
            : base(HistogramType.RGB)
        {
            // A null image and one without three channels both raise ArgumentNullException.
            if (rgbImage == null || rgbImage.ChannelNum != 3)
                throw new ArgumentNullException("Input Image must be a RGB Image . Image Ref :==> ");

            //Call Create overrided
            Create(rgbImage, maskImage);
        }

        public RGBHistogram(Dictionary<HistogramColorType, IImage> histogramDictionary)
            : base(HistogramType.RGB, histogramDictionary)
            { }


        /// <summary>
        /// Unlike the first constructor, this checks only for null, not the channel count.
        /// </summary>
        public override sealed void Create(IImage image, IImage maskImage = null)
        {
            //Check Input
            if (image == null)
                throw new ArgumentNullException("Input Image must be a RGB Image . Image Ref :==> ");

            //Generate r channel histogram
            IImage tempHist  = image.CreateHistogram(HSIZE, RANGE_MIN, RANGE_MAX, CHANNEL_R, maskImage);
            HistogramDictionary.Add(HistogramColorType.Red, tempHist);

            tempHist = image.CreateHistogram(HSIZE, RANGE_MIN, RANGE_MAX, CHANNEL_G, maskImage);
            HistogramDictionary.Add(HistogramColorType.Green, tempHist);

            tempHist = image.CreateHistogram(HSIZE, RANGE_MIN, RANGE_MAX, CHANNEL_B, maskImage);
            HistogramDictionary.Add(HistogramColorType.Blue, tempHist);
        }

    }
}
