/*
 * Holds a list of IBlob that callers reshape step by step. Check, CheckRect, CheckSize and
 * MergeBlobs build a new list and replace m_Blobs, so after them Blobs no longer refers to the
 * list given to the constructor. Shift, MultiplySizeRate and FixedSize instead mutate the Blob
 * objects in place, so anyone else holding those objects sees the change; they skip elements that
 * are not Blob. The order of calls matters: filtering before merging changes which rectangles get
 * merged, and merging resets Centroid to the rectangle center, which the centroid option of the
 * resizing methods then uses.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;

namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// Blobが格納された配列
    /// </summary>
    public class BlobList
    {
        /// <summary>
        /// Blobが格納された配列のプロパティ
        /// </summary>
        public IList<IBlob> Blobs => m_Blobs;
        /// <summary>
        /// Not copied at construction: until a filter or merge replaces it, this is the caller's
        /// own list.
        /// </summary>
        IList<IBlob> m_Blobs;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="blobs">List<Blob></param>
        public BlobList(IList<IBlob> blobs)
        {
            m_Blobs = blobs;
        }

        /// <summary>
        /// IblobからRectangleに変換する
        /// </summary>
        /// <returns>Rectangleが格納された配列を返す</returns>
        public IEnumerable<Rectangle> ToRectangles()
        {
            // ToList evaluates immediately, so later changes to m_Blobs do not alter the returned
            // sequence.
            return m_Blobs.Select(blob => blob.Rect).ToList();
        }

        /// <summary>
        /// Blob同士の共通部分Areaを計算する時に使用するメソッド
        /// </summary>
        /// <param name="rect1">Rectangle1</param>
        /// <param name="rect2">Rectangle2</param>
        /// <returns>共通の面積の割合</returns>
        static double GetRectangleOverlap(Rectangle rect1, Rectangle rect2)
        {
            // The ratio is the intersection area over rect2's area only, so it is not symmetric.
            // For rect1 (0,0,10,10) and rect2 (5,5,10,10), the intersection is (5,5,5,5), giving
            // 25 / 100 = 0.25. Disjoint rectangles give 0; edge-touching ones give a zero-width
            // intersection and also 0.
            var intersect = Rectangle.Intersect(rect1, rect2);
            if(intersect.IsEmpty)
            {
                return 0;
            }
            return (double)(intersect.Width * intersect.Height) / (rect2.Width * rect2.Height);
        }

        /// <summary>
        /// MergeBlobの時に使用するメソッド
        /// 複数の矩形を合体する
        /// </summary>
        /// <param name="blobs">IReadOnlyList<Blob></param>
        /// <returns>矩形が格納された配列を返す</returns>
        static IBlob MergeBlobs(IReadOnlyList<IBlob> blobs)
        {
            // Needs at least one element; the caller always passes two or more. Union yields the
            // smallest rectangle enclosing each member.
            var merginBlob = blobs[0].Rect;

            blobs.Skip(1).ToList().ForEach(data => 
            {
                merginBlob = Rectangle.Union(merginBlob, data.Rect);
            });

            //面積の合計
            var totalArea = blobs.Sum(data => data.Area);

            var mergedBlob = new Blob
            {
                Area = totalArea,
                Rect = merginBlob
            };

            // The new blob's Centroid is its rectangle center, not an area-weighted centroid;
            // Label and Threshold keep their defaults of 0 and 0.5.
            mergedBlob.Centroid = mergedBlob.Center;

            return mergedBlob;
        }

        /// <summary>
        /// 配列内の矩形を統合する
        /// </summary>
        /// <param name="overlappingLimit">重なり割合の閾値</param>
        public void MergeBlobs(double overlappingLimit)
        {
            // A single pass in input order. Each incoming blob is checked against the results
            // built so far; every result it overlaps by more than the limit is merged with it into
            // one blob. A new union is not rechecked against the other results, so two results can
            // end up overlapping yet stay separate.
            var mergedBlobs = new List<IBlob>();

            foreach(var blob in m_Blobs)
            {
                // The incoming blob is passed as rect2, so overlap is measured as a share of its
                // own area. With a limit of 0.2, A(0,0,10,10) then B(5,5,10,10) gives 0.25 and
                // they merge into (0,0,15,15). With a limit of 0.25 they stay apart, because the
                // test is strict.
                var mergingBlobs = mergedBlobs.Where(data => GetRectangleOverlap(data.Rect, blob.Rect) > overlappingLimit).ToList();
                if(mergingBlobs.Any())
                {
                    var blobsToMerge = new List<IBlob>();
                    blobsToMerge.AddRange(mergingBlobs);
                    blobsToMerge.Add(blob);

                    //その後mergedBlobのBlobを削除
                    mergingBlobs.ForEach(data => mergedBlobs.Remove(data));
                    // The merged blob goes to the end, so output order can differ from input
                    // order.
                    mergedBlobs.Add(MergeBlobs(blobsToMerge));
                }
                else
                {
                    mergedBlobs.Add(blob);
                }
            }

            m_Blobs = mergedBlobs;
        }

        /// <summary>
        /// 矩形のサイズを制限する処理を行うメソッド
        /// </summary>
        /// <param name="minSize">最小矩形</param>
        /// <param name="maxSize">最大矩形</param>
        /// <param name="minArea">最小面積</param>
        /// <param name="maxArea">最大面積</param>
        public void Check(int minSize, int maxSize, int minArea, int maxArea)
        {
            // Size means the longer side. A maxSize or maxArea of 0 or less disables that upper
            // bound, while the minimums always apply. Example: a 4x12 blob with Area 30 under
            // Check(5, 10, 20, 0) is dropped, since 12 > 10. Area is the stored property, not
            // Width × Height.
            m_Blobs = m_Blobs.Where(blob =>
            {
                if (Math.Max(blob.Width, blob.Height) < minSize)
                {
                    return false;
                }

                if (maxSize > 0 && Math.Max(blob.Width, blob.Height) > maxSize)
                {
                    return false;
                }

                if (blob.Area < minArea)
                {
                    return false;
                }

                if (maxArea > 0 && blob.Area > maxArea)
                {
                    return false;
                }

                return true;
            }).ToList();
        }

        /// <summary>
        /// 引数の矩形と重なる矩形を入れる処理を行うメソッド
        /// </summary>
        /// <param name="rectangle">Rectangle</param>
        public void CheckRect(Rectangle rectangle)
        {
            m_Blobs = m_Blobs.Where(blob =>
            {
                // IntersectsWith uses strict comparisons, so a blob that only touches the edge of
                // rectangle is dropped.
                if(rectangle.IntersectsWith(blob.Rect)) return true;
                else return false;
            }).ToList();
        }

        /// <summary>
        /// 大きさが0の矩形を除く処理を行うメソッド
        /// </summary>
        public void CheckSize()
        {
            m_Blobs = m_Blobs.Where(blob =>
            {
                // Removes blobs with zero or negative width or height.
                if (Math.Min(blob.Width, blob.Height) > 0) return true;
                else return false;
            }).ToList();
        }

        /// <summary>
        /// 指定した値だけblobをずらす
        /// </summary>
        /// <param name="offsetX">x座標のずらす値</param>
        /// <param name="offsetY">y座標のずらす値</param>
        public void Shift(int offsetX, int offsetY)
        {
            foreach(var elem in m_Blobs)
            {
                if (!(elem is Blob blob)) continue;
                // Rectangle is a struct, so it is copied, edited and assigned back; otherwise the
                // blob would not change.
                var rect = blob.Rect;

                rect.X += offsetX;
                rect.Y += offsetY;

                blob.Rect = rect;

                // Centroid gets a new PointD rather than a mutated one, and Area is left as is.
                blob.Centroid = new PointD(blob.Centroid.X + offsetX, blob.Centroid.Y + offsetY);
            }
        }

        /// <summary>
        /// 指定した値倍だけblobの矩形を拡大
        /// </summary>
        /// <param name="rateX">横の拡大率, 1が等倍</param>
        /// <param name="rateY">縦の拡大率, 1が等倍</param>
        /// <param name="centroid">矩形の座標を重心始点に拡大するかどうか</param>
        public void MultiplySizeRate(double rateX, double rateY, bool centroid)
        {
            foreach(var elem in m_Blobs)
            {
                if (!(elem is Blob blob)) continue;

                // Area and Centroid are not updated here, and the casts truncate toward zero.
                // Example: a 10x6 blob with Centroid (5,3) at rates 1.5 and 1.5 becomes 15x9. With
                // centroid true, X = (int)(5 − 7.5) = −2 and Y = (int)(3 − 4.5) = −1, so negative
                // coordinates round toward zero.
                var width = blob.Width * rateX;
                var height = blob.Height * rateY;
                var rect = new Rectangle(0, 0, (int)width, (int)height);

                if(centroid)
                {
                    rect.X = (int)(blob.Centroid.X - width * 0.5);
                    rect.Y = (int)(blob.Centroid.Y - height * 0.5);
                }
                else
                {
                    // Center is still computed from the old Rect here, because Rect is only
                    // reassigned below.
                    rect.X = (int)(blob.Center.X - width * 0.5);
                    rect.Y = (int)(blob.Center.Y - height * 0.5);
                }

                blob.Rect = rect;
            }
        }

        /// <summary>
        /// blobの大きさを指定したものに統一する
        /// </summary>
        /// <param name="width">矩形の幅, 左上からの単位はpixel</param>
        /// <param name="height">矩形の高さ, 左上からの単位はpixel</param>
        /// <param name="centroid">矩形の座標を重心始点に拡大するかどうか</param>
        public void FixedSize(int width, int height, bool centroid)
        {
            foreach(var elem in m_Blobs)
            {
                if (!(elem is Blob blob)) continue;
                // Every blob gets the same size; Area and Centroid stay unchanged. Example: Center
                // (12.5, 22) with a 5x4 size gives X = 10 and Y = 20.
                var rect = new Rectangle(0, 0, width, height);

                if(centroid)
                {
                    rect.X = (int)(blob.Centroid.X - width * 0.5);
                    rect.Y = (int)(blob.Centroid.Y - height * 0.5);
                }
                else
                {
                    rect.X = (int)(blob.Center.X - width * 0.5);
                    rect.Y = (int)(blob.Center.Y - height * 0.5);
                }

                blob.Rect = rect;
            }
        }
    }
}
