using System;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;

namespace Allevik.Framework.Security
{
    /// <summary>
    /// AES (Rijndael, 128-bit block) in CBC mode with PKCS7 padding. The 256-bit key is derived
    /// from the pass phrase with PBKDF2-SHA256, salted with the init vector; the init vector must
    /// be 16 bytes of UTF-8 text.
    /// </summary>
    public class RijndaelEnhanced
    {
        /// <summary>
        /// Keys derived so far, by pass phrase and init vector: callers make an instance per value,
        /// and PBKDF2 would otherwise run again for each one.
        /// </summary>
        private static readonly ConcurrentDictionary<(string, string), byte[]> Keys = new ConcurrentDictionary<(string, string), byte[]>();

        private readonly byte[] _key;
        private readonly byte[] _iv;

        public RijndaelEnhanced(string passPhrase, string initVector)
        {
            if (string.IsNullOrEmpty(passPhrase)) throw new ArgumentNullException(nameof(passPhrase));
            _iv = Encoding.UTF8.GetBytes(initVector ?? "");
            if (_iv.Length != 16) throw new ArgumentException("initVector must be 16 bytes", nameof(initVector));
            _key = Keys.GetOrAdd((passPhrase, initVector), k => Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(k.Item1), Encoding.UTF8.GetBytes(k.Item2), 1000, HashAlgorithmName.SHA256, 32));
        }

        public byte[] EncryptToBytes(byte[] plainBytes)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = _key;
                return aes.EncryptCbc(plainBytes, _iv);
            }
        }

        public byte[] DecryptToBytes(byte[] cipherBytes)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = _key;
                return aes.DecryptCbc(cipherBytes, _iv);
            }
        }
    }
}
