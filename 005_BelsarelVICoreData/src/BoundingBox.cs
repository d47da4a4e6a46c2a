/*
 * A rectangle plus an angle in degrees, serialized by data contract as "rect" and "angle". The
 * class offers equality checks, containment tests, a distance between top-left corners, and a
 * search that combines containment with that distance to pick the nearest box. GetRotatedSize and
 * GetRotatedRectangle give the axis-aligned box that encloses the rectangle once it is rotated
 * about its center. Null arguments throw ArgumentOutOfRangeException, except in the search method,
 * which returns null for a null or empty list.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Globalization;

namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// BoundingBox情報のクラス
    /// </summary>
    [Serializable]
    [DataContract]
    public class BoundingBox : IBoundingBox
    {
        [DataMember(Name = @"rect")]
        public Rectangle Rect { get; set; }

        [DataMember(Name = @"angle")]
        public double Angle { get; set; }

        /// <summary>
        /// X座標
        /// </summary>
        public int X => Rect.X;

        /// <summary>
        /// Y座標
        /// </summary>
        public int Y => Rect.Y;

        /// <summary>
        /// 横幅
        /// </summary>
        public int Width => Rect.Width;

        /// <summary>
        /// 高さ
        /// </summary>
        public int Height => Rect.Height;

        /// <summary>
        /// BoundingBoxのクローンを作る
        /// </summary>
        /// <returns>複製したBoundingBox</returns>
        public IBoundingBox Clone()
        {
            // Rectangle is a value type, so the clone shares no state with this box.
            var clone = new BoundingBox()
            {
                Angle = Angle,
                Rect = new Rectangle(X, Y, Width, Height)
            };

            return clone;
        }

        /// <summary>
        /// IBoundingBoxを比較する
        /// </summary>
        /// <param name="targetBoundingBox">比較対象のIBoundingBox</param>
        /// <returns>同じ値ならばtrue, 異なる場合はfalse</returns>
        public bool Equal(IBoundingBox targetBoundingBox)
        {
            // Angle is compared with ==, so 90.0 and 90.0000001 count as different.
            if (targetBoundingBox == null) throw new ArgumentOutOfRangeException(Messages.BoundingBoxNull);

            //幅, 縦, Top, Angleが等しかったらtrue, それ以外はfalse
            if (EqualRect(targetBoundingBox) && Angle == targetBoundingBox.Angle) return true;
            else return false;
        }

        /// <summary>
        /// IBoundingBoxの文字列変換
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            // Rectangle.ToString already includes X and Y, so for Rect (3,4,5,6) the result is
            // "3,4,{X=3,Y=4,Width=5,Height=6}".
            return Rect.X.ToString() + "," + Rect.Y.ToString() + "," + Rect.ToString();
        }

        /// <summary>
        /// 自分の矩形に中心点が含まれているIBoundingBoxがあるか、あればIBoundingBoxを返す
        /// </summary>
        /// <param name="boundingBoxes">IBoundingBoxのListが来る</param>
        /// <returns>指定したbox内に重心が存在するBoundingBox</returns>
        public IBoundingBox GetContainsCenterPointBoundingBox(IList<IBoundingBox> boundingBoxes)
        {
            // Among boxes whose integer center lies inside this Rect, returns the one whose
            // top-left corner is closest; ties keep the earlier box. The starting distance means
            // candidates at 100000000 or farther are never picked, and this box itself can match
            // at distance 0.
            IBoundingBox returnBoundingBox = null;

            //中心点が範囲内に存在するかを調べる
            var minDistance = 100000000.0;
            if (boundingBoxes != null && boundingBoxes.Count > 0)
            {
                foreach (var boundingBox in boundingBoxes)
                {
                    //矩形に含まれる中心点を原点から算出
                    var point = new Point(boundingBox.Rect.X + boundingBox.Rect.Width / 2, boundingBox.Rect.Y + boundingBox.Rect.Height / 2);

                    // Rect.Contains(Point) includes the left and top edges but excludes the right
                    // and bottom ones.
                    if (!Rect.Contains(point)) continue;

                    var distance = GetDistance(boundingBox);
                    if (distance >= minDistance) continue;

                    minDistance = distance;
                    returnBoundingBox = boundingBox;
                }
            }

            return returnBoundingBox;
        }

        /// <summary>
        /// 自分の矩形のエリアに指定したIBoundingBoxがあるかどうか
        /// </summary>
        /// <param name="boundingBox">BoundingBox</param>
        /// <returns>ContainsAreaの結果</returns>
        public bool ContainsArea(IBoundingBox boundingBox)
        {
            if (boundingBox == null) throw new ArgumentOutOfRangeException(Messages.RectangleNull);

            //確実に含まれていることを確認するため, 外側の四隅をそれぞれ内側に1pxだけ縮めて確認する
            //1px幅が必要ないと判断した場合は幅2px減ることから調整してください

            var leftTop = new Point(boundingBox.Rect.Left + 1, boundingBox.Rect.Top + 1);
            var rightTop = new Point(boundingBox.Rect.Right - 1, boundingBox.Rect.Top + 1);
            var leftBottom = new Point(boundingBox.Rect.Left + 1, boundingBox.Rect.Bottom - 1);
            var rightBottom = new Point(boundingBox.Rect.Right - 1, boundingBox.Rect.Bottom - 1);

            if (Rect.Contains(leftTop) && Rect.Contains(rightTop) && Rect.Contains(leftBottom)) return Rect.Contains(rightBottom);
            else return false;
        }

        /// <summary>
        /// 自分の矩形の中にIBoundingBoxの中心点があるかどうか
        /// </summary>
        /// <param name="boundingBox">BoundingBox</param>
        /// <returns>ContainsCenterPointの結果</returns>
        public bool ContainsCenterPoint(IBoundingBox boundingBox)
        {
            if (boundingBox == null) throw new ArgumentOutOfRangeException(Messages.BoundingBoxNull);

            //矩形に含まれる中心点を原点から算出
            var point = new Point(boundingBox.X + boundingBox.Width / 2, boundingBox.Y + boundingBox.Height / 2);

            return Rect.Contains(point);
        }

        /// <summary>
        /// 引数で指定したIBoundingBoxとの距離を取得する
        /// </summary>
        /// <param name="targetBoundingBox">比較対象のBoundingBox</param>
        /// <returns>引数で指定したIBoundingBoxとの距離</returns>
        public double GetDistance(IBoundingBox targetBoundingBox)
        {
            if (targetBoundingBox == null) throw new ArgumentOutOfRangeException(Messages.BoundingBoxNull);

            // Euclidean distance between top-left corners, not centers: (0,0) and (3,4) are 5
            // apart.
            return Math.Sqrt(Math.Pow(Rect.X - targetBoundingBox.Rect.X, 2) + Math.Pow(Rect.Y - targetBoundingBox.Rect.Y, 2));
        }

        /// <summary>
        /// 2つのIBoundingBoxの矩形が等しいかどうか検査する
        /// </summary>
        /// <param name="targetBoundingBox">比較対象</param>
        /// <returns>true, IBoundingBoxの矩形が等しかった場合</returns>
        public bool EqualRect(IBoundingBox targetBoundingBox)
        {
            if (targetBoundingBox == null) throw new ArgumentOutOfRangeException(Messages.RectangleNull);

            //幅, 縦, Top
            if (Rect.Width == targetBoundingBox.Rect.Width && Rect.Height == targetBoundingBox.Rect.Height && Rect.Top == targetBoundingBox.Rect.Top
                && Rect.Left == targetBoundingBox.Rect.Left) return true;
            else return false;
        }

        /// <summary>
        /// BoundingBoxを範囲指定文字列に変換
        /// 文字列中の左上X座標,左上Y座標,右下X座標,右下Y座標を表示する
        /// </summary>
        /// <returns>IBoundingBoxの文字列</returns>
        public string ToStringRegion()
        {
            // Right and down are the exclusive edges X + Width and Y + Height: Rect (3,4,5,6)
            // gives left="3" up="4" right="8" down="10". The numbers use the current culture.
            var toString = $"left=\"{Rect.X.ToString(CultureInfo.CurrentCulture)}\"";
            toString += $" up=\"{Rect.Y.ToString(CultureInfo.CurrentCulture)}\"";
            toString += $" right=\"{(Rect.X + Rect.Width).ToString(CultureInfo.CurrentCulture)}\"";
            toString += $" down=\"{(Rect.Y + Rect.Height).ToString(CultureInfo.CurrentCulture)}\"";

            return toString;
        }

        public Size GetRotatedSize()
        {
            // Angle is in degrees. The result is |W cos| + |H sin| by |W sin| + |H cos|, rounded
            // by adding 0.5 before truncating. A 10x4 box at 90° gives 4x10; at 45° each side is
            // about 9.9 and rounds to 10.
            var radian = Math.PI / 180 * Angle;
            var costh = Math.Cos(radian);
            var sinth = Math.Sin(radian);

            var width = (int)(Math.Abs(Width * costh) + Math.Abs(Height * sinth) + 0.5);
            var height = (int)(Math.Abs(Width * sinth) + Math.Abs(Height * costh) + 0.5);

            return new Size(width, height);
        }

        public Rectangle GetRotatedRectangle()
        {
            var size = GetRotatedSize();

            // Keeps the center fixed by moving the corner back half the growth. A 10x4 box at
            // (0,0) turned 90° gives w = −3 and h = 3, so the result is (3,−3,4,10), still
            // centered at (5,2). Odd differences truncate, which can shift the center by half a
            // pixel.
            var w = (size.Width - Width) / 2;
            var h = (size.Height - Height) / 2;
            var x = X - w;
            var y = Y - h;

            return new Rectangle(x, y, size.Width, size.Height);
        }
    }
}
