/*
 * Reads primitives from a FileStream into one shared 4096-byte static buffer and converts them
 * with BitConverter in the machine's byte order. A plain Exception is thrown on any short read.
 * Because the buffer is shared, reads must not run concurrently. loadAll feeds the text and time
 * tables from one directory.
 */
using System;
using System.IO;
using System.Text;

namespace CardMaker.Common.DB {
    public static class DBLoader {
        private const int TempBufSize = 4096;
        static byte[] _tempBuf = new byte[TempBufSize];

        //　すべて読み込み
        public static void loadAll(string dirPath) {
            // dirPath is concatenated directly, so it must end with a path separator. The boolean
            // results are not checked; a table whose load fails keeps its previous records.
            TextIDEnum.loadFromFile(dirPath + "TextTableRecord.bin");
            TimeIDEnum.loadFromFile(dirPath + "TimeTableRecord.bin");
        }

        //　S32読み込み
        public static int readS32(FileStream fs) {
            // A read that returns fewer bytes than requested, such as at end of file, throws
            // instead of returning a partial value.
            if(fs.Read(_tempBuf, 0, sizeof(int)) != sizeof(int)) {
                throw new Exception();
            }
            return BitConverter.ToInt32(_tempBuf, 0);
        }
        //　S64読み込み
        public static long readS64(FileStream fs) {
            if(fs.Read(_tempBuf, 0, sizeof(long)) != sizeof(long)) {
                throw new Exception();
            }
            return BitConverter.ToInt64(_tempBuf, 0);
        }
        //　U32読み込み
        public static uint readU32(FileStream fs) {
            if(fs.Read(_tempBuf, 0, sizeof(uint)) != sizeof(uint)) {
                throw new Exception();
            }
            return BitConverter.ToUInt32(_tempBuf, 0);
        }
        //　F32読み込み
        public static float readF32(FileStream fs) {
            if(fs.Read(_tempBuf, 0, sizeof(float)) != sizeof(float)) {
                throw new Exception();
            }
            return BitConverter.ToSingle(_tempBuf, 0);
        }
        //　文字列読み込み
        public static string readString(FileStream fs) {
            if(fs.Read(_tempBuf, 0, sizeof(int)) != sizeof(int)) {
                throw new Exception();
            }
            int length = BitConverter.ToInt32(_tempBuf, 0);
            if(0 == length) {
                return string.Empty;
            } else if(0 < length && length < TempBufSize) {
                if(length != fs.Read(_tempBuf, 0, length)) {
                    throw new Exception();
                }
                return Encoding.UTF8.GetString(_tempBuf, 0, length);
            }
            throw new Exception();
        }
    }
}
