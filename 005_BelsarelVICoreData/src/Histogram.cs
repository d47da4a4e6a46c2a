/*
 * Abstract base that keeps one histogram image per colour channel in a dictionary keyed by
 * HistogramColorType. Subclasses fill the dictionary through Create. CreateHistogramImage renders
 * one entry. Clone deep-copies every entry and rebuilds the subclass that matches HistogramType.
 * Dispose releases every stored image and drops the dictionary.
 */
using System.Collections.Generic;
using System.Linq;

namespace Belsarel.VI.Core.Data
{
    public abstract class Histogram : IHistogram, System.IDisposable
    {
        public abstract void Create(IImage image, IImage maskImage = null);

        public HistogramType HistogramType { get; private set; }
        public Dictionary<HistogramColorType, IImage> HistogramDictionary { get; private set; }

        private bool _Disposed;

        protected Histogram(HistogramType histogramType)
        {
            this.HistogramType = histogramType;
            this.HistogramDictionary = new Dictionary<HistogramColorType, IImage>();
        }

        protected Histogram(HistogramType histogramType, Dictionary<HistogramColorType, IImage> histogramDictionary)
        {
            this.HistogramType = histogramType;
            // Stores the caller's dictionary instance itself, so this histogram then owns those
            // images, and Dispose will dispose them.
            this.HistogramDictionary = histogramDictionary;
        }

        public IImage CreateHistogramImage(HistogramColorType histogramColorType, System.Drawing.Color foregroundColor, System.Drawing.Color backgroundColor)
        {
            // A missing channel key throws KeyNotFoundException with the key name instead of the
            // dictionary's own error.
            if (!this.HistogramDictionary.ContainsKey(histogramColorType))
            {
                throw new System.Collections.Generic.KeyNotFoundException(histogramColorType.ToString());
            }
            else
            {
                return this.HistogramDictionary[histogramColorType].CreateHistogramImage(foregroundColor, backgroundColor);
            }
        }

        public IHistogram Clone()
        {
            // Each image is cloned so the copy owns separate data. A null entry stays null through
            // the null-conditional call.
            var histogramDictionary = this.HistogramDictionary.ToDictionary(histogramData => histogramData.Key, histogramData => histogramData.Value?.Clone());

            // Picks the subclass from HistogramType and uses its dictionary constructor, so no
            // histogram is recalculated. Any other type throws ArgumentOutOfRangeException.
            switch (this.HistogramType)
            {
                case HistogramType.Grayscale:
                    return new GrayscaleHistogram(histogramDictionary);
                case HistogramType.RGB:
                    return new RGBHistogram(histogramDictionary);
                case HistogramType.HSV:
                    return new HSVHistogram(histogramDictionary);
                default:
                    throw new System.ArgumentOutOfRangeException(HistogramType.ToString());
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (this._Disposed)
            {
                return;
            }

            if (disposing)
            {
                if (this.HistogramDictionary != null)
                {
                    foreach (IImage image in this.HistogramDictionary.Values)
                    {
                        image?.Dispose();
                    }

                    // Dropping the dictionary means later lookups on this instance, such as
                    // CreateHistogramImage, fail with NullReferenceException.
                    this.HistogramDictionary = null;
                }
            }

            this._Disposed = true;
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
