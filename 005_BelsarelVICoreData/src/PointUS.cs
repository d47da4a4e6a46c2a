/*
 * Value-type point with 16-bit unsigned coordinates (0 to 65535), used in the per-label point
 * lists of a superpixel result. Because it is a struct, every copy is independent.
 */
using System;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// 符号なし16ビットの座標点（スーパーピクセルのラベル座標）
    /// </summary>
    [DataContract, Serializable]
    public struct PointUS
    {
        [DataMember(Name = "x")]
        public ushort X { get; set; }

        [DataMember(Name = "y")]
        public ushort Y { get; set; }

        public PointUS(ushort x, ushort y)
        {
            X = x;
            Y = y;
        }
    }
}
