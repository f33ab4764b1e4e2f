/*
 * Shows a card's skill by looking it up in MU3DataManager for the given card and isChoKaika flag,
 * then setting the category icon, name and description. When no CommonContext exists or no skill
 * is found, only the texts are cleared.
 */
using UnityEngine;
using UnityEngine.UI;

using CardMaker.Common;
using CardMaker.MU3.DataStudio;

namespace CardMaker.MU3
{
  /// <summary>
  /// スキル表示
  /// </summary>
  public class MU3UISkill : MonoBehaviour
  {
    [SerializeField] private MU3UIImageChanger imageSkill_ = null;
    [SerializeField] private MU3Text textName_ = null;
    [SerializeField] private MU3Text textDesc_ = null;

    public MU3UISkill()
    {
    }

    public void initialize(CardData cardData, bool isChoKaika)
    {
      if (!ContextBase<CommonContext>.Exists) {
        setEmpty();
        return;
      }
      SkillData skill = ContextBase<CommonContext>.Instance.MU3DataManager.getSkill(cardData, isChoKaika);
      if (skill == null) {
        setEmpty();
        return;
      }
      // The category is clamped to the last available pattern so the image index stays in range.
      imageSkill_.patternNumber = Mathf.Min((int)skill.CategoryIcon, imageSkill_.patternMax-1);
      textName_.text = skill.Name.str;
      textDesc_.text = skill.Info.str;
    }

    /// <summary>
    /// Leaves the icon pattern as it was.
    /// </summary>
    private void setEmpty()
    {
      textName_.text = string.Empty;
      textDesc_.text = string.Empty;
    }

  }
}
