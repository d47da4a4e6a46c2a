/*
 * Wraps a target in NLog's asynchronous queue and adds an age-based archive remover whose
 * directory comes from the wrapped file target's path. The remover is created only in
 * InitializeTarget and disposed in CloseTarget, so MaxArchiveDays and IsEnabledArchiveDays can be
 * written only once the target is initialized; before that, reads return 0 and false.
 */
using NLog.Targets.Wrappers;
using System;
using System.IO;

namespace Belsarel.VI.Core.Logging.NLog
{
	/// <summary>保存日数を指定できる非同期ターゲットラッパーを表します。</summary>
	public class ArchiveDaysAsyncTargetWrapper : AsyncTargetWrapper
	{
		/// <summary>初期化時の <see cref="OldArchiveRemover"/> の参照元。</summary>
		private OldArchiveRemover archiveRemover;

		/// <summary>何日経過したファイルを削除するかの Gets or sets 値を取得または設定します。</summary>
		/// <exception cref="NullReferenceException"/>
		public int MaxArchiveDays
		{
			get => this.archiveRemover?.MaxArchiveDays ?? default;
			set
			{
				// Writes throw here until InitializeTarget has created the remover, so these
				// properties can't be set in an object initializer at construction.
				if (this.archiveRemover == null)
					throw new NullReferenceException(nameof(this.archiveRemover));

				this.archiveRemover.MaxArchiveDays = value;
			}
		}

		/// <summary>古いファイル削除を有効にするかどうかの Gets or sets 値を取得または設定します。</summary>
		public bool IsEnabledArchiveDays
		{
			get => this.archiveRemover?.IsEnabledArchiveDays ?? default;
			set
			{
				if (this.archiveRemover == null)
					throw new NullReferenceException(nameof(this.archiveRemover));

				this.archiveRemover.IsEnabledArchiveDays = value;
			}
		}

		/// <summary>
		/// <see cref="ArchiveDaysAsyncTargetWrapper"/> の新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="name">ターゲットの名前。</param>
		/// <param name="wrappedTarget">ファイルターゲット</param>
		public ArchiveDaysAsyncTargetWrapper(string name, global::NLog.Targets.Target wrappedTarget) : base(name, wrappedTarget) { }

		/// <summary>
		/// 過去ログ削除機能を初期化します。
		/// </summary>
		/// <exception cref="InvalidOperationException"/>
		protected override void InitializeTarget()
		{
			base.InitializeTarget();

			// Any FileTarget subclass, ArchiveDaysFileTarget included, passes; any other wrapped
			// target makes initialization throw.
			if (this.WrappedTarget is global::NLog.Targets.FileTarget fileTarget)
			{
				// The file name layout is rendered with an empty event and only its directory is
				// kept, e.g. for .../logs/App the remover works on .../logs.
				string outputDirectoryPath = Path.GetDirectoryName(fileTarget.FileName.Render(new global::NLog.LogEventInfo()));
				this.archiveRemover = new OldArchiveRemover(outputDirectoryPath);
			}
			else
			{
				throw new InvalidOperationException($"{typeof(ArchiveDaysAsyncTargetWrapper)} the value of the WrappedTarget property must be of type {nameof(global::NLog.Targets.FileTarget)}.");
			}
		}

		/// <summary>
		/// ターゲットを閉じ、過去ログ削除機能を破棄します。
		/// </summary>
		protected override void CloseTarget()
		{
			base.CloseTarget();
			// The null check covers a close after InitializeTarget threw before the remover
			// existed.
			this.archiveRemover?.Dispose();
		}
	}
}
