/*
 * Declares a disposable histogram that Create builds from an image and a mask, held as a map from
 * HistogramColorType to IImage and drawn in chosen foreground and background colors.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Belsarel.VI.Core.Data
{
    public interface IHistogram : IDisposable
    {
        HistogramType HistogramType { get; }
        Dictionary<HistogramColorType, IImage> HistogramDictionary { get; }
        void Create(IImage image, IImage maskImage);
        IImage CreateHistogramImage(HistogramColorType histogramColorType, Color foregroundColor, Color backgroundColor);
        IHistogram Clone();
    }
}
