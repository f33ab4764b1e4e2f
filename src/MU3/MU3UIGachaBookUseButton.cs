/*
 * Adds a toggle on top of a plain button, labelled with a book count. initialize installs
 * onClickInternal as the base OnClick and keeps the caller's callback separately. Each click flips
 * Checked, which writes sprite pattern 0 for checked and 1 for unchecked, then forwards the click.
 */
using UnityEngine;
using System;
using CardMaker.Common;

namespace CardMaker.MU3
{
  //--------------------------------------------------------------------------------------------------------------------//
  public class MU3UIGachaBookUseButton : MU3UIButton
  {
    //--------------------------------------------------------------------------------------------------------------------//
    public void initialize( int numBooks, Action<MU3UIButton> onClick )
    {
      var builder = CommonContext.Instance.StringBuilder;
      // The builder is shared, but the StringBuilder getter hands it back empty each time.
      textNumber_.text = builder.AppendFormat( "{0}", numBooks ).ToString();
      imageToggle_.patternNumber = 0;
      OnClick = onClickInternal;
      onClick_ = onClick;
    }

    public void update()
    {
      // Re-applies the sprite pattern from checked_ without changing it.
      imageToggle_.patternNumber = checked_ ? 0 : 1;
    }

    public bool Checked
    {
      get { return checked_; }
      set
      {
        checked_ = value;
        imageToggle_.patternNumber = checked_ ? 0 : 1;
      }
    }

    //--------------------------------------------------------------------------------------------------------------------//
    void onClickInternal( MU3UIButton button )
    {
      // Flips first, so the forwarded callback reads the new Checked value.
      Checked = !Checked;
      if( onClick_ != null )
      {
        onClick_( button );
      }
    }

    //--------------------------------------------------------------------------------------------------------------------//
    [SerializeField] MU3UIImageChanger imageToggle_;
    [SerializeField] MU3Text textNumber_;
    bool checked_;
    Action<MU3UIButton> onClick_;
  }
  //--------------------------------------------------------------------------------------------------------------------//
}
