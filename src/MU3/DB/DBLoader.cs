/*
 * Reads fixed-layout binary table files into memory. loadAll passes one file path to each table's
 * loader. Those loaders read their fields through the read helpers below, which all share one 4 KB
 * scratch buffer and throw a plain Exception when the stream ends early.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace CardMaker.MU3.DB {
	public static class DBLoader
	{
		private const int TempBufSize = 4 * 1024;

		// 一時バッファ
		private static byte[] _tempBuf = new byte[TempBufSize];

		// 指定ディレクトリから全テーブルをロードする
		public static void loadAll( string dirPath )
		{
			// dirPath is joined by plain concatenation, so it must end with a separator. Each
			// loader's true or false result is dropped, and a table whose file is missing or bad
			// keeps its current records.
			GamePointIDEnum.loadFromFile( dirPath + "GamePointTableRecord.bin" );
			ResourcePathIDEnum.loadFromFile( dirPath + "ResourcePathTableRecord.bin" );
			TextIDEnum.loadFromFile( dirPath + "TextTableRecord.bin" );
			TimerIDEnum.loadFromFile( dirPath + "TimerTableRecord.bin" );
			UiResourceKindIDEnum.loadFromFile( dirPath + "UiResourceKindTableRecord.bin" );
		}

		// Int32を読み込む
		public static int readS32( FileStream fs )
		{
			if( fs.Read( _tempBuf, 0, 4 ) != 4 ) {
				throw new Exception();
			}
			return BitConverter.ToInt32( _tempBuf, 0 );
		}

		// Int64を読み込む
		public static long readS64( FileStream fs )
		{
			if( fs.Read( _tempBuf, 0, 8 ) != 8 ) {
				throw new Exception();
			}
			return BitConverter.ToInt64( _tempBuf, 0 );
		}

		// UInt32を読み込む
		public static uint readU32( FileStream fs )
		{
			if( fs.Read( _tempBuf, 0, 4 ) != 4 ) {
				throw new Exception();
			}
			return BitConverter.ToUInt32( _tempBuf, 0 );
		}

		// Floatを読み込む
		public static float readF32( FileStream fs )
		{
			if( fs.Read( _tempBuf, 0, 4 ) != 4 ) {
				throw new Exception();
			}
			return BitConverter.ToSingle( _tempBuf, 0 );
		}

		// Stringを読み込む
		public static string readString( FileStream fs )
		{
			if( fs.Read( _tempBuf, 0, 4 ) != 4 ) {
				throw new Exception();
			}

			int _size = BitConverter.ToInt32( _tempBuf, 0 );
			if( _size == 0 ) {
				return string.Empty;
			}
			// Accepted lengths run from 1 to 4095 bytes so the text fits the shared buffer; for
			// example, a length header of 4096 throws here.
			if( _size <= 0 || _size >= TempBufSize ) {
				throw new Exception();
			}

			if( fs.Read( _tempBuf, 0, _size ) != _size ) {
				throw new Exception();
			}
			return Encoding.UTF8.GetString( _tempBuf, 0, _size );
		}
	}
}
