using Belsarel.VI.Core.Data.ImagePlugins;
using System;
using System.Drawing;

namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// 輪郭情報を保持するクラスです。
    /// </summary>
    public class Contour : IContour, IDisposable
    {
        #region メンバ変数

        /// <summary>
        /// This guards Dispose(bool) so the members are released at most once.
        /// </summary>
        private bool disposed;

        #endregion

        #region プロパティ

        /// <summary>
        /// 検出した輪郭の座標を取得します。
        /// 輪郭座標を持たない場合は、<b>null</b>を返却します。
        /// <para>座標は、領域の矩形左上から相対的な位置 [pixel] で取得されます。</para>
        /// </summary>
        public IImage Points { get; private set; }

        /// <summary>
        /// 座標群の外接矩形情報を設定 or 取得します。
        /// </summary>
        public IBoundingBox PointsBoundingBox { get; set; }

        /// <summary>
        /// <see cref="Belsarel.VI.Core.Data.BoundingBox">外接矩形</see>情報を設定 or 取得します。
        /// </summary>
        public IBoundingBox BoundingBox { get; set; }

        /// <summary>
        /// 検出した輪郭の面積サイズ [画素] を取得します。
        /// </summary>
        public double? Area { get; private set; }

        /// <summary>
        /// 検出した輪郭の長さ [画素] を取得します。
        /// </summary>
        public double? ContourLength { get; private set; }

        /// <summary>
        /// 穴の輪郭情報を取得します。
        /// </summary>
        public Holes Holes { get; private set; }

        /// <summary>
        /// 輪郭の丸みを設定 or 取得します。
        /// </summary>
        public Roundness Roundness { get; private set; }

        /// <summary>
        /// 輪郭の丸み率を設定 or 取得します。
        /// </summary>
        public double? Circularity { get; private set; }

        /// <summary>
        /// 輪郭の線形度合いを設定 or 取得します。
        /// </summary>
        public Linearity Linearity { get; private set; }

        /// <summary>
        /// 凸包情報を設定 or 取得します。
        /// </summary>
        public ConvexHull ConvexHull { get; private set; }

        /// <summary>
        /// 検出した輪郭の線分群の長さを取得します。
        /// 目的は、周囲長が乱降下する長方形などで「こってり感」を表現します。
        /// </summary>
        public LineLength LineLength { get; private set; }

        /// <summary>
        /// 輪郭の多角形近似情報を設定 or 取得します。
        /// </summary>
        public Polygon Polygon { get; private set; }

        /// <summary>
        /// 輪郭間の最も離れた点 2 点間の距離を設定 or 取得します。
        /// </summary>
        public PointPair FarthestDistancePointPair { get; private set; }

        /// <summary>
        /// 任意の 2 点間の直線の傾きを設定 or 取得します。
        /// </summary>
        public LineSlope LineSlope { get; private set; }

        /// <summary>
        /// 検出輪郭の情報が有効な場合は、<b>true</b>であることを設定 or 取得します。
        /// 輪郭情報でフィルタリングされた場合は、<b>false</b>となります。
        /// </summary>
        public bool IsEnabled { get; private set; }

        /// <summary>
        /// 輪郭の ID を設定 or 取得します。
        /// </summary>
        public int Id { get; set; }

        #endregion

        /// <summary>
        /// 検出した輪郭の座標群を設定して、<see cref="Belsarel.VI.Core.Data.Contour">Contour</see>クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="points">検出した輪郭の座標群。座標は、領域の矩形左上から相対的な位置 [pixel] で指定します。</param>
        /// <param name="holes">検出した輪郭の穴輪郭。存在しない場合は<b>null</b>で指定します。</param>
        public Contour(IImage points, Holes holes = null)
        {
            Points = points;
            this.Holes = holes;
            // Every new contour starts enabled. Only the Check methods clear this flag.
            IsEnabled = true;
            // This is computed once here. Assigning other points later is not possible, because
            // the Points setter is private.
            PointsBoundingBox = Points?.CalculateBoundingRect();
        }

        /// <summary>
        /// 座標群から輪郭の面積を計算し、<see cref="Belsarel.VI.Core.Data.Contour.Area">Area</see>プロパティに設定します。
        /// </summary>
        /// <para>座標が存在しない場合は、<b>null</b>を設定して帰ります。</para>
        public void CalculateArea()
        {
            Area = Points.ContourArea();
        }

        /// <summary>
        /// 座標群から輪郭の長さを計算し、<see cref="Belsarel.VI.Core.Data.Contour.ContourLength">ContourLength</see>プロパティに設定します。
        /// </summary>
        /// <para>座標が存在しない場合は、<b>null</b>を設定して帰ります。</para>
        public void CalculateLength()
        {
            ContourLength = Points.ArcLength(true);
        }

        /// <summary>
        /// 座標群から輪郭の丸みを計算し、<see cref="Belsarel.VI.Core.Data.Contour.Roundness">Roundness</see>プロパティに設定します。
        /// </summary>
        /// <para>座標が存在しない場合は、<b>null</b>を設定して帰ります。</para>
        public void CalculateRoundness()
        {
            Roundness = Points.CalculateRoundness();
        }

        /// <summary>
        /// 座標群から輪郭の丸み率を計算し、<see cref="Belsarel.VI.Core.Data.Contour.Circularity">Circularity</see>プロパティに設定します。
        /// </summary>
        /// <para>座標が存在しない場合は、<b>null</b>を設定して帰ります。</para>
        public void CalculateCircularity()
        {
            // A stored Area or ContourLength is used when present. Otherwise the value is computed
            // here only and not stored, so Area and ContourLength stay unchanged.
            var area = Area?? Points.ContourArea();
            // The argument matches CalculateLength, so a stored length and this fallback give the
            // same value.
            var length = ContourLength?? Points.ArcLength(true);
            // Circularity is 4πA/L², held to the range 0 to 1. A circle of radius 10 has A =
            // 314.16 and L = 62.83, which gives 1.0. A 10 by 10 square has A = 100 and L = 40,
            // which gives 4π·100/1600 ≈ 0.785. If area and length are both zero, the quotient is
            // NaN, and Math.Min and Math.Max pass NaN through. A null area or length gives a null
            // Circularity.
            Circularity = Math.Max(Math.Min(area * 4.0 * Math.PI / (length * length), 1.0), 0.0);
        }

        /// <summary>
        /// 座標群から輪郭の線形度合いを計算し、<see cref="Belsarel.VI.Core.Data.Contour.Linearity">Linearity</see>プロパティに設定します。
        /// </summary>
        /// <param name="allowableDistance">直線とみなす近似直線からの最大絶対距離 [pixel]。</param>
        /// <para>座標が存在しない場合は、<b>null</b>を設定して帰ります。</para>
        public void CalculateLinearity(double allowableDistance)
        {
            Linearity = Points.CalculateLinearity(allowableDistance);
        }

        /// <summary>
        /// 座標群から輪郭の凸包を計算し、<see cref="Belsarel.VI.Core.Data.Contour.ConvexHull">ConvexHull</see>プロパティに設定します。
        /// </summary>
        /// <param name="minLength">凸包が構成する線分フィルタリングの最小しきい値 [pixel]。</param>
        /// <param name="maxLength">凸包が構成する線分フィルタリングの最大しきい値 [pixel]。</param>
        /// <para>近似直線が存在しない場合は、<b>null</b>を設定して帰ります。</para>
        /// <para>
        /// 指定したしきい値の範囲は、(最小しきい値 &lt;= 検出値) かつ
        /// (最大しきい値 &lt;= 0 または 検出値 &lt; 最大しきい値) の関係で評価します。
        /// 最小しきい値 &lt;= 最大しきい値の値が指定されて、かつ、最大しきい値 &lt; 0 の場合は
        /// 下限のみのしきい値評価となります。
        /// </para>
        public void CalculateConvexHull(double minLength, double maxLength)
        {
            // Each call builds a new hull, and the length limits are applied to that new hull
            // right away. Limits given to an earlier call do not carry over.
            ConvexHull = Points.CalculateConvexHull();
            ConvexHull.CheckLineLength(minLength, maxLength);
        }

        /// <summary>
        /// 座標群から片側が湾曲している場合の Point 群の全長と、湾曲していない場合の Point 群の全長を計算し、<see cref="Belsarel.VI.Core.Data.Contour.LineLength">LineLength</see>プロパティに設定します。
        /// </summary>
        public void CalculateLineLength()
        {
            LineLength = Points.CalcLineLength();
        }

        /// <summary>
        /// 座標群の多角形近似を計算し、<see cref="Belsarel.VI.Core.Data.Contour.Polygon">Polygon</see>プロパティに設定します。
        /// </summary>
        /// <param name="lineCount">多角形の数。</param>
        public void CalculatePolygonApproximation(int lineCount)
        {
            Polygon = Points.CalcPolygonApproximation(lineCount);
        }

        /// <summary>
        /// 座標群の間で最も離れた点 2 点間の距離を計算し、<see cref="Belsarel.VI.Core.Data.Contour.FarthestDistancePointPair">FarthestDistancePointPair</see>プロパティに設定します。
        /// </summary>
        public void CalculateFarthestDistance()
        {
            FarthestDistancePointPair = Points.CalcFarthestDistancePointPair();
        }


        /// <summary>
        /// 座標群の間で最も離れた点 2 点間の直線の傾きを計算し、<see cref="Belsarel.VI.Core.Data.Contour.LineSlope">LineSlope</see>プロパティに設定します。
        /// </summary>
        public void CalculateLineSlope()
        {
            LineSlope = Points.CalcLineSlope();
        }

        /// <summary>
        /// 指定した面積の範囲内であるかをチェックして、<see cref="Belsarel.VI.Core.Data.Contour.IsEnabled">IsEnabled</see>プロパティの有効状態を変更します。
        /// </summary>
        /// <param name="minArea">許容する最小面積 [pixel]。</param>
        /// <param name="maxArea">許容する最大面積 [pixel]。</param>
        /// <param name="isOutRange">面積の範囲の外をチェックする場合は、<b>true</b>を指定します。</param>
        /// <para>
        /// 指定したしきい値の範囲は、(最小しきい値 &lt;= 検出値) かつ
        /// (最大しきい値 &lt; 0 または 検出値 &lt;= 最大しきい値) の関係で評価します。
        /// 最小しきい値 &lt;= 最大しきい値の値が指定されて、かつ、最大しきい値 &lt; 0 の場合は
        /// 下限のみのしきい値評価となります。
        /// </para>
        public void CheckArea(double minArea, double maxArea, bool isOutRange)
        {
            // With isOutRange set, values strictly between min and max are disabled, or all values
            // above min when max is negative. Without it, values outside [min, max] are disabled,
            // and a negative max removes the upper bound. For min 10 and max 100 without
            // isOutRange, 5 and 101 are disabled and 10 and 100 stay enabled. With isOutRange, 50
            // is disabled and 10 and 100 stay enabled. A null Area makes every lifted comparison
            // false, so the contour stays enabled.
            var ret = isOutRange
                ? (Area > minArea) && ((Area < maxArea) || (maxArea < 0))
                : (Area < minArea) || ((maxArea >= 0) && (Area > maxArea));
            // Checks only ever clear IsEnabled and never set it back, so one failing check
            // disables the contour for all later checks.
            if (ret)
            {
                IsEnabled = false;
            }
        }

        /// <summary>
        /// 指定した長さの範囲内であるかをチェックして、<see cref="Belsarel.VI.Core.Data.Contour.IsEnabled">IsEnabled</see>プロパティの有効状態を変更します。
        /// </summary>
        /// <param name="minLength">許容する最小長さ [pixel]。</param>
        /// <param name="maxLength">許容する最大長さ [pixel]。</param>
        /// <param name="isOutRange">長さの範囲の外をチェックする場合は、<b>true</b>を指定します。</param>
        /// <para>
        /// 指定したしきい値の範囲は、(最小しきい値 &lt;= 検出値) かつ
        /// (最大しきい値 &lt; 0 または 検出値 &lt;= 最大しきい値) の関係で評価します。
        /// 最小しきい値 &lt;= 最大しきい値の値が指定されて、かつ、最大しきい値 &lt; 0 の場合は
        /// 下限のみのしきい値評価となります。
        /// </para>
        public void CheckLength(double minLength, double maxLength, bool isOutRange)
        {
            // This uses the same bound rules as CheckArea. A null ContourLength, for example
            // before CalculateLength, leaves the contour enabled.
            var ret = isOutRange
                ? (ContourLength > minLength) && ((ContourLength < maxLength) || (maxLength < 0))
                : (ContourLength < minLength) || ((maxLength >= 0) && (ContourLength > maxLength));
            if (ret)
            {
                IsEnabled = false;
            }
        }

        /// <summary>
        /// 指定した穴輪郭の個数の範囲内であるかをチェックして、<see cref="Belsarel.VI.Core.Data.Contour.IsEnabled">IsEnabled</see>プロパティの有効状態を変更します。
        /// </summary>
        /// <param name="minCount">許容する穴輪郭の個数の最小値。</param>
        /// <param name="maxCount">許容する穴輪郭の個数の最大値。</param>
        /// <param name="isOutRange">穴輪郭の個数の範囲の外をチェックする場合は、<b>true</b>を指定します。</param>
        /// <para>
        /// 指定したしきい値の範囲は、(最小しきい値 &lt;= 検出値) かつ
        /// (最大しきい値 &lt; 0 または 検出値 &lt;= 最大しきい値) の関係で評価します。
        /// 最小しきい値 &lt;= 最大しきい値の値が指定されて、かつ、最大しきい値 &lt; 0 の場合は
        /// 下限のみのしきい値評価となります。
        /// </para>
        public void CheckHoles(int minCount, int maxCount, bool isOutRange)
        {
            // A contour built without Holes counts as having none.
            var count = Holes?.Count ?? 0;
            var ret = isOutRange
                ? (count > minCount) && ((count < maxCount) || (maxCount < 0))
                : (count < minCount) || ((maxCount >= 0) && (count > maxCount));
            if (ret)
            {
                IsEnabled = false;
            }
        }

        /// <summary>
        /// 指定した輪郭の丸みの範囲内であるかをチェックして、<see cref="Belsarel.VI.Core.Data.Contour.IsEnabled">IsEnabled</see>プロパティの有効状態を変更します。
        /// </summary>
        /// <param name="minRate">許容する輪郭の丸みの最小値。</param>
        /// <param name="maxRate">許容する輪郭の丸みの最大値。</param>
        /// <param name="isOutRange">輪郭の丸みの範囲の外をチェックする場合は、<b>true</b>を指定します。</param>
        /// <para>
        /// 指定したしきい値の範囲は、(最小しきい値 &lt;= 検出値 &lt;= 最大しきい値) の関係で評価します。
        /// </para>
        public void CheckRoundness(double minRate, double maxRate, bool isOutRange)
        {
            // Both bounds always apply here and a negative max has no special meaning. Without
            // isOutRange, a negative max disables every rate above it.
            var ret = isOutRange
                ? (Roundness.Rate > minRate) && (Roundness.Rate < maxRate)
                : (Roundness.Rate < minRate) || (Roundness.Rate > maxRate);
            if (ret)
            {
                IsEnabled = false;
            }
        }

        /// <summary>
        /// 指定した輪郭の丸み率の範囲内であるかをチェックして、<see cref="Belsarel.VI.Core.Data.Contour.IsEnabled">IsEnabled</see>プロパティの有効状態を変更します。
        /// </summary>
        /// <param name="minRate">許容する輪郭の丸み率の最小値。</param>
        /// <param name="maxRate">許容する輪郭の丸み率の最大値。</param>
        /// <param name="isOutRange">輪郭の丸み率の範囲の外をチェックする場合は、<b>true</b>を指定します。</param>
        /// <para>
        /// 指定したしきい値の範囲は、(最小しきい値 &lt;= 検出値 &lt;= 最大しきい値) の関係で評価します。
        /// </para>
        public void CheckCircularity(double minRate, double maxRate, bool isOutRange)
        {
            // Circularity is at most 1 once calculated, so a max of 1 or more never disables from
            // above. A null Circularity leaves the contour enabled.
            var ret = isOutRange
                ? (Circularity > minRate) && (Circularity < maxRate)
                : (Circularity < minRate) || (Circularity > maxRate);
            if (ret)
            {
                IsEnabled = false;
            }
        }

        /// <summary>
        /// 指定した輪郭の線形度合いの範囲内であるかをチェックして、<see cref="Belsarel.VI.Core.Data.Contour.IsEnabled">IsEnabled</see>プロパティの有効状態を変更します。
        /// </summary>
        /// <param name="minRate">許容する輪郭の線形度合いの最小値。</param>
        /// <param name="maxRate">許容する輪郭の線形度合いの最大値。</param>
        /// <param name="isOutRange">輪郭の線形度合いの範囲の外をチェックする場合は、<b>true</b>を指定します。</param>
        /// <para>
        /// 指定したしきい値の範囲は、(最小しきい値 &lt;= 検出値 &lt;= 最大しきい値) の関係で評価します。
        /// </para>
        public void CheckLinearity(double minRate, double maxRate, bool isOutRange)
        {
            var ret = isOutRange
                ? (Linearity.Rate > minRate) && (Linearity.Rate < maxRate)
                : (Linearity.Rate < minRate) || (Linearity.Rate > maxRate);
            if (ret)
            {
                IsEnabled = false;
            }
        }

        /// <summary>
        /// 指定した凸包の個数の範囲内であるかをチェックして、<see cref="Belsarel.VI.Core.Data.Contour.IsEnabled">IsEnabled</see>プロパティの有効状態を変更します。
        /// </summary>
        /// <param name="minCount">許容する凸包の個数の最小値。</param>
        /// <param name="maxCount">許容する凸包の個数の最大値。</param>
        /// <param name="isOutRange">凸包の個数の範囲の外をチェックする場合は、<b>true</b>を指定します。</param>
        /// <para>
        /// 指定したしきい値の範囲は、(最小しきい値 &lt;= 検出値) かつ
        /// (最大しきい値 &lt; 0 または 検出値 &lt;= 最大しきい値) の関係で評価します。
        /// 最小しきい値 &lt;= 最大しきい値の値が指定されて、かつ、最大しきい値 &lt; 0 の場合は
        /// 下限のみのしきい値評価となります。
        /// </para>
        public void CheckConvexHull(int minCount, int maxCount, bool isOutRange)
        {
            // This uses the same bound rules as CheckArea and reads the hull built by the last
            // CalculateConvexHull call.
            var ret = isOutRange
                ? (ConvexHull.Count > minCount) && ((ConvexHull.Count < maxCount) || (maxCount < 0))
                : (ConvexHull.Count < minCount) || ((maxCount >= 0) && (ConvexHull.Count > maxCount));
            if (ret)
            {
                IsEnabled = false;
            }
        }

        /// <summary>
        /// 指定した線分群の長さの範囲内であるかをチェックして、<see cref="Belsarel.VI.Core.Data.Contour.IsEnabled">IsEnabled</see>プロパティの有効状態を変更します。
        /// </summary>
        /// <param name="minLength">許容する線分群の長さの最小値 [pixel]。</param>
        /// <param name="maxLength">許容する線分群の長さの最大値 [pixel]。</param>
        /// <param name="isOutRange">線分群の長さの範囲の外をチェックする場合は、<b>true</b>を指定します。</param>
        /// <para>
        /// 指定したしきい値の範囲は、(最小しきい値 &lt;= 検出値) かつ
        /// (最大しきい値 &lt; 0 または 検出値 &lt;= 最大しきい値) の関係で評価します。
        /// 最小しきい値 &lt;= 最大しきい値の値が指定されて、かつ、最大しきい値 &lt; 0 の場合は
        /// 下限のみのしきい値評価となります。
        /// </para>
        public void CheckLineLength(double minLength, double maxLength, bool isOutRange)
        {
            var ret = isOutRange
                ? (LineLength.Length > minLength) && ((LineLength.Length < maxLength) || (maxLength < 0))
                : (LineLength.Length < minLength) || ((maxLength >= 0) && (LineLength.Length > maxLength));
            if (ret)
            {
                IsEnabled = false;
            }
        }

        /// <summary>
        /// 指定した多角形近似の範囲内であるかをチェックして、<see cref="Belsarel.VI.Core.Data.Contour.IsEnabled">IsEnabled</see>プロパティの有効状態を変更します。
        /// </summary>
        /// <param name="lineCount">多角形の数。</param>
        /// <param name="minLength">許容する多角形を構成する線分の長さの最小値 [pixel]。</param>
        /// <param name="maxLength">許容する多角形を構成する線分の長さの最大値 [pixel]。</param>
        /// <param name="isOutRange">多角形の多角形近似の範囲の外をチェックする場合は、<b>true</b>を指定します。</param>
        /// <para>
        /// 指定したしきい値の範囲は、(最小しきい値 &lt;= 検出値) かつ
        /// (最大しきい値 &lt;= 0 または 検出値 &lt; 最大しきい値) の関係で評価します。
        /// 最小しきい値 &lt;= 最大しきい値の値が指定されて、かつ、最大しきい値 &lt; 0 の場合は
        /// 下限のみのしきい値評価となります。
        /// </para>
        public void CheckPolygonApproximation(int lineCount, double minLength, double maxLength, bool isOutRange)
        {
            // Only the line count decides the result. minLength and maxLength go to the polygon's
            // own check, which runs before LineCount is read.
            Polygon.CheckDistance(minLength, maxLength);
            var ret = Polygon.LineCount == lineCount;
            // With isOutRange, a polygon with exactly lineCount lines is disabled. Without it, any
            // other count is disabled.
            if (isOutRange ? ret : !ret)
            {
                IsEnabled = false;
            }
        }

        /// <summary>
        /// 指定した座標間の距離の範囲内であるかをチェックして、<see cref="Belsarel.VI.Core.Data.Contour.IsEnabled">IsEnabled</see>プロパティの有効状態を変更します。
        /// </summary>
        /// <param name="minLength">許容する座標間の距離の最小値 [pixel]。</param>
        /// <param name="maxLength">許容する座標間の距離の最大値 [pixel]。</param>
        /// <param name="isOutRange">座標間の距離の範囲の外をチェックする場合は、<b>true</b>を指定します。</param>
        /// <para>
        /// 指定したしきい値の範囲は、(最小しきい値 &lt;= 検出値) かつ
        /// (最大しきい値 &lt; 0 または 検出値 &lt;= 最大しきい値) の関係で評価します。
        /// 最小しきい値 &lt;= 最大しきい値の値が指定されて、かつ、最大しきい値 &lt; 0 の場合は
        /// 下限のみのしきい値評価となります。
        /// </para>
        public void CheckFarthestDistance(double minLength, double maxLength, bool isOutRange)
        {
            var ret = isOutRange
                ? (FarthestDistancePointPair.Distance > minLength) && ((FarthestDistancePointPair.Distance < maxLength) || (maxLength < 0))
                : (FarthestDistancePointPair.Distance < minLength) || ((maxLength >= 0) && (FarthestDistancePointPair.Distance > maxLength));
            if (ret)
            {
                IsEnabled = false;
            }
        }

        /// <summary>
        /// 指定した直線の傾きの範囲内であるかをチェックして、<see cref="Belsarel.VI.Core.Data.Contour.IsEnabled">IsEnabled</see>プロパティの有効状態を変更します。
        /// </summary>
        /// <param name="minSlope">許容する任意の 2 点間の直線の傾きの最小値。</param>
        /// <param name="maxSlope">許容する任意の 2 点間の直線の傾きの最大値。</param>
        /// <param name="isOutRange">直線の傾きの範囲の外をチェックする場合は、<b>true</b>を指定します。</param>
        /// <para>
        /// 指定したしきい値の範囲は、(最小しきい値 &lt;= 検出値) かつ
        /// (最大しきい値 &lt; 0 または 検出値 &lt;= 最大しきい値) の関係で評価します。
        /// 最小しきい値 &lt;= 最大しきい値の値が指定されて、かつ、最大しきい値 &lt; 0 の場合は
        /// 下限のみのしきい値評価となります。
        /// </para>
        public void CheckLineSlope(double minSlope, double maxSlope, bool isOutRange)
        {
            var ret = isOutRange
                ? (LineSlope.Slope > minSlope) && ((LineSlope.Slope < maxSlope) || (maxSlope < 0))
                : (LineSlope.Slope < minSlope) || ((maxSlope >= 0) && (LineSlope.Slope > maxSlope));
            if (ret)
            {
                IsEnabled = false;
            }
        }

        /// <summary>
        /// 検出した輪郭を囲む、回転を考慮した外接直線と輪郭画像が存在する座標範囲を取得します。
        /// </summary>
        /// <returns>回転を考慮した外接直線と輪郭画像が存在する回転を考慮した検出した輪郭を囲む座標範囲情報。</returns>
        public IBoundingBox GetOriginBoundingBox()
        {
            var ret = new BoundingBox();
            var boxPoint = BoundingBox.Rect;
            var boxPoints = PointsBoundingBox.Rect;
            // The points box is shifted by the top-left of BoundingBox and keeps its own size.
            // With BoundingBox at (100, 50) and a points box at (3, 4) of size 20 by 10, the
            // result is (103, 54, 20, 10).
            ret.Rect = new Rectangle(boxPoint.Left + boxPoints.Left,
                                     boxPoint.Top + boxPoints.Top,
                                     PointsBoundingBox.Width, PointsBoundingBox.Height);
            // The angles add, so a rotation of the points box is stacked on the rotation of
            // BoundingBox.
            ret.Angle = BoundingBox.Angle + PointsBoundingBox.Angle;
            return ret;
        }

        /// <summary>
        /// 指定した画像へ輪郭線を書き込みます。
        /// </summary>
        /// <param name="image">書き込み先の画像。</param>
        /// <param name="color">引数 <paramref name="image"/> の画像が、24 [bit] 画像の場合に利用する突き込む色。</param>
        /// <param name="thickness">書き込む輪郭線の太さ [pixel]。</param>
        /// <param name="offsetX">書き込む X 座標へのオフセット [pixel]。既定値は <b>0</b> です。</param>
        /// <param name="offsetY">書き込む Y 座標へのオフセット [pixel]。既定値は <b>0</b> です。</param>
        /// <exception cref="System.ArgumentNullException">引数 <paramref name="image"/> に <b>null</b> が与えられました。</exception>
        /// <para>座標が存在しない場合は、何もせずに終了します。</para>
        public void Draw(IImage image, Color color, int thickness, int offsetX = 0, int offsetY = 0)
        {
            if (image == null)
            {
                throw new ArgumentNullException(nameof(image));
            }
            image.DrawContours(Points, color, thickness, offsetX, offsetY);
        }

        /// <summary>
        /// 輪郭情報を複製します。
        /// </summary>
        /// <returns>複製した輪郭情報。</returns>
        public Contour Clone()
        {
            // PointsBoundingBox is not copied. The constructor recomputes it from the cloned
            // points.
            return new Contour(Points?.Clone(), Holes?.Clone())
            {
                BoundingBox = BoundingBox?.Clone(),
                Area = Area,
                ContourLength = ContourLength,
                Roundness = Roundness?.Clone(),
                Circularity = Circularity,
                Linearity = Linearity?.Clone(),
                ConvexHull = ConvexHull?.Clone(),
                LineLength = LineLength?.Clone(),
                Polygon = Polygon?.Clone(),
                FarthestDistancePointPair = FarthestDistancePointPair?.Clone(),
                LineSlope = LineSlope?.Clone(),
                IsEnabled = IsEnabled,
                Id = Id,
            };
        }

        /// <summary>
        /// 輪郭情報を <see cref="IBlob"/> 形式に変換します。
        /// </summary>
        /// <param name="isOrigin">座標に原点座標を使用する場合は <b>true</b> を指定します。指定しない場合や、座標群が利用出来ない場合は、座標は算出されません。</param>
        /// <returns>変換した輪郭情報。</returns>
        public IBlob ToBlob(bool isOrigin = false)
        {
            // Both sources need PointsBoundingBox. The constructor leaves it null when no points
            // are given, so in that case it must be assigned from outside.
            var rect = isOrigin ? GetOriginBoundingBox().Rect : PointsBoundingBox.Rect;
            // This is the midpoint of the rectangle. Rectangle.Right is Left plus Width, so (10,
            // 20, 30, 40) gives (25, 40).
            var centroid = new PointD((rect.Left + rect.Right) * 0.5, (rect.Top + rect.Bottom) * 0.5);
            // Without points, for example after Dispose, the area is the full rectangle, such as
            // 30 × 40 = 1200, and the centroid is the rectangle midpoint.
            if (Points == null)
            {
                return new Blob
                {
                    Rect = rect,
                    Area = rect.Width * rect.Height,
                    Centroid = centroid,
                };
            }
            // With points, the moment-based centroid replaces the rectangle midpoint.
            var moments = Points?.Moments() ?? centroid;
            // A stored Area is preferred over recomputing from the points.
            var arae = Area ?? Points?.ContourArea() ?? default(double?);
            return new Blob
            {
                Rect = rect,
                Centroid =　moments,
                Area = (int)Math.Round((double)arae, MidpointRounding.AwayFromZero),
            };
        }

        /// <summary>
        /// オブジェクトが使用しているリソースを解放します。
        /// </summary>
        /// <param name="disposing">マネージリソース解放の場合は、<b>true</b>を指定します。</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            if (disposing)
            {
                // Dispose managed resources.
                Points?.Dispose();
                // Setting these to null lets later code see that the resources are gone. The
                // disposed flag turns any repeated Dispose call into a no-op.
                Points = null;
                Holes?.Dispose();
                Holes = null;
                ConvexHull?.Dispose();
                ConvexHull = null;
            }
            // This is set even when disposing is false, so a later Dispose(true) does not release
            // the managed members.
            disposed = true;
        }

        /// <summary>
        /// オブジェクトが使用しているリソースを解放します。
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
