/*
 * Holds the UI resource kind table, one record per UiResourceKindID, and exposes it through
 * extension methods that index the records array by the enum's integer value. The built-in records
 * are used until loadFromFile succeeds and swaps in records read from a binary file. Each accessor
 * checks isValid first and returns 0 or an empty string outside the range, so the table length
 * from getEnd bounds every lookup.
 */
using System.IO;

namespace CardMaker.MAI.DB
{
    public static class UiResourceKindIDEnum
    {
        public static bool loadFromFile(string filename)
        {
            if (!File.Exists(filename)) { return false; }

            using (FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                try
                {
                    // The leading count must equal List.Length, so a file with a different number
                    // of entries is rejected before any record is read, and the table size never
                    // changes.
                    int size = DBLoader.readS32(fileStream);
                    if (size != List.Length) { return false; }

                    UiResourceKindTableRecord[] localRecords = new UiResourceKindTableRecord[size];

                    for (int i = 0; i < size; i++)
                    {
                        UiResourceKindTableRecord localRecord = new UiResourceKindTableRecord();
                        // The field order within each record is fixed: value, enum name, file
                        // name, directory name. Any read failure falls into the catch and returns
                        // false.
                        localRecord.EnumValue = DBLoader.readS32(fileStream);
                        localRecord.EnumName = DBLoader.readString(fileStream);
                        localRecord.FileName = DBLoader.readString(fileStream);
                        localRecord.DirName = DBLoader.readString(fileStream);

                        localRecords[i] = localRecord;
                    }

                    // The table is assigned only after every record has been read, so a failed
                    // load leaves the previous table intact.
                    records = localRecords;
                }
                catch
                {
                    return false;
                }
            }

            return true;

        }

        /// <summary>
        /// The FileName entries are composite format strings with indexed placeholders, and callers
        /// supply their arguments.
        /// </summary>
        private static UiResourceKindTableRecord[] records =
        {
            new UiResourceKindTableRecord(0, "CardBase", "UI_CardBase_{0:D7}_{2:D6}{3}", "CardBase"),
            new UiResourceKindTableRecord(1, "CardChara", "UI_CardChara_{1:D6}{3}", "CardChara"),
            new UiResourceKindTableRecord(2, "CardMask", "UI_CardCharaMask_{1:D6}{3}", "CardMask"),
        };

        /// <summary>
        /// 列挙型を配列にしています
        /// </summary>
        public static UiResourceKindID[] List =
        {
            UiResourceKindID.Begin,
            UiResourceKindID.CardChara,
            UiResourceKindID.CardMask,
        };

#pragma warning restore 1591

        /// 範囲内か無効値以外なら有効です
        public static bool isActive(this UiResourceKindID self) { return self >= UiResourceKindID.Begin && (int)self < getEnd() && self != UiResourceKindID.Begin; }
        /// 範囲内なら有効です
        public static bool isValid(this UiResourceKindID self) { return self >= UiResourceKindID.Begin && (int)self < getEnd(); }
        /// 有効な範囲内に丸める. 無効値なら先頭に丸める
        public static UiResourceKindID getClampValue(this UiResourceKindID self)
        {
            // Example: a value below Begin becomes Begin, and with three records a value of 5
            // becomes 2, the last index.
            if (self < UiResourceKindID.Begin) { self = UiResourceKindID.Begin; }
            else if ((int)self >= getEnd()) { self = (UiResourceKindID)(getEnd() - 1); }
            return self;
        }
        /// 並び順の最後尾. SelfはExtensions的に使うために引数にとってあるが、使われません
        public static int getEnd(this UiResourceKindID self) { return UiResourceKindIDEnum.getEnd(); }

        /// <summary>
        /// 文字列名からIDを検索します
        /// </summary>
        /// <param name="enumName">文字列名</param>
        public static UiResourceKindID findID(string enumName)
        {
            // This is a linear scan from Begin up to getEnd. The == operator compares strings
            // ordinally and case-sensitively, and the first match wins. Invalid is returned when
            // no name matches.
            for (var id = UiResourceKindID.Begin; (int)id < getEnd(); ++id)
            {
                if (getEnumName(id) == enumName) { return id; }
            }
            return UiResourceKindID.Invalid;
        }

        /// 並び順の最後尾
        public static int getEnd() { return records.Length; }

        /// 列挙型の値
        public static int getEnumValue(this UiResourceKindID self) { return isValid(self) ? records[(int)self].EnumValue : 0; }
        /// 文字列化した列挙型の名前
        public static string getEnumName(this UiResourceKindID self) { return isValid(self) ? records[(int)self].EnumName : string.Empty; }
        /// ファイル名
        public static string getFileName(this UiResourceKindID self) { return isValid(self) ? records[(int)self].FileName : string.Empty; }
        /// ディレクトリ名
        public static string getDirName(this UiResourceKindID self) { return isValid(self) ? records[(int)self].DirName : string.Empty; }
    }
}
