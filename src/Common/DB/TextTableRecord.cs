/*
 * Text table keyed by TextID, with 27 built-in records that loadFromFile can replace as a whole.
 * The binary file holds a count followed by, for each record, an S32 value, a name string and a
 * text string. The extension methods on TextID index the array by the ID's integer, so the i-th
 * record read becomes the entry for ID i whatever its EnumValue.
 */
using System;
using System.IO;
using UnityEngine;
using CardMaker;

namespace CardMaker.Common.DB {
/// <summary>
/// One row of the text table: a numeric value, a name used by findID, and the display text.
/// </summary>
public class TextTableRecord {
    //　EnumValue:レコード値
    public int EnumValue;
    //　EnumName
    public String EnumName;
    //　テキスト
    public String Text;

    public TextTableRecord() {}
    public TextTableRecord(int EnumValue, String EnumName, String Text)
    {
        this.EnumValue = EnumValue;
        this.EnumName = EnumName;
        this.Text = Text;
    }
	
}

public static class TextIDEnum {
    /// <summary>
    /// The position in this array must equal (int)TextID, since every lookup indexes it directly.
    /// </summary>
    private static TextTableRecord[] records = new TextTableRecord[] {
        new TextTableRecord(0, "EndGame", "ゲームを終了します\nよろしいですか？"),
        new TextTableRecord(1, "EndGameTime", "ゲームを終了します"),
        new TextTableRecord(2, "ErrorAimeRead", "Aimeの読み込みに失敗しました"),
        new TextTableRecord(3, "ErrorAimeDBAccess", "サーバーとの通信に失敗しました\nログアウトします"),
        new TextTableRecord(4, "ErrorAime", "このAimeは使用できません"),
        new TextTableRecord(5, "ErrorPlayerData", "このAimeは使用できません\n「オンゲキ」をプレイしてから\nご利用ください"),
        new TextTableRecord(6, "ErrorLogin", "このＡｉｍｅは 「オンゲキ」 または「カードメイカー」に\n\nログイン中のため、\nご利用になれません"),
        new TextTableRecord(7, "Print", "このカードをプリントアウトします\nよろしいですか？"),
        new TextTableRecord(8, "PrintTime", "このカードをプリントアウトします"),
        new TextTableRecord(9, "PrintNoHolo", "ホロなしでプリントします\nよろしいですか？"),
        new TextTableRecord(10, "PrintNoHoloTime", "ホロなしでプリントします\n"),
        new TextTableRecord(11, "ErrorNetPrint", "ネットワークに接続されていません\nゲームを終了します\nプリント完了までお待ちください"),
        new TextTableRecord(12, "ComfirmHomePrint", "カードのプリントアウトには、１クレジット必要です\n\n「カード選択画面」に進みます\nよろしいですか？"),
        new TextTableRecord(13, "ErrorPrintSelectCommand", "SERVICEボタン：選択\nTESTボタン：　　決定"),
        new TextTableRecord(14, "ErrorPrintSelectMenu0", "復旧モードへ"),
        new TextTableRecord(15, "ErrorPrintSelectMenu1", "終了（復旧できません）"),
        new TextTableRecord(16, "ErrorPrintRestoreMenu", "TESTボタン：　　もどる"),
        new TextTableRecord(17, "ErrorPrintRestoreWait", "プリンターを準備しています\nしばらくお待ちください"),
        new TextTableRecord(18, "ErrorNetMU3Server", "オンゲキサーバーとの通信に失敗しました\n現在、オンゲキのコンテンツはご利用いただけません"),
        new TextTableRecord(19, "ErrorNetServer", "サーバーとの通信に失敗しました\nログアウトします"),
        new TextTableRecord(20, "ErrorNetServerShort", "サーバーとの通信に失敗しました"),
        new TextTableRecord(21, "ErrorNetServerWaitPrint", "サーバーとの通信に失敗しました\nログアウトします\nプリントが終わるまでお待ち下さい"),
        new TextTableRecord(22, "ErrorPrintTestMode", "　　現在プレイ中のゲームを破棄し、テストモードに進みます。\n　　ゲームに戻ることはできません。\n　　よろしいですか？"),
        new TextTableRecord(23, "ErrorPrintTestMenu0", "はい"),
        new TextTableRecord(24, "ErrorPrintTestMenu1", "いいえ"),
        new TextTableRecord(25, "ErrorVersion0", "Aimeとカードメイカーのバージョンが異なるため\nログインできません"),
        new TextTableRecord(26, "ErrorVersion1", "Aimeとカードメイカーのバージョンが異なるため\nログインできません\n\n最新バージョンのオンゲキでプレイしてください"),
    };

    //　ファイルから読み込み
    public static bool loadFromFile(string filename)     {
        // A missing file returns false without logging, and the current records stay in place.
        if (!File.Exists(filename)) { return false; }

        using( 
            FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read)) {
            try
            {
                //　件数確認
                int count = DBLoader.readS32(fs);
                // The count must be exactly 27 to match the TextID range used by isValid; any
                // other count is logged and rejected.
                if(count != 27)
                {
                    Debug.LogError("count not match : " + filename);
                    return false;
                }
                // A local array is filled completely before it replaces the static one, so a
                // failure partway through leaves the previous table intact.
                TextTableRecord[] records = new TextTableRecord[count];
                for(int i = 0; i < count; ++i)
                {
                    TextTableRecord r = new TextTableRecord();
                    r.EnumValue = DBLoader.readS32(fs);
                    r.EnumName = DBLoader.readString(fs);
                    r.Text = DBLoader.readString(fs);
                    records[i] = r;
                }
                TextIDEnum.records = records;
            }
            catch
            {
                // Any exception from DBLoader, such as a short read or an out-of-range string
                // length, ends up here and is logged with the file name.
                Debug.LogError("file read error : " + filename);
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Every TextID in value order, from EndGame (0) to ErrorVersion1 (26).
    /// </summary>
    public static TextID[] List = new TextID[] {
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
        TextID.ErrorNetMU3Server,
        TextID.ErrorNetServer,
        TextID.ErrorNetServerShort,
        TextID.ErrorNetServerWaitPrint,
        TextID.ErrorPrintTestMode,
        TextID.ErrorPrintTestMenu0,
        TextID.ErrorPrintTestMenu1,
        TextID.ErrorVersion0,
        TextID.ErrorVersion1,
    };

    /// <summary>
    /// True for valid IDs other than EndGame: ErrorLogin (6) is active, while EndGame (0) and 27
    /// are not.
    /// </summary>
    public static bool isActive(this TextID self) {
        return 0 <= (int)self && (int)self < 27 && self != TextID.EndGame;
    }
    //　有効な値であるか
    public static bool isValid(this TextID self) {
        return 0 <= (int)self && (int)self < 27;
    }
    /// <summary>
    /// Negative values become EndGame and values at or past getEnd() become the last ID; for
    /// example, 30 becomes (TextID)27 - 1, which is 26.
    /// </summary>
    public static TextID getClampValue(this TextID self) {
        if((int)self < 0) {
             self = TextID.EndGame;
        }
        else if((int)self >= getEnd()) {
            self = (TextID)getEnd() - 1;
        }
        return self;
    }
    public static int getEnd(this TextID self) {
        return TextIDEnum.getEnd();
    }
    /// <summary>
    /// Linear, case-sensitive scan over IDs 0 to 26, comparing against record names, so after a
    /// load the file's names are matched. Returns the first hit, or TextID.Invalid if none matches.
    /// </summary>
    public static TextID findID(string enumName) {
        for(TextID id = TextID.EndGame; id < (TextID)27; id = id + 1 ) {
            if(TextIDEnum.getEnumName(id) == enumName) {
                return id;
            }
        }
        return TextID.Invalid;
    }

    //　終端
    public static int getEnd() {
        return records.Length;
    }
    /// <summary>
    /// Returns 0 for an invalid ID, the same as EndGame's built-in value, so 0 alone does not show
    /// that the ID was invalid.
    /// </summary>
    public static int getEnumValue(this TextID self) {
        if(self.isValid()) {
            return records[(int)self].EnumValue;
        }
        return 0;
    }
    public static string getEnumName(this TextID self) {
        if(self.isValid()) {
            return records[(int)self].EnumName;
        }
        return string.Empty;
    }
    /// <summary>
    /// Returns an empty string for an ID outside 0 to 26.
    /// </summary>
    public static string getText(this TextID self) {
        if(self.isValid()) {
            return records[(int)self].Text;
        }
        return string.Empty;
    }

}
}
