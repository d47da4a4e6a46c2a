/*
 * Declares the central image contract: a disposable block of pixel data with an id, size, channel
 * count and element size, plus filtering, thresholding, masking, drawing, geometry, feature and
 * export operations. Many operations come in pairs, a Create method that returns a new IImage and
 * a void method of the same stem. The caller chooses between getting a fresh object, itself
 * IDisposable, and acting on this one. IContourPoints, ISuperPixel, IFeatureDescriptor and
 * IHistogram are produced from or passed into its methods.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Belsarel.VI.Core.Data
{
    public interface IImage : IAnalysisData, IDisposable
    {
        Guid Id { get; }
        int ChannelNum { get; }
        int Width { get; }
        int Height { get; }
        /// <summary>
        /// Data is a native-sized integer (nint), so it is pointer-width for the running process
        /// rather than a managed array; DataSize sits beside it as an int.
        /// </summary>
        nint Data { get; }
        int DataSize { get; }
        int ElemSize1 { get; }
        /// <summary>
        /// Split returns a list whose entries are each their own IImage and so each IDisposable.
        /// </summary>
        IList<IImage> Split();
        IImage CreateSplitImage(ColorType color);
        IImage CreateEqualizeHistGrayImage();
        IImage CreateEqualizeHistImage();
        void EqualizeHistImage();
        IImage CreateFlipImage(FlipMode flipMode);
        IImage CreateZeroedImage();
        IImage CreateZeroedImage(int channels);
        IImage CreateGrayMeanImage();
        IImage CreateSameShapeImage(IImage targetImage);
        IImage Clone();
        /// <summary>
        /// Mean returns an int while Max, Min, Variance and Median return double; all five default
        /// to a null mask.
        /// </summary>
        int Mean(IImage mask = null);
        /// <summary>
        /// Kernel sizes default to 3 here, and GaussianFilter also defaults sigmaX to 1.
        /// </summary>
        void MedianFilter(int kernelSize = 3);
        void GaussianFilter(int kernelSize = 3, double sigmaX = 1);
        void Blur(int kernelSize = 3);
        void BilateralFilter(int d, double sigmaSpace, double sigmaColor);
        void UnSharpMaskingFilter(int k);
        void SobelFilter(int xorder, int yorder, int kernelSize);
        void LaplacianFilter(int kernelSize);
        void PrewittFilter();
        void WaterShedCorrect(IImage image, double upperThreshold, double lowerThreshold);
        void ConvertBrightnessAndContrast(double alpha, double beta);
        /// <summary>
        /// All three scans default to a null rectangle.
        /// </summary>
        IList<KeyValuePair<int, int>> GetBinaryFrequencyX(double threshold, Rectangle? rectangle = null);
        IList<int> GetBinaryHistogramX(double threshold, Rectangle? rectangle = null);
        IList<int> GetHistogramX(Rectangle? rectangle = null);
        /// <summary>
        /// Crop takes either four ints or a Rectangle; CropRotatedRect takes either numbers with an
        /// angle or an IBoundingBox.
        /// </summary>
        IImage Crop(int x, int y, int width, int height);
        IImage Crop(Rectangle rectangle);
        IImage CropRotatedRect(int x, int y, int width, int height, double angle);
        IImage CropRotatedRect(IBoundingBox boundingBox);
        IImage FastCrop(IBoundingBox boundingBox);
        IImage CreateRotated90(bool isRight = true);
        /// <summary>
        /// margin defaults to 0 and fill to false in both DrawRect overloads.
        /// </summary>
        void DrawRect(int x, int y, int width, int height, Color color, int thickness, int margin = 0, bool fill = false);
        void DrawRect(Rectangle rectangle, Color color, int thickness, int margin = 0, bool fill = false);
        /// <summary>
        /// One overload takes a single kernelSize and the other separate X and Y sizes; both
        /// default to KernelShape.Rect with autoKernelSizeAdjustment set to true.
        /// </summary>
        void Morphology(MorphologyType morphologyType, int kernelSize = 3, KernelShape kernelShape = KernelShape.Rect, bool autoKernelSizeAdjustment = true);
        void Morphology(MorphologyType morphologyType, int kernelSizeX, int kernelSizeY, KernelShape kernelShape = KernelShape.Rect, bool autoKernelSizeAdjustment = true);
        IImage GetBlobImage(IBlob blob);
        IImage GetBlobsImage(IEnumerable<IBlob> blobs);
        /// <summary>
        /// The upper limits maxSize and maxArea default to -1 while the minimums default to 0, and
        /// overlappingLimit defaults to 1; each key is an IImage paired with a Rectangle.
        /// </summary>
        IDictionary<IImage, Rectangle> CropConnectedComponetRects(IImage scoreMap, double threshold, int width, int height, int minSize = 0, int maxSize = -1, bool centroid = false, int offsetX = 0, int offsetY = 0, int minArea = 0, int maxArea = -1, double overlappingLimit = 1);
        /// <summary>
        /// onlyMaxArea is a nullable bool, so null is a third state apart from true and false.
        /// </summary>
        IDictionary<IImage, Rectangle> CropConnectedComponetRects(IImage scoreMap, double threshold, bool? onlyMaxArea = null);
        IList<IBlob> GetConnectedComponetBlobs(double? threshold = null);
        void FillContours(int minArea, int maxArea);
        IImage CreateFilledContours(int minArea, int maxArea);
        IImage CreateMeanImage();
        IImage CreateAlignmentImage(IImage masterImage);
        void PasteRotatedImage(IImage image, int x, int y, double angle);
        void PasteImage(IImage image, int x, int y);
        void PasteImage(IImage image, IImage mask);
        /// <summary>
        /// Threshold, ThresholdAuto and AdaptiveThreshold each have a Create twin with the same
        /// parameters that returns a new IImage instead of void.
        /// </summary>
        void Threshold(double threshold, bool inverse);
        void ThresholdBlob(double threshold, int settingValue, int minArea = 0);
        IImage CreateThresholdedImage(double threshold, bool inverse);
        void ThresholdAuto(bool inverse);
        IImage CreateThresholdedImageAuto(bool inverse);
        void AdaptiveThreshold(AdaptiveThresholdType adaptiveThresholdType, bool inverse, int blockSize, double c);
        IImage CreateAdaptiveThresholdedImage(AdaptiveThresholdType adaptiveThresholdType, bool inverse, int blockSize, double c);
        IImage CreateGrayFloodFill(Point seedPoint);
        IImage CreateForegroundImage(IImage mask, IImage hardMask);
        IImage CreateAlphaImage(IImage mask);
        IImage CreateColorImage(bool alphaChannel = false);
        IImage CreateColorImage(int r, int g, int b, bool drawBorder);
        void ConvertChannel(int channels);
        void ConvertChannelEx(int channels);
        /// <summary>
        /// Only BitwiseAnd takes an optional mask; BitwiseOR, BitwiseXOR and BitwiseNot take none.
        /// </summary>
        void BitwiseAnd(IImage right, IImage mask = null);
        void BitwiseOR(IImage right);
        void BitwiseXOR(IImage right);
        void BitwiseNot();
        /// <summary>
        /// The Intersected variants take an x, y position for the right-hand image.
        /// </summary>
        void BitwiseAndIntersected(IImage right, int x, int y);
        void BitwiseORIntersected(IImage right, int x, int y);
        /// <summary>
        /// weight defaults to 0.5 in every AddWeighted overload, in both the void and the Create
        /// forms.
        /// </summary>
        void AddWeighted(IImage right, double weight = 0.5);
        void AddWeighted(IImage right, IImage mask, double weight = 0.5);
        IImage CreateBitwiseAndImage(IImage right, IImage mask = null);
        void AbsoluteDifference(IImage right);
        IImage CreateAbsoluteDifference(IImage right);
        /// <summary>
        /// gamma defaults to 2 in both gamma methods.
        /// </summary>
        IImage CreateGammaImage(double gamma = 2);
        void GammaImage(double gamma = 2);
        IImage CreateCLAHEImage(int tileScale = 32, int clipLimit = 2);
        IImage CreateBitwiseORImage(IImage right);
        IImage CreateBitwiseXORImage(IImage right);
        IImage CreateBitwiseNotImage();
        IImage CreateAddWeightedImage(IImage right, double weight = 0.5);
        IImage CreateAddWeightedImage(IImage right, IImage mask, double weight = 0.5);
        IImage CreateSubtractImage(IImage right);
        void Mask(IImage mask);
        void MaskColorDesignation(IImage mask, double threshold, bool inverse, Color color);
        void FillMaskImage(IImage mask, Color color);
        IImage CreateMaskedImage(IImage mask, double threshold, bool inverse);
        IImage CreateMaskedImageColorDesignation(IImage mask, double threshold, bool inverse, Color color);
        IImage CreateFillMaskImage(IImage mask, Color color);
        IImage CreateROIMaskImage(IReadOnlyList<IBoundingBox> rois);
        IImage CreateDesignationColorMask(Color lowerColor, Color upperColor);
        IImage CreateTileImage(Size size);
        /// <summary>
        /// ToBitmap returns a System.Drawing Bitmap, which is itself IDisposable.
        /// </summary>
        Bitmap ToBitmap();
        IImage CreateGrayscaledImage();
        void GrayscaledImage();
        /// <summary>
        /// Both resize methods default to ResizeMode.Linear, the zero member of that enum.
        /// </summary>
        void Resize(int width, int height, ResizeMode resizeMode = ResizeMode.Linear);
        IImage CreateResizedImage(int width, int height, ResizeMode resizeMode = ResizeMode.Linear);
        IImage CreateHeatmapImage();
        /// <summary>
        /// This overload hands back blobs through an out list as well as returning the heatmap.
        /// </summary>
        IImage CreateHeatmapImage(double threshold, bool addMask, out IList<IBlob> blobs);
        double CalculateOffsetRotation(IImage master, bool optimizeSize = true);
        /// <summary>
        /// Trapezoid correction takes either a binary image or a list of PointD, each in a Create
        /// and a void form.
        /// </summary>
        IImage CreateCorrectTrapezoid(IImage binaryTrapezoid);
        void CorrectTrapezoid(IImage binaryTrapezoid);
        IImage CreateCorrectTrapezoid(List<PointD> points);
        void CorrectTrapezoid(List<PointD> points);
        IImage CreateWarpPolarImage(Size size, PointD centerPoint, double radius, bool isInside);
        void WarpPolarImage(Size size, PointD centerPoint, double radius, bool isInside);
        IImage CreateRotateCorrectionImage(bool landscape = true);
        IImage CreateTranslateCorrectionImage(IImage templateImage);
        IImage CreateKeyPointCorrectionImage(IImage train, int matchMaxNumber = 10);
        /// <summary>
        /// Defaults: regionSize 10, ruler 10, numIterations 10, minElementSize 20, rate 1.
        /// </summary>
        ISuperPixel CreateSuperPixel(int regionSize = 10, float ruler = 10, int numIterations = 10, int minElementSize = 20, double rate = 1);
        /// <summary>
        /// Label keys are ushort, so at most 65,536 distinct labels fit.
        /// </summary>
        Dictionary<ushort, IList<PointUS>> CreateLabelPointDictionary(int labelCount);
        void MaskedPointImage(IList<PointUS> points);
        IList<ushort> GetLabels(IImage mask = null);
        IList<IContour> CreateContours(bool useTree);
        IImage CreateRotatedImage(IBoundingBox boundingBox, bool angleInverse = false);
        IImage CreateMatchTemplateImage(IImage templateImage);
        IImage CreateDistanceTransform();
        void DrawLine(Point startPoint, Point endPoint, Color color, int thickness);
        void DrawPolyLines(List<List<Point>> pointsList, bool isClosed, Color color, int thickness);
        void DrawCircle(Circle circle, Color color, int thickness);
        void DrawEllipse(Ellipse ellipse, Color color, int thickness);
        void DrawContours(IContourPoints contour, Color color, int thickness, int offsetX = 0, int offsetY = 0);
        IImage CreateHistogram(int size, float minRange, float maxRange, int channel, IImage mask = null);
        IImage CreateHistogramImage(Color foregroundColor, Color backgroundColor);
        IImage CreateHueHistogramImage(Color backgroundColor);
        /// <summary>
        /// color is a nullable Color and defaults to null.
        /// </summary>
        void CopyMakeBorder(int top, int bottom, int left, int right, BorderType borderType, Color? color = null);
        /// <summary>
        /// The AKAZE defaults use MLDB descriptors, threshold 0.001, four octaves, four octave
        /// layers and DiffPmG2 diffusivity.
        /// </summary>
        IFeatureDescriptor CreateAKAZEFeatureDescriptor(IBoundingBox boundingBox = null, IImage maskImage = null, AKAZEDescriptorType descriptorType = AKAZEDescriptorType.MLDB, int descriptorSize = 0, int descriptorChannels = 3, float threshold = 0.001f, int nOctaves = 4, int nOctaveLayers = 4, KAZEDiffusivityType diffusivity = KAZEDiffusivityType.DiffPmG2);
        /// <summary>
        /// ORB defaults: 500 features, scale factor 1.2, 8 levels, edge threshold and patch size
        /// 31, Harris scoring and fast threshold 20.
        /// </summary>
        IFeatureDescriptor CreateORBFeatureDescriptor(IBoundingBox boundingBox = null, IImage maskImage = null, int nFeatures = 500, float scaleFactor = 1.2f, int nLevels = 8, int edgeThreshold = 31, int firstLevel = 0, int wtaK = 2, ORBScoreType scoreType = ORBScoreType.Harris, int patchSize = 31, int fastThreshold = 20);
        IFeatureDescriptor CreateSIFTFeatureDescriptor(IBoundingBox boundingBox = null, IImage maskImage = null, int nFeatures = 0, int nOctaveLayers = 3, double contrastThreshold = 0.04, double edgeThreshold = 10, double sigma = 1.6);
        IImage CreateHSVImage();
        /// <summary>
        /// Both LUT methods take a byte table, so each entry ranges from 0 to 255.
        /// </summary>
        IImage CreateLUTImage(byte[] table);
        void LUT(byte[] table);
        double Sum();
        void DrawVerticalLine(int col, int thickness, Color color, double rate = 1);
        /// <summary>
        /// ext defaults to ".png" and imageQuality to null, the same nullable quality that
        /// SaveImage takes.
        /// </summary>
        byte[] ToBytes(string ext = ".png", int? imageQuality = null);
        byte[] ToDataBytes();
        void To8BitImage();
        void SaveImage(string filePath, int? imageQuality = null);
        double Max(IImage mask = null);
        double Min(IImage mask = null);
        double Variance(IImage mask = null);
        double Median(IImage mask = null);
        string GetSha256();
        bool IsAllZero(Rectangle? rectangle = null);
        int CountNonZero();
    }
}
