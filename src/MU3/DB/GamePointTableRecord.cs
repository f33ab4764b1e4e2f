/*
 * Holds a two-entry table of named integer limits indexed by GamePointID, with built-in defaults
 * that loadFromFile can replace from a binary file. The file starts with a record count that must
 * be exactly 2. Each record then holds an Int32 enum value, a length-prefixed name string and an
 * Int32 value, read through DBLoader. Lookups go by array position, and out-of-range IDs give 0 or
 * an empty string instead of throwing.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

namespace CardMaker.MU3.DB {
	public class GamePointTableRecord
	{
		public int		EnumValue;	// 列挙値
		public string	EnumName;	// 列挙名
		public int		Value;		// 数値

		public GamePointTableRecord()
		{
		}

		public GamePointTableRecord( int EnumValue, string EnumName, int Value )
		{
			this.EnumValue	= EnumValue;
			this.EnumName	= EnumName;
			this.Value		= Value;
		}
	}

	// Enum
	public static class GamePointIDEnum
	{
		private static GamePointTableRecord[] records =
		{
			new GamePointTableRecord( 0, "MaxCurrency", 999999999 ),
			new GamePointTableRecord( 1, "MaxAlmighty", 99999 ),
		};

		// 全レコード値のリスト
		public static GamePointID[] List =
		{
			GamePointID.MaxCurrency,
			GamePointID.MaxAlmighty,
		};

		// データロード処理
		public static bool loadFromFile( string filename )
		{
			if( File.Exists( filename ) == false ) {
				return false;
			}

			// The new array replaces records only after every record has been read. A count
			// mismatch or any read exception returns false and leaves the old table in place.
			using( FileStream fs = new FileStream( filename, FileMode.Open, FileAccess.Read ) ) {
				// テーブルのロード処理
				try {
					// レコード数を読み込む
					int count = DBLoader.readS32( fs );
					if( count != 2 ) {
						Debug.LogError( "count not match : " + filename );
						return false;
					}

					// レコード一覧を読み込む
					GamePointTableRecord[] newRecords = new GamePointTableRecord[count];
					for( int idx = 0 ; idx < count ; ++idx ) {
						GamePointTableRecord record = new GamePointTableRecord();
						record.EnumValue	= DBLoader.readS32( fs );
						record.EnumName		= DBLoader.readString( fs );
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
		public static bool isActive( this GamePointID self )
		{
			// True for in-range IDs except MaxCurrency, so value 1 is active while value 0 is only
			// valid.
			return ( (int)self >= 0 && (int)self < 2 && self != GamePointID.MaxCurrency );
		}

		// レコードの範囲内かどうか
		public static bool isValid( this GamePointID self )
		{
			return ( (int)self >= 0 && (int)self < 2 );
		}

		// 範囲内にクランプする
		public static GamePointID getClampValue( this GamePointID self )
		{
			// For example, -5 becomes MaxCurrency, and with two records a value of 7 becomes
			// (GamePointID)1, the last index.
			if( (int)self < 0 ) {
				self = GamePointID.MaxCurrency;
			}
			else if( (int)self >= getEnd() ) {
				self = (GamePointID)(getEnd() - 1);
			}
			return self;
		}

		// レコード総数を取得
		public static int getEnd( this GamePointID self )
		{
			return getEnd();
		}

		// 指定された列挙名から列挙値を検索する
		public static GamePointID findID( string enumName )
		{
			// Scans positions 0 and 1 against the currently loaded names and returns the first
			// match. It returns Invalid when nothing matches, including for a null name.
			for( GamePointID id = GamePointID.MaxCurrency ; (int)id < 2 ; id = (GamePointID)( (int)id + 1 ) ) {
				if( id.getEnumName() == enumName ) {
					return id;
				}
			}
			return GamePointID.Invalid;
		}

		// レコード総数を取得
		public static int getEnd()
		{
			return records.Length;
		}

		// return EnumValue
		public static int getEnumValue( this GamePointID self )
		{
			if( self.isValid() ) {
				return records[(int)self].EnumValue;
			}
			return 0;
		}

		// return EnumName
		public static string getEnumName( this GamePointID self )
		{
			if( self.isValid() ) {
				return records[(int)self].EnumName;
			}
			return string.Empty;
		}

		// return Value
		public static int getValue( this GamePointID self )
		{
			if( self.isValid() ) {
				return records[(int)self].Value;
			}
			return 0;
		}
	}
}
