using System;

namespace Allevik.FrameWorkCore.WebDataHub
{
    /// <summary>
    /// 表达式
    /// </summary>
    public interface IQtExpression
    {
        /// <summary>
        /// 处理后的表达式
        /// </summary>
        string OptExperession { get; set; }

        /// <summary>
        /// 原始表达式
        /// </summary>
        string OrgExperession { get; set; }

        /// <summary>
        /// 请求集合
        /// </summary>
        RequestCollenction Requests { get; set; }

        /// <summary>
        /// 当前请求
        /// </summary>
        RequestContext CurrentRequest { get; set; }

        /// <summary>
        /// 计算
        /// </summary>
        /// <returns></returns>
        string compute();
    }

    /// <summary>
    /// Response Content Type
    /// </summary>
    public enum ResponseType
    {
        /// <summary>
        /// JSON类型
        /// </summary>
        Json = 0,
        /// <summary>
        /// XML
        /// </summary>
        Xml =1,
        /// <summary>
        /// Text
        /// </summary>
        Text=2
    }
}
