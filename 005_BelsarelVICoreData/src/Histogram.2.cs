/*
 * Abstract base for histograms of several types that stores one image per color channel in a
 * dictionary. Subclasses fill the dictionary through Create. CreateHistogramImage renders one
 * channel's entry. Clone deep-copies the entries and rebuilds the matching subclass from
 * HistogramType. Dispose releases every stored image.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Belsarel.VI.Core.Data
{
    public abstract class Histogram : IHistogram, IDisposable
    {
        #region Private Field

        private HistogramType _histogramType;
        /// <summary>
        /// Maps each color channel to its histogram image. Only the keys that a subclass adds are
        /// present.
        /// </summary>
        private Dictionary<HistogramColorType, IImage> _histogramDictionary;
        private bool _disposed;

        #endregion

        #region Public Property

        /// <summary>
        /// Implemented by each subclass. The mask defaults to null.
        /// </summary>
        public abstract void Create(IImage image, IImage maskImage = null);

        public HistogramType HistogramType
        {
            get => _histogramType;
            private set => _histogramType = value;
        }

        public Dictionary<HistogramColorType, IImage> HistogramDictionary
        {
            get => _histogramDictionary;
            private set => _histogramDictionary = value;
        }

        #endregion

        #region Constructor

        protected Histogram(HistogramType histogramType)
        {
            HistogramType = histogramType;
            HistogramDictionary = new Dictionary<HistogramColorType, IImage>();
        }

        /// <summary>
        /// Stores the given dictionary itself rather than a copy. This is why Clone builds a fresh
        /// dictionary before calling the subclass constructors.
        /// </summary>
        protected Histogram(HistogramType histogramType, Dictionary<HistogramColorType, IImage> histogramDictionary)
        {
            HistogramType = histogramType;
            HistogramDictionary = histogramDictionary;
        }

        #endregion

        #region Public Method

        public IImage CreateHistogramImage(HistogramColorType histogramColorType, Color foregroundColor, Color backgroundColor)
        {
            // A channel with no entry throws KeyNotFoundException, and the channel's name becomes
            // the exception message.
            if (!HistogramDictionary.ContainsKey(histogramColorType))
            {
                throw new KeyNotFoundException(histogramColorType.ToString());
            }

            return HistogramDictionary[histogramColorType].CreateHistogramImage(foregroundColor, backgroundColor);
        }

        public IHistogram Clone()
        {
            // Each image is cloned, and null values stay null. The new histogram therefore owns
            // separate images that can be disposed independently of this one's.
            var histogramDictionary = HistogramDictionary
                .ToDictionary(a => a.Key, a => a.Value?.Clone());

            // Only Grayscale, RGB and HSV map to a subclass; any other HistogramType throws
            // ArgumentOutOfRangeException.
            switch (HistogramType)
            {
                case HistogramType.Grayscale:
                    return new GrayscaleHistogram(histogramDictionary);

                case HistogramType.RGB:
                    return new RGBHistogram(histogramDictionary);

                case HistogramType.HSV:
                    return new HSVHistogram(histogramDictionary);

                default:
                    throw new ArgumentOutOfRangeException(HistogramType.ToString());
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                if (HistogramDictionary != null)
                {
                    foreach (var item in HistogramDictionary.Values)
                    {
                        item?.Dispose();
                    }

                    // The dictionary is dropped after its images are disposed, so
                    // HistogramDictionary reads as null from then on.
                    HistogramDictionary = null;
                }
            }

            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
