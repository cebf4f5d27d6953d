/*
 * Encrypts and decrypts strings with AES-CBC under a key made from the UTF-8 bytes of a fixed
 * field. Encrypt draws a fresh random IV on each call and returns the Base64 IV followed directly
 * by the Base64 ciphertext. Decrypt relies on that layout: it splits off the first 24 characters
 * as the IV and decodes each part separately. Any failure inside Decrypt is logged and rethrown as
 * BusinessException.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using Allevik.FrameWorkCore;
using Allevik.FrameWorkCore.ExceptionEx;
using Allevik.FrameWorkCore.Log;


namespace Allevik.Applications.Cryptography
{
    public class AesService : ICryptogramService
    {
        private readonly string secretKey = "PLACEHOLDER_AES_KEY_32_CHARS_000";

        public string Encrypt(string plaintext)
        {
            // Only null is rejected; an empty string still encrypts, to a single padding block.
            if (plaintext == null)
            {
                throw new BusinessException("加密文本不能为空");
            }
            using (Aes aes = Aes.Create())
            {
                // The key string must encode to 16, 24 or 32 UTF-8 bytes, or setting Key throws.
                aes.Key = Encoding.UTF8.GetBytes(secretKey);
                aes.GenerateIV();
                // EncryptCbc pads with PKCS7, so a 5-byte plaintext becomes one 16-byte block (24
                // Base64 characters) and the whole result is 48 characters.
                byte[] cipherBytes = aes.EncryptCbc(Encoding.UTF8.GetBytes(plaintext), aes.IV);
                // The layout Decrypt reads: the 24-character Base64 IV, then the Base64 ciphertext.
                return Convert.ToBase64String(aes.IV) + Convert.ToBase64String(cipherBytes);
            }
        }

        public string Decrypt(string ciphertext)
        {
            if (string.IsNullOrEmpty(ciphertext))
            {
                throw new BusinessException("解密文本不能为空");
            }
            try
            {
                
                // 将Base64编码的字符串解码成字节数组
                byte[] combinedBuffer = ToBytes(ciphertext);

                // 提取IV和密文
                byte[] iv = new byte[24];
                // Base64 text is ASCII, so each UTF-8 byte is one character: these 24 bytes are
                // the Base64 form of the 16-byte IV, padding included. Input shorter than 24
                // characters makes the copy or the length below fail, which surfaces as
                // BusinessException.
                Buffer.BlockCopy(combinedBuffer, 0, iv, 0, 24);
                byte[] ivDecoded = Convert.FromBase64String(ConverToString(iv)); // 解码IV

                byte[] cipherBytes = new byte[combinedBuffer.Length - 24];
                Buffer.BlockCopy(combinedBuffer, 24, cipherBytes, 0, cipherBytes.Length);
                byte[] cipherDecoded = Convert.FromBase64String(ConverToString(cipherBytes)); // 解码密文

                using (Aes aes = Aes.Create())
                {
                    // 设置密钥和IV
                    aes.Key = Encoding.UTF8.GetBytes(secretKey);
                    aes.IV = ivDecoded;

                    // 设置密码模式和填充模式
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;

                    // 解密数据
                    ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                    using (var memoryStream = new MemoryStream(cipherDecoded))
                    using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                    using (var streamReader = new StreamReader(cryptoStream))
                    {
                        // 读取解密后的数据
                        return streamReader.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                // 处理异常
                LogEx.LogError(ex);
                // 根据需要处理异常，例如记录日志或抛出自定义异常
                throw new BusinessException("解密过程出错: " + ex.Message);
            }
        }

        private byte[] ToBytes(string text) {
            return Encoding.UTF8.GetBytes(text);
        }

        private string ConverToString(byte[] bytes) {
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
