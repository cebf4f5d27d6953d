using System.IO;

namespace Allevik.Framework.Core.StandardLib.InternalIOC
{
    /// <summary>
    /// Http上下文访问接口
    /// </summary>
    public interface IAllevikHttpContext
    {
        /// <summary>
        /// 获取所有Query的Key
        /// </summary>
        /// <returns></returns>
        string[] GetAllQueryKeys();

        /// <summary>
        /// 获取所有Form的Key
        /// </summary>
        /// <returns></returns>
        string[] GetAllFormKeys();

        /// <summary>
        /// 获取Query值
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        string GetQueryString(string key);

        /// <summary>
        /// 获取Form值
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        string GetFormString(string key);

        /// <summary>
        /// 获取请求Body流
        /// </summary>
        /// <returns></returns>
        Stream GetBodyStream();

        /// <summary>
        /// 获取Cookie
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        string GetCookie(string query);

        /// <summary>
        /// 获取ContentType
        /// </summary>
        /// <returns></returns>
        string GetContentType();

        /// <summary>
        /// 删除Cookie
        /// </summary>
        /// <param name="query"></param>
        void DeleteCookie(string query);

        /// <summary>
        /// 设置Cookie
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="options"></param>
        void SetCookie(string key, string value, AllevikCookieOptions options);

        /// <summary>
        /// 设置Cookie
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        void SetCookie(string key, string value);

        /// <summary>
        /// 获取Host
        /// </summary>
        /// <returns></returns>
        string GetHost();

        /// <summary>
        /// 获取客户端IP地址
        /// </summary>
        /// <returns></returns>
        string GetRemoteIpAddress();

        /// <summary>
        /// 获取Items中的值
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        object GetItems(string key);

        /// <summary>
        /// 获取Web根目录
        /// </summary>
        /// <returns></returns>
        string GetWebRootPath();

        /// <summary>
        /// 设置Items中的值
        /// </summary>
        /// <param name="key"></param>
        /// <param name="obj"></param>
        void SetItems(string key, object obj);

        /// <summary>
        /// 移除Items中的值
        /// </summary>
        /// <param name="key"></param>
        void RemoveItems(string key);

        /// <summary>
        /// 获取请求头
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        string GetHeaders(string key);

        /// <summary>
        /// 是否为Https
        /// </summary>
        /// <returns></returns>
        bool IsHttps();

        /// <summary>
        /// 是否存在Http上下文
        /// </summary>
        /// <returns></returns>
        bool HasHttpContext();

        /// <summary>
        /// 获取UserAgent
        /// </summary>
        /// <returns></returns>
        string GetUserAgent();

        /// <summary>
        /// 获取请求路径
        /// </summary>
        /// <returns></returns>
        string GetRequestPath();

        /// <summary>
        /// 是否启用会话Cookie
        /// </summary>
        /// <returns></returns>
        bool IsEnableSessionCookie();
    }
}
