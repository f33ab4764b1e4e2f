/*
 * Builds a test-mode screen when it wakes: it derives a layout from the parent canvas reference
 * resolution and fractional margins, then creates title lines, label/value rows and an instruction
 * line as child text objects. Awake fixes the order, since the create methods read positions
 * computed by initializeParamater. The public setters then write into the created rows by index
 * and ignore indexes out of range.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CardMaker.Common.TestMode
{
    [RequireComponent(typeof(RectTransform))]
    public class TestModeObject : MonoBehaviour
    {
        /// <summary>
        /// インストラクションテキストとしたからにタイトルテキストの最下位がかぶらない値
        /// </summary>
        protected const float TOP_MARGIN = 0.3f;

        /// <summary>
        /// メニューキーが画面上はみ出さないようにする調整値。
        /// </summary>
        protected const float BOTTOM_MARGIN = 0.3f;

        /// <summary>
        /// タイトルの影響を受けて表示するテスト項目の最上位の行番号
        /// </summary>
        protected const int ITEM_TOP_LINE = 5;

        /// <summary>
        /// 行の幅
        /// </summary>
        protected const int LINE_STEP = 36;

        /// <summary>
        /// フォントのサイズ
        /// </summary>
        protected const int FONT_SIZE = 32;

        [SerializeField]
        protected Font _font;

        [SerializeField]
        protected float _rightMargin;

        [SerializeField]
        protected float _topMargin = TOP_MARGIN;

        [SerializeField]
        protected float _bottomMargin = BOTTOM_MARGIN;

        /// <summary>
        /// Row offset, in lines below the top, of the first item row; titles beyond this count
        /// would reach the item rows.
        /// </summary>
        [SerializeField]
        protected int _itemTopLine = ITEM_TOP_LINE;

        /// <summary>
        /// タイトル配列
        /// </summary>
        [SerializeField]
        protected string[] _titles;

        /// <summary>
        /// ラベルと値の行数
        /// </summary>
        [SerializeField]
        protected int _itemNum;

        /// <summary>
        /// fontの指定がされなかったときのデフォルト値
        /// </summary>
        protected static Font _defaultFont;
        [SerializeField]
        protected float _leftMargin = 0.25f;
        [SerializeField]
        protected float _labelWidth = 0.5f;

        /// <summary>
        /// 親のキャンバスサイズ
        /// </summary>
        protected Vector2 _canvasSize;

        /// <summary>
        /// Y軸の最上位
        /// </summary>
        protected float _topPositionY;

        /// <summary>
        /// X軸の中央位置
        /// </summary>
        protected float _centerPositionX = 0.0f;

        /// <summary>
        /// ラベルのX座標
        /// </summary>
        protected float _labelPositionX;

        /// <summary>
        /// ラベルの幅
        /// </summary>
        protected float _labelSizeX;

        /// <summary>
        /// ラベルのフルサイズ
        /// </summary>
        protected float _labelFullSizeX;

        /// <summary>
        /// 値のX座標
        /// </summary>
        protected float _valuePositionX;

        /// <summary>
        /// 値の幅
        /// </summary>
        protected float _valueSizeX;

        /// <summary>
        /// Y軸の最下位
        /// </summary>
        protected float _bottomPositionY;

        /// <summary>
        /// タイトル配列
        /// </summary>
        List<MU3Text> _titleList;

        /// <summary>
        /// ラベルと値の配列
        /// </summary>
        List<ItemText> _itemList;

        /// <summary>
        /// インストラクションのテキスト
        /// </summary>
        protected MU3Text _instructionText;

        #region publicメソッド
        
        /// <summary>
        /// タイトルをセットする
        /// </summary>
        /// <param name="index">インデックス</param>
        /// <param name="text">タイトル</param>
        public void setTitleText(int index, string text)
        {
            // Calls made before Awake has built the lists, or with an index out of range, are
            // ignored.
            if ((null != _titleList) && (index >= 0) && (index < _titleList.Count))
            {
                _titleList[index].text = text;
            }
        }

        /// <summary>
        /// ラベルをセットする
        /// </summary>
        /// <param name="index">インデックス</param>
        /// <param name="text">ラベル</param>
        public void setLabelText(int index, string text)
        {
            if ((null != _itemList) && (index >= 0) && (index < _itemList.Count))
            {
                _itemList[index].setLabel(text);
            }
        }

        /// <summary>
        /// 値を設定する
        /// </summary>
        /// <param name="index">インデックス</param>
        /// <param name="flag">bool値 true = "ON", false = "OFF"</param>
        public void setValueOnOff(int index, bool flag)
        {
            if ((null != _itemList) && (index >= 0) && (index < _itemList.Count))
            {
                _itemList[index].setValueOnOff(flag);
            }
        }

        /// <summary>
        /// 値を設定する
        /// </summary>
        /// <param name="index">インデックス</param>
        /// <param name="value">int値</param>
        public void setValueInt(int index, int value)
        {
            if ((null != _itemList) && (index >= 0) && (index < _itemList.Count))
            {
                _itemList[index].setValueInt(value);
            }
        }

        /// <summary>
        /// 値を設定する
        /// </summary>
        /// <param name="index">インデックス</param>
        /// <param name="value">float値</param>
        public void setValueFloat(int index, float value)
        {
            if ((null != _itemList) && (index >= 0) && (index < _itemList.Count))
            {
                _itemList[index].setValueFloat(value);
            }
        }

        /// <summary>
        /// 値を設定する
        /// </summary>
        /// <param name="index">インデックス</param>
        /// <param name="text">string値</param>
        public void setValueString(int index, string text)
        {
            if ((null != _itemList) && (index >= 0) && (index < _itemList.Count))
            {
                _itemList[index].setValueString(text);
            }
        }

        /// <summary>
        /// すべての表示を消す
        /// </summary>
        public void clearAll()
        {
            // Only item rows are cleared; titles and the instruction text keep their text.
            if (null != _itemList)
            {
                foreach (var item in _itemList)
                {
                    item.setLabel(string.Empty);
                    item.setValueString(string.Empty);
                }
            }
        }
        #endregion

        #region protectedメソッド
        protected void Awake()
        {
            this.initializeParamater();
            this.createTitle();
            this.createItems();
            this.createInstruction();
        }
        protected virtual void initializeParamater()
        {
            // Margins are fractions of the canvas, and the 0.5 terms move the origin to the canvas
            // centre. With the 1080x1920 fallback and the defaults, the top is 1920 * (1 - 0.3 -
            // 0.5) = 384 and the bottom is 1920 * (0.3 - 0.5) = -384.
            if (_font != null)
            {
                _defaultFont = _font;
            }

            CanvasScaler canvasScaler = Utility.findParentRecursive<CanvasScaler>(this.transform);
            if (null != canvasScaler)
            {
                _canvasSize = canvasScaler.referenceResolution;
            }
            else
            {
                _canvasSize = new Vector2(1080f, 1920f);
            }

            _topPositionY = _canvasSize.y * (1.0f - _topMargin - 0.5f);

            _centerPositionX = 0.0f;

            // With left margin 0.25, label width 0.5 and right margin 0, labels start at -270 and
            // are 540 wide. Values start at 270 and are 270 wide, and a full-width label is 810
            // wide.
            _labelPositionX = _canvasSize.x * (_leftMargin - 0.5f);
            _labelSizeX = _canvasSize.x * _labelWidth;
            _labelFullSizeX = _canvasSize.x * (1.0f - _leftMargin - _rightMargin);
            _valuePositionX = _canvasSize.x * (_leftMargin + _labelWidth - 0.5f);
            _valueSizeX = _canvasSize.x * (1.0f - _leftMargin - _rightMargin - _labelWidth);

            _bottomPositionY = _canvasSize.y * (_bottomMargin - 0.5f);
        }

        protected virtual void createTitle()
        {
            _titleList = new List<MU3Text>();

            // Titles stack down from the top one line at a time; with the defaults they sit at
            // 384, 348, 312 and so on.
            float y = _topPositionY;
            foreach (var titleText in _titles)
            {
                MU3Text text = null;
                text = makeTitleText();

                text.text = titleText;
                text.gameObject.name = "Title";

                text.transform.SetParent(this.transform, false);

                var position = text.transform.position;
                position.y = y;
                position.x = _centerPositionX;
                text.transform.position = position;

                y -= LINE_STEP;

                _titleList.Add(text);
            }
        }

        protected virtual void createInstruction()
        {
            // The instruction sits one line above the bottom bound; with the defaults that is -384
            // + 36 = -348.
            float y = _bottomPositionY + LINE_STEP;

            MU3Text text = null;
            text = makeTitleText();

            text.text = string.Empty;
            text.gameObject.name = "Instruction";

            text.transform.SetParent(this.transform, false);

            var position = text.transform.position;
            position.y = y;
            position.x = _centerPositionX;
            text.transform.position = position;

            this._instructionText = text;
        }

        protected virtual void createItems()
        {
            _itemList = new List<ItemText>();
            for (int row = 0; row < _itemNum; row++)
            {
                ItemText it = new ItemText();
                // Rows start _itemTopLine lines below the top; with the defaults, row 0 sits at
                // 384 - 5 * 36 = 204.
                float y = _topPositionY - (row + _itemTopLine) * LINE_STEP;

                MU3Text subItemLabel = makeItemLabelText(true);

                subItemLabel.text = string.Empty;

                subItemLabel.transform.SetParent(this.transform, false);

                //余計なカメラとかの設定が引き継がれるので強制上書き
                subItemLabel.transform.position = new Vector3(_labelPositionX, y, 0f);
                it.labelText = subItemLabel;

                MU3Text subItemValue = makeItemValueText();
                subItemValue.text = string.Empty;
  
                // The value text is a child of its label, so moving or hiding the label carries
                // the value with it.
                subItemValue.transform.SetParent(subItemLabel.transform, false);

                //余計なカメラとかの設定が引き継がれるので強制上書き
                subItemValue.transform.position = new Vector3(_valuePositionX, y, 0f);
                it.valueText = subItemValue;

                _itemList.Add(it);
            }
        }

        protected MU3Text makeTitleText()
        {
            var text = makeText();
            if (null != text)
            {
                var rectTransform = text.transform as RectTransform;
                rectTransform.transform.position = Vector3.zero;
                rectTransform.sizeDelta = new Vector2(_canvasSize.x, FONT_SIZE);
                text.alignment = TextAnchor.UpperCenter;
                // The bottom-centre pivot makes the set y the text's bottom edge, and the
                // canvas-wide rect centres the text on x = 0.
                rectTransform.pivot = new Vector2(0.5f, 0.0f);
            }
            return text;
        }
        protected MU3Text makeItemLabelText(bool hasValue)
        {
            var text = makeText();
            if (null != text)
            {
                var rectTransform = text.transform as RectTransform;
                rectTransform.transform.position = Vector3.zero;
                // createItems always passes true, so rows use the label width and leave room for
                // the value column.
                float sizeX = hasValue ? _labelSizeX : _labelFullSizeX;
                rectTransform.sizeDelta = new Vector2(sizeX, FONT_SIZE);
                text.alignment = TextAnchor.UpperLeft;
                // The bottom-left pivot makes the set position the text's left and bottom edges.
                rectTransform.pivot = new Vector2(0f, 0.0f);
            }
            return text;
        }
        protected MU3Text makeItemValueText()
        {
            var text = makeText();
            if (null != text)
            {
                var rectTransform = text.transform as RectTransform;
                rectTransform.transform.position = Vector3.zero;
                var sizeX = _valueSizeX;
                rectTransform.sizeDelta = new Vector2(sizeX, FONT_SIZE);
                text.alignment = TextAnchor.UpperLeft;
                rectTransform.pivot = new Vector2(0f, 0.0f);
            }
            return text;
        }
        protected MU3Text makeText()
        {
            MU3Text text = null;
            var gameObject = new GameObject();
            if (null != gameObject)
            {
                text = gameObject.AddComponent<MU3Text>();
                // The instance font wins; otherwise the shared fallback is used.
                text.font = (null != _font) ? _font : _defaultFont;
                text.fontSize = FONT_SIZE;
            }
            return text;
        }
        #endregion
    }
}
