/*
 * Wraps an OpenCV video capture device so that frames can be read as IImage objects and the device
 * released through IDisposable. The constructor opens the device, and the four properties then
 * read and write the device's codec code, frame rate and frame size directly on it. Capture grabs
 * one frame and returns a copy of it, or null when no frame could be read. The expected order is
 * construct, optionally set properties, call Capture repeatedly, then Dispose, after which the
 * wrapped capture is null.
 */
using Belsarel.VI.Core.Logging;
using OpenCvSharp;
using System;

namespace Belsarel.VI.Core.Data.OpenCv
{
    /// <summary>
    /// OpenCV视频捕获
    /// </summary>
    public class OpenCvVideoCaptureDevice : IDisposable
    {
        /// <summary>
        /// 视频捕获
        /// </summary>
        private VideoCapture videoCapture;
        /// <summary>
        /// 编码器
        /// </summary>
        public String FourCC 
        {
            // Reads go straight to the open device, so the value is whatever the backend currently
            // reports.
            get
            {
                return this.videoCapture.FourCC;
            }
            // The setter forwards to the device, and the backend decides whether the new value is
            // accepted.
            set
            {
                this.videoCapture.FourCC = value;
            }
        }
        /// <summary>
        /// 帧率
        /// </summary> 
        public Double Fps
        {
            get
            {
                return this.videoCapture.Fps;
            }
            set
            {
                this.videoCapture.Fps = value;
            }
        }
        /// <summary>
        /// 帧宽度
        /// </summary>
        public Int32 FrameWidth
        {
            get
            {
                return this.videoCapture.FrameWidth;
            }
            set
            {
                this.videoCapture.FrameWidth = value;
            }
        }
        /// <summary>
        /// 帧高度
        /// </summary>
        public Int32 FrameHeight 
        {
            get
            {
                return this.videoCapture.FrameHeight;
            }
            set
            {
                this.videoCapture.FrameHeight = value;
            }
        }
        /// <summary>
        /// 构建OpenCV视频捕获
        /// </summary>
        /// <param name="deviceIndex">设备序号</param>
        /// <param name="captureType">类型</param>
        public OpenCvVideoCaptureDevice(Int32 deviceIndex = 0,OpenCvCaptureType captureType = OpenCvCaptureType.ANY)
        {
            this.videoCapture = new VideoCapture();
            // Whether the open succeeded is not checked here; a device that failed to open only
            // shows up later, when Capture's Read returns false.
            this.videoCapture.Open(deviceIndex, captureType);
            // Logs the settings the device reports right after opening, before any property setter
            // has run.
            LogManager.Logger.Debug("视频捕获加载的标识码:" + this.videoCapture.FourCC, null);
            LogManager.Logger.Debug("视频捕获加载的帧率:" + this.videoCapture.Fps.ToString(), null);
            LogManager.Logger.Debug("视频捕获加载的帧宽度:" + this.videoCapture.FrameWidth.ToString(), null);
            LogManager.Logger.Debug("视频捕获加载的帧高度:" + this.videoCapture.FrameHeight.ToString(), null);
        }
        /// <summary>
        /// 捕获
        /// </summary>
        public IImage Capture()
        {
            using Mat capture = new Mat();
            // Read returns false when no frame is grabbed, for example at the end of a stream or
            // when the device is not open; this is logged and turned into null.
            if (!this.videoCapture.Read(capture))
            {
                LogManager.Logger.Warning("视频捕获设备无法捕获到图像数据", null);
                return null;
            }
            if (capture is null)
            {
                LogManager.Logger.Warning("视频捕获设备无法捕获到图像数据", null);
                return null;
            }
            // Clone is required because the using declaration frees the Mat when the method
            // returns, so the returned image must own a separate copy of the pixels.
            return new OpenCvImage(capture.Clone());
        }
        /// <summary>
        /// 是否已经释放
        /// </summary>
        private Boolean isDispose;
        /// <summary>
        /// 释放资源
        /// </summary>
        /// <param name="disposing">释放状态</param>
        protected virtual void Dispose(Boolean disposing)
        {
            if (!this.isDispose)
            {
                if (disposing)
                {
                    // The capture is released only on the explicit dispose path, and the field is
                    // cleared so the native handle is not reached again.
                    videoCapture?.Dispose();
                    videoCapture = null;
                }
                // The flag is set on both paths, so any later call to Dispose does nothing.
                isDispose = true;
            }
        }
        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // 不要更改此代码。请将清理代码放入“Dispose(bool disposing)”方法中
            this.Dispose(disposing: true);
            // Suppresses finalization because the resources have already been released here.
            GC.SuppressFinalize(this);
        }
    }
}
