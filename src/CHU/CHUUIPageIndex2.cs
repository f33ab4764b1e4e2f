/*
 * Same dot-and-text page indicator as CHUUIPageIndex, except that the label is an MU3Text and the
 * default icon size is 34. Dots sit at 32-unit steps centred on x = 0. The current page is drawn
 * in Color_Active and the rest in Color_InActive. Call initialize before touching Page, because it
 * builds the icon array that setCurrent indexes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using CardMaker.Common;

namespace CardMaker.CHU;

public class CHUUIPageIndex2 : MonoBehaviour
{
	[SerializeField] GameObject         prefabPageIcon_ = null;
	[SerializeField] MU3Text			textPage_ = null;
	[SerializeField] float				iconSize_ = 34;

	public static readonly Vector3  CardListBasePosition = new Vector3(0,-500,0);
	public const float				IconYPosition = -29.37f;
	public const float				IconXStep = 32;

	public static readonly Color    Color_Active	= Color.white;
	public static readonly Color    Color_InActive = new Color(0.42745098f, 0.47058824f, 0.53725490f);

	private int current_ = 0;
	private int total_ = 0;

	private Image[] icons_ = null;

	public int Total => total_;
	public int Page {
		get { return current_; }
		set { setCurrent(value); }
	}

	public float IconSize {
		get { return iconSize_; }
		set { iconSize_ = value; }
	}

	public void initialize(int current, int total)
	{
		total_ = total;
		create();
		setCurrent(current);
	}

	private void create()
    {
		// The array only grows. For example, going from 5 pages to 3 keeps the 5-slot array and
		// hides the last two slots.
		if (null == icons_ || icons_.Length < total_){
            if (null != icons_)
            {
                for (int i = 0; i < icons_.Length; ++i)
                    Destroy(icons_[i]);
            }
			icons_ = new Image[total_];
		}

        // An odd total puts the middle dot at 0, while an even total shifts the row by half a
        // step: a total of 2 gives -16 and 16.
        float baseX = -IconXStep * (total_ >> 1);
		if ((total_ & 1) == 0) baseX += IconXStep / 2;

		int i0 = 0;
        for (; i0 < total_; i0++)
        {
			// Existing dots are reactivated rather than recreated, and their position and size are
			// reapplied on each create.
			if (null == icons_[i0])
				icons_[i0] = Utility.Instantiate(prefabPageIcon_, transform).GetComponent<Image>();
			else
				icons_[i0].gameObject.SetActive(true);

			icons_[i0].transform.localPosition = new Vector3(baseX, IconYPosition, 0);
			icons_[i0].GetComponent<RectTransform>().sizeDelta = new Vector2(IconSize, IconSize);
			baseX += IconXStep;
        }

		// Any slot at or past the total is hidden.
		for (; i0 < icons_.Length; ++i0)
        {
			if (null == icons_[i0]) continue;
			icons_[i0].gameObject.SetActive(false);
        }
    }

    private void setCurrent(int current)
	{
		current_ = current;

        // A page outside 0 to total-1 leaves every dot inactive.
        for (int i = 0; i < total_; ++i) icons_[i].color = current_ == i? Color_Active : Color_InActive;

		// For example, Page = 2 with a total of 4 shows "3 / 4".
		textPage_.text = string.Format("{0} / {1}", current_ + 1, total_);
	}

}
