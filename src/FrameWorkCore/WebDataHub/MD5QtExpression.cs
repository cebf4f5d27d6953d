/*
 * Implements md5(, which hashes the value with MD5 and returns lowercase hex, either all 32
 * characters or the middle 16. MD5Base64QtExpression also uses the static MD5encrypt. Argument
 * errors are logged and give null, not an empty string; decryption throws and so becomes an empty
 * string in Compute.
 */
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.Utility;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Allevik.FrameWorkCore.WebDataHub
{
    public class MD5QtExpression : EncryptQtExpression
    {
        public MD5QtExpression(bool encrypt, RequestContext currentRequest, string orgExperession, RequestCollenction requests, Dictionary<string, object> varDic) : base(encrypt,currentRequest, orgExperession,requests, varDic)
        {

            int startIndex = "md5(".Length;
            if(!encrypt)
            {
                startIndex = "d_md5(".Length;
            }
            this.OptExperession = OrgExperession.Substring(startIndex, (this.OrgExperession.Length - startIndex) - ")".Length);
        }

        protected override string DoEncrypt(ComboxClass<string[],string> ciphertext)
        {
            // At least two arguments are required, the output length and the encoding name, as in
            // "md5(16,utf-8,response[0].body)".
            if (ciphertext != null && ciphertext.v1 != null && ciphertext.v1.Length > 1)
            {
                int length = 16;
                // The length must be an integer. Only 16 shortens the result; any other number
                // returns the full 32 characters.
                if (string.IsNullOrEmpty(ciphertext.v1[0]) || !int.TryParse(ciphertext.v1[0], out length))
                {                   
                    LogEx.LogError(string.Format("MD5Token.args.Error(ciphertext.v1[0]),OrgExperession={0},OptExperession={1}", this.OrgExperession, this.OptExperession));
                    return null;
                }
                if (string.IsNullOrEmpty(ciphertext.v2))
                {
                    LogEx.LogError((string.Format("MD5Token.args.Error.string.IsNullOrEmpty(ciphertext.v2),OrgExperession={0},OptExperession={1}", this.OrgExperession, this.OptExperession)));
                    return null;
                }
                if (string.IsNullOrEmpty(ciphertext.v1[1]))
                {
                    // An empty encoding argument is written back into the argument array as
                    // "default".
                    ciphertext.v1[1] = "default";
                }
                // Encoding.Default depends on the runtime: UTF-8 on .NET Core and the system ANSI
                // code page on .NET Framework.
                Encoding encode = string.Equals(ciphertext.v1[1], "default", StringComparison.OrdinalIgnoreCase) ? Encoding.Default : Encoding.GetEncoding(ciphertext.v1[1]);
                string md5Str = MD5Encrypt(ciphertext.v2, encode);
                if (length == 16)
                {
                    // Takes characters 8 to 23 of the 32-character hex string, which are the hex
                    // of hash bytes 4 to 11.
                    return md5Str.Substring(8, 16);
                }
                return md5Str;
            }
            LogEx.LogError(string.Format("MD5Token.args.Error(ciphertext == null || ciphertext.v1.Length<2),OrgExperession={0},OptExperession={1}", this.OrgExperession, this.OptExperession));
            return null;
        }

        private static string MD5Encrypt(string ciphertext,Encoding encode)
        {
            byte[] hashByte = MD5encrypt(ciphertext, encode);
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < hashByte.Length; i++)
            {
                // Two lowercase hex digits per byte, so 16 bytes give 32 characters.
                builder.Append(hashByte[i].ToString("x2"));
            }
            return builder.ToString();
        }

        public static byte[] MD5encrypt(string ciphertext, Encoding encode)
        {
            // Returns null for empty input instead of hashing zero bytes.
            if (string.IsNullOrEmpty(ciphertext))
            {
                return null;
            }
            MD5CryptoServiceProvider provider = new MD5CryptoServiceProvider();
            return provider.ComputeHash(encode.GetBytes(ciphertext));
        }

        protected override string DoDecipher(ComboxClass<string[],string> deciphertext)
        {
            throw new NotSupportedException();
        }
    }
}
