/*
 * Draws a page indicator: a row of icons centred on this object plus a "current / total" label.
 * initialize stores the total and the icon-colouring callback, builds the icons when drawing is
 * enabled, then selects the current page. create reuses the icon array, grows it when it is too
 * small, positions the first total icons and hides the rest. setCurrent recolours each icon
 * through the callback and writes a 1-based label.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using TMPro;

using CardMaker.Common;

namespace CardMaker.MU3
{
  /// <summary>
  /// ページインデックス
  /// </summary>
  public class MU3UIPageIndex : MonoBehaviour
  {
    public static readonly Vector3 CardListBasePosition = new Vector3(0.0f, -500.0f, 0.0f);
    public const float IconYPosition = -29.37f;
    public static readonly Color Color_Active = Color.white;
    public static readonly Color Color_InActive = new Color(109.0f / 255.0f, 120.0f / 255.0f, 137.0f / 255.0f);

    /// <summary>
    /// When false, no icons are created and setCurrent only updates the label.
    /// </summary>
    private bool isDrawIcon_ = false;
    [SerializeField] private GameObject prefabPageIcon_ = null;
    [SerializeField] private TextMeshProUGUI textPage_ = null;
    [SerializeField] private float iconSize_ = 24.0f;
    [SerializeField] private float iconXStep_ = 32.0f;

    private int current_ = 0;
    private int total_ = 0;
    private Image[] icons_ = null;
    private SetIcon setIcon_ = null;

    public int Total
    {
      get { return this.total_; }
    }

    public int Page
    {
      get { return this.current_; }
      set { setCurrent(value); }
    }

    public float IconSize
    {
      get { return this.iconSize_; }
      set { this.iconSize_ = value; }
    }

    public void initialize(int current, int total, SetIcon func = null, bool isDrawIcon = true)
    {
      this.total_ = total;
      isDrawIcon_ = isDrawIcon;
      // Without a callback, the default colours the selected icon white and the others grey.
      this.setIcon_ = (func != null) ? func : MU3UIPageIndex.setIcon;
      if (isDrawIcon_) {
        create();
      }
      setCurrent(current);
    }

    private void create()
    {
      if (this.icons_ == null || this.icons_.Length < this.total_) {
        if (this.icons_ != null) {
          for (int i = 0; i < this.icons_.Length; ++i) {
            UnityEngine.Object.Destroy(this.icons_[i]);
          }
        }
        this.icons_ = new Image[this.total_];
      }

      // Centres the row. For example, with total 4 and step 32, x starts at -64+16=-48, giving
      // icons at -48, -16, 16 and 48. With total 3 the icons sit at -32, 0 and 32.
      float x = -iconXStep_ * (this.total_ >> 1);
      if ((this.total_ & 0x1) == 0) {
        x += iconXStep_ * 0.5f;
      }

      int loop;
      for (loop = 0; loop < this.total_; ++loop) {
        if (null == this.icons_[loop]) {
          this.icons_[loop] = Utility.Instantiate(prefabPageIcon_, this.transform).GetComponent<Image>();
        }
        else {
          this.icons_[loop].gameObject.SetActive(true);
        }
        this.icons_[loop].transform.localPosition = new Vector3(x, IconYPosition, 0);
        this.icons_[loop].GetComponent<RectTransform>().sizeDelta = new Vector2(IconSize, IconSize);
        x += iconXStep_;
      }

      // Surplus icons from an earlier, larger total are hidden rather than removed.
      for (; loop < this.icons_.Length; ++loop) {
        if (null == this.icons_[loop]) {
          continue;
        }
        this.icons_[loop].gameObject.SetActive(false);
      }
    }

    private void setCurrent(int current)
    {
      this.current_ = current;
      if (this.isDrawIcon_) {
        for (int i = 0; i < this.total_; ++i) {
          // Only the icon whose index equals current_ gets selected=true. current_ is not
          // range-checked.
          this.setIcon_(i == this.current_, icons_[i]);
        }
      }
      if (0 < this.total_) {
        // The label is 1-based: page 0 of 5 shows "1 / 5".
        this.textPage_.text = string.Format("{0} / {1}", (this.current_ + 1), this.total_);
      }
      else {
        textPage_.text = "0 / 0";
      }
    }

    /// <summary>
    /// Receives whether the icon is the current page and the icon's Image, letting callers style
    /// icons themselves.
    /// </summary>
    public delegate void SetIcon(bool selected, Image icon);

    private static void setIcon(bool selected, Image icon)
    {
      icon.color = selected ? MU3UIPageIndex.Color_Active : MU3UIPageIndex.Color_InActive;
    }
  }
}
