/*
 * Stores a line as a direction vector (Vx, Vy) and a point (X1, Y1) on it, which can be moved in
 * place, measured against a point, turned into an angle, or expanded into a segment for drawing.
 * The shift methods mutate the instance, so Clone gives an independent copy to move instead.
 */
using System;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// 最小二乗法による直線近似クラス
    /// </summary>
    [Serializable]
    [DataContract]
    public class Line2D
    {
        // 直線の方向ベクトル
        [DataMember(Name = "vx")]
        public double Vx { get; private set; }

        /// <summary>
        /// Together with Vx this forms the direction; ShiftVertical and FitSize scale by its
        /// magnitude, so their distances match the given value only when the vector has unit
        /// length.
        /// </summary>
        [DataMember(Name = "vy")]
        public double Vy { get; private set; }

        /// <summary>
        /// 始点 x 座標
        /// </summary>
        [DataMember(Name = "x1")]
        public double X1 { get; private set; }

        /// <summary>
        /// 始点 y 座標
        /// </summary>
        [DataMember(Name = "y1")]
        public double Y1 { get; private set; }

        /// <param name="vx">直線の方向ベクトル</param>
        /// <param name="vy">直線の方向ベクトル</param>
        /// <param name="x1">直線が通る始点のx座標</param>
        /// <param name="y1">直線が通る始点のy座標</param>
        public Line2D(double vx, double vy, double x1, double y1)
        {
            Vx = vx;
            Vy = vy;
            X1 = x1;
            Y1 = y1;
        }

        /// <summary>
        /// 直線を言葉として作用しているベクトルに垂直になる方向に、指定した距離だけ平行移動させます
        /// </summary>
        /// <param name="distance">平行移動距離</param>
        public void ShiftVertical(double distance)
        {
            var vx = Vx * distance;
            var vy = Vy * distance;
            // Rotates the scaled direction by +90°, giving (-vy, vx) up to rounding; e.g. V=(1,0)
            // and distance 5 move the point by about (0, 5).
            var shiftX = vx * Math.Cos(Math.PI / 2) - vy * Math.Sin(Math.PI / 2);
            var shiftY = vx * Math.Sin(Math.PI / 2) + vy * Math.Cos(Math.PI / 2);
            X1 += shiftX;
            Y1 += shiftY;
        }

        /// <summary>
        /// 始点、終点を共に移動させます
        /// </summary>
        /// <param name="shiftX">シフトX</param>
        /// <param name="shiftY">シフトY</param>
        public void Shift(double shiftX, double shiftY)
        {
            X1 += shiftX;
            Y1 += shiftY;
        }

        public double GetVectorRadian()
        {
            // Atan2 keeps the quadrant, so the result lies in (-π, π]; e.g. V=(0,-1) gives -π/2.
            return Math.Atan2(Vy, Vx);
        }

        public double GetVectorAngle()
        {
            const double HalfCircleDegrees = 180;
            // e.g. -π/2 radians becomes -90 degrees.
            return GetVectorRadian() * HalfCircleDegrees / Math.PI;
        }

        /// <summary>
        /// 直線と任意の座標点との距離を計算します
        /// </summary>
        /// <param name="point">任意の座標</param>
        /// <returns>直線と任意の座標点との距離</returns>
        public double Distance(PointD point)
        {
            if (point == null) throw new ArgumentNullException(nameof(point));
            return Distance(point.X, point.Y);
        }

        /// <summary>
        /// 直線と座標点との距離を計算します
        /// </summary>
        /// <param name="x">X 座標</param>
        /// <param name="y">Y 座標</param>
        /// <returns>直線と座標点との距離</returns>
        public double Distance(double x, double y)
        {
            // 垂直の場合は、微小値で代用する
            var vx = Vx == 0 ? 1E-09 : Vx;

            // Rewrites the line as y = ax + b and applies the point-to-line formula; e.g. V=(1,1)
            // through (0,0) gives a=1, b=0, and point (1,0) lies 1/√2 ≈ 0.707 away.
            var a = Vy / vx;
            var b = Y1 - a * X1;
            return Math.Abs(y - a * x - b) / Math.Sqrt(1 + a * a);
        }

        /// <summary>
        /// 画像サイズを対角線の始点を始点として対角線の終点を終点とする
        /// </summary>
        /// <param name="width">指定した画像の横幅</param>
        /// <param name="height">指定した画像の縦幅</param>
        /// <param name="pt1">対角線の始点</param>
        /// <param name="pt2">対角線の終点</param>
        public void FitSize(int width, int height, out PointD pt1, out PointD pt2)
        {
            // Width plus height is never shorter than the true diagonal, so with a unit direction
            // both ends land outside the image from any point inside it; e.g. 640x480 gives 1120.
            var diagonal = width + height;
            FitSize(diagonal, out pt1, out pt2);
        }

        /// <summary>
        /// 指定した length を半径とする半径２倍の値の線レングスを対角線の始点を始点として
        /// 対角線の終点を終点とするように設定します
        /// </summary>
        /// <param name="length">対角線の半径値</param>
        /// <param name="pt1">対角線の始点</param>
        /// <param name="pt2">対角線の終点</param>
        public void FitSize(double length, out PointD pt1, out PointD pt2)
        {
            // The endpoints sit symmetrically at ±length along the direction, so the segment spans
            // 2·length·|V|.
            pt1 = new PointD
            {
                X = X1 - Vx * length,
                Y = Y1 - Vy * length
            };
            pt2 = new PointD
            {
                X = X1 + Vx * length,
                Y = Y1 + Vy * length
            };
        }

        public Line2D Clone()
        {
            return new Line2D(Vx, Vy, X1, Y1);
        }
    }
}
