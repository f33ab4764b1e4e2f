/*
 * Maps each ResourcePathID to a folder path under the resource root through a fifteen-entry table
 * whose built-in entries loadFromFile can replace. The file holds a record count that must be
 * exactly 15. Each record then holds an Int32 enum value and two length-prefixed UTF-8 strings,
 * the name and then the path. getPath indexes the array by the ID's integer value and returns an
 * empty string for anything outside 0 to 14.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

namespace CardMaker.MU3.DB {
	public class ResourcePathTableRecord
	{
		public int		EnumValue;	// 列挙値
		public string	EnumName;	// 列挙名
		public string	Path;		// リソースルートからのパス

		public ResourcePathTableRecord()
		{
		}

		public ResourcePathTableRecord( int EnumValue, string EnumName, string Path )
		{
			this.EnumValue	= EnumValue;
			this.EnumName	= EnumName;
			this.Path		= Path;
		}
	}

	// Enum
	public static class ResourcePathIDEnum
	{
		/// <summary>
		/// Each default path ends in a slash, and records loaded from a file carry whatever paths
		/// the file holds.
		/// </summary>
		private static ResourcePathTableRecord[] records =
		{
			new ResourcePathTableRecord( 0, "Card_BG", "UI/UI_Card_BG/" ),
			new ResourcePathTableRecord( 1, "Card_Grade", "UI/UI_Card_Grade/" ),
			new ResourcePathTableRecord( 2, "Card_Chara", "UI/UI_Card_Chara/" ),
			new ResourcePathTableRecord( 3, "Card", "UI/UI_Card/" ),
			new ResourcePathTableRecord( 4, "Card_Chara_Mask", "UI/UI_Card_Chara_Mask/" ),
			new ResourcePathTableRecord( 5, "Card_Deco", "UI/UI_Card_Deco/" ),
			new ResourcePathTableRecord( 6, "Card_Holo", "UI/UI_Card_Holo/" ),
			new ResourcePathTableRecord( 7, "Card_Rights", "UI/UI_Rights/" ),
			new ResourcePathTableRecord( 8, "Card_Chara_P", "UI/UI_Card_Chara_P/" ),
			new ResourcePathTableRecord( 9, "Card_Holo_Sign", "UI/UI_Card_Holo_Sign/" ),
			new ResourcePathTableRecord( 10, "Card_Holo_Sign_Mask", "UI/UI_Card_Holo_SignMask/" ),
			new ResourcePathTableRecord( 11, "LoginInfo", "UI/UI_LoginInfo/" ),
			new ResourcePathTableRecord( 12, "Comic", "UI/UI_Manga/" ),
			new ResourcePathTableRecord( 13, "GachaTicket", "UI/UI_GachaTicket/" ),
			new ResourcePathTableRecord( 14, "Banner", "UI/UI_Banner/" ),
		};

		// 全レコード値のリスト
		public static ResourcePathID[] List =
		{
			ResourcePathID.Card_BG,
			ResourcePathID.Card_Grade,
			ResourcePathID.Card_Chara,
			ResourcePathID.Card,
			ResourcePathID.Card_Chara_Mask,
			ResourcePathID.Card_Deco,
			ResourcePathID.Card_Holo,
			ResourcePathID.Card_Rights,
			ResourcePathID.Card_Chara_P,
			ResourcePathID.Card_Holo_Sign,
			ResourcePathID.Card_Holo_Sign_Mask,
			ResourcePathID.LoginInfo,
			ResourcePathID.Comic,
			ResourcePathID.GachaTicket,
			ResourcePathID.Banner,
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
					// Any other count, larger or smaller, rejects the whole file before a record
					// is read. This keeps records.Length at 15, matching the hard-coded bound of
					// 15 in isValid, isActive and findID.
					if( count != 15 ) {
						Debug.LogError( "count not match : " + filename );
						return false;
					}

					// レコード一覧を読み込む
					ResourcePathTableRecord[] newRecords = new ResourcePathTableRecord[count];
					for( int idx = 0 ; idx < count ; ++idx ) {
						ResourcePathTableRecord record = new ResourcePathTableRecord();
						// The stored EnumValue is read but never compared with idx. Lookups use
						// the position, so a file listing records out of order changes which path
						// each ID gets.
						record.EnumValue	= DBLoader.readS32( fs );
						record.EnumName		= DBLoader.readString( fs );
						record.Path			= DBLoader.readString( fs );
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
		public static bool isActive( this ResourcePathID self )
		{
			// Excludes Card_BG, so isActive is false for value 0 even though isValid is true.
			return ( (int)self >= 0 && (int)self < 15 && self != ResourcePathID.Card_BG );
		}

		// レコードの範囲内かどうか
		public static bool isValid( this ResourcePathID self )
		{
			return ( (int)self >= 0 && (int)self < 15 );
		}

		// 範囲内にクランプする
		public static ResourcePathID getClampValue( this ResourcePathID self )
		{
			// For example, value 20 clamps to (ResourcePathID)14, the last slot, and -1 clamps to
			// Card_BG.
			if( (int)self < 0 ) {
				self = ResourcePathID.Card_BG;
			}
			else if( (int)self >= getEnd() ) {
				self = (ResourcePathID)(getEnd() - 1);
			}
			return self;
		}

		// レコード総数を取得
		public static int getEnd( this ResourcePathID self )
		{
			return getEnd();
		}

		// 指定された列挙名から列挙値を検索する
		public static ResourcePathID findID( string enumName )
		{
			// Compares against the loaded names in order 0 to 14, so the first exact match wins
			// and an unknown name gives Invalid.
			for( ResourcePathID id = ResourcePathID.Card_BG ; (int)id < 15 ; id = (ResourcePathID)( (int)id + 1 ) ) {
				if( id.getEnumName() == enumName ) {
					return id;
				}
			}
			return ResourcePathID.Invalid;
		}

		// レコード総数を取得
		public static int getEnd()
		{
			return records.Length;
		}

		// return EnumValue
		public static int getEnumValue( this ResourcePathID self )
		{
			if( self.isValid() ) {
				return records[(int)self].EnumValue;
			}
			return 0;
		}

		// return EnumName
		public static string getEnumName( this ResourcePathID self )
		{
			if( self.isValid() ) {
				return records[(int)self].EnumName;
			}
			return string.Empty;
		}

		// return Path
		public static string getPath( this ResourcePathID self )
		{
			// isValid guards the index, so getPath does not throw for a bad ID. Banner, value 14,
			// returns its path, while 15 returns an empty string.
			if( self.isValid() ) {
				return records[(int)self].Path;
			}
			return string.Empty;
		}
	}
}
