/*
 * Holds the request and response text of one HTTP call for logging. ToString serializes the
 * instance to JSON through the framework's JsonConvert helper.
 */
using Allevik.FrameWorkCore.JsonEx;

namespace Allevik.FrameWorkCore.Log
{
    /// <summary>
    /// 此对象用于表达一个基于http请求的入参和返回值
    /// </summary>
    public class RequestContent
    {
        /// <summary>
        /// 客户端到本服务的入参
        /// </summary>
        public string Request
        {
            get;
            set;
        }
        
        /// <summary>
        /// 本服务到客户端的返回值
        /// </summary>
        public string Response
        {
            get;
            set;
        }

        public override string ToString()
        {
            return JsonConvert.JsonSerializer(this, false); 
        }
    }
    
}
