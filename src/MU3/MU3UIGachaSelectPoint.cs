/*
 * Shows a current/max point counter with a state that decides whether animations play and whether
 * the complete marker is shown. Initialize sets the counts, the state and Enable. Enable starts
 * false, so PlayAnimation plays only Idle until Initialize runs with a state other than Hide.
 */
using UnityEngine;
using CardMaker.Common;

namespace CardMaker.MU3
{
    public class MU3UIGachaSelectPoint : MonoBehaviour
    {
        public enum State
        {
            Display,
            Hide,
            Limit,
        }

        public enum AnimState
        {
            Idle,
            Loop,
            Max_Loop,
            Point_Up,
        }

        public struct SelectPoint
        {
            public State State_;
            public int CountCurrent_;
            public int CountMax_;

            public SelectPoint(State state, int CountCurrent,int CountMax)
            {
                this.State_ = state;
                this.CountCurrent_ = CountCurrent;
                this.CountMax_ = CountMax;
            }
        }
        public State Status { get; private set; }

        public bool Enable { get; private set; }

        public int Current { get; private set; }
        public int Max { get; private set; }

        [SerializeField]
        private Animator animator_ = null;
        [SerializeField]
        private MU3UICounter possession_ = null;
        [SerializeField]
        private MU3UICounter max_ = null;
        [SerializeField]
        private GameObject complete_ = null;

        /// <summary>
        /// A Max of 0 or less never counts as full. For example, 5/5 and 6/5 are full, but 3/0 is
        /// not.
        /// </summary>
        public bool IsFull()
        {
            bool limit = 0 < Max && Current >= Max;

            return limit;
        }

        /// <summary>
        /// Both setters update the on-screen counter and the cached value together, so Current and
        /// Max match what is displayed.
        /// </summary>
        public void SetCountCurrent(int value)
        {
            possession_.CounterAsInt = value;
            this.Current = value;
        }

        public void SetCountMax(int value)
        {
            max_.CounterAsInt = value;
            this.Max = value;
        }

        /// <summary>
        /// Plays the animator state whose name is the enum member's name, so the animator's state
        /// names must match the enum. When Enable is false, Idle plays instead.
        /// </summary>
        public void PlayAnimation(AnimState state)
        {
            var next = (Enable) ? state : AnimState.Idle;

            animator_.Play(next.ToString());
        }

        public void Initialize(SelectPoint selectPoint)
        {
            this.Status = selectPoint.State_;

            // テキスト情報を設定する
            SetCountCurrent(selectPoint.CountCurrent_);
            SetCountMax(selectPoint.CountMax_);

            // Only Hide turns animations off. Limit still animates and additionally shows the
            // complete marker when it exists.
            Enable = !(Status == State.Hide);
            if(complete_ != null)
            {
                var isLimited = (Status == State.Limit);
                complete_.SetActive(isLimited);
            }

        }

    }
}
