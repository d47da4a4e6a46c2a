/*
 * Performs image operations on an OpenCV Mat-backed image: GrabCut foreground extraction, alpha
 * compositing, cropping of rotated rectangles, quarter-turn rotation, morphology, pasting with or
 * without rotation and masks, and re-rendering of connected-component blobs. Several methods
 * rebuild an IImage argument from its ToBytes output when it is not an OpenCvImage, so its Mat can
 * be handed to Cv2. The foreground, crop and blob methods return new images that the caller owns,
 * while Morphology and the Paste methods change this image's mat in place. CreateForegroundImage
 * runs GrabCutForeground up to twice. FastCrop funnels into CropRotatedRect, which may pad the
 * source through PasteRotatedImage and PasteImage. Failures in the heavier operations are logged
 * and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belsarel.VI.Core.Logging;
using OpenCvSharp;
using SysDrawingRect = System.Drawing.Rectangle;
using DrawingRect = OpenCvSharp.Rect;
using SysDrawingSize = System.Drawing.Size;
using DrawingPointF = OpenCvSharp.Point2f;

namespace Belsarel.VI.Core.Data.OpenCv
{
    public partial class OpenCvImage : Image
    {
        #region GrabCut的前景色、背景色以及可能前、背景色

        /// <summary>
        /// To generate background and foreground mask using GrabCut, initialized with the given mask.
        /// </summary>
        private IImage GrabCutForeground(IImage mask, IImage hardMask, bool findPossible = false)
        {
            // The second, findPossible pass works on the CreateCLAHEImage(32, 2) result instead of
            // a plain clone. Either way, GrabCut and the upscaling below act on a separate working
            // image rather than on this image's own mat.
            var tempBase = findPossible ? CreateCLAHEImage(32, 2) : Clone();

            // The ToBytes round-trip yields an OpenCvImage whose mat Cv2 can use; both tempBase
            // and this converted image are released in the finally block.
            if (!(tempBase is OpenCvImage original)) original = new OpenCvImage(tempBase.ToBytes(StringDecoder.GetString(40289)));

            // A mask from another IImage implementation is converted the same way, and
            // originalMaskTemp records that this method created it and must dispose it; a caller's
            // OpenCvImage mask is never disposed here.
            var originalMask = mask as OpenCvImage;
            OpenCvImage originalMaskTemp = null;
            if (originalMask == null)
            {
                originalMask = new OpenCvImage(mask.ToBytes(StringDecoder.GetString(40289)));
                originalMaskTemp = originalMask;
            }

            // Connected components of 20 pixels or fewer are dropped from the final mask.
            const int minBlobArea = 20;

            try
            {
                // The hard mask is cloned because the copy may be resized in place below to match
                // the upscaled image, while the caller's hard mask keeps its size. The two model
                // matrices are scratch state that GrabCut fills and only this call uses.
                using (var resizedHardMask = hardMask == null ? null : hardMask.Clone())
                using (var backgroundModel = new Mat())
                using (var foregroundModel = new Mat())
                {
                    // Small images are scaled up before running GrabCut.
                    var resized = false;
                    const int minSize = 100;
                    // When the longer side is under 100 pixels, the image is scaled so its shorter
                    // side becomes 100, keeping the aspect ratio by integer arithmetic. For a 50 ×
                    // 20 image, the else branch gives height 100 and width 100 × 50 / 20 = 250;
                    // for 40 × 60, it gives width 100 and height 150.
                    if (Math.Max(original.Width, original.Height) < minSize)
                    {
                        var resizedWidth = minSize;
                        var resizedHeight = minSize;
                        if (original.Width < original.Height)
                        {
                            resizedHeight = minSize * original.Height / original.Width;
                        }
                        else
                        {
                            resizedWidth = minSize * original.Width / original.Height;
                        }

                        // The mask and the hard-mask copy are brought to the same new size,
                        // because GrabCut needs its mask to match the image and the later AND
                        // compares blob and hard mask pixel by pixel.
                        original.Resize(resizedWidth, resizedHeight);
                        // The caller's mask is left as it is; a resized copy is used instead.
                        originalMask = (OpenCvImage)originalMask.CreateResizedImage(original.Width, original.Height);
                        // Any temporary mask this method created earlier is released before the
                        // resized copy takes the originalMaskTemp slot, so at most one temporary
                        // is left for the finally block.
                        originalMaskTemp?.Dispose();
                        originalMaskTemp = originalMask;
                        resizedHardMask?.Resize(original.Width, original.Height);
                        // This flag tells the end of the method to scale the result back to this
                        // image's size.
                        resized = true;
                    }

                    // The mask is binarised at 0.5 into a new image that serves every later step:
                    // it becomes the GrabCut label map, is relabeled to 0/255, closed, and split
                    // into blobs.
                    using (var possibleMask = originalMask.CreateThresholdedImage(0.5, false) as OpenCvImage)
                    {
                        // GrabCutClasses：background = 0，foreground = 1，probably background = 2，probably foreground = 3
                        var lookupTable = Enumerable.Repeat((byte)2, 256).ToArray();
                        // Every value other than 255 ends as 2, so any grey level short of full
                        // white seeds GrabCut as probable background and only pure white seeds
                        // probable foreground. No pixel starts as definite background or
                        // foreground, so GrabCut may relabel any of them.
                        lookupTable[0] = 2; //Black -> probably background
                        lookupTable[255] = 3; //White -> probably foreground
                        const int iterationCount = 3;
                        // possibleMask comes from an as-cast, so a result of another IImage type
                        // is reported here as a NullReferenceException before any Mat is touched.
                        if (possibleMask == null) throw new NullReferenceException();
                        // The table writes the seed labels back into the same Mat in place.
                        Cv2.LUT(possibleMask.mat, lookupTable, possibleMask.mat);

                        // bgModel and fgModel are used internally
                        switch (original.ChannelNum)
                        {
                            // GrabCut accepts only 8-bit three-channel input, so three-channel
                            // images go straight in, while one- and four-channel images are first
                            // converted to BGR in a scratch Mat. For any other channel count no
                            // case matches, GrabCut is skipped, and the seed labels 2 and 3 pass
                            // unchanged to the next table. The empty rectangle plays no part in
                            // InitWithMask mode, where the mask alone seeds the models.
                            case 3:
                                Cv2.GrabCut(original.mat, possibleMask.mat, new DrawingRect(), backgroundModel, foregroundModel,
                                            iterationCount, GrabCutModes.InitWithMask);
                                break;
                            case 1:
                                {
                                    using (var temp3ChannelImage = new Mat())
                                    {
                                        Cv2.CvtColor(original.mat, temp3ChannelImage, ColorConversionCodes.GRAY2BGR);
                                        Cv2.GrabCut(temp3ChannelImage, possibleMask.mat, new DrawingRect(), backgroundModel,
                                                    foregroundModel, iterationCount, GrabCutModes.InitWithMask);
                                    }
                                }
                                break;
                            case 4:
                                {
                                    using (var temp3ChannelImage = new Mat())
                                    {
                                        Cv2.CvtColor(original.mat, temp3ChannelImage, ColorConversionCodes.BGRA2BGR);
                                        Cv2.GrabCut(temp3ChannelImage, possibleMask.mat, new DrawingRect(), backgroundModel,
                                                    foregroundModel, iterationCount, GrabCutModes.InitWithMask);
                                    }
                                }
                                break;
                        }

                        // GrabCutClasses：background = 0，foreground = 1，probably background = 2，probably foreground = 3
                        // Background becomes black(0) and foreground becomes white(255)
                        var lut = new byte[256];
                        // Labels 1 and 3 (foreground and probable foreground) become 255, and
                        // labels 0 and 2 become 0; every other entry stays 0 from the array
                        // default, so the map is strictly binary afterwards.
                        lut[0] = 0;
                        lut[1] = 255;
                        lut[2] = 0;
                        lut[3] = 255;
                        // Applying this table in place turns the GrabCut label map into the 0/255
                        // mask that the closing and the blob search work on.
                        Cv2.LUT(possibleMask.mat, lut, possibleMask.mat);
                        // Closing
                        possibleMask.Morphology(MorphologyType.Close, 5, KernelShape.Elliptic, true);

                        // Keep the blobs larger than the minimum area that touch the hard mask
                        IImage smallThresholdRegionRemovedImage = null;
                        try
                        {
                            // The output starts all zero at the working size, and each kept blob
                            // is ORed into it, so blobs never erase each other and their visiting
                            // order does not matter.
                            smallThresholdRegionRemovedImage = possibleMask.CreateZeroedImage();
                            // The blob search thresholds the 0/255 map at 0.5, and each blob is
                            // redrawn as a full-size image by GetBlobImage before it is tested and
                            // merged.
                            foreach (var blob in possibleMask.GetConnectedComponetBlobs(0.5))
                            {
                                // Area is compared with <=, so a blob of exactly 20 pixels is
                                // discarded.
                                if (blob.Area <= minBlobArea) continue;

                                using (var blobImage = possibleMask.GetBlobImage(blob))
                                {
                                    if (resizedHardMask != null)
                                    {
                                        // A blob survives only if at least one of its pixels
                                        // overlaps a nonzero hard-mask pixel; with no hard mask,
                                        // every blob above the area limit is kept.
                                        using (var hardMaskEdge = blobImage.CreateBitwiseAndImage(resizedHardMask, null))
                                        {
                                            if (!hardMaskEdge.IsAllZero())
                                            {
                                                smallThresholdRegionRemovedImage.BitwiseOR(blobImage);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        smallThresholdRegionRemovedImage.BitwiseOR(blobImage);
                                    }
                                }
                            }
                            if (resized)
                            {
                                // Width and Height here belong to this image, so the result is
                                // scaled back from the upscaled working size with linear
                                // interpolation, which can leave intermediate grey values along
                                // blob edges.
                                smallThresholdRegionRemovedImage.Resize(Width, Height, ResizeMode.Linear);
                            }
                            return smallThresholdRegionRemovedImage;
                        }
                        catch (Exception ex)
                        {
                            // On failure the partly built result is disposed; on success ownership
                            // passes to the caller.
                            smallThresholdRegionRemovedImage?.Dispose();
                            Belsarel.VI.Core.Logging.LogManager.Logger.Error(StringDecoder.GetString(40298), ex, false);
                            throw;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This outer handler logs and rethrows, so callers still receive the original
                // exception.
                Belsarel.VI.Core.Logging.LogManager.Logger.Error(StringDecoder.GetString(40298), ex, false);
                throw;
            }
            finally
            {
                // The working image, its converted copy and any mask this method created are
                // released whether the method returns or throws.
                tempBase?.Dispose();
                original?.Dispose();
                originalMaskTemp?.Dispose();
            }
        }

        /// <summary>
        /// Requires a single-channel mask and, when given, a single-channel hard mask of the mask's
        /// size, then runs GrabCut on a plain copy first. If that finds no foreground at all, it
        /// retries on the CreateCLAHEImage(32, 2) version. In both branches the hard mask is ORed
        /// in, so its nonzero pixels are nonzero in the returned image even where GrabCut rejected
        /// them.
        /// </summary>
        public override IImage CreateForegroundImage(IImage mask, IImage hardMask)
        {
            if (mask == null) throw new ArgumentNullException(nameof(mask));
            if (mask.ChannelNum != 1) throw new ArgumentOutOfRangeException(nameof(mask));
            if (hardMask != null)
            {
                if (mask.Width != hardMask.Width
                    || mask.Height != hardMask.Height
                    || hardMask.ChannelNum != 1)
                    throw new ArgumentOutOfRangeException(nameof(mask));
            }

            var result = GrabCutForeground(mask, hardMask);
            // An all-zero result means no blob survived the area and hard-mask filters.
            var isZeroed = result.IsAllZero();

            //可能沒有找到前景，嘗試找可能的
            if (isZeroed)
            {
                // The empty first result is disposed before it is replaced, and the second result
                // is returned even if it is also all zero.
                result.Dispose();
                result = GrabCutForeground(mask, hardMask, true);

                if (hardMask != null)
                {
                    result.BitwiseOR(hardMask);
                }
            }
            else
            {
                if (hardMask != null)
                {
                    result.BitwiseOR(hardMask);
                }
            }

            return result;
        }

        #endregion

        #region 將圖像轉換成透明圖的方法 (Tranparent-Image ie. Png-Image)
        /// <summary>
        /// Create a image that makes the image to be tranparent (fill in mask (binary image) 0 area)
        /// </summary>
        /// <param name="mask">binary image , that defines position of image  </param>
        /// <returns></returns>
        public override IImage CreateAlphaImage(IImage mask)
        {
            // The mask becomes the alpha channel, so it must be single-channel. Cv2.Merge also
            // needs it to match this image's size and depth; a mismatch surfaces as an exception
            // that is logged and rethrown.
            if (mask == null) throw new ArgumentNullException(nameof(mask));
            if (mask.ChannelNum != 1) throw new ArgumentOutOfRangeException(nameof(mask));

            var originalMask = mask as OpenCvImage;
            OpenCvImage tempOriginalMask = null;
            if (originalMask == null)
            {
                originalMask = new OpenCvImage(mask.ToBytes(StringDecoder.GetString(40285)));
                tempOriginalMask = originalMask;
            }

            var result = new Mat();
            try
            {
                switch (ChannelNum)
                {
                    // A grey image is repeated into all three colour planes before the mask is
                    // appended, giving a four-channel result whose first three planes are equal.
                    case 1:
                        Cv2.Merge(new[] { mat, mat, mat, originalMask.mat }, result);
                        break;
                    // For three- and four-channel images only the first three planes are kept and
                    // the mask is appended as the fourth, so an existing fourth channel is
                    // replaced by the mask.
                    case 3:
                    case 4:
                        Mat[] tempSplitMats = null;
                        try
                        {
                            // Split allocates one Mat per channel; the finally block disposes them
                            // after Merge has written result.
                            tempSplitMats = mat.Split();
                            Cv2.Merge(new[]
                            {
                                tempSplitMats[0],
                                tempSplitMats[1],
                                tempSplitMats[2],
                                originalMask.mat
                            }, result);
                        }
                        finally
                        {
                            if (tempSplitMats != null && tempSplitMats.Length > 0)
                            {
                                foreach (var m in tempSplitMats)
                                {
                                    m.Dispose();
                                }
                            }
                        }
                        break;
                    default:
                        // Any channel count other than 1, 3 or 4 is rejected before Merge runs,
                        // and the empty result Mat is disposed in the catch.
                        throw new NotSupportedException(StringDecoder.GetString(40230));
                }
                // The new image takes over result; only on failure is result disposed in the
                // catch.
                return new OpenCvImage(result);
            }
            catch (Exception ex)
            {
                result.Dispose();
                Belsarel.VI.Core.Logging.LogManager.Logger.Error(StringDecoder.GetString(40194), ex, false);
                throw;
            }
            finally
            {
                tempOriginalMask?.Dispose();
            }
        }
        #endregion

        #region 將圖像從 (x , y , width , height , angle) 圖像旋轉，以(x , y , width , height , 0)裁剪矩形 中提取裁剪出來。
        /// <summary>
        /// Extract image defined by rectangle (x , y , width , height) from the rotated source of 
        /// rectangle src = (x , y , width , height , angle)
        /// </summary>
        /// <param name="x">the x of top-left defining X-axis of the cropped</param>
        /// <param name="y">the y of top-left defining X-axis of the cropped</param>
        /// <param name="width">The width of the rectangle being cropped</param>
        /// <param name="height">The height of the rectangle being cropped</param>
        /// <param name="angle">The angle denoting the angle the tradional rectangle is being rotated</param>
        /// <returns></returns>
        public override IImage CropRotatedRect(int x, int y, int width, int height, double angle)
        {
            // Sizes must be positive, while x and y may be negative or run past the edges; the
            // padding below covers those cases.
            if (width <= 0) throw new ArgumentOutOfRangeException(nameof(width));
            if (height <= 0) throw new ArgumentOutOfRangeException(nameof(height));

            // Only an angle of exactly 0 or 360 is a plain axis-aligned Crop; other full turns
            // such as -360 or 720 still go through the warp.
            if (angle == 0 || angle == 360)
            {
                return Crop(x, y, width, height);
            }

            OpenCvImage temp;
            OpenCvImage tempImage = null;
            try
            {
                // A zero-filled canvas is built large enough to hold both this image and the
                // requested rectangle. Negative x or y shift the image right or down by the
                // padding, while a rectangle running past the right or bottom edge only enlarges
                // the canvas. Example: a 100-wide image with x = -10 and width 50 gets paddingLeft
                // 10 and width max(100, 50) + 10 = 110, and the center 15 moves to 25.
                var paddingLeft = 0;
                var paddingTop = 0;
                var paddedImageWidth = mat.Width;
                var paddedImageHeight = mat.Height;
                var rotatedCenter = new DrawingPointF(x + width * 0.5f, y + height * 0.5f);

                if (x < 0)
                {
                    paddingLeft = Math.Abs(x);
                    paddedImageWidth = Math.Max(mat.Width, width) + paddingLeft;
                }
                else if (x + width > mat.Width)
                {
                    // Past the right edge the width becomes max(image width, width) + x; for a
                    // 100-wide image with x = 80 and width 50 that is 180, which covers the
                    // rectangle's right edge at 130.
                    paddedImageWidth = Math.Max(mat.Width, width) + x;
                }

                if (y < 0)
                {
                    paddingTop = Math.Abs(y);
                    paddedImageHeight = Math.Max(mat.Height, height) + paddingTop;
                }
                else if (y + height > mat.Height)
                {
                    paddedImageHeight = Math.Max(mat.Height, height) + y;
                }

                if (paddedImageWidth != mat.Width || paddedImageHeight != mat.Height)
                {
                    //pad image
                    tempImage = new OpenCvImage(Mat.Zeros(new OpenCvSharp.Size(paddedImageWidth, paddedImageHeight), mat.Type()));
                    // The pixels are copied onto the zero canvas at the padding offset through
                    // PasteRotatedImage with angle 0, which forwards to PasteImage. The center is
                    // shifted by the same offsets so it still points at the rectangle's middle.
                    tempImage.PasteRotatedImage(this, paddingLeft, paddingTop, 0);

                    temp = tempImage;
                    rotatedCenter = new DrawingPointF(rotatedCenter.X + paddingLeft, rotatedCenter.Y + paddingTop);
                }
                else
                {
                    // Without padding, the warp reads this image's mat directly and tempImage
                    // stays null.
                    temp = this;
                }

                //rotate image
                Mat result = null;
                try
                {
                    // The canvas is turned by -angle about the rectangle's center at scale 1,
                    // keeping the canvas size. The center is a fixed point of this rotation, so
                    // GetRectSubPix can then cut a width × height window centered on the same
                    // point, sampling with bilinear interpolation.
                    using (var rotationMat = Cv2.GetRotationMatrix2D(rotatedCenter, -angle, 1))
                    using (var rotated = new Mat())
                    {
                        var dSize = new OpenCvSharp.Size(temp.Width, temp.Height);
                        // Constant borders fill any area that rotates in from outside the canvas
                        // with zero.
                        Cv2.WarpAffine(temp.mat, rotated, rotationMat, dSize, InterpolationFlags.Linear, BorderTypes.Constant);
                        result = new Mat();
                        //cut image
                        var dstRectSize = new OpenCvSharp.Size(width, height);
                        Cv2.GetRectSubPix(rotated, dstRectSize, rotatedCenter, result);
                    }

                    var ret = new OpenCvImage(result);
                    return ret;
                }
                catch (Exception ex)
                {
                    Belsarel.VI.Core.Logging.LogManager.Logger.Error(StringDecoder.GetString(40441), ex, false);
                    result?.Dispose();
                    throw;
                }
            }
            finally
            {
                // Only the padded canvas is disposed; when temp is this image, it must stay alive.
                tempImage?.Dispose();
            }
        }

        /// <summary>
        /// Forwards the box's rectangle and angle unchanged, so every rule of the integer overload
        /// applies, including the plain-crop shortcut for 0 and 360.
        /// </summary>
        public override IImage CropRotatedRect(IBoundingBox boundingBox)
        {
            if (boundingBox == null) throw new ArgumentNullException(nameof(boundingBox));
            return CropRotatedRect(
                                   boundingBox.Rect.X, boundingBox.Rect.Y,
                                   boundingBox.Rect.Width, boundingBox.Rect.Height,
                                   boundingBox.Angle);
        }
        #endregion

        #region 將圖像的boundingBox內的(x , y , width , height , angle) 中提取裁剪出來。
        /// <summary>
        /// Fast crop first crops the axis-aligned rectangle surrounding the rotated rectangle defined by the boundingBox,
        /// then crops the rotated rectangle from it.
        /// </summary>
        /// <param name="boundingBox"></param>
        /// <returns></returns>
        public override IImage FastCrop(IBoundingBox boundingBox)
        {
            if (boundingBox == null) throw new ArgumentNullException(nameof(boundingBox));

            // Only exactly 0 takes the plain crop here. An angle of 360 goes through the two-step
            // path, where 360 - 360 = 0 ends in a plain crop of the surrounding region.
            if (boundingBox.Angle == 0)
            {
                return Crop(boundingBox.Rect);
            }

            // The axis-aligned rectangle around the rotated box is cut out first, so the warp
            // inside CropRotatedRect runs on a small region instead of the whole image.
            var surroundingRect = boundingBox.GetRotatedRectangle();
            var xDiff = surroundingRect.Width - boundingBox.Width;
            var yDiff = surroundingRect.Height - boundingBox.Height;
            // The offsets center the box inside the surrounding crop by halving the size
            // difference with a shift that rounds down; a 40 × 20 box in a 50 × 36 surrounding
            // rectangle gives offsets 5 and 8.
            var centerX = xDiff >> 1;
            var centerY = yDiff >> 1;

            using (var cropped = Crop(surroundingRect))
            {
                // The angle passed is 360 - Angle, and CropRotatedRect negates it, so the warp
                // rotates by Angle - 360, the same turn as +Angle. The surrounding crop is
                // disposed when the using block ends, after GetRectSubPix has written the new
                // result Mat.
                return cropped.CropRotatedRect(centerX, centerY,
                                               boundingBox.Width, boundingBox.Height, 360 - boundingBox.Angle);
            }
        }
        #endregion

        #region 將圖像旋轉90度
        /// <summary>
        /// Returns a new image and leaves this one unchanged; the Mat from RotateMatrix90 is taken
        /// over by the new image.
        /// </summary>
        public override IImage CreateRotated90(bool isRight = true)
        {
            var result = RotateMatrix90(mat, isRight);
            return new OpenCvImage(result);
        }

        private static Mat RotateMatrix90(Mat src, bool isRight)
        {
            var dst = new Mat();
            // The pivot lies on the diagonal at half the last column index, so column 0 lands on
            // the last row and row 0 on column 0. The output size has the rows and columns swapped.
            var pivot = (src.Cols - 1) * 0.5f;
            using (var map = Cv2.GetRotationMatrix2D(new DrawingPointF(pivot, pivot), 90, 1))
            {
                // The quarter turn about this pivot maps pixel centers onto pixel centers, so
                // values are moved rather than blended, whatever interpolation the warp uses.
                Cv2.WarpAffine(src, dst, map, new OpenCvSharp.Size(src.Rows, src.Cols));
            }
            // Flipping both axes adds a half turn to the warp's quarter turn: without isRight a
            // pixel (x, y) goes to (y, cols - 1 - x), and with it to (rows - 1 - y, x). A 4-wide,
            // 2-high source gives a 2-wide, 4-high result either way.
            if (isRight)
            {
                Cv2.Flip(dst, dst, OpenCvSharp.FlipMode.XY);
            }
            return dst;
        }

        #endregion

        #region 將圖像轉換灰度圖

        /// <summary>
        /// 幫助我們產生灰度矩型圖
        /// </summary>
        /// <param name="size"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static IImage CreateGrayRectangle(SysDrawingSize size, int value)
        {
            // Delegates to the width/height overload, so its range checks apply to the size's
            // fields.
            return CreateGrayRectangle(size.Width, size.Height, value);
        }

        /// <summary>
        /// 幫助我們產生灰度矩型圖
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static IImage CreateGrayRectangle(int width, int height, int value)
        {
            // The value must fit one unsigned byte because the rectangle is created as 8-bit
            // single-channel.
            if (width < 1) throw new ArgumentOutOfRangeException(nameof(width));
            if (height < 1) throw new ArgumentOutOfRangeException(nameof(height));
            if (value < 0 || value > 255) throw new ArgumentOutOfRangeException(nameof(value));

            Mat tmp = null;
            try
            {
                // Scalar(value) fills the single channel with the grey level.
                tmp = new Mat(new OpenCvSharp.Size(width, height), MatType.CV_8UC1, new Scalar(value));
                var result = new OpenCvImage(tmp);
                // Clearing tmp after the wrap hands the Mat to the new image, so the finally block
                // disposes it only when the OpenCvImage constructor throws.
                tmp = null;
                return result;
            }
            finally
            {
                tmp?.Dispose();
            }
        }
        #endregion

        #region 將圖像膨脹形態進行計算 （Image-Morphology Closing)
        /// <summary>
        /// Even sizes are raised by one when autoIncrementIfEven is set and rejected otherwise; the
        /// result is then clamped to 3..99999. Examples: 4 becomes 5, 1 becomes 3, 0 becomes 3 with
        /// auto-increment, and 6 without it throws. Negative values that pass the odd check are
        /// clamped up to 3.
        /// </summary>
        private static int AdjustKernelSize(int kernelSize, bool autoIncrementIfEven)
        {
            if (autoIncrementIfEven && kernelSize % 2 == 0)
            {
                kernelSize++;
            }
            if (kernelSize % 2 == 0)
            {
                throw new ArgumentOutOfRangeException(StringDecoder.GetString(40330));
            }
            return Math.Min(Math.Max(kernelSize, 3), 99999);
        }

        /// <summary>
        /// Maps the library's kernel shape to OpenCV's; any value other than Elliptic and Cross,
        /// including Rect, gives a rectangular element.
        /// </summary>
        private static MorphShapes ToMorphShape(KernelShape kernelShape)
        {
            switch (kernelShape)
            {
                case KernelShape.Elliptic:
                    return MorphShapes.Ellipse;
                case KernelShape.Cross:
                    return MorphShapes.Cross;
                default:
                    return MorphShapes.Rect;
            }
        }

        /// <summary>
        /// Maps the four supported operations one to one; any other enum value falls back to Open.
        /// </summary>
        private static MorphTypes ToMorphType(MorphologyType morphologyType)
        {
            switch (morphologyType)
            {
                case MorphologyType.Open:
                    return MorphTypes.Open;
                case MorphologyType.Close:
                    return MorphTypes.Close;
                case MorphologyType.Erode:
                    return MorphTypes.Erode;
                case MorphologyType.Dilate:
                    return MorphTypes.Dilate;
            }
            return MorphTypes.Open;
        }

        #endregion

        #region 決定是否進行形態學（Morphology)計算 的外包方法
        /// <summary>
        /// Uses one size for both axes, so a kernelSize of 4 with auto adjustment becomes a 5 × 5
        /// element.
        /// </summary>
        public override void Morphology(MorphologyType morphologyType, int kernelSize = 3, KernelShape kernelShape = KernelShape.Rect,
                                        bool autoKernelSizeAdjustment = true)
        {
            Morphology(morphologyType, kernelSize, kernelSize, kernelShape, autoKernelSizeAdjustment);
        }

        public override void Morphology(MorphologyType morphologyType, int kernelSizeX, int kernelSizeY,
                                        KernelShape kernelShape = KernelShape.Rect,
                                        bool autoKernelSizeAdjustment = true)
        {
            // Each axis is adjusted on its own, so 4 × 6 with auto adjustment gives a 5 × 7
            // element.
            kernelSizeX = AdjustKernelSize(kernelSizeX, autoKernelSizeAdjustment);
            kernelSizeY = AdjustKernelSize(kernelSizeY, autoKernelSizeAdjustment);

            // MorphologyEx returns a new Mat, which replaces this image's mat; the previous Mat,
            // kept in original, is disposed in the finally block once the swap is done.
            Mat original = null;

            try
            {
                //kernel type
                var kernelType = ToMorphShape(kernelShape);
                //morphology type
                var morphType = ToMorphType(morphologyType);
                //kernel
                using (var kernel = Cv2.GetStructuringElement(kernelType, new OpenCvSharp.Size(kernelSizeX, kernelSizeY)))
                {
                    //backup for exception
                    original = mat;
                    //apply
                    mat = mat.MorphologyEx(morphType, kernel);
                }

            }
            catch (Exception ex)
            {
                Belsarel.VI.Core.Logging.LogManager.Logger.Error(StringDecoder.GetString(40337), ex, false);
                throw;
            }
            finally
            {
                original?.Dispose();
            }
        }
        #endregion

        #region 將圖像進行 image pasting (以全0背景 進行透明圖粘貼)
        /// <summary>
        /// Paste the image onto this image at [x , y], rotated by angle
        /// </summary>
        /// <param name="image"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="angle"></param>
        public override void PasteRotatedImage(IImage image, int x, int y, double angle)
        {
            // Only a nonzero angle goes through the warp below; angle 0 is forwarded to
            // PasteImage, which also handles clipping and channel mismatch.
            if (image == null) throw new ArgumentNullException(nameof(image));
            var original = image as OpenCvImage;
            OpenCvImage tempOriginal = null;
            if (angle != 0)
            {
                // The matrix turns the source by -angle about its own center, and the x and y
                // added below then translate it, so the source's center lands at (x + Width / 2, y
                // + Height / 2) in this image.
                using (var rotationMat = Cv2.GetRotationMatrix2D(new DrawingPointF(image.Width * 0.5f, image.Height * 0.5f), -angle, 1))
                {
                    try
                    {
                        if (original == null)
                        {
                            tempOriginal = new OpenCvImage(image.ToBytes(StringDecoder.GetString(40018)));
                            original = tempOriginal;
                        }

                        // The source is cloned so the conversions below leave the caller's image
                        // unchanged. The conversion is chosen from this image's channel count and
                        // the source's, and a pair not listed leaves the clone as it is.
                        var modifiedOriginal = original.mat.Clone();
                        if (ChannelNum != image.ChannelNum)
                        {
                            switch (ChannelNum)
                            {
                                case 3:
                                    switch (original.ChannelNum)
                                    {
                                        case 1:
                                            Cv2.CvtColor(modifiedOriginal, modifiedOriginal, ColorConversionCodes.GRAY2BGR);
                                            break;
                                        case 4:
                                            Cv2.CvtColor(modifiedOriginal, modifiedOriginal, ColorConversionCodes.BGRA2BGR);
                                            break;
                                    }
                                    break;
                                case 4:
                                    switch (original.ChannelNum)
                                    {
                                        case 1:
                                            Cv2.CvtColor(modifiedOriginal, modifiedOriginal, ColorConversionCodes.GRAY2BGRA);
                                            break;
                                        case 3:
                                            Cv2.CvtColor(modifiedOriginal, modifiedOriginal, ColorConversionCodes.BGR2BGRA);
                                            break;
                                    }
                                    break;
                                case 1:
                                    switch (original.ChannelNum)
                                    {
                                        case 3:
                                            Cv2.CvtColor(modifiedOriginal, modifiedOriginal, ColorConversionCodes.BGR2GRAY);
                                            break;
                                        case 4:
                                            Cv2.CvtColor(modifiedOriginal, modifiedOriginal, ColorConversionCodes.BGRA2GRAY);
                                            break;
                                    }
                                    break;
                            }
                        }
                        //Rotated Position Pasting 
                        rotationMat.Set(0, 2, rotationMat.At<double>(0, 2) + x); //Horizontal shifting
                        rotationMat.Set(1, 2, rotationMat.At<double>(1, 2) + y); //Vertical shifting
                        // BorderTypes.Transparent leaves destination pixels outside the warped
                        // source untouched, so the rest of this image keeps its content while the
                        // warp writes into its mat at its current size.
                        Cv2.WarpAffine(modifiedOriginal, mat, rotationMat, mat.Size(),
                                       InterpolationFlags.Linear, BorderTypes.Transparent);
                    }
                    finally
                    {
                        tempOriginal?.Dispose();
                    }
                }
            }
            else
            {
                PasteImage(image, x, y);
            }
        }

        /// <summary>
        /// Returns the conversion that turns an image with imageChannels channels into this image's
        /// channel layout, or null when the counts are equal or either count is not 1, 3 or 4.
        /// </summary>
        private ColorConversionCodes? GetColorConversionCode(int imageChannels)
        {
            switch (ChannelNum)
            {
                case 3:
                    if (imageChannels == 1)
                    {
                        return ColorConversionCodes.GRAY2BGR;
                    }
                    else if (imageChannels == 4)
                    {
                        return ColorConversionCodes.BGRA2BGR;
                    }
                    break;
                case 4:
                    if (imageChannels == 1)
                    {
                        return ColorConversionCodes.GRAY2BGRA;
                    }
                    else if (imageChannels == 3)
                    {
                        return ColorConversionCodes.BGR2BGRA;
                    }
                    break;
                case 1:
                    if (imageChannels == 3)
                    {
                        return ColorConversionCodes.BGR2GRAY;
                    }
                    else if (imageChannels == 4)
                    {
                        return ColorConversionCodes.BGRA2GRAY;
                    }
                    break;
            }
            return null;
        }

        public override void PasteImage(IImage image, int x, int y)
        {
            if (image == null) throw new ArgumentNullException(nameof(image));
            // Paste targets are clipped to this image. With no overlap nothing happens, and a
            // fully inside OpenCvImage with the same channel count is copied straight into its
            // region; every other case goes through the clipped copy below.
            var originalRect = new DrawingRect(0, 0, Width, Height);
            var pasteRect = new DrawingRect(x, y, image.Width, image.Height);

            if (!originalRect.IntersectsWith(pasteRect))
                return;

            //Whether the channel counts of both images match
            var hasMatchingChannels = !(ChannelNum != image.ChannelNum);

            if (originalRect.Contains(pasteRect))
            {
                if (hasMatchingChannels)
                {
                    var original = image as OpenCvImage;
                    if (original != null)
                    {
                        // The Mat indexer setter writes the source into the selected region of
                        // this image's Mat.
                        mat[pasteRect] = original.mat;
                        return;
                    }
                }
            }

            // The four bounds clip the paste rectangle to the image; for example, a 30 × 30 paste
            // at (-10, 70) on a 100 × 80 image gives left 0, top 70, right 20 and bottom 80, a 20
            // × 10 intersection.
            var originalRectLeft = Math.Max(pasteRect.Left, 0);
            var originalRectTop = Math.Max(pasteRect.Top, 0);
            var originalRectRight = Math.Min(pasteRect.Right, Width);
            var originalRectBottom = Math.Min(pasteRect.Bottom, Height);
            var intersectedCaptureWidth = originalRectRight - originalRectLeft;
            var intersectedCaptureHeight = originalRectBottom - originalRectTop;
            var intersectRect = new DrawingRect(originalRectLeft, originalRectTop, intersectedCaptureWidth, intersectedCaptureHeight);

            //If the pasted image is bigger than the destination area, it must be partially pasted.
            var destinationIsLager = pasteRect.Width != intersectedCaptureWidth
                                     ||
                                     !(pasteRect.Height == intersectedCaptureHeight);
            Mat temp = null;

            try
            {
                // A channel mismatch is resolved by converting into a new Mat that this method
                // owns and disposes. With matching channels, temp is the source's own Mat and must
                // not be disposed, which is why the finally block tests the same flag.
                if (!hasMatchingChannels)
                {
                    temp = new Mat();
                    var convertMode = GetColorConversionCode(image.ChannelNum);
                    if (convertMode != null)
                    {
                        Cv2.CvtColor(((OpenCvImage)image).mat, temp, convertMode.Value);
                    }
                }
                else
                {
                    temp = ((OpenCvImage)image).mat;
                }

                if (destinationIsLager)
                {
                    // The offsets say where the visible part starts inside the source; in the
                    // example above they are 10 and 0, so source columns 10..29 and rows 0..9 are
                    // copied.
                    var xOffset = originalRectLeft - pasteRect.Left;
                    var yOffset = originalRectTop - pasteRect.Top;
                    mat[intersectRect] = temp[new DrawingRect(xOffset, yOffset, intersectedCaptureWidth, intersectedCaptureHeight)];
                }
                else
                {
                    // The whole source fits, so the intersection equals the paste rectangle and
                    // the full Mat is copied.
                    mat[intersectRect] = temp;
                }
            }
            finally
            {
                if (!hasMatchingChannels)
                {
                    temp?.Dispose();
                }
            }
        }
        #endregion

        #region 將圖像在透明mask條件下作圖像粘貼（Image Pasting In The Presence of Alpha-Channel)
        public override void PasteImage(IImage image, IImage mask)
        {
            if (image == null) throw new ArgumentNullException(nameof(image));
            // Images with a channel count other than 1, 3 or 4 are left unchanged without error.
            if (ChannelNum != 1 && ChannelNum != 3 && ChannelNum != 4) return;
            Mat temp = null;
            var hasMatchingChannel = !(ChannelNum != image.ChannelNum);
            try
            {
                if (!hasMatchingChannel)
                {
                    temp = new Mat();
                    var convertMode = GetColorConversionCode(image.ChannelNum);
                    if (convertMode != null)
                    {
                        Cv2.CvtColor(((OpenCvImage)image).mat, temp, convertMode.Value);
                    }
                }
                else
                {
                    // With matching channels, the source's own Mat is used directly and is not
                    // disposed afterwards.
                    temp = ((OpenCvImage)image).mat;
                }

                // The inverted mask selects the pixels to keep. After it is widened to this
                // image's channel count, the AND clears every pixel the mask covers, and Add then
                // writes this image plus the source only where the mask is nonzero. Because those
                // pixels were just cleared, they end up equal to the source there. This image, the
                // source and the mask must share a size for these Cv2 calls.
                using (var coverMask = mask.CreateBitwiseNotImage())
                {
                    //alpha (or transfer-mask) is always 1-channel
                    if (ChannelNum != 1)
                        coverMask.ConvertChannel(ChannelNum);

                    //Background plus foreground
                    Cv2.BitwiseAnd(mat, ((OpenCvImage)coverMask).mat, mat);
                    Cv2.Add(mat, temp, mat, ((OpenCvImage)mask).mat);
                }
            }
            finally
            {
                if (!hasMatchingChannel)
                {
                    temp?.Dispose();
                }
            }
        }
        #endregion

        #region 獲得圖像的blob
        /// <summary>
        /// Re-renders one blob as a full-size image. The blob's bounding box is cut from this
        /// image, thresholded with the blob's own threshold and labeled, and the first component
        /// whose pixel count equals the blob's area is copied back at the blob's corner. If no
        /// component matches, the returned image stays all zero.
        /// </summary>
        public override IImage GetBlobImage(IBlob blob)
        {
            if (blob == null) throw new ArgumentNullException(nameof(blob));
            IImage result = null;
            try
            {
                // CreateZeroedImage gives an image of this image's size, which is why the
                // component is pasted back at the blob's own coordinates.
                result = CreateZeroedImage();

                using (var tmp = Crop(blob.Left, blob.Top, blob.Width, blob.Height))
                {
                    tmp.Threshold(blob.Threshold, false);
                    var original = (OpenCvImage)tmp;
                    var blobIndex = 0;
                    // Label 0 is the background, so Skip(1) starts at label 1, and blobIndex,
                    // incremented before use, equals each component's label.
                    var temp = Cv2.ConnectedComponentsEx(original.mat);
                    foreach (var b in temp.Blobs.Skip(1))
                    {
                        blobIndex++;
                        if (b.Area == blob.Area)
                        {
                            using (var tempMat = new Mat())
                            {
                                //filter all labels except the one of the matching component
                                temp.FilterByLabel(original.mat, tempMat, blobIndex);
                                // tempMat has the crop's size, so it goes back at the crop's corner.
                                ((OpenCvImage)result).mat[new DrawingRect(blob.Left, blob.Top, tempMat.Width, tempMat.Height)] = tempMat;
                                break;
                            }
                        }
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                // On failure the partly built image is disposed before the error is logged and
                // rethrown; on success the caller owns it.
                result?.Dispose();
                Belsarel.VI.Core.Logging.LogManager.Logger.Error(StringDecoder.GetString(39980), ex, false);
                throw;
            }
        }
        #endregion

        #region 獲得多個blob的圖像
        /// <summary>
        /// Renders several blobs into one full-size image, applying the crop, threshold, label and
        /// area-match steps of GetBlobImage once per blob. A blob with no matching component adds
        /// nothing, and an empty sequence returns an all-zero image.
        /// </summary>
        public override IImage GetBlobsImage(IEnumerable<IBlob> blobs)
        {
            if (blobs == null) throw new ArgumentNullException(nameof(blobs));

            IImage result = null;
            try
            {
                result = CreateZeroedImage();

                foreach (var blob in blobs)
                {
                    using (var tmp = Crop(blob.Left, blob.Top, blob.Width, blob.Height))
                    {
                        tmp.Threshold(blob.Threshold, false);
                        var original = (OpenCvImage)tmp;
                        var blobIndex = 0;
                        // Each blob is labeled within its own crop, so labels restart at 1 for
                        // every blob and blobIndex is reset per blob.
                        var temp = Cv2.ConnectedComponentsEx(original.mat);
                        foreach (var b in temp.Blobs.Skip(1))
                        {
                            blobIndex++;
                            if (b.Area == blob.Area)
                            {
                                using (var tempMat = new Mat())
                                {
                                    //Filter according to blob label
                                    temp.FilterByLabel(original.mat, tempMat, blobIndex);
                                    using (var tempOriginal = new OpenCvImage(tempMat))
                                    {
                                        // The components are ORed into the shared result, so
                                        // overlapping blobs add to each other instead of
                                        // overwriting; each has its crop's size and corner.
                                        result.BitwiseORIntersected(tempOriginal, blob.Left, blob.Top);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                // The caller owns the returned image.
                return result;
            }
            catch (Exception ex)
            {
                result?.Dispose();
                Belsarel.VI.Core.Logging.LogManager.Logger.Error(StringDecoder.GetString(40182), ex, false);
                throw;
            }
        }
        #endregion

        #region BlobCoordinates計算
        /// <summary>
        /// Calculate the rectangle of the blob relative to the given origin, centered on its centroid or its center
        /// </summary>
        /// <param name="blob"></param>
        /// <param name="originX"></param>
        /// <param name="originY"></param>
        /// <param name="isCentroidBased"></param>
        /// <returns></returns>
        private SysDrawingRect GetBlobBounds(IBlob blob, int originX, int originY, bool isCentroidBased)
        {
            // The rectangle keeps the blob's size and is placed so its middle sits at the origin
            // plus the centroid or center. For origin (10, 20), centroid (30.6, 15) and size 20 ×
            // 10, X = 10 + (int)20.6 = 30 and Y = 20 + (int)10 = 30; the int cast truncates toward
            // zero, so negative offsets round up.
            var result = new SysDrawingRect(originX, originY, blob.Width, blob.Height);
            if (isCentroidBased)
            {
                result.X += (int)(blob.Centroid.X - blob.Width * 0.5);
                result.Y += (int)(blob.Centroid.Y - blob.Height * 0.5);
            }
            else
            {
                result.X += (int)(blob.Center.X - blob.Width * 0.5);
                result.Y += (int)(blob.Center.Y - blob.Height * 0.5);
            }
            return result;
        }

        /// <summary>
        /// Whether the rectangle is non-empty and overlaps the image area
        /// </summary>
        /// <param name="rectangle"></param>
        /// <returns></returns>
        private bool IntersectsImageBounds(SysDrawingRect rectangle)
        {
            // The rectangle must have positive width and height, must not start right of Width or
            // below Height, and must end past 0 on both axes; the checks return false at the first
            // one that fails.
            if (rectangle.Width <= 0) return false;
            if (rectangle.X > Width) return false;
            if (rectangle.X + rectangle.Width <= 0) return false;
            if (rectangle.Height <= 0) return false;
            if (rectangle.Y > Height) return false;
            if (rectangle.Y + rectangle.Height <= 0) return false;

            return true;
        }
        #endregion
    }
}
