/*
 * Puts a plugin camera manager behind the ImagingDevice contract. It picks a line-camera manager
 * when the config can load a camera config and an area-camera manager otherwise. StartCapturing
 * builds and starts a fresh manager, and the capture, memory and finish calls forward to it.
 * StopCapturing and Dispose release it. Each operation does nothing, or returns null or 0, unless
 * the plugin executable exists and capturing has started.
 */
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Imaging.Plugin.AreaCamera;
using Belsarel.VI.Core.Imaging.Plugin.LineCamera;
using Belsarel.VI.Core.Logging;
using System;
using System.IO.Pipes;

namespace Belsarel.VI.Core.Imaging.Plugin
{
	public class PluginImagingDevice : ImagingDevice<PluginImagingDeviceConfig>
	{
		#region Private Fields

		/// <summary>
		/// Set only after the manager has started, and cleared in StopCapturing; every forwarding
		/// method checks it.
		/// </summary>
		private bool _isStartedCapturing;

        private IPluginCameraManager _pluginCameraManager;

        private readonly string _appDataDirectory;

        #endregion Private Fields

        #region Public Properties

        public override bool IsStartedCapturing => _isStartedCapturing;

        public IPluginCameraManager PluginCameraManager { get => _pluginCameraManager; private set => _pluginCameraManager = value; }

        /// <summary>
        /// False when no config is set; on the config, this check loads a camera config from disk
        /// each time it is read.
        /// </summary>
        public bool HasCameraConfig => InnerConfig?.HasCameraConfig ?? false;

        #endregion Public Properties

        #region Public Methods

        public override void UpdateConfig(IImagingDeviceConfig config)
        {
            base.UpdateConfig(config);

            // Keeps the device name in step with the new config, since the constructor copies it
            // only once.
            Name = config.Name;
        }

        public override void StartCapturing()
		{
            // Returns silently when the plugin executable is missing or capturing is already on,
            // so repeated calls do not create a second manager.
            if (!InnerConfig.IsExistsApplicationPath || _isStartedCapturing)
            {
                return;
            }

            try
			{
				LogManager.Logger.Information(InformationMessages.PIDStartingCapturing, null, false);

                // A leftover manager is disposed first, and a failure there is logged and
                // swallowed so a new manager can still be created.
                if (PluginCameraManager != null)
                {
                    try
					{
						PluginCameraManager.Dispose();
					}
					catch(Exception e)
					{
						LogManager.Logger.Error(ErrorMessages.PIDDisposePluginCameraManagerFailed, e, false);
                    }

					PluginCameraManager = null;
                }

                if (HasCameraConfig)
				{
					PluginCameraManager = new PluginLineCameraManager(InnerConfig, _appDataDirectory);
                }
                else
				{
					PluginCameraManager = new PluginAreaCameraManager(InnerConfig, _appDataDirectory);
                }

                // The flag is set only after this returns, so a throwing start leaves the device
                // marked as not capturing and rethrows.
                PluginCameraManager.StartCapturing();

                _isStartedCapturing = true;

				LogManager.Logger.Information(InformationMessages.PIDStartedCapturing, null, false);
			}
			catch (Exception e)
			{
				LogManager.Logger.Error(ErrorMessages.PIDStartingCapturing_UnexpectedError, e, false);

				throw;
			}
		}

		public override void StopCapturing()
		{
            if (!InnerConfig.IsExistsApplicationPath || !_isStartedCapturing)
            {
                return;
            }

            try
			{
				LogManager.Logger.Information(InformationMessages.PIDStoppingCapturing, null, false);

				// If disposal throws, the error is logged and rethrown, and _isStartedCapturing
				// stays true, so a later stop call runs again.
				PluginCameraManager?.Dispose();

                PluginCameraManager = null;

                _isStartedCapturing = false;

				LogManager.Logger.Information(InformationMessages.PIDStoppedCapturing, null, false);
			}
			catch (Exception e)
			{
				LogManager.Logger.Error(ErrorMessages.PIDStoppingCapturing_UnexpectedError, e, false);

				throw;
			}
		}

		public override IImage Capture()
		{
            if (!InnerConfig.IsExistsApplicationPath || !_isStartedCapturing)
            {
                return null;
            }

            try
			{
				// Unlike start and stop, failures here are logged and turned into null rather than
				// rethrown.
				return PluginCameraManager?.Capture();
			}
			catch (Exception e)
			{
				LogManager.Logger.Error(ErrorMessages.PIDCapturing_UnexpectedError, e, false);

				return null;
			}
		}

		public void FinishContinuousCapture()
		{
            if (!InnerConfig.IsExistsApplicationPath || !_isStartedCapturing)
            {
                return;
            }

            try
            {
                PluginCameraManager?.FinishContinuousCapture();
            }
            catch (Exception e)
            {
                LogManager.Logger.Error(ErrorMessages.PIDFinishContinousCaptureFailed, e, false);

                throw;
            }
        }

		public long GetProcessMemoryBytes()
		{
            // Reports 0 when nothing is running, including when the manager is null; other errors
            // are logged and rethrown.
            if (!InnerConfig.IsExistsApplicationPath || !_isStartedCapturing || PluginCameraManager == null)
            {
                return 0;
            }

            try
            {
                return PluginCameraManager.GetProcessMemoryBytes();
            }
            catch (Exception e)
            {
                LogManager.Logger.Error(ErrorMessages.PIDGetProcessMemoryBytesFailed, e, false);

                throw;
            }
        }

        #endregion Public Methods

        #region Constructor

        public PluginImagingDevice(PluginImagingDeviceConfig config, string appDataDirectory)
			: base(config)
		{
            Name = config.Name;

            _appDataDirectory = appDataDirectory;

            // These static event subscriptions keep the device reachable until Dispose removes
            // them.
            AppDomain.CurrentDomain.ProcessExit += CurrentDomain_ProcessExit;
			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
		}

		#endregion Constructor

		#region Private Methods

		private void CurrentDomain_ProcessExit(object sender, EventArgs e)
		{
			LogManager.Logger.Information(InformationMessages.PIDUnhandledException, null, false);

			// Disposing on process exit releases the camera manager before the runtime shuts down.
			Dispose();
		}

		private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			LogManager.Logger.Error(ErrorMessages.PIDUnhandledExceptionOccurred, null, false);

			Dispose();
		}

		#endregion Private Methods

		#region IDisposable Interface Methods Implementation

		private bool _isDisposed;

		/// <summary>
		/// The _isDisposed guard makes repeated calls from the exit handlers and normal disposal
		/// run once. The handlers are unsubscribed on either path, but the manager is disposed only
		/// when disposing is true.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!_isDisposed)
			{
				AppDomain.CurrentDomain.ProcessExit -= CurrentDomain_ProcessExit;
				AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;

				if (disposing)
				{
					PluginCameraManager?.Dispose();
				}

				_isDisposed = true;
			}
		}

		#endregion IDisposable Interface Methods Implementation
	}
}
