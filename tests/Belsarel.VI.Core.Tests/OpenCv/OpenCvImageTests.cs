/*
 * Exercises the OpenCvImage wrapper over native OpenCV: building images from sizes, files, encoded
 * bytes, bitmaps and pinned memory, and then encoding, colour conversion, filtering, thresholding,
 * morphology, geometry, masking, arithmetic, blob and histogram analysis, statistics, segmentation
 * and feature matching. Each test builds tiny synthetic images with ImageFactory's Make, Gray and
 * Box helpers, so the expected pixels can be worked out by hand. Single values are read back with
 * At, called here as x, y and then an optional channel. Most results are checked against exact
 * numbers, and lossy or heuristic operations are checked only by size or range.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Xunit;
using static Belsarel.VI.Core.Tests.OpenCv.ImageFactory;

namespace Belsarel.VI.Core.Tests.OpenCv
{
    /// <summary>
    /// The trait tags the class as needing the native library, so a test run can select or skip it.
    /// </summary>
    [Trait("Native", "OpenCv")]
    public class OpenCvImageTests
    {
        [Fact]
        public void CreateLoadSaveAndEncode()
        {
            // The largest value is x=5, c=2, y=3, which gives 200+20+3=223, so the formula never
            // overflows a byte.
            using var color = Make(6, 4, 3, (x, y, c) => (byte)(x * 40 + c * 10 + y));
            // DataSize is 6*4*3*1 = 72 bytes.
            Assert.Equal((6, 4, 3, 1, 72), (color.Width, color.Height, color.ChannelNum, color.ElemSize1, color.DataSize));
            // Byte 71 is the last one and holds pixel (5,3) channel 2, so the raw data is
            // row-major with interleaved channels and no row padding.
            Assert.Equal(At(color, 5, 3, 2), color.ToDataBytes()[71]);
            // The temporary folder is unique to each run and is removed in the finally block, even
            // when an assert fails.
            string dir = Path.Combine(Path.GetTempPath(), "img-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string png = Path.Combine(dir, "a.png");
                color.SaveImage(png);
                using var loaded = new OpenCvImage(png);
                // PNG is lossless, so the reloaded file has the same hash as the image that was
                // saved.
                Assert.Equal(color.GetSha256(), loaded.GetSha256());
                Assert.Equal(At(color, 5, 3, 2), At(loaded, 5, 3, 2));
                using var decoded = new OpenCvImage(color.ToBytes(".png"), true);
                Assert.Equal(color.ToBytes(), decoded.ToBytes());
                // PNG refuses a quality argument with ArgumentOutOfRangeException, while the JPEG
                // call just below accepts 95.
                Assert.Throws<ArgumentOutOfRangeException>(() => color.ToBytes(".png", 80));
                // JPEG is lossy, so only the dimensions are compared.
                using var jpeg = new OpenCvImage(color.ToBytes(".jpg", 95));
                Assert.Equal((6, 4), (jpeg.Width, jpeg.Height));
                Assert.NotEmpty(color.ToBytes(".webp"));

                // Three whole images weigh the same in their mean.
                var files = new Dictionary<string, IReadOnlyList<IBoundingBox>>();
                // Three flat 4x4 images at 30, 60 and 90 each get a null box list, so each whole
                // image counts, and the mean is (30+60+90)/3 = 60.
                foreach (var value in new byte[] { 30, 60, 90 })
                {
                    string file = Path.Combine(dir, value + ".png");
                    using (var flat = Gray(4, 4, (x, y) => value)) flat.SaveImage(file);
                    files.Add(file, null);
                }
                using (var mean = OpenCvImage.CreateMeanImage(files)) Assert.Equal(60, At(mean, 1, 1));
            }
            finally { Directory.Delete(dir, true); }

            // Clone gives an independent copy: inverting it changes its hash but not the
            // original's, and the copy gets its own Id.
            using var clone = (OpenCvImage)color.Clone();
            clone.BitwiseNot();
            Assert.NotEqual(color.GetSha256(), clone.GetSha256());
            Assert.NotEqual(color.Id, clone.Id);

            // h x w x c x depth: 16-bit raw data, then the host's 16-bit to 8-bit path.
            var raw16 = new byte[2 * 3 * 2];
            // BitConverter writes in host byte order. The value 1000 goes into the first 16-bit
            // element and 3000 into the sixth and last one, at byte 10.
            BitConverter.GetBytes((ushort)1000).CopyTo(raw16, 0);
            BitConverter.GetBytes((ushort)3000).CopyTo(raw16, 10);
            // The 12 bytes fill 2*3 single-channel elements of 2 bytes each.
            using var wide = new OpenCvImage(2, 3, 1, 2, raw16);
            Assert.Equal(2, wide.ElemSize1);
            // Max reads the raw 16-bit values, so it reports 3000, not a byte value.
            Assert.Equal(3000, wide.Max());
            wide.To8BitImage();
            // After To8BitImage the element size is one byte and the range reaches 255 at the top,
            // while the zero elements stay 0.
            Assert.Equal((1, 255.0, 0.0), (wide.ElemSize1, wide.Max(), wide.Min()));

            // The array is pinned so the collector cannot move it while native code reads its
            // address, and it is freed in finally.
            var handle = System.Runtime.InteropServices.GCHandle.Alloc(raw16, System.Runtime.InteropServices.GCHandleType.Pinned);
            try
            {
                // The three sizes multiply to six 16-bit elements, which covers the whole 12-byte
                // array, so the 3000 at byte 10 is inside and Max finds it.
                using var fromPointer = new OpenCvImage(handle.AddrOfPinnedObject(), 1, 3, 2, 16);
                Assert.Equal(3000, fromPointer.Max());
            }
            finally { handle.Free(); }
        }

        [Fact]
        public void BitmapRoundTrips()
        {
            using var color = Make(5, 3, 3, (x, y, c) => (byte)(x * 50 + c * 3 + y));
            using (Bitmap bitmap = color.ToBitmap())
            {
                // Channel 2 becomes the bitmap's red and channel 0 its blue. Alpha is forced to
                // 255 on both sides so that only RGB is compared.
                Assert.Equal(Color.FromArgb(At(color, 4, 2, 2), At(color, 4, 2, 1), At(color, 4, 2, 0)), Color.FromArgb(255, bitmap.GetPixel(4, 2)));
                using var back = new OpenCvImage(bitmap);
                // Converting to a bitmap and back keeps every byte of the colour image.
                Assert.Equal(color.GetSha256(), back.GetSha256());
            }
            using var gray = Gray(4, 4, (x, y) => (byte)(x * 60));
            using (Bitmap bitmap = gray.ToBitmap())
            using (var back = new OpenCvImage(bitmap))
                Assert.Equal(gray.ToDataBytes(), back.ToDataBytes());
        }

        [Fact]
        public void ColourAndFormatConversion()
        {
            // Every pixel is B=0, G=30, R=200.
            using var color = Make(4, 2, 3, (x, y, c) => c == 2 ? (byte)200 : (byte)(c * 30));
            using var gray = color.CreateGrayscaledImage();
            Assert.Equal(1, gray.ChannelNum);
            // The weights 0.299 R + 0.587 G + 0.114 B give 59.8 + 17.61 + 0 = 77.41, which rounds
            // to 77.
            Assert.Equal(Math.Round(0.114 * 0 + 0.587 * 30 + 0.299 * 200), At(gray, 0, 0), 0);

            var parts = color.Split();
            // Split returns the planes in stored order, which is blue, green, red.
            Assert.Equal(new byte[] { 0, 30, 200 }, parts.Select(p => At(p, 1, 1)).ToArray());
            using var red = color.CreateSplitImage(ColorType.Red);
            Assert.Equal(200, At(red, 0, 0));
            // Merging the three planes by colour key rebuilds the original bytes exactly.
            using var merged = OpenCvImage.CreateMergeImage(new Dictionary<ColorType, IImage> { { ColorType.Blue, parts[0] }, { ColorType.Green, parts[1] }, { ColorType.Red, parts[2] } });
            Assert.Equal(color.GetSha256(), merged.GetSha256());

            using var hsv = Make(1, 1, 3, (x, y, c) => c == 2 ? (byte)255 : (byte)0).CreateHSVImage();
            // A pure red pixel has hue 0 and full saturation and value.
            Assert.Equal((0, 255, 255), (At(hsv, 0, 0, 0), At(hsv, 0, 0, 1), At(hsv, 0, 0, 2)));

            // Four bytes describe two pixels that share U and V. With luma and both chroma bytes
            // at 128 the result is neutral grey, so blue equals red and green falls near 128.
            using var yuyv = OpenCvImage.YuyvToBgr(2, 1, new byte[] { 128, 128, 128, 128 });
            Assert.Equal((3, At(yuyv, 1, 0, 0)), (yuyv.ChannelNum, At(yuyv, 1, 0, 2)));
            Assert.InRange(At(yuyv, 1, 0, 1), 120, 140);
            // The layout is four Y bytes followed by one interleaved UV pair. Neutral chroma gives
            // grey near the luma of 90.
            using var nv12 = OpenCvImage.Nv12ToBgr(2, 2, new byte[] { 90, 90, 90, 90, 128, 128 });
            Assert.Equal(At(nv12, 1, 1, 0), At(nv12, 1, 1, 2));
            Assert.InRange(At(nv12, 1, 1, 1), 80, 100);
            // The layout is four Y bytes followed by one V and one U byte. Neutral chroma keeps
            // the result near 60.
            using var yv12 = OpenCvImage.Yv12ToBgr(2, 2, new byte[] { 60, 60, 60, 60, 128, 128 });
            Assert.InRange(At(yv12, 0, 1, 2), 45, 65);
            // A uniform mosaic demosaics to 77 in every channel. Pixel (2,2) is read because it
            // lies away from the border.
            using var bayer = OpenCvImage.BayerRgToRgb(4, 4, Enumerable.Repeat((byte)77, 16).ToArray());
            Assert.Equal((3, 77), (bayer.ChannelNum, (int)At(bayer, 2, 2, 1)));

            // The table maps each value v to 255 - v, so the LUT image is the negative of gray.
            using var lut = gray.CreateLUTImage(Enumerable.Range(0, 256).Select(v => (byte)(255 - v)).ToArray());
            Assert.Equal(255 - At(gray, 0, 0), At(lut, 0, 0));

            using var converted = (OpenCvImage)gray.Clone();
            // ConvertChannel takes grey to three channels, and ConvertChannelEx takes it back to
            // one.
            converted.ConvertChannel(3);
            Assert.Equal(3, converted.ChannelNum);
            converted.ConvertChannelEx(1);
            Assert.Equal(1, converted.ChannelNum);
            using var withAlpha = gray.CreateColorImage(true);
            Assert.Equal(4, withAlpha.ChannelNum);
            // The colour is passed as red 200, green 100, blue 50 and comes out as B=50, G=100,
            // R=200, with an alpha of 255 even though the flag is false.
            using var tinted = Gray(2, 1, (x, y) => 255).CreateColorImage(200, 100, 50, false);
            Assert.Equal((4, 50, 100, 200, 255), (tinted.ChannelNum, (int)At(tinted, 0, 0, 0), (int)At(tinted, 0, 0, 1), (int)At(tinted, 0, 0, 2), (int)At(tinted, 0, 0, 3)));
            // Each channel is gray*colour/255.
            using var grays = Gray(4, 1, (x, y) => new byte[] { 0, 100, 128, 255 }[x]);
            using var shaded = grays.CreateColorImage(200, 0, 0, false);
            // Tinting red by 200 gives 100*200/255 = 78.4 (78), 128*200/255 = 100.4 (100) and 255
            // (200).
            Assert.Equal(new[] { 0, 78, 100, 200 }, Enumerable.Range(0, 4).Select(x => (int)At(shaded, x, 0, 2)));
        }

        [Fact]
        public void FiltersAndEnhancement()
        {
            // The image is a flat 100 field with a single 255 spike at the centre.
            using var noisy = Gray(9, 9, (x, y) => (byte)(x == 4 && y == 4 ? 255 : 100));
            var median = (OpenCvImage)noisy.Clone(); median.MedianFilter(3);
            // The spike is the only outlier in its 3x3 window, so the median drops it back to 100.
            Assert.Equal(100, At(median, 4, 4));
            // A kernel OpenCV refuses leaves the image as it was.
            Assert.ThrowsAny<Exception>(() => median.MedianFilter(4));
            Assert.Equal(100, At(median, 4, 4));
            var blur = (OpenCvImage)noisy.Clone(); blur.Blur(3);
            // The 3x3 box mean at the spike is (255 + 8*100)/9 = 117.2, which rounds to 117.
            Assert.Equal(Math.Round((255 + 8 * 100) / 9.0), At(blur, 4, 4), 0);
            var gauss = (OpenCvImage)noisy.Clone(); gauss.GaussianFilter(3, 1);
            // Gaussian weights put the centre strictly between the neighbours' 100 and the spike's
            // 255.
            Assert.InRange(At(gauss, 4, 4), 101, 254);
            // A wide space sigma with a narrow colour sigma keeps the spike out of its neighbours.
            var bilateral = (OpenCvImage)noisy.Clone(); bilateral.BilateralFilter(5, sigmaSpace: 100, sigmaColor: 1);
            Assert.Equal((100, 100), (At(bilateral, 0, 0), At(bilateral, 3, 4)));
            var unsharp = (OpenCvImage)noisy.Clone(); unsharp.UnSharpMaskingFilter(2);
            // The corner lies far from the spike, so sharpening a flat area leaves it at 100.
            Assert.Equal(100, At(unsharp, 0, 0));

            // The step edge lies between x=3 (0) and x=4 (200).
            using var step = Gray(8, 8, (x, y) => (byte)(x < 4 ? 0 : 200));
            var sobel = (OpenCvImage)step.Clone(); sobel.SobelFilter(1, 0, 3);
            Assert.True(At(sobel, 4, 4) > 0);
            // The x-derivative is nonzero at the edge and zero inside the flat dark region.
            Assert.Equal(0, At(sobel, 1, 4));
            var laplacian = (OpenCvImage)step.Clone(); laplacian.LaplacianFilter(3);
            Assert.Equal(0, At(laplacian, 1, 4));
            // The Laplacian is zero in flat areas and positive on the dark side of the edge at
            // x=3.
            Assert.True(At(laplacian, 3, 4) > 0);
            var prewitt = (OpenCvImage)step.Clone(); prewitt.PrewittFilter();
            Assert.Equal(0, At(prewitt, 1, 4));
            Assert.True(prewitt.Max() > 0);

            var contrast = (OpenCvImage)noisy.Clone(); contrast.ConvertBrightnessAndContrast(2, 10);
            // The result is gain times value plus offset: 2*100 + 10 = 210.
            Assert.Equal(210, At(contrast, 0, 0));
            using var gamma = noisy.CreateGammaImage(2);
            // With this gamma convention, 2 brightens a mid grey of 100.
            Assert.True(At(gamma, 0, 0) > 100);
            using var clahe = noisy.CreateCLAHEImage(4, 2);
            Assert.Equal((9, 9), (clahe.Width, clahe.Height));
            using var ramp = Gray(16, 1, (x, y) => (byte)(100 + x));
            using var equalized = ramp.CreateEqualizeHistGrayImage();
            // Equalizing the ramp from 100 to 115 stretches its brightest value to 255.
            Assert.Equal(255, At(equalized, 15, 0));
        }

        [Fact]
        public void ThresholdAndMorphology()
        {
            using var ramp = Gray(10, 1, (x, y) => (byte)(x * 25));
            using var fixedThreshold = ramp.CreateThresholdedImage(0.4, false);
            // The threshold is a fraction of 255, here 0.4*255 = 102. The values 0 to 100 (x=0 to
            // 4) become 0 and 125 upward become 255.
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 255, 255, 255, 255, 255 }, fixedThreshold.ToDataBytes());
            using var inverse = ramp.CreateThresholdedImage(0.4, true);
            Assert.Equal(255, At(inverse, 0, 0));
            using var twoLevels = Gray(10, 10, (x, y) => (byte)(x < 5 ? 20 : 220));
            using var otsu = twoLevels.CreateThresholdedImageAuto(false);
            // Otsu picks a level between the two grey levels, so the dark half maps to 0 and the
            // bright half to 255.
            Assert.Equal((0, 255), (At(otsu, 2, 2), At(otsu, 7, 7)));
            using var adaptive = twoLevels.CreateAdaptiveThresholdedImage(AdaptiveThresholdType.Mean, false, 3, 0);
            Assert.Equal((10, 10), (adaptive.Width, adaptive.Height));

            // There is a 2x2 spot of area 4 at the corner and a 6x6 block of area 36 covering x
            // and y from 10 to 15.
            using var spots = Gray(20, 20, (x, y) => (byte)((x < 2 && y < 2) || (x >= 10 && x < 16 && y >= 10 && y < 16) ? 200 : 0));
            // Blobs smaller than minArea are set to settingValue; larger ones stay.
            var blobbed = (OpenCvImage)spots.Clone();
            blobbed.ThresholdBlob(0.4, 0, 10);
            // With an area limit of 10, the 4-pixel spot is cleared to 0 and the 36-pixel block
            // keeps its 200.
            Assert.Equal((0, 200), (At(blobbed, 0, 0), At(blobbed, 12, 12)));

            var eroded = (OpenCvImage)spots.Clone(); eroded.Morphology(MorphologyType.Erode, 3, KernelShape.Rect, false);
            // A 3x3 erosion removes the block's corner pixel (10,10) but keeps the interior pixel
            // (12,12).
            Assert.Equal((0, 200), (At(eroded, 10, 10), At(eroded, 12, 12)));
            var dilated = (OpenCvImage)spots.Clone(); dilated.Morphology(MorphologyType.Dilate, 5, 1, KernelShape.Elliptic, false);
            // This dilation spreads the block two pixels sideways but not upward. Pixel (8,12) to
            // its left turns 200, while (12,8) above it stays 0.
            Assert.Equal((200, 0), (At(dilated, 8, 12), At(dilated, 12, 8)));
        }

        [Fact]
        public void GeometryCropRotateFlipResizeTileBorderPasteConcat()
        {
            // Each pixel holds y*10 + x, so its value names its own position.
            using var image = Gray(8, 6, (x, y) => (byte)(y * 10 + x));
            using var crop = image.Crop(2, 1, 3, 2);
            // Crop takes x, y, width and height, so its first pixel is source (2,1) = 12.
            Assert.Equal((3, 2, 12), (crop.Width, crop.Height, (int)At(crop, 0, 0)));
            using var past = image.Crop(6, 4, 5, 5);
            // A crop running past the edge keeps the requested 5x5 size. Pixel (1,1) is source
            // (7,5), and pixels beyond the source, such as (3,3), are 0.
            Assert.Equal((5, 5, At(image, 7, 5), 0), (past.Width, past.Height, At(past, 1, 1), At(past, 3, 3)));
            using var fast = image.FastCrop(new BoundingBox { Rect = new Rectangle(1, 1, 2, 2) });
            Assert.Equal(11, At(fast, 0, 0));
            using var rotatedCrop = image.CropRotatedRect(new BoundingBox { Rect = new Rectangle(2, 2, 4, 2), Angle = 0 });
            // With an angle of 0, the rotated crop equals a plain crop at (2,2), whose first pixel
            // is 22.
            Assert.Equal((4, 2, 22), (rotatedCrop.Width, rotatedCrop.Height, (int)At(rotatedCrop, 0, 0)));

            using var right = image.CreateRotated90(true);
            Assert.Equal((6, 8), (right.Width, right.Height));
            // A clockwise turn swaps the size to 6x8 and brings the old bottom-left pixel to the
            // top-left.
            Assert.Equal(At(image, 0, 5), At(right, 0, 0));
            using var left = image.CreateRotated90(false);
            // A counter-clockwise turn brings the old top-right pixel to the top-left.
            Assert.Equal(At(image, 7, 0), At(left, 0, 0));
            using var flipped = image.CreateFlipImage(FlipMode.Horizontal);
            Assert.Equal(At(image, 7, 0), At(flipped, 0, 0));
            using var both = image.CreateFlipImage(FlipMode.Both);
            Assert.Equal(At(image, 7, 5), At(both, 0, 0));

            using var resized = image.CreateResizedImage(16, 12, ResizeMode.NearestNeighbor);
            // Doubling with nearest-neighbour sampling maps (6,4) back to source (3,2).
            Assert.Equal((16, 12, At(image, 3, 2)), (resized.Width, resized.Height, At(resized, 6, 4)));
            using var tiled = image.CreateTileImage(new Size(16, 6));
            // Tiling to 16x6 repeats the 8-wide image twice, so (9,1) repeats (1,1).
            Assert.Equal(At(image, 1, 1), At(tiled, 9, 1));

            var bordered = (OpenCvImage)image.Clone();
            bordered.CopyMakeBorder(1, 1, 2, 2, BorderType.Constant, Color.White);
            // Borders of 1 on the top and bottom and 2 on the left and right grow the image to
            // 12x8 and move source (0,0) to (2,1). The padding is white, 255.
            Assert.Equal((12, 8, 255, At(image, 0, 0)), (bordered.Width, bordered.Height, At(bordered, 0, 0), At(bordered, 2, 1)));
            // The default border is OpenCV's, reflecting about the edge pixel.
            var reflected = (OpenCvImage)image.Clone();
            reflected.CopyMakeBorder(1, 1, 2, 2, BorderType.Default, Color.White);
            // The reflected corner (-2,-1) mirrors to source (2,1) without repeating the edge
            // pixel.
            Assert.Equal(At(image, 2, 1), At(reflected, 0, 0));

            var canvas = (OpenCvImage)image.CreateZeroedImage();
            using var patch = Gray(2, 2, (x, y) => 99);
            // Only one pixel of the 2x2 patch fits at (7,5) on the 8x6 canvas, and the overflow is
            // dropped without an error.
            canvas.PasteImage(patch, 7, 5);
            Assert.Equal((99, 0), (At(canvas, 7, 5), At(canvas, 6, 5)));
            var colourCanvas = Make(8, 6, 3, (x, y, c) => 0);
            using var alphaPatch = Make(2, 2, 4, (x, y, c) => (byte)(c == 3 ? 255 : 50 + c));
            colourCanvas.PasteImage(alphaPatch, 3, 3);
            // The patch's BGR values 50, 51 and 52 are copied at full alpha, and the alpha channel
            // itself is not added to the 3-channel canvas.
            Assert.Equal((50, 52, 0), (At(colourCanvas, 4, 4, 0), At(colourCanvas, 4, 4, 2), At(colourCanvas, 2, 3, 0)));
            using var pasteMask = Gray(8, 6, (x, y) => (byte)(x == 0 ? 255 : 0));
            var masked = (OpenCvImage)image.CreateZeroedImage();
            masked.PasteImage(image, pasteMask);
            // Only column 0, where the mask is 255, is copied from the image.
            Assert.Equal((At(image, 0, 3), 0), (At(masked, 0, 3), At(masked, 1, 3)));

            using var vertical = OpenCvImage.CreateVerticalConcatImage(new IImage[] { image, image });
            Assert.Equal((8, 12), (vertical.Width, vertical.Height));
            using var horizontal = OpenCvImage.CreateHorizonConcatImage(new IImage[] { image, image });
            Assert.Equal((16, 6), (horizontal.Width, horizontal.Height));
        }

        [Fact]
        public void MasksAndArithmetic()
        {
            // The image is 50, 100, 150, 200 and the mask is 255, 255, 0, 0.
            using var image = Gray(4, 1, (x, y) => (byte)(50 + x * 50));
            using var mask = Gray(4, 1, (x, y) => (byte)(x < 2 ? 255 : 0));
            var maskedInPlace = (OpenCvImage)image.Clone();
            maskedInPlace.Mask(mask);
            Assert.Equal(new byte[] { 50, 100, 0, 0 }, maskedInPlace.ToDataBytes());
            // The mask is thresholded with inverse negated, so by default the low side is kept.
            using var maskedImage = image.CreateMaskedImage(mask, 0.5, false);
            // The 0.5 threshold cuts the mask at about 127. Without inverse, the pixels under mask
            // 0 (150 and 200) are kept.
            Assert.Equal(new byte[] { 0, 0, 150, 200 }, maskedImage.ToDataBytes());
            using var maskedInverse = image.CreateMaskedImage(mask, 0.5, true);
            Assert.Equal(new byte[] { 50, 100, 0, 0 }, maskedInverse.ToDataBytes());
            using var filled = image.CreateFillMaskImage(mask, Color.White);
            // The white fill replaces the pixels where the mask is set.
            Assert.Equal(new byte[] { 255, 255, 150, 200 }, filled.ToDataBytes());
            using var roi = image.CreateROIMaskImage(new List<IBoundingBox> { new BoundingBox { Rect = new Rectangle(1, 0, 2, 1) } });
            // The ROI mask is inverted: 255 outside the ROIs.
            Assert.Equal(new byte[] { 255, 0, 0, 255 }, roi.ToDataBytes());
            using var colors = Make(2, 1, 3, (x, y, c) => x == 0 ? (byte)(c == 2 ? 250 : 0) : (byte)(c == 0 ? 250 : 0));
            using var redMask = colors.CreateDesignationColorMask(Color.FromArgb(200, 0, 0), Color.FromArgb(255, 10, 10));
            // The first pixel (R=250, G=0, B=0) falls inside the range red 200 to 255, green and
            // blue 0 to 10. The blue second pixel does not.
            Assert.Equal(new byte[] { 255, 0 }, redMask.ToDataBytes());

            // a is 0, 60, 120, 180 and b is 90 throughout.
            using var a = Gray(4, 1, (x, y) => (byte)(x * 60));
            using var b = Gray(4, 1, (x, y) => 90);
            using (var and = a.CreateBitwiseAndImage(b)) Assert.Equal(new byte[] { 0, 60 & 90, 120 & 90, 180 & 90 }, and.ToDataBytes());
            using (var andMasked = a.CreateBitwiseAndImage(b, mask)) Assert.Equal(new byte[] { 0, 60 & 90, 0, 0 }, andMasked.ToDataBytes());
            using (var or = a.CreateBitwiseORImage(b)) Assert.Equal(new byte[] { 90, 60 | 90, 120 | 90, 180 | 90 }, or.ToDataBytes());
            using (var xor = a.CreateBitwiseXORImage(b)) Assert.Equal(new byte[] { 90, 60 ^ 90, 120 ^ 90, 180 ^ 90 }, xor.ToDataBytes());
            using (var not = a.CreateBitwiseNotImage()) Assert.Equal(new byte[] { 255, 195, 135, 75 }, not.ToDataBytes());
            // Equal weights give (a+b)/2: 45, 75, 105, 135.
            using (var weighted = a.CreateAddWeightedImage(b, 0.5)) Assert.Equal(new byte[] { 45, 75, 105, 135 }, weighted.ToDataBytes());
            // With a mask, the blend inside the mask and this image's own pixels outside it.
            using (var weightedMasked = a.CreateAddWeightedImage(b, mask, 0.5)) Assert.Equal(new byte[] { 45, 75, 120, 180 }, weightedMasked.ToDataBytes());
            using (var diff = a.CreateAbsoluteDifference(b)) Assert.Equal(new byte[] { 90, 30, 30, 90 }, diff.ToDataBytes());
            // Subtraction saturates at 0, so 0-90 and 60-90 both give 0.
            using (var sub = a.CreateSubtractImage(b)) Assert.Equal(new byte[] { 0, 0, 30, 90 }, sub.ToDataBytes());
        }

        [Fact]
        public void BlobsFrequencyFloodFillAndHeatmap()
        {
            // The image is 80x4 with full-height bars at x 10 to 19 and x 40 to 44.
            using var image = Gray(80, 4, (x, y) => (byte)((x >= 10 && x < 20) || (x >= 40 && x < 45) ? 255 : 0));
            var blobs = image.GetConnectedComponetBlobs(0.5);
            // The blobs are sorted by X so that the test does not depend on the order in which
            // components are found.
            Assert.Equal(new[] { new Rectangle(10, 0, 10, 4), new Rectangle(40, 0, 5, 4) }, blobs.Select(blob => blob.Rect).OrderBy(r => r.X));
            var frequency = image.GetBinaryFrequencyX(0.5);
            // Run lengths along x alternate between 0 and 1, giving 10, 10, 20, 5 and 35, which
            // sum to the width of 80.
            Assert.Equal(new[] { (0, 10), (1, 10), (0, 20), (1, 5), (0, 35) }, frequency.Select(kv => (kv.Key, kv.Value)));
            Assert.Equal(80, frequency.Sum(kv => kv.Value));
            var histogram = image.GetBinaryHistogramX(0.5);
            Assert.Equal(80, histogram.Count);
            // Each column gets 1 if it is above the threshold, so columns 10 to 19 are 1 and their
            // neighbours 9 and 20 are 0.
            Assert.Equal((0, 1, 1, 0), (histogram[9], histogram[10], histogram[19], histogram[20]));
            // A full-height bar column has a mean of 255, and a blank column has 0.
            Assert.Equal((255, 0), (image.GetHistogramX()[10], image.GetHistogramX()[5]));
            // Each column is the mean of the whole height: 200 in only the top or bottom quarter gives 50.
            using var quarters = Gray(4, 40, (x, y) => (byte)new[] { y < 10 ? 200 : 0, 100, y >= 30 ? 200 : 0, 40 }[x]);
            Assert.Equal(new[] { 50, 100, 50, 40 }, quarters.GetHistogramX());
            using var topBlock = Gray(20, 40, (x, y) => (byte)(x >= 5 && x < 10 && y < 10 ? 255 : 0));
            // Each block column averages 255*10/40 = 63.75, which is above 0.2*255 = 51, so x 5 to
            // 9 count as 1.
            Assert.Equal(new[] { (0, 5), (1, 5), (0, 10) }, topBlock.GetBinaryFrequencyX(0.2).Select(kv => (kv.Key, kv.Value)));

            // Box draws a 10x10 white square at (5,5) on a 30x30 image.
            using var single = ImageFactory.Box(30, 30, 5, 5, 10, 10);
            var onlyLargest = single.CropConnectedComponetRects(single, 0.5, true);
            // With only the largest component requested, one rectangle comes back, exactly
            // matching the square.
            Assert.Equal(new Rectangle(5, 5, 10, 10), onlyLargest.Single().Value);

            using var flooded = single.CreateGrayFloodFill(new Point(7, 7));
            Assert.Equal((30, 30), (flooded.Width, flooded.Height));
            using var heat = single.CreateHeatmapImage();
            Assert.Equal(3, heat.ChannelNum);
            using var heatMasked = single.CreateHeatmapImage(0.5, true, out var heatBlobs);
            // The masked heatmap also reports its blobs, and here there is just the one square.
            Assert.Single(heatBlobs);

            // A blob whose box has a margin round its component: the component stays in place.
            using var blobImage = single.GetBlobImage(new Blob { Rect = new Rectangle(3, 3, 14, 14), Area = 100, Threshold = 0.5 });
            // Pixel (5,5) is on the component and stays 255. Pixel (15,15) is inside the blob box
            // but off the component, so it is 0.
            Assert.Equal((255, 0), (At(blobImage, 5, 5), At(blobImage, 15, 15)));
        }

        [Fact]
        public void StatisticsWithMask()
        {
            // The values are 10, 20, 30, 40, and the mask selects the last two.
            using var image = Gray(4, 1, (x, y) => (byte)(10 + x * 10));
            using var mask = Gray(4, 1, (x, y) => (byte)(x >= 2 ? 255 : 0));
            // The mean of all four is 25. Over the mask, (30+40)/2 = 35.
            Assert.Equal((25, 35), (image.Mean(), image.Mean(mask)));
            Assert.Equal((40.0, 30.0), (image.Max(), image.Min(mask)));
            // Over the masked 30 and 40 the variance is ((-5)^2 + 5^2)/2 = 25.
            Assert.Equal(25.0, image.Variance(mask), 6);
            Assert.Equal(100.0, image.Sum());
            Assert.False(image.IsAllZero());
            using var zero = image.CreateZeroedImage();
            Assert.True(zero.IsAllZero());
            using var partly = Gray(4, 4, (x, y) => (byte)(x == 3 && y == 3 ? 9 : 0));
            Assert.True(partly.IsAllZero(new Rectangle(0, 0, 3, 3)));
            // The rectangle runs past the image, but it is clipped and still covers the 9 at
            // (3,3).
            Assert.False(partly.IsAllZero(new Rectangle(2, 2, 5, 5)));
            // A rectangle lying wholly outside the image throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => partly.IsAllZero(new Rectangle(10, 10, 2, 2)));
        }

        [Fact]
        public void ForegroundAlphaAndWatershed()
        {
            // A green square (B30, G220, R30) at 10 to 29 sits on a blue field (B200, G20, R20).
            using var image = Make(40, 40, 3, (x, y, c) => (byte)(x >= 10 && x < 30 && y >= 10 && y < 30 ? (c == 1 ? 220 : 30) : (c == 0 ? 200 : 20)));
            using var mask = ImageFactory.Box(40, 40, 8, 8, 24, 24);
            using var hard = ImageFactory.Box(40, 40, 14, 14, 12, 12);
            // The outer mask spans 8 to 31 and the inner one spans 14 to 25, both around the green
            // square.
            using var foreground = image.CreateForegroundImage(mask, hard);
            Assert.Equal((40, 40), (foreground.Width, foreground.Height));
            Assert.True(At(foreground, 20, 20, 1) > 0);
            // Green survives at the centre, and the background at (2,2) is zeroed.
            Assert.Equal(0, At(foreground, 2, 2, 0));

            using var alpha = image.CreateAlphaImage(mask);
            Assert.Equal(4, alpha.ChannelNum);
            // Alpha is taken from the mask: 255 inside it and 0 outside.
            Assert.Equal((255, 0), (At(alpha, 20, 20, 3), At(alpha, 2, 2, 3)));

            var corrected = (OpenCvImage)ImageFactory.Box(40, 40, 10, 10, 20, 20);
            corrected.WaterShedCorrect(image, 200, 50);
            // Only the size is checked after the watershed correction.
            Assert.Equal((40, 40), (corrected.Width, corrected.Height));
        }

        [Fact]
        public void FeatureDescriptorsMatchAShiftedCopy()
        {
            // The fixed seed makes the texture, and so the detected key points, the same on every
            // run.
            var random = new Random(3);
            var texture = Enumerable.Range(0, 160 * 160).Select(_ => (byte)random.Next(256)).ToArray();
            // The train image repeats each texture value in a 4x4 block, starting 20 entries into
            // the texture.
            using var train = Gray(160, 160, (x, y) => texture[(y / 4) * 160 + x / 4 + 20]);
            // The query image is the train image shifted 8 pixels right, with a black strip down
            // the left.
            using var query = Gray(160, 160, (x, y) => x >= 8 ? texture[(y / 4) * 160 + (x - 8) / 4 + 20] : (byte)0);
            foreach (var make in new Func<IImage, IFeatureDescriptor>[]
            {
                i => i.CreateORBFeatureDescriptor(),
                i => i.CreateAKAZEFeatureDescriptor(),
                i => i.CreateSIFTFeatureDescriptor(),
            })
            {
                using var trainDescriptor = make(train);
                using var queryDescriptor = make(query);
                Assert.NotEmpty(trainDescriptor.KeyPoints);
                // Each detector must find key points and match the shifted copy to a non-null box.
                var box = trainDescriptor.Matching(queryDescriptor, false);
                Assert.NotNull(box);
            }
        }
    }
}
