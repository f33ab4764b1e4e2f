/*
 * Builds and drives the header UI; it is a plain class, not a component. initialize must run
 * first. It puts the timer and print queue on the timer canvas, the user-data panel and the
 * game-over button on the system canvas, and the logo on the logo canvas, then loads the CHUNITHM
 * logo sprite and subscribes to the print queue. The game-over button's ForceEnable follows
 * whether the print queue reports all printing finished, and clicking the button calls the
 * OnGameEnd callback. The logo can be hidden two ways, through Out0 or Out1.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using CardMaker.Common;

namespace CardMaker.CHU;

public class CHUUIHeader
{
    /// <summary>
    /// Local position and scale given to the logo once it is created.
    /// </summary>
    public static readonly Vector3 LogoPosition = new Vector3(0, 285.8f, 0);
    public static readonly Vector3 LogoScale    = new Vector3(1, 1, 1);

    private GameObject      logo_ = null;
    private CHUPrintQueue   printQueue_ = null;
    private CHUUIUserData   userData_;
    private CommonTimer     timer_ = null;
    private MU3UIButton     buttonGameOver_;
    private Action          onGameEnd_ = null;
    private Image           buttonImage0_ = null;
    private Image           buttonImage1_ = null;

    public CHUPrintQueue PrintQueue => printQueue_;

    /// <summary>
    /// Visibility comes from the two button images found in initialize. Setting it toggles both,
    /// and reading it checks only the first.
    /// </summary>
    public bool DispGameOver {
        get { return buttonImage0_.enabled; }
        set {
            buttonImage0_.enabled = value;
            buttonImage1_.enabled = value;
        }
    }

    public bool EnableGameOver {
        get { return buttonGameOver_.ForceEnable; }
        set { buttonGameOver_.ForceEnable = value;  }
    }

    public Action OnGameEnd {
        set { onGameEnd_ = value; }
    }

    public void playGameEndClick()
    {
        // Plays only when the button's own GameObject is active.
        if (!buttonGameOver_.gameObject.activeSelf) return;
        buttonGameOver_.playClick();
    }

    public void initialize(
        GameObject  prefabLogo,
        GameObject  prefabUserData,
        GameObject  prefabTimer,
        GameObject  prefabGameOver,
        GameObject  prefabPrinting
        )
    {
        var timerCanvas = ContextBase<CommonContext>.Instance.ContextUI.getCanvas(CommonStatic.CanvasLayer.Timer);
        Transform timerParent = timerCanvas.transform;
        timer_ = Utility.Instantiate(prefabTimer, timerParent).GetComponent<CommonTimer>();

        var infoCanvas = ContextBase<CommonContext>.Instance.ContextUI.getCanvas(CommonStatic.CanvasLayer.System);
        Transform infoDataParent = infoCanvas.transform;
        userData_ = Utility.Instantiate(prefabUserData, infoDataParent).GetComponent<CHUUIUserData>();
        buttonGameOver_ = Utility.Instantiate(prefabGameOver, infoDataParent).GetComponent<MU3UIButton>();
        buttonGameOver_.OnClick = onClickGameOver;

        // The print queue shares the timer canvas.
        var printingParent = timerParent;
        printQueue_ = Utility.Instantiate(prefabPrinting, printingParent).GetComponent<CHUPrintQueue>();

        var logoCanvas = ContextBase<CommonContext>.Instance.ContextUI.getCanvas(CommonStatic.CanvasLayer.Logo);
        Transform logoParent = logoCanvas.transform;

        logo_ = Utility.Instantiate(prefabLogo, logoParent);

        var logoImage = Utility.findChildRecursive<Image>(logo_.transform, "Logo");
        logoImage.sprite = CommonResourceManager.loadLogo(CommonStatic.Game.Chunithm);

        var t = logo_.transform;
        // Moving the logo to the last sibling draws it above the other children of the logo
        // canvas.
        t.SetAsLastSibling();
        t.localPosition = LogoPosition;
        t.localScale = LogoScale;

        // Both state changes and network errors re-evaluate ForceEnable through the same handler.
        printQueue_.addOnStateChanged(onStateChanged);
        printQueue_.addOnNetworkError(onStateChanged);

        buttonImage0_ = Utility.findChildRecursive<Image>(buttonGameOver_.transform, "Bt_01");
        buttonImage1_ = Utility.findChildRecursive<Image>(buttonGameOver_.transform, "Eff_Bt");
        // The button starts invisible; its visibility and ForceEnable are set independently.
        DispGameOver = false;
    }

    public bool ShowUserData {
        set { userData_.Show = value; }
    }

    /// <summary>
    /// Only one logo trigger is left pending: showing fires In, hiding fires Out0, and the other
    /// two triggers are reset each time.
    /// </summary>
    public bool ShowLogo {
        set {
            var logoAnimator = logo_.GetComponent<Animator>();
            if (value)
            {
                logoAnimator.SetTrigger(CHUStatic.AnimID_In);
                logoAnimator.ResetTrigger(CHUStatic.AnimID_Out0);
                logoAnimator.ResetTrigger(CHUStatic.AnimID_Out1);
            }
            else
            {
                logoAnimator.SetTrigger(CHUStatic.AnimID_Out0);
                logoAnimator.ResetTrigger(CHUStatic.AnimID_In);
                logoAnimator.ResetTrigger(CHUStatic.AnimID_Out1);
            }
        }
    }
    /// <summary>
    /// Same as ShowLogo, except that hiding fires Out1 instead of Out0.
    /// </summary>
    public bool ShowLogoFastHide {
        set {
            var logoAnimator = logo_.GetComponent<Animator>();
            if (value)
            {
                logoAnimator.SetTrigger(CHUStatic.AnimID_In);
                logoAnimator.ResetTrigger(CHUStatic.AnimID_Out0);
                logoAnimator.ResetTrigger(CHUStatic.AnimID_Out1);
            }
            else
            {
                logoAnimator.SetTrigger(CHUStatic.AnimID_Out1);
                logoAnimator.ResetTrigger(CHUStatic.AnimID_In);
                logoAnimator.ResetTrigger(CHUStatic.AnimID_Out0);
            }
        }
    }

    public CommonTimer Timer => timer_;

    private void onStateChanged()
    {
        bool isEnd = printQueue_.IsPrintAllEnd;
        buttonGameOver_.ForceEnable = isEnd;
    }

    private void onClickGameOver(MU3UIButton button)
    {
        // With no OnGameEnd callback set, the click does nothing.
        if (null == onGameEnd_) return;
        onGameEnd_();
    }

}
