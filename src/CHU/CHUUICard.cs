/*
 * Displays one card slot and forwards its button gestures. set stores the card id and sprite and
 * hides the image when no sprite is given. For ids that StringID.IsValid accepts, set also asks
 * CHUContext whether the user has got or printed the card and shows the matching badge. Awake
 * wires the CHUUICardButton's click, double-click and hold events to private handlers, which pass
 * the stored id to callbacks registered through setDelegates. set resets the click and
 * double-click callbacks but leaves the hold callback, so setDelegates must run again after each
 * set.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using CardMaker.Common;
using CardMaker.CHU.ChuniStudio;

namespace CardMaker.CHU;

public class CHUUICard : MonoBehaviour
{
    public struct CardData
    {
        public int cardId_;
        public CardData(int cardId) { cardId_ = cardId; }
    }

    [SerializeField] Transform  transPickUpImage_ = null;
    [SerializeField] Transform  transPickUpText_ = null;
    [SerializeField] Image      cardImage_ = null;
    [SerializeField] CHUUICardButton button_ = null;
    [SerializeField] MU3UIImageChanger imageGetPrintedIcon_ = null;

    private int cardID_ = 0;
    private Action<int> onClick_ = null;
    private Action<int> onDoubleClick_ = null;
    private Action<int> onHold_ = null;

    public void set(int cardID, Sprite sprite)
    {
        cardID_ = cardID;
        onClick_ = null;
        onDoubleClick_ = null;

        // Clearing the sprite first means a null sprite never leaves the previous card's picture
        // behind.
        cardImage_.sprite = null;
        // Invalid ids still show a supplied sprite but skip the icon lookup, so the got/printed
        // badge keeps whatever state it already had.
        if (!StringID.IsValid(cardID)){
            if (null == sprite)
                cardImage_.enabled = false;
            else{
                cardImage_.enabled = true;
                cardImage_.sprite = sprite;
            }
            return;
        }

        if (null == sprite)
            cardImage_.enabled = false;
        else{
            cardImage_.enabled = true;
            cardImage_.sprite = sprite;
        }

        var ctx = CHUContext.Instance;
        // The lookup uses CHUContext.Instance and its current User, so both must be available
        // whenever a valid id is set.
        var icon = ctx.getCardIconByCardId(ctx.User, cardID_);
        setIcon(icon);
    }

    public void setDelegates(Action<int> onClick, Action<int> onDoubleClick, Action<int> onHold)
    {
        onClick_ = onClick;
        onDoubleClick_ = onDoubleClick;
        onHold_ = onHold;
    }

    public void setPickUpIcon(bool isPickUp)
    {
        transPickUpImage_.gameObject.SetActive(isPickUp);
        transPickUpText_.gameObject.SetActive(isPickUp);
    }

    public void clearDelegates()
    {
        onClick_ = null;
        onDoubleClick_ = null;
        onHold_ = null;
    }


    public int CardID => cardID_;

    /// <summary>
    /// Listeners are added once per object, so reusing a card only needs new delegates, not new
    /// listeners. The pick-up marks and the badge start hidden.
    /// </summary>
    private void Awake()
    {
        button_.onClick.AddListener(onClick);
        button_.onDoubleClick.AddListener(onDoubleClick);
        button_.onHold.AddListener(onHold);

        transPickUpImage_.gameObject.SetActive(false);
        transPickUpText_.gameObject.SetActive(false);
        imageGetPrintedIcon_.gameObject.SetActive(false);
    }

    private void onClick()
    {
        // With no callback registered, a press does nothing; the same holds for the double-click
        // and hold handlers below.
        if (null == onClick_) return;

        onClick_(cardID_);
    }

    private void onDoubleClick()
    {
        if (null == onDoubleClick_) return;

        onDoubleClick_(cardID_);
    }

    private void onHold()
    {
        if (null == onHold_) return;

        onHold_(cardID_);
    }

    /// <summary>
    /// Get shows badge pattern 0 and Printed shows pattern 1; any other icon value hides the badge.
    /// </summary>
    private void setIcon(CHUStatic.CardIcon iconType)
    {
        switch (iconType)
        {
        case CHUStatic.CardIcon.Get:
            imageGetPrintedIcon_.gameObject.SetActive(true);
            imageGetPrintedIcon_.patternNumber = 0;
            break;
        case CHUStatic.CardIcon.Printed:
            imageGetPrintedIcon_.gameObject.SetActive(true);
            imageGetPrintedIcon_.patternNumber = 1;
            break;
        default:
            imageGetPrintedIcon_.gameObject.SetActive(false);
            break;
        }
    }


}
