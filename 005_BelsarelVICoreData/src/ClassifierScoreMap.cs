/*
 * Records one class result from a score map: a blob count from connected components and an area as
 * the count of nonzero thresholded pixels. Blobs found by CalculateCount are kept and reused by
 * later calls. Clone and SetValue copy the name, count, area and a fresh list holding the same
 * blobs.
 */
using System.Collections.Generic;
using System.Linq;

namespace Belsarel.VI.Core.Data
{
    public class ClassifierScoreMap
    {
        private IList<IBlob> _blobs;
        private readonly string _unknownClassName;
        /// <summary>
        /// The same cut-off is used for both the blob search and the thresholding, so count and
        /// area agree on which pixels belong.
        /// </summary>
        private const double ScoreThreash = 0.5;
        private string _className;

        public string ClassName
        {
            get { return _className; }
            set { _className = value; }
        }

        public double Score => 1;

        public int? Count
        {
            get { return _count; }
            private set { _count = value; }
        }

        public int? Area
        {
            get { return _area; }
            private set { _area = value; }
        }
        private int? _count;
        private int? _area;

        /// <summary>
        /// Falls back to the name given at construction while no class name is set.
        /// </summary>
        public string ResultClassName => ClassName ?? _unknownClassName;

        public ClassifierScoreMap(string unknownClassName)
        {
            _unknownClassName = unknownClassName;
        }
        private ClassifierScoreMap(ClassifierScoreMap classResult) : this(classResult._unknownClassName)
        {
            ClassName = classResult.ClassName;
            _blobs = classResult._blobs?.ToList();
            Count = classResult.Count;
            Area = classResult.Area;
        }

        public void SetValue(ClassifierScoreMap classifierScoreMap)
        {
            ClassName = classifierScoreMap.ClassName;
            _blobs = classifierScoreMap._blobs?.ToList();
            Count = classifierScoreMap.Count;
            Area = classifierScoreMap.Area;
        }

        public void CalculateCount(IImage scoreMap)
        {
            // Only the first call searches; once blobs exist, whether from an earlier call, Clone
            // or SetValue, a different image passed here is ignored.
            _blobs = _blobs ?? scoreMap.GetConnectedComponetBlobs(ScoreThreash);
            Count = _blobs.Count;
        }

        public void CalculateArea(IImage scoreMap)
        {
            using (var binaryImage = scoreMap.CreateThresholdedImage(ScoreThreash, false))
                Area = binaryImage.CountNonZero();
        }

        public ClassifierScoreMap Clone()
        {
            return new ClassifierScoreMap(this);
        }
    }
}
