/*
 * Loads three fixed-size tables (game points, UI texts and timers) from binary files, with
 * built-in default tables used until a load succeeds. DBLoader supplies primitive readers over a
 * FileStream that share one static buffer and throw on short reads or bad string lengths. Each
 * *IDEnum class keeps a static records array indexed by the enum's integer value. Its loadFromFile
 * reads a count that must equal the table's fixed size, then each record's fields in a fixed
 * order, and swaps in the new array only after every record has parsed. Extension methods on the
 * ID enums range-check and look up entries by array index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CardMaker.CHU.DB
{
    /// <summary>
    /// Every reader consumes bytes from the stream's current position and decodes them in the
    /// machine's byte order through BitConverter, so callers must read fields in exactly the order
    /// they were written.
    /// </summary>
    public static class DBLoader
    {
        private const int TempBufSize = 4096;
        /// <summary>
        /// All readers share this one buffer. Each decodes its bytes before returning, and the next
        /// read overwrites them.
        /// </summary>
        private static byte[] _tempBuf = new byte[TempBufSize];

        public static int readS32(FileStream fs)
        {
            // A read that returns fewer than 4 bytes, such as at end of file, throws a plain
            // Exception, which the loadFromFile methods catch.
            if (fs.Read(_tempBuf, 0, 4) != 4) throw new Exception();
            return BitConverter.ToInt32(_tempBuf, 0);
        }

        public static long readS64(FileStream fs)
        {
            // Needs 8 bytes; anything fewer throws.
            if (fs.Read(_tempBuf, 0, 8) != 8) throw new Exception();
            return BitConverter.ToInt64(_tempBuf, 0);
        }

        public static uint readU32(FileStream fs)
        {
            // Same 4-byte rule as readS32, but the bits are read as unsigned.
            if (fs.Read(_tempBuf, 0, 4) != 4) throw new Exception();
            return BitConverter.ToUInt32(_tempBuf, 0);
        }

        public static float readF32(FileStream fs)
        {
            // The 4 bytes are reinterpreted as a single-precision float.
            if (fs.Read(_tempBuf, 0, 4) != 4) throw new Exception();
            return BitConverter.ToSingle(_tempBuf, 0);
        }

        /// <summary>
        /// Reads a 4-byte length prefix, then that many bytes of UTF-8 text.
        /// </summary>
        public static string readString(FileStream fs)
        {
            if (fs.Read(_tempBuf, 0, 4) != 4) throw new Exception();
            var len = BitConverter.ToInt32(_tempBuf, 0);
            // A zero length returns an empty string without reading further.
            if (len == 0)
                return string.Empty;
            // The length counts bytes, not characters, and must fit in the buffer. For example,
            // 4095 is accepted, while 4096 or any negative value throws. Multibyte text therefore
            // allows fewer than 4095 characters.
            if ((len <= 0) || (len >= TempBufSize)) throw new Exception();
            // A stream that ends before len bytes arrive throws, so a truncated string fails the
            // whole load.
            if (fs.Read(_tempBuf, 0, len) != len) throw new Exception();
            return Encoding.UTF8.GetString(_tempBuf, 0, len);
        }
    }
    #region GamePointTable
    /// <summary>
    /// One row of the game-point table: the stored value, its name and two upper limits.
    /// </summary>
    public class GamePointTableRecord
    {
        public int EnumValue;
        public string EnumName;
        public int DispMax;
        public int RealMax;

        /// <summary>
        /// Used by the loader, which fills the fields one at a time.
        /// </summary>
        public GamePointTableRecord()
        {

        }

        public GamePointTableRecord(int EnumValue, string EnumName, int DispMax, int RealMax)
        {
            this.EnumValue = EnumValue;
            this.EnumName = EnumName;
            this.DispMax = DispMax;
            this.RealMax = RealMax;
        }
    }

    /// <summary>
    /// Lookup and loading for the game-point table, accessed through GamePointID extension methods.
    /// </summary>
    public static class GamePointIDEnum
    {
        /// <summary>
        /// Built-in defaults, used when no file has been loaded or when every load has failed.
        /// </summary>
        private static GamePointTableRecord[] records = new GamePointTableRecord[] {
            new GamePointTableRecord(0, "MaxMedal", 999999, int.MaxValue),
            new GamePointTableRecord(1, "MaxSoul", 999999, 999999),
        };

        /// <summary>
        /// Returns false when the file is missing, the count is wrong or any read throws. In each
        /// of those cases records keeps its previous contents.
        /// </summary>
        public static bool loadFromFile(string filename)
        {
            if (!File.Exists(filename)) return false;
            using (var fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                try
                {
                    // The file starts with the record count.
                    var length = DBLoader.readS32(fs);
                    // Only a count of exactly 2 is accepted; returning here still disposes the
                    // stream through the using block.
                    if (length != 2) return false;
                    var tmp = new GamePointTableRecord[length];
                    for (var i = 0; i < length; ++i)
                    {
                        var rec = new GamePointTableRecord();
                        // Field order per record must match the file: value, name, display max,
                        // real max. The EnumValue read here is not checked against the record's
                        // position, and lookups index by position.
                        rec.EnumValue = DBLoader.readS32(fs);
                        rec.EnumName = DBLoader.readString(fs);
                        rec.DispMax = DBLoader.readS32(fs);
                        rec.RealMax = DBLoader.readS32(fs);
                        tmp[i] = rec;
                    }
                    // The table is replaced only after all records have parsed. Bytes after the
                    // last record are left unread.
                    records = tmp;
                }
                catch { return false; }
            }
            return true;
        }

        /// <summary>
        /// 実在するIDであるかを返却する
        /// </summary>
        public static bool isActive(this GamePointID self)
        {
            // Same range as isValid, but excludes the first ID (MaxMedal).
            return (((int)self >= 0) && ((int)self < (int)GamePointID.End) && (self != GamePointID.MaxMedal));
        }

        /// <summary>
        /// 有効なIDであるかを返却する
        /// プレイヤーが使用することができる番号か調べたいときには isActive() を使用する
        /// </summary>
        public static bool isValid(this GamePointID self)
        {
            // The range comes from the enum's End member, not from the length of the loaded
            // records.
            return (((int)self >= 0) && ((int)self < (int)GamePointID.End));
        }

        /// <summary>
        /// 不正なID値をクランプを行って返却する
        /// 有効でないIDの場合は先頭か末尾に補正される
        /// </summary>
        public static GamePointID getClampValue(this GamePointID self)
        {
            // Negative IDs snap to the first entry and IDs at or past the table length snap to the
            // last. With the 2-row table, -3 becomes MaxMedal and 7 becomes (GamePointID)1.
            if ((int)self < 0)
            {
                self = GamePointID.MaxMedal;
            }
            else if ((int)self >= getEnd())
            {
                self = (GamePointID)(getEnd() - 1);
            }
            return self;
        }


        /// <summary>
        /// 番号を終端を返却する
        /// </summary>
        public static int getEnd(this GamePointID self)
        {
            // Ignores self; the extension form only lets callers write id.getEnd().
            return GamePointIDEnum.getEnd();
        }

        /// <summary>
        /// 名前からIDを検索する
        /// </summary>
        public static GamePointID findID(string enumName)
        {
            // Linear scan over every ID, comparing names with ordinal, case-sensitive ==.
            for (var i = GamePointID.MaxMedal; i < GamePointID.End; ++i)
            {
                if (i.getEnumName() == enumName) return i;
            }
            // Returned when no loaded name matches, for example for a misspelled name.
            return GamePointID.Invalid;
        }

        /// <summary>
        /// 番号を終端を返却する
        /// </summary>
        public static int getEnd()
        {
            // This is the number of rows in the current table, not a value read from the enum.
            return records.Length;
        }

        /// <summary>
        /// 値を返却する
        /// </summary>
        public static int getEnumValue(this GamePointID self)
        {
            // Rows are found by position, so an out-of-range ID gets 0 instead of an
            // IndexOutOfRangeException.
            if (isValid(self))
            {
                return records[(int)self].EnumValue;
            }
            return 0;
        }

        /// <summary>
        /// 名前を返却する
        /// </summary>
        public static string getEnumName(this GamePointID self)
        {
            // An out-of-range ID gets an empty string.
            if (isValid(self))
            {
                return records[(int)self].EnumName;
            }
            return string.Empty;
        }

        /// <summary>
        /// 表示上限を返却する
        /// </summary>
        public static int getDispMax(this GamePointID self)
        {
            // An out-of-range ID gets 0.
            if (isValid(self))
            {
                return records[(int)self].DispMax;
            }
            return 0;
        }

        /// <summary>
        /// 実上限を返却する
        /// </summary>
        public static int getRealMax(this GamePointID self)
        {
            // An out-of-range ID gets 0.
            if (isValid(self))
            {
                return records[(int)self].RealMax;
            }
            return 0;
        }

        /// <summary>
        /// Every game-point ID in table order, for callers that iterate the IDs.
        /// </summary>
        public static GamePointID[] List = {
            GamePointID.MaxMedal,
            GamePointID.MaxSoul,
        };
    }
    #endregion
    #region TextTable

    /// <summary>
    /// One row of the text table: value, name and display text.
    /// </summary>
    public class TextTableRecord
    {
        public int EnumValue;
        public string EnumName;
        public string Text;

        /// <summary>
        /// Used by the loader, which fills the fields one at a time.
        /// </summary>
        public TextTableRecord()
        {

        }

        public TextTableRecord(int EnumValue, string EnumName, string Text)
        {
            this.EnumValue = EnumValue;
            this.EnumName = EnumName;
            this.Text = Text;
        }
    }

    /// <summary>
    /// Lookup and loading for the UI text table through TextID extension methods. It follows the
    /// same pattern as GamePointIDEnum.
    /// </summary>
    public static class TextIDEnum
    {
        /// <summary>
        /// Built-in default texts, 32 rows, used until a load succeeds.
        /// </summary>
        private static TextTableRecord[] records = new TextTableRecord[] {
            new TextTableRecord(0, "EndGame", "ゲームを終了します\nよろしいですか？"),
            new TextTableRecord(1, "EndGameTime", "ゲームを終了します"),
            new TextTableRecord(2, "ErrorAimeRead", "Aimeの読み込みに失敗しました"),
            new TextTableRecord(3, "ErrorAimeDBAccess", "サーバーとの通信に失敗しました\r\nログアウトします"),
            new TextTableRecord(4, "ErrorAime", "このAimeは使用できません"),
            new TextTableRecord(5, "ErrorPlayerData", "このAimeは使用できません\r\n「CHUNITHM」をプレイしてから\r\nご利用ください"),
            new TextTableRecord(6, "ErrorLogin", "このＡｉｍｅは 「CHUNITHM」 または「カードメイカー」に\r\n\nログイン中のため、\rご利用になれません"),
            new TextTableRecord(7, "Print", "このカードをプリントアウトします\nよろしいですか？"),
            new TextTableRecord(8, "PrintTime", "このカードをプリントアウトします"),
            new TextTableRecord(9, "PrintNoHolo", "ホロなしでプリントします\nよろしいですか？"),
            new TextTableRecord(10, "PrintNoHoloTime", "ホロなしでプリントします\n"),
            new TextTableRecord(11, "ErrorNetPrint", "ネットワークに接続されていません\nゲームを終了します\nプリント完了までお待ちください"),
            new TextTableRecord(12, "ComfirmHomePrint", "カードのプリントアウトには、１クレジット必要です\n\n「カード選択画面」に進みます\nよろしいですか？"),
            new TextTableRecord(13, "ErrorPrintSelectCommand", "SERVICEボタン：選択\nTESTボタン：\u3000\u3000決定"),
            new TextTableRecord(14, "ErrorPrintSelectMenu0", "復旧モードへ"),
            new TextTableRecord(15, "ErrorPrintSelectMenu1", "終了（復旧できません）"),
            new TextTableRecord(16, "ErrorPrintRestoreMenu", "TESTボタン：\u3000\u3000もどる"),
            new TextTableRecord(17, "ErrorPrintRestoreWait", "プリンターを準備しています\nしばらくお待ちください"),
            new TextTableRecord(18, "ErrorNetCHUServer", "CHUNITHMサーバーとの通信に失敗しました\r\n現在、CHUNITHMのコンテンツはご利用いただけません"),
            new TextTableRecord(19, "ErrorNetServer", "サーバーとの通信に失敗しました\r\nログアウトします"),
            new TextTableRecord(20, "ErrorNetServerShort", "サーバーとの通信に失敗しました"),
            new TextTableRecord(21, "ErrorNetServerWaitPrint", "サーバーとの通信に失敗しました\r\nログアウトします\r\nプリントが終わるまでお待ち下さい"),
            new TextTableRecord(22, "ErrorPrintTestMode", "\u3000\u3000現在プレイ中のゲームを破棄し、テストモードに進みます。\r\n\u3000\u3000ゲームに戻ることはできません。\r\n\u3000\u3000よろしいですか？"),
            new TextTableRecord(23, "ErrorPrintTestMenu0", "はい"),
            new TextTableRecord(24, "ErrorPrintTestMenu1", "いいえ"),
            new TextTableRecord(25, "ErrorVersionUserNew", "Aimeとカードメイカーのバージョンが異なるため\r\nログインできません"),
            new TextTableRecord(26, "ErrorVersionUserOld", "Aimeとカードメイカーのバージョンが異なるため\r\nログインできません\r\n\r\n最新バージョンのCHUNITHMでプレイしてください"),
            new TextTableRecord(27, "NoPrintAsk", "プリントアウトするカードはありません\r\nよろしいですか？"),
            new TextTableRecord(28, "NoPrintInfo", "プリントアウトするカードはありません"),
            new TextTableRecord(29, "RecoveryPrintInfo", "プリントされていないカードがあります\r\nプリントするか選択してください"),
            new TextTableRecord(30, "PrintWait", "プリント中です\r\nプリントが終了したらカードをお取りください"),
            new TextTableRecord(31, "RecoveryNoPrintInfo", "このカードはプリントアウトされません"),
        };

        /// <summary>
        /// Returns false on a missing file, a wrong count or any read error, leaving records
        /// unchanged.
        /// </summary>
        public static bool loadFromFile(string filename)
        {
            if (!File.Exists(filename)) return false;
            using (var fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                try
                {
                    var length = DBLoader.readS32(fs);
                    // Only a count of exactly 32 is accepted.
                    if (length != 32) return false;
                    var tmp = new TextTableRecord[length];
                    for (var i = 0; i < length; ++i)
                    {
                        var rec = new TextTableRecord();
                        // Each record is value, name, then text. Each string carries its own
                        // length prefix, capped at 4095 bytes.
                        rec.EnumValue = DBLoader.readS32(fs);
                        rec.EnumName = DBLoader.readString(fs);
                        rec.Text = DBLoader.readString(fs);
                        tmp[i] = rec;
                    }
                    // The new table takes effect only after all 32 rows are read.
                    records = tmp;
                }
                catch { return false; }
            }
            return true;
        }

        /// <summary>
        /// 実在するIDであるかを返却する
        /// </summary>
        public static bool isActive(this TextID self)
        {
            // Excludes the first ID (EndGame) from the valid range.
            return (((int)self >= 0) && ((int)self < (int)TextID.End) && (self != TextID.EndGame));
        }

        /// <summary>
        /// 有効なIDであるかを返却する
        /// プレイヤーが使用することができる番号か調べたいときには isActive() を使用する
        /// </summary>
        public static bool isValid(this TextID self)
        {
            // Bounded by TextID.End, not by records.Length.
            return (((int)self >= 0) && ((int)self < (int)TextID.End));
        }

        /// <summary>
        /// 不正なID値をクランプを行って返却する
        /// 有効でないIDの場合は先頭か末尾に補正される
        /// </summary>
        public static TextID getClampValue(this TextID self)
        {
            // Negative IDs become EndGame and IDs at or past the row count become the last row.
            // With 32 rows, 40 becomes (TextID)31.
            if ((int)self < 0)
            {
                self = TextID.EndGame;
            }
            else if ((int)self >= getEnd())
            {
                self = (TextID)(getEnd() - 1);
            }
            return self;
        }


        /// <summary>
        /// 番号を終端を返却する
        /// </summary>
        public static int getEnd(this TextID self)
        {
            return TextIDEnum.getEnd();
        }

        /// <summary>
        /// 名前からIDを検索する
        /// </summary>
        public static TextID findID(string enumName)
        {
            // Returns the first ID whose row name equals enumName, or TextID.Invalid.
            for (var i = TextID.EndGame; i < TextID.End; ++i)
            {
                if (i.getEnumName() == enumName) return i;
            }
            return TextID.Invalid;
        }

        /// <summary>
        /// 番号を終端を返却する
        /// </summary>
        public static int getEnd()
        {
            // The row count of the current table.
            return records.Length;
        }

        /// <summary>
        /// 値を返却する
        /// </summary>
        public static int getEnumValue(this TextID self)
        {
            // Index lookup by position; an out-of-range ID gets 0.
            if (isValid(self))
            {
                return records[(int)self].EnumValue;
            }
            return 0;
        }

        /// <summary>
        /// 名前を返却する
        /// </summary>
        public static string getEnumName(this TextID self)
        {
            if (isValid(self))
            {
                return records[(int)self].EnumName;
            }
            return string.Empty;
        }

        /// <summary>
        /// テキストを返却する
        /// </summary>
        public static string getText(this TextID self)
        {
            // An out-of-range ID gets an empty string instead of throwing.
            if (isValid(self))
            {
                return records[(int)self].Text;
            }
            return string.Empty;
        }

        /// <summary>
        /// All 32 text IDs in table order.
        /// </summary>
        public static TextID[] List = {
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
            TextID.ErrorNetCHUServer,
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
            TextID.RecoveryNoPrintInfo,
        };
    }
    #endregion
    #region TimerTable

    /// <summary>
    /// One row of the timer table: value, name and the time-limit number.
    /// </summary>
    public class TimerTableRecord
    {
        public int EnumValue;
        public string EnumName;
        public int Value;

        public TimerTableRecord()
        {

        }

        /// <summary>
        /// Builds a default row from the given value, name and time-limit number.
        /// </summary>
        public TimerTableRecord(int EnumValue, string EnumName, int Value)
        {
            this.EnumValue = EnumValue;
            this.EnumName = EnumName;
            this.Value = Value;
        }
    }

    /// <summary>
    /// Lookup and loading for the timer table through TimerID extension methods, in the same
    /// pattern as the other tables.
    /// </summary>
    public static class TimerIDEnum
    {
        /// <summary>
        /// Built-in defaults, 19 rows, used until a load succeeds.
        /// </summary>
        private static TimerTableRecord[] records = new TimerTableRecord[] {
            new TimerTableRecord(0, "Aime", 20),
            new TimerTableRecord(1, "Profile", 20),
            new TimerTableRecord(2, "Home", 60),
            new TimerTableRecord(3, "Print", 80),
            new TimerTableRecord(4, "Error", 10),
            new TimerTableRecord(5, "Confirm", 15),
            new TimerTableRecord(6, "GameEnd", 15),
            new TimerTableRecord(7, "Customize", 80),
            new TimerTableRecord(8, "CustomizeTimeout", 15),
            new TimerTableRecord(9, "Restore", 80),
            new TimerTableRecord(10, "GachaSelectPrint01", 30),
            new TimerTableRecord(11, "GachaSelectPrint05", 30),
            new TimerTableRecord(12, "GachaSelectPrint11", 60),
            new TimerTableRecord(13, "GachaSelectPrintTimeout", 10),
            new TimerTableRecord(14, "GachaCardGetTimeout", 30),
            new TimerTableRecord(15, "ErrorShort", 5),
            new TimerTableRecord(16, "RecoveryPrintInfo", 10),
            new TimerTableRecord(17, "RecoveryPrintAsk", 30),
            new TimerTableRecord(18, "RecoveryPrintFinish", 10),
        };

        /// <summary>
        /// Returns false on a missing file, a wrong count or any read error; the previous table
        /// then stays in place.
        /// </summary>
        public static bool loadFromFile(string filename)
        {
            if (!File.Exists(filename)) return false;
            using (var fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                try
                {
                    var length = DBLoader.readS32(fs);
                    // Only a count of exactly 19 is accepted.
                    if (length != 19) return false;
                    var tmp = new TimerTableRecord[length];
                    for (var i = 0; i < length; ++i)
                    {
                        var rec = new TimerTableRecord();
                        // Per record the file holds value, name, then the time-limit number, in
                        // that order.
                        rec.EnumValue = DBLoader.readS32(fs);
                        rec.EnumName = DBLoader.readString(fs);
                        rec.Value = DBLoader.readS32(fs);
                        tmp[i] = rec;
                    }
                    // The swap happens only after every row has parsed.
                    records = tmp;
                }
                catch { return false; }
            }
            return true;
        }

        /// <summary>
        /// 実在するIDであるかを返却する
        /// </summary>
        public static bool isActive(this TimerID self)
        {
            // Excludes the first ID (Aime).
            return (((int)self >= 0) && ((int)self < (int)TimerID.End) && (self != TimerID.Aime));
        }

        /// <summary>
        /// 有効なIDであるかを返却する
        /// プレイヤーが使用することができる番号か調べたいときには isActive() を使用する
        /// </summary>
        public static bool isValid(this TimerID self)
        {
            // Bounded by TimerID.End.
            return (((int)self >= 0) && ((int)self < (int)TimerID.End));
        }

        /// <summary>
        /// 不正なID値をクランプを行って返却する
        /// 有効でないIDの場合は先頭か末尾に補正される
        /// </summary>
        public static TimerID getClampValue(this TimerID self)
        {
            // Negative IDs become Aime and IDs at or past the row count become the last row. With
            // 19 rows, 25 becomes (TimerID)18.
            if ((int)self < 0)
            {
                self = TimerID.Aime;
            }
            else if ((int)self >= getEnd())
            {
                // The last valid index is the row count minus one.
                self = (TimerID)(getEnd() - 1);
            }
            return self;
        }


        /// <summary>
        /// 番号を終端を返却する
        /// </summary>
        public static int getEnd(this TimerID self)
        {
            return TimerIDEnum.getEnd();
        }

        /// <summary>
        /// 名前からIDを検索する
        /// </summary>
        public static TimerID findID(string enumName)
        {
            // Scans from Aime up to End and falls back to TimerID.Invalid when no name matches.
            for (var i = TimerID.Aime; i < TimerID.End; ++i)
            {
                if (i.getEnumName() == enumName) return i;
            }
            return TimerID.Invalid;
        }

        /// <summary>
        /// 番号を終端を返却する
        /// </summary>
        public static int getEnd()
        {
            // The row count of the current table.
            return records.Length;
        }

        /// <summary>
        /// 値を返却する
        /// </summary>
        public static int getEnumValue(this TimerID self)
        {
            // An out-of-range ID gets 0.
            if (isValid(self))
            {
                return records[(int)self].EnumValue;
            }
            return 0;
        }

        /// <summary>
        /// 名前を返却する
        /// </summary>
        public static string getEnumName(this TimerID self)
        {
            if (isValid(self))
            {
                return records[(int)self].EnumName;
            }
            return string.Empty;
        }

        /// <summary>
        /// 制限時間を返却する
        /// </summary>
        public static int getValue(this TimerID self)
        {
            // Returns the row's time-limit number, or 0 for an out-of-range ID. A caller cannot
            // tell that 0 from a stored 0.
            if (isValid(self))
            {
                return records[(int)self].Value;
            }
            return 0;
        }

        /// <summary>
        /// All 19 timer IDs in table order.
        /// </summary>
        public static TimerID[] List = {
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
        };
    }
    #endregion
}
