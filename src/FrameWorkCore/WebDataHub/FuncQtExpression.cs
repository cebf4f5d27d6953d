/*
 * Holds the state shared by all expression kinds: the current request context, the raw expression
 * text, the inner text a subclass extracts, the collection of earlier requests and the variable
 * dictionary. The dictionary is the instance passed in, not a copy, so changes made by one
 * expression are seen by every holder of it.
 */
using Newtonsoft.Json.Linq;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.Utility;
using System.Collections.Generic;

namespace Allevik.FrameWorkCore.WebDataHub
{
    public abstract class FuncQtExpression:IQtExpression
    {
        private Dictionary<string,object> _varDic;
        private RequestContext _currentRequest;
        /// <summary>
        /// Null until a subclass constructor assigns it; StringQtExpression, OperaterQtExpression
        /// and ForeachQtExpression leave it null.
        /// </summary>
        private string _OptExperession = null;
        private string _orgExperession;
        private RequestCollenction _requests;
        

        public FuncQtExpression(RequestContext currentRequest, string orgExperession, RequestCollenction requests,Dictionary<string,object> varDic)
        {
            _currentRequest = currentRequest;
            _orgExperession = orgExperession;
            this._requests = requests;
            this._varDic = varDic;
        }

        public Dictionary<string,object> VarDic 
        {
            get { return _varDic; }
            set { _varDic = value; }
        }
        public RequestContext CurrentRequest
        {
            get { return _currentRequest; }
            set { _currentRequest = value; }
        }

        public string OptExperession
        {
            get { return _OptExperession; }
            set { _OptExperession = value; }
        }
        public string OrgExperession
        {
            get { return _orgExperession; }
            set { _orgExperession = value; }
        }

        public RequestCollenction Requests
        {
            get { return _requests; }
            set { _requests = value; }
        }

        /// <summary>
        /// Lower-case entry point that forwards to the subclass's Compute.
        /// </summary>
        public string compute()
        {
            return this.Compute();
        }

        public abstract string Compute();
    }
}
