/*
 * Implements now(. The value is read as a whole number of days to add to the local current date,
 * and the result is formatted as yyyy-MM-dd.
 */
using Allevik.FrameWorkCore.Utility;
using System;
using System.Collections.Generic;

namespace Allevik.FrameWorkCore.WebDataHub
{
    public class TimeExpression : EncryptQtExpression
    {
        public TimeExpression(bool encrypt, RequestContext currentRequest, string orgExperession, RequestCollenction requests, Dictionary<string, object> varDic) : base(encrypt,currentRequest, orgExperession, requests,varDic)
        {
            int startIndex = "now(".Length;
            this.OptExperession = OrgExperession.Substring(startIndex, (this.OrgExperession.Length - startIndex) - ")".Length);
        }

        protected override string DoDecipher(ComboxClass<string[],string> deciphertext)
        {
            // Only the encrypt direction produces a date; this one ends as an empty string in
            // Compute.
            throw new NotSupportedException();
        }

        protected override string DoEncrypt(ComboxClass<string[],string> ciphertext)
        {
            // "now(-1)" gives yesterday's date and "now(7)" the date a week ahead. A non-numeric
            // value makes TryParse set days to 0, giving today.
            DateTime currDate = DateTime.Now;
            int days = 0;
            if(string.IsNullOrEmpty(ciphertext.v2))
            {
                days = 0;
            }
            else
            {
                int.TryParse(ciphertext.v2, out days);
            }            

            return currDate.AddDays(days).ToString("yyyy-MM-dd");
        }
    }
}
