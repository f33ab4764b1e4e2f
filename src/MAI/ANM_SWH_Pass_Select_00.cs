/*
 * Shows one selectable pass card. Awake spawns the card sprite under the holder transform. setup
 * then fills in the credit pattern, bonus icons, title and click callbacks, or hides the entry
 * when the card type gives a negative credit. updateSelectState is called with the selected order
 * id and picks an animator trigger. A flag separates a first selection from a repeated one.
 */
using UnityEngine;
using CardMaker.MAI.MaiStudio;

using CardMaker.Common;

namespace CardMaker.MAI
{
    public class ANM_SWH_Pass_Select_00 : MonoBehaviour
    {
        [SerializeField]
        Transform transCard_;

        [SerializeField]
        GameObject prefabCardS_;

        [SerializeField]
        MU3UIImageChanger ptnCredit_;
        [SerializeField]
        MU3UIImageChanger ptnMapBonusIcon_;
        [SerializeField]
        GameObject goMasterRelease_;
        [SerializeField]
        GameObject goRatingMusic_;
        [SerializeField]
        Animator animator_;

        [SerializeField]
        MU3Text textPassName_;

        /// <summary>
        /// Set once in Awake, so CardSRef is only usable after this object has awoken.
        /// </summary>
        MAIUICardS cardSRef_;
        public MAIUICardS CardSRef { get { return cardSRef_; } }

        bool isSelected_ = false;

        void Awake()
        {
            Utility.disableImageComponent(transCard_);
            cardSRef_ = Utility.Instantiate(prefabCardS_, transCard_).
                GetComponent<MAIUICardS>();
        }

        public void setup(int charaId, CardTypeName.Table cardType, int orderId,
            System.Action<int> onClick, System.Action<int> onDoubleClick, System.Action<int> onHold)
        {
            int credit = MAIStudioHelper.getCredit(cardType);

            // A negative credit hides the entry and returns early, leaving the card sprite and
            // title unchanged.
            if(credit < 0)
            {
                gameObject.gameObject.SetActive(false);
                return;
            }
            
            // The pattern index is zero-based, so a credit of 1 selects pattern 0.
            ptnCredit_.patternNumber = credit -1;
            UI_CMA_CardData_00.updateCardEffIcon(cardType, ptnMapBonusIcon_, goMasterRelease_, goRatingMusic_);

            gameObject.SetActive(true);
            CardSRef.setupNewSprite(charaId, cardType, orderId, onClick, onDoubleClick, onHold);
            textPassName_.text = MAIDataManager.GetInstance().getCardTypeData(cardType).title;
        }

        public void setHoloMask(Texture2D texture)
        {
            CardSRef.setHoloMask(texture);
        }

        public void disableAll()
        {
            CardSRef.disableAll();
            gameObject.SetActive(false);
        }

        public void updateSelectState(int orderId)
        {
            if (orderId == CardSRef.OrderId)
            {
                // A first selection plays In0, and selecting an already selected card plays In1.
                if(!isSelected_)
                    setAnimatorTrigger(MAIStatic.AnimID_In0);
                else
                    setAnimatorTrigger(MAIStatic.AnimID_In1);

                isSelected_ = true;
            }
            else
            {
                // Any other order id plays Loop and clears the flag, so the next selection starts
                // again with In0.
                setAnimatorTrigger(MAIStatic.AnimID_Loop);
                isSelected_ = false;
            }
        }

        void setAnimatorTrigger(int id)
        {
            // Triggers are dropped while the entry is hidden, for example after setup got a
            // negative credit or after disableAll.
            if (!gameObject.activeSelf)
                return;

            animator_.SetTrigger(id);
        }
    }
}
