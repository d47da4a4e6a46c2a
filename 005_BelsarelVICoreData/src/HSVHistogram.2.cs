namespace Belsarel.VI.Core.Data
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;

	/// <summary>
	/// Represents a histogram based on the hue, saturation and value.
	/// </summary>
	public class HSVHistogram : Histogram
	{
		/// <summary>
		/// Number of bins to be used for each color.
		/// </summary>
		private const int Bins = 256;

		/// <summary>
		/// Lower range boundary.
		/// </summary>
		private const float RangeLower = 0.0f;

		/// <summary>
		/// Upper range boundary.
		/// </summary>
		private const float RangeUpper = 256.0f;

		/// <summary>
		/// Channel index of the hue.
		/// </summary>
		private const int Constant2 = 2;

		/// <summary>
		/// Channel index of the saturation.
		/// </summary>
		private const int Constant1 = 1;

		/// <summary>
		/// Channel index of the value.
		/// </summary>
		private const int Constant0 = 0;

		/// <summary>
		/// Initializes a new instance of the <see cref="HSVHistogram"/> class.
		/// </summary>
		/// <param name="image">HSV image.</param>
		/// <param name="maskImage">Single-channel (Alpha or grayscale) mask image.</param>
		public HSVHistogram(IImage image, IImage maskImage = null)
			: base(HistogramType.HSV)
		{
			// Create is sealed, so calling it from the constructor cannot reach a further override
			// in a subclass.
			this.Create(image, maskImage);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="HSVHistogram"/> class.
		/// </summary>
		/// <param name="histogramDictionary">Dictionary with keys.</param>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="ArgumentException"></exception>
		public HSVHistogram(Dictionary<HistogramColorType, IImage> histogramDictionary)
			: base(HistogramType.HSV, histogramDictionary)
		{
		}

		#region Public methods

		/// <summary>
		/// Create a histogram for the image.
		/// </summary>
		/// <param name="image">HSV image.</param>
		/// <param name="maskImage">Single-channel (Alpha or grayscale) mask image.</param>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="ArgumentException"></exception>
		public sealed override void Create(IImage image, IImage maskImage = null)
		{
			// A null mask is allowed and passed through unchanged; only the image itself is
			// required.
			if (image == null)
			{
				throw new ArgumentNullException(nameof(image));
			}

			// Hue
			IImage histogramImage1 = image.CreateHistogram(Bins, RangeLower, RangeUpper, Constant2, maskImage);
			// Dictionary.Add throws ArgumentException on a duplicate key, so calling Create a
			// second time on the same instance fails here unless the dictionary was emptied first.
			HistogramDictionary.Add(HistogramColorType.Hue, histogramImage1);

			// Saturation
			IImage histogramImage2 = image.CreateHistogram(Bins, RangeLower, RangeUpper, Constant1, maskImage);
			HistogramDictionary.Add(HistogramColorType.Saturation, histogramImage2);

			// Value
			IImage histogramImage3 = image.CreateHistogram(Bins, RangeLower, RangeUpper, Constant0, maskImage);
			// The hue, saturation and value histograms all use 256 bins over 0 to 256, so each bin
			// covers exactly one channel value.
			HistogramDictionary.Add(HistogramColorType.Value, histogramImage3);
		}

		/// <summary>
		/// Create a HSV representation for the histogram.
		/// </summary>
		/// <param name="histogramColorType">Histogram color type.</param>
		/// <param name="backgroundColor">Background color for histogram image.</param>
		/// <returns>The HSV image object.</returns>
		/// <exception cref="KeyNotFoundException">
		/// The element with the key does not exist in the histogram dictionary.
		/// </exception>
		public IImage CreateHueHistogramImage(HistogramColorType histogramColorType, Color backgroundColor)
		{
			// The key is checked first so that a missing colour type raises an exception naming
			// that type instead of a bare lookup failure.
			if (!HistogramDictionary.ContainsKey(histogramColorType))
			{
				throw new KeyNotFoundException(histogramColorType.ToString());
			}

			// The stored histogram for the chosen channel is rendered on the background colour,
			// whatever the type passed in.
			return HistogramDictionary[histogramColorType].CreateHueHistogramImage(backgroundColor);
		}
		#endregion
	}
}
