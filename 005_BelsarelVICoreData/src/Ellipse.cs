/*
 * Holds an ellipse as a center point, two LineLength diameters and an angle in radians, and can
 * move, draw and copy it. Shift changes the center object and both diameters in place, while Draw
 * with a nonzero offset draws a Clone so this instance never moves. The private setters mean the
 * properties are assigned only in the constructor.
 */
using System;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// 楕円を表現するクラスです。
    /// </summary>
    [Serializable]
    [DataContract]
    public class Ellipse
    {
        /// <summary>
        /// 楕円の中心座標を取得します。
        /// </summary>
        [DataMember(Name = "centerPoint")]
        public PointD CenterPoint { get; private set; }

        /// <summary>
        /// 楕円の短径を取得します。
        /// </summary>
        [DataMember(Name = "shortDiameter")]
        public LineLength ShortDiameter { get; private set; }

        /// <summary>
        /// 楕円の長径を取得します。
        /// </summary>
        [DataMember(Name = "longDiameter")]
        public LineLength LongDiameter { get; private set; }

        /// <summary>
        /// 楕円の角度(ラジアン)を取得します。
        /// </summary>
        [DataMember(Name = "angle")]
        public double Angle { get; private set; }

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        /// <param name="centerPoint">楕円の中心座標</param>
        /// <param name="shortDiameter">楕円の短径</param>
        /// <param name="longDiameter">楕円の長径</param>
        /// <param name="angle">楕円の角度(ラジアン)</param>
        public Ellipse(PointD centerPoint, 
            LineLength shortDiameter, 
            LineLength longDiameter,
            double angle)
        {
            // The center point is stored as given, with no null check. Shift and Draw add to its X
            // and Y through the property, which compiles only because PointD is a reference type,
            // so those changes reach this very object and anyone else holding it.
            this.CenterPoint = centerPoint;
            this.ShortDiameter = shortDiameter
                ?? throw new ArgumentNullException(nameof(shortDiameter));
            this.LongDiameter = longDiameter
                ?? throw new ArgumentNullException(nameof(longDiameter));
            this.Angle = angle;
        }

        /// <summary>
        /// 楕円を移動させます。
        /// </summary>
        /// <param name="shiftX">X方向のシフト量</param>
        /// <param name="shiftY">Y方向のシフト量</param>
        public void Shift(double shiftX, double shiftY)
        {
            this.CenterPoint.X += shiftX;
            this.CenterPoint.Y += shiftY;
            this.ShortDiameter.Shift(shiftX, shiftY);
            this.LongDiameter.Shift(shiftX, shiftY);
        }

        /// <summary>
        /// 楕円を描画します。
        /// </summary>
        /// <param name="image">対象とする画像</param>
        /// <param name="color">線の色</param>
        /// <param name="thickness">線の太さ</param>
        /// <param name="offsetX">描画を行うX位置のオフセット</param>
        /// <param name="offsetY">描画を行うY位置のオフセット</param>
        public void Draw(IImage image, System.Drawing.Color color,
            int thickness, int offsetX = 0, int offsetY = 0)
        {
            if(image == null)
            {
                throw new ArgumentNullException(nameof(image));
            }

            Ellipse ellipse;
            if(offsetX == 0 && offsetY ==0) // オフセットが0の場合、自身を描画
            {
                ellipse = this;
            }
            else
            {
                // With an offset of (5, -3) and a center of (10, 10), the clone is drawn at (15,
                // 7) while this ellipse stays at (10, 10); only the clone's center is moved, its
                // diameters are drawn as cloned.
                ellipse = this.Clone();
                ellipse.CenterPoint.X += offsetX;
                ellipse.CenterPoint.Y += offsetY;
            }

            image.DrawEllipse(ellipse, color, thickness);
        }

        /// <summary>
        /// Ellipseのディープコピーインスタンスを取得します。
        /// </summary>
        public Ellipse Clone()
        {
            // A new PointD is built so the copy's center can be shifted without touching this one,
            // and the Angle double is copied by value.
            return new Ellipse(
                new PointD(this.CenterPoint.X, this.CenterPoint.Y),
                this.ShortDiameter.Clone(),
                this.LongDiameter.Clone(),
                this.Angle);
        }
    }
}
