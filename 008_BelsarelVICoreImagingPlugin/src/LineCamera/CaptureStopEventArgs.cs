/*
 * Declares an empty subclass of RequestEventArgs, adding nothing beyond what it inherits.
 */
namespace Belsarel.VI.Core.Imaging.Plugin.LineCamera
{
	public class CaptureStopEventArgs : RequestEventArgs
	{
	}
}
