/*
 * Holds an arithmetic operator symbol in Operater. Compute returns null for "+", "-", "*", "/" and
 * any other value, so this expression never yields text.
 */
using System.Collections.Generic;

namespace Allevik.FrameWorkCore.WebDataHub
{
    public class OperaterQtExpression : FuncQtExpression
    {
        public string Operater { get; set; }

        /// <summary>
        /// The inner text is not extracted; OptExperession stays null.
        /// </summary>
        public OperaterQtExpression(RequestContext currentRequest, string orgExperession, RequestCollenction requests, Dictionary<string, object> varDic) : base(currentRequest, orgExperession, requests,varDic)
        {
        }

        public override string Compute()
        {
            string flag = this.Operater; 
            switch (flag)
            {
                case "+":

                    return null;
                    
                case "-":

                    return null;

                case "*":

                    return null;

                case "/":                                    

                    return null ;
            }
            return null;
        }
    }
}
