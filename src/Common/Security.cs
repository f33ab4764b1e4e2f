using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CardMaker.Common
{
    /// <summary>
    /// Reads serials kept encrypted in files of a drive.
    /// </summary>
    public static class Security
    {
        /// <summary>
        /// The serial in the file at path, decrypted with AES (CBC, PKCS7) under the given key and
        /// initial vector, both as UTF-8 text. A missing file, a key or vector of the wrong size or
        /// a bad padding gives null.
        /// </summary>
        public static string loadSerial(string path, string key, string initialVector)
        {
            try
            {
                if (!File.Exists(path))
                {
                    return null;
                }
                byte[] data = File.ReadAllBytes(path);
                using (Aes aes = Aes.Create())
                {
                    aes.Key = Encoding.UTF8.GetBytes(key);
                    aes.IV = Encoding.UTF8.GetBytes(initialVector);
                    using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    {
                        byte[] serial = decryptor.TransformFinalBlock(data, 0, data.Length);
                        return Encoding.UTF8.GetString(serial);
                    }
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
