/*
 * Declares a disposable capture device with several names, flags for which focus, exposure, iris
 * and gain controls it supports, their current values as nullables, a replaceable configuration,
 * and calls to start and stop capturing, take one image, or take several image types in one call.
 */
using System;
using System.Collections.Generic;
using Belsarel.VI.Core.Data;



namespace Belsarel.VI.Core.Imaging
{
    public interface IImagingDevice : IDisposable
    {
        string Name { get; }
        string SimplifiedName { get; }
        string FriendlyName { get; }

        // サポートしている機能の有無
        bool IsSupportedAutoFocus { get; }
        bool IsSupportedExposureControl { get; }
        bool IsSupportedExposureAutoControl { get; }
        int? Exposure { get; }
        bool? ExposureAuto { get; }

        bool IsSupportedIrisControl { get; }
        bool IsSupportedIrisAutoControl { get; }
        int? Iris { get; }
        bool? IrisAuto { get; }

        bool IsSupportedGainControl { get; }
        bool IsSupportedGainAutoControl { get; }
        int? Gain { get; }
        bool? GainAuto { get; }

        IImagingDeviceConfig Config { get; }
        IEnumerable<IImageType> MultiCaptureImageTypes { get; }
        bool IsStartedCapturing { get; }

        void UpdateConfig(IImagingDeviceConfig config);

        void UpdateFriendlyName(string name);

        void StartCapturing();

        void StopCapturing();

        IImage Capture();

        /// <summary>
        /// Returns images in a dictionary keyed by their type; MultiCaptureImageTypes lists the
        /// types the device offers.
        /// </summary>
        Dictionary<IImageType, IImage> MultiCapture(IEnumerable<IImageType> imageTypes);
    }
}
