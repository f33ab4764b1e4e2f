/*
 * Base class for test-mode menu pages: it builds one label line per ItemDefine, an optional cursor
 * and three on-screen buttons (up, down, decide), and each Update reads the hardware test buttons
 * and those on-screen buttons according to _opType. Pages form a chain: makeChildAndSleep opens a
 * page and deactivates this one, makeSiblingAndDie replaces this page, and finish reports a Result
 * to the logical parent, which reactivates itself or passes GoToSystemTest further up. The top
 * page, which has no parent, hands its result to the onFinish delegate instead. Subclasses
 * customize behavior through the protected virtual on* hooks.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

namespace CardMaker.Common.TestMode {
	

	[RequireComponent(typeof(RectTransform))]
	public class TestModePage : TestModeObject {
		public delegate void OnFinish(Result result);
		
		/// <summary>
		/// Shared down the chain: the parent setter copies it from the parent page.
		/// </summary>
		public TestModeInput input;
		public OnFinish onFinish = null;
		
		#region 設定
		[SerializeField] ItemDefine[] _itemDefines;
		/// <summary>
		/// Chooses the input handler in executeInput as well as the instruction text and which
		/// on-screen buttons are shown.
		/// </summary>
		[SerializeField] OpType _opType;
		[SerializeField] protected GameObject _nextPagePrefab = null;
		#endregion

		private const float CURSOR_OFFSET = 1.5f;

		private TestModePage _parent = null;

		protected List<Item> _itemList;//遅延初期化

		private Vector3 _cursorOffset;
		private Transform _cursorObjectRT = null;
		private int _cursorIndex;

		/// <summary>
		/// Set by the on-screen button click listeners and cleared at the end of each Update, so a
		/// click counts as a single trigger.
		/// </summary>
		private bool _onUpButton = false, _onDownButton = false, _onDecisionButton = false;

		/// <summary>
		/// Indexed by ButtonNum: Up, Down, Decide, in the order makeButton creates them.
		/// </summary>
		private GameObject[] _virtualButton;

		public enum Result {
			GoBack,
			GoToSystemTest,
		}
		
		private enum ButtonNum {
			Up,
			Down,
			Decide,
		}

		public Font font {
			get { return _font; }
		}
		
		public TestModePage parent {
			get { return _parent; }
			// Assigning null leaves input unchanged. makeChildAndSleep assigns the parent only
			// after Instantiate, so Awake, onCreate and onPostCreate run before input is
			// inherited.
			set {
				_parent = value;
				if(value != null) {
					this.input = value.input;
				}
			}
		}

		//子がdestroy時に呼ぶ
		public virtual void onFinishChild(Result result) {
			// GoToSystemTest keeps bubbling up through finish until the top page hands it to
			// onFinish; any other result just wakes this page, which was deactivated when the
			// child was opened.
			if(result == Result.GoToSystemTest) {
				this.finish(Result.GoToSystemTest);
			}
			else {
				this.gameObject.SetActive(true);
			}
		}

		public int ItemCount { get { return _itemDefines != null ? _itemDefines.Length : 0; } }

		/// <summary>
		/// index may be 0 to Length; later entries shift up by one. Example: [A,B,C] with
		/// addItem(1, X) resizes to four slots, copies C then B up and stores X at 1, giving
		/// [A,X,B,C]. When the array is null the index is ignored. Only _itemDefines changes;
		/// _itemList is built from it in createItems.
		/// </summary>
		public void addItem(int index, ItemDefine item) {
			if(_itemDefines == null) {
				_itemDefines = new ItemDefine[1];
				_itemDefines[0] = item;
				return;
			}
			Array.Resize(ref _itemDefines, _itemDefines.Length + 1);
			for(int i = _itemDefines.Length - 1; index < i; --i) {
				_itemDefines[i] = _itemDefines[i - 1];
			}
			_itemDefines[index] = item;
		}
		
		/// <summary>
		/// Out-of-range indexes are ignored. Example: removing index 0 from [A,B,C] shifts B and C
		/// down and trims to [B,C].
		/// </summary>
		public void removeItem(int index) {
			if(_itemDefines == null) {
				return;
			}
			if(index < 0 || _itemDefines.Length <= index) { return; }
			
			for(int i = index + 1; i < _itemDefines.Length; ++i) {
				_itemDefines[i - 1] = _itemDefines[i];
			}
			Array.Resize(ref _itemDefines, _itemDefines.Length - 1);
		}
		
		#region Unity function

		protected void Awake() {
			base.Awake();
			
			onCreate();
		}

		/// <summary>
		/// Order matters: input is handled before the cursor moves to its new line, hooks run
		/// before item colors refresh, and the on-screen button flags are cleared last so each one
		/// is read by exactly one executeInput.
		/// </summary>
		protected void Update() {
			executeInput();
			
			updateCursor();
			onUpdate();
			
			updateItem();
			
			updateVirtualButtonFlag();
		}

		protected void OnDestroy() {
			onDestroy();
		}

		#endregion

		#region Virtual function

		protected virtual void onCreate() { }

		protected virtual void onPostCreate(GameObject prefab) { }

		protected virtual void onUpdate() { }

		protected virtual void onDestroy() { }

		protected virtual void onInitializeItem(Item item, int index) { }

		protected virtual void onUpdateItem(Item item, int index) { }

		protected virtual void onSelectItem(Item item, int index) { }


		#endregion
		
		#region Local function
		
		/// <summary>
		/// Clamps into the item range; with no items the range collapses to 0.
		/// </summary>
		protected void setCursor(int index) {
			index = Mathf.Clamp(index, 0, Mathf.Max(_itemList.Count - 1, 0));
			_cursorIndex = index;
			updateCursor();
		}

		protected override void initializeParamater() {
			base.initializeParamater();
			
			if(_font == null) {
				_font = _defaultFont;
			}
			
			// At unit scale the cursor sits 48 units left of the label; updateCursor scales this
			// by the label's lossyScale.
			_cursorOffset = new Vector3(-48.0f, 0.0f, 0.0f);
		}
		
		protected override void createInstruction() {
			base.createInstruction();
			onChangeOpType();
		}
		
		/// <summary>
		/// Builds one Item per ItemDefine in array order, so item index equals define index. Each
		/// line's y is _topPositionY - (lineNumber + _itemTopLine) * 36; for example lineNumber 2
		/// with _itemTopLine 1 puts it 108 units below the top, so lineNumber, not array position,
		/// decides the row.
		/// </summary>
		protected override void createItems() {
			_cursorIndex = 0;
			_itemList = new List<Item>(_itemDefines.Length);
			for(int line = 0; line < _itemDefines.Length; ++line) {
				ItemDefine define = _itemDefines[line];
				
				Item item = new Item();
				item.define = define;
				item.state = (define.isSelectable) ? Item.State.Selectable : Item.State.Unselectable;

				float y = _topPositionY - ((define.lineNumber + _itemTopLine) * 36);

				MU3Text labelText = makeItemLabelText(define.hasValueField);
				labelText.text = define.label;
				labelText.name = (!string.IsNullOrEmpty(define.label)) ? define.label : "Label";
				labelText.transform.SetParent(this.transform, false);
				labelText.transform.position = new Vector3(_labelPositionX, y, 0.0f);
				item.labelText = labelText;
				
				MU3Text valueText = null;
				if(define.hasValueField) {
					valueText = makeItemValueText();
					valueText.name = "Value";
					valueText.text = string.Empty;
					// The value text is parented to the label, so it moves and is destroyed with
					// it.
					valueText.transform.SetParent(labelText.transform, false);
					valueText.transform.position = new Vector3(_valuePositionX, y, 0.0f);
				}
				item.valueText = valueText;
				
				_itemList.Add (item);
					
				// If several defines set isDefaultSelection, the last one wins.
				if(define.isDefaultSelection) {
					_cursorIndex = line;
				}
				
				onInitializeItem(item, line);
				
				//状態遷移はselectableまたはunselectableだけなのでstate更新の必要なし
				setStateColor(item);
			}
			
			// Only Select pages get a cursor; updateCursor does nothing while _cursorObjectRT is
			// null.
			if(_opType == OpType.Select) {
				var cursor = makeCursor();
				if(cursor != null) {
					_cursorObjectRT = cursor.transform;
					cursor.transform.SetParent(this.transform, false);
				}
			}

			makeButton();
		}

		private GameObject makeCursor() {
			var rt = makeText();
			if(rt != null) {
				RectTransform cursorRT = rt.transform as RectTransform;
				// Placed at _canvasSize until the next updateCursor moves it beside the selected
				// label.
				cursorRT.transform.position = _canvasSize;
				cursorRT.sizeDelta = new Vector2(32, 32);
				rt.text = "＞";
				rt.alignment = TextAnchor.UpperLeft;
				cursorRT.pivot = new Vector2(0.0f, 0.0f);
			}
			return rt.gameObject;
		}

		private void makeButton() {
			// All three buttons share this row, 116 units above _bottomPositionY, at x -260, -125
			// and 135.
			var buttonPositionY = _bottomPositionY + 36 + 80;
			var upButton = makeText();
			if(upButton != null) {
				GameObject go = new GameObject();
				Image image = go.AddComponent<Image>();
				image.color = Color.gray;
				RectTransform goRT = go.transform as RectTransform;
				goRT.transform.position = new Vector3(-260, buttonPositionY, 0);
				goRT.sizeDelta = new Vector2(130, 80);
				goRT.pivot = new Vector2(0.0f, 0.0f);
				
				upButton.text = "↑";
				upButton.alignment = TextAnchor.UpperLeft;
				 ((RectTransform)upButton.transform).sizeDelta = new Vector2(32, 32);
				((RectTransform)upButton.transform).pivot = new Vector2(0.5f, 0.5f);
				Button buttonComponent = go.gameObject.AddComponent<Button>();
				// The click only raises a flag; the move happens in the next executeInputSelect
				// through getTriggerPrev.
				System.Action onClickEvent = () => {
					_onUpButton = true;
				};
				buttonComponent.onClick.AddListener(onClickEvent.Invoke);
				
				upButton.transform.SetParent(go.transform, false);
				
				go.transform.SetParent(this.transform, false);
				
			}

			var downButton = makeText();
			if(downButton != null) {
				GameObject go = new GameObject();
				Image image = go.AddComponent<Image>();
				image.color = Color.gray;
				RectTransform goRT = go.transform as RectTransform;
				goRT.transform.position = new Vector3(-125, buttonPositionY, 0);
				goRT.sizeDelta = new Vector2(130, 80);
				goRT.pivot = new Vector2(0.0f, 0.0f);
				
				downButton.text = "↓";
				downButton.alignment = TextAnchor.UpperLeft;
				 ((RectTransform)downButton.transform).sizeDelta = new Vector2(32, 32);
				((RectTransform)downButton.transform).pivot = new Vector2(0.5f, 0.5f);
				Button buttonComponent = go.gameObject.AddComponent<Button>();
				System.Action onClickEvent = () => {
					_onDownButton = true;
				};
				buttonComponent.onClick.AddListener(onClickEvent.Invoke);
				
				downButton.transform.SetParent(go.transform, false);
				
				go.transform.SetParent(this.transform, false);
				
			}

			var decide = makeText();
			if(decide != null) {
				GameObject go = new GameObject();
				Image image = go.AddComponent<Image>();
				image.color = Color.gray;
				RectTransform goRT = go.transform as RectTransform;
				goRT.transform.position = new Vector3(135, buttonPositionY, 0);
				goRT.sizeDelta = new Vector2(130, 80);
				goRT.pivot = new Vector2(0.0f, 0.0f);
				
				decide.text = "決定";
				decide.alignment = TextAnchor.UpperLeft;
				 ((RectTransform)decide.transform).sizeDelta = new Vector2(64, 32);
				((RectTransform)decide.transform).pivot = new Vector2(0.5f, 0.5f);
				Button buttonComponent = go.gameObject.AddComponent<Button>();
				System.Action onClickEvent = () => {
					_onDecisionButton = true;
				};
				buttonComponent.onClick.AddListener(onClickEvent.Invoke);
				
				decide.transform.SetParent(go.transform, false);
				
				go.transform.SetParent(this.transform, false);
				
			}
			
			// Each entry is the gray button object holding the text, not the text itself, so
			// SetActive hides the whole button.
			_virtualButton = new GameObject[] {
				upButton.transform.parent.gameObject, downButton.transform.parent.gameObject, decide.transform.parent.gameObject
			};
			
			// Shows or hides the buttons to match _opType from the start.
			updateButton();
		}

		private void executeInput() {
			switch(_opType) {
			case OpType.Select:
				executeInputSelect();
				break;

			case OpType.TestExit:
				executeInputTestExit();
				break;
				
			case OpType.TestServiceExit:
				executeInputTestServiceExit();
				break;

			case OpType.TestContinue:
				executeInputTestContinue();
				break;

			case OpType.TestServiceAbort:
				executeInputTestServiceAbort();
				break;

			// UpDown pages share the TestExit handler, so only Decision has an effect.
			case OpType.UpDown:
				executeInputTestExit();
				break;

			case OpType.UpDownLeftRight:
				executeInputUpDownLeftRight();
				break;
			}
		}

		private void executeInputSelect() {
			int count = 0;
			// Prev, Next and Decision are checked in that order and only one acts per frame. Moves
			// wrap around and skip items whose isSelectable is false; count stops the loop after
			// Count steps, so a list with no selectable item still ends. Example: with three items
			// and item 1 unselectable, Next from 0 passes 1 and stops at 2; Prev from 0 wraps to
			// 2.
			if(getTriggerPrev()) {
				do {
					if(--_cursorIndex < 0) {
						_cursorIndex = _itemList.Count - 1;
					}
				} while(++count < _itemList.Count && _itemList[_cursorIndex].isSelectable == false);
			}
			else if(getTriggerNext()) {
				do {
					if(++_cursorIndex >= _itemList.Count) {
						_cursorIndex = 0;
					}
				} while(++count < _itemList.Count && _itemList[_cursorIndex].isSelectable == false);
			}
			else if(getTriggerDecision()) {
				Item item = _itemList[_cursorIndex];
				// Uses Unity's object-to-bool test, so an unassigned prefab falls through.
				// Priority: open the next page, then finish, then the onSelectItem hook.
				if((bool)(item.define.nextPagePrefab)) {
					makeChildAndSleep(item.define.nextPagePrefab);
				}
				else if(item.define.isFinishOnSelect) {
					finish(Result.GoBack);
				}
				else {
					onSelectItem(item, _cursorIndex);
				}
			}
		}
		
		private void executeInputTestExit() {
			if(getTriggerDecision()) {
				finish(Result.GoBack);
			}
		}
		
		/// <summary>
		/// A paged page: Next opens the following page in this one's place, Decision goes back.
		/// </summary>
		private void executeInputUpDownLeftRight() {
			if(getTriggerNext()) {
				if(_nextPagePrefab != null) {
					makeSiblingAndDie(_nextPagePrefab);
				}
			}
			else if(getTriggerDecision()) {
				finish(Result.GoBack);
			}
		}

		private void executeInputTestServiceExit() {
			// These modes use held state, not triggers, so the exit fires on any frame where both
			// buttons are down.
			if(input.getStateOn(TestModeButton.Test) && input.getStateOn(TestModeButton.Service)) {
				finish(Result.GoBack);
			}
		}
		
		private void executeInputTestContinue() {
			if(getTriggerDecision()) {
				if(_nextPagePrefab != null) {
					makeSiblingAndDie(_nextPagePrefab);
				}
			}
		}

		private void executeInputTestServiceAbort() {
			if(input.getStateOn(TestModeButton.Test) && input.getStateOn(TestModeButton.Service)) {
				finish(Result.GoBack);
			}
		}

		protected void makeChildAndSleep(GameObject prefab) {
			// The new page is instantiated under this page's transform parent, so in the hierarchy
			// it is a sibling and the parent link is logical only. onPostCreate runs before parent
			// is set, so input is not yet inherited there.
			TestModePage testModePage = Utility.Instantiate(prefab, this.transform.parent).GetComponent<TestModePage>();
			if(testModePage != null) {
				testModePage.onPostCreate(prefab);
				testModePage.parent = this;
				this.gameObject.SetActive(false);
			}
		}

		protected void makeSiblingAndDie(GameObject prefab) {
			TestModePage testModePage = Utility.Instantiate(prefab, this.transform.parent).GetComponent<TestModePage>();
			if(testModePage != null) {
				testModePage.onPostCreate(prefab);
				testModePage.parent = this.parent;
				// The replacement takes over this page's logical parent, so its finish returns
				// there as if this page had finished.
				GameObject.Destroy(this.gameObject);
			}
		}

		/// <summary>
		/// A child page reports to its parent and destroys itself; the top page leaves itself alive
		/// and calls onFinish. With neither, the result is dropped.
		/// </summary>
		protected void finish(Result result) {
			if(this.parent != null) {
				this.parent.onFinishChild(result);
				GameObject.Destroy(this.gameObject);
			}
			else if(this.onFinish != null) {
				this.onFinish(result);
			}
		}

		/// <summary>
		/// Each trigger is the hardware button edge OR'd with the matching on-screen button flag.
		/// </summary>
		private bool getTriggerPrev() {
			bool result = false;
			result |= input.getTriggerOn(TestModeButton.TestBackward);
			result |= this._onUpButton;
			return result;
		}

		private bool getTriggerNext() {
			bool result = false;
			result |= input.getTriggerOn(TestModeButton.TestForward);
			result |= this._onDownButton;
			return result;
		}

		private bool getTriggerDecision() {
			bool result = false;
			result |= input.getTriggerOn(TestModeButton.TestDecision);
			result |= this._onDecisionButton;
			return result;
		}
		
		private void updateCursor() {
			if(_cursorObjectRT != null) {
				var item = this._itemList[this._cursorIndex];
				if(item != null) {
					Vector3 scale = item.labelText.transform.lossyScale;
					// Scales _cursorOffset per axis by the label's lossyScale; for example, at
					// scale 0.5 the cursor sits 24 units left of the label.
					Vector3 offset2 = new Vector3(scale.x * _cursorOffset.x, scale.y * _cursorOffset.y, scale.z * _cursorOffset.z);
					_cursorObjectRT.position = item.labelText.transform.position + offset2; 
				}
			}
		}

		private void updateVirtualButtonFlag() {
			_onUpButton = false;
			_onDownButton = false;
			_onDecisionButton = false;
		}
		
		private void updateItem() {
			int line = 0;
			// Snapshots each item's state, lets onUpdateItem change it, and recolors only when it
			// changed.
			foreach(Item item in _itemList) {
				var state = item.state;
				
				onUpdateItem(item, line);
				
				if(state != item.state) {
					setStateColor(item);
				}
				
				line++;
			}
		}
		
		private void setStateColor(Item item) {
			// Selectable and Unselectable both draw white; UnselectableTemp is gray and
			// InvisibleTemp is transparent. valueText is checked because only lines with a value
			// field have one.
			switch(item.state) {
			case Item.State.Selectable:
				item.labelText.color = Color.white;
				if(item.valueText) { item.valueText.color = Color.white; }
				break;
			case Item.State.UnselectableTemp:
				item.labelText.color = Color.gray;
				if(item.valueText) { item.valueText.color = Color.gray; }
				break;
			case Item.State.InvisibleTemp:
				item.labelText.color = Color.clear;
				if(item.valueText) { item.valueText.color = Color.clear; }
				break;
			case Item.State.Unselectable:
				item.labelText.color = Color.white;
				if(item.valueText) { item.valueText.color = Color.white; }
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// Lets a page switch input mode at runtime; the instruction text and visible buttons
		/// follow.
		/// </summary>
		protected void changeOpType(OpType opType) {
			_opType = opType;
			onChangeOpType();
		}
		
		private void onChangeOpType() {
			string text = string.Empty;
			switch(_opType) {
			case OpType.Select:
				text = "サービスボタン　または「↓」「↑」で項目を選択し、\r\nテストボタン　または「決定」で項目を決定します";
				break;
			case OpType.TestExit:
				text = "テストボタン　または「決定」で終了します";
				break;
			case OpType.TestServiceExit:
				text = "テストボタンとサービスボタンを同時に押すと終了します";
				break;
			case OpType.TestContinue:
				text = "テストボタン　または「決定」で次のページに移動します";
				break;
			case OpType.TestServiceAbort:
				text = "テストボタンとサービスボタンを同時に押すと中断します";
				break;
			case OpType.UpDown:
				text = "テストボタン　または「決定」で終了します";
				break;
			case OpType.UpDownLeftRight:
				text = "サービスボタン　または「↓」で次のページに移動し、\r\nテストボタン　または「決定」で終了します";
				break;
			}
			// Any mode not listed, such as None, leaves the text empty.
			_instructionText.text = text;
			updateButton();
		}
		
		private void updateButton() {
			// Up is shown only for Select, Down for Select and UpDownLeftRight, and Decide for
			// each mode with a decision input; None and the two-button modes show no buttons.
			switch(_opType) {
			case OpType.Select:
				_virtualButton[(int)ButtonNum.Up].SetActive(true);
				_virtualButton[(int)ButtonNum.Down].SetActive(true);
				_virtualButton[(int)ButtonNum.Decide].SetActive(true);
				break;
			case OpType.TestExit:
			case OpType.TestContinue:
			case OpType.UpDown:
				_virtualButton[(int)ButtonNum.Up].SetActive(false);
				_virtualButton[(int)ButtonNum.Down].SetActive(false);
				_virtualButton[(int)ButtonNum.Decide].SetActive(true);
				break;
			case OpType.UpDownLeftRight:
				_virtualButton[(int)ButtonNum.Up].SetActive(false);
				_virtualButton[(int)ButtonNum.Down].SetActive(true);
				_virtualButton[(int)ButtonNum.Decide].SetActive(true);
				break;
			case OpType.None:
			case OpType.TestServiceExit:
			case OpType.TestServiceAbort:
				_virtualButton[(int)ButtonNum.Up].SetActive(false);
				_virtualButton[(int)ButtonNum.Down].SetActive(false);
				_virtualButton[(int)ButtonNum.Decide].SetActive(false);
				break;
			}
		}
		
		#endregion
	}
}
