/*
 * Implements md5base64(. It hashes the value with MD5 in the encoding named by the first argument
 * and returns the 16 hash bytes as Base64, a 24-character string. Decryption is not supported, so
 * that direction yields an empty string through Compute.
 */
using Allevik.FrameWorkCore.Utility;
using System;
using System.Collections.Generic;
using System.Text;

namespace Allevik.FrameWorkCore.WebDataHub
{
    public class MD5Base64QtExpression:EncryptQtExpression
    {
        public MD5Base64QtExpression(bool encrypt,RequestContext currentRequest, string orgExperession, RequestCollenction requests, Dictionary<string, object> varDic) : base(encrypt, currentRequest, orgExperession,  requests, varDic)
        {
            int startIndex = "md5base64(".Length;
            if (!encrypt)
            {
                startIndex = "md5base64(".Length;
            }
            this.OptExperession = OrgExperession.Substring(startIndex, (this.OrgExperession.Length - startIndex) - ")".Length);
        }
        protected override string DoDecipher(ComboxClass<string[], string> deciphertext)
        {
            throw new NotSupportedException();
        }

        protected override string DoEncrypt(ComboxClass<string[], string> ciphertext)
        {            
            // An empty value makes MD5encrypt return null, and converting null to Base64 throws.
            // In that case, as with a missing encoding argument, Compute returns an empty string.
            Encoding encode = Encoding.GetEncoding(ciphertext.v1[0]);
            return Convert.ToBase64String(MD5QtExpression.MD5encrypt(ciphertext.v2, encode));
        }        
    }
}
