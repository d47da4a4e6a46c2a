/*
 * Builds BlobList instances from hand-made blobs and checks merging, the range filters, shifting
 * and fixed-size resizing against numbers worked by hand.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Belsarel.VI.Core.Data;
using Xunit;

namespace Belsarel.VI.Core.Tests.Data
{
    public class BlobListTests
    {
        /// <summary>
        /// Puts each blob's centroid at its rectangle's centre, so the tests can predict where
        /// centroid-based steps land.
        /// </summary>
        static Blob B(int x, int y, int w, int h, int area) => new Blob { Rect = new Rectangle(x, y, w, h), Area = area, Centroid = new PointD(x + w / 2.0, y + h / 2.0) };

        [Fact]
        public void MergeBlobsJoinsOverlapsAboveTheLimit()
        {
            // The first two rectangles share a 5x10 strip, half of each 10x10 rectangle, so they
            // join at limit 0.3 but stay apart at 0.6; the third is far from both.
            var list = new BlobList(new List<IBlob> { B(0, 0, 10, 10, 100), B(5, 0, 10, 10, 80), B(50, 50, 4, 4, 16) });
            list.MergeBlobs(0.3);
            Assert.Equal(2, list.Blobs.Count);
            var merged = list.Blobs.Single(b => b.Area == 180);
            Assert.Equal(new Rectangle(0, 0, 15, 10), merged.Rect);
            // Area 180 is 100 plus 80; 7.5 is the centre of the merged 15-wide rectangle, not the
            // area-weighted mean of the centroids 5 and 10 (about 7.22).
            Assert.Equal(7.5, merged.Centroid.X);

            var strict = new BlobList(new List<IBlob> { B(0, 0, 10, 10, 100), B(5, 0, 10, 10, 80) });
            strict.MergeBlobs(0.6);
            Assert.Equal(2, strict.Blobs.Count);
        }

        [Fact]
        public void FiltersKeepBlobsInRange()
        {
            IList<IBlob> All() => new List<IBlob> { B(0, 0, 2, 8, 10), B(0, 0, 5, 5, 25), B(0, 0, 20, 3, 60) };
            var size = new BlobList(All()); size.CheckSize(5, 10);
            // The larger sides are 8, 5 and 20, so the range 5 to 10 keeps two; maximums of 0 and
            // -1 leave the area and height ranges open at the top.
            Assert.Equal(new[] { 8, 5 }, size.Blobs.Select(b => System.Math.Max(b.Width, b.Height)));
            var area = new BlobList(All()); area.CheckArea(20, 0);
            Assert.Equal(new[] { 25, 60 }, area.Blobs.Select(b => b.Area));
            var width = new BlobList(All()); width.CheckWidth(3, 5);
            Assert.Single(width.Blobs);
            var height = new BlobList(All()); height.CheckHeight(4, -1);
            Assert.Equal(2, height.Blobs.Count);
            var rect = new BlobList(new List<IBlob> { B(0, 0, 2, 2, 4), B(10, 10, 2, 2, 4) }); rect.CheckRect(new Rectangle(9, 9, 5, 5));
            Assert.Equal(10, rect.Blobs.Single().Left);

            var shifted = new BlobList(new List<IBlob> { B(0, 0, 4, 4, 16) });
            shifted.Shift(3, 4);
            shifted.FixedSize(2, 2, centroid: true);
            // Shifting gives (3,4,4,4) with centroid (5,6), and a 2x2 box centred there starts at
            // (4,5).
            Assert.Equal(new Rectangle(4, 5, 2, 2), shifted.Blobs[0].Rect);
        }
    }
}
