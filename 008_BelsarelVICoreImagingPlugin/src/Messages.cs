/*
 * Constant Japanese log texts for the imaging plugin process, split into error and information
 * messages. They cover an invalid parent-process argument, the parent's exit, starting, running
 * and stopping capture, ending continuous capture, reading memory use, disposing the camera
 * manager, and unhandled exceptions that end the process.
 */
namespace Belsarel.VI.Core.Imaging.Plugin
{
	/// <summary>
	/// エラーログのメッセージ
	/// </summary>
	internal static class ErrorMessages
	{
		public const string DIWrongParam = "親プロセスIDの引数が不正です。親プロセスの監視を行いません。";
		public const string PPParentExited = "親プロセスが終了しました。";
		public const string PPErrorOccurred = "親プロセスの監視を終了し、プロセスを終了します。";
		public const string PIDDisposePluginCameraManagerFailed = "プラグインカメラマネージャーの破棄に失敗しました。";
		public const string PIDStartingCapturing_UnexpectedError = "撮影開始中に予期しないエラーが発生しました。";
		public const string PIDStoppingCapturing_UnexpectedError = "撮影終了中に予期しないエラーが発生しました。";
		public const string PIDCapturing_UnexpectedError = "撮影中に予期しないエラーが発生しました。";
		public const string PIDFinishContinousCaptureFailed = "連続撮影の終了に失敗しました。";
		public const string PIDGetProcessMemoryBytesFailed = "プラグインプロセスのメモリ使用量の取得に失敗しました。";
		public const string PIDUnhandledExceptionOccurred = "ハンドルされていない例外が発生しました。";
	}

	/// <summary>
	/// 情報ログのメッセージ
	/// </summary>
	internal static class InformationMessages
	{
		public const string PIDStartingCapturing = "撮影を開始します。";
		public const string PIDStartedCapturing = "撮影を開始しました。";
		public const string PIDStoppingCapturing = "撮影を終了します。";
		public const string PIDStoppedCapturing = "撮影を終了しました。";
		public const string PIDUnhandledException = "プロセスが終了します。撮像装置を破棄します。";
	}
}
