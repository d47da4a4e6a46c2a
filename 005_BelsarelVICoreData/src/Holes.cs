/*
 * Wraps the point sets of a contour's holes and draws, clones and disposes them together. Count is
 * fixed when the object is built, while HolesPoints is the caller's list itself, so Count stays at
 * the original size if that list changes later. Draw uses the same colour, thickness and offset
 * for every hole. Clone copies each point set, and Dispose releases each one.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Belsarel.VI.Core.Data
{
    public class Holes : System.IDisposable
    {
        /// <summary>
        /// 穴の数を取得する
        /// </summary>
        public int Count { get; }

        /// <summary>
        /// 穴の集合を取得する
        /// </summary>
        public List<IContourPoints> HolesPoints { get; }

        private bool _Disposed;

        public Holes(List<IContourPoints> holesPoints)
        {
            this.HolesPoints = holesPoints ?? throw new System.ArgumentNullException(nameof(holesPoints));
            // An empty list is accepted and gives a Count of 0, in which case Draw draws nothing.
            this.Count = holesPoints.Count;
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

            foreach (IContourPoints holesPoint in this.HolesPoints)
            {
                image.DrawContours(holesPoint, color, thickness, offsetX, offsetY);
            }
        }

        /// <summary>
        /// 複製する
        /// </summary>
        public Holes Clone()
        {
            // Every point set is cloned into a new list, so the copy can be disposed independently
            // of the original.
            var clone = new Holes(this.HolesPoints.Select(holesPoint => holesPoint.Clone()).ToList());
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
                if (this.HolesPoints != null)
                {
                    // Each hole is disposed, but the list keeps its entries, so HolesPoints still
                    // holds the disposed objects afterwards.
                    foreach (IContourPoints holesPoint in this.HolesPoints)
                    {
                        holesPoint?.Dispose();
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
