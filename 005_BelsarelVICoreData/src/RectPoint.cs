/*
 * A pair of int coordinates, with sequential layout keeping x before y.
 */
using System.Runtime.InteropServices;

namespace Belsarel.VI.Core.Data
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct RectPoint
    {
        public int x;
        public int y;
    }
}
