/*
 * Holds a contour's points together with their area, which is computed once in the constructor
 * from ContourArea. Draw paints those points onto an image, shifted by an optional offset. Clone
 * builds a new instance from Points.Clone(), so the area is computed again. Dispose releases the
 * points and sets the reference to null, so Draw and Clone are meant to be called before it.
 */
using Belsarel.VI.Core.Data;
using System;

namespace Belsarel.VI.Core.Data
{
    [Serializable]
    [System.Runtime.Serialization.DataContractAttribute]
    public class DeficitMaxArea : IDisposable
    {
        #region Public Properties

        /// <summary>
        /// Set only in the constructor, so it reflects the points as they were at construction.
        /// </summary>
        public double Area { get; private set; }

        public IContourPoints Points { get; private set; }

        #endregion

        #region Public Methods

        public DeficitMaxArea(IContourPoints points)
        {
            if (points == null)
            {
                throw new ArgumentNullException(nameof(points));
            }

            this.Points = points;

            // 计算轮廓面积
            this.Area = points.ContourArea();
        }

        public void Draw(IImage image, System.Drawing.Color color, int thickness, int offsetX = 0, int offsetY = 0)
        {
            if (image == null)
            {
                throw new ArgumentNullException(nameof(image));
            }

            image.DrawContours(this.Points, color, thickness, offsetX, offsetY);
        }

        public DeficitMaxArea Clone()
        {
            return new DeficitMaxArea(this.Points.Clone());
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing after the first one.
            if (!this._DisposedValue)
            {
                if (disposing)
                {
                    this.Points?.Dispose();
                    this.Points = null;
                }

                this._DisposedValue = true;
            }
        }

        public void Dispose()
        {
            // 不要更改此代码。请将清理代码放入“Dispose(bool disposing)”方法中
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Becomes true after the first Dispose call and is never reset.
        /// </summary>
        private bool _DisposedValue = false;

        #endregion
    }
}
