/*
 * Shows one card or character enlarged and closes it on a click. Awake creates the card-data child
 * from the prefab under transCard_, scales it, and wires the button. initializeCard shows that
 * child, while initializeChara hides it and loads a large character texture into the Image on
 * transCard_. Update runs a small state machine: it stays in Init until the animator reaches its
 * loop state, then moves to Proc. After a click it enters End, waits for the out animation to
 * finish, calls the finish callback and destroys the whole object. Each initializer plays one
 * sound when opening, and the click plays another.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using CardMaker.Common;
using CardMaker.Common.Sound;

namespace CardMaker.CHU;

public class CHUUICardPreview : MonoBehaviour
{
    /// <summary>
    /// X and Y scale applied to the card-data child by setCardScale.
    /// </summary>
    private readonly static Vector2 CardScale = new(0.85833335f, 0.8366337f);

    [SerializeField] Animator       animator_ = null;
    [SerializeField] GameObject     prefabCardData_ = null;
    [SerializeField] Transform      transCard_ = null;
    [SerializeField] Transform      transNameBase_ = null;
    [SerializeField] Button         button_ = null;
    [SerializeField] MU3Text        charaName_ = null;

    /// <summary>
    /// Serialized, so a card id set in the editor is shown by Awake.
    /// </summary>
    [SerializeField] int cardID_ = 0;

    private const int State_Init = 0;
    private const int State_Proc = 1;
    private const int State_End = 2;

    private Action onFinish_ = null;
    /// <summary>
    /// Update does no work in Proc; clicks are accepted in both Init and Proc.
    /// </summary>
    private int state_ = State_Init;
    private UI_CCH_CardData_00 cardData_ = null;

    /// <summary>
    /// The animation trigger and callback are set before the context checks. When CommonContext is
    /// absent or the id cannot be shown, the preview still opens and closes; only the card content
    /// is skipped.
    /// </summary>
    public void initializeCard(int cardID, Action onFinish)
    {
        cardData_.gameObject.SetActive(true);
        // Hides transCard_'s own image so only the card-data child is visible.
        Utility.disableImageComponent(transCard_);

        cardID_ = cardID;
        animator_.SetTrigger(CHUStatic.AnimID_In);
        onFinish_ = onFinish;

        if (!ContextBase<CommonContext>.Exists) return;
        if (!UI_CCH_CardData_00.DispInfo.canSet(cardID_)) return;

        var dispInfo = new UI_CCH_CardData_00.DispInfo();
        dispInfo.clear(cardID_);
        cardData_.set(dispInfo);
        cardData_.setImage();

        // The character name and its base stay hidden for card previews.
        charaName_.gameObject.SetActive(false);
        transNameBase_.gameObject.SetActive(false);

        var context = ContextBase<CommonContext>.Instance;
        if (context)
        {
            context.SoundManager.play(SoundManager.Project.CHU, 27, 1, false, Priority.SE);
        }
    }

    /// <summary>
    /// If transCard_ has no Image, this returns before storing the id, setting the trigger or
    /// keeping the callback.
    /// </summary>
    public void initializeChara(int cardID, Action onFinish)
    {
        cardData_.gameObject.SetActive(false);

        var image = transCard_.GetComponent<Image>();
        if (null == image) return;
        image.enabled = true;

        cardID_ = cardID;
        animator_.SetTrigger(CHUStatic.AnimID_In);
        onFinish_ = onFinish;

        if (!ContextBase<CommonContext>.Exists) return;

        var charaTexture = CHUResourceManager.loadCharaCardTexture(cardID, CHUResourceManager.UIResourceSize.L);
        Sprite charaSprite = null;
        if (null != charaTexture)
        {
            charaTexture.filterMode = FilterMode.Bilinear;
            // The whole texture becomes the sprite, with its pivot at the centre.
            var rect = new Rect(0, 0, charaTexture.width, charaTexture.height);
            var pivot = new Vector2(0.5f, 0.5f);
            charaSprite = Utility.createSprite(charaTexture, rect, pivot);
            image.sprite = charaSprite;
        }

        var card = ContextBase<CommonContext>.Instance.CHUDataManager.getCard(cardID_);
        charaName_.text = card.charaName;

        var context = ContextBase<CommonContext>.Instance;
        if (context)
        {
            context.SoundManager.play(SoundManager.Project.CHU, 27, 1, false, Priority.SE);
        }
    }

    /// <summary>
    /// end(false) closes the preview as a click would and still calls the finish callback;
    /// end(true) drops the callback first, so it is never called.
    /// </summary>
    public void end(bool clearCallback)
    {
        if (clearCallback) onFinish_ = null;
        // Has no effect if the preview is already ending, because onClick returns in the End
        // state.
        onClick();
    }


    private void Awake()
    {
        // Caution!! カードの絵がデカいので隠します。
        Utility.disableImageComponent(transCard_);
        // The card-data child is created once per preview object; initializeCard and
        // initializeChara only reuse it.
        cardData_ = Utility.Instantiate(prefabCardData_, transCard_).GetComponentInChildren<UI_CCH_CardData_00>();
        setCardScale(cardData_.gameObject);

        button_.onClick.AddListener(onClick);
        if (!ContextBase<CommonContext>.Exists) return;
        if (!UI_CCH_CardData_00.DispInfo.canSet(cardID_)) return;

        var dispInfo = new UI_CCH_CardData_00.DispInfo();
        dispInfo.clear(cardID_);
        cardData_.set(dispInfo);
        cardData_.setImage();
    }

    private void Update()
    {
        switch (state_)
        {
        case State_Init:
            var aniStateInfo = animator_.GetCurrentAnimatorStateInfo(0);
            if (CHUStatic.AnimID_Loop == aniStateInfo.shortNameHash)
                state_ = State_Proc;
            break;

        case State_End:
            var aniStateInfo2 = animator_.GetCurrentAnimatorStateInfo(0);
            // Waits until the out state's normalized time reaches 1, one full play-through, before
            // calling back. Destroying the object means each preview instance is shown only once.
            if (CHUStatic.AnimID_Out == aniStateInfo2.shortNameHash && 1.0f <= aniStateInfo2.normalizedTime)
            {
                if (onFinish_ != null)
                    onFinish_();
                GameObject.Destroy(gameObject);
            }
            break;
        }
    }

    private void onClick()
    {
        // Guards against repeated clicks that would re-trigger the out animation and its sound.
        if (state_ == State_End) return;

        animator_.SetTrigger(CHUStatic.AnimID_Out);
        state_ = State_End;

        var context = ContextBase<CommonContext>.Instance;
        if (context)
        {
            ContextBase<CommonContext>.Instance.SoundManager.play(SoundManager.Project.CHU, 28, 1, false, Priority.SE);
        }
    }

    /// <summary>
    /// Only the X and Y scale come from CardScale; an object without a RectTransform is left
    /// unchanged.
    /// </summary>
    private void setCardScale(GameObject childObj)
    {
        var rectTransform = childObj.GetComponent<RectTransform>();
        if (rectTransform == null) return;
        rectTransform.localScale =
                new Vector3(CardScale.x,
                            CardScale.y,
                            rectTransform.localScale.y);
    }
}
