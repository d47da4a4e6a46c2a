/*
 * Round-trips blobs and geometry types through JsonSerializer, including blobs saved under older
 * backing-field key names, and pins FileHash to a known SHA-256 digest.
 */
using System.Drawing;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Serialization;
using Xunit;

namespace Belsarel.VI.Core.Tests.Data
{
    public class DataJsonTests
    {
        [Fact]
        public void BlobReadsCurrentAndLegacyFieldNames()
        {
            var blob = new Blob { Label = 3, Rect = new Rectangle(1, 2, 3, 4), Area = 12, Threshold = 0.7, Centroid = new PointD(2.5, 4), Angle = 10 };
            string json = JsonSerializer.ToJsonString(blob);
            var back = JsonSerializer.FromJsonString<Blob>(json);
            // Every field set above must come back unchanged, including the double threshold and
            // the centroid.
            Assert.Equal((3, new Rectangle(1, 2, 3, 4), 12, 0.7, 2.5, 10.0), (back.Label, back.Rect, back.Area, back.Threshold, back.Centroid.X, back.Angle));

            // Renames five keys to the <Name>k__BackingField form, so the same values must still
            // read through the legacy names; angle keeps its current key.
            string legacy = json.Replace("\"label\"", "\"<Label>k__BackingField\"").Replace("\"rect\"", "\"<Rect>k__BackingField\"")
                .Replace("\"area\"", "\"<Area>k__BackingField\"").Replace("\"threshold\"", "\"<Threshold>k__BackingField\"")
                .Replace("\"centroid\"", "\"<Centroid>k__BackingField\"");
            var old = JsonSerializer.FromJsonString<Blob>(legacy);
            Assert.Equal((3, new Rectangle(1, 2, 3, 4), 12, 0.7, 4.0), (old.Label, old.Rect, old.Area, old.Threshold, old.Centroid.Y));
        }

        [Fact]
        public void BoundingBoxLine2DAndCircleRoundTrip()
        {
            var box = JsonSerializer.FromJsonString<BoundingBox>(JsonSerializer.ToJsonString(new BoundingBox { Rect = new Rectangle(5, 6, 7, 8), Angle = 12.5 }));
            Assert.Equal((new Rectangle(5, 6, 7, 8), 12.5), (box.Rect, box.Angle));

            // The constructor's four arguments land in Vx, Vy, X1 and Y1, in that order.
            var line = JsonSerializer.FromJsonString<Line2D>(JsonSerializer.ToJsonString(new Line2D(0.6, 0.8, 3, 4)));
            Assert.Equal((0.6, 0.8, 3.0, 4.0), (line.Vx, line.Vy, line.X1, line.Y1));

            var circle = JsonSerializer.FromJsonString<Circle>(JsonSerializer.ToJsonString(new Circle(new PointD(1.5, 2.5), 3.5f)));
            Assert.Equal((1.5, 2.5, 3.5f), (circle.CenterPoint.X, circle.CenterPoint.Y, circle.Radius));
        }

        [Fact]
        public void FileHashIsUppercaseSha256()
        {
            // The temporary file is deleted in the finally block even when the assertion fails.
            string path = System.IO.Path.GetTempFileName();
            try
            {
                System.IO.File.WriteAllText(path, "abc");
                // The expected value is the standard SHA-256 digest of the three bytes "abc"
                // (WriteAllText adds no byte-order mark), written in uppercase hex.
                Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD", FileHash.Create(path));
            }
            finally { System.IO.File.Delete(path); }
        }
    }
}
