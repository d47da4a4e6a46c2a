using System;
using System.Collections.Generic;
using System.Drawing;

namespace Belsarel.VI.Core.Data
{
	/// <summary>
	/// Image abstraction. Most operations come in pairs: a void method that works on this image,
	/// and a Create... method that returns an IImage, which is itself IDisposable.
	/// </summary>
	public interface IImage : 
        IAnalysisData, 
			IDisposable
    {
        #region プロパティ

		/// <summary>
		/// チャンネル数
		/// </summary>
		int ChannelNum { get; }

		/// <summary>
		/// 幅
		/// </summary>
		int Width { get; }

		/// <summary>
		/// 高さ
		/// </summary>
		int Height { get; }

        /// <summary>
        /// データポインタ
        /// </summary>
        IntPtr Data { get; }

        /// <summary>
        /// データサイズ
        /// </summary>
        int DataSize { get; }

        /// <summary>
        /// 1要素のサイズ
        /// </summary>
        int ElemSize1 { get; }

        #endregion

        #region 一般処理

        /// <summary>
        /// 分離
        /// </summary>
        /// <returns>分離した画像</returns>
        IList<IImage> Split();

        /// <summary>
        /// 分離
        /// </summary>
        /// <param name="color">色</param>
        /// <returns>分離した画像</returns>
        IImage CreateSplitImage(ColorType color);

        /// <summary>
        /// ヒストグラム平坦化
        /// </summary>
        /// <returns>ヒストグラム平坦化した画像</returns>
        IImage CreateEqualizeHistGrayImage();

        /// <summary>
        /// ヒストグラム平坦化
        /// </summary>
        /// <returns>ヒストグラム平坦化した画像</returns>
        IImage CreateEqualizeHistImage();

		/// <summary>
		/// ヒストグラム平滑化
		/// </summary>
		void EqualizeHistImage();

        /// <summary>
        /// 反転
        /// </summary>
        /// <param name="flipMode">反転モード</param>
        /// <returns>反転した画像</returns>
        IImage CreateFlipImage(FlipMode flipMode);

        /// <summary>
        /// ゼロ化した画像を生成
        /// </summary>
        /// <returns>ゼロ化した画像</returns>
		IImage CreateZeroedImage();

		/// <summary>
		/// ゼロ化した画像を生成
		/// </summary>
		/// <param name="channels">チャンネル数</param>
		/// <returns>ゼロ化した画像</returns>
		IImage CreateZeroedImage(int channels);

		/// <summary>
		/// カラー画像をグレーにしたものの平均値をとった画像を生成
		/// </summary>
		/// <returns>グレーの平均画像</returns>
		IImage CreateGrayMeanImage();

        /// <summary>
        /// 指定した画像と同一の幅、高さの画像を生成する
        /// </summary>
        /// <param name="targetImage">画像</param>
        /// <returns>同一の幅、高さの画像</returns>
        IImage CreateSameShapeImage(IImage targetImage);

        /// <summary>複製</summary>
        /// <returns>複製した画像</returns>
        IImage Clone();

        /// <summary>
        /// 平均値
        /// </summary>
        /// <returns>平均値</returns>
        int Mean();

        #endregion

        #region フィルタ

        /// <summary>
        /// メディアンフィルター
        /// </summary>
        /// <param name="kernelSize">カーネルサイズ</param>
        void MedianFilter(int kernelSize = 3);

        /// <summary>
        /// ガウシアンフィルター
        /// </summary>
        /// <param name="kernelSize">カーネルサイズ</param>
        /// <param name="sigmaX">X方向の標準偏差</param>
        void GaussianFilter(int kernelSize = 3, double sigmaX = 1);

		/// <summary>
		/// 平滑化
		/// </summary>
		/// <param name="kernelSize">カーネルサイズ</param>
		void Blur(int kernelSize = 3);

        /// <summary>
        /// バイラテラルフィルター
        /// </summary>
        /// <param name="d">近傍ピクセルの距離</param>
        /// <param name="sigmaSpace">座標空間の標準偏差</param>
        /// <param name="sigmaColor">色相空間の標準偏差</param>
        void BilateralFilter(int d, double sigmaSpace, double sigmaColor);

        /// <summary>
        /// アンシャープマスキング
        /// </summary>
        /// <param name="k">鮮鋭化の強さ</param>
        void UnSharpMaskingFilter(int k);

        /// <summary>
        /// Sobelフィルタ
        /// </summary>
        /// <param name="xorder">x方向の微分オーダー</param>
        /// <param name="yorder">y方向の微分オーダー</param>
        /// <param name="kernelSize">カーネルサイズ</param>
        void SobelFilter(int xorder, int yorder, int kernelSize);

		/// <summary>
		/// ラプラシアンフィルター
		/// </summary>
		/// <param name="kernelSize">カーネルサイズ</param>
		void LaplacianFilter(int kernelSize);

        /// <summary>
        /// Prewittフィルタ
        /// </summary>
        void PrewittFilter();

        /// <summary>
        /// 分水嶺法（ウォーターシェッド）による領域分割補正
        /// </summary>
        /// <param name="image">画像</param>
        /// <param name="upperThreshold">上部の閾値</param>
        /// <param name="lowerThreshold">下部閾値</param>
        void WaterShedCorrect(IImage image, double upperThreshold, double lowerThreshold);

        /// <summary>
        /// 明るさとコントラストの変換
        /// </summary>
        /// <param name="alpha">コントラスト</param>
        /// <param name="beta">明るさ</param>
        void ConvertBrightnessAndContrast(double alpha, double beta);

        #endregion

        #region 計測

        /// <summary>
        /// ピクセル頻度
        /// </summary>
        /// <param name="threshold">閾値</param>
        /// <param name="rectangle">ROI矩形（nullの場合は無視）</param>
        /// <returns>ピクセル単位の白の頻度</returns>
        IList<KeyValuePair<int, int>> GetBinaryFrequencyX(double threshold, Rectangle? rectangle = null);

        /// <summary>
        /// 水平ヒストグラム
        /// </summary>
        /// <param name="threshold">閾値</param>
        /// <param name="rectangle">ROI矩形（nullの場合は無視）</param>
        /// <returns>ピクセル単位の白の数</returns>
        IList<int> GetBinaryHistogramX(double threshold, Rectangle? rectangle = null);

        /// <summary>
        /// 水平ヒストグラム
        /// </summary>
        /// <param name="rectangle">ROI矩形（nullの場合は無視）</param>
        /// <returns>ピクセル単位の数</returns>
        IList<int> GetHistogramX(Rectangle? rectangle = null);

        #endregion

        #region 切り抜く

        /// <summary>
        /// 指定した位置で切りぬいた画像を生成
        /// </summary>
        /// <param name="x">切りぬくX座標</param>
        /// <param name="y">切りぬくY座標</param>
        /// <param name="width">切りぬく幅</param>
        /// <param name="height">切りぬく高さ</param>
        /// <returns>切りぬいた画像</returns>
        IImage Crop(int x, int y, int width, int height);

        /// <summary>
        /// 指定した位置で切りぬいた画像を生成
        /// </summary>
        /// <param name="rectangle">切り抜き矩形</param>
        /// <returns>切り抜かれた画像</returns>
        IImage Crop(Rectangle rectangle);

        /// <summary>
        /// 指定した位置で切りぬいた回転画像を生成
        /// </summary>
        /// <param name="x">切りぬくX座標</param>
        /// <param name="y">切りぬくY座標</param>
        /// <param name="width">切りぬく幅</param>
        /// <param name="height">切りぬく高さ</param>
        /// <param name="angle">角度</param>
        /// <returns>切りぬいた回転画像</returns>
        IImage CropRotatedRect(int x, int y, int width, int height, double angle);

        /// <summary>
        /// 指定した位置で切りぬいた回転画像を生成
        /// </summary>
        /// <param name="boundingBox">パターン位置</param>
        /// <returns>切りぬいたパターン画像</returns>
        IImage CropRotatedRect(IBoundingBox boundingBox);

        /// <summary>
        /// 90度回転した画像を生成
        /// </summary>
        /// <param name="isRight">右回りか否か</param>
        /// <returns>回転した画像</returns>
        IImage CreateRotated90(bool isRight = true);

        #endregion

        #region カラーマーキング

        /// <summary>
        /// 矩形でデザインする
        /// </summary>
        /// <param name="x">切りぬくX座標</param>
        /// <param name="y">切りぬくY座標</param>
        /// <param name="width">切りぬく幅</param>
        /// <param name="height">切りぬく高さ</param>
        /// <param name="color">色</param>
        /// <param name="thickness">線の太さ</param>
        /// <param name="margin">マージン</param>
        /// <param name="fill">塗りつぶしか否か</param>
        void DrawRect(int x, int y, int width, int height, Color color, int thickness, int margin = 0, bool fill = false);

        /// <summary>
        /// 矩形でデザインする
        /// </summary>
        /// <param name="rectangle">切りぬく矩形</param>
        /// <param name="color">色</param>
        /// <param name="thickness">線の太さ</param>
        /// <param name="margin">マージン</param>
        /// <param name="fill">塗りつぶしか否か</param>
        void DrawRect(Rectangle rectangle, Color color, int thickness, int margin = 0, bool fill = false);

        #endregion

        #region 形態学

        /// <summary>
        /// 形態学フィルタ
        /// </summary>
        /// <param name="morphologyType">モルフォロジータイプ</param>
        /// <param name="kernelSize">カーネルサイズ</param>
        /// <param name="kernelShape">カーネルモード</param>
        /// <param name="autoKernelSizeAdjustment">カーネルサイズの自動調整</param>
        void Morphology(MorphologyType morphologyType, int kernelSize = 3, KernelShape kernelShape = KernelShape.Rect, bool autoKernelSizeAdjustment = true);

        #endregion

        #region 連結領域処理

        /// <summary>
        /// ブロブ画像の取得
        /// </summary>
        /// <param name="blob">ブロブ</param>
        /// <returns>ブロブ画像</returns>
        IImage GetBlobImage(IBlob blob);

        /// <summary>
        /// 切りだした分離連結領域矩形を一つの画像に結合
        /// </summary>
        /// <param name="scoreMap">スコアマップ</param>
        /// <param name="threshold">閾値</param>
        /// <param name="width">横幅</param>
        /// <param name="height">高さ</param>
        /// <param name="minSize">最小サイズ</param>
        /// <param name="maxSize">最大サイズ</param>
        /// <param name="centroid">重心の使用か否か</param>
        /// <param name="offsetX">オフセットX</param>
        /// <param name="offsetY">オフセットY</param>
        /// <param name="minArea">面積閾値（最小）</param>
        /// <param name="maxArea">面積閾値（最大）</param>
        /// <param name="overlappingLimit">オーバーラップ制限</param>
        /// <returns>切りだした連結領域の矩形</returns>
        IDictionary<IImage, Rectangle> CropConnectedComponetRects(IImage scoreMap, double threshold, int width, int height, int minSize = 0, int maxSize = -1, bool centroid = false, int offsetX = 0, int offsetY = 0, int minArea = 0, int maxArea = -1, double overlappingLimit = 1d);
        
		/// <summary>
        /// 切りだした連結領域矩形を切り出す
        /// </summary>
        /// <param name="scoreMap">スコアマップ</param>
        /// <param name="threshold">閾値</param>
        /// <param name="onlyMaxArea">最大面積のみ</param>
        /// <returns>切りだした連結領域矩形</returns>
        IDictionary<IImage, Rectangle> CropConnectedComponetRects(IImage scoreMap, double threshold, bool? onlyMaxArea = null);

        /// <summary>
        /// 連結領域ブロブを取得
        /// </summary>
        /// <param name="threshold">閾値</param>
        /// <returns>連結領域ブロブ</returns>
        IList<IBlob> GetConnectedComponetBlobs(double? threshold = null);

        /// <summary>
        /// 面積による穴埋め
        /// </summary>
        /// <param name="minArea">最小面積</param>
        /// <param name="maxArea">最大面積</param>
        void FillContours(int minArea, int maxArea);

        /// <summary>
        /// 面積による穴埋めした画像の作成
        /// </summary>
        /// <param name="minArea">最小面積</param>
        /// <param name="maxArea">最大面積</param>
        /// <returns>面積による穴埋めした画像</returns>
        IImage CreateFilledContours(int minArea, int maxArea);

        #endregion

        #region 演算

        /// <summary>
        /// 画像の平均画像を作成
        /// </summary>
        /// <returns>平均化した画像</returns>
        IImage CreateMeanImage();

        /// <summary>マスタ画像とのアラインメント計測画像の作成</summary>
        /// <param name="masterImage">マスタ画像</param>
        /// <returns>アラインメント計測画像</returns>
        IImage CreateAlignmentImage(IImage masterImage);

		/// <summary>
		/// 回転貼り付け
		/// </summary>
		/// <param name="image">貼り付ける画像</param>
		/// <param name="x">位置X</param>
		/// <param name="y">位置y</param>
		/// <param name="angle">角度</param>
		void PasteRotatedImage(IImage image, int x, int y, double angle);

		/// <summary>
		/// 画像の貼り付け
		/// </summary>
		/// <param name="image">貼り付ける画像</param>
		/// <param name="mask">マスク画像</param>
		/// <param name="x">位置X</param>
		/// <param name="y">位置Y</param>
		void PasteImage(IImage image, int x, int y, IImage mask = null);

		#endregion

		#region 閾値処理

		#region 共通

		/// <summary>閾値処理</summary>
		/// <param name="threshold">閾値</param>
		/// <param name="inverse">反転か否か</param>
		void Threshold(double threshold, bool inverse);

		/// <summary>閾値処理しブロブ処理する（結果は元画像に上書き）</summary>
		/// <param name="threshold">閾値</param>
		/// <param name="settingValue">閾値未満の設定値</param>
		/// <param name="minArea">面積閾値（最小）</param>
		void ThresholdBlob(double threshold, int settingValue, int minArea = 0);

		/// <summary>閾値処理した画像の作成</summary>
		/// <param name="threshold">閾値</param>
		/// <param name="inverse">反転か否か</param>
		/// <returns>閾値処理した画像</returns>
		IImage CreateThresholdedImage(double threshold, bool inverse);

		/// <summary>自動閾値処理</summary>
		/// <param name="inverse">反転か否か</param>
		void ThresholdAuto(bool inverse);

		/// <summary>自動閾値処理した画像の作成</summary>
		/// <param name="inverse">反転か否か</param>
		/// <returns>閾値処理した画像</returns>
		IImage CreateThresholdedImageAuto(bool inverse);

        #endregion

        #region 適応的閾値処理

        /// <summary>
        /// 適応的閾値処理
        /// </summary>
        /// <param name="adaptiveThresholdType">しきい値処理の種類</param>
        /// <param name="inverse">反転か否か</param>
        /// <param name="blockSize">閾値計算に使用される近傍領域のサイズ</param>
        /// <param name="c">負の値にすると強く適用されます</param>
        void AdaptiveThreshold(AdaptiveThresholdType adaptiveThresholdType, bool inverse, int blockSize, double c);

        /// <summary>
        /// 適応的閾値処理した画像の作成
        /// </summary>
        /// <param name="adaptiveThresholdType">しきい値処理の種類</param>
        /// <param name="inverse">反転か否か</param>
        /// <param name="blockSize">閾値計算に使用される近傍領域のサイズ</param>
        /// <param name="c">負の値にすると強く適用されます</param>
        /// <returns>閾値処理した画像</returns>
        IImage CreateAdaptiveThresholdedImage(AdaptiveThresholdType adaptiveThresholdType, bool inverse, int blockSize, double c);

        #endregion

        /// <summary>
        /// グレースケールの塗りつぶし画像の作成
        /// </summary>
        /// <param name="seedPoint">開始座標</param>
        /// <returns>塗りつぶした画像</returns>
        IImage CreateGrayFloodFill(Point seedPoint);

        #endregion

        #region 前景抽出

        /// <summary>
        /// 前景抽出画像
        /// </summary>
        /// <param name="mask">マスク画像</param>
        /// <param name="hardMask">ハードマスク</param>
        /// <returns>前景抽出画像</returns>
        IImage CreateForegroundImage(IImage mask, IImage hardMask);

        /// <summary>
        /// アルファチャンネル画像
        /// </summary>
        /// <param name="mask">マスク画像</param>
        /// <returns>アルファチャンネル画像</returns>
        IImage CreateAlphaImage(IImage mask);

        /// <summary>
        /// カラー画像の作成
        /// </summary>
        /// <param name="alphaChannel">アルファチャンネルか否か</param>
        /// <returns>カラー画像</returns>
        IImage CreateColorImage(bool alphaChannel = false);

        /// <summary>
        /// カラー画像の作成
        /// </summary>
        /// <param name="r">R</param>
        /// <param name="g">G</param>
        /// <param name="b">B</param>
        /// <param name="drawBorder">枠線描画</param>
        IImage CreateColorImage(int r, int g, int b, bool drawBorder);

        #endregion

        #region 階調処理

        /// <summary>
        /// チャンネルの変換
        /// </summary>
        /// <param name="channels">チャンネル数</param>
        void ConvertChannel(int channels);

        #endregion

        #region 演算処理

        /// <summary>
        /// 論理積
        /// </summary>
        /// <param name="right">適用画像</param>
        /// <param name="mask">マスク画像</param>
        void BitwiseAnd(IImage right, IImage mask = null);

        /// <summary>
        /// 論理和
        /// </summary>
        /// <param name="right">適用画像</param>
        void BitwiseOR(IImage right);

        /// <summary>
        /// 排他的論理和
        /// </summary>
        /// <param name="right">適用画像</param>
        void BitwiseXOR(IImage right);

        /// <summary>
        /// 否定
        /// </summary>
        void BitwiseNot();

        /// <summary>
        /// 共通部分の論理積
        /// </summary>
        /// <param name="right">適用画像</param>
        /// <param name="x">X</param>
        /// <param name="y">Y</param>
        void BitwiseAndIntersected(IImage right, int x, int y);

        /// <summary>
        /// 共通部分の論理和
        /// </summary>
        /// <param name="right">適用画像</param>
        /// <param name="x">X</param>
        /// <param name="y">Y</param>
        void BitwiseORIntersected(IImage right, int x, int y);

        /// <summary>
        /// 重み付き画像加算
        /// </summary>
        /// <param name="right">適用画像</param>
        /// <param name="weight">対象画像の重み</param>
        void AddWeighted(IImage right, double weight = 0.5);

        /// <summary>
        /// 重み付き画像加算
        /// </summary>
        /// <param name="right">適用画像</param>
        /// <param name="weight">対象画像の重み</param>
        void AddWeighted(IImage right, IImage mask, double weight = 0.5);

        /// <summary>
        /// 論理積した画像の作成
        /// </summary>
        /// <param name="right">適用画像</param>
        /// <param name="mask">マスク画像</param>
        /// <returns>論理積した画像</returns>
        IImage CreateBitwiseAndImage(IImage right, IImage mask = null);

        /// <summary>
        /// 絶対値差分
        /// </summary>
        /// <param name="right">適用画像</param>
        void AbsoluteDifference(IImage right);

        /// <summary>
        /// 絶対値差分画像
        /// </summary>
        /// <param name="right">適用画像</param>
        /// <returns>絶対値差分画像</returns>
        IImage CreateAbsoluteDifference(IImage right);

        /// <summary>
        /// ガンマ変換画像
        /// </summary>
        /// <param name="gamma">ガンマ値</param>
        /// <returns>ガンマ画像</returns>
        IImage CreateGammaImage(double gamma = 2);

		/// <summary>
		/// ガンマ変換
		/// </summary>
		/// <param name="gamma">ガンマ値</param>
		/// <returns>ガンマ画像</returns>
		void GammaImage(double gamma = 2);

		/// <summary>
		/// CLAHE変換
		/// </summary>
		/// <param name="tileScale">格子数</param>
		/// <param name="clipLimit">閾値</param>
		/// <returns>CLAHE変換画像</returns>
		IImage CreateCLAHEImage(int tileScale = 32, int clipLimit = 2);
        
		/// <summary>
        /// 論理和した画像の作成
        /// </summary>
        /// <param name="right">右の画像</param>
        /// <returns>論理和した画像</returns>
        IImage CreateBitwiseORImage(IImage right);

        /// <summary>
        /// 排他的論理和した画像の作成
        /// </summary>
        /// <param name="right">右の画像</param>
        /// <returns>論理和した画像</returns>
        IImage CreateBitwiseXORImage(IImage right);

        /// <summary>
        /// 反転した画像の作成
        /// </summary>
        /// <returns>反転した画像</returns>
        IImage CreateBitwiseNotImage();

        /// <summary>
        /// 重み付き加算した画像の作成
        /// </summary>
        /// <param name="right">適用画像</param>
        /// <param name="weight">重み</param>
        /// <returns>重み付き加算した画像</returns>
        IImage CreateAddWeightedImage(IImage right, double weight = 0.5);

        /// <summary>
        /// 重み付き加算した画像の作成
        /// </summary>
        /// <param name="right">適用画像</param>
        /// <param name="mask">マスク画像</param>
        /// <param name="weight">重み</param>
        /// <returns>重み付き加算した画像</returns>
        IImage CreateAddWeightedImage(IImage right, IImage mask, double weight = 0.5);

        /// <summary>
        /// 減算した画像の生成
        /// </summary>
        /// <param name="right">右の画像</param>
        /// <returns>減算した画像</returns>
        IImage CreateSubtractImage(IImage right);

        #endregion

        #region マスク／希釈処理

        /// <summary>
        /// マスク画像（グレースケール時は２階調白黒反転）
        /// </summary>
        /// <param name="mask">マスク画像</param>
        /// <param name="threshold">閾値</param>
        /// <param name="inverse">反転か否か</param>
        void Mask(IImage mask, double threshold, bool inverse);

        /// <summary>
        /// マスク画像（グレースケール時は２階調白黒反転）
        /// </summary>
        /// <param name="mask">マスク画像</param>
        /// <param name="threshold">閾値</param>
        /// <param name="inverse">反転か否か</param>
        /// <param name="color">色</param>
        void MaskColorDesignation(IImage mask, double threshold, bool inverse, Color color);

        /// <summary>
        /// マスク画像の色つけ
        /// </summary>
        /// <param name="mask">マスク画像</param>
        /// <param name="color">色</param>
        void FillMaskImage(IImage mask, Color color);

        /// <summary>
        /// マスク画像の作成
        /// </summary>
        /// <param name="mask">マスク画像</param>
        /// <param name="threshold">閾値</param>
        /// <param name="inverse">反転か否か</param>
        /// <returns>マスク画像</returns>
        IImage CreateMaskedImage(IImage mask, double threshold, bool inverse);

        /// <summary>
        /// 色つけマスク画像の作成
        /// </summary>
        /// <param name="mask">マスク画像</param>
        /// <param name="threshold">閾値</param>
        /// <param name="inverse">反転か否か</param>
        /// <param name="color">色</param>
        /// <returns>色つけマスク画像</returns>
        IImage CreateMaskedImageColorDesignation(IImage mask, double threshold, bool inverse, Color color);

        /// <summary>
        /// マスク画像に色つけした画像の作成
        /// </summary>
        /// <param name="mask">マスク画像</param>
        /// <param name="color">色</param>
        /// <returns>色つけマスク画像</returns>
        IImage CreateFillMaskImage(IImage mask, Color color);

        /// <summary>
        /// ROIマスク画像の作成
        /// </summary>
        /// <param name="rois">ROIリスト</param>
        /// <returns>ROIマスク画像</returns>
        IImage CreateROIMaskImage(IReadOnlyList<IBoundingBox> rois);

        /// <summary>
        /// 色指定によるマスク画像の作成
        /// </summary>
        /// <param name="lowerColor">下限の色</param>
        /// <param name="upperColor">上限の色</param>
        IImage CreateDesignationColorMask(Color lowerColor, Color upperColor);

        #endregion

        #region 計測

        /// <summary>
        /// リージョンの計測
        /// </summary>
        /// <returns>リージョンの矩形情報</returns>
        IBoundingBox CalculateBoundingRect();

        /// <summary>
        /// タイル画像の生成
        /// </summary>
        /// <param name="size">傾き計測矩形の大きさ</param>
        /// <returns>タイル画像</returns>
        IImage CreateTileImage(Size size);

        #endregion

        #region 画像を利用するための補助機能

        /// <summary>
        /// ビットマップへ変換
        /// </summary>
        /// <returns>ビットマップ</returns>
        Bitmap ToBitmap();

        #endregion

        #region 色空間変換

        /// <summary>
        /// グレースケールの作成
        /// </summary>
        /// <returns>グレースケールの画像</returns>
        IImage CreateGrayscaledImage();

		/// <summary>
		/// グレースケール化
		/// </summary>
		void GrayscaledImage();

        #endregion

        #region 行列サイズの変更

        /// <summary>
        /// パターン画像のリサイズ
        /// </summary>
        /// <param name="width">横幅</param>
        /// <param name="height">高さ</param>
        /// <param name="resizeMode">リサイズモード</param>
        void Resize(int width, int height, ResizeMode resizeMode = ResizeMode.Linear);

        /// <summary>
        /// リサイズした画像を生成
        /// </summary>
        /// <param name="width">横幅</param>
        /// <param name="height">高さ</param>
        /// <param name="resizeMode">リサイズモード</param>
        /// <returns>リサイズした画像</returns>
        IImage CreateResizedImage(int width, int height, ResizeMode resizeMode = ResizeMode.Linear);

        #endregion

        #region 微分画像

        /// <summary>
        /// 微分画像（ヒートマップ）の作成
        /// </summary>
        /// <returns>微分画像（ヒートマップ）</returns>
        IImage CreateHeatmapImage();

        /// <summary>
        /// 微分画像（ヒートマップ）の作成
        /// </summary>
        /// <param name="threshold">閾値、-1は自動インバージョン</param>
        /// <param name="addMask">マスク付加か否か</param>
        /// <param name="blobs">領域リスト</param>
        /// <returns>微分画像（ヒートマップ）</returns>
        IImage CreateHeatmapImage(double threshold, bool addMask, out IList<IBlob> blobs);

        #endregion

        #region 基板補正画像作成修正

        double CalculateOffsetRotation(IImage master, bool optimizeSize = true);

        IImage CorrectTrapezoid(IImage binaryTrapezoid);

        /// <summary>
        /// 回転補正画像の作成
        /// </summary>
        /// <returns>回転補正画像</returns>
        IImage CreateRotateCorrectionImage(bool landscape = true);

        /// <summary>
        /// 平行移動補正した画像の作成
        /// </summary>
        /// <param name="templateImage">テンプレート画像</param>
        /// <returns>仮の平行移動補正した画像</returns>
        IImage CreateTranslateCorrectionImage(IImage templateImage);

        /// <summary>
        /// 回転特徴点補正した画像の作成
        /// </summary>
        /// <param name="train">対象画像</param>
        /// <param name="matchMaxNumber">最大マッチ点数</param>
        /// <returns>回転特徴点補正した画像</returns>
        IImage CreateKeyPointCorrectionImage(IImage train, int matchMaxNumber = 10);

        #endregion

        #region SrcのEditorで使用

        /// <summary>
        /// シーパーピクセル結果（EditorBaseで使用）
        /// </summary>
        /// <param name="regionSize">
        /// ユーザが推定したスーパーピクセルの平均サイズ
        /// </param>
        /// <param name="ruler">
        /// ユーザが考える色空間の平滑度と超画素の形状規則性を調整する大雑把な要素。
        /// 平滑度が高いと超画素の形状は規則的になり、逆に平滑度が低いと境界に正確になる。
        /// </param>
        /// <param name="numIterations">
        /// スーパーピクセル生成におけるイテレーションの回数制限。
        /// 基本的に多いほど高度な処理になる。
        /// 数値が NULL の場合は、収束するまでアルゴリズムを実行する。
        /// </param>
        /// <param name="minElementSize">
        /// セグメントの平均サイズを考慮してスーパーピクセルをマージする
        /// 隣接スーパーピクセルの最小要素サイズ (ピクセル単位)
        /// </param>
        /// <param name="rate">
        /// （未使用）レートの取得（レートは入力画像のサイズにおける-1～1で算出したレートです）
        /// </param>
        ISuperPixel CreateSuperPixel(int regionSize = 10, float ruler = 10, int numIterations = 10, int minElementSize = 20, double rate = 1);
        
		#endregion

		#region スーパーピクセル

		/// <summary>
		/// ラベルごとの属する座標リスト
		/// </summary>
		Dictionary<ushort, IList<PointUS>> CreateLabelPointDictionary(int labelCount);

        /// <summary>
        /// 指定した座標リストのマスク画像を作成
        /// </summary>
        /// <param name="points">座標リスト</param>
        void MaskedPointImage(IList<PointUS> points);

        /// <summary>
        /// マスク画像からラベルを取得できる場合は、そのラベルリストを返す（nullの場合は全ラベル）
        /// 領域のない箇所で取得したリストは、実用上、扱いづらい場合があるので
        /// 領域ごとのラベルにして返すように設計している
        /// </summary>
        /// <param name="mask">マスク画像（nullの場合は全ラベル）</param>
        /// <returns>マスク画像からラベルを取得できる場合は、そのラベルリストを返す（nullの場合は全ラベル）</returns>
        IList<ushort> GetLabels(IImage mask = null);

		#endregion

		#region 輪郭

		/// <summary>
		/// 輪郭リスト取得
		/// </summary>
		/// <param name="mask">少数マスク画像</param>
		/// <param name="useTree">ツリーを使うか否か</param>
		/// <returns>輪郭リスト</returns>
		IList<IContour> CreateContours(IImage mask, bool useTree);

        #endregion

        #region 計算

        /// <summary>
        /// 輪郭面積計算
        /// </summary>
        /// <returns>輪郭面積(pixel^2)</returns>
        double ContourArea();

		/// <summary>
		/// 重心計算
		/// </summary>
		/// <returns>重心座標</returns>
		PointD Moments();

        /// <summary>
        /// 輪郭長さ計算
        /// </summary>
        /// <param name="closed">閉じているか否か</param>
        /// <returns>輪郭長さ(pixel)</returns>
        double ArcLength(bool closed);

        /// <summary>
        /// 最小回転矩形
        /// </summary>
        /// <returns>最小回転矩形</returns>
        IBoundingBox MinAreaRect();

        /// <summary>
        /// 真円度計算
        /// </summary>
        /// <returns>真円度結果</returns>
        Roundness CalculateRoundness();

        /// <summary>
        /// 内接円計算
        /// </summary>
        /// <param name="startPoint">中心探索を開始する座標</param>
        /// <returns>内接円結果</returns>
        Circle CalculateInscribedCircle(PointD startPoint);

        /// <summary>
        /// 外接円計算
        /// </summary>
        /// <returns>外接円結果</returns>
        Circle CalculateCircumscribedCircle();

        /// <summary>
        /// 二次元直線フィッティング
        /// </summary>
        /// <returns>二次元直線結果</returns>
        Line2D FitLine2D();

        /// <summary>
        /// 直線度計算
        /// </summary>
        /// <param name="allowableDistance">許容距離</param>
        /// <returns>直線度結果</returns>
        Linearity CalculateLinearity(double allowableDistance);

        /// <summary>
        /// 凸包の座標群
        /// </summary>
        /// <returns>凸包の座標群</returns>
        IImage ConvexHull();

        /// <summary>
        /// 法線交点計算
        /// </summary>
        /// <returns>法線交点</returns>
        PointD CalculateNormalCrossPoint();

        /// <summary>
        /// 寸法線長さの範囲チェック
        /// </summary>
        /// <param name="minLength">距離下限</param>
        /// <param name="maxLength">距離上限</param>
        void CheckLineLength(double minLength, double maxLength);

		#endregion

		#region 輪郭モーメント法

		/// <summary>
		/// 凸包の角度と半径を計算
		/// </summary>
		/// <returns>凸包の角度と半径リスト</returns>
		ConvexHull CalculateConvexHull();

        /// <summary>
        /// 寸法線長さ計算
        /// </summary>
        /// <returns>寸法線長さ</returns>
        LineLength CalcLineLength();

        /// <summary>
        /// 輪郭点を直線近似した多角形作成
        /// </summary>
        /// <param name="lineCount">何直線で近似するか</param>
        /// <returns>近似多角形</returns>
        Polygon CalcPolygonApproximation(int lineCount);

        /// <summary>
        /// 凸包の格点座標計算
        /// </summary>
        /// <returns>格点座標</returns>
        PointPair CalcFarthestDistancePointPair();

        /// <summary>
        /// 寸法線傾き計算
        /// </summary>
        /// <returns>寸法線傾き計算</returns>
        LineSlope CalcLineSlope();

        #endregion

        #region 回転

        /// <summary>
        /// バウンディングボックスを利用して回転し、矩形で切りとった画像を生成
        /// </summary>
        /// <param name="boundingBox">バウンディングボックス</param>
        /// <returns>回転し、矩形で切りとった画像</returns>
        IImage CreateRotatedImage(IBoundingBox boundingBox);

        #endregion

        #region カラーマーキング

        /// <summary>
        /// ラインを引く
        /// </summary>
        /// <param name="startPoint">開始座標</param>
        /// <param name="endPoint">終了座標</param>
        /// <param name="color">色</param>
        /// <param name="thickness">線の太さ</param>
        void DrawLine(Point startPoint, Point endPoint, Color color, int thickness);

        /// <summary>
        /// 円を描く
        /// </summary>
        /// <param name="circle">円</param>
        /// <param name="color">色</param>
        /// <param name="thickness">線の太さ</param>
        void DrawCircle(Circle circle, Color color, int thickness);

        /// <summary>
        /// 輪郭デザイン
        /// </summary>
        /// <param name="contour">輪郭</param>
        /// <param name="color">色</param>
        /// <param name="thickness">線の太さ</param>
        /// <param name="offsetX">オフセットX</param>
        /// <param name="offsetY">オフセットY</param>
        void DrawContours(IImage contour, Color color, int thickness, int offsetX = 0, int offsetY = 0);

        #endregion

        #region ヒストグラム

        /// <summary>
        /// ヒストグラムの作成
        /// </summary>
        /// <param name="size">サイズ</param>
        /// <param name="minRange">ヒストグラムのrange最小値</param>
        /// <param name="maxRange">ヒストグラムのrange最大値</param>
        /// <param name="channel">チャンネル</param>
        /// <param name="mask">マスク画像</param>
        /// <returns>ヒストグラム画像</returns>
        IImage CreateHistogram(int size, float minRange, float maxRange, int channel, IImage mask = null);

        /// <summary>
        /// ヒストグラム画像の作成
        /// </summary>
        /// <param name="foregroundColor">前景色</param>
        /// <param name="backgroundColor">背景色</param>
        /// <returns>ヒストグラム画像</returns>
        IImage CreateHistogramImage(Color foregroundColor, Color backgroundColor);

        /// <summary>
        /// Hueヒストグラム画像の作成
        /// </summary>
        /// <param name="backgroundColor">背景色</param>
        /// <returns>Hueヒストグラム画像</returns>
        IImage CreateHueHistogramImage(Color backgroundColor);

        #endregion

        #region HSV画像

        /// <summary>
        /// HSV化
        /// </summary>
        /// <returns>HSV化した画像</returns>
        IImage CreateHSVImage();

        #endregion

        #region 汎用計算

        /// <summary>
        /// 総和
        /// </summary>
        /// <returns>総和</returns>
        double Sum();

        /// <summary>
        /// 垂直線をひく
        /// </summary>
        /// <param name="col">列</param>
        /// <param name="thickness">線の太さ</param>
        /// <param name="color">色</param>
        void DrawVerticalLine(int col, int thickness, Color color);

		/// <summary>
		/// 複数色で線を引く
		/// </summary>
		/// <param name="startPoint">開始座標</param
		/// <param name="endPoint">終了座標</param>
		/// <param name="colors">色リスト</param>
		/// <param name="thickness">線の太さ</param>
		/// <param name="repetition">反復回数</param>
		void DrawMultiColorLine(Point startPoint, Point endPoint, List<Color> colors, int thickness, int repetition = 1);

		/// <summary>
		/// 複数色で矩形を引く
		/// </summary>
		/// <param name="x">X座標</param
		/// <param name="y">Y座標</param>
		/// <param name="width">幅</param>
		/// <param name="height">高さ</param>
		/// <param name="colors">色リスト</param>
		/// <param name="thickness">線の太さ</param>
		/// <param name="repetition">反復回数</param>
		void DrawMultiColorRect(int x, int y, int width, int height, List<Color> colors, int thickness, int repetition = 1);

		/// <summary>
		/// 複数色で矩形を引く
		/// </summary>
		/// <param name="rectangle">矩形</param
		/// <param name="colors">色リスト</param>
		/// <param name="thickness">線の太さ</param>
		/// <param name="repetition">反復回数</param>
		void DrawMultiColorRect(Rectangle rectangle, List<Color> colors, int thickness, int repetition = 1);

		#endregion

		#region 変換

		/// <summary>
		/// 画像ファイルのバイト配列への変換
		/// </summary>
		/// <param name="ext">ファイルの拡張子</param>
		/// <returns>画像ファイルのバイト配列</returns>
		byte[] ToBytes(string ext = ".png");

		/// <summary>座標リストに変換（EditorBaseで使用）</summary>
		/// <param name="offsetX">オフセットX</param>
		/// <param name="offsetY">オフセットY</param>
		/// <param name="steps">高速化のためのピクセル省略回数（1=省略しない、2=1pixelとばす…）</param>
		/// <returns>座標リスト</returns>
		List<PointD> ToPoints(int offsetX = 0, int offsetY = 0, int steps = 1);

        /// <summary>
        /// 画像を保存
        /// </summary>
        /// <param name="filePath">画像の保存先</param>
        void SaveImage(string filePath);

        #endregion

        #region 最大値最小値

        /// <summary>
        /// 最大値
        /// </summary>
        /// <returns>最大値</returns>
        double Max();

        /// <summary>
        /// 最小値
        /// </summary>
        /// <returns>最小値</returns>
        double Min();

        /// <summary>
        /// SHA256(sha256)でハッシュ値の作成
        /// </summary>
        /// <returns>ハッシュ値</returns>
        string GetSha256();

        #endregion
    }
}
