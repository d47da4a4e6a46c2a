/*
 * Declares device settings: names, a read-only timeout, autofocus timings, and for exposure, iris
 * and gain each a Use flag, an optional auto flag and an optional value.
 */
namespace Belsarel.VI.Core.Imaging
{
    public interface IImagingDeviceConfig
    {
        string Name { get; set; }
        string FriendlyName { get; set; }

        int Timeout { get; }

        bool UseAutoFocus { get; set; }
        int? AutoFocusMinimumTime { get; set; }
        int? AutoFocusWaitTime { get; set; }
        bool UseExposureSetting { get; set; }
        bool? ExposureAuto { get; set; }
        int? Exposure { get; set; }

        bool UseIrisSetting { get; set; }
        bool? IrisAuto { get; set; }
        int? Iris { get; set; }

        bool UseGainSetting { get; set; }
        bool? GainAuto { get; set; }
        int? Gain { get; set; }
    }
}
