using System;
using System.Collections.Generic;
using System.Drawing;

namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// Disposable histogram holder. Create fills it from an image and a mask, and the per-color
    /// images can then be rendered.
    /// </summary>
    public interface IHistogram : IDisposable
    {
        HistogramType HistogramType
        {
            get;
        }

        /// <summary>
        /// The values are IImage instances, which are themselves IDisposable.
        /// </summary>
        Dictionary<HistogramColorType, IImage> HistogramDictionary
        {
            get;
        }

        /// <summary>
        /// ヒストグラムを作成する
        /// </summary>
        /// <param name="image">画像</param>
        /// <param name="maskImage">マスク画像</param>
        void Create(IImage image, IImage maskImage);

        /// <summary>
        /// ヒストグラム画像を作成する
        /// </summary>
        /// <param name="histogramColorType">ヒストグラム色</param>
        /// <param name="foregroundColor">前景色</param>
        /// <param name="backgroundColor">背景色</param>
        /// <returns>ヒストグラム画像</returns>
        IImage CreateHistogramImage(HistogramColorType histogramColorType, Color foregroundColor, Color backgroundColor);

        /// <summary>
        /// クローンを作成
        /// </summary>
        /// <returns>ヒストグラム</returns>
        IHistogram Clone();
    }
}
