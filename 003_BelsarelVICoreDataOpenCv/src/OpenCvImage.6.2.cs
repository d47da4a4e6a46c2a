/*
 * Extends the OpenCV-backed image wrapper with drawing, statistics, encoding, colour conversion
 * and feature extraction, each working on the Mat held in the mat field. Methods that change the
 * image in place (CopyMakeBorder, LUT, DrawVerticalLine, To8BitImage) overwrite that Mat, while
 * the Create methods and the static YUV and Bayer converters build a new Mat and give it to a new
 * OpenCvImage. Most public methods log any exception under their own name through LogManager and
 * rethrow it unchanged, and several dispose a partly built Mat first. Private helpers translate
 * this library's border, detector and colour values into OpenCvSharp values, and HsvToColor
 * supplies the rainbow colours for the hue histogram.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using Belsarel.VI.Core.Logging;
using OpenCvSharp;
using OpenCvSharp.Extensions;

namespace Belsarel.VI.Core.Data.OpenCv
{
    /// <summary>
    ///     OpenCV のラッパーを使用した、画像を表すクラスです。
    /// </summary>
    public partial class OpenCvImage : Image
    {
        /// <summary>
        ///     指定した背景色でヒストグラム画像を生成します。
        /// </summary>
        /// <param name="backgroundColor">背景色。</param>
        /// <returns>生成したヒストグラム画像。</returns>
        /// <exception cref="InvalidOperationException">未知のエラー。</exception>
        public override IImage CreateHueHistogramImage(
            Color backgroundColor)
        {
            // The histogram is read as a single column of bins, so its row count becomes both the
            // width and the height of the square output. Its largest bin sets the vertical scale,
            // and dividing by max + 1 keeps every bar below the full height. For 180 bins with a
            // peak of 900, rateHeight is 180 / 901, about 0.2.
            this.mat.MinMaxLoc(out _, out double max);
            var width = this.mat.Rows;
            var height = width;
            var rateHeight = (double)height / (max + 1);
            var colorBg = ToScalar(backgroundColor);

            Mat mat = null;
            try
            {
                var depth = this.mat.Depth();
                // The canvas is always 8-bit 3-channel and filled with the background colour in
                // BGR order, whatever the depth of the histogram data.
                mat = new Mat(height, width, MatType.CV_8UC3, colorBg);
                // Column x gets hue x / width. Because x stays below width, the hue stays below 1,
                // so HsvToColor never reaches the sector it rejects.
                var unitRate = 1d / width;
                // The cases differ only in the element type used to read a bin. The hue and bar
                // logic is the same in each, so a change to one case must be copied to all seven.
                switch (depth)
                {
                    case MatType.CV_8U:

                        for (var x = 0; x < width; x++)
                        {
                            // Full saturation and value give the pure hue for this column. It is
                            // reordered to BGR for the Vec3b written into the canvas.
                            var color = HsvToColor(x * unitRate, 1, 1);
                            var vec = new Vec3b(color.B, color.G, color.R);
                            // The scaled bin value is truncated to an int. The loop then paints
                            // upward from row height - 1, and because it starts at 1 a bar of freq
                            // paints freq - 1 pixels. With height 180 and a bin of 450 scaled to
                            // 89.9, freq is 89 and rows 179 down to 92 are filled.
                            var freq = (int)(this.mat.At<byte>(x) * rateHeight);
                            for (var i = 1; i < freq; i++)
                            {
                                mat.Set(height - i, x, vec);
                            }
                        }

                        break;

                    case MatType.CV_8S:

                        for (var x = 0; x < width; x++)
                        {
                            var color = HsvToColor(x * unitRate, 1, 1);
                            var vec = new Vec3b(color.B, color.G, color.R);
                            var freq = (int)(this.mat.At<sbyte>(x) * rateHeight);
                            for (var i = 1; i < freq; i++)
                            {
                                mat.Set(height - i, x, vec);
                            }
                        }

                        break;

                    case MatType.CV_16U:

                        for (var x = 0; x < width; x++)
                        {
                            var color = HsvToColor(x * unitRate, 1, 1);
                            var vec = new Vec3b(color.B, color.G, color.R);
                            var freq = (int)(this.mat.At<ushort>(x) * rateHeight);
                            for (var i = 1; i < freq; i++)
                            {
                                mat.Set(height - i, x, vec);
                            }
                        }

                        break;

                    case MatType.CV_16S:

                        for (var x = 0; x < width; x++)
                        {
                            var color = HsvToColor(x * unitRate, 1, 1);
                            var vec = new Vec3b(color.B, color.G, color.R);
                            var freq = (int)(this.mat.At<short>(x) * rateHeight);
                            for (var i = 1; i < freq; i++)
                            {
                                mat.Set(height - i, x, vec);
                            }
                        }

                        break;

                    case MatType.CV_32S:

                        for (var x = 0; x < width; x++)
                        {
                            var color = HsvToColor(x * unitRate, 1, 1);
                            var vec = new Vec3b(color.B, color.G, color.R);
                            var freq = (int)(this.mat.At<int>(x) * rateHeight);
                            for (var i = 1; i < freq; i++)
                            {
                                mat.Set(height - i, x, vec);
                            }
                        }

                        break;

                    case MatType.CV_32F:

                        for (var x = 0; x < width; x++)
                        {
                            var color = HsvToColor(x * unitRate, 1, 1);
                            var vec = new Vec3b(color.B, color.G, color.R);
                            var freq = (int)(this.mat.At<float>(x) * rateHeight);
                            for (var i = 1; i < freq; i++)
                            {
                                mat.Set(height - i, x, vec);
                            }
                        }

                        break;

                    case MatType.CV_64F:

                        for (var x = 0; x < width; x++)
                        {
                            var color = HsvToColor(x * unitRate, 1, 1);
                            var vec = new Vec3b(color.B, color.G, color.R);
                            var freq = (int)(this.mat.At<double>(x) * rateHeight);
                            for (var i = 1; i < freq; i++)
                            {
                                mat.Set(height - i, x, vec);
                            }
                        }

                        break;

                    default:
                        // Any other depth has no reader here, so the method throws and the catch
                        // below disposes the canvas.
                        throw new InvalidOperationException();
                }
            }
            catch (Exception ex)
            {
                // The canvas is disposed before the rethrow because no OpenCvImage has taken it
                // yet.
                LogManager.Logger.Error(nameof(this.CreateHueHistogramImage), ex);
                mat?.Dispose();
                throw;
            }

            // On success the new image wraps the canvas Mat directly.
            return new OpenCvImage(mat);
        }

        /// <summary>
        ///     境界の拡張方法を OpenCvSharp の <see cref="BorderTypes" /> へ変換します。
        /// </summary>
        /// <param name="borderType">境界の拡張方法。</param>
        /// <returns>変換した <see cref="BorderTypes" />。</returns>
        /// <exception cref="ArgumentOutOfRangeException">未知の指定。</exception>
        private static BorderTypes ToCvBorderType(BorderType borderType)
        {
            // Maps each border kind to the OpenCvSharp value of the same meaning. Any other value,
            // such as an out-of-range cast, throws ArgumentOutOfRangeException.
            switch (borderType)
            {
                case BorderType.Constant:
                    return BorderTypes.Constant;
                case BorderType.Replicate:
                    return BorderTypes.Replicate;
                case BorderType.Reflect:
                    return BorderTypes.Reflect;
                case BorderType.Wrap:
                    return BorderTypes.Wrap;
                case BorderType.Reflect101:
                    return BorderTypes.Reflect101;
                case BorderType.Transparent:
                    return BorderTypes.Transparent;
                case BorderType.Default:
                    return BorderTypes.Default;
                default:
                    throw new ArgumentOutOfRangeException(nameof(borderType), borderType, null);
            }
        }

        /// <summary>
        ///     画像の指定した方向に境界を拡張します。
        /// </summary>
        /// <param name="top">上方向の拡張幅。</param>
        /// <param name="bottom">下方向の拡張幅。</param>
        /// <param name="left">左方向の拡張幅。</param>
        /// <param name="right">右方向の拡張幅。</param>
        /// <param name="borderType">境界の拡張方法。</param>
        /// <param name="color">境界色。</param>
        public override void CopyMakeBorder(
            int top,
            int bottom,
            int left,
            int right,
            BorderType borderType,
            Color? color = null)
        {
            try
            {
                // The conversion runs inside the try, so an unknown border kind is logged before
                // it propagates.
                var borderTypes = ToCvBorderType(borderType);
                // A colour is converted to BGRA order only when one is given. Otherwise null is
                // passed through as the border value.
                Scalar? colorScalar = null;
                if (color != null)
                {
                    colorScalar = ToScalar(color.Value);
                }

                // Source and destination are the same Mat, so the image is replaced by a larger
                // one. Width grows by left + right and height by top + bottom: a 640x480 image
                // with 10 on every side becomes 660x500.
                Cv2.CopyMakeBorder(this.mat, this.mat, top, bottom, left, right, borderTypes, colorScalar);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(nameof(this.CopyMakeBorder), ex);
                throw;
            }
        }

        /// <summary>
        ///     ディスクリプタの種類を OpenCvSharp の AKAZEDescriptorType へ変換します。
        /// </summary>
        /// <param name="descriptorType">AKAZEDescriptorType。</param>
        /// <returns>変換した AKAZEDescriptorType。</returns>
        /// <exception cref="ArgumentOutOfRangeException">未知の指定。</exception>
        private static OpenCvSharp.AKAZEDescriptorType ToCvAkazeDescriptorType(
            AKAZEDescriptorType descriptorType)
        {
            // Maps the four descriptor kinds one to one onto OpenCvSharp's names. Anything else
            // throws.
            switch (descriptorType)
            {
                case AKAZEDescriptorType.KAZE:
                    return OpenCvSharp.AKAZEDescriptorType.KAZE;
                case AKAZEDescriptorType.KAZE_UPRIGHT:
                    return OpenCvSharp.AKAZEDescriptorType.KAZEUpright;
                case AKAZEDescriptorType.MLDB:
                    return OpenCvSharp.AKAZEDescriptorType.MLDB;
                case AKAZEDescriptorType.MLDB_UPRIGHT:
                    return OpenCvSharp.AKAZEDescriptorType.MLDBUpright;
                default:
                    throw new ArgumentOutOfRangeException(nameof(descriptorType), descriptorType, null);
            }
        }

        /// <summary>
        ///     非線形拡散フィルタリングのタイプを OpenCvSharp の KAZEDiffusivityType へ変換します。
        /// </summary>
        /// <param name="diffusivity">KAZEDiffusivityType。</param>
        /// <returns>変換した KAZEDiffusivityType。</returns>
        /// <exception cref="ArgumentOutOfRangeException">未知の指定。</exception>
        private static OpenCvSharp.KAZEDiffusivityType ToCvKazeDiffusivityType(
            KAZEDiffusivityType diffusivity)
        {
            // Maps the four diffusivity kinds one to one onto OpenCvSharp's prefixed names.
            // Anything else throws.
            switch (diffusivity)
            {
                case KAZEDiffusivityType.PM_G1:
                    return OpenCvSharp.KAZEDiffusivityType.DiffPmG1;
                case KAZEDiffusivityType.PM_G2:
                    return OpenCvSharp.KAZEDiffusivityType.DiffPmG2;
                case KAZEDiffusivityType.Weickert:
                    return OpenCvSharp.KAZEDiffusivityType.DiffWeickert;
                case KAZEDiffusivityType.Charbonnier:
                    return OpenCvSharp.KAZEDiffusivityType.DiffCharbonnier;
                default:
                    throw new ArgumentOutOfRangeException(nameof(diffusivity), diffusivity, null);
            }
        }

        /// <summary>
        ///     スコアの種類を OpenCvSharp の ORBScoreType へ変換します。
        /// </summary>
        /// <param name="scoreType">ORBScoreType。</param>
        /// <returns>変換した ORBScoreType。</returns>
        /// <exception cref="ArgumentOutOfRangeException">未知の指定。</exception>
        private static OpenCvSharp.ORBScoreType ToCvOrbScoreType(
            ORBScoreType scoreType)
        {
            // Only Harris and FAST are mapped. Any other value throws.
            switch (scoreType)
            {
                case ORBScoreType.Harris:
                    return OpenCvSharp.ORBScoreType.Harris;
                case ORBScoreType.Fast:
                    return OpenCvSharp.ORBScoreType.Fast;
                default:
                    throw new ArgumentOutOfRangeException(nameof(scoreType), scoreType, null);
            }
        }

        /// <summary>
        ///     このインスタンスから、局所特徴ベクトル、鍵点、及び画像から特徴フィルタ、ディスクリプタを抽出したインスタンスを生成します。
        /// </summary>
        /// <param name="boundingBox">特徴を抽出した領域。null の場合は画像全体。</param>
        /// <param name="maskImage">このインスタンスの画像のマスク。</param>
        /// <param name="descriptorType">ディスクリプタの種類。</param>
        /// <param name="descriptorSize">ディスクリプタのビット数。値を変更すると、ビット数が変わります。 0 にすると、ビット数は <paramref name="descriptorType" /> に割り当てられた値と同じになります。</param>
        /// <param name="descriptorChannels">ディスクリプタに対応するチャネル数。</param>
        /// <param name="threshold">鍵点の検出閾値。値が小さくなるほど検出数が増えます。 KAZE および AKAZE にのみ作用します。</param>
        /// <param name="nOctaves">画像の最大オクターブの数。 KAZE および AKAZE にのみ作用します。</param>
        /// <param name="nOctaveLayers">1 オクターブあたりのサブレベルである、オクターブの数。 KAZE および AKAZE にのみ作用します。</param>
        /// <param name="diffusivity">非線形拡散フィルタリングのタイプ。 KAZE および AKAZE にのみ作用します。</param>
        /// <returns>指定した検出器から検出した結果を持つインスタンス。</returns>
        /// <exception cref="ArgumentOutOfRangeException">未知の指定。</exception>
        public override IFeatureDescriptor CreateAKAZEFeatureDescriptor(
            IBoundingBox boundingBox = null,
            IImage maskImage = null,
            AKAZEDescriptorType descriptorType = AKAZEDescriptorType.MLDB,
            int descriptorSize = 0,
            int descriptorChannels = 3,
            float threshold = 0.001f,
            int nOctaves = 4,
            int nOctaveLayers = 4,
            KAZEDiffusivityType diffusivity = KAZEDiffusivityType.PM_G2)
        {
            Mat descriptors = null;
            try
            {
                // Only an OpenCvImage mask is used. A null mask, or a mask of any other IImage
                // type, leaves maskMat null, so detection covers the whole image.
                Mat maskMat = null;
                if (maskImage is OpenCvImage maskImageImpl)
                {
                    maskMat = maskImageImpl.mat;
                }

                // The descriptor Mat is created before the detector so that the catch block can
                // dispose it if a later step fails.
                descriptors = new Mat();
                // The enum conversions can throw for unknown values, and that also goes through
                // the logging catch.
                var descriptorTypeImpl = ToCvAkazeDescriptorType(descriptorType);
                var diffusivityImpl = ToCvKazeDiffusivityType(diffusivity);
                // The detector is disposed when the method exits. The descriptor Mat and key
                // points are passed on to the returned object.
                using var akaze = AKAZE.Create(
                    descriptorTypeImpl,
                    descriptorSize,
                    descriptorChannels,
                    threshold,
                    nOctaves,
                    nOctaveLayers,
                    diffusivityImpl);
                // The final false means key points are detected here rather than supplied by the
                // caller. Descriptors are written into the Mat made above.
                akaze.DetectAndCompute(this.mat, maskMat, out var keyPoints, descriptors, false);

                // Without a bounding box, the result is tagged with a rectangle covering the whole
                // image at angle 0.
                return new OpenCvFeatureDescriptor(
                    FeatureDescriptorType.Akaze,
                    keyPoints,
                    descriptors,
                    boundingBox ?? new BoundingBox {Rect = new Rectangle(0, 0, this.Width, this.Height), Angle = 0});
            }
            catch (Exception ex)
            {
                // The descriptor Mat is disposed only on failure, since on success it has been
                // handed to the returned descriptor.
                LogManager.Logger.Error(nameof(this.CreateAKAZEFeatureDescriptor), ex);
                descriptors?.Dispose();
                throw;
            }
        }

        /// <summary>
        ///     このインスタンスから ORB を使用して、局所特徴ベクトル、鍵点、及び画像から特徴フィルタ、ディスクリプタを抽出したインスタンスを生成します。
        /// </summary>
        /// <param name="boundingBox">特徴を抽出した領域。null の場合は画像全体。</param>
        /// <param name="maskImage">このインスタンスの画像のマスク。</param>
        /// <param name="nFeatures">作成時に保持する特徴の最大値。</param>
        /// <param name="scaleFactor">画像をインクリメンタルに縮小するときに使用される係数。</param>
        /// <param name="nLevels">ピラミッドの層の数。</param>
        /// <param name="edgeThreshold">検出で無視された周囲の画像の端のサイズ。この値は PatchSize とおおよそ一致するはずです。</param>
        /// <param name="firstLevel">ピラミッドの最初のレベルを示すパラメータ。</param>
        /// <param name="wtaK">各基本特徴ベクトル要素を計算するために使用される点の数を指定するパラメータ。</param>
        /// <param name="scoreType">スコアの計算に使用。</param>
        /// <param name="patchSize">PatchSize。</param>
        /// <param name="fastThreshold">FAST 検出器のしきい値。</param>
        /// <returns>ORB を使用して抽出したインスタンス。</returns>
        /// <exception cref="ArgumentOutOfRangeException">未知の指定。</exception>
        public override IFeatureDescriptor CreateORBFeatureDescriptor(
            IBoundingBox boundingBox = null,
            IImage maskImage = null,
            int nFeatures = 500,
            float scaleFactor = 1.2f,
            int nLevels = 8,
            int edgeThreshold = 31,
            int firstLevel = 0,
            int wtaK = 2,
            ORBScoreType scoreType = ORBScoreType.Harris,
            int patchSize = 31,
            int fastThreshold = 20)
        {
            Mat descriptors = null;
            try
            {
                // As with AKAZE, a mask counts only when it is an OpenCvImage. Otherwise ORB
                // searches the full image.
                Mat maskMat = null;
                if (maskImage is OpenCvImage maskImageImpl)
                {
                    maskMat = maskImageImpl.mat;
                }

                // Created before the detector so the catch can dispose it if the score conversion
                // or detection throws.
                descriptors = new Mat();
                var scoreTypeImpl = ToCvOrbScoreType(scoreType);
                // The detector lives only for this call. Its parameters are passed straight
                // through in OpenCvSharp's order.
                using var orb = ORB.Create(
                    nFeatures,
                    scaleFactor,
                    nLevels,
                    edgeThreshold,
                    firstLevel,
                    wtaK,
                    scoreTypeImpl,
                    patchSize,
                    fastThreshold);
                // Detection and description run in one pass, filling keyPoints and the descriptor
                // Mat.
                orb.DetectAndCompute(this.mat, maskMat, out var keyPoints, descriptors, false);

                // The result keeps the ORB tag, and the full image rectangle is used when no
                // bounding box is given.
                return new OpenCvFeatureDescriptor(
                    FeatureDescriptorType.ORB,
                    keyPoints,
                    descriptors,
                    boundingBox ?? new BoundingBox {Rect = new Rectangle(0, 0, this.Width, this.Height), Angle = 0});
            }
            catch (Exception ex)
            {
                // The descriptor Mat is disposed only on failure, since the returned object
                // received it on success.
                LogManager.Logger.Error(nameof(this.CreateORBFeatureDescriptor), ex);
                descriptors?.Dispose();
                throw;
            }
        }

        /// <summary>
        ///     このインスタンスから SIFT を使用して、局所特徴ベクトル、鍵点、及び画像から特徴フィルタ、ディスクリプタを抽出したインスタンスを生成します。
        /// </summary>
        /// <param name="boundingBox">特徴を抽出した領域。null の場合は画像全体。</param>
        /// <param name="maskImage">このインスタンスの画像のマスク。</param>
        /// <param name="nFeatures">作成時に保持する特徴の最大値。</param>
        /// <param name="nOctaveLayers">計算する画像ピラミッドの階層数を設定します。この値が大きくなると、細かい特徴点が抽出されます。</param>
        /// <param name="contrastThreshold">特徴点検出しやすさを調節するコントラスト閾値。この値が小さくなると、それだけ弱い特徴点も抽出されるようになります。</param>
        /// <param name="edgeThreshold">エッジだけによる特徴点を排除する際のエッジ閾値。この値が大きくなると特徴点として例外エッジも検出するようになります。</param>
        /// <param name="sigma">取得オクターブの0の画像でのガウシアンフィルターのシグマ。</param>
        /// <returns>SIFT を使用して抽出したインスタンス。</returns>
        /// <exception cref="ArgumentOutOfRangeException">未知の指定。</exception>
        public override IFeatureDescriptor CreateSIFTFeatureDescriptor(
            IBoundingBox boundingBox = null,
            IImage maskImage = null,
            int nFeatures = 0,
            int nOctaveLayers = 3,
            double contrastThreshold = 0.04,
            double edgeThreshold = 10.0,
            double sigma = 1.6)
        {
            Mat descriptors = null;
            try
            {
                // Any mask that is not an OpenCvImage is ignored, giving a whole-image search.
                Mat maskMat = null;
                if (maskImage is OpenCvImage maskImageImpl)
                {
                    maskMat = maskImageImpl.mat;
                }

                // Made before SIFT is created so the catch can dispose it on failure.
                descriptors = new Mat();
                // The detector is disposed on exit. With nFeatures 0, the count is left to the
                // detector.
                using var sift = OpenCvSharp.Features2D.SIFT.Create(
                    nFeatures,
                    nOctaveLayers,
                    contrastThreshold,
                    edgeThreshold,
                    sigma);
                // One pass both detects key points and writes their descriptors into the prepared
                // Mat.
                sift.DetectAndCompute(this.mat, maskMat, out var keyPoints, descriptors, false);

                // The result is tagged as SIFT, and the full image rectangle is used when
                // boundingBox is null.
                return new OpenCvFeatureDescriptor(
                    FeatureDescriptorType.Sift,
                    keyPoints,
                    descriptors,
                    boundingBox ?? new BoundingBox {Rect = new Rectangle(0, 0, this.Width, this.Height), Angle = 0});
            }
            catch (Exception ex)
            {
                // The descriptor Mat is freed only here on failure, since the result took it on
                // success.
                LogManager.Logger.Error(nameof(this.CreateSIFTFeatureDescriptor), ex);
                descriptors?.Dispose();
                throw;
            }
        }

        /// <summary>
        ///     HSB 値から RGB 値を取得します。
        /// </summary>
        /// <param name="h">Hue。</param>
        /// <param name="s">Saturation。</param>
        /// <param name="v">Value。</param>
        /// <returns>RGB 値。</returns>
        /// <exception cref="IndexOutOfRangeException">色相が範囲外の場合。</exception>
        private static Color HsvToColor(double h, double s, double v)
        {
            // ReSharper disable once JoinDeclarationAndInitializer
            double r;
            // ReSharper disable once JoinDeclarationAndInitializer
            double g;
            // ReSharper disable once JoinDeclarationAndInitializer
            double b;
            // h is a fraction of the colour circle in [0, 1). Multiplying by 6 gives the 60-degree
            // sector in i and the position within it in f. For h = 0.5 with s = v = 1, i is 3 and
            // f is 0, so r = 0, g = 1 and b = 1, which is cyan (0, 255, 255).
            var max = v;
            h *= 6d;
            short i = (short)Math.Floor(h);
            var f = h - i;
            // Each sector sets one channel to max and one to max * (1 - s), and the third ramps
            // with f or 1 - f.
            switch (i)
            {
                case 0:
                    g = max * (1 - (s * (1 - f)));
                    b = max * (1 - s);
                    r = max;
                    break;
                case 1:
                    r = max * (1 - (s * f));
                    b = max * (1 - s);
                    g = max;
                    break;
                case 2:
                    r = max * (1 - s);
                    b = max * (1 - (s * (1 - f)));
                    g = max;
                    break;
                case 3:
                    r = max * (1 - s);
                    g = max * (1 - (s * f));
                    b = max;
                    break;
                case 4:
                    r = max * (1 - (s * (1 - f)));
                    g = max * (1 - s);
                    b = max;
                    break;
                case 5:
                    g = max * (1 - s);
                    b = max * (1 - (s * f));
                    r = max;
                    break;
                default:
                    // A hue of 1 or more gives i = 6, and a negative hue gives i below 0. Both
                    // fall here and throw.
                    throw new IndexOutOfRangeException();
            }

            // Each channel is scaled to 0-255 with midpoint rounding away from zero, so 0.5 * 255
            // = 127.5 becomes 128. s and v must lie in [0, 1] for the values to fit a byte.
            var red = (byte)Math.Round(r * 255, MidpointRounding.AwayFromZero);
            var green = (byte)Math.Round(g * 255, MidpointRounding.AwayFromZero);
            var blue = (byte)Math.Round(b * 255, MidpointRounding.AwayFromZero);
            // Alpha is always fully opaque.
            return Color.FromArgb(255, red, green, blue);
        }

        /// <summary>
        ///     RGB 値から、HSV 値を取得します。
        /// </summary>
        /// <param name="rgb">RGB 値。</param>
        /// <returns>HSV 値。</returns>
        private static Scalar ColorToHsv(Color rgb)
        {
            // maxColor receives the smallest channel and minColor the largest. diff is their
            // difference, from 0 to 255.
            var maxColor = Math.Min(rgb.B, Math.Min(rgb.R, rgb.G));
            var minColor = Math.Max(rgb.B, Math.Max(rgb.R, rgb.G));
            var diff = (byte)(minColor - maxColor);

            double hue = 0;
            // ReSharper disable once JoinDeclarationAndInitializer
            double sat;
            // ReSharper disable once RedundantAssignment
            // ReSharper disable once JoinDeclarationAndInitializer
            double bri;
            // When all three channels are equal the pixel is grey: hue and saturation are 0 and
            // brightness is that channel value, and black returns all zeros.
            if (minColor == maxColor)
            {
                hue = 0;
                if (minColor == 0)
                {
                    bri = sat = 0;
                    return new Scalar(hue, sat, bri);
                }

                sat = 0;
                bri = minColor;
                return new Scalar(hue, sat, bri);
            }

            // Brightness is the largest channel, and saturation is diff relative to it, scaled to
            // 0-255. For R = 255, G = 128, B = 0, diff is 255, saturation is 255, brightness is
            // 255, and the red branch gives hue 60 * 128 / 255, about 30.1.
            bri = minColor;
            sat = (double)diff / minColor * 255;
            // Hue is in degrees from 0 to 360, and the branch follows the largest channel. Ties go
            // to red first, then green, because the checks run in that order.
            if (minColor == rgb.R)
            {
                var hueWork = (double)(rgb.G - rgb.B) / diff;
                hue = 60 * hueWork;
                // In the red branch, B greater than G gives a hue between -60 and 0, which is
                // moved into range by adding 360. The green and blue branches always stay between
                // 60 and 300.
                if (hue < 0)
                {
                    hue += 360;
                }

                return new Scalar(hue, sat, bri);
            }

            if (minColor == rgb.G)
            {
                var hueWork = (double)(rgb.B - rgb.R) / diff;
                hue = (60 * hueWork) + 120;
                if (hue < 0)
                {
                    hue += 360;
                }

                return new Scalar(hue, sat, bri);
            }

            if (minColor == rgb.B)
            {
                var hueWork = (double)(rgb.R - rgb.G) / diff;
                hue = (60 * hueWork) + 240;
                if (hue < 0)
                {
                    hue += 360;
                }

                return new Scalar(hue, sat, bri);
            }

            // This line is reached only if the largest value matched none of the channels, and it
            // always matches one.
            return new Scalar(hue, sat, bri);
        }

        /// <summary>
        ///     このインスタンスの画像から、HSV 色空間で表現された画像を作成します。
        /// </summary>
        /// <returns>生成した HSV 色空間の画像。</returns>
        public override IImage CreateHSVImage()
        {
            try
            {
                // The conversion to HSV takes BGR input, so gray and BGRA sources are first turned
                // into 3-channel BGR. Those intermediate Mats are disposed by using.
                var channel = this.ChannelNum;
                switch (channel)
                {
                    case 1:
                        {
                            using var mat = this.mat.CvtColor(ColorConversionCodes.GRAY2BGR, 3);
                            return new OpenCvImage(mat.CvtColor(ColorConversionCodes.BGR2HSV, 3));
                        }

                    case 3:
                        return new OpenCvImage(this.mat.CvtColor(ColorConversionCodes.BGR2HSV, 3));

                    case 4:
                        {
                            using var mat = this.mat.CvtColor(ColorConversionCodes.BGRA2BGR, 3);
                            return new OpenCvImage(mat.CvtColor(ColorConversionCodes.BGR2HSV, 3));
                        }

                    default:
                        // Any channel count other than 1, 3 or 4 is logged here without an
                        // exception. It is logged again, with the thrown exception, by the catch
                        // below.
                        LogManager.Logger.Error(nameof(this.CreateHSVImage), null);
                        throw new IndexOutOfRangeException();
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(nameof(this.CreateHSVImage), ex);
                throw;
            }
        }

        /// <summary>
        ///     このインスタンスの画像から、ルックアップテーブルで変換した画像を取得します。
        /// </summary>
        /// <param name="table">ルックアップテーブル。</param>
        /// <returns>変換後の画像。</returns>
        public override IImage CreateLUTImage(byte[] table)
        {
            try
            {
                // The new image takes the Mat that LUT returns, and this image is left unchanged.
                // OpenCV's LUT expects a table of 256 entries.
                return new OpenCvImage(this.mat.LUT(table));
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(nameof(this.CreateLUTImage), ex);
                throw;
            }
        }

        /// <summary>
        ///     このインスタンスの画像を、ルックアップテーブルで変換した画像を取得します。
        /// </summary>
        /// <param name="table">ルックアップテーブル。</param>
        public override void LUT(byte[] table)
        {
            try
            {
                // The lookup goes into a temporary and is copied back into the existing mat field,
                // so this instance itself holds the result.
                using var temp = this.mat.LUT(table);
                temp.CopyTo(this.mat);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(nameof(this.LUT), ex);
                throw;
            }
        }

        /// <summary>
        ///     Gets the sum of this image .
        /// </summary>
        /// <returns>The sum.</returns>
        public override double Sum()
        {
            try
            {
                // Only the first channel's total is returned. For a BGR image that is the sum of
                // the blue channel.
                var sum = this.mat.Sum();
                return sum[0];
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(nameof(this.Sum), ex);
                throw;
            }
        }

        /// <summary>
        ///     このインスタンスへ、指定した列へ新しく垂直線を描きます。
        /// </summary>
        /// <param name="col">新しく垂直線を描く列。</param>
        /// <param name="thickness">太さ。</param>
        /// <param name="color">色。</param>
        /// <param name="rate">高さの割合。</param>
        public override void DrawVerticalLine(int col, int thickness, Color color, double rate = 1.0)
        {
            try
            {
                Vec3b vec = new Vec3b(color.B, color.G, color.R);
                // offset is half the thickness rounded down, and the line spans col - offset to
                // col + offset, clipped to the image edges. Thickness 5 gives 5 columns, thickness
                // 4 also gives 5, and thickness 1 gives one.
                var offset = thickness >> 1;
                var minCol = Math.Max(col - offset, 0);
                var maxCol = Math.Min(col + offset, this.Width - 1);
                // rate sets how far down from the top the line reaches. With height 480 and rate
                // 0.5, rows 0 to 239 are painted.
                var maxRow = (int)(this.Height * rate);
                for (var x = minCol; x <= maxCol; x++)
                {
                    for (var y = 0; y < maxRow; y++)
                    {
                        // Each pixel is written as a three-byte BGR value, which fits an 8-bit
                        // 3-channel image.
                        this.mat.Set(y, x, vec);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(nameof(this.DrawVerticalLine), ex);
                throw;
            }
        }

        /// <summary>
        ///     指定した画像同士を垂直方向へ連結します。
        /// </summary>
        /// <param name="images">垂直方向へ連結したい画像のコレクション。</param>
        /// <exception cref="ArgumentNullException"><paramref name="images" /> が null 参照です。</exception>
        /// <returns>垂直方向へ連結した画像。</returns>
        public new static IImage CreateVerticalConcatImage(IEnumerable<IImage> images)
        {
            // The null check sits outside the try, so this exception is thrown without being
            // logged.
            if (images == null)
            {
                throw new ArgumentNullException(nameof(images));
            }

            try
            {
                var dsts = new List<Mat>();
                // Items that are not OpenCvImage are skipped without error, so only OpenCV-backed
                // images are stacked.
                foreach (var image in images)
                {
                    if (image is OpenCvImage imageImpl)
                    {
                        dsts.Add(imageImpl.mat);
                    }
                }

                var result = new Mat();
                // OpenCV's vertical concatenation needs all inputs to share width and type. The
                // combined pixels go into a new Mat, which the returned image wraps.
                Cv2.VConcat(dsts, result);
                return new OpenCvImage(result);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(nameof(CreateVerticalConcatImage), ex);
                throw;
            }
        }

        /// <summary>
        ///     指定した画像同士を水平方向へ連結します。
        /// </summary>
        /// <param name="images">水平方向へ連結したい画像のコレクション。</param>
        /// <exception cref="ArgumentNullException"><paramref name="images" /> が null 参照です。</exception>
        /// <returns>水平方向へ連結した画像。</returns>
        public new static IImage CreateHorizonConcatImage(IEnumerable<IImage> images)
        {
            // The argument check runs before the try, so a null collection is not logged.
            if (images == null)
            {
                throw new ArgumentNullException(nameof(images));
            }

            try
            {
                var dsts = new List<Mat>();
                // Non-OpenCvImage entries are dropped silently, and the rest keep their
                // enumeration order from left to right.
                foreach (var image in images)
                {
                    if (image is OpenCvImage imageImpl)
                    {
                        dsts.Add(imageImpl.mat);
                    }
                }

                var result = new Mat();
                // Horizontal concatenation needs all inputs to share height and type. The result
                // is a fresh Mat wrapped in a new image.
                Cv2.HConcat(dsts, result);
                return new OpenCvImage(result);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(nameof(CreateHorizonConcatImage), ex);
                throw;
            }
        }

        /// <summary>
        ///     このインスタンスのデータをバイト配列へ変換します。
        /// </summary>
        /// <param name="ext">
        ///     新しいバッファ配列を作成する時に使用する拡張子 (拡張子には .bmp, .jpg, .png, .tiff が指定可能)
        /// </param>
        /// <param name="imageQuality">画像の品質。</param>
        /// <returns>このインスタンスの画像のバイト配列。</returns>
        public override byte[] ToBytes(string ext = ".png", int? imageQuality = null)
        {
            // WebP always gets an explicit quality, 95 unless the caller gives one, so
            // imageQuality is valid for WebP too.
            if (IsImageWebPExtensions(ext))
            {
                const int defaultQuality = 95;
                var quality = imageQuality ?? defaultQuality;
                var param = new ImageEncodingParam(ImwriteFlags.WebPQuality, quality);
                return this.mat.ToBytes(ext, param);
            }

            // For other formats a quality is allowed only with a JPEG extension, and any other
            // extension with a quality throws. Without a quality, the encoder's defaults apply.
            if (imageQuality.HasValue)
            {
                if (!IsImageJpegExtensions(ext))
                {
                    throw new ArgumentOutOfRangeException(paramName: nameof(ext));
                }

                var param = new ImageEncodingParam(ImwriteFlags.JpegQuality, imageQuality.Value);
                return this.mat.ToBytes(ext, param);
            }

            return this.mat.ToBytes(ext);
        }

        /// <summary>
        ///     このインスタンスの生データを 8 ビットのバイト配列として取得します。
        /// </summary>
        /// <returns>バイト配列。</returns>
        public override byte[] ToDataBytes()
        {
            // Total counts pixels, so it is multiplied by the channel count to hold every byte.
            var bytes = new byte[this.mat.Total() * this.mat.Channels()];
            // 8-bit data is copied byte for byte. The other listed depths are first stretched into
            // 8 bits.
            switch (this.mat.Depth())
            {
                case MatType.CV_8U:
                    Marshal.Copy(this.mat.Data, bytes, 0, bytes.Length);
                    break;
                case MatType.CV_16U:
                case MatType.CV_8S:
                case MatType.CV_16S:
                case MatType.CV_32S:
                case MatType.CV_32F:
                case MatType.CV_64F:
                {
                    this.mat.MinMaxLoc(out double min, out double max);
                    var range = max - min;
                    // The values are stretched so that min maps to 0 and max to 255. For example,
                    // a range of 1000 to 3000 gives alpha = 0.1275 and beta = -127.5.
                    // A uniform image (range 0) maps to 0.
                    var alpha = range == 0 ? 0 : 255 / range;
                    var beta = -min * alpha;
                    // The conversion goes into a separate Mat, so this image keeps its original
                    // depth.
                    var convert = new Mat();
                    this.mat.ConvertTo(convert, MatType.CV_8U, alpha, beta);
                    Marshal.Copy(convert.Data, bytes, 0, bytes.Length);
                    break;
                }
                default:
                    // Any depth not listed above throws.
                    throw new InvalidOperationException();
            }

            return bytes;
        }

        /// <summary>
        ///     このインスタンスの生データを 8Bit に変換します。
        /// </summary>
        public override void To8BitImage()
        {
            // Unlike ToDataBytes, this replaces the image itself with its stretched 8-bit version.
            // An image that is already 8-bit is left as it is.
            switch (this.mat.Depth())
            {
                case MatType.CV_8U:
                    break;
                case MatType.CV_16U:
                case MatType.CV_8S:
                case MatType.CV_16S:
                case MatType.CV_32S:
                case MatType.CV_32F:
                case MatType.CV_64F:
                {
                    // This is the same min-to-0, max-to-255 stretch as ToDataBytes, applied to
                    // this.mat in place.
                    this.mat.MinMaxLoc(out double min, out double max);
                    var range = max - min;
                    // A uniform image (range 0) maps to 0.
                    var alpha = range == 0 ? 0 : 255 / range;
                    var beta = -min * alpha;
                    this.mat.ConvertTo(this.mat, MatType.CV_8U, alpha, beta);
                    break;
                }
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        ///     このインスタンスをファイルとして保存します。
        /// </summary>
        /// <param name="filePath">画像ファイルを保存する場所のパス。</param>
        /// <param name="jpegImageQuality">JPEG 画像の品質。</param>
        public override void SaveImage(string filePath, int? jpegImageQuality = null)
        {
            try
            {
                // The file extension chooses the encoder in ToBytes. A quality given with an
                // extension other than JPEG or WebP throws there, so no file is written.
                var extension = Path.GetExtension(filePath);
                var buff = this.ToBytes(extension, jpegImageQuality);
                File.WriteAllBytes(filePath, buff);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(nameof(this.SaveImage), ex);
                throw;
            }
        }

        /// <summary>
        ///     画像の画素の最大値を取得します。
        /// </summary>
        /// <param name="mask">画像のマスク。</param>
        /// <returns>画像の画素の最大値。</returns>
        public override double Max(IImage mask = null)
        {
            try
            {
                // A mask that is not an OpenCvImage becomes null, and the whole image is searched.
                // For a multi-channel image, OpenCV's MinMaxLoc requires a single channel.
                var maskImpl = (mask as OpenCvImage)?.mat;
                this.mat.MinMaxLoc(out _, out var max, out _, out _, maskImpl);
                return max;
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(nameof(this.Max), ex);
                throw;
            }
        }

        /// <summary>
        ///     画像の画素の最小値を取得します。
        /// </summary>
        /// <param name="mask">画像のマスク。</param>
        /// <returns>画像の画素の最小値。</returns>
        public override double Min(IImage mask = null)
        {
            try
            {
                // As in Max, a non-OpenCvImage mask becomes null, so no mask is applied.
                var maskImpl = (mask as OpenCvImage)?.mat;
                this.mat.MinMaxLoc(out var min, out _, out _, out _, maskImpl);
                return min;
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(nameof(this.Min), ex);
                throw;
            }
        }

        /// <summary>
        ///     Gets the variation of the pixel values of an image .
        /// </summary>
        /// <param name="mask">Mask of image .</param>
        /// <returns>Variation of the pixel values of an image .</returns>
        public override double Variance(IImage mask = null)
        {
            try
            {
                var maskImpl = (mask as OpenCvImage)?.mat;
                // MeanStdDev fills one mean and one standard deviation per channel. Both Mats are
                // disposed on exit.
                using var mean = new Mat();
                using var dispersion = new Mat();
                this.mat.MeanStdDev(mean, dispersion, maskImpl);
                // The standard deviation of each channel is squared, and the variances averaged.
                Cv2.Pow(dispersion, 2, dispersion);
                // For channel deviations of 2 and 4, the variances are 4 and 16, and the value
                // returned is 10.
                var variance = dispersion.Mean();
                return variance[0];
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(nameof(this.Variance), ex);
                throw;
            }
        }

        /// <summary>
        ///     Gets the median value of an image .
        /// </summary>
        /// <returns>Median value of an image .</returns>
        public override double Median(IImage mask = null)
        {
            try
            {
                // An image with a single element has that element as its median, which Sum
                // returns.
                if (this.DataSize == 1)
                {
                    return this.Sum();
                }

                // half is half the pixel count of the whole image, computed without the mask. A
                // 4x4 image gives 8.
                var half = (this.Width * this.Height) >> 1;
                // The grayscale histogram is built with the same mask and disposed on exit. Its
                // bins are read as floats.
                using var histogram = new GrayscaleHistogram(this, mask);
                // If the histogram has no OpenCvImage for the grayscale entry, the result is 0 rather
                // than an exception.
                if (!(histogram.HistogramDictionary[HistogramColorType.Grayscale] is OpenCvImage histMat))
                {
                    return 0;
                }

                var mat = histMat.mat;
                var med = 0;
                // Bin counts add up until the running total reaches half, and that bin index is
                // the median. For half 8 and bins 3, 4, 5, the totals run 3, 7, 12, so 2 is
                // returned.
                for (var i = 0; i < mat.Rows; ++i)
                {
                    med += (int)mat.At<float>(i);
                    if (med >= half)
                    {
                        return i;
                    }
                }

                // If the running total never reaches half, the result is 0.
                return 0;
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(nameof(this.Median), ex);
                throw;
            }
        }

        /// <summary>
        ///     このインスタンスが全て黒画素で構成されている判定します。
        /// </summary>
        /// <param name="rectangle">判定する領域。null の場合は画像全体。</param>
        /// <returns>オブジェクトが全て黒画素で構成されている場合は true。それ以外の場合は false。</returns>
        public override bool IsAllZero(Rectangle? rectangle = null)
        {
            if (rectangle == null)
            {
                // Exact equality to 0.0 is used on every channel of the sum.
                return this.mat.Sum() == (Scalar)0.0;
            }

            // The rectangle must overlap the image, or an exception is thrown. A rectangle partly
            // outside is clipped, so (90, 70, 20, 20) on a 100x80 image is checked as a 10x10
            // region at (90, 70).
            var rect = rectangle.Value;
            var all = new Rectangle(0, 0, this.Width, this.Height);
            if (!all.IntersectsWith(rect))
            {
                throw new ArgumentOutOfRangeException(nameof(rectangle));
            }

            var x = Math.Max(rect.X, 0);
            var y = Math.Max(rect.Y, 0);
            var right = Math.Min(rect.Right, this.Width);
            var bottom = Math.Min(rect.Bottom, this.Height);
            var width = right - x;
            var height = bottom - y;

            // Indexing with a Rect gives a region of this image. Every channel of its sum must be
            // exactly 0.
            return this.mat[new Rect(x, y, width, height)].Sum() == (Scalar)0.0;
        }

        /// <summary>
        ///     YUYV フォーマットの画像から BGR 画像へ変換したインスタンスを生成します。
        /// </summary>
        /// <param name="width">変換したい画像の幅。</param>
        /// <param name="height">変換したい画像の高さ。</param>
        /// <param name="src">変換したい画像。</param>
        /// <returns>変換した画像。</returns>
        public static OpenCvImage YuyvToBgr(int width, int height, byte[] src)
        {
            // The destination is made before the try so the finally can dispose it if conversion
            // or wrapping fails. Once the OpenCvImage holds it, dst is set to null so the finally
            // leaves it alone.
            Mat dst = new Mat(height, width, MatType.CV_8UC3);
            try
            {
                using Mat temp = Mat.FromPixelData(height, width, MatType.CV_8UC2, src);
                // src is laid out as height rows of width two-byte pixels in YUY2 packing. The
                // temporary Mat over it is disposed on exit.
                Cv2.CvtColor(temp, dst, ColorConversionCodes.YUV2BGR_YUY2);
                OpenCvImage result = new OpenCvImage(dst);
                dst = null;
                return result;
            }
            finally
            {
                dst?.Dispose();
            }
        }

        /// <summary>
        ///     YV12 フォーマットの画像から BGR 画像へ変換したインスタンスを生成します。
        /// </summary>
        /// <param name="width">変換したい画像の幅。</param>
        /// <param name="height">変換したい画像の高さ。</param>
        /// <param name="src">変換したい画像。</param>
        /// <returns>変換した画像。</returns>
        public static OpenCvImage Yv12ToBgr(int width, int height, byte[] src)
        {
            // As in YuyvToBgr, dst either goes to the result or is disposed in the finally.
            Mat dst = new Mat(height, width, MatType.CV_8UC3);
            try
            {
                using Mat temp = Mat.FromPixelData((height * 3) >> 1, width, MatType.CV_8UC1, src);
                // The planar input is one byte per sample over height * 3 / 2 rows: the full-size
                // luma plane followed by the chroma planes. A 640x480 frame spans 720 rows of 640
                // bytes.
                Cv2.CvtColor(temp, dst, ColorConversionCodes.YUV2BGR_YV12);
                OpenCvImage result = new OpenCvImage(dst);
                dst = null;
                return result;
            }
            finally
            {
                dst?.Dispose();
            }
        }

        /// <summary>
        ///     NV12 フォーマットの画像から BGR 画像へ変換したインスタンスを生成します。
        /// </summary>
        /// <param name="width">変換したい画像の幅。</param>
        /// <param name="height">変換したい画像の高さ。</param>
        /// <param name="src">変換したい画像。</param>
        /// <returns>変換した画像。</returns>
        public static OpenCvImage Nv12ToBgr(int width, int height, byte[] src)
        {
            // The same hand-off pattern keeps dst from being freed after the result takes it.
            Mat dst = new Mat(height, width, MatType.CV_8UC3);
            try
            {
                using Mat temp = Mat.FromPixelData((height * 3) >> 1, width, MatType.CV_8UC1, src);
                // NV12 uses the same 1.5x row count, with the luma plane followed by one plane of
                // interleaved chroma.
                Cv2.CvtColor(temp, dst, ColorConversionCodes.YUV2BGR_NV12);
                OpenCvImage result = new OpenCvImage(dst);
                dst = null;
                return result;
            }
            finally
            {
                dst?.Dispose();
            }
        }

        /// <summary>
        ///     Bayer (RG パターン) のデータを RGB データに変換する。
        /// </summary>
        /// <param name="width">変換したい画像の幅。</param>
        /// <param name="height">変換したい画像の高さ。</param>
        /// <param name="src">変換したい画像。</param>
        /// <returns>変換した画像。</returns>
        public static OpenCvImage BayerRgToRgb(int width, int height, byte[] src)
        {
            // The result is allocated first and freed in the finally only if it never reached an
            // OpenCvImage.
            Mat dst = new Mat(height, width, MatType.CV_8UC3);
            try
            {
                using Mat temp = Mat.FromPixelData(height, width, MatType.CV_8UC1, src);
                // The input is one byte per pixel in an RG Bayer mosaic. The output channels are
                // in RGB order, unlike the BGR produced by the other converters here.
                Cv2.CvtColor(temp, dst, ColorConversionCodes.BayerRG2RGB);
                OpenCvImage result = new OpenCvImage(dst);
                dst = null;
                return result;
            }
            finally
            {
                dst?.Dispose();
            }
        }

        /// <summary>
        ///     <see cref="System.Drawing.Color" /> を OpenCV の色情報に変換します。
        /// </summary>
        /// <param name="color">変換したい色へのインスタンス。</param>
        /// <returns>OpenCV 形式へ変換した色。</returns>
        private static Scalar ToScalar(Color color) =>
            new Scalar
            {
                Val0 = color.B,
                Val1 = color.G,
                Val2 = color.R,
                Val3 = color.A,
            };

        /// <summary>
        ///     指定した情報から <see cref="MatType" /> を取得します。
        /// </summary>
        /// <param name="channel">チャンネル数。</param>
        /// <param name="bitCount">ビット数。</param>
        /// <returns>指定したタイプの <see cref="MatType" />。</returns>
        /// <exception cref="NotSupportedException">サポート外のパターン。</exception>
        private static MatType GetMatType(int channel, int bitCount)
        {
            // Only 1 or 3 channels at 8 or 16 bits map to an unsigned type; for example, 3
            // channels at 16 bits gives CV_16UC3. Every other pair, including 4 channels or 32
            // bits, falls through to the exception.
            if (channel == 1)
            {
                switch (bitCount)
                {
                    case 8:
                        return MatType.CV_8UC1;
                    case 16:
                        return MatType.CV_16UC1;
                }
            }

            if (channel == 3)
            {
                switch (bitCount)
                {
                    case 8:
                        return MatType.CV_8UC3;
                    case 16:
                        return MatType.CV_16UC3;
                }
            }

            throw new NotSupportedException("指定したピクセルデータのタイプには対応していません。");
        }
    }
}
