/*
 * Provides OpenCV-backed masking, colour fill, ROI masks, tiling, grayscale and colour conversion,
 * and per-pixel arithmetic for the image class, all working on the wrapped `mat` field. Any
 * argument that is not an `OpenCvImage` is first rebuilt from its PNG bytes into a temporary
 * `OpenCvImage`, which is disposed in a `finally` block once the operation ends. Methods named
 * Create… leave this image untouched and return a new image that owns a freshly built `Mat`. The
 * in-place variants either write into `mat` directly, or build such a new image and swap its `Mat`
 * into this one. Most failures are logged under the public method name and then rethrown, after
 * any half-built `Mat` has been disposed.
 */
namespace Belsarel.VI.Core.Data.OpenCv
{
  using System;
  using System.Drawing;
  using System.Collections.Generic;
  using OpenCvSharp;
  using OpenCvSharp.Extensions;
  using Belsarel.VI.Core.Logging;
  using Image = Belsarel.VI.Core.Data.Image;
  using Size = System.Drawing.Size;

  /// <summary>
  /// OpenCV の画像クラスです。<see cref="T:Belsarel.VI.Core.Data.Image" />
  /// </summary>
  public partial class OpenCvImage : Image
  {
    #region Methods

    #region Mask

    /// <summary>
    /// ビットマスクを作成します。
    /// </summary>
    /// <param name="mask">マスク画像。</param>
    /// <param name="threshold">閾値。</param>
    /// <param name="inverse">論理値。<c>true</c> は値が閾値の範囲内の場合非表示になります。</param>
    public override void Mask(IImage mask, double threshold, bool inverse)
    {
      if (mask is null)
      {
        throw new ArgumentNullException("mask");
      }

      // The mask is thresholded with the inverse flag negated. The resulting temporary is ANDed
      // into this image and then disposed when the using block ends.
      using (IImage tmp = mask.CreateThresholdedImage(threshold, !(inverse)))
      {
        this.BitwiseAnd(this, tmp);
      }
    }

    /// <summary>
    /// 色付きビットマスクを作成します。
    /// </summary>
    /// <param name="mask">マスク画像。</param>
    /// <param name="threshold">閾値。</param>
    /// <param name="inverse">論理値。<c>true</c> は値が閾値の範囲内の場合非表示になります。</param>
    /// <param name="color">色</param>
    public override void MaskColorDesignation(IImage mask, double threshold, bool inverse, Color color)
    {
      if (mask is null)
      {
        throw new ArgumentNullException("mask");
      }

      // The same thresholding as in Mask, but the thresholded mask selects which pixels are
      // painted with the colour instead of ANDing them.
      using (IImage tmp = mask.CreateThresholdedImage(threshold, !(inverse)))
      {
        this.FillMaskImage(tmp, color);
      }
    }

    /// <summary>
    /// 任意の色で画像を塗りつぶします。
    /// </summary>
    /// <param name="mask">マスク画像。blackパターンの領域は指定色で塗りつぶされます。</param>
    /// <param name="color">描画色。</param>
    public override void FillMaskImage(IImage mask, Color color)
    {
      // The colour is converted before any mask handling. Its fourth scalar component then decides
      // whether any painting happens at all.
      Scalar scalar = this.ToScalar(color);

      OpenCvImage maskImage = mask as OpenCvImage;
      OpenCvImage maskImageDisposable = null;
      Mat tmp = null;
      try
      {
        // A mask of another IImage type is rebuilt through a PNG round trip. `maskImageDisposable`
        // records that this method owns the copy, so the `finally` block releases it even on the
        // early return below.
        if (mask is object && maskImage is null)
        {
          maskImage = new OpenCvImage(mask.ToBytes(".png"));
          maskImageDisposable = maskImage;
        }

        // A zero fourth component means nothing is painted, and the method returns with this image
        // unchanged. The converted mask is still released by the `finally` block.
        if (scalar.Val3 == 0.0)
        {
          return;
        }

        // A solid image of the same size and type as this one, with every pixel set to the colour.
        tmp = new Mat(this.mat.Size(), this.mat.Type(), scalar);

        // With a null mask nothing is copied, so the filled `Mat` is built and then discarded.
        // With a mask, `CopyTo` writes the colour only where the mask pixel is non-zero.
        if (maskImage is object)
        {
          tmp.CopyTo(this.mat, maskImage.mat);
        }

        tmp.Dispose();
      }
      catch (Exception ex)
      {
        Belsarel.VI.Core.Logging.LogManager.Logger.Error(nameof(FillMaskImage), ex);
        tmp?.Dispose();
        throw;
      }
      finally
      {
        maskImageDisposable?.Dispose();
      }
    }

    /// <summary>
    /// ビットマスク画像を作成します。
    /// </summary>
    /// <param name="mask">マスク画像。</param>
    /// <param name="threshold">閾値。</param>
    /// <param name="inverse">論理値。<c>true</c> は値が閾値の範囲内の場合非表示になります。</param>
    /// <returns>ビットマスク画像。</returns>
    public override IImage CreateMaskedImage(IImage mask, double threshold, bool inverse)
    {
      if (mask is null)
      {
        throw new ArgumentNullException("mask");
      }

      using (IImage tmp = mask.CreateThresholdedImage(threshold, !(inverse)))
      {
        // Returns a new image holding this image ANDed with itself under the thresholded mask. The
        // thresholded temporary is disposed only after the result has been built.
        return this.CreateBitwiseAndImage(this, tmp);
      }
    }

    /// <summary>
    /// 色付きビットマスク画像を作成します。
    /// </summary>
    /// <param name="mask">マスク画像。</param>
    /// <param name="threshold">閾値。</param>
    /// <param name="inverse">論理値。<c>true</c> は値が閾値の範囲内の場合非表示になります。</param>
    /// <param name="color">色</param>
    /// <returns>ビットマスク画像。</returns>
    public override IImage CreateMaskedImageColorDesignation(IImage mask, double threshold, bool inverse, Color color)
    {
      if (mask is null)
      {
        throw new ArgumentNullException("mask");
      }

      using (IImage tmp = mask.CreateThresholdedImage(threshold, !(inverse)))
      {
        // Delegates to CreateFillMaskImage, so the fourth-component rule and the mask conversion
        // apply here too.
        return this.CreateFillMaskImage(tmp, color);
      }
    }

    /// <summary>
    /// 任意の色で画像を塗りつぶした画像を作成します。
    /// </summary>
    /// <param name="mask">マスク画像。blackパターンの領域は指定色で塗りつぶされます。</param>
    /// <param name="color">描画色。</param>
    public override IImage CreateFillMaskImage(IImage mask, Color color)
    {
      Scalar scalar = this.ToScalar(color);

      OpenCvImage maskImage = mask as OpenCvImage;
      OpenCvImage maskImageDisposable = null;
      Mat tmp = null;
      Mat clone = null;
      try
      {
        if (maskImage is null && mask is object)
        {
          maskImage = new OpenCvImage(mask.ToBytes(".png"));
          maskImageDisposable = maskImage;
        }

        // Works on a clone so this image stays unchanged. When the fourth colour component is
        // zero, the result is an unmodified copy.
        clone = this.mat.Clone();
        if (scalar.Val3 != 0.0)
        {
          tmp = new Mat(clone.Size(), clone.Type(), scalar);

          if (maskImage is object)
          {
            tmp.CopyTo(clone, maskImage.mat);
          }

          tmp.Dispose();
        }

        // Ownership of `clone` passes to `ret`. Nulling the local keeps the catch block from
        // disposing a `Mat` that the returned image now holds.
        OpenCvImage ret = new OpenCvImage(clone);
        clone = null;

        return ret;
      }
      catch (Exception ex)
      {
        Belsarel.VI.Core.Logging.LogManager.Logger.Error(nameof(CreateFillMaskImage), ex);
        clone?.Dispose();
        tmp?.Dispose();
        throw;
      }
      finally
      {
        maskImageDisposable?.Dispose();
      }
    }

    /// <summary>
    /// ROI領域のブリックを塗りつぶした画像を作成します。
    /// </summary>
    /// <param name="rois">ROI情報一覧。</param>
    public override IImage CreateROIMaskImage(IReadOnlyList<IBoundingBox> rois)
    {
      IImage ret = null;
      try
      {
        // Starts from a zeroed single-channel image the size of this one. A null list returns it
        // as it is, without the final inversion.
        ret = CreateZeroedImage(new Size(this.Width, this.Height), 1);

        if (rois is null)
        {
          return ret;
        }

        foreach (IBoundingBox bb in rois)
        {
          // Each box gets a 255-valued gray rectangle of its width and height, cast to int. The
          // rectangle is pasted at the box position, rotated by the box angle, and disposed once
          // pasted.
          var raster = this.CreateGrayRectangle((int) bb.Rect.Width, (int) bb.Rect.Height, 255);
          try
          {
            ret.PasteRotatedImage(raster, bb.Rect.X, bb.Rect.Y, bb.Angle);
          }
          finally
          {
            raster?.Dispose();
          }
        }

        // Inverting makes the pasted ROI areas 0 and everything else 255. For a 100x100 image with
        // a single 10x10 box, 100 pixels end up 0 and 9,900 end up 255. An empty list yields an
        // image that is 255 everywhere.
        ret.BitwiseNot();
        return ret;
      }
      catch (Exception)
      {
        ret?.Dispose();
        throw;
      }
    }

    /// <summary>
    /// 指定した色の範囲に基づいてビットマスク画像を作成します。
    /// </summary>
    /// <param name="lowerColor">検出色の下限。</param>
    /// <param name="upperColor">検出色の上限。</param>
    public override IImage CreateDesignationColorMask(Color lowerColor, Color upperColor)
    {
      try
      {
        Scalar lower = this.ToScalar(lowerColor);
        Scalar upper = this.ToScalar(upperColor);
        // `InRange` yields a single-channel 8-bit mask: 255 where every channel lies within
        // lower..upper inclusive, 0 elsewhere. The result takes ownership of that `Mat`.
        return new OpenCvImage(this.mat.InRange(lower, upper));
      }
      catch (Exception ex)
      {
        Belsarel.VI.Core.Logging.LogManager.Logger.Error(nameof(CreateDesignationColorMask), ex);
        throw;
      }
    }

    /// <summary>
    /// 外接矩形を計算します。
    /// </summary>
    /// <returns>外接矩形。</returns>
    public override IBoundingBox CalculateBoundingRect()
    {
      try
      {
        // Computes the upright rectangle enclosing the non-zero pixels of this image. The angle is
        // therefore fixed at 0.
        Rect rect = OpenCvSharp.Cv2.BoundingRect(this.mat);
        IBoundingBox ret = new BoundingBox();
        ret.Rect = new Rectangle(rect.X, rect.Y, rect.Width, rect.Height);
        ret.Angle = 0.0;
        return ret;
      }
      catch (Exception ex)
      {
        Belsarel.VI.Core.Logging.LogManager.Logger.Error(nameof(CalculateBoundingRect), ex);
        throw;
      }
    }

    /// <summary>
    /// 元画像の領域以外をシームレスで埋める画像を作成します。
    /// </summary>
    /// <param name="size">画像領域の大きさ。</param>
    public override IImage CreateTileImage(Size size)
    {
      int w = size.Width;
      if (w <= 0)
      {
        throw new ArgumentOutOfRangeException("size.Width");
      }

      int h = size.Height;
      if (h <= 0)
      {
        throw new ArgumentOutOfRangeException("size.Height");
      }

      // Zero-sized source dimensions are rejected before they are used as divisors in the tile
      // counts below.
      int imageWidth = Width;
      if (imageWidth <= 0)
      {
        throw new ArithmeticException();
      }

      int imageHeight = Height;
      if (imageHeight <= 0)
      {
        throw new ArithmeticException();
      }

      /* 元画像が含まれるサイズになるまで、元画像を横x縦に敷き詰める。 */
      int columnNum = (int) Math.Ceiling((double) size.Width / (double) Width);
      int rowNum = (int) Math.Ceiling((double) size.Height / (double) Height);

      /* 敷き詰めた画像のサイズ。 */
      int tmpWidth = Width * columnNum;
      int tmpHeight = Height * rowNum;

      IImage ret = null;
      try
      {
        /* 画像に対して、画像を描画を行なっている。Mat(画像)をコンストラクタに渡すと、正しく描画できなかった。 */
        using (OpenCvImage tmpImage = new OpenCvImage(tmpHeight, tmpWidth, ChannelNum))
        {
          for (int j = 0; j < rowNum; j++)
          {
            for (int i = 0; i < columnNum; i++)
            {
              // Tile (i, j) goes to (Width*i, Height*j), so in the example the copies start at x =
              // 0, 100 and 200, and at y = 0 and 80.
              tmpImage.PasteImage(this, Width * i, Height * j);
            }
          }

          /* サイズ指定用画像として切り取った画像を取得する。 */
          ret = tmpImage.Crop(0, 0, size.Width, size.Height);
        }
      }
      catch (Exception ex)
      {
        Belsarel.VI.Core.Logging.LogManager.Logger.Error(nameof(CreateTileImage), ex);
        ret?.Dispose();
        throw;
      }

      return ret;
    }

    #endregion

    #region Convert

    /// <summary>
    /// グレイスケールの画像を作成します。
    /// </summary>
    public override IImage CreateGrayscaledImage()
    {
      Mat tmp = null;
      try
      {
        tmp = new Mat();

        // One channel is cloned, 3 channels are treated as BGR, and 4 as BGRA. For any other
        // channel count `tmp` stays an empty `Mat`, and the returned image wraps that empty `Mat`.
        switch (this.ChannelNum)
        {
          case 1:
            tmp = this.mat.Clone();
            break;
          case 3:
            Cv2.CvtColor(this.mat, tmp, ColorConversionCodes.BGR2GRAY);
            break;
          case 4:
            Cv2.CvtColor(this.mat, tmp, ColorConversionCodes.BGRA2GRAY);
            break;
          default:
            break;
        }

        // The new image takes over `tmp`. Nulling the local stops the catch block from disposing
        // it.
        OpenCvImage ret = new OpenCvImage(tmp);
        tmp = null;
        return ret;
      }
      catch (Exception ex)
      {
        Belsarel.VI.Core.Logging.LogManager.Logger.Error(nameof(CreateGrayscaledImage), ex);
        tmp?.Dispose();
        throw;
      }
    }

    /// <summary>
    /// グレイスケールの画像に変換します。
    /// </summary>
    public override void GrayscaledImage()
    {
      try
      {
        // Converts in place. Single-channel images, and channel counts other than 3 or 4, are left
        // as they are.
        switch (this.ChannelNum)
        {
          case 1:
            return;
          case 3:
            Cv2.CvtColor(this.mat, this.mat, ColorConversionCodes.BGR2GRAY);
            break;
          case 4:
            Cv2.CvtColor(this.mat, this.mat, ColorConversionCodes.BGRA2GRAY);
            break;
          default:
            break;
        }
      }
      catch (Exception ex)
      {
        Belsarel.VI.Core.Logging.LogManager.Logger.Error(nameof(GrayscaledImage), ex);
        throw;
      }
    }

    /// <summary>
    /// カラーチャンネル対応の画像を作成します。
    /// </summary>
    public override IImage CreateColorImage(bool alphaChannel = false)
    {
      Mat tmpMat = null;

      // The colour image is always built from a single gray plane. It is either a clone of this
      // one-channel image or a clone of a new grayscale copy, whose wrapper the using block then
      // disposes.
      if (this.ChannelNum == 1)
      {
        tmpMat = this.mat.Clone();
      }
      else
      {
        using (var gray = (OpenCvImage) this.CreateGrayscaledImage())
        {
          tmpMat = gray.mat.Clone();
        }
      }

      try
      {
        // An empty gray plane has width 0, which makes the method return null. This happens, for
        // example, when the source channel count had no grayscale conversion.
        if (tmpMat.Width > 0)
        {
          Mat ret = null;
          Mat[] src = null;
          try
          {
            ret = new Mat();
            if (alphaChannel)
            {
              // Merging the same plane four times gives BGRA with equal B, G and R, and an alpha
              // that equals the gray intensity. A gray value of 120 becomes (120, 120, 120, 120).
              src = new Mat[] { tmpMat, tmpMat, tmpMat, tmpMat };
              Cv2.Merge(src, ret);
            }
            else
            {
              // Without alpha the plane is merged three times, so a gray value of 120 becomes the
              // BGR pixel (120, 120, 120).
              src = new Mat[] { tmpMat, tmpMat, tmpMat };
              Cv2.Merge(src, ret);
            }

            return new OpenCvImage(ret);
          }
          catch (Exception ex)
          {
            Belsarel.VI.Core.Logging.LogManager.Logger.Error(nameof(CreateColorImage), ex);
            ret?.Dispose();
            throw;
          }
          finally
          {
            if (src is object)
            {
              foreach (Mat m in src)
              {
                m?.Dispose();
              }
            }
          }
        }

        return null;
      }
      catch (Exception ex)
      {
        Belsarel.VI.Core.Logging.LogManager.Logger.Error(nameof(CreateColorImage), ex);
        throw;
      }
      finally
      {
        tmpMat?.Dispose();
      }
    }

    /// <summary>
    /// Bitmapに変換します。
    /// </summary>
    /// <returns>Bitmap。</returns>
    public override System.Drawing.Bitmap ToBitmap()
    {
      return BitmapConverter.ToBitmap(this.mat);
    }

    #endregion

    #region Arithmetic

    /// <summary>
    /// 指定の画像の領域を論理演算記法AND演算を行います。
    /// </summary>
    /// <param name="right">対象となる画像。</param>
    /// <param name="x">結果を格納する画像の格納開始位置（X座標）。</param>
    /// <param name="y">結果を格納する画像の格納開始位置（Y座標）。</param>
    public override void BitwiseAndIntersected(IImage right, int x, int y)
    {
      if (right is null)
      {
        return;
      }

      // `roiRect` is where `right` lands inside this image, and `baseRect` is the matching part of
      // `right`. Both start at the full size of `right`.
      Rect roiRect = new Rect(x, y, right.Width, right.Height);
      Rect baseRect = new Rect(0, 0, right.Width, right.Height);

      /* ROIのはみ出し対応 */
      while (true)
      {
        // The loop body runs exactly once. Each branch trims the side that leaves this image and
        // shifts `baseRect` so the two rectangles stay the same size. Example: this is 100x100 and
        // `right` is 30x20, placed at (-10, 90). The ROI becomes (0, 90, 20, 10) and the base
        // becomes (10, 0, 20, 10).
        if (roiRect.X < 0)
        {
          roiRect.Width += roiRect.X;
          baseRect.X -= roiRect.X;
          roiRect.X = 0;
          baseRect.Width = roiRect.Width;
        }

        if (roiRect.Y < 0)
        {
          roiRect.Height += roiRect.Y;
          baseRect.Y -= roiRect.Y;
          roiRect.Y = 0;
          baseRect.Height = roiRect.Height;
        }

        if (roiRect.X + roiRect.Width > this.Width)
        {
          roiRect.Width -= roiRect.X + roiRect.Width - this.Width;
          baseRect.Width = roiRect.Width;
        }

        if (roiRect.Y + roiRect.Height > this.Height)
        {
          roiRect.Height -= roiRect.Y + roiRect.Height - this.Height;
          baseRect.Height = roiRect.Height;
        }

        break;
      }

      // `tmp` starts as a copy of the target region. It is the AND destination, and it is disposed
      // in `finally` on every path, including the early return.
      Mat tmp = this.mat[roiRect].Clone();
      try
      {
        // A `right` that is not an `OpenCvImage` leaves this image unchanged. Unlike the Create…
        // methods, there is no PNG conversion here.
        OpenCvImage img = right as OpenCvImage;
        if (img is null)
        {
          return;
        }

        OpenCvSharp.Cv2.BitwiseAnd(
          this.mat[roiRect],
          img.mat[baseRect],
          tmp);

        // The ANDed region is pasted back at the ROI origin, so pixels outside the overlap stay as
        // they were.
        using (OpenCvImage subImage = new OpenCvImage(tmp))
        {
          this.PasteImage(subImage, roiRect.X, roiRect.Y);
        }
      }
      finally
      {
        tmp?.Dispose();
      }
    }

    /// <summary>
    /// 指定の画像の領域を論理演算記法OR演算を行います。
    /// </summary>
    /// <param name="right">対象となる画像。</param>
    /// <param name="x">結果を格納する画像の格納開始位置（X座標）。</param>
    /// <param name="y">結果を格納する画像の格納開始位置（Y座標）。</param>
    public override void BitwiseORIntersected(IImage right, int x, int y)
    {
      if (right is null)
      {
        return;
      }

      // Same clipping as BitwiseAndIntersected: the ROI is kept inside this image, and `baseRect`
      // follows it so both regions stay the same size.
      Rect roiRect = new Rect(x, y, right.Width, right.Height);
      Rect baseRect = new Rect(0, 0, right.Width, right.Height);

      /* ROIのはみ出し対応 */
      while (true)
      {
        if (roiRect.X < 0)
        {
          roiRect.Width += roiRect.X;
          baseRect.X -= roiRect.X;
          roiRect.X = 0;
          baseRect.Width = roiRect.Width;
        }

        if (roiRect.Y < 0)
        {
          roiRect.Height += roiRect.Y;
          baseRect.Y -= roiRect.Y;
          roiRect.Y = 0;
          baseRect.Height = roiRect.Height;
        }

        if (roiRect.X + roiRect.Width > this.Width)
        {
          roiRect.Width -= roiRect.X + roiRect.Width - this.Width;
          baseRect.Width = roiRect.Width;
        }

        if (roiRect.Y + roiRect.Height > this.Height)
        {
          roiRect.Height -= roiRect.Y + roiRect.Height - this.Height;
          baseRect.Height = roiRect.Height;
        }

        break;
      }

      Mat tmp = this.mat[roiRect].Clone();
      try
      {
        // As with the AND variant, a `right` of another IImage type causes a silent return with no
        // change.
        OpenCvImage img = right as OpenCvImage;
        if (img is null)
        {
          return;
        }

        // ORs the overlapping regions into `tmp`, which is then pasted over the target region of
        // this image.
        OpenCvSharp.Cv2.BitwiseOr(
          this.mat[roiRect],
          img.mat[baseRect],
          tmp);

        using (OpenCvImage subImage = new OpenCvImage(tmp))
        {
          this.PasteImage(subImage, roiRect.X, roiRect.Y);
        }
      }
      finally
      {
        tmp?.Dispose();
      }
    }

    /// <summary>
    /// 乗算を行い、結果を自身に代入します。
    /// </summary>
    /// <param name="right">右値の画像。</param>
    /// <param name="weight">重み（0.0 から 1.0）。1 は rightの描写に反映されます。</param>
    /// <exception cref="ArgumentOutOfRangeException">weightが0.0から1.0の要件を満たさない場合。</exception>
    public override void AddWeighted(IImage right, double weight = 0.5)
    {
      // The blend is built as a separate image first, so that if it fails this image keeps its
      // current `Mat`.
      using (var tmp = this.AddWeightedImage(right, weight))
      {
        Mat mat = null;
        try
        {
          // Swaps the blended `Mat` into this image and disposes the old one. Clearing `tmp.mat`
          // means `tmp` no longer refers to the `Mat` this image now holds.
          mat = this.mat;
          this.mat = tmp.mat;
          tmp.mat = null;
        }
        finally
        {
          mat?.Dispose();
        }
      }
    }

    /// <summary>
    /// マスク情報を考慮し、乗算を行った新しい画像を作成し、自身と差し替えます。
    /// </summary>
    /// <param name="right">右値の画像。</param>
    /// <param name="mask">マスク画像。</param>
    /// <param name="weight">重み（0.0 から 1.0）。1 は rightの描写に反映されます。</param>
    public override void AddWeighted(IImage right, IImage mask, double weight = 0.5)
    {
      using (var tmp = this.AddWeightedImage(right, weight))
      {
        // The blend and this image are masked with opposite threshold polarities at threshold 0,
        // since `inverse` is true on one and false on the other. The OR then takes one set of
        // pixels from the blend and the rest from the original. Order matters: the blend must be
        // built before this image is masked.
        tmp.Mask(mask, 0, true);
        this.Mask(mask, 0.0, false);
        this.BitwiseOR(tmp);
      }
    }

    /// <summary>
    /// 画素数が等しいと仮定した減算を行い、結果を自身に代入します。
    /// </summary>
    /// <param name="right">右値の画像。</param>
    public override void AbsoluteDifference(IImage right)
    {
      using (var dif = this.CreateAbsoluteDifference(right))
      {
        // CreateAbsoluteDifference always returns an `OpenCvImage`, so this cast yields a usable
        // `mat` to adopt. The old `Mat` is then disposed, as in AddWeighted.
        OpenCvImage img = dif as OpenCvImage;
        Mat mat = null;
        try
        {
          mat = this.mat;
          this.mat = img.mat;
          img.mat = null;
        }
        finally
        {
          mat?.Dispose();
        }
      }
    }

    /// <summary>
    /// 画素数が等しいと仮定した減算を行い、結果の画像を作成します。
    /// </summary>
    /// <param name="right">右値の画像。</param>
    public override IImage CreateAbsoluteDifference(IImage right)
    {
      if (right is null)
      {
        throw new ArgumentNullException(nameof(right));
      }

      OpenCvImage img = right as OpenCvImage;
      OpenCvImage tmpDisposable = null;

      Mat dest = null;

      try
      {
        if (img is null)
        {
          img = new OpenCvImage(right.ToBytes(".png"));
          tmpDisposable = img;
        }

        dest = new Mat();
        // Per-element absolute difference: pixel values 30 and 200 give 170 in either order.
        // OpenCV requires both images to have matching size and type.
        OpenCvSharp.Cv2.Absdiff(this.mat, img.mat, dest);

        // The result owns `dest`. Nulling the local keeps the catch block from releasing it.
        OpenCvImage ret = new OpenCvImage(dest);
        dest = null;
        return ret;
      }
      catch (Exception ex)
      {
        Belsarel.VI.Core.Logging.LogManager.Logger.Error(nameof(CreateAbsoluteDifference), ex);
        dest?.Dispose();
        throw;
      }
      finally
      {
        tmpDisposable?.Dispose();
      }
    }

    /// <summary>
    /// 論理演算記法AND演算を行った、画像を生成します。
    /// </summary>
    /// <param name="right">対象となる画像。</param>
    /// <param name="mask">マスク画像。</param>
    public override IImage CreateBitwiseAndImage(IImage right, IImage mask = null)
    {
      return this.BitwiseAndImage(right, mask);
    }

    /// <summary>
    /// 論理演算記法OR演算を行った、画像を生成します。
    /// </summary>
    /// <param name="right">対象となる画像。</param>
    public override IImage CreateBitwiseORImage(IImage right)
    {
      return this.BitwiseOrImage(right);
    }

    /// <summary>
    /// 論理演算記法XOR演算を行った、画像を生成します。
    /// </summary>
    /// <param name="right">対象となる画像。</param>
    public override IImage CreateBitwiseXORImage(IImage right)
    {
      return this.BitwiseXorImage(right);
    }

    /// <summary>
    /// 論理演算記法NOT演算を行った、画像を生成します。
    /// </summary>
    public override IImage CreateBitwiseNotImage()
    {
      return this.BitwiseNotImage();
    }

    /// <summary>
    /// 乗算を行った画像を生成します。
    /// </summary>
    /// <param name="right">右値の画像。</param>
    /// <param name="weight">重み（0.0 から 1.0）。1 は rightの描写に反映されます。</param>
    public override IImage CreateAddWeightedImage(IImage right, double weight = 0.5)
    {
      return this.AddWeightedImage(right, weight);
    }

    /// <summary>
    /// マスク情報を考慮し、乗算を行った画像を生成します。
    /// </summary>
    /// <param name="right">右値の画像。</param>
    /// <param name="mask">マスク画像。</param>
    /// <param name="weight">重み（0.0から1.0）。1はrightの描写に反映されます。</param>
    public override IImage CreateAddWeightedImage(IImage right, IImage mask, double weight = 0.5)
    {
      // Blends a clone, so this image is left unchanged and the caller owns the returned image.
      IImage ret = this.Clone();
      ret.AddWeighted(right, mask, weight);
      return ret;
    }

    /// <summary>
    /// 減算を行った画像を生成します。
    /// </summary>
    /// <param name="right">対象となる画像。</param>
    public override IImage CreateSubtractImage(IImage right)
    {
      return this.CreateSubtractedImage(right);
    }

    #endregion

    #region Privates

    private OpenCvImage CreateSubtractedImage(IImage right)
    {
      if (right is null)
      {
        throw new ArgumentNullException(nameof(right));
      }

      OpenCvImage rightImage = right as OpenCvImage;
      OpenCvImage rightDisposable = null;
      Mat dst = null;

      try
      {
        if (rightImage is null)
        {
          rightImage = new OpenCvImage(right.ToBytes(".png"));
          rightDisposable = rightImage;
        }

        dst = new Mat();
        // OpenCV subtraction saturates: in an 8-bit image, 200 - 30 gives 170, while 30 - 200
        // gives 0 rather than a negative value.
        OpenCvSharp.Cv2.Subtract(this.mat, rightImage.mat, dst);

        OpenCvImage ret = new OpenCvImage(dst);
        dst = null;
        return ret;
      }
      catch (Exception ex)
      {
        Belsarel.VI.Core.Logging.LogManager.Logger.Error(nameof(CreateSubtractImage), ex);
        dst?.Dispose();
        throw;
      }
      finally
      {
        rightDisposable?.Dispose();
      }
    }

    private OpenCvImage BitwiseAndImage(IImage right, IImage mask = null)
    {
      if (right is null)
      {
        throw new ArgumentNullException(nameof(right));
      }

      OpenCvImage rightImage = right as OpenCvImage;
      OpenCvImage rightDisposable = null;
      OpenCvImage maskImage = mask as OpenCvImage;
      OpenCvImage maskDisposable = null;
      Mat dst = null;

      try
      {
        if (rightImage is null)
        {
          rightImage = new OpenCvImage(right.ToBytes(".png"));
          rightDisposable = rightImage;
        }

        // The mask is optional. A null mask is passed to OpenCV as null, so every pixel takes part
        // in the AND. A mask of another IImage type is converted like `right`.
        if (maskImage is null && mask is object)
        {
          maskImage = new OpenCvImage(mask.ToBytes(".png"));
          maskDisposable = maskImage;
        }

        dst = new Mat();
        // With a mask, the AND is computed only where the mask is non-zero.
        OpenCvSharp.Cv2.BitwiseAnd(this.mat, rightImage.mat, dst, maskImage is object ? maskImage.mat : null);
        OpenCvImage ret = new OpenCvImage(dst);
        dst = null;
        return ret;
      }
      catch (Exception ex)
      {
        Belsarel.VI.Core.Logging.LogManager.Logger.Error(nameof(CreateBitwiseAndImage), ex);
        dst?.Dispose();
        throw;
      }
      finally
      {
        rightDisposable?.Dispose();
        maskDisposable?.Dispose();
      }
    }

    private OpenCvImage BitwiseOrImage(IImage right)
    {
      if (right is null)
      {
        throw new ArgumentNullException(nameof(right));
      }

      OpenCvImage rightImage = right as OpenCvImage;
      OpenCvImage rightDisposable = null;
      Mat dst = null;

      try
      {
        if (rightImage is null)
        {
          rightImage = new OpenCvImage(right.ToBytes(".png"));
          rightDisposable = rightImage;
        }

        dst = new Mat();
        // Per-pixel OR of this image and the converted right image, written into a new `Mat` that
        // the result takes over.
        OpenCvSharp.Cv2.BitwiseOr(this.mat, rightImage.mat, dst);
        OpenCvImage ret = new OpenCvImage(dst);
        dst = null;
        return ret;
      }
      catch (Exception ex)
      {
        Belsarel.VI.Core.Logging.LogManager.Logger.Error(nameof(CreateBitwiseORImage), ex);
        dst?.Dispose();
        throw;
      }
      finally
      {
        rightDisposable?.Dispose();
      }
    }

    private OpenCvImage BitwiseXorImage(IImage right)
    {
      if (right is null)
      {
        throw new ArgumentNullException(nameof(right));
      }

      OpenCvImage rightImage = right as OpenCvImage;
      OpenCvImage rightDisposable = null;
      Mat dst = null;

      try
      {
        if (rightImage is null)
        {
          rightImage = new OpenCvImage(right.ToBytes(".png"));
          rightDisposable = rightImage;
        }

        dst = new Mat();
        // Per-pixel XOR. Identical inputs give an all-zero image.
        OpenCvSharp.Cv2.BitwiseXor(this.mat, rightImage.mat, dst);
        OpenCvImage ret = new OpenCvImage(dst);
        dst = null;
        return ret;
      }
      catch (Exception ex)
      {
        Belsarel.VI.Core.Logging.LogManager.Logger.Error(nameof(CreateBitwiseXORImage), ex);
        dst?.Dispose();
        throw;
      }
      finally
      {
        rightDisposable?.Dispose();
      }
    }

    private OpenCvImage BitwiseNotImage()
    {
      Mat dst = null;
      try
      {
        dst = new Mat();
        // Per-pixel NOT on the current `Mat`. In 8-bit data, 0 becomes 255 and 200 becomes 55.
        OpenCvSharp.Cv2.BitwiseNot(this.mat, dst);
        OpenCvImage ret = new OpenCvImage(dst);
        dst = null;
        return ret;
      }
      catch (Exception ex)
      {
        Belsarel.VI.Core.Logging.LogManager.Logger.Error(nameof(CreateBitwiseNotImage), ex);
        dst?.Dispose();
        throw;
      }
    }

    /// <summary>
    /// 乗算を行った画像を生成します。
    /// </summary>
    /// <param name="right">右値の画像。</param>
    /// <param name="weight">重み（0.0 から 1.0）。1 は rightの描写に反映されます。</param>
    /// <exception cref="ArgumentOutOfRangeException">weightが0.0から1.0の要件を満たさない場合。</exception>
    private OpenCvImage AddWeightedImage(IImage right, double weight = 0.5)
    {
      if (right is null)
      {
        throw new ArgumentNullException(nameof(right));
      }

      // Rejects weights outside 0.0..1.0 inclusive before any image is converted or allocated.
      if (weight < 0.0)
      {
        throw new ArgumentOutOfRangeException(nameof(weight));
      }

      if (weight > 1.0)
      {
        throw new ArgumentOutOfRangeException(nameof(weight));
      }

      OpenCvImage img = right as OpenCvImage;
      OpenCvImage img2 = null;
      Mat dst = null;
      try
      {
        if (img is null)
        {
          img = new OpenCvImage(right.ToBytes(".png"));
          img2 = img;
        }

        dst = new Mat();
        // Each pixel becomes this*(1-weight) + right*weight. Example: weight 0.25 with pixels 200
        // and 40 gives 150 + 10 = 160. Weight 0 returns this image's values, and weight 1 returns
        // right's.
        OpenCvSharp.Cv2.AddWeighted(this.mat, 1.0 - weight, img.mat, weight, 0.0, dst);
        OpenCvImage ret = new OpenCvImage(dst);
        dst = null;
        return ret;
      }
      catch (Exception ex)
      {
        Belsarel.VI.Core.Logging.LogManager.Logger.Error(nameof(CreateAddWeightedImage), ex);
        dst?.Dispose();
        throw;
      }
      finally
      {
        // `img2` is set only when `right` had to be converted. The caller's own image is therefore
        // never disposed here.
        img2?.Dispose();
      }
    }

    #endregion

    #endregion
  }
}
