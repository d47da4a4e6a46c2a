/*
 * Contract for a disposable processing result that carries a settable input image and can be
 * cloned.
 */
using System;

namespace Belsarel.VI.Core.Data
{
    public interface IImageProcessingOutput : IDisposable
    {
        /// <summary>
        /// 入力画像
        /// </summary>
        IImage InputImage
        {
            get;
            set;
        }

        /// <summary>
        /// クローン
        /// </summary>
        /// <returns>クローン</returns>
        IImageProcessingOutput Clone();
    }
}
