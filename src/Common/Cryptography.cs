/*
 * Wraps a native plugin for AES encryption and digests, plus .NET password hashing, behind a
 * singleton that keeps one key slot per ID constant. Callers first run the static initialize, then
 * Instance.initialize for each id; this copies that slot's IV and digest salt and expands its key
 * into round-key buffers. encrypt, decrypt and scramble then read that slot. Plaintext is sized
 * with calcEncryptedSize and filled by padding, and after decrypt, checkPadding returns the
 * unpadded length. Instance is null before initialize and after terminate.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace CardMaker.Common
{
    public class Cryptography
    {
        #region singleton

        /// <summary>
        /// Slot indexes into every per-id array; ID_Num is the slot count, so valid ids are 0 to 3
        /// and any other id throws IndexOutOfRangeException.
        /// </summary>
        public const int ID_Common = 0;
        public const int ID_MU3 = 1;
        public const int ID_CHU = 2;
        public const int ID_MAI = 3;
        public const int ID_Num = 4;

        private const int IterationCount_Common = 32;
        private const int IterationCount_MU3 = 48;

        /// <summary>
        /// Null until the static initialize runs, and null again after terminate, so Instance must
        /// not be used outside that window.
        /// </summary>
        private static Cryptography instance_;
        public static Cryptography Instance { get { return instance_; } }
        /// <summary>
        /// 初期化
        /// </summary>
        public static void initialize()
        {
            // A repeated initialize keeps the existing instance, so keys already set for any slot
            // survive.
            if (null != instance_)
            {
                return;
            }

            instance_ = new Cryptography();
        }
        /// <summary>
        /// 終了処理
        /// </summary>
        public static void terminate()
        {
            if (null == instance_)
            {
                return;
            }
            // dispose runs before the field is cleared, so the instance is still reachable while
            // it shuts down.
            instance_.dispose();
            instance_ = null;
        }
        #endregion
        
        #region plugin
        
        #region Step2
        /// <summary>
        /// Each native entry takes an explicit size next to each array, because LPArray marshaling
        /// passes only a pointer and the native side cannot see the length.
        /// </summary>
        [DllImport(Cryptography.PluginName)]
        private static extern void calcB2b(
            int dstSize, [Out, MarshalAs(UnmanagedType.LPArray)] byte[] dst,
            int srcSize, [In, MarshalAs(UnmanagedType.LPArray)] byte[] src);

        [DllImport(Cryptography.PluginName)]
        private static extern void calcB2b_k(
            int dstSize, [Out, MarshalAs(UnmanagedType.LPArray)] byte[] dst,
            int srcSize, [In, MarshalAs(UnmanagedType.LPArray)] byte[] src,
            int keyLen,[In, MarshalAs(UnmanagedType.LPArray)] byte[] key);
        #endregion Step2
        
        #region Step2 AES128
        [DllImport(Cryptography.PluginName)]
        private static extern void keyExpansionAES128(
            int dstSize, [Out, MarshalAs(UnmanagedType.LPArray)] byte[] dst,
            int srcSize, [In, MarshalAs(UnmanagedType.LPArray)] byte[] src);
        [DllImport(Cryptography.PluginName)]
        private static extern void keyInvExpansionAES128(
            int dstSize, [Out, MarshalAs(UnmanagedType.LPArray)] byte[] dst,
            int srcSize, [In, MarshalAs(UnmanagedType.LPArray)] byte[] src);
        [DllImport(Cryptography.PluginName)]
        private static extern void encryptAES128(
            int dstSize, [Out, MarshalAs(UnmanagedType.LPArray)] byte[] dst,
            int srcSize, [In, MarshalAs(UnmanagedType.LPArray)] byte[] src,
            int keySize, [In, MarshalAs(UnmanagedType.LPArray)] byte[] key,
            int ivSize, [In, MarshalAs(UnmanagedType.LPArray)] byte[] iv);
        [DllImport(Cryptography.PluginName)]
        private static extern void decryptAES128(
            int dstSize, [Out, MarshalAs(UnmanagedType.LPArray)] byte[] dst,
            int srcSize, [In, MarshalAs(UnmanagedType.LPArray)] byte[] src,
            int keySize, [In, MarshalAs(UnmanagedType.LPArray)] byte[] key,
            int ivSize, [In, MarshalAs(UnmanagedType.LPArray)] byte[] iv);
        #endregion Step2 AES128

        #region Step2 AES
        /// <summary>
        /// The general AES entries used by initialize, encrypt and decrypt; their expanded-key
        /// arguments are the 240-byte per-slot buffers.
        /// </summary>
        [DllImport(Cryptography.PluginName)]
        private static extern void keyExpansionAES(
            int dstSize, [Out, MarshalAs(UnmanagedType.LPArray)] byte[] dst,
            int srcSize, [In, MarshalAs(UnmanagedType.LPArray)] byte[] src);
        [DllImport(Cryptography.PluginName)]
        private static extern void keyInvExpansionAES(
            int dstSize, [Out, MarshalAs(UnmanagedType.LPArray)] byte[] dst,
            int srcSize, [In, MarshalAs(UnmanagedType.LPArray)] byte[] src);
        [DllImport(Cryptography.PluginName)]
        private static extern void encryptAES(
            int dstSize, [Out, MarshalAs(UnmanagedType.LPArray)] byte[] dst,
            int srcSize, [In, MarshalAs(UnmanagedType.LPArray)] byte[] src,
            int keySize, [In, MarshalAs(UnmanagedType.LPArray)] byte[] key,
            int ivSize, [In, MarshalAs(UnmanagedType.LPArray)] byte[] iv);
        [DllImport(Cryptography.PluginName)]
        private static extern void decryptAES(
            int dstSize, [Out, MarshalAs(UnmanagedType.LPArray)] byte[] dst,
            int srcSize, [In, MarshalAs(UnmanagedType.LPArray)] byte[] src,
            int keySize, [In, MarshalAs(UnmanagedType.LPArray)] byte[] key,
            int ivSize, [In, MarshalAs(UnmanagedType.LPArray)] byte[] iv);
        #endregion Step2 AES
        #endregion plugin

        #region simple accessor
        #endregion

        #region フィールド・プロパティ
        
        /// <summary>
        /// Library name DllImport resolves on the first call to any extern; if the library is not
        /// found, DllNotFoundException is thrown at that call.
        /// </summary>
        public const string PluginName = "chiffre";

        private const int AES_BLOCKSIZE = 16;

        /// <summary>
        /// 鍵の長さ
        /// </summary>
        private const int KeyBytes = 32;

        /// <summary>
        /// 240 bytes holds 15 round keys of 16 bytes, the AES schedule for a 32-byte key; 176 is 11
        /// round keys, the AES-128 schedule.
        /// </summary>
        private const int ExpandedKeyBytes = 240;
        private const int ExpandedKeyBytes128 = 176;
        private const int IVBytes = 16; // AES_BLOCKSIZEと数を合わせる。
        /// <summary>
        /// Serves both as the salt length copied by initialize and, times four, as the 32-byte
        /// digest output length.
        /// </summary>
        private const int DigestBytes = 8;

        private System.Text.StringBuilder stringBuilder_ = 
            new System.Text.StringBuilder(16);

        /// <summary>
        /// Per-id state indexed by the ID constants; the constructor preallocates every buffer
        /// except key_, which receives the caller's own array in initialize.
        /// </summary>
        private byte[][] expandedKey_ = new byte[ID_Num][];
        private byte[][] expandedInvKey_ = new byte[ID_Num][];
        private byte[][] key_ = new byte[ID_Num][];
        private byte[][] iv_ = new byte[ID_Num][];
        private byte[][] digestSalt_ = new byte[ID_Num][];
        /// <summary>
        /// Stays 0 for an id until initialize sets it.
        /// </summary>
        private int[] cryptVersions_ = new int[ID_Num];

        #endregion フィールド・プロパティ

        #region メソッド

        /// <summary>
        /// Allocates every slot's fixed-size buffers once, so initialize fills them in place and
        /// never reallocates.
        /// </summary>
        private Cryptography()
        {
            for (int i = 0; i < ID_Num; ++i)
            {
                expandedKey_[i] = new byte[ExpandedKeyBytes];
                expandedInvKey_[i] = new byte[ExpandedKeyBytes];
                iv_[i] = new byte[AES_BLOCKSIZE];
                digestSalt_[i] = new byte[DigestBytes];
            }
        }

        /// <summary>
        /// iv needs at least 16 bytes and digestSalt at least 8, or the copy loops throw; only
        /// those leading bytes are used.
        /// </summary>
        public void initialize(int id,
            byte[] key, byte[] iv, byte[] digestSalt, int cryptVersion)
        {
            // Stores the reference, not a copy, so later changes the caller makes to this array
            // show here; the expanded schedules below are taken now and do not follow such
            // changes.
            key_[id] = key;
            for (int i = 0; i < AES_BLOCKSIZE; ++i)
            {
                iv_[id][i] = iv[i];
            }
            for (int j = 0; j < DigestBytes; ++j)
            {
                digestSalt_[id][j] = digestSalt[j];
            }

            // Forward and inverse schedules go to separate buffers, because encrypt reads
            // expandedKey_ while decrypt reads expandedInvKey_.
            keyExpansionAES(ExpandedKeyBytes, expandedKey_[id],
                key.Length, key);

            keyInvExpansionAES(ExpandedKeyBytes, expandedInvKey_[id],
                key.Length, key);

            cryptVersions_[id] = cryptVersion;
        }
        
        /// <summary>
        /// Passes 32 as the output size, so dst must hold at least 32 bytes.
        /// </summary>
        public static void calcDigest(byte[] dst, byte[] src)
        {
            calcB2b(DigestBytes * 4, dst, src.Length, src);
        }
        /// <summary>
        /// Keyed form of the digest; keyLen is passed as given, not taken from key.Length.
        /// </summary>
        public static void calcDigest(
            byte[] dst, byte[] src, int keyLen, byte[] key)
        {
            calcB2b_k(DigestBytes * 4, dst, src.Length, src, keyLen, key);
        }

        /// <summary>
        /// AES128で暗号化されたサイズ
        /// </summary>
        public static int calcEncryptedSize(int size)
        {
            // Example with size 20: mod is 4 and multiple rounds up to 32, so the result is 32.
            // With size 32: mod is 0, multiple is 32 and a full block is added, giving 48; size 0
            // gives 16.
            int mod = size & (AES_BLOCKSIZE - 1);
            int multiple = (size + (AES_BLOCKSIZE - 1)) & (~(AES_BLOCKSIZE - 1));
            return (mod == 0) ? multiple + AES_BLOCKSIZE : multiple;
        }

        /// <summary>
        /// bytes must already be at least calcEncryptedSize(originalSize) long, since the pad is
        /// written after originalSize.
        /// </summary>
        public static void padding(int originalSize, byte[] bytes)
        {
            pkcs7_block16(originalSize, bytes);
        }
        /// <summary>
        /// Returns the unpadded length, or -1 when the padding does not check out.
        /// </summary>
        public int checkPadding(int size, byte[] bytes)
        {
            return check_pkcs7_block16(size, bytes);
        }

        /// <summary>
        /// src should already be padded to a 16-byte multiple; the expanded key and IV stored by
        /// initialize for this id are used.
        /// </summary>
        public void encrypt(int id, int dstSize, byte[] dst, int srcSize, byte[] src)
        {
            encryptAES(dstSize, dst, srcSize, src,
                ExpandedKeyBytes, expandedKey_[id],
                iv_[id].Length, iv_[id]);
        }

        /// <summary>
        /// Uses the inverse schedule; afterwards, checkPadding on dst gives the real data length.
        /// </summary>
        public void decrypt(int id, int dstSize, byte[] dst, int srcSize, byte[] src)
        {
            decryptAES(dstSize, dst, srcSize, src,
                ExpandedKeyBytes, expandedInvKey_[id],
                iv_[id].Length, iv_[id]);
        }

        /// <summary>
        /// Derives 16 bytes with PBKDF2 (Rfc2898DeriveBytes, HMAC-SHA1 by default) and returns them
        /// as 32 uppercase hex digits; salt must be at least 8 bytes or the constructor throws.
        /// </summary>
        public string scramble(string password, byte[] salt, int iterationCount)
        {
            Rfc2898DeriveBytes r = new Rfc2898DeriveBytes(
                password, salt, iterationCount);
            byte[] derivedPassword = r.GetBytes(AES_BLOCKSIZE);
            return BitConverter.ToString(derivedPassword).Replace("-", string.Empty);
        }

        /// <summary>
        /// Appends the key bytes read as ASCII to srcStr, hashes the UTF-8 bytes with MD5 and
        /// returns 32 lowercase hex digits, unlike the uppercase output of the other scrambles.
        /// </summary>
        private string scrambleMD5(
            string srcStr, byte[] key)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                byte[] byte_sourceStr =
                    System.Text.Encoding.UTF8.GetBytes(
                        srcStr + System.Text.Encoding.ASCII.GetString(key));

                byte[] byte_md5 = md5.ComputeHash(byte_sourceStr);
                
                // Reuses the instance's builder; clearing Length first keeps text from an earlier
                // call out of the result.
                StringBuilder sb = stringBuilder_;
                sb.Length = 0;
                foreach (var v in byte_md5)
                {
                    sb.Append(v.ToString("x2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// HMAC-SHA256 keyed by key over the UTF-8 password, returned as 64 uppercase hex digits.
        /// </summary>
        private string scrambleHMAC(
            string password, byte[] key)
        {
            using (var hmacsha256 = new System.Security.Cryptography.HMACSHA256(key))
            {
                var data = System.Text.Encoding.UTF8.GetBytes(password);
                var hash = hmacsha256.ComputeHash(data);
                return BitConverter.ToString(hash).Replace("-", string.Empty);
            }
        }

        /// <summary>
        /// Chooses the derivation and iteration count by id, always salting with that slot's
        /// digestSalt_; any id not listed gets the password back unchanged.
        /// </summary>
        public string scramble(int id, string password)
        {
            switch (id)
            {
                case ID_Common:
                    return scramble(password, digestSalt_[id], 32);
                case ID_MU3:
                    return scramble(password, digestSalt_[id], IterationCount_MU3);

                case ID_CHU:
                    return scramble(password, digestSalt_[id], 100);
                case ID_MAI:
                    return scrambleMD5(password, digestSalt_[id]);
            }
            return password;
        }

        public int getCryptVersion(int id)
        {
            return cryptVersions_[id];
        }

        /// <summary>
        /// 終了処理
        /// </summary>
        private void dispose()
        {
        }
        
        /// <summary>
        /// Example: originalSize 20 gives mod 4, so 12 bytes of value 12 go to indexes 20 to 31. A
        /// size already on a block edge, such as 32, gets a full block of sixteen 16s at indexes 32
        /// to 47.
        /// </summary>
        private static void pkcs7_block16(int originalSize, byte[] bytes)
        {
            int mod = originalSize & (AES_BLOCKSIZE - 1);
            int num = (0 < mod) ? (AES_BLOCKSIZE - mod) : AES_BLOCKSIZE;
            byte padding = (byte)num;
            for (int i = 0; i < num; ++i)
            {
                bytes[originalSize + i] = padding;
            }
        }
        /// <summary>
        /// size is the decrypted byte count; -1 is returned for null or short input, a non-positive
        /// size, a pad as long as the data, or any pad byte that differs from the last byte.
        /// </summary>
        private static int check_pkcs7_block16(int size, byte[] bytes)
        {
            if ((null == bytes) || (bytes.Length < size))
            {
                return -1;
            }
            if (size <= 0)
            {
                return -1;
            }
            byte paddingByte = bytes[size - 1];
            // Example: size 32 ending in 12 gives 20, and bytes 20 to 31 must all be 12 for 20 to
            // be returned.
            int decryptedSize = size - paddingByte;
            if (bytes.Length < decryptedSize)
            {
                return -1;
            }
            if (decryptedSize <= 0)
            {
                return -1;
            }
            for (int i = decryptedSize; i < size; ++i)
            {
                if (paddingByte != bytes[i])
                {
                    return -1;
                }
            }
            return decryptedSize;
        }
        #endregion メソッド
    }
}
