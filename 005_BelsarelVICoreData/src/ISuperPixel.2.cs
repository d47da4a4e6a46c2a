/*
 * Declares a disposable superpixel result: contour mask and label images, a label count, a map
 * from ushort label to its PointUS points, and mask builders.
 */
using System;
using System.Collections.Generic;

namespace Belsarel.VI.Core.Data
{
    public interface ISuperPixel : IDisposable
    {
        IImage ContourMaskImage { get; }
        IImage LabelsImage { get; }
        int LabelCount { get; }
        Dictionary<ushort, IList<PointUS>> LabelPointDictionary { get; }
        IImage CreateColorContourMaskImage(System.Drawing.Color color);
        IImage CreateLabelMaskImage(IList<ushort> labels);
    }
}
