/*
 * Wraps an image of convex-hull vertices and treats the image's Height as the vertex count. Count
 * is read from Points when the hull is built and read again after CheckLineLength, so it follows
 * whatever Points holds after that call. Draw does nothing while Count is 0. Clone copies the
 * vertex image, and Dispose releases it.
 */
using System.Drawing;

namespace Belsarel.VI.Core.Data
{
    public class ConvexHull :
        System.IDisposable
    {
        /// <summary>
        /// 凸包の数を取得する
        /// </summary>
        public int Count { get; private set; }

        /// <summary>
        /// 凸包の頂点群を取得する
        /// </summary>
        public IImage Points { get; private set; }

        private bool _Disposed;

        public ConvexHull(IImage points)
        {
            this.Points = points ?? throw new System.ArgumentNullException(nameof(points));
            // Count is a cached copy of Points.Height, not a live value, so it must be refreshed
            // whenever Points may change.
            this.Count = points.Height;
        }

        /// <summary>
        /// 辺の長さを検査する
        /// </summary>
        public void CheckLineLength(double minLength, double maxLength)
        {
            this.Points.CheckLineLength(minLength, maxLength);
            // Read again because the check works on Points, and Count has to match the rows left
            // after it.
            this.Count = this.Points.Height;
        }

        /// <summary>
        /// 描画する
        /// </summary>
        public void Draw(IImage image, Color color, int thickness, int offsetX = 0, int offsetY = 0)
        {
            if (image == null)
            {
                throw new System.ArgumentNullException(nameof(image));
            }

            // A hull with no vertices is skipped instead of being passed to DrawContours.
            if (this.Count > 0)
            {
                image.DrawContours(this.Points, color, thickness, offsetX, offsetY);
            }
        }

        /// <summary>
        /// 複製する
        /// </summary>
        public ConvexHull Clone()
        {
            // Clones the vertex image so the copy and the original can be disposed independently.
            // The new constructor sets Count again from the cloned image's height.
            var clone = new ConvexHull(this.Points.Clone());
            return clone;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (this._Disposed)
            {
                return;
            }

            if (disposing)
            {
                Points?.Dispose();
                // Set to null so the disposed image cannot be reached through this instance
                // afterwards.
                Points = null;
            }

            this._Disposed = true;
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
