/*
 * Shows a banner that explains why play is closing or closed, refreshed whenever an outside caller
 * runs update(). Each call checks OperationManager in a fixed priority: auto reboot, reboot for
 * data updates, reporting, maintenance closure, maintenance countdown, daily closure, then closing
 * countdown. The first match sets state_ and the text; with no match the banner is hidden as Open.
 * Awake starts it hidden.
 */
using UnityEngine;
using TMPro;
using CardMaker.Common.Operation;

namespace CardMaker.Common
{
	/// <summary>
	/// 当日クローズ画面
	/// </summary>
	public class CommonClosing : MonoBehaviour
	{
		#region 列挙型
		/// <summary>
		/// 状態
		/// </summary>
		public enum State
		{
			Open = 0, // 受付中
			Closing,  // 受付終了前警告中
			Closed,   // 受付終了中
		}
		#endregion

		#region 定数
		public const string WarnRebootMaintenance = "メンテナンスのため\n再起動を行います";
		public const string WarnRebootDataUpdating = "データ更新のため\n再起動を行います";
		public const string WarnReporting = "ネットワーク処理を行っています\nしばらくお待ちください";
		/// <summary>
		/// {0} receives the remaining minutes from update().
		/// </summary>
		public const string WarnClosing = "あと{0}分でプレイ受付を終了します";
		public const string WarnClosed = "本日のプレイ受付は終了しました";
		public const string WarnMaintenance = "メンテナンスのため、プレイ受付は終了しています";
		#endregion // 定数

		#region エディタ設定項目
		[SerializeField]
		private TextMeshProUGUI text_;
		#endregion

		private State state_;
		/// <summary>
		/// Last minute count written into the countdown text; the closed states reset it to 0 so a
		/// later countdown rewrites the text.
		/// </summary>
		private int prevMinutes_;

		#region プロパティ
		/// <summary>
		/// 現在の状態を取る.
		/// </summary>
		public State Current
		{
			get { return state_; }
		}
		#endregion // プロパティ

		#region 描画処理
		/// <summary>
		/// 描画する.
		/// </summary>
		private void enable()
		{
			if(!gameObject.activeSelf)
			{
				gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// 描画を消す.
		/// </summary>
		private void disable()
		{
			if(gameObject.activeSelf)
			{
				gameObject.SetActive(false);
			}
		}
		#endregion // 描画処理

		#region 外部呼出し
		/// <summary>
		/// 描画状態を更新する.
		/// </summary>
		public void update()
		{
			OperationManager manager = ContextBase<CommonContext>.Instance.OperationManager;

			// The reboot, reporting and maintenance-closed checks return early, so they override
			// any countdown below.
			if (manager.isAutoRebootNeeded() == true)
			{
				state_ = State.Closed;
				text_.text = WarnRebootMaintenance;
				prevMinutes_ = 0;
				enable();
				return;
			}

			// 再起動が必要な場合
			if (manager.isRebootNeeded() == true)
			{
				state_ = State.Closed;
				text_.text = WarnRebootDataUpdating;
				prevMinutes_ = 0;
				enable();
				return;
			}

			// レポート処理を行っている場合
			if(manager.isReporting() == true)
			{
				state_ = State.Closed;
				text_.text = WarnReporting;
				prevMinutes_ = 0;
				enable();
				return;
			}

			// メンテナンスによるクローズ中
			if(manager.isMaintenanceClosed() == true)
			{
				state_ = State.Closed;
				text_.text = WarnMaintenance;
				prevMinutes_ = 0;
				enable();
				return;
			}
			// メンテナンス残り時間によるクローズ表示中
			else if(manager.isMaintenanceShowRemainingMinutes() == true)
			{
				state_ = State.Closing;

				int minutes = manager.getMaintenanceRemainingMinutes();

				// The text is rewritten only when the minute value changes: 5 then 5 leaves it
				// alone, while 5 then 4 rewrites it and calls enable again.
				if(prevMinutes_ != minutes)
				{
					prevMinutes_ = minutes;

					// テキストセット
					text_.text = string.Format(WarnClosing, minutes);

					// 描画
					enable();
				}
			}
			// クローズ中
			else if(manager.isClosed() == true)
			{
				state_ = State.Closed;
				text_.text = WarnClosed;
				prevMinutes_ = 0;
				enable();
			}
			// クローズ残り時間表示中
			else if(manager.isShowClosingRemainingMinutes() == true)
			{
				state_ = State.Closing;

				int minutes = manager.getClosingRemainingMinutes();

				if(prevMinutes_ != minutes)
				{
					prevMinutes_ = minutes;

					// テキストセット
					text_.text = string.Format(WarnClosing, minutes);

					// 描画
					enable();
				}
			}
			// 非クローズ
			else
			{
				state_ = State.Open;
				disable();
			}
		}
		#endregion // 外部呼出し

		#region Unity関数
		/// <summary>
		/// Awake this instance.
		/// </summary>
		private void Awake()
		{
			// Stays hidden until update() finds a closing condition.
			gameObject.SetActive(false);
		}
		#endregion // Unity関数
	}
}
