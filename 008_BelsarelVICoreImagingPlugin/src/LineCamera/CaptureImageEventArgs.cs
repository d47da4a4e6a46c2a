/*
 * Extends RequestEventArgs with an image's width, height, channels, depth and raw bytes, plus a
 * static flag value for a missing image.
 */
namespace Belsarel.VI.Core.Imaging.Plugin.LineCamera
{
    public class CaptureImageEventArgs : RequestEventArgs
    {
        public static int NoImageError = 0b0001;

        #region Public Properties
        public int ImageWidth { get; set; }

        public int ImageHeight { get; set; }

        public int ImageChannels { get; set; }

        public int ImageDepth { get; set; }

        public byte[] ImageBytes { get; set; } 
	    #endregion
    }
}
