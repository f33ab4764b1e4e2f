/*
 * Draws a page indicator with a row of page icons centred on this object and a "current / total"
 * label in an MU3Text. initialize stores the total, builds the icons, then selects the current
 * page. Unlike MU3UIPageIndex, it always draws icons, uses a fixed 32-unit step, and colours icons
 * directly with no callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using CardMaker.Common;

namespace CardMaker.MU3
{
  /// <summary>
  /// ページインデックス
  /// </summary>
  public class MU3UIPageIndex2 : MonoBehaviour
  {
    public static readonly Vector3 CardListBasePosition = new Vector3(0.0f, -500.0f, 0.0f);
    public static readonly Color Color_Active = Color.white;
    public static readonly Color Color_InActive = new Color(109.0f / 255.0f, 120.0f / 255.0f, 137.0f / 255.0f);
    public const float IconYPosition = -29.37f;
    public const float IconXStep = 32.0f;

    [SerializeField] private GameObject prefabPageIcon_ = null;
    [SerializeField] private MU3Text textPage_ = null;
    /// <summary>
    /// Applied as both the width and height of each icon's RectTransform in create.
    /// </summary>
    [SerializeField] private float iconSize_ = 34.0f;

    private int current_ = 0;
    private int total_ = 0;
    private Image[] icons_ = null;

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

    public void initialize(int current, int total)
    {
      this.total_ = total;
      create();
      setCurrent(current);
    }

    private void create()
    {
      // The array is reallocated only when it is shorter than total_. Otherwise existing icons are
      // reused.
      if (this.icons_ == null || this.icons_.Length < this.total_) {
        if (this.icons_ != null) {
          for (int i = 0; i < this.icons_.Length; ++i) {
            UnityEngine.Object.Destroy(this.icons_[i]);
          }
        }
        this.icons_ = new Image[this.total_];
      }

      // Centres the row. For example, with total 2, x starts at -32+16=-16, giving icons at -16
      // and 16.
      float x = -IconXStep * (this.total_ >> 1);
      if ((this.total_ & 0x1) == 0) {
        x += IconXStep * 0.5f;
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
        x += IconXStep;
      }

      // Icons beyond total_ are deactivated, not destroyed.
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
      for (int i = 0; i < this.total_; ++i) {
        // Relies on create having filled the first total_ icons. current_ is not range-checked.
        this.icons_[i].color = ((this.current_ == i) ? MU3UIPageIndex2.Color_Active : MU3UIPageIndex2.Color_InActive);
      }
      if (0 < this.total_) {
        // The label is 1-based, and a zero total shows "0 / 0".
        this.textPage_.text = string.Format("{0} / {1}", (this.current_ + 1), this.total_);
      }
      else {
        this.textPage_.text = "0 / 0";
      }
    }
  }
}
