/*
 * Full-screen modal picker that narrows a card list step by step: category, then a character
 * within it, then an optional version, then a card. initialize stores the list and callback and
 * builds the category names, then the characters of the selected category, then their cards. Each
 * change of selection in drawCardList rebuilds the arrays below it. The OK button runs invoke,
 * which turns the chosen names back into category, character and card IDs and passes them, with
 * the filtered card list, to onEnd_. The selected indices are shared state read by the rebuild
 * methods, so they must be set in the order drawCardList uses.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

namespace CardMaker.MU3.Viewer
{
    /// <summary>
    /// キャラクター選択ウィンドウ
    /// </summary>
    public class MU3GUIWindow : MonoBehaviour
    {
        #region frame work function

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
            // Dark grey marks unselected buttons and white the selected one; each section box gets
            // its own dark tint below.
            Color colorButton = new Color(0.2f, 0.2f, 0.2f, 1.0f);
            Color colorButtonOn = new Color(1.0f, 1.0f, 1.0f, 1.0f);

            Color colorCategory = new Color(0.4f, 0.0f, 0.0f, 1.0f);
            Color colorCharacter = new Color(0.0f, 0.4f, 0.0f, 1.0f);
            Color colorVersion = new Color(0.4f, 0.4f, 0.0f, 1.0f);
            Color colorCard = new Color(0.0f, 0.0f, 0.4f, 1.0f);

            Texture2D texture = null;
            // Each style is built once, on the first GUI pass that finds it null, since GUI.skin
            // is read while drawing; later frames reuse it.
            if(this.styleSelectionGridSchool_ == null)
            {
                this.styleSelectionGridSchool_ = new GUIStyle(GUI.skin.button);
                styleSelectionGridSchool_.fontSize = 10;

                texture = CreateTexture(24, 24, TextureFormat.BGRA32, colorButton);
                texture.Apply();
                styleSelectionGridSchool_.normal.background = texture;

                texture = CreateTexture(24, 24, TextureFormat.BGRA32, colorButtonOn);
                texture.Apply();
                styleSelectionGridSchool_.onNormal.background = texture;
                // Black text keeps the selected button readable on its white background.
                styleSelectionGridSchool_.onNormal.textColor = Color.black;
            }

            if(this.styleSelectionGridCharacter_ == null)
            {
                this.styleSelectionGridCharacter_ = new GUIStyle(GUI.skin.button);
                styleSelectionGridCharacter_.fontSize = 12;

                texture = CreateTexture(24, 24, TextureFormat.BGRA32, colorButton);
                texture.Apply();
                styleSelectionGridCharacter_.normal.background = texture;

                texture = CreateTexture(24, 24, TextureFormat.BGRA32, colorButtonOn);
                texture.Apply();
                styleSelectionGridCharacter_.onNormal.background = texture;
                styleSelectionGridCharacter_.onNormal.textColor = Color.black;
            }

            if(this.styleSelectionGridCard_ == null)
            {
                this.styleSelectionGridCard_ = new GUIStyle(GUI.skin.button);
                styleSelectionGridCard_.fontSize = 14;

                texture = CreateTexture(24, 24, TextureFormat.BGRA32, colorButton);
                texture.Apply();
                styleSelectionGridCard_.normal.background = texture;

                texture = CreateTexture(24, 24, TextureFormat.BGRA32, colorButtonOn);
                texture.Apply();
                styleSelectionGridCard_.onNormal.background = texture;
                styleSelectionGridCard_.onNormal.textColor = Color.black;
            }

            if(this.styleButtonClose_ == null)
            {
                this.styleButtonClose_ = new GUIStyle(GUI.skin.button);
                this.styleButtonClose_.fontSize = 20;
                this.styleButtonClose_.normal.textColor = Color.black;
                // The OK button is solid yellow with black size 20 text.
                texture = CreateTexture(24, 24, TextureFormat.BGRA32, new Color(1, 1, 0, 1));
                texture.Apply();
                this.styleButtonClose_.normal.background = texture;
            }

            if(this.styleBoxCategory_ == null)
            {
                this.styleBoxCategory_ = new GUIStyle(GUI.skin.box);
                texture = CreateTexture(24, 24, TextureFormat.BGRA32,  colorCategory);
                texture.Apply();
                styleBoxCategory_.normal.background = texture;
            }

            if(this.styleBoxCharacter_ == null)
            {
                this.styleBoxCharacter_ = new GUIStyle(GUI.skin.box);
                texture = CreateTexture(24, 24, TextureFormat.BGRA32,  colorCharacter);
                texture.Apply();
                styleBoxCharacter_.normal.background = texture;
            }

            if(this.styleBoxVersion_ == null)
            {
                this.styleBoxVersion_ = new GUIStyle(GUI.skin.box);
                texture = CreateTexture(24, 24, TextureFormat.BGRA32,  colorVersion);
                texture.Apply();
                styleBoxVersion_.normal.background = texture;
            }

            if(this.styleBoxCard_ == null)
            {
                this.styleBoxCard_ = new GUIStyle(GUI.skin.box);
                texture = CreateTexture(24, 24, TextureFormat.BGRA32,  colorCard);
                texture.Apply();
                styleBoxCard_.normal.background = texture;
            }

		    // Modal, so other windows do not take input while the picker is open.
		    this.windowRect_ = GUI.ModalWindow(this.windowId_, this.windowRect_, this.windowCardListFunc, string.Empty);
	    }
        #endregion

        #region private function
        /// <summary>
        /// 選択された項目にしたがって、コールバックを呼びます。
        /// </summary>
        private void invoke()
        {
            // Returns without calling onEnd_ whenever any step cannot be resolved, so OK does
            // nothing on an incomplete selection.
            if (this.onEnd_ == null || this.cardList_ == null) return;

            List<MU3CardList.School> schools = this.cardList_.Schools;
            if(selectedSchoolIndex_ < 0 || schools.Count <= selectedSchoolIndex_) return;

            int schoolId;
            {
                var school = schools[selectedSchoolIndex_];
                schoolId = school.id_.id;
            }

            if(selectedCharacterIndex_ < 0 || schools[selectedSchoolIndex_].size_ <= selectedCharacterIndex_) return;

            List<MU3CardList.Card> cards = this.cardList_.Cards;
            int charaId = -1;
            // Characters are matched by display name; the first card in the category's range whose
            // character has that name supplies the ID.
            for(int i=schools[selectedSchoolIndex_].start_; i < schools[selectedSchoolIndex_].start_ + schools[selectedSchoolIndex_].size_; i++)
            {
                if(this.characterNames_[selectedCharacterIndex_] == cards[i].charaData_.Name.str)
                {
                    charaId = cards[i].charaData_.GetID();
                    break;
                }
            }
            if(charaId < 0) return;


            if(selectedCardIndex_ < 0 || cardNames_.Length <= selectedCardIndex_) return;
            int cardId = -1;
            // Searches only the category's range, for a card of that character whose label equals
            // the selected one.
            for(int i=schools[selectedSchoolIndex_].start_; i < schools[selectedSchoolIndex_].start_ + schools[selectedSchoolIndex_].size_; i++)
            {
                if(charaId == cards[i].charaData_.GetID())
                {
                    // This is an exact match against the "ID Name" label built in rebuildCards.
                    if(this.cardNames_[selectedCardIndex_] == string.Format("{0} {1}", cards[i].cardData_.GetID(), cards[i].cardData_.Name.str))
                    {
                        cardId = cards[i].cardData_.GetID();
                        break;
                    }
                }
            }
            if(cardId < 0) return;

            // filteredCards_ is the list the card grid was built from, so it reflects the version
            // filter in force.
            this.onEnd_(schoolId, charaId, cardId, this.filteredCards_);
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MU3GUIWindow()
        {
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void initialize(MU3CardList cardList, System.Action<int, int, int, List<MU3CardList.Card>> onEnd)
        {
            this.cardList_ = cardList;
            this.onEnd_ = onEnd;

            if(this.cardList_ != null)
            {
                this.rebuild();
                this.rebuildCharacters(this.selectedSchoolIndex_);
                this.rebuildCards(this.selectedCharacterIndex_);
            }
        }

        /// <summary>
        /// 更新
        /// </summary>
        private void rebuild()
        {
            List<MU3CardList.School> schools = this.cardList_.Schools;
            // The array is reused when the category count is unchanged and replaced otherwise.
            if(this.schoolNames_ == null || this.schoolNames_.Length != schools.Count)
            {
                this.schoolNames_ = new string[schools.Count];
            }
            for(int i=0; i<schools.Count; ++i)
            {
                this.schoolNames_[i] = schools[i].id_.str;
            }
        }

        /// <summary>
        /// キャラクタを構築する
        /// </summary>
        private bool rebuildCharacters(int school)
        {
            List<MU3CardList.School> schools = this.cardList_.Schools;
            if(school < 0 || schools.Count <= school) return false;
            // Each category covers cards[start_, start_ + size_). An empty one is refused, so the
            // current character list stays.
            if(schools[school].size_ <= 0) return false;

            List<MU3CardList.Card> cards = this.cardList_.Cards;
            MU3.DataStudio.CharaData data = null;
            int b = schools[school].start_;
            int e = b + schools[school].size_;
            int num = 0;
            // Counts runs of consecutive cards that share one character object, so the range is
            // expected to be grouped by character: A,A,B,B gives 2 names, while A,B,A gives 3 with
            // A twice.
            for(int i=b; i<e; ++i)
            {
                if(data != cards[i].charaData_)
                {
                    data = cards[i].charaData_;
                    num ++;
                }
            }

            this.characterNames_ = new string[num];
            data = null;
            num = 0;
            // This second pass fills the array sized by the first, taking the name at the start of
            // each run.
            for(int i=b; i<e; ++i)
            {
                if(data != cards[i].charaData_)
                {
                    data = cards[i].charaData_;
                    this.characterNames_[num] = cards[i].charaData_.Name.str;
                    num++;
                }
            }
            return true;
        }

        /// <summary>
        /// カードを構築する
        /// </summary>
        private bool rebuildCards(int character)
        {
            List<MU3CardList.School> schools = this.cardList_.Schools;
            // Reads selectedSchoolIndex_ rather than a parameter, so the category index must be
            // updated before this is called.
            if(selectedSchoolIndex_ < 0 || schools.Count <= selectedSchoolIndex_) return false;
            if(this.characterNames_ == null || character < 0 || this.characterNames_.Length <= character) return false;
            List<MU3CardList.Card> cards = this.cardList_.Cards;

            MU3.DataStudio.CharaData charaData = null;
            int b = schools[selectedSchoolIndex_].start_;
            int e = b + schools[selectedSchoolIndex_].size_;
            // The first card in the category whose character name matches gives the character
            // object used for all the filtering below.
            for(int i=b; i<e; ++i)
            {
                if(this.characterNames_[character] == cards[i].charaData_.Name.str)
                {
                    charaData = cards[i].charaData_;
                    break;
                }
            }

            int num = 0;
            for(int i=b; i<e; ++i)
            {
                if(charaData == cards[i].charaData_)
                {
                    num++;
                }
            }

            // Versions come from every card of that character in the whole list, not just the
            // category range; they are deduplicated and sorted, and the entry put at index 0 means
            // no version filter. Example: versions B and A give [no filter, A, B].
            this.cardVersions_ = cards.Where(x=>x.charaData_ == charaData).Select(x=>x.cardData_.VersionID.str).Distinct().ToList();
            this.cardVersions_.Sort();
            this.cardVersions_.Insert(0, "指定なし");
            // A version index left over from another character that is now past the end falls back
            // to 0.
            if(this.cardVersions_.Count <= this.selectedVersionIndex_)
            {
                this.selectedVersionIndex_ = 0;
            }

            // Index 0 keeps every card of the character; any other index keeps only cards whose
            // version string equals the chosen one, e.g. index 2 above keeps only version B.
            this.filteredCards_ = cards.Where(x=>x.charaData_ == charaData).Where(x=>this.cardVersions_[this.selectedVersionIndex_] == x.cardData_.VersionID.str || this.selectedVersionIndex_ == 0).ToList();
            // cardNames_ lines up index for index with filteredCards_, so a grid index selects the
            // matching card.
            this.cardNames_ = this.filteredCards_.Select(x => string.Format("{0} {1}", x.cardData_.GetID(), x.cardData_.Name.str)).ToArray();

            return true;
        }


        /// <summary>
        /// カードリスト表示ウィンドウ
        /// </summary>
        private void windowCardListFunc(int id)
        {
			float w = this.windowRect_.width - 10;
			float h = this.windowRect_.height - 10;
			// The background is inset 5 pixels inside the window.
			Rect rect = new Rect(5, 5, w, h);
			GUI.DrawTexture(rect, texBackground_, ScaleMode.StretchToFill, false);

            // 下の「OK」ボタン分を予約
            if(this.cardList_ != null)
            {
                this.drawCardList(w, h-70);
            }
            
            GUILayout.BeginHorizontal();
			{
    			GUILayout.FlexibleSpace();
	    		// A fixed 120 by 40 button, centred by the flexible spaces on both sides.
	    		if(GUILayout.Button("OK", this.styleButtonClose_, GUILayout.Width(120), GUILayout.Height(40)))
		    	{
			    	this.invoke();
			    }
    			GUILayout.FlexibleSpace();
	    	}
            GUILayout.EndHorizontal();
	    }

        /// <summary>
        /// カード候補リストの表示
        /// </summary>
        private void drawCardList(float width, float height)
        {
            // カード表示
            scrollPosition_ = GUILayout.BeginScrollView(scrollPosition_, GUILayout.Width(width), GUILayout.Height(height));
            {
                // カテゴリリストを描画する
                GUILayout.BeginVertical(styleBoxCategory_);
                {
                    GUILayout.Label("カテゴリ");
                    if(this.schoolNames_ != null)
                    {
                        // 選択が切り替わったら、キャラクタリストと選択肢も切り替える
                        int selected = GUILayout.SelectionGrid(this.selectedSchoolIndex_, schoolNames_, 8, this.styleSelectionGridSchool_, GUILayout.MaxWidth(width));
                        // rebuildCharacters runs first and the index moves only if it succeeds, so
                        // an empty or invalid category is ignored and the old choice stays.
                        if(selected != this.selectedSchoolIndex_ && this.rebuildCharacters(selected))
                        {
                            // Set before rebuildCards, which reads the category index.
                            this.selectedSchoolIndex_ = selected;
                            if(this.rebuildCards(0))	// 新しく生成される？配列なので、0番目は必ずあるので、カードが構築できないことはない（はず）
                            {
                                this.selectedCharacterIndex_ = 0;
                            }
                        }
                    }
                }
                GUILayout.EndVertical();

                // キャラリストを描画する
                GUILayout.BeginVertical(styleBoxCharacter_);
                {
                    GUILayout.Label("キャラクタ");
                    if(this.characterNames_ != null)
                    {
                        // 選択が切り替わったら、カードリストと選択肢も切り替える
                        int selected = GUILayout.SelectionGrid(this.selectedCharacterIndex_, characterNames_, 8, this.styleSelectionGridCharacter_, GUILayout.MaxWidth(width));
                        // The card index goes back to 0 because the card list now belongs to
                        // another character.
                        if(selected != this.selectedCharacterIndex_ && this.rebuildCards(selected))
                        {
                            this.selectedCharacterIndex_ = selected;
                            this.selectedCardIndex_ = 0;
                        }
                    }
                }
                GUILayout.EndVertical();

                // カードバージョンを描画する
                GUILayout.BeginVertical(styleBoxVersion_);
                {
                    GUILayout.Label("バージョン");
                    if(this.cardVersions_ != null)
                    {
                        int selected = GUILayout.SelectionGrid(this.selectedVersionIndex_, cardVersions_.ToArray(), 8, this.styleSelectionGridCard_, GUILayout.MaxWidth(width));
                        if(selected != this.selectedVersionIndex_)
                        {
                            // Stored before rebuilding, because the filter in rebuildCards reads
                            // selectedVersionIndex_.
                            this.selectedVersionIndex_ = selected;
                            if(this.rebuildCards(this.selectedCharacterIndex_))
                            {
                                this.selectedCardIndex_ = 0;
                            }
                        }
                    }  
                }
                GUILayout.EndVertical();

                // カードリストを描画する
                GUILayout.BeginVertical(styleBoxCard_);
                {
                    GUILayout.Label("カード");
                    if(this.cardNames_ != null)
                    {
                        // Two columns; the returned index is stored directly, since picking a card
                        // needs no rebuild.
                        this.selectedCardIndex_ = GUILayout.SelectionGrid(this.selectedCardIndex_, cardNames_, 2, this.styleSelectionGridCard_, GUILayout.MaxWidth(width));
                    }
                }
                GUILayout.EndVertical();
            }
            GUILayout.EndScrollView();
        }

        /// <summary>
        /// Textureの生成補助関数
        /// </summary>
        private Texture2D CreateTexture(int width, int height, TextureFormat format, Color defaultColor)
        {
            // Pixels are set in memory only; callers call Apply to upload them.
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
        #endregion

        #region member objects

        [SerializeField]
        private Texture texBackground_;

        private MU3CardList cardList_;			// カードリスト
        private Action<int, int, int, List<MU3CardList.Card>> onEnd_;	// 終了したときに呼ばれるイベント

        private Rect windowRect_;
        private int windowId_;
        private GUIStyle styleSelectionGridSchool_;	// 学校選択用スタイル
        private GUIStyle styleSelectionGridCharacter_;	// キャラクタ選択用スタイル
        private GUIStyle styleSelectionGridCard_;	// カード選択用スタイル
        private GUIStyle styleButtonClose_;
        private GUIStyle styleBoxCategory_;
        private GUIStyle styleBoxCharacter_;
        private GUIStyle styleBoxVersion_;
        private GUIStyle styleBoxCard_;

        /// <summary>
        /// All start at 0, so the first category, character and card, and the no-filter version,
        /// are selected at first.
        /// </summary>
        private int selectedSchoolIndex_;
        private int selectedCharacterIndex_;
        private int selectedCardIndex_;	// 選択されたカード候補インデックス
        private int selectedVersionIndex_;
        private Vector2 scrollPosition_;

        private string[] schoolNames_;
        private string[] characterNames_;
        private string[] cardNames_;					// 選択されたキャラクタに対するカード候補リスト

        // 中間的なリスト
        private List<string> cardVersions_;
        private List<MU3CardList.Card> filteredCards_;

        private System.Text.StringBuilder stringBuilder_ = new System.Text.StringBuilder(64);

        #endregion
    }
}
