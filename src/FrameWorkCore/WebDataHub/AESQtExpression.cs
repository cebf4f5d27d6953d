/*
 * Implements the aes( and d_des( expressions. The base class first splits the inner text into
 * arguments and a value. This class then encrypts the value to Base64, or decrypts Base64 back to
 * text, with the Rijndael class at a 128-bit key and block size. The arguments are, in order, the
 * key text, the cipher mode name, the padding mode name and an optional IV text. Any exception,
 * from a bad Base64 string to a wrong IV length, reaches EncryptQtExpression.Compute, which logs
 * it and returns an empty string.
 */
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.Utility;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Allevik.FrameWorkCore.WebDataHub
{
    public class AESQtExpression : EncryptQtExpression
    {
        public AESQtExpression(bool encrypt,RequestContext currentRequest, string orgExperession, RequestCollenction requests,Dictionary<string,object> varDic) : base(encrypt,currentRequest, orgExperession, requests,varDic)
        {
            int startIndex = "aes(".Length;
            if(!encrypt)
            {
                startIndex = "d_des(".Length;
            }            
            // Keeps only the text between the prefix and the final character, so
            // "aes(k,CBC,PKCS7,body)" becomes "k,CBC,PKCS7,body"; the last character is dropped
            // without checking that it is ")".
            this.OptExperession = OrgExperession.Substring(startIndex, (this.OrgExperession.Length - startIndex) - ")".Length);
        }

        protected override string DoDecipher(ComboxClass<string[],string> deciphertext)
        {
            // Three arguments are required: key, cipher mode and padding. Fewer arguments, or an
            // empty value, give an empty string rather than an exception.
            if (deciphertext.v1 == null || deciphertext.v1.Length < 3)
            {
                return "";
            }
            if (string.IsNullOrEmpty(deciphertext.v2))
            {
                return "";
            }
            // The fourth argument, when present, is the IV; without it an IV of zero bytes is
            // used, the same on both sides.
            return AESDecrypt(deciphertext.v2, deciphertext.v1[0], deciphertext.v1[1], deciphertext.v1[2], deciphertext.v1.Length>3? deciphertext.v1[3]:null);
        }

        /// <summary>
        /// Takes the same arguments, with the same rules, as DoDecipher; the result is the Base64
        /// form of the cipher bytes.
        /// </summary>
        protected override string DoEncrypt(ComboxClass<string[],string> ciphertext)
        {
            if (ciphertext.v1 == null || ciphertext.v1.Length < 3)
            {
                return "";
            }
            if (string.IsNullOrEmpty(ciphertext.v2))
            {
                return "";
            }
            return AESEncrypt(ciphertext.v2, ciphertext.v1[0], ciphertext.v1[1], ciphertext.v1[2], ciphertext.v1.Length>3? ciphertext.v1[3]:null);
        }
        private string AESEncrypt(string ciphertext,string password, string cipherMode, string paddingMode,string iv=null)
        {
            RijndaelManaged rm = new RijndaelManaged();
            rm.Mode =CipherModeParser(cipherMode);
            rm.Padding = PaddingModeParser(paddingMode);
            // The sizes are set before Key and IV because assigning KeySize or BlockSize on a
            // SymmetricAlgorithm discards a key or IV already assigned.
            rm.KeySize = 128;
            rm.BlockSize = 128;

            // 加密秘钥串
            byte[] strKeyBytes = System.Text.Encoding.UTF8.GetBytes(password);
            // The key is the UTF-8 bytes of the password, cut or zero-padded to 16 bytes: "abc"
            // gives 3 bytes followed by 13 zero bytes, and a 20-byte password keeps only its first
            // 16.
            byte[] key = new byte[16];
            int length = strKeyBytes.Length;
            if (length > key.Length)
            {
                length = key.Length;
            }
            Array.Copy(strKeyBytes, key, length);    
            rm.Key = key;

            if (!string.IsNullOrEmpty(iv))
            {
                byte[] ivBytes = System.Text.Encoding.UTF8.GetBytes(iv);
                // The IV text is used byte for byte, so its UTF-8 form must be exactly 16 bytes to
                // match the 128-bit block; any other length makes the IV setter throw.
                rm.IV = ivBytes;
            }
            else
            {
                rm.IV = new byte[16];
            }
            ICryptoTransform ct = rm.CreateEncryptor();
            byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(ciphertext);
            return Convert.ToBase64String(ct.TransformFinalBlock(inputBytes, 0, inputBytes.Length));
        }

        private string AESDecrypt(string text,string password,string cipherMode,string paddingMode, string iv = null)
        {
            RijndaelManaged rm = new RijndaelManaged();
            rm.Mode = CipherModeParser(cipherMode);
            rm.Padding = PaddingModeParser(paddingMode);
            rm.KeySize = 128;
            rm.BlockSize = 128;

            //待解密的byte[]
            byte[] encryptedBytes = Convert.FromBase64String(text);
            // 解密秘钥串
            byte[] strKeyBytes = System.Text.Encoding.UTF8.GetBytes(password);
            byte[] key = new byte[16];
            int length = strKeyBytes.Length;
            if (length > key.Length)
            {
                length = key.Length;
            }
            Array.Copy(strKeyBytes, key, length);
            rm.Key = key;

            if (!string.IsNullOrEmpty(iv))
            {
                byte[] ivBytes = System.Text.Encoding.UTF8.GetBytes(iv);
                rm.IV = ivBytes;
            }
            else
            {
                rm.IV = new byte[16];
            }
            ICryptoTransform ct = rm.CreateDecryptor();
            // Decrypting with a key, IV, mode or padding other than those used to encrypt either
            // throws here or returns wrong bytes.
            byte[] outputBytes = ct.TransformFinalBlock(encryptedBytes, 0, encryptedBytes.Length);

            return System.Text.Encoding.UTF8.GetString(outputBytes);
        }

        private CipherMode CipherModeParser(string cipherMode)
        {
            // Enum.TryParse without ignoreCase is case-sensitive, so the name must match an enum
            // member exactly, such as "ECB" or "CBC", not "ecb".
            CipherMode model = CipherMode.CBC;
            Enum.TryParse(cipherMode, out model);            
            return model;
        }

        private PaddingMode PaddingModeParser(string paddingMode)
        {
            // Padding names follow the same case-sensitive parse, such as "PKCS7", "Zeros" or
            // "None".
            PaddingMode model = PaddingMode.PKCS7;
            Enum.TryParse(paddingMode, out model);
            return model;
        }
    }
}
