/*
 * Implements sha( and d_sha(. Both directions join the arguments and the value with underscores,
 * with no hashing, so v1 ["a","b"] and value "x" give "a_b_x".
 */
using Allevik.FrameWorkCore.Utility;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Allevik.FrameWorkCore.WebDataHub
{
    public class SHAQtExpression : EncryptQtExpression
    {
        public SHAQtExpression(bool encrypt,RequestContext currentRequest, string orgExperession, RequestCollenction requests,Dictionary<string,object> varDic) : base(encrypt,currentRequest, orgExperession, requests,varDic)
        {
            int startIndex = "sha(".Length;
            if (!encrypt)
            {
                startIndex = "d_sha(".Length;
            }
            this.OptExperession = OrgExperession.Substring(startIndex, (this.OrgExperession.Length - startIndex) - ")".Length);
        }       

        protected override string DoDecipher(ComboxClass<string[],string> deciphertext)
        {
            // A null v1, which comes from a '+' value without commas, makes string.Join throw, and
            // Compute returns an empty string.
            return string.Join("_", deciphertext.v1) + "_" + deciphertext.v2;
        }

        protected override string DoEncrypt(ComboxClass<string[],string> ciphertext)
        {
            return string.Join("_", ciphertext.v1) + "_" + ciphertext.v2;
        }
    }
}
