using System.Net.Http;
using System.Net.Http.Headers;

namespace Allevik.FrameWorkCore.WebDataHub
{
    /// <summary>
    /// 请求基础类
    /// </summary>
    public class Request
    {  
    }
}
