// Stands in for the Unity engine's TextMeshPro package (TMPro): text components that keep their text and draw nothing.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : MaskableGraphic
	{
		[SerializeField] protected string m_text = "";

		public virtual string text { get { return m_text; } set { value = value ?? ""; if (m_text != value) { m_text = value; SetVerticesDirty(); SetLayoutDirty(); } } }
	}

	public class TextMeshProUGUI : TMP_Text { }
}
