/*
 * Controls the footer bar through its animator. start activates the object and fires In0,
 * playAttention fires In1, and end clears both In triggers before firing Out. isInEnd reports
 * whether layer 0 is in the loop state. Start deactivates the object and turns off the print
 * button's image.
 */
using UnityEngine;
using UnityEngine.UI;
using CardMaker.Common;

namespace CardMaker.CHU;

public class CHUUIFooter : MonoBehaviour
{
    [SerializeField] Animator   animator_ = null;
    [SerializeField] Transform  transButtonPrint_ = null;

    [SerializeField] GameObject arrowLeft_ = null;
    [SerializeField] GameObject arrowRight_ = null;

    public void start()
    {
        gameObject.SetActive(true);
        animator_.SetTrigger(CHUStatic.AnimID_In0);
        // Clears any stale Out trigger so a pending exit does not fire right after the entry.
        animator_.ResetTrigger(CHUStatic.AnimID_Out);
    }

    public bool isInEnd()
    {
        // True only while animator layer 0 is in the loop state.
        return animator_.GetCurrentAnimatorStateInfo(0).shortNameHash == CHUStatic.AnimID_Loop;
    }

    public void end()
    {
        animator_.ResetTrigger(CHUStatic.AnimID_In0);
        animator_.ResetTrigger(CHUStatic.AnimID_In1);
        animator_.SetTrigger(CHUStatic.AnimID_Out);
    }

    public bool ShowArrowLeft {
        set { arrowLeft_.SetActive(value); }
    }

    public bool ShowArrowRight {
        set { arrowRight_.SetActive(value); }
    }

    public void playAttention()
    {
        animator_.SetTrigger(CHUStatic.AnimID_In1);
    }

    private void Start()
    {
        Utility.disableImageComponent(transButtonPrint_);
        gameObject.SetActive(false);
    }
}
