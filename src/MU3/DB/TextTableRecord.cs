/*
 * Supplies message strings by TextID from a thirty-six-entry table of built-in Japanese texts,
 * which loadFromFile can replace from a binary file. The file holds a record count that must equal
 * 36. Each record then holds an Int32 enum value and two length-prefixed UTF-8 strings, the name
 * and the text. getText, getEnumName and getEnumValue index the records array by the ID's integer
 * value after isValid bounds it to 0 through 35, and return empty or zero otherwise; findID maps a
 * name back to its ID.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

namespace CardMaker.MU3.DB {
	public class TextTableRecord
	{
		public int		EnumValue;	// 列挙値
		public string	EnumName;	// 列挙名
		public string	Text;		// テキスト

		public TextTableRecord()
		{
		}

		public TextTableRecord( int EnumValue, string EnumName, string Text )
		{
			this.EnumValue	= EnumValue;
			this.EnumName	= EnumName;
			this.Text		= Text;
		}
	}

	// Enum
	public static class TextIDEnum
	{
		/// <summary>
		/// Texts carry their own line breaks as \n or \r\n, and some pad lines with U+3000
		/// full-width spaces. Texts loaded from a file replace these verbatim.
		/// </summary>
		private static TextTableRecord[] records =
		{
			new TextTableRecord( 0, "EndGame", "ゲームを終了します\nよろしいですか？" ),
			new TextTableRecord( 1, "EndGameTime", "ゲームを終了します" ),
			new TextTableRecord( 2, "ErrorAimeRead", "Aimeの読み込みに失敗しました" ),
			new TextTableRecord( 3, "ErrorAimeDBAccess", "サーバーとの通信に失敗しました\r\nログアウトします" ),
			new TextTableRecord( 4, "ErrorAime", "このAimeは使用できません" ),
			new TextTableRecord( 5, "ErrorPlayerData", "このAimeは使用できません\r\n「オンゲキ」をプレイしてから\r\nご利用ください" ),
			new TextTableRecord( 6, "ErrorLogin", "このAimeは 「オンゲキ」 または「カードメイカー」に\r\n\nログイン中のため、\rご利用になれません" ),
			new TextTableRecord( 7, "Print", "このカードをプリントアウトします\nよろしいですか？" ),
			new TextTableRecord( 8, "PrintTime", "このカードをプリントアウトします" ),
			new TextTableRecord( 9, "PrintNoHolo", "ホロなしでプリントします\nよろしいですか？" ),
			new TextTableRecord( 10, "PrintNoHoloTime", "ホロなしでプリントします\n" ),
			new TextTableRecord( 11, "ErrorNetPrint", "ネットワークに接続されていません\nゲームを終了します\nプリント完了までお待ちください" ),
			new TextTableRecord( 12, "ComfirmHomePrint", "カードのプリントアウトには、１クレジット必要です\n\n「カード選択画面」に進みます\nよろしいですか？" ),
			new TextTableRecord( 13, "ErrorPrintSelectCommand", "SERVICEボタン：選択\nTESTボタン：\u3000\u3000決定" ),
			new TextTableRecord( 14, "ErrorPrintSelectMenu0", "復旧モードへ" ),
			new TextTableRecord( 15, "ErrorPrintSelectMenu1", "終了（復旧できません）" ),
			new TextTableRecord( 16, "ErrorPrintRestoreMenu", "TESTボタン：\u3000\u3000もどる" ),
			new TextTableRecord( 17, "ErrorPrintRestoreWait", "プリンターを準備しています\nしばらくお待ちください" ),
			new TextTableRecord( 18, "ErrorNetMU3Server", "オンゲキサーバーとの通信に失敗しました\r\n現在、オンゲキのコンテンツはご利用いただけません" ),
			new TextTableRecord( 19, "ErrorNetServer", "サーバーとの通信に失敗しました\r\nログアウトします" ),
			new TextTableRecord( 20, "ErrorNetServerShort", "サーバーとの通信に失敗しました" ),
			new TextTableRecord( 21, "ErrorNetServerWaitPrint", "サーバーとの通信に失敗しました\r\nログアウトします\r\nプリントが終わるまでお待ち下さい" ),
			new TextTableRecord( 22, "ErrorPrintTestMode", "\u3000\u3000現在プレイ中のゲームを破棄し、テストモードに進みます。\r\n\u3000\u3000ゲームに戻ることはできません。\r\n\u3000\u3000よろしいですか？" ),
			new TextTableRecord( 23, "ErrorPrintTestMenu0", "はい" ),
			new TextTableRecord( 24, "ErrorPrintTestMenu1", "いいえ" ),
			new TextTableRecord( 25, "ErrorVersion0", "Aimeとカードメイカーのバージョンが異なるため\r\nログインできません" ),
			new TextTableRecord( 26, "ErrorVersion1", "Aimeとカードメイカーのバージョンが異なるため\r\nログインできません\r\n\r\n最新バージョンのオンゲキでプレイしてください" ),
			new TextTableRecord( 27, "FreePrint", "ここで手に入れたカードは\r\n「カードプリント」 で 印刷できます" ),
			new TextTableRecord( 28, "TotalLimitBreak", "限界突破が上限に到達しているカードを\r\nマニーに変換しました" ),
			new TextTableRecord( 29, "AskNoPrints", "プリントアウトするカードはありません。\r\nよろしいですか？" ),
			new TextTableRecord( 30, "NoPrints", "プリントアウトするカードはありません。" ),
			new TextTableRecord( 31, "AskPrints", "このカードをプリントアウトします。\r\nよろしいですか？" ),
			new TextTableRecord( 32, "Prints", "このカードをプリントアウトします。" ),
			new TextTableRecord( 33, "SelectGachaPrint", "このカードを獲得します。" ),
			new TextTableRecord( 34, "ConvertSelectPoint", "開催期間が終了したガチャプリントがあります。\r\n\r\n終了したガチャのセレクトポイントを\r\nオールマイティジュエルに変換しました。" ),
			new TextTableRecord( 35, "ErrorBan", "本アカウントはプレイ規約に違反しているため\r\nログインできません" ),
		};

		// 全レコード値のリスト
		public static TextID[] List =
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
			TextID.ErrorNetMU3Server,
			TextID.ErrorNetServer,
			TextID.ErrorNetServerShort,
			TextID.ErrorNetServerWaitPrint,
			TextID.ErrorPrintTestMode,
			TextID.ErrorPrintTestMenu0,
			TextID.ErrorPrintTestMenu1,
			TextID.ErrorVersion0,
			TextID.ErrorVersion1,
			TextID.FreePrint,
			TextID.TotalLimitBreak,
			TextID.AskNoPrints,
			TextID.NoPrints,
			TextID.AskPrints,
			TextID.Prints,
			TextID.SelectGachaPrint,
			TextID.ConvertSelectPoint,
			TextID.ErrorBan,
		};

		// データロード処理
		public static bool loadFromFile( string filename )
		{
			if( File.Exists( filename ) == false ) {
				return false;
			}

			using( FileStream fs = new FileStream( filename, FileMode.Open, FileAccess.Read ) ) {
				// テーブルのロード処理
				try {
					// レコード数を読み込む
					int count = DBLoader.readS32( fs );
					// A count other than 36 logs an error and returns false before any record is
					// read, so the previously held texts stay in use.
					if( count != 36 ) {
						Debug.LogError( "count not match : " + filename );
						return false;
					}

					// レコード一覧を読み込む
					TextTableRecord[] newRecords = new TextTableRecord[count];
					// Each string takes a 4-byte length plus its UTF-8 bytes, and a Japanese
					// character usually takes 3 bytes. A 1400-character message is therefore 4200
					// bytes, above readString's 4095 limit, which throws and makes the catch below
					// abandon the whole file.
					for( int idx = 0 ; idx < count ; ++idx ) {
						// Records fill a local array that replaces records only after all 36
						// parse, so a failure midway never leaves a half-filled table.
						TextTableRecord record = new TextTableRecord();
						// EnumValue is stored as read without checking that it equals idx. getText
						// looks up by position, so record order in the file decides which text
						// each ID returns.
						record.EnumValue	= DBLoader.readS32( fs );
						record.EnumName		= DBLoader.readString( fs );
						record.Text			= DBLoader.readString( fs );
						// テーブルを更新
						newRecords[idx] = record;
					}
					// レコード一覧を更新
					records = newRecords;
				}
				catch {
					Debug.LogError( "file read error : " + filename );
					return false;
				}
			}
			return true;
		}

		// レコードが有効かどうか
		public static bool isActive( this TextID self )
		{
			// False for EndGame (value 0) and for out-of-range values; true for 1 through 35.
			return ( (int)self >= 0 && (int)self < 36 && self != TextID.EndGame );
		}

		// レコードの範囲内かどうか
		public static bool isValid( this TextID self )
		{
			return ( (int)self >= 0 && (int)self < 36 );
		}

		// 範囲内にクランプする
		public static TextID getClampValue( this TextID self )
		{
			// For example, (TextID)40 is past getEnd() of 36 and becomes (TextID)35, and any
			// negative value becomes EndGame.
			if( (int)self < 0 ) {
				self = TextID.EndGame;
			}
			else if( (int)self >= getEnd() ) {
				self = (TextID)(getEnd() - 1);
			}
			return self;
		}

		// レコード総数を取得
		public static int getEnd( this TextID self )
		{
			return getEnd();
		}

		// 指定された列挙名から列挙値を検索する
		public static TextID findID( string enumName )
		{
			// Linear scan over the 36 loaded names with an exact, case-sensitive comparison. For
			// the built-in data, "ErrorBan" yields value 35 and an unknown name yields Invalid.
			for( TextID id = TextID.EndGame ; (int)id < 36 ; id = (TextID)( (int)id + 1 ) ) {
				if( id.getEnumName() == enumName ) {
					return id;
				}
			}
			return TextID.Invalid;
		}

		// レコード総数を取得
		public static int getEnd()
		{
			// The length stays at 36, because the initializer holds 36 entries and a load succeeds
			// only with a count of 36.
			return records.Length;
		}

		// return EnumValue
		public static int getEnumValue( this TextID self )
		{
			if( self.isValid() ) {
				return records[(int)self].EnumValue;
			}
			return 0;
		}

		// return EnumName
		public static string getEnumName( this TextID self )
		{
			if( self.isValid() ) {
				return records[(int)self].EnumName;
			}
			return string.Empty;
		}

		// return Text
		public static string getText( this TextID self )
		{
			// Callers get an empty string for an out-of-range ID rather than an exception.
			if( self.isValid() ) {
				return records[(int)self].Text;
			}
			return string.Empty;
		}
	}
}
