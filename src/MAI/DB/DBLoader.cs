using System;
using System.IO;
using System.Text;

namespace CardMaker.MAI.DB
{
    /// <summary>
    /// Reads the little-endian binary data tables (a record count, then the record fields).
    /// Every read goes through one shared buffer.
    /// </summary>
    public static class DBLoader
    {
        private const int TempBufSize = 4096;
        private static byte[] _tempBuf = new byte[TempBufSize];

        //　S32読み込み
        public static int readS32(FileStream fs)
        {
            // A short read counts as a broken file and throws; the table loaders catch it.
            if (fs.Read(_tempBuf, 0, sizeof(int)) != sizeof(int)) throw new Exception();
            return BitConverter.ToInt32(_tempBuf, 0);
        }

        //　文字列読み込み
        public static string readString(FileStream fs)
        {
            // A 4-byte length, then that many UTF-8 bytes.
            int length = readS32(fs);
            if (0 == length) return string.Empty;
            if (length < 0 || TempBufSize <= length) throw new Exception();
            if (fs.Read(_tempBuf, 0, length) != length) throw new Exception();
            return Encoding.UTF8.GetString(_tempBuf, 0, length);
        }
    }
}
