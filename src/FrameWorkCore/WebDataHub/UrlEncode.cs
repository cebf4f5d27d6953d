/*
 * Implements urlencode(, which percent-encodes the value with HttpUtility.UrlEncode; that method
 * uses UTF-8 and writes spaces as '+'. An empty value gives an empty string, and decoding is not
 * supported.
 */
using Allevik.FrameWorkCore.Utility;
using System;
using System.Collections.Generic;
using System.Web;

namespace Allevik.FrameWorkCore.WebDataHub
{
    public class UrlEncode : EncryptQtExpression
    {
        public UrlEncode(bool encrypt, RequestContext currentRequest, string orgExperession, RequestCollenction requests, Dictionary<string, object> varDic) : base(encrypt,currentRequest, orgExperession, requests,varDic)
        {
            // The prefix is the same whichever direction is requested.
            int startIndex = "urlencode(".Length;
            this.OptExperession = OrgExperession.Substring(startIndex, (this.OrgExperession.Length - startIndex) - ")".Length);
        }

        protected override string DoDecipher(ComboxClass<string[],string> deciphertext)
        {
            throw new NotSupportedException();
        }

        protected override string DoEncrypt(ComboxClass<string[],string> ciphertext)
        {
            if (ciphertext == null || string.IsNullOrEmpty(ciphertext.v2))
            {
                return "";
            }
            return HttpUtility.UrlEncode(ciphertext.v2);
        }
    }
    
}
