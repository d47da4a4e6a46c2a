namespace Belsarel.VI.Core.Imaging.Plugin.LineCamera
{
    /// <summary>
    /// 終了処理のイベント引数。
    /// </summary>
    public class TerminateEventArgs : RequestEventArgs
    {
    }
}
