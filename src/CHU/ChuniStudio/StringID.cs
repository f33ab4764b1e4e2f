/*
 * Read-only string ID for the model side. It is filled from the serialized StringID through Init
 * and judged valid when id is above InvalidID (-1). It takes part in AddPath traversal but adds
 * nothing there.
 */
namespace CardMaker.CHU.ChuniStudio
{
    // 文字列ID
    public class StringID : AccessorBase
    {
        // コンストラクタ。
        public StringID()
        {
            Clear();
        }

        // 無効IDを表す値。
        public const int InvalidID = -1;

        // ID。
        public int id { get; private set; }

        // 文字列。
        public string str { get; private set; }

        // 引き渡し用データ。
        public string data { get; private set; }

        // シリアライズデータから初期化する。
        public void Init(CardMaker.CHU.ChuniStudio.Serialize.StringID sz)
        {
            // Fields are copied one for one; a null sz throws NullReferenceException.
            id = sz.id;
            str = sz.str;
            data = sz.data;
        }

        // パスを追加する。何もしない。
        public override void AddPath(string parentPath) { }

        // 有効かどうかを判定する。
        public bool IsValid()
        {
            return IsValid(id);
        }

        // 外部指定ターゲットによるＩＤ有効判定。
        public static bool IsValid(int target)
        {
            bool valid = false;
            // For example, id 0 counts as valid, while the cleared default of -1 does not.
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
    }
}
