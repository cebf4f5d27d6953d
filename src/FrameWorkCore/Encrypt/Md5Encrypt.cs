/*
 * Extension that hashes a string's UTF-8 bytes with MD5, hashing null as the empty string instead
 * of throwing.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Allevik.FrameWorkCore.Encrypt
{
    public static class Md5Encrypt
    {
        /// <summary>
        /// UTF-8 文本的 MD5，32 位小写十六进制
        /// </summary>
        public static string Md5EncryptString(this string text)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text ?? ""))).ToLower();
        }
    }
}
