/*
 * Implements OpenCV-backed image operations: flood fill, GrabCut foreground masks, alpha merging,
 * rotated cropping, quarter turns, constant gray images, morphology, and pasting with clipping,
 * rotation or a mask. An IImage argument that is not an OpenCvImage is converted by passing its
 * ToBytes output to a new OpenCvImage, and that temporary is disposed in a finally block.
 * Morphology, PasteImage and PasteRotatedImage change this image's mat in place; the other
 * operations return a new OpenCvImage built around a freshly made Mat. CreateForegroundImage
 * drives ComputeGrabCutMask, which chains CLAHE, Resize, thresholding, GrabCut, Morphology and
 * blob filtering; CropRotatedRect pads through PasteRotatedImage, which hands zero angles to
 * PasteImage.
 */
using Belsarel.VI.Core.Logging;
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Belsarel.VI.Core.Data.OpenCv
{
  public partial class OpenCvImage : Image
  {
    /// <summary>
    /// Works on a clone, so this image is unchanged, and returns a copy in which the region
    /// connected to seedPoint is set to 255. The mask is all zero, so it blocks nothing, and it is
    /// two pixels larger in each dimension, as OpenCV floodFill needs: a 640x480 image gets a
    /// 642x482 mask. The local reference is nulled once the wrapper exists, so the catch block
    /// disposes the clone only if no image was built.
    /// </summary>
    public override IImage CreateGrayFloodFill(
      System.Drawing.Point seedPoint)
    {
      Mat mat1 = mat.Clone();
      Mat mat2 = (Mat) Mat.Zeros(mat1.Size().Height + 2, mat1.Size().Width + 2, MatType.CV_8UC1);
      try
      {
        mat1.FloodFill(mat2, new OpenCvSharp.Point(seedPoint.X, seedPoint.Y), 255.0);
        OpenCvImage openCvImage = new OpenCvImage(mat1);
        mat1 = null;
        return openCvImage;
      }
      catch (Exception)
      {
        mat1?.Dispose();
        throw;
      }
    }

    /// <summary>
    /// Uses this image, or its CLAHE version when autoExpansion is set, as the colour source and
    /// image as the seed mask. The mask is thresholded and relabelled for GrabCut, run through
    /// three iterations, mapped back to 0/255 and closed. Blobs larger than 20 pixels are kept;
    /// when normalMask is given, only blobs that touch it are kept. The returned mask has this
    /// image's size and belongs to the caller.
    /// </summary>
    private IImage ComputeGrabCutMask(
      IImage image,
      IImage normalMask,
      bool autoExpansion = false)
    {
      // Clone gives a working copy, so the Resize below never changes this image.
      IImage clahe1 = autoExpansion ? CreateCLAHEImage(32, 2) : Clone();
      OpenCvImage clahe2 = clahe1 as OpenCvImage;
      if (clahe2 == null)
        clahe2 = new OpenCvImage(clahe1.ToBytes(StringResolver.GetString(37142)));
      OpenCvImage xs1 = image as OpenCvImage;
      OpenCvImage convertedImage = null;
      if (xs1 == null)
      {
        xs1 = new OpenCvImage(image.ToBytes(StringResolver.GetString(37142)));
        convertedImage = xs1;
      }
      // Blobs with an area of 20 or less are dropped from the result.
      int foreArea = 20;
      try
      {
        using (IImage obj = normalMask?.Clone())
        {
          using (Mat bgdModel = new Mat())
          {
            using (Mat fgdModel = new Mat())
            {
              bool flag = false;
              int num1 = 100;
              // Small images are enlarged until the shorter side is 100, keeping the aspect ratio
              // with integer division. For example, 40x60 becomes 100x150 and 60x60 becomes
              // 100x100. The flag records this so the result can be shrunk back at the end.
              if (Math.Max(clahe2.Width, clahe2.Height) < num1)
              {
                int width = num1;
                int height = num1;
                if (clahe2.Width < clahe2.Height)
                  height = num1 * clahe2.Height / clahe2.Width;
                else
                  width = num1 * clahe2.Width / clahe2.Height;
                clahe2.Resize(width, height);
                // The caller's mask is left as it is; a resized copy is used instead.
                xs1 = (OpenCvImage)xs1.CreateResizedImage(clahe2.Width, clahe2.Height);
                // Disposes only an earlier converted copy; when the caller passed an OpenCvImage,
                // convertedImage is null and the caller's object is left alone.
                convertedImage?.Dispose();
                convertedImage = xs1;
                // Resizes the clone of normalMask, not the caller's hard mask.
                obj?.Resize(clahe2.Width, clahe2.Height);
                flag = true;
              }
              using (OpenCvImage openCvImage1 = xs1.CreateThresholdedImage(0.5, false) as OpenCvImage)
              {
                // GrabCut mask labels are 0 background, 1 foreground, 2 probable background and 3
                // probable foreground. This table turns only 255 into probable foreground and
                // every other value into probable background.
                byte[] src = Enumerable.Repeat<byte>((byte) 2, 256).ToArray<byte>();
                src[0] = (byte) 2;
                src[byte.MaxValue] = (byte) 3;
                int iterCount = 3;
                Cv2.LUT(openCvImage1.mat, src, openCvImage1.mat);
                // GrabCut takes an 8-bit three-channel image, so gray and BGRA sources are
                // converted to BGR first. For any other channel count GrabCut is skipped and the
                // labels pass through unchanged.
                if (clahe2.ChannelNum == 3)
                  Cv2.GrabCut(clahe2.mat, openCvImage1.mat, OpenCvSharp.Rect.Empty, bgdModel, fgdModel, iterCount, GrabCutModes.InitWithMask);
                else if (clahe2.ChannelNum == 1)
                {
                  Mat dst = new Mat();
                  try
                  {
                    Cv2.CvtColor(clahe2.mat, dst, ColorConversionCodes.GRAY2BGR);
                    Cv2.GrabCut(dst, openCvImage1.mat, OpenCvSharp.Rect.Empty, bgdModel, fgdModel, iterCount, GrabCutModes.InitWithMask);
                  }
                  finally
                  {
                    if (dst != null)
                      dst.Dispose();
                  }
                }
                else if (clahe2.ChannelNum == 4)
                {
                  Mat dst = new Mat();
                  try
                  {
                    Cv2.CvtColor(clahe2.mat, dst, ColorConversionCodes.BGRA2BGR);
                    Cv2.GrabCut(dst, openCvImage1.mat, OpenCvSharp.Rect.Empty, bgdModel, fgdModel, iterCount, GrabCutModes.InitWithMask);
                  }
                  finally
                  {
                    if (dst != null)
                      dst.Dispose();
                  }
                }
                // Turns the labels back into a binary mask: labels 0 and 2 become 0, labels 1 and
                // 3 become 255.
                byte[] src1 = new byte[256];
                src1[0] = (byte) 0;
                src1[1] = byte.MaxValue;
                src1[2] = (byte) 0;
                src1[3] = byte.MaxValue;
                Cv2.LUT(openCvImage1.mat, src1, openCvImage1.mat);
                // A 5x5 elliptical closing fills small gaps and holes before the blobs are
                // measured.
                openCvImage1.Morphology(MorphologyType.Close, 5, KernelShape.Ellipse, true);
                IImage whiteMaskImage = null;
                try
                {
                  whiteMaskImage = openCvImage1.CreateZeroedImage();
                  IEnumerable<IBlob> connectedComponetBlobs = openCvImage1.GetConnectedComponetBlobs(new double?(0.5));
                  foreach (IBlob blob in connectedComponetBlobs)
                  {
                    if (blob.Area > foreArea)
                    {
                      using (IImage blobImage = openCvImage1.GetBlobImage(blob))
                      {
                        // With a hard mask, a blob is kept only if its AND with the mask has at
                        // least one nonzero pixel, so blobs that do not overlap the hard mask are
                        // discarded.
                        if (obj != null)
                        {
                          using (IImage bitwiseAndImage = blobImage.CreateBitwiseAndImage(obj))
                          {
                            if (bitwiseAndImage.Max() > 0.0)
                              whiteMaskImage.BitwiseOR(blobImage);
                          }
                        }
                        else
                          whiteMaskImage.BitwiseOR(blobImage);
                      }
                    }
                  }
                  // Brings the mask back to this image's original size after the upscale above.
                  if (flag)
                    whiteMaskImage.Resize(Width, Height, ResizeMode.AreaFast);
                  return whiteMaskImage;
                }
                catch (Exception ex)
                {
                  if (whiteMaskImage != null)
                    whiteMaskImage.Dispose();
                  LogManager.Logger.Error(StringResolver.GetString(37353), ex);
                  throw;
                }
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Catches failures anywhere in the body, including the conversion and setup before the
        // inner try, then logs and rethrows them.
        LogManager.Logger.Error(StringResolver.GetString(37353), ex);
        throw;
      }
      finally
      {
        // Releases the working copies and any converted mask on every path; the returned
        // whiteMaskImage is not among them.
        clahe1?.Dispose();
        clahe2?.Dispose();
        convertedImage?.Dispose();
      }
    }

    /// <summary>
    /// Runs GrabCut on the plain image first and, only if that mask is completely black, runs it
    /// again with CLAHE contrast enhancement. hardMask must be single-channel and the same size as
    /// mask. It is ORed into whichever result is returned, so its nonzero pixels are always
    /// foreground.
    /// </summary>
    public override IImage CreateForegroundImage(IImage mask, IImage hardMask)
    {
      if (mask == null)
        throw new ArgumentNullException(StringResolver.GetString(37324));
      if (mask.ChannelNum != 1)
        throw new ArgumentOutOfRangeException(StringResolver.GetString(37324));
      if (hardMask != null && (mask.Width != hardMask.Width || mask.Height != hardMask.Height || hardMask.ChannelNum != 1))
        throw new ArgumentOutOfRangeException(StringResolver.GetString(37324));
      IImage obj = this.ComputeGrabCutMask(mask, hardMask);
      if (obj.Max() > 0.0)
      {
        if (hardMask != null)
          obj.BitwiseOR(hardMask);
        return obj;
      }
      obj.Dispose();
      obj = this.ComputeGrabCutMask(mask, hardMask, true);
      if (hardMask != null)
        obj.BitwiseOR(hardMask);
      return obj;
    }

    /// <summary>
    /// Converts this BGR image to BGRA and swaps the alpha channel for a copy of the single-channel
    /// mask. The result is a new image; this image and the mask are unchanged.
    /// </summary>
    public override IImage CreateAlphaImage(IImage mask)
    {
      if (mask == null)
        throw new ArgumentNullException(StringResolver.GetString(37319));
      if (mask.ChannelNum != 1)
        throw new ArgumentOutOfRangeException(StringResolver.GetString(37319));
      OpenCvImage openCvImage = mask as OpenCvImage;
      OpenCvImage showColor = null;
      if (openCvImage == null)
      {
        openCvImage = new OpenCvImage(mask.ToBytes(StringResolver.GetString(37338)));
        showColor = openCvImage;
      }
      Mat target = new Mat();
      try
      {
        Cv2.CvtColor(mat, target, ColorConversionCodes.BGR2BGRA);
        Mat[] channels = target.Split();
        // The clone keeps the mask's own Mat out of the channel array that is disposed below.
        channels[3] = openCvImage.mat.Clone();
        Cv2.Merge(channels, target);
        // Merge has already written the channels into target, so the split Mats are disposed on a
        // thread-pool task without waiting for them.
        Task.Run(() =>
        {
          foreach (Mat disposable in channels)
            disposable.Dispose();
        });
        return new OpenCvImage(target);
      }
      catch (Exception ex)
      {
        target?.Dispose();
        LogManager.Logger.Error(StringResolver.GetString(37341), ex);
        throw;
      }
      finally
      {
        showColor?.Dispose();
      }
    }

    /// <summary>
    /// Extracts a width x height rectangle whose top-left corner is (x, y) and which is rotated by
    /// angle about its own centre. A zero angle uses a plain Crop. Otherwise the image is padded if
    /// needed, the whole image is rotated by -angle about the rectangle centre, and a window of the
    /// requested size is cut out at that centre.
    /// </summary>
    public override IImage CropRotatedRect(
      int x,
      int y,
      int width,
      int height,
      double angle)
    {
      if (width <= 0)
        throw new ArgumentOutOfRangeException(StringResolver.GetString(37263));
      if (height <= 0)
        throw new ArgumentOutOfRangeException(StringResolver.GetString(37249));
      if (angle == 0.0)
        return Crop(x, y, width, height);
      OpenCvImage target = this;
      OpenCvImage newImage = null;
      try
      {
        int dstX = 0;
        int dstY = 0;
        int newWidth = mat.Width;
        int newHeight = mat.Height;
        OpenCvSharp.Point2f center = new OpenCvSharp.Point2f((float) x + (float) width / 2f, (float) y + (float) height / 2f);
        // A negative x shifts the source right by |x| in a padded canvas. For example, a 100-wide
        // image with x = -10 and width 50 gives dstX 10 and newWidth 110. The centre moves with
        // the shift below.
        if (x < 0 && x + width > mat.Width)
        {
          dstX = Math.Abs(x);
          newWidth = Math.Max(mat.Width, width) + dstX;
        }
        else if (x < 0)
        {
          dstX = Math.Abs(x);
          newWidth = Math.Max(mat.Width, width) + dstX;
        }
        else if (x + width > mat.Width)
          newWidth = Math.Max(mat.Width, width) + x;
        if (y < 0 && y + height > mat.Height)
        {
          dstY = Math.Abs(y);
          newHeight = Math.Max(mat.Height, height) + dstY;
        }
        else if (y < 0)
        {
          dstY = Math.Abs(y);
          newHeight = Math.Max(mat.Height, height) + dstY;
        }
        else if (y + height > mat.Height)
          newHeight = Math.Max(mat.Height, height) + y;
        // Padding is used only when the canvas has grown. The source is pasted at angle 0 onto a
        // zero canvas of the same Mat type, so area outside the original image is black.
        if (newWidth != mat.Width || newHeight != mat.Height)
        {
          newImage = new OpenCvImage((Mat) Mat.Zeros(new OpenCvSharp.Size(newWidth, newHeight), mat.Type()));
          newImage.PasteRotatedImage(this, dstX, dstY, 0.0);
          target = newImage;
          center.X += (float) dstX;
          center.Y += (float) dstY;
        }
        Mat croppedMat = null;
        try
        {
          // The rotation matrix uses scale 1 and the rectangle centre as its pivot. The warp keeps
          // the canvas size, and GetRectSubPix takes the width x height window at that centre with
          // sub-pixel interpolation.
          using (Mat rotMatrix = Cv2.GetRotationMatrix2D(center, -angle, 1.0))
          {
            using (Mat rotMatrix2 = new Mat())
            {
              OpenCvSharp.Size dSize = new OpenCvSharp.Size(target.Width, target.Height);
              Cv2.WarpAffine(target.mat, rotMatrix2, rotMatrix, dSize, InterpolationFlags.Linear);
              croppedMat = new Mat();
              Cv2.GetRectSubPix(rotMatrix2, new OpenCvSharp.Size(width, height), center, croppedMat);
            }
          }
          return new OpenCvImage(croppedMat);
        }
        catch (Exception ex)
        {
          LogManager.Logger.Error(StringResolver.GetString(37274), ex);
          croppedMat?.Dispose();
          throw;
        }
      }
      finally
      {
        // Disposes the temporary padding canvas; the returned crop has its own Mat.
        newImage?.Dispose();
      }
    }

    public override IImage CropRotatedRect(IBoundingBox boundingBox)
    {
      if (boundingBox == null)
        throw new ArgumentNullException(StringResolver.GetString(38520));
      return this.CropRotatedRect(boundingBox.Rect.X, boundingBox.Rect.Y, boundingBox.Rect.Width, boundingBox.Rect.Height, boundingBox.Angle);
    }

    /// <summary>
    /// Returns a new image turned by a quarter: clockwise when isRight is true, counter-clockwise
    /// otherwise.
    /// </summary>
    public override IImage CreateRotated90(bool isRight = true)
    {
      return new OpenCvImage(this.RotateMat90(this.mat, isRight));
    }

    private Mat RotateMat90(Mat srcMat, bool isRight)
    {
      Mat dstMat = new Mat();
      // The pivot lies on the diagonal at half the last column index, so column 0 lands on the
      // last row and row 0 on column 0, whatever the shape.
      float num = (srcMat.Cols - 1) * 0.5f;
      Mat warpMat = Cv2.GetRotationMatrix2D(new OpenCvSharp.Point2f(num, num), 90.0, 1.0);
      try
      {
        // The output size swaps rows and columns. For example, a source 4 wide and 2 high gives an
        // output 2 wide and 4 high.
        Cv2.WarpAffine(srcMat, dstMat, warpMat, new OpenCvSharp.Size(srcMat.Rows, srcMat.Cols), InterpolationFlags.Linear);
      }
      finally
      {
        warpMat?.Dispose();
      }
      // OpenCV's positive 90-degree rotation turns the image counter-clockwise. Flipping both axes
      // adds 180 degrees, which makes it a clockwise turn.
      if (isRight)
        Cv2.Flip(dstMat, dstMat, FlipMode.XY);
      return dstMat;
    }

    public static IImage CreateGrayRectangle(System.Drawing.Size size, int value)
    {
      return OpenCvImage.CreateGrayRectangle(size.Width, size.Height, value);
    }

    /// <summary>
    /// Creates a single-channel 8-bit image of the given size with every pixel set to value, which
    /// must be 0..255. The local is nulled once the wrapper holds the Mat, so the finally block
    /// disposes the Mat only when construction failed.
    /// </summary>
    public static IImage CreateGrayRectangle(int width, int height, int value)
    {
      if (width < 1)
        throw new ArgumentOutOfRangeException(StringResolver.GetString(38516));
      if (height < 1)
        throw new ArgumentOutOfRangeException(StringResolver.GetString(38478));
      if (value < 0 || value > (int) byte.MaxValue)
        throw new ArgumentOutOfRangeException(StringResolver.GetString(38471));
      Mat mat = null;
      try
      {
        mat = new Mat(new OpenCvSharp.Size(width, height), MatType.CV_8UC1, (Scalar) (double) value);
        OpenCvImage openCvImage = new OpenCvImage(mat);
        mat = null;
        return openCvImage;
      }
      catch (Exception)
      {
        throw;
      }
      finally
      {
        mat?.Dispose();
      }
    }

    /// <summary>
    /// Replaces this image's mat with the result of the morphological operation. An even kernel
    /// size is rejected unless automatic adjustment is on; then it is raised to the next odd
    /// number, and sizes below 3 become 3. For example, 4 becomes 5 and 0 or 2 becomes 3. Unmapped
    /// enum values fall back to a rectangular kernel and opening.
    /// </summary>
    public override void Morphology(
      MorphologyType morphologyType,
      int kernelSize = 3,
      KernelShape kernelShape = KernelShape.Rect,
      bool autoKernelSizeAdjustment = true)
    {
      if (kernelSize % 2 == 0)
      {
        if (!autoKernelSizeAdjustment)
          throw new ArgumentOutOfRangeException(StringResolver.GetString(38489));
        if (kernelSize < 3)
          kernelSize = 3;
        else
          ++kernelSize;
      }
      Mat mat1 = null;
      try
      {
        MorphShapes morphShape = MorphShapes.Rect;
        switch (kernelShape)
        {
          case KernelShape.Cross:
            morphShape = MorphShapes.Cross;
            break;
          case KernelShape.Ellipse:
            morphShape = MorphShapes.Ellipse;
            break;
        }
        MorphTypes morphType = MorphTypes.Open;
        switch (morphologyType)
        {
          case MorphologyType.Erode:
            morphType = MorphTypes.Erode;
            break;
          case MorphologyType.Dilate:
            morphType = MorphTypes.Dilate;
            break;
          case MorphologyType.Open:
            morphType = MorphTypes.Open;
            break;
          case MorphologyType.Close:
            morphType = MorphTypes.Close;
            break;
        }
        using (Mat structuringElement = Cv2.GetStructuringElement(morphShape, new OpenCvSharp.Size(kernelSize, kernelSize)))
        {
          // Keeps the old Mat so the finally block can dispose it once the new result has taken
          // its place.
          mat1 = this.mat;
          this.mat = this.mat.MorphologyEx(morphType, structuringElement);
        }
      }
      catch (Exception)
      {
        throw;
      }
      finally
      {
        mat1?.Dispose();
      }
    }

    /// <summary>
    /// A nonzero angle rotates image by -angle about its own centre and moves that centre to (x +
    /// width/2, y + height/2). The source is warped straight onto this mat with a transparent
    /// border, so pixels outside the rotated source keep their values. Channel counts are converted
    /// to match this image first. A zero angle uses PasteImage.
    /// </summary>
    public override void PasteRotatedImage(IImage image, int x, int y, double angle)
    {
      if (image == null)
        throw new ArgumentNullException(StringResolver.GetString(38486));
      OpenCvImage syncImage = image as OpenCvImage;
      OpenCvImage newImage = null;
      if (angle != 0.0)
      {
        Mat inverseMat = Cv2.GetRotationMatrix2D(new OpenCvSharp.Point2f((float) image.Width / 2f, (float) image.Height / 2f), -angle, 1.0);
        try
        {
          if (syncImage == null)
          {
            newImage = new OpenCvImage(image.ToBytes(StringResolver.GetString(38440)));
            syncImage = newImage;
          }
          // Colour conversion is done on a clone, so the caller's image is not changed.
          Mat continueMat = syncImage.mat.Clone();
          if (this.ChannelNum != image.ChannelNum)
          {
            if (this.ChannelNum == 3 && syncImage.ChannelNum == 1)
              Cv2.CvtColor(continueMat, continueMat, ColorConversionCodes.GRAY2BGR);
            else if (this.ChannelNum == 3 && syncImage.ChannelNum == 4)
              Cv2.CvtColor(continueMat, continueMat, ColorConversionCodes.BGRA2BGR);
            else if (this.ChannelNum == 4 && syncImage.ChannelNum == 1)
              Cv2.CvtColor(continueMat, continueMat, ColorConversionCodes.GRAY2BGRA);
            else if (this.ChannelNum == 4 && syncImage.ChannelNum == 3)
              Cv2.CvtColor(continueMat, continueMat, ColorConversionCodes.BGR2BGRA);
            else if (this.ChannelNum == 1 && syncImage.ChannelNum == 3)
              Cv2.CvtColor(continueMat, continueMat, ColorConversionCodes.BGR2GRAY);
            else if (this.ChannelNum == 1 && syncImage.ChannelNum == 4)
              Cv2.CvtColor(continueMat, continueMat, ColorConversionCodes.BGRA2GRAY);
          }
          // Adds (x, y) to the translation column of the 2x3 affine matrix, placing the rotated
          // image at the paste offset.
          inverseMat.Set<double>(0, 2, inverseMat.At<double>(0, 2) + x);
          inverseMat.Set<double>(1, 2, inverseMat.At<double>(1, 2) + y);
          Cv2.WarpAffine(continueMat, this.mat, inverseMat, this.mat.Size(), InterpolationFlags.Linear, BorderTypes.Transparent);
        }
        finally
        {
          newImage?.Dispose();
          inverseMat?.Dispose();
        }
      }
      else
        this.PasteImage(image, x, y);
    }

    /// <summary>
    /// Pastes image with its top-left corner at (x, y), clipped to this image; if it lies entirely
    /// outside, nothing happens. For example, a 30x30 image at (-10, 90) on a 100x100 target is
    /// cropped to the 20x10 part that fits and written at (0, 90). With a mask, only pixels where
    /// the mask is nonzero are copied.
    /// </summary>
    public override void PasteImage(IImage image, int x, int y, IImage mask = null)
    {
      if (image == null)
        throw new ArgumentNullException(StringResolver.GetString(38435));
      if (x + image.Width < 0 || this.Width < x || y + image.Height < 0 || this.Height < y)
        return;
      IImage xs = image.Clone();
      int x1 = x;
      int y1 = y;
      int width = image.Width;
      int height = image.Height;
      // The first block of cases trims the left and top overhang when x or y is negative. Each
      // crop replaces xs and disposes the copy it came from.
      if (x < 0 && y < 0)
      {
        x1 = 0;
        y1 = 0;
        width = image.Width + x;
        height = image.Height + y;
        IImage img = xs;
        xs = img.Crop(-x, -y, width, height);
        img.Dispose();
      }
      else if (y < 0)
      {
        y1 = 0;
        height = image.Height + y;
        IImage img = xs;
        xs = img.Crop(0, -y, image.Width, height);
        img.Dispose();
      }
      else if (x < 0)
      {
        x1 = 0;
        width = image.Width + x;
        IImage img = xs;
        xs = img.Crop(-x, 0, width, image.Height);
        img.Dispose();
      }
      // The second block of cases trims any overhang past the right and bottom edges, measured
      // from the already clamped origin.
      if (x1 + width > this.Width && y1 + height > this.Height)
      {
        width = this.Width - x1;
        height = this.Height - y1;
        IImage img = xs;
        xs = img.Crop(0, 0, width, height);
        img.Dispose();
      }
      else if (x1 + width > this.Width)
      {
        width = this.Width - x1;
        IImage img = xs;
        xs = img.Crop(0, 0, width, img.Height);
        img.Dispose();
      }
      else if (y1 + height > this.Height)
      {
        height = this.Height - y1;
        IImage img = xs;
        xs = img.Crop(0, 0, img.Width, height);
        img.Dispose();
      }
      OpenCvImage syncImage = xs.Clone() as OpenCvImage;
      OpenCvImage newImage = null;
      OpenCvImage maskImage = null;
      OpenCvImage convertedMask = null;
      if (mask != null)
        maskImage = mask as OpenCvImage;
      Mat pasteMat1 = new Mat();
      try
      {
        if (syncImage == null)
        {
          newImage = new OpenCvImage(xs.ToBytes(StringResolver.GetString(38437)));
          syncImage = newImage;
        }
        if (mask != null && maskImage == null)
        {
          convertedMask = new OpenCvImage(mask.ToBytes(StringResolver.GetString(38437)));
          maskImage = convertedMask;
        }
        Mat pastMat = syncImage.mat.Clone();
        // Converts the pasted pixels to this image's channel count so they match the destination
        // type.
        if (this.ChannelNum != xs.ChannelNum)
        {
          if (this.ChannelNum == 3 && syncImage.ChannelNum == 1)
            Cv2.CvtColor(pastMat, pastMat, ColorConversionCodes.GRAY2BGR, 0);
          else if (this.ChannelNum == 4 && syncImage.ChannelNum == 1)
            Cv2.CvtColor(pastMat, pastMat, ColorConversionCodes.GRAY2BGRA);
          else if (this.ChannelNum == 4 && syncImage.ChannelNum == 3)
            Cv2.CvtColor(pastMat, pastMat, ColorConversionCodes.BGR2BGRA);
          else if (this.ChannelNum == 3 && syncImage.ChannelNum == 4)
            Cv2.CvtColor(pastMat, pastMat, ColorConversionCodes.BGRA2BGR);
          else if (this.ChannelNum == 1 && syncImage.ChannelNum == 3)
            Cv2.CvtColor(pastMat, pastMat, ColorConversionCodes.BGR2GRAY);
          else if (this.ChannelNum == 1 && syncImage.ChannelNum == 4)
            Cv2.CvtColor(pastMat, pastMat, ColorConversionCodes.BGRA2GRAY);
        }
        if (maskImage == null)
        {
          // AddWeighted with weights 0 and 1 gives exactly the pasted pixels, in a Mat that is
          // then copied into the target region.
          OpenCvSharp.Rect roi = new OpenCvSharp.Rect(x1, y1, width, height);
          Cv2.AddWeighted(new Mat(this.mat, roi), 0.0, pastMat, 1.0, 0.0, pasteMat1);
          this.mat[roi] = pasteMat1;
        }
        else
        {
          // Skip(1) drops the background component. Only the bounding boxes of the mask's
          // foreground components are scanned, and rows inside each box are handled in parallel,
          // up to four at a time.
          IEnumerable<ConnectedComponents.Blob> blobs = Cv2.ConnectedComponentsEx(maskImage.mat).Blobs.Skip<ConnectedComponents.Blob>(1);
          if (this.ChannelNum == 1)
          {
            foreach (ConnectedComponents.Blob blob in blobs)
            {
              ConnectedComponents.Blob blockBlob = blob;
              Parallel.For(blockBlob.Top, blockBlob.Top + blockBlob.Height, new ParallelOptions()
              {
                MaxDegreeOfParallelism = 4
              }, i =>
              {
                for (int left = blockBlob.Left; left < blockBlob.Left + blockBlob.Width; ++left)
                {
                  if ((int) maskImage.mat.At<byte>(i, left) != 0)
                  {
                    byte num = pastMat.At<byte>(i, left);
                    this.mat.Set<byte>(i, left, num);
                  }
                }
              });
            }
          }
          else if (this.ChannelNum == 3)
          {
            foreach (ConnectedComponents.Blob blob in blobs)
            {
              ConnectedComponents.Blob blockBlob = blob;
              Parallel.For(blockBlob.Top, blockBlob.Top + blockBlob.Height, new ParallelOptions()
              {
                MaxDegreeOfParallelism = 4
              }, i =>
              {
                for (int left = blockBlob.Left; left < blockBlob.Left + blockBlob.Width; ++left)
                {
                  if ((int) maskImage.mat.At<byte>(i, left) != 0)
                  {
                    Vec3b pixel = pastMat.At<Vec3b>(i, left);
                    this.mat.Set<Vec3b>(i, left, pixel);
                  }
                }
              });
            }
          }
          else
          {
            // Channel counts other than 1, 3 or 4 leave the image unchanged; the finally block
            // still releases the temporaries.
            if (this.ChannelNum != 4)
              return;
            foreach (ConnectedComponents.Blob blob in blobs)
            {
              ConnectedComponents.Blob blockBlob = blob;
              Parallel.For(blockBlob.Top, blockBlob.Top + blockBlob.Height, new ParallelOptions()
              {
                MaxDegreeOfParallelism = 4
              }, i =>
              {
                for (int left = blockBlob.Left; left < blockBlob.Left + blockBlob.Width; ++left)
                {
                  if ((int) maskImage.mat.At<byte>(i, left) != 0)
                  {
                    Vec4b pixel = pastMat.At<Vec4b>(i, left);
                    this.mat.Set<Vec4b>(i, left, pixel);
                  }
                }
              });
            }
          }
        }
      }
      finally
      {
        // All copies made here are released. pasteMat1's pixels have already been copied into the
        // target region, so disposing it does not affect the result.
        xs?.Dispose();
        syncImage?.Dispose();
        newImage?.Dispose();
        convertedMask?.Dispose();
        pasteMat1?.Dispose();
      }
    }
  }
}
