/*
 * Shows a before and an after count as text with digit grouping, so 12345 becomes "12,345" under a
 * culture that groups with commas; Awake starts both at 0.
 */
using UnityEngine;
using TMPro;

namespace CardMaker.CHU
{
  public class CHUUISoulOfStatue : MonoBehaviour
  {
    [SerializeField]
    private TMPro.TextMeshProUGUI textBeforeNumObj_;

    [SerializeField]
    private TMPro.TextMeshProUGUI textAfterNumObj_;

    private int beforeNum_;

    private int afterNum_;

    public void set(int breforNum, int afterNum)
    {
      beforeNum_ = breforNum;
      afterNum_ = afterNum;

      textBeforeNumObj_.text = toStringFormat(beforeNum_);
      textAfterNumObj_.text = toStringFormat(afterNum_);
    }

    private void Awake()
    {
      set(0, 0);
    }

    private string toStringFormat(int num)
    {
      return string.Format("{0:#,0}", num);
    }
  }

}
