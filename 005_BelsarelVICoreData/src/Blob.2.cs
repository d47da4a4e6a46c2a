/*
 * Holds one detected region as a data-contract object: label, centroid, bounding Rectangle, area,
 * angle and threshold. The edges, width, height and rectangle centre are read from Rect rather
 * than stored, and are excluded from serialization. A second set of nullable fields accepts
 * entries stored under the properties' backing-field names. The OnDeserialized hook moves any such
 * value into its property. Containment and equality both look at the rectangle alone.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// ブロブ
    /// </summary>
    [DataContract, Serializable]
    public class Blob : IBlob
    {
        /// <summary>
        /// ラベル
        /// </summary>
        [DataMember(Name = "label")]
        public int Label { get; set; }

        /// <summary>
        /// 重心座標
        /// </summary>
        [DataMember(Name = "centroid")]
        public PointD Centroid { get; set; }

        /// <summary>
        /// 左端X座標
        /// </summary>
        [IgnoreDataMember]
        public int Left => Rect.Left;

        /// <summary>
        /// 右端X座標
        /// </summary>
        [IgnoreDataMember]
        public int Right => Rect.Right;

        /// <summary>
        /// 上端Y座標
        /// </summary>
        [IgnoreDataMember]
        public int Top => Rect.Top;

        /// <summary>
        /// 下端Y座標
        /// </summary>
        [IgnoreDataMember]
        public int Bottom => Rect.Bottom;

        /// <summary>
        /// 矩形の中心座標
        /// </summary>
        [IgnoreDataMember]
        public PointD Center => new PointD(Rect.X + Rect.Width * 0.5, Rect.Y + Rect.Height * 0.5);

        /// <summary>
        /// 幅
        /// </summary>
        [IgnoreDataMember]
        public int Width => Rect.Width;

        /// <summary>
        /// 高さ
        /// </summary>
        [IgnoreDataMember]
        public int Height => Rect.Height;

        /// <summary>
        /// 領域を囲む矩形
        /// </summary>
        [DataMember(Name = "rect")]
        public Rectangle Rect { get; set; }

        /// <summary>
        ///  閾値
        /// </summary>
        [DataMember(Name = "threshold")]
        public double Threshold { get; set; } = 0.5;

        /// <summary>
        /// 面積
        /// </summary>
        [DataMember(Name = "area")]
        public int Area { get; set; }

        /// <summary>
        /// 回転角
        /// </summary>
        [DataMember(Name = "angle")]
        public double Angle { get; set; }

        #region Old
        /// <summary>
        /// Each of these fields reads an entry written under a property's backing-field name. Being
        /// nullable with EmitDefaultValue false, it is left out of output while null, and
        /// OnDeserialized empties it after copying.
        /// </summary>
        [DataMember(Name = "<Threshold>k__BackingField", IsRequired = false, EmitDefaultValue = false)]
        double? OldThreshold;
        [DataMember(Name = "<Label>k__BackingField", IsRequired = false, EmitDefaultValue = false)]
        private int? OldLabel;
        [DataMember(Name = "<Centroid>k__BackingField", IsRequired = false, EmitDefaultValue = false)]
        PointD OldCentroid;
        [DataMember(Name = "<Rect>k__BackingField", IsRequired = false, EmitDefaultValue = false)]
        private Rectangle? OldRect;
        [DataMember(Name = "<Area>k__BackingField", IsRequired = false, EmitDefaultValue = false)]
        private int? OldArea;
        #endregion

        /// <summary>
        /// 対象領域の画像を取得する
        /// </summary>
        /// <param name="scoreMap">入力画像</param>
        public IImage GetBlobImage(IImage scoreMap)
        {
            if (scoreMap == null)
            {
                throw new ArgumentNullException(nameof(scoreMap));
            }
            // A null image throws before anything else runs; the cutting itself is done by the
            // image's GetBlobImage, which receives this blob.
            return scoreMap.GetBlobImage(this);
        }

        /// <summary>
        /// 領域が含まれるかチェックする
        /// </summary>
        /// <param name="blob">領域</param>
        /// <returns>指定領域を含んでいればtrue</returns>
        public bool Contains(IBlob blob)
        {
            if (blob == null)
            {
                throw new ArgumentNullException(nameof(blob));
            }
            // Only the bounding rectangles are compared. Another blob counts as contained when its
            // whole Rect lies inside this Rect, shared edges and an equal rectangle included,
            // whatever its area or label.
            return Rect.Contains(blob.Rect);
        }

        /// <summary>
        /// 指定領域と等しいかをチェックする
        /// </summary>
        /// <param name="blob">対象領域</param>
        /// <returns>等しい場合はtrue</returns>
        public bool Equals(IBlob blob)
        {
            if (blob == null)
            {
                throw new ArgumentNullException(nameof(blob));
            }
            // Equality means equal Rect values only: label, area, centroid, angle and threshold
            // are ignored. A null argument throws rather than returning false.
            return Rect.Equals(blob.Rect);
        }

        /// <summary>
        /// デシリアライズ後に呼ばれるメソッド
        /// </summary>
        [OnDeserialized]
        void OnDeserialized(StreamingContext c)
        {
            // Runs after all data members are read. Wherever a backing-field-named entry was
            // present, it overrides the value read under the short name, so a stream carrying both
            // ends up with the backing-field value.
            if (OldThreshold != null)
            {
                Threshold = (double)OldThreshold;
                OldThreshold = null;
            }
            if (OldLabel != null)
            {
                Label = (int)OldLabel;
                OldLabel = null;
            }
            if (OldCentroid != null)
            {
                Centroid = OldCentroid;
                OldCentroid = null;
            }
            if (OldRect != null)
            {
                Rect = (Rectangle)OldRect;
                OldRect = null;
            }
            if (OldArea != null)
            {
                Area = (int)OldArea;
                OldArea = null;
            }
        }
    }
}
