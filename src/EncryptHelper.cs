using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ComputerUsageTracker
{
    /// <summary>
    /// Encrypts the data files: AES with a key derived from the passphrase, a random IV written
    /// before the cipher text, and the whole given as Base64 text.
    /// </summary>
    public static class EncryptHelper
    {
        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("ComputerUsageTracker");

        private static Aes CreateAes(string key)
        {
            Aes aes = Aes.Create();
            using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(key, Salt, 1000))
            {
                aes.Key = derive.GetBytes(32);
            }
            return aes;
        }

        public static string EncryptString(string text, string key)
        {
            using (Aes aes = CreateAes(key))
            using (MemoryStream ms = new MemoryStream())
            {
                ms.Write(aes.IV, 0, aes.IV.Length);
                using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] plain = Encoding.UTF8.GetBytes(text);
                    cs.Write(plain, 0, plain.Length);
                }
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>
        /// Throws on text that EncryptString did not make, such as plain XML.
        /// </summary>
        public static string DecryptString(string text, string key)
        {
            byte[] data = Convert.FromBase64String(text);
            using (Aes aes = CreateAes(key))
            {
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }
    }
}
