/*
 * Contract for a connected component: its label, position, extent, threshold, area and angle. It
 * can cut its own image out of a score map and be compared with or tested against another blob.
 */
using System.Drawing;

namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// 連結成分（Blob）のインターフェース
    /// </summary>
    public interface IBlob
    {
        int Label { get; set; }
        PointD Centroid { get; set; }
        int Left { get; }
        int Right { get; }
        int Top { get; }
        int Bottom { get; }
        PointD Center { get; }
        int Width { get; }
        int Height { get; }
        Rectangle Rect { get; set; }
        double Threshold { get; set; }
        int Area { get; set; }
        double Angle { get; set; }
        IImage GetBlobImage(IImage scoreMap);
        bool Contains(IBlob blob);
        bool Equals(IBlob blob);
    }
}
