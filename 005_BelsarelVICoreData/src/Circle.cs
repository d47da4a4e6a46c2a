/*
 * A center point and radius, serialized as "centerPoint" and "radius"; the radius can only be set
 * through the constructor. Shift moves the existing PointD in place, so any other holder of that
 * point sees the move, while Clone gives the copy its own PointD.
 */
using System;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Data
{
    [Serializable]
    [DataContract]
    public class Circle
    {
        [DataMember(Name = @"centerPoint")]
        public PointD CenterPoint { get; private set; }

        [DataMember(Name = @"radius")]
        public float Radius { get; }

        public Circle(PointD centerPoint, float radius)
        {
            CenterPoint = centerPoint;
            Radius = radius;
        }

        public void Shift(double shiftX, double shiftY)
        {
            CenterPoint.X += shiftX;
            CenterPoint.Y += shiftY;
        }

        public Circle Clone() => new Circle(new PointD(CenterPoint.X, CenterPoint.Y), Radius);
    }
}
