/*
 * Implements @exp(. The inner text goes through the shared operand and variable handling, and the
 * resulting value is returned unchanged in both directions. It therefore builds a value by
 * concatenation, such as "response[0].id+suffix".
 */
using Allevik.FrameWorkCore.Utility;
using System.Collections.Generic;

namespace Allevik.FrameWorkCore.WebDataHub
{
    public class ExpressionQtExpression : EncryptQtExpression
    {
        public ExpressionQtExpression(bool encrypt,RequestContext currentRequest, string orgExperession, RequestCollenction requests,Dictionary<string,object> varDic) : base(encrypt,currentRequest, orgExperession, requests,varDic)
        {
            // The prefix is the same whichever value the encrypt flag has.
            int startIndex = "@exp(".Length;
            this.OptExperession = OrgExperession.Substring(startIndex, (this.OrgExperession.Length - startIndex) - ")".Length);
        }

        protected override string DoDecipher(ComboxClass<string[],string> deciphertext)
        {
            return deciphertext.v2;
        }

        protected override string DoEncrypt(ComboxClass<string[],string> ciphertext)
        {
            return ciphertext.v2;
        }
    }
}
