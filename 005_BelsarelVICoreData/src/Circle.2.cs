using System;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// Blob検査の円情報
    /// </summary>
    [DataContract, Serializable]
    public class Circle
    {
        /// <summary>
        /// 中心座標
        /// </summary>
        [DataMember(Name = "centerPoint")]
        public PointD CenterPoint { get; private set; }

        /// <summary>
        /// 半径
        /// </summary>
        [DataMember(Name = "radius")]
        public float Radius { get; private set; }

        /// <summary>
        /// Circleを生成する
        /// </summary>
        /// <param name="centerPoint">中心座標</param>
        /// <param name="radius">半径</param>
        public Circle(PointD centerPoint, float radius)
        {
            // The point is stored by reference, not copied.
            this.CenterPoint = centerPoint;
            this.Radius = radius;
        }

        public void Shift(double shiftX, double shiftY)
        {
            // The centre is changed in place, so a caller holding the same PointD also moves.
            CenterPoint.X += shiftX;
            CenterPoint.Y += shiftY;
        }

        /// <summary>
        /// コピーを作成する
        /// </summary>
        public Circle Clone()
        {
            // A new centre point, so a later Shift on either one leaves the other in place.
            return new Circle(new PointD(this.CenterPoint.X, this.CenterPoint.Y), this.Radius);
        }
    }
}
