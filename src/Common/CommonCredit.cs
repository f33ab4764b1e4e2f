/*
 * Displays the credit count, coin progress toward the next credit, a network status icon and a
 * version string, and hosts an e-money menu. Awake applies show_, which starts false, and creates
 * the menu from its prefab. Start builds the version text once, OnEnable refreshes credits and
 * network status, and Update polls the same values while shown but rewrites text only when the
 * credit or remaining coins change. The EMoney properties forward to the menu, so they need Awake
 * to have run.
 */
using UnityEngine;
using TMPro;

namespace CardMaker.Common
{
	/// <summary>
	/// DIR内で使用されているクレジット画面
	/// </summary>
	public class CommonCredit : MonoBehaviour
	{
		#region エディタ設定項目
		[SerializeField]
		private MU3UIImageChanger allNetConnect_ = null;

		[SerializeField]
		private TextMeshProUGUI textCredit_ = null;

		[SerializeField]
		private TextMeshProUGUI textCoins_ = null;

		[SerializeField]
		private TextMeshProUGUI textRomVersion_ = null;

		[SerializeField]
		private GameObject prefabEMoneyMenu_ = null;
		#endregion

		#region 変数
		private bool show_ = false;

		/// <summary>
		/// Last values written to the labels, compared in Update to skip rebuilding unchanged text.
		/// </summary>
		private int credit_;
		private int remain_;

		private CommonEMoneyMenu emoneyMenu_ = null;
		#endregion

		#region プロパティ
		/// <summary>
		/// 表示/非表示.
		/// </summary>
		public bool Show
		{
			set
			{
				// An unchanged value is ignored, so SetActive runs only on a real change; hiding
				// stops Update, and showing again triggers OnEnable's refresh.
				if(show_ == value)
				{
					return;
				}

				show_ = value;
				gameObject.SetActive(show_);
			}
			get { return show_; }
		}

		/// <summary>
		/// ネット接続状態
		/// </summary>
		public CommonStatic.NetStatus AllNet
		{
			set
			{
				// The NetStatus value is used directly as the image pattern index.
				if((int)value != allNetConnect_.patternNumber)
				{
					allNetConnect_.patternNumber = (int)value;
				}
			}
			get { return (CommonStatic.NetStatus)allNetConnect_.patternNumber; }
		}

		/// <summary>
		/// 電子決済メニューが有効か.
		/// </summary>
		public bool EnableEMoneyMenu
		{
			set { emoneyMenu_.Enable = value; }
			get { return emoneyMenu_.Enable; }
		}

		/// <summary>
		/// 電子決済メニューが操作可能か.
		/// </summary>
		public bool EnableEMoneyDeal
		{
			set { emoneyMenu_.EnableDeal = value; }
		}

		/// <summary>
		/// 電子決済メニューが表示されているか.
		/// </summary>
		public bool VisibleEMoneyMenu
		{
			set { emoneyMenu_.Visible = value; }
			get { return emoneyMenu_.Visible; }
		}

		/// <summary>
		/// ROMバージョン.
		/// </summary>
		/// <value>The rom version.</value>
		public string RomVersion
		{
			set { textRomVersion_.text = value; }
			get { return textRomVersion_.text; }
		}
		#endregion
        
		#region Unity関数
		/// <summary>
		/// 初期化.
		/// </summary>
		private void Awake()
		{
			// 現在の状態で描画/非表示
			gameObject.SetActive(show_);

			// 電子決済メニューの生成
			emoneyMenu_ = Utility.Instantiate(prefabEMoneyMenu_, transform).GetComponent<CommonEMoneyMenu>();
			emoneyMenu_.Enable = false;
			emoneyMenu_.Visible = false;
		}

		/// <summary>
		/// 開始.
		/// </summary>
		private void Start()
		{
			if (ContextBase<CommonContext>.Exists == true)
			{
				CommonContext context = ContextBase<CommonContext>.Instance;
				var sb = context.StringBuilder;

				Version version = context.AMManager.RomVersion;
				Version dataVersion = context.CardMakerDataVersion;

				// D2 pads to two digits: Major 1, Minor 5 and Release 3 give Ver.1.05-03, and a
				// Release of 0 drops the suffix to give Ver.1.05.
				if (0 < dataVersion.Release)
				{
					sb.AppendFormat("Ver.{0}.{1:D2}-{2:D2}", version.Major, version.Minor, dataVersion.Release);
				}
				else
				{
					sb.AppendFormat("Ver.{0}.{1:D2}", version.Major, version.Minor);
				}

				textRomVersion_.text = sb.ToString();
			}
		}

		/// <summary>
		/// 有効化された時.
		/// </summary>
		private void OnEnable()
		{
			var context = ContextBase<CommonContext>.Instance;
			credit_ = context.AMManager.Credit.Count;
			remain_ = context.AMManager.Credit.Remain;
			setCreditText(credit_, remain_);

			AllNet = context.OperationManager.NetStatus;
		}

		/// <summary>
		/// 更新.
		/// </summary>
		private void Update()
		{
			if(show_ == false)
			{
				return;
			}

			// クレジット変更確認
			var context = ContextBase<CommonContext>.Instance;
			int credit = context.AMManager.Credit.Count;
			int remain = context.AMManager.Credit.Remain;
			if(credit_ != credit || remain_ != remain)
			{
				// 値更新
				credit_ = credit;
				remain_ = remain;

				setCreditText(credit_, remain_);
			}

			// ALLNET確認
			AllNet = context.OperationManager.NetStatus;
		}
		#endregion

		#region 内部使用関数
		/// <summary>
		/// クレジット、コイン文字列を生成.
		/// </summary>
		/// <param name="credit">Credit.</param>
		/// <param name="remain">Remain.</param>
		private void setCreditText(int credit, int remain)
		{
			textCredit_.text    = string.Format("{0}", credit);

			var am = ContextBase<CommonContext>.Instance.AMManager;
			// With no partial coins the coin text is blanked; remain 1 with 3 coins per credit
			// shows 1/3.
			if (remain <= 0)
			{
				textCoins_.text = string.Empty;
			}
			else
			{
				textCoins_.text = string.Format("{0}/{1}", remain, am.Credit.CoinsPerCredit);
			}
		}
		#endregion
	}
}
