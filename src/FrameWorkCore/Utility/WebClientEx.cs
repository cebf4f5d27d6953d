/*
 * A WebClient whose every request uses a timeout in milliseconds. Both constructors enforce at
 * least 3000 ms, while the TimeOut setter accepts any value. GetWebRequest reads the current value
 * each time a request is built.
 */
using System;
using System.Net;

namespace Allevik.FrameWorkCore.Utility
{
    /// <summary>
    /// HTTP请求具有超时功能类
    /// </summary>
    public class WebClientEx : WebClient
    {
        private int _timeOut;
        public int TimeOut
        {
            get { return _timeOut; }
            set { _timeOut = value; }
        }
        public WebClientEx()
        {
            _timeOut = 3000;
        }
        public WebClientEx(int timeOut)
        {
            // For example, 1000 becomes 3000 and 5000 stays 5000.
            _timeOut = (timeOut > 3000) ? timeOut : 3000;
        }
        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            request.Timeout = _timeOut;
            return request;
        }
    }
}
