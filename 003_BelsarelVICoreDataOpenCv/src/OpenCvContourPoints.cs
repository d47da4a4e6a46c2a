/*
 * Wraps an OpenCV Mat of integer contour points and measures the contour: area, centroid, length,
 * bounding and rotated boxes, circles and roundness, line fit and linearity, line width, ellipse,
 * polygon approximation and farthest pair. The points are held as N rows by 1 column of two int
 * channels (X, Y), and most members either pass that Mat to an OpenCvSharp routine or read row i
 * through At<Vec2i>(i). Nearly every operation logs an error through LogManager and rethrows it
 * unchanged. CreateResizedImage, ConvexHull and Clone return new instances that own new Mats,
 * while CheckLineLength replaces the held Mat in place. Dispose releases the Mat and sets it to
 * null, so any later member call dereferences null.
 */
using Belsarel.VI.Core.Logging;
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Belsarel.VI.Core.Data.OpenCv
{
    /// <summary>輪郭情報クラス</summary>
    public class OpenCvContourPoints : IContourPoints, IDisposable
    {
        #region 変数

        /// <summary>解放済みフラグ</summary>
        private bool disposedValue;

        /// <summary>輪郭情報</summary>
        private Mat? contourPoints;

        #endregion

        #region プロパティ

        /// <summary>チャンネル数</summary>
        public int ChannelNum => contourPoints!.Channels();

        /// <summary>幅</summary>
        public int Width => contourPoints!.Width;

        /// <summary>高さ</summary>
        public int Height => contourPoints!.Height;

        #endregion

        #region コンストラクタ

        /// <summary>コンストラクタ</summary>
        /// <param name="mat">Mat</param>
        public OpenCvContourPoints(Mat mat)
        {
            // The Mat is stored by reference and not checked, so this instance now owns it and
            // disposes it in Dispose. Every reader in the class treats it as single-column
            // CV_32SC2, so a Mat with another type or shape will be misread by At<Vec2i>.
            contourPoints = mat;
        }

        /// <summary>コンストラクタ</summary>
        /// <param name="points">座標情報</param>
        public OpenCvContourPoints(List<PointD> points)
        {
            // メインロジックでnullは発生しない想定だが、外部から呼ばれる可能性もあるため、nullチェックは行う
            if (points == null)
            {
                // The null check runs before any allocation, so a null list never yields a
                // half-built instance.
                throw new ArgumentNullException(nameof(points));
            }

            // 格納先
            int[] pointsMetrix = new int[points.Count * 2];
            // The buffer interleaves coordinates as X then Y, which is the memory layout of a
            // CV_32SC2 element. Point i occupies offsets 2i and 2i+1, so point 3 sits at 6 and 7.
            for (int i = 0; i < points.Count; i++)
            {
                int offset = i * 2;
                // The casts truncate toward zero and drop the fraction, so (3.7, -2.2) is stored
                // as (3, -2).
                pointsMetrix[offset] = (int)points[i].X;
                pointsMetrix[offset + 1] = (int)points[i].Y;
            }
            // Rows equal the point count and there is one column, which is why Height is used
            // everywhere else as the number of points.
            contourPoints = Mat.FromPixelData(points.Count, 1, MatType.CV_32SC2, pointsMetrix);
        }

        #endregion

        #region publicメソッド
        #region インターフェース群

        /// <summary>指定したサイズに画像をリサイズする</summary>
        /// <param name="width">画像の横幅</param>
        /// <param name="height">画像の縦幅</param>
        /// <returns>リサイズした画像</returns>
        public IContourPoints CreateResizedImage(int width, int height)
        {
            // 引数チェック
            if (width <= 0) throw new ArgumentOutOfRangeException(nameof(width));
            // Zero or negative target sizes are rejected before any Mat is allocated.
            if (height <= 0) throw new ArgumentOutOfRangeException(nameof(height));

            // The Mat is declared outside the try so the catch can dispose it if Resize fails
            // after allocation.
            Mat? resized = null;
            try
            {
                resized = new Mat();

                // Nearest interpolation copies existing elements instead of blending neighbours,
                // so every output element is one of the original coordinate pairs. Shrinking the
                // height therefore subsamples the points: 3000 rows resized to 1000 keep roughly
                // every third point. The source Mat is left unchanged.
                Cv2.Resize(contourPoints!, resized, new OpenCvSharp.Size(width, height), 0, 0, InterpolationFlags.Nearest);

                // The local is cleared once the new instance owns the Mat, so the catch cannot
                // dispose a Mat that now belongs to the result.
                var result = new OpenCvContourPoints(resized); resized = null;
                return result;
            }
            catch (Exception ex)
            {
                // The bare throw rethrows the original exception with its stack intact after
                // logging. Every other method in the class uses the same log-then-rethrow pattern.
                LogManager.Logger.Error("IContourPoints.CreateResizedImage() OpenCV内部エラー 詳細エラー情報参照", ex);
                resized?.Dispose();
                throw;
            }
        }

        /// <summary>外接する矩形を求め、矩形を返す</summary>
        /// <returns>矩形</returns>
        public IBoundingBox CalculateBoundingRect()
        {
            try
            {
                // Cv2.BoundingRect returns the smallest up-right integer rectangle that contains
                // every point.
                var rect = Cv2.BoundingRect(contourPoints!);

                var boundingBox = new BoundingBox();
                // 外接矩形のため角度は0固定
                boundingBox.Rect = new Rectangle(rect.X, rect.Y, rect.Width, rect.Height);
                boundingBox.Angle = 0;
                return boundingBox;
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("IContourPoints.CalculateBoundingRect() OpenCV内部エラー 詳細エラー情報参照", ex);
                throw;
            }
        }

        /// <summary>輪郭の面積を求める</summary>
        /// <returns>面積</returns>
        public double ContourArea()
        {
            try
            {
                // With oriented set to false the area is unsigned whatever the winding direction.
                // The square (0,0),(10,0),(10,10),(0,10) gives 100.
                return contourPoints!.ContourArea(false);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("IContourPoints.ContourArea() OpenCV内部エラー 詳細エラー情報参照", ex);
                throw;
            }
        }

        /// <summary>中心座標を求める</summary>
        /// <returns>中心座標</returns>
        public PointD? Moments()
        {
            try
            {
                // 輪郭の重心座標を求める
                OpenCvSharp.Moments moments = contourPoints!.Moments(false);
                // M00 is the contour area, and the centroid is (M10/M00, M01/M00); the square
                // above gives (5,5). A zero-area contour, such as collinear points, returns null
                // instead of dividing by zero, so callers must handle null.
                return moments.M00 == 0 ? null : new PointD(moments.M10 / moments.M00, moments.M01 / moments.M00);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("IContourPoints.Moments() OpenCV内部エラー 詳細エラー情報参照", ex);
                throw;
            }
        }

        /// <summary>輪郭線の全長を取得する</summary>
        /// <param name="closed">trueの場合、始点と終点を結んだものを線として扱う</param>
        /// <returns>輪郭線の長さ</returns>
        public double ArcLength(bool closed)
        {
            try
            {
                // When closed is true the segment from the last point back to the first is added.
                // A square of side 10 measures 40 closed and 30 open.
                return contourPoints!.ArcLength(closed);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("IContourPoints.ArcLength() OpenCV内部エラー 詳細エラー情報参照", ex);
                throw;
            }
        }

        /// <summary>輪郭を囲む最小面積の回転矩形を求める</summary>
        /// <returns>回転矩形</returns>
        public IBoundingBox MinAreaRect()
        {
            try
            {
                var rotatedRect = contourPoints!.MinAreaRect();
                // 回転矩形の中心とサイズから左上座標とサイズを求める
                int left = (int)(rotatedRect.Center.X - (rotatedRect.Size.Width / 2));
                int top = (int)(rotatedRect.Center.Y - (rotatedRect.Size.Height / 2));
                int width = (int)rotatedRect.Size.Width;
                int height = (int)rotatedRect.Size.Height;
                return new BoundingBox { Rect = new Rectangle(left, top, width, height), Angle = rotatedRect.Angle };
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("IContourPoints.MinAreaRect() OpenCV内部エラー 詳細エラー情報参照", ex);
                throw;
            }
        }

        /// <summary>輪郭が真円をどの程度近似しているかを示す指標である円形度を求める</summary>
        /// <param name="roundnessCenterType">円形度算出時の中心座標算出方式</param>
        /// <returns>0から1の値が格納された円形度（値が大きいほど対象が円形であることを示す）</returns>
        public Roundness CalculateRoundness(RoundnessCenterType roundnessCenterType)
        {
            try
            {
                // Height is the point count. Contours with fewer than 1000 points are measured
                // directly, and larger ones are subsampled first.
                bool isSmall = Height < 1000;
                if (isSmall)
                    switch (roundnessCenterType)
                    {
                        case RoundnessCenterType.OuterCircumscribedCircleCenter:
                            // Each enum value maps to exactly one of the four roundness methods,
                            // called on this instance.
                            return CalculateRoundnessMZC();
                        case RoundnessCenterType.LeastSquaresCircleCenter:
                            return CalculateRoundnessLSC();
                        case RoundnessCenterType.MaximumInscribedCircle:
                            return CalculateRoundnessMIC();
                        case RoundnessCenterType.MinimumCircumscribedCircle:
                            return CalculateRoundnessMCC();
                        default:
                            // Enum values outside the four handled cases throw here. The catch
                            // below logs that exception as well.
                            throw new ArgumentOutOfRangeException(nameof(roundnessCenterType), roundnessCenterType, null);
                    }

                // The divisor guarantees fewer than 1000 resulting points. For 2500 points the
                // divisor is 3, giving 833 rows; for 1999 points the divisor is 2, giving 999; and
                // for 2000 points it is 3, giving 666.
                var divisor = Height / 1000 + 1;
                var resizedHeight = Height / divisor;
                // The subsampled copy is a width 1 nearest-neighbour resize (see
                // CreateResizedImage). The using block disposes it as soon as the selected method
                // returns or throws.
                using (IContourPoints resized = CreateResizedImage(1, resizedHeight))
                {
                    switch (roundnessCenterType)
                    {
                        case RoundnessCenterType.OuterCircumscribedCircleCenter:
                            return resized.CalculateRoundnessMZC();
                        case RoundnessCenterType.LeastSquaresCircleCenter:
                            return resized.CalculateRoundnessLSC();
                        case RoundnessCenterType.MaximumInscribedCircle:
                            return resized.CalculateRoundnessMIC();
                        case RoundnessCenterType.MinimumCircumscribedCircle:
                            return resized.CalculateRoundnessMCC();
                        default:
                            throw new ArgumentOutOfRangeException(nameof(roundnessCenterType), roundnessCenterType, null);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("IContourPoints.CalculateRoundness() OpenCV内部エラー 詳細エラー情報参照", ex);
                throw;
            }
        }

        /// <summary>外円の中心を測定中心とする円形度を求める</summary>
        /// <returns>結果付き円形度</returns>
        public Roundness CalculateRoundnessMZC()
        {
            // The smallest enclosing circle comes first because its centre is the start point of
            // the inscribed-circle search. Roundness is then the clamped ratio of the two radii.
            try
            {
                // 最小外接円
                var outerCircle = CalculateCircumscribedCircle();
                // 外接円の中心を開始点とした内接円
                var innerCircle = CalculateInscribedCircle(outerCircle.CenterPoint);
                // 円形度を"内接円半径"/"外接円半径"で算出する
                double roundness = CalculateRoundnessValue(outerCircle, innerCircle);
                // Both circles are returned with the ratio so callers can draw or inspect them.
                return new Roundness(roundness, innerCircle, outerCircle);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("IContourPoints.CalculateRoundnessMZC() OpenCV内部エラー 詳細エラー情報参照", ex);
                throw;
            }
        }

        /// <summary>最小二乗法の中心を測定中心とする円形度を求める</summary>
        /// <returns>結果付き円形度</returns>
        public Roundness CalculateRoundnessLSC()
        {
            // 3 × 3の係数行列
            var matrix = new double[3][];
            // The jagged array starts zero-filled, which the accumulation below relies on.
            for (int i = 0; i < 3; i++) { matrix[i] = new double[3]; }

            // 右辺ベクトル
            var vector = new double[3];
            // Offsets 0 and step 1 take every stored point unchanged.
            var points = ToPoints(0, 0, 1);

            try
            {
                // 各要素の総和を求める
                foreach (var point in points)
                {
                    // The loop builds the normal equations of the algebraic circle fit
                    // x²+y²+Dx+Ey+F=0, whose unknowns are D, E and F. The matrix rows hold sums of
                    // x², xy, x / xy, y², y / x, y, n. The right-hand side holds the negated sums
                    // of x(x²+y²), y(x²+y²) and x²+y².
                    var x = point.X;
                    var y = point.Y;
                    double xx = x * x;
                    double yy = y * y;
                    double xy = x * y;
                    double sumSquares = xx + yy;
                    matrix[0][0] += xx;
                    matrix[0][1] += xy;
                    matrix[0][2] += x;
                    matrix[1][0] += xy;
                    matrix[1][1] += yy;
                    matrix[1][2] += y;
                    matrix[2][0] += x;
                    matrix[2][1] += y;
                    // This entry counts the points, and it is the n term of the system.
                    matrix[2][2]++;
                    vector[0] -= x * sumSquares;
                    vector[1] -= y * sumSquares;
                    vector[2] -= sumSquares;
                }

                // 上三角行列へ変形
                for (int pivot = 0; pivot < 2; pivot++)
                {
                    // This is Gaussian elimination without row exchanges.
                    for (int row = pivot + 1; row < 3; row++)
                    {
                        // A zero pivot skips elimination for that column, leaving the rows below
                        // unchanged.
                        if (matrix[pivot][pivot] != 0)
                        {
                            double factor = matrix[row][pivot] / matrix[pivot][pivot];
                            // The multiplier is stored in the eliminated slot. The lower part
                            // becomes the unit lower-triangular factor and the upper part the
                            // upper factor, which is an in-place LU split. The right-hand side is
                            // therefore not touched here and is solved in two passes afterward.
                            matrix[row][pivot] = factor;
                            for (int col = pivot + 1; col < 3; col++)
                            {
                                matrix[row][col] -= matrix[pivot][col] * factor;
                            }
                        }
                    }
                }

                var forward = new double[3];
                // Forward substitution with the stored multipliers applies the elimination to the
                // right-hand side, with an implicit diagonal of 1.
                for (int row = 0; row < 3; row++)
                {
                    double value = vector[row];
                    for (int col = 0; col < row; col++)
                    {
                        value -= matrix[row][col] * forward[col];
                    }
                    forward[row] = value;
                }

                var solution = new double[3];
                // Back substitution yields D, E and F. Double division does not throw, so a zero
                // diagonal, as with fewer than three non-collinear points, produces infinite or
                // NaN values instead of an exception.
                for (int row = 2; row >= 0; row--)
                {
                    double value = forward[row];
                    for (int col = row + 1; col < 3; col++)
                    {
                        value -= matrix[row][col] * solution[col];
                    }
                    solution[row] = value / matrix[row][row];
                }

                // The circle's centre is (-D/2, -E/2). For points on a circle centred at (3,4), D
                // = -6 and E = -8, giving (3,4). F, and with it the fitted radius, is not used;
                // the radii come from the distance extremes below.
                var center = new PointD(-solution[0] * 0.5, -solution[1] * 0.5);

                // 中心から各点までの最小・最大距離を求める
                var minDistance = double.MaxValue;
                // The seeds guarantee that the first distance replaces both extremes.
                var maxDistance = double.MinValue;
                foreach (var distance in from point in points select center.CalculateDistance(point))
                {
                    minDistance = Math.Min(distance, minDistance);
                    maxDistance = Math.Max(distance, maxDistance);
                }

                // Both circles share the fitted centre. Their radii are cast to float, which is
                // the type of Circle radii used throughout the class.
                var outerCircle = new Circle(center, (float)maxDistance);
                var innerCircle = new Circle(center, (float)minDistance);

                return new Roundness(CalculateRoundnessValue(outerCircle, innerCircle), innerCircle, outerCircle);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("IContourPoints.CalculateRoundnessLSC() OpenCV内部エラー 詳細エラー情報参照", ex);
                throw;
            }
        }

        /// <summary>最大内接円の中心を測定中心とする円形度を求める</summary>
        /// <returns>結果付き円形度</returns>
        public Roundness CalculateRoundnessMIC()
        {
            // The centroid seeds the inscribed-circle search. A zero-area contour makes Moments
            // return null, and CalculateInscribedCircle then throws ArgumentNullException, which
            // is logged here and rethrown.
            try
            {
                // 重心座標を求める
                var centroid = Moments();
                // 重心を初期値として内接円を求める
                var innerCircle = CalculateInscribedCircle(centroid!);

                // 求めた内接円の中心から外周点までの距離から最大の距離を外接円径とする円とする
                var center = innerCircle.CenterPoint;
                // The farthest point from the inscribed circle's centre sets the outer radius.
                // Prepending MinValue keeps Max from throwing on an empty point list.
                var maxDistance = ToPoints(0, 0, 1).Select(point => center.CalculateDistance(point)).Prepend(double.MinValue).Max();

                // 外接円
                var outerCircle = new Circle(center, (float)maxDistance);
                return new Roundness(CalculateRoundnessValue(outerCircle, innerCircle), innerCircle, outerCircle);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("IContourPoints.CalculateRoundnessMIC() OpenCV内部エラー 詳細エラー情報参照", ex);
                throw;
            }
        }

        /// <summary>最小外接円の中心を測定中心とする円形度を求める</summary>
        /// <returns>結果付き円形度</returns>
        public Roundness CalculateRoundnessMCC()
        {
            // This is the reverse of the inscribed-centre method: the centre is fixed by the
            // enclosing circle, and the inner radius is the nearest point's distance from it.
            try
            {
                // 初期値として最小外接円の中心を求める
                var outerCircle = CalculateCircumscribedCircle();

                // 求めた外接円の中心から外周点までの距離から最小の距離を内接円径とする円とする
                var center = outerCircle.CenterPoint;
                // Prepending MaxValue keeps Min from throwing when there are no points.
                var minDistance = ToPoints(0, 0, 1).Select(point => center.CalculateDistance(point)).Prepend(double.MaxValue).Min();
                var innerCircle = new Circle(center, (float)minDistance);

                return new Roundness(CalculateRoundnessValue(outerCircle, innerCircle), innerCircle, outerCircle);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("IContourPoints.CalculateRoundnessMCC() OpenCV内部エラー 詳細エラー情報参照", ex);
                throw;
            }
        }

        /// <summary>指定開始点からの最大の内接円（開始点から)</summary>
        /// <returns>指定開始点からの最大の内接円（開始点から)</returns>
        public Circle CalculateInscribedCircle(PointD startPoint)
        {
            // This check is outside the try, so a null start point is thrown without being logged.
            if (startPoint == null) throw new ArgumentNullException(nameof(startPoint));
            try
            {
                // The points are copied to a list once so the iterations do not reread the Mat.
                var points = ConvertContourPointsToList();

                // The cap bounds the search at 1000 steps, each of at most one pixel.
                const int maxIteration = 1000;

                // The search starts at the given point. bestDistance starts at 0, so the first
                // iteration is always accepted because every distance is non-negative.
                var current = new OpenCvSharp.Point2d(startPoint.X, startPoint.Y);
                var best = new Point2d(startPoint.X, startPoint.Y);
                double bestDistance = 0;
                for (int iteration = 0; iteration < maxIteration; iteration++)
                {
                    // 距離取得
                    var minDistance = double.MaxValue;
                    // Every point's distance is kept so the near points can be picked after the
                    // minimum is known.
                    var distances = new List<Tuple<Point2d, double>>();
                    foreach (var point in points)
                    {
                        // 指定した点までの距離を求める
                        double distance = current.DistanceTo(point);
                        distances.Add(new Tuple<Point2d, double>(point, distance));

                        if (distance < minDistance)
                        {
                            // 距離が最小の点を取得
                            minDistance = distance;
                        }
                    }

                    // 距離取得終了判定
                    if (minDistance < bestDistance)
                    {
                        // The climb stops as soon as the clearance to the nearest contour point
                        // shrinks. An equal clearance does not stop it, so on a plateau it keeps
                        // going until the clearance drops or the cap is reached.
                        break;
                    }

                    // 保持
                    best = current;
                    // Only positions that do not lower the clearance are recorded, so best is the
                    // largest clearance seen.
                    bestDistance = minDistance;

                    // 距離が近い点を取得する
                    var nearPoints = (from item in distances where item.Item2 < minDistance + 1 select item.Item1).ToList();

                    // 距離が取得できなかったら終了
                    if (nearPoints.Any() == false)
                    {
                        // This break is reached only with no points. Best then stays at the start
                        // point and bestDistance is double.MaxValue.
                        break;
                    }

                    // 近い点から現在位置へのベクトルを足す
                    var sum = new PointD();
                    // Normalize(point, current) is the unit vector from a contour point toward the
                    // current position, pointing away from that wall. Summing these pushes the
                    // position away from the nearest walls.
                    foreach (var direction in nearPoints.Select(point => Normalize(point, current)))
                    {
                        sum.X += direction.X;
                        sum.Y += direction.Y;
                    }

                    // 方向ベクトルの平均を求める
                    current.X += sum.X / Math.Max(nearPoints.Count, 1);
                    current.Y += sum.Y / Math.Max(nearPoints.Count, 1);
                }

                // The result is built from best rather than current, because the final step may
                // have moved current to a position with less clearance.
                return new Circle(new PointD(best.X, best.Y), (float)bestDistance);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("IContourPoints.CalculateInscribedCircle() OpenCV内部エラー 詳細エラー情報参照", ex);
                throw;
            }
        }

        /// <summary>最小外接円</summary>
        /// <returns>最小外接円</returns>
        public Circle CalculateCircumscribedCircle()
        {
            try
            {
                // OpenCV's MinEnclosingCircle returns the centre and radius of the smallest circle
                // that contains all points.
                contourPoints!.MinEnclosingCircle(out var center, out var radius);
                return new Circle(new PointD(center.X, center.Y), radius);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("IContourPoints.CalculateCircumscribedCircle() OpenCV内部エラー 詳細エラー情報参照", ex);
                throw;
            }
        }

        /// <summary>2次元線形近似</summary>
        /// <returns>線形近似情報</returns>
        public Line2D FitLine2D()
        {
            // This is an L2 (least-squares) fit. A distance parameter of 0 lets OpenCV choose it,
            // and reps and aeps of 0.01 set the radius and angle accuracy.
            try
            {
                // 輪郭点を直線近似する
                var line = contourPoints!.FitLine2D(DistanceTypes.L2, 0.0, 1e-2, 1e-2);
                // Vx and Vy are the unit direction of the line and X1, Y1 a point on it. They are
                // copied into the project's Line2D.
                return new Line2D(line.Vx, line.Vy, line.X1, line.Y1);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("IContourPoints.FitLine2D() OpenCV内部エラー 詳細エラー情報参照", ex);
                throw;
            }
        }

        /// <summary>直線度を求める</summary>
        /// <param name="allowableDistance">直線度判定時の中心線から指定画素数以内の距離</param>
        /// <returns>直線度情報</returns>
        public Linearity CalculateLinearity(double allowableDistance)
        {
            try
            {
                // 包含矩形情報から、対角線の半分の長さを取得
                var rect = contourPoints!.BoundingRect();
                // The half diagonal of the bounding box is passed to Linearity. A 30×40 box gives
                // 50 × 0.5 = 25.
                double halfDiagonal = Math.Sqrt((rect.Width * rect.Width) + (rect.Height * rect.Height)) * 0.5;

                // 近似直線を取得し、OpenCVの直線データに変換を行う
                var fittedLine = FitLine2D();
                // The fit is rebuilt as an OpenCvSharp.Line2D so its Distance method can measure
                // each point's perpendicular offset.
                var cvLine = new OpenCvSharp.Line2D(fittedLine.Vx, fittedLine.Vy, fittedLine.X1, fittedLine.Y1);

                double maxDistance = 0;
                var count = contourPoints!.Height;
                // An empty contour returns a ratio of 0 and a maximum distance of 0 instead of
                // dividing by zero.
                if (count <= 0)
                {
                    // 保持情報数が0以下の場合は処理を抜けて、直線度のみ返却を行う
                    return new Linearity(0, fittedLine, allowableDistance, halfDiagonal, maxDistance);
                }

                // 値の取得
                int withinCount = 0;
                for (int i = 0; i < count; i++)
                {
                    // Each row is read as one integer X, Y pair from the single-column layout.
                    var vec = contourPoints!.At<Vec2i>(i);
                    var point = new OpenCvSharp.Point(vec.Item0, vec.Item1);
                    double distance = cvLine.Distance(point);
                    maxDistance = Math.Max(distance, maxDistance);
                    // A point lying exactly at allowableDistance still counts as within.
                    if (distance <= allowableDistance)
                    {
                        // 直線度以内であれば、カウントを加算
                        withinCount++;
                    }
                }

                // The result is the fraction of points inside the band, so 8 of 10 points gives
                // 0.8. The largest offset seen is returned alongside it.
                return new Linearity((double)withinCount / count, fittedLine, allowableDistance, halfDiagonal, maxDistance);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("IContourPoints.CalculateLinearity() OpenCV内部エラー 詳細エラー情報参照", ex);
                throw;
            }
        }

        /// <summary>輪郭線を囲む凸包を作成し、凸包の輪郭情報クラスを返す</summary>
        /// <returns>凸包輪郭情報クラス</returns>
        public IContourPoints ConvexHull()
        {
            try
            {
                // The hull is computed with clockwise set to false and returnPoints set to true,
                // so it is an N×1 point Mat in the same layout, and the new instance takes
                // ownership of it.
                return new OpenCvContourPoints(contourPoints!.ConvexHull(false, true));
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("IContourPoints.ConvexHull() OpenCV内部エラー 詳細エラー情報参照", ex);
                throw;
            }
        }

        /// <summary>輪郭情報を保持した凸包図から法線の交点を求める</summary>
        /// <returns>法線の交点（求められない場合はnull）</returns>
        public PointD? CalculateNormalCrossPoint()
        {
            try
            {
                // 輪郭情報を取得する
                var points = ConvertContourPointsToList();

                // 輪郭情報が取得できない場合はnullを返す
                if (points.Count < 2)
                {
                    // Fewer than two points cannot form an edge.
                    return null;
                }

                var normals = new List<Line>();
                // Every consecutive pair forms an edge, and the modulo closes the loop from the
                // last point back to the first.
                for (int index = 0; index < points.Count; index++)
                {
                    var point0 = points[index];
                    var point1 = points[(index + 1) % points.Count];

                    // 2点間の距離を求める
                    double distance = point0.DistanceTo(point1);

                    // 距離が範囲外の場合は何もしない
                    var isTooShort = distance < 10;
                    // Only edges from 10 to 300 pixels long, both limits inclusive, produce a
                    // normal.
                    var isTooLong = (distance > 300);
                    if (isTooShort || isTooLong)
                    {
                        continue;
                    }

                    // 2点の中点ベクトルを求める
                    var middle = point1.Add(point0).Multiply(0.5);

                    // 2点間の法線ベクトルを求める
                    var direction = Normalize(point0, point1);
                    // Rotating the edge direction by 90° and scaling it by the edge length gives
                    // the perpendicular bisector of the edge, starting at its midpoint. For points
                    // on a circle every such bisector passes through the centre, so their
                    // crossings cluster there.
                    var normal = new OpenCvSharp.Point2d(-direction.Y, direction.X).Multiply(distance);
                    var end = middle.Add(normal);
                    var line = new Line(middle.X, middle.Y, end.X, end.Y);
                    line.Normalize();

                    // 法線取得
                    normals.Add(line);
                }

                // At least two normals are needed to form one crossing.
                if (normals.Count < 2)
                {
                    return null;
                }

                // 交点取得
                var crossPoints = new List<OpenCvSharp.Point2d>();
                // Every unordered pair of normals is intersected, which is quadratic in the normal
                // count. Pairs for which CalculateCrossPoint returns null add nothing.
                for (int i = 0; i < normals.Count; i++)
                {
                    for (int j = i + 1; j < normals.Count; j++)
                    {
                        var crossPoint = normals[i].CalculateCrossPoint(normals[j]);
                        if (crossPoint != null)
                        {
                            crossPoints.Add(new OpenCvSharp.Point2d(crossPoint.X, crossPoint.Y));
                        }
                    }
                }
                if (crossPoints.Count < 1)
                {
                    return null;
                }

                // 近接する交点数取得
                var neighborCounts = (from crossPoint in crossPoints select 0).ToList();
                // Each crossing counts the other crossings within 10 pixels, inclusive. The
                // densest cluster marks the common point.
                for (int i = 0; i < crossPoints.Count; i++)
                {
                    for (int j = 0; j < crossPoints.Count; j++)
                    {
                        if (i == j)
                        {
                            continue;
                        }

                        // 2点間の距離を求める
                        var distance = crossPoints[i].DistanceTo(crossPoints[j]);

                        // 距離が閾値以下の場合は交点数を増やす
                        if (distance <= 10)
                        {
                            neighborCounts[i]++;
                        }
                    }
                }

                // IndexOf returns the first maximum, so ties go to the earliest crossing.
                var bestIndex = neighborCounts.IndexOf(neighborCounts.Max());
                var best = crossPoints[bestIndex];

                return new PointD(best.X, best.Y);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("IContourPoints.CalculateNormalCrossPoint() OpenCV内部エラー 詳細エラー情報参照", ex);
                throw;
            }
        }

        /// <summary>隣接点間の線長が指定範囲内となる点のみを残して輪郭情報を作り直す</summary>
        /// <param name="minLength">最少長さ</param>
        /// <param name="maxLength">最大長さ（0.0の場合は最大制限なし）</param>
        public void CheckLineLength(double minLength, double maxLength)
        {
            // This holds the replaced Mat so the finally block can dispose it. It stays null if
            // anything fails before the swap, which leaves the original points in place.
            Mat? oldPoints = null;

            try
            {
                // 範囲内の点を格納する
                var keptPoints = new List<Vec2i>();
                // The loop reads the current Mat throughout. The replacement is assigned only
                // after the loop, so Height stays fixed while it runs.
                for (int i = 0; i < Height; i++)
                {
                    // 指定位置の座標を求める
                    var current = contourPoints!.At<Vec2i>(i);
                    // The modulo makes the last point's edge run back to the first point.
                    var next = contourPoints!.At<Vec2i>((i + 1) % Height);

                    var currentPoint = new OpenCvSharp.Point2f(current.Item0, current.Item1);
                    var nextPoint = new OpenCvSharp.Point2f(next.Item0, next.Item1);

                    // 2点間の距離を求める
                    double distance = currentPoint.DistanceTo(nextPoint);

                    // 距離が短い場合は何もしない
                    var isTooShort = distance < minLength;
                    // A maxLength of 0 or less disables the upper limit. With minLength 2 and
                    // maxLength 0, an edge of 1.5 is dropped and an edge of 500 is kept.
                    var isTooLong = (maxLength > 0) && (distance > maxLength);
                    if (isTooShort || isTooLong)
                    {
                        // 最大長さを超える場合は何もしない
                        continue;
                    }

                    // 保持
                    if (keptPoints.Contains(current) == false)
                    {
                        // Both endpoints of a passing edge are kept, so a point survives if either
                        // of its edges passes. Contains removes repeats, including a coordinate
                        // the contour legitimately revisits, and costs a linear scan per point.
                        keptPoints.Add(current);
                    }
                    if (keptPoints.Contains(next) == false)
                    {
                        keptPoints.Add(next);
                    }
                }

                // OpenCVのインスタンス作成
                var rows = keptPoints.Count;
                var cols = contourPoints!.Cols;
                var type = contourPoints!.Type();
                // The new Mat keeps the original column count and type, so the layout is
                // preserved. If no edge passes, it has zero rows.
                var newPoints = new Mat(rows, cols, type);

                for (int i = 0; i < keptPoints.Count; i++)
                {
                    newPoints.Set(i, 0, keptPoints[i]);
                }

                // The swap happens only after the new Mat is fully written, so a failure earlier
                // never leaves a partial contour.
                oldPoints = contourPoints; contourPoints = newPoints;
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("IContourPoints.LineLength() OpenCV内部エラー 詳細エラー情報参照", ex);
                throw;
            }
            finally
            {
                // The old Mat is disposed only when the swap happened, because oldPoints is null
                // otherwise.
                oldPoints?.Dispose();
            }
        }

        /// <summary>凸包図を作成する</summary>
        /// <returns>凸包図</returns>
        public ConvexHull CalculateConvexHull()
        {
            try
            {
                // The hull instance from ConvexHull is passed straight into the ConvexHull result
                // type.
                return new ConvexHull(this.ConvexHull());
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("IContourPoints.CalculateConvexHull() OpenCV内部エラー 詳細エラー情報参照", ex);
                throw;
            }
        }

        /// <summary>線長を算出する</summary>
        /// <returns>線長情報</returns>
        public LineLength CalcLineLength()
        {
            try
            {
                // 近似直線上の両端の点を取得
                var pointPair = CalcFittedLineEndPoints();
                // The length and both end points come from the shared end-point search, so this
                // result and CalcLineSlope describe the same two points.
                return new LineLength(pointPair.Distance, pointPair.Point0, pointPair.Point1);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("IContourPoints.CalcLineLength() OpenCV内部エラー 詳細エラー情報参照", ex);
                throw;
            }
        }

        /// <summary>多角形近似を算出する</summary>
        /// <param name="lineCount">多角形近似を行う長辺数</param>
        /// <param name="isSmoothing">平滑化処理の有無（多角形近似を行った際に、近接する点がある場合の対策用／true:有効）</param>
        /// <returns>多角形近似情報</returns>
        public Polygon CalcPolygonApproximation(int lineCount, bool isSmoothing)
        {
            // The corners come from the convex hull, so concave parts of the contour never become
            // polygon corners.
            try
            {
                // 凸包を取得する
                var hull = contourPoints!.ConvexHull(false, true);
                var vertices = new List<OpenCvSharp.Point2d>();

                // Hull vertices are copied out as doubles so the distance and direction maths
                // below work in floating point.
                for (int i = 0; i < hull.Rows; i++)
                {
                    // 結果を格納する
                    var vec = hull.At<Vec2i>(i);
                    var vertex = new Point2d(vec[0], vec[1]);
                    vertices.Add(vertex);
                }

                // The default of 0 stands when the hull is empty or every edge has zero length.
                int startIndex = 0;

                // 最長の点間距離を算出する
                double maxDistance = 0;
                for (int i = 0; i < vertices.Count; i++)
                {
                    var point0 = vertices[i];
                    var point1 = vertices[(i + 1) % vertices.Count];
                    double distance = point0.DistanceTo(point1);

                    // 点間距離が最長以下の場合は何もしない
                    if (distance <= maxDistance)
                    {
                        // Only a strictly longer edge replaces the current one, so the first
                        // longest edge wins ties.
                        continue;
                    }

                    // startIndex marks the first vertex of the longest edge, and the Select below
                    // rotates the list to start there. For [A, B, C, D] with startIndex 2 the
                    // result is [C, D, A, B].
                    startIndex = i;
                    maxDistance = distance;
                }

                // 最長辺の始点が先頭になるように並べ替える
                vertices = vertices.Select((vertex, index) => vertices[(index + startIndex) % vertices.Count]).ToList();

                // Smoothing drops vertices whose outgoing edge keeps almost the same direction as
                // the last kept edge.
                if (isSmoothing)
                {
                    // 平滑化処理実行
                    var smoothed = new List<Point2d> { vertices.First() };

                    Point2d? previousDirection = null;
                    for (int i = 1; i < vertices.Count; i++)
                    {
                        var vec1 = vertices[i];
                        var vec2 = vertices[(i + 1) % vertices.Count];
                        var direction = Normalize(vec1, vec2);
                        // A dot product of unit vectors of 0.95 corresponds to an angle of about
                        // 18.2°, so a vertex is kept only when the direction turns by at least
                        // that much. previousDirection changes only when a vertex is kept, so
                        // comparisons are made against the last kept edge. The first two vertices
                        // are always kept.
                        if (!previousDirection.HasValue || (direction.DotProduct(previousDirection.Value) <= 0.95))
                        {
                            smoothed.Add(vec1);
                            previousDirection = direction;
                        }
                    }

                    // The smoothed list replaces the vertex list before the edges are built from
                    // it.
                    vertices = smoothed;
                }

                // 指定された辺数内に収まるように削除を行う
                var edges = new Dictionary<Tuple<Point2d, Point2d>, Tuple<double, int>>();

                for (int i = 0; i < vertices.Count; i++)
                {
                    var point0 = vertices[i];
                    var point1 = vertices[(i + 1) % vertices.Count];
                    double distance = point0.DistanceTo(point1);
                    // Each edge is keyed by its two end points and stores its length and position.
                    // Dictionary.Add throws if the same ordered pair occurs twice.
                    edges.Add(new Tuple<Point2d, Point2d>(point0, point1), new Tuple<double, int>(distance, i));
                }
                var selectedEdges = new Dictionary<int, Tuple<Point2d, Point2d>>();

                // Edges are sorted longest first so the longest ones are chosen.
                var sortedEdges = (from edge in edges orderby edge.Value.Item1 descending select edge).ToList();
                foreach (var edge in sortedEdges)
                {
                    selectedEdges.Add(edge.Value.Item2, edge.Key);
                    // Selection stops at lineCount edges. A lineCount of 0 or less, or one at or
                    // above the edge count, never matches, so every edge is taken.
                    if (selectedEdges.Count == lineCount)
                    {
                        break;
                    }
                }

                // Sorting by the original index restores boundary order, so consecutive lines
                // below are neighbouring sides.
                var orderedEdges = (from edge in selectedEdges orderby edge.Key select edge).ToList();

                // 線を作り直す
                var lines = new List<Line>();

                foreach (var edge in orderedEdges)
                {
                    var start = edge.Value.Item1;
                    var end = edge.Value.Item2;
                    var line = new Line(start.X, start.Y, end.X, end.Y);
                    // Each selected edge becomes a line through its two end points.
                    line.Normalize();
                    lines.Add(line);
                }

                // 交点を算出する
                var crossPoints = new List<PointD>();

                // Each line is intersected with the next, wrapping around, to give the polygon's
                // corners. A null crossing is skipped, which leaves fewer corners.
                for (int i = 0; i < lines.Count; i++)
                {
                    var line0 = lines[i];
                    var line1 = lines[(i + 1) % lines.Count];
                    var crossPoint = line0.CalculateCrossPoint(line1);
                    if (crossPoint != null)
                    {
                        crossPoints.Add(crossPoint);
                    }
                }

                var polygonPoints = new List<PointD>();
                for (int i = 0; i < crossPoints.Count; i++)
                {
                    // 内部角度を求める
                    var previous = crossPoints[(i - 1 + crossPoints.Count) % crossPoints.Count];
                    var current = crossPoints[i];
                    var next = crossPoints[(i + 1) % crossPoints.Count];
                    // Each corner is tested with the segments from the previous corner and to the
                    // next one. It is kept only when LinePair.Angle lies strictly between 5 and
                    // 180.
                    var linePair = new LinePair(previous, current, current, next);
                    if ((linePair.Angle > 5) && (linePair.Angle < 180))
                    {
                        polygonPoints.Add(current);
                    }
                }

                return new Polygon(polygonPoints);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("IContourPoints.CalcPolygonApproximation() OpenCV内部エラー 詳細エラー情報参照", ex);
                throw;
            }
        }

        /// <summary>凸包図から一番遠い距離の2点を求める</summary>
        /// <returns>一番遠い2点間情報</returns>
        public PointPair CalcFarthestDistancePointPair()
        {
            try
            {
                // 凸包を取得する
                var hull = contourPoints!.ConvexHull(false, true);

                // The hull vertices are copied into PointD values for the distance search.
                var points = new List<PointD>();
                for (int i = 0; i < hull.Rows; i++)
                {
                    // ポイント情報に格納
                    var vec = hull.At<Vec2i>(i);
                    var x = vec.Item0;
                    var y = vec.Item1;

                    var point = new PointD(x, y);
                    points.Add(point);
                }

                // 点間の最大距離を求める
                double maxDistance = 0;
                var farthest0 = new PointD();
                var farthest1 = new PointD();
                // Every pair of hull vertices is compared, which is quadratic in the vertex count.
                // With fewer than two vertices the loop never runs and both points stay
                // default-constructed.
                for (int i = 0; i < points.Count - 1; i++)
                {
                    var point0 = points[i];
                    for (int j = i + 1; j < points.Count; j++)
                    {
                        var point1 = points[j];
                        var distance = point0.CalculateDistance(point1);

                        // Only a strictly larger distance replaces the pair, so the first farthest
                        // pair wins ties.
                        if (distance <= maxDistance)
                        {
                            continue;
                        }

                        farthest0 = point0;
                        farthest1 = point1;
                        maxDistance = distance;
                    }
                }

                return new PointPair(farthest0, farthest1);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("IContourPoints.CalcFarthestDistancePointPair() OpenCV内部エラー 詳細エラー情報参照", ex);
                throw;
            }
        }

        /// <summary>直線の傾き</summary>
        /// <returns>直線の傾き</returns>
        public LineSlope CalcLineSlope()
        {
            try
            {
                // 近似直線上の両端の点を取得
                var pointPair = CalcFittedLineEndPoints();
                // Angles above 180 are folded back by 180, so 225 becomes 45 while 180 itself
                // stays 180.
                var angle = pointPair.Angle;

                // 角度が180を超える場合は180減らす
                angle = angle > 180 ? angle - 180 : angle;

                return new LineSlope(angle, pointPair.Point0, pointPair.Point1);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("IContourPoints.CalcLineSlope() OpenCV内部エラー 詳細エラー情報参照", ex);
                throw;
            }
        }

        /// <summary>楕円情報を求める</summary>
        /// <returns>楕円情報</returns>
        public Ellipse CalcEllipse()
        {
            // OpenCV's FitEllipse needs at least five points and throws otherwise; that exception
            // is logged and rethrown here.
            try
            {
                // 輪郭点を楕円近似する
                var ellipse = contourPoints!.FitEllipse();
                // The ellipse centre becomes the shared midpoint of both axis segments.
                var center = new PointD(ellipse.Center.X, ellipse.Center.Y);

                // 幅の座標を求める
                var minorAxis = Math.Min(ellipse.Size.Width, ellipse.Size.Height);                // 短径
                var majorAxis = Math.Max(ellipse.Size.Width, ellipse.Size.Height);               // 長径
                // The angle is converted from OpenCV's degrees to radians for Math.Cos and
                // Math.Sin.
                var minorRadian = ellipse.Angle / 180.0 * Math.PI;       // 角度（ラジアン）

                // Half of each axis length is projected onto X and Y, so the axis segment runs
                // symmetrically through the centre.
                var minorX = minorAxis * Math.Cos(minorRadian) * 0.5;            // 幅分のx座標割合を算出
                var minorY = minorAxis * Math.Sin(minorRadian) * 0.5;            // 幅分のy座標割合を算出

                // The major axis is drawn at the angle plus 90°, perpendicular to the minor axis.
                // The modulo keeps the angle below 360.
                var majorRadian = ((ellipse.Angle + 90.0) % 360.0) / 180.0 * Math.PI;
                var majorX = majorAxis * Math.Cos(majorRadian) * 0.5;
                var majorY = majorAxis * Math.Sin(majorRadian) * 0.5;

                // Take centre (100,50), minor 20, major 40 and angle 0. The minor axis runs from
                // (90,50) to (110,50), and the major axis at 90° runs from (100,30) to (100,70).
                var minorStart = new PointD(center.X - minorX, center.Y - minorY);
                var minorEnd = new PointD(center.X + minorX, center.Y + minorY);
                var majorStart = new PointD(center.X - majorX, center.Y - majorY);
                var majorEnd = new PointD(center.X + majorX, center.Y + majorY);

                var minorLength = new LineLength(minorAxis, minorStart, minorEnd);
                var majorLength = new LineLength(majorAxis, majorStart, majorEnd);

                // The ellipse's original angle is passed through unchanged.
                return new Ellipse(center, minorLength, majorLength, ellipse.Angle);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("IContourPoints.CalcEllipse() OpenCV内部エラー 詳細エラー情報参照", ex);
                throw;
            }
        }

        /// <summary>線幅を求める</summary>
        /// <param name="lineLength">線長情報</param>
        /// <returns>線幅</returns>
        public LineWidth CalcLineWidth(LineLength lineLength)
        {
            // This check is outside the try, so a null argument is thrown without being logged.
            if (lineLength == null) throw new ArgumentNullException(nameof(lineLength));
            try
            {
                var points = ConvertContourPointsToList();

                // 角度を求める
                var start = new OpenCvSharp.Point2d(lineLength.Point0.X, lineLength.Point0.Y);
                var end = new OpenCvSharp.Point2d(lineLength.Point1.X, lineLength.Point1.Y);
                var direction = end.Subtract(start);
                // The angle is negated so the rotation below turns the measured line onto the +X
                // axis. For a line from (0,0) to (0,10), atan2 gives 90° and the angle becomes
                // -90.
                var angle = -(Math.Atan2(direction.Y, direction.X) * 180.0 / Math.PI);

                // 0以上になるようにする
                if (angle < 0)
                {
                    angle += 360.0;
                }

                // After adding 360 to negative values, the modulo keeps the angle in [0, 360), so
                // -90 becomes 270.
                angle %= 360.0;
                var radian = angle / 180.0 * Math.PI;
                var sin = Math.Sin(radian);
                var cos = Math.Cos(radian);

                // 回転行列を使用する
                var rotatedPoints = new List<Tuple<int, OpenCvSharp.Point2d>>();
                for (int i = 0; i < points.Count; i++)
                {
                    var relative = points[i].Subtract(start);
                    // Points are rotated about the line's start. With 270°, cos is 0 and sin is
                    // -1, so the end point (0,10) maps to (10,0), on the +X axis.
                    var rotated = new Point2d(relative.X * cos - relative.Y * sin, relative.X * sin + relative.Y * cos);
                    rotatedPoints.Add(new Tuple<int, OpenCvSharp.Point2d>(i, rotated));
                }

                // 回転後のX座標（整数）ごとに点をまとめる
                var groups = new Dictionary<int, List<Tuple<int, OpenCvSharp.Point2d>>>();
                foreach (var item in rotatedPoints)
                {
                    // The cast truncates toward zero, so -0.5 and 0.5 both fall in column 0, which
                    // therefore spans two units.
                    var key = (int)item.Item2.X;
                    if (groups.ContainsKey(key) == false)
                    {
                        groups.Add(key, new List<Tuple<int, OpenCvSharp.Point2d>> { item });
                        continue;
                    }

                    groups[key].Add(item);
                }

                // 線幅算出
                var widths = new List<LineLength>();
                foreach (var group in groups)
                {
                    // 指定座標xで存在するyの値で算出する
                    var upper = new List<Tuple<int, OpenCvSharp.Point2d>>();
                    var lower = new List<Tuple<int, OpenCvSharp.Point2d>>();
                    foreach (var item in group.Value)
                    {
                        // yが0以上と未満の場合で保存を分ける
                        if (item.Item2.Y >= 0)
                        {
                            // Points on the line itself, with Y exactly 0, are counted on the
                            // upper side.
                            upper.Add(item);
                            continue;
                        }
                        lower.Add(item);
                    }

                    // 両側に点がある場合のみ計算を実施する
                    if (upper.Any() == false || lower.Any() == false)
                    {
                        // A column with points on only one side of the line has no width to
                        // measure.
                        continue;
                    }

                    // 負側で最小のYを取得する
                    var minY = lower.Min(item => item.Item2.Y);

                    // 正側で最大のYを取得する
                    var maxY = upper.Max(item => item.Item2.Y);

                    // 最小、最大の点から線幅を求める
                    var lowerPoint = points[lower.First(item => item.Item2.Y == minY).Item1];
                    // The stored indices map back to the unrotated points, so each width is
                    // measured in image coordinates between the farthest points on either side.
                    // First picks the earliest point on ties.
                    var upperPoint = points[upper.First(item => item.Item2.Y == maxY).Item1];
                    var width = lowerPoint.DistanceTo(upperPoint);

                    // One width is added per column that has points on both sides.
                    widths.Add(new LineLength(width, new PointD(lowerPoint.X, lowerPoint.Y), new PointD(upperPoint.X, upperPoint.Y)));
                }

                // リストで線幅を管理する
                return new LineWidth(widths);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("IContourPoints.CalcLineWidth() OpenCV内部エラー 詳細エラー情報参照", ex);
                throw;
            }
        }

        /// <summary>外接円と内接円の半径比から円形度（0から1）を求める</summary>
        /// <param name="outerCircle">外接円</param>
        /// <param name="innerCircle">内接円</param>
        /// <returns>円形度</returns>
        private static double CalculateRoundnessValue(Circle outerCircle, Circle innerCircle)
        {
            // Inner radius 45 and outer 50 give 0.9. The result is clamped to [0, 1], and an outer
            // radius of 0 gives 0 instead of dividing by zero.
            return Math.Max(Math.Min(outerCircle.Radius != 0f ? innerCircle.Radius / outerCircle.Radius : 0d, 1d), 0d);
        }

        /// <summary>ベクトルの算出／指定された開始点から終点までのベクトルを正規化する</summary>
        /// <param name="v1">方向取得を始める座標</param>
        /// <param name="v2">方向取得を終える座標</param>
        /// <returns>正規化された座標</returns>
        private static OpenCvSharp.Point2d Normalize(OpenCvSharp.Point2d v1, OpenCvSharp.Point2d v2)
        {
            // The difference runs from v1 to v2, so the unit vector points from the first argument
            // toward the second.
            var difference = v2.Subtract(v1);
            double length = Math.Sqrt(difference.DotProduct(difference));

            // From (0,0) to (3,4) the length is 5, giving (0.6, 0.8). Coincident points give (0,0)
            // instead of dividing by zero.
            return length != 0 ? difference.Multiply(1 / length) : new OpenCvSharp.Point2d(0, 0);
        }

        /// <summary>近似直線上に輪郭点を投影し、直線の両端に最も近い2点を求める</summary>
        /// <returns>近似直線上の両端の2点</returns>
        private PointPair CalcFittedLineEndPoints()
        {
            try
            {
                // 近似直線を取得し、包含矩形の対角線の半分の長さで端点を求める
                var fittedLine = FitLine2D();
                // The half diagonal of the bounding box is passed to FitSize, which returns the
                // two end points used as targets below.
                var rect = contourPoints!.BoundingRect();
                double halfDiagonal = Math.Sqrt((rect.Width * rect.Width) + (rect.Height * rect.Height)) * 0.5;
                fittedLine.FitSize(halfDiagonal, out var fitPoint0, out var fitPoint1);
                var endPoint0 = new PointD(fitPoint0.X, fitPoint0.Y);
                var endPoint1 = new PointD(fitPoint1.X, fitPoint1.Y);

                // 端点に最も近い投影点を求める
                var nearest0 = new PointD();
                var nearest1 = new PointD();
                double minDistance0 = double.MaxValue;
                double minDistance1 = double.MaxValue;
                // Each contour point is mapped with CalculateNearestPointOnLine against the two
                // end points. For each end point, the mapped point closest to it is kept.
                for (int i = 0; i < contourPoints!.Rows; i++)
                {
                    var vec = contourPoints!.At<Vec2i>(i);
                    var projected = new PointD(vec.Item0, vec.Item1).CalculateNearestPointOnLine(endPoint0, endPoint1);
                    var distance0 = projected.CalculateDistance(endPoint0);
                    var distance1 = projected.CalculateDistance(endPoint1);
                    if (distance0 < minDistance0)
                    {
                        nearest0 = new PointD(projected.X, projected.Y);
                        minDistance0 = distance0;
                    }
                    if (distance1 < minDistance1)
                    {
                        nearest1 = new PointD(projected.X, projected.Y);
                        minDistance1 = distance1;
                    }
                }

                // With no rows, both points stay default-constructed.
                return new PointPair(nearest0, nearest1);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("OpenCvContourPoints.CalcFittedLineEndPoints() OpenCV内部エラー 詳細エラー情報参照", ex);
                throw;
            }
        }

        /// <summary>座標情報をリストに格納して返す</summary>
        /// <returns>格納済みの座標情報</returns>
        private List<Point2d> ConvertContourPointsToList()
        {
            // リスト作成
            try
            {
                // The list is built in row order, matching the order of the contour.
                var points = new List<OpenCvSharp.Point2d>();

                // リストに格納
                for (int i = 0; i < Height; i++)
                {
                    // 配列のポイント
                    var vec = contourPoints!.At<Vec2i>(i);
                    // The integer coordinates widen to double without loss.
                    var x = vec.Item0;
                    var y = vec.Item1;

                    var point = new OpenCvSharp.Point2d(x, y);
                    points.Add(point);
                }

                // The caller receives its own list, so changes to it do not touch the Mat.
                return points;
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("IContourPoints.ConvertContourPointsToList() OpenCV内部エラー 詳細エラー情報参照", ex);
                throw;
            }
        }

        /// <summary>輪郭を塗りつぶして描画した画像を作成する</summary>
        /// <returns>輪郭を描画した画像</returns>
        public IImage CreateDrawImage()
        {
            // The canvas is declared outside the try so the catch can dispose it. On success,
            // ownership passes to the returned OpenCvImage.
            Mat? image = null;
            Mat[]? channels = null;

            try
            {
                // 最小と最大の座標を取得する
                channels = contourPoints!.Split();

                // Only the maxima are used. Channel 0 gives the last column and channel 1 the last
                // row, so the canvas starts at the origin and is one larger than each.
                var maxValues = new double[channels.Length];

                for (int i = 0; i < channels.Length; i++)
                {
                    channels[i].MinMaxIdx(out _, out maxValues[i]);
                }

                // 描画情報格納
                var width = (int)maxValues[0] + 1;
                // The canvas is a zero-filled single-channel 8-bit image. With a maximum X of 99
                // and a maximum Y of 49 it is 50 rows by 100 columns.
                image = new Mat(((int)maxValues[1]) + 1, width, MatType.CV_8UC1, Scalar.All(0));
                // Contour index -1 draws every contour in the list. A thickness of -1 fills the
                // interior in white with 8-connected edges.
                image.DrawContours(new List<Mat> { contourPoints }, -1, Scalar.White, -1, LineTypes.Link8, null, int.MaxValue, null);

                // The image is handed over without copying, and the finally block still frees the
                // split channels.
                return new OpenCvImage(image);
            }
            catch (Exception ex)
            {
                // The canvas is disposed only on failure, because on success the returned
                // OpenCvImage owns it.
                image?.Dispose();

                LogManager.Logger.Error("IContourPoints.CreateDrawImage() OpenCV内部エラー 詳細エラー情報参照", ex);
                throw;
            }
            finally
            {
                // 分割したチャンネルを解放する
                if (channels != null)
                {
                    // Each Mat from Split is a separate object, so every channel is disposed
                    // whether drawing succeeded or not.
                    foreach (var channel in channels)
                        channel.Dispose();
                }
            }
        }

        /// <summary>指定した値のオフセット値を加算して、格納された情報を返却する</summary>
        /// <returns>指定した値のオフセット値を加算して、格納された情報</returns>
        public List<PointD> ToPoints(int offsetX = 0, int offsetY = 0, int steps = 1)
        {
            try
            {
                var points = new List<PointD>();

                // steps is a row stride and must be at least 1, because the index advances only by
                // it. Steps of 3 over 10 rows read rows 0, 3, 6 and 9.
                for (int i = 0; i < contourPoints!.Rows; i += steps)
                {
                    // 格納先
                    var vec = contourPoints!.At<Vec2i>(i);
                    var x = vec.Item0;
                    var y = vec.Item1;
                    // The offsets are added as integers before conversion to PointD, so the result
                    // can shift the contour into another coordinate frame.
                    points.Add(new PointD(x + offsetX, y + offsetY));
                }
                return points;
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("IContourPoints.ToPoints() OpenCV内部エラー 詳細エラー情報参照", ex);
                throw;
            }
        }

        /// <summary>インスタンスのディープコピーを行い、結果値を返却する</summary>
        /// <returns>インスタンスのディープコピーを行い、結果値</returns>
        public IContourPoints Clone()
        {
            // Mat.Clone copies the pixel data, so the new instance owns independent points that
            // later changes or disposal of either instance do not affect.
            return new OpenCvContourPoints(contourPoints!.Clone());
        }
        #endregion
        #endregion

        #region protected

        /// <summary>
        /// リソースの開放
        /// </summary>
        /// <param name="disposing">trueの場合はマネージドリソースを破棄する</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated disposal is a no-op once the flag is set.
            if (disposedValue)
            {
                return;
            }

            // Only the disposing path releases the Mat and sets the flag. A call with false
            // returns without touching anything.
            if (disposing == false)
            {
                return;
            }

            // マネージド状態を破棄します (マネージド オブジェクト)
            contourPoints?.Dispose();
            // Setting the field to null means any member called after disposal throws
            // NullReferenceException at its null-forgiving access.
            contourPoints = null;
            // The flag is set last, after the Mat has been released.
            disposedValue = true;
        }

        /// <summary>
        /// リソースの開放
        /// </summary>
        public void Dispose()
        {
            // このコードを変更しないでください。クリーンアップ コードを 'Dispose(bool disposing)' メソッドに記述します
            Dispose(disposing: true);
            // After explicit disposal the runtime is told to skip finalizing this object.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
