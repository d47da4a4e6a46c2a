/*
 * Wraps a list of IBlob and reshapes it step by step. It can merge overlapping blobs, filter by
 * size, area, width, height, region or non-zero extent, and move or resize rectangles. Every
 * filter and MergeBlobs build a new List and swap it into the private field, so a list fetched
 * earlier through Blobs keeps its old contents. Shift, MultiplySizeRate and FixedSize instead
 * change Blob objects in place and skip other IBlob implementations. Each step sees the result of
 * the one before, so call order matters.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// ブロブのリスト
    /// </summary>
    public class BlobList
    {
        /// <summary>
        /// ブロブのリスト
        /// </summary>
        private IList<IBlob> blobs;

        /// <summary>
        /// ブロブのリスト
        /// </summary>
        public IList<IBlob> Blobs => this.blobs;

        /// <summary>
        /// BobListを生成する
        /// </summary>
        public BlobList(IList<IBlob> blobs)
        {
            // The list is kept as given, not copied, until the first filter or merge replaces it.
            this.blobs = blobs;
        }

        /// <summary>
        /// 矩形リストを取得する
        /// </summary>
        /// <returns>矩形リスト</returns>
        public IEnumerable<Rectangle> ToRectangles()
        {
            // ToList makes a snapshot of the Rectangle values; later changes to the blobs do not
            // show in it.
            return this.blobs.Select(a => a.Rect).ToList();
        }

        /// <summary>
        /// ブロブを結合する
        /// </summary>
        /// <param name="overlappingLimit">結合の閾値</param>
        public void MergeBlobs(double overlappingLimit)
        {           
            // ブロブの情報で結合するか判断
            List<IBlob> resultBlobs = new List<IBlob>();
            // Blobs are visited in list order, and each is compared with the blobs already
            // accepted. Example: accepted A at (0,0,10,10) and next B at (5,0,10,10) overlap in
            // (5,0,5,10), 50 of B's 100 pixels, a ratio of 0.5. With a limit of 0.4 they become
            // one blob with Rect (0,0,15,10). A merged blob is not compared again with the other
            // accepted blobs, so the result depends on input order.
            foreach (var blob in this.blobs)
            {
                // 指定した領域の比率以上なら結合
                var tmpBlobs = resultBlobs.Where(a => BlobList.GetIntesect(a.Rect, blob.Rect) > overlappingLimit).ToList();

                // 判定Blobリストが存在したら結合
                if (tmpBlobs.Any())
                {
                    // Every accepted blob above the limit joins the new one, so a single blob can
                    // bridge several earlier ones.
                    List<IBlob> mergeBlobs = new List<IBlob>();
                    mergeBlobs.AddRange(tmpBlobs);
                    mergeBlobs.Add(blob);
                    // 結合したから削除
                    tmpBlobs.ForEach(a => resultBlobs.Remove(a));
                    // 結合したBlobを追加
                    resultBlobs.Add(BlobList.CreateMergeBlob(mergeBlobs));
                }
                else
                {
                    resultBlobs.Add(blob);
                }
            }
            this.blobs = resultBlobs;
        }

        /// <summary>
        /// サイズ範囲外のブロブを削除する
        /// </summary>
        /// <param name="minSize">最小値</param>
        /// <param name="maxSize">最大値</param>
        public void CheckSize(int minSize, int maxSize)
        {
            // The longer side is tested, and a maxSize of zero or less drops the upper bound.
            // Example: a 30x10 blob with min 20 and max 25 is removed because 30 exceeds 25.
            this.blobs = this.blobs.Where(a => Math.Max(a.Width, a.Height) >= minSize && (maxSize <= 0 || Math.Max(a.Width, a.Height) <= maxSize)).ToList();
        }

        /// <summary>
        /// 面積範囲外のブロブを削除する
        /// </summary>
        /// <param name="minArea">最小値</param>
        /// <param name="maxArea">最大値</param>
        public void CheckArea(int minArea, int maxArea)
        {
            // Same bound rule on Area: minArea always applies, and a maxArea of zero or less means
            // no upper limit.
            this.blobs = this.blobs.Where(a => a.Area >= minArea && (maxArea <= 0 || a.Area <= maxArea)).ToList();
        }

        /// <summary>
        /// 幅範囲外のブロブを削除する
        /// </summary>
        /// <param name="minSize">最小値</param>
        /// <param name="maxSize">最大値</param>
        public void CheckWidth(int minSize, int maxSize)
        {
            this.blobs = this.blobs.Where(a => a.Width >= minSize && (maxSize <= 0 || a.Width <= maxSize)).ToList();
        }

        /// <summary>
        /// 高さ範囲外のブロブを削除する
        /// </summary>
        /// <param name="minSize">最小値</param>
        /// <param name="maxSize">最大値</param>
        public void CheckHeight(int minSize, int maxSize)
        {
            this.blobs = this.blobs.Where(a => a.Height >= minSize && (maxSize <= 0 || a.Height <= maxSize)).ToList();
        }
              
        /// <summary>
        /// 指定した領域に重なるブロブ限定にする
        /// </summary>
        /// <param name="rectangle">指定した矩形</param>
        public void CheckRect(Rectangle rectangle)
        {
            // IntersectsWith needs a real overlap, so a blob that only touches the rectangle's
            // edge is dropped.
            this.blobs = this.blobs.Where(a => rectangle.IntersectsWith(a.Rect)).ToList();
        }

        /// <summary>
        /// 領域サイズ0のブロブを削除する
        /// </summary>
        public void CheckSize()
        {
            this.blobs = this.blobs.Where(a => Math.Min(a.Width, a.Height) > 0).ToList();
        }

        /// <summary>
        /// その分、矩形とブロブをシフトする
        /// </summary>
        /// <param name="offsetX">X方向のシフト量</param>
        /// <param name="offsetY">Y方向のシフト量</param>
        public void Shift(int offsetX, int offsetY)
        {
            foreach (var blob in this.blobs)
            {
                // Rectangle is a value type, so the copy is edited and written back. The rectangle
                // and the centroid move by the same offset.
                if (blob is Blob oldBlob)
                {
                    var rect = oldBlob.Rect;
                    rect.X += offsetX;
                    rect.Y += offsetY;
                    oldBlob.Rect = rect;
                    oldBlob.Centroid = new PointD(oldBlob.Centroid.X + offsetX, oldBlob.Centroid.Y + offsetY);
                }
            }
        }

        /// <summary>
        /// 矩形とブロブの領域を変更する
        /// </summary>
        /// <param name="rateX">横方向の割合</param>
        /// <param name="rateY">縦方向の割合</param>
        /// <param name="centroid">重心からならばtrue</param>
        public void MultiplySizeRate(double rateX, double rateY, bool centroid)
        {
            // 変更後の矩形サイズ
            foreach (var blob in this.blobs)
            {
                // The new size is the old one times the rate, truncated toward zero. Example:
                // width 15, height 8 and rate 0.5 give 7.5 by 4, so the rectangle is 7 by 4 and
                // its X is the centre X minus 3.75, also truncated. The centroid is left
                // unchanged.
                if (blob is Blob oldBlob)
                {
                    // 変更後の矩形サイズ
                    var width = oldBlob.Width * rateX;
                    var height = oldBlob.Height * rateY;
                    var rect = new Rectangle(0, 0, (int)width, (int)height);

                    // 更新座標
                    if (centroid)
                    {
                        // With centroid true, the new rectangle is placed around the stored
                        // centroid; otherwise it goes around the current rectangle's centre, read
                        // before Rect is reassigned.
                        rect.X = (int)(oldBlob.Centroid.X - width * 0.5);
                        rect.Y = (int)(oldBlob.Centroid.Y - height * 0.5);
                    }
                    else
                    {
                        rect.X = (int)(oldBlob.Center.X - width * 0.5);
                        rect.Y = (int)(oldBlob.Center.Y - height * 0.5);
                    }

                    // 更新
                    oldBlob.Rect = rect;
                }
            }
        }

        /// <summary>
        /// 矩形とブロブの領域を固定サイズに変更する
        /// </summary>
        /// <param name="width">横方向のサイズ</param>
        /// <param name="height">縦方向のサイズ</param>
        /// <param name="centroid">重心からならばtrue</param>
        public void FixedSize(int width, int height, bool centroid)
        {
            // 変更後の矩形サイズ
            foreach (var blob in this.blobs)
            {
                // Same placement as MultiplySizeRate but with a fixed size. Halving is done in
                // double, so a width of 5 puts the left edge 2.5 from the centre before
                // truncation.
                if (blob is Blob oldBlob)
                {
                    // 変更後の矩形サイズ
                    var rect = new Rectangle(0, 0, width, height);

                    // 更新座標
                    if (centroid)
                    {
                        rect.X = (int)(oldBlob.Centroid.X - width * 0.5);
                        rect.Y = (int)(oldBlob.Centroid.Y - height * 0.5);
                    }
                    else
                    {
                        rect.X = (int)(oldBlob.Center.X - width * 0.5);
                        rect.Y = (int)(oldBlob.Center.Y - height * 0.5);
                    }

                    // 更新
                    oldBlob.Rect = rect;
                }
            }
        }

        /// <summary>
        /// 結合したBlobを返す
        /// </summary>
        static IBlob CreateMergeBlob(IReadOnlyList<IBlob> blobs)
        {
            // BoundingBox矩形を結合する
            Rectangle bbox = blobs[0].Rect;
            // The union starts from the first rectangle, so the list must hold at least one blob;
            // MergeBlobs always passes two or more.
            blobs.Skip(1).ToList().ForEach(a => bbox = Rectangle.Union(bbox, a.Rect));

            // 面積の合計を求める
            var sumArea = blobs.Sum(a => a.Area);
            // Area is the sum of the parts, the centroid is set to the union's centre, and Label,
            // Angle and Threshold keep the Blob defaults.
            var mergeBlob = new Blob() { Area = sumArea, Rect = bbox};
            mergeBlob.Centroid = mergeBlob.Center;

            return mergeBlob;
        }

        /// <summary>
        /// 領域が囲む領域の比率を求める
        /// </summary>
        /// <param name="srcRect">任意の矩形</param>
        /// <param name="rect">囲まれた矩形</param>
        /// <returns>比率</returns>
        static double GetIntesect(Rectangle srcRect, Rectangle rect)
        {
            // Returns the share of rect covered by srcRect, measured against rect's area only, so
            // the ratio is not symmetric. A small rectangle fully inside a large one gives 1.0
            // when passed second but less when passed first. Rectangles that do not overlap give
            // 0.
            var inter = Rectangle.Intersect(srcRect, rect);
            if(!inter.IsEmpty)
            {
                return (double)(inter.Width * inter.Height) / (double)(rect.Width * rect.Height);
            }

            return 0.0;
        }
    }
}
