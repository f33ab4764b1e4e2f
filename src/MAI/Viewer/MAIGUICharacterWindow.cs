/*
 * Shows the character list as a draggable IMGUI window with one button per row, highlights one row
 * and reports a newly clicked row through a callback. initialize stores the list and callback, and
 * set must follow it to build the row labels and size the window. Until set runs, the window draws
 * only an empty frame that can be dragged. OnGUI builds the styles once and redraws the window on
 * every GUI event, and the window function compares the grid's result with current_ to detect a
 * click.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using System;

namespace CardMaker.MAI.Viewer {

    public class MAIGUICharacterWindow : MonoBehaviour {

        //------------------------------------------------------------------------
        // properties

        public bool Enable { get { return this.enabled; } set { this.enabled = value; } } 


        //------------------------------------------------------------------------
        // public methods

        public void initialize(List<MAICardViewer.CharaData> charaList, Action<MAICardViewer.CharaData> onSelected) {
            charaList_ = charaList;
            onSelected_ = onSelected;
        }

        /// <summary>
        /// Does nothing before initialize. It rebuilds every label, so if the list changes after
        /// the last call, the labels stay stale until set runs again.
        /// </summary>
        public void set(int index) {
            if (charaList_ == null) {
                return;
            }

            // 一行25で仮置き
            int charaCount     = charaList_.Count;
            // index only chooses the highlighted row: it is not range checked and no callback
            // fires here.
            current_           = index;
            cardNames_         = new string[charaCount];

            for (int i = 0; i < charaCount; i++) {
                var item = charaList_[i];

                // Clearing the shared builder keeps each label from carrying the text of the
                // previous ones.
                stringBuilder_.Length = 0;
                cardNames_[i] = stringBuilder_.AppendFormat(@"{0} {1}:{2}", item.charaId_, item.charaName_, item.passName_).ToString();
            }

            // Allows 25 px per row plus 50: 8 characters give 250, while 20 give 550, which is cut
            // to 500.
            int height = 25 * charaCount + 50;
            if (WindowMaxHeight <  height) {
                height = WindowMaxHeight;
            }
            windowRect_.height = height;
        }


        //------------------------------------------------------------------------
        // unity methods

        void Start() {
            // The window is 400 wide, so its left edge 700 px in from the right leaves a 300 px
            // gap to its right.
            windowRect_.x = Screen.width - 700;
            // Must differ from the id of any other GUI.Window drawn at the same time; MAIGUIWindow
            // uses 0.
            windowId_ = 1;
        }

        void OnGUI() {
            InitializeGUIStyle();
            // Assigning the result back keeps the new position after the user drags the window.
            windowRect_ = GUI.Window(windowId_, windowRect_, windowCardListFunc, "キャラクタリスト", styleWindow);
        }


        //------------------------------------------------------------------------
        // private methods

        private void InitializeGUIStyle() {
            // The styles and textures are built once, on the first OnGUI call, which can run several
            // times per frame, and are reused afterwards.
            if (this.styleWindow != null) {
                return;
            }
            this.styleWindow = new GUIStyle("window");
            var bgtex = this.CreateTexture(24, 24, TextureFormat.Alpha8, new Color(0f, 0f, 0f, 0.7f));
            // Apply uploads the pixels written by SetPixel; without it the fill colour would not
            // reach the texture the GUI draws.
            bgtex.Apply();
            this.styleWindow.normal.background = bgtex;
            // Setting onNormal too keeps the same background while the window has focus.
            this.styleWindow.onNormal.background = bgtex;

            this.styleButton = new GUIStyle("button");
            //　通常時
            bgtex = this.CreateTexture(24, 24, TextureFormat.BGRA32, new Color(0.2f, 0.2f, 0.2f, 1f));
            bgtex.Apply();
            this.styleButton.normal.background = bgtex;
            // 選択時
            bgtex = this.CreateTexture(24, 24, TextureFormat.BGRA32, new Color(0f, 0f, 0.6f, 1f));
            bgtex.Apply();
            // SelectionGrid draws the selected row with onNormal, so the chosen character stands
            // out in dark blue.
            this.styleButton.onNormal.background = bgtex;
        }

        private void windowCardListFunc(int id) {
            float width = this.windowRect_.width - 10;

            if (this.charaList_ == null) {
                return;
            }

            if (this.cardNames_ != null) {
                int prev      = this.current_;

                // スクロールビュー開く
                this.scrollPosition = GUILayout.BeginScrollView(this.scrollPosition, GUILayout.MaxWidth(width - 10), GUILayout.MaxHeight(WindowMaxHeight));
                // グリッドで配置
                int selected = GUILayout.SelectionGrid(this.current_, cardNames_, 1, styleButton, GUILayout.MaxWidth(width - 10));
                // スクロールビュー閉じる
                GUILayout.EndScrollView();

                // Clicking the row that is already selected returns the same index, so the
                // callback fires only when the selection moves.
                if (selected != prev) {
                    this.current_ = selected;

                    if(this.onSelected_ != null) {
                        // Row i of the grid matches charaList_[i] because set builds cardNames_ in
                        // list order.
                        this.onSelected_.Invoke(charaList_[this.current_]);
                    }
                }
            }

            // Called last so the grid buttons take their clicks before the window claims the drag.
            GUI.DragWindow();
        }

        /// <summary>
        /// Fills every pixel with one colour and creates no mipmaps; the caller must still call
        /// Apply.
        /// </summary>
        private Texture2D CreateTexture(int width, int height, TextureFormat format, Color defaultColor) {
            // 新しいテクスチャを作成し、
            var texture = new Texture2D(width, height, format, false);

            // テクスチャを塗りつぶす。
            for (int y = 0; y < texture.height; y++) {
                for (int x = 0; x < texture.width; x++) {
                    texture.SetPixel(x, y, defaultColor);
                }
            }

            // 新しい塗りつぶされたテクスチャを返す。
            return texture;
        }


        //------------------------------------------------------------------------
        // member variable

        private List<MAICardViewer.CharaData> charaList_;
        private Action<MAICardViewer.CharaData> onSelected_;
        private string[] cardNames_;

        private int windowId_;
        /// <summary>
        /// X is taken from the screen width when the component starts, so a later resolution
        /// change leaves the window where it was.
        /// </summary>
        private Rect windowRect_ = new Rect(0, 50, 400, 400);
        private int current_;

        private StringBuilder stringBuilder_ = new StringBuilder(64);
        private Vector2 scrollPosition = Vector2.zero;

        private GUIStyle styleWindow;
        private GUIStyle styleButton;

        private const int WindowMaxHeight = 500;
    }

} // CardMaker.MAI.Viewer
