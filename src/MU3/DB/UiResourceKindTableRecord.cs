/*
 * Maps each UiResourceKindID to a file-name pattern through a fifteen-entry table that
 * loadFromFile can replace from a binary file. The file holds a count that must be exactly 15.
 * Each record then holds an Int32 enum value and two length-prefixed strings, the name and then
 * the pattern. getFileName indexes by the ID's integer value and returns an empty string outside 0
 * to 14, and the patterns use .NET composite format placeholders.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

namespace CardMaker.MU3.DB {
	public class UiResourceKindTableRecord
	{
		public int		EnumValue;	// 列挙値
		public string	EnumName;	// 列挙名
		public string	FileName;

		public UiResourceKindTableRecord()
		{
		}

		public UiResourceKindTableRecord( int EnumValue, string EnumName, string FileName )
		{
			this.EnumValue	= EnumValue;
			this.EnumName	= EnumName;
			this.FileName	= FileName;
		}
	}

	// Enum
	public static class UiResourceKindIDEnum
	{
		/// <summary>
		/// As format strings, {0:000000} zero-pads to six digits, so 42 in the Card_BG pattern
		/// gives UI_Card_Bg_000042. Card_Grade, Banner and Chara_P pad to five digits and
		/// Card_Rights to three; Card and Banner append an unformatted {1}, and LoginInfo adds a
		/// two-digit {1}.
		/// </summary>
		private static UiResourceKindTableRecord[] records =
		{
			new UiResourceKindTableRecord( 0, "Card", "UI_Card_{0:000000}{1}" ),
			new UiResourceKindTableRecord( 1, "Card_BG", "UI_Card_Bg_{0:000000}" ),
			new UiResourceKindTableRecord( 2, "Card_Deco", "UI_Card_Deco_{0:000000}" ),
			new UiResourceKindTableRecord( 3, "Card_Grade", "UI_Card_Grade_{0:00000}" ),
			new UiResourceKindTableRecord( 4, "Chara", "UI_Card_Chara_{0:000000}" ),
			new UiResourceKindTableRecord( 5, "Chara_Mask", "UI_Card_Chara_Mask_{0:000000}" ),
			new UiResourceKindTableRecord( 6, "Holo", "UI_Card_Holo_{0:000000}" ),
			new UiResourceKindTableRecord( 7, "Banner", "UI_Banner_{0:00000}{1}" ),
			new UiResourceKindTableRecord( 8, "Card_Rights", "UI_Rights_{0:000}" ),
			new UiResourceKindTableRecord( 9, "Chara_P", "UI_Card_Chara_{0:00000}_P" ),
			new UiResourceKindTableRecord( 10, "Card_Sign", "UI_Card_Holo_Sign_{0:000000}" ),
			new UiResourceKindTableRecord( 11, "Card_Sign_Mask", "UI_Card_Holo_SignMask_{0:000000}" ),
			new UiResourceKindTableRecord( 12, "LoginInfo", "UI_CMU_LoginInfo_{0:00000}_{1:00}" ),
			new UiResourceKindTableRecord( 13, "Comic", "UI_Manga_{0:000000}" ),
			new UiResourceKindTableRecord( 14, "GachaTicket", "UI_GachaTicket_{0:000000}" ),
		};

		// 全レコード値のリスト
		public static UiResourceKindID[] List =
		{
			UiResourceKindID.Card,
			UiResourceKindID.Card_BG,
			UiResourceKindID.Card_Deco,
			UiResourceKindID.Card_Grade,
			UiResourceKindID.Chara,
			UiResourceKindID.Chara_Mask,
			UiResourceKindID.Holo,
			UiResourceKindID.Banner,
			UiResourceKindID.Card_Rights,
			UiResourceKindID.Chara_P,
			UiResourceKindID.Card_Sign,
			UiResourceKindID.Card_Sign_Mask,
			UiResourceKindID.LoginInfo,
			UiResourceKindID.Comic,
			UiResourceKindID.GachaTicket,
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
					// A mismatched count fails before any record is read, and the catch below
					// turns a short read or an over-long string into false. In both cases the
					// current patterns are kept.
					if( count != 15 ) {
						Debug.LogError( "count not match : " + filename );
						return false;
					}

					// レコード一覧を読み込む
					UiResourceKindTableRecord[] newRecords = new UiResourceKindTableRecord[count];
					for( int idx = 0 ; idx < count ; ++idx ) {
						UiResourceKindTableRecord record = new UiResourceKindTableRecord();
						record.EnumValue	= DBLoader.readS32( fs );
						record.EnumName		= DBLoader.readString( fs );
						// Fields are read in file order EnumValue, EnumName, FileName. The stored
						// EnumValue is not compared with idx, since lookups use the position.
						record.FileName		= DBLoader.readString( fs );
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
		public static bool isActive( this UiResourceKindID self )
		{
			// Card, value 0, is in range but inactive, so isActive(Card) is false while
			// isValid(Card) is true.
			return ( (int)self >= 0 && (int)self < 15 && self != UiResourceKindID.Card );
		}

		// レコードの範囲内かどうか
		public static bool isValid( this UiResourceKindID self )
		{
			return ( (int)self >= 0 && (int)self < 15 );
		}

		// 範囲内にクランプする
		public static UiResourceKindID getClampValue( this UiResourceKindID self )
		{
			// For example, (UiResourceKindID)15 is at getEnd() and clamps to 14, GachaTicket,
			// while negative values clamp to Card.
			if( (int)self < 0 ) {
				self = UiResourceKindID.Card;
			}
			else if( (int)self >= getEnd() ) {
				self = (UiResourceKindID)(getEnd() - 1);
			}
			return self;
		}

		// レコード総数を取得
		public static int getEnd( this UiResourceKindID self )
		{
			return getEnd();
		}

		// 指定された列挙名から列挙値を検索する
		public static UiResourceKindID findID( string enumName )
		{
			// Walks values 0 to 14 in order and returns the first whose loaded name equals
			// enumName exactly. With the built-in data "Holo" gives 6, and no match gives Invalid.
			for( UiResourceKindID id = UiResourceKindID.Card ; (int)id < 15 ; id = (UiResourceKindID)( (int)id + 1 ) ) {
				if( id.getEnumName() == enumName ) {
					return id;
				}
			}
			return UiResourceKindID.Invalid;
		}

		// レコード総数を取得
		public static int getEnd()
		{
			return records.Length;
		}

		// return EnumValue
		public static int getEnumValue( this UiResourceKindID self )
		{
			if( self.isValid() ) {
				return records[(int)self].EnumValue;
			}
			return 0;
		}

		// return EnumName
		public static string getEnumName( this UiResourceKindID self )
		{
			if( self.isValid() ) {
				return records[(int)self].EnumName;
			}
			return string.Empty;
		}

		// return FileName
		public static string getFileName( this UiResourceKindID self )
		{
			// The bound check makes an out-of-range ID return an empty pattern rather than throw.
			if( self.isValid() ) {
				return records[(int)self].FileName;
			}
			return string.Empty;
		}
	}
}
