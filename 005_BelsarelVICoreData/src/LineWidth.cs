/*
 * Serializable list of width segments measured along a line. The maximum, minimum and variance are
 * recomputed from the list every time they are read, so a change to the list shows up at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// 線状の輪郭の幅（近似直線に沿った各位置の幅）
    /// </summary>
    [DataContract, Serializable]
    public class LineWidth
    {
        [DataMember(Name = "widths")]
        public List<LineLength> Widths { get; private set; }

        /// <summary>
        /// 最大幅（幅がない場合は null）
        /// </summary>
        public LineLength MaxWidth => Widths.OrderByDescending(width => width.Length).FirstOrDefault();

        /// <summary>
        /// 最小幅（幅がない場合は null）
        /// </summary>
        public LineLength MinWidth => Widths.OrderBy(width => width.Length).FirstOrDefault();

        /// <summary>
        /// 幅の分散
        /// </summary>
        public double Variance
        {
            get
            {
                // An empty list gives 0 here, because Average would throw on an empty sequence.
                if (Widths.Count == 0) return 0;
                var mean = Widths.Average(width => width.Length);
                // Population variance, dividing by the count. For example, widths 2 and 4 give a
                // mean of 3 and a variance of 1.
                return Widths.Average(width => (width.Length - mean) * (width.Length - mean));
            }
        }

        public LineWidth(List<LineLength> widths)
        {
            // A null list is rejected. An empty list is allowed, and then MaxWidth and MinWidth
            // return null.
            Widths = widths ?? throw new ArgumentNullException(nameof(widths));
        }

        /// <summary>
        /// Deep copy: each LineLength is cloned along with its points.
        /// </summary>
        public LineWidth Clone() => new LineWidth(Widths.Select(width => width.Clone()).ToList());
    }
}
