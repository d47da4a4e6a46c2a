/*
 * Serializable closed polygon whose vertices are joined in order, with the last vertex joined back
 * to the first. LineCount starts as the number of edges, and CheckDistance can later replace it
 * with the number of edges whose length falls in a range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// 近似多角形（頂点を順に結んだ閉じた多角形）
    /// </summary>
    [DataContract, Serializable]
    public class Polygon
    {
        [DataMember(Name = "points")]
        public List<PointD> Points { get; private set; }

        /// <summary>
        /// 辺の数（CheckDistance の後は長さの範囲内にある辺の数）
        /// </summary>
        [DataMember(Name = "lineCount")]
        public int LineCount { get; private set; }

        public Polygon(List<PointD> points)
        {
            Points = points ?? throw new ArgumentNullException(nameof(points));
            // A closed polygon has as many edges as vertices.
            LineCount = points.Count;
        }

        /// <summary>
        /// 長さが範囲内の辺だけを数える（maxLength が負の場合は上限なし）
        /// </summary>
        public void CheckDistance(double minLength, double maxLength)
        {
            // Edge i runs from vertex i to vertex (i + 1) % Count, so the last vertex wraps to the
            // first. For example, edges of length 3, 5, 3 and 5 with minLength 4 and maxLength -1
            // give LineCount 2. An empty list gives 0.
            LineCount = Points.Select((point, index) => point.CalculateDistance(Points[(index + 1) % Points.Count]))
                .Count(length => length >= minLength && (maxLength < 0 || length <= maxLength));
        }

        /// <summary>
        /// LineCount is copied explicitly because the constructor would reset it to the vertex
        /// count.
        /// </summary>
        public Polygon Clone() => new Polygon(Points.Select(point => new PointD(point.X, point.Y)).ToList()) { LineCount = LineCount };
    }
}
