namespace CardMaker.MAI.DB
{
    /// <summary>
    /// MAI用 ID定義
    /// textテーブルデータの単品
    /// </summary>
    public class TextTableRecord
    {
        public int EnumValue;
        public string EnumName;
        public string Text;
        /// <summary>
        /// Leaves EnumValue at 0 and both strings null.
        /// </summary>
        public TextTableRecord() { }
        public TextTableRecord(int EnumValue, string EnumName, string Text)
        {
            this.EnumValue = EnumValue;
            this.EnumName = EnumName;
            this.Text = Text;
        }
    }
}
