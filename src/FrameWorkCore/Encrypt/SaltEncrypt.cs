/*
 * Reversible AES-CBC encryption of strings with a key that is fixed for the process. Each
 * encryption draws a fresh IV and stores it in front of the cipher text, and TrySaltDecrypt splits
 * it back off.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Allevik.FrameWorkCore.Encrypt
{
    /// <summary>
    /// 加盐加密：每次随机盐（作 IV），AES 加密，结果为 Base64(盐 + 密文)，可用 TrySaltDecrypt 还原
    /// </summary>
    public static class SaltEncrypt
    {
        /// <summary>
        /// SHA-256 yields 32 bytes, so the key is AES-256 and is the same in every process.
        /// </summary>
        private static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("Allevik.FrameWorkCore.SaltEncrypt"));

        public static string SaltEncryptString(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                aes.GenerateIV();
                byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
                // Example: 5 UTF-8 bytes pad to one 16-byte block, so the result is 16 IV bytes
                // plus 16 cipher bytes, which is 32 bytes or 44 Base64 characters.
                byte[] result = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(result, 0);
                cipher.CopyTo(result, aes.IV.Length);
                return Convert.ToBase64String(result);
            }
        }

        /// <summary>
        /// 解密；输入不是本类加密的结果时返回 false，且 text 原样输出
        /// </summary>
        public static bool TrySaltDecrypt(string cipherText, out string text)
        {
            // Set first so the input comes back unchanged on every failure path, including bad
            // Base64 or input shorter than 16 bytes.
            text = cipherText;
            try
            {
                byte[] data = Convert.FromBase64String(cipherText);
                using (Aes aes = Aes.Create())
                {
                    aes.Key = Key;
                    text = Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
