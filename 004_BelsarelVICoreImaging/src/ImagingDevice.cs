using System;
using System.Collections.Generic;
using System.Linq;
using Belsarel.VI.Core.Data;

namespace Belsarel.VI.Core.Imaging
{

    public abstract class ImagingDevice<T> : IImagingDevice, IDisposable where T : IImagingDeviceConfig
    {

        public abstract bool IsStartedCapturing { get; }

        public string Name { get; protected set; }

        /// <summary>
        /// Ensures the config is set. 
        /// it is ensured that this is set when the constructor is called.
        /// </summary>
        public IImagingDeviceConfig Config { get => InnerConfig; }

        protected T InnerConfig { get; set; }


        public ImagingDevice(T config)
        {
            if (config == null)
                throw new ArgumentNullException("config");

            InnerConfig = config;
        }


        /// <summary>
        /// The base returns Name; devices with a longer Name override this.
        /// </summary>
        public virtual string SimplifiedName => Name;

        public virtual string FriendlyName => InnerConfig.FriendlyName;

        // The base supports no control; a device that does overrides the flags.
        public virtual bool IsSupportedAutoFocus => false;
        public virtual bool IsSupportedExposureControl => false;
        public virtual bool IsSupportedExposureAutoControl => false;
        public virtual bool IsSupportedIrisControl => false;
        public virtual bool IsSupportedIrisAutoControl => false;
        public virtual bool IsSupportedGainControl => false;
        public virtual bool IsSupportedGainAutoControl => false;

        // Values come from the config and are null when the control is not supported.
        public virtual int? Exposure => IsSupportedExposureControl ? InnerConfig.Exposure : null;
        public virtual bool? ExposureAuto => IsSupportedExposureAutoControl ? InnerConfig.ExposureAuto : null;
        public virtual int? Iris => IsSupportedIrisControl ? InnerConfig.Iris : null;
        public virtual bool? IrisAuto => IsSupportedIrisAutoControl ? InnerConfig.IrisAuto : null;
        public virtual int? Gain => IsSupportedGainControl ? InnerConfig.Gain : null;
        public virtual bool? GainAuto => IsSupportedGainAutoControl ? InnerConfig.GainAuto : null;

        /// <summary>
        /// Replaces the config; it must be of the device's config type.
        /// </summary>
        public virtual void UpdateConfig(IImagingDeviceConfig config)
        {
            if (config == null)
                throw new ArgumentNullException("config");
            if (!(config is T typedConfig))
                throw new ArgumentException(typeof(T).Name, "config");

            InnerConfig = typedConfig;
        }

        public virtual void UpdateFriendlyName(string name)
        {
            InnerConfig.FriendlyName = name;
        }

        public abstract void StartCapturing();
        public abstract void StopCapturing();
        public abstract IImage Capture();


        public virtual IEnumerable<IImageType> MultiCaptureImageTypes
        {
            // A new list and a new ImageType are built on every read, and ImageType compares by
            // reference, so two reads never yield equal keys.
            get => new List<IImageType> { new ImageType() };
        }


        /// <summary>
        /// The base ignores imageTypes and captures once, keyed by the first advertised type. Read
        /// the result by iterating, not by lookup.
        /// </summary>
        public virtual Dictionary<IImageType, IImage> MultiCapture(IEnumerable<IImageType> imageTypes)
        {
            return new Dictionary<IImageType, IImage>
            {
                 { MultiCaptureImageTypes.First(), Capture() }
            };
        }

        #region IDisposable Support
        private bool disposedValue = false; // 重複する呼び出しを検出するには

        protected virtual void Dispose(bool disposing)
        {
            // The flag turns repeated calls into no-ops. Overrides release resources here and call
            // the base.
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        ~ImagingDevice()
        {
            // このコードを変更しないでください。クリーンアップ コードを上の Dispose(bool disposing) に記述します。
            Dispose(false);
        }

        // このコードは、破棄可能なパターンを正しく実装できるように追加されました。
        public void Dispose()
        {
            // このコードを変更しないでください。クリーンアップ コードを上の Dispose(bool disposing) に記述します。
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

    }

}
