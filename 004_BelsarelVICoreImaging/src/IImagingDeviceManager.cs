/*
 * Declares a disposable owner of a device list, with an initialization call.
 */
using System;
using System.Collections.Generic;



namespace Belsarel.VI.Core.Imaging
{
    public interface IImagingDeviceManager : IDisposable
    {
        IList<IImagingDevice> Devices { get; }

        void Initialize();
    }
}
