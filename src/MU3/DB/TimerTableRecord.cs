/*
 * Keeps a nineteen-entry table of integer values keyed by TimerID, built in by default and
 * replaceable from a binary file through loadFromFile. The file holds a count that must be exactly
 * 19. Each record then holds an Int32 enum value, a length-prefixed name string and an Int32
 * value. getValue indexes by the ID's integer value and returns 0 for IDs outside 0 to 18, so a
 * caller cannot tell an out-of-range ID from a stored zero.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

namespace CardMaker.MU3.DB {
	public class TimerTableRecord
	{
		public int		EnumValue;	// 列挙値
		public string	EnumName;	// 列挙名
		public int		Value;		// 数値

		public TimerTableRecord()
		{
		}

		public TimerTableRecord( int EnumValue, string EnumName, int Value )
		{
			this.EnumValue	= EnumValue;
			this.EnumName	= EnumName;
			this.Value		= Value;
		}
	}

	// Enum
	public static class TimerIDEnum
	{
		/// <summary>
		/// Built-in values range from 5 for ErrorShort up to 80 for Print, Customize and Restore.
		/// </summary>
		private static TimerTableRecord[] records =
		{
			new TimerTableRecord( 0, "Aime", 20 ),
			new TimerTableRecord( 1, "Profile", 20 ),
			new TimerTableRecord( 2, "Home", 60 ),
			new TimerTableRecord( 3, "Print", 80 ),
			new TimerTableRecord( 4, "Error", 10 ),
			new TimerTableRecord( 5, "Confirm", 15 ),
			new TimerTableRecord( 6, "GameEnd", 15 ),
			new TimerTableRecord( 7, "Customize", 80 ),
			new TimerTableRecord( 8, "CustomizeTimeout", 15 ),
			new TimerTableRecord( 9, "Restore", 80 ),
			new TimerTableRecord( 10, "GachaResult01", 10 ),
			new TimerTableRecord( 11, "GachaResult05", 30 ),
			new TimerTableRecord( 12, "GachaResult11", 60 ),
			new TimerTableRecord( 13, "GachaResultTimeout", 10 ),
			new TimerTableRecord( 14, "GachaActionEndTimeout", 10 ),
			new TimerTableRecord( 15, "ErrorShort", 5 ),
			new TimerTableRecord( 16, "Comic", 20 ),
			new TimerTableRecord( 17, "Tips", 10 ),
			new TimerTableRecord( 18, "Supply", 20 ),
		};

		// 全レコード値のリスト
		public static TimerID[] List =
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
			TimerID.GachaResult01,
			TimerID.GachaResult05,
			TimerID.GachaResult11,
			TimerID.GachaResultTimeout,
			TimerID.GachaActionEndTimeout,
			TimerID.ErrorShort,
			TimerID.Comic,
			TimerID.Tips,
			TimerID.Supply,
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
					// Rejecting any other count keeps records.Length fixed at 19, which the
					// literal 19 in isValid, isActive and findID depends on.
					if( count != 19 ) {
						Debug.LogError( "count not match : " + filename );
						return false;
					}

					// レコード一覧を読み込む
					TimerTableRecord[] newRecords = new TimerTableRecord[count];
					for( int idx = 0 ; idx < count ; ++idx ) {
						TimerTableRecord record = new TimerTableRecord();
						record.EnumValue	= DBLoader.readS32( fs );
						record.EnumName		= DBLoader.readString( fs );
						// Value is an Int32 here, unlike the second string in the path and text
						// tables, so the field order in the file must be int, string, int.
						record.Value		= DBLoader.readS32( fs );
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
		public static bool isActive( this TimerID self )
		{
			// Aime, value 0, is valid but never active; values 1 to 18 are active.
			return ( (int)self >= 0 && (int)self < 19 && self != TimerID.Aime );
		}

		// レコードの範囲内かどうか
		public static bool isValid( this TimerID self )
		{
			return ( (int)self >= 0 && (int)self < 19 );
		}

		// 範囲内にクランプする
		public static TimerID getClampValue( this TimerID self )
		{
			// For example, (TimerID)19 equals getEnd() and becomes (TimerID)18, Supply, while -2
			// becomes Aime.
			if( (int)self < 0 ) {
				self = TimerID.Aime;
			}
			else if( (int)self >= getEnd() ) {
				self = (TimerID)(getEnd() - 1);
			}
			return self;
		}

		// レコード総数を取得
		public static int getEnd( this TimerID self )
		{
			return getEnd();
		}

		// 指定された列挙名から列挙値を検索する
		public static TimerID findID( string enumName )
		{
			// Compares against the loaded names, so after a load an entry renamed in the file is
			// found only under its new name; no match gives Invalid.
			for( TimerID id = TimerID.Aime ; (int)id < 19 ; id = (TimerID)( (int)id + 1 ) ) {
				if( id.getEnumName() == enumName ) {
					return id;
				}
			}
			return TimerID.Invalid;
		}

		// レコード総数を取得
		public static int getEnd()
		{
			return records.Length;
		}

		// return EnumValue
		public static int getEnumValue( this TimerID self )
		{
			if( self.isValid() ) {
				return records[(int)self].EnumValue;
			}
			return 0;
		}

		// return EnumName
		public static string getEnumName( this TimerID self )
		{
			if( self.isValid() ) {
				return records[(int)self].EnumName;
			}
			return string.Empty;
		}

		// return Value
		public static int getValue( this TimerID self )
		{
			if( self.isValid() ) {
				return records[(int)self].Value;
			}
			// A bad ID yields 0 instead of an exception.
			return 0;
		}
	}
}
