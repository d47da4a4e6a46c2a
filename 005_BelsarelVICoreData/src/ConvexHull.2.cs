/*
 * Wraps the point set of a convex hull together with a cached Count that mirrors the points'
 * Height. The constructor and CheckLineLength both refresh Count from Points, and Draw relies on
 * it to skip a hull with no points.
 */
using System;
using System.Drawing;

namespace Belsarel.VI.Core.Data
{
    public class ConvexHull : IDisposable
    {
        #region Private Field

        private int _count;
        private IContourPoints _points;
        private bool _disposed;

        #endregion

        #region Public Property

        public int Count
        {
            get => _count;
            private set => _count = value;
        }

        public IContourPoints Points
        {
            get => _points;
            private set => _points = value;
        }

        #endregion

        #region Constructor

        public ConvexHull(IContourPoints points)
        {
            Points = points ?? throw new ArgumentNullException(nameof(points));
            // Count is taken from the points' Height at construction time.
            Count = points.Height;
        }

        #endregion

        #region Public Method

        public void CheckLineLength(double minLength, double maxLength)
        {
            Points.CheckLineLength(minLength, maxLength);

            // Points.CheckLineLength may change how many points the hull holds, so Count is read
            // again from Height afterwards. Without this step Draw would see a stale Count.
            Count = Points.Height;
        }

        public void Draw(IImage image, Color color, int thickness, int offsetX = 0, int offsetY = 0)
        {
            if (image == null)
            {
                throw new ArgumentNullException(nameof(image));
            }

            // With a Count of 0, nothing is drawn and DrawContours is never called.
            if (Count > 0)
            {
                image.DrawContours(Points, color, thickness, offsetX, offsetY);
            }
        }

        /// <summary>
        /// Clones the points and builds a new hull from them, so the clone's Count comes from the
        /// copied points' Height.
        /// </summary>
        public ConvexHull Clone()
        {
            return new ConvexHull(Points.Clone());
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // After disposal Points is null, so later calls that use Points will fail.
                Points?.Dispose();
                Points = null;
            }

            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
