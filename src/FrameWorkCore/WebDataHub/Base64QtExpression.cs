/*
 * Implements base64( and d_base64(. The first argument names a text encoding. Encoding turns the
 * value into that encoding's bytes and then Base64; decoding reads it from Base64 and back into
 * text with that encoding.
 */
using Allevik.FrameWorkCore.Utility;
using System;
using System.Collections.Generic;
using System.Text;

namespace Allevik.FrameWorkCore.WebDataHub
{
    public class Base64QtExpression : EncryptQtExpression
    {
        public Base64QtExpression(bool encrypt,RequestContext currentRequest, string orgExperession, RequestCollenction requests,Dictionary<string,object> varDic) : base(encrypt,currentRequest, orgExperession, requests,varDic)
        {
            int startIndex = "base64(".Length;
            if (!encrypt)
            {
                startIndex = "d_base64(".Length;
            }

            this.OptExperession = OrgExperession.Substring(startIndex, (this.OrgExperession.Length - startIndex) - ")".Length);
        }

        protected override string DoDecipher(ComboxClass<string[], string> deciphertext)
        {
            // The first argument is required, as in "utf-8,response[0].data". When v1 is null,
            // which happens for a value joined with '+' and no comma, reading its Length throws
            // and Compute returns an empty string.
            if (deciphertext == null || deciphertext.v1.Length < 1 || string.IsNullOrEmpty(deciphertext.v2))
            {
                return "";
            }
            var encodeParam = Convert.FromBase64String(deciphertext.v2);
            return System.Text.Encoding.GetEncoding(deciphertext.v1[0]).GetString(encodeParam);
        }

        protected override string DoEncrypt(ComboxClass<string[], string> ciphertext)
        {
            if (ciphertext == null || ciphertext.v1.Length < 1 || string.IsNullOrEmpty(ciphertext.v2))
            {
                return "";
            }
            return Convert.ToBase64String(Encoding.GetEncoding(ciphertext.v1[0]).GetBytes(ciphertext.v2));
        }
    }
}
