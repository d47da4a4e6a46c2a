/*
 * Stores histograms keyed by HistogramType and the best score seen for each class name. Clone
 * deep-copies the histograms through IHistogram.Clone and copies the scores, so the clone can be
 * disposed on its own. Dispose disposes each stored histogram once; later calls do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security;

namespace Belsarel.VI.Core.Data
{
    public class ClassifierHistogram : IDisposable
    {
        public Dictionary<HistogramType, IHistogram> Histograms => m_Histograms;
        Dictionary<HistogramType, IHistogram> m_Histograms;

        public Dictionary<String, double> ClassNameScoreDictionary => m_ClassNameScoreDictionary;
        Dictionary<String, double> m_ClassNameScoreDictionary;

        bool m_Disposed;

        // コンストラクタ
        public ClassifierHistogram()
        {
            m_Histograms = new Dictionary<HistogramType, IHistogram>();
            m_ClassNameScoreDictionary = new Dictionary<string, double>();
        }

        /// <summary>
        /// Both dictionaries are kept by reference, so disposing this object also disposes
        /// histograms the caller may still be using.
        /// </summary>
        public ClassifierHistogram(Dictionary<HistogramType, IHistogram> histograms, Dictionary<String, double> classNameScoreDictionary)
        {
            m_Histograms = histograms;
            m_ClassNameScoreDictionary = classNameScoreDictionary;
        }

        public bool IsContains(HistogramType histogramType)
        {
            return m_Histograms.ContainsKey(histogramType);
        }

        public void AddHistogram(HistogramType histogramType, IHistogram histogram)
        {
            // Dictionary.Add throws on a duplicate type, so check IsContains first if that can
            // happen.
            m_Histograms.Add(histogramType, histogram);
        }

        public void AddClassScore(string className, double score)
        {
            if (m_ClassNameScoreDictionary.ContainsKey(className))
            {
                // Only the highest score is kept: adding 0.3, then 0.7, then 0.5 for one class
                // leaves 0.7.
                m_ClassNameScoreDictionary[className] = Math.Max(m_ClassNameScoreDictionary[className], score);
            }
            else
            {
                m_ClassNameScoreDictionary.Add(className, score);
            }
        }

        public ClassifierHistogram Clone()
        {
            var histograms = m_Histograms.ToDictionary(
                histogram => histogram.Key,
                histogram => histogram.Value.Clone());

            var classNameScoreDictionary = m_ClassNameScoreDictionary.ToDictionary(
                classNameScore => classNameScore.Key,
                classNameScore => classNameScore.Value);

            return new ClassifierHistogram(histograms, classNameScoreDictionary);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (m_Disposed) return;

            // When disposing is false, the histograms are left untouched and only the flag is set.
            if (disposing)
            {
                if (m_Histograms != null)
                {
                    foreach (var histogram in m_Histograms.Values)
                    {
                        histogram?.Dispose();
                    }
                }
            }

            m_Disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
