/*
 * Holds one point in static state shared process-wide; each write swaps it in atomically with
 * Interlocked.Exchange.
 */
using System.Threading;

namespace Belsarel.VI.Core.Data
{
    public static class AFPositionHolder
    {
        private static PointD _point;
        public static PointD Point
        {
            get { return _point; }
            set { Interlocked.Exchange(ref _point, value); }
        }
    }
}
