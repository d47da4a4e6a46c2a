/*
 * Builds the arguments of an initialize request from a line capture mode config, choosing the
 * values by the config's runtime type. Each matched mode supplies the IP address and image height.
 * Only the infinity and finite modes also supply overlap height and capture count. Area mode keeps
 * overlap height at zero and capture count at its default of one, and any unmatched config type
 * throws.
 */
using System;
using Belsarel.VI.Core.Imaging.Plugin.LineCamera.Config.CaptureMode;

namespace Belsarel.VI.Core.Imaging.Plugin.LineCamera {
    /// <summary>
    /// Initialize event args
    /// </summary>
    public class InitializeEventArgs : RequestEventArgs {
        /// <summary>
        /// Ip address
        /// </summary>
        public string IpAddress { get; }
        /// <summary>
        /// Image height
        /// </summary>
        public int ImageHeight { get; }
        /// <summary>
        /// Overlap image height
        /// </summary>
        public int OverlapImageHeight { get; }
        /// <summary>
        /// The maximum number of captures performed
        /// </summary>
        public int CaptureCount { get; } = c_minCaptureCount;
        /// <summary>
        /// Initial value of CaptureCount; only the area mode case leaves it untouched, so that mode
        /// reports one capture.
        /// </summary>
        private const int c_minCaptureCount = 1;

        /// <summary>
        /// Initialize event args ctor.
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="NotImplementedException"></exception>
        /// <param name="pluginCaptureModeConfig"></param>
        public InitializeEventArgs(IPluginLineCaptureModeConfig pluginCaptureModeConfig) {
            // Checked before the switch because null matches no type pattern and would fall to the
            // default case, where GetType() would throw NullReferenceException instead of
            // ArgumentNullException.
            if(pluginCaptureModeConfig == null) {
                throw new ArgumentNullException(nameof(pluginCaptureModeConfig));
            }

            // Cases are tried in order and the first type that matches wins.
            switch(pluginCaptureModeConfig) {
                case PluginLineCaptureAreaModeConfig captureAreaModeConfig: {
                        IpAddress = captureAreaModeConfig.IpAddress;
                        ImageHeight = captureAreaModeConfig.ImageHeight;
                        break;
                    }

                case PluginLineInfinityCaptureModeConfig finiteCaptureModeConfig: {
                        IpAddress = finiteCaptureModeConfig.IpAddress;
                        ImageHeight = finiteCaptureModeConfig.ImageHeight;
                        OverlapImageHeight = finiteCaptureModeConfig.OverlapImageHeight;
                        CaptureCount = finiteCaptureModeConfig.CaptureCount;
                        break;
                    }

                case PluginLineFiniteCaptureModeConfig lineFiniteCaptureModeConfig: {
                        IpAddress = lineFiniteCaptureModeConfig.IpAddress;
                        ImageHeight = lineFiniteCaptureModeConfig.ImageHeight;
                        OverlapImageHeight = lineFiniteCaptureModeConfig.OverlapImageHeight;
                        CaptureCount = lineFiniteCaptureModeConfig.CaptureCount;
                        break;
                    }

                // Reached by any other implementation of the interface; the message names its
                // runtime type.
                default: {
                        throw new NotImplementedException($"Not implement {pluginCaptureModeConfig.GetType().Name}");
                    }
            }
        }
    }
}
