using UnityEngine;
using UnityEngine.UI;

namespace CardMaker.Common
{
	/// <summary>
	/// A number shown in the Text of this object: Counter is shown rounded down, CounterAsInt as it is.
	/// </summary>
	public class MU3UICounter : MonoBehaviour
	{
		[SerializeField] private Text text_ = null;

		private float counter_;

		public float Counter
		{
			get { return counter_; }
			set { counter_ = value; show(Mathf.FloorToInt(value)); }
		}

		public int CounterAsInt
		{
			get { return (int)counter_; }
			set { counter_ = value; show(value); }
		}

		private void show(int value)
		{
			if (null == text_)
			{
				text_ = GetComponent<Text>();
			}
			if (null != text_)
			{
				text_.text = value.ToString();
			}
		}
	}
}
