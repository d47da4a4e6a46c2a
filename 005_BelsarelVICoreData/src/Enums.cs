/*
 * Option enums shared across the data layer: comparison operators, histogram and color channel
 * selectors, flip directions, adaptive threshold methods, border extrapolation modes and feature
 * descriptor kinds. Except for the ColorType aliases, every member takes the next integer starting
 * at 0, so inserting or reordering members changes their numeric values.
 */
namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// 比較演算子
    /// </summary>
    public enum ComparisonOperator
    {
        Equal,
        NotEqual,
        LessThan,
        LessThanOrEqual,
        GreaterThan,
        GreaterThanOrEqual,
    }

    /// <summary>
    /// 大小比較に限定した比較演算子
    /// </summary>
    public enum ComparisonSizeLimitedOperator
    {
        /// <summary>
        /// These values differ from ComparisonOperator: LessThan is 0 here but 2 there, so convert
        /// between the two enums by name, not by casting.
        /// </summary>
        LessThan,
        LessThanOrEqual,
        GreaterThan,
        GreaterThanOrEqual,
    }

    /// <summary>
    /// ヒストグラムの種類
    /// </summary>
    public enum HistogramType
    {
        Grayscale,
        RGB,
        HSV,
    }

    /// <summary>
    /// ヒストグラムの色要素
    /// </summary>
    public enum HistogramColorType
    {
        Grayscale,
        Red,
        Green,
        Blue,
        Hue,
        Saturation,
        Value,
    }

    /// <summary>
    /// 画像の色要素（BGR_B などは同じ要素の別名）
    /// </summary>
    public enum ColorType
    {
        Unknown,
        Gray,
        All,
        /// <summary>
        /// Blue is 3, Green is 4, Red is 5 and Alpha is 6.
        /// </summary>
        Blue,
        Green,
        Red,
        Alpha,
        /// <summary>
        /// An alias has the same value as its channel, so a switch cannot hold separate cases for
        /// Blue and BGR_B.
        /// </summary>
        BGR_B = Blue,
        BGR_G = Green,
        BGR_R = Red,
        ALPHA = Alpha,
    }

    /// <summary>
    /// 画像の反転方向
    /// </summary>
    public enum FlipMode
    {
        None,
        Horizontal,
        Vertical,
        Both,
    }

    /// <summary>
    /// 適応的二値化の閾値算出方法
    /// </summary>
    public enum AdaptiveThresholdType
    {
        Mean,
        Gaussian,
    }

    /// <summary>
    /// 画像の外挿方法
    /// </summary>
    public enum BorderType
    {
        Constant,
        Replicate,
        Reflect,
        Wrap,
        Reflect101,
        Transparent,
        /// <summary>
        /// Default is 6.
        /// </summary>
        Default,
    }

    /// <summary>
    /// AKAZE の記述子の種類
    /// </summary>
    public enum AKAZEDescriptorType
    {
        KAZE,
        KAZE_UPRIGHT,
        MLDB,
        MLDB_UPRIGHT,
    }

    /// <summary>
    /// 特徴量記述子の種類
    /// </summary>
    public enum FeatureDescriptorType
    {
        Akaze,
        ORB,
        Sift,
    }
}
