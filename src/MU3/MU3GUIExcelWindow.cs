/*
 * Holds a list of card entries, each with a count of normal copies and a count of holo copies, and
 * shows their names in a full-screen modal window with Load, Reload and Close buttons. initialize
 * must run first. It stores the data manager that getNext uses to turn an entry's cardId_ into
 * card data, and it stores the callback that Close runs. Total, PrintTime and getNext all read the
 * same entries_ list. getNext walks that list to map a running print count onto one card.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CardMaker.MU3
{
	/// <summary>
	/// ファイルから
	/// </summary>
	public class MU3GUIExcelWindow : MonoBehaviour
	{
		#region inner class

		/// <summary>
		/// One line of the print list: num_ normal copies and holo_ holo copies of card cardId_,
		/// with text_ handed out by getNext and name_ shown in the list.
		/// </summary>
		public struct Entry
		{
			public int cardId_;
			public int num_;
			public int holo_;
			public string text_;
			public string name_;
		}
		#endregion


		#region properties

		public List<Entry> Entries { get { return entries_; } }
		/// <summary>
		/// Counts every copy, normal and holo; e.g. entries (num 2, holo 1) and (num 0, holo 3)
		/// give 6.
		/// </summary>
		public int Total
		{
			get
			{
				int sum = 0;

				for(int i=0; i<this.entries_.Count; ++i)
				{
					sum += entries_[i].num_ + entries_[i].holo_;
				}
				return sum;
			}
		}

		public int PrintTime
		{
			get
			{
				int time = 0;

				if(this.Total > 0)
				{
					int hsum = 0;
					int nsum = 0;
					for(int i=0; i<this.entries_.Count; ++i)
					{
						hsum += entries_[i].holo_;
						nsum += entries_[i].num_;
					}

					// HOLO(52) / NORMAL(33)
					time = hsum*52 + nsum*33;
				}

				return time;
			}
		}
		#endregion


		#region public function

		/// <summary>
		/// 初期化
		/// </summary>
		public void initialize(MU3DataManager mu3DataManager, System.Action onEnd)
		{
			this.onEnd_ = onEnd;
			this.mu3DataManager_ = mu3DataManager;
		}

		/// <summary>
		/// 次の印刷を取得
		/// </summary>
		public int getNext(out MU3.DataStudio.CardData cardData, out bool holo, out string text, int count)
		{
			cardData = null;
			holo = false;
			text = string.Empty;

			int sum = 0;
			for(int i=0; i<this.entries_.Count; ++i)
			{
				sum += entries_[i].num_;
				if(count < sum)
				{
					count ++;
					holo = false;
					cardData = this.mu3DataManager_.getCard(this.entries_[i].cardId_);
					text = this.entries_[i].text_;
					return count;
				}

				sum += entries_[i].holo_;
				if(count < sum)
				{
					count ++;
					holo = true;
					cardData = this.mu3DataManager_.getCard(this.entries_[i].cardId_);
					text = this.entries_[i].text_;
					return count;
				}
			}
			// For a non-negative count this is reached only when count has reached the total, so
			// -1 marks the end of the sequence.
			return (count < sum) ? count : -1;
		}
		#endregion


		#region frame work functions
		/// <summary>
		/// ゲームの開始とともによばれる
		/// </summary>
		void Start()
		{
			this.windowRect_ = new Rect(5, 5, Screen.width-10, Screen.height-10);
			this.windowId_ = 0;
		}

		/// <summary>
		/// GUIの描画
		/// </summary>
		void OnGUI()
		{
			// Built once on the first GUI pass, since GUI.skin is read while drawing; later frames
			// reuse it.
			if(this.styleList_ == null)
			{
				styleList_ = new GUIStyle(GUI.skin.label);
				styleList_.fontSize = 10;
			}

			// Modal, so other GUI windows do not take input while this one is shown.
			this.windowRect_ = GUI.ModalWindow(this.windowId_, this.windowRect_, this.windowCardListFunc, string.Empty);
		}
		#endregion


		#region private function

		private void windowCardListFunc(int id)
		{
			// The background is inset 10 pixels, and the list is made 20 pixels shorter than it so
			// the button row fits underneath.
			float w = this.windowRect_.width - 20;
			float h = this.windowRect_.height - 20;
			Rect rect = new Rect(10, 10, w, h-20);
			GUI.DrawTexture(rect, this.texBackground_, ScaleMode.StretchToFill, false);

			this.drawCardList(w, h-40);

			GUILayout.BeginHorizontal();{
			GUILayout.FlexibleSpace();
			if(GUILayout.Button("Load", GUILayout.MaxWidth(80)))
			{
				this.load();
			}
			if(GUILayout.Button("Reload", GUILayout.MaxWidth(80)))
			{
				this.reload();
			}
			GUILayout.Space(20);
			if(GUILayout.Button("Close", GUILayout.MaxWidth(80)))
			{
				// Close does not hide the window itself; it only runs the callback, if one was
				// given.
				if(this.onEnd_ != null)
				{
					this.onEnd_();
				}
			}
			GUILayout.FlexibleSpace();
			}GUILayout.EndHorizontal();
		}

		private void load()
		{
		}

		private void reload()
		{
		}


		private bool loadEntries(string filename)
		{
			return false;
		}

		
		/// <summary>
		/// カード候補リストの表示
		/// </summary>
		private void drawCardList(float width, float height)
		{
			// カード表示
			scrollPosition_ = GUILayout.BeginScrollView(scrollPosition_, GUILayout.Width(width), GUILayout.Height(height));
			{
				// カードリストを描画する
				for(int i=0; i<this.entries_.Count; ++i)
				{
					GUILayout.Label(this.entries_[i].name_, GUILayout.MaxWidth(500));
				}
			}
			GUILayout.EndScrollView();
		}

		const int MaxSettingDistance = 64;
		const int MaxSearchDistance = 1024;

		[SerializeField]
		private UnityEngine.Texture texBackground_;

		private MU3DataManager mu3DataManager_;

		private System.Action onEnd_;			// 終了したときに呼ばれるイベント

		private Rect windowRect_;
		private int windowId_;

		private GUIStyle styleList_;
		private Vector2 scrollPosition_;

		private List<Entry> entries_ = new List<Entry>();

		#endregion
	}
}
