/*
 * Shows a card's limit-break result: counters for the current and next maximum level and attack,
 * and a row of star slots. initialize fills the counters from the previous and new owned counts,
 * lays out both star rows, then triggers In1 when attack rises and In0 otherwise. play is called
 * repeatedly: on its first call it reveals animation stars for the new range and triggers In1, and
 * later it lights the real stars in place of the animation images. skip jumps the star-in state
 * and applies the final star state at once. prevOwnCount_, nextOwnCount_ and limitBreak_ carry
 * progress between these calls.
 */
using UnityEngine;
using UnityEngine.UI;

using CardMaker.Common;

namespace CardMaker.MU3
{
  /// <summary>
  /// リミットブレイク
  /// </summary>
  public class MU3UILimitBreak : MonoBehaviour
  {
    [SerializeField] private Animator animator_ = null;
    [SerializeField] private MU3UICounter counterMaxLevel_ = null;
    [SerializeField] private MU3UICounter counterAttack_ = null;
    [SerializeField] private MU3UICounter counterNextMaxLevel_ = null;
    [SerializeField] private MU3UICounter counterNextAttack_ = null;
    /// <summary>
    /// Lit star slots, indexed from 0. The array must hold at least as many entries as the card's
    /// maximum owned count.
    /// </summary>
    [SerializeField] private MU3UIImageChanger[] imageLimitBreakStars_ = null;
    /// <summary>
    /// Animation copies of the stars. Their GameObjects stay active and only the graphic is
    /// toggled.
    /// </summary>
    [SerializeField] private MU3UIImageChanger[] imageLimitBreakStarsForAnimation_ = null;

    /// <summary>
    /// Compared with shortNameHash in play to tell whether the star-in animation is running.
    /// </summary>
    public static readonly int AnimationID_LimitBreakStarIn = Animator.StringToHash("LimitBreak_Star_in");

    /// <summary>
    /// Pattern indices passed to MU3UIImageChanger.patternNumber.
    /// </summary>
    private const int PatternBlank = 0;
    private const int PatternOn = 1;
    private const int PatternNext = 2;

    /// <summary>
    /// Stars already lit, which is the lower bound of the range still to animate.
    /// </summary>
    private int prevOwnCount_ = 0;
    private int nextOwnCount_ = 0;
    /// <summary>
    /// Stays 0 until play has started the star animation or skip has run.
    /// </summary>
    private int limitBreak_ = 0;

    public MU3UILimitBreak()
    {
    }

    public void skip(float deltaTime)
    {
      AnimatorState.skip(animator_, AnimationID_LimitBreakStarIn);
      // Only acts while stars remain to be added. Afterwards prev equals next, so play returns at
      // once.
      if (prevOwnCount_ < nextOwnCount_)
      {
        setOn(imageLimitBreakStars_, prevOwnCount_, nextOwnCount_, PatternOn);
        setImageOff(imageLimitBreakStarsForAnimation_, prevOwnCount_, nextOwnCount_);
        prevOwnCount_ = nextOwnCount_;
        limitBreak_ = 1;
      }
    }

    public void initialize(MU3GachaRollInfo.UserCardLog userCard)
    {
      DataStudio.CardData card = userCard.cardData_;
      this.prevOwnCount_ = userCard.prevOwnCount_;
      this.nextOwnCount_ = userCard.ownCount_;
      // The number of star slots the card can have. Slots past it are hidden in both rows.
      int ownCount = MU3UserCard.calcMaxOwnCount(card);
      DataStudio.RarityType rareType = card.Rarity;
      // Passes true only for a card that was owned before and has IsKaika set.
      bool enableChoKaika = 0 < this.prevOwnCount_ && userCard.IsKaika;
      int maxLevel = MU3UserCard.calcMaxLevel(rareType, this.prevOwnCount_, enableChoKaika);
      int maxAttack = MU3UserCard.calcLevelPower(card.LevelParam, maxLevel, userCard.IsChoKaika);
      int nextMaxLevel = maxLevel;
      int nextMaxAttack = maxAttack;
      if (0 < this.prevOwnCount_ || !userCard.IsKaika)
      {
        nextMaxLevel = MU3UserCard.calcMaxLevel(rareType, this.nextOwnCount_, userCard.IsKaika);
        nextMaxAttack = MU3UserCard.calcLevelPower(card.LevelParam, nextMaxLevel, userCard.IsChoKaika);
      }
      counterMaxLevel_.CounterAsInt = maxLevel;
      counterAttack_.CounterAsInt = maxAttack;
      counterNextMaxLevel_.CounterAsInt = nextMaxLevel;
      counterNextAttack_.CounterAsInt = nextMaxAttack;
      // A new card has all stars up to the new count lit at once. Example: prev=2, next=3,
      // ownCount=5 gives slots 0–1 lit, slots 2–4 blank, and slots from 5 hidden.
      int prev = (this.prevOwnCount_ <= 0) ? this.nextOwnCount_ : this.prevOwnCount_;

      setOn(imageLimitBreakStars_, 0, prev, PatternOn);
      setOn(imageLimitBreakStars_, prev, ownCount, PatternBlank);
      setOff(imageLimitBreakStars_, ownCount, imageLimitBreakStars_.Length);
      // Animation stars up to ownCount are kept active with their images hidden, ready for
      // setImageOn in play.
      setImageOff(imageLimitBreakStarsForAnimation_, 0, ownCount);
      setOff(imageLimitBreakStarsForAnimation_, ownCount, imageLimitBreakStarsForAnimation_.Length);

      int animId = (nextMaxAttack <= maxAttack) ? MU3Static.AnimID_In0 : MU3Static.AnimID_In1;
      this.animator_.SetTrigger(animId);
    }

    public void play()
    {
      // Returns when no stars are gained, including after the range has been committed.
      if (this.nextOwnCount_ <= this.prevOwnCount_) {
        return;
      }

      AnimatorStateInfo currentState = animator_.GetCurrentAnimatorStateInfo(0);
      // Outside the star-in state, the first pass starts the animation. A later pass commits the
      // lit stars and advances prevOwnCount_.
      if (AnimationID_LimitBreakStarIn != currentState.shortNameHash)
      {
        if (limitBreak_ <= 0)
        {
          setImageOn(imageLimitBreakStarsForAnimation_, this.prevOwnCount_, this.nextOwnCount_);
          animator_.SetTrigger(MU3Static.AnimID_In1);
          limitBreak_ = 1;
        }
        else
        {
          setOn(imageLimitBreakStars_, this.prevOwnCount_, this.nextOwnCount_, PatternOn);
          setImageOff(imageLimitBreakStarsForAnimation_, this.prevOwnCount_, this.nextOwnCount_);
          this.prevOwnCount_ = this.nextOwnCount_;
        }
      }
      else if (0.7f <= currentState.normalizedTime)
      {
        // From 70% of the star-in state, the lit stars replace the animation images. prevOwnCount_
        // is not advanced here, so this repeats on each call while the state lasts.
        setOn(imageLimitBreakStars_, this.prevOwnCount_, this.nextOwnCount_, PatternOn);
        setImageOff(imageLimitBreakStarsForAnimation_, this.prevOwnCount_, this.nextOwnCount_);
      }
    }

    /// <summary>
    /// Covers slots start through end-1. The range is empty when start &gt;= end.
    /// </summary>
    private void setOn(MU3UIImageChanger[] stars, int start, int end, int pattern)
    {
      for (int i = start; i < end; ++i)
      {
        stars[i].gameObject.SetActive(true);
        stars[i].patternNumber = pattern;
      }
    }

    private void setOff(MU3UIImageChanger[] stars, int start, int end)
    {
      for (int i = start; i < end; ++i)
      {
        stars[i].gameObject.SetActive(false);
      }
    }

    private void setImageOn(MU3UIImageChanger[] stars, int start, int end)
    {
      for (int i = start; i < end; ++i)
      {
        stars[i].gameObject.SetActive(true);
        stars[i].targetGraphic.enabled = true;
      }
    }

    /// <summary>
    /// Keeps the slot active but hides its graphic, so the object stays in place while invisible.
    /// </summary>
    private void setImageOff(MU3UIImageChanger[] stars, int start, int end)
    {
      for (int i = start; i < end; ++i)
      {
        stars[i].gameObject.SetActive(true);
        stars[i].targetGraphic.enabled = false;
      }
    }
  }
}
