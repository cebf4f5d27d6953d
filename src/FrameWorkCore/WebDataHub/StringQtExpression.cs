/*
 * An expression kind with no computation: Compute always throws NotSupportedException, and unlike
 * in EncryptQtExpression no catch turns this into an empty string.
 */
using System;
using System.Collections.Generic;

namespace Allevik.FrameWorkCore.WebDataHub
{
    public class StringQtExpression : FuncQtExpression
    {
        public StringQtExpression(RequestContext currentRequest, string orgExperession, RequestCollenction requests,Dictionary<string,object> varDic) : base(currentRequest, orgExperession, requests,varDic)
        {
        }

        public override string Compute()
        {
            throw new NotSupportedException();
        }
    }
}
