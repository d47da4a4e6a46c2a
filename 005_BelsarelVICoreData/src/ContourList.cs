/*
 * Holds a growing list of contours and passes each Calculate, Check and Draw request on to every
 * contour whose IsEnabled is true, passing the caller's arguments through unchanged. Disabled
 * contours are skipped by those loops but are still kept, cloned and disposed with the rest. Add
 * gives each contour an id from a private counter. The Draw methods check the image once, then for
 * each enabled contour either draw a per-contour result object or skip it when that object is
 * null. They always pass the contour's own BoundingBox X and Y as the drawing offset. ToBlobList
 * and GetEnableCount expose only the enabled contours.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Belsarel.VI.Core.Data
{
    public class ContourList :
        System.IDisposable
    {
        /// <summary>
        /// Filled only through Add, which keeps every stored contour non-null and gives each one an
        /// id.
        /// </summary>
        private List<IContour> _Contours;
        /// <summary>
        /// Returns the same list instance typed as IEnumerable, not a copy, so callers enumerate
        /// live contents, including disabled contours.
        /// </summary>
        public IEnumerable<IContour> Contours { get => _Contours; }

        /// <summary>
        /// Next id to hand out. It starts at 0 and only ever increases in Add, so ids follow
        /// insertion order: 0, 1, 2 and so on.
        /// </summary>
        private int _CurrentMaxId;

        /// <summary>
        /// Set by the first Dispose call so that later calls return at once instead of disposing
        /// the contours again.
        /// </summary>
        private bool _Disposed;

        public ContourList()
        {
            this._Contours = new List<IContour>();
            this._CurrentMaxId = 0;
        }

        /// <summary>
        /// 面積を計算する
        /// </summary>
        public void CalculateArea()
        {
            // Where filters lazily, so IsEnabled is read for each contour as the loop reaches it.
            // An empty list, or one with no enabled contours, does nothing here or in any of the
            // following Calculate, Check and Draw loops.
            foreach (IContour contour in this._Contours.Where(contour => contour.IsEnabled))
            {
                contour.CalculateArea();
            }
        }

        /// <summary>
        /// 大径を計算する
        /// </summary>
        public void CalculateLength()
        {
            foreach (IContour contour in this._Contours.Where(contour => contour.IsEnabled))
            {
                contour.CalculateLength();
            }
        }

        /// <summary>
        /// 真円度を計算する
        /// </summary>
        public void CalculateRoundness()
        {
            foreach (IContour contour in this._Contours.Where(contour => contour.IsEnabled))
            {
                contour.CalculateRoundness();
            }
        }

        /// <summary>
        /// 真円度（重心）を計算する
        /// </summary>
        public void CalculateCircularity()
        {
            foreach (IContour contour in this._Contours.Where(contour => contour.IsEnabled))
            {
                contour.CalculateCircularity();
            }
        }

        /// <summary>
        /// 真直度を計算する
        /// </summary>
        public void CalculateLinearity(double allowableDistance)
        {
            foreach (IContour contour in this._Contours.Where(contour => contour.IsEnabled))
            {
                // allowableDistance is passed on as-is; its meaning and range are decided by each
                // contour, not here.
                contour.CalculateLinearity(allowableDistance);
            }
        }

        /// <summary>
        /// 凸包を計算する
        /// </summary>
        public void CalculateConvexHull(double minLength, double maxLength)
        {
            foreach (IContour contour in this._Contours.Where(contour => contour.IsEnabled))
            {
                // Both bounds go to every enabled contour unchanged, so all contours share one
                // length window for this step.
                contour.CalculateConvexHull(minLength, maxLength);
            }
        }

        /// <summary>
        /// 凸包の辺の長さを計算する
        /// </summary>
        public void CalculateLineLength()
        {
            foreach (IContour contour in this._Contours.Where(contour => contour.IsEnabled))
            {
                contour.CalculateLineLength();
            }
        }

        /// <summary>
        /// 多角形近似を計算する
        /// </summary>
        public void CalculatePolygonApproximation(int lineCount)
        {
            foreach (IContour contour in this._Contours.Where(contour => contour.IsEnabled))
            {
                // lineCount is the same for every contour. No validation happens at this level, so
                // a zero or negative count reaches each contour as given.
                contour.CalculatePolygonApproximation(lineCount);
            }
        }

        /// <summary>
        /// 最大径を計算する
        /// </summary>
        public void CalculateFarthestDistance()
        {
            foreach (IContour contour in this._Contours.Where(contour => contour.IsEnabled))
            {
                contour.CalculateFarthestDistance();
            }
        }

        /// <summary>
        /// 最大経路の傾きを計算する
        /// </summary>
        public void CalculateLineSlope()
        {
            foreach (IContour contour in this._Contours.Where(contour => contour.IsEnabled))
            {
                contour.CalculateLineSlope();
            }
        }

        /// <summary>
        /// 面積を検査する
        /// </summary>
        public void CheckArea(double minArea, double maxArea, bool isOutRange)
        {
            // Like the other Check methods, this returns nothing and gathers nothing. Each enabled
            // contour receives the bounds and the isOutRange flag, and any outcome stays with that
            // contour.
            foreach (IContour contour in this._Contours.Where(contour => contour.IsEnabled))
            {
                contour.CheckArea(minArea, maxArea, isOutRange);
            }
        }

        /// <summary>
        /// 大きさを検査する
        /// </summary>
        public void CheckLength(double minLength, double maxLength, bool isOutRange)
        {
            foreach (IContour contour in this._Contours.Where(contour => contour.IsEnabled))
            {
                contour.CheckLength(minLength, maxLength, isOutRange);
            }
        }

        /// <summary>
        /// 穴の数を検査する
        /// </summary>
        public void CheckHoles(int minCount, int maxCount, bool isOutRange)
        {
            foreach (IContour contour in this._Contours.Where(contour => contour.IsEnabled))
            {
                contour.CheckHoles(minCount, maxCount, isOutRange);
            }
        }

        /// <summary>
        /// 真円度を検査する
        /// </summary>
        public void CheckRoundness(double minRate, double maxRate, bool isOutRange)
        {
            foreach (IContour contour in this._Contours.Where(contour => contour.IsEnabled))
            {
                contour.CheckRoundness(minRate, maxRate, isOutRange);
            }
        }

        /// <summary>
        /// 真円度（重心）を検査する
        /// </summary>
        public void CheckCircularity(double minRate, double maxRate, bool isOutRange)
        {
            foreach (IContour contour in this._Contours.Where(contour => contour.IsEnabled))
            {
                contour.CheckCircularity(minRate, maxRate, isOutRange);
            }
        }

        /// <summary>
        /// 真直度を検査する
        /// </summary>
        public void CheckLinearity(double minRate, double maxRate, bool isOutRange)
        {
            foreach (IContour contour in this._Contours.Where(contour => contour.IsEnabled))
            {
                contour.CheckLinearity(minRate, maxRate, isOutRange);
            }
        }

        /// <summary>
        /// 凸包の数を検査する
        /// </summary>
        public void CheckConvexHull(int minCount, int maxCount, bool isOutRange)
        {
            foreach (IContour contour in this._Contours.Where(contour => contour.IsEnabled))
            {
                contour.CheckConvexHull(minCount, maxCount, isOutRange);
            }
        }

        /// <summary>
        /// 凸包の辺の長さを検査する
        /// </summary>
        public void CheckLineLength(double minLength, double maxLength, bool isOutRange)
        {
            foreach (IContour contour in this._Contours.Where(contour => contour.IsEnabled))
            {
                contour.CheckLineLength(minLength, maxLength, isOutRange);
            }
        }

        /// <summary>
        /// 多角形近似を検査する
        /// </summary>
        public void CheckPolygonApproximation(int lineCount, double minLength, double maxLength, bool isOutRange)
        {
            foreach (IContour contour in this._Contours.Where(contour => contour.IsEnabled))
            {
                // The polygon check takes lineCount as well as the length window and passes all
                // four values to each contour in the same order.
                contour.CheckPolygonApproximation(lineCount, minLength, maxLength, isOutRange);
            }
        }

        /// <summary>
        /// 最大経路を検査する
        /// </summary>
        public void CheckFarthestDistance(double minLength, double maxLength, bool isOutRange)
        {
            foreach (IContour contour in this._Contours.Where(contour => contour.IsEnabled))
            {
                contour.CheckFarthestDistance(minLength, maxLength, isOutRange);
            }
        }

        /// <summary>
        /// 最大経路の傾きを検査する
        /// </summary>
        public void CheckLineSlope(double minSlope, double maxSlope, bool isOutRange)
        {
            foreach (IContour contour in this._Contours.Where(contour => contour.IsEnabled))
            {
                contour.CheckLineSlope(minSlope, maxSlope, isOutRange);
            }
        }

        /// <summary>
        /// 輪郭線を描画する
        /// </summary>
        public void DrawContours(IImage image, Color color, int thickness)
        {
            if (image == null)
            {
                // The null check runs before the loop, so a null image throws even when the list
                // is empty or no contour is enabled.
                throw new System.ArgumentNullException(nameof(image));
            }

            foreach (IContour contour in this.Contours.Where(contour => contour.IsEnabled))
            {
                // The offset is each contour's own BoundingBox corner rather than one shared
                // value, so every contour is shifted by its own X and Y.
                contour.Draw(image, color, thickness, contour.BoundingBox.X, contour.BoundingBox.Y);
            }
        }

        /// <summary>
        /// 穴の輪郭線を描画する
        /// </summary>
        public void DrawHoles(IImage image, Color color, int thickness)
        {
            if (image == null)
            {
                throw new System.ArgumentNullException(nameof(image));
            }

            foreach (IContour contour in this.Contours.Where(contour => contour.IsEnabled))
            {
                // The null-conditional call skips contours whose Holes is null, so they draw
                // nothing instead of throwing.
                contour.Holes?.Draw(image, color, thickness, contour.BoundingBox.X, contour.BoundingBox.Y);
            }
        }

        /// <summary>
        /// 真円度を描画する
        /// </summary>
        public void DrawRoundness(IImage image, Color inscribedCircleColor, Color circumscribedCircleColor, int thickness)
        {
            if (image == null)
            {
                throw new System.ArgumentNullException(nameof(image));
            }

            foreach (IContour contour in this.Contours.Where(contour => contour.IsEnabled))
            {
                if (contour.Roundness == null)
                {
                    // A contour without a Roundness result is skipped, so both circles are drawn
                    // only for contours that have one.
                    continue;
                }
                contour.Roundness.DrawInscribedCircle(image, inscribedCircleColor, thickness, contour.BoundingBox.X, contour.BoundingBox.Y);
                contour.Roundness.DrawCircumscribedCircle(image, circumscribedCircleColor, thickness, contour.BoundingBox.X, contour.BoundingBox.Y);
            }
        }

        /// <summary>
        /// 真直度を描画する
        /// </summary>
        public void DrawLinearity(IImage image, Color fitLineColor, Color borderLineColor, int thickness)
        {
            if (image == null)
            {
                throw new System.ArgumentNullException(nameof(image));
            }

            foreach (IContour contour in this.Contours.Where(contour => contour.IsEnabled))
            {
                if (contour.Linearity == null)
                {
                    continue;
                }
                // The fit line has its own colour, while the upper and lower border lines below
                // share borderLineColor.
                contour.Linearity.DrawFitLine(image, fitLineColor, thickness, contour.BoundingBox.X, contour.BoundingBox.Y);
                contour.Linearity.DrawUpperLine(image, borderLineColor, thickness, contour.BoundingBox.X, contour.BoundingBox.Y);
                contour.Linearity.DrawLowerLine(image, borderLineColor, thickness, contour.BoundingBox.X, contour.BoundingBox.Y);
            }
        }

        /// <summary>
        /// 凸包を描画する
        /// </summary>
        public void DrawConvexHull(IImage image, Color color, int thickness)
        {
            if (image == null)
            {
                throw new System.ArgumentNullException(nameof(image));
            }

            foreach (IContour contour in this.Contours.Where(contour => contour.IsEnabled))
            {
                // As with Holes, a null ConvexHull is skipped. The same pattern follows for
                // LineLength, Polygon, FarthestDistancePointPair and LineSlope.
                contour.ConvexHull?.Draw(image, color, thickness, contour.BoundingBox.X, contour.BoundingBox.Y);
            }
        }

        /// <summary>
        /// 凸包の辺の長さを描画する
        /// </summary>
        public void DrawLineLength(IImage image, Color color, int thickness)
        {
            if (image == null)
            {
                throw new System.ArgumentNullException(nameof(image));
            }

            foreach (IContour contour in this.Contours.Where(contour => contour.IsEnabled))
            {
                contour.LineLength?.Draw(image, color, thickness, contour.BoundingBox.X, contour.BoundingBox.Y);
            }
        }

        /// <summary>
        /// 多角形を描画する
        /// </summary>
        public void DrawPolygonApproximation(IImage image, Color color, int thickness)
        {
            if (image == null)
            {
                throw new System.ArgumentNullException(nameof(image));
            }

            foreach (IContour contour in this.Contours.Where(contour => contour.IsEnabled))
            {
                contour.Polygon?.Draw(image, color, thickness, contour.BoundingBox.X, contour.BoundingBox.Y);
            }
        }

        /// <summary>
        /// 最大径を描画する
        /// </summary>
        public void DrawFarthestDistance(IImage image, Color color, int thickness)
        {
            if (image == null)
            {
                throw new System.ArgumentNullException(nameof(image));
            }

            foreach (IContour contour in this.Contours.Where(contour => contour.IsEnabled))
            {
                contour.FarthestDistancePointPair?.DrawLine(image, color, thickness, contour.BoundingBox.X, contour.BoundingBox.Y);
            }
        }

        /// <summary>
        /// 最大経路の傾きを描画する
        /// </summary>
        public void DrawLineSlope(IImage image, Color color, int thickness)
        {
            if (image == null)
            {
                throw new System.ArgumentNullException(nameof(image));
            }

            foreach (IContour contour in this.Contours.Where(contour => contour.IsEnabled))
            {
                contour.LineSlope?.Draw(image, color, thickness, contour.BoundingBox.X, contour.BoundingBox.Y);
            }
        }

        /// <summary>
        /// 輪郭線を追加する
        /// </summary>
        public void Add(IContour contour)
        {
            // The check comes before the counter moves, so a rejected null does not use up an id.
            if (contour == null)
            {
                throw new System.ArgumentNullException(nameof(contour));
            }
            // Post-increment gives the contour the current value and then advances the counter. On
            // a new list the first Add sets Id to 0 and leaves the counter at 1. Any Id the
            // contour already had is overwritten.
            contour.Id = this._CurrentMaxId++;
            this._Contours.Add(contour);
        }

        /// <summary>
        /// 有効な輪郭線の数を取得する
        /// </summary>
        public int GetEnableCount()
        {
            // Counts only enabled contours, so the result can be smaller than the number of stored
            // contours and is 0 for an empty list.
            return this._Contours.Count(contour => contour.IsEnabled);
        }

        /// <summary>
        /// 複製する
        /// </summary>
        public ContourList Clone()
        {
            var clone = new ContourList();
            // Every contour is copied, including disabled ones. Adding the copies to a fresh list
            // renumbers their ids from 0 in list order.
            foreach (var contour in _Contours)
            {
                clone.Add(contour.Clone());
            }
            return clone;
        }

        /// <summary>
        /// BlobListに変換する
        /// </summary>
        public List<IBlob> ToBlobList(bool isOrigin = false)
        {
            // Only enabled contours are converted, in list order, and isOrigin goes to each ToBlob
            // call. Every call builds a new List.
            return this._Contours.Where(contour => contour.IsEnabled).Select(contour => contour.ToBlob(isOrigin)).ToList();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (this._Disposed)
            {
                return;
            }

            if (disposing)
            {
                if (this._Contours != null)
                {
                    // Disposes every stored contour, enabled or not. The list itself is not
                    // cleared, so Contours still yields the disposed objects afterwards.
                    foreach (IContour contour in this._Contours)
                    {
                        contour?.Dispose();
                    }
                }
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
