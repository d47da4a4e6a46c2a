using System;
using System.IO;
using NLog.Targets;

namespace Belsarel.VI.Core.Logging.NLog
{
	/// <summary>保存日数を設定できるファイルターゲットを表します。</summary>
	public class ArchiveDaysFileTarget : FileTarget
	{
		/// <summary>役割のよく似ているアーカイブファイル管理を流用したインスタンス。</summary>
		private OldArchiveRemover archiveRemover;
		/// <summary>初期化前に設定された保持期間。InitializeTarget で削除機能に渡します。</summary>
		private int maxArchiveDays = 14;
		/// <summary>初期化前に設定された古いファイル削除の有効状態。</summary>
		private bool isEnabledArchiveDays;

		/// <summary>削除するアーカイブの保持期間を日単位で Gets or sets 値を取得または設定します。</summary>
		public int MaxArchiveDays
		{
			get => this.maxArchiveDays;
			set
			{
				// Kept until InitializeTarget creates the remover, so it can be set in an object
				// initializer at construction time.
				this.maxArchiveDays = value;
				if (this.archiveRemover != null)
					this.archiveRemover.MaxArchiveDays = value;
			}
		}

		/// <summary>古いファイル削除を有効にするかどうかの Gets or sets 値を取得または設定します。</summary>
		public bool IsEnabledArchiveDays
		{
			get => this.isEnabledArchiveDays;
			set
			{
				this.isEnabledArchiveDays = value;
				if (this.archiveRemover != null)
					this.archiveRemover.IsEnabledArchiveDays = value;
			}
		}

		/// <summary>
		/// <see cref="ArchiveDaysFileTarget"/> の新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="name">NLog構成に使用する名前。</param>
		public ArchiveDaysFileTarget(string name) : base(name) { }

		/// <summary>
		/// ターゲット初期化に伴い、過去ログ削除機能も初期化します。
		/// </summary>
		protected override void InitializeTarget()
		{
			// Base initialization runs first so FileName is configured before it is rendered.
			base.InitializeTarget();

			// Rendered with an empty event, so the directory comes from the event-independent
			// parts of FileName.
			string outputDirectoryPath = Path.GetDirectoryName(this.FileName.Render(new global::NLog.LogEventInfo()));

			// The period is set before enabling, because enabling runs the first removal pass.
			this.archiveRemover = new OldArchiveRemover(outputDirectoryPath)
			{
				MaxArchiveDays = this.maxArchiveDays,
				IsEnabledArchiveDays = this.isEnabledArchiveDays,
			};
		}

		/// <summary>
		/// ターゲットを閉じ、役割の近い内部の支援クラスインスタンスに処理を委譲します。
		/// </summary>
		protected override void CloseTarget()
		{
			base.CloseTarget();
			this.archiveRemover?.Dispose();
		}
	}
}
