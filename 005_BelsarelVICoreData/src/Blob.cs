/*
 * A rectangular region with a label, centroid, area and threshold, serialized by data contract
 * under short names ("label", "rect" and so on). Each property also has a second, optional member
 * using the name the serializer gives an auto-property's backing field. OnDeserialized moves any
 * such value into the property and clears it, so data written under either name ends up in the
 * same properties. Because those members use EmitDefaultValue = false, a cleared member is not
 * written out again.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Drawing;

namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// 矩形で囲った座標を扱うクラス
    /// </summary>
    [Serializable]
    [DataContract]
    public class Blob : IBlob
    {
        /// <summary>
        /// ラベル
        /// </summary>
        [DataMember(Name = @"label")]
        public int Label { get; set; }
        /// <summary>
        /// Receives a label stored under the backing-field name. It stays null unless such data is
        /// read, and OnDeserialized empties it after copying.
        /// </summary>
        [DataMember(Name = @"<Label>k__BackingField", IsRequired = false, EmitDefaultValue = false)]
        int? OldLabel;

        /// <summary>
        /// 重心
        /// </summary>
        [DataMember(Name = @"centroid")]
        public PointD Centroid { get; set; }
        [DataMember(Name = @"<Centroid>k__BackingField", IsRequired = false, EmitDefaultValue = false)]
        PointD OldCentroid;

        /// <summary>
        /// 矩形の左端
        /// </summary>
        [IgnoreDataMember]
        public int Left => (null != OldRect) ? Rect.Left : Rect.Left;

        /// <summary>
        /// 矩形の右端
        /// </summary>
        [IgnoreDataMember]
        public int Right => (null != OldRect) ? Rect.Right : Rect.Right;

        /// <summary>
        /// 矩形の上端
        /// </summary>
        [IgnoreDataMember]
        public int Top => (null != OldRect) ? Rect.Top : Rect.Top;

        /// <summary>
        /// 矩形の下端
        /// </summary>
        [IgnoreDataMember]
        public int Bottom => (null != OldRect) ? Rect.Bottom : Rect.Bottom;

        /// <summary>
        /// 矩形の中心
        /// </summary>
        [IgnoreDataMember]
        public PointD Center
        {
            get
            {
                // Computed from Rect, unlike Centroid, which is stored; for Rect (10,20,5,4) this
                // gives (12.5, 22).
                return new PointD(Rect.X + Rect.Width * 0.5, Rect.Y + Rect.Height * 0.5);
            }
        }

        /// <summary>
        /// 矩形の幅
        /// </summary>
        [IgnoreDataMember]
        public int Width => (null != OldRect) ? Rect.Width : Rect.Width;

        /// <summary>
        /// 矩形の高さ
        /// </summary>
        [IgnoreDataMember]
        public int Height => (null != OldRect) ? Rect.Height : Rect.Height;

        /// <summary>
        /// 矩形
        /// </summary>
        [DataMember(Name = @"rect")]
        public Rectangle Rect { get; set; }
        [DataMember(Name = @"<Rect>k__BackingField", IsRequired = false, EmitDefaultValue = false)]
        Rectangle? OldRect;

        /// <summary>
        /// 特徴量
        /// </summary>
        [DataMember(Name = @"area")]
        public int Area { get; set; }
        /// <summary>
        /// Like the other Old* members, this takes precedence over "area" when both are present,
        /// because OnDeserialized overwrites the property with it.
        /// </summary>
        [DataMember(Name = @"<Area>k__BackingField", IsRequired = false, EmitDefaultValue = false)]
        int? OldArea;

        /// <summary>
        /// 閾値。
        /// </summary>
        [DataMember(Name = @"threshold")]
        public double Threshold { get; set; } = 0.5;
        /// <summary>
        /// The 0.5 initializer applies to objects built with new. Serializers such as
        /// DataContractSerializer create the object without running initializers, so a stream
        /// carrying neither threshold name leaves Threshold at 0.
        /// </summary>
        [DataMember(Name = @"<Threshold>k__BackingField", IsRequired = false, EmitDefaultValue = false)]
        double? OldThreshold;

        /// <summary>
        /// 指定したスコアマップからスコア矩形を取得するメソッド
        /// </summary>
        /// <param name="scoreMap">スコアマップ</param>
        /// <returns>矩形の画像</returns>
        public IImage GetBlobImage(IImage scoreMap)
        {
            if(null == scoreMap)
            {
                throw new ArgumentNullException(Messages.ScoreMapNull);
            }

            // The image itself comes from the score map; this only checks for null and passes
            // itself along.
            return scoreMap.GetBlobImage(this);
        }

        /// <summary>
        /// 包含関係
        /// </summary>
        /// <param name="blob">IBlob</param>
        /// <returns>blobが包含されている場合はtrueを返す</returns>
        public bool Contains(IBlob blob)
        {
            if(null == blob)
            {
                throw new ArgumentNullException(Messages.BlobNull);
            }

            // Rectangle.Contains(Rectangle) accepts an equal or fully inner rectangle: (0,0,10,10)
            // contains (2,2,8,8) but not (2,2,9,9), whose right edge 11 exceeds 10.
            return Rect.Contains(blob.Rect);
        }

        /// <summary>
        /// 比較
        /// </summary>
        /// <param name="blob">IBlob</param>
        /// <returns>矩形が等しい場合はtrueを返す</returns>
        public bool Equals(IBlob blob)
        {
            if(null == blob)
            {
                throw new ArgumentNullException(Messages.BlobNull);
            }

            // Only Rect is compared, so blobs with different Label, Area, Centroid or Threshold
            // are equal if their rectangles match. A null argument throws instead of returning
            // false.
            return Rect.Equals(blob.Rect);
        }

        /// <summary>
        /// Runs after every member has been read, so each Old* value is copied over whatever the
        /// new-name member set, then nulled.
        /// </summary>
        [OnDeserialized]
        void OnDeserialized(StreamingContext sc)
        {
            if (OldThreshold != null)
            {
                Threshold = (double)OldThreshold;
                OldThreshold = null;
            }
            if(OldLabel != null)
            {
                Label = OldLabel.Value;
                OldLabel = null;
            }
            if(OldCentroid != null)
            {
                Centroid = OldCentroid;
                OldCentroid = null;
            }
            if(OldRect != null)
            {
                Rect = OldRect.Value;
                OldRect = null;
            }
            if(OldArea != null)
            {
                Area = OldArea.Value;
                OldArea = null;
            }
        }
    }
}
