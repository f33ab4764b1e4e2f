/*
 * Shows a draggable window listing cards, one button per card labelled with its ID and name, and
 * reports a clicked card through a callback. initialize stores the list and callback and then
 * calls set. set clamps the selection, rebuilds the labels and sizes the window to the list. Each
 * GUI pass draws the window and records in IsMouseHover whether the mouse is over it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace CardMaker.MU3.Viewer
{
    /// <summary>
    /// キャラクタ一覧ウィンドウ
    /// </summary>
    public class MU3GUICharacterWindow : MonoBehaviour
    {
        #region properties

		/// <summary>
		/// 有効か
		/// </summary>
		public bool Enable{ get{ return enabled; } set{ enabled = value; } }

        /// <summary>
        /// ウィンドウ上にマウスがあるか
        /// </summary>
        public bool IsMouseHover { get; private set; }

        /// <summary>
        /// The setter clamps into the list: with 5 cards, 7 becomes 4 and -2 becomes 0.
        /// </summary>
        public int CurrentIndex
        {
            get { return current_; }
            private set
            {
                current_ = value;
                if (current_ < 0)
                {
                    current_ = 0;
                }
                else if (current_ >= cardList_.Count)
                {
                    current_ = cardList_.Count - 1;
                }
            }
        }
        #endregion

        #region public function

        /// <summary>
        /// ゲームの開始とともによばれる
        /// </summary>
        public void initialize(int index, List<MU3CardList.Card> cardList, System.Action<MU3CardList.Card> onSelected)
        {
            cardList_ = cardList;
            onSelected_ = onSelected;

            set(index);
        }
		public void set(int index)
		{
			if(cardList_ == null) return;

			// Needs cardList_ already set, since clamping reads its Count.
			CurrentIndex = index;

			this.cardNames_ = this.cardList_.Select(x => string.Format("{0} {1}", x.cardData_.GetID(), x.cardData_.Name.str)).ToArray();

			// 25 pixels per card plus 50, capped at maxHeight: 10 cards give 300, while 30 cards
			// give 800, which is cut to 600.
			int h = 25 * this.cardList_.Count + 50;
			h = (h >= maxHeight) ? maxHeight : h;
			this.windowRect_.height = h;
		}
        #endregion

        #region frame work functions
        /// <summary>
        /// ゲームの開始とともによばれる
        /// </summary>
        void Start()
        {
			this.windowRect_.x = Screen.width - 450;
 			// This id differs from the 0 used by the other windows here, as GUI window ids must be
 			// unique among open windows.
 			this.windowId_ = 10;
       }
        /// <summary>
        /// GUIの描画
        /// </summary>
        void OnGUI()
        {
			this.InitializeGUIStyle();
            this.windowRect_ = GUI.Window(this.windowId_, this.windowRect_, this.windowCardListFunc, "キャラクタリスト", this.styleWindow);

			// Input.mousePosition has its origin at the bottom left while GUI rects start at the
			// top left, so y is flipped before the hit test against the rect just returned, which
			// already includes any drag this frame.
			Vector2 worldMousePos = Input.mousePosition;
			worldMousePos.y = Screen.height - worldMousePos.y;
			IsMouseHover = this.windowRect_.Contains(worldMousePos);
        }

		/// <summary>
		/// Guiのスタイルを生成
		/// </summary>
		private void InitializeGUIStyle()
		{
			// Both styles are made together, so one null check covers them.
			if(styleWindow != null) return;

			styleWindow = new GUIStyle("window");
			// Black at 70% alpha gives the window a see-through background.
			Texture2D texture = CreateTexture(24, 24, TextureFormat.Alpha8, new Color(0f, 0f, 0f, 0.7f));
			texture.Apply();
			styleWindow.normal.background = texture;
			styleWindow.onNormal.background = texture;

			styleButton = new GUIStyle("button");
			texture = CreateTexture(24, 24, TextureFormat.BGRA32, new Color(0.2f, 0.2f, 0.2f, 1.0f));
			texture.Apply();
			styleButton.normal.background = texture;
			texture = CreateTexture(24, 24, TextureFormat.BGRA32, new Color(0f, 0f, 0.6f, 1.0f));
			texture.Apply();
			styleButton.onNormal.background = texture;
		}

       	private void windowCardListFunc(int id)
		{
			float w = this.windowRect_.width - 10;

			if(cardList_ == null) return;

			this.scrollPosition_ = GUILayout.BeginScrollView(scrollPosition_, GUILayout.Width(w));
			{
				if(this.cardNames_ != null)
				{
					// Unity不具合対策 : labelのみだとクリックイベントが反映されない
					int current = this.CurrentIndex - this.start_;
					// One column, one button per card; start_ offsets grid positions into the
					// list.
					int selectedGridIndex = GUILayout.SelectionGrid(current, cardNames_, 1, styleButton, GUILayout.MaxWidth(w - 10));
					if(selectedGridIndex != current)
					{
						// Only a changed selection fires the callback, and it gets the card at the
						// clamped index.
						CurrentIndex = this.start_ + selectedGridIndex;

						if(this.onSelected_ != null)
						{
							this.onSelected_(cardList_[CurrentIndex]);
						}
					}
				}
			}
			GUILayout.EndScrollView();
			// Called last so the buttons above get their clicks first; the rest of the window then
			// acts as a drag handle.
			GUI.DragWindow();
		}
        #endregion


        #region private function

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public MU3GUICharacterWindow()
		{
		}

		/// <summary>
		/// Textureの生成補助関数
		/// </summary>
		private Texture2D CreateTexture(int width, int height, TextureFormat format, Color defaultColor)
		{
			// Pixels are only set in memory here; callers call Apply to upload them before use.
			Texture2D texture = new Texture2D(width, height, format, false);			// 単色テクスチャを作成
			for(var y=0; y<texture.height; ++y)
			{
				for(var x=0; x<texture.width; ++x)
				{
					texture.SetPixel(x, y, defaultColor);
				}
			}
			return texture;
		}
		private const int maxHeight = 600;

		#region member objects

		private List<MU3CardList.Card> cardList_;
		private int windowId_;
		private int current_;
		private int start_;
		private int end_;
        private string[] cardNames_;
		private GUIStyle styleWindow;
		private GUIStyle styleButton;

        private System.Text.StringBuilder stringBuilder_ = new System.Text.StringBuilder(64);

		/// <summary>
		/// The window is placed against the right edge, using the screen width at the time the
		/// component starts.
		/// </summary>
		private Rect windowRect_  = new Rect(0, 50, 450, maxHeight);
		private Vector2 scrollPosition_;
		private System.Action<MU3CardList.Card> onSelected_;
		#endregion

        #endregion
    }
}
