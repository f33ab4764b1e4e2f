/*
 * Serializable settings for one test-menu line: row, label, selectability, value column and what
 * selecting it does.
 */
using UnityEngine;

namespace CardMaker.Common.TestMode {
	
	[System.Serializable]
	public class ItemDefine {
		public int lineNumber;
		public string label;
		public bool isSelectable;
		public bool hasValueField;
		public GameObject nextPagePrefab;
		public bool isFinishOnSelect;
		public bool isDefaultSelection;
	}
}
