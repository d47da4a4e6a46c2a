/*
 * Runs image operations on an OpenCvImage, whose pixels live in a single OpenCV Mat field: bitwise
 * combining, blending, masked colour fills, ROI masks, tiling, grayscale and colour conversion,
 * resizing, gamma, CLAHE and heatmaps. Most Create... methods build a new Mat, wrap it in a new
 * OpenCvImage, and then null their local so the catch block cannot dispose pixels the result now
 * owns. The other overrides replace or rewrite this.mat in place. When another IImage is not an
 * OpenCvImage, it is rebuilt from ToBytes into a temporary image that a finally block disposes.
 * Failures are logged through LogManager and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Belsarel.VI.Core.Logging;
using OpenCvSharp;
using OpenCvSharp.Extensions;

namespace Belsarel.VI.Core.Data.OpenCv
{
	public partial class OpenCvImage : Image
	{
		#region Private Methods ---------------------------------------------

		/// <summary>
		/// 画像を or 演算
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		private OpenCvImage CreateBitwiseOrImage(IImage other)
		{
			if (other == null)
			{
				throw new ArgumentNullException(nameof(other));
			}

			OpenCvImage otherImage = other as OpenCvImage;
			// Stays null when other is already an OpenCvImage, so the finally block disposes only
			// an image created here.
			OpenCvImage tempImage = null;
			Mat mat = null;
			try
			{
				// A foreign image has no Mat to read, so it is rebuilt from its bytes; otherImage
				// then points at the temporary copy.
				if (otherImage is null)
				{
					otherImage = tempImage = new OpenCvImage(other.ToBytes());
				}

				mat = new Mat();
				// The per-pixel OR reads both Mats, so they are expected to share size and type;
				// an OpenCV exception is logged and rethrown.
				Cv2.BitwiseOr(this.mat, otherImage.mat, mat);

				OpenCvImage image = new OpenCvImage(mat);
				// Clearing the local hands the Mat over to the returned image, so the catch path
				// cannot dispose it.
				mat = null;
				return image;
			}
			catch (Exception exception)
			{
				LogManager.Logger.Error("BitwiseOr error: ", exception);
				mat?.Dispose();

				throw;
			}
			finally
			{
				tempImage?.Dispose();
			}
		}

		/// <summary>
		/// 画像を xor 演算
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		private OpenCvImage CreateBitwiseXorImage(IImage other)
		{
			if (other == null)
			{
				throw new ArgumentNullException(nameof(other));
			}

			OpenCvImage otherImage = other as OpenCvImage;
			OpenCvImage tempImage = null;
			Mat mat = null;
			try
			{
				if (otherImage is null)
				{
					otherImage = tempImage = new OpenCvImage(other.ToBytes());
				}

				mat = new Mat();
				// Same flow as the OR variant; XOR leaves a pixel bit set only where the two
				// inputs differ.
				Cv2.BitwiseXor(this.mat, otherImage.mat, mat);

				OpenCvImage image = new OpenCvImage(mat);
				mat = null;
				return image;
			}
			catch (Exception exception)
			{
				LogManager.Logger.Error($"Failed to create {nameof(OpenCvImage)} by {nameof(Cv2.BitwiseXor)}.", exception);
				mat?.Dispose();

				throw;
			}
			finally
			{
				tempImage?.Dispose();
			}
		}

		/// <summary>
		/// 画像を not 演算
		/// </summary>
		/// <returns></returns>
		private OpenCvImage CreateInvertedImage()
		{
			Mat mat = null;
			try
			{
				mat = new Mat();
				// NOT flips every bit, so for 8-bit data 0 becomes 255 and 200 becomes 55.
				Cv2.BitwiseNot(this.mat, mat);

				OpenCvImage image = new OpenCvImage(mat);
				mat = null;
				return image;
			}
			catch (Exception exception)
			{
				LogManager.Logger.Error($"Failed to create {nameof(OpenCvImage)} by {nameof(BitwiseNot)}.", exception);
				mat?.Dispose();

				throw;
			}
		}

		/// <summary>
		/// 画像を足し算する
		/// </summary>
		/// <param name="other"></param>
		/// <param name="ratio"></param>
		/// <returns></returns>
		private OpenCvImage CreateBlendedImage(IImage other, double ratio = 0.5)
		{
			if (other == null)
			{
				throw new ArgumentNullException(nameof(other));
			}
			// ratio is the weight of other: 0 reproduces this image's pixels and 1 reproduces
			// other's.
			if (ratio < 0 || ratio > 1)
			{
				throw new ArgumentOutOfRangeException(nameof(ratio));
			}

			OpenCvImage otherImage = other as OpenCvImage;
			OpenCvImage tempImage = null;
			Mat mat = null;
			try
			{
				if (otherImage is null)
				{
					otherImage = tempImage = new OpenCvImage(other.ToBytes());
				}

				mat = new Mat();
				// Each output pixel is this*(1-ratio) + other*ratio, saturated; with ratio 0.5,
				// pixels 100 and 200 give 150.
				Cv2.AddWeighted(this.mat, 1.0 - ratio, otherImage.mat, ratio, 0.0, mat);

				OpenCvImage image = new OpenCvImage(mat);
				mat = null;
				return image;
			}
			catch (Exception exception)
			{
				LogManager.Logger.Error($"Failed to create {nameof(OpenCvImage)} by {nameof(Cv2.AddWeighted)}.", exception);
				mat?.Dispose();

				throw;
			}
			finally
			{
				tempImage?.Dispose();
			}
		}

		#endregion

		#region Override Methods --------------------------------------------

		public override Bitmap ToBitmap()
		{
			return mat.ToBitmap();
		}

		public override void Mask(IImage mask)
		{
			if (mask == null)
			{
				throw new ArgumentNullException(nameof(mask));
			}

			// Unlike CreateMaskedImage, the mask is used as given, with no thresholding step.
			BitwiseAnd(this, mask);
		}

		public override void MaskColorDesignation(IImage mask, double threshold, bool inverse, Color color)
		{
			if (mask == null)
			{
				throw new ArgumentNullException(nameof(mask));
			}

			// inverse is passed negated to the threshold; the thresholded mask is only read by the
			// fill and is disposed right after it.
			using (var thresholdedMask = mask.CreateThresholdedImage(threshold, inverse: !inverse))
			{
				FillMaskImage(thresholdedMask, color);
			}
		}

		public override void FillMaskImage(IImage mask, Color color)
		{
			// The scalar's fourth value is read as the colour's alpha.
			Scalar rgba = ToScalar(color);
			OpenCvImage opencvMask = mask as OpenCvImage;
			OpenCvImage imageRef = null;
			Mat mat = null;
			try
			{
				// A null mask skips conversion; the solid colour is then built but never copied,
				// leaving this image unchanged.
				if (opencvMask == null && mask != null)
				{
					opencvMask = new OpenCvImage(mask.ToBytes());
					imageRef = opencvMask;
				}
				// This early return still runs the finally block, so a converted mask is disposed.
				if (rgba.Val3 == 0.0) // 透過度が 0
				{
					return;
				}
				// A Mat of this image's size and type filled with the colour; CopyTo with a mask
				// writes it only where the mask is nonzero.
				mat = new Mat(this.mat.Size(), this.mat.Type(), rgba);
				if (opencvMask != null)
				{
					mat.CopyTo(this.mat, opencvMask.mat);
				}
				mat.Dispose();
			}
			catch (Exception exception)
			{
				LogManager.Logger.Error($"Failed to create {nameof(OpenCvImage)} by {nameof(Image.FillMaskImage)}.", exception);
				mat?.Dispose();

				throw;
			}
			finally
			{
				imageRef?.Dispose();
			}
		}

		public override IImage CreateMaskedImage(IImage mask, double threshold, bool inverse)
		{
			if (mask == null)
			{
				throw new ArgumentNullException(nameof(mask));
			}

			using (var thresholdedMask = mask.CreateThresholdedImage(threshold, inverse: !inverse))
			{
				return CreateBitwiseAndImage(this, thresholdedMask);
			}
		}

		public override IImage CreateMaskedImageColorDesignation(IImage mask, double threshold, bool inverse, Color color)
		{
			if (mask == null)
			{
				throw new ArgumentNullException(nameof(mask));
			}

			using (var thresholdedMask = mask.CreateThresholdedImage(threshold, inverse: !inverse))
			{
				return CreateFillMaskImage(thresholdedMask, color);
			}
		}

		/// <summary>
		/// マスク画像の部分を自身に指定色で描画し作成する
		/// </summary>
		/// <param name="mask"></param>
		/// <param name="color"></param>
		/// <returns></returns>
		public override IImage CreateFillMaskImage(IImage mask, Color color)
		{
			Scalar rgba = ToScalar(color);
			OpenCvImage opencvMask = mask as OpenCvImage;
			OpenCvImage imageRef = null;
			Mat mat = null;
			Mat mat2 = null;
			try
			{
				if (opencvMask == null && mask != null)
				{
					opencvMask = new OpenCvImage(mask.ToBytes());
					imageRef = opencvMask;
				}
				// Drawing goes to a clone, so this image is never altered; the clone is returned
				// even when alpha is zero or the mask is null.
				mat = this.mat.Clone();
				if (rgba.Val3 != 0.0) // 透過度が 0 で無ければ
				{
					mat2 = new Mat(mat.Size(), mat.Type(), rgba);
					if (opencvMask != null)
					{
						// Only masked pixels of the copy take the colour; the rest keep their
						// original values.
						mat2.CopyTo(mat, opencvMask.mat);
					}
					mat2.Dispose();
				}
				OpenCvImage image = new OpenCvImage(mat);
				mat = null;
				return image;
			}
			catch (Exception exception)
			{
				LogManager.Logger.Error($"Failed to create {nameof(OpenCvImage)} by {nameof(Image.CreateFillMaskImage)}.", exception);
				mat?.Dispose();
				mat2?.Dispose();

				throw;
			}
			finally
			{
				imageRef?.Dispose();
			}
		}

		public override IImage CreateROIMaskImage(IReadOnlyList<IBoundingBox> rois)
		{
			IImage image = null;
			try
			{
				// mask を作成する
				image = CreateZeroedImage(new System.Drawing.Size(Width, Height), 1);

				// A null list returns the all-zero mask without the final inversion, whereas an
				// empty list is inverted to all 255.
				if (rois == null)
				{
					return image;
				}

				// Each box becomes a 255-valued rectangle of its size, pasted at its X,Y and
				// rotated by its Angle; after the inversion, ROI pixels are 0 and all others 255.
				foreach (var bounding in rois)
				{
					// 画像作成
					using (var rotatedImage = CreateGrayRectangle(bounding.Rect.Width, bounding.Rect.Height, 255))
					{
						// 貼り付け
						image.PasteRotatedImage(rotatedImage, bounding.Rect.X, bounding.Rect.Y, bounding.Angle);
					}
				}

				// 反転
				image.BitwiseNot();

				return image;
			}
			catch (Exception exception)
			{
				// The partly built mask is disposed before rethrowing, so a failed call leaks no
				// image.
				LogManager.Logger.Error($"Failed to create {nameof(OpenCvImage)} by {nameof(Image.CreateROIMaskImage)}.", exception);
				(image as IDisposable)?.Dispose();

				throw;
			}
		}

		/// <summary>
		/// 色指定マスク画像を作成する
		/// </summary>
		/// <param name="lowerColor"></param>
		/// <param name="upperColor"></param>
		/// <returns></returns>
		public override IImage CreateDesignationColorMask(Color lowerColor, Color upperColor)
		{
			try
			{
				Scalar lower = ToScalar(lowerColor);
				Scalar upper = ToScalar(upperColor);

				// InRange yields a single-channel mask: 255 where every channel lies between lower
				// and upper inclusive, 0 elsewhere.
				return new OpenCvImage(mat.InRange(lower, upper));
			}
			catch (Exception exception)
			{
				LogManager.Logger.Error($"Failed to {nameof(OpenCvImage.CreateDesignationColorMask)}", exception);

				throw;
			}
		}

		/// <summary>
		/// 指定したサイズに収まるようタイリング
		/// </summary>
		/// <param name="size"></param>
		/// <returns></returns>
		public override IImage CreateTileImage(System.Drawing.Size size)
		{
			if (size.Width <= 0 || size.Height <= 0)
			{
				throw new ArgumentOutOfRangeException($"Invalid Argument.");
			}
			if (Width <= 0 || Height <= 0)
			{
				throw new ArithmeticException();
			}

			// Tile counts round up so the canvas covers the requested size; a 100x80 image asked
			// for 250x200 gives 3x3 tiles, a 300x240 canvas cropped to 250x200.
			int num = (int)Math.Ceiling(size.Width / (double)Width);
			int num2 = (int)Math.Ceiling(size.Height / (double)Height);
			int width = Width * num;
			int height = Height * num2;
			IImage image = null;
			try
			{
				using (OpenCvImage image2 = new OpenCvImage(height, width, ChannelNum))
				{
					for (int i = 0; i < num2; i++)
					{
						for (int j = 0; j < num; j++)
						{
							// Tile (j, i) lands at x = Width*j, y = Height*i, so tiles sit edge to
							// edge without gaps or overlap.
							image2.PasteImage(this, Width * j, Height * i);
						}
					}

					image = image2.Crop(0, 0, size.Width, size.Height);
				}
			}
			catch (Exception exception)
			{
				LogManager.Logger.Error($"Failed to create {nameof(OpenCvImage)} by {nameof(CreateTileImage)}.", exception);
				(image as IDisposable)?.Dispose();

				throw;
			}

			return image;
		}

		/// <summary>
		/// グレースケール画像を返す
		/// </summary>
		/// <returns></returns>
		public override IImage CreateGrayscaledImage()
		{
			// A one-channel image is already gray, so a clone is returned; either way the caller
			// owns a new image.
			if (ChannelNum == 1)
			{
				return Clone();
			}
			Mat mat = null;
			try
			{
				mat = new Mat();
				// Only 3-channel BGR and 4-channel BGRA inputs are converted; any other count
				// leaves the new Mat empty.
				switch (ChannelNum)
				{
					case 3:
						Cv2.CvtColor(this.mat, mat, ColorConversionCodes.BGR2GRAY);
						break;

					case 4:
						mat = new Mat();
						Cv2.CvtColor(this.mat, mat, ColorConversionCodes.BGRA2GRAY);
						break;
				}
				OpenCvImage image = new OpenCvImage(mat);
				mat = null;
				return image;
			}
			catch (Exception exception)
			{
				LogManager.Logger.Error($"Failed to create {nameof(OpenCvImage)} by {nameof(CreateGrayscaledImage)}.", exception);
				mat?.Dispose();

				throw;
			}
		}

		public override void GrayscaledImage()
		{
			try
			{
				switch (ChannelNum)
				{
					case 1:
						return;

					case 3:
						// Source and destination are the same Mat, so this image's pixels are
						// replaced by a single channel.
						Cv2.CvtColor(mat, mat, ColorConversionCodes.BGR2GRAY);
						return;

					case 4:
						Cv2.CvtColor(mat, mat, ColorConversionCodes.BGRA2GRAY);
						return;
				}
			}
			catch (Exception exception)
			{
				LogManager.Logger.Error($"Failed to {nameof(GrayscaledImage)}.", exception);

				throw;
			}
		}

		/// <summary>
		/// カラー画像を返す
		/// </summary>
		/// <returns></returns>
		public override IImage CreateColorImage(bool alphaChannel = false)
		{
			OpenCvImage image = null;
			try
			{
				Mat mat;
				// Colour input is first reduced to gray; that intermediate image is disposed in
				// the finally block after Merge has built the output.
				if (ChannelNum != 1)
				{
					mat = (image = (OpenCvImage)CreateGrayscaledImage()).mat;
				}
				else
				{
					mat = this.mat;
				}
				// An image with no width yields null instead of an image.
				if (mat.Width <= 0)
				{
					return null;
				}
				Mat mat2 = null;
				try
				{
					mat2 = new Mat();
					// Three copies of the gray plane give BGR; with alphaChannel, a fourth copy
					// makes alpha equal to gray, so black pixels become fully transparent.
					Mat[] array = (!alphaChannel) ?
						new Mat[3]
						{
							mat,
							mat,
							mat
						} : new Mat[]
						{
							mat,
							mat,
							mat,
							mat
						};
					Cv2.Merge(array, mat2);
					return new OpenCvImage(mat2);
				}
				catch (Exception exception)
				{
					LogManager.Logger.Error($"Failed to create {nameof(OpenCvImage)} by {nameof(CreateColorImage)}.", exception);
					mat2?.Dispose();

					throw;
				}
			}
			catch (Exception exception2)
			{
				LogManager.Logger.Error($"Failed to create {nameof(OpenCvImage)} by {nameof(CreateColorImage)}.", exception2);

				throw;
			}
			finally
			{
				image?.Dispose();
			}
		}

		/// <summary>
		/// 色とRGB値を指定してカラー画像を生成する
		/// </summary>
		/// <param name="r"></param>
		/// <param name="g"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public override IImage CreateColorImage(int r, int g, int b, bool drawBorder)
		{
			Mat mat;
			if (ChannelNum != 1)
			{
				// The converted gray Mat is taken out of its wrapper image, so disposing the wrapper
				// leaves it usable afterwards.
				using (OpenCvImage image = (OpenCvImage)CreateGrayscaledImage())
				{
					mat = image.mat;
					image.mat = null;
				}
			}
			else
			{
				mat = this.mat;
			}
			try
			{
				// An image with no width yields null.
				if (mat.Width <= 0)
				{
					return null;
				}
				Mat mat2 = null;
				try
				{
					mat2 = new Mat();
					// Planes are ordered B, G, R, then alpha.
					Mat[] array = new Mat[4];
					// Each channel is gray*colour/255 in one 8-bit scaling, so 128 with r=200
					// becomes about 100.
					using (MatExpr matExpr2 = mat * (b / 255.0))
					{
						using (MatExpr matExpr3 = mat * (g / 255.0))
						{
							using (MatExpr matExpr4 = mat * (r / 255.0))
							{
								array[0] = matExpr2;
								array[1] = matExpr3;
								array[2] = matExpr4;
								if (drawBorder)
								{
									Mat mat4 = null;
									Mat mat5 = null;
									try
									{
										mat4 = new Mat();
										// The border mode erodes with a 3x3 ellipse and sets alpha
										// to gray minus a third of the eroded value: inside a flat
										// 90 region alpha is 90-30 = 60, while at an edge beside 0
										// it stays 90, so outlines are more opaque.
										mat5 = Cv2.GetStructuringElement(MorphShapes.Ellipse, new OpenCvSharp.Size(3, 3));
										Cv2.Erode(mat, mat4, mat5);
										using (MatExpr matExpr5 = mat4 * 0.33333333333333331)
										{
											using (Mat mat6 = matExpr5)
											{
												using (MatExpr matExpr6 = mat - mat6)
												{
													array[3] = matExpr6;
												}
											}
										}
									}
									finally
									{
										mat4?.Dispose();
										mat5?.Dispose();
									}
								}
								else
								{
									// Without a border, alpha is the gray plane itself.
									array[3] = mat;
								}
								Cv2.Merge(array, mat2);
								return new OpenCvImage(mat2);
							}
						}
					}
				}
				catch (Exception exception)
				{
					LogManager.Logger.Error($"Failed to create {nameof(OpenCvImage)} by {nameof(CreateColorImage)}.", exception);
					mat2?.Dispose();

					throw;
				}
			}
			catch (Exception exception2)
			{
				LogManager.Logger.Error($"Failed to create {nameof(OpenCvImage)} by {nameof(CreateColorImage)}.", exception2);

				throw;
			}
		}

		/// <summary>
		/// 指定した数でチャンネル変換する
		/// </summary>
		/// <param name="channels"></param>
		public override void ConvertChannel(int channels)
		{
			// Only a one-channel image can be widened; any other channel count is logged and
			// thrown.
			if (ChannelNum != 1)
			{
				LogManager.Logger.Error("You can only conversion of 1 channels.");

				throw new Exception();
			}
			Mat mat = new Mat();
			try
			{
				// Every entry is the same single plane, so channels = 3 gives identical B, G and R
				// values.
				Mat[] array = new Mat[channels];
				for (int i = 0; i < channels; i++)
				{
					array[i] = this.mat;
				}

				Cv2.Merge(array, mat);
				Mat mat2 = null;
				try
				{
					// The merged Mat is swapped in before the old one is disposed, so this.mat
					// never refers to a disposed Mat.
					mat2 = this.mat;
					this.mat = mat;
				}
				finally
				{
					mat2?.Dispose();
				}
			}
			catch (Exception exception)
			{
				// On failure only the new Mat is disposed, and this image keeps its original
				// pixels.
				mat.Dispose();
				LogManager.Logger.Error($"Failed to {nameof(ConvertChannel)}.", exception);

				throw;
			}
		}

		public override void ConvertChannelEx(int channels)
		{
			// Only 1, 3 or 4 channels are accepted; a request equal to the current count falls
			// through the inner switch and leaves the image unchanged.
			switch(channels)
			{
				case 1:
				case 3:
				case 4:
					break;
				default:
					throw new ArgumentOutOfRangeException("Can me convert to 1, 3 or 4 channels.");
			}

			switch (channels)
			{
				case 1:
					switch (ChannelNum)
					{
						case 3:
							Cv2.CvtColor(mat, mat, ColorConversionCodes.BGR2GRAY); return;

						case 4:
							Cv2.CvtColor(mat, mat, ColorConversionCodes.BGRA2GRAY); return;
					}
					break;
				case 3:
					switch (ChannelNum)
					{
						case 1:
							Cv2.CvtColor(mat, mat, ColorConversionCodes.GRAY2BGR); return;

						case 4:
							Cv2.CvtColor(mat, mat, ColorConversionCodes.BGRA2BGR); return;
					}
					break;
				case 4:
					switch (ChannelNum)
					{
						case 1:
							Cv2.CvtColor(mat, mat, ColorConversionCodes.GRAY2BGRA); return;

						case 3:
							Cv2.CvtColor(mat, mat, ColorConversionCodes.BGR2BGRA); return;
					}
					break;
				default:
					break;
			}
		}

		public override void Resize(int width, int height, ResizeMode resizeMode = ResizeMode.Linear)
		{
			if (width <= 0)
			{
				throw new ArgumentOutOfRangeException($"{nameof(width)} = {width}");
			}
			if (height <= 0)
			{
				throw new ArgumentOutOfRangeException($"{nameof(height)} = {height}");
			}

			Mat mat = null;
			Mat mat2 = null;
			try
			{
				// Resize returns a new Mat, which is swapped in; the old Mat is disposed in
				// finally, and on failure mat2 is still null, so this.mat is kept.
				mat = this.mat.Resize(new OpenCvSharp.Size(width, height), 0.0, 0.0, ToInterpolationFlags(resizeMode));
				mat2 = this.mat;
				this.mat = mat;
				mat = null;
			}
			catch (Exception exception)
			{
				LogManager.Logger.Error($"Failed to {nameof(Resize)}.", exception);
				mat?.Dispose();
				throw;
			}
			finally
			{
				mat2?.Dispose();
			}
		}

		public override IImage CreateResizedImage(int width, int height, ResizeMode resizeMode = ResizeMode.Linear)
		{
			if (width <= 0)
			{
				throw new ArgumentOutOfRangeException(nameof(width));
			}
			if (height <= 0)
			{
				throw new ArgumentOutOfRangeException(nameof(height));
			}

			Mat mat = null;
			try
			{
				mat = new Mat();
				// The source stays untouched; the result has exactly width x height pixels,
				// whatever the aspect ratio.
				Cv2.Resize(this.mat, mat, new OpenCvSharp.Size(width, height), 0.0, 0.0, ToInterpolationFlags(resizeMode));

				OpenCvImage image = new OpenCvImage(mat);
				mat = null;
				return image;
			}
			catch (Exception exception)
			{
				LogManager.Logger.Error($"Failed to create {nameof(OpenCvImage)} by {nameof(CreateResizedImage)}.", exception);
				mat?.Dispose();

				throw;
			}
		}

		/// <summary>
		/// 補間方法を OpenCV の形式に変換する
		/// </summary>
		/// <param name="resizeMode"></param>
		private static InterpolationFlags ToInterpolationFlags(ResizeMode resizeMode)
		{
			// Any unlisted ResizeMode falls back to linear interpolation.
			switch (resizeMode)
			{
				case ResizeMode.Linear:
					return InterpolationFlags.Linear;

				case ResizeMode.NearestNeighbor:
					return InterpolationFlags.Nearest;

				case ResizeMode.Lanczos:
					return InterpolationFlags.Lanczos4;

				// Area interpolation: a shrunk pixel is the mean of every source pixel it covers.
				case ResizeMode.Normal:
					return InterpolationFlags.Area;

				default:
					return InterpolationFlags.Linear;
			}
		}

		/// <summary>
		/// ガンマ画像を作成して返す
		/// </summary>
		/// <returns></returns>
		public override IImage CreateGammaImage(double gamma = 2)
		{
			if (gamma <= 0 || gamma >= 7)
			{
				throw new ArgumentOutOfRangeException(nameof(gamma));
			}

			Mat mat = null;
			try
			{
				mat = new Mat();
				byte[] array = new byte[256];
				// The table maps v to 255*(v/255)^(1/gamma), truncated; with gamma 2, 64 becomes
				// 127, while 0 and 255 stay fixed.
				double num = 1.0 / gamma;
				for (int i = 0; i < 256; i++)
				{
					array[i] = (byte)(Math.Pow(i * 0.0039215686274509803, num) * 255.0);
				}

				// LUT looks up every 8-bit channel value through the table into the new Mat.
				Cv2.LUT(this.mat, array, mat);

				OpenCvImage result = new OpenCvImage(mat);
				mat = null;
				return result;
			}
			catch (Exception exception)
			{
				LogManager.Logger.Error($"Failed to create {nameof(OpenCvImage)} by {nameof(CreateGammaImage)}.", exception);
				mat?.Dispose();

				throw;
			}
		}

		/// <summary>
		/// ガンマ変換を行う
		/// </summary>
		/// <param name="gamma"></param>
		public override void GammaImage(double gamma = 2.0)
		{
			if (gamma <= 0 || gamma >= 7)
			{
				throw new ArgumentOutOfRangeException(nameof(gamma));
			}

			try
			{
				byte[] array = new byte[256];
				double num = 1.0 / gamma;
				for (int i = 0; i < array.Length; i++)
				{
					array[i] = (byte)(Math.Pow(i * 0.0039215686274509803, num) * 255.0); // ガンマ画像参照テーブル作成
				}

				// The lookup runs in place, overwriting this image's pixels.
				Cv2.LUT(mat, array, mat);
			}
			catch (Exception exception)
			{
				LogManager.Logger.Error($"Failed to {nameof(GammaImage)}.", exception);

				throw;
			}
		}

		/// <summary>
		/// 強調画像を返す
		/// </summary>
		/// <returns></returns>
		public override IImage CreateCLAHEImage(int tileScale = 32, int clipLimit = 2)
		{
			if (tileScale < 1)
			{
				throw new ArgumentOutOfRangeException(nameof(tileScale));
			}
			if (clipLimit < 1)
			{
				throw new ArgumentOutOfRangeException(nameof(clipLimit));
			}

			// Tile size is the shorter side divided by tileScale; a 480x640 image with tileScale
			// 32 gives 15x15 tiles.
			int num = Math.Min(Width, Height) / tileScale;
			// At one pixel per tile or less, an unprocessed copy is returned.
			if (num <= 1)
			{
				return new OpenCvImage(this.mat.Clone());
			}

			Mat mat = new Mat();
			try
			{
				OpenCvSharp.Size tileSize = new OpenCvSharp.Size(num, num); // 15 x 15 など
				using (CLAHE cLAHE = Cv2.CreateCLAHE(clipLimit, tileSize))
				{
					// For channel counts other than 1, 3 and 4, nothing is applied and the
					// returned image wraps the empty Mat.
					switch (ChannelNum)
					{
						case 1:
							cLAHE.Apply(this.mat, mat);
							break;

						case 3:
						case 4:
							Mat[] array = null;
							try
							{
								// Each plane is equalised separately in place, then merged back;
								// the split planes are disposed in finally.
								array = this.mat.Split();
								foreach (Mat mat2 in array)
								{
									cLAHE.Apply(mat2, mat2);
								}

								Cv2.Merge(array, mat);
							}
							finally
							{
								if (array != null && array.Any())
								{
									foreach (Mat mat3 in array)
									{
										mat3.Dispose();
									}
								}
							}
							break;
					}

					return new OpenCvImage(mat);
				}
			}
			catch (Exception exception)
			{
				LogManager.Logger.Error($"Failed to {nameof(CreateCLAHEImage)}.", exception);
				mat.Dispose();
				throw;
			}
		}

		/// <summary>
		/// ヒートマップ画像を作成して返す
		/// </summary>
		/// <returns></returns>
		public override IImage CreateHeatmapImage()
		{
			Mat mat = null;
			try
			{
				mat = new Mat();
				// The input is read as single-channel gray; the JET colour map then turns low
				// values blue and high values red.
				Cv2.CvtColor(this.mat, mat, ColorConversionCodes.GRAY2BGR);
				Cv2.ApplyColorMap(mat, mat, ColormapTypes.Jet);

				OpenCvImage result = new OpenCvImage(mat);
				mat = null;
				return result;
			}
			catch (Exception exception)
			{
				LogManager.Logger.Error($"Failed to create {nameof(OpenCvImage)} by {nameof(CreateHeatmapImage)}.", exception);
				mat?.Dispose();

				throw;
			}
		}

		/// <summary>
		/// ヒートマップ画像を作成して返す
		/// </summary>
		/// <returns></returns>
		public override IImage CreateHeatmapImage(double threshold, bool addMask, out IList<IBlob> blobs)
		{
			if (threshold > 1 || threshold < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(threshold));
			}

			// 二値画像とブロブ一覧を生成
			blobs = GetConnectedComponetBlobs(threshold); // src

			// Blobs are produced in both branches; without addMask, the plain heatmap is returned.
			if (!addMask)
			{
				return CreateHeatmapImage(); // dest
			}

			// The heatmap and the thresholded mask are temporaries, disposed after
			// CreateAlphaImage builds the result from them.
			using (IImage heatmapImage = CreateHeatmapImage()) // dest
			using (IImage thresholdedImage = CreateThresholdedImage(threshold, inverse: false)) // src
			{
				// 適用 (ヒートマップ指定の場所を任意(>= threshold)の色変換)
				return heatmapImage.CreateAlphaImage(thresholdedImage);
			}
		}

		#endregion

		#region Methods -----------------------------------------------------

		/// <summary>
		/// 左上、右上、右下、左下の順を返す
		/// </summary>
		/// <param name="points"></param>
		/// <returns></returns>
		private static List<Point2f> OrderCornersClockwise(IReadOnlyCollection<Point2f> points)
		{
			// 左上、右上、右下、左下
			Point2f center = new Point2f(points.Average(x => x.X), points.Average(x => x.Y));
			// Points are sorted by descending atan2(dx, dy) around their centroid; for corners
			// (0,0),(10,0),(10,10),(0,10) with centre (5,5), the order is
			// (10,0),(10,10),(0,10),(0,0), and the picks below give top-left, top-right,
			// bottom-right, bottom-left with y pointing down. Indexing 0 to 3 needs at least four
			// points.
			List<Point2f> sorted = points
				.Select(x => new { point = x, center })
				.Select(x => new { pair = x, angle = Math.Atan2(x.point.X - x.center.X, x.point.Y - x.center.Y) })
				.Select(x => Tuple.Create(x.angle, x.pair.point))
				.ToList()
				.OrderByDescending(x => x.Item1)
				.Select(x => x.Item2)
				.ToList();
			return new List<Point2f>() { sorted[3], sorted[0], sorted[1], sorted[2] };
		}

		/// <summary>
		/// Perspective Transform Matrix を回転矩形から作成して返す
		/// </summary>
		/// <param name="corners"></param>
		/// <returns></returns>
		private static Mat GetRectifyingTransform(IEnumerable<Point2f> corners)
		{
			var points = corners.ToList();
			// Repeating the first corner gives five points, which both the bounding rectangle and
			// the transform receive.
			points.Add(new Point2f(points[0].X, points[0].Y)); // 始点で閉じるため
			Rect boundingRect = Cv2.BoundingRect(points);

			// Each corner maps to the matching corner of the axis-aligned bounding rectangle, in
			// the top-left, top-right, bottom-right, bottom-left order; the closing point maps
			// back to the top-left.
			var destPoints = new List<Point2f>()
			{
				new Point2f(boundingRect.X, boundingRect.Y),
				new Point2f(boundingRect.X + boundingRect.Width, boundingRect.Y),
				new Point2f(boundingRect.X + boundingRect.Width, boundingRect.Y + boundingRect.Height),
				new Point2f(boundingRect.X, boundingRect.Y + boundingRect.Height),
				new Point2f(boundingRect.X, boundingRect.Y),
			};

			return Cv2.GetPerspectiveTransform(points, destPoints);
		}

		#endregion
	}
}
