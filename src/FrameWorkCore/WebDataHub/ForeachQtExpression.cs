/*
 * Expands a foreach block. Each resolves the array named in the block's header and writes every
 * property of each array element into the shared variable dictionary as "@element.property". It
 * then evaluates the block body with ExpressionParser.GetExpValue and appends the result to a
 * buffer that Compute returns and empties. All instances share one dictionary that maps
 * placeholder keys to foreach expressions. A block whose text contains another block's key marks
 * itself as having sub-foreaches and expands that inner block once for each outer element. Each
 * must run before Compute, and variables set during a loop remain in VarDic afterwards.
 */
using Newtonsoft.Json.Linq;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.Utility;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.XPath;

namespace Allevik.FrameWorkCore.WebDataHub
{
    public class ForeachQtExpression : FuncQtExpression
    {
        /// <summary>
        /// Collects the expanded text of every iteration until Compute reads and clears it.
        /// </summary>
        private StringBuilder segmentCache;

        /// <summary>
        /// Every foreach receives the same dictionary, keyed by the placeholder text that stands
        /// for a block nested inside another.
        /// </summary>
        private Dictionary<string, ForeachQtExpression> foreachExprDic;

        public ForeachQtExpression(RequestContext currentRequest, string orgExperession, RequestCollenction requests, Dictionary<string, object> varDic, Dictionary<string, ForeachQtExpression> qtDic,string id) : base(currentRequest, orgExperession, requests,varDic)
        {
            foreachExprDic = qtDic;
            // Every registered foreach whose key occurs in this block's text gets this instance as
            // its parent.
            if(qtDic!=null && qtDic.Count>0)
            {
                foreach (var item in qtDic)
                {
                    if(orgExperession.Contains(item.Key))
                    {
                        this.HasSubForeach = true;
                        item.Value.ParentForeach = this;
                    }
                }
            }
            this.segmentCache = new StringBuilder();
            this.Id = id;
        }

        public string Id { get; set; }
        public bool HasSubForeach { get; set; }
        public ForeachQtExpression ParentForeach { get; set; }

        public override string Compute()
        {
            // Reading clears the buffer, so a second Compute without another Each returns an empty
            // string.
            string result = this.segmentCache.ToString();
            this.segmentCache.Clear();
            return result;
        }
       

        public static ComboxClass<string, string, XPathNodeIterator, JToken> ParserForeachArrary(string orgExpression, RequestCollenction requests,Dictionary<string,object> varDic)
        {
            // The text is split on "@{" and "@}"; the first piece is the header and the second is
            // the body to repeat.
            string[] scopExp = orgExpression.Split(new string[] { "@{", "@}" }, StringSplitOptions.RemoveEmptyEntries);
            string arrayObjName = ExpressionParser.getBracketsInnerText(scopExp[0]).Trim();                        
            string actionExpr = scopExp[1];
            // If the header's bracketed text is "item in response[0].data.list", the element name
            // is "item", the middle word is ignored and the source is "response[0].data.list". A
            // header with fewer than three words throws.
            string[] nameAndIter = arrayObjName.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            string elementName = nameAndIter[0];
            string iterExpr = nameAndIter[2];
            string subExpr = null;
            // A response reference is searched in that response, with JSON results going into v4
            // and XML results into v3.
            Response r = EncryptQtExpression.GetResponsebyExpr(iterExpr, requests, out subExpr);
            ComboxClass<string, string, XPathNodeIterator, JToken> result = new ComboxClass<string, string, XPathNodeIterator, JToken>() { v1 = elementName, v2 = actionExpr };
            if (r!=null)
            {
                switch (r.ResultType)
                {
                    case ResponseType.Json:
                        var jobj = r.GetJobjectValue(subExpr);
                        result.v4 = jobj;
                        break;
                    case ResponseType.Xml:
                        var xmlnode = r.GetXmlObjValue(subExpr);
                        result.v3 = xmlnode;
                        break;
                }
            }
            else
            {
                // Otherwise the source must be a variable, looked up by its lower-case form, so
                // keys must be stored in lower case. A value that is neither a JToken nor an
                // XPathNodeIterator leaves both v3 and v4 null.
                if(varDic.ContainsKey(iterExpr.ToLower()))
                {
                    var ret = varDic[iterExpr.ToLower()];
                    if(ret is JToken)
                    {
                        result.v4 = ret as JToken;
                    }
                    else if (ret is XPathNodeIterator)
                    {
                        result.v3 = ret as XPathNodeIterator;
                    }
                }
            }

            return result;
        }
        private ComboxClass<string, string, XPathNodeIterator, JToken> parserForeachArrary()
        {
            return ParserForeachArrary(this.OrgExperession, this.Requests, this.VarDic);            
        }

        private string parserForeachEachAction(string actionExpr, string currItemName, object currItem, ResponseType currItemType )
        {
            // The action body works on a copy of the variables, and that copy's entries are then
            // written back into VarDic.
            Dictionary<string, object> tmpVarDic = new Dictionary<string, object>(this.VarDic);
            string result;
            if (this.HasSubForeach)
            {
                // Every key in the shared dictionary that appears in the body is expanded by
                // running that foreach now, against the variables of the current outer element.
                // Its output then replaces the key.
                foreach (KeyValuePair<string, ForeachQtExpression> item in foreachExprDic)
                {
                    if (actionExpr.Contains(item.Key))
                    {
                        item.Value.Each();
                        actionExpr = actionExpr.Replace(item.Key, item.Value.Compute());
                    }
                }
            }
            // GetExpValue may add or change entries in the copy; they are merged back so that
            // later iterations and the caller see them.
            result = ExpressionParser.GetExpValue(actionExpr, this.CurrentRequest, this.Requests, ref tmpVarDic);            
            foreach (var kv in tmpVarDic)
            {
                this.VarDic[kv.Key] = kv.Value;
            }
            // Variable names still left in the result, such as "@item.name", are replaced by their
            // values; a null value throws, and Each catches it.
            foreach (var kv in this.VarDic)
            {
                result = result.Replace(kv.Key, kv.Value.ToString());
            }
            LogEx.LogInfo(string.Format("本次foreach替换结果：{0}", result));
            return result;
        }

        public void Each()
        {
            try
            {
                var expResult = this.parserForeachArrary();
                // Nothing is appended when the source could not be resolved.
                if (expResult == null || (expResult.v3 == null && expResult.v4 == null))
                {
                    return;
                }


                // Output is produced only for a JSON token; an XML iterator is found but gives no
                // iterations here.
                if (expResult.v3 == null && expResult.v4 != null)
                {
                    // For an array such as [{"id":1},{"id":2}] with element name "item", the first
                    // pass sets "@item.id" to "1" and the second overwrites it with "2". Each body
                    // therefore sees its own element's values.
                    var children = expResult.v4.Children();
                    foreach (var item in children)
                    {                        
                        // Each element is iterated as a sequence of JProperty. An element that is
                        // not an object fails the cast and ends the loop, and text already
                        // appended stays in the buffer.
                        foreach (JProperty child in item)
                        {
                            string varName = string.Format("@{0}.{1}",expResult.v1, child.Name);
                            if(this.VarDic.ContainsKey(varName))
                            {
                                this.VarDic[varName] = Response.transferrExp(child.Value.ToString(), CurrentRequest.Request.RequestTemplate);
                            }
                            else
                            {
                                this.VarDic.Add(varName, Response.transferrExp(child.Value.ToString(), CurrentRequest.Request.RequestTemplate));
                            }
                            
                        }
                        string actionChunk = this.parserForeachEachAction(expResult.v2, expResult.v1,item, ResponseType.Json);
                        this.segmentCache.Append(actionChunk);
                    }
                }                
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so Compute then returns whatever was
                // appended before the failure.
                LogEx.LogError(new Exception("ForeachQtExpression.Each.Error", ex));
            }
        }

        private string getJobjectItemValue(string name,JToken jObj)
        {
            // A missing name gives a null token, and ToString then throws.
            return jObj[name].ToString();
        }
    }
}
