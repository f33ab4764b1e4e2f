/*
 * Extends the gacha button with an optional book-use toggle and a jewel-bonus label. For the
 * normal variant, initialize spawns a MU3UIGachaBookUseButton when the book's item has stock. Each
 * toggle click flips Checked and calls onClickUseButton, which syncs the button sprite, animator
 * state, effect and bonus badge with Checked. The select variant gets no toggle: it fixes title
 * pattern 4 and animator state 2 at 1, and hides the badge anchor.
 */
using UnityEngine;
using CardMaker.Common;
using System;

namespace CardMaker.MU3
{
  //--------------------------------------------------------------------------------------------------------------------//
  public class MU3UIGachaBookButton : MU3UIGachaButton
  {
    //--------------------------------------------------------------------------------------------------------------------//
    public void initialize( int number, MU3User.Book book, bool isSelectGachaButton = false )
    {
      initialize( number );
      book_ = book;
      isSelectGachaButton_ = isSelectGachaButton;
      // number indexes GachaAlmityBonus, so it must be a valid index there as well as for the base
      // sprite patterns.
      textJewelCount_.text = MU3Context.StringBuilder.AppendFormat( "オールマイティジュエル ×{0}", MU3Static.GachaAlmityBonus[number] ).ToString();
      imageButton_.patternNumber = isSelectGachaButton_ ? 1 : 0;
      if( !isSelectGachaButton_ )
      {
        // Without an item or with zero stock, no use button exists, so Checked stays false and
        // EnableUseButton does nothing.
        if( book_.item_ != null && 0 < book_.item_.Stock )
        {
          useButton_ = Utility.Instantiate<MU3UIGachaBookUseButton>( prefabBookUseButton_, transUse_ );
          useButton_.initialize( book_.item_.Stock, onClickUseButton );
        }

        effBase_.gameObject.SetActive( Checked );
      }
      else
      {
        ChangeImageTitlePattern( 4 );
        // OnEnable re-applies this state each time the object is enabled.
        animator_.SetInteger( MU3Static.AnimID_State2, 1 );
        transBonusdBadge_.gameObject.SetActive(false);
      }
    }

    /// <summary>
    /// Adds an SSR-fix node to the base badge logic. For an eleven-draw, the SSR-fix node shows
    /// when Checked is true and the SR-fix node otherwise; for example, Checked true gives SSR
    /// visible and SR hidden. All three named nodes must exist in the badge prefab.
    /// </summary>
    protected override void updateBonus( bool enable )
    {
      if( enable )
      {
        if( bonusBadge_ == null )
        {
          bonusBadge_ = Utility.Instantiate( prefabBonusBadge_, transBonusdBadge_ );
        }
        else
        {
          bonusBadge_.SetActive( true );
        }

        Transform transRoot = bonusBadge_.transform;
        Transform bonusCreditsFirst = Utility.findChildRecursive( transRoot, NodeName_BonusFirst );
        Transform bonusCreditsSRFix = Utility.findChildRecursive( transRoot, NodeName_BonusSRFix );
        Transform bonusCreditsSSRFix = Utility.findChildRecursive( transRoot, NodeName_BonusSSRFix );
        switch( type_ )
        {
          case Type.DrawFive:
          {
            bonusCreditsFirst.gameObject.SetActive( true );
            bonusCreditsSRFix.gameObject.SetActive( false );
            bonusCreditsSSRFix.gameObject.SetActive( false );
            break;
          }
          case Type.DrawEleven:
          {
            bool isChecked = Checked;
            bonusCreditsFirst.gameObject.SetActive( false );
            bonusCreditsSRFix.gameObject.SetActive( !isChecked );
            bonusCreditsSSRFix.gameObject.SetActive( isChecked );
            break;
          }
          default:
          {
            bonusCreditsFirst.gameObject.SetActive( false );
            bonusCreditsSRFix.gameObject.SetActive( false );
            bonusCreditsSSRFix.gameObject.SetActive( false );
            break;
          }
        }
      }
      else if( bonusBadge_ != null )
      {
        // Destroys the badge, so the next enable instantiates a fresh one.
        Utility.destroyGameObject( ref bonusBadge_ );
      }
    }

    public override void update( MU3Gacha gacha, MU3UserGacha userGacha, bool isNGPrint, bool isNGRoll )
    {
      base.update( gacha, userGacha, isNGPrint, isNGRoll );
      if( useButton_ != null )
      {
        useButton_.update();
      }
      // The use toggle follows this button's current Enable state.
      EnableUseButton = Enable;
      // Re-applies the visuals tied to Checked. When a use button exists, this ends with
      // updateBonus(true), so the badge shows whatever base.update chose.
      onClickUseButton( null );
    }

    public bool Checked
    {
      get { return useButton_ != null ? useButton_.Checked : false; }
    }

    public bool EnableUseButton
    {
      set
      {
        if( useButton_ != null )
        {
          useButton_.Enable = value;
        }
      }
    }

    //--------------------------------------------------------------------------------------------------------------------//

    protected new void Start()
    {
      // Calls the base Start so the badge anchor image is also disabled.
      base.Start();
      Utility.disableImageComponent( transUse_ );
    }

    //--------------------------------------------------------------------------------------------------------------------//
    void onClickUseButton( MU3UIButton button )
    {
      if( useButton_ != null )
      {
        imageButton_.patternNumber = Checked ? 1 : 0;
        animator_.SetInteger( MU3Static.AnimID_State2, Checked ? 1 : 0 );
        effBase_.gameObject.SetActive( Checked );
        updateBonus( true );
      }
    }

    /// <summary>
    /// Restores the select variant's animator state whenever the object is re-enabled.
    /// </summary>
    void OnEnable()
    {
      if( isSelectGachaButton_ ){
        animator_.SetInteger( MU3Static.AnimID_State2, 1 );
      }
    }

    //--------------------------------------------------------------------------------------------------------------------//
    [SerializeField] MU3Text textJewelCount_;
    [SerializeField] Transform transUse_;
    [SerializeField] GameObject prefabBookUseButton_;
    [SerializeField] MU3UIImageChanger imageButton_;
    [SerializeField] MU3UIMaskedImage effBase_;
    /// <summary>
    /// Stored by initialize but not read again in this class.
    /// </summary>
    MU3User.Book book_;
    MU3UIGachaBookUseButton useButton_;
    bool isSelectGachaButton_;
  }
}
