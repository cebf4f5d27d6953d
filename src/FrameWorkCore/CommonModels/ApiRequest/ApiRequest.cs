/*
 * Defines the JSON envelopes for API calls: BasicArgs<T> holds the payload v plus shared request
 * fields, Args<A> adds routing, token and extra header fields for an incoming request, and
 * Result<R> reuses the same base for the response, adding a status code, message, success flag and
 * search parameters. Members marked JsonIgnore, such as cs and Exception, are left out when
 * Json.NET serializes. PageResult<T> pairs one page of items with its PageInfo, and MsgException
 * is a plain holder for exception text.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.UserSession;
using Newtonsoft.Json;
using Allevik.FrameWorkCore.EFEx.DynamicSearch;

namespace Allevik.FrameWorkCore.CommonModels.ApiRequest
{
    public class Args<A> : BasicArgs<A>
    {
        private string _token;
        /// <summary>
        /// 模块名
        /// </summary>
        public string m { get; set; }

        /// <summary>
        /// 模块版本
        /// </summary>
        public string mv { get; set; }

        /// <summary>
        /// 调用的目标控制器
        /// </summary>
        public string ct { get; set; }

        /// <summary>
        /// 控制器版本
        /// </summary>
        public string cv { get; set; }


        /// <summary>
        /// 数据集id
        /// </summary>
        public string rid { get; set; }

        /// <summary>
        /// tk and token read and write the same _token field, so a request may send either name and
        /// both report the last value set; if the JSON has both, whichever Json.NET assigns last
        /// wins.
        /// </summary>
        public string tk
        {
            get
            {
                return _token;
            }
            set
            {
                _token = value;
            }
        }

        public string token
        {
            get
            {
                return _token;
            }
            set
            {
                _token = value;
            }
        }

        /// <summary>
        /// 自定义header信息，需要额外传输的header，
        /// 当前为应用于做跨站点操作，分担源站压力
        /// 在头信息中传递的，key一定要自定义好名字，最好有前缀，分类，比如：uxy-xxx格式
        /// 避免被微服务框架认为是不适用的头信息，进而清除掉
        /// </summary>
        public Dictionary<string, HeaderValue> Headers { get; set; }
    }

    /// <summary>
    /// Only this base type carries [Serializable]; the derived Args and Result types do not.
    /// </summary>
    [Serializable]
    public class BasicArgs<T>
    {
        /// <summary>
        /// 数据源连接字符串
        /// </summary>
        [JsonIgnore]
        public string cs { get; set; }


        /// <summary>
        /// 请求数据 
        /// json格式
        /// </summary>
        public T v { get; set; }

        /// <summary>
        /// 是否包含csrf token
        /// </summary>
        public bool icp { get; set; }

        public string uri { get; set; }

        /// <summary>
        /// 语言版本
        /// </summary>
        public string lg { get; set; }
    }

    public class PageResult<T>
    {
        public List<T> ListValue { get; set; }
        public PageInfo Page { get; set; }
    }

    public class Result<R> : BasicArgs<R>
    {
        private string responseId;
        private string codeMsg;
        /// <summary>
        /// responseId is still null when the constructor runs, so every new Result starts with the
        /// current transaction id from LogEx; Json.NET sets rid after construction when
        /// deserializing, replacing it with the sent value.
        /// </summary>
        public Result()
        {
            if (string.IsNullOrEmpty(rid))
            {
                rid = LogEx.GetTransactionId();
            }
        }

        /// <summary>
        /// 数据集id
        /// </summary>
        public string rid
        {
            get
            {
                return responseId;
            }
            set
            {
                responseId = value;
            }
        }


        /// <summary>
        /// Typed as HttpStatusCode, so Json.NET writes it as its numeric value unless a string enum
        /// converter is configured.
        /// </summary>
        public HttpStatusCode c { get; set; }

        /// <summary>
        /// 错误信息code
        /// </summary>
        public string msg
        {
            get
            {
                return codeMsg;
            }
            set
            {
                codeMsg = value;
            }
        }

        [JsonIgnore]
        private string[] _msgParam;
        [JsonIgnore]
        public string[] MsgParam
        {
            get
            {
                return _msgParam;
            }
            set
            {
                _msgParam = value;
            }
        }

        /// <summary>
        /// 错误异常
        /// </summary>
        [JsonIgnore]
        public Exception Exception { get; set; }

        /// <summary>
        /// 成功标识
        /// </summary>
        public bool Success { get; set; }
        /// <summary>
        /// search返回不同类型的Value时，需要执行所对应的查询，http get请求时发送Serach，返回带search
        /// </summary>
        public SearchParameters s { get; set; }
    }

    public class MsgException
    {
        public string Message { get; set; }

        public string ExceptionMessage { get; set; }

        public string StackTrace { get; set; }
    }
}
