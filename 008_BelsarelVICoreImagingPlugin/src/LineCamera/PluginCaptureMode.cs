namespace Belsarel.VI.Core.Imaging.Plugin.LineCamera
{
    /// <summary>
    /// プラグインカメラの撮像モード
    /// </summary>
    public enum PluginCaptureMode
    {
        /// <summary>
        /// 未設定
        /// </summary>
        None,

        /// <summary>
        /// ラインカメラ (エリア)
        /// </summary>
        LineCameraArea = 2,

        /// <summary>
        /// ラインカメラ (無限長)
        /// </summary>
        LineCameraInfinity,

        /// <summary>
        /// ラインカメラ (固定長)
        /// </summary>
        LineCameraFinite
    }
}
