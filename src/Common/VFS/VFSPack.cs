using System;
using System.IO;

namespace CardMaker.Common.VFS
{
    /// <summary>
    /// Reads a pack file: an int32 entry count, then per entry its path from the pack's root
    /// ('/'-separated, as a BinaryWriter string), int32 offset from the start of the pack and int32
    /// size, then the data of the entries.
    /// </summary>
    public class VFSPack
    {
        public struct FileData
        {
            public int dataOffset_;
            public int dataSize_;
        }

        /// <summary>
        /// An open pack. The stream stays open for the entries' reads until Dispose.
        /// </summary>
        public class Pack : IDisposable
        {
            public string path_;
            public FileStream stream_;
            public string[] names_;
            public FileData[] files_;

            public void Dispose()
            {
                if (stream_ != null)
                {
                    stream_.Dispose();
                    stream_ = null;
                }
            }
        }

        /// <summary>
        /// With verify, an entry reaching past the end of the pack fails the read.
        /// </summary>
        public static bool readVFSPack(out Pack pack, string path, bool verify)
        {
            pack = null;
            FileStream stream = null;
            try
            {
                stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                Pack result = new Pack();
                using (BinaryReader reader = new BinaryReader(stream, System.Text.Encoding.UTF8, true))
                {
                    int count = reader.ReadInt32();
                    result.names_ = new string[count];
                    result.files_ = new FileData[count];
                    for (int i = 0; i < count; ++i)
                    {
                        result.names_[i] = reader.ReadString();
                        result.files_[i].dataOffset_ = reader.ReadInt32();
                        result.files_[i].dataSize_ = reader.ReadInt32();
                        if (verify && stream.Length < (long)result.files_[i].dataOffset_ + result.files_[i].dataSize_)
                        {
                            stream.Dispose();
                            return false;
                        }
                    }
                }
                result.path_ = path;
                result.stream_ = stream;
                pack = result;
                return true;
            }
            catch (Exception)
            {
                if (stream != null)
                {
                    stream.Dispose();
                }
                return false;
            }
        }
    }
}
