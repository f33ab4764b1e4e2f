/*
 * Base gacha button. initialize maps an index to a draw type and picks the matching sprite
 * patterns. update decides the bonus badge by type: none for one draw, a per-gacha context check
 * for five, always shown for eleven. It then enables the button only when neither print nor roll
 * is blocked, and shows a disabled notice whose pattern names the block. The badge is instantiated
 * on demand and destroyed when turned off.
 */
using UnityEngine;
using CardMaker.Common;
using System;

namespace CardMaker.MU3
{
    //--------------------------------------------------------------------------------------------------------------------//
    public class MU3UIGachaButton : MU3UIButton
    {
        //--------------------------------------------------------------------------------------------------------------------//
        public enum Type
        {
            /// <summary>
            /// Enum values equal the draw counts, which is why toDrawCount is a plain cast.
            /// </summary>
            DrawOne = 1,
            DrawFive = 5,
            DrawEleven = 11,
        }

        public const string NodeName_BonusFirst = "Null_FirstTime";
        public const string NodeName_BonusSRFix = "Null_SR1fix";
        public const string NodeName_BonusSSRFix = "NUL_SSR1fix";

        /// <summary>
        /// Maps 0 to DrawOne and 1 to DrawFive; every other number, including negatives, maps to
        /// DrawEleven. For example, 2 gives DrawEleven.
        /// </summary>
        public static Type toType(int number)
        {
            switch( number )
            {
                case 0: return Type.DrawOne;
                case 1: return Type.DrawFive;
                default: break;
            }
            return Type.DrawEleven;
        }

        public static int toDrawCount(Type type)
        {
            return (int)type;
        }

        //--------------------------------------------------------------------------------------------------------------------//
        public bool Disable
        {
            set
            {
                // Sets animator state 4 while disabled and 1 otherwise; the notice shows only
                // while disabled.
                disabledNotice_.SetActive( value );
                if( animator_ != null )
                {
                    animator_.SetInteger( CommonStatic.AnimID_State, value ? 4 : 1 );
                }
            }
        }

        //--------------------------------------------------------------------------------------------------------------------//
        protected virtual void updateBonus( bool enable )
        {
            // Both named nodes are looked up on every call, so the badge prefab must contain them.
            if( enable )
            {
                if( bonusBadge_ == null )
                {
                    // Created under transBonusdBadge_ on first enable; later enables reuse it
                    // unless it was destroyed.
                    bonusBadge_ = Utility.Instantiate( prefabBonusBadge_, transBonusdBadge_ );
                }
                else
                {
                    bonusBadge_.SetActive( true );
                }

                Transform transRoot = bonusBadge_.transform;
                Transform bonusCreditsFirst = Utility.findChildRecursive( transRoot, NodeName_BonusFirst );
                Transform bonusCreditsSRFix = Utility.findChildRecursive( transRoot, NodeName_BonusSRFix );
                switch( type_ )
                {
                    case Type.DrawFive:
                    {
                        bonusCreditsFirst.gameObject.SetActive( true );
                        bonusCreditsSRFix.gameObject.SetActive( false );
                        break;
                    }
                    case Type.DrawEleven:
                    {
                        bonusCreditsFirst.gameObject.SetActive( false );
                        bonusCreditsSRFix.gameObject.SetActive( true );
                        break;
                    }
                    default:
                    {
                        bonusCreditsFirst.gameObject.SetActive( false );
                        bonusCreditsSRFix.gameObject.SetActive( false );
                        break;
                    }
                }
            }
            else if( bonusBadge_ != null )
            {
                Utility.destroyGameObject( ref bonusBadge_ );
            }
        }

        public void initialize(int number)
        {
            type_ = toType( number );
            if( imageJewelCount_ != null )
            {
                // The raw index is used as the pattern number, so the image changers need patterns
                // 0, 1 and 2 for the three types.
                imageJewelCount_.patternNumber = number;
            }
            imageTitle_.patternNumber = number;
            imageCredits_.patternNumber = number;
        }

        public virtual void update(MU3Gacha gacha, MU3UserGacha userGacha, bool isNGPrint, bool isNGRoll)
        {
            switch( type_ )
            {
                case Type.DrawOne:
                {
                    updateBonus( false );
                }
                break;
                case Type.DrawFive:
                {
                    // The five-draw badge appears only when the context reports a roll-5 SR bonus
                    // for this gacha ID.
                    updateBonus( MU3Context.Instance.hasRoll5SRBonus( gacha.ID ) );
                }
                break;
                default:
                {
                    updateBonus( true );
                }
                break;
            }
            // The button is force-enabled only when neither print nor roll is blocked.
            bool e = !isNGPrint && !isNGRoll;
            ForceEnable = e;
            UpdateDisable( isNGPrint, isNGRoll );
        }

        public void ChangeImageTitlePattern( int value )
        {
            imageTitle_.patternNumber = value;
        }

        protected void Start()
        {
            Utility.disableImageComponent( transBonusdBadge_ );
        }

        private void UpdateDisable( bool isNGPrint, bool isNGRoll )
        {
            // b becomes 0 when print is blocked (with or without roll), 1 when only roll is
            // blocked, and -1 when neither is. For example, isNGPrint false and isNGRoll true
            // gives b = 1, so the button is disabled and the notice shows pattern 1.
            int b = -1;
            if( ( isNGPrint && isNGRoll ) || isNGPrint )
            {
                b = 0;
            }            
            else if( isNGRoll )
            {
                b = 1;
            }

            // Here disable is true when nothing is blocked, so Disable receives its negation.
            bool disable = b == -1;
            Disable = !disable;

            // With nothing blocked the notice is hidden and its pattern is left unchanged.
            if( disable ) return;
            MU3UIImageChanger imageChanger = disabledNotice_.GetComponent<MU3UIImageChanger>();
            if( imageChanger != null ) imageChanger.patternNumber = b;
        }

        //--------------------------------------------------------------------------------------------------------------------//
        [SerializeField] protected GameObject prefabBonusBadge_;
        [SerializeField] MU3UIImageChanger imageJewelCount_;
        [SerializeField] MU3UIImageChanger imageTitle_;
        [SerializeField] MU3UIImageChanger imageCredits_;
        [SerializeField] GameObject disabledNotice_;
        [SerializeField] protected Transform transBonusdBadge_;
        protected GameObject bonusBadge_;
        /// <summary>
        /// Stays DrawOne until initialize sets it.
        /// </summary>
        protected Type type_ = Type.DrawOne;
    }
}
