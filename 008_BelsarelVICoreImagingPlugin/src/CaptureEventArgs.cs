/*
 * Holds an image's width, height, channel count, raw bytes and an integer error code as plain
 * settable properties.
 */
namespace Belsarel.VI.Core.Imaging.Plugin
{
	public class CaptureEventArgs
	{
		#region Public Properties

		public int ImageWidth { get; set; }

		public int ImageHeight { get; set; }

		public int ImageChannels { get; set; }

		public byte[] ImageBytes { get; set; }

		public int ErrorCode { get; set; }

		#endregion Public Properties
	}
}
