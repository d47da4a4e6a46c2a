/*
 * Declares a disposable feature descriptor that holds key points and match points and matches
 * itself against another descriptor, yielding a bounding box.
 */
using System;
using System.Collections.Generic;

namespace Belsarel.VI.Core.Data
{
    public interface IFeatureDescriptor : IDisposable
    {
        FeatureDescriptorType FeatureDescriptorType { get; }
        IReadOnlyCollection<PointD> KeyPoints { get; }
        IReadOnlyCollection<PointD> MatchPoints { get; }
        /// <summary>
        /// maxMatchPointCount defaults to int.MinValue, which no real point count can equal.
        /// </summary>
        IBoundingBox Matching(IFeatureDescriptor featureDescriptor, bool isScaling, int maxMatchPointCount = int.MinValue);
    }
}
