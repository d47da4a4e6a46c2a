/*
 * Opens an OpenCvSharp VideoCapture on a device index at construction and forwards its FourCC,
 * frame rate and frame size through properties. Capture returns each frame as a new OpenCvImage.
 * Each frame is read into a short-lived Mat and cloned, so the returned image does not depend on
 * that Mat.
 */
using System;
using Belsarel.VI.Core.Logging;
using OpenCvSharp;

namespace Belsarel.VI.Core.Data.OpenCv
{
    public class OpenCvVideoCaptureDevice : IDisposable
    {
        #region Members

        private VideoCapture videoCapture;

        private bool disposedValue;

        #endregion
        
        #region Properties

        /// <summary>
        /// These accessors forward directly to the capture and throw NullReferenceException once
        /// Dispose has cleared the field.
        /// </summary>
        public string FourCC { get { return videoCapture.FourCC; } set { videoCapture.FourCC = value; } }
        
        public double Fps { get { return videoCapture.Fps; } set { videoCapture.Fps = value; } }
        
        public int FrameWidth { get { return videoCapture.FrameWidth; } set { videoCapture.FrameWidth = value; } }
        
        public int FrameHeight { get { return videoCapture.FrameHeight; } set { videoCapture.FrameHeight = value; } }

        #endregion
        
        #region Constructors/Destructors

        public OpenCvVideoCaptureDevice(int deviceIndex = 0, VideoCaptureAPIs captureType = VideoCaptureAPIs.ANY)
        {
            videoCapture = new VideoCapture();
            // VideoCaptureAPIs.ANY lets OpenCV choose the backend; the debug lines record the
            // format and size the device settled on.
            bool connection = videoCapture.Open(deviceIndex, captureType);
            LogManager.Logger.Debug("FourCC : " + videoCapture.FourCC, null);
            LogManager.Logger.Debug("Fps : " + videoCapture.Fps, null);
            LogManager.Logger.Debug("FrameWidth : " + videoCapture.FrameWidth, null);
            LogManager.Logger.Debug("FrameHeight : " + videoCapture.FrameHeight, null);
        }

        public IImage Capture()
        {
            using Mat mat = new Mat();
            // A failed read logs a warning and yields null, so callers must check the result
            // before using it.
            if (!videoCapture.Read(mat))
            {
                LogManager.Logger.Warning("Frame(OpenCvImage)가 null입니다.", null);
                return null;
            }

            if (mat == null)
            {
                LogManager.Logger.Warning("Frame(OpenCvImage)가 null입니다.", null);
                return null;
            }
            else
            {
                // The clone outlives the local mat, which the using declaration frees on every
                // return path.
                return new OpenCvImage(mat.Clone());
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    videoCapture?.Dispose();
                    videoCapture = null;
                }
                
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            // Finalization is suppressed because explicit disposal has already released the
            // capture.
            GC.SuppressFinalize(this);
        }
        
        #endregion
    }
}
