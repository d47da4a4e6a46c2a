/*
 * Wraps the OpenCV keypoints and descriptor matrix found in one image region, and matches two such
 * wrappers to place the other's region box under an estimated rotation and optional scale.
 * Matching checks that both objects are of this class and share a feature type. It then
 * brute-force matches the descriptors, keeps the closest pairs and records them on both objects.
 * Next it estimates a partial affine transform with RANSAC and builds the result box from the
 * other object's region. Dispose releases the descriptor matrix and sets it to null.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Belsarel.VI.Core.Logging;
using OpenCvSharp;

namespace Belsarel.VI.Core.Data.OpenCv
{
    /// <summary>
    /// <para>Class that implements <see cref="IFeatureDescriptor"/> implemented in OpenCvSharp.</para>
    /// </summary>
    public class OpenCvFeatureDescriptor : IFeatureDescriptor, IDisposable
    {
        /// <summary>
        /// Entry i must describe the same feature as descriptor row i, because match indices read
        /// straight into this array.
        /// </summary>
        private readonly KeyPoint[] keyPoints;
        /// <summary>
        /// Owned by this object: released and nulled in Dispose.
        /// </summary>
        private Mat descriptor;
        /// <summary>
        /// Matching reads only the other object's region, never this one's, to build its result.
        /// </summary>
        private readonly IBoundingBox roi;
        private readonly FeatureDescriptorType featureDescriptorType;

        public FeatureDescriptorType FeatureDescriptorType => this.featureDescriptorType;

        /// <summary>
        /// <para>Array of keypoints corresponding to SURF or ORB features</para>
        /// </summary>
        public System.Collections.Generic.IReadOnlyCollection<PointD> KeyPoints =>
            this.keyPoints.Select(
                    a => new PointD(a.Pt.X, a.Pt.Y)
                )
                .ToList();

        /// <summary>
        /// <para>Keypoints found by affine transformation estimation <see cref="Matching(IFeatureDescriptor,bool,int)"/></para>
        /// </summary>
        public System.Collections.Generic.IReadOnlyCollection<PointD> MatchPoints { get; private set; }

        public OpenCvFeatureDescriptor(
            FeatureDescriptorType featureDescriptorType,
            KeyPoint[] keyPoints,
            Mat descriptor,
            IBoundingBox boundingBox
        )
        {
            // The arrays and Mat are kept by reference, and the descriptor is disposed with this
            // object.
            this.featureDescriptorType = featureDescriptorType;
            this.keyPoints = keyPoints;
            this.descriptor = descriptor;
            this.roi = boundingBox;
        }

        /// <summary>
        /// <para>Method to apply an affine transformation that maps <paramref name="featureDescriptor"/> to this feature's <see cref="IBoundingBox"/></para>
        /// </summary>
        /// <exception cref="InvalidCastException"></exception>
        /// <exception cref="InvalidEnumArgumentException"></exception>
        /// <exception cref="Exception"></exception>
        public IBoundingBox Matching(
            IFeatureDescriptor featureDescriptor,
            bool isScaling,
            int maxMatchPointCount = int.MinValue
        )
        {
            // A null argument also fails this pattern test and throws InvalidCastException.
            if (!(featureDescriptor is OpenCvFeatureDescriptor otherFeatureDescriptor))
            {
                throw new InvalidCastException();
            }

            if (this.FeatureDescriptorType != otherFeatureDescriptor.FeatureDescriptorType)
            {
                throw new InvalidEnumArgumentException(otherFeatureDescriptor.FeatureDescriptorType.ToString());
            }

            try
            {
                // Only Sift switches to L2 distance; every other type is matched with Hamming
                // distance.
                var normType = NormTypes.Hamming;

                if (this.FeatureDescriptorType == FeatureDescriptorType.Sift)
                {
                    normType = NormTypes.L2;
                }

                DMatch[] dMatch;

                // With cross-check on, only mutual best pairs are kept, so there may be fewer
                // matches than keypoints.
                using (var bfMatcher = new BFMatcher(normType, true))
                {
                    dMatch = bfMatcher.Match(this.descriptor, otherFeatureDescriptor.descriptor);
                }

                // A negative limit, including the default, or one above the match count takes
                // every match. With 50 matches, a limit of 20 gives 20, and 80 gives 50.
                var matchCount = maxMatchPointCount < 0 || maxMatchPointCount > dMatch.Length
                    ? dMatch.Length
                    : maxMatchPointCount;

                // Ascending distance puts the best pairs first, so the limit keeps the closest
                // ones.
                Array.Sort(dMatch, (a, b) => a.Distance.CompareTo(b.Distance));

                var src = new Point2f[matchCount];
                var dest = new Point2f[matchCount];

                // Query indices point into this object's keypoints and train indices into the
                // other's, so src[i] and dest[i] form one pair.
                for (var i = 0; i < matchCount; i++)
                {
                    src[i] = new Point2f(
                        this.keyPoints[dMatch[i].QueryIdx].Pt.X,
                        this.keyPoints[dMatch[i].QueryIdx].Pt.Y
                    );
                    dest[i] = new Point2f(
                        otherFeatureDescriptor.keyPoints[dMatch[i].TrainIdx].Pt.X,
                        otherFeatureDescriptor.keyPoints[dMatch[i].TrainIdx].Pt.Y
                    );
                }

                // Both objects' MatchPoints are replaced here, before estimation, so they hold the
                // pairs even when the method later returns early.
                this.MatchPoints = src.Select(a => new PointD((double)a.X, (double)a.Y)).ToList();
                otherFeatureDescriptor.MatchPoints = dest.Select(a => new PointD((double)a.X, (double)a.Y)).ToList();

                // Maps the other object's points onto this one's. The 2x3 result is [s·cosθ,
                // −s·sinθ, tx; s·sinθ, s·cosθ, ty].
                using (var inputArray1 = InputArray.Create(dest))
                using (var inputArray2 = InputArray.Create(src))
                using (var affineMatrix = Cv2.EstimateAffinePartial2D(
                           inputArray1, inputArray2,
                           null, RobustEstimationAlgorithms.RANSAC
                       ))
                {
                    // With no usable transform, an unchanged copy of the other region is returned.
                    if (affineMatrix == null || affineMatrix.Cols < 2 || affineMatrix.Rows < 2)
                    {
                        return otherFeatureDescriptor.roi.Clone();
                    }

                    var sin = affineMatrix.Get<double>(1, 0);
                    var cos = affineMatrix.Get<double>(0, 0);
                    // The scale cancels inside Atan2 and the sign is flipped. With (1,0)=0.5 and
                    // (0,0)=0.866, Atan2 gives 30°, so deg is −30 and becomes 330 below.
                    var rad = -Math.Atan2(sin, cos);
                    var deg = rad * 180.0 / Math.PI;

                    if (double.IsNaN(deg))
                    {
                        // Callers must handle a null result here.
                        return null;
                    }

                    // Wraps the angle into the range [0, 360).
                    if (deg < 0)
                    {
                        deg += 360;
                    }

                    if (!isScaling)
                    {
                        // Keeps the other region's position and size and sets only the angle.
                        var boundingBox = new BoundingBox
                        {
                            Rect = new Rectangle(
                                otherFeatureDescriptor.roi.X,
                                otherFeatureDescriptor.roi.Y,
                                otherFeatureDescriptor.roi.Width,
                                otherFeatureDescriptor.roi.Height
                            ),
                            Angle = deg
                        };
                        return boundingBox;
                    }
                    else
                    {
                        // Since cos(−θ) equals cosθ, this recovers s. With s=1.2 and width 100,
                        // width becomes 120, and x moves left by 10 so the centre stays put.
                        var scale = cos / Math.Cos(rad);
                        var width = otherFeatureDescriptor.roi.Width * scale;
                        var height = otherFeatureDescriptor.roi.Height * scale;
                        var widthDiff = width - otherFeatureDescriptor.roi.Width;
                        var heightDiff = height - otherFeatureDescriptor.roi.Height;
                        var x = otherFeatureDescriptor.roi.X - widthDiff * 0.5d;
                        var y = otherFeatureDescriptor.roi.Y - heightDiff * 0.5d;

                        // The int casts truncate toward zero.
                        var boundingBox = new BoundingBox
                        {
                            Rect = new Rectangle(
                                (int)x,
                                (int)y,
                                (int)width,
                                (int)height
                            ),
                            Angle = deg
                        };

                        return boundingBox;
                    }
                }
            }
            catch (Exception e)
            {
                // Logs, then rethrows with throw; so the original stack trace is kept.
                LogManager.Logger.Error("Something went wrong while Matching", e, false);
                throw;
            }
        }

        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            // disposedValue is set only on the disposing path, so a call with false releases
            // nothing and can be followed by a real dispose.
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    this.descriptor?.Dispose();
                    this.descriptor = null;
                    this.disposedValue = true;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
