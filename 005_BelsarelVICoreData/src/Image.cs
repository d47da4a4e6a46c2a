using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;

namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// 画像データオブジェクトクラス
    /// </summary>
    public abstract class Image : AnalysisData, IImage
    {
        /// <summary>
        /// サポートしているファイルの拡張子のリスト
        /// </summary>
        private static List<string> _supportedTypes = new List<string>() { "", "", "", "", "", "", "", "", "", "", "", "", "", "" };

        /// <summary>
        /// 指定したファイルがサポートしている拡張子か否かを取得します
        /// </summary>
        /// <returns>サポートしている拡張子の場合<c>true</c></returns>
        public static bool IsSupportedFileType(string filePath)
        {
            // Path.GetExtension returns the extension with its leading dot, or an empty string
            // when the path has none. A null path yields null, and the ToLower call then throws
            // NullReferenceException. Lowering follows the current culture's casing rules, so list
            // entries must be stored in the lowercase, dot-prefixed form this produces, or they
            // will never match.
            var ext = Path.GetExtension(filePath).ToLower(System.Globalization.CultureInfo.CurrentCulture);
            // List<string>.Contains uses default string equality, which is case-sensitive and
            // ordinal. A match therefore depends on ext having been lowercased first.
            return _supportedTypes.Contains(ext);
        }

        /// <summary>
        /// 画像ファイルのフィルタテキスト表記を取得します
        /// </summary>
        public static string SupportedFileTypeFilter
        {
            // The filter string is rebuilt on every read and follows the list order. Entries are
            // not deduplicated, so a repeated extension appears twice.
            get
            {
                var result = "";
                foreach (var ext in _supportedTypes)
                {
                    // Every appended piece starts with "*", so result is non-empty after the first
                    // entry and the separator lands only between entries. For example, entries
                    // ".jpg" and ".png" give "*.jpg;*.png". An empty list gives an empty string.
                    if (!string.IsNullOrEmpty(result))
                        result += ";";
                    // Only "*" is prefixed because entries already carry the dot that
                    // Path.GetExtension includes.
                    result += "*" + ext;
                }

                return result;
            }
        }

        /// <summary>
        /// チャンネル数を取得します
        /// </summary>
        public abstract int ChannelNum { get; }

        /// <summary>
        /// 画像の横幅を取得します
        /// </summary>
        public abstract int Width { get; }

        /// <summary>
        /// 画像の縦幅を取得します
        /// </summary>
        public abstract int Height { get; }

        /// <summary>
        /// 画像のIntPtrを取得します
        /// </summary>
        public abstract IntPtr Data { get; }

        /// <summary>
        /// 画像ピクセルのデータ量を取得します
        /// </summary>
        public abstract int DataSize { get; }

        /// <summary>
        /// 画像ピクセルのデータ量を取得します
        /// </summary>
        public abstract int ElemSize1 { get; }

        /// <summary>
        /// 破棄されているか否かを取得します
        /// </summary>
        private bool _disposedValue;

        /// <summary>
        /// The type tag is set here so every subclass reports DataType.Image without repeating the
        /// assignment. This runs before any derived constructor body.
        /// </summary>
        public Image()
        {
            Type = DataType.Image;
        }

        /// <summary>
        /// The hash covers the encoded bytes from ToBytes with its default ".png" extension, not
        /// raw pixel memory, so it depends on the derived class's encoder. Two images with equal
        /// pixels hash equal only if they encode to identical bytes. It is virtual so a subclass
        /// can hash differently.
        /// </summary>
        public virtual string GetSha256()
        {
            // A new provider is created and disposed on every call, so concurrent calls never
            // share hashing state.
            using (var sha = new SHA256CryptoServiceProvider())
            {
                // ComputeHash throws ArgumentNullException if ToBytes returns null.
                var hashBytes = sha.ComputeHash(ToBytes());
                // BitConverter.ToString gives uppercase hex pairs joined by dashes, for example
                // "1F-A0" for two bytes, which becomes "1FA0". The 32-byte SHA-256 digest
                // therefore ends up as 64 uppercase hex characters.
                return BitConverter.ToString(hashBytes).Replace("-", "");
            }
        }

        /// <summary>
        /// 指定した色要素で分割した画像を取得します
        /// </summary>
        public abstract IList<IImage> Split();

        /// <summary>
        /// 指定した色要素で分割した画像を取得します
        /// </summary>
        public abstract IImage CreateSplitImage(ColorType color);

        /// <summary>
        /// ヒストグラム平坦化した画像を取得します
        /// </summary>
        /// <returns></returns>
        public abstract IImage CreateEqualizeHistGrayImage();

        /// <summary>
        /// ヒストグラム平坦化した画像を取得します
        /// </summary>
        /// <returns></returns>
        public abstract IImage CreateEqualizeHistImage();

        /// <summary>
        /// ヒストグラム平坦化を実行します
        /// </summary>
        public abstract void EqualizeHistImage();

        /// <summary>
        /// 画像を反転したインスタンスを取得します
        /// </summary>
        /// <returns></returns>
        public abstract IImage CreateFlipImage(FlipMode flipMode);

        /// <summary>
        /// ゼロ初期化したインスタンスを作成します
        /// </summary>
        /// <returns></returns>
        public abstract IImage CreateZeroedImage();

        /// <summary>
        /// ゼロ初期化したインスタンスを作成します
        /// </summary>
        /// <returns></returns>
        public abstract IImage CreateZeroedImage(int channels);

        /// <summary>
        /// グレースケール平均化イメージを取得します
        /// </summary>
        /// <returns></returns>
        public abstract IImage CreateGrayMeanImage();

        /// <summary>
        /// 引数の画像と同サイズでゼロフィルの画像を作成します
        /// </summary>
        /// <param name="targetImage">作成元となる画像</param>
        /// <returns>引数の画像と同サイズでゼロフィルの画像</returns>
        public abstract IImage CreateSameShapeImage(IImage targetImage);

        /// <summary>
        /// 複製したインスタンスを返します
        /// </summary>
        /// <returns></returns>
        public abstract IImage Clone();

        /// <summary>
        /// 画像の値の平均を返します
        /// </summary>
        /// <returns>画像の値の平均</returns>
        public abstract int Mean(IImage mask = null);

        /// <summary>
        /// メディアンフィルタを適用します
        /// </summary>
        /// <param name="kernelSize">カーネルサイズ</param>
        public abstract void MedianFilter(int kernelSize = 3);

        /// <summary>
        /// ガウシアンフィルタを適用します
        /// </summary>
        /// <param name="kernelSize">カーネルサイズ</param>
        /// <param name="sigmaX">X軸方向のガウシアン標準偏差</param>
        public abstract void GaussianFilter(int kernelSize = 3, double sigmaX = 1);

        /// <summary>
        /// 移動平均フィルタを適用します
        /// </summary>
        /// <param name="kernelSize">カーネルサイズ</param>
        public abstract void Blur(int kernelSize = 3);

        /// <summary>
        /// バイラテラルフィルタを適用します
        /// </summary>
        /// <param name="d">Filter size (直径)</param>
        /// <param name="sigmaSpace">Filter sigma in the coordinate space. A larger value of the parameter means that farther pixels will influence each other (as long as their colors are close enough; see sigmaColor). When d>0, it specifies the neighborhood size regardless of sigmaSpace. Otherwise, d is proportional to sigmaSpace.</param>
        /// <param name="sigmaColor">Filter sigma in the color space. A larger value of the parameter means that farther colors within the pixel neighborhood will be mixed together, resulting in larger areas of semi-equal color.</param>
        public abstract void BilateralFilter(int d, double sigmaSpace, double sigmaColor);

        /// <summary>
        /// アンシャープマスキングフィルターを適用します
        /// </summary>
        /// <param name="k">係数値</param>
        public abstract void UnSharpMaskingFilter(int k);

        /// <summary>
        /// エッジ検出フィルタ(Sobel)を適用します
        /// </summary>
        /// <param name="xorder">X軸方向の微分次数</param>
        /// <param name="yorder">Y軸方向の微分次数</param>
        /// <param name="kernelSize">カーネルサイズ</param>
        public abstract void SobelFilter( int xorder, int yorder, int kernelSize);

        /// <summary>
        /// エッジ検出フィルタ(Laplacian)を適用します
        /// </summary>
        /// <param name="kernelSize">カーネルサイズ</param>
        public abstract void LaplacianFilter(int kernelSize);

        /// <summary>
        /// プレウィットフィルターを適用します
        /// </summary>
        public abstract void PrewittFilter();

        /// <summary>
        /// 指定した画像を用いたWaterShed法によって形状補正を行います
        /// </summary>
        /// <param name="image">補正するための元となる画像</param>
        /// <param name="upperThreshold">補正核サイズを算出するための上側閾値</param>
        /// <param name="lowerThreshold">補正核サイズを算出するための下側閾値</param>
        public abstract void WaterShedCorrect(IImage image, double upperThreshold, double lowerThreshold);

        /// <summary>
        /// 浮動小数点ビット形式で 1 ピクセル 1 チャンネルの単一 32 ビット浮動小数点形式に変換します
        /// </summary>
        /// <param name="alpha">ガンマ補正アルファ</param>
        /// <param name="beta">ガンマ補正ベータ</param>
        public abstract void ConvertBrightnessAndContrast(double alpha, double beta);

        /// <summary>
        /// X軸方向の二値頻度表を取得します（Int:分類, Int:頻度）
        /// </summary>
        /// <returns>X軸方向の二値頻度表を取得します（Int:分類, Int:頻度）</returns>
        public abstract IList<KeyValuePair<int, int>> GetBinaryFrequencyX(double threshold, Rectangle? rectangle = null);

        /// <summary>
        /// X軸方向のヒストグラムを取得します
        /// </summary>
        /// <returns>X軸方向のヒストグラムを取得します</returns>
        public abstract IList<int> GetHistogramX(Rectangle? rectangle = null);

        /// <summary>
        /// X軸方向のヒストグラムを取得します
        /// </summary>
        /// <returns>X軸方向のヒストグラムを取得します</returns>
        public abstract IList<int> GetBinaryHistogramX(double threshold, Rectangle? rectangle = null);

        /// <summary>
        /// 指定した画像の矩形領域を切り抜きます
        /// </summary>
        /// <param name="x">切り抜く矩形のX座標</param>
        /// <param name="y">切り抜く矩形のY座標</param>
        /// <param name="width">切り抜く矩形の横幅</param>
        /// <param name="height">切り抜く矩形の縦幅</param>
        /// <returns>切り抜いた画像インスタンスを返します</returns>
        public abstract IImage Crop(int x, int y, int width, int height);

        /// <summary>
        /// 指定した画像の矩形領域を切り抜きます
        /// </summary>
        /// <param name="rectangle">切り抜く矩形領域</param>
        /// <returns>切り抜いた画像インスタンスを返します</returns>
        public abstract IImage Crop(Rectangle rectangle);

        /// <summary>
        /// 指定した画像の回転長方形を切り抜きます
        /// </summary>
        /// <param name="x">矩形の中心X座標</param>
        /// <param name="y">矩形の中心Y座標</param>
        /// <param name="width">矩形の横幅</param>
        /// <param name="height">矩形の縦幅</param>
        /// <param name="angle">矩形の角度（Degrees）</param>
        /// <returns>切り抜いた画像インスタンスを返します</returns>
        public abstract IImage CropRotatedRect(int x, int y, int width, int height, double angle);

        /// <summary>
        /// モルフォロジー演算を実行します
        /// </summary>
        /// <param name="morphologyType">モルフォロジー演算種類</param>
        /// <param name="kernelSize">カーネルサイズ</param>
        /// <param name="kernelShape">カーネルの形状</param>
        public abstract void Morphology(MorphologyType morphologyType, int kernelSize = 3, KernelShape kernelShape = KernelShape.Rect, bool autoKernelSizeAdjustment = true);

        /// <summary>
        /// 画像上に矩形を描画します
        /// </summary>
        /// <param name="x">矩形のX座標</param>
        /// <param name="y">矩形のY座標</param>
        /// <param name="width">矩形の横幅</param>
        /// <param name="height">矩形の縦幅</param>
        /// <param name="color">矩形の色</param>
        /// <param name="thickness">矩形の太さ（-1：塗りつぶし）</param>
        /// <param name="margin">矩形拡張のマージン</param>
        /// <param name="fill">矩形を塗りつぶすかどうか</param>
        public abstract void DrawRect(int x, int y, int width, int height, Color color, int thickness, int margin = 0, bool fill = false);

        /// <summary>
        /// 画像上に矩形を描画します
        /// </summary>
        /// <param name="rectangle">矩形の情報</param>
        /// <param name="color">矩形の色</param>
        /// <param name="thickness">矩形の太さ</param>
        /// <param name="margin">マージン</param>
        public abstract void DrawRect(Rectangle rectangle, Color color, int thickness, int margin = 0, bool fill = false);

        /// <summary>
        /// 指定した棒状領域を切り抜きます
        /// </summary>
        /// <param name="boundingBox">ROI情報</param>
        /// <returns>トリミングされた画像</returns>
        public abstract IImage CropRotatedRect(IBoundingBox boundingBox);

        /// <summary>
        /// 画像を90度回転した画像インスタンスを生成します
        /// </summary>
        /// <param name="isRight">本関数の引数が<c>true</c>の場合、時計回りに 90 度回転、<c>false</c>の場合、反時計回りに 90 度回転を行います</param>
        /// <returns>作成された画像</returns>
        public abstract IImage CreateRotated90(bool isRight = true);

        /// <summary>
        /// 回転された画像を貼り付けます
        /// </summary>
        /// <param name="image">貼り付ける画像</param>
        /// <param name="x">貼り付けるX座標</param>
        /// <param name="y">貼り付けるY座標</param>
        /// <param name="angle">回転角度</param>
        public abstract void PasteRotatedImage(IImage image, int x, int y, double angle);

        /// <summary>
        /// 画像を貼り付けます
        /// </summary>
        /// <param name="image">貼り付ける画像</param>
        /// <param name="x">左上のX座標</param>
        /// <param name="y">左上のY座標</param>
        /// <param name="mask">貼り付け用のマスク画像</param>
        public abstract void PasteImage(IImage image, int x, int y);

        /// <summary>
        /// マスク画像の領域に画像を貼り付けます
        /// </summary>
        public abstract void PasteImage(IImage image, IImage mask);

        /// <summary>
        /// 指定した Blob 領域から切り抜いたイメージを取得します
        /// </summary>
        /// <param name="blob">Blob データ</param>
        /// <returns>切り抜いたイメージ</returns>
        public abstract IImage GetBlobImage(IBlob blob);

        /// <summary>
        /// スコアマップから矩形を切り出します
        /// </summary>
        /// <param name="scoreMap">スコアマップ画像</param>
        /// <param name="threshold">二値化閾値</param>
        /// <param name="width">切り出す矩形の幅</param>
        /// <param name="height">切り出す矩形の高さ</param>
        /// <param name="minSize">指定したサイズ以下のBlob情報を無視する</param>
        /// <param name="maxSize">指定したサイズ以上のBlob情報を無視する</param>
        /// <param name="centroid">矩形を生成する際に矩形の中心を図形の重心として定義する</param>
        /// <param name="offsetX">切り出す矩形をシフトするオフセット（X軸方向）</param>
        /// <param name="offsetY">切り出す矩形をシフトするオフセット（Y軸方向）</param>
        /// <param name="minArea">指定したサイズ以下のBlobの面積を無視する</param>
        /// <param name="maxArea">指定したサイズ以上のBlobの面積を無視する</param>
        /// <param name="overlappingLimit">重複度を考慮する場合の下限値</param>
        /// <returns>切り出したイメージ＆矩形情報</returns>
        public abstract IDictionary<IImage, Rectangle> CropConnectedComponetRects(IImage scoreMap, double threshold, int width, int height, int minSize = 0, int maxSize = -1, bool centroid = false, int offsetX = 0, int offsetY = 0, int minArea = 0, int maxArea = -1, double overlappingLimit = 1);

        /// <summary>
        /// スコアマップから矩形を切り出します
        /// </summary>
        /// <param name="scoreMap">スコアマップ画像</param>
        /// <param name="threshold">二値化閾値</param>
        /// <param name="onlyMaxArea">最大面積のBlobのみでイメージを作成するか否か</param>
        /// <returns>切り出したイメージ＆矩形情報</returns>
        public abstract IDictionary<IImage, Rectangle> CropConnectedComponetRects(IImage scoreMap, double threshold, bool? onlyMaxArea = null);

        /// <summary>
        /// Blob検出を行います
        /// </summary>
        /// <param name="threshold">二値化の閾値（<c>nullable</c>）</param>
        /// <returns>画像の左上を原点とした矩形情報</returns>
        public abstract IList<IBlob> GetConnectedComponetBlobs(double? threshold = null);

        /// <summary>
        /// 指定された領域内に存在するコンタクト全てに対して、境界線によって囲まれた領域を全て白で塗りつぶします。
        /// 穴も含めて全て埋まります。
        /// </summary>
        /// <param name="minArea">Contour の最小面積</param>
        /// <param name="maxArea">Contour の最大面積</param>
        public abstract void FillContours(int minArea, int maxArea);

        /// <summary>
        /// 指定された領域内に存在するコンタクト全てに対して、境界線によって囲まれた領域を全て白で塗りつぶし、
        /// 新しく画像インスタンスを生成します。穴も含めて全て埋まります。
        /// </summary>
        /// <param name="minArea">Contour の最小面積</param>
        /// <param name="maxArea">Contour の最大面積</param>
        public abstract IImage CreateFilledContours(int minArea, int maxArea);

        /// <summary>
        /// グレースケール平坦化したインスタンスを作成します
        /// </summary>
        /// <returns>グレースケール平坦化インスタンス</returns>
        public abstract IImage CreateMeanImage();

        /// <summary>
        /// 正規化相互相関係数マッチングによる位置合わせを行います
        /// </summary>
        /// <param name="masterImage">位置合わせのべースとなるマスター画像</param>
        public abstract IImage CreateAlignmentImage(IImage masterImage);

        /// <summary>
        /// 画像の二値化を行います
        /// </summary>
        /// <param name="threshold">二値化閾値</param>
        /// <param name="inverse">反転するかどうか</param>
        public abstract void Threshold(double threshold, bool inverse);

        /// <summary>
        /// 二値化を行います
        /// </summary>
        /// <param name="threshold">閾値</param>
        /// <param name="settingValue">セット値</param>
        /// <param name="minArea">最小サイズ</param>
        public abstract void ThresholdBlob(double threshold, int settingValue, int minArea = 0);

        /// <summary>
        /// 二値化した画像を取得します
        /// </summary>
        /// <param name="threshold">二値化閾値</param>
        /// <param name="inverse">反転するかどうか</param>
        /// <returns></returns>
        public abstract IImage CreateThresholdedImage(double threshold, bool inverse);

        /// <summary>
        /// 自動算出された閾値で画像の二値化を行います
        /// </summary>
        /// <param name="inverse">反転するかどうか</param>
        public abstract void ThresholdAuto(bool inverse);

        /// <summary>
        /// 自動算出された閾値で二値化した画像を取得します
        /// </summary>
        /// <param name="inverse">反転するかどうか</param>
        public abstract IImage CreateThresholdedImageAuto(bool inverse);

        /// <summary>
        /// 画像の二値化を行います
        /// </summary>
        /// <param name="adaptiveThresholdType">適応的閾値処理の種類</param>
        /// <param name="inverse">反転するかどうか</param>
        /// <param name="blockSize">ブロックサイズ</param>
        /// <param name="c">定数</param>
        public abstract void AdaptiveThreshold(AdaptiveThresholdType adaptiveThresholdType, bool inverse, int blockSize, double c);

        /// <summary>
        /// 二値化した画像を取得します
        /// </summary>
        /// <param name="adaptiveThresholdType">適応的閾値処理の種類</param>
        /// <param name="inverse">反転するかどうか</param>
        /// <param name="blockSize">ブロックサイズ</param>
        /// <param name="c">定数</param>
        /// <returns></returns>
        public abstract IImage CreateAdaptiveThresholdedImage(AdaptiveThresholdType adaptiveThresholdType, bool inverse, int blockSize, double c);

        /// <summary>
        /// グレースケールのFloodFillによるセグメンテーション画像を作成します
        /// </summary>
        /// <param name="seedPoint">シードポイント</param>
        /// <returns>作成した画像</returns>
        public abstract IImage CreateGrayFloodFill(Point seedPoint);

        /// <summary>
        /// 前景切り取りした画像を取得します
        /// </summary>
        /// <param name="mask">予測グレースケール画像</param>
        /// <param name="hardMask">確定グレースケール画像</param>
        /// <returns>確定グレースケール画像</returns>
        public abstract IImage CreateForegroundImage(IImage mask, IImage hardMask);

        /// <summary>
        /// アルファチャンネルを作成します
        /// </summary>
        /// <param name="mask">得られたマスク画像</param>
        /// <returns>作成したアルファチャンネル</returns>
        public abstract IImage CreateAlphaImage(IImage mask);

        /// <summary>
        /// 差分画像を取得します
        /// </summary>
        /// <param name="right">差分比較対象となる右辺画像</param>
        /// <returns>差分画像</returns>
        public abstract IImage CreateSubtractImage(IImage right);

        /// <summary>
        /// カラー画像を生成します
        /// </summary>
        /// <param name="alphaChannel">アルファチャンネルを含めるかどうか</param>
        public abstract IImage CreateColorImage(bool alphaChannel = false);

        /// <summary>
        /// 指定した色でカラー画像を生成します
        /// </summary>
        /// <param name="r">R値</param>
        /// <param name="g">G値</param>
        /// <param name="b">B値</param>
        /// <param name="drawBorder">外枠を描画するかどうか</param>
        public abstract IImage CreateColorImage(int r, int g, int b, bool drawBorder);

        /// <summary>
        /// チャンネル数を変更します
        /// </summary>
        /// <param name="channels">変更後のチャンネル数</param>
        public abstract void ConvertChannel(int channels);

        /// <summary>
        /// ビットワイズ演算 - AND
        /// </summary>
        /// <param name="right">右辺画像</param>
        /// <param name="mask">マスク画像</param>
        public abstract void BitwiseAnd(IImage right, IImage mask = null);

        /// <summary>
        /// ビットワイズ演算 - OR
        /// </summary>
        /// <param name="right">右辺画像</param>
        public abstract void BitwiseOR(IImage right);

        /// <summary>
        /// ビットワイズ演算 - XOR
        /// </summary>
        /// <param name="right">右辺画像</param>
        public abstract void BitwiseXOR(IImage right);

        /// <summary>
        /// ビットワイズ演算 - NOT
        /// </summary>
        public abstract void BitwiseNot();

        /// <summary>
        /// 画像と右辺画像の指定した位置の重複するピクセルでビットワイズ演算 - AND を実行します
        /// </summary>
        /// <param name="right">右辺画像</param>
        /// <param name="x">右辺画像の X 座標</param>
        /// <param name="y">右辺画像の Y 座標</param>
        public abstract void BitwiseAndIntersected(IImage right, int x, int y);

        /// <summary>
        /// 画像と右辺画像の指定した位置の重複するピクセルでビットワイズ演算 - Or を実行します
        /// </summary>
        /// <param name="right">右辺画像</param>
        /// <param name="x">右辺画像の X 座標</param>
        /// <param name="y">右辺画像の Y 座標</param>
        public abstract void BitwiseORIntersected(IImage right, int x, int y);

        /// <summary>
        /// 画像の加重平均
        /// </summary>
        /// <param name="right">右辺画像</param>
        /// <param name="weight">右辺画像の加重値</param>
        public abstract void AddWeighted(IImage right, double weight = 0.5);

        /// <summary>
        /// 画像の加重平均
        /// </summary>
        /// <param name="right">右辺画像</param>
        /// <param name="mask">マスク画像</param>
        /// <param name="weight">右辺画像の加重値</param>
        public abstract void AddWeighted(IImage right, IImage mask, double weight = 0.5);

        /// <summary>
        /// ビットワイズ演算 - AND
        /// </summary>
        /// <param name="right">右辺画像</param>
        /// <returns>演算を実施した画像</returns>
        public abstract IImage CreateBitwiseAndImage(IImage right, IImage mask = null);

        /// <summary>
        /// ビットワイズ演算 - OR
        /// </summary>
        /// <param name="right">右辺画像</param>
        /// <returns>演算を実施した画像</returns>
        public abstract IImage CreateBitwiseORImage(IImage right);

        /// <summary>
        /// ビットワイズ演算 - XOR
        /// </summary>
        /// <param name="right">右辺画像</param>
        /// <returns>演算を実施した画像</returns>
        public abstract IImage CreateBitwiseXORImage(IImage right);

        /// <summary>
        /// ビットワイズ演算 - NOT
        /// </summary>
        /// <returns>演算を実施した画像</returns>
        public abstract IImage CreateBitwiseNotImage();

        /// <summary>
        /// 絶対差分を取得します
        /// </summary>
        /// <param name="right">右辺画像</param>
        public abstract void AbsoluteDifference(IImage right);

        /// <summary>
        /// 絶対差分をした画像インスタンスを作成します
        /// </summary>
        /// <param name="right">右辺画像</param>
        public abstract IImage CreateAbsoluteDifference(IImage right);

        /// <summary>
        /// 加重平均をした画像インスタンスを作成します
        /// </summary>
        /// <param name="right">右辺画像</param>
        /// <param name="weight">右辺画像の加重値</param>
        /// <returns>作成された画像インスタンス</returns>
        public abstract IImage CreateAddWeightedImage(IImage right, double weight = 0.5);

        /// <summary>
        /// 加重平均をした画像インスタンスを作成します
        /// </summary>
        /// <param name="right">右辺画像</param>
        /// <param name="mask">マスク画像</param>
        /// <param name="weight">右辺画像の加重値</param>
        /// <returns>作成された画像インスタンス</returns>
        public abstract IImage CreateAddWeightedImage(IImage right, IImage mask, double weight = 0.5);

        /// <summary>
        /// マスク画像を適用します
        /// </summary>
        /// <param name="threshold">閾値</param>
        /// <param name="inverse">反転処理を行う場合<c>true</c></param>
        public abstract void Mask(IImage mask);

        /// <summary>
        /// マスク画像を適用します
        /// </summary>
        /// <param name="mask">マスク画像</param>
        /// <param name="threshold">閾値</param>
        /// <param name="inverse">反転処理を行う場合<c>true</c></param>
        /// <param name="color">指定した色で領域を塗る場合は、その色</param>
        public abstract void MaskColorDesignation(IImage mask, double threshold, bool inverse, Color color);

        /// <summary>
        /// マスク画像を適用します
        /// </summary>
        /// <param name="mask">マスク画像</param>
        /// <param name="color">指定した色で領域を塗る場合は、その色</param>
        public abstract void FillMaskImage(IImage mask, Color color);

        /// <summary>
        /// マスク画像を適用した画像を取得します
        /// </summary>
        /// <param name="mask">マスク画像</param>
        /// <param name="threshold">閾値</param>
        /// <param name="inverse">反転処理を行う場合<c>true</c></param>
        public abstract IImage CreateMaskedImage(IImage mask, double threshold, bool inverse);

        /// <summary>
        /// マスク画像を適用した画像を取得します
        /// </summary>
        /// <param name="mask">マスク画像</param>
        /// <param name="threshold">閾値</param>
        /// <param name="inverse">反転処理を行う場合<c>true</c></param>
        /// <param name="color">指定した色で領域を塗る場合は、その色</param>
        public abstract IImage CreateMaskedImageColorDesignation(IImage mask, double threshold, bool inverse, Color color);

        /// <summary>
        /// マスク画像を適用した画像を取得します
        /// </summary>
        /// <param name="mask">マスク画像</param>
        /// <param name="color">指定した色で領域を塗る場合は、その色</param>
        public abstract IImage CreateFillMaskImage(IImage mask, Color color);

        /// <summary>
        /// ROI矩形のマスク画像を作成します
        /// </summary>
        /// <param name="rois">ROIのリスト</param>
        /// <returns>マスク画像</returns>
        public abstract IImage CreateROIMaskImage(IReadOnlyList<IBoundingBox> rois);

        /// <summary>
        /// 色の下限値と上限値を指定した範囲ごとにマスクを生成します
        /// </summary>
        /// <param name="lowerColor">色の下限</param>
        /// <param name="upperColor">色の上限</param>
        /// <returns>マスク画像</returns>
        public abstract IImage CreateDesignationColorMask(Color lowerColor, Color upperColor);

        /// <summary>
        /// タイル画像を作成します
        /// </summary>
        /// <param name="size">タイル画像サイズ</param>
        /// <returns>タイル画像</returns>
        public abstract IImage CreateTileImage(Size size);

        /// <summary>
        /// Bitmap 型に変換します
        /// </summary>
        /// <returns></returns>
        public abstract Bitmap ToBitmap();

        /// <summary>
        /// 画像のチャンネル数が 3 channels の場合は、
        /// グレースケールインスタンスを生成します
        /// 画像のチャンネル数が 3 channels 以外の場合は、
        /// 自身の複製インスタンスをリターンします
        /// </summary>
        /// <returns>グレースケールインスタンス</returns>
        public abstract IImage CreateGrayscaledImage();

        /// <summary>
        /// 画像のチャンネル数が 3 channels の場合は、グレースケール化を行います。
        /// 画像のチャンネル数が 3 channels 以外の場合は、なにもしません。
        /// </summary>
        public abstract void GrayscaledImage();

        /// <summary>
        /// リサイズを行います
        /// </summary>
        /// <param name="width">横幅</param>
        /// <param name="height">縦幅</param>
        /// <param name="resizeMode">リサイズする際の算出手法</param>
        public abstract void Resize(int width, int height, ResizeMode resizeMode = ResizeMode.Linear);

        /// <summary>
        /// リサイズした画像を返します
        /// </summary>
        /// <param name="width">横幅</param>
        /// <param name="height">縦幅</param>
        /// <param name="resizeMode">リサイズする際の算出手法</param>
        /// <returns>リサイズした画像</returns>
        public abstract IImage CreateResizedImage(int width, int height, ResizeMode resizeMode = ResizeMode.Linear);

        /// <summary>
        /// ガンマ補正した画像インスタンスを作成します
        /// </summary>
        /// <param name="gamma">ガンマ値</param>
        public abstract IImage CreateGammaImage(double gamma = 2);

        /// <summary>
        /// ガンマ補正を行います
        /// </summary>
        /// <param name="gamma">ガンマ値</param>
        public abstract void GammaImage(double gamma = 2);

        /// <summary>
        /// AHEの発展型のCLAHEを用いたローカルコントラスト化した画像を作成します
        /// </summary>
        /// <param name="tileScale">1タイルの高さと横幅のピクセル</param>
        /// <param name="clipLimit">コントラスト制限のしきい値（ローカルコントラストが適用される）</param>
        /// <returns>ローカルコントラスト化した画像を作成します</returns>
        public abstract IImage CreateCLAHEImage(int tileScale = 32, int clipLimit = 2);

        /// <summary>
        /// 数値域をヒートマップに変換した画像を作成します
        /// </summary>
        /// <returns>ヒートマップ画像</returns>
        public abstract IImage CreateHeatmapImage();

        /// <summary>
        /// 数値域をヒートマップに変換した画像を作成します
        /// </summary>
        /// <param name="threshold">閾値</param>
        /// <param name="addMask">マスク画像を追加するかどうか</param>
        /// <param name="blobs">Blob 型の Out 値</param>
        /// <returns>ヒートマップ画像</returns>
        public abstract IImage CreateHeatmapImage(double threshold, bool addMask, out IList<IBlob> blobs);

        /// <summary>
        /// 台形補正を掛けた画像を生成します
        /// </summary>
        /// <param name="binaryTrapezoid">二値化された台形画像</param>
        /// <returns>台形補正除去した画像（黒背景）</returns>
        public abstract IImage CreateCorrectTrapezoid(IImage binaryTrapezoid);
        public abstract void CorrectTrapezoid(IImage binaryTrapezoid);
        public abstract IImage CreateCorrectTrapezoid(List<PointD> points);
        public abstract void CorrectTrapezoid(List<PointD> points);

        /// <summary>
        /// オフセット回転を計算します
        /// </summary>
        /// <param name="master">マスター画像</param>
        /// <param name="optimizeSize">最適化サイズで回転するかどうか</param>
        /// <returns>オフセット回転（degrees）</returns>
        public abstract double CalculateOffsetRotation(IImage master, bool optimizeSize = true);

        /// <summary>
        /// オフセット回転を修正したインスタンスを作成します
        /// </summary>
        public abstract IImage CreateRotateCorrectionImage(bool landscape = true);

        /// <summary>
        /// テンプレートマッチング法によってオフセット位置を修正したインスタンスを作成します
        /// </summary>
        public abstract IImage CreateTranslateCorrectionImage(IImage templateImage);

        /// <summary>
        /// 特徴点マッチングに基づいた画像テンプレートマッチングによってオフセット回転を修正したインスタンスを作成します
        /// </summary>
        /// <remarks>
        /// eg. SIFT
        /// </remarks>
        public abstract IImage CreateKeyPointCorrectionImage(IImage train, int matchMaxNumber = 10);

        /// <summary>
        /// SuperPixel(SLIC-v0.1)クラスインスタンスを生成します
        /// </summary>
        /// <param name="regionSize">superpixel region size</param>
        /// <param name="ruler">superpixel shap, bigger values leads to superpixel with more square</param>
        /// <param name="numIterations">number of iterations the algorithm will do</param>
        /// <param name="minElementSize">minimum element size in percents that should be absorbed into a bigger superpixel</param>
        /// <param name="rate">Processing rate</param>
        /// <returns>SLIC クラスインスタンス</returns>
        public abstract ISuperPixel CreateSuperPixel(int regionSize = 10, float ruler = 10f, int numIterations = 10, int minElementSize = 20, double rate = 1);

        /// <summary>
        /// SuperPixel でセグメンテーションした後にマスク化した各スーパーピクセル領域内の座標点の Dictionary を作成します
        /// </summary>
        /// <param name="labelCount">ラベリングされた個数</param>
        /// <returns>各スーパーピクセル領域内の座標点の Dictionary（Key: ラベル、Value: 座標点）</returns>
        public abstract Dictionary<ushort, IList<PointUS>> CreateLabelPointDictionary(int labelCount);

        /// <summary>
        /// 指定した座標をマスク化した画像を作成します
        /// </summary>
        /// <param name="points">座標（ポイント）</param>
        public abstract void MaskedPointImage(IList<PointUS> points);

        /// <summary>
        /// 画像に対するスーパーピクセル等のラベリングリストを取得します
        /// </summary>
        /// <param name="mask">マスク画像（指定がある場合は、各インデックスに対応するラベリング結果となる）</param>
        /// <returns></returns>
        public abstract IList<ushort> GetLabels(IImage mask = null);

        /// <summary>
        /// Contour 情報を取得します
        /// </summary>
        /// <param name="mask">二値化されたマスク画像</param>
        /// <param name="useTree">階層情報</param>
        /// <returns>Contour のリスト</returns>
        public abstract IList<IContour> CreateContours(bool useTree);

        /// <summary>
        /// Create a rotated image using the specified bounding box.
        /// </summary>
        /// <param name="boundingBox">Bounding box</param>
        /// <returns>Rotated Image</returns>
        public abstract IImage CreateRotatedImage(IBoundingBox boundingBox, bool angleInverse = false);

        /// <summary>
        /// Draw line segment between two points
        /// </summary>
        /// <param name="startPoint">startPoint</param>
        /// <param name="endPoint">endPoint</param>
        /// <param name="color">color</param>
        /// <param name="thickness">thickness</param>
        public abstract void DrawLine(Point startPoint, Point endPoint, Color color, int thickness);

        /// <summary>
        /// Draw a circle.
        /// </summary>
        /// <param name="circle">Circle</param>
        /// <param name="color">Color of circle</param>
        /// <param name="thickness">Thickness of circle</param>
        public abstract void DrawCircle(Circle circle, Color color, int thickness);

        /// <summary>
        /// Draw contours
        /// </summary>
        /// <param name="contour">Contour</param>
        /// <param name="color">color</param>
        /// <param name="thickness">thickness</param>
        /// <param name="offsetX">オフセットX（シフトの意図で使用）</param>
        /// <param name="offsetY">オフセットY（シフトの意図で使用）</param>
        public abstract void DrawContours(IContourPoints contour, Color color, int thickness, int offsetX = 0, int offsetY = 0);

        /// <summary>
        /// ヒストグラム画像を生成します
        /// </summary>
        /// <param name="size">棒グラフの本数</param>
        /// <param name="minRange">最小のレンジ値</param>
        /// <param name="maxRange">最大のレンジ値</param>
        /// <param name="channel">チャンネル</param>
        /// <param name="mask">マスク画像（任意：nullable）</param>
        /// <returns>ヒストグラム画像</returns>
        public abstract IImage CreateHistogram(int size, float minRange, float maxRange, int channel, IImage mask = null);

        /// <summary>
        /// ヒストグラム画像を生成します
        /// </summary>
        /// <param name="foregroundColor">前景色</param>
        /// <param name="backgroundColor">背景色</param>
        /// <returns>ヒストグラム画像</returns>
        public abstract IImage CreateHistogramImage(Color foregroundColor, Color backgroundColor);

        /// <summary>
        /// 色相値ヒストグラム画像を生成します
        /// </summary>
        /// <param name="backgroundColor">背景色</param>
        public abstract IImage CreateHueHistogramImage(Color backgroundColor);

        /// <summary>
        /// HSV 形式に変換した画像を生成します
        /// </summary>
        /// <returns>HSV 形式に変換した画像</returns>
        public abstract IImage CreateHSVImage();

        /// <summary>
        /// 画像の配列値の総和を算出します
        /// </summary>
        /// <returns>総和</returns>
        public abstract double Sum();

        /// <summary>
        /// 指定した列の座標から下に向けて線を描きます。
        /// </summary>
        /// <param name="col">X 座標</param>
        /// <param name="thickness">幅</param>
        /// <param name="color">色</param>
        public abstract void DrawVerticalLine(int col, int thickness, Color color, double rate = 1);

        /// <summary>
        /// 指定した拡張子の Byte を返します
        /// </summary>
        /// <param name="ext">拡張子</param>
        /// <returns>Byte データ</returns>
        public abstract byte[] ToBytes(string ext = ".png", int? imageQuality = null);

        /// <summary>
        /// 指定したパスに画像を保存します。
        /// </summary>
        /// <param name="filePath">パス</param>
        public abstract void SaveImage(string filePath, int? imageQuality = null);

        /// <summary>
        /// 使用済みメモリの解放を行います。
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag turns second and later calls into no-ops, whether they come from Dispose or
            // the finalizer. Derived overrides release their own resources and then call this base
            // method. When disposing is false the call comes from the finalizer thread, so
            // overrides must not touch other managed objects, which may already have been
            // finalized.
            if (!_disposedValue)
            {
                _disposedValue = true;
            }
        }

        /// <summary>
        /// 使用済みメモリの解放を行います。 
        /// GC 側で自動的に呼ばれるメソッドです。 
        /// </summary>
        ~Image()
        {
            // This runs only if Dispose() was never called, since Dispose suppresses finalization.
            // It passes false so overrides free only unmanaged memory.
            Dispose(false);
        }

        /// <summary>
        /// 使用済みメモリの解放を行います
        /// </summary>
        public void Dispose()
        {
            // Dispose(true) runs first so that, if it throws, finalization is still scheduled and
            // gets another chance to release resources.
            Dispose(true);
            // Once disposal has completed, the finalizer would repeat the work, so it is skipped.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 取得値の最大値を取得します
        /// </summary>
        /// <returns>取得値の最大値</returns>
        public abstract double Max(IImage mask = null);

        /// <summary>
        /// 取得値の最小値を取得します
        /// </summary>
        /// <returns>取得値の最小値</returns>
        public abstract double Min(IImage mask = null);


        /// <summary>
        /// 画像の識別子を取得します
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();

        /// <summary>
        /// 画像データを保持しているか否かを取得します
        /// </summary>
        public abstract bool IsValid { get; }

        public abstract IImage FastCrop(IBoundingBox boundingBox);
        public abstract void Morphology(MorphologyType morphologyType, int kernelSizeX, int kernelSizeY, KernelShape kernelShape = KernelShape.Rect, bool autoKernelSizeAdjustment = true);
        public abstract IImage GetBlobsImage(IEnumerable<IBlob> blobs);
        public abstract void ConvertChannelEx(int channels);
        public abstract IImage CreateWarpPolarImage(Size size, PointD centerPoint, double radius, bool isInside);
        public abstract void WarpPolarImage(Size size, PointD centerPoint, double radius, bool isInside);
        public abstract IImage CreateMatchTemplateImage(IImage templateImage);
        public abstract IImage CreateDistanceTransform();
        public abstract void DrawPolyLines(List<List<Point>> pointsList, bool isClosed, Color color, int thickness);
        public abstract void DrawEllipse(Ellipse ellipse, Color color, int thickness);
        public abstract void CopyMakeBorder(int top, int bottom, int left, int right, BorderType borderType, Color? color = null);
        public abstract IFeatureDescriptor CreateAKAZEFeatureDescriptor(IBoundingBox boundingBox = null, IImage maskImage = null, AKAZEDescriptorType descriptorType = AKAZEDescriptorType.MLDB, int descriptorSize = 0, int descriptorChannels = 3, float threshold = 0.001f, int nOctaves = 4, int nOctaveLayers = 4, KAZEDiffusivityType diffusivity = KAZEDiffusivityType.DiffPmG2);
        public abstract IFeatureDescriptor CreateORBFeatureDescriptor(IBoundingBox boundingBox = null, IImage maskImage = null, int nFeatures = 500, float scaleFactor = 1.2f, int nLevels = 8, int edgeThreshold = 31, int firstLevel = 0, int wtaK = 2, ORBScoreType scoreType = ORBScoreType.Harris, int patchSize = 31, int fastThreshold = 20);
        public abstract IFeatureDescriptor CreateSIFTFeatureDescriptor(IBoundingBox boundingBox = null, IImage maskImage = null, int nFeatures = 0, int nOctaveLayers = 3, double contrastThreshold = 0.04, double edgeThreshold = 10, double sigma = 1.6);
        public abstract IImage CreateLUTImage(byte[] table);
        public abstract void LUT(byte[] table);
        public abstract byte[] ToDataBytes();
        public abstract void To8BitImage();
        public abstract double Variance(IImage mask = null);
        public abstract double Median(IImage mask = null);
        public abstract bool IsAllZero(Rectangle? rectangle = null);
        public abstract int CountNonZero();
    }
}
