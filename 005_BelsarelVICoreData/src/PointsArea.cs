using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
namespace Belsarel.VI.Core.Data
{
    [Serializable]
    [DataContract]
    public class PointsArea
    {
        /// <summary>
        /// Serialized under the lower-case keys "points" and "area"; private setters fix both
        /// values after construction.
        /// </summary>
        [DataMember(Name = "points")]
        public List<PointD> Points { get; private set; }
        [DataMember(Name = "area")]
        public double Area { get; private set; }

        private PointsArea() { }

        /// <summary>
        /// Keeps the caller's list itself, not a copy, and takes the area as given rather than
        /// computing it from the points.
        /// </summary>
        public PointsArea(List<PointD> points, double area)
        {
            Points = points;
            Area = area;
        }
    }
}
