/*
 * Holds a collection of contours and passes each measurement or range check on to the enabled
 * ones. The Calculate methods ask each enabled contour to compute a metric. The Check methods pass
 * range limits and an isOutRange flag to the matching per-contour check. Disabled contours are
 * skipped by both kinds of method, and also by GetEnableCount and ToBlobList. Add is the only way
 * contours enter the list, and it stamps each one with a sequential Id. Clone and Dispose, by
 * contrast, walk every contour, disabled ones included.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belsarel.VI.Core.Data
{
    public class ContourList : IDisposable
    {
        #region Private Field

        /// <summary>
        /// Keeps the contours in insertion order, which is also the order of their Ids.
        /// </summary>
        private readonly List<IContour> _contours;
        /// <summary>
        /// Holds the next Id that Add will hand out. It starts at 0 and only ever goes up, and it
        /// is never reset.
        /// </summary>
        private int _id;
        /// <summary>
        /// Set by Dispose(bool) so that a second Dispose call does nothing.
        /// </summary>
        private bool _disposed;

        #endregion

        #region Public Property

        /// <summary>
        /// Exposes the backing list itself as an IEnumerable rather than a copy, so anything
        /// enumerating it sees later Adds.
        /// </summary>
        public IEnumerable<IContour> Contours => _contours;

        #endregion

        #region Constructor

        public ContourList()
        {
            _contours = new List<IContour>();
            _id = 0;
        }

        #endregion

        #region Public Method

        /// <summary>
        /// Forwards isExcludeHole unchanged to each enabled contour. For example, with three
        /// contours of which one is disabled, the contour-level CalculateArea runs twice.
        /// </summary>
        public void CalculateArea(bool isExcludeHole)
        {
            foreach (var contour in _contours.Where(a => a.IsEnabled))
            {
                contour.CalculateArea(isExcludeHole);
            }
        }

        public void CalculateLength()
        {
            foreach (var contour in _contours.Where(a => a.IsEnabled))
            {
                contour.CalculateLength();
            }
        }

        /// <summary>
        /// The selected center type is passed unchanged to every enabled contour.
        /// </summary>
        public void CalculateRoundness(RoundnessCenterType roundnessCenterType)
        {
            foreach (var contour in _contours.Where(a => a.IsEnabled))
            {
                contour.CalculateRoundness(roundnessCenterType);
            }
        }

        public void CalculateCircularity()
        {
            foreach (var contour in _contours.Where(a => a.IsEnabled))
            {
                contour.CalculateCircularity();
            }
        }

        /// <summary>
        /// allowableDistance goes to each enabled contour as given; this method does no range
        /// checking of its own.
        /// </summary>
        public void CalculateLinearity(double allowableDistance)
        {
            foreach (var contour in _contours.Where(a => a.IsEnabled))
            {
                contour.CalculateLinearity(allowableDistance);
            }
        }

        /// <summary>
        /// Both length bounds are forwarded as a pair to each enabled contour.
        /// </summary>
        public void CalculateConvexHull(double minLength, double maxLength)
        {
            foreach (var contour in _contours.Where(a => a.IsEnabled))
            {
                contour.CalculateConvexHull(minLength, maxLength);
            }
        }

        public void CalculateLineLength()
        {
            foreach (var contour in _contours.Where(a => a.IsEnabled))
            {
                contour.CalculateLineLength();
            }
        }

        /// <summary>
        /// lineCount and isSmoothing are forwarded to each enabled contour as given.
        /// </summary>
        public void CalculatePolygonApproximation(int lineCount, bool isSmoothing)
        {
            foreach (var contour in _contours.Where(a => a.IsEnabled))
            {
                contour.CalculatePolygonApproximation(lineCount, isSmoothing);
            }
        }

        public void CalculateFarthestDistance()
        {
            foreach (var contour in _contours.Where(a => a.IsEnabled))
            {
                contour.CalculateFarthestDistance();
            }
        }

        public void CalculateLineSlope()
        {
            foreach (var contour in _contours.Where(a => a.IsEnabled))
            {
                contour.CalculateLineSlope();
            }
        }

        /// <summary>
        /// Only enabled contours compute, but each one is handed the whole backing list, disabled
        /// contours included. A contour's count can therefore take every contour in the collection
        /// into account.
        /// </summary>
        public void CalculateCount()
        {
            foreach (var contour in _contours.Where(a => a.IsEnabled))
            {
                contour.CalculateCount(_contours);
            }
        }

        /// <summary>
        /// Unlike the other Calculate methods, this one also skips contours whose Ellipse is
        /// already set. Calling it twice therefore only computes for contours that still have no
        /// Ellipse.
        /// </summary>
        public void CalculateEllipseDiameter()
        {
            foreach (var contour in _contours.Where(a => a.IsEnabled && a.Ellipse == null))
            {
                contour.CalculateEllipseDiameter();
            }
        }

        public void CalculateLineDensity()
        {
            foreach (var contour in _contours.Where(a => a.IsEnabled))
            {
                contour.CalculateLineDensity();
            }
        }

        public void CalculateLineWidth()
        {
            foreach (var contour in _contours.Where(a => a.IsEnabled))
            {
                contour.CalculateLineWidth();
            }
        }

        /// <summary>
        /// Each Check method follows this pattern: the bounds and the isOutRange flag go unchanged
        /// to every enabled contour, and disabled contours are left untouched.
        /// </summary>
        public void CheckArea(double minArea, double maxArea, bool isOutRange)
        {
            foreach (var contour in _contours.Where(a => a.IsEnabled))
            {
                contour.CheckArea(minArea, maxArea, isOutRange);
            }
        }

        public void CheckLength(double minLength, double maxLength, bool isOutRange)
        {
            foreach (var contour in _contours.Where(a => a.IsEnabled))
            {
                contour.CheckLength(minLength, maxLength, isOutRange);
            }
        }

        public void CheckHoles(int minCount, int maxCount, bool isOutRange)
        {
            foreach (var contour in _contours.Where(a => a.IsEnabled))
            {
                contour.CheckHoles(minCount, maxCount, isOutRange);
            }
        }

        public void CheckRoundness(double minRate, double maxRate, bool isOutRange)
        {
            foreach (var contour in _contours.Where(a => a.IsEnabled))
            {
                contour.CheckRoundness(minRate, maxRate, isOutRange);
            }
        }

        public void CheckCircularity(double minRate, double maxRate, bool isOutRange)
        {
            foreach (var contour in _contours.Where(a => a.IsEnabled))
            {
                contour.CheckCircularity(minRate, maxRate, isOutRange);
            }
        }

        public void CheckLinearity(double minRate, double maxRate, bool isOutRange)
        {
            foreach (var contour in _contours.Where(a => a.IsEnabled))
            {
                contour.CheckLinearity(minRate, maxRate, isOutRange);
            }
        }

        public void CheckConvexHull(int minCount, int maxCount, bool isOutRange)
        {
            foreach (var contour in _contours.Where(a => a.IsEnabled))
            {
                contour.CheckConvexHull(minCount, maxCount, isOutRange);
            }
        }

        public void CheckLineLength(double minLength, double maxLength, bool isOutRange)
        {
            foreach (var contour in _contours.Where(a => a.IsEnabled))
            {
                contour.CheckLineLength(minLength, maxLength, isOutRange);
            }
        }

        /// <summary>
        /// This check takes the lineCount alongside the length bounds and the flag.
        /// </summary>
        public void CheckPolygonApproximation(int lineCount, double minLength, double maxLength, bool isOutRange)
        {
            foreach (var contour in _contours.Where(a => a.IsEnabled))
            {
                contour.CheckPolygonApproximation(lineCount, minLength, maxLength, isOutRange);
            }
        }

        public void CheckFarthestDistance(double minLength, double maxLength, bool isOutRange)
        {
            foreach (var contour in _contours.Where(a => a.IsEnabled))
            {
                contour.CheckFarthestDistance(minLength, maxLength, isOutRange);
            }
        }

        public void CheckLineSlope(double minSlope, double maxSlope, bool isOutRange)
        {
            foreach (var contour in _contours.Where(a => a.IsEnabled))
            {
                contour.CheckLineSlope(minSlope, maxSlope, isOutRange);
            }
        }

        public void CheckCount(int minCount, int maxCount, bool isOutRange)
        {
            foreach (var contour in _contours.Where(a => a.IsEnabled))
            {
                contour.CheckCount(minCount, maxCount, isOutRange);
            }
        }

        /// <summary>
        /// This check runs on every enabled contour whether or not its Ellipse was set. The same
        /// holds for the long-diameter check below.
        /// </summary>
        public void CheckEllipseShortDiameter(double minDiameter, double maxDiameter, bool isOutRange)
        {
            foreach (var contour in _contours.Where(a => a.IsEnabled))
            {
                contour.CheckEllipseShortDiameter(minDiameter, maxDiameter, isOutRange);
            }
        }

        public void CheckEllipseLongDiameter(double minDiameter, double maxDiameter, bool isOutRange)
        {
            foreach (var contour in _contours.Where(a => a.IsEnabled))
            {
                contour.CheckEllipseLongDiameter(minDiameter, maxDiameter, isOutRange);
            }
        }

        public void CheckLineDensity(double minDensity, double maxDensity, bool isOutRange)
        {
            foreach (var contour in _contours.Where(a => a.IsEnabled))
            {
                contour.CheckLineDensity(minDensity, maxDensity, isOutRange);
            }
        }

        public void CheckLineMaxWidth(double minLength, double maxLength, bool isOutRange)
        {
            foreach (var contour in _contours.Where(a => a.IsEnabled))
            {
                contour.CheckLineMaxWidth(minLength, maxLength, isOutRange);
            }
        }

        public void CheckLineMinWidth(double minLength, double maxLength, bool isOutRange)
        {
            foreach (var contour in _contours.Where(a => a.IsEnabled))
            {
                contour.CheckLineMinWidth(minLength, maxLength, isOutRange);
            }
        }

        public void CheckLineVarianceWidth(double minLength, double maxLength, bool isOutRange)
        {
            foreach (var contour in _contours.Where(a => a.IsEnabled))
            {
                contour.CheckLineVarianceWidth(minLength, maxLength, isOutRange);
            }
        }

        /// <summary>
        /// A null contour throws before the counter is touched, so a rejected call consumes no Id.
        /// </summary>
        public void Add(IContour contour)
        {
            if (contour == null)
            {
                throw new ArgumentNullException(nameof(contour));
            }

            // Post-increment gives the first contour Id 0 and the second Id 1, and so on.
            contour.Id = _id++;
            _contours.Add(contour);
        }

        /// <summary>
        /// Counts only the enabled contours, so the result can be smaller than the number of
        /// contours held.
        /// </summary>
        public int GetEnableCount()
        {
            return _contours.Count(a => a.IsEnabled);
        }

        /// <summary>
        /// Every contour, enabled or not, is cloned and passed through the new list's Add. The new
        /// list's counter therefore renumbers the clones 0, 1, 2 and so on in the same order.
        /// Because the source was numbered the same way by Add, the Ids match, and the clone's next
        /// Id equals the contour count.
        /// </summary>
        public ContourList Clone()
        {
            var contourList = new ContourList();
            foreach (var contour in _contours)
            {
                contourList.Add(contour.Clone());
            }

            return contourList;
        }

        /// <summary>
        /// isOrigin is forwarded to each enabled contour's ToBlob. Disabled contours are dropped,
        /// so when any is disabled a blob's index in the result no longer equals its contour's Id.
        /// </summary>
        public List<IBlob> ToBlobList(bool isOrigin = false)
        {
            return _contours.Where(a => a.IsEnabled).Select(a => a.ToBlob(isOrigin)).ToList();
        }

        /// <summary>
        /// When disposing is true, each held contour is disposed. The list still holds those
        /// contours afterwards, since it is not cleared.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                if (_contours != null)
                {
                    foreach (var contour in _contours)
                    {
                        // The null-conditional call skips null entries, though Add never stores a
                        // null.
                        contour?.Dispose();
                    }
                }
            }

            _disposed = true;
        }

        /// <summary>
        /// GC.SuppressFinalize is called after Dispose(true) so the runtime skips finalization for
        /// this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
