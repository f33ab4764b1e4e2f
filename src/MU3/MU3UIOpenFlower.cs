/*
 * Plays a card cut-in. initialize spawns the awake-animation prefab behind this object's other
 * children and puts the card texture on its dummy card. It also fills the before and after level
 * and attack counters, optionally shows the skill text, and starts a sound effect and a character
 * voice. Update waits for the awake animator to reach Loop before triggering this object's In.
 * Once this object's Out state has finished, Update calls onFinish_ and destroys the object. skip
 * first fast-forwards both animators to Loop; a later skip call, with both at Loop, triggers Out
 * on both and stops the sounds. initialize must run before the first Update, because it assigns
 * animatorAwake_.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using CardMaker.Common;

using CardMaker.MU3.DataStudio;

namespace CardMaker.MU3
{
  /// <summary>
  /// 花咲くカットイン
  /// </summary>
  public class MU3UIOpenFlower : MonoBehaviour
  {
    [SerializeField] private Animator animator_ = null;
    [SerializeField] private MU3UICounter counterLevel_ = null;
    [SerializeField] private MU3UICounter counterMaxLevel_ = null;
    [SerializeField] private MU3UICounter counterAttack_ = null;
    [SerializeField] private MU3UICounter counterMaxAttack_ = null;
    [SerializeField] private MU3Text textSkillName_ = null;
    [SerializeField] private MU3Text textSkillDesc_ = null;
    [SerializeField] private MU3UIImageChanger imageChangerSkill_ = null;
    [SerializeField] private GameObject prefabAwake_ = null;

    /// <summary>
    /// State_Init waits for the awake animation; State_Proc waits for this object's Out to finish.
    /// </summary>
    private const int State_Init = 0;
    private const int State_Proc = 1;

    private int state_ = State_Init;
    /// <summary>
    /// Sound handles are kept so stopSound can cut them off when the cut-in is skipped.
    /// </summary>
    private CardMaker.Common.Sound.HandleInfo se_ = CardMaker.Common.Sound.HandleInfo.Invalid;
    private CardMaker.Common.Sound.HandleInfo voice_ = CardMaker.Common.Sound.HandleInfo.Invalid;
    private Animator animatorAwake_ = null;
    /// <summary>
    /// Invoked once, just before the object destroys itself.
    /// </summary>
    private Action onFinish_ = null;

    public MU3UIOpenFlower()
    {
    }

    public void initialize(CardData cardData, int ownCount, bool isChoKaika, bool enableChoKaika, Action onFinish)
    {
      this. onFinish_ = onFinish;
      GameObject awakeAnim = Utility.Instantiate(prefabAwake_, this.transform);
      Transform awakeAnimTransform = awakeAnim.transform;
      // The first sibling draws before its siblings, so the awake animation appears behind this
      // object's UI.
      awakeAnimTransform.SetAsFirstSibling();

      // The card texture is applied to the child named SWC_Dummy_Card, searched recursively.
      SurfboardCast cardHolder = Utility.findChildRecursive<SurfboardCast>(awakeAnimTransform, "SWC_Dummy_Card");
      Texture2D cardBoarder = MU3ResourceManager.loadCharaCardTexture(
        cardData.GetID(), DB.UiResourceKindID.Card, MU3ResourceManager.UIResourceSize.L);
      cardHolder.SetTexture(cardBoarder);
      animatorAwake_ = awakeAnim.GetComponentInChildren<Animator>();

      bool kaikaLevel;
      bool nextKaikaLevel;
      bool choKaikaPower;
      bool nextChoKaikaPower;
      // Selects the flags for the before and after values: already ChoKaika shows the maximum on
      // both sides; ChoKaika becoming available keeps the awakened level cap on both sides and
      // raises only the after side's attack; otherwise only the after side's level flag changes.
      if (isChoKaika) {
        kaikaLevel = nextKaikaLevel = true;
        choKaikaPower = nextChoKaikaPower = true;
      }
      else if (enableChoKaika) {
        kaikaLevel = nextKaikaLevel = true;
        choKaikaPower = false;
        nextChoKaikaPower = true;
      }
      else {
        kaikaLevel = false;
        nextKaikaLevel = true;
        choKaikaPower = nextChoKaikaPower = false;
      }
      // Both sides use the same ownCount, and only the flags differ. With isChoKaika the before
      // and after counters therefore show equal values.
      int maxLevel = MU3UserCard.calcMaxLevel(cardData.Rarity, ownCount, kaikaLevel);
      int maxAttack = MU3UserCard.calcLevelPower(cardData.LevelParam, maxLevel, choKaikaPower);
      int nextMaxLevel = MU3UserCard.calcMaxLevel(cardData.Rarity, ownCount, nextKaikaLevel);
      int nextMaxAttack = MU3UserCard.calcLevelPower(cardData.LevelParam, nextMaxLevel, nextChoKaikaPower);

      // The level counters are optional, tested with Unity's object truth check. The attack
      // counters are always written.
      if (counterLevel_) {
        counterLevel_.CounterAsInt = maxLevel;
      }
      if (counterMaxLevel_) {
        counterMaxLevel_.CounterAsInt = nextMaxLevel;
      }
      counterAttack_.CounterAsInt = maxAttack;
      counterMaxAttack_.CounterAsInt = nextMaxAttack;

      var context = CommonContext.Instance;
      // Action発動スキル（告知スキル）
      if (enableChoKaika && null != textSkillName_) {
        SkillData actionSkill = context.MU3DataManager.getSkill(cardData, enableChoKaika);
        if (actionSkill != null) {
          // The category is clamped to the last pattern. For example, category 9 with patternMax 6
          // gives pattern 5.
          imageChangerSkill_.patternNumber = Mathf.Min((int)actionSkill.CategoryIcon, imageChangerSkill_.patternMax - 1);
          textSkillName_.text = actionSkill.Name.str;
          textSkillDesc_.text = actionSkill.Info.str;
        }
        else {
          textSkillName_.text = string.Empty;
          textSkillDesc_.text = string.Empty;
        }
      }

      // The handles are stored so stopSound can stop both sounds.
      se_ = context.SoundManager.play(CardMaker.Common.Sound.SoundManager.Project.MU3, 230);
      voice_ = context.SoundManager.playCharaVoice(CardMaker.Common.Sound.SoundManager.Project.MU3, 104, cardData.CharaID.GetID());
    }

    public bool skip()
    {
      bool ret = false;
      // From In or Idle, this re-triggers In and runs forward to Loop.
      if (AnimatorState.stateEquals(animator_, MU3Static.AnimID_In) || AnimatorState.stateEquals(animator_, MU3Static.AnimID_Idle)) {
        ret = true;
        animator_.SetTrigger(MU3Static.AnimID_In);
        AnimatorState.skipUntil(animator_, MU3Static.AnimID_Loop);
      }

      if (AnimatorState.stateEquals(animatorAwake_, MU3Static.AnimID_In)) {
        ret = true;
        AnimatorState.skipUntil(animatorAwake_, MU3Static.AnimID_Loop);
      }

      // Returns after fast-forwarding, so Out is never triggered in the same call. Closing needs a
      // later skip once both animators sit in Loop.
      if (ret) {
        return ret;
      }

      // Loop再生が終了し、終了アニメーションが再生される瞬間
      if (AnimatorState.stateEquals(animator_, MU3Static.AnimID_Loop)
       && AnimatorState.stateEquals(animatorAwake_, MU3Static.AnimID_Loop)) {
        ret = true;
        animator_.SetTrigger(MU3Static.AnimID_Out);
        animatorAwake_.SetTrigger(MU3Static.AnimID_Out);
        // Sounds stop only on this skip path. A cut-in that ends on its own leaves them playing.
        stopSound();
      }

      return ret;
    }

    //--------------------------------------------------------
    private void Update()
    {
      switch (state_)
      {
      case State_Init:
        if (AnimatorState.stateEquals(animatorAwake_, MU3Static.AnimID_Loop)) {
          animator_.SetTrigger(MU3Static.AnimID_In);
          state_ = State_Proc;
        }
        break;
      case State_Proc:
        // End of the Out state at normalized time 1.0 is the finish condition.
        if (AnimatorState.isEnd(animator_, MU3Static.AnimID_Out, 1.0f)) {
          if (this.onFinish_ != null) {
            onFinish_();
          }
          // Destroying the root also removes the spawned awake-animation child.
          UnityEngine.Object.Destroy(gameObject);
        }
        break;
      }
    }

    private void stopSound()
    {
      var manager = CommonContext.Instance.SoundManager;
      manager.stop(se_);
      manager.stop(voice_);
      // Handles are reset to Invalid after stopping.
      se_ = voice_ = CardMaker.Common.Sound.HandleInfo.Invalid;
    }
  }
}
