/*
 * Tests histograms, score-map classification and image alignment on synthetic OpenCV images. A
 * histogram is read as an image one column wide with one row per bin, which PeakBin and Sum rely
 * on. The alignment tests distort a known image by rotating, shifting or tilting it. They then
 * check that the correction brings the mean absolute difference from the master well below that of
 * the distorted input. Trapezoid rectification, polar warping, template matching, distance
 * transforms and superpixel labels are checked against shapes whose answers are known.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Xunit;
using static Belsarel.VI.Core.Tests.OpenCv.ImageFactory;

namespace Belsarel.VI.Core.Tests.OpenCv
{
    [Trait("Native", "OpenCv")]
    public class HistogramAndAlignmentTests
    {
        /// <summary>
        /// Sums each bin through a 1 by 1 crop and returns the first index holding the highest
        /// count, so ties go to the lowest bin.
        /// </summary>
        static int PeakBin(IImage histogram)
        {
            var counts = Enumerable.Range(0, histogram.Height).Select(i => { using var bin = histogram.Crop(0, i, 1, 1); return bin.Sum(); }).ToList();
            return counts.IndexOf(counts.Max());
        }

        [Fact]
        public void GrayscaleRgbAndHsvHistograms()
        {
            // Ten by ten pixels, split into 50 pixels of value 50 and 50 pixels of value 200.
            using var gray = Gray(10, 10, (x, y) => (byte)(x < 5 ? 50 : 200));
            using var histogram = new GrayscaleHistogram(gray);
            var bins = histogram.HistogramDictionary[HistogramColorType.Grayscale];
            // There are 256 bins, and their total is 100 for this 100-pixel image.
            Assert.Equal((256, 100.0), (bins.Height, bins.Sum()));
            // Half the pixels fall in the lower range, so the score is 0.5 with the flag false or
            // true.
            Assert.Equal(0.5, new HistogramRange(0, 0.5, false, 0.4).CalcScore(bins), 6);
            Assert.Equal(0.5, new HistogramRange(0, 0.5, true, 0.4).CalcScore(bins), 6);
            Assert.True(new HistogramRange(0, 0.5, false, 0.4).CheckScore(0.5));
            // Half the values are 50 and half are 200, and the median comes out as the lower one,
            // 50.
            Assert.Equal(50, gray.Median());
            using var picture = histogram.CreateHistogramImage(HistogramColorType.Grayscale, Color.White, Color.Black);
            Assert.Equal((256, 256, 3), (picture.Width, picture.Height, picture.ChannelNum));
            // In the 256 by 256 picture, column 50's bottom pixel is drawn in the white
            // foreground. Column 51 has no pixels behind it, so it stays black.
            Assert.Equal((255, 0), (At(picture, 50, 255), At(picture, 51, 255)));

            // A pure blue image in BGR order: channel 0 is 255 and the others are 0.
            using var blue = Make(4, 4, 3, (x, y, c) => c == 0 ? (byte)255 : (byte)0);
            using var rgb = new RGBHistogram(blue);
            Assert.Equal((255, 0), (PeakBin(rgb.HistogramDictionary[HistogramColorType.Blue]), PeakBin(rgb.HistogramDictionary[HistogramColorType.Red])));
            using var hsvImage = blue.CreateHSVImage();
            using var hsv = new HSVHistogram(hsvImage);
            // OpenCV stores 8-bit hue as half the angle, so blue at 240 degrees peaks in bin 120;
            // its value is full, peaking at 255.
            Assert.Equal(120, PeakBin(hsv.HistogramDictionary[HistogramColorType.Hue]));
            Assert.Equal(255, PeakBin(hsv.HistogramDictionary[HistogramColorType.Value]));
            using var hue = hsv.CreateHueHistogramImage(HistogramColorType.Hue, Color.Black);
            Assert.Equal(256, hue.Width);

            using var classifier = new ClassifierHistogram();
            classifier.AddHistogram(HistogramType.Grayscale, histogram.Clone());
            classifier.AddClassScore("ok", 0.3);
            classifier.AddClassScore("ok", 0.7);
            classifier.AddClassScore("ok", 0.5);
            using var copy = classifier.Clone();
            Assert.True(copy.IsContains(HistogramType.Grayscale));
            // Three scores were added for "ok", and the clone holds 0.7, the highest rather than
            // the last; the histogram is carried over as well.
            Assert.Equal(0.7, copy.ClassNameScoreDictionary["ok"]);
        }

        [Fact]
        public void ScoreMapCountAndArea()
        {
            // Two white blobs: a 5 by 5 square of 25 pixels, and a strip 4 wide covering y 20 to
            // 29 for 40 pixels.
            using var scoreMap = Gray(30, 30, (x, y) => (byte)((x < 5 && y < 5) || (x >= 20 && x < 24 && y >= 20) ? 255 : 0));
            var classifier = new ClassifierScoreMap("unknown");
            classifier.CalculateCount(scoreMap);
            classifier.CalculateArea(scoreMap);
            Assert.Equal((2, 25 + 40, "unknown"), (classifier.Count, classifier.Area, classifier.ResultClassName));
            var clone = classifier.Clone();
            Assert.Equal((2, "unknown"), (clone.Count, clone.ResultClassName));
        }

        /// <summary>
        /// An L shape plus a separate dot, so neither a rotation nor a flip maps the image onto
        /// itself.
        /// </summary>
        static OpenCvImage Shape()
        {
            // An L shape plus a dot: no rotational symmetry.
            return Gray(100, 100, (x, y) => (byte)(((x >= 30 && x < 40 && y >= 20 && y < 80) || (x >= 30 && x < 75 && y >= 70 && y < 80) || (x >= 60 && x < 68 && y >= 25 && y < 33)) ? 255 : 0));
        }

        static double MeanDifference(IImage a, IImage b)
        {
            using var diff = a.CreateAbsoluteDifference(b);
            // The mean absolute difference per pixel, on the 0 to 255 scale.
            return diff.Sum() / (a.Width * a.Height);
        }

        [Fact]
        public void AlignmentRotationAndTranslationCorrection()
        {
            using var master = Shape();
            var box = new BoundingBox { Rect = new Rectangle(0, 0, 100, 100), Angle = 30 };
            using var rotated = master.CreateRotatedImage(box);
            // A rotation of +30 is measured as an offset of about -30 relative to the master.
            Assert.InRange(rotated.CalculateOffsetRotation(master), -31, -29);
            using var aligned = rotated.CreateAlignmentImage(master);
            Assert.True(MeanDifference(aligned, master) < MeanDifference(rotated, master) / 3);
            // With angleInverse, the same box turns the image the other way and undoes the
            // rotation.
            using var back = rotated.CreateRotatedImage(box, angleInverse: true);
            Assert.True(MeanDifference(back, master) < MeanDifference(rotated, master) / 3);

            using var bar = Gray(100, 100, (x, y) => 0);
            bar.DrawRect(20, 45, 60, 10, Color.White, -1, 0, true);
            using var tilted = bar.CreateRotatedImage(box);
            using var straight = tilted.CreateRotateCorrectionImage(true);
            // Once straightened, the 60 by 10 bar's largest blob must be wide and short again.
            var rect = straight.GetConnectedComponetBlobs(0.5).OrderByDescending(b => b.Area).First().Rect;
            Assert.True(rect.Width > 50 && rect.Height < 16, rect.ToString());

            // A bar with a hole at its right end is turned back by its tilt only: never upside down.
            using var marked = Gray(100, 100, (x, y) => (byte)(x >= 20 && x < 80 && y >= 40 && y < 60 && !(x >= 65 && x < 75 && y >= 45 && y < 55) ? 255 : 0));
            using (var level = marked.CreateRotateCorrectionImage(true))
                Assert.Equal(0, MeanDifference(level, marked), 1);
            foreach (var angle in new[] { 5, -5 })
            {
                using var turned = marked.CreateRotatedImage(new BoundingBox { Rect = new Rectangle(0, 0, 100, 100), Angle = angle });
                using var untilted = turned.CreateRotateCorrectionImage(true);
                using var left = untilted.Crop(0, 0, 50, 100);
                using var right = untilted.Crop(50, 0, 50, 100);
                // After correction the hole must still be on the right, so the right half's sum is
                // at least 10000 below the left's.
                Assert.True(right.Sum() < left.Sum() - 10000, $"{angle}: {left.Sum()} {right.Sum()}");
            }

            // A crop with a negative origin shifts the content 6 right and 4 down; the translation
            // correction must restore it to one decimal place.
            using var moved = master.Crop(-6, -4, 100, 100);
            using var translated = moved.CreateTranslateCorrectionImage(master);
            Assert.Equal(0, MeanDifference(translated, master), 1);

            // The fixed seed makes a repeatable texture of 4 by 4 pixel blocks. The query is that
            // texture moved by 7 and 5 pixels.
            var random = new Random(5);
            var texture = Enumerable.Range(0, 40 * 40).Select(_ => (byte)random.Next(256)).ToArray();
            using var train = Gray(160, 160, (x, y) => texture[(y / 4) * 40 + x / 4]);
            using var query = train.Crop(-7, -5, 160, 160);
            using var corrected = query.CreateKeyPointCorrectionImage(train, 30);
            // Only the inner 120 by 120 is compared, because the borders hold pixels that were
            // outside the query.
            using var inner = corrected.Crop(20, 20, 120, 120);
            using var trainInner = train.Crop(20, 20, 120, 120);
            Assert.True(MeanDifference(inner, trainInner) < 10);
        }

        [Fact]
        public void TrapezoidWarpPolarTemplateMatchAndDistance()
        {
            var quad = new List<PointD> { new PointD(20, 20), new PointD(80, 26), new PointD(84, 80), new PointD(16, 74) };
            using var binary = Gray(100, 100, (x, y) => 0);
            binary.DrawPolyLines(new List<List<Point>> { quad.Select(p => new Point((int)p.X, (int)p.Y)).ToList() }, true, Color.White, 1);
            binary.FillContours(0, int.MaxValue);
            using var rectified = binary.CreateCorrectTrapezoid(binary);
            // The rectified image is expected to be filled near (18, 22), (82, 78) and the centre,
            // and still blank at (10, 10).
            Assert.Equal((255, 255, 255, 0), (At(rectified, 18, 22), At(rectified, 82, 78), At(rectified, 50, 50), At(rectified, 10, 10)));
            // The overload taking the corner list is expected to fill the same corner pixel.
            using var fromPoints = binary.CreateCorrectTrapezoid(quad);
            Assert.Equal(255, At(fromPoints, 18, 22));

            using var ring = Gray(100, 100, (x, y) => 0);
            ring.DrawCircle(new Circle(new PointD(50, 50), 20), Color.White, 1);
            // The output is 30 columns wide for a radius of 30, with 90 rows. The ring's radius of
            // 20 is expected in columns 19 to 21 on every row; with false, the output is expected
            // to be all zero.
            using var inside = ring.CreateWarpPolarImage(new Size(30, 90), new PointD(50, 50), 30, true);
            Assert.Equal((30, 90), (inside.Width, inside.Height));
            Assert.True(Enumerable.Range(0, 90).All(row => At(inside, 20, row) > 0 || At(inside, 19, row) > 0 || At(inside, 21, row) > 0));
            using var outside = ring.CreateWarpPolarImage(new Size(30, 90), new PointD(50, 50), 30, false);
            Assert.True(outside.IsAllZero());

            using var scene = Shape();
            using var template = scene.Crop(25, 15, 20, 20);
            using var match = scene.CreateMatchTemplateImage(template);
            // A 20 by 20 template slid over 100 by 100 gives 100 − 20 + 1 = 81 positions on each
            // axis.
            Assert.Equal((81, 81), (match.Width, match.Height));
            // Each of the 6561 scores is read through a 1 by 1 crop. The best one must be at (25,
            // 15), where the template was cut.
            var values = Enumerable.Range(0, 81 * 81).Select(i => { using var p = match.Crop(i % 81, i / 81, 1, 1); return (i, v: p.Sum()); }).OrderByDescending(t => t.v).First();
            Assert.Equal((25, 15), (values.i % 81, values.i / 81));

            using var box = ImageFactory.Box(40, 40, 10, 10, 20, 20);
            using var distance = box.CreateDistanceTransform();
            using var centre = distance.Crop(19, 19, 1, 1);
            // Pixel (19, 19) of the box spanning 10 to 29 lies about 10 pixels from the
            // background; background pixels score 0.
            Assert.InRange(centre.Sum(), 9.5, 10.5);
            Assert.Equal(0, distance.Min());
        }

        [Fact]
        public void SuperPixelsOfATwoRegionImage()
        {
            using var image = Make(60, 40, 3, (x, y, c) => x < 30 ? (byte)20 : (byte)230);
            // A 60 by 40 colour image with a dark left half and a bright right half, split into
            // superpixels.
            using var superPixel = image.CreateSuperPixel(10, 10, 10, 20, 1);
            Assert.True(superPixel.LabelCount > 4);
            using var leftMask = ImageFactory.Box(60, 40, 0, 0, 30, 40);
            var leftLabels = superPixel.LabelsImage.GetLabels(leftMask);
            var allLabels = superPixel.LabelsImage.GetLabels();
            Assert.True(leftLabels.Count < allLabels.Count);
            Assert.Equal(superPixel.LabelCount, superPixel.LabelPointDictionary.Count);
            // Every pixel belongs to exactly one label, so the point counts add up to 60·40 =
            // 2400.
            Assert.Equal(60 * 40, superPixel.LabelPointDictionary.Values.Sum(points => points.Count));
            using var labelMask = superPixel.CreateLabelMaskImage(leftLabels);
            // The mask built from the left labels covers (5, 20) but not (55, 20), so no
            // superpixel spans both halves.
            Assert.Equal((255, 0), (At(labelMask, 5, 20), At(labelMask, 55, 20)));
            Assert.True(superPixel.ContourMaskImage.CountNonZero() > 0);
            using var colored = superPixel.CreateColorContourMaskImage(Color.Red);
            Assert.Equal(3, colored.ChannelNum);
            Assert.Equal(superPixel.ContourMaskImage.CountNonZero(), colored.CountNonZero());
        }
    }
}
