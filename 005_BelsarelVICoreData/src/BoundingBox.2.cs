/*
 * Describes a rectangle with a rotation angle in degrees, and provides geometry on it. This covers
 * exact comparison, containment tests on corners or the centre, top-left distance, string forms,
 * the size of the rotated rectangle, and the mapping of points and sub-rectangles through the
 * rotation. Rotation is about the rectangle's centre, using cos and sin of Angle in radians.
 * CreateRotationPointBoundingBox is the base step that ProjectBoundingBox calls on both boxes.
 * Only Rect and Angle are stored; X, Y, Width and Height are read from Rect.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using System.Globalization;
using System.Linq;

namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// 矩形データクラス
    /// </summary>
    [DataContract, Serializable]
    public class BoundingBox : IBoundingBox
    {
        /// <summary>
        /// 矩形
        /// </summary>
        [DataMember(Name = "rect")]
        public Rectangle Rect { get; set; }

        /// <summary>
        /// 角度
        /// </summary>
        [DataMember(Name = "angle")]
        public double Angle { get; set; }

        /// <summary>
        /// X座標
        /// </summary>
        public int X => this.Rect.X;

        /// <summary>
        /// Y座標
        /// </summary>
        public int Y => this.Rect.Y;

        /// <summary>
        /// 幅
        /// </summary>
        public int Width => this.Rect.Width;

        /// <summary>
        /// 高さ
        /// </summary>
        public int Height => this.Rect.Height;

        /// <summary>
        /// 矩形をコピーする
        /// </summary>
        /// <returns>コピー結果</returns>
        public IBoundingBox Clone()
        {
            // Rectangle is a value type, so building a new one from the same four values gives an
            // independent copy along with the angle.
            return new BoundingBox() {Angle = this.Angle, Rect = new Rectangle(this.X, this.Y, this.Width, this.Height) };
        }

        /// <summary>
        /// 対象の矩形と等しいかどうか
        /// </summary>
        /// <param name="targetBoundingBox">対象矩形</param>
        /// <returns>等しい場合はtrue</returns>
        public bool Equal(IBoundingBox targetBoundingBox)
        {
            if(targetBoundingBox == null)
            {
                throw new ArgumentOutOfRangeException(nameof(targetBoundingBox));
            }

            // Angles are compared exactly, so 0 and 360, or values that differ only by rounding,
            // count as different.
            if(this.EqualRect(targetBoundingBox) && this.Angle == targetBoundingBox.Angle)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 文字列で表示する
        /// </summary>
        /// <returns>表示する文字列</returns>
        public override string ToString()
        {
            // Rectangle.ToString repeats X and Y, so a box at (3,4) sized 10x20 prints as "3, 4,
            // {X=3,Y=4,Width=10,Height=20}".
            return this.Rect.X.ToString() + ", " + this.Rect.Y.ToString() + ", " + this.Rect.ToString();
        }

        /// <summary>
        /// 中心点が含まれている矩形で拡大率が一番1に近い矩形を返す
        /// </summary>
        /// <param name="boundingBoxes">矩形リスト</param>
        /// <returns>矩形</returns>
        public IBoundingBox GetContainsCenterPointBoundingBox(IList<IBoundingBox> boundingBoxes)
        {
            // A candidate qualifies when its centre, found by integer halving, lies inside this
            // rectangle. Of those, the shortest top-left distance wins, and the first on ties.
            // Null, empty or no match returns null, and since min starts at 100000000, a distance
            // at or above it is never chosen.
            IBoundingBox ret = null;
            double min = 100000000;
            if(boundingBoxes != null && boundingBoxes.Count > 0)
            {
                foreach(var srcBoundingBox in boundingBoxes)
                {
                    // 中心座標を取得する
                    var destCenterPoint = new Point(srcBoundingBox.Rect.X + srcBoundingBox.Rect.Width / 2, srcBoundingBox.Rect.Y + srcBoundingBox.Rect.Height / 2);

                    // 含まれていたら距離
                    if (this.Rect.Contains(destCenterPoint))
                    {
                        // 距離を取得して短かったら保存
                        var distance = this.GetDistance(srcBoundingBox);
                        
                        // 保存
                        if(distance < min)
                        {
                            min = distance;
                            ret = srcBoundingBox;
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// 指定矩形が内在領域に含まれているかチェックする
        /// </summary>
        /// <param name="boundingBox">指定矩形</param>
        /// <returns>含まれている場合はtrue</returns>
        public bool ContainsArea(IBoundingBox boundingBox)
        {
            if(boundingBox == null)
            {
                throw new ArgumentOutOfRangeException(nameof(boundingBox));
            }

            // Each corner is moved one pixel inward before testing, and Rectangle.Contains
            // includes the left and top edges but not the right and bottom. Example: this at
            // (0,0,10,10) and a target at (-1,0,10,10) give points (0,1), (8,1), (0,9) and (8,9),
            // all inside, so the target counts as contained.
            var leftTopPoint = new Point(boundingBox.Rect.Left + 1, boundingBox.Rect.Top + 1);
            var rightTopPoint = new Point(boundingBox.Rect.Right - 1, boundingBox.Rect.Top + 1);
            var leftBottomPoint = new Point(boundingBox.Rect.Left + 1, boundingBox.Rect.Bottom - 1);
            var rightBottomPoint = new Point(boundingBox.Rect.Right - 1, boundingBox.Rect.Bottom - 1);

            if(this.Rect.Contains(leftTopPoint))
            {
                if(this.Rect.Contains(rightTopPoint))
                {
                    if(this.Rect.Contains(leftBottomPoint))
                    {
                        if (this.Rect.Contains(rightBottomPoint))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 指定矩形の中心点が内在領域に含まれているかチェックする
        /// </summary>
        /// <param name="boundingBox">指定矩形</param>
        /// <returns>含まれている場合はtrue</returns>
        public bool ContainsCenterPoint(IBoundingBox boundingBox)
        {
            if (boundingBox == null)
            {
                throw new ArgumentOutOfRangeException(nameof(boundingBox));
            }

            // The centre uses integer division, so a box at (0,0) sized 5x5 tests the point (2,2).
            var point = new Point(boundingBox.X + boundingBox.Width / 2, boundingBox.Y + boundingBox.Height / 2);
            return this.Rect.Contains(point);
        }

        /// <summary>
        /// 距離を取得する
        /// </summary>
        /// <param name="targetBoundingBox">対象矩形</param>
        /// <returns>矩形間の距離</returns>
        public double GetDistance(IBoundingBox targetBoundingBox)
        {
            if (targetBoundingBox == null)
            {
                throw new ArgumentOutOfRangeException(nameof(targetBoundingBox));
            }
            // Distance between top-left corners, not centres: (0,0) against (3,4) gives 5,
            // whatever the sizes or angles.
            return Math.Sqrt(Math.Pow(this.Rect.X - targetBoundingBox.Rect.X, 2) + Math.Pow(this.Rect.Y - targetBoundingBox.Rect.Y, 2));
        }

        /// <summary>
        /// 角度を考慮せず矩形同士が等しいかどうか
        /// </summary>
        /// <param name="targetBoundingBox">対象矩形</param>
        /// <returns>等しい場合はtrue</returns>
        public bool EqualRect(IBoundingBox targetBoundingBox)
        {
            if (targetBoundingBox == null)
            {
                throw new ArgumentOutOfRangeException(nameof(targetBoundingBox));
            }

            if (this.Rect.Width == targetBoundingBox.Rect.Width)
            {
                if (this.Rect.Height == targetBoundingBox.Rect.Height)
                {
                    if (this.Rect.Top == targetBoundingBox.Rect.Top)
                    {
                        if (this.Rect.Left == targetBoundingBox.Rect.Left)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 領域を文字列で表す
        /// </summary>
        /// <returns>文字列</returns>
        public string ToStringRegion()
        {
            // Writes the top-left corner and the exclusive bottom-right corner under the labels X
            // and Y, so a box at (3,4) sized 10x20 gives "X(3,4) Y(13,24)".
            return "X(" + this.Rect.X.ToString(CultureInfo.CurrentCulture) + "," + this.Rect.Y.ToString(CultureInfo.CurrentCulture) + ") Y(" + (this.Rect.X + this.Rect.Width).ToString(CultureInfo.CurrentCulture) + "," + (this.Rect.Y + this.Rect.Height).ToString(CultureInfo.CurrentCulture) + ")";
        }

        /// <summary>
        /// 回転した矩形の幅と高さを取得する
        /// </summary>
        /// <returns>サイズ</returns>
        public Size GetRotatedSize()
        {
            // Size of the axis-aligned box around this rectangle turned by Angle degrees, rounded
            // half up. Example: 10x10 at 45 degrees gives about 14.14 per side, so 14x14, and a
            // 10x20 box at 90 degrees becomes 20x10.
            double angleToRadian = Math.PI / 180.0 * this.Angle;
            double cos = Math.Cos(angleToRadian);
            double sin = Math.Sin(angleToRadian);
            int rotatedWidth = (int)(Math.Abs( this.Width * cos ) + Math.Abs( this.Height * sin ) + 0.5);
            int rotatedHeight = (int)(Math.Abs( this.Width * sin ) + Math.Abs( this.Height * cos ) + 0.5);

            return new Size(rotatedWidth, rotatedHeight);
        }

        /// <summary>
        /// 回転を考慮した回転済み矩形そのものを返す
        /// </summary>
        /// <returns>矩形</returns>
        public Rectangle GetRotatedRectangle()
        {
            var size = this.GetRotatedSize();
            // The added width and height are split evenly so the result keeps about the same
            // centre. Integer halving truncates: the 10x10, 45 degree box moves its top-left by 2,
            // and an odd difference leaves the centre up to half a pixel off.
            var diffWidth = (size.Width - this.Width) / 2;
            var diffHeight = (size.Height - this.Height) / 2;

            var x = this.X - diffWidth;
            var y = this.Y - diffHeight;

            return new Rectangle(x, y, size.Width, size.Height);
        }

        /// <summary>
        /// 逆の角度をもつ矩形を生成する
        /// </summary>
        /// <returns>逆の角度をもつ矩形</returns>
        public IBoundingBox CreateInverseAngle()
        {
            // 30 becomes 330. Zero stays zero rather than 360, which matters for Equal's exact
            // angle test.
            return new BoundingBox() { Rect = this.Rect, Angle = this.Angle == 0.0 ? 0.0 : 360.0 - this.Angle };
        }

        /// <summary>
        /// 矩形が回転しているものとして回転矩形部分を含めた矩形を返す
        /// </summary>
        /// <param name="rectangle">矩形</param>
        /// <returns>矩形</returns>
        public IBoundingBox CreateRotationRectangleBoundingBox(Rectangle rectangle)
        {
            // rectangle is given relative to this box's top-left, so its edges are first moved
            // into the same coordinates as Rect.
            var srcLeft = this.X + rectangle.Left;
            var srcTop = this.Y + rectangle.Top;
            var srcRight = this.X + rectangle.Right;
            var srcBottom = this.Y + rectangle.Bottom;

            PointD centerPoint = new PointD(this.X + this.Width * 0.5, this.Y + this.Height * 0.5);

            var tmpLeftTop = new PointD(srcLeft - centerPoint.X, srcTop - centerPoint.Y);
            var tmpRightTop = new PointD(srcRight - centerPoint.X, srcTop - centerPoint.Y);
            var tmpLeftBottom = new PointD(srcLeft - centerPoint.X, srcBottom - centerPoint.Y);
            var tmpRightBottom = new PointD(srcRight - centerPoint.X, srcBottom - centerPoint.Y);

            // 回転した矩形の4点を求める
            double angleToRadian = Math.PI / 180.0 * this.Angle;
            double cos = Math.Cos(angleToRadian);
            double sin = Math.Sin(angleToRadian);

            // Each point is turned with x' = x cos - y sin, y' = y cos + x sin and then moved back
            // by the centre. With y pointing down, a positive angle turns clockwise on screen.
            var leftTopPoint = new PointD(tmpLeftTop.X * cos - tmpLeftTop.Y * sin + centerPoint.X, tmpLeftTop.Y * cos + tmpLeftTop.X * sin + centerPoint.Y);
            var rightTopPoint = new PointD(tmpRightTop.X * cos - tmpLeftTop.Y * sin + centerPoint.X, tmpLeftTop.Y * cos + tmpRightTop.X * sin + centerPoint.Y);
            var leftBottomPoint = new PointD(tmpLeftTop.X * cos - tmpLeftBottom.Y * sin + centerPoint.X, tmpLeftBottom.Y * cos + tmpLeftTop.X * sin + centerPoint.Y);
            var rightBottomPoint = new PointD(tmpRightBottom.X * cos - tmpRightBottom.Y * sin + centerPoint.X, tmpRightBottom.Y * cos + tmpRightBottom.X * sin + centerPoint.Y);

            // 矩形の対角線の交点を求める
            Line line1 = new Line( leftTopPoint.X, leftTopPoint.Y, rightBottomPoint.X, rightBottomPoint.Y );
            // The diagonals through the four turned points are intersected after Normalize, and
            // the crossing is the pivot for the step below.
            Line line2 = new Line( rightTopPoint.X, rightTopPoint.Y, leftBottomPoint.X, leftBottomPoint.Y );
            line1.Normalize();
            line2.Normalize();
            var crossPoint = line1.CalculateCrossPoint( line2 );

            // 求めた対角線の交点から矩形左上までの距離
            var diff = leftTopPoint.Diff( crossPoint );
            // 内在矩形は元となる矩形を逆に角度をあらわす
            double angleToInverseRadian = Math.PI / 180.0 * (360.0 - this.Angle);
            double cosInverse = Math.Cos( angleToInverseRadian );
            double sinInverse = Math.Sin( angleToInverseRadian );

            // The top-left point's offset from that crossing, as returned by Diff, is turned by
            // 360 minus Angle and added back to the crossing. It is then rounded by adding 0.5 and
            // truncating, giving the top-left of a box with rectangle's size and this box's angle.
            PointD tmp = new PointD(diff.X * cosInverse - diff.Y * sinInverse + crossPoint.X, diff.Y * cosInverse + diff.X * sinInverse + crossPoint.Y);

            return new BoundingBox() { Rect = new Rectangle((int)(tmp.X + 0.5), (int)(tmp.Y + 0.5), rectangle.Width, rectangle.Height) , Angle = this.Angle };
        }

        /// <summary>
        /// 角度に基づいて座標を求める
        /// </summary>
        /// <param name="point">座標値</param>
        /// <param name="isSameOrigin">引数で与えた座標が、回転矩形の原点に対して与えられているかどうか</param>
        /// <returns>回転矩形の座標</returns>
        public PointD CreateRotationPointBoundingBox(PointD point, bool isSameOrigin = false)
        {
            if(point == null)
            {
                throw new ArgumentNullException(nameof(point));
            }

            // With isSameOrigin false, the point is relative to this box's top-left; with true, it
            // is already in Rect's coordinates. Example: box at (100,50) sized 20x10, point (5,5),
            // false: the point becomes (105,55), the centre is (110,55) and the offset (-5,0). At
            // 90 degrees the result is about (110,50).
            var left = (isSameOrigin) ? point.X : this.X + point.X;
            var top = (isSameOrigin) ? point.Y : this.Y + point.Y;

            // 矩形の中心を求める
            PointD centerPoint = new PointD(this.X + this.Width * 0.5, this.Y + this.Height * 0.5);
            var tmp = new PointD(left - centerPoint.X, top - centerPoint.Y);

            // 回転した矩形の4点を求める
            double angleToRadian = Math.PI / 180.0 * this.Angle;
            double cos = Math.Cos(angleToRadian);
            double sin = Math.Sin(angleToRadian);
            return new PointD(tmp.X * cos - tmp.Y * sin + centerPoint.X, tmp.Y * cos + tmp.X * sin + centerPoint.Y);
        }

        /// <summary>
        /// 回転矩形を使用して射影回転矩形を求める
        /// </summary>
        /// <param name="boundingBox">射影際の回転矩形</param>
        /// <returns>射影後の回転矩形</returns>
        public IBoundingBox ProjectBoundingBox(IBoundingBox boundingBox)
        {
            if(boundingBox == null)
            {
                throw new ArgumentNullException(nameof(boundingBox));
            }

            // Result angle is the other box's angle minus this one's, with no wrapping into a
            // range.
            var diff = boundingBox.Angle - this.Angle;

            // 回転ベクトルの成分を抜き出す
            // ギャラリ矩形の左上座標
            var galleryOriginPointTmp = new PointD(this.X, this.Y);

            // ギャラリ矩形から基点Aとは異なる点Bをだす
            var galleryPointBTmp = new PointD(this.X + this.Width, this.Y);

            // This box's own top-left and top-right corners are turned about its centre; the pair
            // fixes the direction of its turned top edge.
            var galleryOriginPointIncline = this.CreateRotationPointBoundingBox(galleryOriginPointTmp, true);
            var galleryPointBIncline = this.CreateRotationPointBoundingBox(galleryPointBTmp, true);

            // 検査矩形の左上座標
            var inspectOriginPointTmp = new PointD(boundingBox.X, boundingBox.Y);
            // The other box's top-left is turned about that box's own centre by its own angle.
            var inspectOriginPointIncline = boundingBox.CreateRotationPointBoundingBox(inspectOriginPointTmp, true);

            // ギャラリと検査の距離
            var dIncline = galleryOriginPointIncline.CalculateDistance( inspectOriginPointIncline );

            // origin -> A線形ベクトル
            var galleryDirectionVectorIncline = galleryPointBIncline.Diff( galleryOriginPointIncline );

            // origin -> B線形ベクトル
            var inspectDirectionVectorIncline = inspectOriginPointIncline.Diff( galleryOriginPointIncline );

            // origin -> B線形ベクトル偏角
            var inspectArgumentIncline = Math.Atan2( inspectDirectionVectorIncline.Y, inspectDirectionVectorIncline.X );

            // origin -> A線形ベクトル偏角
            var galleryArgumentIncline = Math.Atan2( galleryDirectionVectorIncline.Y, galleryDirectionVectorIncline.X );

            // ベクトル偏角の差
            var differenceOfArgumentIncline = inspectArgumentIncline - galleryArgumentIncline;

            // 射影後の検査矩形
            var inspectX = (int)(dIncline * Math.Cos( differenceOfArgumentIncline ));
            // The distance d from CalculateDistance and the bearing θ give X = d cos θ and Y = d
            // sin θ, truncated toward zero. The result places the other box's origin in this box's
            // turned frame, keeping its size.
            var inspectY = (int)(dIncline * Math.Sin( differenceOfArgumentIncline ));

            return new BoundingBox() { Rect = new Rectangle(inspectX, inspectY, boundingBox.Width, boundingBox.Height), Angle = diff };
        }

        /// <summary>
        /// 矩形を直線に従って拡大縮小を行う
        /// </summary>
        /// <param name="scale">拡縮率</param>
        public void Scaling(double scale)
        {
            // Every component is scaled and truncated on its own, so (3,3,5,5) at 0.5 becomes
            // (1,1,2,2). Angle is unchanged.
            this.Rect = new Rectangle((int)(this.X * scale), (int)(this.Y * scale), (int)(this.Width * scale), (int)(this.Height * scale));
        }

        /// <summary>
        /// 外形情報がTopLeftのものかどうか
        /// </summary>
        /// <returns>True : TopLeftの外形</returns>
        public bool IsTopLeft()
        {
            // Only the position is checked; size and angle play no part.
            return this.X == 0 && this.Y == 0;
        }
    }
}
