/*
 * Contract for an axis-aligned rectangle paired with a rotation angle. It offers comparison,
 * containment and distance tests against other boxes, cloning and scaling, conversion between
 * rotated and unrotated coordinates for rectangles and points, and projection of one box into
 * another. Implementations decide what Equal and EqualRect compare; the interface alone does not
 * say.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// 回転角度を持つ矩形のインターフェース
    /// </summary>
    public interface IBoundingBox
    {
        Rectangle Rect { get; set; }
        double Angle { get; set; }
        int X { get; }
        int Y { get; }
        int Width { get; }
        int Height { get; }
        IBoundingBox Clone();
        bool Equal(IBoundingBox targetBoundingBox);
        IBoundingBox GetContainsCenterPointBoundingBox(IList<IBoundingBox> boundingBoxes);
        bool ContainsArea(IBoundingBox boundingBox);
        bool ContainsCenterPoint(IBoundingBox boundingBox);
        double GetDistance(IBoundingBox targetBoundingBox);
        bool EqualRect(IBoundingBox targetBoundingBox);
        string ToStringRegion();
        Size GetRotatedSize();
        Rectangle GetRotatedRectangle();
        IBoundingBox CreateInverseAngle();
        IBoundingBox CreateRotationRectangleBoundingBox(Rectangle rectangle);
        /// <summary>
        /// isToOrigin が true の場合、座標は回転矩形の原点ではなく画像の原点に対して与えられている
        /// </summary>
        PointD CreateRotationPointBoundingBox(PointD point, bool isToOrigin = false);
        IBoundingBox ProjectBoundingBox(IBoundingBox boundingBox);
        void Scaling(double scale);
        bool IsTopLeft();
    }
}
