namespace Belsarel.VI.Core.Data
{
	using System;

	/// <summary>
	/// Line.
	/// <para>a*x + b*y + c = 0</para>
	/// </summary>
	public class Line
	{
		/// <summary>
		/// Gets A parameter.
		/// Equation:a*x + b*y + c = 0.
		/// </summary>
		public double A { get; private set; }

		/// <summary>
		/// Gets B parameter.
		/// </summary>
		public double B { get; private set; }

		/// <summary>
		/// Gets C parameter.
		/// </summary>
		public double C { get; private set; }

		/// <summary>
		/// Gets determinant of normalization matrix.
		/// </summary>
		public double Determinant { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="Line"/> class.
		/// </summary>
		/// <param name="x1">X-axis value.</param>
		/// <param name="y1">Y-axis value.</param>
		/// <param name="x2">X-axis value.</param>
		/// <param name="y2">Y-axis value.</param>
		/// <remarks>
		/// The points(x1, y1), (x2, y2) are the composite elements of the line.
		/// </remarks>
		public Line(double x1, double y1, double x2, double y2)
		{
			this.A = y2 - y1;
			this.B = x1 - x2;
			this.C = -this.A * x1 - this.B * y1;
			// For two identical points A and B are both zero, so this divides by zero and gives
			// positive infinity. Example: points (0,0) and (3,4) give A=4, B=-3 and
			// Determinant=0.2.
			this.Determinant = 1.0d / Math.Sqrt((this.A * this.A) + (this.B * this.B));
		}
		
		/// <summary>
		/// Normalize this line.
		/// </summary>
		public void Normalize()
		{
			// After scaling, A*A + B*B equals 1, so A*x + B*y + C gives the signed distance of a
			// point from the line. Determinant is never updated, so a second call scales the line
			// again.
			this.A *= this.Determinant;
			this.B *= this.Determinant;
			this.C *= this.Determinant;
		}

		#region Public methods

		/// <summary>
		/// Calculates the intersection of lines.
		/// </summary>
		/// <param name="line">Other line.</param>
		/// <exception cref="ArgumentNullException"></exception>
		/// <returns>Coordinates of the line intersection points.</returns>
		public PointD CalculateCrossPoint(Line line)
		{
			if (line == null)
			{
				throw new ArgumentNullException(nameof(line));
			}

			var determinant = (this.A * line.B) - (line.A * this.B);

			// Parallel or identical lines have no single crossing point, and null is returned for
			// them.
			if ((this.A * line.B == line.A * this.B) || determinant == 0)
			{
				return null;
			}

			// Cramer's rule gives y. Then x is taken from whichever line has a nonzero A, so there
			// is no division by zero.
			var y = ((line.A * this.C) - (this.A * line.C)) / determinant;

			// A parameter = 0
			if (this.A == 0)
			{
				return new PointD((-((line.B * y) + line.C)) / line.A, y);
			}

			return new PointD((-((this.B * y) + this.C)) / this.A, y);
		}
		#endregion
	}
}
