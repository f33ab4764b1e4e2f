/*
 * Serializable string ID made of an integer id, a string and a carried data string. The explicit
 * cast turns it into the model StringID by calling that class's Init with this instance. Validity
 * means id is greater than InvalidID (-1).
 */
using System;

namespace CardMaker.CHU.ChuniStudio.Serialize
{
    // 文字列ID。
    [Serializable()]
    public class StringID
    {
        // コンストラクタ。
        public StringID()
        {
            // Clear sets id to -1 and both strings to empty, so a fresh instance reports invalid.
            Clear();
        }

        // 明示的キャストによる変換。
        public static explicit operator CardMaker.CHU.ChuniStudio.StringID(StringID sz)
        {
            CardMaker.CHU.ChuniStudio.StringID sid = new ChuniStudio.StringID();
            sid.Init(sz);
            return sid;
        }

        // 有効かどうかを判定する。
        public bool IsValid()
        {
            return IsValid(id);
        }

        // 外部指定ターゲットによるＩＤ有効判定。
        public static bool IsValid(int target)
        {
            // Only values above -1 pass. For example, 0 and 12 are valid, while -1 and -7 are not.
            bool valid = false;
            if (target > InvalidID)
            {
                valid = true;
            }

            return valid;
        }

        // 初期化。
        public void Clear()
        {
            id = InvalidID;
            str = string.Empty;
            data = string.Empty;
        }


        // 無効IDを表す値。
        public const int InvalidID = -1;

        // ID。
        public int id;

        // 文字列。
        public string str;

        // 引き渡し用データ。
        public string data;
    }

}
