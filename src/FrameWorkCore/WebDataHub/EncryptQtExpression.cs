/*
 * Base for the expressions that take one argument list, such as aes(, md5( and base64(. A subclass
 * constructor stores the text between the brackets in OptExperession. Compute turns that text into
 * a pair of arguments (v1) and a value (v2), substitutes variables in both, and passes the pair to
 * DoEncrypt or DoDecipher according to the encrypt flag. Operands of the form response[n].path are
 * read from the n-th request's response, and any other operand is used as literal text. Exceptions
 * anywhere on this path are logged and become an empty string.
 */
using Newtonsoft.Json.Linq;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;

namespace Allevik.FrameWorkCore.WebDataHub
{
    public abstract class EncryptQtExpression : FuncQtExpression
    {
        private bool _encrypt;

        /// <summary>
        /// Matches "response[d]." with a single-digit index, so response[0] to response[9] are
        /// recognised and "response[10]." is not.
        /// </summary>
        public const string regexResponsePartten = "(response)[[][0-9][]][.]";

        public EncryptQtExpression(bool encrypt,RequestContext currentRequest, string orgExperession, RequestCollenction requests,Dictionary<string,object> varDic) : base(currentRequest, orgExperession, requests,varDic)
        {
            this._encrypt = encrypt;
        }

        protected bool Encrypt
        {
            get { return _encrypt; }
            set { _encrypt = value; }
        }
        /// <summary>
        /// The order is fixed: parse the operands, substitute variables, then run the subclass
        /// step. A NotSupportedException from a direction a subclass does not offer also comes out
        /// as an empty string.
        /// </summary>
        public override string Compute()
        {
            try
            {
                ComboxClass<string[],string> retVal = getEncryptValue();
                retVal = replaceVar(retVal);
                if(this.Encrypt)
                {
                    return DoEncrypt(retVal);
                }
                return DoDecipher(retVal);
                
            }
            catch (Exception ex)
            {
                LogEx.LogError(new Exception("EncryptQtExpression.Compute.error", ex));
                return "";
            }
        }

        private ComboxClass<string[], string> replaceVar(ComboxClass< string[], string> varPram)
        {
            // Each variable key is replaced by its value's ToString in the value and in every
            // argument, in dictionary order. A null value or a null v2 throws, and Compute catches
            // it.
            if (this.VarDic!=null&& this.VarDic.Count>0)
            {
                foreach (var kv in this.VarDic)
                {
                    varPram.v2 = varPram.v2.Replace(kv.Key, kv.Value.ToString());
                    if(varPram.v1!=null && varPram.v1.Length>0)
                    {
                        for (int i = 0; i < varPram.v1.Length; i++)
                        {
                            varPram.v1[i] = varPram.v1[i].Replace(kv.Key, kv.Value.ToString());
                        }
                    }
                }
            }
            return varPram;
        }

        /// <summary>
        /// 请求参数格式为表达式@encrypt(body + "secrect")
        /// </summary>
        /// <returns></returns>
        private ComboxClass<string[], string> getEncryptValue()
        {
            ComboxClass<string[],string> retVal = new ComboxClass<string[], string>();
            // Three shapes are handled. Without '+', commas separate the arguments from the last
            // item, which is the operand: "key,CBC,PKCS7,response[0].body" gives three arguments
            // and that response value. With '+' and no comma anywhere, the operands are
            // concatenated and v1 stays null. With both, the first '+' part is split on commas as
            // before and the later parts are appended to the value.
            string[] expParams = OptExperession.Split("+".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            if(expParams.Length<2)//只有表达式没有参数 @encrypt(body)
            {
                var arryParamsAndExp = OptExperession.Split(",".ToCharArray(),StringSplitOptions.RemoveEmptyEntries);
                // An empty inner text, as in "now()", splits into no entries, so the index here is
                // -1 and the resulting exception reaches Compute.
                retVal.v2 = getExpressionValue(arryParamsAndExp[arryParamsAndExp.Length - 1]);
                retVal.v1 = new string[arryParamsAndExp.Length - 1];
                Array.Copy(arryParamsAndExp, retVal.v1,arryParamsAndExp.Length-1);
            }
            else
            {
                // The comma test looks at the whole inner text, so a comma inside a later '+' part
                // also selects the branch below.
                if (!OptExperession.Contains(","))
                {
                    foreach (string str in expParams)
                    {
                        retVal.v2 += getExpressionValue(str);
                    }
                }
                else
                {
                    // For example, "utf-8,response[0].a+secret" gives v1 ["utf-8"] and a v2 made
                    // of the value of response[0].a followed by "secret".
                    string[] argParamsAndExp = expParams[0].Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    retVal.v1 = new string[argParamsAndExp.Length - 1];
                    Array.Copy(argParamsAndExp, retVal.v1, argParamsAndExp.Length - 1);
                    retVal.v2 += getExpressionValue(argParamsAndExp[argParamsAndExp.Length - 1]);

                    for (int i = 1; i < expParams.Length; i++)
                    {
                        retVal.v2 += getExpressionValue(expParams[i]);
                    }
                }
            }            
            
            return retVal;
        }
        private string getExpressionValue(string expression)
        {
            string subExpr = null;
            // Operands are not trimmed, so spaces around '+' or ',' stay in literal text and reach
            // the regex unchanged.
            Response r = GetResponsebyExpr(expression, this.Requests, out subExpr);
            if(r!=null)
            {
                // The response value passes through Response.transferrExp with the current
                // request's template before use.
                return Response.transferrExp(r.GetJobjStrValue(subExpr),CurrentRequest.Request.RequestTemplate);
            }
            return expression;       
           
        }

        


        /// <summary>
        /// Returns the response of the request at the parsed index and, through subExpr, the text
        /// after the match: "response[2].data.token" gives request 2's response and subExpr
        /// "data.token". Without a match it returns null and subExpr stays null.
        /// </summary>
        public static Response GetResponsebyExpr(string responseExpr,RequestCollenction Requests,out string subExpr)
        {
            subExpr = null;
            Match matchString = Regex.Match(responseExpr, regexResponsePartten);
            if (matchString.Success)
            {
                string patttenStr = matchString.Value;
                int leftIndex = patttenStr.IndexOf("[");
                int rightIndex = patttenStr.IndexOf("]");
                // For the match "response[2]." the brackets sit at 8 and 10 and the length is 12,
                // so the substring starts at 9 with length 12-10-1 = 1, giving "2".
                string indexStr = patttenStr.Substring(leftIndex + 1, patttenStr.Length - rightIndex - 1);
                int index = 0;
                if (!int.TryParse(indexStr, out index))
                {
                    LogEx.LogError(string.Format("{0} 模板格式配置错误，索引不是数字"));
                    return null;
                }
                // Text before the match is discarded; only what follows the matched prefix becomes
                // the path.
                subExpr = responseExpr.Substring(matchString.Index + patttenStr.Length, responseExpr.Length - matchString.Index - patttenStr.Length);
                // An index past the end of Requests throws, and the caller must handle it.
                return Requests.Requests[index].MyResponse;
            }
            return null;
        }

        private string GetRefferResponseValue(Response response, string subExpr)
        {
            // Without a response, the path text itself is the value, as in getExpressionValue.
            if (response == null)
            {
                return subExpr;
            }
            switch (response.ResultType)
            {
                case ResponseType.Json:
                    return Response.transferrExp(response.GetJobjStrValue(subExpr),this.CurrentRequest.Request.RequestTemplate);
                case ResponseType.Xml:
                    return this.JsonSearch(response.JsonObj, subExpr);
            }
            return null;

        }
        private string XmlSearch(XmlDocument xml, string subExpr)
        {
            if (xml == null)
            {
                return null;
            }
            // Dotted paths become XPath steps, so "a.b.c" is searched as "a/b/c".
            subExpr = subExpr.Replace(".", @"/");
            return xml.CreateNavigator().SelectSingleNode(subExpr).Value;
        }
        private string JsonSearch(JObject jsonobj, string subExpr)
        {
            if (jsonobj == null)
            {
                return null;
            }
            // SelectToken returns null for a missing path, and calling ToString on it then throws.
            return Response.transferrExp(jsonobj.SelectToken(subExpr).ToString(), this.CurrentRequest.Request.RequestTemplate);
        }
        protected  abstract string DoEncrypt(ComboxClass<string[],string> ciphertext);
        protected  abstract string DoDecipher(ComboxClass<string[],string> deciphertext);
    }
}
