/*
 * Sets up a game-selection title button. The game value picks the logo pattern. If the server is
 * reachable, the overlay is hidden and the click handler is wired; otherwise the unavailable
 * overlay shows, SEID is set to -1 and the animator goes to state 4.
 */
using System;

using UnityEngine;

namespace CardMaker.Common
{
    public class CommonTitleButton : MU3UIButton
    {
        [SerializeField]
        private MU3UIImageChanger logo_;
        [SerializeField]
        private GameObject unavailable_;

        public const int State_Unavalilable = 4;

        public void initialize(CommonStatic.Game game, bool isServerAlive, Action<MU3UIButton> onClick)
        {
            switch (game)
            {
                case CommonStatic.Game.Ongeki:
                    logo_.patternNumber = 2.0f;
                    break;
                case CommonStatic.Game.Chunithm:
                    logo_.patternNumber = 0.0f;
                    break;
                case CommonStatic.Game.Maimai:
                    logo_.patternNumber = 1.0f;
                    break;
            }

            // When the server is down OnClick is never assigned, so the caller's handler is not
            // attached.
            if (isServerAlive)
            {
                unavailable_.SetActive(false);
                OnClick = onClick;
            }
            else
            {
                unavailable_.SetActive(true);
                this.SEID = -1;
                animator_.SetInteger(AnimID_State, (int)State_Unavalilable);
            }
        }
    }
}
