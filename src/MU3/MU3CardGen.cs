/*
 * Batch-renders card images to PNG files from the loaded game data, using a small state machine
 * held in mode_ and advanced from Update. Loading steps the data loader until it finishes and then
 * collects every card, a lookup by id and the list of distinct version labels. The user builds the
 * selected_ list through the OnGUI buttons and version grid, and Start switches to Init. Each Init
 * step sets up the card display for the card at printIndex_, starts a render coroutine and moves
 * on to Proc. When that render finishes, onFinishRender saves the image and returns to Init, so
 * cards are processed one after another until the list is used up and the application quits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using CardMaker.Common;
using CardMaker.MU3.DB;
using CardMaker.MU3.DataStudio;

namespace CardMaker.MU3
{
    public class MU3CardGen : MonoBehaviour
    {
        [SerializeField]
        private Text logMessage_ = null;
        [SerializeField]
        private Camera camera_ = null;
        [SerializeField]
        private UI_CMN_CardData_00 cardData_ = null;

        /// <summary>
        /// Size of the full rendered texture (Width0/Height0) and of the card area inside it
        /// (Width1/Height1); the margins are 48 and 42 pixels, split evenly as the 24/21 offset in
        /// procRender.
        /// </summary>
        const int Width0 = 768;
        const int Height0 = 1052;
        const int Width1 = 720;
        const int Height1 = 1010;

        private Mode<MU3CardGen, State> mode_ = null;

        private MU3DataManager mu3DataManager_ = new MU3DataManager();
        private MU3DataManager.Loader loader_ = null;

        private List<CardData> cards_ = new List<CardData>(128);
        private List<Entry> selected_ = new List<Entry>(128);
        private Dictionary<int, CardData> idToCard_ = new Dictionary<int, CardData>(128);
        /// <summary>
        /// Index 0 is always the "none" entry, which the version grid treats as "no version
        /// filter".
        /// </summary>
        private string[] versions_ = new string[]{ "none" };
        private int selectedVersion_ = 0;

        private Vector2 scrollPosition_ = Vector2.zero;

        /// <summary>
        /// True from the first Init step until Select is re-entered; it disables every OnGUI button
        /// so the list can't change during a batch.
        /// </summary>
        private bool onPrinting_ = false;
        private int printIndex_ = 0;

        private StringBuilder stringBuilder_ = new StringBuilder();
        private List<string> lines_ = new List<string>(24);

        private string excelPath_ = null;

        private void Start()
        {
            CommonContext.loadDB();

            // Uri collapses the ../.. segments, so this points two folders above StreamingAssets;
            // AbsolutePath keeps characters such as spaces percent-encoded, and the value is only
            // shown in OnGUI.
            Uri uri1 = new Uri(Application.streamingAssetsPath + "/../../CardList.xlsx");
            excelPath_ = uri1.AbsolutePath;

            mode_ = new Mode<MU3CardGen, State>(this);
        }

        private void Update()
        {
            mode_.update();
        }

        private delegate void OnFinishRender(int id, Texture2D texture);

        private void onFinishRender(int id, Texture2D texture)
        {
            // The file name is used only in the log lines, while the actual output location comes
            // from getFilePath.
            string fileName =
              string.Format(
                UiResourceKindIDEnum.getFileName(UiResourceKindID.Card), id,
              string.Empty);
            try
            {
                string path = UI_CMN_CardData_00.getFilePath(id, UiResourceKindID.Card);
                byte[] sendBin = texture.EncodeToPNG();
                System.IO.File.WriteAllBytes(path, sendBin);
                print("Done: {0}.png", fileName);
            }
            catch
            {
                print("Failed: {0}.png", fileName);
            }
            mode_.set(State.Init);
        }

        private IEnumerator procRender(int id, UI_CMN_CardData_00 cardData, OnFinishRender onFinishRender)
        {
            // Waiting for the end of the frame lets the display set up in Init_Init be laid out
            // before the camera renders it.
            yield return new WaitForEndOfFrame();

            camera_.Render();

            // The previous active render texture is saved so it can be restored after ReadPixels,
            // which reads from whatever target is active.
            RenderTexture currentRT = RenderTexture.active;
            RenderTexture.active = camera_.targetTexture;
            Texture2D temp = new Texture2D(camera_.targetTexture.width, camera_.targetTexture.height, TextureFormat.ARGB32, false);

            temp.ReadPixels(new Rect(0, 0, camera_.targetTexture.width, camera_.targetTexture.height), 0, 0);
            
            // (24, 21) centres the 720x1010 card area in the 768x1052 texture: (768-720)/2 = 24
            // and (1052-1010)/2 = 21.
            int x = 24;
            int y = 21;
            UI_CMN_CardData_00.fillAlpha(temp, new UI_CMN_CardData_00.RectS32(x, y, Width1, Height1), 1f);
            UI_CMN_CardData_00.clearRect(temp,
              new UI_CMN_CardData_00.Vector2S32(Width0, Height0),
              new UI_CMN_CardData_00.Vector2S32(Width1, Height1))  ;

            if (onFinishRender != null) onFinishRender(id, temp);
            
            // The callback has already encoded the pixels, so the temporary texture is destroyed
            // at once rather than left for garbage collection.
            DestroyImmediate(temp);

            RenderTexture.active = currentRT;
            Resources.UnloadUnusedAssets();
        }

        private void print(string format, params object[] args)
        {
            // Keeps a rolling log of at most 24 lines: for example, a 25th message drops the
            // oldest line, and the whole buffer is rebuilt into the label text.
            stringBuilder_.Length = 0;
            stringBuilder_.AppendFormat(format, args);
            if (lines_.Count >= 24) {
                lines_.RemoveAt(0);
            }
            lines_.Add(stringBuilder_.ToString());
            stringBuilder_.Length = 0;
            for (int i = 0; i < lines_.Count; ++i) {
              stringBuilder_.AppendLine(lines_[i]);
            }
            logMessage_.text = stringBuilder_.ToString();
        }

        private void Load_Init()
        {
            logMessage_.text = "ロード中 ...";
            string path = null;
            // The config file sits next to the data folder, and its path_ is relative to
            // streamingAssetsPath; it is used only when it is non-empty and names an existing
            // folder.
            string cfgPath = Application.dataPath + "/../cardgen.json";
            if(System.IO.File.Exists(cfgPath))
            {
                var json = System.IO.File.ReadAllText(cfgPath);
                var setting = JsonUtility.FromJson<Setting>(json);
                if( !string.IsNullOrEmpty(setting.path_) && 
                    System.IO.Directory.Exists(Application.streamingAssetsPath + setting.path_))
                {
                    path = Application.streamingAssetsPath + setting.path_;
                }
            }
            else
            {
                // With no config, a default one is written for later runs, and failure to write it
                // is ignored; this run falls through to the same default path below.
                var setting = new Setting();
                setting.path_ = "/../../../../GameData/Rom/";
                var json = JsonUtility.ToJson(setting);
                try{
                    System.IO.File.WriteAllText(cfgPath, json);
                }catch{}
            }
            if (string.IsNullOrEmpty(path))
            {
                path = Application.streamingAssetsPath + "/../../../../GameData/Rom/";
            }
            
            if ( System.IO.Directory.Exists(path) )
            {
                // A trailing slash is added before GetFullPath so the loader gets a normalized
                // folder path that ends in a separator.
                if( !path.EndsWith("/") ) { path += "/"; }
                path = System.IO.Path.GetFullPath(path);
                print("use:{0}", path);
                loader_ = mu3DataManager_.initialize(path);
            }
            else
            {
                print("use streaming assets");
                // Passing null makes the manager load without a game data folder, and the log line
                // records that streaming assets are used.
                loader_ = mu3DataManager_.initialize(null);
            }
        }

        private void Load_Proc()
        {
            // Each call advances the loader by one step; only when it reports no more work is the
            // error flag checked and the card list built.
            if (!loader_.moveNext())
            {
                if (loader_.IsErrorOccurred)
                {
                    mode_.set(State.Error);
                }
                else
                {
                    IEnumerator<KeyValuePair<int, CardData>> enumerator = mu3DataManager_.getCardEnumerator();
                    if (enumerator == null)
                    {
                        mode_.set(State.End);
                        mode_.set(State.Select);
                        return;
                    }
                    List<string> versions = new List<string>();
                    versions.Add("none");
                    while (enumerator.MoveNext())
                    {
                        CardData card = enumerator.Current.Value;
                        cards_.Add(card);
                        // Versions are kept unique in first-seen order after "none", for example
                        // cards of v1, v2, v1 give ["none", "v1", "v2"].
                        if ( !versions.Contains(card.VersionID.str) ) {
                            versions.Add(card.VersionID.str);
                        }
                        // Dictionary.Add throws if two cards share the same Name.id.
                        idToCard_.Add(card.Name.id, card);
                    }
                    versions_ = versions.ToArray();
                    mode_.set(State.Select);
                }
            }
        }

        private void Select_Init()
        {
            logMessage_.text = "ロード成功";
            onPrinting_ = false;
        }

        private void Select_Proc()
        {
        }

        private void Init_Init()
        {
            onPrinting_ = true;
            cardData_.initialize(mu3DataManager_);
            // The loop body always returns, so each Init step handles exactly one card;
            // printIndex_ is advanced before the render completes, and onFinishRender re-enters
            // Init for the next one.
            while (printIndex_ < selected_.Count)
            {
                CardData card = selected_[printIndex_].card_;
                CharaData chara = mu3DataManager_.getChara(card.CharaID.id);
                cardData_.setForCardGen(card, chara);
                StartCoroutine(procRender(card.GetID(), cardData_, new OnFinishRender(onFinishRender)));
                printIndex_++;
                mode_.set(State.Proc);
                return;
            }
            // Reached once printIndex_ equals the selection count, including right away for an
            // empty list.
            mode_.set(State.End);
        }

        private void End_Init()
        {
            Application.Quit();
        }

        private void Error_Init()
        {
            // An error during loading ends the application the same way a finished batch does.
            End_Init();
        }

        private struct Entry
        {
            public string name_;
            public CardData card_;
        }

        private struct Setting
        {
            /// <summary>
            /// Field name is the JSON key used by JsonUtility when reading and writing
            /// cardgen.json.
            /// </summary>
            public string path_;
        }

        private enum State
        {
            Load,
            Select,
            Init,
            Proc,
            End,
            Error,
        }

        private void OnGUI()
        {
            int centerX = Screen.width / 2;
            TextAnchor anchor = GUI.skin.label.alignment;
            Color oldColor = GUI.contentColor;
            GUI.contentColor = Color.white;
            GUI.skin.label.alignment = TextAnchor.MiddleLeft;
            int h = 18;
            scrollPosition_ = GUI.BeginScrollView(new Rect(centerX-250, 100, 600, 800), scrollPosition_, new Rect(0,0, 580, h * selected_.Count));
            int y = 0;
            for( int i=0; i<selected_.Count; ++i )
            {
                // Because printIndex_ is already incremented while a card renders, the card being
                // rendered shows gray and the next pending card shows green.
                if(i<printIndex_) { GUI.contentColor = Color.gray; }
                else if(i==printIndex_) { GUI.contentColor = Color.green; }
                else  { GUI.contentColor = Color.white; }
                GUI.Label(new Rect(0, y, 500, h), selected_[i].name_);
                y+=h;
            }
            GUI.contentColor = Color.white;
            GUI.EndScrollView(true);

            GUI.Label(new Rect(0, Screen.height-340, 1000, 20), "Excelファイルはここに置いて下さい");
            GUI.Label(new Rect(0, Screen.height-320, 1000, 20), excelPath_);
            GUI.Label(new Rect(0, Screen.height-300, 1000, 20), "Excelの書式は、２列目にカードIDを書いて下さい");

            GUI.enabled = !onPrinting_;

            y = Screen.height-300;

            GUI.skin.label.alignment = anchor;
            GUI.contentColor = oldColor;

            GUI.enabled = !onPrinting_;
            int y2 = Screen.height - 280;

            if (GUI.Button(new Rect(centerX - 400, y2, 100, 50), "リストクリア"))
            {
                scrollPosition_ = Vector2.zero;
                selected_.Clear();
                selectedVersion_ = 0;
            }
            if (GUI.Button(new Rect(centerX - 300, y2, 100, 50), "全てのカード"))
            {
                scrollPosition_ = Vector2.zero;
                selected_.Clear();
                selectedVersion_ = 0;
                foreach(var card in cards_)
                {
                    addSelect(card);
                }
            }
            {
                // Height grows with the number of rows of four: for example, 6 versions give
                // ceil(6/4) = 2 rows, so 120 pixels.
                int newSelect = GUI.SelectionGrid(new Rect(centerX - 150, y2, 400, 60 * Mathf.CeilToInt(versions_.Length / 4f)), selectedVersion_, versions_, 4);
                if(newSelect != selectedVersion_)
                {
                selectedVersion_ = newSelect;
                scrollPosition_ = Vector2.zero;
                selected_.Clear();
                // Choosing index 0 ("none") leaves the selection empty, and any other index adds
                // every card whose version string matches.
                if(selectedVersion_ > 0)
                {
                    foreach(var card in cards_)
                    {
                        if (card.VersionID.str == versions_[selectedVersion_])
                        {
                            addSelect(card);
                        }
                    }
                }
                }
            }
            if (GUI.Button(new Rect(centerX + 300, y2, 100, 50), "Excel"))
            {
                scrollPosition_ = Vector2.zero;
                selected_.Clear();
                selectedVersion_ = 0;
                loadFromExcel();
            }
            // Start also requires a non-empty selection; it resets printIndex_ so a new batch
            // begins at the first selected card.
            GUI.enabled = !onPrinting_ && selected_.Count > 0;
            if (GUI.Button(new Rect(centerX-300, y2+100, 100, 50), "Start"))
            {
                printIndex_ = 0;
                mode_.set(State.Init);
            }
            GUI.enabled = true;
        }

        private void addSelect(CardData card)
        {
            // The label has the form "[id] name" and is what the scroll list shows; adding the
            // same card twice gives two entries.
            var entry = new Entry
            {
                name_ = string.Format("[{0}] {1}", card.Name.id, card.Name.str),
                card_ = card
            };
            selected_.Add(entry);
        }

        private void loadFromExcel()
        {
        }
    }
}
