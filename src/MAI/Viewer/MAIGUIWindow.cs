/*
 * Shows a two-level filter window: first the distinct version strings of the characters, then the
 * distinct map names among the characters of the chosen version. initialize fills versions_ and
 * mapList_ and shows the version rows. Picking a version calls set, which narrows mapList_ and
 * swaps the buttons to maps, and every pick reports a FilterData through onSelected_.
 * setupButtonNames and setWindowHeight keep the height in step with the row count, and the fold
 * button switches between that saved height and the minimum. currentVerIndex_, currentMapIndex_
 * and onClickedVersions together record which level is shown and what is picked.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using System;
using System.Linq;

namespace CardMaker.MAI.Viewer {

    public class MAIGUIWindow : MonoBehaviour {

        //------------------------------------------------------------------------
        // structure, enum

        public struct FilterData {
            /// <summary>
            /// version_ is the chosen version row plus one; mapName_ is string.Empty when only a
            /// version has been picked.
            /// </summary>
            public FilterData(int version, string mapName) {
                this.version_ = version;
                this.mapName_ = mapName;
            }

            public int version_;
            public string mapName_;
        }

        private enum ButtonType { 
            Version,
            Map,
        }


        //------------------------------------------------------------------------
        // properties

        public bool Enable { get { return this.enabled; } set { this.enabled = value; } } 


        //------------------------------------------------------------------------
        // public methods

        public void initialize(int index, List<MAICardViewer.CharaData> charaList, Action<FilterData> onSelected) {
            charaList_ = charaList;
            // Starts as every map name; set replaces it once a version is chosen.
            mapList_   = charaList.Select(x => x.mapName_).Distinct().ToList();
            onSelected_ = onSelected;

            versions_          = charaList.Select(x => MAIStudioHelper.cardIdToVersionStr(x.cardId_)).Distinct().ToArray();
            onClickedVersions  = false;
            // -1 means nothing is picked: no row is highlighted and setupFilterText returns an
            // empty string.
            currentVerIndex_   = -1;
            currentMapIndex_   = -1;

            setupButtonNames(ButtonType.Version);
        }

        public void set(int index) {
            if (mapList_ == null) {
                return;
            }

            // 選択中の楽曲バージョンで絞り込む
            var filterList = charaList_.Where(x => x.version_ == this.currentVerIndex_ + 1).ToList();
            // The version compared is the row index plus one, the same value reported in
            // FilterData. With row 2 chosen, only characters whose version_ is 3 keep their maps.
            mapList_ = filterList.Select(x => x.mapName_).Distinct().ToList();

            setupButtonNames(ButtonType.Map);
        }


        //------------------------------------------------------------------------
        // unity methods

        void Start() {
            windowRect_.x = Screen.width - 700;
            // Differs from the character window's id 1 so both windows can be drawn together.
            windowId_ = 0;
        }

        void OnGUI() {
            // InitializeGUIStyle creates styleButton together with the other styles, so they are
            // all built only on the first call.
            if (this.styleButton == null) {
                InitializeGUIStyle();
            }
            windowRect_ = GUI.Window(windowId_, windowRect_, windowCardListFunc, "バージョンリスト", styleWindow);
        }


        //------------------------------------------------------------------------
        // private methods

        private void InitializeGUIStyle() {
            // 絞り込みテキスト
            this.styleFilterText = new GUIStyle("label");
            this.styleFilterText.normal.textColor = Color.green;

            // ウィンドウ
            this.styleWindow = new GUIStyle("window");
            var bgtex = this.CreateTexture(1, 1, TextureFormat.Alpha8, new Color(0f, 0f, 0f, 0.9f));
            bgtex.Apply();
            this.styleWindow.normal.background = bgtex;
            this.styleWindow.onNormal.background = bgtex;

            // バージョンボタン
            this.styleButton = new GUIStyle("button");
            // 通常時
            bgtex = this.CreateTexture(1, 1, TextureFormat.RGB24, new Color(0.2f, 0.2f, 0.2f, 1f));
            bgtex.Apply();
            this.styleButton.normal.background = bgtex;
            // 選択時
            bgtex = this.CreateTexture(24, 24, TextureFormat.BGRA32, new Color(0f, 0f, 0.6f, 1f));
            bgtex.Apply();
            this.styleButton.onNormal.background = bgtex;
        }

        private void windowCardListFunc(int id) {
            float width = this.windowRect_.width - 10;

            if (this.charaList_ == null) {
                return;
            }

            if (this.buttonNames_ != null) {
                // On the map level the highlighted row is the map index, otherwise it is the
                // version index. prev keeps this value so a click can be detected.
                int current= this.onClickedVersions ? this.currentMapIndex_ : this.currentVerIndex_;
                int prev   = current;

                // 絞り込みテキスト
                GUILayout.Label("フィルタ:" + this.setupFilterText(), styleFilterText);

                GUILayout.BeginHorizontal();

                // バージョン「に」選択
                if (this.enableScrollView_ && this.onClickedVersions && GUILayout.Button(@"バージョン選択へ", styleButton, GUILayout.MaxWidth(width / 3))) {
                    // Going back clears both picks and shows the version rows again without
                    // calling onSelected_. The button appears only while the list is unfolded and
                    // maps are shown.
                    this.onClickedVersions = false;
                    this.setupButtonNames(ButtonType.Version);
                    this.currentVerIndex_ = -1;
                    this.currentMapIndex_ = -1;
                    return;
                }

                GUILayout.FlexibleSpace();
                // 展開、折りたたみ
                {
                    string label = this.enableScrollView_ ? "折りたたむ" : "展開する";
                    if (GUILayout.Button(label, styleButton, GUILayout.MaxWidth(width / 3))) {
                        this.enableScrollView_ = !this.enableScrollView_;

                        // Unfolding restores the height saved by setupButtonNames, and folding
                        // shrinks the window to WindowMinHeight. Neither path saves a height, so
                        // the unfolded height survives any number of toggles.
                        float windowHeight = this.enableScrollView_ ? this.windowHeihtPrev : WindowMinHeight;
                        this.setWindowHeight(windowHeight);
                        return;
                    }
                }

                GUILayout.EndHorizontal();

                // 展開時
                if (this.enableScrollView_) {
                    // スクロールビュー開く
                    this.scrollPosition = GUILayout.BeginScrollView(this.scrollPosition, GUILayout.MaxWidth(width - 10), GUILayout.MaxHeight(WindowMaxHeight));
                    // グリッドで配置
                    int selected = GUILayout.SelectionGrid(current, buttonNames_, 1, styleButton, GUILayout.MaxWidth(width - 10));
                    // スクロールビュー閉じる
                    GUILayout.EndScrollView();

                    if (selected != prev) {
                        current = selected;

                        string mapName = string.Empty;
                        // A first pick switches to the map level: set narrows mapList_ and
                        // replaces the buttons, and the report carries an empty map name.
                        if (this.onClickedVersions == false) {
                            this.onClickedVersions = true;
                            this.currentVerIndex_  = current;
                            this.set(id);
                        } else {
                            this.currentMapIndex_ = current;
                            // The name comes from the narrowed list, whose rows are the buttons
                            // just shown.
                            mapName = this.mapList_[this.currentMapIndex_];
                        }

                        // Row 0 is reported as version 1.
                        int version = this.currentVerIndex_ + 1;
                        if (this.onSelected_ != null) {
                            this.onSelected_.Invoke(new FilterData(version, mapName));
                        }
                    }
                }

                // Reached only while button names exist and no button above has returned early.
                GUI.DragWindow();
            }
        }

        /// <summary>
        /// Returns the picked version followed by " &gt; ", plus the map name once one is picked,
        /// or an empty string before any version is picked.
        /// </summary>
        private string setupFilterText() {
            if (this.currentVerIndex_ < 0) {
                return string.Empty;
            }

            string ret = this.versions_[this.currentVerIndex_] + " > ";

            if (this.currentMapIndex_ >= 0) {
                ret += this.mapList_[this.currentMapIndex_];
            }

            return ret;
        }

        /// <summary>
        /// Copies the chosen list into buttonNames_ and sizes the window at 25 px per row plus
        /// WindowMinHeight. For example, 3 versions give 150, and 20 maps give 575, which is
        /// clamped to 500. The clamped value is saved for unfolding.
        /// </summary>
        private void setupButtonNames(ButtonType type) {
            int listCount = 0;
            string[] list = new string[0];

            switch (type) {
                case ButtonType.Version: listCount = this.versions_.Length; list = this.versions_;   break;
                case ButtonType.Map:     listCount = this.mapList_.Count;   list = this.mapList_.ToArray(); break;
            }

            this.buttonNames_ = new string[listCount];
            for (int i = 0; i < listCount; i++) {
                stringBuilder_.Length = 0;

                this.buttonNames_[i] = stringBuilder_.Append(list[i]).ToString();
            }

            float height = 25 * listCount + WindowMinHeight;
            setWindowHeight(height, true);
        }

        /// <summary>
        /// Clamps value to the range 75 to 500 before applying it. With savePrev, it also stores
        /// the result as the height to restore when unfolding.
        /// </summary>
        private void setWindowHeight(float value, bool savePrev = false) {
            float height = value;

            if (WindowMaxHeight < height) { 
                height = WindowMaxHeight;
            } else if (height < WindowMinHeight) {
                height = WindowMinHeight;
            }

            if (savePrev) {
                this.windowHeihtPrev = height;
            }

            this.windowRect_.height = height;
        }

        /// <summary>
        /// Fills every pixel with one colour and creates no mipmaps; callers apply the texture
        /// themselves.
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
        private List<string> mapList_;
        private Action<FilterData> onSelected_;
        private string[] buttonNames_;
        private string[] versions_;

        private int windowId_;
        private Rect windowRect_ = new Rect(0, 50, 400, 400);
        private int currentVerIndex_;
        private int currentMapIndex_;
        /// <summary>
        /// True while map names are shown instead of versions.
        /// </summary>
        private bool onClickedVersions;

        private StringBuilder stringBuilder_ = new StringBuilder(64);
        private Vector2 scrollPosition = Vector2.zero;

        private GUIStyle styleFilterText;
        private GUIStyle styleWindow;
        private GUIStyle styleButton;

        /// <summary>
        /// True while the list is unfolded; the window starts unfolded.
        /// </summary>
        private bool enableScrollView_ = true;
        private float windowHeihtPrev  = 0;

        private const float WindowMaxHeight = 500;
        private const float WindowMinHeight = 75;
    }

} // CardMaker.MAI.Viewer
