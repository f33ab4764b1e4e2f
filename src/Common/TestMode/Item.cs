namespace CardMaker.Common.TestMode
{
    /// <summary>
    /// One row of a page, built from its ItemDefine. Only a Selectable row takes the cursor; the
    /// Temp states are set while the page runs.
    /// </summary>
    public class Item : ItemText
    {
        public enum State
        {
            Selectable,
            Unselectable,
            UnselectableTemp,
            InvisibleTemp,
        }

        public ItemDefine define;
        public State state;

        public bool isSelectable
        {
            get { return state == State.Selectable; }
        }

        public void setState(State state)
        {
            this.state = state;
        }
    }
}
