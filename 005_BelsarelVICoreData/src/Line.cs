/*
 * Represents the line through two points as Ax + By + C = 0, can rescale the coefficients in
 * place, and intersects it with another line of the same form.
 */
using System;

namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// 線の方程式（Ax + By + C = 0）クラス
    /// </summary>
    public class Line
    {
        public double A { get; private set; }
        public double B { get; private set; }
        public double C { get; private set; }
        public double Determinant { get; }

        public Line(double x1, double y1, double x2, double y2)
        {
            A = y2 - y1;
            B = x1 - x2;
            C = -A * x1 - B * y1;
            // Reciprocal of the normal's length, fixed at construction; e.g. points (0,0) and
            // (3,4) give A=4, B=-3, so 1/5.
            Determinant = 1 / Math.Sqrt(A * A + B * B);
        }

        /// <summary>
        /// ！A ^ 2 + ！B ^ 2 = 1になるように正規化します
        /// </summary>
        public void Normalize()
        {
            // Determinant is never recomputed, so each further call scales again by the same
            // factor.
            A *= Determinant;
            B *= Determinant;
            C *= Determinant;
        }

        /// <summary>
        /// 交点を計算します
        /// </summary>
        /// <param name="line">線の方程式</param>
        /// <returns>交点</returns>
        public PointD CalculateCrossPoint(Line line)
        {
            if (line == null) throw new ArgumentNullException(nameof(line));

            // Zero means parallel or identical lines, reported as null.
            var determinant = A * line.B - line.A * B;
            if (determinant == 0)
                return null;

            // Cramer's rule; e.g. A=2,B=-2,C=0 against A=-2,B=-2,C=4 gives det -8, y=1, then x=1.
            var y = (line.A * C - A * line.C) / determinant;
            // A nonzero det rules out both A values being zero, so x comes from whichever line has
            // a nonzero A.
            if (A == 0)
            {
                return new PointD(-(line.B * y + line.C) / line.A, y);
            }
            else
            {
                return new PointD(-(B * y + C) / A, y);
            }
        }
    }
}
