/*
 * Fills a character info panel from a card: the attribute and rarity enum values are used directly
 * as image pattern numbers, the nickname comes from the card, and the character name is looked up
 * through the common data manager. If no character matches the card's character ID, the name text
 * is left blank.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using CardMaker.MU3.DataStudio;

namespace CardMaker.MU3
{
    public class MU3UICharaInfo : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI textName_ = null;
        [SerializeField]
        private Text textNickname_ = null;
        [SerializeField]
        private Common.MU3UIImageChanger imageAttribute_ = null;
        [SerializeField]
        private Common.MU3UIImageChanger imageRarity_ = null;

        public void initialize(CardData cardData)
        {
            imageAttribute_.patternNumber = (int)cardData.Attribute;
            imageRarity_.patternNumber = (int)cardData.Rarity;
            textNickname_.text = cardData.NickName;
            // Unlike the card preview, this reads the context instance without an Exists check.
            var chara = Common.ContextBase<Common.CommonContext>.Instance.MU3DataManager.getChara(cardData.CharaID.GetID());
            if (null == chara)
            {
                textName_.text = string.Empty;
            }
            else
            {
                textName_.text = chara.Name.str;
            }
        }
    }
}
