/*
 * Declares a disposable processing output that can copy itself through Clone.
 */
using System;

namespace Belsarel.VI.Core.Data
{
    public interface IImageProcessingOutput : IDisposable
    {
        IImageProcessingOutput Clone();
    }
}
