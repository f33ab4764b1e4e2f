/*
 * Keeps lookup tables that map TextID and TimerID values to their names and payloads: message
 * strings for texts and integers for timers. It also declares the record shape for UI resource
 * kinds. Each table class holds a records array indexed by the enum's integer value. loadFromFile
 * may swap in an array read from a binary file, but only when the file's record count equals the
 * current length. Extension methods on the enum check the range, clamp, look up by name, and fetch
 * fields, returning 0 or an empty string for out-of-range values.
 */
namespace CardMaker.MAI.DB
{
    /// <summary>
    /// maimai CardMaker用 ID定義
    /// textの列挙体
    /// 自動生成
    /// </summary>
    public static class TextIDEnum
    {
        /// <summary>
        /// maimai CardMaker用 ID定義
        /// textテーブルデータファイルをロードする
        /// </summary>
        public static bool loadFromFile(string filename)
        {
            // A missing file reports failure before anything is opened, so the current records
            // stay in place.
            if(System.IO.File.Exists(filename) == false)return false;

            // The stream is read-only, and the using block closes it on every exit path, including
            // the early returns inside the try.
            using(System.IO.FileStream fs = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                try
                {
                    // The file begins with a 32-bit record count, read through DBLoader before any
                    // record.
                    int count = DBLoader.readS32(fs);

                    // The count must equal the current table length, so a file can only replace
                    // entries, never add or drop them. This keeps every existing enum value a
                    // valid index. With the 36 built-in texts, a file declaring 35 or 37 records
                    // is rejected and nothing changes.
                    if(count != records.Length)return false;

                    // Records are collected in a scratch array first, so a read that fails partway
                    // leaves the live table untouched.
                    CardMaker.MAI.DB.TextTableRecord[] tmp = new TextTableRecord[count];
                    for(int i=0;i<count;++i)
                    {
                        CardMaker.MAI.DB.TextTableRecord record = new CardMaker.MAI.DB.TextTableRecord();
                        // Each record is stored as an int, then two strings (name, then text), and
                        // must be read in exactly this order. Its EnumValue comes from the file
                        // and is not checked against the loop index.
                        record.EnumValue = DBLoader.readS32(fs);
                        record.EnumName = DBLoader.readString(fs);
                        record.Text = DBLoader.readString(fs);
                        tmp[i] = record;
                    }
                    // The live array is replaced only after every record has been read.
                    records = tmp;
                }
                catch
                {
                    // Any exception thrown while reading turns into a false result, and records
                    // keeps its previous contents.
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Same range test as isValid, but EndGame is also reported inactive. For example, EndGame
        /// gives false, EndGameTime gives true, and (TextID)36 gives false with the 36 built-in
        /// records.
        /// </summary>
        public static bool isActive(this TextID self)
        {
            if((int)self < 0) return false;
            if((int)self >= records.Length) return false;
            if(self == TextID.EndGame) return false;
            return true;
        }
        /// <summary>
        /// True only for values from 0 to records.Length - 1. With the built-in table, 35 is valid
        /// and 36 is not.
        /// </summary>
        public static bool isValid(this TextID self)
        {
            if((int)self < 0) return false;
            if((int)self >= records.Length) return false;
            return true;
        }
        /// <summary>
        /// Negative values become EndGame, and values at or past getEnd() become the last index.
        /// With 36 records, (TextID)50 becomes (TextID)35 and (TextID)-3 becomes EndGame. In-range
        /// values are returned unchanged.
        /// </summary>
        public static TextID getClampValue(this TextID self)
        {
            if((int)self < 0)
            {
                self = TextID.EndGame;
            }else if((int)self >= getEnd())
            {
                self = (TextID)(getEnd() - 1);
            }
            return self;
        }
        /// <summary>
        /// Extension-method form of getEnd. The receiver is ignored, and the result is the current
        /// table length.
        /// </summary>
        public static int getEnd(this TextID self)
        {
            return getEnd();
        }
        /// <summary>
        /// Linear scan that starts at EndGame and compares each entry's name with ordinal string
        /// equality. It returns the first match, or TextID.Invalid when no name matches, including
        /// for a null argument.
        /// </summary>
        public static TextID findID(string enumName)
        {
            for(TextID i=TextID.EndGame;i<(TextID)records.Length;++i)
            {
                if(i.getEnumName() == enumName) return i;
            }
            return TextID.Invalid;
        }
        /// <summary>
        /// Reads the live array each time, so it reflects whichever table loadFromFile last
        /// installed.
        /// </summary>
        public static int getEnd() { return records.Length; }
        /// <summary>
        /// Returns the value stored in the record, which after a load comes from the file. Invalid
        /// IDs give 0, which cannot be told apart from a stored 0.
        /// </summary>
        public static int getEnumValue(this TextID self) { return isValid(self) ? records[(int)self].EnumValue : 0; }
        public static string getEnumName(this TextID self) { return isValid(self) ? records[(int)self].EnumName : string.Empty; }
        /// <summary>
        /// Texts are returned unformatted. Some contain a {0} placeholder, and line breaks appear
        /// as \n or \r\n.
        /// </summary>
        public static string getText(this TextID self) { return isValid(self) ? records[(int)self].Text : string.Empty; }
        /// <summary>
        /// Built-in default table. The array position is the lookup key, so entries must stay in
        /// the same order as the TextID integer values. In the shown entries, each record's first
        /// argument equals its position.
        /// </summary>
        static CardMaker.MAI.DB.TextTableRecord[] records = new TextTableRecord[]
        {
            new CardMaker.MAI.DB.TextTableRecord( 0, "EndGame", "ゲームを終了します\nよろしいですか？" ),
            new CardMaker.MAI.DB.TextTableRecord( 1, "EndGameTime", "ゲームを終了します" ),
            new CardMaker.MAI.DB.TextTableRecord( 2, "ErrorAimeRead", "Aimeの読み込みに失敗しました" ),
            new CardMaker.MAI.DB.TextTableRecord( 3, "ErrorAimeDBAccess", "サーバーとの通信に失敗しました\r\nログアウトします" ),
            new CardMaker.MAI.DB.TextTableRecord( 4, "ErrorAime", "このAimeは使用できません" ),
            new CardMaker.MAI.DB.TextTableRecord( 5, "ErrorPlayerData", "このAimeは使用できません\r\n「maimaiでらっくす」をプレイしてから\r\nご利用ください" ),
            new CardMaker.MAI.DB.TextTableRecord( 6, "ErrorLogin", "このＡｉｍｅは 「maimaiでらっくす」 または「カードメイカー」に\r\n\nログイン中のため、\rご利用になれません" ),
            new CardMaker.MAI.DB.TextTableRecord( 7, "Print", "このカードをプリントアウトします\nよろしいですか？" ),
            new CardMaker.MAI.DB.TextTableRecord( 8, "PrintTime", "このカードをプリントアウトします" ),
            new CardMaker.MAI.DB.TextTableRecord( 9, "PrintNoHolo", "ホロなしでプリントします\nよろしいですか？" ),
            new CardMaker.MAI.DB.TextTableRecord( 10, "PrintNoHoloTime", "ホロなしでプリントします\n" ),
            new CardMaker.MAI.DB.TextTableRecord( 11, "ErrorNetPrint", "ネットワークに接続されていません\nゲームを終了します\nプリント完了までお待ちください" ),
            new CardMaker.MAI.DB.TextTableRecord( 12, "ComfirmHomePrint", "カードのプリントアウトには、１クレジット必要です\n\n「カード選択画面」に進みます\nよろしいですか？" ),
            new CardMaker.MAI.DB.TextTableRecord( 13, "ErrorPrintSelectCommand", "SERVICEボタン：選択\nTESTボタン：　　決定" ),
            new CardMaker.MAI.DB.TextTableRecord( 14, "ErrorPrintSelectMenu0", "復旧モードへ" ),
            new CardMaker.MAI.DB.TextTableRecord( 15, "ErrorPrintSelectMenu1", "終了（復旧できません）" ),
            new CardMaker.MAI.DB.TextTableRecord( 16, "ErrorPrintRestoreMenu", "TESTボタン：　　もどる" ),
            new CardMaker.MAI.DB.TextTableRecord( 17, "ErrorPrintRestoreWait", "プリンターを準備しています\nしばらくお待ちください" ),
            new CardMaker.MAI.DB.TextTableRecord( 18, "ErrorNetMAIServer", "maimaiでらっくすサーバーとの通信に失敗しました\r\n現在、maimaiでらっくすのコンテンツはご利用いただけません" ),
            new CardMaker.MAI.DB.TextTableRecord( 19, "ErrorNetServer", "サーバーとの通信に失敗しました\r\nログアウトします" ),
            new CardMaker.MAI.DB.TextTableRecord( 20, "ErrorNetServerShort", "サーバーとの通信に失敗しました" ),
            new CardMaker.MAI.DB.TextTableRecord( 21, "ErrorNetServerWaitPrint", "サーバーとの通信に失敗しました\r\nログアウトします\r\nプリントが終わるまでお待ち下さい" ),
            new CardMaker.MAI.DB.TextTableRecord( 22, "ErrorPrintTestMode", "　　現在プレイ中のゲームを破棄し、テストモードに進みます。\r\n　　ゲームに戻ることはできません。\r\n　　よろしいですか？" ),
            new CardMaker.MAI.DB.TextTableRecord( 23, "ErrorPrintTestMenu0", "はい" ),
            new CardMaker.MAI.DB.TextTableRecord( 24, "ErrorPrintTestMenu1", "いいえ" ),
            new CardMaker.MAI.DB.TextTableRecord( 25, "ErrorVersionUserNew", "Aimeとカードメイカーのバージョンが異なるため\r\nログインできません" ),
            new CardMaker.MAI.DB.TextTableRecord( 26, "ErrorVersionUserOld", "Aimeとカードメイカーのバージョンが異なるため\r\nログインできません\r\n\r\n最新バージョンのmaimaiでらっくすでプレイしてください" ),
            new CardMaker.MAI.DB.TextTableRecord( 27, "NoPrintAsk", "プリントアウトするカードはありません\r\nよろしいですか？" ),
            new CardMaker.MAI.DB.TextTableRecord( 28, "NoPrintInfo", "プリントアウトするカードはありません" ),
            new CardMaker.MAI.DB.TextTableRecord( 29, "RecoveryPrintInfo", "プリントされていないカードがあるため\r\n再印刷を開始します。" ),
            new CardMaker.MAI.DB.TextTableRecord( 30, "PrintWait", "プリント中です\r\nプリントが終了したらカードをお取りください" ),
            new CardMaker.MAI.DB.TextTableRecord( 31, "InfoCardThisVersion", "※ブーストの効果は現在のバージョン {0} でしかご利用になれません。" ),
            new CardMaker.MAI.DB.TextTableRecord( 32, "SameCardEffectRest", "同じパスの効果がまだ{0}日残っています。重複した期間は繰越されません。" ),
            new CardMaker.MAI.DB.TextTableRecord( 33, "InfoRecoveryPrint", "印刷が完了していません 印刷を完了するには\r\n同じお店でカードメイカーにログインしてください。" ),
            new CardMaker.MAI.DB.TextTableRecord( 34, "InfoNoPrintableChara", "印刷可能なキャラクターがいません。" ),
            new CardMaker.MAI.DB.TextTableRecord( 35, "SellingCardEmpty", "販売されているカードがありません。" ),
        };
        /// <summary>
        /// Every TextID in table order, as a separate public array. loadFromFile never changes it.
        /// </summary>
        public static TextID[] List = new TextID[]
        {
            TextID.EndGame,
            TextID.EndGameTime,
            TextID.ErrorAimeRead,
            TextID.ErrorAimeDBAccess,
            TextID.ErrorAime,
            TextID.ErrorPlayerData,
            TextID.ErrorLogin,
            TextID.Print,
            TextID.PrintTime,
            TextID.PrintNoHolo,
            TextID.PrintNoHoloTime,
            TextID.ErrorNetPrint,
            TextID.ComfirmHomePrint,
            TextID.ErrorPrintSelectCommand,
            TextID.ErrorPrintSelectMenu0,
            TextID.ErrorPrintSelectMenu1,
            TextID.ErrorPrintRestoreMenu,
            TextID.ErrorPrintRestoreWait,
            TextID.ErrorNetMAIServer,
            TextID.ErrorNetServer,
            TextID.ErrorNetServerShort,
            TextID.ErrorNetServerWaitPrint,
            TextID.ErrorPrintTestMode,
            TextID.ErrorPrintTestMenu0,
            TextID.ErrorPrintTestMenu1,
            TextID.ErrorVersionUserNew,
            TextID.ErrorVersionUserOld,
            TextID.NoPrintAsk,
            TextID.NoPrintInfo,
            TextID.RecoveryPrintInfo,
            TextID.PrintWait,
            TextID.InfoCardThisVersion,
            TextID.SameCardEffectRest,
            TextID.InfoRecoveryPrint,
            TextID.InfoNoPrintableChara,
            TextID.SellingCardEmpty,
        };
    }

    /// <summary>
    /// maimai CardMaker用 ID定義
    /// timerテーブルデータの単品
    /// 自動生成
    /// </summary>
    public class TimerTableRecord
    {
        public int EnumValue;
        public string EnumName;
        /// <summary>
        /// Integer payload returned by getValue.
        /// </summary>
        public int Value;
        public TimerTableRecord() { }
        /// <summary>
        /// Copies the three arguments as given, with no validation.
        /// </summary>
        public TimerTableRecord(int EnumValue, string EnumName, int Value)
        {
            this.EnumValue = EnumValue;
            this.EnumName = EnumName;
            this.Value = Value;
        }
    }

    /// <summary>
    /// maimai CardMaker用 ID定義
    /// timerの列挙体
    /// 自動生成
    /// </summary>
    public static class TimerIDEnum
    {
        /// <summary>
        /// maimai CardMaker用 ID定義
        /// timerテーブルデータファイルをロードする
        /// </summary>
        public static bool loadFromFile(string filename)
        {
            // As with texts, a missing file fails early and keeps the current timer records.
            if(System.IO.File.Exists(filename) == false)return false;

            using(System.IO.FileStream fs = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                try
                {
                    int count = DBLoader.readS32(fs);

                    // The count must match the 23 built-in timers, or the load is rejected without
                    // changes.
                    if(count != records.Length)return false;

                    // Scratch array, so a failed read leaves the live table unchanged.
                    CardMaker.MAI.DB.TimerTableRecord[] tmp = new TimerTableRecord[count];
                    for(int i=0;i<count;++i)
                    {
                        CardMaker.MAI.DB.TimerTableRecord record = new CardMaker.MAI.DB.TimerTableRecord();
                        record.EnumValue = DBLoader.readS32(fs);
                        record.EnumName = DBLoader.readString(fs);
                        // Each timer record is an int, a string name, then an int value, read in
                        // that order.
                        record.Value = DBLoader.readS32(fs);
                        tmp[i] = record;
                    }
                    // The swap happens only after all records have been read.
                    records = tmp;
                }
                catch
                {
                    // Any read exception yields false, and the previous table stays active.
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Rejects out-of-range values and also Aime. For example, Aime gives false and Profile
        /// gives true.
        /// </summary>
        public static bool isActive(this TimerID self)
        {
            if((int)self < 0) return false;
            if((int)self >= records.Length) return false;
            if(self == TimerID.Aime) return false;
            return true;
        }
        /// <summary>
        /// True for 0 to records.Length - 1, which is 0 to 22 with the built-in table.
        /// </summary>
        public static bool isValid(this TimerID self)
        {
            if((int)self < 0) return false;
            if((int)self >= records.Length) return false;
            return true;
        }
        /// <summary>
        /// Negative values become Aime, and values at or above getEnd() become the last index. With
        /// 23 records, (TimerID)30 becomes (TimerID)22.
        /// </summary>
        public static TimerID getClampValue(this TimerID self)
        {
            if((int)self < 0)
            {
                self = TimerID.Aime;
            }else if((int)self >= getEnd())
            {
                self = (TimerID)(getEnd() - 1);
            }
            return self;
        }
        /// <summary>
        /// Ignores the receiver and returns the current table length.
        /// </summary>
        public static int getEnd(this TimerID self)
        {
            return getEnd();
        }
        /// <summary>
        /// Linear ordinal name search from Aime upward. It returns the first match, or
        /// TimerID.Invalid when there is none.
        /// </summary>
        public static TimerID findID(string enumName)
        {
            for(TimerID i=TimerID.Aime;i<(TimerID)records.Length;++i)
            {
                if(i.getEnumName() == enumName) return i;
            }
            return TimerID.Invalid;
        }
        public static int getEnd() { return records.Length; }
        /// <summary>
        /// Gives the record's stored EnumValue, or 0 when the ID is out of range.
        /// </summary>
        public static int getEnumValue(this TimerID self) { return isValid(self) ? records[(int)self].EnumValue : 0; }
        public static string getEnumName(this TimerID self) { return isValid(self) ? records[(int)self].EnumName : string.Empty; }
        /// <summary>
        /// Out-of-range IDs give 0, the same result as a record whose stored value is 0.
        /// </summary>
        public static int getValue(this TimerID self) { return isValid(self) ? records[(int)self].Value : 0; }
        /// <summary>
        /// Built-in timer defaults, indexed by position. Order must match the TimerID integer
        /// values, and each entry's first argument equals its index.
        /// </summary>
        static CardMaker.MAI.DB.TimerTableRecord[] records = new TimerTableRecord[]
        {
            new CardMaker.MAI.DB.TimerTableRecord( 0, "Aime", 20 ),
            new CardMaker.MAI.DB.TimerTableRecord( 1, "Profile", 20 ),
            new CardMaker.MAI.DB.TimerTableRecord( 2, "Home", 60 ),
            new CardMaker.MAI.DB.TimerTableRecord( 3, "Print", 80 ),
            new CardMaker.MAI.DB.TimerTableRecord( 4, "Error", 10 ),
            new CardMaker.MAI.DB.TimerTableRecord( 5, "Confirm", 15 ),
            new CardMaker.MAI.DB.TimerTableRecord( 6, "GameEnd", 15 ),
            new CardMaker.MAI.DB.TimerTableRecord( 7, "Customize", 80 ),
            new CardMaker.MAI.DB.TimerTableRecord( 8, "CustomizeTimeout", 15 ),
            new CardMaker.MAI.DB.TimerTableRecord( 9, "Restore", 80 ),
            new CardMaker.MAI.DB.TimerTableRecord( 10, "GachaSelectPrint01", 30 ),
            new CardMaker.MAI.DB.TimerTableRecord( 11, "GachaSelectPrint05", 30 ),
            new CardMaker.MAI.DB.TimerTableRecord( 12, "GachaSelectPrint11", 60 ),
            new CardMaker.MAI.DB.TimerTableRecord( 13, "GachaSelectPrintTimeout", 10 ),
            new CardMaker.MAI.DB.TimerTableRecord( 14, "GachaCardGetTimeout", 30 ),
            new CardMaker.MAI.DB.TimerTableRecord( 15, "ErrorShort", 5 ),
            new CardMaker.MAI.DB.TimerTableRecord( 16, "RecoveryPrintInfo", 15 ),
            new CardMaker.MAI.DB.TimerTableRecord( 17, "RecoveryPrintAsk", 30 ),
            new CardMaker.MAI.DB.TimerTableRecord( 18, "RecoveryPrintFinish", 10 ),
            new CardMaker.MAI.DB.TimerTableRecord( 19, "PrintReserved", 15 ),
            new CardMaker.MAI.DB.TimerTableRecord( 20, "RecoveryPrintReserved", 15 ),
            new CardMaker.MAI.DB.TimerTableRecord( 21, "InfoRecoveryPrint", 15 ),
            new CardMaker.MAI.DB.TimerTableRecord( 22, "InfoNoPrintableChara", 10 ),
        };
        /// <summary>
        /// Every TimerID in table order. It is independent of records, so a load does not alter it.
        /// </summary>
        public static TimerID[] List = new TimerID[]
        {
            TimerID.Aime,
            TimerID.Profile,
            TimerID.Home,
            TimerID.Print,
            TimerID.Error,
            TimerID.Confirm,
            TimerID.GameEnd,
            TimerID.Customize,
            TimerID.CustomizeTimeout,
            TimerID.Restore,
            TimerID.GachaSelectPrint01,
            TimerID.GachaSelectPrint05,
            TimerID.GachaSelectPrint11,
            TimerID.GachaSelectPrintTimeout,
            TimerID.GachaCardGetTimeout,
            TimerID.ErrorShort,
            TimerID.RecoveryPrintInfo,
            TimerID.RecoveryPrintAsk,
            TimerID.RecoveryPrintFinish,
            TimerID.PrintReserved,
            TimerID.RecoveryPrintReserved,
            TimerID.InfoRecoveryPrint,
            TimerID.InfoNoPrintableChara,
        };
    }

    /// <summary>
    /// maimai CardMaker用 ID定義
    /// uiResourceKindテーブルデータの単品
    /// 自動生成
    /// </summary>
    public class UiResourceKindTableRecord
    {
        /// <summary>
        /// Same leading pair as the other record types (integer value and name), followed by two
        /// strings.
        /// </summary>
        public int EnumValue;
        public string EnumName;
        public string FileName;
        public string DirName;
        public UiResourceKindTableRecord() { }
        /// <summary>
        /// Stores the four arguments unchanged, with no checks.
        /// </summary>
        public UiResourceKindTableRecord(int EnumValue, string EnumName, string FileName, string DirName)
        {
            this.EnumValue = EnumValue;
            this.EnumName = EnumName;
            this.FileName = FileName;
            this.DirName = DirName;
        }
    }
}
